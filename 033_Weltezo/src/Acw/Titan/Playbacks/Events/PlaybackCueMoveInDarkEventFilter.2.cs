/*
 * Filters cue events down to the playbacks a client has subscribed to. It keeps a reference count
 * per playback id, so repeated Subscribe calls need as many Unsubscribe calls before that id stops
 * passing. Every read and write of the count dictionary happens under a lock on that dictionary,
 * and the dictionary is serialized as a data member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
    [DataContract]
    public class PlaybackCueMoveInDarkEventFilter : IAcwEventFilter, IExtensibleDataObject
    {
        [DataMember]
        Dictionary<int, int> PlaybackIds
        {
            get { return (playbacks); }
            set { playbacks = value; }
        }

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        { get; set; }

        Dictionary<int, int> playbacks = new Dictionary<int, int>();

        #region IAcwEventFilter Members

        /// <summary>
        /// Passes only LivePlayBackCueInformation payloads whose PlaybackId is a key; ids are
        /// removed when their count reaches zero, so being a key means a count of at least one.
        /// </summary>
        public bool AllowData(AcwEventData eventData)
        {
            LivePlayBackCueInformation info = eventData as LivePlayBackCueInformation;
            if (info == null)
                return (false);

            lock (playbacks)
            {
                return (PlaybackIds.ContainsKey(info.PlaybackId));
            }
        }

        #endregion
        public void Subscribe(int playbackId)
        {
            int refCount = 0;
            // Get a lock and add it to the playback Id if required.
            lock (playbacks)
            {
                if (PlaybackIds.TryGetValue(playbackId, out refCount) == true)
                {
                    PlaybackIds[playbackId] = ++refCount;
                }
                else
                {
                    PlaybackIds[playbackId] = 1;
                }
            }
        }

        /// <summary>
        /// Example: two Subscribe(5) calls give a count of 2; one Unsubscribe(5) leaves 1, so 5
        /// still passes; a second Unsubscribe(5) removes it. Ids that were never subscribed are
        /// ignored.
        /// </summary>
        public void Unsubscribe(int playbackId)
        {
            int refCount = 0;
            lock (playbacks)
            {
                if (PlaybackIds.TryGetValue(playbackId, out refCount) == true)
                {
                    --refCount;
                    if (refCount == 0)
                    {
                        PlaybackIds.Remove(playbackId);
                    }
                    else
                    {
                        PlaybackIds[playbackId] = refCount;
                    }
                }
            }
        }

        /// <summary>
        /// Drops every id at once, whatever its count.
        /// </summary>
        public void UnsubcribeAll()
        {
            lock (playbacks)
            {
                PlaybackIds.Clear();
            }
        }

    }
}
