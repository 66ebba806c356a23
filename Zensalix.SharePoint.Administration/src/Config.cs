/*
 * Holds the ID of the feature that the Central Administration receiver activates and removes.
 */
using System;

namespace Zensalix.SharePoint.Administration
{
    public static class Config
    {
        public static readonly Guid CentralAdminCustomActionsFeatureID = new Guid("29244EB8-9C51-454a-A4B0-B37C9BD34880");
    }
}
