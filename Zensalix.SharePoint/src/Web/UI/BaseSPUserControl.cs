/*
 * Base for SharePoint user controls: it caches the current SPContext for the lifetime of the
 * control, exposes its web and current user, and redirects through SPUtility.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

using System.Web.UI.WebControls;
using System.Web.UI;

namespace Zensalix.SharePoint.Web.UI
{
    public abstract class BaseSPUserControl : UserControl
    {
        private SPContext _spContext = null;

        protected SPContext SPContext
        {
            get
            {
                // Caches the first value read, so later changes to SPContext.Current are not seen.
                if (_spContext == null)
                    _spContext = SPContext.Current;

                return _spContext;
            }
        }

        protected SPWeb Web { get { return SPContext.Web; } }
        protected SPUser CurrentUser { get { return this.Web.CurrentUser; } }


        protected virtual void SmartRedirect()
        {
            this.SmartRedirect(null);
        }

        protected virtual void SmartRedirect(string defaultUrl)
        {
            // A null default falls back to the current raw request URL.
            if (defaultUrl == null)
                defaultUrl = this.Request.RawUrl;

            // UseSource lets a Source query parameter decide the target, with defaultUrl as the
            // fallback.
            SPUtility.Redirect(defaultUrl, SPRedirectFlags.UseSource, this.Context);
        }
    }
}
