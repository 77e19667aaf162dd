/*
 * Read-only, bindable list of fixture view models that stores only an ordered list of fixture ids.
 * Each model is created on first access through the factory passed to the constructor and kept in
 * a dictionary keyed by id. Replacing FixtureIds is the only way to change the contents; it raises
 * a Reset collection change and, when the length differs, a Count property change. Models stay in
 * the dictionary after their id leaves the list and are disposed only by DisposeAndClear. Every
 * mutating IList member throws NotSupportedException.
 */
namespace Weltezo.Screens.Touch.Controls.ChannelGrid
{
    using Weltezo.General.Utilities;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public class FixtureViewModelCollection<T> : IList<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged
        where T: FixtureViewModelBase
    {
        #region Fixture Id Collection

        private List<int> fixtureIds = new List<int>();
        public IEnumerable<int> FixtureIds
        {
            get
            {
                return fixtureIds.AsReadOnly();
            }
            set
            {
                // Copies the incoming sequence with ToList, so later changes to the caller's
                // sequence do not alter the collection. SequenceEqual also compares order, so
                // replacing [1,2,3] with [3,2,1] raises Reset but not Count, while identical
                // content raises nothing.
                var task = value.ToList();
                if (!task.SequenceEqual(fixtureIds))
                {
                    var countChanged = task.Count != fixtureIds.Count;

                    fixtureIds = task;

                    if (countChanged)
                    {
                        RaisePropertyChanged(nameof(Count));
                    }

                    RaiseCollectionChanged(NotifyCollectionChangedAction.Reset);
                }
            }
        }

        #endregion

        public FixtureViewModelCollection(Func<int, T> getModelFunc)
        {
            this.getModelFunc = getModelFunc;
        }

        /// <summary>
        /// Clears the ids, then disposes every cached model even when the id list was already
        /// empty. Reset is raised only if ids were present, and no Count change is raised.
        /// </summary>
        public void DisposeAndClear()
        {
            bool itemsRemoved = this.fixtureIds.Count > 0;
            this.fixtureIds.Clear();

            foreach (var model in this.cache.Values)
            {
                model.Dispose();
            }
            this.cache.Clear();

            if (itemsRemoved)
            {
                this.RaiseCollectionChanged(NotifyCollectionChangedAction.Reset);
            }
        }

        private Dictionary<int, T> cache = new Dictionary<int, T>(107);
        /// <summary>
        /// Includes models whose ids are no longer in FixtureIds, since the setter never prunes the
        /// dictionary.
        /// </summary>
        public IEnumerable<T> CachedItems
        {
            get
            {
                return cache.Values;
            }
        }
        private readonly Func<int, T> getModelFunc;

        #region IList<T> Members

        public T this[int index]
        {
            get
            {
                // The position maps to an id, and GetCached is handed that id together with the
                // factory. An index outside the id list throws from the List indexer.
                return this.cache.GetCached(fixtureIds[index], getModelFunc);
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public int Count
        {
            get
            {
                return fixtureIds.Count;
            }
        }

        public int IndexOf(T item)
        {
            // Matches by the model's Id rather than by reference, so any model with the same Id
            // reports the position of that id; null gives -1.
            return item == null ? -1 : fixtureIds.IndexOf(item.Id);
        }

        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// Walks positions through the parent's indexer and reads the parent's current Count on
        /// each MoveNext, so models are created lazily as enumeration reaches them.
        /// </summary>
        class Enumerator : IEnumerator<T>
        {
            private readonly FixtureViewModelCollection<T> parent;
            private int index = -1;

            public Enumerator(FixtureViewModelCollection<T> parent)
            {
                this.parent = parent;
            }

            public void Dispose()
            {
                
            }

            public T Current
            {
                get { return parent[index]; }
            }

            object IEnumerator.Current
            {
                get { return parent[index]; }
            }

            public bool MoveNext()
            {
                index++;
                return (index < parent.Count);
            }

            public void Reset()
            {
                index = -1;
            }
        }

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(T item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IList Members

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        int IList.IndexOf(object value)
        {
            // A value that is not a T becomes null through the as cast and so yields -1.
            return IndexOf(value as T);
        }

        bool IList.IsFixedSize
        {
            get { return true; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { throw new NotSupportedException(); }
        }

        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        bool IList.Contains(object value)
        {
            throw new NotSupportedException();
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        void ICollection.CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region INotifyCollectionChanged members

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public void RaiseCollectionChanged(NotifyCollectionChangedAction action)
        {
            var task = CollectionChanged;
            if (task != null)
            {
                task(this, new NotifyCollectionChangedEventArgs(action));
            }
        }

        #endregion

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name defaults to the calling member; the FixtureIds setter passes nameof(Count)
        /// explicitly because it is not the Count getter.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName]string propertyName = "")
        {
            var task = PropertyChanged;
            if (task != null)
            {
                task(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
