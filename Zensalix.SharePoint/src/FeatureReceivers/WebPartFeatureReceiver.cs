/*
 * When the feature is deactivated, this receiver deletes web part gallery items from the site
 * collection's root web. It reads the Url attribute of every File element in the feature's element
 * manifests and matches those values against each gallery item's file name.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace Zensalix.SharePoint.FeatureReceivers
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    public class WebPartFeatureReceiver : BaseFeatureReceiver<SPSite>
    {
        public override void FeatureDeactivating(SPSite site, SPFeatureReceiverProperties properties)
        {
            var elementDefinitions = properties.Definition.GetElementDefinitions(CultureInfo.InvariantCulture);
            // Only direct child File elements of each manifest's XML definition are read, so
            // nested elements are not collected.
            var webparts = elementDefinitions.Cast<SPElementDefinition>().SelectMany(e => e.XmlDefinition.ChildNodes.OfType<XmlElement>().Where(n => n.Name.Equals("File")).Select(n => n.Attributes["Url"].Value)).ToList();
            var web = site.RootWeb;
            var webPartGallery = web.GetCatalog(SPListTemplateType.WebPartCatalog);
            // ToList collects all the matches before any Delete call runs, so deleting items does
            // not change the sequence being walked.
            var matchingItems = webPartGallery.Items.Cast<SPListItem>().Where(li => webparts.Contains(li.File.Name)).ToList();
            var i = matchingItems.Count - 1;
            while (i >= 0)
            {
                matchingItems[i].Delete();
                i--;
            }
        }

    }
}
