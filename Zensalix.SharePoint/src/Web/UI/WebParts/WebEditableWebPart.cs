using System;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;

namespace Zensalix.SharePoint.Web.UI.WebParts
{
    /// <summary>
    /// A web part whose editor parts are declared by [EditorPart] attributes on its class: an
    /// EditorPart type, or a user control that implements IWebPartEditor&lt;T&gt;.
    /// </summary>
    public class WebEditableWebPart : WebPart
    {
        public override EditorPartCollection CreateEditorParts()
        {
            var editorParts = new List<EditorPart>();
            foreach (EditorPartAttribute attribute in GetType().GetCustomAttributes(typeof(EditorPartAttribute), true))
            {
                var editorPart = attribute.EditorPartType != null
                    ? (EditorPart)Activator.CreateInstance(attribute.EditorPartType)
                    : new UserControlEditorPart(attribute.UserControlVirtualPath, this);
                editorPart.ID = attribute.ID;
                editorPart.Title = attribute.Title;
                editorParts.Add(editorPart);
            }
            return new EditorPartCollection(editorParts);
        }
    }
}
