/*
 * Event payload for a changed group. The group id is kept only in the base event Key.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Branolia.Events;

namespace Weltezo.Branolia.Titan.Fixtures.Events
{
    [DataContract]
    public class GroupChangedData : BranoliaEventData
    {
        public GroupChangedData() : base()
        { }

        public GroupChangedData(Int32 groupId)
            : base()
        {
            this.Key = groupId;
        }

        public Int32 GroupId
        {
            // Unboxing throws InvalidCastException if Key is not an Int32 and
            // NullReferenceException if it is null.
            get { return (Int32)this.Key; }
        }
    }
}
