using System;
using Weltezo.Acw;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
    [DataContract]
    public class PlaybackCueEventData : AcwEventData
    {
        /// <summary>
        /// Key is the cue id boxed as an int, not a string as in LivePlayBackCueInformation.
        /// </summary>
        public PlaybackCueEventData(Int32 playbackId, Int32 cueId)
        {
            Key = cueId;
            PlaybackId = playbackId;
            CueId = cueId;
        }

        [DataMember]
        public Int32 PlaybackId { get; set; }

        /// <summary>
        /// ClientId is left null unless the caller sets it.
        /// </summary>
        [DataMember]
        public Int32 CueId { get; set; }

        /// <summary>
        /// This is used for some requests which need to track the source of 
        /// the request to be re-acted on.
        /// </summary>

        [DataMember]
        public String ClientId { get; set; }
    }
}
