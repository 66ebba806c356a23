using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Zensalix.Office.Server.Search.FacetedSearch.Providers
{
    /// <summary>
    /// One facet a site (web) of the results, keyed by its URL, SiteName, and shown by its title,
    /// SiteTitle; ordered by title.
    /// </summary>
    public class SiteFacetProvider : IFacetProvider
    {
        public FacetedSearchContext FacetedSearchContext { get; set; }
        public FacetProviderConfiguration Configuration { get; set; }

        public IEnumerable<string> ManagedPropertyNames
        {
            get { return new[] { "SiteName", "SiteTitle" }; }
        }

        public IList<Facet> GetFacets(DataTable results)
        {
            return results.Rows.Cast<DataRow>().GroupBy(r => (string)r["SiteName"]).Select(site =>
                new Facet(FacetedSearchContext, Configuration, site.Key, (string)site.First()["SiteTitle"],
                    string.Format("(SiteName = '{0}')", site.Key.Replace("'", "''"))) { Count = site.Count() })
                .OrderBy(f => f.DisplayName, StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
