/*
 * Lists and edits the local farm's property bag through a grid bound to a delegate data source.
 * GetProperties turns each entry into a key/value string pair. UpdateProperty, DeleteProperty and
 * btnAdd_Click each change the bag and save it with Farm.Update, then set NeedsRedirect.
 * Page_PreRender then redirects to the same URL, so the page reloads with a plain GET after each
 * change.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.ApplicationPages;
using Zensalix.SharePoint.Web.UI.WebControls;

namespace Zensalix.SharePoint.Features.Web.UI
{
    public class FarmPropertiesEditor : GlobalAdminPageBase
    {
        /// <summary>
        /// Set by every handler that saved the farm; read in Page_PreRender, after the postback
        /// handlers have run.
        /// </summary>
        private bool NeedsRedirect = false;
        private SPFarm _farm = null;

        protected SPFarm Farm
        {
            get
            {
                // Resolved once per page instance and reused for every read and write in the
                // request.
                if (_farm == null) _farm = SPFarm.Local;
                return _farm;
            }
        }

        protected InputFormTextBox txtKey;
        protected InputFormTextBox txtValue;
        protected DelegateDataSource dsProperties;
        protected SPGridView gvProperties;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only on first load, so a sort the user picks on a later postback is kept.
            if (!IsPostBack) gvProperties.Sort("Key", SortDirection.Ascending);
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Redirecting after the handlers have saved reloads the page with a GET, so a browser
            // refresh does not repeat the write.
            if (NeedsRedirect)
            {
                Response.Redirect(Request.RawUrl);
            }
        }

        protected void GetProperties(DelegateSelectArguments args)
        {
            args.Results =
                from DictionaryEntry de in Farm.Properties
                select new KeyValuePair<string, string>(de.Key.ToString(), de.Value.ToString());
        }

        protected void UpdateProperty(DelegateUpdateArguments args)
        {
            string key = (string) args.Keys["Key"];
            string newValue = (string)args.Values["Value"];
            string oldValue = (string) args.OldValues["Value"];
            // An unchanged value skips the save and the redirect and reports zero rows.
            if (newValue == oldValue) 
                args.ResultCount = 0;
            else
            {
                // The indexer adds the key when it is absent, so an update can also create a
                // property.
                Farm.Properties[key] = newValue;
                Farm.Update();

                NeedsRedirect = true;
                args.ResultCount = 1;
            }
        }

        protected void DeleteProperty(DelegateDeleteArguments args)
        {
            string key = (string)args.Keys["Key"];
            Farm.Properties.Remove(key);
            Farm.Update();

            NeedsRedirect = true;
            args.ResultCount = 1;
        }

        protected void btnAdd_Click(object sender, EventArgs e)
        {
            string key = txtKey.Text, value = txtValue.Text;
            Farm.Properties[key] = value;
            Farm.Update();

            NeedsRedirect = true;
        }
    }
}
