using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Weltezo.Acw.UsbExpert;

namespace Weltezo.Screens.Framework
{
    /// <summary>
    /// The GDI screen base: a control shown on a USB panel's screen. It takes its size from the
    /// panel's screen properties and sends its image to the panel through the ACW connector.
    /// </summary>
    public class Screen : UserControl
    {
        private int screenId = -1;
        private int hardwareIndex;
        private int screenWidth;
        private int screenHeight;
        private AcwScreenConnector acwConnector;

        /// <summary>
        /// The context of the thread that built the screen, where its controls are changed.
        /// </summary>
        private SynchronizationContext uiThread;

        public Screen()
        {
            uiThread = SynchronizationContext.Current;
        }

        /// <summary>
        /// The panel id of the screen in the USB panel service; setting it asks for that panel's
        /// screen size.
        /// </summary>
        public int ScreenId
        {
            get { return screenId; }
            set
            {
                screenId = value;
                RequestProperties();
            }
        }

        /// <summary>
        /// The index of this screen on its panel
        /// </summary>
        public int HardwareIndex
        {
            get { return hardwareIndex; }
            set { hardwareIndex = value; }
        }

        public int ScreenWidth
        {
            get { return screenWidth; }
            set
            {
                if (screenWidth != value)
                {
                    screenWidth = value;
                    OnScreenSizeChanged();
                }
            }
        }

        public int ScreenHeight
        {
            get { return screenHeight; }
            set
            {
                if (screenHeight != value)
                {
                    screenHeight = value;
                    OnScreenSizeChanged();
                }
            }
        }

        public AcwScreenConnector AcwConnector
        {
            get { return acwConnector; }
            set
            {
                if (acwConnector != value)
                {
                    if (acwConnector != null)
                    {
                        acwConnector.Connected -= acwConnector_Connected;
                        acwConnector.AcwScreen.OnNewProperties -= AcwScreen_OnNewProperties;
                    }
                    acwConnector = value;
                    if (acwConnector != null)
                    {
                        acwConnector.Connected += acwConnector_Connected;
                        acwConnector.AcwScreen.OnNewProperties += AcwScreen_OnNewProperties;
                    }
                    RequestProperties();
                }
            }
        }

        /// <summary>
        /// Runs the action now on the UI thread, else posts it there.
        /// </summary>
        public void BeginInvokeOnUiSynchronizationContextIfRequired(Action action)
        {
            if (uiThread == null || uiThread == SynchronizationContext.Current)
            {
                action();
            }
            else
            {
                uiThread.Post((o) => { action(); }, null);
            }
        }

        /// <summary>
        /// Sends the screen's current image to its panel, when the panel is connected and its size
        /// is known.
        /// </summary>
        public void RedrawScreen()
        {
            if (acwConnector != null && acwConnector.AcwScreen.IsAlive() && ScreenWidth > 0 && ScreenHeight > 0 && !IsDisposed)
            {
                using (Bitmap image = new Bitmap(ScreenWidth, ScreenHeight))
                {
                    DrawToBitmap(image, new Rectangle(0, 0, ScreenWidth, ScreenHeight));
                    acwConnector.AcwScreen.DrawScreen(new ScreenImage(ScreenId, HardwareIndex, new AcwBitmap(image)));
                }
            }
        }

        /// <summary>
        /// Called when ScreenWidth or ScreenHeight changes; the new size is drawn.
        /// </summary>
        protected virtual void OnScreenSizeChanged()
        {
            RedrawScreen();
        }

        private void RequestProperties()
        {
            if (acwConnector != null && acwConnector.AcwScreen.IsAlive())
            {
                acwConnector.AcwScreen.RequestProperties(new UsbPanelItem(screenId, 0));
            }
        }

        private void acwConnector_Connected(object sender, EventArgs e)
        {
            RequestProperties();
        }

        private void AcwScreen_OnNewProperties(List<ScreenProperties> values)
        {
            // Only this panel's screen at this index sizes the view.
            foreach (ScreenProperties properties in values)
            {
                if (properties != null && properties.PanelId == ScreenId && properties.Index == HardwareIndex)
                {
                    BeginInvokeOnUiSynchronizationContextIfRequired(() =>
                    {
                        ScreenWidth = properties.Width;
                        ScreenHeight = properties.Height;
                    });
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                AcwConnector = null;
            }
            base.Dispose(disposing);
        }
    }
}
