/*
 * Compares objects by a key that the selector extracts, so collections and LINQ operators treat
 * items with equal keys as duplicates. The hash code comes from the same key, keeping Equals and
 * GetHashCode consistent.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.General.Utilities
{
    public class SelectorEqualityComparer<TSource, Tkey> : EqualityComparer<TSource> where Tkey : IEquatable<Tkey>
    {
        private Func<TSource, Tkey> selector;

        public SelectorEqualityComparer(Func<TSource, Tkey> selector)
        {
            this.selector = selector;
        }

        public override bool Equals(TSource x, TSource y)
        {
            Tkey x1 = GetKey(x);
            Tkey y1 = GetKey(y);
            // A null source maps to default(Tkey). For a reference key two nulls are equal; for a
            // value key such as int, a null item equals an item whose key is 0.
            if (x1 != null)
            {
                return y1 != null && x1.Equals(y1);
            }
            else
            {
                return y1 == null;
            }
        }

        public override int GetHashCode(TSource obj)
        {
            var temp = GetKey(obj);
            if (temp != null)
            {
                return temp.GetHashCode();
            }
            else
            {
                return 0;
            }
        }

        public override bool Equals(object obj)
        {
            // Any two instances with the same type arguments count as equal, whatever their
            // selectors.
            return obj is SelectorEqualityComparer<TSource, Tkey>;
        }

        public override int GetHashCode()
        {
            return GetType().Name.GetHashCode();
        }

        private Tkey GetKey(TSource obj)
        {
            return (obj != null) ? selector(obj) : default(Tkey);
        }
    }
}
