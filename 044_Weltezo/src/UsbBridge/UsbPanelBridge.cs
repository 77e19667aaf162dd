using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Weltezo.Acw.UsbExpert;
using Weltezo.General.Utilities;
using Weltezo.VirtualPanel;

namespace UsbBridge
{
	/// <summary>
	/// Shared bridge between the USB panel hardware and the on-screen controls. The main form gets
	/// it through GetInstance and does not construct one itself.
	/// </summary>
	internal class UsbPanelBridge : IDisposable
	{
		#region Fields
		private static UsbPanelBridge _instance;
		private InvokeQueue _invokeQueue;
		private Hub _hub;
		private Panels _panels;
		private Leds _leds;
		private Screens _screens;
		private Dictionary<int, string> _buttonLabels;
		private int _panelCount;
		private Dictionary<string, ButtonControl> _buttons;
		private Thread _workerThread;
		private AutoResetEvent _faderSignal;
		private AutoResetEvent _wheelSignal;
		private AutoResetEvent _exitSignal;
		private List<FaderValue> _faderValues;
		private List<WheelValue> _wheelValues;
		private bool _running;
		private PanelItemEventHandler<ScreenImage> _screenImageChanged;
		private PanelItemsEventHandler<LedValue> _ledValuesChanged;
		private PanelItemEventHandler<UsbPanelItem> _panelItemChanged;
		private EventHandler _connected;
		private EventHandler _disconnected;
		#endregion

		#region Implementation
		/// <summary>
		/// Win32 call that returns the handle of the window currently in the foreground.
		/// </summary>
		[DllImport( "user32.dll", EntryPoint = "GetForegroundWindow" )]
		private static extern IntPtr GetForegroundWindow();
		#endregion

		#region Custom Event Declaration Accessors
		/// <summary>
		/// Subscriptions use these Add and Remove method pairs in place of C# event declarations.
		/// </summary>
		public void AddScreenImageChanged( PanelItemEventHandler<ScreenImage> handler )
		{
		}

		public void RemoveScreenImageChanged( PanelItemEventHandler<ScreenImage> handler )
		{
		}

		public void AddLedValuesChanged( PanelItemsEventHandler<LedValue> handler )
		{
		}

		public void RemoveLedValuesChanged( PanelItemsEventHandler<LedValue> handler )
		{
		}

		public void AddPanelItemChanged( PanelItemEventHandler<UsbPanelItem> handler )
		{
		}

		public void RemovePanelItemChanged( PanelItemEventHandler<UsbPanelItem> handler )
		{
		}

		public void AddConnected( EventHandler handler )
		{
		}

		public void RemoveConnected( EventHandler handler )
		{
		}

		public void AddDisconnected( EventHandler handler )
		{
		}

		public void RemoveDisconnected( EventHandler handler )
		{
		}
		#endregion

		#region Constructors
		public UsbPanelBridge()
		{
			// We're using a .NET AutoResetEvent here instead of a ManualResetEvent
			// because we only want one thread to ever wake up per reset.
			_faderSignal = new AutoResetEvent( false );

			_wheelSignal = new AutoResetEvent( false );

			// Initial activation flag for the thread
			_running = false;
		}
		#endregion

		#region Operations
		private void OnPanelItemReceived( UsbPanelItem item )
		{
		}

		private void OnCloseMessage( object sender, EventArgs e )
		{
		}

		private void OnDeviceInfo( UsbPanelItem item )
		{
		}

		private void UpdateLeds()
		{
		}

		public void SetButtonLabel( int buttonId, string label )
		{
		}

		public void Connect()
		{
		}

		public bool IsConnected()
		{
			return true;
		}

		public void Disconnect()
		{
		}

		private void StopWorker()
		{
		}

		public void RegisterButton( string name, ButtonControl button )
		{
		}

		public void RefreshPanels()
		{
		}

		public void UpdateScreen( int panelId, string name, int state, int refresh )
		{
		}

		public void SetFaderValue( int panelId, int value, int faderId, double level )
		{
		}

		public void SetLedValue( int panelId, int value, int ledId )
		{
		}

		public void SetWheelValue( int panelId, int value, int wheelId )
		{
		}

		public void ResetPanels()
		{
		}

		public static UsbPanelBridge GetInstance()
		{
			return null;
		}

		private void ProcessQueue()
		{
		}

		private void OnLedValuesChanged( List<LedValue> values )
		{
		}

		private void DispatchLedValues( List<LedValue> values )
		{
		}

		private void OnScreenImageChanged( ScreenImage image )
		{
		}

		void IDisposable.Dispose()
		{
		}
		#endregion
	}
}
