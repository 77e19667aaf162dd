// Stand-in for Wintellect PowerCollections' Algorithms: the static helpers the suite calls,
// written from their callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Wintellect.PowerCollections
{
    public static class Algorithms
    {
        /// <summary>
        /// Sorts keeping equal items in their order.
        /// </summary>
        public static T[] StableSort<T>(IEnumerable<T> collection)
        {
            return StableSort(collection, Comparer<T>.Default);
        }

        public static T[] StableSort<T>(IEnumerable<T> collection, IComparer<T> comparer)
        {
            // OrderBy is a stable sort.
            return collection.OrderBy(item => item, comparer).ToArray();
        }

        /// <summary>
        /// The items of the first collection that the second lacks, counting repeats
        /// ({a, a, b} less {a} is {a, b}).
        /// </summary>
        public static ICollection<T> SetDifference<T>(IEnumerable<T> collection1, IEnumerable<T> collection2)
        {
            var result = collection1.ToList();
            foreach (var item in collection2)
            {
                result.Remove(item);
            }
            return result;
        }

        /// <summary>
        /// The items in one collection and not in the other.
        /// </summary>
        public static ICollection<T> SetSymmetricDifference<T>(IEnumerable<T> collection1, IEnumerable<T> collection2)
        {
            var first = collection1.ToList();
            var second = collection2.ToList();
            return SetDifference(first, second).Concat(SetDifference(second, first)).ToList();
        }

        /// <summary>
        /// True when the collections share no item.
        /// </summary>
        public static bool DisjointSets<T>(IEnumerable<T> collection1, IEnumerable<T> collection2)
        {
            return !collection1.Intersect(collection2).Any();
        }

        /// <summary>
        /// True when both hold the same items in the same order.
        /// </summary>
        public static bool EqualCollections<T>(IEnumerable<T> collection1, IEnumerable<T> collection2)
        {
            return collection1.SequenceEqual(collection2);
        }

        public static bool Exists<T>(IEnumerable<T> collection, Predicate<T> predicate)
        {
            return collection.Any(item => predicate(item));
        }

        /// <summary>
        /// The first item that matches, or the default value when none does.
        /// </summary>
        public static T FindFirstWhere<T>(IEnumerable<T> collection, Predicate<T> predicate)
        {
            return collection.FirstOrDefault(item => predicate(item));
        }

        public static T Maximum<T>(IEnumerable<T> collection) where T : IComparable<T>
        {
            return collection.Max();
        }

        public static IEnumerable<TDest> Convert<TSource, TDest>(IEnumerable<TSource> sourceCollection, Converter<TSource, TDest> converter)
        {
            return sourceCollection.Select(item => converter(item));
        }
    }
}
