using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A control of one fixture as recorded in a cue: the control's information and times, and
    /// the fixture it belongs to. A new one starts with empty times to fill in.
    /// </summary>
    [DataContract]
    public class PlaybackCueControlInformation : FixtureControlInformation
    {
        public PlaybackCueControlInformation()
        {
            Times = new AttributeTimes();
        }

        /// <summary>
        /// A copy for another fixture: shares the source's times, as FixtureControlInformation's
        /// copy does.
        /// </summary>
        public PlaybackCueControlInformation(PlaybackCueControlInformation source)
            : base(source)
        {
            FixtureId = source.FixtureId;
            XFade = source.XFade;
        }

        [DataMember]
        public int FixtureId { get; set; }

        [DataMember]
        public AcwPlaybackType CueType { get; set; }

        /// <summary>Whether the control crossfades into the cue rather than snapping.</summary>
        [DataMember]
        public bool XFade { get; set; }
    }
}
