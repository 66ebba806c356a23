<%@ Page Language="C#" %>
<%@ Register TagPrefix="Examples" Namespace="Zensalix.Examples.Web" Assembly="Zensalix.Examples.Web" %>
<%@ Register TagPrefix="Zensalix" Namespace="Zensalix.Office.Server.Web.UI.WebParts" Assembly="Zensalix.Office.Server" %>
<html>
<head><title>Search</title></head>
<body>
  <form method="get" action="default.aspx">
    <input name="k" value="<%= HttpUtility.HtmlAttributeEncode(Request.QueryString["k"]) %>" /> <input type="submit" value="Search" />
  </form>
  <form runat="server">
    <Examples:PartZone ID="Zone" runat="server">
      <Zensalix:FacetedSearchWebPart ID="FacetedSearch" runat="server" Title="Refine Results" />
    </Examples:PartZone>
  </form>
</body>
</html>
