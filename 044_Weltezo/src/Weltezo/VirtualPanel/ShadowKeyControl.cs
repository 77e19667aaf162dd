#region Using Directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

using Weltezo.Acw.UsbExpert;
using UsbBridge;
#endregion

namespace Weltezo.VirtualPanel
{
	/// <summary>
	/// Summary description for ShadowKeyControl.
	/// </summary>
	public class ShadowKeyControl : FastDrawControl
	{
		private UsbPanelBridge usbBridge;
		private global::Imaging.ImageCache imageCache;

		private int displayPanelId = 0;
		private string displayPanelName = "";
		private int displayItemId = 0;

		private string displayType  = "";

		private string displayButtonText  = "";
		private string displayButtonTextColour = "";
		private float displayButtonFontSize = 12.0f;

		private Image displayImage;
		private Image AltDisplayImage;

		private int displayLedState = 0;
		private string displayLedType = "";
		private string displayLedPos = "";

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Colour and font size arrive as strings from the definition and are normalised here,
		/// before the first SetBitmap call.
		/// </summary>
		public ShadowKeyControl(int panelId, string panelName, int bid, string type,
			string buttonText, string buttonTextColour, string fontsize, 
			int ledID, string ledType, string ledPos)
		{
			MouseDown += new MouseEventHandler(this.ShadowKeyControl_MouseDown);
			MouseUp += new MouseEventHandler(this.ShadowKeyControl_MouseUp);
			DoubleClick += new EventHandler(this.ShadowKeyControl_DoubleClick);

			displayPanelId = panelId;
			displayPanelName = panelName;
			displayItemId = bid;
			displayType = type;
			displayButtonText = buttonText;
			displayButtonTextColour = buttonTextColour;

			// Any colour not given as a '#' string falls back to white, so only '#'-prefixed
			// strings reach parseColour.
			if (!(displayButtonTextColour.StartsWith("#")))
			{
				displayButtonTextColour = "#FFFFFF";
			}
			// convert fontsize from a string to a float
			float sizetest;
			// Invariant culture makes "10.5" parse the same under any system locale. Null, empty
			// or unparseable input gives 24, not the field's 12 default.
			bool convert = Single.TryParse(fontsize,NumberStyles.Float,CultureInfo.InvariantCulture,out sizetest);
			
			if (convert == true)
			{
				displayButtonFontSize = sizetest;
			}
			else
			{
				displayButtonFontSize = 24.0f;
			}

			// ledID is stored as the LED state. A value of 0 means no LED is drawn and the image
			// is chosen by button text.
			displayLedState = ledID;
			displayLedType = ledType;
			displayLedPos = ledPos;

            // Do this here to ensure correct bitmaps are displayed immediately
            SetBitmap();
		}

        public int PanelId
        {
            get { return displayPanelId; }
            set { displayPanelId = value; }
        }

        public string PanelName
        {
            get { return displayPanelName; }
            protected set { displayPanelName = value; }
        }

		/// <summary>
		/// Loads the key image on demand if it has not been set yet.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (displayImage == null)
			{
                SetBitmap();
            }
			
			e.Graphics.DrawImageUnscaled(displayImage, 0, 0);
		}

		/// <summary>
		/// Draws the key label and the LED state.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (displayImage == null)
			{
                SetBitmap();
            }

			using(var brush = new SolidBrush(parseColour(displayButtonTextColour)))
			{
				// Add text label
				using (var font = new Font("verdana", displayButtonFontSize)) {
					// The label is centred in a fixed 48x48 box, whatever the control's actual
					// size.
					e.Graphics.DrawString(displayButtonText, font, brush, new RectangleF(0, 0,
																						 48, 48), new StringFormat {
						Alignment = StringAlignment.Center,
						LineAlignment = StringAlignment.Center,
					});
				}
			}
			// Add LED state to panel if required
			if (displayLedState > 0)
			{
				// Positions assume a 48 px key. Right and Bottom use 48-14 = 34, placing the LED
				// 14 px in from that edge. An unknown position string falls back to Top.
				int ledxpos = 0; int ledypos = 0;

				if(displayLedPos == "Left")
				{
					ledxpos = 2;
					ledypos = 24;
				}
				else if (displayLedPos == "Right")
				{
					ledxpos = 48-14;
					ledypos = 24;
				}
				else if (displayLedPos == "Top")
				{
					ledxpos = 24;
					ledypos = 2;
				}
				else if (displayLedPos == "Bottom")
				{
					ledxpos = 24;
					ledypos = 48-14;
				}
				else
				{
					// default to top
					ledxpos = 24;
					ledypos = 2;
				}

				// "Tally" LEDs map only states 0-2, and any other value keeps displayLed1. Other
				// types map 0-8, and any other value keeps displayLed0.
				if (displayLedType == "Tally")
				{
					Image displayLED;
					displayLED = displayLed1;
					switch (displayLedState)
					{
						case 0: displayLED = displayLed0; break;
						case 1: displayLED = displayLed1; break;
						case 2: displayLED = displayLed2; break;
					}
					e.Graphics.DrawImageUnscaled(displayLED, ledxpos, ledypos);
				}
				else
				{
					Image displayLED;
					displayLED = displayLed0;
					switch (displayLedState)
					{
						case 0: displayLED = displayLed0; break;
						case 1: displayLED = displayLed1; break;
						case 2: displayLED = displayLed2; break;
						case 3: displayLED = displayLed3; break;
						case 4: displayLED = displayLed4; break;
						case 5: displayLED = displayLed5; break;
						case 6: displayLED = displayLed6; break;
						case 7: displayLED = displayLed7; break;
						case 8: displayLED = displayLed8; break;
					}
					e.Graphics.DrawImageUnscaled(displayLED, ledxpos, ledypos);
				}

			}
		}

		/// <summary>
		/// Called by the protocol to set the LED state
		/// </summary>
		public void ButtonState(int buttonValue)
		{
			// Panel id 0 marks a key not bound to a panel, so protocol updates are dropped and the
			// old state stays.
			if (displayPanelId == 0)
			{ return; }

			// The state must be stored before SetBitmap, because the chosen resource name depends
			// on it.
			displayLedState = buttonValue;
            // Reset the image
            SetBitmap();
            Invalidate();
		}

		/// <summary>
		/// Lookup order: with LED state &gt; 0, type plus state (type "key", state 2 gives
		/// "Weltezo.VirtualPanel.Resources.key2" plus extension); otherwise the button text. Then
		/// type plus "_up", then "button_up". AltDisplayImage is only assigned on that last step.
		/// </summary>
		private void SetBitmap()
		{
            bool bitmapLoaded = false;

            // So see if we have a matching button graphic Id so look for another 
            // bitmap that will also work
            string resourcePath = @"Weltezo.VirtualPanel.Resources.";
            string filename = resourcePath + displayButtonText + bitmapExtension;

            if (displayLedState > 0)
            {
                filename = resourcePath + displayType + displayLedState.ToString() + bitmapExtension;
            }

            displayImage = LoadBitmap(filename);
            if (displayImage != null)
            {
                // bitmapLoaded is always false at this point, so negating it sets it to true.
                bitmapLoaded = !bitmapLoaded;
            }

            if (bitmapLoaded == false)
            {
                // Get the type bitmap
                filename = resourcePath + displayType + "_up" + bitmapExtension;
                displayImage = LoadBitmap(filename);
                if (displayImage != null)
                {
                    bitmapLoaded = !bitmapLoaded;
                }
            }
            if (bitmapLoaded == false)
            {
                // Get the generic fall back bitmap
                filename = resourcePath + "button_up" + bitmapExtension;

                displayImage = LoadBitmap(filename);
                if (displayImage == null)
                {
                    filename = "None";
                }

                // The second Image is for mouse down
                AltDisplayImage = LoadBitmap(filename);
            }
        }

		void ShadowKeyControl_MouseDown(object sender, MouseEventArgs m)
		{
			// Mouse input is ignored for keys with panel id 0.
			if (displayPanelId == 0)
			{ return; }
		}


		void ShadowKeyControl_MouseUp(object sender, MouseEventArgs m)
		{
			if (displayPanelId == 0)
			{ return; }
		}
		
		void ShadowKeyControl_DoubleClick(object sender, EventArgs m)
		{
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
