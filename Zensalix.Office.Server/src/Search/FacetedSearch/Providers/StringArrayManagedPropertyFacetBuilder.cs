/*
 * Turns each string in a multi-valued property into its own facet. The string serves as both key
 * and label, and the facet filters on equality with the property.
 */
using System;
using Zensalix.Office.Server.Search;

namespace Zensalix.Office.Server.Search.FacetedSearch.Providers
{
    public class StringArrayManagedPropertyFacetBuilder : BaseManagedPropertyFacetBuilder<string[]>
    {
        public override bool SortByKey
        {
            get { return true; }
        }

        public override string[] GetKeys(string[] value)
        {
            return value;
        }

        public override Facet CreateFacet(string key, string[] value)
        {
            // Single quotes are doubled so the value stays inside the quoted literal; for example,
            // it's becomes 'it''s'.
            return new Facet(FacetedSearchContext, Configuration, key, key,
                String.Format("({0} = '{1}')", ManagedPropertyName, key.Replace("'", "''")));
        }
    }
}
