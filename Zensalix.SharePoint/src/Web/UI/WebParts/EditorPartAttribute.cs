/*
 * Attribute that attaches editor part declarations to a class, each naming an ID, a title, and
 * either an editor part type or a user control virtual path.
 */
using System;

namespace Zensalix.SharePoint.Web.UI.WebParts
{
    /// <summary>
    /// A class may carry several of these, and subclasses inherit them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=true, Inherited=true)]
    public class EditorPartAttribute : Attribute
    {
        public string ID { get; private set; }
        public string Title { get; private set; }
        public Type EditorPartType { get; private set; }
        public string UserControlVirtualPath { get; private set; }

        /// <summary>
        /// Each public constructor sets only one of EditorPartType or UserControlVirtualPath, so
        /// the other stays null.
        /// </summary>
        private EditorPartAttribute(string id, string title)
        {
            ID = id;
            Title = title;
        }

        public EditorPartAttribute(string id, string title, Type editorPartType)
            : this(id, title)
        {
            EditorPartType = editorPartType;
        }

        public EditorPartAttribute(string id, string title, string userControlVirtualPath)
            : this(id, title)
        {
            UserControlVirtualPath = userControlVirtualPath;
        }
    }
}
