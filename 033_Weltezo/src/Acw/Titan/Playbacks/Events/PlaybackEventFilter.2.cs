/*
 * Serializable filter that passes event data only when its key is a subscribed playback id.
 * Subscribe adds ids, UnSubscribe and Clear remove them, and AllowData tests a key against the
 * set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
    [DataContract]
    public class PlaybackEventFilter : IAcwEventFilter, IExtensibleDataObject
    {
        #region Properties

        /// <summary>
        /// Backing store for all of the playback ids that are going to be subscribed to
        /// </summary>
        private Dictionary<int, bool> subscribedPlaybackIds = new Dictionary<int, bool>();

        /// <summary>
        /// The private property, not the field, is the data member, so it is what serializes the
        /// subscriptions. The bool values are always true, and only the presence of a key counts.
        /// </summary>
        [DataMember]
        private Dictionary<int, bool> PlaybackIds
        {
            get { return subscribedPlaybackIds; }
            set { subscribedPlaybackIds = value; }
        }


        /// <summary>
        /// Assigning by indexer makes repeated subscriptions to the same id harmless.
        /// </summary>
        public void Subscribe(int playbackId)
        {
            PlaybackIds[playbackId] = true;
        }
        public void Subscribe(IEnumerable<int> playbackIds)
        {
            foreach (var id in playbackIds)
            {
                PlaybackIds[id] = true;
            }
        }

        /// <summary>
        /// Removing an id that was never subscribed does nothing.
        /// </summary>
        public void UnSubscribe(int playbackIds)
        {
            PlaybackIds.Remove(playbackIds);
        }

        public void Clear()
        {
            PlaybackIds.Clear();
        }

        /// <summary>
        /// The key is cast to int, so this expects data keyed by a playback id, as
        /// PlaybackEventData is.
        /// </summary>
        public bool AllowData(AcwEventData eventData)
        {
            if (PlaybackIds.ContainsKey((int) eventData.Key))
                return true;
            return false;
        }

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
