namespace Zensalix.SharePoint.Util
{
    public static class UrlUtils
    {
        /// <summary>
        /// Encodes only the spaces, e.g. "/sites/a/Lists/My List/EditForm.aspx" gives
        /// "/sites/a/Lists/My%20List/EditForm.aspx"; the rest of the URL is left as it is.
        /// </summary>
        public static string EncodeSpaces(string url)
        {
            return url.Replace(" ", "%20");
        }
    }
}
