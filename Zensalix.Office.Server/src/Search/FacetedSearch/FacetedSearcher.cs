namespace Zensalix.Office.Server.Search.FacetedSearch
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;

    using Microsoft.Office.Server.Search.Query;
    using Microsoft.SharePoint;

    using Zensalix.Office.Server.Search.FacetedSearch.QueryRetrieval;

    /// <summary>
    /// Runs the user's query, narrowed by every active facet, on the current site collection and
    /// returns one facet group a configuration.
    /// </summary>
    public class FacetedSearcher
    {
        FacetedSearchContext _FacetedSearchContext;
        FacetProviderConfigurationCollection _Configurations;

        int _FacetResultsRowLimit;

        public FacetedSearcher(FacetedSearchContext context, FacetProviderConfigurationCollection configurations)
        {
            _FacetedSearchContext = context;
            _Configurations = configurations;
        }

        /// <summary>
        /// The most results the facets are counted over.
        /// </summary>
        public int FacetResultsRowLimit { get { return _FacetResultsRowLimit; } set { _FacetResultsRowLimit = value; } }

        /// <summary>
        /// No groups when the request holds no query. The context keeps only the keys of the
        /// active facets, so their filters are taken from the facets of the user's query alone,
        /// which is then run again narrowed by them; an active facet whose key those results do
        /// not give is left out.
        /// </summary>
        public IList<FacetGroup> Execute()
        {
            string fullTextPredicate = GetQueryRetriever(HttpContext.Current).QueryText;
            if (string.IsNullOrEmpty(fullTextPredicate)) { return new List<FacetGroup>(); }

            IList<IFacetProvider> providers = _Configurations.Select(c => c.GetFacetProvider(_FacetedSearchContext)).ToList();
            IList<IList<Facet>> facets = GetFacets(providers, new[] { fullTextPredicate });
            string[] filters = facets.SelectMany(f => f).Where(f => f.IsActive).Select(f => f.FilterString).ToArray();
            if (filters.Length > 0) { facets = GetFacets(providers, new[] { fullTextPredicate }.Concat(filters)); }

            return providers.Select((p, i) => new FacetGroup(p.Configuration, facets[i])).ToList();
        }

        /// <summary>
        /// Every provider's facets over the results of one query whose conditions all hold.
        /// </summary>
        private IList<IList<Facet>> GetFacets(IList<IFacetProvider> providers, IEnumerable<string> conditions)
        {
            IEnumerable<string> properties = new[] { "Path" }.Concat(providers.SelectMany(p => p.ManagedPropertyNames)).Distinct(StringComparer.OrdinalIgnoreCase);
            FullTextSqlQuery query = new FullTextSqlQuery(SPContext.Current.Site);
            query.QueryText = string.Format("SELECT {0} FROM SCOPE() WHERE {1}", string.Join(", ", properties), string.Join(" AND ", conditions));
            query.RowLimit = FacetResultsRowLimit;
            query.ResultTypes = ResultType.RelevantResults;

            DataTable results = new DataTable();
            results.Load(query.Execute()[ResultType.RelevantResults]);
            return providers.Select(p => p.GetFacets(results)).ToList();
        }

        /// <summary>
        /// The advanced search fields when any of them is posted with a value, else the k
        /// parameter.
        /// </summary>
        public static IQueryRetriever GetQueryRetriever(HttpContext context)
        {
            AdvancedSearchQueryRetriever advancedSearch = new AdvancedSearchQueryRetriever(context.Request.Form);
            if (null != advancedSearch.QueryText) { return advancedSearch; }
            return new KeywordQueryRetriever(context.Request.QueryString["k"]);
        }
    }
}
