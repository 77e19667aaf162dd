/*
 * Wraps a duplex channel to the timecode events service. Subscription calls and the EventFrequency
 * and AvailableEvents properties go straight to the channel. The service calls back into the
 * explicit OnTimecodeTimerChanged, which turns each callback into a TimecodeTimerChanged event.
 * Under the callback behaviour settings, callbacks may arrive on several threads at once and are
 * not marshalled to a synchronization context, so handlers must do their own locking and thread
 * switching.
 */
#pragma warning disable 1591

namespace Weltezo.Acw.Titan.Clients
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class TimecodeEventsClient : Weltezo.Acw.AcwSessionDuplexClientBase<Weltezo.Acw.Titan.Timecode.Events.ITimecodeEvents>, Weltezo.Acw.Titan.Timecode.Events.ITimecodeEvents, Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Titan.Timecode.Events.TimecodeEvents, Weltezo.Acw.Events.IAcwEventFilter>, INotifyTimecodeEventsEvents, Weltezo.Acw.Titan.Timecode.Events.INotifyTimecodeEvents, Weltezo.Acw.Events.IAcwEventNotify<Weltezo.Acw.Titan.Timecode.Events.TimecodeEvents>
    {
        
        public TimecodeEventsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            // The binding and endpoint are set on the base before the channel is used; the
            // parameterless constructor leaves both as the base constructor sets them.
            base.ChannelBinding = binding;
            base.Endpoint = endpoint;
        }
        
        public TimecodeEventsClient() : 
                base()
        {
        }
        
        public virtual int EventFrequency {
            get {
                // Not cached: every get and set is a call over the channel.
                return base.Channel.EventFrequency;
            }
            set {
                base.Channel.EventFrequency = value;
            }
        }
        
        public virtual System.Collections.Generic.List<Weltezo.Acw.Events.AcwEventDefinition<Weltezo.Acw.Titan.Timecode.Events.TimecodeEvents>> AvailableEvents {
            get {
                return base.Channel.AvailableEvents;
            }
        }
        
        public event System.EventHandler<TimecodeTimerChangedEventArgs> TimecodeTimerChanged;

        public virtual void Subscribe(Weltezo.Acw.Titan.Timecode.Events.TimecodeEvents eventId, Weltezo.Acw.Events.IAcwEventFilter filter, string clientId, bool masterClient)
        {
            base.Channel.Subscribe(eventId, filter, clientId, masterClient);
        }
        
        public virtual void UnSubscribe(Weltezo.Acw.Titan.Timecode.Events.TimecodeEvents eventId, string clientId)
        {
            base.Channel.UnSubscribe(eventId, clientId);
        }
        
        public virtual void UnSubscribeAll(string clientId)
        {
            base.Channel.UnSubscribeAll(clientId);
        }
        
        void Weltezo.Acw.Titan.Timecode.Events.INotifyTimecodeEvents.OnTimecodeTimerChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Timecode.Events.TimecodeTimerChangedData> timecodeTimerStates)
        {
            try
            {
                // Args are built only when someone is subscribed; with no handlers the callback
                // data is dropped.
                if (this.TimecodeTimerChanged != null)
                {
                    var e = new TimecodeTimerChangedEventArgs();
                    e.TimecodeTimerStates = timecodeTimerStates;
                    this.TimecodeTimerChanged(this, e);
                }
            }
            catch (System.Exception ex)
            {
                // An exception from a handler is caught here and passed to
                // RaiseUnhandledException, so it does not leave the callback method.
                this.RaiseUnhandledException(ex);
            }
        }
        
        public virtual void OnEvent(Weltezo.Acw.Titan.Timecode.Events.TimecodeEvents id, Weltezo.Acw.Events.AcwEventData eventData)
        {
        }
    }
}

#pragma warning restore 1591
