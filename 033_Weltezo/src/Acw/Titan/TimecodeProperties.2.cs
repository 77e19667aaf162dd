/*
 * Typed keys for timecode properties, with one instance built in the static constructor for each
 * of the four string constants. The private constructor means new instances can only be made
 * inside this class. Implicit conversions to and from string go through the PropertyId base, so a
 * TimecodeProperties and its key string can be used in place of each other.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class TimecodeProperties : PropertyId<TimecodeProperties>
    {
        public const string KillOutOfRangePlaybacks = "KillOutOfRangePlaybacks";
        public const string GlitchDetectionEnabled = "GlitchDetectionEnabled";
        public const string GlitchTolerance = "GlitchTolerance";
        public const string GlitchTimeout = "GlitchTimeout";

        static TimecodeProperties killOutOfRangePlaybacks;
        static TimecodeProperties glitchDetectionEnabled;
        static TimecodeProperties glitchTolerance;
        static TimecodeProperties glitchTimeout;

        /// <summary>
        /// Runs before the first use of any static member, the conversion operators included, so
        /// the four instances exist before any string is converted.
        /// </summary>
        static TimecodeProperties()
        {
            killOutOfRangePlaybacks = new TimecodeProperties(KillOutOfRangePlaybacks);
            glitchDetectionEnabled = new TimecodeProperties(GlitchDetectionEnabled);
            glitchTolerance = new TimecodeProperties(GlitchTolerance);
            glitchTimeout = new TimecodeProperties(GlitchTimeout);
        }

        private TimecodeProperties(string key)
            : base(key)
        { }

        /// <summary>
        /// Widens to the base type and uses the base's own conversion to string.
        /// </summary>
        public static implicit operator string(TimecodeProperties t)
        {
            return (PropertyId<TimecodeProperties>)t;
        }

        /// <summary>
        /// Converts the string to the base type, then downcasts it; the cast throws
        /// InvalidCastException if the base returns an object of another type.
        /// </summary>
        public static implicit operator TimecodeProperties(string s)
        {
            return (TimecodeProperties)(PropertyId<TimecodeProperties>)s;
        }
    }
}
