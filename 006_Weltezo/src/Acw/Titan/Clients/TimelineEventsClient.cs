/*
 * Turns timeline service callbacks into .NET events and forwards subscription calls to the duplex
 * ITimelineEvents channel. The service calls the four explicit INotifyTimelineEvents methods. Each
 * one wraps the received collection in a new EventArgs object and raises the matching event for
 * timelines, tracks, trigger groups or triggers. TimelineChangedEventArgs and
 * TimelineTrackChangedEventArgs are plain holders for those collections. Callbacks may run
 * concurrently on other threads with no synchronization context, so handlers of all four events
 * need their own locking and UI marshalling.
 */
#pragma warning disable 1591

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// A new instance is created for each OnTimelineChanged callback and filled only through the
    /// TimelineStates setter before the event is raised.
    /// </summary>
    public class TimelineChangedEventArgs : System.EventArgs
    {
        
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Timeline.Events.TimelineChangedData> timelineStates;
        
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Timeline.Events.TimelineChangedData> TimelineStates {
            get {
                return this.timelineStates;
            }
            set {
                this.timelineStates = value;
            }
        }
    }
    
    /// <summary>
    /// Created the same way, per OnTimelineTrackChanged callback, to carry the track collection.
    /// </summary>
    public class TimelineTrackChangedEventArgs : System.EventArgs
    {
        
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Timeline.Events.TimelineTrackChangedData> trackStates;
        
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Timeline.Events.TimelineTrackChangedData> TrackStates {
            get {
                return this.trackStates;
            }
            set {
                this.trackStates = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class TimelineEventsClient : Weltezo.Acw.AcwSessionDuplexClientBase<Weltezo.Acw.Titan.Timeline.Events.ITimelineEvents>, Weltezo.Acw.Titan.Timeline.Events.ITimelineEvents, Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.Timeline.Events.TimelineEvents, Weltezo.Acw.Events.IAcwEventFilter>, INotifyTimelineEventsEvents, Weltezo.Acw.Titan.Timeline.Events.INotifyTimelineEvents, Weltezo.Acw.Events.IAcwEventNotify<Weltezo.Acw.Titan.Timeline.Events.TimelineEvents>
    {
        
        public TimelineEventsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            // The binding and endpoint are stored on the base before the channel is used; the
            // parameterless constructor keeps the base's own settings.
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }
        
        public TimelineEventsClient() : 
                base()
        {
        }
        
        /// <summary>
        /// Each get and set of EventFrequency is a call on the channel, not a local value.
        /// </summary>
        public virtual int EventFrequency {
            get {
                return base.Channel.EventFrequency;
            }
            set {
                base.Channel.EventFrequency = value;
            }
        }
        
        public virtual System.Collections.Generic.List<Weltezo.Acw.Events.AcwEventDefinition<Weltezo.Acw.Titan.Timeline.Events.TimelineEvents>> AvailableEvents {
            get {
                return base.Channel.AvailableEvents;
            }
        }
        
        /// <summary>
        /// Raised from OnTimelineChanged on the callback thread.
        /// </summary>
        public event System.EventHandler<TimelineChangedEventArgs> TimelineChanged;

        public event System.EventHandler<TimelineTrackChangedEventArgs> TimelineTrackChanged;
        
        public event System.EventHandler<TimelineTrackTriggerGroupChangedEventArgs> TimelineTrackTriggerGroupChanged;
        
        public event System.EventHandler<TimelineTrackTriggerChangedEventArgs> TimelineTrackTriggerChanged;

        public virtual void Subscribe(Weltezo.Acw.Titan.Timeline.Events.TimelineEvents eventId, Weltezo.Acw.Events.IAcwEventFilter filter, string clientId, bool masterClient)
        {
            // UnSubscribe and UnSubscribeAll take the same clientId string that is passed here.
            base.Channel.Subscribe(eventId, filter, clientId, masterClient);
        }
        
        public virtual void UnSubscribe(Weltezo.Acw.Titan.Timeline.Events.TimelineEvents eventId, string clientId)
        {
            base.Channel.UnSubscribe(eventId, clientId);
        }
        
        public virtual void UnSubscribeAll(string clientId)
        {
            base.Channel.UnSubscribeAll(clientId);
        }
        
        /// <summary>
        /// The explicit implementation keeps the callback off the public surface, so it is reached
        /// only through the INotifyTimelineEvents interface, which is how the service's callbacks
        /// reach it.
        /// </summary>
        void Weltezo.Acw.Titan.Timeline.Events.INotifyTimelineEvents.OnTimelineChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Timeline.Events.TimelineChangedData> timelineStates)
        {
            try
            {
                // With no handlers attached, the data is dropped and no args object is built.
                if (this.TimelineChanged != null)
                {
                    var e = new TimelineChangedEventArgs();
                    e.TimelineStates = timelineStates;
                    this.TimelineChanged(this, e);
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions from handlers are handed to RaiseUnhandledException instead of
                // leaving the callback.
                this.RaiseUnhandledException(ex);
            }
        }
        
        void Weltezo.Acw.Titan.Timeline.Events.INotifyTimelineEvents.OnTimelineTrackChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Timeline.Events.TimelineTrackChangedData> trackStates)
        {
            try
            {
                // Follows the same pattern as OnTimelineChanged: the args exist only when
                // TimelineTrackChanged has handlers.
                if (this.TimelineTrackChanged != null)
                {
                    var e = new TimelineTrackChangedEventArgs();
                    e.TrackStates = trackStates;
                    this.TimelineTrackChanged(this, e);
                }
            }
            catch (System.Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void Weltezo.Acw.Titan.Timeline.Events.INotifyTimelineEvents.OnTimelineTrackTriggerGroupChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Timeline.Events.TimelineTriggerGroupChangedData> triggerGroupStates)
        {
            try
            {
                // Trigger group changes come through their own callback and event, separate from
                // the single-trigger changes below.
                if (this.TimelineTrackTriggerGroupChanged != null)
                {
                    var e = new TimelineTrackTriggerGroupChangedEventArgs();
                    e.TriggerGroupStates = triggerGroupStates;
                    this.TimelineTrackTriggerGroupChanged(this, e);
                }
            }
            catch (System.Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void Weltezo.Acw.Titan.Timeline.Events.INotifyTimelineEvents.OnTimelineTrackTriggerChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Timeline.Events.TimelineTrackTriggerChangedData> triggerStates)
        {
            try
            {
                if (this.TimelineTrackTriggerChanged != null)
                {
                    var e = new TimelineTrackTriggerChangedEventArgs();
                    e.TriggerStates = triggerStates;
                    this.TimelineTrackTriggerChanged(this, e);
                }
            }
            catch (System.Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }
        
        public virtual void OnEvent(Weltezo.Acw.Titan.Timeline.Events.TimelineEvents id, Weltezo.Acw.Events.AcwEventData eventData)
        {
        }
    }
}

#pragma warning restore 1591
