/*
 * A duplex client for fixture events. Outgoing calls (subscribe, unsubscribe, event frequency,
 * available events) go straight to the base class Channel, and the service's callbacks arrive
 * through the explicit INotifyFixtureEvents methods, which turn them into ordinary .NET events.
 * Each callback wraps its payload in the matching EventArgs type and raises the event only when
 * handlers are attached. Any exception thrown while doing so is caught and passed to
 * RaiseUnhandledException, so it never leaves the callback method. Callbacks can run concurrently
 * and off the caller's synchronization context.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Fixtures.Events;

namespace Weltezo.Acw.Titan.Clients
{
	[System.Diagnostics.DebuggerStepThrough()]
	[CallbackBehavior(UseSynchronizationContext=false, ConcurrencyMode=ConcurrencyMode.Multiple)]
	public class FixtureEventsClient : 
			AcwSessionDuplexClientBase<IFixtureEvents>, 
			IFixtureEvents, IAcwEvents<FixtureEvents, IAcwEventFilter>, INotifyFixtureEventsEvents,
			INotifyFixtureEvents, IAcwEventNotify<FixtureEvents>
	{
		
		/// <summary>
		/// The constructor only assigns the base class ChannelBinding and Endpoint properties.
		/// </summary>
		public FixtureEventsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
		{
			this.ChannelBinding = binding;
			this.Endpoint = endpoint;
		}
		
		/// <summary>
		/// ChannelBinding and Endpoint are left unassigned here.
		/// </summary>
		public FixtureEventsClient()
		{
		}
		
		/// <summary>
		/// There is no local field, so every get and set goes through Channel and the value is
		/// whatever the channel returns or accepts.
		/// </summary>
		public virtual int EventFrequency
		{
			get
			{
				return base.Channel.EventFrequency;
			}
			set
			{
				base.Channel.EventFrequency = value;
			}
		}
		
		/// <summary>
		/// Returns the list that Channel provides, unchanged.
		/// </summary>
		public virtual System.Collections.Generic.List<AcwEventDefinition<FixtureEvents>> AvailableEvents
		{
			get
			{
				return base.Channel.AvailableEvents;
			}
		}
		
		public event System.EventHandler<MacroStatusChangedEventArgs> MacroStatusChanged;
		public event System.EventHandler<ControlChangedEventArgs> ControlChanged;
		public event System.EventHandler<ControlTimesChangedEventArgs> ControlTimesChanged;
		public event System.EventHandler<ControlFunctionsChangedEventArgs> ControlFunctionsChanged;
		public event System.EventHandler<EditorStateChangedEventArgs> EditorStateChanged;
		public event System.EventHandler<FixtureChangedEventArgs> FixtureChanged;
		public event System.EventHandler<GroupChangedEventArgs> GroupChanged;
		public event System.EventHandler<SwatchChangedEventArgs> SwatchChanged;
		
		/// <summary>
		/// All four arguments, including masterClient, are forwarded unchanged. The clientId given
		/// here is the key that UnSubscribe and UnSubscribeAll use later.
		/// </summary>
		public virtual void Subscribe(FixtureEvents eventId, IAcwEventFilter filter, string clientId, bool masterClient)
		{
			base.Channel.Subscribe(eventId, filter, clientId, masterClient);
		}
		
		public virtual void UnSubscribe(FixtureEvents eventId, string clientId)
		{
			base.Channel.UnSubscribe(eventId, clientId);
		}
		
		/// <summary>
		/// Removes the subscriptions for the given clientId with a single call to Channel, instead
		/// of one UnSubscribe per event.
		/// </summary>
		public virtual void UnSubscribeAll(string clientId)
		{
			base.Channel.UnSubscribeAll(clientId);
		}
		
		void INotifyFixtureEvents.MacroStatusChanged(AcwEventDataCollection<FixtureMacroStatus> status)
		{
			try
			{
				// With no subscribers, no EventArgs object is built and the callback does nothing.
				if ((this.MacroStatusChanged != null))
				{
					MacroStatusChangedEventArgs e = new MacroStatusChangedEventArgs();
					e.Status = status;
					this.MacroStatusChanged(this, e);
				}
			}
			catch (Exception exception)
			{
				// If one handler throws, the handlers after it in the invocation list do not run
				// for this callback. The exception is passed here instead.
				this.RaiseUnhandledException(exception);
			}
		}
		
		void INotifyFixtureEvents.OnControlChanged(AcwEventDataCollection<FixtureControlData> fixtureControls)
		{
			try
			{
				if ((this.ControlChanged != null))
				{
					ControlChangedEventArgs e = new ControlChangedEventArgs();
					e.FixtureControls = fixtureControls;
					this.ControlChanged(this, e);
				}
			}
			catch (Exception exception)
			{
				this.RaiseUnhandledException(exception);
			}
		}
		
		void INotifyFixtureEvents.OnControlTimesChanged(AcwEventDataCollection<FixtureControlTimes> fixtureControls)
		{
			try
			{
				if ((this.ControlTimesChanged != null))
				{
					ControlTimesChangedEventArgs e = new ControlTimesChangedEventArgs();
					e.FixtureControls = fixtureControls;
					this.ControlTimesChanged(this, e);
				}
			}
			catch (Exception exception)
			{
				this.RaiseUnhandledException(exception);
			}
		}
		
		void INotifyFixtureEvents.OnControlFunctionsChanged(AcwEventDataCollection<FixtureControlFunctionChangedData> fixtureControls)
		{
			try
			{
				if ((this.ControlFunctionsChanged != null))
				{
					ControlFunctionsChangedEventArgs e = new ControlFunctionsChangedEventArgs();
					e.FixtureControls = fixtureControls;
					this.ControlFunctionsChanged(this, e);
				}
			}
			catch (Exception exception)
			{
				this.RaiseUnhandledException(exception);
			}
		}
		
		void INotifyFixtureEvents.OnEditorStateChanged(AcwEventDataCollection<FixtureEditorStateData> fixtureStates)
		{
			try
			{
				if ((this.EditorStateChanged != null))
				{
					EditorStateChangedEventArgs e = new EditorStateChangedEventArgs();
					e.FixtureStates = fixtureStates;
					this.EditorStateChanged(this, e);
				}
			}
			catch (Exception exception)
			{
				this.RaiseUnhandledException(exception);
			}
		}
		
		void INotifyFixtureEvents.OnFixtureChanged(AcwEventDataCollection<FixtureChangedData> fixtureStates)
		{
			try
			{
				if ((this.FixtureChanged != null))
				{
					FixtureChangedEventArgs e = new FixtureChangedEventArgs();
					e.FixtureStates = fixtureStates;
					this.FixtureChanged(this, e);
				}
			}
			catch (Exception exception)
			{
				this.RaiseUnhandledException(exception);
			}
		}
		
		void INotifyFixtureEvents.OnGroupChanged(AcwEventDataCollection<GroupChangedData> groupStates)
		{
			try
			{
				if ((this.GroupChanged != null))
				{
					GroupChangedEventArgs e = new GroupChangedEventArgs();
					e.GroupStates = groupStates;
					this.GroupChanged(this, e);
				}
			}
			catch (Exception exception)
			{
				this.RaiseUnhandledException(exception);
			}
		}
		
		/// <summary>
		/// It follows the same pattern as the other callbacks: the payload is stored on
		/// SwatchParameters and exceptions go to RaiseUnhandledException.
		/// </summary>
		void INotifyFixtureEvents.OnSwatchChanged(AcwEventDataCollection<SwatchChangedData> swatchParameters)
		{
			try
			{
				if ((this.SwatchChanged != null))
				{
					SwatchChangedEventArgs e = new SwatchChangedEventArgs();
					e.SwatchParameters = swatchParameters;
					this.SwatchChanged(this, e);
				}
			}
			catch (Exception exception)
			{
				this.RaiseUnhandledException(exception);
			}
		}

		/// <summary>
		/// The generic notification is accepted and ignored, so typed data reaches subscribers only
		/// through the INotifyFixtureEvents methods. Because it is virtual, a subclass can handle
		/// it.
		/// </summary>
		public virtual void OnEvent(FixtureEvents id, AcwEventData eventData)
		{
		}
	}
}
