/*
 * Enumerates two form modes: Display (0) and Edit (1).
 */
namespace Zensalix.SharePoint.Util
{
    public enum FormTypes
    {
        Display,
        Edit
    }
}
