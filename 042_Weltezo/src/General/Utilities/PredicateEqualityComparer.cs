/*
 * Lets a caller-supplied function decide equality for hash-based collections and for LINQ
 * operators such as Distinct.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.General.Utilities
{
    public class PredicateEqualityComparer<T> : EqualityComparer<T>
    {
        private Func<T, T, bool> predicate;

        public PredicateEqualityComparer(Func<T, T, bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool Equals(T x, T y)
        {
            // Two nulls are equal and a null never equals a non-null value, so the predicate is
            // only called with two non-null arguments.
            if (x == null)
            {
                if (y != null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return y != null && predicate(x, y);
            }
        }

        public override int GetHashCode(T obj)
        {
            // A constant hash keeps any two items the predicate deems equal in the same bucket,
            // since no hash can be derived from an arbitrary predicate. Lookups then fall back to
            // calling Equals on every entry.
            return 0;
        }
    }
}
