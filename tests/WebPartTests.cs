/*
 * Drives the list-view and control-wrapper web parts and the ListSelector editor part without a
 * browser request. Selector opens the selector through Pages.Open, then uses reflection to replace
 * its private child controls with new ones holding the chosen location, remote URL and view.
 * ApplyChanges and SyncChanges then read those values. Shown runs the part's CreateChildControls
 * and joins the text of its literal children, and ViewId looks up a view's ID by its title in the
 * farm file.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Xunit;
using Zensalix.SharePoint.Features.Web.UI.UserControls;
using Zensalix.SharePoint.Features.Web.UI.WebParts;

namespace Zensalix.Tests
{
    /// <summary>Zensalix.SharePoint.Features' web parts and its Web.UI's ListSelector, with the controls their markup declares.</summary>
    public class WebPartTests
    {
        /// <summary>
        /// Keeps whatever control ConsumeControl is given, so a test can check which instance a
        /// consumer passed on.
        /// </summary>
        private class ReceivingControl : Control, IControlConsumer
        {
            public Control Received;

            public void ConsumeControl(Control control)
            {
                Received = control;
            }
        }

        private static void Set(object target, string field, object value)
        {
            // GetField returns null for a misspelled or public field, and SetValue then throws, so
            // the names must match the selector's private fields exactly.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static ListSelector Selector(ListViewWebPart part, string location, string remoteUrl, string viewTitle = null)
        {
            var selector = Pages.Open<ListSelector>("http://127.0.0.1:8080/_layouts/listview.aspx");
            var locations = new RadioButtonList();
            // The tests pass 0 for this site and 1 for a remote site.
            locations.Items.Add("0");
            locations.Items.Add("1");
            locations.SelectedValue = location;
            Set(selector, "rblSiteLocation", locations);
            Set(selector, "phRemoteSiteUrl", new PlaceHolder());
            Set(selector, "txtRemoteSiteUrl", new InputFormTextBox { Text = remoteUrl });
            Set(selector, "pnlRemoteSiteValidationMessage", new Panel { Visible = false });
            Set(selector, "phListAndView", new PlaceHolder());
            // Both dropdowns bind Id as the value and Name as the text.
            Set(selector, "ddlList", new DropDownList { DataValueField = "Id", DataTextField = "Name" });
            var views = new DropDownList { DataValueField = "Id", DataTextField = "Name" };
            // Only when a title is given is the view dropdown preselected with that view's ID;
            // otherwise it starts empty.
            if (viewTitle != null) views.Items.Add(new ListItem(viewTitle, ViewId(viewTitle).ToString()) { Selected = true });
            Set(selector, "ddlView", views);
            selector.WebPartToEdit = part;
            return selector;
        }

        private static Guid ViewId(string title)
        {
            // First throws when no View has the title, and when titles repeat, the first one in
            // document order wins.
            return System.Xml.Linq.XDocument.Load(TestFarm.FarmFile).Descendants("View").Where(v => (string)v.Attribute("Title") == title).Select(v => new Guid((string)v.Attribute("Id"))).First();
        }

        private static string Shown(Control part)
        {
            Pages.Call(part, "CreateChildControls");
            // Only LiteralControl children count, so other child controls add no text.
            return string.Join("", part.Controls.OfType<LiteralControl>().Select(c => c.Text));
        }

        [Fact]
        public void ListViewShowsTheViewPickedInTheListSelectorOfAnotherSite()
        {
            var part = new ListViewWebPart();
            // Location 1 with a remote URL and a chosen view must apply successfully, mark the
            // list as remote and store that view as the default.
            Assert.True(Selector(part, "1", "http://127.0.0.1:8080/sites/team", "By Owner").ApplyChanges());

            Assert.True(part.IsRemoteList);
            Assert.Equal(ViewId("By Owner"), part.DefaultViewId);
            // The regex removes the whitespace between tags, so the match does not depend on how
            // the table is indented.
            Assert.Contains("<tr><th>AssignedTo</th><th>Title</th></tr><tr><td>Alice Admin</td><td>Plan the kick-off</td></tr>",
                System.Text.RegularExpressions.Regex.Replace(Shown(part), @">\s+<", "><"));
        }

        [Fact]
        public void ListSelectorDefaultsToThisSitesFirstListAndOffersOnlySelectableViews()
        {
            // IsRemoteList starts true, so its becoming false shows that location 0 overrides it.
            var part = new ListViewWebPart { IsRemoteList = true };
            var selector = Selector(part, "0", "");
            // No list or view is chosen, so the selector falls back to this site's first list and
            // its All Documents view.
            Assert.True(selector.ApplyChanges());
            Assert.False(part.IsRemoteList);
            Assert.Equal(ViewId("All Documents"), part.DefaultViewId);
            Assert.Contains("Budget 2009.xlsx", Shown(part));

            // The remote site and web IDs are set while location 0 is selected, and the dropdowns
            // are still expected to be filled from the web those IDs name.
            part = new ListViewWebPart { IsRemoteList = true, RemoteSiteId = new Guid("10469cb2-c28b-4208-b520-07960d007f63"), RemoteWebId = new Guid("2b961dc9-47ba-4c0f-918d-f2192e1bffdf") };
            selector = Selector(part, "0", "");
            selector.SyncChanges();
            // The PreRender handler is invoked directly because no page lifecycle runs here.
            Pages.Call(selector, "Page_PreRender", selector, EventArgs.Empty);
            var lists = (DropDownList)selector.GetType().GetField("ddlList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(selector);
            var views = (DropDownList)selector.GetType().GetField("ddlView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(selector);
            Assert.Equal(new[] { "Tasks" }, lists.Items.Cast<ListItem>().Select(i => i.Text));
            // Only the views that can be selected are offered, so the list holds exactly these
            // two.
            Assert.Equal(new[] { "All Tasks", "By Owner" }, views.Items.Cast<ListItem>().Select(i => i.Text));
        }

        [Theory]
        [InlineData("", "Remote Site URL is required")]
        [InlineData("http://127.0.0.1:9999/nowhere", "The Web application at http://127.0.0.1:9999/nowhere could not be found.")]
        public void ListSelectorRefusesAMissingOrUnknownRemoteSite(string url, string message)
        {
            var part = new ListViewWebPart();
            var selector = Selector(part, "1", url);
            // A refused site returns false, shows the panel that started hidden with the message
            // as its first Literal, and leaves ListId unset.
            Assert.False(selector.ApplyChanges());
            var panel = (Panel)selector.GetType().GetField("pnlRemoteSiteValidationMessage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(selector);
            Assert.True(panel.Visible);
            Assert.StartsWith(message, ((Literal)panel.Controls[0]).Text);
            Assert.Null(part.ListId);
        }

        [Fact]
        public void ControlWrappersShowTheLoadErrorTheToolPaneLinkAndHandOnTheWrappedControl()
        {
            // With no HTTP context, the missing user control cannot load; the part is expected to
            // show some error text instead of throwing and to leave WrappedControl null.
            System.Web.HttpContext.Current = null;
            var page = new Page();
            var broken = new ControlWrapperWebPart { WrappedUserControlVirtualPath = "~/controls/Missing.ascx", Page = page };
            Assert.NotEmpty(Shown(broken));
            Assert.Null(broken.WrappedControl);

            // With no virtual path set, the text links to the tool pane using the part's own ID.
            Assert.Equal("Configure the virtual path to the user control to wrap in the <a href=\"javascript:MSOTlPn_ShowToolPane2('Edit','Unset');\">tool pane</a>",
                Shown(new SPControlWrapperWebPart { ID = "Unset" }));

            var provider = new ControlWrapperWebPart();
            var consumer = new ControlWrapperWebPart();
            var provided = new Literal();
            var receiving = new ReceivingControl();
            // Setting WrappedControl directly means no user control is loaded for either part.
            typeof(ControlWrapperWebPart).GetProperty("WrappedControl").SetValue(provider, provided, null);
            typeof(ControlWrapperWebPart).GetProperty("WrappedControl").SetValue(consumer, receiving, null);
            // The provider hands out its wrapped control, and the consumer passes it on to its own
            // wrapped control, which here implements IControlConsumer.
            consumer.ConsumeControl(provider.ProvideControl());
            Assert.Same(provided, receiving.Received);
        }
    }
}
