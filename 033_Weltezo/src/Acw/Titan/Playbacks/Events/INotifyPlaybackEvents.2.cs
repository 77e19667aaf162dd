/*
 * Declares the one-way WCF callbacks through which playback changes reach subscribers, each taking
 * an AcwEventDataCollection of the matching event data type. Because every operation is one-way,
 * the sender does not wait for a reply, and a callback can neither return a value nor send a fault
 * back to the sender. The ServiceKnownType attributes tell the data contract serializer which
 * concrete types may appear in each payload.
 */
namespace Weltezo.Acw.Titan.Playbacks.Events
{
    using System.ServiceModel;
    using Weltezo.Acw.Events;

    /// <summary>
    /// Each callback name, without its On prefix, matches a member of PlaybackEvents, the type
    /// argument given to IAcwEventNotify.
    /// </summary>
    public interface INotifyPlaybackEvents : IAcwEventNotify<PlaybackEvents>
    {
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(LivePlaybackInformation))]
        void OnLiveStateChanged(AcwEventDataCollection<LivePlaybackInformation> livePlaybackInfo);

        [ServiceKnownType(typeof(PlaybackEventData))]
        [OperationContract(IsOneWay = true)]
        void OnPlaybackChanged(AcwEventDataCollection<PlaybackEventData> playbackInfo);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(PlaybackCueEventData))]
        void OnPlaybackCueChanged(AcwEventDataCollection<PlaybackCueEventData> playbackInfo);

        [ServiceKnownType(typeof(PlaybackCueEventData))]
        [OperationContract(IsOneWay = true)]
        void OnPlaybackCuePropertyChanged(AcwEventDataCollection<PlaybackCueEventData> playbackInfo);

        /// <summary>
        /// Both fixture callbacks register PlaybackCueFixtureKey as well as the data type, so keys
        /// of that type can travel inside the payload.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(PlaybackCueFixtureKey))]
        [ServiceKnownType(typeof(PlaybackCueFixtureEventData))]
        void OnPlaybackCueFixtureChanged(AcwEventDataCollection<PlaybackCueFixtureEventData> playbackFixtureInfo);

        [ServiceKnownType(typeof(PlaybackCueFixtureKey))]
        [ServiceKnownType(typeof(PlaybackCueFixtureEventData))]
        [OperationContract(IsOneWay = true)]
        void OnPlaybackCueFixtureOrderChanged(AcwEventDataCollection<PlaybackCueFixtureEventData> playbackFixtureInfo);

        [OperationContract(IsOneWay = true)]
        void OnFirePlaybackCueMacros(AcwEventDataCollection<PlaybackCueMacroLinkEventData> macroLinks);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(PlaybackCueEventData))]
        void OnPlaybackPaletteUpdated(AcwEventDataCollection<PlaybackCueEventData> playbackCueInfo);

        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(LivePlayBackCueInformation))]
        void OnMoveInDarkFired(AcwEventDataCollection<LivePlayBackCueInformation> moveInDarkInfo);
    }
}
