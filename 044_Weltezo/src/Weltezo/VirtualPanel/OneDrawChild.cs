#region Using Directives

using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Weltezo.VirtualPanel
{
	/// <summary>
	/// Summary description for OneDrawChild.
	/// </summary>
	public class OneDrawChild : System.Windows.Forms.UserControl
	{
        private List<Control> controls = new List<Control>();

        private Rectangle targetBounds;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Opaque with AllPaintingInWmPaint and UserPaint means the background is never erased
		/// first, so the paint handlers must cover the whole control on every paint or old pixels
		/// stay visible.
		/// </summary>
		public OneDrawChild()
		{
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            UpdateStyles();

            // NOTE OneDrawChild's should have no child controls
		}

        /// <summary>
        /// Runs this control's own paint handlers into the given bitmap instead of onto the screen,
        /// with DisplayRectangle as the clip area.
        /// </summary>
        public void Draw(Bitmap canvas, Rectangle targetBounds)
        {
            InvokePaint(this, new PaintEventArgs(Graphics.FromImage(canvas), DisplayRectangle));
        }

        /// <summary>
        /// Lets the owning control forward mouse events it received; OneDrawControl subtracts
        /// DisplayRectangle first, so coordinates arrive relative to this control.
        /// </summary>
        public void RaiseMouseDown(MouseEventArgs e)
        {
            OnMouseDown(e);
        }

        public void RaiseMouseUp(MouseEventArgs e)
        {
            OnMouseUp(e);
        }

        public void RaiseMouseMove(MouseEventArgs e)
        {
            OnMouseMove(e);
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// OneDrawChild
			// 
			this.Name = "OneDrawChild";
			this.Size = new System.Drawing.Size(120, 40);

		}
		#endregion

    }
}
