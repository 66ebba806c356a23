using System;

namespace Zensalix.SharePoint.Administration.Util
{
    /// <summary>
    /// The Parent chain sets where this group nests inside configSections; a null Parent means top
    /// level.
    /// </summary>
    public class SectionGroup : ISectionGroupElement
    {
        public SectionGroup Parent { get; set; }
        public string Name { get; set; }
        public Type Type { get; set; }
    }
}
