namespace Zensalix.SharePoint.Features.Web.UI.WebParts
{
    using System;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls.WebParts;
    using Microsoft.SharePoint;
    using Zensalix.SharePoint.Web.UI.WebParts;

    /// <summary>
    /// Shows a view of a list of the current web, or of a web of another site collection, as its
    /// ListSelector editor chose them.
    /// </summary>
    [EditorPart("ListSelector", "List and View", "~/_controltemplates/zensalix.features/ListSelector.ascx")]
    public class ListViewWebPart : WebEditableWebPart
    {
        [Personalizable(PersonalizationScope.Shared)]
        public bool IsRemoteList { get; set; }

        [Personalizable(PersonalizationScope.Shared)]
        public Guid? RemoteSiteId { get; set; }

        [Personalizable(PersonalizationScope.Shared)]
        public Guid? RemoteWebId { get; set; }

        [Personalizable(PersonalizationScope.Shared)]
        public Guid? ListId { get; set; }

        [Personalizable(PersonalizationScope.Shared)]
        public Guid? DefaultViewId { get; set; }

        /// <summary>
        /// A view a user may pick: neither hidden nor someone's personal view.
        /// </summary>
        public static bool IsViewAvailableForSelection(SPView view)
        {
            return !view.Hidden && !view.PersonalView;
        }

        protected override void CreateChildControls()
        {
            if (ListId == null)
            {
                Controls.Add(new LiteralControl("Choose a list and a view in the tool pane"));
            }
            else if (IsRemoteList)
            {
                using (var site = new SPSite(RemoteSiteId.Value))
                using (var web = site.OpenWeb(RemoteWebId.Value))
                    AddView(web);
            }
            else
            {
                AddView(SPContext.Current.Web);
            }
            base.CreateChildControls();
        }

        /// <summary>
        /// The chosen view, or the list's default view when none is chosen or it is gone.
        /// </summary>
        private void AddView(SPWeb web)
        {
            var list = web.Lists[ListId.Value];
            var view = list.Views.Cast<SPView>().FirstOrDefault(v => v.ID == DefaultViewId) ?? list.DefaultView;
            Controls.Add(new LiteralControl(view.RenderAsHtml()));
        }
    }
}
