/*
 * Deactivates and later reactivates the SharePoint features recorded in a DeploymentInventory,
 * walking each solution's tree of farm, web application, site collection and web records.
 * Deactivation goes bottom-up: webs before their site, sites before their web application, and
 * those before the farm. Restoration runs top-down in the reverse order. Each Ensure method first
 * recurses into related inventoried features at the same or a wider scope (dependents when
 * deactivating, dependencies when activating), then makes its own change through the SPUtil
 * helpers and runs job processing. The inventory is set once at construction and shared by every
 * call.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Zensalix.SharePoint.WSPUtil;
using Zensalix.SharePoint.StsAdmin.Util;

namespace Zensalix.SharePoint.StsAdmin
{
    /// <summary>
    /// Repeat changes do no harm because SPUtil.EnsureActivated and EnsureDeactivated check the
    /// collection first, so a feature reached through several dependency paths is added or removed
    /// only once.
    /// </summary>
    public class FeatureActivator : BaseStsadmHelper
    {
        public DeploymentInventory DeploymentInventory { get; private set; }

        /// <summary>
        /// Farm-scoped features live in the feature collection of the farm's SPWebService; the
        /// property looks the service up again from SPFarm.Local on every access instead of caching
        /// it.
        /// </summary>
        protected SPWebService FarmWebService
        {
            get { return SPFarm.Local.Services.GetValue<SPWebService>(); }
        }

        public FeatureActivator(DeploymentInventory inventory)
        {
            DeploymentInventory = inventory;
        }

        /// <summary>
        /// Example: an inventory with farm feature F, web application feature A, site feature S and
        /// web feature W is deactivated in the order W, S, A, F, so each scope's features are
        /// removed only after those of the scopes nested inside it.
        /// </summary>
        public void DeactivateAllInventoriedFeatures()
        {
            foreach (var solutionDeploymentInformation in DeploymentInventory.Values)
            {
                var farmFeatures = solutionDeploymentInformation.FeatureActivations;
                foreach (var webAppId in farmFeatures.Children.Keys)
                {
                    var webAppFeatures = farmFeatures.Children[webAppId];
                    // The web application is resolved before its sites are walked but used only
                    // after them, for its own features.
                    var webApp = SPUtil.GetWebApplication(webAppId);
                    foreach (var siteId in webAppFeatures.Children.Keys)
                    {
                        var siteFeatures = webAppFeatures.Children[siteId];
                        using (var originalSite = new SPSite(siteId))
                        {
                            // When the site collection exposes a system account, it is reopened
                            // with that account's user token so the feature changes run as the
                            // system account; otherwise the original instance is used as is. The
                            // outer using disposes the original, the inner one whichever instance
                            // was chosen.
                            using (var site = originalSite.SystemAccount == null ? originalSite : new SPSite(originalSite.ID, originalSite.SystemAccount.UserToken))
                            {
                                foreach (var webId in siteFeatures.Children.Keys)
                                {
                                    var webFeatures = siteFeatures.Children[webId];
                                    using (var web = site.OpenWeb(webId))
                                    {
                                        foreach (var webFeature in webFeatures.ActivatedFeatures)
                                        {
                                            EnsureWebFeatureDeactivated(web, webFeature);
                                        }
                                    }
                                }
                                // Site collection features are removed only after every
                                // inventoried web inside it has been handled.
                                foreach (var siteFeature in siteFeatures.ActivatedFeatures)
                                {
                                    EnsureSiteFeatureDeactivated(site, siteFeature);
                                }
                            }
                        }
                    }
                    foreach (var webApplicationFeature in webAppFeatures.ActivatedFeatures)
                    {
                        EnsureWebApplicationFeatureDeactivated(webApp, webApplicationFeature);
                    }
                }
                // This solution's farm features come last, after all of its web applications.
                foreach (var farmFeature in farmFeatures.ActivatedFeatures)
                {
                    EnsureFarmFeatureDeactivated(farmFeature);
                }
            }
        }

        /// <summary>
        /// With the F, A, S, W example above, activation runs F, A, S, W, so each parent scope's
        /// features are in place before those nested below it.
        /// </summary>
        public void RestoreInventoriedFeatureActivations()
        {
            foreach (var solutionDeploymentInformation in DeploymentInventory.Values)
            {
                var farmFeatures = solutionDeploymentInformation.FeatureActivations;
                foreach (var farmFeature in farmFeatures.ActivatedFeatures)
                {
                    EnsureFarmFeatureActivated(farmFeature);
                }
                foreach (var webAppId in farmFeatures.Children.Keys)
                {
                    var webAppFeatures = farmFeatures.Children[webAppId];
                    var webApp = SPUtil.GetWebApplication(webAppId);
                    foreach (var webApplicationFeature in webAppFeatures.ActivatedFeatures)
                    {
                        EnsureWebApplicationFeatureActivated(webApp, webApplicationFeature);
                    }
                    foreach (var siteId in webAppFeatures.Children.Keys)
                    {
                        var siteFeatures = webAppFeatures.Children[siteId];
                        using (var originalSite = new SPSite(siteId))
                        {
                            using (var site = originalSite.SystemAccount == null ? originalSite : new SPSite(originalSite.ID, originalSite.SystemAccount.UserToken))
                            {
                                // Site collection features are activated before any of its webs
                                // are opened.
                                foreach (var siteFeature in siteFeatures.ActivatedFeatures)
                                {
                                    EnsureSiteFeatureActivated(site, siteFeature);
                                }
                                foreach (var webId in siteFeatures.Children.Keys)
                                {
                                    var webFeatures = siteFeatures.Children[webId];
                                    using (var web = site.OpenWeb(webId))
                                    {
                                        foreach (var webFeature in webFeatures.ActivatedFeatures)
                                        {
                                            EnsureWebFeatureActivated(web, webFeature);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inventoried features that depend on this one are deactivated first, recursively. Only
        /// farm-scoped dependents are followed here; narrower ones are skipped because no web
        /// application, site or web is available in this call.
        /// </summary>
        public void EnsureFarmFeatureDeactivated(WSPFeatureDefinition featureDefinition)
        {
            foreach (var dependentFeature in DeploymentInventory.GetDependentFeatures(featureDefinition.Id))
            {
                if (dependentFeature.Scope == SPFeatureScope.Farm)
                    EnsureFarmFeatureDeactivated(dependentFeature);
            }
            DoConsoleAction(string.Format("Deactivating farm feature {0}", featureDefinition.Name), () => SPUtil.EnsureDeactivated(FarmWebService.Features, featureDefinition.Id));
            // Runs after every single deactivation, so a feature with two farm dependents triggers
            // three of these calls, one per recursion level.
            ExecuteJobsAndCleanupFailures();
        }

        public void EnsureWebApplicationFeatureDeactivated(SPWebApplication webApplication, WSPFeatureDefinition featureDefinition)
        {
            foreach (var dependentFeature in DeploymentInventory.GetDependentFeatures(featureDefinition.Id))
            {
                // Dependents are routed by scope: farm ones to the farm method, web application
                // ones to this same web application. Site and web dependents fall into default and
                // are ignored.
                switch (dependentFeature.Scope)
                {
                    case SPFeatureScope.Farm: EnsureFarmFeatureDeactivated(dependentFeature); break;
                    case SPFeatureScope.WebApplication: EnsureWebApplicationFeatureDeactivated(webApplication, dependentFeature); break;
                    default: break;
                }
            }
            DoConsoleAction(string.Format("Deactivating web application feature {0} at {1}", featureDefinition.Name,
                                          webApplication.GetUrl()),
                            () => SPUtil.EnsureDeactivated(webApplication.Features, featureDefinition.Id));
            ExecuteJobsAndCleanupFailures();
        }

        public void EnsureSiteFeatureDeactivated(SPSite site, WSPFeatureDefinition featureDefinition)
        {
            foreach (var dependentFeature in DeploymentInventory.GetDependentFeatures(featureDefinition.Id))
            {
                switch (dependentFeature.Scope)
                {
                    case SPFeatureScope.Farm: EnsureFarmFeatureDeactivated(dependentFeature); break;
                    // Wider-scope dependents use this site's own web application; site dependents
                    // stay on this site collection, and web-scoped ones are ignored.
                    case SPFeatureScope.WebApplication: EnsureWebApplicationFeatureDeactivated(site.WebApplication, dependentFeature); break;
                    case SPFeatureScope.Site: EnsureSiteFeatureDeactivated(site, dependentFeature); break;
                    default: break;
                }
            }
            DoConsoleAction(string.Format("Deactivating site feature {0} at {1}", featureDefinition.Name,
                                          site.Url),
                            () => SPUtil.EnsureDeactivated(site.Features, featureDefinition.Id));
            ExecuteJobsAndCleanupFailures();
        }

        public void EnsureWebFeatureDeactivated(SPWeb web, WSPFeatureDefinition featureDefinition)
        {
            foreach (var dependentFeature in DeploymentInventory.GetDependentFeatures(featureDefinition.Id))
            {
                switch (dependentFeature.Scope)
                {
                    case SPFeatureScope.Farm: EnsureFarmFeatureDeactivated(dependentFeature); break;
                    // Every scope is handled here, each mapped to this web's own site collection
                    // or web application, so a dependent is deactivated where this web lives.
                    case SPFeatureScope.WebApplication: EnsureWebApplicationFeatureDeactivated(web.Site.WebApplication, dependentFeature); break;
                    case SPFeatureScope.Site: EnsureSiteFeatureDeactivated(web.Site, dependentFeature); break;
                    case SPFeatureScope.Web: EnsureWebFeatureDeactivated(web, dependentFeature); break;
                    default: break;
                }
            }
            DoConsoleAction(string.Format("Deactivating web feature {0} at {1}", featureDefinition.Name,
                                          web.Url),
                            () => SPUtil.EnsureDeactivated(web.Features, featureDefinition.Id));
            ExecuteJobsAndCleanupFailures();
        }

        /// <summary>
        /// Returns false and logs a skip message when the definition is not installed in the farm,
        /// so activation passes over such a feature instead of trying to add it.
        /// </summary>
        private bool DoesFeatureExist(WSPFeatureDefinition featureDefinition)
        {
            if (SPFarm.Local.FeatureDefinitions.Exists(featureDefinition.Id))
                return true;

            Console.WriteLine(string.Format("Skipping feature activation since feature definition no longer exists: {0}",
                                            featureDefinition.Name));
            return false;
        }

        /// <summary>
        /// The existence check comes before the dependency walk, so a missing feature also skips
        /// its dependencies; each dependency is checked again in its own recursive call.
        /// </summary>
        public void EnsureFarmFeatureActivated(WSPFeatureDefinition featureDefinition)
        {
            if (!DoesFeatureExist(featureDefinition))
                return;
            // Dependencies recorded in the inventory are activated before this feature; only
            // farm-scoped ones can be placed from here.
            foreach (var dependency in DeploymentInventory.GetInventoriedActivationDependencies(featureDefinition))
            {
                if (dependency.Scope == SPFeatureScope.Farm)
                    EnsureFarmFeatureActivated(dependency);
            }
            DoConsoleAction(string.Format("Activating farm feature {0}", featureDefinition.Name), () => SPUtil.EnsureActivated(FarmWebService.Features, featureDefinition.Id));
            // After each activation this calls JobDefinitionExecuter.ExecuteJobDefinitions
            // directly, while deactivation goes through ExecuteJobsAndCleanupFailures.
            JobDefinitionExecuter.ExecuteJobDefinitions();
        }

        public void EnsureWebApplicationFeatureActivated(SPWebApplication webApplication, WSPFeatureDefinition featureDefinition)
        {
            if (!DoesFeatureExist(featureDefinition))
                return;
            foreach (var dependency in DeploymentInventory.GetInventoriedActivationDependencies(featureDefinition))
            {
                switch (dependency.Scope)
                {
                    case SPFeatureScope.Farm: EnsureFarmFeatureActivated(dependency); break;
                    // Farm dependencies go to the farm and web application ones to this web
                    // application; narrower scopes are ignored.
                    case SPFeatureScope.WebApplication: EnsureWebApplicationFeatureActivated(webApplication, dependency); break;
                    default: break;
                }
            }
            DoConsoleAction(string.Format("Activating web application feature {0} at {1}", featureDefinition.Name,
                                          webApplication.GetUrl()),
                            () => SPUtil.EnsureActivated(webApplication.Features, featureDefinition.Id));
            JobDefinitionExecuter.ExecuteJobDefinitions();
        }

        public void EnsureSiteFeatureActivated(SPSite site, WSPFeatureDefinition featureDefinition)
        {
            if (!DoesFeatureExist(featureDefinition))
                return;
            foreach (var dependency in DeploymentInventory.GetInventoriedActivationDependencies(featureDefinition))
            {
                switch (dependency.Scope)
                {
                    case SPFeatureScope.Farm: EnsureFarmFeatureActivated(dependency); break;
                    // A site's web application dependencies are placed on the web application that
                    // owns the site.
                    case SPFeatureScope.WebApplication: EnsureWebApplicationFeatureActivated(site.WebApplication, dependency); break;
                    case SPFeatureScope.Site: EnsureSiteFeatureActivated(site, dependency); break;
                    default: break;
                }
            }
            DoConsoleAction(string.Format("Activating site feature {0} at {1}", featureDefinition.Name,
                                          site.Url),
                            () => SPUtil.EnsureActivated(site.Features, featureDefinition.Id));
            JobDefinitionExecuter.ExecuteJobDefinitions();
        }

        public void EnsureWebFeatureActivated(SPWeb web, WSPFeatureDefinition featureDefinition)
        {
            if (!DoesFeatureExist(featureDefinition))
                return;
            foreach (var dependency in DeploymentInventory.GetInventoriedActivationDependencies(featureDefinition))
            {
                switch (dependency.Scope)
                {
                    case SPFeatureScope.Farm: EnsureFarmFeatureActivated(dependency); break;
                    // Wider-scope dependencies resolve through this web's own site collection and
                    // web application.
                    case SPFeatureScope.WebApplication: EnsureWebApplicationFeatureActivated(web.Site.WebApplication, dependency); break;
                    case SPFeatureScope.Site: EnsureSiteFeatureActivated(web.Site, dependency); break;
                    case SPFeatureScope.Web: EnsureWebFeatureActivated(web, dependency); break;
                    default: break;
                }
            }
            DoConsoleAction(string.Format("Activating web feature {0} at {1}", featureDefinition.Name,
                                          web.Url),
                            () => SPUtil.EnsureActivated(web.Features, featureDefinition.Id));
            JobDefinitionExecuter.ExecuteJobDefinitions();
        }
    }


}
