using System.Configuration;
using Microsoft.SharePoint.Administration;

namespace Zensalix.SharePoint.Util
{
    /// <summary>
    /// Extends the <see cref="System.Configuration.ConfigurationSection"/> 
    /// class for use in SharePoint solutions
    /// </summary>
    public class Section<T>
        : Section where T : ConfigurationSection
    {
        /// <summary>
        /// Records the concrete configuration section type for the base class.
        /// </summary>
        public Section()
        {
            this.Type = typeof(T);
        }
    }
}

namespace Zensalix.SharePoint.Util
{
    /// <summary>
    /// A configuration section declaration: its type and the section group it sits in.
    /// </summary>
    public class Section : ISectionGroupElement
    {
        public SectionGroup Parent { get; set; }
        public System.Type Type { get; set; }
    }
}
