using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.General.Utilities
{
    /// <summary>
    /// Extension helpers over IDictionary. The bulk Add overloads skip keys that are already
    /// present by default. None of them undo entries already added when a later Add throws.
    /// </summary>
    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
            TKey key, TValue defaultValue = default(TValue))
        {
            return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
        }

        /// <summary>
        /// Gets a cached value from the dictionary or generates on with the <paramref name="valueFunc"/> if the entry doesn't exist.
        /// </summary>
        public static TValue GetCached<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> valueFunc)
        {
            // The lookup and the Add are separate calls, so valueFunc runs only on a miss and its
            // result is kept for later calls. Add still throws if the key is present by the time
            // it runs.
            if (!dictionary.TryGetValue(key, out TValue value))
            {
                value = valueFunc(key);
                dictionary.Add(key, value);
            }

            return value;
        }

        /// <summary>
        /// Adds new entries with the same value to the <paramref name="dictionary"/>.
        /// </summary>
        /// <typeparam name="TKey">Type of entry key.</typeparam>
        /// <typeparam name="TValue">Type of entry value.</typeparam>
        /// <param name="dictionary">Instance of <see cref="IDictionary{TKey,TValue}"/> to add entries to.</param>
        /// <param name="keys">List of keys.</param>
        /// <param name="value">Record value.</param>
        /// <param name="ignoreDuplicates">Whether to ignore new duplicate entries or fail when trying to add them.</param>
        public static void Add<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
            IEnumerable<TKey> keys, TValue value, bool ignoreDuplicates = true)
        {
            if (ignoreDuplicates)
            {
                // TryAdd skips an existing key in one step, so a key repeated within keys is
                // skipped too.
                if (dictionary is ConcurrentDictionary<TKey, TValue> concurrentDictionary)
                {
                    foreach (var key in keys)
                    {
                        concurrentDictionary.TryAdd(key, value);
                    }
                    return;
                }

                // Where is lazy, so each ContainsKey runs just before that key's Add. A key
                // repeated within keys is therefore skipped after its first add.
                keys = keys.Where(key => !dictionary.ContainsKey(key));
            }

            // With ignoreDuplicates false, Add throws on the first existing key, and the keys
            // added before it stay in the dictionary.
            foreach (var key in keys)
            {
                dictionary.Add(key, value);
            }
        }

        /// <summary>
        /// Adds new entries from a source collection to the <paramref name="dictionary"/>.
        /// </summary>
        /// <typeparam name="TKey">Type of entry key.</typeparam>
        /// <typeparam name="TValue">Type of entry value.</typeparam>
        /// <typeparam name="TSource">Source collection type.</typeparam>
        /// <param name="dictionary">Instance of <see cref="IDictionary{TKey,TValue}"/> to add entries to.</param>
        /// <param name="source">Source collection.</param>
        /// <param name="keySelector">Key selector.</param>
        /// <param name="valueSelector">Value selector.</param>
        /// <param name="ignoreDuplicates">Whether to ignore new duplicate entries or fail when trying to add them.</param>
        public static void Add<TKey, TValue, TSource>(this IDictionary<TKey, TValue> dictionary,
            IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector, bool ignoreDuplicates = true)
        {
            if (ignoreDuplicates)
            {
                if (dictionary is ConcurrentDictionary<TKey, TValue> concurrentDictionary)
                {
                    foreach (var source2 in source)
                    {
                        // Here valueSelector runs for every element, even when TryAdd then
                        // discards its value.
                        concurrentDictionary.TryAdd(keySelector(source2), valueSelector(source2));
                    }
                }
                else
                {
                    foreach (var source2 in source)
                    {
                        // keySelector runs once per element, and valueSelector runs only for keys
                        // not yet present.
                        var key = keySelector(source2);
                        if (!dictionary.ContainsKey(key))
                        {
                            dictionary.Add(key, valueSelector(source2));
                        }
                    }
                }
            }
            else
            {
                foreach (var source2 in source)
                {
                    // Throws on the first duplicate key; entries added before it stay.
                    dictionary.Add(keySelector(source2), valueSelector(source2));
                }
            }
        }

        /// <summary>
        /// Adds new entries using a source collection to select actual key value and value to the <paramref name="dictionary"/>.
        /// </summary>
        /// <typeparam name="TKey">Type of entry key.</typeparam>
        /// <typeparam name="TValue">Type of entry value.</typeparam>
        /// <param name="dictionary">Instance of <see cref="IDictionary{TKey,TValue}"/> to add entries to.</param>
        /// <param name="source">Source collection.</param>
        /// <param name="keySelector">Key selector.</param>
        /// <param name="ignoreDuplicates">Whether to ignore new duplicate entries or fail when trying to add them.</param>
        public static void Add<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
            IEnumerable<TValue> source, Func<TValue, TKey> keySelector, bool ignoreDuplicates = true)
        {
            Add(dictionary, source, keySelector, v => v, ignoreDuplicates);
        }

        /// <summary>
        /// Adds new entries to the <paramref name="dictionary"/>.
        /// </summary>
        /// <typeparam name="TKey">Type of entry key.</typeparam>
        /// <typeparam name="TValue">Type of entry value.</typeparam>
        /// <param name="dictionary">Instance of <see cref="IDictionary{TKey,TValue}"/> to add entries to.</param>
        /// <param name="source">Source collection of <see cref="KeyValuePair{TKey, TValue}"/>.</param>
        /// <param name="ignoreDuplicates">Whether to ignore new duplicate entries or fail when trying to add them.</param>
        public static void Add<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
            IEnumerable<KeyValuePair<TKey, TValue>> source, bool ignoreDuplicates = true)
        {
            Add(dictionary, source, kvp => kvp.Key, kvp => kvp.Value, ignoreDuplicates);
        }

        [Obsolete("Renamed to TryGetValueAs to avoid accidental usage.")]
        public static bool TryGetValue<TKey, TDictionaryValue, TReturnValue>(this IDictionary<TKey, TDictionaryValue> dictionary,
            TKey key, out TReturnValue value)
            => TryGetValueAs<TKey, TDictionaryValue, TReturnValue>(dictionary, key, out value);

        public static bool TryGetValueAs<TKey, TDictionaryValue, TReturnValue>(this IDictionary<TKey, TDictionaryValue> dictionary,
            TKey key, out TReturnValue value)
        {
            // The is pattern fails for a stored null as well as for a value of another type. Both
            // cases return false with default(TReturnValue).
            if (dictionary.TryGetValue(key, out TDictionaryValue dictionaryValue) && dictionaryValue is TReturnValue returnValue)
            {
                value = returnValue;
                return true;
            }

            value = default(TReturnValue);
            return false;
        }
    }
}
