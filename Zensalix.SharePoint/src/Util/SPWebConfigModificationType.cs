/*
 * Two values, Add (0) and Remove (1), that select one of two actions.
 */
namespace Zensalix.SharePoint.Util
{
    public enum SPWebConfigModificationType
    {
        Add,
        Remove
    }
}
