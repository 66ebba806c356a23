// Stand-in for MOSS search's full-text SQL query (not MOSS): a query is answered from an index of
// the stand-in farm's list items built for it (SearchIndex.cs), and its WHERE clause is evaluated
// by System.Data once the index has rewritten what System.Data cannot read.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.Search.Query
{
    [Flags]
    public enum ResultType
    {
        None = 0,
        RelevantResults = 1
    }

    /// <summary>The tables of a query's results, one a result type the query asked for.</summary>
    public class ResultTableCollection
    {
        private readonly Dictionary<ResultType, DataTable> _tables = new Dictionary<ResultType, DataTable>();

        internal ResultTableCollection() { }

        internal void Add(ResultType resultType, DataTable table)
        {
            _tables.Add(resultType, table);
        }

        /// <summary>One row a result, one column a property of the query's SELECT list.</summary>
        public IDataReader this[ResultType resultType] { get { return _tables[resultType].CreateDataReader(); } }
    }

    public class FullTextSqlQuery
    {
        private static readonly Regex Shape = new Regex(@"^\s*SELECT\s+(?<columns>.+?)\s+FROM\s+SCOPE\(\)(\s+WHERE\s+(?<where>.+?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly SPSite _site;

        public FullTextSqlQuery(SPSite site)
        {
            _site = site;
        }

        public string QueryText { get; set; }
        public int RowLimit { get; set; }
        public ResultType ResultTypes { get; set; }

        /// <summary>
        /// Searches the list items of the site collection's webs. Text not of the form
        /// "SELECT a, b FROM SCOPE() [WHERE condition]" is refused; an unknown property fails with
        /// System.Data's message.
        /// </summary>
        public ResultTableCollection Execute()
        {
            var query = Shape.Match(QueryText ?? string.Empty);
            if (!query.Success) throw new ArgumentException("The query text is not of the form SELECT properties FROM SCOPE() WHERE condition: " + QueryText);
            var results = new ResultTableCollection();
            if ((ResultTypes & ResultType.RelevantResults) != 0)
            {
                var columns = query.Groups["columns"].Value.Split(',').Select(c => c.Trim()).ToArray();
                var where = query.Groups["where"].Success ? query.Groups["where"].Value : null;
                results.Add(ResultType.RelevantResults, new SearchIndex(_site).Select(where, RowLimit, columns));
            }
            return results;
        }
    }
}
