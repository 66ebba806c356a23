namespace Zensalix.Office.Server.Search.FacetedSearch.QueryRetrieval
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A query in keyword syntax, the k parameter of a search page: every word and "quoted
    /// phrase" must occur, and none with a leading '-'.
    /// </summary>
    public class KeywordQueryRetriever : IQueryRetriever
    {
        static readonly Regex Term = new Regex("(-?)(?:\"([^\"]*)\"|([^\\s\"]+))");

        string _QueryText;

        public KeywordQueryRetriever(string keywords)
        {
            QueryText = Contains(GetConditions(keywords));
        }

        public string QueryText { get { return _QueryText; } private set { _QueryText = value; } }

        internal static IEnumerable<string> GetConditions(string keywords)
        {
            return Term.Matches(keywords ?? string.Empty).Cast<Match>().Select(m =>
                (m.Groups[1].Length > 0 ? "NOT " : string.Empty) + Quote(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value));
        }

        /// <summary>
        /// A term of a CONTAINS condition; double quotes cannot occur inside one, so they are dropped.
        /// </summary>
        internal static string Quote(string term)
        {
            return "\"" + term.Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        /// The conditions joined by AND as a CONTAINS predicate, single quotes doubled for the SQL
        /// literal; null when there are none.
        /// </summary>
        internal static string Contains(IEnumerable<string> conditions)
        {
            string condition = string.Join(" AND ", conditions);
            return condition.Length == 0 ? null : string.Format("CONTAINS('{0}')", condition.Replace("'", "''"));
        }
    }
}
