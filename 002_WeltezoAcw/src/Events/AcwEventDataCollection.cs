using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Events
{
    /// <summary>
    /// Batch of event data keyed by each item's key; a later item with the same key replaces the
    /// earlier one, so a batch holds the latest value per key.
    /// </summary>
    [DataContract]
    public class AcwEventDataCollection<TData> : AcwEventData, IEnumerable<TData> where TData : AcwEventData
    {
        private Dictionary<object, TData> items = new Dictionary<object, TData>();

        /// <summary>
        /// Non-null only after deserialization sets Items, which switches the collection into read
        /// only mode.
        /// </summary>
        private IEnumerable<TData> readOnlyItems;

        /// <summary>
        /// A parameterless constructor is provided, it is used by serializers when creating a type
        /// Be careful not to use it when traversing the collection to make a new instance of a type
        /// </summary>
        public AcwEventDataCollection() : base()
        {
        }

        public override object BuildKey()
        {
            return 0;
        }

        public bool IsReadOnly()
        {
            return ( readOnlyItems != null );
        }

        /// <summary>
        /// Adding with an existing key overwrites that entry rather than throwing.
        /// </summary>
        public void Add( object key, TData item )
        {
            lock ( this )
            {
                if ( IsReadOnly() )
                {
                    throw new InvalidOperationException( "This collection is in read only mode and can no longer be altered." );
                }

                items[ key ] = item;
            }
        }

        public bool TryGetValue( object key, out TData item )
        {
            lock ( this )
            {
                if ( IsReadOnly() )
                {
                    throw new InvalidOperationException( "Lookup of values whilst in read only mode is not allowed." );
                }

                return items.TryGetValue( key, out item );
            }
        }

        /// <summary>
        /// Clear does not check read only mode; after deserialization there is no dictionary, so
        /// it leaves the items that are enumerated as they are.
        /// </summary>
        public void Clear()
        {
            lock ( this )
            {
                items?.Clear();
            }
        }

        /// <summary>
        /// Serialized as a plain sequence, so the dictionary keys are not sent; the receiving side
        /// sees the sequence only.
        /// </summary>
        [DataMember]
        public IEnumerable<TData> Items
        {
            get { return readOnlyItems ?? items.Values; }
            private set { readOnlyItems = value; }
        }

        public IEnumerator<TData> GetEnumerator()
        {
            lock ( this )
            {
                if ( Items != null )
                {
                    return Items.ToList().GetEnumerator();
                }
            }

            return Enumerable.Empty<TData>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            lock ( this )
            {
                if ( Items != null )
                {
                    return Items.ToList().GetEnumerator();
                }
            }

            return Enumerable.Empty<TData>().GetEnumerator();
        }
    }
}
