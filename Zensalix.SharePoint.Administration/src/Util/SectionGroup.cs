/*
 * Describes a config section group by name, handler type and parent group, where null means
 * directly under configSections; SectionGroup<T> sets the type from T.
 */
using System;
using System.Configuration;

namespace Zensalix.SharePoint.Administration.Util
{
    public class SectionGroup : ISectionGroupElement
    {
        public SectionGroup Parent { get; set; }
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    public class SectionGroup<T> : SectionGroup
        where T : ConfigurationSectionGroup
    {
        public SectionGroup()
        {
            this.Type = typeof(T);
        }
    }
}
