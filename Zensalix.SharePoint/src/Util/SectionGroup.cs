using System;
using System.Configuration;
using System.Web.Configuration;
using Microsoft.SharePoint.Administration;

namespace Zensalix.SharePoint.Util
{
    /// <summary>
    /// Extends the <see cref="System.Configuration.ConfigurationSectionGroup"/> 
    /// class for use in SharePoint solutions
    /// </summary>
    public class SectionGroup<T>
            : SectionGroup where T : ConfigurationSectionGroup
    {
        /// <summary>
        /// Records the concrete section group type so the base class can work with T.
        /// </summary>
        public SectionGroup()
        {
            this.Type = typeof(T);
        }
    }
}

namespace Zensalix.SharePoint.Util
{
    /// <summary>
    /// A configuration section group declaration: its type and the group it is nested in.
    /// </summary>
    public class SectionGroup : ISectionGroupElement
    {
        public SectionGroup Parent { get; set; }
        public Type Type { get; set; }
    }
}
