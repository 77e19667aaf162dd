// Stand-in for Wintellect PowerCollections' MultiDictionary: a dictionary of value lists,
// written from the suite's calls (Add, Remove, Clear, the indexer, ContainsKey, Count, Keys, Values, foreach).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Wintellect.PowerCollections
{
    /// <summary>
    /// A dictionary in which each key holds several values. Without duplicate values, adding a
    /// value a key already holds does nothing.
    /// </summary>
    public class MultiDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, ICollection<TValue>>>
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
        /// Removes one value of the key; a key left with no values is removed too.
        /// </summary>
        public bool Remove(TKey key, TValue value)
        {
            if (!items.TryGetValue(key, out var values) || !values.Remove(value))
            {
                return false;
            }
            if (values.Count == 0)
            {
                items.Remove(key);
            }
            return true;
        }

        public void Clear()
        {
            items.Clear();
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
        /// The number of keys.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        public ICollection<TKey> Keys
        {
            get { return items.Keys.ToList(); }
        }

        /// <summary>
        /// Every value of every key.
        /// </summary>
        public ICollection<TValue> Values
        {
            get { return items.Values.SelectMany(v => v).ToList(); }
        }

        /// <summary>
        /// Each key with its values.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, ICollection<TValue>>> GetEnumerator()
        {
            return items.Select(item => new KeyValuePair<TKey, ICollection<TValue>>(item.Key, item.Value.ToList())).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
