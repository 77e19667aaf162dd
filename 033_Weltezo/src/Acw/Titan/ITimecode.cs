using System;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	///		Defines the interface for the timecode function group.
	/// </summary>
	[ServiceContract(SessionMode=SessionMode.Required,CallbackContract=typeof(ITimecodeUpdate))]
	public interface ITimecode
	{
		/// <summary>
		///		Check if timecode is enabled.
		/// </summary>
		bool Enabled
		{
			// The attribute sits on the getter, so the operation is exposed under the accessor's
			// name, and renaming the property renames the operation. There is no setter: the flag
			// changes only through SetTimecodeEnabled, which also takes a transaction token.
			// Unlike most operations here, this one carries no timecode id. The contract requires
			// a session and names ITimecodeUpdate as its callback, so it can only be opened over a
			// duplex, session-capable binding with a callback object supplied. TimerChanged is
			// one-way, so the server does not wait on the client for each update. The default
			// values of SetStartTime's delta and reset exist only for C# callers of this interface
			// and are not carried in service metadata.
			[OperationContract]
			[FaultContract(typeof(TitanException))]
			get;
		}

		/// <summary>
		///		Enable or disable timecode handling.
		/// </summary>
		/// <param name="enabled">True to turn on timecode handling.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetTimecodeEnabled(AcwTransactionToken token,bool enabled);


		/// <summary>
		///		Get the current servers time or time of day.
		/// </summary>
		/// <returns>a timecode frames object as a transport to client.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		TimecodeTime GetCurrentTime(int timecodeId);
		
		
		/// <summary>
		///		Set the current servers time or time of day.
		/// </summary>
		/// <param name="time">timecode frames object.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetCurrentTime(int timecodeId, TimecodeTime time);
		
		
		/// <summary>
		///		Get the current timecode source.
		/// </summary>
		/// <returns>Returns the current timecode source or disabled.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		AcwTimecodeSource GetTimecodeSource(int timecodeId);
		
		
		/// <summary>
		///		Set the current timecode source.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetTimecodeSource(AcwTransactionToken token,int timecodeId, AcwTimecodeSource source);

		/// <summary>
		///		Set the current timecode port.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetTimecodePort(AcwTransactionToken token,int timecodeId, int port);

		/// <summary>
		///		Start or resume the timecode auto fire.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanWrongStateException))]
		void Play(int timecodeId);
		
		
		/// <summary>
		///		Stop the timecode auto fire.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanWrongStateException))]
		void Stop(int timecodeId);
		
		
		/// <summary>
		///		Pause the timecode auto fire.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanWrongStateException))]
		void Pause(int timecodeId);
		
		
		/// <summary>
		///		Check if the timecode auto fire is paused.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanWrongStateException))]
		bool IsPaused(int timecodeId);
		
		
		/// <summary>
		///		Check if the timecode auto fire is paused and toggle it.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanWrongStateException))]
		bool TogglePause(int timecodeId);
		
		
		/// <summary>
		///		Restart the timeecode clock.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanWrongStateException))]
		void Restart(int timecodeId);
		
		
		/// <summary>
		///		Get the timecode auto fire start time.
		/// </summary>
		/// <returns>the start time object to transport to the client.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		TimecodeTime GetStartTime(int timecodeId);
		
		
		/// <summary>
		///		Set the timecode auto fire start time.
		/// </summary>
		/// <param name="startTime">the new start time object to be set.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetStartTime(AcwTransactionToken token,int timecodeId, TimecodeTime startTime, bool delta = false, bool reset = false);
		
		
		/// <summary>
		///		Skip the timecode clock time.
		/// </summary>
		/// <param name="skipTime">Skip the clock by this time and by the specified sign.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void Skip(int timecodeId, TimecodeTime skipTime);
		
		
		/// <summary>
		///		Check if a timecode source is allowed to be used in the UI>
		/// </summary>
		/// <param name="sourceType"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool IsSourceControlAllowed(AcwTimecodeSource sourceType);
		
		
		/// <summary>
		///		Assign a time to a cue.
		/// </summary>
		/// <param name="playbackId">playback playbackId to assign timecode to.</param>
		/// <param name="cueId">cue playbackId to assign timecode to.</param>
		/// <param name="time">time to assign to the cue.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void AssignTimecode(AcwTransactionToken token,int playbackId, int cueId, TimecodeTime time);
		
		
		/// <summary>
		///		Assign a time to the next cue from the current wait cue.
		/// </summary>
		/// <param name="playbackId">playback playbackId to assign timecode to.</param>
		/// <param name="time">time to assign to the cue.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void AssignTimecodeToNextCue(AcwTransactionToken token, int playbackId, TimecodeTime time);



		/// <summary>
		///		Set a user interface property.
		/// </summary>
		/// <param name="property">property to set</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetPropertyValue(AcwTransactionToken token,TitanProperty<TimecodeProperties> property);

		/// <summary>
		///		Determine if Kill Out of range playbacks mode is enabled
		/// </summary>
		/// <returns></returns>
		bool KillOutOfRangePlaybacks
		{
			// Read-only over the contract. Like Enabled, it is exposed under its getter's name and
			// carries no timecode id, so it reports a single value rather than one per timecode.
			[OperationContract]
			[FaultContract(typeof(TitanException))]
			get;
		}

		/// <summary>
		///		Get current midi timecode settings
		/// </summary>
		/// <returns></returns>
		MidiTimecodeInformation MidiTimecodeSettings
		{
			// Read-only over the contract. Glitch detection is switched by the two operations that
			// follow, both of which take a transaction token. The settings come back serialized
			// into the reply, so the client holds a copy that does not follow later changes on the
			// server.
			[OperationContract]
			[FaultContract(typeof(TitanException))]
			get;
		}

		/// <summary>
		///		Turns on glitch detection for mtc
		/// </summary>
		/// <param name="tolerance"></param>
		/// <param name="timeout"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void EnableMidiTimecodeGlitchDetection(AcwTransactionToken token, AcwTimeSpan tolerance, AcwTimeSpan timeout);
		
		/// <summary>
		///		Turns off glitch detection for mtc
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void DisableMidiTimecodeGlitchDetection(AcwTransactionToken token);


		/// <summary>
		///		Check if there is a timecode with the given ID
		/// </summary>
		/// <param name="timecodeId"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool DoesTimecodeExist(int timecodeId);

		/// <summary>
		///		Get common info about the timecode
		/// </summary>
		/// <param name="timecodeId"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanNotFoundException))]
		TimecodeInformation GetTimerInfo(int timecodeId);

		/// <summary>
		///		Function to get current system time of a timecode
		/// </summary>
		/// <param name="timecodeId"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanNotFoundException))]
		TimeSpan GetTimerTime(int timecodeId);
	}
}
