namespace Weltezo.VirtualPanel
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// A roller of a key panel on screen: shows the value the controller sets.
	/// </summary>
	public class RollerControl : Control
	{
		private int _value;

		public RollerControl()
		{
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

		protected override void OnPaint( PaintEventArgs e )
		{
			e.Graphics.FillRectangle( Brushes.DimGray, ClientRectangle );
			e.Graphics.DrawString( _value.ToString(), Font, Brushes.White, ClientRectangle, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center } );
		}
	}
}
