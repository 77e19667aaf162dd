/*
 * Shows the connected speed master as a black title bar, a centred connection line and two boxes
 * at the bottom for the wheel values. Assigning Controller subscribes to its
 * ConnectedMasterUpdated event, and each update invalidates the control so Draw runs again. Draw
 * takes the two box positions from CalculateWheelRectangles and fills them in DrawWheels. Both of
 * those, and the wheel text properties, are virtual so derived controls can change the layout or
 * the captions. Dispose clears Controller so the event subscription is removed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Weltezo.Menus.Keyboard;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Gdi.Screen
{
    /// <summary>
    /// Control to show the Connected Speed Master
    /// (Equivalent to Plus/minus wheels)
    /// </summary>
    [LayoutControl("SpeedMasterWheelDisplay")]
    public class SpeedMasterWheelDisplay : ScreenControl
    {
        /// <summary>
        /// Assigned only through the Controller setter, which keeps the ConnectedMasterUpdated
        /// subscription in step with this field.
        /// </summary>
        MastersController controller = null;

        string title = "Connected Speed Master";
        int itemLines = 2;

        public SpeedMasterWheelDisplay()
        {
            InitializeComponent();
        }
        
        public string Title
        {
            get
            { 
                return title; 
            }
            set
            {
                title = value;
            }
        }

        string InfoText
        {
            get
            {
                // With no controller the connection line is blank; with a controller but no
                // handle, or a handle without Info, it reads "No master connected".
                if (Controller == null)
                {
                    return "";
                }
                else
                {
                    var handle = Controller.ConnectedHandle;

                    if (handle == null)
                    {
                        return "No master connected";
                    }
                    else
                    {
                        if (handle.Info == null)
                        {
                            return "No master connected";
                        }
                        else
                        {
                            return Controller.ConnectedHandle.Description;
                        }
                    }
                }
                

            }
        }

        protected virtual string WheelAText
        {
            get
            {
                // A BPM master shows its level as a whole number of BPM; any other master shows it
                // as a percent, e.g. 0.5 gives "Level\n50%". Callers must ensure the controller is
                // set.
                if (controller.IsConnectedMasterBPM()) 
                {
                    return String.Format("Speed\n{0:0} BPM", Controller.ConnectedMasterLevel );
                }

                return String.Format("Level\n{0:0}%", Controller.ConnectedMasterLevel * 100);
            }
        }

        protected virtual string WheelBText
        {
            get
            {
                if (Controller.IsConnectedMasterBPM())
                {
                    float edgeSync = Controller.ConnectedMasterEdgeSync;
                    // Positive values get an explicit "+", zero gets "±", and negative values keep
                    // the minus sign from formatting, e.g. 2.5 gives "Edge Sync\n+2.5ms" and -3
                    // gives "-3.0ms".
                    string sign = string.Empty;

                    if (edgeSync > 0)
                    {
                        sign = "+";
                    }
                    else if (edgeSync == 0)
                    {
                        sign = "±";
                    }

                    return String.Format("Edge Sync\n{0}{1:0.0}ms", sign, edgeSync);
                }
                else
                {
                    // Non-BPM masters have no edge sync, so wheel B is left blank.
                    return String.Empty;
                }
            }
        }

        public MastersController Controller
        {
            get
            {
                return this.controller;
            }
            set
            {
                if (controller != value)
                {
                    // The old controller is unhooked before being replaced, so a replaced
                    // controller no longer repaints this control.
                    if (controller != null)
                        controller.ConnectedMasterUpdated -= masters_ConnectedMasterUpdated;
                    controller = value;
                    if (controller != null)
                        controller.ConnectedMasterUpdated += masters_ConnectedMasterUpdated;
                    // Repaints immediately so the text reflects the new controller or its absence.
                    Invalidate();
                }
            }
        }

        void masters_ConnectedMasterUpdated(object sender, EventArgs e)
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        protected override void OnPrint(PaintEventArgs e)
        {
            Draw(e.Graphics);
        }


        public int ItemLines
        {
            get
            {
                return this.itemLines;
            }
            set
            {
                this.itemLines = value;
            }
        }

        Rectangle ItemArea
        {
            get
            {
                // Each wheel box takes half the width minus one pixel and ItemLines text lines of
                // height.
                return new Rectangle(0, 0, (Width - 2) / 2, Font.Height * ItemLines);
            }
        }

        virtual public void Draw(Graphics g)
        {
            this.SetGraphicsProperties(g);

            var format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;

            Rectangle wheelABox;
            Rectangle wheelBBox;
            CalculateWheelRectangles(out wheelABox, out wheelBBox);

            // The title and connection rows are each one font line high, stacked from the top.
            var titleBox = new Rectangle(0, 0, Width, Font.Height);
            var connectionBox = new Rectangle(0, titleBox.Height, Width, Font.Height);

            // paint header
            g.FillRectangle(Brushes.Black, titleBox);
            g.DrawString(Title, Font, Brushes.White, titleBox);

            // paint connection status
            g.DrawString(InfoText, Font, Brushes.Black, connectionBox, format);

            // paint wheels
            DrawWheels(g, wheelABox, wheelBBox);
        }

        protected virtual void CalculateWheelRectangles(out Rectangle wheelABox, out Rectangle wheelBBox)
        {
            // Shrinks wheel A by one pixel on each side and places it one pixel above the bottom
            // edge. For example, with a size of 94 by 74 and a font height of 10, ItemArea is 46
            // by 20, so A becomes (1, 53, 44, 20) and B becomes (47, 53, 46, 20).
            wheelABox = Rectangle.Inflate(ItemArea, -1, 0);
            wheelABox.Offset(0, Height - wheelABox.Height - 1);
            wheelBBox = Rectangle.Inflate(ItemArea, 0, 0);
            wheelBBox.Offset(Width / 2, Height - wheelBBox.Height - 1);
        }

        protected virtual void DrawWheels(Graphics graphics, Rectangle wheelABox, Rectangle wheelBBox)
        {
            // With ItemLines at zero or below, no wheel boxes are drawn.
            if (ItemLines > 0)
            {
                graphics.DrawRectangle(Pens.Black, wheelABox);
                // Wheel text is drawn only with a controller set, because the text properties read
                // from it.
                if (Controller != null)
                    graphics.DrawString(this.WheelAText, Font, Brushes.Black, wheelABox);
                graphics.DrawRectangle(Pens.Black, wheelBBox);
                if (Controller != null)
                    graphics.DrawString(this.WheelBText, Font, Brushes.Black, wheelBBox);
            }           
        }

        #region Disposal
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Setting null unsubscribes from the controller's update event.
            this.Controller = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SteppedPlaybackWheelDisplay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "SteppedPlaybackWheelDisplay";
            this.Size = new System.Drawing.Size(94, 74);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
