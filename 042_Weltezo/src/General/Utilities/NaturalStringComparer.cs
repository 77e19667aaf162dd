/*
 * Orders strings so that embedded numbers compare by value, putting "file9" before "file10". Both
 * strings lose their spaces and are split into alternating text and digit pieces, which are
 * compared pairwise. Split results are memoized per string in a dictionary that Dispose empties
 * and releases.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Weltezo.General.Utilities
{
    public class NaturalStringComparer : Comparer<string>, IDisposable
    {
        /// <summary>
        /// The capturing group makes Split keep the digit runs: "file10.txt" becomes "file", "10",
        /// ".txt".
        /// </summary>
        private Regex splitRegex = new Regex("([0-9]+)", RegexOptions.Compiled);

        private Dictionary<string, string[]> splitStringCache = new Dictionary<string, string[]>();

        public void Dispose()
        {
            splitStringCache.Clear();
            splitStringCache = null;
        }

        public override int Compare(string left, string right)
        {
            // Covers two nulls as well as equal strings; past this point a single null sorts
            // before any string.
            if (left == right)
            {
                return 0;
            }

            if (left == null)
            {
                return -1;
            }
            if (right == null)
            {
                return 1;
            }

            //Avoid splitting on the same string multiple times
            var leftSplit = splitStringCache.GetCached(left, s => splitRegex.Split(s.Replace(" ", string.Empty)));
            // Spaces are stripped before splitting, so "a 1" and "a1" compare equal.
            var rightSplit = splitStringCache.GetCached(right, s => splitRegex.Split(s.Replace(" ", string.Empty)));

            for (int i = 0; i < leftSplit.Length && i < rightSplit.Length; i++)
            {
                int result = leftSplit[i].CompareTo(rightSplit[i]);
                if (result != 0)
                {
                    int leftVal, rightVal;
                    // Differing pieces that both parse as int compare by value, so "9" against
                    // "10" gives 9 < 10. Digit runs too long for int fall back to the text
                    // comparison.
                    if (int.TryParse(leftSplit[i], out leftVal) && int.TryParse(rightSplit[i], out rightVal))
                    {
                        return leftVal.CompareTo(rightVal);
                    }
                    return result;
                }
            }
            // When all shared pieces are equal, the string with fewer pieces sorts before.
            return leftSplit.Length - rightSplit.Length;
        }
    }
}
