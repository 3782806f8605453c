/*
 * String helpers: a replace that takes a comparison kind and can skip matches inside words, and an
 * escape of the three characters that HTML markup reserves.
 */
using System;
using System.Text;

namespace Veldevik.Common
{
    public static class StringExtensions
    {
        /// <summary>Replaces every occurrence found with the given comparison; with wholeWord, only those not inside a word.</summary>
        public static string Replace(this string text, string oldValue, string newValue, StringComparison comparison, bool wholeWord = false)
        {
            var result = new StringBuilder();
            var pos = 0;
            // Searching from i + 1 finds overlapping matches, and the i < pos test drops them; &&
            // binds tighter than ||, so the word test applies only with wholeWord. "aaa" with "aa"
            // to "b" gives "ba"; "cat catalog" with whole words gives "dog catalog".
            for (var i = text.IndexOf(oldValue, comparison); i >= 0; i = text.IndexOf(oldValue, i + 1, comparison))
            {
                var end = i + oldValue.Length;
                if (i < pos || wholeWord && (i > 0 && IsWordChar(text[i - 1]) || end < text.Length && IsWordChar(text[end])))
                    continue;
                result.Append(text, pos, i - pos).Append(newValue);
                pos = end;
            }
            return result.Append(text, pos, text.Length - pos).ToString();
        }

        public static string ToHtml(this string text) =>
            text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';
    }
}
