using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Media;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// This event is raised when a media upload progress is updated.
    /// </summary>
    public class MediaUploadUpdateEventArgs : System.EventArgs
    {
        
        /// <summary>
        /// Holds the uploads reference as given, with no copy.
        /// </summary>
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Media.MediaUploadData> uploads;
        
        /// <summary>
        /// Null until the callback sets it. Each callback sets it before raising its event.
        /// </summary>
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Media.MediaUploadData> Uploads
        {
            get
            {
                return this.uploads;
            }
            set
            {
                this.uploads = value;
            }
        }
    }

    /// <summary>
    /// This event is raised when a media upload is complete.
    /// </summary>
    public class MediaUploadCompleteEventArgs : System.EventArgs
    {
        
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Media.MediaUploadData> uploads;
        
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Media.MediaUploadData> Uploads
        {
            get
            {
                return this.uploads;
            }
            set
            {
                this.uploads = value;
            }
        }
    }

    /// <summary>
    /// This events is raised when a media upload cancelled event is sent.
    /// </summary>
    public class MediaUploadCancelledEventArgs : System.EventArgs
    {
        
        /// <summary>
        /// Cancelled uploads are reported with the same MediaUploadData type as progress updates.
        /// </summary>
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Media.MediaUploadData> uploads;
        
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Media.MediaUploadData> Uploads
        {
            get
            {
                return this.uploads;
            }
            set
            {
                this.uploads = value;
            }
        }
    }

    /// <summary>
    /// This events is raised when a Titan Surface information has changed.
    /// </summary>
    public class TitanSurfaceChangedEventArgs : System.EventArgs
    {
        
        /// <summary>
        /// Takes TitanSurfaceEventData, not upload data, although the event comes from the media
        /// service.
        /// </summary>
        private Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Ai.TitanSurfaceEventData> data;
        
        public virtual Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Ai.TitanSurfaceEventData> Data
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value;
            }
        }
    }

    /// <summary>
    /// Events for changes in Media.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class MediaEventsClient : Weltezo.Acw.AcwSessionDuplexClientBase<Weltezo.Acw.Ai.Events.IMediaEvents>, Weltezo.Acw.Ai.Events.IMediaEvents, Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Ai.Events.MediaEvents,Weltezo.Acw.Events.IAcwEventFilter>, INotifyMediaEventsEvents, Weltezo.Acw.Ai.Events.INotifyMediaEvents, Weltezo.Acw.Events.IAcwEventNotify<Weltezo.Acw.Ai.Events.MediaEvents>
    {
        /// <summary>
        /// Initializes a new instance of the MediaEventsClient class.
        /// </summary>
        /// <param name="binding">
        /// The binding.
        /// </param>
        /// <param name="endpoint">
        /// The endpoint.
        /// </param>
        public MediaEventsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            // Store the endpoint settings. The duplex base class builds the channel and routes
            // callbacks here.
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }

        /// <summary>
        /// Leaves the binding and endpoint unset until they are supplied elsewhere.
        /// </summary>
        public MediaEventsClient()
        {
        }

        /// <summary>
        /// Gets or sets the time intreval between events.
        /// </summary>
        /// <value>
        /// The event frequency.
        /// </value>
        public virtual int EventFrequency
        {
            get
            {
                // Goes to the service on each access. Nothing is cached in this client.
                return ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Ai.Events.MediaEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).EventFrequency;
            }
            set
            {
                ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Ai.Events.MediaEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).EventFrequency = value;
            }
        }
        

        /// <summary>
        /// Gets the available events.
        /// </summary>
        /// <value>
        /// The available events.
        /// </value>
        public virtual System.Collections.Generic.List<AcwEventDefinition<Weltezo.Acw.Ai.Events.MediaEvents>> AvailableEvents
        {
            get
            {
                return ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Ai.Events.MediaEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).AvailableEvents;
            }
        }
        
        /// <summary>
        /// This event is raised when a media upload progress is updated.
        /// </summary>
        public event System.EventHandler<MediaUploadUpdateEventArgs> MediaUploadUpdate;
        
        /// <summary>
        /// This event is raised when a media upload is complete.
        /// </summary>
        public event System.EventHandler<MediaUploadCompleteEventArgs> MediaUploadComplete;
        
        /// <summary>
        /// This events is raised when a media upload cancelled event is sent.
        /// </summary>
        public event System.EventHandler<MediaUploadCancelledEventArgs> MediaUploadCancelled;
        
        /// <summary>
        /// This events is raised when a Titan Surface information has changed.
        /// </summary>
        public event System.EventHandler<TitanSurfaceChangedEventArgs> TitanSurfaceChanged;
        
        /// <summary>
        /// Events arrive only after a subscription. Unsubscribe later with the same clientId.
        /// </summary>
        public virtual void Subscribe(Weltezo.Acw.Ai.Events.MediaEvents eventId, Weltezo.Acw.Events.IAcwEventFilter filter, string clientId, bool masterClient)
        {
            ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Ai.Events.MediaEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).Subscribe(eventId, filter, clientId, masterClient);
        }
        
        public virtual void UnSubscribe(Weltezo.Acw.Ai.Events.MediaEvents eventId, string clientId)
        {
            ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Ai.Events.MediaEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).UnSubscribe(eventId, clientId);
        }
        
        public virtual void UnSubscribeAll(string clientId)
        {
            ((Weltezo.Acw.Events.IAcwEvents<Weltezo.Acw.Ai.Events.MediaEvents, Weltezo.Acw.Events.IAcwEventFilter>)(this.Channel)).UnSubscribeAll(clientId);
        }
        
        /// <summary>
        /// This event is raised when a media upload progress is updated.
        /// </summary>
        void Weltezo.Acw.Ai.Events.INotifyMediaEvents.OnMediaUploadUpdate(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Media.MediaUploadData> uploads)
        {
            // Callbacks can run at the same time on different threads, because ConcurrencyMode is
            // Multiple.
            try
            {
                // With no handler attached, nothing is allocated and the update is dropped.
                if ((this.MediaUploadUpdate != null))
                {
                    Weltezo.Acw.Titan.Clients.MediaUploadUpdateEventArgs e = new Weltezo.Acw.Titan.Clients.MediaUploadUpdateEventArgs();
                    e.Uploads = uploads;
                    this.MediaUploadUpdate(this, e);
                }
            }
            catch (System.Exception ex)
            {
                // Handler exceptions go to RaiseUnhandledException, so the service callback itself
                // does not fail.
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// This event is raised when a media upload is complete.
        /// </summary>
        void Weltezo.Acw.Ai.Events.INotifyMediaEvents.OnMediaUploadComplete(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Media.MediaUploadData> uploads)
        {
            try
            {
                if ((this.MediaUploadComplete != null))
                {
                    Weltezo.Acw.Titan.Clients.MediaUploadCompleteEventArgs e = new Weltezo.Acw.Titan.Clients.MediaUploadCompleteEventArgs();
                    e.Uploads = uploads;
                    this.MediaUploadComplete(this, e);
                }
            }
            catch (System.Exception ex)
            {
                // A failure in one completion handler stops any later handlers in the chain.
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// This events is raised when a media upload cancelled event is sent.
        /// </summary>
        void Weltezo.Acw.Ai.Events.INotifyMediaEvents.OnMediaUploadCancelled(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Titan.Media.MediaUploadData> uploads)
        {
            try
            {
                if ((this.MediaUploadCancelled != null))
                {
                    Weltezo.Acw.Titan.Clients.MediaUploadCancelledEventArgs e = new Weltezo.Acw.Titan.Clients.MediaUploadCancelledEventArgs();
                    e.Uploads = uploads;
                    this.MediaUploadCancelled(this, e);
                }
            }
            catch (System.Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// This events is raised when a Titan Surface information has changed.
        /// </summary>
        void Weltezo.Acw.Ai.Events.INotifyMediaEvents.OnTitanSurfaceChanged(Weltezo.Acw.Events.AcwEventDataCollection<Weltezo.Acw.Ai.TitanSurfaceEventData> data)
        {
            try
            {
                if ((this.TitanSurfaceChanged != null))
                {
                    Weltezo.Acw.Titan.Clients.TitanSurfaceChangedEventArgs e = new Weltezo.Acw.Titan.Clients.TitanSurfaceChangedEventArgs();
                    e.Data = data;
                    // The data is passed through as received, with no filtering.
                    this.TitanSurfaceChanged(this, e);
                }
            }
            catch (System.Exception ex)
            {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// This events is raised when an event in IMediaEvents occurs.
        /// </summary>
        /// <param name="id">
        /// Id for the event.
        /// </param>
        /// <param name="eventData">
        /// Event data for the occured event
        /// </param>
        public virtual void OnEvent(Weltezo.Acw.Ai.Events.MediaEvents id, Weltezo.Acw.Events.AcwEventData eventData)
        {
        }
    }
}
