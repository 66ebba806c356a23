/*
 * Shows a prompt with a tool pane link when no user control path is set, and otherwise defers to
 * the wrapping base part.
 */
namespace Zensalix.SharePoint.Features.Web.UI.WebParts
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml.Serialization;
    using System.Runtime.InteropServices;

    [Guid("aec79f30-c441-4b33-b1a9-bef457cd952a"), XmlRoot(Namespace = "Zensalix.SharePoint.Features.Web.UI.WebParts.SPControlWrapperWebPart")]
    public class SPControlWrapperWebPart : ControlWrapperWebPart
    {
        protected override void CreateChildControls()
        {
            // With no path, the base CreateChildControls is not called at all.
            if (string.IsNullOrEmpty(WrappedUserControlVirtualPath))
            {
                Controls.Add(new LiteralControl(
                    string.Format("Configure the virtual path to the user control to wrap in the {0}", GetToolPaneLink("tool pane"))));
            }
            else
            {
                base.CreateChildControls();
            }
        }

        protected string GetToolPaneLink(string msg)
        {
            // Builds an anchor whose script opens the edit tool pane for this part's ID, with msg
            // as the link text.
            return string.Format("<a href=\"javascript:MSOTlPn_ShowToolPane2('Edit','{0}');\">{1}</a>", ID, msg);
        }
    }
}
