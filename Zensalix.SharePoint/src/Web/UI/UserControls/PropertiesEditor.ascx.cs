/*
 * User control that lists, adds, edits and deletes string key/value pairs in one property bag,
 * chosen by Scope: either the current web's AllProperties or the farm's Properties. The overloads
 * that take DelegateSelectArguments, DelegateUpdateArguments and DelegateDeleteArguments act as
 * the select, update and delete handlers of a DelegateDataSource. Each handler passes its work to
 * a private helper with the same name, and that helper switches on Scope. Every change that is
 * written sets RedirectNeeded. Page_PreRender then redirects to the same URL, so the page is
 * loaded again by a plain GET request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using Zensalix.SharePoint.Util;
using Zensalix.SharePoint.Web.UI.WebControls;

namespace Zensalix.SharePoint.Web.UI.UserControls
{
    public class PropertiesEditor : BaseSPUserControl
    {
        protected Literal litDescription;
        protected InputFormTextBox txtKey;
        protected InputFormTextBox txtValue;
        protected DelegateDataSource dsProperties;
        protected SPGridView gvProperties;
        protected TextBox txtUpdateValue;

        /// <summary>
        /// Values corresponding to the scope of the web properties to be edited
        /// </summary>
        public enum PropertiesScope
        {
            /// <summary>
            /// Values corresponding to the scope of the web properties to be edited
            /// </summary>
            [Description("Site")]
            Web,
            /// <summary>
            /// Farm scope reaches SPFarm through the current web's site and its web application.
            /// </summary>
            Farm,
        }

        /// <summary>
        /// Set by an add, by a delete, and by an update whose value changed. It starts false on
        /// every request because the control is built again for each request.
        /// </summary>
        private bool RedirectNeeded = false;

        /// <summary>
        /// Indicates whether the web editor is displaying web level or farm 
        /// level properties (Default: Web)
        /// </summary>
        public PropertiesScope Scope { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The grid is sorted by Key only on the first load. On postbacks the grid keeps
            // whatever sort state it already had.
            if (!IsPostBack)
                this.gvProperties.Sort("Key", SortDirection.Ascending);
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Redirecting to RawUrl turns the postback into a fresh GET request. A browser refresh
            // then does not resend the change, and because IsPostBack is false again, Page_Load
            // reapplies the Key sort.
            if (RedirectNeeded)
                Response.Redirect(Request.RawUrl);
            litDescription.Visible = Scope == PropertiesScope.Web;
        }

        protected void btnAdd_Click(object sender, EventArgs e)
        {
            this.AddProperty(this.txtKey.Text, this.txtValue.Text);
            RedirectNeeded = true;
        }

        #region Grid Event Handlers
        protected void GetProperties(DelegateSelectArguments args)
        {
            // Each DictionaryEntry is turned into a KeyValuePair<string, string> through ToString,
            // so the grid gets Key and Value fields no matter what object types the bag stores.
            args.Results = this.GetProperties()
                .Cast<DictionaryEntry>()
                .Select(de => new KeyValuePair<string, string>(de.Key.ToString(), de.Value.ToString()))
                .ToArray();
        }

        protected void UpdateProperty(DelegateUpdateArguments args)
        {
            string key = (string)args.Keys["Key"];
            string value = (string)args.Values["Value"];
            string oldValue = (string)args.OldValues["Value"];

            // don't update if the value hasn't changed
            if (value == oldValue)
            {
                // Reports that no rows were affected and leaves RedirectNeeded false, so nothing
                // is written and no redirect happens.
                args.ResultCount = 0;
                return;
            }

            // Calls the private string overload, which is chosen by parameter types over this
            // handler.
            UpdateProperty(key, value);
            args.ResultCount = 1;
            RedirectNeeded = true;
        }

        protected void DeleteProperty(DelegateDeleteArguments args)
        {
            string key = (string)args.Keys["Key"];
            DeleteProperty(key);
            args.ResultCount = 1;
            RedirectNeeded = true;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Returns the property bag for the current scope
        /// </summary>
        /// <returns>Returns a Hashtable for the property bag</returns>
        private Hashtable GetProperties()
        {
            // Both bags are returned as Hashtables, so the select handler reads either scope the
            // same way.
            switch (this.Scope)
            {
                case PropertiesScope.Web:
                    return this.Web.AllProperties;
                case PropertiesScope.Farm:
                    return this.Web.Site.WebApplication.Farm.Properties;
                default:
                    // Reached only when Scope holds a value outside the two defined members, for
                    // example (PropertiesScope)2.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Unlike GetProperties, a Scope value that is not defined matches no case here, so nothing
        /// is written and no exception is thrown.
        /// </summary>
        private void UpdateProperty(string key, string value)
        {
            switch (this.Scope)
            {
                case PropertiesScope.Web:
                    this.Web.AddPropertyAndUpdate(key, value);
                    break;
                case PropertiesScope.Farm:
                    var farm = this.Web.Site.WebApplication.Farm;
                    farm.Properties[key] = value;
                    // The indexer assignment changes only the in-memory farm object; farm.Update
                    // is what saves the Properties table.
                    farm.Update();
                    break;
            }
        }

        private void DeleteProperty(string key)
        {
            switch (this.Scope)
            {
                case PropertiesScope.Web:
                    this.Web.RemovePropertyAndUpdate(key);
                    break;
                case PropertiesScope.Farm:
                    var farm = this.Web.Site.WebApplication.Farm;
                    // Hashtable.Remove does nothing when the key is absent, and Update still runs
                    // after it.
                    farm.Properties.Remove(key);
                    farm.Update();
                    break;
            }
        }

        /// <summary>
        /// Writes exactly as UpdateProperty(string, string) does. For farm scope, the indexer
        /// assignment overwrites any value already stored under the key.
        /// </summary>
        private void AddProperty(string key, string value)
        {
            switch (this.Scope)
            {
                case PropertiesScope.Web:
                    this.Web.AddPropertyAndUpdate(key, value);
                    break;
                case PropertiesScope.Farm:
                    var farm = this.Web.Site.WebApplication.Farm;
                    farm.Properties[key] = value;
                    farm.Update();
                    break;
            }
        }
        #endregion
    }
}
