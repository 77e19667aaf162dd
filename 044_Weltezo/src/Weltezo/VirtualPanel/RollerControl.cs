namespace Weltezo.VirtualPanel
{
	using System.Drawing;
	using System.Windows.Forms;
	using UsbBridge;

	/// <summary>
	/// A roller of a key panel on screen: shows the value the controller sets. Dragged up or down with the
	/// mouse, as the trackball is, it turns: each pixel is a count sent to the service as its panel's wheel.
	/// </summary>
	public class RollerControl : Control
	{
		private int _value;
		private int _panelId;
		private int _wheelId;
		private int _lastY;

		public RollerControl( int panelId, int wheelId )
		{
			_panelId = panelId;
			_wheelId = wheelId;
			DoubleBuffered = true;
		}

		public int Value
		{
			get { return _value; }
			set
			{
				_value = value;
				Invalidate();
			}
		}

		protected override void OnMouseDown( MouseEventArgs e )
		{
			_lastY = e.Y;
			base.OnMouseDown( e );
		}

		protected override void OnMouseMove( MouseEventArgs e )
		{
			if( e.Button == MouseButtons.Left && e.Y != _lastY )
			{
				var counts = _lastY - e.Y;
				UsbPanelBridge.GetInstance().SetWheelValue( _panelId, counts, _wheelId );
				Value += counts;
				_lastY = e.Y;
			}
			base.OnMouseMove( e );
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			e.Graphics.FillRectangle( Brushes.DimGray, ClientRectangle );
			e.Graphics.DrawString( _value.ToString(), Font, Brushes.White, ClientRectangle, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center } );
		}
	}
}
