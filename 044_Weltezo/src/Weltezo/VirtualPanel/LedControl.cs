/*
 * Draws a round lamp that fills the control: yellow when Intensity is above zero, orange
 * otherwise.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Weltezo.VirtualPanel
{
	public class LedControl : Control
	{
		private float intensity;

		public LedControl() : base()
		{
			this.DoubleBuffered = true;
		}

		public float Intensity
		{
			get
			{
				return this.intensity;
			}
			set
			{
				// The setter does not repaint, so a new value shows at the next paint.
				this.intensity = value;
			}
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if (this.intensity > 0) e.Graphics.FillEllipse(Brushes.Yellow, base.ClientRectangle);
            else e.Graphics.FillEllipse(Brushes.Orange, base.ClientRectangle);
        }
	}
}
