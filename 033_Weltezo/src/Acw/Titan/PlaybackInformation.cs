using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A recorded playback: its kind and the ids of its cues, in order.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PlaybackCueListInformation))]
    [KnownType(typeof(PlaybackChaseInformation))]
    public class PlaybackInformation : AcwTitanEntityInformation
    {
        [DataMember]
        public AcwPlaybackType Type { get; set; }

        [DataMember]
        public List<int> Cues { get; set; } = new List<int>();
    }

    /// <summary>
    /// A recorded cue list.
    /// </summary>
    [DataContract]
    public class PlaybackCueListInformation : PlaybackInformation
    {
    }

    /// <summary>
    /// A recorded chase.
    /// </summary>
    [DataContract]
    public class PlaybackChaseInformation : PlaybackInformation
    {
    }
}
