/*
 * Edits the faceted search web part's settings. SyncChanges copies the row limit, the debug flag
 * and the provider configurations into the controls, serializing the configurations to indented
 * XML. ApplyChanges parses those values back onto the web part. The XML text box is the only place
 * the collection is edited, so its text must deserialize as a
 * FacetProviderConfigurationCollection.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Web.UI.WebControls;
using System.Xml;
using Zensalix.Office.Server.Search.FacetedSearch;
using Zensalix.Office.Server.Web.UI.WebParts;
using Zensalix.SharePoint.Web.UI;
using Zensalix.SharePoint.Web.UI.WebControls;
using Zensalix.SharePoint.Web.UI.WebParts;

namespace Zensalix.Office.Server.Web.UI.UserControls
{
    public partial class FacetedSearchEditor : BaseSPUserControl, IWebPartEditor<FacetedSearchWebPart>
    {
        private FacetedSearchWebPart _webPartToEdit;
        public FacetedSearchWebPart WebPartToEdit
        {
            get { return _webPartToEdit; }
            set { _webPartToEdit = value; }
        }

        public bool ApplyChanges()
        {
            int facetResultsRowLimit;
            // Text that is not an integer leaves the current row limit unchanged, with no message.
            if (int.TryParse(txtFacetResultsRowLimit.Text, out facetResultsRowLimit))
                WebPartToEdit.FacetResultsRowLimit = facetResultsRowLimit;

            // The row limit is assigned before the XML is parsed. If parsing throws, the new limit
            // stays applied while the configurations and the debug flag keep their old values.
            WebPartToEdit.FacetProviderConfigurations = GetFacetProviderConfigurations();
            WebPartToEdit.EnableDebugPanel = cbxDebugPanel.Checked;
            return true;
        }

        public void SyncChanges()
        {
            txtFacetResultsRowLimit.Text = WebPartToEdit.FacetResultsRowLimit.ToString();
            txtFacetProvidersXml.Text = GetFacetProvidersXml();
            cbxDebugPanel.Checked = WebPartToEdit.EnableDebugPanel;
        }

        private string GetFacetProvidersXml()
        {
            StringBuilder providerXml = new StringBuilder();
            XmlWriter xmlWriter = XmlWriter.Create(providerXml,
                new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true });

            DataContractSerializer providerSerializer = new DataContractSerializer(typeof(FacetProviderConfigurationCollection));
            providerSerializer.WriteObject(xmlWriter, WebPartToEdit.FacetProviderConfigurations);
            // The writer buffers its output; without Flush the StringBuilder can be missing the
            // end of the XML.
            xmlWriter.Flush();
            return providerXml.ToString();
        }

        private FacetProviderConfigurationCollection GetFacetProviderConfigurations()
        {
            using (StringReader stringReader = new StringReader(txtFacetProvidersXml.Text))
            {
                XmlReader xmlReader = XmlReader.Create(stringReader);
                DataContractSerializer serializer = new DataContractSerializer(typeof(FacetProviderConfigurationCollection));
                var configurations = serializer.ReadObject(xmlReader) as FacetProviderConfigurationCollection;
                // Malformed XML makes the reader or the serializer throw on its own; this check
                // only turns a null result into an ArgumentException.
                if (configurations == null) throw new ArgumentException("Invalid Facet Provider Configurations Xml");
                return configurations;
            }
        }
    }
}
