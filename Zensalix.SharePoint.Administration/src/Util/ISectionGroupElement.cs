namespace Zensalix.SharePoint.Administration.Util
{
    /// <summary>
    /// A section or section group declaration; its Parent is the group it is nested in, or null at
    /// the top of configSections.
    /// </summary>
    public interface ISectionGroupElement
    {
        SectionGroup Parent { get; set; }
    }
}
