namespace Weltezo.VirtualPanel
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using Weltezo.Acw.UsbExpert;
	using Imaging;
	using UsbBridge;
	using VirtualPanel.Controllers;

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
		/// The font size arrives as text. ledID, ledType, ledPos and binaryLed describe the LED
		/// drawn on the button.
		/// </summary>
		public ButtonControl(int panelId, string panelName, int bid, string type, string buttonText, string buttonTextColour, string fontsize, int ledID, string ledType, string ledPos, bool binaryLed)
		{
		}
		#endregion

		public int PanelId
		{
			get { return 0; }
			set { }
		}

		public int ItemId
		{
			get { return 0; }
			set { }
		}

		public int LedId
		{
			get { return 0; }
			set { }
		}

		/// <summary>
		/// Only this class and derived controls can change the name.
		/// </summary>
		public string PanelName
		{
			get { return null; }
			protected set { }
		}

		#region Overrides
		protected override void OnResize(EventArgs e)
		{
		}

		protected override void OnPaint( PaintEventArgs e )
		{
		}
		#endregion

		#region Private methods
		private void UpdateLayout()
		{
		}

		private void ConnectLed()
		{
		}
		#endregion

		#region Implementation
		public void OnKeyDown()
		{
		}

		public void OnKeyUp()
		{
		}

		public void ButtonState(int buttonValue)
		{
		}

		private void OnLedValuesChanged( List<LedValue> values )
		{
		}

		public void ChangeLEDLevel( int value )
		{
		}
		#endregion

		#region Event handlers
		private void OnMouseDownHandler( object sender, MouseEventArgs e )
		{
		}

		private void OnMouseUpHandler( object sender, MouseEventArgs e )
		{
		}

		/// <summary>
		/// Derived buttons can override these hooks to react to press and release.
		/// </summary>
		protected virtual void OnButtonDown()
		{
		}

		protected virtual void OnButtonUp()
		{
		}
		#endregion

		protected override void Dispose( bool disposing )
		{
		}

		private void InitializeComponent()
		{
		}
	}
}
