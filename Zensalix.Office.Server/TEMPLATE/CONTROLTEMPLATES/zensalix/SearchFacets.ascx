<%@ Control Language="C#" Inherits="Zensalix.Office.Server.Web.UI.UserControls.SearchFacets, Zensalix.Office.Server" %>
<%@ Register TagPrefix="zensalix" Namespace="Zensalix.SharePoint.Web.UI.WebControls" Assembly="Zensalix.SharePoint" %>
<script runat="server">
    // Shows the facet's own renderer, such as a document type's icon, where it has one.
    protected void AddCustomRenderer(object sender, EventArgs e)
    {
        if (CurrentFacet.CustomRenderer != null) ((Control)sender).Controls.Add(CurrentFacet.CustomRenderer);
    }
</script>
<script type="text/javascript">
    // Marks the facet to add or remove, then posts the form back.
    function zensalixFacet_<%= ClientID %>(target, action) {
        var facet = document.getElementById('<%= targetFacetHiddenField.ClientID %>');
        facet.value = target;
        document.getElementById('<%= targetActionHiddenField.ClientID %>').value = action;
        facet.form.submit();
        return false;
    }
</script>
<asp:Panel ID="facetsPanel" runat="server">
    <asp:HiddenField ID="ASB_TQS_AndQ_tb" runat="server" />
    <asp:HiddenField ID="ASB_TQS_PhraseQ_tb" runat="server" />
    <asp:HiddenField ID="ASB_TQS_OrQ_tb" runat="server" />
    <asp:HiddenField ID="ASB_TQS_NotQ_tb" runat="server" />
    <asp:PlaceHolder ID="phScopeHiddenFields" runat="server" />
    <asp:HiddenField ID="advSearchResTypeQueryHiddenField" runat="server" />
    <asp:HiddenField ID="targetFacetHiddenField" runat="server" />
    <asp:HiddenField ID="targetActionHiddenField" runat="server" />
    <zensalix:DelegateDataSource ID="facetGroupsDataSource" runat="server" OnSelect="GetFacetGroups" />
    <asp:Repeater ID="facetGroupsRepeater" runat="server" DataSourceID="facetGroupsDataSource" EnableViewState="false">
        <ItemTemplate><%# SetCurrentFacetGroup(Container.DataItem) %>
            <h4><%# HttpUtility.HtmlEncode(CurrentFacetGroup.DisplayName) %></h4>
            <ul>
            <asp:Repeater ID="facetsRepeater" runat="server" DataSource="<%# CurrentFacetGroup.Facets %>">
                <ItemTemplate><%# SetCurrentFacet(Container.DataItem) %>
                    <li><asp:PlaceHolder ID="customRenderer" runat="server" OnDataBinding="AddCustomRenderer" />
                        <a href="#" style='<%# CurrentFacet.IsActive ? "font-weight: bold" : "" %>'
                            onclick='<%# HttpUtility.HtmlAttributeEncode(string.Format("return zensalixFacet_{0}(\"{1}\", \"{2}\");", ClientID,
                                HttpUtility.JavaScriptStringEncode(CurrentFacet.Configuration.ID + "_" + CurrentFacet.Key), CurrentFacet.IsActive ? "Remove" : "Add")) %>'
                            ><%# HttpUtility.HtmlEncode(CurrentFacet.DisplayName) %></a> (<%# CurrentFacet.Count %>)</li>
                </ItemTemplate>
            </asp:Repeater>
            </ul>
        </ItemTemplate>
    </asp:Repeater>
</asp:Panel>
<asp:Panel ID="errorMessages" runat="server" Visible="false" />
<asp:Panel ID="debugPanel" runat="server">Query: <asp:Literal ID="litQueryText" runat="server" Mode="Encode" /></asp:Panel>
