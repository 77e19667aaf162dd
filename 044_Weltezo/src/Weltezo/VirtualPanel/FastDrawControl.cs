/*
 * A user control that paints its background by copying a bitmap already scaled to the control's
 * size. When no background image is set, normal background painting is used. The cache is rebuilt
 * each time BackgroundImage changes and disposed with the control.
 */
using System;
using Weltezo.VirtualPanel;

namespace Weltezo.VirtualPanel
{
	public class FastDrawControl : System.Windows.Forms.UserControl
	{
		private System.Drawing.Bitmap cachedBackground;

		private System.ComponentModel.IContainer components;

		public FastDrawControl() : base()
		{
            this.InitializeComponent();
		}

		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
			if (this.cachedBackground == null)
			{
				base.OnPaintBackground(e);
				return;
			}
			// The cache already has the control's size, so it is copied without scaling.
			e.Graphics.DrawImageUnscaled(this.cachedBackground, 0, 0);
		}

		protected override void OnBackgroundImageChanged(EventArgs e)
        {
            // The cache takes the control's size at this moment; a null image leaves no cache.
            this.cachedBackground = this.CacheBitmapImage (this.BackgroundImage);
        }

		/// <summary>
		/// Stretches source onto a new bitmap of the control's size; a zero width or height becomes
		/// 1, because a Bitmap needs positive dimensions, so a 0x40 control gives 1x40.
		/// </summary>
		protected System.Drawing.Bitmap CacheBitmapImage(System.Drawing.Image source)
		{
			if (source == null)
			{
				return null;
			}
			// Drawn once at the control's size, so painting only copies pixels.
			var bitmap = new System.Drawing.Bitmap(System.Math.Max(1, this.Width), System.Math.Max(1, this.Height));
			using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
			{
				graphics.DrawImage(source, 0, 0, bitmap.Width, bitmap.Height);
			}
			return bitmap;
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.cachedBackground?.Dispose();
				this.components?.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
		}
	}
}
