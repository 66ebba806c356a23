/*
 * Helpers over the SharePoint object model: finding a solution by name or a web application by id,
 * choosing a web application's URL, and adding or removing features by definition id only when
 * needed. They are extension methods on the farm, web application and feature collections.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Zensalix.SharePoint.StsAdmin.Util
{
    public static class SPUtil
    {
        

        public static SPSolution GetSolutionByName(this SPFarm farm, string solutionName)
        {
            // Compares names ignoring case; returns null when no solution matches.
            return farm.Solutions.FirstOrDefault(s => s.Name.Equals(solutionName, StringComparison.InvariantCultureIgnoreCase));
        }

        public static string GetUrl(this SPWebApplication webApplication)
        {
            // Prefers the incoming URL of the Default zone; if no alternate URL is in that zone,
            // the first entry is used.
            foreach (var alternateUrl in webApplication.AlternateUrls)
            {
                if (alternateUrl.UrlZone == SPUrlZone.Default)
                    return alternateUrl.IncomingUrl;
            }
            return webApplication.AlternateUrls[0].IncomingUrl;
        }

        public static SPWebApplication GetWebApplication(Guid webApplicationId)
        {
            var admin = SPAdministrationWebApplication.Local;
            // The Central Administration web application is matched by id first; any other id is
            // looked up in the WebApplications collection of the farm's SPWebService.
            return admin != null && admin.Id.Equals(webApplicationId)
                       ? admin
                       : SPFarm.Local.Services.GetValue<SPWebService>("").WebApplications[webApplicationId];
        }

        public static bool IsActivated(this SPFeatureCollection features, Guid featureId)
        {
            // Matches on DefinitionId against the features present in the collection, which are
            // the activated ones.
            return (from SPFeature f in features
                    where f.DefinitionId.Equals(featureId)
                    select f).FirstOrDefault() != null;
        }

        public static void EnsureActivated(this SPFeatureCollection features, Guid featureId)
        {
            // Adds only when not already activated, so repeated calls leave the collection
            // unchanged.
            if (!IsActivated(features, featureId)) features.Add(featureId);
        }

        public static void EnsureDeactivated(this SPFeatureCollection features, Guid featureId)
        {
            // Removes only when activated, so deactivating an absent feature does nothing.
            if (IsActivated(features, featureId)) features.Remove(featureId);
        }

        public static bool Exists(this SPFeatureDefinitionCollection featureDefinitions, Guid featureDefinitionId)
        {
            // True when any installed definition has this id.
            return featureDefinitions.FirstOrDefault(fd => fd.Id.Equals(featureDefinitionId)) != null;
        }
    }
}
