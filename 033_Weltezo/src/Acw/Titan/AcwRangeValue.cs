using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A control level: ScaledValue runs from 0 to 1 across the function's range, DisplayValue is
    /// the same level between StartValue and EndValue (0 to 100 unless a range is given).
    /// </summary>
    [DataContract]
    public class AcwRangeValue
    {
        public AcwRangeValue()
        {
            EndValue = 100f;
        }

        /// <summary>
        /// A display value within startValue to endValue; inverted runs the range from endValue
        /// down to startValue.
        /// </summary>
        public AcwRangeValue(float displayValue, float startValue, float endValue, bool inverted)
        {
            StartValue = inverted ? endValue : startValue;
            EndValue = inverted ? startValue : endValue;
            ScaledValue = EndValue == StartValue ? 0f : (displayValue - StartValue) / (EndValue - StartValue);
            HasDisplayValue = true;
        }

        /// <summary>True when the level was given as a display value within a range.</summary>
        [DataMember]
        public bool HasDisplayValue { get; set; }

        /// <summary>True when the level was given as a scaled value (0 to 1).</summary>
        [DataMember]
        public bool HasScaledValue { get; set; }

        [DataMember]
        public float ScaledValue { get; set; }

        [DataMember]
        public float StartValue { get; set; }

        [DataMember]
        public float EndValue { get; set; }

        public float DisplayValue
        {
            get { return StartValue + ScaledValue * (EndValue - StartValue); }
            set { ScaledValue = EndValue == StartValue ? 0f : (value - StartValue) / (EndValue - StartValue); }
        }

        /// <summary>True when the range has no width (StartValue equals EndValue).</summary>
        public bool IsNullRange
        {
            get { return StartValue == EndValue; }
        }

        public static AcwRangeValue Zero
        {
            get { return new AcwRangeValue(); }
        }

        public static AcwRangeValue FromScaledValue(float scaledValue)
        {
            return new AcwRangeValue { ScaledValue = scaledValue, HasScaledValue = true };
        }

        /// <summary>
        /// A display value on the default 0 to 100 range: 50 gives a scaled value of 0.5.
        /// </summary>
        public static AcwRangeValue FromDisplayValue(float displayValue)
        {
            var value = new AcwRangeValue();
            value.ScaledValue = (displayValue - value.StartValue) / (value.EndValue - value.StartValue);
            value.HasDisplayValue = true;
            return value;
        }

        public override string ToString()
        {
            return DisplayValue.ToString();
        }
    }
}
