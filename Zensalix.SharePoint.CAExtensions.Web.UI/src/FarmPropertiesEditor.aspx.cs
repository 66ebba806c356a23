/*
 * Lists, edits, deletes and adds entries in the local farm's property bag. GetProperties,
 * UpdateProperty and DeleteProperty are callbacks for the delegate data source, while btnAdd_Click
 * handles the add button. Every write changes Farm.Properties and then calls Farm.Update to
 * persist it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.ApplicationPages;
using Zensalix.SharePoint.Web.UI.WebControls;

namespace Zensalix.SharePoint.CAExtensions.Web.UI
{
    public class FarmPropertiesEditor : GlobalAdminPageBase
    {
        private SPFarm _farm;
        protected SPFarm Farm
        {
            // Loaded once and cached, so every callback in the same request uses one SPFarm
            // object.
            get { return _farm ?? (_farm = SPFarm.Local); }
        }
        protected InputFormTextBox txtKey;
        protected InputFormTextBox txtValue;
        protected DelegateDataSource dsProperties;

        protected void GetProperties(DelegateSelectArguments args)
        {
            var list = Farm.Properties.Cast<DictionaryEntry>().Select(de =>
                new KeyValuePair<string, string>(de.Key.ToString(), de.Value.ToString()));
            Func<KeyValuePair<string, string>, string> keySelector = p => p.Key;
            var sortExpression = args.Arguments.SortExpression;
            // Only the suffix decides the direction, and the column name is ignored. For example,
            // "Key DESC" sorts keys descending, while an empty or other expression sorts them
            // ascending.
            if (!string.IsNullOrEmpty(sortExpression) && sortExpression.EndsWith("desc", StringComparison.InvariantCultureIgnoreCase))
                args.Results = list.OrderByDescending(keySelector);
            else
                args.Results = list.OrderBy(keySelector);
        }

        protected void UpdateProperty(DelegateUpdateArguments args)
        {
            var key = (string)args.Keys["Key"];
            var val = (string)args.Values["Value"];
            var oldVal = (string)args.OldValues["Value"];
            // If the value is unchanged, nothing is written and zero affected rows are reported.
            if (val == oldVal)
            {
                args.ResultCount = 0;
                return;
            }
            Farm.Properties[key] = val;
            Farm.Update();
            args.ResultCount = 1;
        }

        protected void DeleteProperty(DelegateDeleteArguments args)
        {
            var key = (string)args.Keys["Key"];
            Farm.Properties.Remove(key);
            Farm.Update();
            args.ResultCount = 1;
        }

        #region handlers
        protected void btnAdd_Click(object sender, EventArgs e)
        {
            var key = txtKey.Text;
            var val = txtValue.Text;
            // The indexer overwrites an existing key instead of rejecting the duplicate.
            Farm.Properties[key] = val;
            Farm.Update();
            // Redirecting to the same URL keeps a browser refresh from posting the form again.
            Response.Redirect(Request.RawUrl);
        }
        #endregion
    }
}
