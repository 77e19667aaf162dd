/*
 * String helpers that split PascalCase text into words, strip a given prefix or suffix once, and
 * collapse whitespace runs into single spaces.
 */
using System;
using System.Text.RegularExpressions;

namespace Weltezo.General.Utilities
{
    public static class StringExtensions
    {
        /// <summary>
        /// Matches each ASCII capital so a space can be inserted before it. Trim then drops the
        /// space added before a leading capital, so "MyHTTPValue" becomes "My H T T P Value".
        /// </summary>
        private static Regex pascalPattern = new Regex("([A-Z])", RegexOptions.Compiled);
        public static string PascalCaseToNatural(this string cammelText)
        {
            return pascalPattern.Replace(cammelText, " $1").Trim();
        }

        /// <summary>
        /// Remove the trim string from the beginning of the text.
        /// </summary>
        public static string TrimStart(this string text, string trim)
        {
            return TrimStart(text, trim, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Remove the trim string from the beginning of the text.
        /// </summary>
        public static string TrimStart(this string text, string trim, StringComparison comparisonType)
        {
            // Removes at most one occurrence of trim; the one-argument overload compares using the
            // current culture.
            return text.StartsWith(trim, comparisonType) ? text.Substring(trim.Length) : text;
        }

        /// <summary>
        /// Remove the trim string from the end of the text.
        /// </summary>
        public static string TrimEnd(this string text, string trim)
        {
            return TrimEnd(text, trim, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Remove the trim string from the end of the text.
        /// </summary>
        public static string TrimEnd(this string text, string trim, StringComparison comparisonType)
        {
            return text.EndsWith(trim, comparisonType) ? text.Substring(0, text.Length - trim.Length) : text;
        }

        public static string RemoveWhitespace(this string text)
        {
            if (text.Length == 0)
            {
                return text;
            }

            var index = 0;

            // Leading whitespace is skipped, and text made only of whitespace returns empty.
            while (index < text.Length && char.IsWhiteSpace(text[index]))
            {
                index++;
            }

            if (index == text.Length)
            {
                return string.Empty;
            }

            var source = new char[text.Length];
            var pos = 0;
            // space is true after a non-whitespace character, so the next whitespace emits one '
            // '. Any further whitespace in the same run is dropped.
            var space = true;
            while (index < text.Length)
            {
                if (char.IsWhiteSpace(text[index]))
                {
                    if (space)
                    {
                        source[pos++] = ' ';
                        space = false;
                    }
                }
                else
                {
                    source[pos++] = text[index];
                    space = true;
                }
                index++;
            }

            // A trailing whitespace run leaves one ' ' at the end with space false, and pos - 1
            // cuts it off. For example, two spaces, a, space, tab, b, two spaces gives "a b".
            return new string(source, 0, space ? pos : pos - 1);
        }
    }
}
