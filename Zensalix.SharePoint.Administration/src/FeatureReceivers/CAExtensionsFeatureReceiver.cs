/*
 * Turns a companion feature on or off in the Central Administration root web when this
 * web-application feature is activated or deactivated. Both handlers walk every site collection of
 * the web application, act only where the root web reports being Central Administration, and
 * dispose each site afterward. Activation first refuses any web application that does not host
 * Central Administration.
 */
using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Zensalix.SharePoint.Administration.Util;
using Zensalix.SharePoint.Util;

namespace Zensalix.SharePoint.Administration.FeatureReceivers
{
    public class CAExtensionsFeatureReceiver : BaseFeatureReceiver<SPWebApplication>
    {
        public override void FeatureActivated(SPWebApplication webApp, SPFeatureReceiverProperties properties)
        {
            if (!webApp.IsAdministrationWebApplication)
                throw new InvalidOperationException("The Central Administration Extensions Feature can only be activated on the Web Application hosting Central Administration");

            foreach (SPSite site in webApp.Sites)
            {
                var web = site.RootWeb;
                if (web.IsCentralAdmin())
                    web.Features.EnsureActivated(Config.CentralAdminCustomActionsFeatureID);
                site.Dispose();
            }
        }

        /// <summary>
        /// There is no host check here, unlike activation.
        /// </summary>
        public override void FeatureDeactivating(SPWebApplication webApp, SPFeatureReceiverProperties properties)
        {
            foreach (SPSite site in webApp.Sites)
            {
                var web = site.RootWeb;
                if (web.IsCentralAdmin())
                    web.Features.Remove(Config.CentralAdminCustomActionsFeatureID);
                site.Dispose();
            }
        }
    }
}
