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

        /// <summary>
        /// A level given as a display value within the function's range (minValue to maxValue,
        /// the other way round when inverted).
        /// </summary>
        public ControlValue(int functionId, float displayValue, float minValue, float maxValue, bool inverted)
            : this(functionId, new AcwRangeValue(displayValue, minValue, maxValue, inverted))
        {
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

        /// <summary>The id of the programmer the value is in (its playback id).</summary>
        [DataMember]
        public int ProgrammerId { get; set; }

        /// <summary>The palette the value refers to, if any.</summary>
        [DataMember]
        public AcwPaletteIdPair PaletteIds { get; set; }

        /// <summary>The level the pixel mapper lays over the control (0 to 1).</summary>
        [DataMember]
        public float PixelMapAlpha { get; set; }

        public bool IsInProgrammer()
        {
            return (Source & ControlValueSource.Programmer) != 0;
        }

        public bool IsOff()
        {
            return (Source & ControlValueSource.Off) != 0;
        }

        public bool IsOn()
        {
            return (Source & ControlValueSource.On) != 0;
        }

        public bool IsXFade()
        {
            return (Source & ControlValueSource.XFade) != 0;
        }

        public bool IsEffectBlocked()
        {
            return (Source & ControlValueSource.EffectBlocked) != 0;
        }

        public bool IsEffectUnblocked()
        {
            return (Source & ControlValueSource.EffectUnblocked) != 0;
        }
    }
}
