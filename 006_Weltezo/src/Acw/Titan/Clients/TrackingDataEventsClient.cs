/*
 * Duplex client for tracking data events. Outgoing calls for event frequency, available events and
 * subscriptions cast the base class's Channel to the generic IAcwEvents interface and forward
 * unchanged. Incoming data arrives through the explicit INotifyTrackingDataEvents callback, which
 * wraps the payload in TrackingDataChangedEventArgs and raises the public TrackingDataChanged
 * event. Callbacks are configured for concurrency without a synchronization context, so handlers
 * may run on arbitrary threads, possibly at the same time.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Weltezo.Acw.Events;
    using Weltezo.Acw.Titan.Playbacks.Events;
    using Weltezo.Acw.Titan.TrackingData.Events;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [CallbackBehaviorAttribute(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class TrackingDataEventsClient : Weltezo.Acw.AcwSessionDuplexClientBase<Weltezo.Acw.Titan.TrackingData.Events.ITrackingDataEvents>, Weltezo.Acw.Titan.TrackingData.Events.ITrackingDataEvents, Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.TrackingData.Events.TrackingDataEvents, Weltezo.Acw.Events.IAcwEventFilter>, INotifyTrackingDataEventsEvents, Weltezo.Acw.Titan.TrackingData.Events.INotifyTrackingDataEvents, Weltezo.Acw.Events.IAcwEventNotify<Weltezo.Acw.Titan.TrackingData.Events.TrackingDataEvents> {
        
        /// <summary>
        /// Raised only from the tracking-data callback below; while it has no subscribers, that
        /// callback does nothing.
        /// </summary>
        public event EventHandler<TrackingDataChangedEventArgs> TrackingDataChanged;
        
        public TrackingDataEventsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        public TrackingDataEventsClient() {
        }
        
        /// <summary>
        /// Each get or set is a call on the channel cast to IAcwEvents; nothing is cached locally,
        /// and a channel lacking that interface throws InvalidCastException.
        /// </summary>
        public virtual int EventFrequency {
            get {
                return ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.TrackingData.Events.TrackingDataEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).EventFrequency;
            }
            set {
                ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.TrackingData.Events.TrackingDataEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).EventFrequency = value;
            }
        }
        
        /// <summary>
        /// Every read goes through the channel again; the list is not stored by this client.
        /// </summary>
        public virtual System.Collections.Generic.List<AcwEventDefinition<TrackingDataEvents>> AvailableEvents {
            get {
                return ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.TrackingData.Events.TrackingDataEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).AvailableEvents;
            }
        }
        
        /// <summary>
        /// UnSubscribe and UnSubscribeAll identify the subscriber by the same clientId string
        /// passed here.
        /// </summary>
        public virtual void Subscribe(Weltezo.Acw.Titan.TrackingData.Events.TrackingDataEvents eventId, Weltezo.Acw.Events.IAcwEventFilter filter, string clientId, bool masterClient) {
            ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.TrackingData.Events.TrackingDataEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).Subscribe(eventId, filter, clientId, masterClient);
        }

        public virtual void UnSubscribe(Weltezo.Acw.Titan.TrackingData.Events.TrackingDataEvents eventId, string clientId) {
            ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.TrackingData.Events.TrackingDataEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).UnSubscribe(eventId, clientId);
        }
        
        /// <summary>
        /// Takes only clientId, so it covers all event ids in one call rather than one UnSubscribe
        /// per id.
        /// </summary>
        public virtual void UnSubscribeAll(string clientId) {
            ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.TrackingData.Events.TrackingDataEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).UnSubscribeAll(clientId);
        }
        
        /// <summary>
        /// Explicit implementation, reachable only through an INotifyTrackingDataEvents reference,
        /// not through the class's public surface.
        /// </summary>
        void INotifyTrackingDataEvents.OnTrackingDataChanged(AcwEventDataCollection<PlaybackEventData> trackingDataEvent) {
            try {
                // Arguments are built only when a handler is attached, so no object is allocated
                // while nobody listens.
                if ((this.TrackingDataChanged != null)) {
                    TrackingDataChangedEventArgs e = new TrackingDataChangedEventArgs();
                    e.TrackingDataEvent = trackingDataEvent;
                    // Handlers run synchronously on the callback's thread, so a slow handler
                    // delays this callback's return.
                    this.TrackingDataChanged(this, e);
                }
            }
            catch (Exception ex) {
                // A handler that throws stops the remaining handlers in the multicast list, and
                // the exception goes to RaiseUnhandledException instead of escaping the callback.
                this.RaiseUnhandledException(ex);
            }
        }
        
        public virtual void OnEvent(TrackingDataEvents id, AcwEventData eventData) {
        }
    }
}
