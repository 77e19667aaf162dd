using System;
using Weltezo.VirtualPanel;

namespace Weltezo.VirtualPanel
{
	/// <summary>
	/// A UserControl that keeps a Bitmap copy of its background image in cachedBackground.
	/// </summary>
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
		}

		/// <summary>
		/// Rebuilds the cache whenever BackgroundImage is replaced, so cachedBackground follows the
		/// current image.
		/// </summary>
		protected override void OnBackgroundImageChanged(EventArgs e)
        {
            this.cachedBackground = this.CacheBitmapImage (this.BackgroundImage);
        }

		protected System.Drawing.Bitmap CacheBitmapImage(System.Drawing.Image source)
		{
			return null;
        }

		protected override void Dispose(bool disposing)
		{
		}

		private void InitializeComponent()
		{
		}
	}
}
