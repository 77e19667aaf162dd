using Weltezo.Screens.Framework;
using Weltezo.Screens.Layout.Wpf;

namespace Weltezo.Screens.Layout.WpfUsb
{
    /// <summary>
    /// Manages the WPF USB screens, providing
    /// support for connection/disconnection and
    /// screen initialisation.
    /// </summary>
    public class WpfUsbScreenManager : ScreenManager<WpfUsbScreenView, ScreenControl>
    {
        /// <summary>
        /// Creates a new WpfUsbScreenManager
        /// </summary>
        public WpfUsbScreenManager()
        {
            // Registered so that every screen added to this manager can create
            // DefaultScreenControl instances.
            AddControl<DefaultScreenControl>(new ScreenControlFactory<DefaultScreenControl>());
        }

        /// <summary>
        /// Gets or sets the Dpi scale factor for all screens managed by this
        /// manager.
        /// </summary>
        public double DpiScaleFactor { get; set; }

        /// <summary>
        /// One connector is shared by every screen. AddScreen hands it over only at creation, so
        /// replacing it later does not rewire screens that were already added.
        /// </summary>
        private AcwScreenConnector screenConnector = new AcwScreenConnector();

        /// <summary>
        /// Gets or sets the connector for the Acw framework
        /// </summary>
        public AcwScreenConnector ScreenConnector
        {
            get { return screenConnector; }
            set { screenConnector = value; }
        }

        /// <summary>
        /// Adds a screen to the manager.
        /// </summary>
        /// <param name="hardwareId">Id for the screen in the HID subscription framework</param>
        /// <param name="hardwareIndex">The index of the screen on the device</param>
        /// <param name="group">The name of the screen group to add the screen to</param>
        /// <param name="index">The index in the screen group</param>
        /// <param name="name">The screen name</param>
        /// <param name="dpiScaleFactor">The Dpi scale for the screen</param>
        /// <returns>A new USB screen instance</returns>
        public WpfUsbScreenView AddScreen(int hardwareId, int hardwareIndex, string group, int index, string name, double dpiScaleFactor)
        {
            WpfUsbScreenView s = new WpfUsbScreenView(hardwareId, hardwareIndex, group, index, dpiScaleFactor);
            // The connector is attached before the screen is registered, so the screen's device
            // event handlers exist from the start.
            s.AcwConnector = this.ScreenConnector;
            base.AddScreen(group, index, s);
            // Layout is set only after the screen is registered with the base manager. This call
            // blocks until the screen's own UI thread has applied it.
            s.InitialiseLayout();

            return s;
        }

        /// <summary>
        /// Connects to the device and shows all managed screens.
        /// </summary>
        public override void ShowAll()
        {
            // The connection is opened before the screens start their redraw timers, so their
            // first paint can reach the device.
            ScreenConnector.ConnectToAcw();
            base.ShowAll();
        }

        /// <summary>
        /// Invokes dispose method of the base class to dispose of all managed
        /// resources
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed
        /// of, false if not.</param>
        protected override void Dispose(bool disposing)
        {
            // The connector is closed only on an explicit Dispose, never on the finaliser path.
            if (disposing)
            {
                ScreenConnector.DisconnectFromAcw();
            }

            base.Dispose(disposing);
        }
        
    }
}
