/*
 * Represents a timing value that is either a real duration or one of the AcwTimeUsage markers
 * (global, as-in, off and so on) held in TimeType; timeValue only counts when TimeType is Value.
 * The static properties hand out marker instances, and Zero hands out a cached zero duration. Text
 * goes out through ToString, which writes durations in a compact clock layout and markers as fixed
 * labels, and comes back through TryParse, which reads those labels and colon-separated or
 * bare-digit times. Equality, hashing and ApplyGlobal/ApplyAsIn treat markers as carrying no time,
 * while ordering and TotalSeconds use a marker's numeric code in place of seconds.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Globalization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    [TypeConverter(typeof(AcwTimeSpanConverter))]
    public struct AcwTimeSpan
    {
        /// <summary>
        /// Zero returns a copy of this cached Value instance holding a zero duration, whereas the
        /// marker properties below construct new instances on each call.
        /// </summary>
        private static readonly AcwTimeSpan zero = new AcwTimeSpan(TimeSpan.Zero);

        /// <summary>
        /// Selects what the instance means; only AcwTimeUsage.Value makes timeValue meaningful, and
        /// HasValue, TimeValue, equality and TotalSeconds all branch on it.
        /// </summary>
        private AcwTimeUsage timeType;

        public static AcwTimeSpan Zero
        {
            get
            {
                return zero;
            }
        }

        public static AcwTimeSpan NotUsed
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.NotUsed);
            }
        }

        /// <summary>
        /// Yields the same NotUsed marker as NotUsed, so the two compare equal.
        /// </summary>
        public static AcwTimeSpan Unused
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.NotUsed);
            }
        }

        public static AcwTimeSpan Default
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.Default);
            }
        }

        public static AcwTimeSpan UseDefault
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.UseDefault);
            }
        }

        public static AcwTimeSpan UseOther
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.UseOther);
            }
        }

        public static AcwTimeSpan Next
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.Next);
            }
        }

        public static AcwTimeSpan Global
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.Global);
            }
        }

        public static AcwTimeSpan AsIn
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.AsIn);
            }
        }

        public static AcwTimeSpan Disabled
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.Disabled);
            }
        }

        public static AcwTimeSpan Off
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.Off);
            }
        }

        public static AcwTimeSpan On
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.On);
            }
        }

        public static AcwTimeSpan Individual
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.Individual);
            }
        }

        /// <summary>The time comes from the chase's speed.</summary>
        public static AcwTimeSpan Chase
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.Chase);
            }
        }

        /// <summary>The time follows the cue's fade.</summary>
        public static AcwTimeSpan UseCueFade
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.UseCueFade);
            }
        }

        public static AcwTimeSpan Undefined
        {
            get
            {
                return new AcwTimeSpan(AcwTimeUsage.Disabled);
            }
        }

        /// <summary>
        /// A negative count is not treated as a duration: it is cast to AcwTimeUsage and becomes a
        /// marker, matching how TotalSeconds reports a marker as its numeric code. The cast
        /// truncates toward zero, so -1.5 becomes the code -1. Zero and positive counts become
        /// Value instances.
        /// </summary>
        public static AcwTimeSpan FromSeconds(float seconds)
        {
            if (seconds < 0) return new AcwTimeSpan((AcwTimeUsage)seconds);

            return new AcwTimeSpan(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// Same rule as FromSeconds: negative milliseconds are cast straight to a marker code
        /// without scaling to seconds, and other counts become a Value duration.
        /// </summary>
        public static AcwTimeSpan FromMilliseconds(double ms)
        {
            if (ms < 0) return new AcwTimeSpan((AcwTimeUsage)ms);

            return new AcwTimeSpan(TimeSpan.FromMilliseconds(ms));
        }

        [DataMember]
        public AcwTimeUsage TimeType
        {
            get
            {
                return this.timeType;
            }

            private set
            {
                this.timeType = value;
            }
        }

        /// <summary>
        /// Holds the duration for Value instances; marker constructors set it to zero, while the
        /// (type, seconds) and (type, TimeSpan) constructors can leave a non-zero time here behind
        /// a non-Value type.
        /// </summary>
        [DataMember]
        private readonly TimeSpan timeValue;
        /// <summary>
        /// Throws InvalidOperationException for any marker, so code that may hold a marker should
        /// use TimeOrDefault or check HasValue first.
        /// </summary>
        public TimeSpan TimeValue
        {
            get
            {
                if (this.HasValue == false)
                    throw new InvalidOperationException("Can't fetch a time from a TimeSpan that has no value");

                return this.timeValue;
            }
        }
        #region Constructors
        /// <summary>
        /// Builds a marker with a zero time; passing AcwTimeUsage.Value gives a zero duration.
        /// </summary>
        public AcwTimeSpan(AcwTimeUsage type)
            : this()
        {
            this.TimeType = type;
            this.timeValue = TimeSpan.Zero;
        }

        public AcwTimeSpan(TimeSpan value)
            : this()
        {
            this.timeValue = value;
            this.TimeType = AcwTimeUsage.Value;
        }

        /// <summary>
        /// Copies the type and, only for Value instances, the time; the copy of a marker always
        /// gets a zero time.
        /// </summary>
        public AcwTimeSpan(AcwTimeSpan copy)
            : this()
        {
            this.timeValue = copy.HasValue ? copy.TimeValue : TimeSpan.Zero;
            this.TimeType = copy.TimeType;
        }

        /// <summary>
        /// Chains through FromSeconds into the copy constructor, then replaces the type, so the
        /// time is reachable through TimeValue only if type is Value. A negative seconds count
        /// yields a marker first, so its time is already zero when the type is replaced.
        /// </summary>
        public AcwTimeSpan(AcwTimeUsage type, float seconds)
            : this(FromSeconds(seconds))
        {
            this.TimeType = type;
        }

        /// <summary>
        /// Stores value through the chained constructor, then overrides the Value type it set with
        /// type.
        /// </summary>
        public AcwTimeSpan(AcwTimeUsage type, TimeSpan value)
            : this(value)
        {
            this.TimeType = type;
        }
        #endregion

        #region Implicit Conversions
        /// <summary>
        /// Lets a TimeSpan or an AcwTimeUsage be assigned directly where an AcwTimeSpan is
        /// expected, as TryParse does with its rebuilt TimeSpan.
        /// </summary>
        public static implicit operator AcwTimeSpan(TimeSpan value)
        {
            return new AcwTimeSpan(value);
        }

        public static implicit operator AcwTimeSpan(AcwTimeUsage value)
        {
            return new AcwTimeSpan(value);
        }
        #endregion

        /// <summary>
        /// For a Value instance the duration in seconds narrowed to float; for a marker its enum
        /// code as a float, which is what the &lt; and &gt; operators compare.
        /// </summary>
        public float TotalSeconds
        {
            get
            {
                if (this.TimeType != AcwTimeUsage.Value)
                {
                    return (float)this.TimeType;
                }

                return (float)this.TimeValue.TotalSeconds;
            }
        }
        #region ToString Replacements

        public override string ToString()
        {
            return this.ToString(false, string.Empty);
        }

        /// <summary>
        /// With inSeconds, a Value is written as invariant-culture total seconds followed by units,
        /// e.g. 75.5 s with "s" gives "75.5s". Otherwise zero gives "0" and other durations use the
        /// clock layout from GetTimeSpanFormat. Markers ignore inSeconds and map to the labels
        /// TryParse reads back; usages without a case, such as Default or Chase, give an empty
        /// string.
        /// </summary>
        public string ToString(bool inSeconds, string units)
        {
            switch (this.TimeType)
            {
            case AcwTimeUsage.Value:

                if (inSeconds)
                    return this.TimeValue.TotalSeconds.ToString(CultureInfo.InvariantCulture) + units;

                if (this.TimeValue.TotalSeconds == 0)
                    return "0";
                else if ((float)this.TimeValue.TotalSeconds > 86400.99)
                {
                    // Past one day the TimeSpan format cannot show total hours, so they come from
                    // TotalHours. Example: 90061.5 s gives hours 25, minutes 1, seconds 1 and 500
                    // ms, so hundreds is 50 and the text is "25:1:1.50"; minutes and seconds are
                    // not zero-padded here.
                    int hours = (int)this.TimeValue.TotalHours;
                    if (this.TimeValue.Milliseconds == 0)
                    {
                        return String.Format("{0}:{1}:{2}", hours, this.TimeValue.Minutes, this.TimeValue.Seconds);
                    }
                    else
                    {
                        // Integer division by 10 already drops the last millisecond digit before
                        // Math.Floor runs, e.g. 505 ms gives 50.
                        int hundreds = (int)Math.Floor((double)(this.TimeValue.Milliseconds / 10));
                        return String.Format("{0}:{1}:{2}.{3}", hours, this.TimeValue.Minutes, this.TimeValue.Seconds, hundreds);
                    }
                }

                // Example: 75.5 s picks %m\:ss\.FF and prints "1:15.5".
                return this.TimeValue.ToString(GetTimeSpanFormat((float)this.TimeValue.TotalSeconds));
            case AcwTimeUsage.NotUsed:
                return "Not Used";

            case AcwTimeUsage.AsIn:
                return "As In";

            case AcwTimeUsage.Global:
                return "Global";

            case AcwTimeUsage.Disabled:
                return "Disabled";

            case AcwTimeUsage.Individual:
                return "*";

            case AcwTimeUsage.Off:
                return "Off";

            case AcwTimeUsage.On:
                return "On";
            }

            // Reached only by usages that have no case above.
            return string.Empty;
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Formats out a TimeSpan into the old format as closely as possible
        /// </summary>
        /// <param name="totalSeconds">The total amount of seconds</param>
        /// <returns>A structure suitable for FromString function</returns>
        private static string GetTimeSpanFormat(float totalSeconds)
        {
            string outString = string.Empty;

            // Under 60 s only seconds are shown, under an hour minutes and two-digit seconds, and
            // up to 86400.99 hours as well; ToString only calls this for totals within that limit.
            if (totalSeconds < 60.0)
            {
                outString = @"%s";
            }
            else if (totalSeconds >= 60.0 && totalSeconds < 3600.0)
            {
                outString = @"%m\:ss";
            }
            else if (totalSeconds >= 3600.0 && totalSeconds <= 86400.99)
            {
                outString = @"%h\:mm\:ss";
            }

            // Handle the hundreds
            if (totalSeconds - (int)totalSeconds > 0)
            {
                // FF trims trailing zeros, so 5.50 s shows as "5.5".
                outString += @"\.FF";
            }


            return outString;
        }
        #endregion

        #region Equality Comparisons
        /// <summary>
        /// Accepts an AcwTimeSpan, a bare AcwTimeUsage or a bare TimeSpan; a marker never equals a
        /// TimeSpan and a Value instance never equals an AcwTimeUsage, not even AcwTimeUsage.Value.
        /// Any other type is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is AcwTimeSpan)
                return this.Equals((AcwTimeSpan)obj);

            if (obj is AcwTimeUsage)
            {
                if (TimeType == AcwTimeUsage.Value) // can not compare these to AcwTimeUsage 
                    return false;

                return TimeType == (AcwTimeUsage)obj;
            }

            if (obj is TimeSpan)
            {
                if (TimeType != AcwTimeUsage.Value) // can not compare these to AcwTimeUsage 
                    return false;

                return TimeValue.Equals(((TimeSpan)obj));
            }

            return false;
        }

        /// <summary>
        /// Markers compare by type alone, so any two Global instances are equal whatever time the
        /// field holds; Value instances also compare their durations.
        /// </summary>
        public bool Equals(AcwTimeSpan obj)
        {
            if (obj == null)
                return false;

            if (TimeType != obj.TimeType)
                return false;

            if (TimeType != AcwTimeUsage.Value)
                return true;

            return TimeValue == obj.TimeValue;
        }

        /// <summary>
        /// Uses TimeOrDefault, which is zero for every marker, so instances that Equals treats as
        /// equal also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return TimeOrDefault.GetHashCode() ^ (int)TimeType;
        }

        public static bool operator ==(AcwTimeSpan a, AcwTimeSpan b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (ReferenceEquals(a, null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(AcwTimeSpan a, AcwTimeSpan b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Orders by TotalSeconds, so markers sit at their enum code among durations.
        /// </summary>
        public static bool operator <(AcwTimeSpan a, AcwTimeSpan b)
        {
            return a.TotalSeconds < b.TotalSeconds;
        }

        public static bool operator >(AcwTimeSpan a, AcwTimeSpan b)
        {
            return a.TotalSeconds > b.TotalSeconds;
        }
        #endregion

        #region Parse Methods
        /// <summary>
        /// Always assigns outValue, starting with a zero duration. Null or a non-string gives
        /// false; empty text gives a zero duration and true. The labels written by ToString map
        /// back to their markers, and anything else is read as a time.
        /// </summary>
        public static bool TryParse(object obj, out AcwTimeSpan outValue)
        {
            outValue = new AcwTimeSpan(AcwTimeUsage.Value);

            if (obj == null)
                return false;

            if (!(obj is string))
                return false;

            string stringValue = (string)obj;
            if (string.IsNullOrEmpty(stringValue))
            {
                outValue = new AcwTimeSpan(AcwTimeUsage.Value);
            }
            else
            {
                // Only spaces are trimmed, so text made only of spaces reaches the empty case
                // below as a zero duration.
                stringValue = stringValue.TrimEnd(new Char[] { ' ' }).TrimStart(new Char[] { ' ' });
                switch(stringValue)
                {
                case "Not Used":
                    outValue = AcwTimeSpan.NotUsed;
                    return true;
                case "As In":
                    outValue = AcwTimeSpan.AsIn;
                    return true;
                case "Global":
                    outValue = AcwTimeSpan.Global;
                    return true;
                case "Disabled":
                    outValue = AcwTimeSpan.Disabled;
                    return true;
                case "*":
                    outValue = AcwTimeSpan.Individual;
                    return true;
                case "Off":
                    outValue = AcwTimeSpan.Off;
                    return true;
                case "On":
                    outValue = AcwTimeSpan.On;
                    return true;
                case "":
                    outValue = new AcwTimeSpan(AcwTimeUsage.Value);
                    return true;
                default:
                    float valueParts = 0;
                    // With the colons stripped, the text reads as one number whose digit pairs are
                    // hours, minutes and seconds, e.g. "1:15.5" becomes 115.5; text that is not a
                    // number even then becomes NotUsed with false.
                    if (float.TryParse(stringValue.Replace(":", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out valueParts))
                    {
                        TimeSpan parsedTime = TimeSpan.Zero;
                        // GetInputTimeSpanFormat picks the layout from that number: 115.5 yields
                        // %m\:ss\.FF, which reads "1:15.5" as 1 min 15.5 s.
                        if (TimeSpan.TryParseExact(stringValue, GetInputTimeSpanFormat(valueParts), CultureInfo.InvariantCulture, out parsedTime))
                        {
                            // Rebuilt from its parts, keeping whole milliseconds only; the
                            // implicit conversion makes it a Value instance.
                            outValue = new TimeSpan(parsedTime.Days, parsedTime.Hours, parsedTime.Minutes, parsedTime.Seconds, parsedTime.Milliseconds);
                            return true;
                        }
                        else
                        {
                            TimeSpan fromInvalid;
                            // The text is numeric but fits no exact layout, e.g. "1:90" with
                            // seconds above 59; the fallback splits the digits itself and the
                            // parse still succeeds.
                            GetTimeSpanFromInvalidString(stringValue, out fromInvalid);

                            outValue = new AcwTimeSpan(fromInvalid);

                            return true;
                        }
                    }

                    // Reached only when the colon-free text is not a number.
                    outValue = new AcwTimeSpan(AcwTimeUsage.NotUsed);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Throws FormatException where TryParse fails, which includes null; empty text gives a
        /// zero duration.
        /// </summary>
        public static AcwTimeSpan Parse(string value)
        {
            AcwTimeSpan result;

            if (TryParse(value, out result) == false)
                throw new FormatException("Failed to parse value to AcwTimeSpan");

            return result;
        }

        /// <summary>
        /// Mirrors GetTimeSpanFormat on the colon-free number, where each pair of digits is one
        /// field: under 100 only seconds, under 10000 m:ss, up to 235959.99 h:mm:ss. Larger numbers
        /// get no hour, minute or second field.
        /// </summary>
        private static string GetInputTimeSpanFormat(float totalSeconds)
        {
            string outString = string.Empty;

            if (totalSeconds < 100)
            {
                outString = @"%s";
            }
            else if (totalSeconds >= 100 && totalSeconds < 10000)
            {
                outString = @"%m\:ss";
            }
            else if (totalSeconds >= 10000 && totalSeconds <= 235959.99)
            {
                outString = @"%h\:mm\:ss";
            }

            // Handle the hundreds
            if ((int)((totalSeconds - (int)totalSeconds) * 100) > 0)
            {
                outString += @"\.FF";
            }

            return outString;
        }

        /// <summary>
        /// Handles numeric text that no exact layout accepts: digits are split as hhmmss without
        /// range checks on minutes or seconds, and TimeSpan normalises any overflow. Example:
        /// "1:90.5" becomes 190.5, so 1 minute, 90 seconds and Ceiling(0.5 × 1000) = 500 ms, which
        /// is 2 min 30.5 s. A negative or unparsable number leaves the time at zero.
        /// </summary>
        private static void GetTimeSpanFromInvalidString(string stringValue, out TimeSpan time)
        {
            time = TimeSpan.Zero;
            // Remove the colons and normalise for comma or full stop
            string timeString = stringValue.Replace(":", "").Replace(",", ".");

            float totalSeconds = 0;
            if (float.TryParse(timeString, NumberStyles.Any, CultureInfo.InvariantCulture, out totalSeconds))
            {
                // Cap the maximum time span that we'll go to at 23:59:59.99
                if (totalSeconds > 235959.99)
                {
                    totalSeconds = 235959.98f;
                }

                int timeHours = 0;
                int timeMinutes = 0;
                int timeSeconds = 0;
                int timeHundreds = 0;

                if (totalSeconds < 0)
                {
                    return;
                }
                else if (totalSeconds < 100)
                {
                    timeSeconds = (int)totalSeconds;
                }
                else if (totalSeconds >= 100 && totalSeconds < 10000)
                {
                    timeMinutes = ((int)(totalSeconds / 100));
                    timeSeconds = (int)(totalSeconds - (timeMinutes * 100));
                }
                else if (totalSeconds >= 10000 && totalSeconds <= 235959.99)
                {
                    timeHours = ((int)(totalSeconds / 10000));
                    int minutesAndSeconds = (int)(totalSeconds - (timeHours * 10000));
                    timeMinutes = minutesAndSeconds / 100;
                    timeSeconds = minutesAndSeconds - (timeMinutes * 100);
                }

                // Handle the hundreds
                if ((totalSeconds - (int)totalSeconds) > 0)
                {
                    // The fraction becomes milliseconds, rounded up, and is passed as the
                    // millisecond argument below.
                    timeHundreds = (int)Math.Ceiling((decimal)(totalSeconds - (int)totalSeconds) * 1000);
                }

                time = new TimeSpan(0, timeHours, timeMinutes, timeSeconds, timeHundreds);

                return;
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// The duration for a Value instance and TimeSpan.Zero for any marker, so unlike TimeValue
        /// it does not throw.
        /// </summary>
        public TimeSpan TimeOrDefault
        {
            get
            {
                if (HasValue == false)
                    return TimeSpan.Zero;

                return TimeValue;
            }
        }

        /// <summary>
        /// Resolves a Global marker to the supplied time; any other instance yields its own time,
        /// or zero if it is another marker.
        /// </summary>
        public TimeSpan ApplyGlobal(TimeSpan globalTime)
        {
            if (this.TimeType == AcwTimeUsage.Global)
                return globalTime;

            return this.TimeOrDefault;
        }

        /// <summary>
        /// Resolves an AsIn marker to the supplied in-time; any other instance yields its own time,
        /// or zero if it is another marker.
        /// </summary>
        public TimeSpan ApplyAsIn(TimeSpan inTime)
        {
            if (this.TimeType == AcwTimeUsage.AsIn)
                return inTime;

            return this.TimeOrDefault;
        }

        /// <summary>
        /// True only for AcwTimeUsage.Value; TimeValue, TimeOrDefault and the copy constructor rely
        /// on it.
        /// </summary>
        public bool HasValue
        {
            get
            {
                return this.TimeType == AcwTimeUsage.Value;
            }
        }
        #endregion
    }
}
