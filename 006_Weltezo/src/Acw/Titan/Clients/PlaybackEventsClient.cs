/*
 * Relays playback notifications from a host to local .NET events, and forwards subscription calls
 * to it, over a duplex session. Subscribe, UnSubscribe, UnSubscribeAll and the EventFrequency and
 * AvailableEvents properties pass straight through base.Channel and keep no state here. In the
 * other direction, each explicit INotifyPlaybackEvents method receives a data collection, wraps it
 * in its own EventArgs type and raises the matching event. Exceptions thrown while raising an
 * event are caught and handed to RaiseUnhandledException rather than leaving the callback.
 */
namespace Weltezo.Acw.Titan.Clients {
    using Weltezo.Acw.Titan.Clients;
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Collections.Generic;
    using Weltezo.Acw.Events;
    using Weltezo.Acw.Titan.Playbacks.Events;
    
    
    /// <summary>
    /// With ConcurrencyMode.Multiple and UseSynchronizationContext set to false, callbacks can run
    /// at the same time on different threads and are not posted to a UI synchronization context, so
    /// event handlers must do their own thread marshalling and locking.
    /// </summary>
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class PlaybackEventsClient : Weltezo.Acw.AcwSessionDuplexClientBase<Weltezo.Acw.Titan.Playbacks.Events.IPlaybackEvents>, Weltezo.Acw.Titan.Playbacks.Events.IPlaybackEvents, INotifyPlaybackEventsEvents, Weltezo.Acw.Titan.Playbacks.Events.INotifyPlaybackEvents {
        
        /// <summary>
        /// Only stores the binding and endpoint on the base class; the channel behind base.Channel
        /// is not touched here.
        /// </summary>
        public PlaybackEventsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        /// <summary>
        /// Leaves ChannelBinding and Endpoint at whatever values the base class supplies.
        /// </summary>
        public PlaybackEventsClient() {
        }
        
        /// <summary>
        /// Both accessors go straight through base.Channel, so every read or write reaches the
        /// channel and no copy is held in this class.
        /// </summary>
        public virtual int EventFrequency {
            get {
                return base.Channel.EventFrequency;
            }
            set {
                base.Channel.EventFrequency = value;
            }
        }
        
        /// <summary>
        /// Returned as base.Channel gives it, with no filtering or caching here.
        /// </summary>
        public virtual System.Collections.Generic.List<Weltezo.Acw.Events.AcwEventDefinition<Weltezo.Acw.Titan.Playbacks.Events.PlaybackEvents>> AvailableEvents {
            get {
                return base.Channel.AvailableEvents;
            }
        }
        
        /// <summary>
        /// Each event below is raised only from its matching INotifyPlaybackEvents method further
        /// down, and may fire on any thread and concurrently with the others.
        /// </summary>
        public event System.EventHandler<LiveStateChangedEventArgs> LiveStateChanged;
        
        public event System.EventHandler<PlaybackChangedEventArgs> PlaybackChanged;
        
        public event System.EventHandler<PlaybackCueChangedEventArgs> PlaybackCueChanged;
        
        /// <summary>
        /// Carries the same PlaybackCueEventData type as PlaybackCueChanged and
        /// PlaybackPaletteUpdated; which event fires tells the callbacks apart, not the data type.
        /// </summary>
        public event System.EventHandler<PlaybackCuePropertyChangedEventArgs> PlaybackCuePropertyChanged;
        
        public event System.EventHandler<PlaybackCueFixtureChangedEventArgs> PlaybackCueFixtureChanged;
        
        public event System.EventHandler<PlaybackCueFixtureOrderChangedEventArgs> PlaybackCueFixtureOrderChanged;
        
        public event System.EventHandler<FirePlaybackCueMacrosEventArgs> FirePlaybackCueMacros;
        
        public event System.EventHandler<PlaybackPaletteUpdatedEventArgs> PlaybackPaletteUpdated;
        
        public event System.EventHandler<MoveInDarkFiredEventArgs> MoveInDarkFired;
        
        /// <summary>
        /// A pure pass-through; the filter and masterClient flag are not checked or stored here.
        /// </summary>
        public virtual void Subscribe(Weltezo.Acw.Titan.Playbacks.Events.PlaybackEvents eventId, Weltezo.Acw.Events.IAcwEventFilter filter, string clientId, bool masterClient) {
            base.Channel.Subscribe(eventId, filter, clientId, masterClient);
        }
        
        public virtual void UnSubscribe(Weltezo.Acw.Titan.Playbacks.Events.PlaybackEvents eventId, string clientId) {
            base.Channel.UnSubscribe(eventId, clientId);
        }
        
        /// <summary>
        /// Takes only the client id, so it covers every event id at once rather than one
        /// PlaybackEvents value.
        /// </summary>
        public virtual void UnSubscribeAll(string clientId) {
            base.Channel.UnSubscribeAll(clientId);
        }
        
        /// <summary>
        /// When no handler is attached, the incoming collection is dropped and no EventArgs is
        /// built. Otherwise the same collection instance is put on the args, not a copy.
        /// </summary>
        void Weltezo.Acw.Titan.Playbacks.Events.INotifyPlaybackEvents.OnLiveStateChanged(Weltezo.Acw.Events.AcwEventDataCollection<LivePlaybackInformation> livePlaybackInfo) {
            try {
                if ((this.LiveStateChanged != null)) {
                    LiveStateChangedEventArgs e = new LiveStateChangedEventArgs();
                    e.LivePlaybackInfo = livePlaybackInfo;
                    // Invoking a multicast event calls handlers in the order they were attached.
                    // For example, with two handlers and one live playback entry, both receive the
                    // same args object; if the first throws, the second is not called and the
                    // exception goes to the catch below.
                    this.LiveStateChanged(this, e);
                }
            }
            catch (System.Exception ex) {
                // Routing the exception here keeps a faulty subscriber from throwing back out of
                // the callback method.
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// Same null check, wrap and raise pattern as OnLiveStateChanged, with the collection
        /// placed on PlaybackInfo.
        /// </summary>
        void Weltezo.Acw.Titan.Playbacks.Events.INotifyPlaybackEvents.OnPlaybackChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Playbacks.Events.PlaybackEventData> playbackInfo) {
            try {
                if ((this.PlaybackChanged != null)) {
                    PlaybackChangedEventArgs e = new PlaybackChangedEventArgs();
                    e.PlaybackInfo = playbackInfo;
                    this.PlaybackChanged(this, e);
                }
            }
            catch (System.Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// Receives per-cue data and raises PlaybackCueChanged; OnPlaybackCuePropertyChanged below
        /// receives the same data type but raises a separate event.
        /// </summary>
        void Weltezo.Acw.Titan.Playbacks.Events.INotifyPlaybackEvents.OnPlaybackCueChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Playbacks.Events.PlaybackCueEventData> playbackInfo) {
            try {
                if ((this.PlaybackCueChanged != null)) {
                    PlaybackCueChangedEventArgs e = new PlaybackCueChangedEventArgs();
                    e.PlaybackInfo = playbackInfo;
                    this.PlaybackCueChanged(this, e);
                }
            }
            catch (System.Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// Fills the same PlaybackInfo property name as OnPlaybackCueChanged, so a handler shared
        /// between both events can read the data the same way.
        /// </summary>
        void Weltezo.Acw.Titan.Playbacks.Events.INotifyPlaybackEvents.OnPlaybackCuePropertyChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Playbacks.Events.PlaybackCueEventData> playbackInfo) {
            try {
                if ((this.PlaybackCuePropertyChanged != null)) {
                    PlaybackCuePropertyChangedEventArgs e = new PlaybackCuePropertyChangedEventArgs();
                    e.PlaybackInfo = playbackInfo;
                    this.PlaybackCuePropertyChanged(this, e);
                }
            }
            catch (System.Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// Fixture data goes on PlaybackFixtureInfo; OnPlaybackCueFixtureOrderChanged below takes
        /// the same type and fills the same property name.
        /// </summary>
        void Weltezo.Acw.Titan.Playbacks.Events.INotifyPlaybackEvents.OnPlaybackCueFixtureChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Playbacks.Events.PlaybackCueFixtureEventData> playbackFixtureInfo) {
            try {
                if ((this.PlaybackCueFixtureChanged != null)) {
                    PlaybackCueFixtureChangedEventArgs e = new PlaybackCueFixtureChangedEventArgs();
                    e.PlaybackFixtureInfo = playbackFixtureInfo;
                    this.PlaybackCueFixtureChanged(this, e);
                }
            }
            catch (System.Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// Only the raised event differs from OnPlaybackCueFixtureChanged; the args carry the
        /// collection unchanged.
        /// </summary>
        void Weltezo.Acw.Titan.Playbacks.Events.INotifyPlaybackEvents.OnPlaybackCueFixtureOrderChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Playbacks.Events.PlaybackCueFixtureEventData> playbackFixtureInfo) {
            try {
                if ((this.PlaybackCueFixtureOrderChanged != null)) {
                    PlaybackCueFixtureOrderChangedEventArgs e = new PlaybackCueFixtureOrderChangedEventArgs();
                    e.PlaybackFixtureInfo = playbackFixtureInfo;
                    this.PlaybackCueFixtureOrderChanged(this, e);
                }
            }
            catch (System.Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// The macro link collection is passed through on MacroLinks.
        /// </summary>
        void Weltezo.Acw.Titan.Playbacks.Events.INotifyPlaybackEvents.OnFirePlaybackCueMacros(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Playbacks.Events.PlaybackCueMacroLinkEventData> macroLinks) {
            try {
                if ((this.FirePlaybackCueMacros != null)) {
                    FirePlaybackCueMacrosEventArgs e = new FirePlaybackCueMacrosEventArgs();
                    e.MacroLinks = macroLinks;
                    this.FirePlaybackCueMacros(this, e);
                }
            }
            catch (System.Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// Unlike the other cue callbacks, the data is placed on PlaybackCueInfo rather than
        /// PlaybackInfo.
        /// </summary>
        void Weltezo.Acw.Titan.Playbacks.Events.INotifyPlaybackEvents.OnPlaybackPaletteUpdated(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Playbacks.Events.PlaybackCueEventData> playbackCueInfo) {
            try {
                if ((this.PlaybackPaletteUpdated != null)) {
                    PlaybackPaletteUpdatedEventArgs e = new PlaybackPaletteUpdatedEventArgs();
                    e.PlaybackCueInfo = playbackCueInfo;
                    this.PlaybackPaletteUpdated(this, e);
                }
            }
            catch (System.Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// Takes LivePlayBackCueInformation, a different type from the LivePlaybackInformation used
        /// by OnLiveStateChanged, and exposes it as MoveInDarkInfo.
        /// </summary>
        void Weltezo.Acw.Titan.Playbacks.Events.INotifyPlaybackEvents.OnMoveInDarkFired(Weltezo.Acw.Events.AcwEventDataCollection<LivePlayBackCueInformation> moveInDarkInfo) {
            try {
                if ((this.MoveInDarkFired != null)) {
                    MoveInDarkFiredEventArgs e = new MoveInDarkFiredEventArgs();
                    e.MoveInDarkInfo = moveInDarkInfo;
                    this.MoveInDarkFired(this, e);
                }
            }
            catch (System.Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// Has an empty body, so a call to it raises no event and changes no state in this class.
        /// </summary>
        public virtual void OnEvent(Weltezo.Acw.Titan.Playbacks.Events.PlaybackEvents id, Weltezo.Acw.Events.AcwEventData eventData) {
        }
    }
}
