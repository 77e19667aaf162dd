/*
 * Wraps a duplex session channel for playback-group events. Outgoing calls (event frequency, the
 * list of available events, subscribe and unsubscribe) forward straight to the channel held by the
 * base class and keep no local state. Change notifications come back from the service through the
 * explicit callback method, which turns each one into one PlaybackGroupChanged invocation carrying
 * the callback's collection. A notification that arrives while no handler is attached is dropped.
 */
namespace Weltezo.Acw.Titan.Clients {
    using Weltezo.Acw.Titan.Clients;
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Collections.Generic;
    using Weltezo.Acw.Events;
    using Weltezo.Acw.Titan.PlaybackGroups.Events;
    
    
    /// <summary>
    /// Callbacks may be dispatched concurrently on worker threads rather than through a captured
    /// synchronization context, so PlaybackGroupChanged handlers can run in parallel and must
    /// marshal to a UI thread themselves.
    /// </summary>
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class PlaybackGroupEventsClient : Weltezo.Acw.AcwSessionDuplexClientBase<Weltezo.Acw.Titan.PlaybackGroups.Events.IPlaybackGroupEvents>, Weltezo.Acw.Titan.PlaybackGroups.Events.IPlaybackGroupEvents, INotifyPlaybackGroupEventsEvents, Weltezo.Acw.Titan.PlaybackGroups.Events.INotifyPlaybackGroupEvents {
        
        /// <summary>
        /// Stores the binding and endpoint in base-class properties; the parameterless constructor
        /// below sets neither.
        /// </summary>
        public PlaybackGroupEventsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        public PlaybackGroupEventsClient() {
        }
        
        /// <summary>
        /// Each get and each set is a round trip through the channel; nothing is cached here.
        /// </summary>
        public virtual int EventFrequency {
            get {
                return base.Channel.EventFrequency;
            }
            set {
                base.Channel.EventFrequency = value;
            }
        }
        
        public virtual System.Collections.Generic.List<Weltezo.Acw.Events.AcwEventDefinition<Weltezo.Acw.Titan.PlaybackGroups.Events.PlaybackGroupEvents>> AvailableEvents {
            get {
                return base.Channel.AvailableEvents;
            }
        }
        
        public event System.EventHandler<PlaybackGroupChangedEventArgs> PlaybackGroupChanged;
        
        /// <summary>
        /// clientId and masterClient are passed through untouched; this client keeps no local
        /// record of which events are subscribed.
        /// </summary>
        public virtual void Subscribe(Weltezo.Acw.Titan.PlaybackGroups.Events.PlaybackGroupEvents eventId, Weltezo.Acw.Events.IAcwEventFilter filter, string clientId, bool masterClient) {
            base.Channel.Subscribe(eventId, filter, clientId, masterClient);
        }
        
        public virtual void UnSubscribe(Weltezo.Acw.Titan.PlaybackGroups.Events.PlaybackGroupEvents eventId, string clientId) {
            base.Channel.UnSubscribe(eventId, clientId);
        }
        
        public virtual void UnSubscribeAll(string clientId) {
            base.Channel.UnSubscribeAll(clientId);
        }
        
        /// <summary>
        /// Explicit interface implementation, so it can be reached only through
        /// INotifyPlaybackGroupEvents and not through the class's public members.
        /// </summary>
        void Weltezo.Acw.Titan.PlaybackGroups.Events.INotifyPlaybackGroupEvents.OnPlaybackGroupChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.PlaybackGroups.Events.PlaybackGroupChangedData> playbackGroupStates) {
            try {
                // The args object is allocated only when at least one handler is attached; with
                // none, the notification is discarded.
                if ((this.PlaybackGroupChanged != null)) {
                    PlaybackGroupChangedEventArgs e = new PlaybackGroupChangedEventArgs();
                    e.PlaybackGroupStates = playbackGroupStates;
                    this.PlaybackGroupChanged(this, e);
                }
            }
            catch (System.Exception ex) {
                // An exception thrown by any handler is caught here and handed to the base class's
                // RaiseUnhandledException, so it does not propagate back out of the callback.
                this.RaiseUnhandledException(ex);
            }
        }
        
        public virtual void OnEvent(Weltezo.Acw.Titan.PlaybackGroups.Events.PlaybackGroupEvents id, Weltezo.Acw.Events.AcwEventData eventData) {
        }
    }
}
