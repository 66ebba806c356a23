/*
 * Extension helpers for SharePoint server code that switch security context and then read or
 * change webs, lists, content types, fields, groups, features and web part galleries. Property
 * updates, list creation and feature toggling run inside a DoAsSystemUser overload. These
 * overloads either impersonate the site collection's system account through the private DoAsUser
 * overload or reopen the web under elevated privileges. Lookups by id or by name turn the
 * collection indexer's ArgumentException into a null result or into a rethrown exception that
 * names the missing key. ProvisionLock is the only static state, and it serialises list creation
 * within the process.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Xml;
using System.Xml.Linq;


using WebPartPages = Microsoft.SharePoint.WebPartPages;
using System.Web;
using System.Web.UI;

namespace Zensalix.SharePoint.Util
{
    public static class SPUtils
    {
        #region Provisioning Helpers

        /// <summary>
        /// Static, so it is shared by every GetOrCreateList call in the AppDomain, whatever the web
        /// or list name.
        /// </summary>
        private static object ProvisionLock = new object();

        /// <summary>
        /// Runs the action with unsafe updates allowed and then restores the previous flag, also
        /// when the action throws.
        /// </summary>
        public static void DoUnsafeUpdate(this SPWeb web, Action action)
        {
            bool oldValue = web.AllowUnsafeUpdates;
            web.AllowUnsafeUpdates = true;
            try
            {
                action();
            }
            finally
            {
                web.AllowUnsafeUpdates = oldValue;
            }
        }

        #endregion

        #region Internal User Impersonation

        /// <summary>
        /// With CatchAccessDeniedException off, an access-denied failure inside the action reaches
        /// the caller as an exception instead of being handled by SharePoint. The previous setting
        /// is restored even when the action throws.
        /// </summary>
        public static void BypassCatchAccessDenied(Action action)
        {
            bool oldValue = SPSecurity.CatchAccessDeniedException;
            SPSecurity.CatchAccessDeniedException = false;

            try
            {
                action();
            }
            finally
            {
                SPSecurity.CatchAccessDeniedException = oldValue;
            }
        }

        #endregion

        #region LimitedWebPartManager Impersonation

        public static void DoWithLimitedWebPartManager(this SPFile file, Action<WebPartPages.SPLimitedWebPartManager> action)
        {
            // The manager is disposed by the using block, and its Web is disposed in the finally
            // before that, so the action must not keep the manager or its web for use after it
            // returns.
            using (var manager = file.GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared))
            {
                try
                {
                    action(manager);
                }
                finally
                {
                    manager.Web.Dispose();
                }
            }
        }

        #endregion

        #region System & Standard User Impersonation

        /// <summary>
        /// site.SystemAccount is read inside the elevated block, so the lookup runs with elevated
        /// rights before DoAsUser opens the site with that account's token.
        /// </summary>
        public static void DoAsSystemUser(this SPSite site, Action<SPSite> action)
        {
            SPSecurity.RunWithElevatedPrivileges(() => site.DoAsUser(site.SystemAccount, action));
        }

        /// <summary>
        /// Returns null when reading SystemAccount raises UnauthorizedAccessException and the flag
        /// is false. BypassCatchAccessDenied is what lets that exception reach the catch here.
        /// </summary>
        public static SPUser GetSystemUser(this SPSite site, bool throwUnauthorizedAccessException)
        {
            SPUser user = null;
            BypassCatchAccessDenied(() =>
                {
                    try
                    {
                        user = site.SystemAccount;
                    }
                    catch(UnauthorizedAccessException ex)
                    {
                        if (throwUnauthorizedAccessException)
                            throw ex;
                    }
                });

            return user;
        }

        public static void DoAsSystemUser(this SPWeb web, Action<SPWeb> action)
        {
            // The system user is resolved before elevation, under the caller's own context, and
            // failure is tolerated because of the false argument. A null result selects the reopen
            // branch below.
            var systemUser = web.Site.GetSystemUser(false);

            SPSecurity.RunWithElevatedPrivileges(() =>
                {
                    // If the system account is available, then create a site, retrieve the user's token as the system account,
                    // then re-open the web using their user token within a site
                    if (systemUser != null)
                    {
                        // Run action as system user
                        web.DoAsUser(systemUser, action);
                    }
                    else // Otherwise re-open the web under elevated privileges
                    {
                        // Because this runs inside RunWithElevatedPrivileges, the new SPSite is
                        // opened under the elevated identity. Both objects are created here and
                        // disposed when the action returns.
                        using (var site = new SPSite(web.Url))
                        using (var systemWeb = site.OpenWeb(web.ID))
                        {
                            action(systemWeb);
                        }
                    }
                });
        }

        public static void DoUnsafeUpdateAsSystemUser(this SPWeb web, Action<SPWeb> action)
        {
            // The unsafe-update flag is set on the web that the action receives, which may be a
            // reopened web rather than the caller's. It is restored after the action.
            DoAsSystemUser(web, (systemWeb) =>
                {
                    systemWeb.DoUnsafeUpdate(() => action(systemWeb));
                });
        }

        /// <summary>
        /// The isNewSite flag is dropped. The action gets either the caller's site or a temporary
        /// one that is disposed when it returns, so it must not keep the site.
        /// </summary>
        public static void DoAsUser(this SPSite site, SPUser user, Action<SPSite> action)
        {
            SPUtils.DoAsUser(site, user, (impersonatedSite, isNewSite) => action(impersonatedSite));
        }

        /// <summary>
        /// When a new site was opened, the web is reopened in it by ID and disposed afterwards.
        /// Otherwise the caller's own web is passed through unchanged.
        /// </summary>
        public static void DoAsUser(this SPWeb web, SPUser user, Action<SPWeb> action)
        {
            SPUtils.DoAsUser(web.Site, user,
                (impersonatedSite, isNewSite) =>
                {
                    if (isNewSite)
                    {
                        using (var impersonatedWeb = impersonatedSite.OpenWeb(web.ID))
                            action(impersonatedWeb);
                    }
                    else
                    {
                        action(web);
                    }
                });
        }

        /// <summary>
        /// isNewSite is true only when the site was opened by DoAsUser for this call and will be
        /// disposed after the callback.
        /// </summary>
        private delegate void SPSiteActionInternal(SPSite site, bool isNewSite);

        /// <summary>
        /// A site with a null UserToken never takes the shortcut, so it is always reopened with the
        /// user's token.
        /// </summary>
        private static void DoAsUser(SPSite site, SPUser user, SPSiteActionInternal action)
        {
            // If the site's user token is identical to the user's token, then simply perform the action
            if ((site.UserToken != null) && (site.UserToken.CompareUser(user.UserToken)))
            {
                action(site, false);
            }
            else
            {
                // Otherwise, open the site using the user's token
                using (var impersonatedSite = new SPSite(site.ID, user.UserToken))
                    action(impersonatedSite, true);
            }
        }

        #endregion

        #region Properties Manipulation

        /// <summary>
        /// Writes both the property bag and AllProperties so either API sees the value. Neither
        /// store is persisted until Update is called, as AddPropertiesAndUpdate does.
        /// </summary>
        public static void AddProperty(this SPWeb web, string key, string value)
        {
            web.Properties[key] = value;
            web.AllProperties[key] = value;
        }

        /// <summary>
        /// The property bag entry is set to null rather than removed. The key leaves AllProperties
        /// only when the web is updated.
        /// </summary>
        public static void RemoveProperty(this SPWeb web, string key)
        {
            web.AllProperties.Remove(key);
            web.Properties[key] = null;
        }

        public static void AddPropertyAndUpdate(this SPWeb web, string key, string value)
        {
            // Wraps the single pair in a dictionary so that one path does the elevation and the
            // update calls.
            var propertyDictionary = new Dictionary<string, string>(1);
            propertyDictionary.Add(key, value);
            AddPropertiesAndUpdate(web, propertyDictionary);
        }

        public static void AddPropertiesAndUpdate(this SPWeb web, IDictionary<string, string> properties)
        {
            // Every pair is written on the system-account web with unsafe updates allowed. Both
            // update calls are needed: systemWeb.Update persists AllProperties and
            // Properties.Update persists the property bag.
            web.DoUnsafeUpdateAsSystemUser((systemWeb) =>
            {
                foreach (var pair in properties)
                    SPUtils.AddProperty(systemWeb, pair.Key, pair.Value);

                systemWeb.Update();
                systemWeb.Properties.Update();
            });
        }

        public static void RemovePropertyAndUpdate(this SPWeb web, string key)
        {
            web.RemovePropertiesAndUpdate(key);
        }

        /// <summary>
        /// Keys that do not exist are passed to Remove and set to null like any other key. An empty
        /// keys array still triggers both update calls.
        /// </summary>
        public static void RemovePropertiesAndUpdate(this SPWeb web, params string[] keys)
        {
            web.DoUnsafeUpdateAsSystemUser((systemWeb) =>
                {
                    foreach (var key in keys)
                        SPUtils.RemoveProperty(systemWeb, key);

                    systemWeb.Update();
                    systemWeb.Properties.Update();
                });
        }

        /// <summary>
        /// Reads the caller's web, not a system web, and returns null only when the key is absent.
        /// A present value is returned via ToString.
        /// </summary>
        public static string GetPropertyValue(this SPWeb web, string key)
        {
            if (web.AllProperties.ContainsKey(key))
                return web.AllProperties[key].ToString();
            else
                return null;
        }

        #endregion

        #region Farm Properties

        public static string GetFarmProperty(string key)
        {
            return GetFarmProperty<string>(key);
        }

        /// <summary>
        /// Reads the farm property bag under elevated privileges. A missing key yields default(T),
        /// for example 0 for int or null for string. A stored value of another type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public static T GetFarmProperty<T>(string key)
        {
            T value = default(T);
            SPSecurity.RunWithElevatedPrivileges(() =>
                {
                    var properties = SPFarm.Local.Properties;
                    if (properties.ContainsKey(key))
                        value = (T)properties[key];
                });
            return value;
        }

        #endregion

        #region Lists/Items Helpers

        // List Helpers

        public static SPList GetListByName(this SPWeb web, string listName, bool throwIfNotFound)
        {
            // The collection indexer signals a missing list with ArgumentException, which is the
            // only exception handled here.
            try
            {
                // Find the list with that name... and if it doesn't exist, an exception will be thrown
                var matchingList = web.Lists[listName];

                return matchingList;
            }
            catch (System.ArgumentException ex)
            {
                // The original exception is kept as the inner exception, so the indexer's message
                // is still available.
                if (throwIfNotFound)
                    throw new System.ArgumentException("Failed to find list with name '" + listName + "'", "listName", ex);

                return null;
            }
        }

        public static SPList GetListById(this SPWeb web, Guid listId, bool throwIfNotFound)
        {
            try
            {
                // Find the list with that id... and if it doesn't exist, an exception will be thrown
                var matchingList = web.Lists[listId];

                return matchingList;
            }
            catch (System.ArgumentException ex)
            {
                if (throwIfNotFound)
                    throw new System.ArgumentException("Failed to find list with id: '" + listId.ToString() + "'", "listId", ex);
                
                return null;
            }
        }

        public static SPList GetListByIdOrName(this SPWeb web, Guid? listId, string listName)
        {
            return GetListByIdOrName(web, listId, listName, true);
        }

        public static SPList GetListByIdOrName(this SPWeb web, Guid? listId, string listName, bool throwIfNotFound)
        {
            // The id wins whenever it has a value, and listName is then ignored, even if it names
            // a different list.
            if (listId != null)
                return web.GetListById(listId.Value, throwIfNotFound);
            else
                return web.GetListByName(listName, throwIfNotFound);
        }

        /// <summary>
        /// The lock only serialises callers in this process, so another server can still create the
        /// same list concurrently. A new list is returned from the caller's web, because the system
        /// web it was created in is disposed by then.
        /// </summary>
        public static SPList GetOrCreateList(this SPWeb web, string listName, string description, SPListTemplateType listTemplateType, Action<SPList> onListCreated)
        {
            // The existence check and the creation happen under the lock, so two callers in this
            // process cannot both see the list as missing and both add it.
            lock (ProvisionLock)
            {
                var list = web.GetListByName(listName, false);

                // If the list already exists, then simply return -- assuming its already configured
                if (list != null)
                    return list;

                web.DoAsSystemUser((systemWeb) =>
                    {
                        // Left set on the system web, which the action owns for the duration of
                        // the call.
                        systemWeb.AllowUnsafeUpdates = true;

                        // Create the list
                        var listId = systemWeb.Lists.Add(listName, description, listTemplateType);

                        // Fetch the new list from the system web
                        list = systemWeb.Lists[listId];

                        // See if there are any on-list-created additonal actions...
                        if (onListCreated != null)
                            onListCreated(list);
                    });

                // The list assigned inside the lambda is reread through the caller's web by ID,
                // which also gives it the caller's security context.
                return web.Lists[list.ID];
            }
        }

        // Content Types

        public static SPContentType GetContentTypeById(this SPWeb web, SPContentTypeId contentTypeId, bool throwIfNotFound)
        {
            try
            {
                // Same pattern as the list lookups: ArgumentException from the indexer means not
                // found.
                var contentType = web.ContentTypes[contentTypeId];

                return contentType;
            }
            catch(ArgumentException argEx)
            {
                if (throwIfNotFound)
                    throw new ArgumentException("Failed to find content type with id: '" + contentTypeId.ToString() + "'", "contentTypeId", argEx);

                return null;
            }
        }

        public static SPContentType GetContentTypeByName(this SPWeb web, string contentTypeName, bool throwIfNotFound)
        {
            try
            {
                var contentType = web.ContentTypes[contentTypeName];

                return contentType;
            }
            catch (ArgumentException argEx)
            {
                if (throwIfNotFound)
                    throw new ArgumentException("Failed to find content type with name '" + contentTypeName + "'", "contentTypeName", argEx);

                return null;
            }
        }

        /// <summary>
        /// A non-null id takes precedence over the name.
        /// </summary>
        public static SPContentType GetContentTypeByIdOrName(this SPWeb web, SPContentTypeId? contentTypeId, string contentTypeName, bool throwIfNotFound)
        {
            if (contentTypeId != null)
                return web.GetContentTypeById(contentTypeId.Value, throwIfNotFound);
            else
                return web.GetContentTypeByName(contentTypeName, throwIfNotFound);
        }

        public static SPContentType GetContentTypeByIdOrName(this SPWeb web, SPContentTypeId? contentTypeId, string contentTypeName)
        {
            return web.GetContentTypeByIdOrName(contentTypeId, contentTypeName, true);
        }

        public static string GetItemFormUrl(this SPListItem item, FormTypes formType)
        {
            // Joins the web URL without its trailing slash, the content type's form URL, the
            // URL-encoded list ID and the item ID. Any formType other than Edit selects the
            // display form. For item 7 the query ends in "&ID=7".
            return UrlUtils.EncodeSpaces(string.Format("{0}/{1}?List={2}&ID={3}",
                item.Web.Url.TrimEnd('/'),
                ((formType == FormTypes.Edit) ? item.ContentType.EditFormUrl : item.ContentType.DisplayFormUrl),
                System.Web.HttpUtility.UrlEncode(item.ParentList.ID.ToString()),
                item.ID));
        }

        #endregion

        #region Fields Helpers

        public static SPField GetFieldById(this SPFieldCollection fields, Guid fieldId, bool throwIfNotFound)
        {
            try
            {
                var field = fields[fieldId];

                return field;
            }
            catch(ArgumentException argEx)
            {
                if (throwIfNotFound)
                    throw new ArgumentException("Failed to find field with id '" + fieldId.ToString() + "'", "fieldId", argEx);

                return null;
            }
        }

        public static SPField GetFieldByName(this SPFieldCollection fields, string fieldName, bool throwIfNotFound)
        {
            try
            {
                // GetField is used rather than the indexer, and a name it cannot resolve is
                // reported through ArgumentException.
                var field = fields.GetField(fieldName);

                return field;
            }
            catch(ArgumentException argEx)
            {
                if (throwIfNotFound)
                    throw new ArgumentException("Failed to find field with name '" + fieldName + "'", "fieldName", argEx);
                
                return null;
            }
        }

        public static SPField GetFieldByIdOrName(this SPFieldCollection fields, Guid? fieldId, string fieldName)
        {
            return fields.GetFieldByIdOrName(fieldId, fieldName, true);
        }

        public static SPField GetFieldByIdOrName(this SPFieldCollection fields, Guid? fieldId, string fieldName, bool throwIfNotFound)
        {
            if (fieldId != null)
                return fields.GetFieldById(fieldId.Value, throwIfNotFound);
            else
                return fields.GetFieldByName(fieldName, throwIfNotFound);
        }

        #endregion

        #region Group Helpers

        public static SPGroup GetGroupById(this SPWeb web, int groupId)
        {
            // Only the web's associated groups are searched, not every group in the site
            // collection. None found returns null, and more than one match makes SingleOrDefault
            // throw InvalidOperationException.
            return web.AssociatedGroups
                       .Cast<SPGroup>()
                       .Where(g => g.ID == groupId)
                       .SingleOrDefault();
        }

        public static SPGroup GetGroup(this SPWeb web, string groupName)
        {
            return web.AssociatedGroups
                       .Cast<SPGroup>()
                       .Where(g => g.Name == groupName)
                       .SingleOrDefault();
        }

        #endregion

        #region Features Helpers

        public static bool IsActivated(this SPFeatureCollection features, Guid featureId)
        {
            // A linear scan of the activated features, matching on DefinitionId.
            return (features.Cast<SPFeature>()
                            .Where(f => f.DefinitionId.Equals(featureId))
                            .FirstOrDefault()) != null;
        }

        public static void EnsureActivated(this SPFeatureCollection features, Guid featureId)
        {
            // The check keeps Add from being called for a feature that is already active.
            if (!features.IsActivated(featureId))
                features.Add(featureId);
        }

        public static void EnsureDeactivated(this SPFeatureCollection features, Guid featureId)
        {
            if (features.IsActivated(featureId))
                features.Remove(featureId);
        }

        public static void EnsureFeaturesActivatedInAllChildren(this SPWebApplication webApp, bool throwExceptions, params Guid[] featureIds)
        {
            webApp.ToggleFeatureActivationsInAllChildren(true, throwExceptions, featureIds);
        }

        public static void EnsureFeaturesDeactivatedInAllChildren(this SPWebApplication webApp, bool throwExceptions, params Guid[] featureIds)
        {
            webApp.ToggleFeatureActivationsInAllChildren(false, throwExceptions, featureIds);
        }

        /// <summary>
        /// Runs elevated with access-denied handling disabled. It first sorts the requested
        /// features into site-scoped and web-scoped lists, then visits every site collection in the
        /// web application and, for web features, every web in each collection. Features with any
        /// other scope are ignored.
        /// </summary>
        public static void ToggleFeatureActivationsInAllChildren(this SPWebApplication webApp, bool activate, bool throwExceptions, params Guid[] featureIds)
        {
            BypassCatchAccessDenied(() =>
                {
                    SPSecurity.RunWithElevatedPrivileges(()=>
                        {
                            var siteFeatures = new List<Guid>();
                            var webFeatures = new List<Guid>();

                            // Sort the features by type
                            var definitions = SPFarm.Local.FeatureDefinitions;
                            // When throwExceptions is false, a feature whose definition lookup or
                            // scope read fails is skipped, and the rest are still sorted.
                            foreach (var featureId in featureIds)
                            {
                                try
                                {
                                    var featureDefinition = definitions[featureId];

                                    switch (featureDefinition.Scope)
                                    {
                                        case SPFeatureScope.Site:
                                            siteFeatures.Add(featureId);
                                            break;
                                        case SPFeatureScope.Web:
                                            webFeatures.Add(featureId);
                                            break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (throwExceptions) throw ex;
                                }
                            }

                            // Returns before enumerating any site when none of the ids resolved to
                            // a site or web scope.
                            if ((siteFeatures.Count == 0) && (webFeatures.Count == 0))
                                return;

                            // Each SPSite from the enumeration is disposed in the finally, whether
                            // or not the work on it succeeded.
                            foreach (SPSite site in webApp.Sites)
                            {
                                try
                                {
                                    // We need to open the site with the local system account so that will function regardless of webapp policy
                                    site.DoAsSystemUser((s) =>
                                    {
                                        // Toggle all site collection features
                                        foreach (var featureId in siteFeatures)
                                        {
                                            try
                                            {
                                                // Activate or deactivate is idempotent per feature
                                                // because of the IsActivated check inside
                                                // EnsureActivated and EnsureDeactivated.
                                                if (activate)
                                                    s.Features.EnsureActivated(featureId);
                                                else
                                                    s.Features.EnsureDeactivated(featureId);
                                            }
                                            catch (Exception feature_ex)
                                            {
                                                // Continue with the other features even in when not throwing
                                                if (throwExceptions) throw feature_ex;
                                            }
                                        }

                                        // Leaves only this site's lambda, so the outer loop
                                        // continues with the next site collection.
                                        if (webFeatures.Count == 0)
                                            return;

                                        try
                                        {
                                            // Toggle all web features -- we need to enumerate all of the nested webs as of course they are all 'shared' amongst the site collection
                                            foreach (SPWeb subWeb in s.AllWebs)
                                            {
                                                try
                                                {
                                                    foreach (var featureId in webFeatures)
                                                    {
                                                        try
                                                        {
                                                            if (activate)
                                                                subWeb.Features.EnsureActivated(featureId);
                                                            else
                                                                subWeb.Features.EnsureDeactivated(featureId);
                                                        }
                                                        catch (Exception feature_ex)
                                                        {
                                                            // Continue with the other features even in when not throwing
                                                            if (throwExceptions) throw feature_ex;
                                                        }
                                                    }
                                                }
                                                finally
                                                {
                                                    // Every web yielded by AllWebs is disposed here,
                                                    // including after a rethrown feature failure.
                                                    subWeb.Dispose();
                                                }
                                            }
                                        }
                                        catch (Exception allWeb_ex)
                                        {
                                            // Continue with the other features even in when not throwing
                                            if (throwExceptions) throw allWeb_ex;
                                        }
                                    });
                                }
                                catch (Exception site_ex)
                                {
                                    // Continue with the other sites
                                    if (throwExceptions) throw site_ex;
                                }
                                finally
                                {
                                    site.Dispose();
                                }
                            }
                        });
                });
        }

        #endregion

        #region Environment Detection

        /// <summary>
        /// True only when both named feature definitions exist in the local farm.
        /// </summary>
        public static bool IsMOSS()
        {
            var features = SPFarm.Local.FeatureDefinitions;

            return ((features["OssNavigation"] != null) && (features["Publishing"] != null));
        }

        public static bool IsCentralAdmin(this SPWeb web)
        {
            // All three conditions must hold: root web, that template name, and an administration
            // web application.
            return web.IsRootWeb && (web.WebTemplate == "CENTRALADMIN") && web.Site.WebApplication.IsAdministrationWebApplication;
        }

        public static bool IsMySite(this SPWeb web)
        {
            return web.WebTemplate == "SPSPERS";
        }

        public static bool IsMySiteHost(this SPWeb web)
        {
            return web.WebTemplate == "SPSMSITEHOST";
        }

        #endregion

        #region SP2010 Detection

        public static bool IsSP2010()
        {
            // Compares only the major part of the farm's build version with 14.
            return SPFarm.Local.BuildVersion.Major == 14;
        }

        #endregion

        #region Delete

        /// <summary>
        /// Only acts on a root web; on any other web the call does nothing.
        /// </summary>
        public static void RemoveWebPartsFromGallery(this SPWeb web, SPFeatureReceiverProperties properties)
        {
            if (web.IsRootWeb)
            {
                var elementDefs = properties.Definition.GetElementDefinitions(System.Globalization.CultureInfo.InvariantCulture);
                // Collects the Url attribute of every File element in the feature's element
                // manifests. That value is compared exactly with each gallery item's file name.
                var webparts = elementDefs.Cast<Microsoft.SharePoint.Administration.SPElementDefinition>()
                                            .SelectMany(e => e.XmlDefinition
                                                .ChildNodes.OfType<XmlElement>()
                                                .Where(n => n.Name.Equals("File"))
                                                .Select(n => n.Attributes["Url"].Value)).ToList();

                var list = web.GetCatalog(SPListTemplateType.WebPartCatalog);
                // The matches are copied into a list first, so deleting them does not alter the
                // collection being enumerated.
                var items = list.Items.Cast<SPListItem>().Where(li => webparts.Contains(li.File.Name)).ToList();

                // Deletes from the last match backwards.
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    items[i].Delete();
                }
            }
        }

        #endregion

        /// <summary>
        /// A null page is ignored. The check on the current ScriptManager keeps a second one from
        /// being added, and inserting at index 0 puts it ahead of the form's other controls.
        /// </summary>
        public static void EnsureScriptManager(this Page page)
        {
            if (page != null && ScriptManager.GetCurrent(page) == null)
            {
                page.Form.Controls.AddAt(0, new ScriptManager());
            }
        }
    }
}
