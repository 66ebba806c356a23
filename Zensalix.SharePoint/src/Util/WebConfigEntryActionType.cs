/*
 * Declares an action kind with two members; in declaration order, Add has the value 0 and Remove
 * has 1.
 */
using System.Security;
using System.Xml.XPath;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Zensalix.SharePoint.Util
{
    public enum WebConfigEntryActionType
    {
        Add,
        Remove
    }
}
