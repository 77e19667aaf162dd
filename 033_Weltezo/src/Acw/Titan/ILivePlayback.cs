using System.Collections.Generic;
using Weltezo.Acw.Titan.Exceptions;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The Live Playback service shared by multiple devices.
    /// </summary>
    /// <ver>12.0.008</ver>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ILivePlayback : IAcwServiceKeepAlive
    {
        #region Data Properties
        /// <summary>
        /// The list of live playback Ids
        /// </summary>
        List<int> LivePlaybacks
        {
            // Only the getter is exposed, and it returns IDs alone. Details come from LiveState,
            // which needs the ID plus an output stream and costs one round trip per playback. The
            // list is a snapshot taken at the time of the read, so an ID from it may have gone by
            // the time it is used. The per-playback calls declare TitanPlaybackNotFoundException
            // for that case.
            [OperationContract, FaultContract(typeof(TitanException))]
            get;
        }
        #endregion Data Properties

        #region Functions
        /// <summary>
        /// Returns the live playback information for the playback ID specified
        /// </summary>
        [OperationContract, ServiceKnownType(typeof(LiveChaseInformation)), ServiceKnownType(typeof(LiveCueListInformation))]
        [FaultContract(typeof(TitanPlaybackNotFoundException)), FaultContract(typeof(TitanException))]
        LivePlaybackInformation LiveState(int playbackId, AcwOutputStream stream);

        /// <summary>
        /// Pauses the specified playback ID
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanPlaybackNotFoundException)), FaultContract(typeof(TitanException))]
        void Pause(int playbackId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Plays a specified playback from a paused state
        /// </summary>
        /// <param name="playbackId">The playback ID to play</param>
        /// <param name="overrideFadeTime">-1 for normal fade time, Otherwise the specific fade time in seconds given for this play request</param>
        [OperationContract, FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        void Play(int playbackId, float overrideFadeTime, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Fires the next cue on the specified playback ID
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        void FireNextCue(int playbackId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Sets the NextCue on the specified playback ID
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        [FaultContract(typeof(TitanCueNotFoundException))]
        void SetNextCue(int playbackId, int cueId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Moves the given playback to the given cue
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        [FaultContract(typeof(TitanCueNotFoundException))]
        void GoToCue(int playbackId, int cueId, float overrideFadeTime, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Moves the given playback to the given cue instantaneously
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        [FaultContract(typeof(TitanCueNotFoundException))]
        void SnapToCue(int playbackId, int cueId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Plays a cue with 0 wait time on the fly to the given cue from the latest cue 
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        [FaultContract(typeof(TitanCueNotFoundException))]
        void AutoFireRecordedCue(int playbackId, int cueId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Snaps a playback to the next cue with fade times applied
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        void SnapNext(int playbackId, AcwOutputStream stream, AcwClientId clientId);


        /// <summary>
        /// Snaps a playback back to its previous cue with fade times applied
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        void SnapBack(int playbackId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Starts to play back down a cue list when it hasn't been started
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        void ReviewLivePlaybackCue(int playbackId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Goes back to the playbacks previous cue and reverts back to the current cues previous timings
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        void GoBackToPlaybackPreviousCue(int playbackId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Cancels a live link pending
        /// </summary>
        [OperationContract, FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        void CancelLiveLinkPending(int playbackId, AcwOutputStream stream, AcwClientId client);

        #endregion Functions
    }
}
