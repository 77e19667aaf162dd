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
			if (disposing)
			{
				this.components?.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.logoPictureBox = new System.Windows.Forms.PictureBox { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(64, 64), SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom, Image = Properties.Resources.GetToolbarImage() };
			this.productLabel = new System.Windows.Forms.Label { Location = new System.Drawing.Point(90, 12), AutoSize = true, Text = System.Windows.Forms.Application.ProductName };
			this.versionLabel = new System.Windows.Forms.Label { Location = new System.Drawing.Point(90, 36), AutoSize = true, Text = "Version " + System.Windows.Forms.Application.ProductVersion };
			this.copyrightLabel = new System.Windows.Forms.Label { Location = new System.Drawing.Point(90, 60), AutoSize = true, Text = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(About).Assembly.Location).LegalCopyright };
			this.okButton = new System.Windows.Forms.Button { Location = new System.Drawing.Point(207, 90), Text = "OK", DialogResult = System.Windows.Forms.DialogResult.OK };
			this.okButton.Click += new System.EventHandler(this.OkButton_Click);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.logoPictureBox, this.productLabel, this.versionLabel, this.copyrightLabel, this.okButton });
			this.AcceptButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(294, 125);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
		}
	}
}
