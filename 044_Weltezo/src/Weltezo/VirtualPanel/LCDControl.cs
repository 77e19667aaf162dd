/*
 * Shows an LCD screen image and turns clicks on it into panel input. Incoming AcwBitmap data is
 * wrapped as a 24-bit Bitmap, and the image it replaces is kept in prevdisplayImage. On mouse up,
 * every registered OnScreenButton under the pointer sets its item's digital input to 0x8000. Then
 * each radio button named "lcdClick" in the input containers is toggled, and this control's item
 * input is set to 1 on the panel that matches the container's name. Buttons must be added through
 * AddButton before their clicks count.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO.Pipes;


using Weltezo.Acw.UsbExpert;
using Weltezo.General.ExceptionHandling;
using UsbBridge;
using VirtualPanel.Controllers;

#endregion

namespace Weltezo.VirtualPanel
{
	/// <summary>
	/// Summary description for LCDControl.
	/// </summary>
	public class LCDControl : FastDrawControl
	{
		private UsbPanelBridge usbBridge;
		private VirtualPanelController controller;

		/// <summary>
		/// Holds the current screen. lastdisplayImage always equals it after an update, and
		/// prevdisplayImage holds the one it replaced.
		/// </summary>
		private Bitmap displayImage = null;
        private Bitmap prevdisplayImage = null;
        private Bitmap lastdisplayImage = null;

        private int displayPanelId = 0;
		private string displayPanelName = "";
		private int displayItemId = 0;

        /// <summary>
        /// Hit-tested in insertion order on every mouse up.
        /// </summary>
        public List<OnScreenButton> _buttons;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public LCDControl(int panelId, string panelName, int itemId)
        {
			this.LocationChanged += new EventHandler(LCD_LocationChanged);

            MouseDown += new MouseEventHandler(this.ShadowKeyControl_MouseDown);
            MouseUp += new MouseEventHandler(this.ShadowKeyControl_MouseUp);
            
			displayPanelId = panelId;
			displayPanelName = panelName;
			displayItemId = itemId;

			_buttons = new List<OnScreenButton>();
		}

        public string PanelName
        {
            get { return displayPanelName; }
            protected set { displayPanelName = value; }
        }

        public int PanelId
        {
            get { return displayPanelId; }
            set { displayPanelId = value; }
        }

        public int ItemId
        {
            get { return displayItemId; }
            set { displayItemId = value; }
        }

        public void AddButton(OnScreenButton newButton)
        {
            _buttons.Add(newButton);
        }

		private void LCD_LocationChanged(object sender, EventArgs m)
		{
			Console.WriteLine( "Sender: {0}.  Event: LocationChanged.", displayPanelName );
		}

        private void evt_ScreenBitmapEvent(ScreenImage data)
		{
			// The old image is saved before the new one is built, so one previous frame is kept.
			prevdisplayImage = displayImage;	

            displayImage = CreateLCDBitmap(data.Bitmap);
			lastdisplayImage = displayImage;

			Invalidate();
		}

        private Bitmap CreateLCDBitmap(AcwBitmap acwBitmap)
        {
            // The stride is 3 bytes per pixel times the width; for example, a width of 320 gives
            // 960. The Bitmap reads directly from the array's address, so the array must stay
            // pinned and alive for as long as the bitmap is in use.
            Bitmap bitmap = new Bitmap(acwBitmap.Width, acwBitmap.Height, 3 * acwBitmap.Width, System.Drawing.Imaging.PixelFormat.Format24bppRgb, Marshal.UnsafeAddrOfPinnedArrayElement(acwBitmap.Bitmap, 0));

            return bitmap;
        }

        private Bitmap BitmapFromBytes(byte[] data)
        {
            // Builds a 320x240 grey image. Each output pixel reads one byte, and each 128-pixel
            // step moves the source index. For example, pixel (256, 128) gives x=2 and y=1, so the
            // index is 4*3 + 3*960 = 2892, and R, G and B all take that byte's value.
            Bitmap bitmap = new Bitmap(320, 240);
            for (int yy = 0; yy < 240; yy++)
            {
                for (int xx = 0; xx < 320; xx++)
                {
                    double x = xx / 128.0;
                    double y = yy / 128.0;
                    double f = data[(int)(x + 2) * 3 + (int)(y + 2) * 320 * 3 + 0] / 255.0;
                    bitmap.SetPixel(xx, yy, Color.FromArgb((int)(255 * f), (int)(255 * f), (int)(255 * f)));
                }
            }

            return bitmap;
        }

		void ShadowKeyControl_MouseDown(object sender, MouseEventArgs m)
        {
        }

		void ShadowKeyControl_MouseUp(object sender, MouseEventArgs m)
		{
            // Buttons under the release point are updated before the radio buttons are toggled.
            UpdateButtons(m, (int)0x8000);
            
            foreach (Control o in Program.inputControlList)
            {
                // Every entry must be a PanelContainer, or pc is null and reading its Controls
                // throws.
                PanelContainer pc = o as PanelContainer;
				
                foreach (Control oo in pc.Controls)
                {
                    if (oo is RadioButton)
                    {
                        RadioButton rb = (RadioButton)oo;
                        if (rb.Name == "lcdClick")
                        {
                            rb.Checked = !rb.Checked;
                            // If no panel has the container's name, the input is not set, but the
                            // toggle and the log lines still run.
                            UsbPanel panel = UsbPanel.GetPanelByName(pc.PanelName);
                            if (panel != null)
                            {
                                panel.SetDigitalInputValue(displayItemId, 1);
                            }
                            LogManager.error.WriteMessage(ELogType.kLogDebug, 7, 0, "Set checked to ", rb.Checked);
                            LogManager.error.WriteMessage(ELogType.kLogDebug, 7, 0, "Touch at ", m.X, ", ", m.Y);
                        }
                    }
                }
            }
        }

        private void UpdateButtons(MouseEventArgs m, int state)
        {
            foreach (OnScreenButton button in _buttons)
            {
                // Overlapping buttons that contain the point are all updated.
                if (button.HitTest(m.X, m.Y))
                {
                    OnButtonState(button, state);
                }
            }
        }

        /// <summary>
        /// Virtual, so a subclass can replace how a button state reaches the panel. The panel is
        /// found by this control's PanelId, not the button's.
        /// </summary>
        public virtual void OnButtonState(OnScreenButton button, int state)
        {
            UsbPanel.GetPanelById(displayPanelId).SetDigitalInputValue(button.ItemId, state);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
        }
		#endregion
	}
}
