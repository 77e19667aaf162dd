/*
 * Two collections that report changes through ItemAdded and ItemRemoved events. NotifyDictionary
 * extends Dictionary and hides its mutating members with new versions, while NotifyList wraps a
 * List and implements IList itself. Added items are reported after the change and removed items
 * before it, so handlers still see removed entries in the collection. A single change is passed as
 * a one-element collection. Because NotifyDictionary hides members instead of overriding them,
 * calls through a Dictionary or IDictionary reference reach the base methods and raise no events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.General.Utilities
{
    public class NotifyDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public delegate void ItemHandler(IDictionary<TKey, TValue> items);
        public event ItemHandler ItemAdded;
        public event ItemHandler ItemRemoved;

        public NotifyDictionary() { }
        public NotifyDictionary(int capacity) : base(capacity) { }
        public NotifyDictionary(IEqualityComparer<TKey> comparer) : base(comparer) { }
        public NotifyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }
        public NotifyDictionary(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer) { }
        public NotifyDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public NotifyDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer) { }

        /// <summary>
        /// Handlers given here are attached before any item can be added.
        /// </summary>
        public NotifyDictionary(ItemHandler itemAdded, ItemHandler itemRemoved)
        {
            this.ItemAdded = itemAdded;
            this.ItemRemoved = itemRemoved;
        }
        public NotifyDictionary(int capacity, ItemHandler itemAdded, ItemHandler itemRemoved) : base(capacity)
        {
            this.ItemAdded = itemAdded;
            this.ItemRemoved = itemRemoved;
        }
        public NotifyDictionary(IEqualityComparer<TKey> comparer, ItemHandler itemAdded, ItemHandler itemRemoved) : base(comparer)
        {
            this.ItemAdded = itemAdded;
            this.ItemRemoved = itemRemoved;
        }
        public NotifyDictionary(int capacity, IEqualityComparer<TKey> comparer, ItemHandler itemAdded, ItemHandler itemRemoved) : base(capacity, comparer)
        {
            this.ItemAdded = itemAdded;
            this.ItemRemoved = itemRemoved;
        }
        public NotifyDictionary(SerializationInfo info, StreamingContext context, ItemHandler itemAdded, ItemHandler itemRemoved) : base(info, context)
        {
            this.ItemAdded = itemAdded;
            this.ItemRemoved = itemRemoved;
        }

        void OnItemAdded(IDictionary<TKey, TValue> items)
        {
            if (ItemAdded != null)
            {
                ItemAdded(items);
            }
        }

        void OnItemRemoved(IDictionary<TKey, TValue> items)
        {
            if (ItemRemoved != null)
            {
                ItemRemoved(items);
            }
        }

        /// <summary>
        /// Wraps a single pair in a new one-entry dictionary so single and bulk changes share one
        /// event signature.
        /// </summary>
        void OnItemAdded(TKey key, TValue value)
        {
            OnItemAdded(new Dictionary<TKey, TValue> { { key, value } });
        }

        void OnItemRemoved(TKey key, TValue value)
        {
            OnItemRemoved(new Dictionary<TKey, TValue> { { key, value } });
        }

        public new TValue this[TKey key]
        {
            get
            {
                return base[key];
            }
            set
            {
                TValue oldValue;
                if (base.TryGetValue(key, out oldValue))
                {
                    // Assigning an equal value raises nothing. A changed value on an existing key
                    // raises ItemRemoved with the old value, then ItemAdded with the new one; a
                    // new key raises only ItemAdded.
                    if (Object.Equals(value, oldValue) == true)
                    {
                        return;
                    }
                    OnItemRemoved(key, oldValue);
                }
                base[key] = value;
                OnItemAdded(key, value);
            }
        }

        public new void Add(TKey key, TValue value)
        {
            // base.Add throws on a duplicate key before the event, so a failed add raises no
            // ItemAdded.
            base.Add(key, value);
            OnItemAdded(key, value);
        }

        public void AddRange(IDictionary<TKey, TValue> dictionary)
        {
            // Adds one entry at a time, raising one ItemAdded per entry; a duplicate key stops the
            // loop with the earlier entries already added.
            foreach (var item in dictionary)
            {
                this.Add(item.Key, item.Value);
            }
        }

        public new void Clear()
        {
            // The live dictionary is passed before it is emptied, so handlers must read it during
            // the call.
            OnItemRemoved(this);
            base.Clear();
        }

        public new bool Remove(TKey key)
        {
            // The event fires only for a key that exists, and before removal so the value is still
            // there to report.
            if (this.ContainsKey(key))
            {
                OnItemRemoved(key, this[key]);
            }
            return base.Remove(key);
        }
    }

    public class NotifyList<T> : IList<T>, System.Collections.ICollection
    {
        /// <summary>
        /// The wrapped list; subclasses that change it directly bypass the events.
        /// </summary>
        protected readonly List<T> List;

        public delegate void ItemHandler(IEnumerable<T> items);
        public event ItemHandler ItemAdded;
        public event ItemHandler ItemRemoved;

        public NotifyList()
        {
            List = new List<T>();
        }

        public NotifyList(IEnumerable<T> collection)
        {
            List = new List<T>(collection);
        }

        public NotifyList(int capacity)
        {
            List = new List<T>(capacity);
        }

        public NotifyList(ItemHandler itemAdded, ItemHandler itemRemoved)
            : this()
        {
            this.ItemAdded = itemAdded;
            this.ItemRemoved = itemRemoved;
        }

        public NotifyList(int capacity, ItemHandler itemAdded, ItemHandler itemRemoved)
            : this(capacity)
        {
            this.ItemAdded = itemAdded;
            this.ItemRemoved = itemRemoved;
        }

        protected virtual void OnItemAdded(IEnumerable<T> items)
        {
            if (ItemAdded != null)
            {
                ItemAdded(items);
            }
        }

        protected virtual void OnItemRemoved(IEnumerable<T> items)
        {
            if (ItemRemoved != null)
            {
                ItemRemoved(items);
            }
        }

        protected virtual void OnItemAdded(T item)
        {
            OnItemAdded(Enumerable.Repeat(item, 1));
        }

        protected virtual void OnItemRemoved(T item)
        {
            OnItemRemoved(Enumerable.Repeat(item, 1));
        }

        /*IList implementation used only to add events*/
        #region IList

        public virtual T this[int index]
        {
            get
            {
                return List[index];
            }
            set
            {
                // Unlike the dictionary indexer, this raises both events even when the new value
                // equals the old one. An out-of-range index throws before any event.
                OnItemRemoved(List[index]);
                List[index] = value;
                OnItemAdded(value);
            }
        }

        public virtual void Add(T item)
        {
            List.Add(item);
            OnItemAdded(item);
        }

        public virtual void AddRange(IEnumerable<T> collection)
        {
            List.AddRange(collection);
            // Handlers receive the caller's sequence itself, so a lazy sequence is enumerated
            // again by each handler that reads it.
            OnItemAdded(collection);
        }

        public virtual void Clear()
        {
            // The list passes itself before clearing; a handler that keeps the reference will find
            // it empty afterwards.
            OnItemRemoved(this);
            List.Clear();
        }

        public virtual void Insert(int index, T item)
        {
            List.Insert(index, item);
            OnItemAdded(item);
        }

        public virtual void InsertRange(int index, IEnumerable<T> collection)
        {
            List.InsertRange(index, collection);
            OnItemAdded(collection);
        }

        public virtual bool Remove(T item)
        {
            // Only the first matching element is removed and reported; an absent item raises no
            // event.
            if (List.Contains(item))
            {
                OnItemRemoved(item);
            }
            return List.Remove(item);
        }

        public virtual int RemoveAll(Predicate<T> match)
        {
            // FindAll copies the matches before they are removed, so handlers get exactly the
            // removed elements.
            OnItemRemoved(List.FindAll(match));
            return List.RemoveAll(match);
        }

        public virtual void RemoveAt(int index)
        {
            OnItemRemoved(List[index]);
            List.RemoveAt(index);
        }

        public virtual void RemoveRange(int index, int count)
        {
            // GetRange validates index and count and copies the range first, so invalid arguments
            // throw before the event.
            OnItemRemoved(List.GetRange(index, count));
            List.RemoveRange(index, count);
        }

        #endregion

        /*All other IList functions*/
        #region IList boilerplate

        public int Capacity
        {
            get
            {
                return List.Capacity;
            }
            set
            {
                List.Capacity = value;
            }
        }

        public int IndexOf(T item)
        {
            return List.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return List.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            List.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return List.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return List.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return List.GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            // Throws InvalidCastException unless the target array is a T[].
            List.CopyTo((T[])array, index);
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public object SyncRoot
        {
            get
            {
                // Lock target for callers; the list itself takes no locks.
                return this;
            }
        }

        #endregion
    }
}
