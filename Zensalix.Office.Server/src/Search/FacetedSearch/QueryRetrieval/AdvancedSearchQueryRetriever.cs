namespace Zensalix.Office.Server.Search.FacetedSearch.QueryRetrieval
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary>
    /// The advanced search fields of a posted form: all of the words (ASB_TQS_AndQ_tb, in keyword
    /// syntax), the phrase (ASB_TQS_PhraseQ_tb), any of the words (ASB_TQS_OrQ_tb) and none of the
    /// words (ASB_TQS_NotQ_tb). A field is found by a form key that contains its name, since the
    /// page prefixes the names of the controls that hold them.
    /// </summary>
    public class AdvancedSearchQueryRetriever : IQueryRetriever
    {
        string _QueryText;

        public AdvancedSearchQueryRetriever(NameValueCollection form)
        {
            List<string> conditions = new List<string>();
            conditions.AddRange(KeywordQueryRetriever.GetConditions(GetField(form, "ASB_TQS_AndQ_tb")));
            string phrase = GetField(form, "ASB_TQS_PhraseQ_tb");
            if (phrase.Length > 0) { conditions.Add(KeywordQueryRetriever.Quote(phrase)); }
            string[] anyWords = GetWords(form, "ASB_TQS_OrQ_tb");
            if (anyWords.Length > 0) { conditions.Add("(" + string.Join(" OR ", anyWords.Select(KeywordQueryRetriever.Quote)) + ")"); }
            conditions.AddRange(GetWords(form, "ASB_TQS_NotQ_tb").Select(w => "NOT " + KeywordQueryRetriever.Quote(w)));
            QueryText = KeywordQueryRetriever.Contains(conditions);
        }

        public string QueryText { get { return _QueryText; } private set { _QueryText = value; } }

        /// <summary>
        /// The first value, trimmed, that is not blank; empty when there is none.
        /// </summary>
        private static string GetField(NameValueCollection form, string name)
        {
            return form.AllKeys.Where(k => k != null && k.Contains(name)).Select(k => (form[k] ?? string.Empty).Trim())
                .FirstOrDefault(v => v.Length > 0) ?? string.Empty;
        }

        private static string[] GetWords(NameValueCollection form, string name)
        {
            return GetField(form, name).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
