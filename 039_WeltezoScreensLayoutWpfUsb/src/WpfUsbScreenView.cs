/*
 * Renders a WPF screen view to PNG images and sends them to one screen on a USB panel, and turns
 * the panel's touches back into button events. The constructor starts a private STA thread with
 * its own dispatcher, and the view lives on that thread. After the connector is assigned,
 * connector events request the screen's size, and the size replies allocate the frame buffer. Show
 * starts a one-shot timer that rearms itself after each tick. Each tick renders on the view's
 * thread and sends the frame whenever layout changes or redraw requests have set the shared
 * repaint flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Weltezo.Acw.UsbExpert;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Framework;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Layout.WpfUsb.Controls;

namespace Weltezo.Screens.Layout.WpfUsb
{
    /// <summary>
    /// A WPF screen view customised for display of a screen on a USB device.
    /// </summary>
    public class WpfUsbScreenView : IScreenView, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// A single-fire timer that PaintScreen rearms in its finally block, so ticks never
        /// overlap. It is created in Show and disposed in StopDrawing.
        /// </summary>
        private Timer redrawTimer;
        /// <summary>
        /// Holds the latest PNG-encoded frame. It is replaced on a size change and read by the
        /// sender, always under bufferLock.
        /// </summary>
        private MemoryStream backBuffer;
        /// <summary>
        /// The private STA thread and its dispatcher own the view. Any access to View must be
        /// marshalled through them.
        /// </summary>
        private Thread uiThread;
        private Dispatcher uiDispatcher;
        private ScreenView view;
        private int hardwareIndex;
        private object bufferLock = new object();
        private int screenWidth;
        private int screenHeight;
        private double dpiScaleFactor = 1.0d;
        private int screenId = -1;
        /// <summary>
        /// Buttons that received a synthetic press. Each one gets a release on the next touch up,
        /// and then the list is cleared.
        /// </summary>
        private List<UIElement> touchCapturedControls = new List<UIElement>();
        private AcwScreenConnector acwConnector;
        /// <summary>
        /// Set by layout updates, RedrawScreen and size changes on other threads, and read and
        /// cleared by the timer callback.
        /// </summary>
        private bool rePaintRequired = true;


        #endregion

        #region Public Constants

        /// <summary>
        /// Gets the minimum time between screen redraws to throttle screen
        /// update packets being sent to the device.
        /// </summary>
        public static readonly TimeSpan MaxScreenRefreshPeriod = TimeSpan.FromMilliseconds(80);

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates an instance of WPF USB screen view.  This must be called on the WPF UI thread.
        /// </summary>
        public WpfUsbScreenView(int panelId, int panelIndex, string group, int index, double dpiScaleFactor = 1.0d)
        {
            // The connector is still null here, so this setter sends no request. The size request
            // is made later, when a connector is assigned.
            ScreenId = panelId;
            ScreenGroup = group;
            ScreenIndex = index;
            this.HardwareIndex = panelIndex;
            this.DpiScaleFactor = dpiScaleFactor;

            // Blocks the constructor until the new thread has captured its dispatcher. Without it,
            // uiDispatcher could still be null at the Invoke below.
            ManualResetEvent dispatcherReadyEvent = new ManualResetEvent(false);
            uiThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // CurrentDispatcher creates a dispatcher bound to this new thread, not to the
                    // caller's thread.
                    uiDispatcher = Dispatcher.CurrentDispatcher;
                    var exceptionManger = ExceptionManager.Manager as WindowsExceptionManager;
                    if (exceptionManger != null)
                    {
                        exceptionManger.Register(uiDispatcher);
                    }
                    // Signalled before Run, because Run blocks until the dispatcher shuts down.
                    dispatcherReadyEvent.Set();
                    // Runs the message loop until StopDrawing calls InvokeShutdown.
                    Dispatcher.Run();
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Critical);
                    throw;
                }
               
            }));

            // WPF elements require a single-threaded apartment.
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();

            dispatcherReadyEvent.WaitOne();

            // The view is created on the private thread so it belongs to that dispatcher. It gets
            // a scale of 1.0, and the DPI scale is applied as a layout transform instead.
            uiDispatcher.Invoke(() =>
            {
                View = new ScreenView(panelId, group, index, 1.0d);
                View.LayoutTransform = new ScaleTransform(DpiScaleFactor, DpiScaleFactor);
            });
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Invoke Procedure to the dispatcher thread
        /// </summary>
        public void InitialiseLayout()
        {
            // Invoke blocks the caller until the layout has been built on the view's thread. The
            // manager calls this right after adding the screen.
            View.Dispatcher.Invoke(() =>
            {
                View.SetScreenLayout();
            });
        }

        /// <summary>
        /// Connects the screen to the device and begins redrawing the screen.
        /// </summary>
        public void Show()
        {
            // A second Show call does nothing while the timer exists.
            if (this.redrawTimer == null)
            {
                this.redrawTimer = new Timer(PaintScreen);
                // The first tick comes after one second. A zero period means a single fire, and
                // PaintScreen arms each later tick.
                this.redrawTimer.Change(TimeSpan.FromSeconds(1), TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Disposes of the screen view.
        /// </summary>
        public void Dispose()
        {
            // StopDrawing detaches the connector events and ends the view thread, so no callbacks
            // arrive while the rest is torn down.
            this.StopDrawing();
            if (backBuffer != null)
            {
                backBuffer.Dispose();
                backBuffer = null;
            }
            this.AcwConnector = null;
            this.MenuStack = null;
            this.ControlFactory = null;
            this.View.Dispose();
        }

        #endregion


        #region Protected Members
        
        /// <summary>
        /// Gets or sets the wpf screen view to paint on the device
        /// </summary>
        protected ScreenView View
        {
            get { return view; }
            set
            {
                // The handler moves from the old view to the new one, so only the current view's
                // layout changes request repaints.
                if (view != value)
                {
                    if (view != null)
                    {
                        view.LayoutUpdated -= View_LayoutUpdated;
                    }
                    view = value;
                    if (view != null)
                    {
                        view.LayoutUpdated += View_LayoutUpdated;
                    }
                }
            }
        }

        private void View_LayoutUpdated(object sender, EventArgs e)
        {
            // Raised on the view's thread. The flag is consumed by the timer callback on a pool
            // thread.
            this.rePaintRequired = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the screen group this view belongs to
        /// </summary>
        public string ScreenGroup { get; set; }
        
        /// <summary>
        /// Gets the index of this view in the screen group
        /// </summary>
        public int ScreenIndex { get; set; }

        /// <summary>
        /// Gets or sets the dpi x scale of the screen that this view is displayed on
        /// </summary>
        public double DpiScaleFactor
        {
            get { return dpiScaleFactor; }
            private set
            {
                // The transform is rebuilt only when the value changes. In the constructor View is
                // still null, so the Invoke there applies the transform.
                if (dpiScaleFactor != value)
                {
                    dpiScaleFactor = value;

                    if (View != null)
                    {
                        // A uniform scale, so a factor of 2 draws the content at twice its layout
                        // size on the device.
                        View.LayoutTransform = new ScaleTransform(dpiScaleFactor, dpiScaleFactor);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the control factories in this screen
        /// </summary>
        public Dictionary<string, ScreenControlFactory> ControlFactory
        {
            get { return View.ControlFactory; }
            set { View.ControlFactory = value; }
        }

        /// <summary>
        /// Registers a menu stack to control this screen
        /// </summary>
        public MenuStack MenuStack
        {
            get { return View.MenuStack; }
            set { View.MenuStack = value; }
        }

        /// <summary>
        /// Gets the device ID at which this screen view will be displayed at
        /// </summary>
        public int ScreenId
        {
            get { return screenId; }
            set
            {
                // Each change asks a live device for this screen's properties again. The reply
                // arrives in AcwScreen_OnNewProperties.
                screenId = value;
                if (AcwConnector != null)
                {
                    if (AcwConnector.AcwScreen.IsAlive())
                    {
                        AcwConnector.AcwScreen.RequestProperties(new UsbPanelItem(screenId, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the index of this screen on the device
        /// </summary>
        public int HardwareIndex
        {
            get
            {
                return hardwareIndex;
            }
            set
            {
                hardwareIndex = value;
            }
        }

        /// <summary>
        /// Gets the screen width of the device
        /// </summary>
        public int ScreenWidth
        {
            get { return screenWidth; }
            set
            {
                // A repeated value is ignored. A change queues a buffer rebuild on the view's
                // thread.
                if (screenWidth != value)
                {
                    screenWidth = value;

                    OnScreenSizeChanged();
                }
            }
        }

        /// <summary>
        /// Gets the screen height of the device
        /// </summary>
        public int ScreenHeight
        {
            get { return screenHeight; }
            set {
                if (screenHeight != value)
                {
                    screenHeight = value;

                    OnScreenSizeChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the Usb connector for the Acw framework
        /// </summary>
        public AcwScreenConnector AcwConnector
        {
            get { return acwConnector; }
            set
            {
                if (acwConnector != value)
                {
                    // Handlers are removed from the old connector before being added to the new
                    // one, so events from a replaced connector stop reaching this view.
                    if (acwConnector != null)
                    {
                        acwConnector.Connected -= acwConnector_Connected;
                        acwConnector.AcwHub.ChannelConnected -= AcwHub_ChannelConnected;
                        acwConnector.AcwHub.OnPanelConnected -= AcwHub_OnPanelConnected;

                        acwConnector.AcwScreen.OnNewProperties -= AcwScreen_OnNewProperties;
                        acwConnector.AcwScreen.OnTouchOperation -= AcwScreen_OnTouchOperation;
                    }
                    acwConnector = value;
                    if (acwConnector != null)
                    {
                        acwConnector.Connected += acwConnector_Connected;
                        acwConnector.AcwHub.ChannelConnected += AcwHub_ChannelConnected;
                        acwConnector.AcwHub.OnPanelConnected += AcwHub_OnPanelConnected;

                        acwConnector.AcwScreen.OnNewProperties += AcwScreen_OnNewProperties;
                        acwConnector.AcwScreen.OnTouchOperation += AcwScreen_OnTouchOperation;
                    }
                    // Runs after every change, including a change to null, where InitialiseScreen
                    // does nothing.
                    this.InitialiseScreen();
                }
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Called by the connector on its own thread. It keeps only the touches for this panel id
        /// and hardware index and passes them to the view's thread without waiting. Errors are
        /// logged rather than thrown back into the connector.
        /// </summary>
        private void AcwScreen_OnTouchOperation(List<TouchValue> values)
        {
            try
            {
                if (uiDispatcher != null)
                {
                    // ToList materialises the filter before the list is handed to another thread.
                    var actionable = values.Where(item => item.PanelId == ScreenId && item.ItemId == HardwareIndex).ToList();
                    if (actionable.Any())
                    {
                        uiDispatcher.BeginInvoke(new Action<IEnumerable<TouchValue>>(this.ProcessTouchOperation), actionable);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Critical);
            }
        }

        /// <summary>
        /// Processes touch down messages from the screen and converts to stylus events for controls.
        /// </summary>
        /// <param name="touches">Touches to process</param>
        protected void ProcessTouchOperation(IEnumerable<TouchValue> touches)
        {
            foreach (TouchValue values in touches)
            {
                Point p = Mouse.GetPosition(View);

                // Device coordinates are divided by the scale to reach view coordinates, so with a
                // factor of 1.5 a touch at x = 300 hits x = 200.
                double posX = values.PositionX * ( 1 / this.DpiScaleFactor);
                double posY = values.PositionY * ( 1 / this.DpiScaleFactor);

                if (values.Operation == TouchValue.TouchOperation.TouchDown)
                {
                    // Hit testing happens only on touch down, and the nearest ButtonBase ancestor
                    // of the visual that was hit receives the event.
                    var result = VisualTreeHelper.HitTest(View, new Point(posX, posY));

                    if (result?.VisualHit != null)
                    {
                        var button = VisualTreeHelperExtended.FindVisualParent<ButtonBase>(result?.VisualHit);

                        if (button != null)
                        {
                            // Controls can tell these events from real mouse input by this
                            // argument type, as the button overrides in the controls namespace do.
                            var args = new WpfUsbMouseButtonEventArgs(MouseButton.Left)
                            {
                                UsbTimeStamp = values.TimeStamp,
                                PanelId = values.PanelId,
                                TouchId = values.ItemId,
                                TouchPositionX = posX,
                                TouchPositionY = posY,
                                RoutedEvent = Mouse.MouseDownEvent,
                                Source = button,
                            };

                            button.RaiseEvent(args);
                            // Remembered so the release reaches this button even if the finger has
                            // moved away from it.
                            touchCapturedControls.Add(button);
                        }
                    }
                }
                else if (values.Operation == TouchValue.TouchOperation.TouchUp)
                {
                    // A touch up goes to every captured button whatever its TouchId or position,
                    // and reports the release coordinates.
                    foreach (var control in touchCapturedControls)
                    {
                        var args = new WpfUsbMouseButtonEventArgs(MouseButton.Left)
                        {
                            UsbTimeStamp = values.TimeStamp,
                            PanelId = values.PanelId,
                            TouchId = values.ItemId,
                            TouchPositionX = posX,
                            TouchPositionY = posY,
                            RoutedEvent = Mouse.MouseUpEvent,
                            Source = control,
                        };

                        control.RaiseEvent(args);
                    }

                    touchCapturedControls.Clear();
                }
            }
        }


        /// <summary>
        /// A reconnect repeats the screen setup. Errors are logged and not thrown into the
        /// connector.
        /// </summary>
        private void acwConnector_Connected(object sender, EventArgs e)
        {
            try
            {
                this.InitialiseScreen();
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Critical);
            }
        }

        /// <summary>
        /// Marks the screen as requiring a redraw
        /// </summary>
        public void RedrawScreen()
        {
            // Only sets the flag. The frame is drawn on the next timer tick.
            this.rePaintRequired = true;
        }

        private void StopDrawing()
        {
            // Detaches from the connector first, so no touch or property events queue more work
            // during shutdown.
            this.AcwConnector = null;

            if (uiDispatcher != null)
            {
                // InvokeShutdown ends Dispatcher.Run so the private thread can exit.
                uiDispatcher.InvokeShutdown();
                uiDispatcher = null;
            }

            if (uiThread != null)
            {
                // Waits up to five seconds for the thread to end before aborting it.
                if (false == uiThread.Join(TimeSpan.FromSeconds(5)))
                {
                    uiThread.Abort();
                }
                uiThread = null;
            }

            // The timer is disposed last. If a tick is running, its rearm hits
            // ObjectDisposedException, which PaintScreen swallows.
            if (redrawTimer != null)
            {
                redrawTimer.Dispose();
                redrawTimer = null;
            }
        }


        private void AcwScreen_OnNewProperties(List<ScreenProperties> value)
        {
            try
            {
                if (uiDispatcher != null)
                {
                    // Queued at Background priority, behind layout and input work on the view's
                    // thread.
                    uiDispatcher.BeginInvoke(new Action<IEnumerable<ScreenProperties>>(UpdateScreenSize), DispatcherPriority.Background, new object[] { value });
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Critical);
            }
        }

        private void UpdateScreenSize(IEnumerable<ScreenProperties> screens)
        {
            foreach(var screen in screens)
            {
                if (screen != null)
                {
                    // Only properties for this panel's screen at this index apply. Width and height
                    // each queue their own rebuild when they change.
                    if (this.ScreenId == screen.PanelId && this.HardwareIndex == screen.Index)
                    {
                        this.ScreenWidth = screen.Width;
                        this.ScreenHeight = screen.Height;
                    }
                }
            }
        }

        private void AcwHub_ChannelConnected(object sender, EventArgs e)
        {
            try
            {
                this.InitialiseScreen();
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Critical);
            }
        }

        /// <summary>
        /// Only a connect event for this view's panel id repeats the setup.
        /// </summary>
        private void AcwHub_OnPanelConnected(PanelInformation value)
        {
            try
            {
                if (value.PanelId == this.ScreenId)
                {
                    this.InitialiseScreen();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Critical);
            }
        }

        /// <summary>
        /// Does nothing unless a connector is set and its screen is alive. It sets layer
        /// visibility, requests the size (whose reply leads to UpdateScreenSize and the buffer),
        /// then requests a redraw.
        /// </summary>
        private void InitialiseScreen()
        {
            if (this.AcwConnector != null)
            {
                if (this.AcwConnector.AcwScreen.IsAlive())
                {
                    this.AcwConnector.AcwScreen.LayerVisibility(new PanelItemValue(ScreenId, 0, 2));

                    // Request the size of the device screen
                    this.AcwConnector.AcwScreen.RequestProperties(new UsbPanelItem(screenId, 0));
                    this.RedrawScreen();
                }
            }
        }

        /// <summary>
        /// Invokes a recalculation of the screen layout to fit the new screen
        /// size of the device.
        /// </summary>
        protected virtual void OnScreenSizeChanged()
        {
            // The width and height setters both call this, so a size update that changes both
            // queues two rebuilds.
            uiDispatcher.BeginInvoke(new VoidHandler(this.ProcessScreenSizeChanged), DispatcherPriority.Background);
        }

        private void ProcessScreenSizeChanged()
        {
            // Waits for both dimensions. For example, a reply of 480 × 272 sets both values on
            // this thread before either queued call runs, so each queued call sees 480 × 272.
            if (this.ScreenWidth > 0 && this.ScreenHeight > 0)
            {
                lock (bufferLock)
                {
                    if (backBuffer != null)
                    {
                        backBuffer.Dispose();
                    }

                    // The initial capacity is 4 bytes per Pbgra32 pixel, so 480 × 272 gives 522240
                    // bytes. The PNG is written into this stream, which grows if needed.
                    backBuffer = new MemoryStream(screenWidth * screenHeight * 4);
                }
                
                this.RedrawScreen();
            }

        }

        /// <summary>
        /// Runs on a thread-pool thread from the timer.
        /// </summary>
        private void PaintScreen(object state)
        {
            try
            {
                if (rePaintRequired)
                {
                    // Cleared before painting so a request made during the paint is kept for the
                    // next tick. Also cleared when the size or buffer is not ready yet. The later
                    // size update sets it again.
                    rePaintRequired = false;
                    if (ScreenWidth > 0 && ScreenHeight > 0 && backBuffer != null)
                    {
                        // Rendering must happen on the view's dispatcher. Invoke blocks this timer
                        // thread until the frame is encoded.
                        uiDispatcher.Invoke(() =>
                        {
                            lock (bufferLock)
                            {
                                // At 96 dpi one device-independent unit is one pixel, so the
                                // bitmap matches the device resolution exactly.
                                RenderTargetBitmap viewBitmap = new RenderTargetBitmap(ScreenWidth, ScreenHeight, 96.0d, 96.0d, PixelFormats.Pbgra32);
                                // Measure and Arrange lay the view out at the device size before
                                // it is rendered.
                                View.Measure(new Size(ScreenWidth, ScreenHeight));
                                View.Arrange(new Rect(new Size(ScreenWidth, ScreenHeight)));

                                viewBitmap.Render(View);

                                PngBitmapEncoder encoder = new PngBitmapEncoder();
                                encoder.Frames.Add(BitmapFrame.Create(viewBitmap));
                                // Rewinding and truncating the stream keeps bytes from a longer
                                // previous frame from trailing the new PNG.
                                backBuffer.Seek(0, SeekOrigin.Begin);
                                backBuffer.SetLength(0);

                                encoder.Save(backBuffer);
                                
                            }
                        });
                        if (AcwConnector != null)
                        {
                            if (AcwConnector.AcwScreen.IsAlive())
                            {
                                lock (bufferLock)
                                {
                                    // ToArray copies the frame under the lock, so a size change
                                    // cannot replace the buffer mid-copy.
                                    AcwConnector.AcwScreen.DrawScreen(new ScreenImage(ScreenId, HardwareIndex, new AcwBitmap(backBuffer.ToArray())));
                                }
                            }
                        }

                    }
                }
            }
            catch (TaskCanceledException)
            { 
            }
            catch (Exception ex)
            {
                // Other failures are logged. The finally block still rearms the timer, so drawing
                // continues.
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
            finally
            {
                try
                {
                    // Read into a local once, because StopDrawing may set the field to null from
                    // another thread.
                    var timer = this.redrawTimer;
                    if (timer != null)
                    {
                        // Rearms the single fire. The next tick comes 80 ms after this one ends,
                        // so frames are sent at most once per 80 ms plus the paint time.
                        timer.Change(MaxScreenRefreshPeriod, TimeSpan.Zero);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// Parameterless delegate that BeginInvoke uses to queue ProcessScreenSizeChanged.
        /// </summary>
        private delegate void VoidHandler();

        #endregion
    }
}
