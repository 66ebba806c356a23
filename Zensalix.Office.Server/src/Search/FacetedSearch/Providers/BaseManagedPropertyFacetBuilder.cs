using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zensalix.Office.Server.Search.FacetedSearch.Providers
{
    /// <summary>
    /// Turns the values of one managed property, one a result, into facets: one a key the values
    /// give, each counting the results that give its key.
    /// </summary>
    public abstract class BaseManagedPropertyFacetBuilder<T>
    {
        public const string ManagedPropertyNameKey = "ManagedPropertyName";
        public const string ExclusionExpressionKey = "ExclusionExpression";

        public FacetedSearchContext FacetedSearchContext { get; set; }
        public FacetProviderConfiguration Configuration { get; set; }

        public string ManagedPropertyName
        {
            get { return Configuration.Properties[ManagedPropertyNameKey]; }
        }

        /// <summary>
        /// True orders the facets by key, false by count, the highest first.
        /// </summary>
        public abstract bool SortByKey { get; }

        public abstract string[] GetKeys(T value);

        /// <summary>
        /// Called once a key, with the first value that gives it.
        /// </summary>
        public abstract Facet CreateFacet(string key, T value);

        /// <summary>
        /// A result is counted once a key even when its value gives the key twice. Keys that match
        /// the configuration's ExclusionExpression regular expression give no facet.
        /// </summary>
        public IList<Facet> GetFacets(IEnumerable<T> values)
        {
            string exclusionExpression = Configuration.Properties[ExclusionExpressionKey];
            Regex exclusion = string.IsNullOrEmpty(exclusionExpression) ? null : new Regex(exclusionExpression);
            Dictionary<string, Facet> facets = new Dictionary<string, Facet>();
            foreach (T value in values)
            {
                foreach (string key in GetKeys(value).Distinct())
                {
                    if (exclusion != null && exclusion.IsMatch(key)) continue;
                    Facet facet;
                    if (!facets.TryGetValue(key, out facet)) facets[key] = facet = CreateFacet(key, value);
                    facet.Count++;
                }
            }

            if (SortByKey) return facets.Values.OrderBy(f => f.Key, StringComparer.OrdinalIgnoreCase).ToList();
            return facets.Values.OrderByDescending(f => f.Count).ThenBy(f => f.Key, StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
