/*
 * Links the buttons of the on-screen panel with a USB service through hub, panels, LED and screen
 * clients. Buttons are registered by name, and each distinct panel id among them is announced to
 * the hub as a virtual panel. Key presses go straight to the panels client. Fader and wheel moves
 * are queued and sent in batches by a worker thread that runs between Connect and Disconnect. LED,
 * screen and item events from the service are passed on to handlers added through the Add/Remove
 * pairs, and GetInstance hands out one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Weltezo.Acw.UsbExpert;
using Weltezo.General.Utilities;
using Weltezo.VirtualPanel;

namespace UsbBridge
{
	internal class UsbPanelBridge : IDisposable
	{
		#region Fields
		/// <summary>
		/// Created lazily by GetInstance; the window and every button use this same object.
		/// </summary>
		private static UsbPanelBridge _instance;
		private InvokeQueue _invokeQueue;
		private Hub _hub;
		private Panels _panels;
		private Leds _leds;
		private Screens _screens;
		private Dictionary<int, string> _buttonLabels;
		private int _panelCount;
		/// <summary>
		/// Guarded by locking the dictionary itself, since buttons are registered from the UI while
		/// other threads read panel ids.
		/// </summary>
		private Dictionary<string, ButtonControl> _buttons;
		private Thread _workerThread;
		private AutoResetEvent _faderSignal;
		private AutoResetEvent _wheelSignal;
		private AutoResetEvent _exitSignal;
		/// <summary>
		/// Moves waiting for the worker; callers add under a lock, and the worker takes a copy and
		/// clears the list under the same lock.
		/// </summary>
		private List<FaderValue> _faderValues;
		private List<WheelValue> _wheelValues;
		/// <summary>
		/// Set by Connect and cleared by StopWorker; the worker loop checks it on each pass, and
		/// Connect and Disconnect use it so that repeated calls do nothing.
		/// </summary>
		private bool _running;
		private PanelItemEventHandler<ScreenImage> _screenImageChanged;
		private PanelItemsEventHandler<LedValue> _ledValuesChanged;
		private PanelItemEventHandler<UsbPanelItem> _panelItemChanged;
		private EventHandler _connected;
		private EventHandler _disconnected;
		#endregion

		#region Implementation
		[DllImport( "user32.dll", EntryPoint = "GetForegroundWindow" )]
		private static extern IntPtr GetForegroundWindow();
		#endregion

		#region Custom Event Declaration Accessors
		public void AddScreenImageChanged( PanelItemEventHandler<ScreenImage> handler )
		{
			_screenImageChanged += handler;
		}

		public void RemoveScreenImageChanged( PanelItemEventHandler<ScreenImage> handler )
		{
			_screenImageChanged -= handler;
		}

		public void AddLedValuesChanged( PanelItemsEventHandler<LedValue> handler )
		{
			_ledValuesChanged += handler;
		}

		public void RemoveLedValuesChanged( PanelItemsEventHandler<LedValue> handler )
		{
			_ledValuesChanged -= handler;
		}

		public void AddPanelItemChanged( PanelItemEventHandler<UsbPanelItem> handler )
		{
			_panelItemChanged += handler;
		}

		public void RemovePanelItemChanged( PanelItemEventHandler<UsbPanelItem> handler )
		{
			_panelItemChanged -= handler;
		}

		public void AddConnected( EventHandler handler )
		{
			_connected += handler;
		}

		public void RemoveConnected( EventHandler handler )
		{
			_connected -= handler;
		}

		public void AddDisconnected( EventHandler handler )
		{
			_disconnected += handler;
		}

		public void RemoveDisconnected( EventHandler handler )
		{
			_disconnected -= handler;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Only wires up the service events here; no traffic flows until Connect is called.
		/// </summary>
		public UsbPanelBridge()
		{
			// We're using a .NET AutoResetEvent here instead of a ManualResetEvent
			// because we only want one thread to ever wake up per reset.
			_faderSignal = new AutoResetEvent( false );

			_wheelSignal = new AutoResetEvent( false );

			// Initial activation flag for the thread
			_running = false;

			_exitSignal = new AutoResetEvent( false );
			_faderValues = new List<FaderValue>();
			_wheelValues = new List<WheelValue>();
			_buttons = new Dictionary<string, ButtonControl>();
			_buttonLabels = new Dictionary<int, string>();
			// LED values are handed to the controls in order, off the service's callback threads.
			_invokeQueue = new InvokeQueue();

			_hub = new Hub();
			_panels = new Panels();
			_leds = new Leds();
			_screens = new Screens();
			_hub.OnPanelRefresh += OnPanelItemReceived;
			_hub.OnInformationChanged += OnDeviceInfo;
			// On every channel connection the virtual panels are announced again before any
			// Connected handlers run, so a reconnecting service learns the current panels.
			_hub.ChannelConnected += ( sender, e ) => { RefreshPanels(); _connected?.Invoke( this, e ); };
			_hub.ChannelDisconnected += ( sender, e ) => _disconnected?.Invoke( this, e );
			_leds.OnLedLevel += OnLedValuesChanged;
			_leds.OnLedOnOff += OnLedValuesChanged;
			_screens.OnDrawScreen += OnScreenImageChanged;
		}
		#endregion

		#region Operations
		private void OnPanelItemReceived( UsbPanelItem item )
		{
			_panelItemChanged?.Invoke( item );
		}

		private void OnCloseMessage( object sender, EventArgs e )
		{
			Disconnect();
		}

		private void OnDeviceInfo( UsbPanelItem item )
		{
			_panelItemChanged?.Invoke( item );
		}

		/// <summary>
		/// Item id 0 in each refresh request stands for the whole panel, not a single LED.
		/// </summary>
		private void UpdateLeds()
		{
			// The LED state the service last sent is not kept here, so the service sends it again.
			foreach( var panelId in PanelIds() )
			{
				_hub.VirtualPanelRefresh( new UsbPanelItem( panelId, 0 ) );
			}
		}

		public void SetButtonLabel( int buttonId, string label )
		{
			_buttonLabels[buttonId] = label;
		}

		/// <summary>
		/// The worker starts before the clients connect, so fader and wheel moves queued during
		/// connection are not lost. The ApplicationExit hook makes the program's exit call
		/// Disconnect.
		/// </summary>
		public void Connect()
		{
			if( _running )
			{
				return;
			}
			_running = true;
			_workerThread = new Thread( ProcessQueue ) { IsBackground = true, Name = "UsbPanelBridge" };
			_workerThread.Start();
			System.Windows.Forms.Application.ApplicationExit += OnCloseMessage;
			_hub.Connect();
			_panels.Connect();
			_leds.Connect();
			_screens.Connect();
		}

		public bool IsConnected()
		{
			return _hub.IsAlive() && _panels.IsAlive();
		}

		/// <summary>
		/// The order matters: the worker stops first so no batch reaches the panels client while it
		/// closes, and the virtual panels are removed while the hub is still connected.
		/// </summary>
		public void Disconnect()
		{
			if( !_running )
			{
				return;
			}
			StopWorker();
			System.Windows.Forms.Application.ApplicationExit -= OnCloseMessage;
			RemoveVirtualPanels();
			// The clients close side by side; a service that does not answer within two seconds is not waited for.
			var closing = new Action[] { _screens.Disconnect, _leds.Disconnect, _panels.Disconnect, _hub.Disconnect };
			// WaitAll returns after two seconds at most; any close still running then goes on in
			// the background.
			System.Threading.Tasks.Task.WaitAll( closing.Select( System.Threading.Tasks.Task.Run ).ToArray(), 2000 );
		}

		/// <summary>
		/// Join blocks until ProcessQueue has left its loop; the exit signal wakes it even when no
		/// moves are pending.
		/// </summary>
		private void StopWorker()
		{
			_running = false;
			_exitSignal.Set();
			_workerThread?.Join();
			_workerThread = null;
		}

		public void RegisterButton( string name, ButtonControl button )
		{
			lock( _buttons )
			{
				_buttons[name] = button;
			}
		}

		public void ClearButtons()
		{
			// The panel on screen is replaced: its panels leave the service and its buttons are forgotten.
			RemoveVirtualPanels();
			lock( _buttons )
			{
				_buttons.Clear();
			}
		}

		/// <summary>
		/// Buttons on panels 1, 1 and 2, for example, give two virtual panels, each named after the
		/// first button found with that id.
		/// </summary>
		public void RefreshPanels()
		{
			// Each panel of the on-screen buttons is announced to the hub as a virtual panel.
			List<ButtonControl> buttons;
			lock( _buttons )
			{
				buttons = new List<ButtonControl>( _buttons.Values );
			}
			var panelIds = PanelIds();
			// Stored each time the panels are announced.
			_panelCount = panelIds.Count;
			foreach( var panelId in panelIds )
			{
				var button = buttons.Find( b => b.PanelId == panelId );
				_hub.AddVirtualPanel( new PanelInformation { PanelId = panelId, DeviceId = panelId, Name = button.PanelName, Roles = PanelRoles.Key | PanelRoles.Led } );
			}
		}

		/// <summary>
		/// A name that was never registered is ignored. The lock covers only the lookup, so the
		/// service call runs without holding it. When refresh is nonzero, the button also redraws
		/// in its new state.
		/// </summary>
		public void UpdateScreen( int panelId, string name, int state, int refresh )
		{
			// A button of the on-screen panel changed state: the service gets it as a key press.
			ButtonControl button;
			lock( _buttons )
			{
				if( !_buttons.TryGetValue( name, out button ) )
				{
					return;
				}
			}
			_panels.KeyPress( new List<KeyValue> { new KeyValue( panelId, button.ItemId, state ) } );
			if( refresh != 0 )
			{
				button.ButtonState( state );
			}
		}

		/// <summary>
		/// Several calls made before the worker wakes go to the service together in one FaderMoved
		/// batch.
		/// </summary>
		public void SetFaderValue( int panelId, int value, int faderId, double level )
		{
			lock( _faderValues )
			{
				_faderValues.Add( new FaderValue( panelId, faderId, value ) );
			}
			_faderSignal.Set();
		}

		/// <summary>
		/// Raised straight away on the caller's thread, not through the invoke queue used for the
		/// service's LED events.
		/// </summary>
		public void SetLedValue( int panelId, int value, int ledId )
		{
			DispatchLedValues( new List<LedValue> { new LedValue( panelId, ledId, value ) } );
		}

		public void SetWheelValue( int panelId, int value, int wheelId )
		{
			lock( _wheelValues )
			{
				_wheelValues.Add( new WheelValue( panelId, wheelId, value, TimeSpan.Zero ) );
			}
			_wheelSignal.Set();
		}

		/// <summary>
		/// The LED handlers are told that every registered LED is off. UpdateLeds then asks the
		/// service to send its state for each panel again.
		/// </summary>
		public void ResetPanels()
		{
			// All LEDs off, then the service is asked for the current state again.
			List<ButtonControl> buttons;
			lock( _buttons )
			{
				buttons = new List<ButtonControl>( _buttons.Values );
			}
			foreach( var button in buttons )
			{
				SetLedValue( button.PanelId, 0, button.LedId );
			}
			UpdateLeds();
		}

		public static UsbPanelBridge GetInstance()
		{
			if( _instance == null )
			{
				_instance = new UsbPanelBridge();
			}
			return _instance;
		}

		private void RemoveVirtualPanels()
		{
			foreach( var panelId in PanelIds() )
			{
				_hub.RemoveVirtualPanel( panelId );
			}
		}

		/// <summary>
		/// Distinct keeps the first occurrence of each id, so several buttons on one panel yield
		/// one entry.
		/// </summary>
		private List<int> PanelIds()
		{
			lock( _buttons )
			{
				return _buttons.Values.Select( b => b.PanelId ).Distinct().ToList();
			}
		}

		/// <summary>
		/// WaitAny returns the index of the signalled handle, and index 2 is the exit signal. Each
		/// wake drains both lists, because a move signal consumed by an earlier pass may leave
		/// values waiting. The copies are sent outside the locks so callers adding moves are not
		/// blocked during service calls.
		/// </summary>
		private void ProcessQueue()
		{
			// Fader and wheel moves are sent in batches, off the UI thread.
			var signals = new WaitHandle[] { _faderSignal, _wheelSignal, _exitSignal };
			while( _running && WaitHandle.WaitAny( signals ) != 2 )
			{
				List<FaderValue> faders;
				List<WheelValue> wheels;
				lock( _faderValues )
				{
					faders = new List<FaderValue>( _faderValues );
					_faderValues.Clear();
				}
				lock( _wheelValues )
				{
					wheels = new List<WheelValue>( _wheelValues );
					_wheelValues.Clear();
				}
				if( faders.Count > 0 )
				{
					_panels.FaderMoved( faders );
				}
				if( wheels.Count > 0 )
				{
					_panels.WheelMoved( wheels );
				}
			}
		}

		private void OnLedValuesChanged( List<LedValue> values )
		{
			_invokeQueue.Invoke( () => DispatchLedValues( values ) );
		}

		private void DispatchLedValues( List<LedValue> values )
		{
			_ledValuesChanged?.Invoke( values );
		}

		private void OnScreenImageChanged( ScreenImage image )
		{
			_screenImageChanged?.Invoke( image );
		}

		/// <summary>
		/// Implemented explicitly, so Dispose is reached only through an IDisposable reference.
		/// </summary>
		void IDisposable.Dispose()
		{
			Disconnect();
			_invokeQueue.Dispose();
		}
		#endregion
	}
}
