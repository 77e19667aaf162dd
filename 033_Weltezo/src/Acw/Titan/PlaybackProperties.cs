/*
 * Names each playback property by a string constant paired with a static PlaybackProperties built
 * from that string, so a property can be passed as text or as a typed value. The private
 * constructor leaves these statics as the only instances made here, and the two implicit operators
 * convert between the type and its key through the conversions of the PropertyId base.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Names of the properties of a playback, as set through TitanProperty&lt;PlaybackProperties&gt;.
    /// </summary>
    [DataContract]
    public class PlaybackProperties : PropertyId<PlaybackProperties>
    {
        public const string Legend = "Legend";
        /// <summary>
        /// Each static is built from the constant just above it, so its key is exactly that string;
        /// adding a property means adding both lines.
        /// </summary>
        static PlaybackProperties legend = new PlaybackProperties(Legend);

        public const string IconId = "IconId";
        static PlaybackProperties iconId = new PlaybackProperties(IconId);

        public const string Halo = "Halo";
        static PlaybackProperties halo = new PlaybackProperties(Halo);

        public const string BPM = "BPM";
        static PlaybackProperties bPM = new PlaybackProperties(BPM);

        public const string TemporyBPM = "TemporyBPM";
        static PlaybackProperties temporyBPM = new PlaybackProperties(TemporyBPM);

        public const string SpeedMultiplier = "SpeedMultiplier";
        static PlaybackProperties speedMultiplier = new PlaybackProperties(SpeedMultiplier);

        public const string SpeedSource = "SpeedSource";
        static PlaybackProperties speedSource = new PlaybackProperties(SpeedSource);

        public const string PlaybackEffectSpeedMultiplier = "PlaybackEffectSpeedMultiplier";
        static PlaybackProperties playbackEffectSpeedMultiplier = new PlaybackProperties(PlaybackEffectSpeedMultiplier);

        public const string FirePalettes = "FirePalettes";
        static PlaybackProperties firePalettes = new PlaybackProperties(FirePalettes);

        public const string Timecode = "Timecode";
        static PlaybackProperties timecode = new PlaybackProperties(Timecode);

        public const string OutputStreamExternal = "OutputStreamExternal";
        static PlaybackProperties outputStreamExternal = new PlaybackProperties(OutputStreamExternal);

        public const string PlayOrder = "PlayOrder";
        static PlaybackProperties playOrder = new PlaybackProperties(PlayOrder);

        public const string Xfade = "Xfade";
        static PlaybackProperties xfade = new PlaybackProperties(Xfade);

        public const string ReleaseTime = "ReleaseTime";
        static PlaybackProperties releaseTime = new PlaybackProperties(ReleaseTime);

        public const string GlobalLink = "GlobalLink";
        static PlaybackProperties globalLink = new PlaybackProperties(GlobalLink);

        /// <summary>
        /// Private, so outside code obtains instances only through the string conversion below.
        /// </summary>
        PlaybackProperties(string key)
            : base(key)
        {
        }

        public static implicit operator string(PlaybackProperties a)
        {
            // The cast to the base makes this call the base's conversion to string instead of this
            // operator again, which would recurse.
            return (string)(PropertyId<PlaybackProperties>)a;
        }

        public static implicit operator PlaybackProperties(string a)
        {
            // Downcasting the base's result throws InvalidCastException unless the base hands back
            // a PlaybackProperties.
            return (PlaybackProperties)(PropertyId<PlaybackProperties>)a;
        }
    }
}
