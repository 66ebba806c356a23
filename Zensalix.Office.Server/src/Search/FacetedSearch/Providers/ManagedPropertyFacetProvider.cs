using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Zensalix.Office.Server.Search.FacetedSearch.Providers
{
    /// <summary>
    /// Facets on the managed property the configuration's ManagedPropertyName names: a month each
    /// for a date, a value each for text and multi-valued text.
    /// </summary>
    public class ManagedPropertyFacetProvider : IFacetProvider
    {
        public FacetedSearchContext FacetedSearchContext { get; set; }
        public FacetProviderConfiguration Configuration { get; set; }

        private string ManagedPropertyName
        {
            get { return Configuration.Properties[BaseManagedPropertyFacetBuilder<string[]>.ManagedPropertyNameKey]; }
        }

        public IEnumerable<string> ManagedPropertyNames
        {
            get { return new[] { ManagedPropertyName }; }
        }

        /// <summary>
        /// Results without a value are not counted. A single text value is read as a one-item
        /// array, so single and multi-valued text share one builder.
        /// </summary>
        public IList<Facet> GetFacets(DataTable results)
        {
            DataColumn column = results.Columns[ManagedPropertyName];
            IEnumerable<object> values = results.Rows.Cast<DataRow>().Select(r => r[column]).Where(v => v != DBNull.Value);
            if (column.DataType == typeof(DateTime))
                return GetFacets(new DateTimeManagedPropertyFacetBuilder(), values.Cast<DateTime>());
            return GetFacets(new StringArrayManagedPropertyFacetBuilder(), values.Select(v => v as string[] ?? new[] { Convert.ToString(v) }));
        }

        private IList<Facet> GetFacets<T>(BaseManagedPropertyFacetBuilder<T> builder, IEnumerable<T> values)
        {
            builder.FacetedSearchContext = FacetedSearchContext;
            builder.Configuration = Configuration;
            return builder.GetFacets(values);
        }
    }
}
