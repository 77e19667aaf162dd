using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using System.Diagnostics;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.PixelMapper;


namespace Weltezo.Acw.Titan.Clients
{
	/// <summary>
	/// Event args for a PixelMapper LiveStateChanged event..
	/// </summary>
	public class PixelMapperLiveStateChangedEventArgs : EventArgs
	{
		public virtual AcwEventDataCollection<PixelMapLifecycleEventData> EffectInfo { get; set; }
	}

	/// <summary>
	/// Event args for a PixelMapper StructureChanged event..
	/// </summary>
	public class PixelMapperStructureChangedEventArgs : EventArgs
	{
		public virtual AcwEventDataCollection<PixelMapEventData> EffectInfo { get; set; }
	}

	/// <summary>
	/// An Events Client for PixelMapperEvents.IPixelMapperEvents.
	/// </summary>
	[DebuggerStepThrough]
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class PixelMapperEventsClient : AcwSessionDuplexClientBase<
		IPixelMapperEvents
	>, IPixelMapperEvents, INotifyPixelMapperEventsEvents, INotifyPixelMapperEvents
	{
		/// <summary>
		/// Constructs a new Events Client.
		/// </summary>
		public PixelMapperEventsClient( Binding binding, EndpointAddress endpoint )
		{
			// Stored only; the duplex channel and its callback endpoint are created later by the
			// base class.
			ChannelBinding = binding;
			Endpoint = endpoint;
		}

		/// <summary>
		/// Constructs a new Events Client.
		/// </summary>
		public PixelMapperEventsClient() : base()
		{
		}

		/// <summary>
		/// Gets or sets the event frequency.
		/// </summary>
		public virtual int EventFrequency
		{
			// Read and written through the host each time, so the value reflects the host's
			// setting, not a local copy.
			get { return Channel.EventFrequency; }
			set { Channel.EventFrequency = value; }
		}

		/// <summary>
		/// Gets the available events from the host object.
		/// </summary>
		public virtual List<AcwEventDefinition<PixelMapperEvents>> AvailableEvents
		{
			get { return Channel.AvailableEvents; }
		}

		/// <summary>
		/// Occurs when an event is raised by the host object.
		/// </summary>
		public event EventHandler<PixelMapperLiveStateChangedEventArgs> PixelMapperLiveStateChanged;
		/// <summary>
		/// Occurs when an event is raised by the host object.
		/// </summary>
		public event EventHandler<PixelMapperStructureChangedEventArgs> PixelMapperStructureChanged;

		/// <summary>
		/// Subscribes to events of the specified type.
		/// </summary>
		public virtual void Subscribe( PixelMapperEvents eventId, IAcwEventFilter filter, string clientId, bool masterClient )
		{
			// Notifications arrive on this object's explicit INotifyPixelMapperEvents methods,
			// which then raise the public events.
			Channel.Subscribe( eventId, filter, clientId, masterClient );
		}

		/// <summary>
		/// Unsubscribes from events of the specified type.
		/// </summary>
		public virtual void UnSubscribe( PixelMapperEvents eventId, string clientId )
		{
			Channel.UnSubscribe( eventId, clientId );
		}

		/// <summary>
		/// Unsubscribes all events.
		/// </summary>
		public virtual void UnSubscribeAll( string clientId )
		{
			// Removes every subscription held under this clientId in one call.
			Channel.UnSubscribeAll( clientId );
		}

		/// <summary>
		/// Called when an event is raised by the host object.
		/// </summary>
		void INotifyPixelMapperEvents.OnPixelMapperLiveStateChanged( AcwEventDataCollection<PixelMapLifecycleEventData> effectInfo )
		{
			try
			{
				// The local copy protects against a listener unsubscribing on another thread,
				// since callbacks may run concurrently.
				var handler = PixelMapperLiveStateChanged;
				if( handler != null )
				{
					var e = new PixelMapperLiveStateChangedEventArgs();
					e.EffectInfo = effectInfo;
					handler( this, e );
				}
			}
			catch( Exception ex )
			{
				// Listener exceptions are caught here so one faulty handler cannot break the
				// callback channel.
				RaiseUnhandledException( ex );
			}
		}
		/// <summary>
		/// Called when an event is raised by the host object.
		/// </summary>
		void INotifyPixelMapperEvents.OnPixelMapperStructureChanged( AcwEventDataCollection<PixelMapEventData> effectInfo )
		{
			try
			{
				// Structure changes use the same copy-then-invoke pattern; with no listener the
				// notification is dropped.
				var handler = PixelMapperStructureChanged;
				if( handler != null )
				{
					var e = new PixelMapperStructureChangedEventArgs();
					e.EffectInfo = effectInfo;
					handler( this, e );
				}
			}
			catch( Exception ex )
			{
				RaiseUnhandledException( ex );
			}
		}

		/// <summary>
		/// Called when an event is raised by the host object.
		/// </summary>
		public virtual void OnEvent( PixelMapperEvents id, AcwEventData eventData )
		{
		}
	}
}
