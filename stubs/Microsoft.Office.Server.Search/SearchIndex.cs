// Stand-in for MOSS search's index (not MOSS): one row a list item of the site collection's webs
// (hidden lists left out), one column a managed property. ContentType is multi-valued: the item's
// content type name and its file's MIME type.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.Search.Query
{
    internal class SearchIndex
    {
        private const string TextColumn = "_Text";

        /// <summary>
        /// A CONTAINS predicate, a comparison of a property with a quoted value, or any other quoted
        /// value (matched so nothing inside a value is taken for a predicate).
        /// </summary>
        private static readonly Regex Token = new Regex(
            @"CONTAINS\s*\(\s*'(?<condition>(?:[^']|'')*)'\s*\)|(?<property>\w+)\s*(?<operator><>|<=|>=|=|<|>)\s*(?<value>'(?:[^']|'')*')|'(?:[^']|'')*'",
            RegexOptions.IgnoreCase);

        private static readonly Regex Term = new Regex("\"([^\"]*)\"");

        private readonly DataTable _table = new DataTable { Locale = CultureInfo.InvariantCulture };

        internal SearchIndex(SPSite site)
        {
            _table.Columns.Add("Path");
            _table.Columns.Add("Title");
            _table.Columns.Add("Author");
            _table.Columns.Add("Write", typeof(DateTime));
            _table.Columns.Add("ContentType", typeof(string[]));
            _table.Columns.Add("FileExtension");
            _table.Columns.Add("IsDocument", typeof(bool));
            _table.Columns.Add("SiteName");
            _table.Columns.Add("SiteTitle");
            _table.Columns.Add(TextColumn);
            foreach (var web in site.AllWebs)
                foreach (var list in web.Lists.Where(l => !l.Hidden))
                    foreach (var item in list.Items)
                    {
                        var title = (string)item["Title"] ?? item.Name;
                        var modified = (string)item["Modified"];
                        var contentType = item.Name == null ? new[] { item.ContentType.Name } : new[] { item.ContentType.Name, MimeMapping.GetMimeMapping(item.Name) };
                        _table.Rows.Add(web.Url.TrimEnd('/') + "/" + item.Url, title, item["Author"],
                            modified == null ? null : (object)DateTime.Parse(modified, CultureInfo.InvariantCulture), contentType,
                            (Path.GetExtension(item.Name) ?? string.Empty).TrimStart('.').ToLowerInvariant(),
                            list.BaseType == SPBaseType.DocumentLibrary, web.Url, web.Title, Words(title + " " + item.Name));
                    }
        }

        /// <summary>The first rowLimit items, in the farm's order, that the condition holds for (all when it is null).</summary>
        internal DataTable Select(string condition, int rowLimit, string[] columns)
        {
            var selected = _table.Clone();
            foreach (var row in _table.Select(condition == null ? null : Token.Replace(condition, Rewrite)).Take(rowLimit))
                selected.ImportRow(row);
            return selected.DefaultView.ToTable(false, columns);
        }

        /// <summary>
        /// CONTAINS('"a b" AND NOT "c"') becomes a LIKE on the items' words for each quoted term,
        /// its AND, OR, NOT and brackets kept; a comparison on a multi-valued property becomes a
        /// column that says whether any of the item's values passes it. Anything else is left as
        /// it is for System.Data.
        /// </summary>
        private string Rewrite(Match match)
        {
            if (match.Groups["condition"].Success)
                return "(" + Term.Replace(match.Groups["condition"].Value.Replace("''", "'"), t => TextColumn + " LIKE '*" + Words(t.Groups[1].Value) + "*'") + ")";
            var property = match.Groups["property"].Value;
            if (!match.Groups["property"].Success || !_table.Columns.Contains(property) || _table.Columns[property].DataType != typeof(string[]))
                return match.Value;

            // Each value becomes a row of its own, so System.Data compares the values one by one.
            var values = new DataTable { Locale = CultureInfo.InvariantCulture };
            values.Columns.Add("Item", typeof(DataRow));
            values.Columns.Add("Value");
            foreach (DataRow row in _table.Rows)
                foreach (var value in (string[])row[property])
                    values.Rows.Add(row, value);
            var matches = new HashSet<DataRow>(values.Select("Value " + match.Groups["operator"].Value + " " + match.Groups["value"].Value).Select(r => (DataRow)r["Item"]));

            var column = _table.Columns.Add("_" + _table.Columns.Count, typeof(bool));
            foreach (DataRow row in _table.Rows)
                row[column] = matches.Contains(row);
            return "[" + column.ColumnName + "] = true";
        }

        /// <summary>The text's words in lower case, each with a space either side, so that a LIKE on " a b " finds those whole words in that order.</summary>
        private static string Words(string text)
        {
            return " " + string.Join(" ", Regex.Split(text.ToLowerInvariant(), @"\W+").Where(w => w.Length > 0)) + " ";
        }
    }
}
