/*
 * Declares the playback-group event kinds and the one-way callback that delivers batches of
 * PlaybackGroupChangedData.
 */
using System;
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PlaybackGroups.Events
{
    public enum PlaybackGroupEvents
    {
        None,
        PlaybackGroupChanged,
        ContentsChanged
    }

    public interface INotifyPlaybackGroupEvents : IAcwEventNotify<PlaybackGroupEvents>
    {
        /// <summary>
        /// The known types, including the change-type enum, the event key and a Tuple of int,
        /// change type and string, let the serializer carry those values inside the data items.
        /// </summary>
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PlaybackGroupChangedData)), ServiceKnownType(typeof(AcwPlaybackGroupChangeType)), ServiceKnownType(typeof(PlaybackGroupChangedTypeEventKey)), ServiceKnownType(typeof(Tuple<int, AcwPlaybackGroupChangeType, string>))]
        void OnPlaybackGroupChanged(AcwEventDataCollection<PlaybackGroupChangedData> playbackGroupStates);
    }
}
