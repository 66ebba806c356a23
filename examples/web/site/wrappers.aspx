<%@ Page Language="C#" %>
<%@ Register TagPrefix="Examples" Namespace="Zensalix.Examples.Web" Assembly="Zensalix.Examples.Web" %>
<%@ Register TagPrefix="Zensalix" Namespace="Zensalix.SharePoint.Features.Web.UI.WebParts" Assembly="Zensalix.SharePoint.Features" %>
<html>
<head>
  <title>Control wrappers</title>
  <script type="text/javascript">function MSOTlPn_ShowToolPane2(mode, id) { location.search = '?edit=1'; }</script>
</head>
<body>
  <form runat="server">
    <Examples:PartZone ID="Zone" runat="server" Connections="Provider:Consumer">
      <Zensalix:ControlWrapperWebPart ID="Provider" runat="server" Title="Provider" WrappedUserControlVirtualPath="~/controls/Received.ascx" />
      <Zensalix:ControlWrapperWebPart ID="Consumer" runat="server" Title="Consumer" WrappedUserControlVirtualPath="~/controls/Received.ascx" />
      <Zensalix:SPControlWrapperWebPart ID="Unset" runat="server" Title="Not configured" />
    </Examples:PartZone>
  </form>
</body>
</html>
