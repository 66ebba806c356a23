<%@ Control Language="C#" Inherits="Zensalix.Office.Server.Web.UI.UserControls.FacetedSearchEditor, Zensalix.Office.Server" %>
<p>Facet results row limit<br /><asp:TextBox ID="txtFacetResultsRowLimit" runat="server" Columns="6" /></p>
<p>Facet providers (XML)<br /><asp:TextBox ID="txtFacetProvidersXml" runat="server" TextMode="MultiLine" Rows="20" Columns="60" /></p>
<p><asp:CheckBox ID="cbxDebugPanel" runat="server" Text="Show the debug panel" /></p>
