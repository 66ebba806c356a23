namespace Zensalix.Office.Server.Search.FacetedSearch.QueryRetrieval
{
    /// <summary>
    /// The user's query, read from the request.
    /// </summary>
    public interface IQueryRetriever
    {
        /// <summary>
        /// The query as a full-text SQL predicate, e.g. CONTAINS('"budget" AND NOT "draft"'), or
        /// null when the request holds no query.
        /// </summary>
        string QueryText { get; }
    }
}
