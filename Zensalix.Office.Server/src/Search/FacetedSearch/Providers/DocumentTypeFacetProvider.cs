using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;

namespace Zensalix.Office.Server.Search.FacetedSearch.Providers
{
    /// <summary>
    /// Facets f1, f2... in the order of the configuration, from its fN_DisplayName,
    /// fN_FileExtensions (comma-separated, no dots) and fN_IconPath properties; the numbers run
    /// until a display name is missing. A facet without extensions covers every document.
    /// </summary>
    public class DocumentTypeFacetProvider : IFacetProvider
    {
        public FacetedSearchContext FacetedSearchContext { get; set; }
        public FacetProviderConfiguration Configuration { get; set; }

        public IEnumerable<string> ManagedPropertyNames
        {
            get { return new[] { "IsDocument", "FileExtension" }; }
        }

        /// <summary>
        /// A facet no result matches is left out; the icon, where the facet has one, is its
        /// CustomRenderer.
        /// </summary>
        public IList<Facet> GetFacets(DataTable results)
        {
            IList<Facet> facets = new List<Facet>();
            DataRow[] documents = results.Rows.Cast<DataRow>().Where(r => true.Equals(r["IsDocument"])).ToArray();
            for (int i = 1; ; i++)
            {
                string key = "f" + i;
                string displayName = Configuration.Properties[key + "_DisplayName"];
                if (displayName == null) break;
                string[] extensions = (Configuration.Properties[key + "_FileExtensions"] ?? string.Empty)
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim()).ToArray();
                string filterString = extensions.Length == 0 ? "(IsDocument = 1)"
                    : "(" + string.Join(" Or ", extensions.Select(e => string.Format("FileExtension = '{0}'", e.Replace("'", "''")))) + ")";

                Facet facet = new Facet(FacetedSearchContext, Configuration, key, displayName, filterString);
                facet.Count = documents.Count(r => extensions.Length == 0 || extensions.Contains(r["FileExtension"] as string, StringComparer.OrdinalIgnoreCase));
                string iconPath = Configuration.Properties[key + "_IconPath"];
                if (iconPath != null) facet.CustomRenderer = new Image { ImageUrl = iconPath, AlternateText = displayName };
                if (facet.Count > 0) facets.Add(facet);
            }
            return facets;
        }
    }
}
