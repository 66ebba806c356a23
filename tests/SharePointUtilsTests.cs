/*
 * Exercises the web, list, field, group, property and feature helpers against the sample farm,
 * each test starting with TestFarm.Open so the names, IDs and counts it expects are those of that
 * farm. RootWeb opens a new site and web on every call, so a check made through a second RootWeb()
 * sees only what an update actually persisted. SavedWeb goes further and reads the farm file
 * itself, showing which elements an update wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;
using Zensalix.SharePoint.Administration;
using Zensalix.SharePoint.Util;

namespace Zensalix.Tests
{
    /// <summary>Zensalix.SharePoint's SPUtils on the sample farm.</summary>
    public class SharePointUtilsTests
    {
        /// <summary>
        /// Opens a new SPSite and web each time rather than reusing one, so a later call cannot
        /// read a change that exists only in memory.
        /// </summary>
        private static SPWeb RootWeb()
        {
            return new SPSite("http://127.0.0.1:8080/").OpenWeb();
        }

        private static XElement SavedWeb(string url)
        {
            // Single throws when no Web, or more than one, has the Url, which is given here
            // without a trailing slash.
            return XDocument.Load(TestFarm.FarmFile).Descendants("Web").Single(w => (string)w.Attribute("Url") == url);
        }

        [Fact]
        public void PropertiesAreSavedInBothBagsAndRemovedFromBoth()
        {
            TestFarm.Open();
            // The property is expected to be written twice, as a Property element and as a
            // LegacyProperty element of the saved web, and the next two asserts check each one
            // separately.
            RootWeb().AddPropertyAndUpdate("zensalix.theme", "Dark");
            var saved = SavedWeb("http://127.0.0.1:8080");
            Assert.Equal("Dark", saved.Elements("Property").Single(p => (string)p.Attribute("Key") == "zensalix.theme").Attribute("Value").Value);
            Assert.Single(saved.Elements("LegacyProperty"), p => (string)p.Attribute("Key") == "zensalix.theme");
            // Read back through a newly opened web, so the value has to come from what was saved.
            Assert.Equal("Dark", RootWeb().GetPropertyValue("zensalix.theme"));

            RootWeb().RemovePropertyAndUpdate("zensalix.theme");
            saved = SavedWeb("http://127.0.0.1:8080");
            // Elements() covers both the Property and LegacyProperty bags, so a key left behind in
            // either one fails the assert.
            Assert.DoesNotContain(saved.Elements(), p => (string)p.Attribute("Key") == "zensalix.theme");
            // A key that is gone reads back as null rather than throwing.
            Assert.Null(RootWeb().GetPropertyValue("zensalix.theme"));
        }

        [Fact]
        public void PropertyUpdatesRunAsTheSystemAccountAndRestoreUnsafeUpdates()
        {
            TestFarm.Open();
            var web = RootWeb();
            string user = null;
            // The delegate records the login and the unsafe-updates flag as they are inside the
            // elevated web, because after the call only the caller's web can be inspected.
            web.DoUnsafeUpdateAsSystemUser(systemWeb => user = systemWeb.CurrentUser.LoginName + (systemWeb.AllowUnsafeUpdates ? " unsafe" : ""));
            Assert.Equal("SHAREPOINT\\system unsafe", user);
            // Afterwards the caller's web still has its own user, and AllowUnsafeUpdates is false
            // again rather than left set.
            Assert.Equal("ZENSALIX\\alice", web.CurrentUser.LoginName);
            Assert.False(web.AllowUnsafeUpdates);
        }

        [Fact]
        public void FarmPropertiesAreReadByKey()
        {
            TestFarm.Open();
            Assert.Equal("Sample", SPUtils.GetFarmProperty("zensalix.environment"));
            Assert.Null(SPUtils.GetFarmProperty("missing"));
            // The stored value is a string, so asking for it as a Guid is expected to throw
            // InvalidCastException instead of parsing it or returning a default.
            Assert.Throws<InvalidCastException>(() => SPUtils.GetFarmProperty<Guid>("zensalix.environment"));
        }

        [Fact]
        public void LookupsReturnNullOrThrowWithTheNameWhenNothingMatches()
        {
            TestFarm.Open();
            var web = RootWeb();
            var gallery = web.GetListByName("Web Part Gallery", true);
            Assert.Null(web.GetListByName("Missing", false));
            // When the last argument is true, a miss throws, and the message starts with the
            // requested name in quotes.
            Assert.StartsWith("Failed to find list with name 'Missing'", Assert.Throws<ArgumentException>(() => web.GetListByName("Missing", true)).Message);
            // A valid ID finds the gallery even though the name passed with it matches no list.
            Assert.Equal(gallery.ID, web.GetListByIdOrName(gallery.ID, "Missing").ID);
            Assert.Null(web.GetListById(Guid.NewGuid(), false));

            // 0x0101 is the built-in Document content type ID, and the null name is not needed
            // when the ID matches.
            Assert.Equal("Document", web.GetContentTypeByIdOrName(new SPContentTypeId("0x0101"), null).Name);
            Assert.Null(web.GetContentTypeByName("Missing", false));
            // The lookup matches the display name, and the field it returns has a different
            // internal name: Created By maps to Author.
            Assert.Equal("Author", web.Fields.GetFieldByName("Created By", true).InternalName);
            // An unknown ID is expected to throw even though the name Title is supplied with it.
            Assert.Throws<ArgumentException>(() => web.Fields.GetFieldByIdOrName(Guid.NewGuid(), "Title"));
            Assert.Equal("Zensalix Home Members", web.GetGroupById(5).Name);
            // GetGroup returns null for an unknown name instead of throwing.
            Assert.Null(web.GetGroup("Missing"));
        }

        [Fact]
        public void GetOrCreateListCreatesTheListOnce()
        {
            TestFarm.Open();
            var created = 0;
            var web = RootWeb();
            // The callback counts how many times the list is created.
            var list = web.GetOrCreateList("Tasks", "Team tasks", SPListTemplateType.GenericList, l => created++);
            // The returned list belongs to the very web object passed in.
            Assert.Same(web, list.ParentWeb);
            // The second call goes through another web, so it must find the list from saved state;
            // created stays at 1, which shows the callback runs only when the list is created.
            var again = RootWeb().GetOrCreateList("Tasks", "Team tasks", SPListTemplateType.GenericList, l => created++);
            Assert.Equal(1, created);
            Assert.Equal(list.ID, again.ID);
        }

        [Fact]
        public void ItemFormUrlsUseTheContentTypeForms()
        {
            TestFarm.Open();
            var item = RootWeb().Lists["Web Part Gallery"].Items.First();
            // The edit URL is the EditForm under the Forms folder, followed by the escaped list ID
            // and the ID 1 of the first gallery item.
            Assert.Equal("http://127.0.0.1:8080/Forms/EditForm.aspx?List=" + Uri.EscapeDataString(item.ParentList.ID.ToString()) + "&ID=1", item.GetItemFormUrl(FormTypes.Edit));
            Assert.StartsWith("http://127.0.0.1:8080/Forms/DispForm.aspx?", item.GetItemFormUrl(FormTypes.Display));
            // Each space becomes %20, and the slashes stay as they are.
            Assert.Equal("/a%20b/c", UrlUtils.EncodeSpaces("/a b/c"));
        }

        [Fact]
        public void WebFeaturesAreToggledInEveryWebOfTheWebApplication()
        {
            TestFarm.Open();
            var webApplication = FeatureReceiverTests.ContentWebApplication();
            // Passing false means a failure is not thrown, and the random Guid names no installed
            // feature; the known feature is still expected to be active in every web of the site.
            webApplication.EnsureFeaturesActivatedInAllChildren(false, Config.CentralAdminCustomActionsFeatureID, Guid.NewGuid());
            Assert.All(new SPSite("http://127.0.0.1:8080/").AllWebs, w => Assert.True(w.Features.IsActivated(Config.CentralAdminCustomActionsFeatureID)));

            // Activation runs again on webs where the feature is already active, then
            // deactivation, after which no web of the site has the feature.
            webApplication.EnsureFeaturesActivatedInAllChildren(true, Config.CentralAdminCustomActionsFeatureID);
            webApplication.EnsureFeaturesDeactivatedInAllChildren(true, Config.CentralAdminCustomActionsFeatureID);
            Assert.All(new SPSite("http://127.0.0.1:8080/").AllWebs, w => Assert.False(w.Features.IsActivated(Config.CentralAdminCustomActionsFeatureID)));
        }

        [Fact]
        public void AFeatureThatFailsToActivateIsSkippedOrThrown()
        {
            TestFarm.Open();
            // Deleting elements.xml from the feature folder makes its activation fail with
            // FileNotFoundException.
            TestFarm.Feature(FeatureReceiverTests.WebPartFeatureFolder, folder => File.Delete(Path.Combine(folder, "elements.xml")));
            var webApplication = FeatureReceiverTests.ContentWebApplication();
            // The same failure is swallowed when the flag is false and rethrown when it is true,
            // and either way the feature is not left active on the site.
            webApplication.EnsureFeaturesActivatedInAllChildren(false, FeatureReceiverTests.WebPartFeature);
            Assert.Throws<FileNotFoundException>(() => webApplication.EnsureFeaturesActivatedInAllChildren(true, FeatureReceiverTests.WebPartFeature));
            Assert.False(new SPSite("http://127.0.0.1:8080/").Features.IsActivated(FeatureReceiverTests.WebPartFeature));
        }

        [Fact]
        public void EnvironmentChecksReadTheWebAndTheFarm()
        {
            TestFarm.Open();
            // The administration web application is expected to hold two sites, and only the first
            // root web counts as Central Administration.
            Assert.Equal(new[] { true, false }, SPAdministrationWebApplication.Local.Sites.Select(s => s.RootWeb.IsCentralAdmin()));
            Assert.False(RootWeb().IsCentralAdmin());
            // The sample farm matches neither edition check, and its root web is not a My Site.
            Assert.False(SPUtils.IsMOSS());
            Assert.False(SPUtils.IsSP2010());
            Assert.False(RootWeb().IsMySite());
        }
    }
}
