/*
 * Contract for an editor bound to a WebPart subtype T, with apply and sync operations.
 */
using System.Web.UI.WebControls.WebParts;

namespace Zensalix.SharePoint.Web.UI.WebParts
{
    public interface IWebPartEditor<T> where T : WebPart
    {
        T WebPartToEdit { get; set; }

        bool ApplyChanges();

        void SyncChanges();
    }
}
