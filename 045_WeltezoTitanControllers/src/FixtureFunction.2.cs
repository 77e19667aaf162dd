using System;
using System.Text.RegularExpressions;
using Weltezo.Acw.Titan;
using Weltezo.Personality;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Online;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Function of a fixture control with an optional value range. It is filled from
    /// FixtureControlFunctionInformation through SetValues.
    /// </summary>
    public class FixtureFunction : RangeAttributeFunction
    {
        public FixtureFunction() : base()
        {
        }

        /// <summary>
        /// Setting Id also sets AttributeId to its decimal text, so the two always stay in step.
        /// </summary>
        public int Id
        {
            get { return id; }
            set
            {
                id = value;
                AttributeId = id.ToString();
            }
        }

        /// <summary>
        /// A null name is stored as an empty string. Any other name has each whitespace run
        /// collapsed to one space, so "Pan\t\n Fine" becomes "Pan Fine".
        /// </summary>
        public override string Name {
            get { return base.Name; }
            set
            {
                if(value == null)
                {
                    base.Name = string.Empty;
                }
                else
                {
                    base.Name = Regex.Replace(value, @"\s+", " "); // Replace all whitespace or sequences thereof with a single space, necessary for caption-based function parsing
                }
            }
        }

        /// <summary>
        /// Get the caption of the attribute for display. 
        /// </summary>
        /// <param name="wide"> If false displays the value on a different line.</param>
        /// <returns> A caption formatted for display</returns>
        public override string GetCaption(bool wide)
        {
            if (HasRange)
            {
                // A DisplayValue of -1 is treated as "no value yet", so the caption shows MinValue
                // instead.
                float val = Range.DisplayValue == -1 ? MinValue : Range.DisplayValue;

                string r = CFormatString.SPrintfUltraLight(DisplayFormat, val);

                // DisplayFormat puts the name and value on two lines. Wide captions join them with
                // a space onto one line.
                return wide ? r.Replace("\n", " ") : r;
            }
            else
            {
                return Name;
            }
        }

        public override string ValueAsString
        {
            get
            {
                // Range is checked for null before HasRange, but the Range getter creates a range
                // on first use, so this test does not stop that.
                if (Range != null && HasRange)
                {
                    return GetCaption(false);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public bool Inverted
        {
            get { return inverted; }
            set { inverted = value; }
        }

        public float Precision
        {
            get { return precision; }
            set { precision = value; }
        }

        public override bool HasRange
        {
            get { return hasRange; }
            set { hasRange = value; }
        }

        /// <summary>
        /// Is the current value for the function the maximum it can be?
        /// </summary>
        /// <returns>True if the value is the max range value, false otherwise</returns>
        public bool EndOfRange()
        {
            // A function without a range always counts as being at both ends. RangeValue is read
            // as a 0..1 fraction of the range.
            return !HasRange || RangeValue >= 1.0f;
        }

        /// <summary>
        /// Is the current value for the function the minimum it can be?
        /// </summary>
        /// <returns>True if the value is the minimum range value, false otherwise</returns>
        public bool StartOfRange()
        {
            return !HasRange || RangeValue <= 0.0f;
        }

        /// <summary>
        /// Set the value of the range of this function
        /// </summary>
        public AcwRangeValue Range
        {
            // The range is created lazily at scaled value 0, from the current MinValue, MaxValue
            // and Inverted. Set those before the first read, or the range keeps the old bounds.
            get
            {
                if (range == null)
                {
                    // The value goes through the Range setter, so RangeValue is synced to the new
                    // range's ScaledValue.
                    Range = new AcwRangeValue(0.0f, MinValue, MaxValue, Inverted)
                    {
                        ScaledValue = 0.0f
                    };
                }
                return range;
            }
            set
            {
                // Assigning the same instance again does nothing. A new instance copies its
                // ScaledValue into RangeValue.
                if (range != value)
                {
                    range = value;
                    RangeValue = range.ScaledValue;
                }
            }
        }

        public override string DisplayFormat
        {
            get
            {
                return base.DisplayFormat;
            }
            set
            {
                // The function name becomes the top line. Everything before the first unescaped
                // '%' is stripped, so "Level: %d" becomes Name + "\n%d". A format with no '%' is
                // kept whole. Set Name first, because the name is captured at the time of
                // assignment.
                base.DisplayFormat = Name + "\n" + Regex.Replace(value, "^([^%]|%%)*%", "%"); // Remove any 'top' text since we will use the function name as such.
            }
        }

        public int SwatchId
        {
            get
            {
                return swatchId;
            }
            set
            {
                swatchId = value;
            }
        }

        public SwatchStateInfo SwatchInfo
        {
            get
            {
                return swatchInfo;
            }
            set
            {
                if (swatchInfo != value)
                {
                    swatchInfo = value;
                }
            }
        }

        internal void SetValues(FixtureControlFunctionInformation functionInformation)
        {
            // Name is assigned before DisplayFormat because the DisplayFormat setter prefixes the
            // current Name.
            Id = functionInformation.Id;
            Name = functionInformation.Name;
            MaxValue = functionInformation.MaxValue;
            MinValue = functionInformation.MinValue;
            HasRange = functionInformation.HasRange;
            Inverted = functionInformation.Invert;
            Precision = functionInformation.Precision;
            DisplayFormat = functionInformation.DisplayFormat;
            SwatchId = functionInformation.SwatchId;
        }

        public ControlValue GetControlValue()
        {
            return new ControlValue(Id, Range);
        }

        public ControlValue GetControlValueFromDisplay(float displayValue)
        {
            return new ControlValue(Id, displayValue, MinValue, MaxValue, Inverted);
        }

        public ControlValue GetControlValueFromScaled(float scaledValue)
        {
            // The value is built at display value 0 and then overwritten with the scaled value.
            // This reuses the constructor's bounds and inversion handling.
            var result = GetControlValueFromDisplay(0.0f);
            result.RangeValue.ScaledValue = scaledValue;
            return result;
        }

        public override FixtureFunctionTypes GetFunctionType()
        {
            if (HasRange)
            {
                // A ranged function counts as a percentage only when its bounds are exactly 0 to
                // 100. Any other range is a plain value.
                if (MinValue != 0.0 || MaxValue != 100)
                {
                    return FixtureFunctionTypes.Value;
                }
                else
                {
                    return FixtureFunctionTypes.Percentage;
                }
            }
            else
            {
                return FixtureFunctionTypes.Fixed;
            }
        }

        private int id;
        private bool inverted;
        private float precision;
        private bool hasRange;
        private AcwRangeValue range;
        /// <summary>
        /// -1 means no swatch is assigned.
        /// </summary>
        private int swatchId = -1;
        private SwatchStateInfo swatchInfo;
    }
}
