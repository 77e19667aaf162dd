/*
 * Event data for a change to one playback, keyed by the playback id.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
    [DataContract]
    public class PlaybackEventData: AcwEventData
    {
        #region Construction

        public PlaybackEventData(int playbackId)
        {
            // This int key is what PlaybackEventFilter.AllowData looks up. PlaybackType is not set
            // here and keeps its default until assigned.
            Key = playbackId;
            PlaybackId = playbackId;
        }

        #endregion

        #region Properties

        [DataMember]
        public int PlaybackId { get; set; }

        [DataMember]
        public AcwPlaybackType PlaybackType { get; set; }

        #endregion
    }
}
