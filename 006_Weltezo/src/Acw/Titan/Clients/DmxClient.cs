namespace Weltezo.Acw.Titan.Clients
{
    using Weltezo.Acw.Events;
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Collections.Generic;

    /// <summary>
    /// Carries the batch of changed DMX lines from one OnLineChanged callback.
    /// </summary>
    public class LineChangedEventArgs : System.EventArgs
    {
        
        private AcwEventDataCollection<AcwDmxLineData> lines;
        public virtual AcwEventDataCollection<AcwDmxLineData> Lines
        {
            get
            {
                return this.lines;
            }
            set
            {
                this.lines = value;
            }
        }
    }
    
    /// <summary>
    /// Duplex proxy for live DMX line events. Callbacks run concurrently on WCF threads.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class DmxEventsClient : Weltezo.Acw.AcwSessionDuplexClientBase<IDmxEvents>, IDmxEvents, Weltezo.Acw.Events.IAcwEvents<DmxEvents, Weltezo.Acw.Events.IAcwEventFilter>, INotifyDmxEventsEvents, INotifyDmxEvents, Weltezo.Acw.Events.IAcwEventNotify<DmxEvents>
    {
        /// <summary>
        /// Binding and endpoint must be set before Channel is first used.
        /// </summary>
        public DmxEventsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            ChannelBinding = binding;
            Endpoint = endpoint;
        }
        
        public DmxEventsClient()
        {
        }
        
        /// <summary>
		/// The default value of the event frequency in milliseconds if the client does not
		/// request this.
		/// </summary>
		public virtual int EventFrequency
        {
            // The value is read from and written to the service through the IAcwEvents cast of
            // Channel.
            get
            {
                return ((Weltezo.Acw.Events.IAcwEvents<DmxEvents, Weltezo.Acw.Events.IAcwEventFilter>)(Channel)).EventFrequency;
            }
            set
            {
                ((Weltezo.Acw.Events.IAcwEvents<DmxEvents, Weltezo.Acw.Events.IAcwEventFilter>)(Channel)).EventFrequency = value;
            }
        }
        
        /// <summary>
		/// A list of available Titan Dfe events, although internal not all are used, but are avilable
		/// to be brought out via the eventing model.
		/// </summary>
		public virtual System.Collections.Generic.List<AcwEventDefinition<DmxEvents>> AvailableEvents
        {
            get
            {
                return ((Weltezo.Acw.Events.IAcwEvents<DmxEvents, Weltezo.Acw.Events.IAcwEventFilter>)(Channel)).AvailableEvents;
            }
        }

        /// <summary>
        /// Raised only from OnLineChanged. OnEvent below does not raise it.
        /// </summary>
        public event System.EventHandler<LineChangedEventArgs> LineChanged;

        /// <summary>
		/// Subscribes to an event, if it exists. 
		/// Uses callback if the client readClientAcwSession is setup, or a dynamic readClientAcwSession.
		/// </summary>
		/// <param name="eventId">The event id required</param>
		/// <param name="filter">A filter to aplly to the event in order to fine tune the results</param>
		/// <param name="clientId">The id of the client, will be echoed back via the events when fired, so use this as a identifier if you have more than one client</param>
		/// <param name="masterClient">True if the client must have the same id across clean disconnects.</param>
		public virtual void Subscribe(DmxEvents eventId, Weltezo.Acw.Events.IAcwEventFilter filter, string clientId, bool masterClient)
        {
            ((Weltezo.Acw.Events.IAcwEvents<DmxEvents, Weltezo.Acw.Events.IAcwEventFilter>)(Channel)).Subscribe(eventId, filter, clientId, masterClient);
        }
        
        /// <summary>
		/// UnSubscribes to an event
		/// </summary>
		/// <param name="eventId">The identity value of the event</param>
		/// <param name="clientId"></param>
		public virtual void UnSubscribe(DmxEvents eventId, string clientId)
        {
            ((Weltezo.Acw.Events.IAcwEvents<DmxEvents, Weltezo.Acw.Events.IAcwEventFilter>)(Channel)).UnSubscribe(eventId, clientId);
        }
        
        /// <summary>
		/// Unsubscribes to all events.
		/// </summary>
		/// <param name="clientId"></param>
		public virtual void UnSubscribeAll(string clientId)
        {
            ((Weltezo.Acw.Events.IAcwEvents<DmxEvents, Weltezo.Acw.Events.IAcwEventFilter>)(Channel)).UnSubscribeAll(clientId);
        }
        /// <summary>
        /// Service callback for line changes. Handler exceptions are reported through
        /// RaiseUnhandledException and are not sent back to the service.
        /// </summary>
        void INotifyDmxEvents.OnLineChanged(Weltezo.Acw.Events.AcwEventDataCollection<AcwDmxLineData> lines)
        {
            try
            {
                // An unsubscribe racing with this check can throw NullReferenceException, which
                // the catch handles.
                if ((this.LineChanged != null))
                {
                    LineChangedEventArgs e = new LineChangedEventArgs();
                    e.Lines = lines;
                    this.LineChanged(this, e);
                }
            }
            catch (Exception Ex)
            {
                this.RaiseUnhandledException(Ex);
            }
        }
        /// <summary>
        /// Generic events from IAcwEventNotify are accepted and ignored. Only line changes are
        /// surfaced as events.
        /// </summary>
        public virtual void OnEvent(DmxEvents id, Weltezo.Acw.Events.AcwEventData eventData)
        {
        }
    }
}
