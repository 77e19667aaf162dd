/*
 * Event payload for a changed swatch. The swatch id is kept only in the base event Key.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Branolia.Events;

namespace Weltezo.Branolia.Titan.Fixtures.Events
{
    [DataContract]
    public class SwatchChangedData : BranoliaEventData
    {
        public SwatchChangedData() : base()
        { }

        public SwatchChangedData(Int32 swatchId)
        {
            this.Key = swatchId;
        }

        public Int32 SwatchId
        {
            // Unboxing throws when Key is null or holds anything other than an Int32.
            get { return (Int32)this.Key; }
        }
    }
}
