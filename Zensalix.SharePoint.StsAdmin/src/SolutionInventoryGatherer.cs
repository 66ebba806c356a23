/*
 * Builds a DeploymentInventory for the named farm solutions and then scans the farm for
 * activations of their features. For each name it records the solution id, its deployed flag, the
 * web applications it is deployed to and its extracted feature definitions. It then walks every
 * web application plus central administration, every site collection in each and every web in each
 * site. At each level it matches activated feature ids against the inventoried definitions of that
 * scope, finishing at farm scope. Each level catches and counts its own errors, so one failing
 * web, site or web application does not stop the scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Zensalix.SharePoint.StsAdmin.Util;
using Zensalix.SharePoint.WSPUtil;

namespace Zensalix.SharePoint.StsAdmin
{
    public class SolutionInventoryGatherer : BaseConsoleHelper
    {
        public IEnumerable<string> Filenames { get; private set; }
        /// <summary>
        /// The params overload lets callers pass names inline; both constructors only store the
        /// sequence, which is enumerated each time GetInventory runs.
        /// </summary>
        public SolutionInventoryGatherer(params string[] filenames)
        {
            Filenames = filenames;
        }

        public SolutionInventoryGatherer(IEnumerable<string> filenames)
        {
            Filenames = filenames;
        }

        public DeploymentInventory GetInventory()
        {
            var inventory = new DeploymentInventory();
            foreach (var filename in Filenames)
            {
                // A null result means no solution has this name. The name is reported and skipped
                // without raising ErrorCount, so it simply does not appear in the inventory.
                var existingSolution = SPUtil.GetSolutionByName(SPFarm.Local, filename);
                if (existingSolution == null)
                {
                    Console.WriteLine(string.Format("An existing solution was not found with the name: {0}", filename));
                    continue;
                }
                var deployInfo = new SolutionDeploymentInformation { SolutionId = existingSolution.Id, Deployed = existingSolution.Deployed };
                // Solutions without web application resources get an empty array, so
                // DeployedWebApplications is never left unset by this method.
                deployInfo.DeployedWebApplications = existingSolution.ContainsWebApplicationResource
                                                         ? existingSolution.DeployedWebApplications.Select(
                                                             wa => wa.Id).ToArray()
                                                         : new Guid[0];
                // If extraction throws, the error is counted and the solution is still added
                // below, but this call has not set its FeatureDefinitions.
                DoConsoleAction(string.Format("Extracting features in solution: {0}", filename),
                                () => deployInfo.FeatureDefinitions = existingSolution.ExtractFeatureDefinitions());
                // Keys are lower-cased, so names that differ only in case map to the same key.
                inventory.Add(filename.ToLower(), deployInfo);

            }

            // Activations are scanned only after every solution is gathered, because each scope
            // check loops over all inventoried solutions.
            InventoryFeatureActivations(inventory);

            return inventory;
        }

        private void InventoryFeatureActivations(DeploymentInventory inventory)
        {
            var farm = SPFarm.Local;
            // This one web service supplies the web applications to walk and, at the end, the
            // feature collection checked for farm-scope activations.
            var service = farm.Services.GetValue<SPWebService>("");
            Console.WriteLine("Beginning scan of all web applications in the farm");
            try
            {
                var webApps = service.WebApplications.Cast<SPWebApplication>().ToList();
                // Central administration is appended so its sites and web-application features are
                // scanned like the others.
                webApps.Add(SPAdministrationWebApplication.Local);

                foreach (var webApp in webApps)
                {
                    Console.WriteLine(string.Format("Beginning scan of all sites in web application: {0}", webApp.GetUrl()));
                    try
                    {
                        foreach (SPSite site in webApp.Sites)
                        {
                            // Each SPSite from the collection is disposed when its iteration ends.
                            using (site)
                            {
                                try
                                {
                                    // If the site has a system account, it is reopened under that
                                    // account's user token, and features are then read through
                                    // this new object; otherwise the enumerated site is used as
                                    // is.
                                    var siteForFeatures = site.SystemAccount == null ? site : new SPSite(site.ID, site.SystemAccount.UserToken);
                                    using (siteForFeatures)
                                    {
                                        Console.WriteLine(string.Format("Beginning scan of all webs in site: {0}", siteForFeatures.Url));
                                        try
                                        {
                                            foreach (SPWeb web in siteForFeatures.AllWebs)
                                            {
                                                // Each web from AllWebs is disposed after its
                                                // inventory, keeping only one open at a time.
                                                using (web)
                                                {
                                                    DoConsoleAction(
                                                        string.Format("Taking inventory of activated features in web: {0}", web.Url),
                                                        () =>
                                                            {
                                                                // The check returns early when HasFeatureDefinitions
                                                                // reports nothing at Web scope, so the feature
                                                                // collection is not read for every web.
                                                                if (
                                                                    !inventory.HasFeatureDefinitions(
                                                                         SPFeatureScope.Web))
                                                                    return;
                                                                var ids = web.Features.Cast<SPFeature>().Select(
                                                                    f => f.DefinitionId).ToList();
                                                                // No activated features means nothing can match.
                                                                if (ids.Count <= 0) return;
                                                                // Every Web-scoped definition activated here gets an
                                                                // entry for this web in its own solution. If two
                                                                // inventoried solutions each have an activated web
                                                                // feature in one web, each solution gets one entry.
                                                                foreach (
                                                                    var deploymentInfo in inventory.Values)
                                                                {
                                                                    foreach (
                                                                        var fDef in
                                                                            deploymentInfo.FeatureDefinitions)
                                                                    {
                                                                        if (fDef.Scope != SPFeatureScope.Web)
                                                                            continue;
                                                                        if (!ids.Contains(fDef.Id))
                                                                            continue;
                                                                        deploymentInfo.AddWebFeatureActivation(web,
                                                                                                               fDef);
                                                                    }
                                                                }
                                                            });
                                                }
                                            }
                                        }
                                        catch (Exception webExc)
                                        {
                                            // An error while enumerating webs is counted, but the
                                            // site-scope inventory below still runs for this site.
                                            HandleError(webExc, true);
                                        }
                                        // Site-scope matching uses the same object that the webs
                                        // were read from, which is the system-account copy when
                                        // one was opened.
                                        DoConsoleAction(string.Format("Taking inventory of activated features in site: {0}", siteForFeatures.Url),
                                        () =>
                                        {
                                            if (!inventory.HasFeatureDefinitions(SPFeatureScope.Site)) return;
                                            var ids = siteForFeatures.Features.Cast<SPFeature>().Select(f => f.DefinitionId).ToList();
                                            if (ids.Count <= 0) return;
                                            foreach (var deploymentInfo in inventory.Values)
                                            {
                                                foreach (var fDef in deploymentInfo.FeatureDefinitions)
                                                {
                                                    if (fDef.Scope != SPFeatureScope.Site) continue;
                                                    if (!ids.Contains(fDef.Id)) continue;
                                                    deploymentInfo.AddSiteFeatureActivation(siteForFeatures, fDef);
                                                }
                                            }
                                        });
                                    }
                                }
                                catch (Exception siteExc)
                                {
                                    // A failure here, such as reopening the site, skips the rest
                                    // of that site and moves on to the next one.
                                    HandleError(siteExc, true);
                                }
                            }
                        }
                    }
                    catch (Exception webAppEx)
                    {
                        // An error while enumerating sites is counted, but the web-application
                        // scope check below still runs.
                        HandleError(webAppEx, true);
                    }
                    DoConsoleAction(
                        string.Format("Taking inventory of activated features in web application: {0}", webApp.GetUrl()),
                        () =>
                            {
                                // Web-application scope follows the same rule: return early when
                                // no definitions of that scope exist or nothing is activated, and
                                // otherwise record each match.
                                if (!inventory.HasFeatureDefinitions(SPFeatureScope.WebApplication)) return;
                                var ids = webApp.Features.Cast<SPFeature>().Select(f => f.DefinitionId).ToList();
                                if (ids.Count <= 0) return;
                                foreach (var deploymentInfo in inventory.Values)
                                {
                                    foreach (var fDef in deploymentInfo.FeatureDefinitions)
                                    {
                                        if (fDef.Scope != SPFeatureScope.WebApplication)
                                            continue;
                                        if (!ids.Contains(fDef.Id)) continue;
                                        deploymentInfo.AddWebApplicationFeatureActivation(webApp, fDef);
                                    }
                                }
                            });
                }
            }
            catch (Exception wsEx)
            {
                // If listing web applications fails, the scan moves on to the farm-scope check.
                HandleError(wsEx, true);
            }
            // The farm scope runs last and only once, whatever happened in the web application
            // scan.
            DoConsoleAction("Taking inventory of activated features in the farm", () =>
            {
                if (!inventory.HasFeatureDefinitions(SPFeatureScope.Farm)) return;
                var ids = service.Features.Cast<SPFeature>().Select(f => f.DefinitionId).ToList();
                // Returning here when the farm has no activated features means that no farm-scoped
                // definition is recorded at all, not even as deactivated.
                if (ids.Count <= 0) return;
                foreach (var deploymentInfo in inventory.Values)
                {
                    foreach (var fDef in deploymentInfo.FeatureDefinitions)
                    {
                        if (fDef.Scope != SPFeatureScope.Farm) continue;
                        // Unlike the other scopes, a farm-scoped definition that is not activated
                        // is recorded as deactivated. So once ids is non-empty, every farm-scoped
                        // definition ends up in one of the two lists.
                        if (ids.Contains(fDef.Id))
                            deploymentInfo.AddFarmFeatureActivation(fDef);
                        else
                            deploymentInfo.AddDeactivatedFarmFeature(fDef);
                    }
                }
            });
        }
    }
}
