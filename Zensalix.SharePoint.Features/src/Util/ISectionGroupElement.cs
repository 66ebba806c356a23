namespace Zensalix.SharePoint.Features.Util
{
    /// <summary>
    /// A section or section group declaration; its Parent is the group it is nested in.
    /// </summary>
    public interface ISectionGroupElement
    {
        SectionGroup Parent { get; set; }
    }
}
