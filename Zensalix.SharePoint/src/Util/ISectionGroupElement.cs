namespace Zensalix.SharePoint.Util
{
    /// <summary>
    /// Denotes a class as either a SectionGroup or a specific SectionGroup&lt;T&gt; constructed with the type 
    /// of the specific corresponding <see cref="System.Configuration.ConfigurationSectionGroup"/>
    /// </summary>
    public interface ISectionGroupElement
    {
        /// <summary>
        /// The section group that contains this element, so nested groups can be walked upward.
        /// </summary>
        SectionGroup Parent { get; set; }
    }
}
