/*
 * A web part that loads a user control from a configured virtual path and adds it as a child.
 * These parts can be connected, so that one part's wrapped control is passed to another part's
 * wrapped control when that control implements IControlConsumer.
 */
namespace Zensalix.SharePoint.Features.Web.UI.WebParts
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml.Serialization;
    using System.Runtime.InteropServices;
    using System.ComponentModel;
    using Zensalix.SharePoint.Web.UI.WebParts;

    [DefaultProperty("WrappedUserControlVirtualPath"), XmlRoot(Namespace = "Zensalix.SharePoint.Features.UI.WebParts.ControlWrapperWebPart"), Guid("ebcd7a69-fc5c-452a-9639-6c07969e6991")]
    public class ControlWrapperWebPart : WebEditableWebPart, IControlWrapper
    {
        /// <summary>
        /// Null until CreateChildControls loads a control successfully.
        /// </summary>
        public Control WrappedControl { get; private set; }

        [
            Category("Behavior"),
            Personalizable(PersonalizationScope.Shared),
            WebBrowsable(true),
            WebDescription("Specify the virtual path to the user control to load"),
            WebDisplayName("UserControl Virtual Path"),
        ]
        public virtual string WrappedUserControlVirtualPath
        { get; set; }

        [ConnectionProvider("Wrapped Control", "Control Provider", AllowsMultipleConnections=true)]
        public IControlWrapper ProvideControl()
        {
            return this;
        }

        [ConnectionConsumer("Wrapped Control", "Control Consumer", AllowsMultipleConnections=false)]
        public void ConsumeControl(IControlWrapper controlWrapper)
        {
            // Does nothing when this part has no wrapped control or that control is not a
            // consumer.
            var consumer = WrappedControl as IControlConsumer;
            if (consumer != null) consumer.ConsumeControl(controlWrapper.WrappedControl);
        }

        /// <summary>
        /// When loading fails, the exception message is shown as text in place of the control; the
        /// base call runs in either case.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (!string.IsNullOrEmpty(WrappedUserControlVirtualPath))
            {
                try
                {
                    WrappedControl = Page.LoadControl(WrappedUserControlVirtualPath);
                    Controls.Add(WrappedControl);
                }
                catch (Exception e)
                {
                    Controls.Add(new LiteralControl(e.Message));
                }
            }
            base.CreateChildControls();
        }
    }
}
