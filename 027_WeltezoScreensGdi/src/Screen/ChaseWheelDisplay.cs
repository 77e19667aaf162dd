/*
 * Shows the connected chase on the two playback wheels by specialising
 * SteppedPlaybackWheelDisplay. It takes its controller from the layout's Chases property and
 * supplies the two wheel captions. Wheel A shows the chase speed in BPM or in seconds, depending
 * on the controller's tempo units. Wheel B shows the cross fade as a percentage.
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
    /// Control to show the Connected Chase
    /// (Equivalent to Plus/minus wheels)
    /// </summary>
    [LayoutControl("ChaseWheelDisplay")]
    public class ChaseWheelDisplay : SteppedPlaybackWheelDisplay
    {
        /// <summary>
        /// Create new chase control
        /// </summary>
        public ChaseWheelDisplay()
        {
            InitializeComponent();
            this.Title = "Connected Chase";
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            ActionParameter actionParameter;

            if (Properties != null && Properties.TryGetValue("Chases", out actionParameter) == true)
            {
                // If the value is not a SteppedPlaybackController, the as cast stores null as the
                // controller.
                this.Controller = actionParameter.Value as SteppedPlaybackController;
            }
        }

        protected ChaseController Chases
        {
            get
            {
                // Null when the assigned controller is not a ChaseController, and the wheel text
                // properties then throw.
                return this.Controller as ChaseController;
            }
        }

        protected override string WheelAText
        {
            get
            {
                // BPM is shown with no decimals, e.g. "Speed\n120 BPM"; otherwise seconds are
                // shown with two decimals, e.g. 0.5 gives "Speed\n0.50 s".
                if (Chases.SpeedUnits == TempoUnitsSettings.BPM)
                {
                    return String.Format("Speed\n{0:0} BPM", Chases.ConnectedChaseBpmSpeed);
                }
                return String.Format("Speed\n{0:F2} s", Chases.ConnectedChaseSpeedSeconds);
            }
        }

        protected override string WheelBText
        {
            get
            {
                // The fraction is scaled to a percent with one decimal, e.g. 0.25 gives "Cross
                // Fade\n25.0%".
                return String.Format("Cross Fade\n{0:0.0}%", Chases.ConnectedChaseXFade * 100);
            }
        }

        #region Disposal
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Clears the controller reference before the base class is disposed.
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
            // ChaseWheelDisplay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ChaseWheelDisplay";
            this.Size = new System.Drawing.Size(131, 112);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
