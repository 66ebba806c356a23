<%@ Control Language="C#" Inherits="Zensalix.SharePoint.Features.Web.UI.UserControls.ListSelector, Zensalix.SharePoint.Features.Web.UI" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:RadioButtonList ID="rblSiteLocation" runat="server" AutoPostBack="true">
  <asp:ListItem Value="0" Text="This site" Selected="True" />
  <asp:ListItem Value="1" Text="Another site" />
</asp:RadioButtonList>
<asp:PlaceHolder ID="phRemoteSiteUrl" runat="server">
  <p>Site URL <SharePoint:InputFormTextBox ID="txtRemoteSiteUrl" runat="server" AutoPostBack="true" /></p>
</asp:PlaceHolder>
<asp:Panel ID="pnlRemoteSiteValidationMessage" runat="server" Visible="false" CssClass="ms-error" />
<asp:PlaceHolder ID="phListAndView" runat="server">
  <p>List <asp:DropDownList ID="ddlList" runat="server" DataValueField="Id" DataTextField="Name" AutoPostBack="true" /></p>
  <p>View <asp:DropDownList ID="ddlView" runat="server" DataValueField="Id" DataTextField="Name" /></p>
</asp:PlaceHolder>
