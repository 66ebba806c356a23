/*
 * Backs a page that shows the current web's property bag in an SPGridView and edits, deletes and
 * adds entries through SPUtils. GetProperties returns the bag unsorted. The grid's sort
 * expression, set to "Key" on the first request, makes DelegateDataSource order the rows. Handlers
 * that write set NeedsRedirect, and Page_PreRender then reloads the same URL.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using System.Security.Principal;
using Zensalix.SharePoint.Web.UI.WebControls;
using Zensalix.SharePoint.Features.Util;

namespace Zensalix.SharePoint.Features.Web.UI
{
    public class WebPropertiesEditor : Microsoft.SharePoint.WebControls.LayoutsPageBase
    {
        /// <summary>
        /// Set during this postback only by a handler that wrote to the bag, and checked in
        /// Page_PreRender.
        /// </summary>
        private bool NeedsRedirect = false;
        protected InputFormTextBox txtKey;
        protected InputFormTextBox txtValue;
        protected DelegateDataSource dsProperties;
        protected SPGridView gvProperties;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Sorting the grid passes the sort expression "Key" to the data source, which orders
            // the pairs by their Key property. Later requests keep the grid's own sort state.
            if (!IsPostBack) gvProperties.Sort("Key", SortDirection.Ascending);
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Redirecting to the same URL makes the browser load the page again, so the grid shows
            // the bag as it now stands.
            if (NeedsRedirect) Response.Redirect(Request.RawUrl);
        }

        protected void GetProperties(DelegateSelectArguments args)
        {
            // "from DictionaryEntry de" casts each entry of the bag, and keys and values become
            // their ToString text.
            args.Results =
                from DictionaryEntry de in Web.AllProperties
                select new KeyValuePair<string, string>(de.Key.ToString(), de.Value.ToString());
        }

        protected void UpdateProperty(DelegateUpdateArguments args)
        {
            string key = (string)args.Keys["Key"];
            string newValue = (string)args.Values["Value"];
            string oldValue = (string)args.OldValues["Value"];
            // An unchanged value is not written, and zero rows are reported.
            if (newValue == oldValue)
                args.ResultCount = 0;
            else
            {
                SPUtils.AddPropertyAndUpdate(Web, key, newValue);

                // Only a real write sets the redirect and reports one row.
                NeedsRedirect = true;
                args.ResultCount = 1;
            }
        }

        protected void DeleteProperty(DelegateDeleteArguments args)
        {
            string key = (string)args.Keys["Key"];
            SPUtils.RemovePropertyAndUpdate(Web, key);

            NeedsRedirect = true;
            args.ResultCount = 1;
        }

        protected void btnAdd_Click(object sender, System.EventArgs e)
        {
            string key = txtKey.Text, value = txtValue.Text;
            SPUtils.AddPropertyAndUpdate(Web, key, value);

            NeedsRedirect = true;
        }

    }

}
