namespace Zensalix.SharePoint.Web.UI.WebParts
{
    /// <summary>
    /// A web part that shows one user control, loaded from its virtual path, as its child.
    /// </summary>
    public class UserControlWebPart : WebEditableWebPart
    {
        private readonly string _userControlVirtualPath;

        public UserControlWebPart(string userControlVirtualPath)
        {
            _userControlVirtualPath = userControlVirtualPath;
        }

        protected override void CreateChildControls()
        {
            Controls.Add(Page.LoadControl(_userControlVirtualPath));
            base.CreateChildControls();
        }
    }
}
