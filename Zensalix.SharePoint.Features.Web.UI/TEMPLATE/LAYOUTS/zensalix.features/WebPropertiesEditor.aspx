<%@ Page Language="C#" Inherits="Zensalix.SharePoint.Features.Web.UI.WebPropertiesEditor, Zensalix.SharePoint.Features.Web.UI" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="Zensalix" Namespace="Zensalix.SharePoint.Web.UI.WebControls" Assembly="Zensalix.SharePoint" %>
<html>
<head><title>Web Properties</title></head>
<body>
  <form runat="server">
    <h1>Web Properties: <%= Web.Title %></h1>
    <p>
      Key <SharePoint:InputFormTextBox ID="txtKey" runat="server" />
      Value <SharePoint:InputFormTextBox ID="txtValue" runat="server" />
      <asp:Button ID="btnAdd" runat="server" Text="Add" OnClick="btnAdd_Click" />
    </p>
    <Zensalix:DelegateDataSource ID="dsProperties" runat="server" OnSelect="GetProperties" OnUpdate="UpdateProperty" OnDelete="DeleteProperty" />
    <SharePoint:SPGridView ID="gvProperties" runat="server" DataSourceID="dsProperties" DataKeyNames="Key" AutoGenerateColumns="false" AllowSorting="true">
      <Columns>
        <asp:BoundField DataField="Key" HeaderText="Key" SortExpression="Key" ReadOnly="true" />
        <asp:BoundField DataField="Value" HeaderText="Value" />
        <asp:CommandField ShowEditButton="true" ShowDeleteButton="true" />
      </Columns>
    </SharePoint:SPGridView>
  </form>
</body>
</html>
