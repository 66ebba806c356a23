namespace Zensalix.SharePoint.Features.Util
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    public static class SPUtils
    {
        /// <summary>
        /// Internal callback that also reports whether the site was newly opened under
        /// impersonation, so callers know if web references must be reopened.
        /// </summary>
        private delegate void SPSiteActionInternal(SPSite site, bool isNewSite);

        #region SPFeatureCollection extensions

        /// <summary>
        /// Linear scan of the activated features, matched on definition id.
        /// </summary>
        public static bool IsActivated(this SPFeatureCollection features, Guid featureId)
        {
            return (features.Cast<SPFeature>().FirstOrDefault(f => f.DefinitionId.Equals(featureId)) != null);
        }
        
        /// <summary>
        /// Adding only when absent avoids activating a feature that is already active.
        /// </summary>
        public static void EnsureActivated(this SPFeatureCollection features, Guid featureId)
        {
            if (!features.IsActivated(featureId))
                features.Add(featureId);
        }

        public static void EnsureDeactivated(this SPFeatureCollection features, Guid featureId)
        {
            if (features.IsActivated(featureId))
                features.Remove(featureId);
        }

        #endregion

        #region SPWeb extensions

        /// <summary>
        /// Returns true if the specified web is the Central Admin web.
        /// </summary>
        /// <param name="web"></param>
        /// <returns></returns>
        public static bool IsCentralAdmin(this SPWeb web)
        {
            return (
                        web.IsRootWeb &&
                        web.WebTemplate == "CENTRALADMIN" &&
                        web.Site.WebApplication.IsAdministrationWebApplication
                   );
        }

        /// <summary>
        /// Executes the specified action with unsafe updates enabled on the web.
        /// </summary>
        /// <param name="action"></param>
        public static void DoUnsafeUpdate(this SPWeb web, Action action)
        {
            // The previous flag is restored afterwards, also when the action throws.
            var unsafeFlag = web.AllowUnsafeUpdates;
            web.AllowUnsafeUpdates = true;
            try
            {
                action();
            }
            finally
            {
                web.AllowUnsafeUpdates = unsafeFlag;
            }
        }

        /// <summary>
        /// Runs the specified action as the system account impersonating the site.
        /// </summary>
        /// <param name="site"></param>
        /// <param name="action"></param>
        public static void DoAsSystemUser(this SPSite site, SPSiteAction action)
        {
            var systemUser = site.SystemAccount;
            // Elevation runs the code under the process identity; the site is then reopened with
            // the system account token.
            SPSecurity.RunWithElevatedPrivileges(delegate { DoAsUser(site, systemUser, action); });
        }

        /// <summary>
        /// Runs the specified action as the system account impersonating the site.
        /// </summary>
        /// <param name="web"></param>
        /// <param name="action"></param>
        public static void DoAsSystemUser(this SPWeb web, SPWebAction action)
        {
            var systemUser = web.Site.SystemAccount;
            SPSecurity.RunWithElevatedPrivileges(delegate { DoAsUser(web, systemUser, action); });
        }

        /// <summary>
        /// Executes the specified action with unsafe updates enabled on the web 
        /// including impersonation of the system account.
        /// </summary>
        /// <param name="action"></param>
        public static void DoUnsafeUpdateAsSystemUser(this SPWeb web, SPWebAction action)
        {
            // Impersonation runs first so that unsafe updates are enabled on the web the action
            // actually receives.
            DoAsSystemUser(web, delegate(SPWeb systemWeb) { systemWeb.DoUnsafeUpdate(delegate { action(systemWeb); }); });
        }

        /// <summary>
        /// Runs the specified action as the specified user impersonating the site.
        /// </summary>
        /// <param name="site"></param>
        /// <param name="user"></param>
        /// <param name="action"></param>
        public static void DoAsUser(this SPSite site, SPUser user, SPSiteAction action)
        {
            DoAsUser(site, user, delegate(SPSite impersonatedSite, bool isNewSite) { action(impersonatedSite); });
        }

        /// <summary>
        /// Runs the specified action as the specified user impersonating the site.
        /// </summary>
        /// <param name="web"></param>
        /// <param name="user"></param>
        /// <param name="action"></param>
        public static void DoAsUser(this SPWeb web, SPUser user, SPWebAction action)
        {
            DoAsUser(web.Site, user, delegate(SPSite impersonatedSite, bool isNewSite)
            {
                // When no impersonation took place the caller's web is reused; otherwise the web
                // must be reopened from the impersonated site, since the original is bound to the
                // old user.
                if (!isNewSite)
                {
                    action(web);
                    return;
                }
                // The reopened web is disposed here, so the action must not keep a reference to
                // it.
                using (var impersonatedWeb = impersonatedSite.OpenWeb(web.ID))
                {
                    action(impersonatedWeb);
                }
            });
        }

        private static void DoAsUser(SPSite site, SPUser user, SPSiteActionInternal action)
        {
            // A site already running as the requested user is reused instead of being opened
            // again; a null user token always leads to a new site.
            if (site.UserToken != null && site.UserToken.CompareUser(user.UserToken))
            {
                action(site, false);
                return;
            }
            // The impersonated site exists only for the call and is disposed afterwards.
            using (var impersonatedSite = new SPSite(site.ID, user.UserToken))
            {
                action(impersonatedSite, true);
            }
        }

        public static void AddProperty(this SPWeb web, string key, string value)
        {
            // The value is written to both Properties and AllProperties so that readers of either
            // bag see it.
            web.Properties[key] = value;
            web.AllProperties[key] = value;
        }

        public static void RemoveProperty(this SPWeb web, string key)
        {
            web.AllProperties.Remove(key);
            // Properties is cleared by assigning null rather than removing the key.
            web.Properties[key] = null;
        }

        /// <summary>
        /// A convenient method for setting a property on a 
        /// web's property bag using an unsafe update with 
        /// a system account.
        /// </summary>
        public static void AddPropertyAndUpdate(this SPWeb web, string key, string value)
        {
            var properties = new Dictionary<string, string>(1);
            properties.Add(key, value);
            AddPropertiesAndUpdate(web, properties);
        }

        /// <summary>
        /// A convenient method for setting properties on a 
        /// web's property bag using an unsafe update with 
        /// a system account.
        /// </summary>
        public static void AddPropertiesAndUpdate(this SPWeb web, IDictionary<string, string> properties)
        {
            web.DoUnsafeUpdateAsSystemUser(delegate(SPWeb systemWeb)
            {
                foreach (var property in properties)
                {
                    systemWeb.AddProperty(property.Key, property.Value);
                }
                // Update persists AllProperties; Properties.Update is needed on top of that for
                // the Properties bag.
                systemWeb.Update();
                systemWeb.Properties.Update();
            });
        }

        public static void RemovePropertyAndUpdate(this SPWeb web, string key)
        {
            web.RemovePropertiesAndUpdate(key);
        }

        /// <summary>
        /// A convenient method for removing properties from a 
        /// web's property bag using an unsafe update with 
        /// a system account.
        /// </summary>
        public static void RemovePropertiesAndUpdate(this SPWeb web, params string[] keys)
        {
            web.DoUnsafeUpdateAsSystemUser(delegate(SPWeb systemWeb)
            {
                foreach (var key in keys) systemWeb.RemoveProperty(key);
                systemWeb.Update();
                systemWeb.Properties.Update();
            });
        }

        /// <summary>
        /// Gets the value of the specified property in the web's AllProperties collection.
        /// </summary>
        public static string GetPropertyValue(this SPWeb web, string key)
        {
            // Reads AllProperties only; a missing key yields null, while a null stored value
            // throws on ToString.
            return web.AllProperties.ContainsKey(key) ? web.AllProperties[key].ToString() : null;
        }

        #endregion

        #region SPFarm extensions

        /// <summary>
        /// Returns the value of the specifed key in the SPFarm.Local 
        /// properties bag.
        /// </summary>
        public static string GetFarmProperty(string key)
        {
            return GetFarmProperty<string>(key);
        }

        /// <summary>
        /// Returns the value of the specified key in the SPFarm.Local 
        /// properties bag cast to the specified type.
        /// </summary>
        public static T GetFarmProperty<T>(string key)
        {
            T value = default(T);
            // The farm bag is read with elevated rights; the cast throws if the stored value is
            // not a T, and a missing key leaves default(T).
            SPSecurity.RunWithElevatedPrivileges(delegate {var properties = SPFarm.Local.Properties; if (properties.ContainsKey(key)) value = (T)properties[key]; });
            return value;
        }

        #endregion

    }
}
