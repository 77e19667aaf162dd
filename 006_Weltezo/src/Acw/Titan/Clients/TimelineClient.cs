#pragma warning disable 1591

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// Request and reply proxy with no callbacks. Every member forwards its arguments unchanged to
    /// the server, so validation of ids, times and tokens happens there.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class TimelineClient : Weltezo.Acw.AcwSessionClientBase<ITimeline>, ITimeline, Weltezo.Acw.IAcwServiceKeepAlive
    {
        
        /// <summary>
        /// Binding and endpoint must be set before the first call, because Channel is built from
        /// them.
        /// </summary>
        public TimelineClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }
        
        public TimelineClient() : 
                base()
        {
        }
        
        /// <summary>
        /// Returns a pair of ids from the server; which element means what is defined by the
        /// service contract, not here.
        /// </summary>
        public virtual System.Tuple<int, int> CreateTimeline(AcwTransactionToken token)
        {
            return base.Channel.CreateTimeline(token);
        }
        
        /// <summary>
        /// The token groups this change with others in one server-side transaction, as it does in
        /// every create, delete, set and copy call below.
        /// </summary>
        public virtual int CreateTrack(AcwTransactionToken token, int timelineId, bool createMarkerTrack)
        {
            return base.Channel.CreateTrack(token, timelineId, createMarkerTrack);
        }
        
        public virtual int CreateTrigger(AcwTransactionToken token, int timelineId, int trackId, AcwTimeSpan time, Weltezo.Acw.Titan.Timeline.TimelineActionInfo info)
        {
            return base.Channel.CreateTrigger(token, timelineId, trackId, time, info);
        }
        
        public virtual System.Collections.Generic.IEnumerable<int> CreateTriggers(AcwTransactionToken token, int timelineId, int trackId, System.Collections.Generic.IEnumerable<int> referenceIds, AcwTimeSpan time, Weltezo.Acw.Titan.Timeline.TimelineActionInfo info)
        {
            return base.Channel.CreateTriggers(token, timelineId, trackId, referenceIds, time, info);
        }
        
        /// <summary>
        /// The offset is a plain TimeSpan added on the server, unlike the trigger time which is an
        /// AcwTimeSpan.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<int> CreateTriggerPair(AcwTransactionToken token, int timelineId, int trackId, System.Collections.Generic.IEnumerable<int> referenceIds, AcwTimeSpan time, Weltezo.Acw.Titan.Timeline.TimelineActionInfo info, System.TimeSpan offset)
        {
            return base.Channel.CreateTriggerPair(token, timelineId, trackId, referenceIds, time, info, offset);
        }
        
        public virtual System.Collections.Generic.IEnumerable<int> CreatePlaybackPreloadTriggers(AcwTransactionToken token, int timelineId, int trackId, System.Collections.Generic.IEnumerable<int> referenceIds, AcwTimeSpan time, AcwPreloadTriggerCreationOptions options)
        {
            return base.Channel.CreatePlaybackPreloadTriggers(token, timelineId, trackId, referenceIds, time, options);
        }
        
        public virtual System.Collections.Generic.IEnumerable<int> CreatePlaybackTriggers(AcwTransactionToken token, int timelineId, int trackId, System.Collections.Generic.IEnumerable<int> playbackIds, AcwTimeSpan time, AcwPlaybackTriggerCreationOptions options)
        {
            return base.Channel.CreatePlaybackTriggers(token, timelineId, trackId, playbackIds, time, options);
        }
        
        /// <summary>
        /// The client id tells the server which client asked, so it can attribute the change when
        /// it notifies others.
        /// </summary>
        public virtual void DeleteTimeline(AcwTransactionToken token, int timelineId, AcwClientId clientId)
        {
            base.Channel.DeleteTimeline(token, timelineId, clientId);
        }
        
        public virtual void DeleteTimelineTrack(AcwTransactionToken token, int timelineId, int trackId, AcwClientId clientId)
        {
            base.Channel.DeleteTimelineTrack(token, timelineId, trackId, clientId);
        }
        
        public virtual void DeleteTimelineTrackTriggers(AcwTransactionToken token, int timelineId, int trackId, System.Collections.Generic.IEnumerable<int> triggerId, AcwClientId clientId)
        {
            base.Channel.DeleteTimelineTrackTriggers(token, timelineId, trackId, triggerId, clientId);
        }
        
        /// <summary>
        /// Each tuple holds a timeline id, a track id and the trigger ids to delete on that track,
        /// so several tracks go in one call.
        /// </summary>
        public virtual void DeleteTimelineTracksTriggers(AcwTransactionToken token, System.Collections.Generic.IEnumerable<System.ValueTuple<int, int, System.Collections.Generic.IEnumerable<int>>> triggerSets, AcwClientId clientId)
        {
            base.Channel.DeleteTimelineTracksTriggers(token, triggerSets, clientId);
        }
        
        public virtual void SetTimelinePropertyValue(AcwTransactionToken token, int timelineId, TitanProperty<TimelineProperties> value)
        {
            base.Channel.SetTimelinePropertyValue(token, timelineId, value);
        }
        
        public virtual void SetTimelineTrackPropertyValue(AcwTransactionToken token, int timelineId, int trackId, TitanProperty<TimelineTrackProperties> value)
        {
            base.Channel.SetTimelineTrackPropertyValue(token, timelineId, trackId, value);
        }
        
        /// <summary>
        /// Returns an untyped object; callers must cast it to the type the property id implies.
        /// </summary>
        public virtual object GetTimelineTrackPropertyValue(int timelineId, int trackId, TimelineTrackProperties propertyId)
        {
            return base.Channel.GetTimelineTrackPropertyValue(timelineId, trackId, propertyId);
        }
        
        public virtual void SetTimelineTriggerPropertyValue(AcwTransactionToken token, int timelineId, int trackId, int triggerId, TitanProperty<TimelineTriggerProperties> value)
        {
            base.Channel.SetTimelineTriggerPropertyValue(token, timelineId, trackId, triggerId, value);
        }
        
        public virtual void SetTimelineTriggerPropertyValues(AcwTransactionToken token, int timelineId, System.Collections.Generic.IEnumerable<AcwTimelineTrackTriggerPair> triggers, TitanProperty<TimelineTriggerProperties> value)
        {
            base.Channel.SetTimelineTriggerPropertyValues(token, timelineId, triggers, value);
        }
        
        public virtual void SetTimelineTriggerActionPropertyValues(AcwTransactionToken token, int timelineId, System.Collections.Generic.IEnumerable<AcwTimelineTrackTriggerPair> triggers, TitanProperty<TimelineActionProperties> value)
        {
            base.Channel.SetTimelineTriggerActionPropertyValues(token, timelineId, triggers, value);
        }
        
        public virtual Weltezo.Acw.Titan.Timeline.TimelineInfo GetTimelineInformation(int timelineId)
        {
            return base.Channel.GetTimelineInformation(timelineId);
        }
        
        public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Titan.Timeline.TimelineInfo> GetTimelineInformationList(System.Collections.Generic.IEnumerable<int> timelineIds)
        {
            return base.Channel.GetTimelineInformationList(timelineIds);
        }
        
        public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.Timeline.TimelineInfo> GetAllTimelineInformation()
        {
            return base.Channel.GetAllTimelineInformation();
        }
        
        public virtual Weltezo.Acw.Titan.Timeline.TimelineTrackInfo GetTimelineTrackInformation(int timelineId, int trackId)
        {
            return base.Channel.GetTimelineTrackInformation(timelineId, trackId);
        }
        
        public virtual Weltezo.Acw.Titan.Timeline.TimelineTriggerInfo GetTimelineTriggerInformation(int timelineId, int trackId, int triggerId)
        {
            return base.Channel.GetTimelineTriggerInformation(timelineId, trackId, triggerId);
        }
        
        /// <summary>
        /// Takes no transaction token, so a level change is applied at once and cannot be grouped
        /// with edits.
        /// </summary>
        public virtual float SetTimelineLevel(int timelineId, Weltezo.Menus.Maths.LevelAdjust level, AcwClientId clientId)
        {
            return base.Channel.SetTimelineLevel(timelineId, level, clientId);
        }
        
        public virtual void FlashTimeline(int timeline, bool flashState, AcwFlashOptions options, AcwClientId client)
        {
            base.Channel.FlashTimeline(timeline, flashState, options, client);
        }
        
        public virtual bool TimelineExists(int timelineId)
        {
            return base.Channel.TimelineExists(timelineId);
        }
        
        /// <summary>
        /// Release, like level and flash, carries a client id but no token.
        /// </summary>
        public virtual void ReleaseTimeline(int timelineId, AcwClientId clientId)
        {
            base.Channel.ReleaseTimeline(timelineId, clientId);
        }
        
        public virtual int CopyTimeline(AcwTransactionToken token, int sourceTimelineId)
        {
            return base.Channel.CopyTimeline(token, sourceTimelineId);
        }

        public virtual int EnterTimelineLiveRecord(AcwTransactionToken token, int timelineId, int trackId, AcwTimeSpan startTime, AcwTimeSpan endTime)
        {
            return base.Channel.EnterTimelineLiveRecord(token, timelineId, trackId, startTime, endTime);
        }

        /// <summary>
        /// Ends the live record started by EnterTimelineLiveRecord on the same session; it takes
        /// only the token, so the token must be the one used on entry.
        /// </summary>
        public virtual AcwTimelineLiveRecordInfo ExitTimelineLiveRecord(AcwTransactionToken token, bool discard, bool replaceAll, bool simplify)
        {
            return base.Channel.ExitTimelineLiveRecord(token, discard, replaceAll, simplify);
        }

        /// <summary>
        /// The map keys are track ids and the values the trigger ids on that track to simplify.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<int> SimplifyTriggers(AcwTransactionToken token, int timelineId, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> trackToTriggersMap, bool smoothing)
        {
            return base.Channel.SimplifyTriggers(token, timelineId, trackToTriggersMap, smoothing);
        }
        
        /// <summary>
        /// The update map lets copied triggers that refer to other ids point at new ids instead;
        /// the server fills or reads it.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<int> CopyTriggers(AcwTransactionToken token, int sourceTimelineId, System.Collections.Generic.IEnumerable<AcwTimelineTrackTriggerPair> sourceTrackTriggerPairs, int targetTrackId, System.TimeSpan targetTime, System.Collections.Generic.IDictionary<int, int> referencedIdUpdateMap)
        {
            return base.Channel.CopyTriggers(token, sourceTimelineId, sourceTrackTriggerPairs, targetTrackId, targetTime, referencedIdUpdateMap);
        }
        
        public virtual void MoveTriggers(AcwTransactionToken token, int sourceTimelineId, System.Collections.Generic.IEnumerable<AcwTimelineTrackTriggerPair> sourceTrackTriggerPairs, int targetTrackId, System.TimeSpan targetTime)
        {
            base.Channel.MoveTriggers(token, sourceTimelineId, sourceTrackTriggerPairs, targetTrackId, targetTime);
        }
        
        /// <summary>
        /// The XML mapping describes how the CSV columns become marker fields; the frame rate is
        /// used to read timecodes in the data.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<int> ImportMarkers(AcwTransactionToken token, int timelineId, System.Xml.XmlNode importMapping, string[] csvData, AcwFrameRate frameRate)
        {
            return base.Channel.ImportMarkers(token, timelineId, importMapping, csvData, frameRate);
        }
        
        /// <summary>
        /// The external id lets the server find a marker made earlier, so a repeat call updates it
        /// instead of adding another.
        /// </summary>
        public virtual int CreateOrUpdateMarker(AcwTransactionToken token, int timelineId, TimecodeTime time, string externalId, string legend)
        {
            return base.Channel.CreateOrUpdateMarker(token, timelineId, time, externalId, legend);
        }
        
        /// <summary>
        /// Called through the keep-alive interface cast, since Ping is declared there and not on
        /// ITimeline.
        /// </summary>
        public virtual bool Ping()
        {
            return ((Weltezo.Acw.IAcwServiceKeepAlive)(this.Channel)).Ping();
        }
    }
}

#pragma warning restore 1591
