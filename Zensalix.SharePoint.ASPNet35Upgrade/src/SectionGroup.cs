/*
 * Section group whose configuration type comes from its generic argument, set once at
 * construction.
 */
using System.Configuration;
using Zensalix.SharePoint.Administration.Util;
namespace Zensalix.SharePoint.ASPNet35Upgrade
{
    public class SectionGroup<T> : SectionGroup where T : ConfigurationSectionGroup
    {
        public SectionGroup()
        {
            Type = typeof(T);
        }
    }
}
