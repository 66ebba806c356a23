namespace Zensalix.SharePoint.Features.Util
{
    using System;
    using System.Collections;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class StringUtils
    {
        /// <summary>
        /// Null-safe version of Equals; uses the object's Equals method.
        /// </summary>
        public static bool NullSafeEquals(string str1, string str2)
        {
            return NullSafeEquals(str1, str2, StringComparison.InvariantCulture);
        }

        /// <summary>
        /// Null-safe version of Equals; uses the specified comparison type.
        /// </summary>
        public static bool NullSafeEquals(string str1, string str2, StringComparison comparisonType)
        {
            // Two nulls are equal; one null against a value is not.
            if (str1 == null && str2 == null) return true;
            if (str1 == null || str2 == null) return false;
            return str1.Equals(str2, comparisonType);
        }

        /// <summary>
        /// Takes a collection of items and delimits them with the specified 
        /// strings. Useful for displaying things like web pages without 
        /// commas.
        /// </summary>
        public static string Delimit(ICollection input, string startDelimiter, string endDelimiter)
        {
            var builder = new StringBuilder();
            // Each item is wrapped, e.g. ("a","b") with "[" and "]" gives "[a][b]"; a null item
            // throws.
            foreach (var obj in input)
            {
                builder.Append(startDelimiter).Append(obj.ToString()).Append(endDelimiter);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Takes an IEnumerable object and an appropriate delimiter.
        /// </summary>
        public static string Delimit(IEnumerable input, string delimiter)
        {
            var builder = new StringBuilder();
            foreach (var obj in input)
            {
                builder.Append((obj == null ? "" : obj.ToString()));
                builder.Append(delimiter);
            }
            // Trims the trailing delimiter, e.g. 1,2 with ", " gives "1, 2, " then "1, 2".
            if (builder.Length > 0)
            {
                // If every item was empty and the delimiter is empty, Length is zero here and
                // nothing is removed.
                builder.Remove(builder.Length - delimiter.Length, delimiter.Length);
            }
            return builder.ToString();
        }

        /// <summary>
        /// A bulk replace function using replacement values in the specified 
        /// collection. If a key in the collection is found in the template, 
        /// it is replaced by the value.
        /// </summary>
        /// <param name="template"></param>
        /// <param name="values"></param>
        /// <param name="formatString"></param>
        public static string ReplaceStrings(string template, IDictionary values, string formatString)
        {
            var enumerator = values.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var keyToReplace = enumerator.Key.ToString();
                // formatString wraps each key before matching, e.g. "{{{0}}}" turns key "name"
                // into "{name}".
                if (formatString != null) keyToReplace = String.Format(formatString, keyToReplace);

                string valueToReplaceWith = null;
                if (enumerator.Value != null) valueToReplaceWith = enumerator.Value.ToString();

                // Replacements run in dictionary order, so a value containing a later key is
                // itself replaced.
                template = template.Replace(keyToReplace, valueToReplaceWith);
            }
            return template;
        }

        /// <summary>
        /// A bulk replace function using replacement values in the specified 
        /// collection. If a key in the collection is found in the template, 
        /// it is replaced by the value.
        /// </summary>
        public static string ReplaceStrings(string template, IDictionary values)
        {
            return ReplaceStrings(template, values, null);
        }

        /// <summary>
        /// Generic regular expression replace algorithm.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="regex"></param>
        /// <param name="converter"></param>
        public static string Replace(string input, Regex regex, Converter<Match, string> converter)
        {
            var match = regex.Match(input);
            if (match.Success)
            {
                var builder = new StringBuilder();
                int pos = 0;
                for (; match.Success; match = match.NextMatch())
                {
                    // Text between the previous match and this one is copied unchanged.
                    if (match.Index != pos) builder.Append(input, pos, match.Index - pos);
                    pos = match.Index + match.Length;
                    builder.Append(converter(match));
                }
                // Copies whatever follows the last match.
                if (pos < input.Length)
                {
                    builder.Append(input, pos, input.Length - pos);
                }
                return builder.ToString();
            }
            // With no match the same input instance is returned.
            return input;
        }

        /// <summary>
        /// Converts all HTML tags and leftover similar artifacts into a plain-text 
        /// equivalent maintaining paragraphs but removing extra spacing.
        /// </summary>
        /// <param name="html"></param>
        public static string ConvertHtmlToPlainText(string html)
        {
            //preserve \r\n\t as spaces
            var str = html.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");

            // basic replacements
            str = Regex.Replace(str, @"<script[^>]*?>.*?</script>", string.Empty, RegexOptions.IgnoreCase);
            // Removing tags before decoding entities keeps decoded "<" and ">" from being stripped
            // as tags.
            str = Regex.Replace(str, "<[^>]*>", string.Empty, RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&bull;", " * ", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&lsaquo;", "<", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&rsaquo;", ">", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&(rsquo|lsquo);", "'", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&(quot|ldquo|rdquo);", "\"", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&trade;", "(tm)", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&frasl;", "/", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&(quot|#34|#034|#x22);", "\"", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&(lt|#60|#060|#x3c);", "<", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&(gt|#62|#062|#x3e);", ">", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&(copy|#169);", "(c)", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&(reg|#174);", "(r)", RegexOptions.IgnoreCase);

            // anything I don't clean up in the replacements above should be removed here; &amp; is
            // left for the last step, so "&amp;lt;" becomes the text "&lt;"
            str = Regex.Replace(str, "&(?!(amp|#38|#038|#x26);)#?[a-z0-9]{2,6};", string.Empty, RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "&(amp|#38|#038|#x26);", "&", RegexOptions.IgnoreCase);

            // normalize space
            str = Regex.Replace(str, @"( )+", " ");
            return str;
        }

        public static string StripNonNumeric(string value)
        {
            return Regex.Replace(value, @"\D", "");
        }

        public static string TruncateText(string text, int characters, bool avoidWordBreak, bool addEllipsis)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            var limit = characters;
            // Text at or below the limit is returned unchanged, with no ellipsis.
            if (text.Length <= limit) return text;
            // Three characters are reserved for the ellipsis, e.g. 10 characters leaves 7 of text.
            if (addEllipsis) limit -= 3;
            limit = Math.Max(0, Math.Min(text.Length, limit));
            text = text.Substring(0, limit);
            if (avoidWordBreak)
            {
                var lastSpacePos = text.LastIndexOf(" ");
                // Cuts back to the last space only when that space lies within 10 characters of
                // the requested length, so a long word is not dropped wholesale.
                if (lastSpacePos > 0 && characters - lastSpacePos < 10)
                    text = text.Substring(0, lastSpacePos);
            }
            if (addEllipsis) text += "...";
            return text;
        }
    }
}
