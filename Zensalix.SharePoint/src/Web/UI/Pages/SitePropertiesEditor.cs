/*
 * A layouts page whose only member overrides RequireSiteAdministrator to return true, which marks
 * the page as needing a site administrator.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;

namespace Zensalix.SharePoint.Web.UI.Pages
{
    public class SitePropertiesEditor : BaseSPLayoutsPage
    {
        protected override bool RequireSiteAdministrator
        {
            get
            {
                return true;
            }
        }
    }
}
