// Stand-in for Wintellect PowerCollections' Set, BigList, OrderedBag and Pair, written from the suite's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Wintellect.PowerCollections
{
    /// <summary>
    /// An unordered collection without repeats.
    /// </summary>
    public class Set<T> : HashSet<T>
    {
        public Set()
        { }

        public Set(IEnumerable<T> collection)
            : base(collection)
        { }

        public void AddMany(IEnumerable<T> collection)
        {
            UnionWith(collection);
        }

        public void RemoveMany(IEnumerable<T> collection)
        {
            ExceptWith(collection);
        }
    }

    /// <summary>
    /// A list (here a plain one: the suite uses it as a collection of a few items).
    /// </summary>
    public class BigList<T> : List<T>
    { }

    /// <summary>
    /// A collection kept sorted by a comparison; equal items keep their order of insertion.
    /// </summary>
    public class OrderedBag<T>
    {
        private readonly List<T> items;

        public OrderedBag(IEnumerable<T> collection, Comparison<T> comparison)
        {
            items = collection.OrderBy(item => item, Comparer<T>.Create(comparison)).ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index]; }
        }
    }

    /// <summary>
    /// Two values held together.
    /// </summary>
    public struct Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }
    }
}
