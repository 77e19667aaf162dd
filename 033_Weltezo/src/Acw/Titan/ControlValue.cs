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
    }
}
