/*
 * Web part that hosts the SearchFacets user control and opens FacetedSearchEditor as its editor
 * part. It holds three shared personalized settings: the row limit, the debug-panel flag and the
 * provider configuration collection. The hosted control reads these through its Parent property,
 * and the editor reads and writes them. When no configuration has been stored, a default set of
 * five providers is built on first read and kept for the life of the instance.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.UI.WebControls.WebParts;
using Zensalix.Office.Server.Search.FacetedSearch;
using Zensalix.Office.Server.Web.UI.UserControls;
using Zensalix.SharePoint.Web.UI.WebParts;
using Zensalix.Office.Server.Search.FacetedSearch.Providers;

namespace Zensalix.Office.Server.Web.UI.WebParts
{
    [Guid("789A74C5-297F-4986-9939-CE55575B8533")]
    [EditorPart("FacetedSearchEditor", "Faceted Search Configuration", 
        "~/_controltemplates/zensalix/FacetedSearchEditor.ascx")]
    public class FacetedSearchWebPart : UserControlWebPart
    {
        private FacetProviderConfigurationCollection _facetProviderConfigurations;

        public FacetedSearchWebPart() : base("~/_controltemplates/zensalix/SearchFacets.ascx")
        {
            this.AllowEdit = false;
            // DefaultValue only describes the default, while this line sets the actual starting
            // value, so the two must change together.
            FacetResultsRowLimit = 500;
        }

        /// <summary>
        /// Shared scope keeps one value for every user of the page.
        /// </summary>
        [DefaultValue(500)]
        [Personalizable(PersonalizationScope.Shared)]
        public int FacetResultsRowLimit { get; set; }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(false)]
        public bool EnableDebugPanel { get; set; }

        [Personalizable(PersonalizationScope.Shared)]
        public FacetProviderConfigurationCollection FacetProviderConfigurations
        {
            get
            {
                // A null value, whether never set or set to null, is replaced by the defaults on
                // the next read, so this getter never returns null.
                if (_facetProviderConfigurations == null) _facetProviderConfigurations = GetDefaultConfiguration();
                return _facetProviderConfigurations;
            }
            set
            {
                _facetProviderConfigurations = value;
            }
        }

        private FacetProviderConfigurationCollection GetDefaultConfiguration()
        {
            // The entries appear in this order: Author, Last Modified, Document Type, Content Type
            // and Site. Provider types are stored as assembly-qualified type-name strings.
            // Document Type settings are grouped by fN_ prefixes, one prefix per facet; f1 has a
            // name and an icon but no file extensions.
            return new FacetProviderConfigurationCollection
            {
                CreateFacetProviderConfiguration("Author", "Author"),
                CreateDateTimeFacetProviderConfiguration("Last Modified", "Write", "MMMM yyyy"),
                new FacetProviderConfiguration
                {
                    DisplayName = "Document Type",
                    FacetProviderTypeName = typeof(DocumentTypeFacetProvider).AssemblyQualifiedName,
                    Properties = new ConfigurationPropertyCollection
                    {
                        new ConfigurationProperty { Key = "f1_DisplayName", Value = "All Documents" },
                        new ConfigurationProperty { Key = "f1_IconPath", Value = "/_layouts/images/zensalix/dt-file.png" },
                        new ConfigurationProperty { Key = "f2_DisplayName", Value = "Word Documents" },
                        new ConfigurationProperty { Key = "f2_FileExtensions", Value = "doc,docx,dot" },
                        new ConfigurationProperty { Key = "f2_IconPath", Value = "/_layouts/images/zensalix/dt-word.png" },
                        new ConfigurationProperty { Key = "f3_DisplayName", Value = "Excel Documents" },
                        new ConfigurationProperty { Key = "f3_FileExtensions", Value = "xls,xlsx,xlt" },
                        new ConfigurationProperty { Key = "f3_IconPath", Value = "/_layouts/images/zensalix/dt-excel.png" },
                        new ConfigurationProperty { Key = "f4_DisplayName", Value = "PowerPoint Documents" },
                        new ConfigurationProperty { Key = "f4_FileExtensions", Value = "ppt,pptx" },
                        new ConfigurationProperty { Key = "f4_IconPath", Value = "/_layouts/images/zensalix/dt-powerpoint.png" },
                        new ConfigurationProperty { Key = "f5_DisplayName", Value = "PDF Documents" },
                        new ConfigurationProperty { Key = "f5_FileExtensions", Value = "pdf" },
                        new ConfigurationProperty { Key = "f5_IconPath", Value = "/_layouts/images/zensalix/dt-pdf.png" }
                    }
                },
                CreateManagedPropertyConfiguration("Content Type", "ContentType", "^(text/|application/|Folder$)"),
                new FacetProviderConfiguration
                {
                    DisplayName = "Site",
                    FacetProviderTypeName = typeof(SiteFacetProvider).AssemblyQualifiedName
                }
            };
        }

        /// <summary>
        /// Adds an ExclusionExpression property. The default Content Type entry passes a pattern
        /// that matches values starting with text/ or application/, or equal to Folder.
        /// </summary>
        private FacetProviderConfiguration CreateManagedPropertyConfiguration(string displayName, string managedPropertyName, string exclusionExpression)
        {
            var configuration = CreateFacetProviderConfiguration(displayName, managedPropertyName);
            configuration.Properties["ExclusionExpression"] = exclusionExpression;
            return configuration;
        }

        /// <summary>
        /// Stores the label format under the key that DateTimeManagedPropertyFacetBuilder looks up
        /// in its configuration, where a non-empty value replaces its default "MMMM, yyyy". The
        /// Last Modified entry passes "MMMM yyyy".
        /// </summary>
        private FacetProviderConfiguration CreateDateTimeFacetProviderConfiguration(string displayName, string managedPropertyName, string monthDisplayDateFormat)
        {
            var configuration = CreateFacetProviderConfiguration(displayName, managedPropertyName);
            configuration.Properties[DateTimeManagedPropertyFacetBuilder.MonthDisplayDateFormatKey] = monthDisplayDateFormat;
            return configuration;
        }

        /// <summary>
        /// Shared by both managed-property helpers: builds a ManagedPropertyFacetProvider entry
        /// whose only property names the managed property.
        /// </summary>
        private FacetProviderConfiguration CreateFacetProviderConfiguration(string displayName, string managedPropertyName)
        {
            return new FacetProviderConfiguration
                {
                    DisplayName = displayName,
                    FacetProviderTypeName = typeof(ManagedPropertyFacetProvider).AssemblyQualifiedName,
                    Properties = new ConfigurationPropertyCollection
                    {
                        new ConfigurationProperty
                        {
                            Key = "ManagedPropertyName",
                            Value = managedPropertyName
                        }
                    }
                };
        }
    }
}
