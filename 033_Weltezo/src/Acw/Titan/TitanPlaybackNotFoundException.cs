/*
 * Missing-playback exception derived from TitanNotFoundException, so handlers for that base type
 * catch it; the playback id is serialized with it.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class TitanPlaybackNotFoundException : TitanNotFoundException
    {
        int playbackId;

        /// <summary>
        /// Leaves PlaybackId at 0.
        /// </summary>
        public TitanPlaybackNotFoundException() { }

        public TitanPlaybackNotFoundException(string message, int playbackId)
            : base(message)
        {
            PlaybackId = playbackId;
        }

        [DataMember]
        public int PlaybackId
        {
            get { return playbackId; }
            set { playbackId = value; }
        }
    }
}
