/*
 * Section whose configuration type is fixed by its generic argument, set when it is constructed.
 */
using System.Configuration;
using Zensalix.SharePoint.Administration.Util;
namespace Zensalix.SharePoint.ASPNet35Upgrade
{
    public class Section<T> : Section where T : ConfigurationSection
    {
        public Section()
        {
            Type = typeof(T);
        }
    }
}
