using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Zensalix.Office.Server.Search.FacetedSearch;
using Zensalix.Office.Server.Search.FacetedSearch.QueryRetrieval;
using Zensalix.Office.Server.Web.UI.WebParts;
using Zensalix.SharePoint.Web.UI;
using Zensalix.SharePoint.Web.UI.WebControls;

namespace Zensalix.Office.Server.Web.UI.UserControls
{
    /// <summary>
    /// From a user experience perspective, the search term is used to drive faceted results. 
    /// From a code perspective, the search term can be thought of as being a special case 
    /// of a facet. It does not have any associated options, so allowing the user to clear 
    /// the search term doesn't really make sense.
    /// </summary>
    public partial class SearchFacets : BaseSPUserControl
    {
        /// <summary>
        /// Hides the base Parent with a typed view; the cast throws unless this control is hosted
        /// directly by a FacetedSearchWebPart.
        /// </summary>
        public new FacetedSearchWebPart Parent
        {
            get
            {
                return (FacetedSearchWebPart)base.Parent;
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // SmartCMS Advanced Search uses window.location, which has the effect of dropping the postback data on submit
            // ... as a work-around, JavaScript moves the form input values to hidden fields in this control
            if (!IsPostBack)
            {
                // faceted search resets the area next to the searchbox to populate its own advanced search link
                // re-populate the search term in the searchbox to indicate the result set is based on this term
                ASB_TQS_AndQ_tb.Value = Request.QueryString["k"];
            }
            else
            {
                // this is probably the easiest way to ensure the facet (query) order is maintained.
                FacetedSearchContext.SaveToViewState(ViewState);
            }

            // Loops through the postback data to dynamically add the scope settings (same page or new page)
            //      SmartCMS (ASBControlsLib.dll) v.4.1.4.1
            foreach (string key in Request.Form.AllKeys)
            {
                // presence of the "textbox" hidden fields; when these values are POST'd, the postback data is
                // within window.location form variables, and is not actually submitted via form.submit()
                if (key.Contains("ASB_TQS_AndQ_tb"))
                {
                    // Each keyword field is copied only when the posted value is non-blank after
                    // trimming, so an empty post keeps the current hidden value.
                    SyncAdvancedSearchKeywordField(key, ASB_TQS_AndQ_tb);

                }
                else if (key.Contains("ASB_TQS_PhraseQ_tb"))
                {
                    SyncAdvancedSearchKeywordField(key, ASB_TQS_PhraseQ_tb);

                }
                else if (key.Contains("ASB_TQS_OrQ_tb"))
                {
                    SyncAdvancedSearchKeywordField(key, ASB_TQS_OrQ_tb);

                }
                else if (key.Contains("ASB_TQS_NotQ_tb"))
                {
                    SyncAdvancedSearchKeywordField(key, ASB_TQS_NotQ_tb);

                }
                else if (key.Contains("ASB_SS_scb_") || // search scope
                    key.Contains("ASB_SS_lcb_") ||      // location scope
                    key.Contains("ASB_PS_"))            // reporting scope - doesn't show up in the ascx
                {
                    // A key can be listed in AllKeys with no value, so null becomes an empty
                    // string before it is written out.
                    string value = Request.Form[key] ?? string.Empty;
                    // The key and the value are attribute-encoded so a posted quote or angle
                    // bracket cannot break out of the hidden input.
                    phScopeHiddenFields.Controls.Add(new LiteralControl(string.Format("<input id=\"{0}\" name=\"{0}\" type=\"hidden\" value=\"{1}\" />",
                        HttpUtility.HtmlAttributeEncode(key), HttpUtility.HtmlAttributeEncode(value))));
                }
                // the search-type parameter "adp.asbresulttype.aspx?sq=2" does not allow a postback value with the 
                // smartcms webpart; re-inject the related form input
                else if (!IsPostBack && key.Equals("ASB_ResType_Query") && string.IsNullOrEmpty(advSearchResTypeQueryHiddenField.Value))
                {
                    // This runs only on the first request and only while the hidden field is still
                    // empty, so a value set earlier is never overwritten.
                    advSearchResTypeQueryHiddenField.Value = Request.Form[key] ?? string.Empty;
                }
            }

            // Visibility follows the web part setting on every request, so turning it off hides
            // the panel without clearing its content.
            debugPanel.Visible = Parent.EnableDebugPanel;
            if (Parent.EnableDebugPanel)
            {
                IQueryRetriever queryRetriever = FacetedSearcher.GetQueryRetriever(Context);
                litQueryText.Text = queryRetriever.QueryText;
            }
        }

        /// <summary>
        /// Trims the posted value and writes it to the hidden field only when something is left, so
        /// whitespace-only input never clears a value.
        /// </summary>
        private void SyncAdvancedSearchKeywordField(string formKey, HiddenField hiddenField)
        {
            string value = (Request.Form[formKey] ?? string.Empty).Trim();
            if (value.Length > 0)
            {
                hiddenField.Value = value;
            }
        }

        private FacetedSearchContext _facetedSearchContext;
        protected FacetedSearchContext FacetedSearchContext
        {
            get
            {
                // Built once per request on first use, because building it consumes the pending
                // add or remove action in the hidden fields.
                if (_facetedSearchContext == null) _facetedSearchContext = InitializeFacetedSearchContext();
                return _facetedSearchContext;
            }
        }
        
        private FacetedSearchContext InitializeFacetedSearchContext()
        {
            // Starts from the facets saved by the previous postback; with nothing saved the
            // context begins empty.
            var facetedSearchContext = FacetedSearchContext.LoadFromViewState(ViewState);

            string targetFacetKey = targetFacetHiddenField.Value;
            string targetAction = targetActionHiddenField.Value;
            if (!String.IsNullOrEmpty(targetAction) && !String.IsNullOrEmpty(targetFacetKey))
            {
                // A malformed key, such as no underscore or a bad guid, throws here and the action
                // is ignored, leaving the saved facets unchanged.
                try
                {
                    bool add = targetAction.Equals("Add", StringComparison.InvariantCultureIgnoreCase);
                    // The target key has the form "<configuration guid>_<facet key>"; splitting
                    // into at most two parts keeps underscores inside the facet key.
                    string[] keys = targetFacetKey.Split(new char[] { '_' }, 2);
                    Guid configurationID = new Guid(keys[0]);
                    string facetKey = keys[1];
                    if (add) facetedSearchContext.AddActiveFacet(configurationID, facetKey);
                    else facetedSearchContext.RemoveActiveFacet(configurationID, facetKey);
                }
                catch {}
            }

            // Clears the action so the same add or remove is not applied again on the next
            // postback.
            targetFacetHiddenField.Value = null;
            targetActionHiddenField.Value = null;

            return facetedSearchContext;
        }

        protected FacetGroup CurrentFacetGroup;
        /// <summary>
        /// Returns null so it can be called from a data-binding expression to set the current item
        /// while rendering nothing.
        /// </summary>
        protected string SetCurrentFacetGroup(object facetGroup)
        {
            CurrentFacetGroup = (FacetGroup)facetGroup;
            return null;
        }

        protected Facet CurrentFacet;
        protected string SetCurrentFacet(object facet)
        {
            CurrentFacet = (Facet)facet;
            return null;
        }

        protected void GetFacetGroups(DelegateSelectArguments args)
        {
            // Failures from Execute are caught so the message shows in the control instead of
            // breaking the page; args.Results stays unset then.
            FacetedSearcher facetedSearcher = new FacetedSearcher(FacetedSearchContext, Parent.FacetProviderConfigurations);
            facetedSearcher.FacetResultsRowLimit = Parent.FacetResultsRowLimit;

            try
            {
                args.Results = facetedSearcher.Execute();
            }
            catch (Exception ex)
            {
                errorMessages.Visible = true;
                errorMessages.Controls.Add(new LiteralControl(ex.Message));
            }
        }
    }
}
