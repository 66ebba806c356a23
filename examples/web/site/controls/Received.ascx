<%@ Control Language="C#" %>
<%@ Implements Interface="Zensalix.SharePoint.Features.Web.UI.WebParts.IControlConsumer" %>
<script runat="server">
    // A user control a user of the wrapper parts might write: it shows what its connection handed it.
    public void ConsumeControl(Control control)
    {
        received.Text = "Received " + control.GetType().Name + " " + control.ClientID + " from the connected part.";
    }
</script>
<p>A wrapped user control (<%= ClientID %>). <asp:Literal ID="received" runat="server" Text="Nothing received." /></p>
