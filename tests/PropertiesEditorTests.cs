/*
 * Tests the web and farm property editor pages and the site editor's access check, using the Pages
 * helpers. Each test opens a page at a URL, changes properties through its handlers, then checks
 * the affected-row counts, the listing returned by Select and the pairs written to the saved farm
 * file.
 */
using System;
using System.Web;
using Xunit;
using Zensalix.SharePoint.Web.UI.Pages;
using Zensalix.SharePoint.Web.UI.UserControls;

namespace Zensalix.Tests
{
    /// <summary>
    /// The properties editor pages and control, driven as their markup joins them: a
    /// DelegateDataSource whose events call the handlers, and the Add button's click.
    /// </summary>
    public class PropertiesEditorTests
    {
        [Fact]
        public void SitePropertiesEditorListsAddsChangesAndDeletesTheWebsProperties()
        {
            // The URL under /projects makes the editor work on the Projects web, which is saved as
            // a Web element titled Projects.
            var editor = Pages.Open<PropertiesEditor>("http://127.0.0.1:8080/projects/_layouts/zensalix/SitePropertiesEditor.aspx");
            Pages.Add(editor, "zensalix.b", "two");
            Pages.Add(editor, "zensalix.a", "one");
            Assert.Equal(new[] { "zensalix.a=one", "zensalix.b=two" }, Pages.Select(editor));
            // The sort expression is passed through to the page, so "Key DESC" reverses the order.
            Assert.Equal(new[] { "zensalix.b=two", "zensalix.a=one" }, Pages.Select(editor, "Key DESC"));

            // An update whose new value equals the old one affects no rows; a real change affects
            // one.
            Assert.Equal(0, Pages.Update(editor, "zensalix.a", "one", "one"));
            Assert.Equal(1, Pages.Update(editor, "zensalix.a", "uno", "one"));
            Assert.Equal(1, Pages.Delete(editor, "zensalix.b"));

            Assert.Equal(new[] { "zensalix.a=uno" }, Pages.SavedProperties("Web", "Projects"));
        }

        [Fact]
        public void PropertiesEditorInFarmScopeEditsTheFarmsProperties()
        {
            var editor = Pages.Open<PropertiesEditor>("http://127.0.0.1:8080/_layouts/zensalix/SitePropertiesEditor.aspx");
            // Switched to farm scope after opening, the page edits the farm's properties, where
            // zensalix.environment starts as Sample.
            editor.Scope = PropertiesEditor.PropertiesScope.Farm;
            Pages.Add(editor, "zensalix.region", "North");
            Assert.Equal(1, Pages.Update(editor, "zensalix.environment", "Test", "Sample"));
            Assert.Equal(new[] { "zensalix.environment=Test", "zensalix.region=North" }, Pages.Select(editor));
            Assert.Equal(1, Pages.Delete(editor, "zensalix.region"));
            Assert.Equal(new[] { "zensalix.environment=Test" }, Pages.SavedProperties("Farm"));
        }

        [Fact]
        public void SitePropertiesEditorIsForSiteCollectionAdministratorsOnly()
        {
            // With another account as the current user, OnPreInit throws an HttpException carrying
            // 403; with the default user, the call below must complete without throwing.
            var page = Pages.Open<SitePropertiesEditor>("http://127.0.0.1:8080/_layouts/zensalix/SitePropertiesEditor.aspx", farm => farm.SetAttributeValue("CurrentUser", "ZENSALIX\\bob"));
            Assert.Equal(403, Assert.Throws<HttpException>(() => Pages.Call(page, "OnPreInit", EventArgs.Empty)).GetHttpCode());

            page = Pages.Open<SitePropertiesEditor>("http://127.0.0.1:8080/_layouts/zensalix/SitePropertiesEditor.aspx");
            Pages.Call(page, "OnPreInit", EventArgs.Empty);
        }

        [Theory]
        [InlineData(typeof(Zensalix.SharePoint.Administration.Web.UI.FarmPropertiesEditor))]
        [InlineData(typeof(Zensalix.SharePoint.CAExtensions.Web.UI.FarmPropertiesEditor))]
        [InlineData(typeof(Zensalix.SharePoint.Features.Web.UI.FarmPropertiesEditor))]
        public void FarmPropertiesPagesListAddChangeAndDeleteTheFarmsProperties(Type pageType)
        {
            // Open is generic, so it is called through reflection with the type given by
            // InlineData; null means no edit to the farm XML.
            var page = typeof(Pages).GetMethod("Open").MakeGenericMethod(pageType).Invoke(null, new object[] { "http://127.0.0.1:8080/_admin/FarmPropertiesEditor.aspx", null });
            // A null old value adds a new key and counts as one affected row.
            Assert.Equal(1, Pages.Update(page, "zensalix.region", "North", null));
            // In descending key order, region comes before environment.
            Assert.Equal(new[] { "zensalix.region=North", "zensalix.environment=Sample" }, Pages.Select(page, "Key DESC"));
            Assert.Equal(0, Pages.Update(page, "zensalix.region", "North", "North"));
            Assert.Equal(1, Pages.Update(page, "zensalix.region", "South", "North"));
            // Deleting the property that came with the test farm leaves only the one just added.
            Assert.Equal(1, Pages.Delete(page, "zensalix.environment"));
            Assert.Equal(new[] { "zensalix.region=South" }, Pages.SavedProperties("Farm"));
        }

        [Theory]
        [InlineData(typeof(Zensalix.SharePoint.Administration.Web.UI.WebPropertiesEditor))]
        [InlineData(typeof(Zensalix.SharePoint.Features.Web.UI.WebPropertiesEditor))]
        public void WebPropertiesPagesEditTheWebTheyRunIn(Type pageType)
        {
            // Opened under /projects, each page edits the Projects web.
            var page = typeof(Pages).GetMethod("Open").MakeGenericMethod(pageType).Invoke(null, new object[] { "http://127.0.0.1:8080/projects/_layouts/WebPropertiesEditor.aspx", null });
            Pages.Add(page, "zensalix.a", "one");
            Assert.Equal(1, Pages.Update(page, "zensalix.a", "uno", "one"));
            Assert.Equal(new[] { "zensalix.a=uno" }, Pages.Select(page));
            Assert.Equal(new[] { "zensalix.a=uno" }, Pages.SavedProperties("Web", "Projects"));
            Assert.Equal(1, Pages.Delete(page, "zensalix.a"));
            // After the delete, the Projects web has no saved properties left.
            Assert.Empty(Pages.SavedProperties("Web", "Projects"));
        }
    }
}
