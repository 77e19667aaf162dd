namespace Weltezo.Acw.Titan
{
    using System.Collections.Generic;
    using System.ServiceModel;

    /// <summary>
    /// Live playback management interface
    /// This provides much of the low level control of the playbacks on the control surface. 
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ILivePlayback : IAcwServiceKeepAlive
    {
        /// <summary>
        /// Retrieve the current state of a live playback system
        /// </summary>
        /// <param name="playbackId">Id of playback</param>
        /// <param name="stream">Output stream id</param>
        /// <returns>State Information</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		LivePlaybackInformation LiveState(int playbackId, AcwOutputStream stream);

        /// <summary>
        /// Retrieve a list of current live playback id's
        /// </summary>
		List<int> LivePlaybacks
        {
            // The contract is on the getter, so reading this property is a request-reply round
            // trip to the console, not a local field read. The IDs it returns are the values
            // Pause, Play, FireNextCue and the other playback calls take as playbackId. A playback
            // can stop between this read and a later call, which is why each control operation
            // separately declares TitanPlaybackNotFoundException. Callers should expect that fault
            // and not assume that an ID from this list is still live. The list is a snapshot at
            // the time of the call and nothing here keeps it up to date, so a caller that needs
            // current state must read it again.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// Pause a live playback
        /// </summary>
        /// <param name="playbackId">Id of playback</param>
        /// <param name="stream">Output stream id</param>
        /// <param name="clientId">Unique client id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void Pause(int playbackId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Play (start) a live playback
        /// </summary>
        /// <param name="playbackId">Id of playback</param>
        /// <param name="overrideFadeTime">Overridden fade time</param>
        /// <param name="stream">Output stream id</param>
        /// <param name="clientId">Unique client id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void Play(int playbackId, float overrideFadeTime, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Fire the next cue in a live playback
        /// </summary>
        /// <param name="playbackId">Id of playback</param>
        /// <param name="stream">Output stream id</param>
        /// <param name="clientId">Unique client id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void FireNextCue(int playbackId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Set the next cue that will be fired on a live playback
        /// </summary>
        /// <param name="playbackId">Id of playback</param>
        /// <param name="cueId">Cue number</param>
        /// <param name="stream">Output stream id</param>
        /// <param name="clientId">Unique client id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void SetNextCue(int playbackId, int cueId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Go to a specific cue
        /// </summary>
        /// <param name="playbackId">Id of playback</param>
        /// <param name="cueId">Cue number</param>
        /// <param name="overrideFadeTime">Overridden fade time</param>
        /// <param name="stream">Output stream id</param>
        /// <param name="clientId">Unique client id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
    	[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void GoToCue(int playbackId, int cueId, float overrideFadeTime, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Snap to a specific cue
        /// </summary>
        /// <param name="playbackId">Id of playback</param>
        /// <param name="cueId">Cue number</param>
        /// <param name="stream">Output stream id</param>
        /// <param name="clientId">Unique client id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void SnapToCue(int playbackId, int cueId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Perform a playback record where the cue is sent to the output
        /// </summary>
        /// <param name="playbackId">Id of playback</param>
        /// <param name="cueId">Cue number</param>
        /// <param name="stream">Output stream id</param>
        /// <param name="clientId">Unique client id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void AutoFireRecordedCue(int playbackId, int cueId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Snap to the next cue in a live playback
        /// </summary>
        /// <param name="playbackId">Id of playback</param>
        /// <param name="stream">Output stream id</param>
        /// <param name="clientId">Unique client id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void SnapNext(int playbackId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Snap back to the last cue in a live playback
        /// </summary>
        /// <param name="playbackId">Id of playback</param>
        /// <param name="stream">Output stream id</param>
        /// <param name="clientId">Unique client id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void SnapBack(int playbackId, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Review the last cue in a live playback - revets the playback to the previous cue for a period of time
        /// </summary>
        /// <param name="playbackId">Id of playback</param>
        /// <param name="stream">Output stream id</param>
        /// <param name="clientId">Unique client id</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void ReviewLivePlaybackCue(int playbackId, AcwOutputStream stream, AcwClientId clientId);
    }
}
