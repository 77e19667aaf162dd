/*
 * Forwards each timeline operation to the ITimeline service channel one to one, passing the
 * arguments unchanged and returning the channel's result, with no local state, checks or retries.
 * CreateTrack takes a timelineId, and CreateTrigger takes a timelineId and a trackId, so the ids
 * returned by earlier create calls feed later ones. The create, copy, delete and
 * Set...PropertyValue calls take an AcwTransactionToken as their first argument; the reads,
 * SetTimelineLevel and ReleaseTimeline do not. Ping reaches the keep-alive contract through the
 * same channel.
 */
#pragma warning disable 1591

namespace Weltezo.Acw.Titan.Clients
{
    using System;
    using System.Collections.Generic;
    using Weltezo.Acw.Titan.Timeline;

    /// <summary>
    /// The debugger steps over these one-line forwards rather than into them.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class TimelineClient : Weltezo.Acw.AcwSessionClientBase<ITimeline>, ITimeline, Weltezo.Acw.IAcwServiceKeepAlive
    {
        
        public TimelineClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            // The binding and endpoint are stored on the base before any call uses the channel;
            // the parameterless constructor leaves them as the base sets them.
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }
        
        public TimelineClient() : 
                base()
        {
        }
        
        /// <summary>
        /// Returns the id of the timeline the server created.
        /// </summary>
        public virtual int CreateTimeline(AcwTransactionToken token)
        {
            return base.Channel.CreateTimeline(token);
        }
        
        public virtual int CreateTrack(AcwTransactionToken token, int timelineId)
        {
            // Takes the id of an existing timeline, such as the one CreateTimeline returned; the
            // int it returns is the trackId that the trigger calls take.
            return base.Channel.CreateTrack(token, timelineId);
        }
        
        public virtual int CreateTrigger(AcwTransactionToken token, int timelineId, int trackId, TimeSpan time, TimelineActionInfo info)
        {
            // Places one trigger at an explicit time on the track; CreateTriggerAtLiveTime takes
            // the same arguments without the time.
            return base.Channel.CreateTrigger(token, timelineId, trackId, time, info);
        }
        
        public virtual IEnumerable<int> CreatePlaybackTriggers(AcwTransactionToken token, int timelineId, int trackId, IEnumerable<int> playbackIds, TimeSpan time, TimeSpan minimumDuration)
        {
            // Sends all the playback ids in one call; the returned sequence comes from the channel
            // as it is, so its length and order are whatever the service returns.
            return base.Channel.CreatePlaybackTriggers(token, timelineId, trackId, playbackIds, time, minimumDuration);
        }
        
        public virtual void DeleteTimeline(AcwTransactionToken token, int timelineId, AcwClientId clientId)
        {
            base.Channel.DeleteTimeline(token, timelineId, clientId);
        }
        
        public virtual void DeleteTimelineTrack(AcwTransactionToken token, int timelineId, int trackId, AcwClientId clientId)
        {
            base.Channel.DeleteTimelineTrack(token, timelineId, trackId, clientId);
        }
        
        public virtual void SetTimelinePropertyValue(AcwTransactionToken token, int timelineId, TitanProperty<TimelineProperties> value)
        {
            // Sets a single property of one timeline; the track, trigger and trigger group setters
            // follow the same pattern, each with its own property enum.
            base.Channel.SetTimelinePropertyValue(token, timelineId, value);
        }
        
        public virtual void SetTimelineTrackPropertyValue(AcwTransactionToken token, int timelineId, int trackId, TitanProperty<TimelineTrackProperties> value)
        {
            base.Channel.SetTimelineTrackPropertyValue(token, timelineId, trackId, value);
        }
        
        public virtual Weltezo.Acw.Titan.Timeline.TimelineInfo GetTimelineInformation(int timelineId)
        {
            return base.Channel.GetTimelineInformation(timelineId);
        }
        
        public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Titan.Timeline.TimelineInfo> GetTimelineInformationList(System.Collections.Generic.IEnumerable<int> timelineIds)
        {
            // Asks for several timelines in one round trip instead of one GetTimelineInformation
            // call per id.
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
        
        public virtual float SetTimelineLevel(int timelineId, Weltezo.Menus.Maths.LevelAdjust level, AcwClientId clientId)
        {
            // Unlike the property setters, this applies a LevelAdjust without a transaction token
            // and returns a float computed by the service.
            return base.Channel.SetTimelineLevel(timelineId, level, clientId);
        }
        
        public virtual bool TimelineExists(int timelineId)
        {
            return base.Channel.TimelineExists(timelineId);
        }
        
        public virtual void ReleaseTimeline(int timelineId, AcwClientId clientId)
        {
            base.Channel.ReleaseTimeline(timelineId, clientId);
        }
        
        public virtual int CopyTimeline(AcwTransactionToken token, int sourceTimelineId)
        {
            return base.Channel.CopyTimeline(token, sourceTimelineId);
        }

        public virtual bool Ping()
        {
            // Casts the channel to IAcwServiceKeepAlive, so the channel object must implement that
            // contract as well as ITimeline, or the cast throws InvalidCastException.
            return ((Weltezo.Acw.IAcwServiceKeepAlive)(this.Channel)).Ping();
        }
        public virtual int CreateTriggerAtLiveTime(AcwTransactionToken token, int timelineId, int trackId, TimelineActionInfo info)
        {
            // The same call as CreateTrigger but with no time argument, so the caller does not
            // choose the position.
            return base.Channel.CreateTriggerAtLiveTime(token, timelineId, trackId, info);
        }

        public virtual IEnumerable<int> CreatePlaybackTriggersAtLiveTime(AcwTransactionToken token, int timelineId, int trackId, IEnumerable<int> playbackIds, TimeSpan minimumDuration)
        {
            return base.Channel.CreatePlaybackTriggersAtLiveTime(token, timelineId, trackId, playbackIds, minimumDuration);
        }

        public virtual void DeleteTimelineTrackTrigger(AcwTransactionToken token, int timelineId, int trackId, int triggerId, AcwClientId clientId)
        {
            base.Channel.DeleteTimelineTrackTrigger(token, timelineId, trackId, triggerId, clientId);
        }

        public virtual void DeleteTimelineTrackTriggerGroup(AcwTransactionToken token, int timelineId, int trackId, int triggerGroupId, AcwClientId clientId)
        {
            // Removes a group by its triggerGroupId, which is a different id from the triggerId
            // that DeleteTimelineTrackTrigger takes.
            base.Channel.DeleteTimelineTrackTriggerGroup(token, timelineId, trackId, triggerGroupId, clientId);
        }

        public virtual void SetTimelineTrackTriggerPropertyValue(AcwTransactionToken token, int timelineId, int trackId, int triggerId, TitanProperty<TimelineTriggerProperties> value)
        {
            base.Channel.SetTimelineTrackTriggerPropertyValue(token, timelineId, trackId, triggerId, value);
        }

        public virtual void SetTimelineTrackTriggerPropertyValues(AcwTransactionToken token, int timelineId, IEnumerable<AcwTimelineTrackTriggerPair> triggers, TitanProperty<TimelineTriggerProperties> value)
        {
            // Applies one value to many triggers in a single call. Unlike the single-trigger
            // setter, it takes no trackId, so the pairs alone choose the triggers within
            // timelineId.
            base.Channel.SetTimelineTrackTriggerPropertyValues(token, timelineId, triggers, value);
        }

        public virtual void SetTimelineTrackTriggerActionPropertyValues(AcwTransactionToken token, int timelineId, IEnumerable<AcwTimelineTrackTriggerPair> triggers, TitanProperty<TimelineActionProperties> value)
        {
            // Batches in the same way, but the value is a TimelineActionProperties property, so it
            // sets a property of the triggers' actions rather than of the triggers.
            base.Channel.SetTimelineTrackTriggerActionPropertyValues(token, timelineId, triggers, value);
        }

        public virtual void SetTimelineTrackTriggersInGroupPropertyValue(AcwTransactionToken token, int timelineId, int trackId, int triggerGroupId, TitanProperty<TimelineTriggerProperties> value)
        {
            // Sets one trigger property on the triggers in a group, not on the group itself;
            // SetTimelineTrackTriggerGroupPropertyValue sets the group's own
            // TimelineTriggerGroupProperties.
            base.Channel.SetTimelineTrackTriggersInGroupPropertyValue(token, timelineId, trackId, triggerGroupId, value);
        }

        public virtual void SetTimelineTrackTriggersInGroupPropertyValues(AcwTransactionToken token, int timelineId, IEnumerable<AcwTimelineTrackTriggerGroupPair> triggerGroupIds, TitanProperty<TimelineTriggerProperties> value)
        {
            base.Channel.SetTimelineTrackTriggersInGroupPropertyValues(token, timelineId, triggerGroupIds, value);
        }

        public virtual void SetTimelineTrackTriggerGroupPropertyValue(AcwTransactionToken token, int timelineId, int trackId, int triggerGroupId, TitanProperty<TimelineTriggerGroupProperties> value)
        {
            base.Channel.SetTimelineTrackTriggerGroupPropertyValue(token, timelineId, trackId, triggerGroupId, value);
        }

        public virtual void SetTimelineTrackTriggerGroupPropertyValues(AcwTransactionToken token, int timelineId, IEnumerable<AcwTimelineTrackTriggerGroupPair> trackTriggerGroupIds, TitanProperty<TimelineTriggerGroupProperties> value)
        {
            base.Channel.SetTimelineTrackTriggerGroupPropertyValues(token, timelineId, trackTriggerGroupIds, value);
        }

        public virtual int CopyTriggerGroup(AcwTransactionToken token, int timelineId, int trackId, int triggerGroupId, TimeSpan time)
        {
            // Takes a target time but no target track, and returns an int from the service.
            return base.Channel.CopyTriggerGroup(token, timelineId, trackId, triggerGroupId, time);
        }
    }
}

#pragma warning restore 1591
