/*
 * A dialog for the shared controller's panel lock. LockChecked fills the check box from the
 * controller and should run before each showing. The change reaches the controller only through
 * Apply. OK, Cancel and Escape just close the form. The firstTime flag keeps that fill from
 * enabling Apply, and closing the form sets it again.
 */
using System;
using Weltezo.VirtualPanel;
using VirtualPanel.Controllers;

namespace Weltezo.VirtualPanel
{
	public class Options : System.Windows.Forms.Form
	{
		private VirtualPanelController controller;

		/// <summary>
		/// True until LockChecked has filled the check box, and again after the form closes.
		/// </summary>
		private bool firstTime;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.CheckBox lockCheckBox;

		private System.Windows.Forms.Button applyButton;

		private System.Windows.Forms.Button okButton;

		private System.Windows.Forms.Button cancelButton;

		private System.Windows.Forms.ToolTip toolTip;

		private System.Windows.Forms.GroupBox optionsGroupBox;

		public Options()
		{
			this.InitializeOptions();
		}

		private void InitializeOptions()
		{
			this.InitializeComponent();
			this.controller = VirtualPanelController.GetInstance();
			this.firstTime = true;
		}

		/// <summary>
		/// Shows the controller's lock setting; nothing is applied until Apply.
		/// </summary>
		public void LockChecked()
		{
			// A change here fires CheckedChanged while firstTime is still true, so Apply stays
			// off.
			this.lockCheckBox.Checked = this.controller.Locked;
			this.applyButton.Enabled = false;
			this.firstTime = false;
		}

		private void LockCheckBox_CheckedChanged(object e, System.EventArgs m)
		{
			// After LockChecked, any toggle enables Apply, even a toggle back to the controller's
			// value.
			this.applyButton.Enabled = !this.firstTime;
		}

		private void OkButton_Click(object e, System.EventArgs m)
		{
			base.Close();
		}

		private void CancelButton_Click(object e, System.EventArgs m)
		{
			// An unapplied change is dropped; the next LockChecked reloads the controller's value.
			base.Close();
		}

		private void ApplyButton_Click(object e, System.EventArgs m)
		{
			// The Locked setter also enables or disables every bound panel button.
			this.controller.Locked = this.lockCheckBox.Checked;
			this.applyButton.Enabled = false;
		}

		private void Options_KeyDown(object e, System.Windows.Forms.KeyEventArgs m)
		{
			if (m.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				// KeyPreview lets the form see Escape before the focused control; the form closes
				// on KeyUp instead.
				m.Handled = true;
			}
		}

		private void Options_KeyUp(object e, System.Windows.Forms.KeyEventArgs m)
		{
			if (m.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				base.Close();
			}
		}

		private void Options_FormClosed(object e, System.Windows.Forms.FormClosedEventArgs m)
		{
			// The next showing starts again from the controller's setting.
			this.firstTime = true;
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
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.optionsGroupBox = new System.Windows.Forms.GroupBox { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(258, 56), Text = "Panel" };
			this.lockCheckBox = new System.Windows.Forms.CheckBox { Location = new System.Drawing.Point(12, 22), AutoSize = true, Text = "Lock the panel" };
			this.toolTip.SetToolTip(this.lockCheckBox, "A locked panel sends no key presses");
			this.lockCheckBox.CheckedChanged += new System.EventHandler(this.LockCheckBox_CheckedChanged);
			this.optionsGroupBox.Controls.Add(this.lockCheckBox);
			this.okButton = new System.Windows.Forms.Button { Location = new System.Drawing.Point(33, 80), Text = "OK" };
			this.okButton.Click += new System.EventHandler(this.OkButton_Click);
			this.cancelButton = new System.Windows.Forms.Button { Location = new System.Drawing.Point(114, 80), Text = "Cancel" };
			this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			this.applyButton = new System.Windows.Forms.Button { Location = new System.Drawing.Point(195, 80), Text = "Apply", Enabled = false };
			this.applyButton.Click += new System.EventHandler(this.ApplyButton_Click);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.optionsGroupBox, this.okButton, this.cancelButton, this.applyButton });
			this.KeyPreview = true;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Options_KeyDown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Options_KeyUp);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Options_FormClosed);
			this.ClientSize = new System.Drawing.Size(282, 115);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
		}
	}
}
