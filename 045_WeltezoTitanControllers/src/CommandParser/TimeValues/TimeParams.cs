/*
 * Holds parsed fade and delay times as ranges and ties them to an attribute or to cues. TimeRange
 * stores a start and an optional end as floats, using -1 as the marker for "off", and exposes them
 * as nullable values. It can turn a range into an AcwTimeSpan, either the start alone or a point
 * between start and end, through the supplied converter. TimeValues pairs a fade range with a
 * delay range. TimeParams attaches those to a single attribute name or to an attribute group mask,
 * and CueTimeParams carries in times with optional out times.
 */
using System;


using Weltezo.Acw.Titan;
using Weltezo.Menus;
using System.Globalization;

namespace Weltezo.Titan.Controllers.CommandParser.TimeValues
{
    internal class TimeRange
    {
        /// <summary>
        /// -1 means "not set". The setters reject negative input, so -1 can never be a stored time.
        /// </summary>
        private float startValue = -1;
        private float endValue = -1;

        public TimeRange()
        {
        }

        public TimeRange(float startValue)
        {
            StartValue = startValue;
        }

        public TimeRange(float startValue, float endValue)
        {
            StartValue = startValue;
            EndValue = endValue;
        }
        /// <summary>
        /// Only the start decides whether the range is off. Clearing the start also clears the end,
        /// so an end never survives without a start.
        /// </summary>
        public bool IsOff
        {
            get
            {
                return (StartValue == null);
            }
        }
        public float? StartValue
        {
            get
            {
                return (startValue == -1) ? null : (float?)startValue;
            }
            set
            {
                // Zero is accepted as a real time. Only negative numbers are refused.
                if (value != null && value >= 0)
                {
                    startValue = (float)value;
                }
                else if (value == null)
                {
                    // The end is cleared along with the start so that EndValue never reports a
                    // value while the range is off.
                    startValue = -1;
                    endValue = -1;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot set StartValue to a negative number in TimeRange.");
                }
            }
        }

        public float? EndValue
        {
            get
            {
                return (endValue == -1) ? null : (float?)endValue;
            }
            set
            {
                // The end can only be set once a start exists. For this reason the two-argument
                // constructor assigns StartValue before EndValue.
                if (StartValue == null)
                {
                    throw new InvalidOperationException("Cannot set an EndValue if the StartValue is null - you cannot have a range when one parameter is OFF");
                }
                else if (value != null && value >= 0)
                {
                    endValue = (float)value;
                }
                else if (value == null)
                {
                    endValue = -1;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Cannot set EndValue to a negative number in TimeRange.");
                }
            }
        }
        /// <summary>
        /// Position must be between 0 and 1 inclusive and picks a point between start and end. For
        /// example, if the converter yields 2 s and 6 s, position 0.25 gives 2*0.75 + 6*0.25 = 3 s.
        /// </summary>
        public AcwTimeSpan NormalisedRangeValue(float position, AcwTimeSpanConverter timeConverter)
        {
            if (position < 0)
            {
                throw new ArgumentOutOfRangeException("NormalisedRangeValue position cannot be less than zero.");
            }
            if (position > 1)
            {
                throw new ArgumentOutOfRangeException("NormalisedRangeValue position cannot be greater than one.");
            }
            if (IsOff)
            {
                return AcwTimeSpan.Off;
            }
            float startTimeFloat = (float)StartValue;
            // TimeSpan is zero both when the end is null and when it equals the start. Returning
            // here means the cast of EndValue below is only reached when an end exists.
            if (TimeSpan == System.TimeSpan.Zero)
            {
                // Formatting with the invariant culture gives the converter a '.' decimal
                // separator whatever the current locale is.
                return (AcwTimeSpan)timeConverter.ConvertBack(startTimeFloat.ToString(CultureInfo.InvariantCulture), null, null);
            }
            float endTimeFloat= (float)EndValue;            
            AcwTimeSpan startSpan = (AcwTimeSpan)timeConverter.ConvertBack(startTimeFloat.ToString(CultureInfo.InvariantCulture), null, null);
            AcwTimeSpan endSpan = (AcwTimeSpan)timeConverter.ConvertBack(endTimeFloat.ToString(CultureInfo.InvariantCulture), null, null);
            // Weighted sum of the two converted spans. Position 0 gives the start and position 1
            // gives the end.
            return AcwTimeSpan.FromSeconds(startSpan.TotalSeconds * (1f - position) + endSpan.TotalSeconds * position);
        }
        /// <summary>
        /// Ignores any end value and converts only the start, returning AcwTimeSpan.Off when the
        /// range is off.
        /// </summary>
        public AcwTimeSpan NormalisedStartValue(AcwTimeSpanConverter timeConverter)
        {
            if (IsOff)
            {
                return AcwTimeSpan.Off;
            }
            float startTimeFloat = (float)StartValue;
            return (AcwTimeSpan)timeConverter.ConvertBack(startTimeFloat.ToString(CultureInfo.InvariantCulture), null, null);
        }

        /// <summary>
        /// Signed difference from start to end in seconds. For example, start 5 and end 2 gives -3
        /// s, while start 2 and end 5 gives +3 s.
        /// </summary>
        public TimeSpan TimeSpan
        {
            get
            {
                if (StartValue == null || EndValue == null)
                {
                    // If one parameter is off then we have no time span
                    // and there is no difference in the times.
                    return TimeSpan.Zero;
                }
                else if (StartValue < EndValue)
                {
                    return TimeSpan.FromSeconds((float)EndValue - (float)StartValue);
                }
                else if (StartValue > EndValue)
                {
                    return TimeSpan.FromSeconds((float)StartValue - (float)EndValue).Negate();
                }
                return TimeSpan.Zero;
            }
        }
    }

    /// <summary>
    /// Has no constructor, so FadeTime and DelayTime stay null until assigned.
    /// </summary>
    internal class TimeValues
    {
        public TimeRange FadeTime { get; set; }
        public TimeRange DelayTime { get; set; }
    }

    internal class TimeParams
    {
        /// <summary>
        /// Only Attribute is set here. AttributeGroup keeps its default.
        /// </summary>
        public TimeParams(string attribute, TimeValues times)
        {
            Attribute = attribute;
            Times = times;
        }

        /// <summary>
        /// Only AttributeGroup is set here. Attribute stays null.
        /// </summary>
        public TimeParams(AcwRecordMask attributes, TimeValues times)
        {
            AttributeGroup = attributes;
            Times = times;
        }

        public AcwRecordMask AttributeGroup { get; set; }
        public string Attribute { get; set; }
        public TimeValues Times { get; set; }
    }

    internal class CueTimeParams
    {
        /// <summary>
        /// With this constructor OutTimes stays null.
        /// </summary>
        public CueTimeParams(TimeValues inTimes)
        {
            InTimes = inTimes;
        }
        public CueTimeParams(TimeValues inTimes, TimeValues outTimes)
        {
            InTimes = inTimes;
            OutTimes = outTimes;
        }
        public TimeValues InTimes { get; set; }
        public TimeValues OutTimes { get; set; }
    }
}
