using System.Collections.Generic;

namespace Weltezo.General.Utilities
{
    /// <summary>
    /// A one-to-one map: each key has one value and each value one key, so it can be read both ways.
    /// </summary>
    public class BijectiveDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> byKey = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> byValue = new Dictionary<TValue, TKey>();

        /// <summary>
        /// Setting a pair drops the old value of the key and the old key of the value.
        /// </summary>
        public TValue this[TKey key]
        {
            get { return byKey[key]; }
            set
            {
                if (byKey.TryGetValue(key, out TValue oldValue))
                    byValue.Remove(oldValue);
                if (byValue.TryGetValue(value, out TKey oldKey))
                    byKey.Remove(oldKey);
                byKey[key] = value;
                byValue[value] = key;
            }
        }

        public bool TryGetByKey(TKey key, out TValue value)
        {
            return byKey.TryGetValue(key, out value);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return byKey.TryGetValue(key, out value);
        }

        public bool ContainsKey(TKey key)
        {
            return byKey.ContainsKey(key);
        }

        public bool TryGetByValue(TValue value, out TKey key)
        {
            return byValue.TryGetValue(value, out key);
        }

        public bool ContainsValue(TValue value)
        {
            return byValue.ContainsKey(value);
        }

        public TKey GetByValue(TValue value)
        {
            return byValue[value];
        }

        public void Clear()
        {
            byKey.Clear();
            byValue.Clear();
        }
    }
}
