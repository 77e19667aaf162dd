/*
 * Exposes an existing IDictionary through the same interface while refusing changes: every
 * mutating member throws NotSupportedException, and the reading members forward to the wrapped
 * dictionary. The wrapped instance is kept by reference, not copied, so changes made to it
 * elsewhere show through this view.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Weltezo.General.Utilities
{
	[Serializable]
	public class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>, ICollection<KeyValuePair<TKey, TValue>>, IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable
	{
		private IDictionary<TKey, TValue> _dictionary;

		public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary)
		{
			_dictionary = dictionary;
		}

		/// <summary>
		/// Lets subclasses reach the wrapped dictionary, including to change it.
		/// </summary>
		protected IDictionary<TKey, TValue> Dictionary
		{
			get { return _dictionary; }
		}

		#region IDictionary<TKey,TValue> Members

		public void Add(TKey key, TValue value)
		{
			throw new NotSupportedException("This dictionary is read-only");
		}

		public bool ContainsKey(TKey key)
		{
			return _dictionary.ContainsKey(key);
		}

		public ICollection<TKey> Keys
		{
			// Returns the wrapped dictionary's own key collection rather than a copy.
			get { return _dictionary.Keys; }
		}

		public bool Remove(TKey key)
		{
			throw new NotSupportedException("This dictionary is read-only");
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return _dictionary.TryGetValue(key, out value);
		}

		public ICollection<TValue> Values
		{
			get { return _dictionary.Values; }
		}

		public TValue this[TKey key]
		{
			get
			{
				TValue value;
				// Looks the key up with TryGetValue, so a missing key throws KeyNotFoundException
				// with this class's own message rather than the wrapped dictionary's.
				if (_dictionary.TryGetValue(key, out value))
					return value;
				throw new KeyNotFoundException("Could not find the specified key");
			}
			set { throw new NotSupportedException("This dictionary is read-only"); }
		}

		#endregion

		#region ICollection<KeyValuePair<TKey,TValue>> Members

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			throw new NotSupportedException("This dictionary is read-only");
		}

		public void Clear()
		{
			throw new NotSupportedException("This dictionary is read-only");
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			return _dictionary.Contains(item);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			_dictionary.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return _dictionary.Count; }
		}

		public bool IsReadOnly
		{
			// Always true, matching the throwing mutators, whether or not the wrapped dictionary
			// is writable.
			get { return true; }
		}

		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			throw new NotSupportedException("This dictionary is read-only");
		}

		#endregion

		#region IEnumerable<KeyValuePair<TKey,TValue>> Members

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return _dictionary.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((IEnumerable)_dictionary).GetEnumerator();
		}

		#endregion
	}
}
