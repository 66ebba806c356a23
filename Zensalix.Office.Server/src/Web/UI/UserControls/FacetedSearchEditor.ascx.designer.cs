namespace Zensalix.Office.Server.Web.UI.UserControls {
    
    
    public partial class FacetedSearchEditor {
        
        /// <summary>
        /// txtFacetResultsRowLimit control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.TextBox txtFacetResultsRowLimit;
        
        /// <summary>
        /// txtFacetProvidersXml control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.TextBox txtFacetProvidersXml;
        
        /// <summary>
        /// cbxDebugPanel control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.CheckBox cbxDebugPanel;
    }
}
