using System;
using Weltezo.VirtualPanel;

namespace Weltezo.VirtualPanel
{
	public class About : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button okButton;

		private System.Windows.Forms.Label productLabel;

		private System.Windows.Forms.Label versionLabel;

		private System.Windows.Forms.Label copyrightLabel;

		private System.Windows.Forms.PictureBox logoPictureBox;

		public About()
		{
            InitializeComponent();
		}

		private void OkButton_Click(object e, System.EventArgs m)
		{
			// OK just closes the box, since there is nothing to apply.
			base.Close();
		}

		protected override void Dispose(bool disposing)
		{
		}

		private void InitializeComponent()
		{
		}
	}
}
