using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Configuration;
using System.Web.Configuration;
using System;
using System.Web;

namespace Zensalix.SharePoint.Administration.Util
{
    /// <summary>
    /// Fills in Type from the generic argument, so a section group's type cannot be left unset or
    /// drift from T.
    /// </summary>
    public class SectionGroup<T> : SectionGroup
        where T : ConfigurationSectionGroup
    {
        public SectionGroup()
        {
            this.Type = typeof(T);
        }
    }

    /// <summary>
    /// Same as SectionGroup&lt;T&gt;, for a single configuration section.
    /// </summary>
    public class Section<T> : Section
        where T : ConfigurationSection
    {
        public Section()
        {
            this.Type = typeof(T);
        }
    }
}
