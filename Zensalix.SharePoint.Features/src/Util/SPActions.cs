namespace Zensalix.SharePoint.Features.Util
{
    using Microsoft.SharePoint;

    /// <summary>
    /// An action run against a site, e.g. under impersonation by SPUtils.DoAsSystemUser.
    /// </summary>
    public delegate void SPSiteAction(SPSite site);

    /// <summary>
    /// An action run against a web, e.g. under impersonation by SPUtils.DoAsSystemUser.
    /// </summary>
    public delegate void SPWebAction(SPWeb web);
}
