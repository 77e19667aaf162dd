/*
 * Names each cue property by a string constant paired with a static instance built from it, so
 * callers may pass either form. The private constructor leaves these statics as the only instances
 * made here, and the implicit operators convert both ways through the PropertyId base's
 * conversions.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Names of the properties of a playback cue, as set through TitanProperty&lt;PlaybackCueProperties&gt;.
    /// </summary>
    [DataContract]
    public class PlaybackCueProperties : PropertyId<PlaybackCueProperties>
    {
        public const string Legend = "Legend";
        /// <summary>
        /// Built from its own constant, so the typed value and the key match; a new property needs
        /// both lines.
        /// </summary>
        static PlaybackCueProperties legend = new PlaybackCueProperties(Legend);

        public const string Delay = "Delay";
        static PlaybackCueProperties delay = new PlaybackCueProperties(Delay);

        public const string Fade = "Fade";
        static PlaybackCueProperties fade = new PlaybackCueProperties(Fade);

        public const string DelayOut = "DelayOut";
        static PlaybackCueProperties delayOut = new PlaybackCueProperties(DelayOut);

        public const string FadeOut = "FadeOut";
        static PlaybackCueProperties fadeOut = new PlaybackCueProperties(FadeOut);

        public const string FixtureOverlap = "FixtureOverlap";
        static PlaybackCueProperties fixtureOverlap = new PlaybackCueProperties(FixtureOverlap);

        public const string Trigger = "Trigger";
        static PlaybackCueProperties trigger = new PlaybackCueProperties(Trigger);

        public const string StartCueOffset = "StartCueOffset";
        static PlaybackCueProperties startCueOffset = new PlaybackCueProperties(StartCueOffset);

        public const string SpeedMultiplier = "SpeedMultiplier";
        static PlaybackCueProperties speedMultiplier = new PlaybackCueProperties(SpeedMultiplier);

        public const string TimecodeDisabled = "TimecodeDisabled";
        static PlaybackCueProperties timecodeDisabled = new PlaybackCueProperties(TimecodeDisabled);

        PlaybackCueProperties(string key)
            : base(key)
        {
        }

        public static implicit operator string(PlaybackCueProperties a)
        {
            // Casting to the base first makes this use the base's conversion to string; converting
            // a directly would pick this same operator again and recurse.
            return (string)(PropertyId<PlaybackCueProperties>)a;
        }

        public static implicit operator PlaybackCueProperties(string a)
        {
            // The base turns the string into a PropertyId; the downcast then throws
            // InvalidCastException unless that object is a PlaybackCueProperties.
            return (PlaybackCueProperties)(PropertyId<PlaybackCueProperties>)a;
        }
    }
}
