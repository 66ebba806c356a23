// Stand-in for SharePoint's page classes, controls, utilities and stsadm contract (not
// SharePoint): plain ASP.NET Web Forms classes with the members this solution calls.
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>A page under /_layouts/ (or /_admin/) that runs in the context of the web its URL names.</summary>
    public class LayoutsPageBase : Page
    {
        protected virtual bool RequireSiteAdministrator { get { return false; } }

        public SPWeb Web { get { return SPContext.Current.Web; } }
        public new SPSite Site { get { return SPContext.Current.Site; } }

        /// <summary>
        /// Refuses a user who is not a site collection administrator when the page requires one:
        /// an access-denied page (403), or the exception itself while access-denied handling is off.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            if (RequireSiteAdministrator && !Web.CurrentUser.IsSiteAdmin)
            {
                var message = string.Format("Access denied: {0} is not a site collection administrator of {1}.", Web.CurrentUser.LoginName, Site.Url);
                if (SPSecurity.CatchAccessDeniedException) throw new HttpException(403, message);
                throw new UnauthorizedAccessException(message);
            }
            base.OnPreInit(e);
        }
    }

    public class InputFormTextBox : TextBox
    {
    }

    public class SPGridView : GridView
    {
    }
}

namespace Microsoft.SharePoint.ApplicationPages
{
    /// <summary>A Central Administration page: only its site collection administrators, the farm's administrators, may open it.</summary>
    public class GlobalAdminPageBase : Microsoft.SharePoint.WebControls.LayoutsPageBase
    {
        protected override bool RequireSiteAdministrator { get { return true; } }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPRedirectFlags
    {
        Default = 0,
        UseSource = 1
    }

    public static class SPUtility
    {
        /// <summary>With UseSource, goes to the request's Source parameter when there is one.</summary>
        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context)
        {
            var source = (flags & SPRedirectFlags.UseSource) != 0 ? context.Request.QueryString["Source"] : null;
            context.Response.Redirect(string.IsNullOrEmpty(source) ? url : source);
            return true;
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public class SPLimitedWebPartManager : IDisposable
    {
        internal SPLimitedWebPartManager(SPWeb web) { Web = web; }

        public SPWeb Web { get; private set; }

        public void Dispose()
        {
            // Nothing to release: the manager holds no connection of its own.
        }
    }
}

namespace Microsoft.SharePoint.StsAdmin
{
    public interface ISPStsadmCommand
    {
        string GetHelpMessage(string command);
        int Run(string command, StringDictionary keyValues, out string output);
    }
}
