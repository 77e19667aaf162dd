using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The unfolded playback a handle shows.
    /// </summary>
    [DataContract]
    public class PlaybackUnfoldedPairInformation
    {
        [DataMember]
        public PlaybackUnfoldedInformation Playback { get; set; }

        [DataMember]
        public PlaybackCueInformation Cue { get; set; }
    }
}
