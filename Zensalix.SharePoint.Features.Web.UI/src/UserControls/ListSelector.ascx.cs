/*
 * Lets a user pick a list and one of its views, from either the current web or a web at a typed
 * URL, and writes that choice into a ListViewWebPart. SyncChanges loads the part's settings into
 * view state. On PreRender or ApplyChanges, EnsureState reads the posted radio button, URL and
 * dropdowns once per request, resolves the remote site and web ids, and checks the list and view.
 * If anything fails, Invalidate shows a message and blocks later steps. PreRender then rebinds the
 * dropdowns against the resolved web, and ApplyChanges copies the values to the part only when
 * they are valid.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Zensalix.SharePoint.Web.UI;
using Zensalix.SharePoint.Web.UI.WebParts;
using Zensalix.SharePoint.Features.Web.UI.WebParts;
using Zensalix.SharePoint.Features.Util;

namespace Zensalix.SharePoint.Features.Web.UI.UserControls
{
    public class ListSelector : BaseSPUserControl, IWebPartEditor<ListViewWebPart>
    {
        protected RadioButtonList rblSiteLocation;
        protected PlaceHolder phRemoteSiteUrl;
        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtRemoteSiteUrl;
        protected Panel pnlRemoteSiteValidationMessage;
        protected PlaceHolder phListAndView;
        protected DropDownList ddlList;
        protected DropDownList ddlView;

        #region View State Properties
        /// <summary>
        /// Kept in ViewState so the choice survives postbacks; an unset key reads as false.
        /// </summary>
        bool IsRemoteList
        {
            get { return GetViewStateValue<bool>("IsRemoteList"); }
            set { ViewState["IsRemoteList"] = value; }
        }

        Guid? RemoteSiteId
        {
            get { return GetViewStateValue<Guid?>("RemoteSiteId"); }
            set { ViewState["RemoteSiteId"] = value; }
        }

        Guid? RemoteWebId
        {
            get { return GetViewStateValue<Guid?>("RemoteWebId"); }
            set { ViewState["RemoteWebId"] = value; }
        }

        Guid? ListId
        {
            get { return GetViewStateValue<Guid?>("ListId"); }
            set { ViewState["ListId"] = value; }
        }

        Guid? DefaultViewId
        {
            get { return GetViewStateValue<Guid?>("DefaultViewId"); }
            set { ViewState["DefaultViewId"] = value; }
        }
        #endregion

        #region Misc Helpers

        /// <summary>
        /// Returns default(T) when the key is absent, so the Guid? properties read as null and the
        /// bool as false until set.
        /// </summary>
        T GetViewStateValue<T>(string key)
        {
            object value = ViewState[key];
            return value == null ? default(T) : (T)value;
        }

        /// <summary>
        /// Each call appends another Literal, so several failures in one request show several
        /// messages. The IsInvalidSite flag makes EnsureState return early for the rest of the
        /// request.
        /// </summary>
        void Invalidate(string message)
        {
            pnlRemoteSiteValidationMessage.Visible = true;
            pnlRemoteSiteValidationMessage.Controls.Add(new Literal { Text = message });
            IsInvalidSite = true;
        }

        /// <summary>
        /// Uses the dropdown value if there is one, else the stored ListId. Hidden lists are
        /// skipped. With no id, the loop breaks on the first visible list. An id that matches
        /// nothing also falls back to the first visible list. The result is null only when the web
        /// has no visible lists.
        /// </summary>
        SPList GetSelectedList(SPWeb web)
        {
            string listId = ddlList.SelectedValue;
            Guid? guid = String.IsNullOrEmpty(listId) ? ListId : new Guid(listId);

            SPList defaultList = null;
            foreach (SPList list in web.Lists)
            {
                if (list.Hidden)
                    continue;
                if (defaultList == null)
                    defaultList = list;
                if (!guid.HasValue)
                    break;
                if (list.ID.Equals(guid.Value))
                    return list;
            }
            return defaultList;
        }

        /// <summary>
        /// Same lookup as GetSelectedList, but when nothing matches it falls back to
        /// list.DefaultView instead of the first available view.
        /// </summary>
        SPView GetSelectedView(SPList list)
        {
            string viewId = ddlView.SelectedValue;
            Guid? guid = String.IsNullOrEmpty(viewId) ? DefaultViewId : new Guid(viewId);
            foreach (SPView view in list.Views)
            {
                if (!ListViewWebPart.IsViewAvailableForSelection(view))
                    continue;
                if (!guid.HasValue)
                    break;
                if (view.ID.Equals(guid.Value))
                    return view;
            }
            return list.DefaultView;
        }

        /// <summary>
        /// These are plain fields, not view state, so both reset on every request.
        /// </summary>
        bool IsInvalidSite = false, IsStateInitialized = false;
        #endregion

        /// <summary>
        /// Does its work at most once per request. It is skipped after SyncChanges or after a
        /// failure, so posted control values never overwrite those states.
        /// </summary>
        void EnsureState()
        {
            if (IsStateInitialized || IsInvalidSite)
                return;

            string source = rblSiteLocation.SelectedValue;
            // An empty value or "0" means the current web; any positive number means remote. These
            // match the "1"/"0" values set in Page_PreRender.
            IsRemoteList = !String.IsNullOrEmpty(source) && int.Parse(source) > 0;                

            if (IsRemoteList)
            {
                string siteUrl = txtRemoteSiteUrl.Text;
                if (String.IsNullOrEmpty(siteUrl))
                {
                    Invalidate("Remote Site URL is required");
                    return;
                }

                try
                {
                    // The site and web are opened from the URL only to capture their ids. Later
                    // requests reopen them by id. Any exception here, such as a bad URL, becomes
                    // the validation message.
                    using (SPSite site = new SPSite(siteUrl))
                    using (SPWeb remoteWeb = site.OpenWeb())
                    {
                        RemoteSiteId = site.ID;
                        RemoteWebId = remoteWeb.ID;
                        ValidateListAndView(remoteWeb);
                    }
                }
                catch (Exception ex)
                {
                    Invalidate(ex.Message);
                    return;
                }
            }
            else
            {
                ValidateListAndView(Web);
            }

            IsStateInitialized = true;
        }

        /// <summary>
        /// Records ListId and DefaultViewId for the chosen list. An invalid site leaves both
        /// unchanged.
        /// </summary>
        void ValidateListAndView(SPWeb web)
        {
            SPList list = GetSelectedList(web);
            if (list == null)
            {
                Invalidate("This site has no lists available for display");
                return;
            }
            ListId = list.ID;

            // Starts from the list's default view. A null guid never equals a view ID, so with no
            // posted or stored id the default view is kept.
            var view = list.DefaultView;
            string viewId = ddlView.SelectedValue;
            Guid? guid = String.IsNullOrEmpty(viewId) ? DefaultViewId : new Guid(viewId);
            foreach (SPView v in list.Views)
            {
                if (!ListViewWebPart.IsViewAvailableForSelection(v))
                    continue;
                if (v.ID.Equals(guid))
                {
                    view = v;
                    break;
                }
            }

            DefaultViewId = view.ID;
        }

        void PerformDataBinding(SPWeb web)
        {
            // Hidden lists are left out, as in GetSelectedList, so the dropdown offers the same
            // lists that method can return.
            ddlList.DataSource = (from SPList webList in web.Lists
                                  where !webList.Hidden
                                  select new { Id = webList.ID, Name = webList.Title }).ToArray();
            ddlList.DataBind();

            // A stored id missing from the bound items leaves the selection at its bound default.
            if (ListId != null)
            {
                string id = ListId.Value.ToString();
                if (ddlList.Items.FindByValue(id) != null) 
                    ddlList.SelectedValue = id;
            }
            else
            {
                ddlList.SelectedIndex = 0;
            }

            // Runs after the list selection above is set, so the view dropdown is filled from the
            // list now selected.
            SPList list = GetSelectedList(web);
            if (list == null)
                return;
            ddlView.DataSource = (from SPView view in list.Views
                                  where ListViewWebPart.IsViewAvailableForSelection(view)
                                  select new { Id = view.ID, Name = view.Title }).ToArray();
            ddlView.DataBind();

            if (DefaultViewId != null)
            {
                string id = DefaultViewId.Value.ToString();
                if (ddlView.Items.FindByValue(id) != null)
                    ddlView.SelectedValue = id;
            }
        }

        #region EventHandlers

        /// <summary>
        /// EnsureState runs first so posted values are captured before the controls are reset from
        /// view state.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            EnsureState();

            rblSiteLocation.SelectedValue = IsRemoteList ? "1" : "0";
            phRemoteSiteUrl.Visible = IsRemoteList;
            if (IsRemoteList)
            {
                if (!IsInvalidSite)
                {
                    try
                    {
                        // The ids are set here either by a successful EnsureState or by
                        // SyncChanges, since an invalid site skips this block.
                        using (SPSite site = new SPSite(RemoteSiteId.Value))
                        using (SPWeb web = site.OpenWeb(RemoteWebId.Value))
                        {
                            // Replaces whatever was typed with the web's own URL.
                            txtRemoteSiteUrl.Text = web.Url;
                            PerformDataBinding(web);
                        }
                    }
                    catch (Exception ex)
                    {
                        Invalidate(ex.Message);
                    }
                }
            }
            else
            {
                PerformDataBinding(Web);
            }
            // Also hides the dropdowns when the reopen just above failed.
            phListAndView.Visible = !IsInvalidSite;
        }
        #endregion

        #region IWebPartEditor Implementation

        public ListViewWebPart WebPartToEdit
        {
            get; 
            set;
        }

        /// <summary>
        /// Returning false leaves the web part unchanged.
        /// </summary>
        public bool ApplyChanges()
        {
            EnsureState();
            if (IsInvalidSite) 
                return false;

            WebPartToEdit.IsRemoteList = IsRemoteList;
            WebPartToEdit.RemoteSiteId = RemoteSiteId;
            WebPartToEdit.RemoteWebId = RemoteWebId;
            WebPartToEdit.ListId = ListId;
            WebPartToEdit.DefaultViewId = DefaultViewId;
            return true;
        }

        /// <summary>
        /// Marking state initialized keeps EnsureState from replacing the part's settings with
        /// control values later in the same request.
        /// </summary>
        public void SyncChanges()
        {
            IsRemoteList = WebPartToEdit.IsRemoteList;
            RemoteSiteId = WebPartToEdit.RemoteSiteId;
            RemoteWebId = WebPartToEdit.RemoteWebId;
            ListId = WebPartToEdit.ListId;
            DefaultViewId = WebPartToEdit.DefaultViewId;
            IsStateInitialized = true;
        }
        #endregion
    }
}
