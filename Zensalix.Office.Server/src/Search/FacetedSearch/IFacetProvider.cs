namespace Zensalix.Office.Server.Search.FacetedSearch
{
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Builds the facets of one configuration from the results of the search. Created by
    /// FacetProviderConfiguration.GetFacetProvider, which sets the context and configuration.
    /// </summary>
    public interface IFacetProvider
    {
        FacetedSearchContext FacetedSearchContext { get; set; }
        FacetProviderConfiguration Configuration { get; set; }

        /// <summary>
        /// The managed properties the provider reads from each result row; the search selects them.
        /// </summary>
        IEnumerable<string> ManagedPropertyNames { get; }

        /// <summary>
        /// Every facet the results give, each with the count of results it matches, in display
        /// order; the facet group keeps the first of them.
        /// </summary>
        IList<Facet> GetFacets(DataTable results);
    }
}
