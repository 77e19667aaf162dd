using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CustomControl.OrientAbleTextControls;

namespace Weltezo.Screens.Gdi.Screen.WingHandleView
{
 public partial class WingHandleView
 {
  /// <summary> 
  /// Required designer variable.
  /// </summary>
  private IContainer components;

  private OrientedTextLabel label1;

	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing)
  {
   if (disposing&&components!=null) {
    components.Dispose();
   }
   base.Dispose(disposing);
  }

  #region Component Designer generated code
  /// <summary> 
  /// Required method for Designer support - do not modify 
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
   label1 = new OrientedTextLabel();
   SuspendLayout();
   // 
   // label1
   // 
   label1.BackColor = Color.White;
   label1.Dock = DockStyle.Top;
   label1.DrawBorder = false;
   label1.FlatStyle = FlatStyle.Flat;
   label1.Font = new Font("Arial", 6.75F);
   label1.ForeColor = Color.Black;
   label1.Location = new Point(0, 0);
   label1.Margin = new Padding(0);
   label1.Name = "label1";
   label1.RotationAngle = 0D;
   label1.Size = new Size(192, 14);
   label1.TabIndex = 0;
   label1.Text = "LCD Screen Test";
   label1.TextAlign = ContentAlignment.MiddleCenter;
   label1.TextDirection = CustomControl.OrientAbleTextControls.Direction.Regular;
   label1.TextOrientation = CustomControl.OrientAbleTextControls.Orientation.Rotate0Degree;
   // 
   // WingHandleView
   // 
   AutoScaleDimensions = new SizeF(6F, 13F);
   AutoScaleMode = AutoScaleMode.Font;
   BackColor = Color.White;
   Controls.Add(label1);
   Name = "WingHandleView";
   Size = new Size(192, 64);
   ResumeLayout(false);
  }
  #endregion
 }
}
