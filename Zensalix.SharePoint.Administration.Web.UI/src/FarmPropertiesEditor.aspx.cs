/*
 * Lists, edits, adds and deletes entries in the local farm's property bag. GetProperties feeds the
 * data source string key/value pairs sorted by key, while UpdateProperty, DeleteProperty and
 * btnAdd_Click write to Farm.Properties, call Farm.Update and set NeedsRedirect. Page_PreRender
 * then redirects to the same URL, so the page reloads showing the saved state.
 */
using System;
using System.Linq;
using Microsoft.SharePoint.ApplicationPages;
using Microsoft.SharePoint.WebControls;
using Zensalix.SharePoint.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using Zensalix.SharePoint.Administration.Util;

namespace Zensalix.SharePoint.Administration.Web.UI
{
    public class FarmPropertiesEditor : GlobalAdminPageBase
    {
        protected InputFormTextBox txtKey;
        protected InputFormTextBox txtValue;
        protected DelegateDataSource dsProperties;

        /// <summary>
        /// Set by any write and read in Page_PreRender, which runs after the postback event
        /// handlers.
        /// </summary>
        private bool NeedsRedirect = false;

        protected void Page_PreRender(Object sender, EventArgs e)
        {
            // The redirect makes the browser reload the page with a GET, so the grid shows the
            // stored values.
            if (NeedsRedirect) Response.Redirect(Request.RawUrl);
        }

        protected SPFarm Farm
        {
            get
            {
                if (_farm == null) _farm = SPFarm.Local;
                return _farm;
            }
        }
        SPFarm _farm;

        protected void GetProperties(DelegateSelectArguments args)
        {
            // Each entry's key and value are turned into strings with ToString.
            var props = from de in Farm.Properties.Cast<System.Collections.DictionaryEntry>() 
                        select new System.Collections.Generic.KeyValuePair<string, string>(de.Key.ToString(), de.Value.ToString());

            var sortExpression = args.Arguments.SortExpression;
            // For example, "Key DESC" sorts descending, because the match ignores case. An empty
            // expression, or any other, sorts ascending.
            var queryBase =
                !string.IsNullOrEmpty(sortExpression) && sortExpression.EndsWith("desc", StringComparison.InvariantCultureIgnoreCase)
                ? props.OrderByDescending(p => p.Key)
                : props.OrderBy(p => p.Key);

            args.Results = queryBase;
        }

        protected void UpdateProperty(DelegateUpdateArguments args)
        {
            string Key = (string)args.Keys["Key"];
            string Value = (string)args.Values["Value"];
            string OldValue = (string)args.OldValues["Value"];

            // An unchanged value reports zero rows and skips Update and the redirect.
            if (Value == OldValue)
            {
                args.ResultCount = 0;
                return;
            }

            Farm.Properties[Key] = Value;
            Farm.Update();
            NeedsRedirect = true;
            args.ResultCount = 1;
        }

        protected void DeleteProperty(DelegateDeleteArguments args)
        {
            string Key = (string)args.Keys["Key"];

            Farm.Properties.Remove(Key);
            Farm.Update();
            NeedsRedirect = true;
            args.ResultCount = 1;
        }

        protected void btnAdd_Click(object sender, EventArgs e)
        {
            var key = txtKey.Text;
            var value = txtValue.Text;

            // The indexer overwrites the value when the key already exists.
            Farm.Properties[key] = value;
            Farm.Update();

            NeedsRedirect = true;
        }
    }
}
