using Weltezo.Acw.Titan.Timeline;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Property;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	///		Defines the interface for the timeline function group.
	/// </summary>
	[ServiceContract(SessionMode = SessionMode.Required)]
	public interface ITimeline : IAcwServiceKeepAlive
	{
		/// <summary>
		///		Create a new timeline
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		int CreateTimeline(AcwTransactionToken token);

		/// <summary>
		///		Create a new track for a timeline
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		int CreateTrack(AcwTransactionToken token, int timelineId);

		/// <summary>
		///		Create a trigger  in a playback track at the current live time.
		/// </summary>
		/// <param name="timelineId"></param>
		/// <param name="trackId"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[ServiceKnownType(typeof(FirePlaybackActionInfo))]
		[ServiceKnownType(typeof(KillPlaybackActionInfo))]
		[ServiceKnownType(typeof(ReleasePlaybackActionInfo))]
		[ServiceKnownType(typeof(PreloadPlaybackActionInfo))]
		int CreateTriggerAtLiveTime(AcwTransactionToken token, int timelineId, int trackId, TimelineActionInfo info);

		/// <summary>
		///		Create a trigger in a playback  track at the requested time
		/// </summary>
		/// <param name="timelineId"></param>
		/// <param name="trackId"></param>
		/// <param name="time"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[ServiceKnownType(typeof(FirePlaybackActionInfo))]
		[ServiceKnownType(typeof(KillPlaybackActionInfo))]
		[ServiceKnownType(typeof(ReleasePlaybackActionInfo))]
		[ServiceKnownType(typeof(PreloadPlaybackActionInfo))]
		int CreateTrigger(AcwTransactionToken token, int timelineId, int trackId, TimeSpan time, TimelineActionInfo info);

		/// <summary>
		///		Create a sequence of triggers one after the other either ending at the current time or
		///		at the current time without meeting a specified minimum time
		/// </summary>
		/// <param name="token"></param>
		/// <param name="timelineId"></param>
		/// <param name="trackId"></param>
		/// <param name="playbackIds"></param>
		/// <param name="minimumDuration"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		IEnumerable<int> CreatePlaybackTriggersAtLiveTime(AcwTransactionToken token, int timelineId, int trackId, IEnumerable<int> playbackIds, TimeSpan minimumDuration);

		/// <summary>
		///		Create a sequence of triggers one after the other either ending at a defined time or
		///		ending at a defined time  without meeting a specified minimum time
		/// </summary>
		/// <param name="token"></param>
		/// <param name="timelineId"></param>
		/// <param name="trackId"></param>
		/// <param name="playbackIds"></param>
		/// <param name="time"></param>
		/// <param name="minimumDuration"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		IEnumerable<int> CreatePlaybackTriggers(AcwTransactionToken token, int timelineId, int trackId, IEnumerable<int> playbackIds, TimeSpan time, TimeSpan minimumDuration);

		/// <summary>
		///		Delete a timeline
		/// </summary>
		/// <param name="timelineId"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void DeleteTimeline(AcwTransactionToken token, int timelineId, AcwClientId clientId);

		/// <summary>
		///		Delete a timeline track
		/// </summary>
		/// <param name="timelineId"></param>
		/// <param name="trackId"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void DeleteTimelineTrack(AcwTransactionToken token, int timelineId, int trackId, AcwClientId clientId);

		/// <summary>
		///		Delete a timeline track trigger
		/// </summary>
		/// <param name="timelineId"></param>
		/// <param name="trackId"></param>
		/// <param name="triggerId"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		void DeleteTimelineTrackTrigger(AcwTransactionToken token, int timelineId, int trackId, int triggerId, AcwClientId clientId);

		/// <summary>
		///		Delete a timeline track trigger group
		/// </summary>
		/// <param name="timelineId"></param>
		/// <param name="trackId"></param>
		/// <param name="triggerGroupId"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		void DeleteTimelineTrackTriggerGroup(AcwTransactionToken token, int timelineId, int trackId, int triggerGroupId, AcwClientId clientId);

		/// <summary>
		///		Set a timeline property
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[ServiceKnownType(typeof(TimeSpan))]
		[ServiceKnownType(typeof(PropertyDelta))]
		void SetTimelinePropertyValue(AcwTransactionToken token, int timelineId, TitanProperty<TimelineProperties> value);

		/// <summary>
		///		Set a playback track 
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[ServiceKnownType(typeof(PropertyDelta))]
		void SetTimelineTrackPropertyValue(AcwTransactionToken token, int timelineId, int trackId, TitanProperty<TimelineTrackProperties> value);

		/// <summary>
		///		Set a playback track trigger property
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[ServiceKnownType(typeof(TimeSpan))]
		[ServiceKnownType(typeof(AcwTimeSpan))]
		[ServiceKnownType(typeof(AcwOverride))]
		[ServiceKnownType(typeof(PropertyDelta))]
		void SetTimelineTrackTriggerPropertyValue(AcwTransactionToken token, int timelineId, int trackId, int triggerId, TitanProperty<TimelineTriggerProperties> value);

		/// <summary>
		///		Set multiple playback track trigger  properties.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[ServiceKnownType(typeof(TimeSpan))]
		[ServiceKnownType(typeof(PropertyDelta))]
		void SetTimelineTrackTriggerPropertyValues(AcwTransactionToken token, int timelineId, IEnumerable<AcwTimelineTrackTriggerPair> triggers, TitanProperty<TimelineTriggerProperties> value);

		/// <summary>
		///		Set multiple playback track trigger action properties.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[ServiceKnownType(typeof(TimeSpan))]
		[ServiceKnownType(typeof(AcwTimeSpan))]
		[ServiceKnownType(typeof(PropertyDelta))]
		void SetTimelineTrackTriggerActionPropertyValues(AcwTransactionToken token, int timelineId, IEnumerable<AcwTimelineTrackTriggerPair> triggers, TitanProperty<TimelineActionProperties> value);

		/// <summary>
		///		Set a playback track trigger property
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[ServiceKnownType(typeof(TimeSpan))]
		[ServiceKnownType(typeof(PropertyDelta))]
		void SetTimelineTrackTriggersInGroupPropertyValue(AcwTransactionToken token, int timelineId, int trackId, int triggerGroupId, TitanProperty<TimelineTriggerProperties> value);

		/// <summary>
		///		Set multiple playback track triggers in group properties.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[ServiceKnownType(typeof(TimeSpan))]
		[ServiceKnownType(typeof(PropertyDelta))]
		void SetTimelineTrackTriggersInGroupPropertyValues(AcwTransactionToken token, int timelineId, IEnumerable<AcwTimelineTrackTriggerGroupPair> triggerGroupIds, TitanProperty<TimelineTriggerProperties> value);

		/// <summary>
		///		Set a playback track trigger property
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[ServiceKnownType(typeof(AcwColour))]
		[ServiceKnownType(typeof(AcwTimeSpan))]
		[ServiceKnownType(typeof(AcwOverride))]
		[ServiceKnownType(typeof(PropertyDelta))]
		void SetTimelineTrackTriggerGroupPropertyValue(AcwTransactionToken token, int timelineId, int trackId, int triggerGroupId, TitanProperty<TimelineTriggerGroupProperties> value);
		
		/// <summary>
		///		Set multiple playback track trigger group properties.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		[ServiceKnownType(typeof(AcwColour))]
		[ServiceKnownType(typeof(AcwTimeSpan))]
		[ServiceKnownType(typeof(AcwOverride))]
		[ServiceKnownType(typeof(PropertyDelta))]
		void SetTimelineTrackTriggerGroupPropertyValues(AcwTransactionToken token, int timelineId, IEnumerable<AcwTimelineTrackTriggerGroupPair> trackTriggerGroupIds, TitanProperty<TimelineTriggerGroupProperties> value);

		/// <summary>
		///		Get the information about a timeline.  The timeline contains a list of tracks and 
		///		each track contains a list of triggers.  Triggers are executed by the Titan-net server 
		///		at the correct live time within the timeline to control playbacks.  
		///		The information includes properties for the timeline and its tracks.  
		///		Triggers have three levels of properties group,trigger and action.
		/// </summary>
		/// <param name="timelineId"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		Weltezo.Acw.Titan.Timeline.TimelineInfo GetTimelineInformation(int timelineId);


		/// <summary>
		///		Get the information about a list of timelines.  The timeline contains a list of tracks and 
		///		each track contains a list of triggers.  Triggers are executed by the Titan-net server 
		///		at the correct live time within the timeline to control playbacks.  
		///		The information includes properties for the timeline and its tracks.  
		///		Triggers have three levels of properties group,trigger and action.
		/// </summary>
		/// <param name="timelineIds"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		IEnumerable<TimelineInfo> GetTimelineInformationList(IEnumerable<int> timelineIds);

		/// <summary>
		///		Get all timelines in a list with track and trigger information 
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<TimelineInfo> GetAllTimelineInformation();

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		TimelineTrackInfo GetTimelineTrackInformation(int timelineId, int trackId);

		/// <summary>
		///		Function to set the master level of a timeline
		/// </summary>
		/// <param name="timelineId"></param>
		/// <param name="level"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		float SetTimelineLevel(int timelineId, LevelAdjust level, AcwClientId clientId);

		/// <summary>
		///		Indicates whether this timeline exists
		/// </summary>
		/// <param name="timelineId"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool TimelineExists(int timelineId);

		/// <summary>
		///		An indication that you do not need the timeline and its properties to 
		///		be stored within the show any more
		/// </summary>
		/// <param name="timelineId"></param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		void ReleaseTimeline(int timelineId, AcwClientId clientId);

		/// <summary>
		///		Function to copy a timeline and return a new timeline Id
		/// </summary>
		/// <param name="token"></param>
		/// <param name="sourceTimelineId"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		int CopyTimeline(AcwTransactionToken token, int sourceTimelineId);

		/// <summary>
		///		Function to copy a trigger group and return a new triggergroup Id
		/// </summary>
		/// <param name="token"></param>
		/// <param name="timelineId"></param>
		/// <param name="trackId"></param>
		/// <param name="triggerGroupId"></param>
		/// <param name="time"></param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanTimelineNotFoundException))]
		int CopyTriggerGroup(AcwTransactionToken token, int timelineId, int trackId, int triggerGroupId, TimeSpan time);
	}
}
