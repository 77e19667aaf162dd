/*
 * Represents one key switch on a virtual panel, holding a panel id, a panel name and three item
 * ids. Each key press steps a counter shared by all instances through four states, writes each
 * state as a pair of values into a shared panel data array, and repaints. evt_KeyswitchStateEvent
 * reads the digital input for the first item id, posts a status-bar message when that value
 * changes, and repaints for positive values. SetKeyState stores a state supplied from outside and
 * repaints.
 */
#region Using Directives

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Weltezo.Acw.UsbExpert;
using Weltezo.General.ExceptionHandling;
using UsbBridge;
using VirtualPanel.Controllers;

#endregion

namespace Weltezo.VirtualPanel
{
	/// <summary>
	/// Summary description for KeySwitchControl.
	/// </summary>
	public class KeySwitchControl : System.Windows.Forms.UserControl
	{
		private UsbPanelBridge usbBridge;
		private global::Imaging.ImageCache imageCache;
		private VirtualPanelController controller;

		private int displayPanelId = 0;
		private string displayPanelName = "";
		/// <summary>
		/// Filled in order from the constructor's bid1, bid2 and bid3.
		/// </summary>
		private int[] displayItemId = new int[3] { 0, 0, 0 };

		private Image[] displayImage = new Image[3] { null, null, null };

        /// <summary>
        /// Stays -1 until SetKeyState is called.
        /// </summary>
        private int displayState = -1;
        /// <summary>
        /// Starts at -1, so the first reading other than -1 always posts a status message.
        /// </summary>
        private int lastUpdate = -1;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public KeySwitchControl(int panelId, string panelName,
			int bid1, int bid2, int bid3)
		{
            LogManager.error.WriteMessage(ELogType.kLogDebug, 7, 0, "KeySwitchControl:", bid1, bid2, bid3 );
        
			MouseDown += new MouseEventHandler(this.JoyButton_MouseDown);
            KeyDown += new KeyEventHandler(KeySwitchControl_KeyDown);
            MouseUp += new MouseEventHandler(this.JoyButton_MouseUp);

            displayPanelId = panelId;
			displayPanelName = panelName;
			displayItemId[0] = bid1;
			displayItemId[1] = bid2;
			displayItemId[2] = bid3;
		}

        /// <summary>
        /// Static, so every KeySwitchControl shares one position in the four-step cycle.
        /// </summary>
        static int keyPressCount = 0;

        void KeySwitchControl_KeyDown(object sender, KeyEventArgs m)
        {
            keyPressCount++;
            // Tracing from a fresh start: press 1 writes (1, 0), press 2 writes (2, 0), press 3
            // writes (0, 1), and press 4 leaves the count at 4 % 4 = 0 and writes (0, 0), after
            // which the cycle repeats.
            switch(keyPressCount % 4)
            {
                case 0:
                    UsbPanelItem.DisplayPanels[19].PanelData[126] = 0;
                    UsbPanelItem.DisplayPanels[19].PanelData[127] = 0;
                    break;
                case 1:
                    UsbPanelItem.DisplayPanels[19].PanelData[126] = 1;
                    UsbPanelItem.DisplayPanels[19].PanelData[127] = 0;
                    break;
                case 2:
                    UsbPanelItem.DisplayPanels[19].PanelData[126] = 2;
                    UsbPanelItem.DisplayPanels[19].PanelData[127] = 0;
                    break;
                case 3:
                    UsbPanelItem.DisplayPanels[19].PanelData[126] = 0;
                    UsbPanelItem.DisplayPanels[19].PanelData[127] = 1;
                    break;
            }
            Invalidate();
            
        }

		private void evt_KeyswitchStateEvent(UsbPanelItem data)
		{
			UsbPanel panel = UsbPanel.GetPanel(data.PanelID);
			// Items with PanelID 0 are ignored.
			if (data.PanelID != 0)
			{
				for (int itemIndex = 0; itemIndex < panel.DigitalInputs.Count; itemIndex++)
				{
					// Only an item whose BID equals the first stored id is acted on.
					if (data.BID == displayItemId[0])
					{
						int intensity = panel.GetDigitalInputValue(displayItemId[0]);

                        LogManager.error.WriteMessage(ELogType.kLogDebug, 7, 0, "KeySwitchControl:intensity ", intensity);

                        // Posts only on a change. For example, with the name "Key Panel" and a new
                        // reading of 3, spaces become '#' and the text is "#Key#Panel: 3".
                        if (lastUpdate != intensity)
                        {
                            lastUpdate = intensity;
                            GrandMA.PlayStatusBar.SetString("#" + displayPanelName.Replace(" ", "#") + ": " + intensity.ToString(), 1000, 0, false);
                        }

                        // Zero and negative readings update lastUpdate but cause no repaint.
                        if (intensity > 0)
                        {
                            Invalidate();
                        }
                    }
				}
			}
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

		public void SetKeyState(int state)
		{
			LogManager.error.WriteMessage(ELogType.kLogDebug, 7, 0, "KeySwitchControl:SetKeyState", state);

			displayState = state;
			Invalidate();
		}

		void JoyButton_MouseDown(object sender, MouseEventArgs m)
        {
			if (displayPanelId == 0)
			{ return; }
		}

		void JoyButton_MouseUp(object sender, MouseEventArgs m)
        {
			if (displayPanelId == 0)
			{ return; }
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
