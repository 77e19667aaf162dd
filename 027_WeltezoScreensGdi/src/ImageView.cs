/*
 * Shows a bitmap on a screen control registered under the layout name "Image". The bitmap is
 * loaded from the assembly's resources when the control's "image" property changes. It is drawn
 * unscaled at the top-left corner both on paint and on print, and nothing is drawn while no
 * picture is set.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Weltezo.Screens.Framework;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;

namespace Weltezo.Screens.Gdi
{
    [LayoutControlAttribute("Image")]
    public class ImageView : ScreenControl
    {
        private FastDrawBitmap picture;

        private System.ComponentModel.IContainer components;

        public ImageView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// gets or sets the picture used
        /// </summary>
        public FastDrawBitmap Picture
        {
            get { return picture; }
            set
            {
                picture = value;
            }
        }

        protected override void OnPropertyChanged(string propertyId)
        {
            // The "image" property value is treated as a resource name. The object found under
            // that name is cast to Image and wrapped, together with a new Graphics from
            // CreateGraphics, in a FastDrawBitmap that replaces the current picture.
            if (propertyId == "image")
            {
                System.Resources.ResourceManager rm = Weltezo.Screens.Gdi.Properties.Resources.ResourceManager;
                this.Picture = new FastDrawBitmap((Image)rm.GetObject((string)Properties[propertyId].Value), CreateGraphics());

            }
        }

        /// <summary>
        /// Paint and print both go through Draw, so screen and printed output match.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        protected override void OnPrint(PaintEventArgs e)
        {
            Draw(e.Graphics);

        }
        /// <summary>
        /// draws the content, the picture in this case
        /// </summary>
        /// <param name="g"></param>
        public void Draw(Graphics g)
        {
            // With no picture set, nothing is drawn over the white BackColor.
            if (this.Picture != null)
            {
                this.SetGraphicsProperties(g);
                // Unscaled drawing from (0,0) means an image larger than the control is cut off at
                // the right and bottom edges.
                g.DrawImageUnscaled(Picture.Image, 0, 0);
            }
        }
        /// <summary>
        /// closes the used resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The components container is released only on an explicit dispose, not from
            // finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// initializes the control
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ImageView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "ImageView";
            this.ResumeLayout(false);

        }

    }
}
