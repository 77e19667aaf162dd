using System;

namespace Weltezo.General.Utilities.EqualityHelper
{
    /// <summary>
    /// Helpers for Equals, GetHashCode and the == operators: null and reference checks done once.
    /// </summary>
    public static class EqualityHelper
    {
        /// <summary>
        /// True when both are the same reference or both null, false when only one is null or
        /// b is not a T, else the comparison's result.
        /// </summary>
        public static bool Equals<T>(T a, object b, Func<T, T, bool> comparison)
        {
            var references = CheckReferences(a, b);
            if (references != null)
                return references.Value;

            return b is T other && comparison(a, other);
        }

        /// <summary>
        /// 0 for null, else the hash function's result.
        /// </summary>
        public static int GetHashCode<T>(T obj, Func<T, int> hash)
        {
            return obj == null ? 0 : hash(obj);
        }

        public static int CombineHashCodes(params int[] hashCodes)
        {
            int result = 17;
            foreach (var hashCode in hashCodes)
            {
                result = unchecked(result * 31 + hashCode);
            }
            return result;
        }

        /// <summary>
        /// True for the same reference (or both null), false when only one is null, null when
        /// the values must be compared.
        /// </summary>
        public static bool? CheckReferences(object a, object b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null)
                return false;
            return null;
        }
    }
}
