<%@ Page Language="C#" Inherits="Zensalix.SharePoint.Web.UI.Pages.SitePropertiesEditor, Zensalix.SharePoint" %>
<%@ Register TagPrefix="Zensalix" TagName="PropertiesEditor" Src="~/_controltemplates/zensalix/PropertiesEditor.ascx" %>
<html>
<head><title>Site Properties</title></head>
<body>
  <form runat="server">
    <h1>Site Properties: <%= Web.Title %></h1>
    <Zensalix:PropertiesEditor ID="PropertiesEditor" runat="server" Scope="Web" />
  </form>
</body>
</html>
