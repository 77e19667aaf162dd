/*
 * Declares the playback event kinds and the one-way callbacks a listener implements to receive
 * live state, playback, cue, cue fixture, macro and move-in-dark changes. Each callback takes an
 * AcwEventDataCollection batch, and its ServiceKnownType attributes name the extra types the
 * serializer must accept inside that batch.
 */
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
    /// <summary>
    /// Values are explicit from 1 to 14, so the number sent for each kind stays fixed; 0, the
    /// default, names no member.
    /// </summary>
    public enum PlaybackEvents
    {
        LiveStateChanged = 1,
        PlaybackCueFixtureChanged = 2,
        FirePlaybackCueMacros = 3,
        PlaybackChanged = 4,
        PlaybackPaletteUpdated = 5,
        PlaybackCueChanged = 6,
        PlaybackCuePropertyChanged = 7,
        PlaybackCueFixtureOrderChanged = 8,
        MoveInDarkFired = 9,
        LivePlaybackLevelChange = 10,
        LivePlaybackStateValueChange = 11,
        ProgrammerTransactionCommit = 12,
        RequestAddPlayback = 13,
        RequestAddPlaybackCue = 14,
    }

    public interface INotifyPlaybackEvents : IAcwEventNotify<PlaybackEvents>
    {
        /// <summary>
        /// LiveChaseInformation and LiveCueListInformation are listed as known types so items of
        /// those types can arrive in a collection declared over LivePlaybackInformation.
        /// </summary>
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(LivePlaybackInformation)), ServiceKnownType(typeof(LiveChaseInformation)), ServiceKnownType(typeof(LiveCueListInformation))]
        void OnLiveStateChanged(AcwEventDataCollection<LivePlaybackInformation> livePlaybackInfo);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PlaybackEventData))]
        void OnPlaybackChanged(AcwEventDataCollection<PlaybackEventData> playbackInfo);
        
        /// <summary>
        /// The cue change, cue property change and palette update callbacks all take
        /// PlaybackCueEventData, so only the method called tells those events apart.
        /// </summary>
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PlaybackCueEventData))]
        void OnPlaybackCueChanged(AcwEventDataCollection<PlaybackCueEventData> playbackInfo);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PlaybackCueEventData))]
        void OnPlaybackCuePropertyChanged(AcwEventDataCollection<PlaybackCueEventData> playbackInfo);
        
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PlaybackCueFixtureEventData)), ServiceKnownType(typeof(PlaybackCueFixtureKey))]
        void OnPlaybackCueFixtureChanged(AcwEventDataCollection<PlaybackCueFixtureEventData> playbackFixtureInfo);
        
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PlaybackCueFixtureEventData)), ServiceKnownType(typeof(PlaybackCueFixtureKey))]
        void OnPlaybackCueFixtureOrderChanged(AcwEventDataCollection<PlaybackCueFixtureEventData> playbackFixtureInfo);

        [OperationContract(IsOneWay = true)]
        void OnFirePlaybackCueMacros(AcwEventDataCollection<PlaybackCueMacroLinkEventData> macroLinks);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(PlaybackCueEventData))]
        void OnPlaybackPaletteUpdated(AcwEventDataCollection<PlaybackCueEventData> playbackCueInfo);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(LivePlayBackCueInformation))]
        void OnMoveInDarkFired(AcwEventDataCollection<LivePlayBackCueInformation> moveInDarkInfo);
    }
}
