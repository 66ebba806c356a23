using Microsoft.SharePoint;

namespace Zensalix.SharePoint
{
    /// <summary>
    /// Hands the feature's parent (the farm, web application, site or web its scope names) to the
    /// typed overloads, so receivers work with T instead of casting properties.Feature.Parent.
    /// </summary>
    public abstract class BaseFeatureReceiver<T> : SPFeatureReceiver where T : class
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            FeatureActivated(properties.Feature.Parent as T, properties);
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            FeatureDeactivating(properties.Feature.Parent as T, properties);
        }

        /// <summary>
        /// Does nothing unless overridden; a receiver overrides the events it handles.
        /// </summary>
        public virtual void FeatureActivated(T parent, SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureDeactivating(T parent, SPFeatureReceiverProperties properties)
        {
        }
    }
}
