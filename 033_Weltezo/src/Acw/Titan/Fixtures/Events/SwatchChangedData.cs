/*
 * Event data naming a changed swatch. BuildKey returns the swatch id, but the constructor sets
 * only SwatchId and leaves Key at the base class default.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public class SwatchChangedData : AcwEventData
    {
        private int swatchId;

        public SwatchChangedData(int swatchId)
        {
            this.SwatchId = swatchId;
        }

        public override object BuildKey()
        {
            return SwatchId;
        }

        [DataMember]
        public int SwatchId { get { return swatchId; } protected set { swatchId = value; } }

    }
}
