using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Console.PanelHardware
{
	/// <summary>
	/// Panel item that stores additional attributes relevant to screens.
	/// 
	/// <para>
	/// These attributes are specific to the location on the physical output where the Titan screen
	/// should be rendererd to on the monitor.
	/// </para>
	/// </summary>
	public class ScreenPanelItem : PanelItem
	{
        /// <summary>
        /// Full screen by default until configured otherwise.
        /// </summary>
        private bool fullScreen = true;

        private bool exitOnClose;

        /// <summary>
        /// 1 means no scaling.
        /// </summary>
        private double dpiScaleFactor = 1D;

        /// <summary>
        /// Width and height stay 0 until set.
        /// </summary>
        private int width;

        private int height;


        /// <summary>
        /// Screen-specific settings are not constructor arguments. They keep their defaults until
        /// set through the properties.
        /// </summary>
        public ScreenPanelItem(int panelId, int panelItemId, string typename, string itemClassName, int index, string group, string caption)
            : base(panelId, panelItemId, typename, itemClassName, index, group, caption)
        {
        }

		/// <summary>
		/// Full screen
		/// </summary>
        public bool FullScreen
        {
            get { return fullScreen; }
            set { fullScreen = value; }
        }

		/// <summary>
		/// Exit when the screen is closed
		/// </summary>
        public bool ExitOnClose
        {
            get { return exitOnClose; }
            set { exitOnClose = value; }
        }


		/// <summary>
		/// Scale factor
		/// </summary>
        public double DpiScaleFactor
        {
            get { return dpiScaleFactor; }
            set { dpiScaleFactor = value; }
        }


		/// <summary>
		/// Width.
		/// </summary>
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

		/// <summary>
		/// Height.
		/// </summary>
        public int Height
        {
            get { return height; }
            set { height = value; }
        }

		/// <summary>
		/// Edid monitor identifier.
		/// </summary>
        public string EdidMonitorId
        {
        	// Null until set; no format is checked here.
        	get;
        	set;
        }
	}
}
