using System;
using Weltezo.VirtualPanel;
using VirtualPanel.Controllers;

namespace Weltezo.VirtualPanel
{
	/// <summary>
	/// A dialog for the panel lock setting, with a checkbox and Apply, OK and Cancel buttons.
	/// </summary>
	public class Options : System.Windows.Forms.Form
	{
		private VirtualPanelController controller;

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
			// Setup goes through InitializeOptions rather than calling InitializeComponent
			// directly.
			this.InitializeOptions();
		}

		private void InitializeOptions()
		{
		}

		public void LockChecked()
		{
		}

		private void LockCheckBox_CheckedChanged(object e, System.EventArgs m)
		{
		}

		private void OkButton_Click(object e, System.EventArgs m)
		{
			// OK and Cancel both just close the form here, and neither handler calls
			// ApplyButton_Click.
			base.Close();
		}

		private void CancelButton_Click(object e, System.EventArgs m)
		{
			base.Close();
		}

		private void ApplyButton_Click(object e, System.EventArgs m)
		{
		}

		private void Options_KeyDown(object e, System.Windows.Forms.KeyEventArgs m)
		{
		}

		private void Options_KeyUp(object e, System.Windows.Forms.KeyEventArgs m)
		{
		}

		private void Options_FormClosed(object e, System.Windows.Forms.FormClosedEventArgs m)
		{
		}

		protected override void Dispose(bool disposing)
		{
		}

		private void InitializeComponent()
		{
		}
	}
}
