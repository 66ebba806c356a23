<%@ Page Language="C#" %>
<%@ Register TagPrefix="Examples" Namespace="Zensalix.Examples.Web" Assembly="Zensalix.Examples.Web" %>
<%@ Register TagPrefix="Zensalix" Namespace="Zensalix.SharePoint.Features.Web.UI.WebParts" Assembly="Zensalix.SharePoint.Features" %>
<html>
<head><title>List view</title></head>
<body>
  <form runat="server">
    <Examples:PartZone ID="Zone" runat="server">
      <Zensalix:ListViewWebPart ID="ListView" runat="server" Title="List View" />
    </Examples:PartZone>
  </form>
</body>
</html>
