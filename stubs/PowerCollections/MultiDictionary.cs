// Stand-in for Wintellect PowerCollections' MultiDictionary: a dictionary of value lists,
// written from the suite's calls (Add, the indexer, ContainsKey, Values).
using System.Collections.Generic;
using System.Linq;

namespace Wintellect.PowerCollections
{
    /// <summary>
    /// A dictionary in which each key holds several values. Without duplicate values, adding a
    /// value a key already holds does nothing.
    /// </summary>
    public class MultiDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, List<TValue>> items = new Dictionary<TKey, List<TValue>>();
        private readonly bool allowDuplicateValues;

        public MultiDictionary(bool allowDuplicateValues)
        {
            this.allowDuplicateValues = allowDuplicateValues;
        }

        public void Add(TKey key, TValue value)
        {
            if (!items.TryGetValue(key, out var values))
            {
                items[key] = values = new List<TValue>();
            }
            if (allowDuplicateValues || !values.Contains(value))
            {
                values.Add(value);
            }
        }

        /// <summary>
        /// The values of <paramref name="key"/>; empty when it has none.
        /// </summary>
        public ICollection<TValue> this[TKey key]
        {
            get { return items.TryGetValue(key, out var values) ? values.ToList() : new List<TValue>(); }
        }

        public bool ContainsKey(TKey key)
        {
            return items.ContainsKey(key);
        }

        /// <summary>
        /// Every value of every key.
        /// </summary>
        public ICollection<TValue> Values
        {
            get { return items.Values.SelectMany(v => v).ToList(); }
        }
    }
}
