/*
 * A drawn button of the on-screen panel. A left mouse press or release marks it pressed or
 * released, repaints it and reports the state to the controller. When it has an LED id above zero,
 * a small LED child sits on one edge and shows the levels the bridge reports for this button's
 * panel and LED id. The constructor takes its text, colour, font size and LED settings from the
 * panel definition values.
 */
namespace Weltezo.VirtualPanel
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using Weltezo.Acw.UsbExpert;
	using Imaging;
	using UsbBridge;
	using global::VirtualPanel.Controllers;

	/// This class is the base interface class for the button control
	public class ButtonControl : FastDrawControl
	{
		#region Fields

		private UsbPanelBridge _bridge;
		private ImageCache _imageCache;
		private VirtualPanelController _controller;
		private string _panelName;
		private string _buttonType;
		private string _buttonText;
		private string _textColour;
		private float _fontSize;
		private Bitmap _upImage;
		private Bitmap _downImage;
		private bool _isPressed;
		private Point _lastMousePosition;
		private int _panelId;
		private string _ledPosition;
		private System.ComponentModel.IContainer components;
		private LedControl _led;
		private int _itemId;
		private int _ledId;
		#endregion

		#region Constructors
		/// <summary>
		/// Font size is parsed with invariant culture, so "10.5" gives 10.5 on any system locale;
		/// an empty or unparsable value gives 8. An empty text colour becomes white.
		/// </summary>
		public ButtonControl(int panelId, string panelName, int bid, string type, string buttonText, string buttonTextColour, string fontsize, int ledID, string ledType, string ledPos, bool binaryLed)
		{
			InitializeComponent();
			_bridge = UsbPanelBridge.GetInstance();
			_controller = VirtualPanelController.GetInstance();
			_panelId = panelId;
			_panelName = panelName;
			_itemId = bid;
			_buttonType = type;
			_buttonText = buttonText;
			_textColour = string.IsNullOrEmpty( buttonTextColour ) ? "#FFFFFF" : buttonTextColour;
			if( !float.TryParse( fontsize, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _fontSize ) )
			{
				_fontSize = 8.0f;
			}
			_ledId = ledID;
			_ledPosition = ledPos;
			// A binary LED is only on or off; ledType only names its look.
			_binaryLed = binaryLed;
			MouseDown += OnMouseDownHandler;
			MouseUp += OnMouseUpHandler;
			// No LED child is made and no LED events are subscribed unless the LED id is positive.
			if( _ledId > 0 )
			{
				ConnectLed();
			}
		}

		private bool _binaryLed;
		#endregion

		public int PanelId
		{
			get { return _panelId; }
			set { _panelId = value; }
		}

		public int ItemId
		{
			get { return _itemId; }
			set { _itemId = value; }
		}

		public int LedId
		{
			get { return _ledId; }
			set { _ledId = value; }
		}

		/// <summary>
		/// Read by the bridge as the virtual panel's name.
		/// </summary>
		public string PanelName
		{
			get { return _panelName; }
			protected set { _panelName = value; }
		}

		#region Overrides
		protected override void OnResize(EventArgs e)
		{
			base.OnResize( e );
			UpdateLayout();
		}

		/// <summary>
		/// The last pixel row and column are left out of the bounds so that the 1-pixel outline
		/// drawn with the same rectangle stays inside the control.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e )
		{
			var bounds = new Rectangle( 0, 0, Width - 1, Height - 1 );
			using( var fill = new SolidBrush( _isPressed ? Color.FromArgb( 90, 90, 90 ) : Color.FromArgb( 50, 50, 50 ) ) )
			{
				e.Graphics.FillRectangle( fill, bounds );
			}
			e.Graphics.DrawRectangle( _isPressed ? Pens.White : Pens.Gray, bounds );
			using( var font = new Font( "Verdana", _fontSize ) )
			using( var brush = new SolidBrush( ColorTranslator.FromHtml( _textColour ) ) )
			{
				e.Graphics.DrawString( _buttonText, font, brush, bounds, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center } );
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// For example, with a 60×40 button and the 8-pixel LED, "Left" puts it at (2, 16), and any
		/// other or missing position puts it at (26, 2). Called on every resize so the LED follows
		/// the button's size.
		/// </summary>
		private void UpdateLayout()
		{
			if( _led == null )
			{
				return;
			}
			// The LED sits at the middle of the named edge (Top when none is named).
			int size = _led.Width;
			switch( _ledPosition )
			{
				case "Left": _led.Location = new Point( 2, ( Height - size ) / 2 ); break;
				case "Right": _led.Location = new Point( Width - size - 2, ( Height - size ) / 2 ); break;
				case "Bottom": _led.Location = new Point( ( Width - size ) / 2, Height - size - 2 ); break;
				default: _led.Location = new Point( ( Width - size ) / 2, 2 ); break;
			}
		}

		private void ConnectLed()
		{
			_led = new LedControl { Size = new Size( 8, 8 ) };
			// The LED forwards its mouse events to the button's handlers, so clicking on the LED
			// presses the button too.
			_led.MouseDown += OnMouseDownHandler;
			_led.MouseUp += OnMouseUpHandler;
			Controls.Add( _led );
			UpdateLayout();
			// Subscribes to the shared bridge; Dispose removes this handler so the bridge holds no
			// reference to a disposed button.
			_bridge.AddLedValuesChanged( OnLedValuesChanged );
		}
		#endregion

		#region Implementation
		/// <summary>
		/// The pressed look is set before the controller is told, then the virtual hook lets
		/// derived buttons add behaviour.
		/// </summary>
		public void OnKeyDown()
		{
			ButtonState( 1 );
			_controller.PressButton( this, 1 );
			OnButtonDown();
		}

		public void OnKeyUp()
		{
			ButtonState( 0 );
			_controller.PressButton( this, 0 );
			OnButtonUp();
		}

		public void ButtonState(int buttonValue)
		{
			_isPressed = buttonValue != 0;
			Invalidate();
		}

		/// <summary>
		/// Every LED-bearing button gets every list, so each one keeps only the values with its own
		/// panel id and LED id.
		/// </summary>
		private void OnLedValuesChanged( List<LedValue> values )
		{
			foreach( var value in values )
			{
				if( value.PanelId == _panelId && value.ItemId == _ledId )
				{
					ChangeLEDLevel( value.Value );
				}
			}
		}

		/// <summary>
		/// Bridge events can arrive off the UI thread, so the call is re-posted with BeginInvoke to
		/// the LED's thread. A binary LED turns any positive level into 1, so 255 becomes 1, while
		/// zero and negative values pass through unchanged.
		/// </summary>
		public void ChangeLEDLevel( int value )
		{
			if( _led == null )
			{
				return;
			}
			if( _led.InvokeRequired )
			{
				_led.BeginInvoke( new Action<int>( ChangeLEDLevel ), value );
				return;
			}
			_led.Intensity = _binaryLed && value > 0 ? 1 : value;
			_led.Invalidate();
		}
		#endregion

		#region Event handlers
		private void OnMouseDownHandler( object sender, MouseEventArgs e )
		{
			if( e.Button == MouseButtons.Left )
			{
				_lastMousePosition = e.Location;
				OnKeyDown();
			}
		}

		/// <summary>
		/// A release counts only while the button is pressed, so no key-up is sent for a press that
		/// never reached this button.
		/// </summary>
		private void OnMouseUpHandler( object sender, MouseEventArgs e )
		{
			if( e.Button == MouseButtons.Left && _isPressed )
			{
				OnKeyUp();
			}
		}

		protected virtual void OnButtonDown()
		{
		}

		protected virtual void OnButtonUp()
		{
		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Matches ConnectLed: only buttons that made an LED subscribed.
				if( _led != null )
				{
					_bridge.RemoveLedValuesChanged( OnLedValuesChanged );
				}
				components?.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			DoubleBuffered = true;
		}
	}
}
