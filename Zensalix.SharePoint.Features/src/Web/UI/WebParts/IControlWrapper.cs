namespace Zensalix.SharePoint.Features.Web.UI.WebParts
{
    using System.Web.UI;

    /// <summary>
    /// Hands the control a wrapper web part shows to a connected consumer.
    /// </summary>
    public interface IControlWrapper
    {
        Control WrappedControl { get; }
    }

    /// <summary>
    /// A wrapped control that receives the control of the part it is connected to.
    /// </summary>
    public interface IControlConsumer
    {
        void ConsumeControl(Control control);
    }
}
