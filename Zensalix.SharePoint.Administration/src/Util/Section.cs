/*
 * Describes a config section to register under configSections: its name, handler type, permission
 * and definition settings, and parent group, where null means top level. Section<T> fills the type
 * from T.
 */
using System;
using System.Configuration;

namespace Zensalix.SharePoint.Administration.Util
{
    public class Section : ISectionGroupElement
    {
        public SectionGroup Parent { get; set; }
        public string Name { get; set; }
        public Type Type { get; set; }
        public bool RequirePermission { get; set; }
        public ConfigurationAllowDefinition AllowDefinition { get; set; }
    }

    public class Section<T> : Section
        where T : ConfigurationSection
    {
        public Section()
        {
            this.Type = typeof(T);
        }
    }
}
