using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The level of one control: the function it is in, the level within that function, and the
    /// shape that drives it (0 for none).
    /// </summary>
    [DataContract]
    public class ControlValue
    {
        public ControlValue()
        {
        }

        /// <summary>
        /// A raw DMX value (all the control's bytes, most significant first).
        /// </summary>
        public ControlValue(int dmxValue)
        {
            DmxValue = dmxValue;
        }

        public ControlValue(int functionId, AcwRangeValue rangeValue)
        {
            FunctionId = functionId;
            RangeValue = rangeValue;
        }

        [DataMember]
        public int FunctionId { get; set; }

        [DataMember]
        public AcwRangeValue RangeValue { get; set; }

        [DataMember]
        public int ShapeId { get; set; }

        [DataMember]
        public ControlValueSource Source { get; set; }

        [DataMember]
        public int DmxValue { get; set; }
    }
}
