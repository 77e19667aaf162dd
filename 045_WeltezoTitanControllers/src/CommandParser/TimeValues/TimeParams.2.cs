using System;
using System.Globalization;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.CommandParser.TimeValues
{
    /// <summary>
    /// Class to represent ranges of time for a specific attribute
    /// </summary>
    class TimeRange
    {
        /// <summary>
        /// -1 marks an unset value. The setters reject negative numbers, so -1 can never be a real
        /// time, and the getters map it to null.
        /// </summary>
        private Single startValue = -1;
        private Single endValue = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRange"/> class.
        /// </summary>
        public TimeRange()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRange"/> class.
        /// </summary>
        /// <param name="startValue">The start value.</param>
        public TimeRange(Single startValue)
        {
            // Goes through the property, so a negative start throws here too.
            this.StartValue = startValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRange"/> class.
        /// </summary>
        /// <param name="startValue">The start value.</param>
        /// <param name="endValue">The end value.</param>
        public TimeRange(Single startValue, Single endValue)
        {
            // Start must be set before end, because the EndValue setter refuses to run without a
            // start.
            this.StartValue = startValue;
            this.EndValue = endValue;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is off.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is off; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsOff
        {
            get
            {
                // The default constructor leaves the start unset, so a new TimeRange is off.
                return StartValue == null;
            }
        }

        /// <summary>
        /// Gets or sets the start value.
        /// </summary>
        /// <value>
        /// The start value.
        /// </value>
        public Single? StartValue
        {
            get
            {
                if (startValue == -1)
                    return null;
                return startValue;
            }
            set
            {
                // A null value fails the comparison and falls through to the null branch. Clearing
                // the start also clears the end, so an end never exists without a start.
                if (value >= 0 && value != null)
                    startValue = (Single)value;
                else if (value == null)
                {
                    startValue = -1;
                    endValue = -1;
                }
                else
                    throw new ArgumentOutOfRangeException("Cannot set StartValue to a negative number in TimeRange.");
            }
        }

        /// <summary>
        /// Gets or sets the end value.
        /// </summary>
        /// <value>
        /// The end value.
        /// </value>
        public Single? EndValue
        {
            get
            {
                if (endValue == -1)
                    return null;
                return endValue;
            }
            set
            {
                // This applies even when setting null, so EndValue cannot be cleared on a range
                // that is off.
                if (StartValue == null)
                    throw new InvalidOperationException("Cannot set an EndValue if the StartValue is null - you cannot have a range when one parameter is OFF");

                if (value >= 0 && value != null)
                    endValue = (Single)value;
                else if (value == null)
                    endValue = -1;
                else
                    throw new ArgumentOutOfRangeException("Cannot set EndValue to a negative number in TimeRange.");
            }
        }

        /// <summary>
        /// Converts specific positions in a time range into an AcwTimeSpan given the correct converter to use.
        /// </summary>
        /// <param name="position">Acceptable positions are from 0 to 1. 0 equals the start of the range where 1 equals the end.</param>
        /// <returns></returns>
        public AcwTimeSpan NormalisedRangeValue(Single position, AcwTimeSpanConverter timeConverter)
        {
            // Position is accepted from 0 to 1 inclusive.
            if (position < 0)
                throw new ArgumentOutOfRangeException("NormalisedRangeValue position cannot be less than zero.");
            if (position > 1)
                throw new ArgumentOutOfRangeException("NormalisedRangeValue position cannot be greater than one.");

            if (this.IsOff)
                return AcwTimeSpan.Off;

            // A zero span covers both a missing end and an end equal to the start. Returning here
            // keeps the null EndValue from being cast below.
            if (this.TimeSpan.Equals(System.TimeSpan.Zero))
                return (AcwTimeSpan)timeConverter.ConvertBack(((Single)this.StartValue).ToString(CultureInfo.InvariantCulture), null, null);

            Single startValue = (Single)this.StartValue;
            Single endValue = (Single)this.EndValue;

            // Values go to the converter as invariant-culture strings, so the decimal point is
            // always '.' whatever the device locale.
            AcwTimeSpan start = (AcwTimeSpan)timeConverter.ConvertBack(startValue.ToString(CultureInfo.InvariantCulture), null, null);
            AcwTimeSpan end = (AcwTimeSpan)timeConverter.ConvertBack(endValue.ToString(CultureInfo.InvariantCulture), null, null);

            // Linear interpolation. If the converter yields 2 s and 6 s, position 0.25 gives 2 *
            // 0.75 + 6 * 0.25 = 3 s.
            return AcwTimeSpan.FromSeconds(start.TotalSeconds*(1 - position) + end.TotalSeconds*position);
        }

        /// <summary>
        /// Normalises a time range's start value into an AcwTimeSpan given the proper converter.
        /// </summary>
        /// <param name="timeConverter"></param>
        /// <returns></returns>
        public AcwTimeSpan NormalisedStartValue(AcwTimeSpanConverter timeConverter)
        {
            if (this.IsOff)
                return AcwTimeSpan.Off;

            // IsOff has just ruled out a null start, so the cast cannot fail.
            Single startValue = (Single)this.StartValue;
            return (AcwTimeSpan)timeConverter.ConvertBack(startValue.ToString(CultureInfo.InvariantCulture), null, null);
        }

        /// <summary>
        /// Produces a TimeSpan from the range of times specified.
        /// </summary>
        /// <value>
        /// The time span.
        /// </value>
        public TimeSpan TimeSpan
        {
            get
            {
                Single length;

                // The span is end minus start and goes negative when the end is earlier. For
                // example, 5 THRO 2 gives -3 s.
                if ((StartValue != null && EndValue != null) &&
                    ((Single)StartValue < (Single)EndValue))
                {
                    length = (Single)EndValue - (Single)StartValue;
                    return TimeSpan.FromSeconds(length);
                }

                if ((StartValue != null && EndValue != null) &&
                    ((Single)StartValue > (Single)EndValue))
                {
                    length = (Single)StartValue - (Single)EndValue;
                    return TimeSpan.FromSeconds(length).Negate();
                }

                // Zero when either end is missing or both ends are equal.
                return TimeSpan.Zero;
            }
        }
    }

	/// <summary>
    /// Class to represent a collection of timings
    /// </summary>
    class TimeValues
    {
        /// <summary>
        /// Fade/Move/rise time
        /// </summary>
        public TimeRange FadeTime
        {
            // Either timing may be null. Nothing here fills them in.
            get;
            set;
        }

        /// <summary>
        /// Delay time
        /// </summary>
        public TimeRange DelayTime
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Represents parameters specific to individual param, which varies based on whether its a fixture or palette based change
    /// or attribute based
    /// </summary>
    internal class TimeParams
    {
        public TimeParams(String attribute, TimeValues times)
        {
            // Each constructor fills either Attribute or AttributeGroup. The other keeps its
            // default value.
            this.Attribute = attribute;
            this.Times = times;
        }

        public TimeParams(AcwRecordMask attributes, TimeValues times)
        {
            this.AttributeGroup = attributes;
            this.Times = times;
        }

        /// <summary>
        /// Gets or sets the attribute group.
        /// </summary>
        /// <value>
        /// The attribute group.
        /// </value>
        public AcwRecordMask AttributeGroup
        {
            get; set;

        }

        /// <summary>
        /// Gets or sets the attribute.
        /// </summary>
        /// <value>
        /// The attribute.
        /// </value>
        public String Attribute
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the times.
        /// </summary>
        /// <value>
        /// The times.
        /// </value>
        public TimeValues Times
        {
            get;
            set;
        }
    }

    class CueTimeParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CueTimeParams"/> class.
        /// </summary>
        /// <param name="inTimes">The in times.</param>
        public CueTimeParams(TimeValues inTimes)
        {
            // OutTimes stays null with this constructor.
            this.InTimes = inTimes;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CueTimeParams"/> class.
        /// </summary>
        /// <param name="inTimes">The in times.</param>
        /// <param name="outTimes">The out times.</param>
        public CueTimeParams(TimeValues inTimes, TimeValues outTimes)
        {
            this.InTimes = inTimes;
            this.OutTimes = outTimes;
        }

        /// <summary>
        /// Gets or sets the in times.
        /// </summary>
        /// <value>
        /// The in times.
        /// </value>
        public TimeValues InTimes
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the out times.
        /// </summary>
        /// <value>
        /// The out times.
        /// </value>
        public TimeValues OutTimes
        {
            get;
            set;
        }
    }
}
