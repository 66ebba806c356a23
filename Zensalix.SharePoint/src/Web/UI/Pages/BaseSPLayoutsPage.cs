using Microsoft.SharePoint.WebControls;

namespace Zensalix.SharePoint.Web.UI.Pages
{
    /// <summary>
    /// Base of this solution's pages under /_layouts/; they run in the context of the web their URL
    /// names.
    /// </summary>
    public class BaseSPLayoutsPage : LayoutsPageBase
    {
    }
}
