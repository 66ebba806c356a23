using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace Zensalix.SharePoint.Web.UI.WebParts
{
    /// <summary>
    /// Loads a user control and drives it as the IWebPartEditor&lt;T&gt; of the part it edits. The
    /// part is kept here rather than read from an editor zone.
    /// </summary>
    public class UserControlEditorPart : EditorPart
    {
        private readonly string _userControlVirtualPath;
        private Control _editor;

        public UserControlEditorPart(string userControlVirtualPath, WebPart webPartToEdit)
        {
            _userControlVirtualPath = userControlVirtualPath;
            WebPartToEdit = webPartToEdit;
        }

        public new WebPart WebPartToEdit { get; private set; }

        protected override void CreateChildControls()
        {
            _editor = Page.LoadControl(_userControlVirtualPath);
            Controls.Add(_editor);
        }

        /// <summary>
        /// Leaves out EditorPart's check for an editor zone: this part keeps the part it edits
        /// itself, so it also serves on a page that has no zone (Mono's System.Web has none).
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
        }

        public override bool ApplyChanges()
        {
            return (bool)CallEditor("ApplyChanges");
        }

        public override void SyncChanges()
        {
            CallEditor("SyncChanges");
        }

        /// <summary>
        /// Hands the control the part to edit, then calls the method; the editor's own exception
        /// reaches the caller as it was thrown.
        /// </summary>
        private object CallEditor(string method)
        {
            EnsureChildControls();
            var contract = _editor.GetType().GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IWebPartEditor<>));
            try
            {
                contract.GetProperty("WebPartToEdit").SetValue(_editor, WebPartToEdit, null);
                return contract.GetMethod(method).Invoke(_editor, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
