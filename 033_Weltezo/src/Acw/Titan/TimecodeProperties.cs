/*
 * Defines the string keys that name timecode settings. Each is a public constant paired with a
 * private static instance of the same key, with implicit conversions to and from strings through
 * the PropertyId<TimecodeProperties> base.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class TimecodeProperties : PropertyId<TimecodeProperties>
    {
        public const string KillOutOfRangePlaybacks = "KillOutOfRangePlaybacks";
        private static TimecodeProperties killOutOfRangePlaybacks = new TimecodeProperties( KillOutOfRangePlaybacks );
        public const string GlitchDetectionEnabled = "GlitchDetectionEnabled";
        private static TimecodeProperties glitchDetectionEnabled = new TimecodeProperties( GlitchDetectionEnabled );
        public const string GlitchTolerance = "GlitchTolerance";
        private static TimecodeProperties glitchTolerance = new TimecodeProperties( GlitchTolerance );
        public const string GlitchTimeout = "GlitchTimeout";
        private static TimecodeProperties glitchTimeout = new TimecodeProperties( GlitchTimeout );
        /// <summary>
        /// Same strings as the StartTime and Source keys in ShapeProperties. The separate types
        /// keep them apart until they are turned into plain strings.
        /// </summary>
        public const string StartTime = "StartTime";
        private static TimecodeProperties startTime = new TimecodeProperties( StartTime );
        public const string Source = "Source";
        private static TimecodeProperties source = new TimecodeProperties(Source);
        public const string Port = "Port";
        private static TimecodeProperties port = new TimecodeProperties(Port);

        private TimecodeProperties( String key )
            : base( key )
        {
        }

        public static implicit operator String( TimecodeProperties a )
        {
            return ( PropertyId<TimecodeProperties> )a;
        }

        /// <summary>
        /// Downcasts the result of the base conversion, so it throws InvalidCastException when that
        /// result is not a TimecodeProperties.
        /// </summary>
        public static implicit operator TimecodeProperties( String a )
        {
            return ( TimecodeProperties )( PropertyId<TimecodeProperties> )a;
        }
    }
}
