using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.PioneerDJ.Events;


namespace Weltezo.Acw.Titan.Clients
{
	/// <summary>
	/// An Events Client for PioneerDJEvents.IPioneerDJEvents.
	/// </summary>
	[DebuggerStepThrough]
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class PioneerDJEventsClient : AcwSessionDuplexClientBase<
		IPioneerDJEvents
	>, IPioneerDJEvents, INotifyPioneerDJEventsEvents, INotifyPioneerDJEvents
	{
		/// <summary>
		/// Constructs a new Events Client.
		/// </summary>
		public PioneerDJEventsClient( Binding binding, EndpointAddress endpoint )
		{
			// The binding and endpoint are only stored here; the channel is opened later by the
			// base class when Channel is first used.
			ChannelBinding = binding;
			Endpoint = endpoint;
		}

		/// <summary>
		/// Constructs a new Events Client.
		/// </summary>
		public PioneerDJEventsClient() : base()
		{
		}

		/// <summary>
		/// Gets or sets the event frequency.
		/// </summary>
		public virtual int EventFrequency
		{
			// Each get and set is a remote call to the host, so a dropped session fails here
			// rather than returning a cached value.
			get { return Channel.EventFrequency; }
			set { Channel.EventFrequency = value; }
		}

		/// <summary>
		/// Gets the available events from the host object.
		/// </summary>
		public virtual List<AcwEventDefinition<PioneerDJEvents>> AvailableEvents
		{
			get { return Channel.AvailableEvents; }
		}

		/// <summary>
		/// Occurs when an event is raised by the host object.
		/// </summary>
		public event EventHandler<PlayerDataChangedEventArgs> PlayerDataChanged;
		/// <summary>
		/// Occurs when an event is raised by the host object.
		/// </summary>
		public event EventHandler<PlayHeadChangedEventArgs> PlayHeadChanged;
		/// <summary>
		/// Occurs when an event is raised by the host object.
		/// </summary>
		public event EventHandler<StatusChangedEventArgs> StatusChanged;

		/// <summary>
		/// Subscribes to events of the specified type.
		/// </summary>
		public virtual void Subscribe( PioneerDJEvents eventId, IAcwEventFilter filter, string clientId, bool masterClient )
		{
			// The clientId given here must match the one later passed to UnSubscribe or
			// UnSubscribeAll for the host to drop the subscription.
			Channel.Subscribe( eventId, filter, clientId, masterClient );
		}

		/// <summary>
		/// Unsubscribes from events of the specified type.
		/// </summary>
		public virtual void UnSubscribe( PioneerDJEvents eventId, string clientId )
		{
			Channel.UnSubscribe( eventId, clientId );
		}

		/// <summary>
		/// Unsubscribes all events.
		/// </summary>
		public virtual void UnSubscribeAll( string clientId )
		{
			Channel.UnSubscribeAll( clientId );
		}

		/// <summary>
		/// Called when an event is raised by the host object.
		/// </summary>
		void INotifyPioneerDJEvents.OnPlayerDataChanged( AcwEventDataCollection<PioneerDJPlayerData> playerData )
		{
			try
			{
				// Copying the delegate first means a listener removed on another thread between
				// the null check and the call cannot cause a null invoke; callbacks may overlap
				// because concurrency is Multiple.
				var handler = PlayerDataChanged;
				if( handler != null )
				{
					// A new args object is built per notification, so listeners never share state
					// between calls; the collection is passed on as received.
					var e = new PlayerDataChangedEventArgs();
					e.PlayerData = playerData;
					handler( this, e );
				}
			}
			catch( Exception ex )
			{
				// A failing listener is reported through the base class instead of being thrown
				// back into the callback dispatcher.
				RaiseUnhandledException( ex );
			}
		}
		/// <summary>
		/// Called when an event is raised by the host object.
		/// </summary>
		void INotifyPioneerDJEvents.OnPlayHeadChanged( AcwEventDataCollection<PioneerDJPlayHeadData> playHeadData )
		{
			try
			{
				// Callbacks run on WCF threads with no synchronization context, so listeners that
				// touch UI must marshal the call themselves.
				var handler = PlayHeadChanged;
				if( handler != null )
				{
					var e = new PlayHeadChangedEventArgs();
					e.PlayHeadData = playHeadData;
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
		void INotifyPioneerDJEvents.OnStatusChanged( AcwEventDataCollection<PioneerDJStatusData> statusData )
		{
			try
			{
				// Status notifications follow the same pattern: they are dropped when no listener
				// is attached.
				var handler = StatusChanged;
				if( handler != null )
				{
					var e = new StatusChangedEventArgs();
					e.StatusData = statusData;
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
		public virtual void OnEvent( PioneerDJEvents id, AcwEventData eventData )
		{
		}
	}
}
