/*
 * Hosts up to four capture renderers in a skinned screen control, showing either one view of the
 * selected camera or a four-way quad view. OnApplyTemplate collects the template panels and asks
 * the controller to open the visualiser asynchronously, and the callback OnVisualiserOpened fills
 * empty panels with CaptureHost instances. Property changes from the action system, project
 * changes from the controller and disposal all return to the dispatcher thread. There, hosts are
 * rebuilt by emptying the panels and running OnVisualiserOpened again. Disposal first closes the
 * visualiser, and the hosts and the base control are torn down only in the close callback.
 */
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Helper.Converter;
using Weltezo.Titan.Controllers.Console.CaptureVisualiser;
using System.Windows;
using System.Windows.Controls;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;
using System.Threading;
using System;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("CaptureVisualiser")]
    public class CaptureVisualiserControl : SkinableScreenControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty QuadViewModeProperty;
        public static readonly DependencyProperty SelectedCameraProperty;
        public static readonly DependencyProperty LoadingProperty;
        
        /// <summary>
        /// Registers the three dependency properties with defaults false, Camera_None and false. It
        /// also points the default style key at this type, so the theme style keyed by
        /// CaptureVisualiserControl supplies the template that holds the quad panels.
        /// </summary>
        static CaptureVisualiserControl()
        {
            QuadViewModeProperty = DependencyProperty.Register(
                "QuadViewMode",
                typeof(bool),
                typeof(CaptureVisualiserControl),
                new PropertyMetadata(false));
            SelectedCameraProperty = DependencyProperty.Register(
                "SelectedCamera",
                typeof(AvailableCameras),
                typeof(CaptureVisualiserControl),
                new PropertyMetadata(AvailableCameras.Camera_None));
            LoadingProperty =
                DependencyProperty.Register("Loading", typeof(bool), typeof(CaptureVisualiserControl),
                    new PropertyMetadata(false));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(CaptureVisualiserControl),
                new FrameworkPropertyMetadata(typeof(CaptureVisualiserControl)));

        }

        #endregion Dependency Properties

        /// <summary>
        /// Size of both parallel arrays: the host in slot i is added to panels[i]. The quad view
        /// fills all four slots, while the single view builds a host only in slot 0.
        /// </summary>
        private const int MaxHosts = 4;

        private CaptureHost[] hosts = new CaptureHost[MaxHosts];
        private Panel[] panels = new Panel[MaxHosts];
        /// <summary>
        /// Set when an open completes and cleared in Dispose. The project-change handler checks it,
        /// so a show is saved and the hosts rebuilt only while the visualiser is open.
        /// </summary>
        private bool visualiserOpened;
        private CaptureVisualiserController captureController;

        /// <summary>
        /// Binds Visibility to the nearest enclosing StackRegionWindowControl, combining its layout
        /// visibility and properties mode through the converter. The control therefore follows its
        /// region window with no code-behind.
        /// </summary>
        public CaptureVisualiserControl()
        {
            var vBind = new System.Windows.Data.Binding();
            vBind.RelativeSource = new System.Windows.Data.RelativeSource(
                System.Windows.Data.RelativeSourceMode.FindAncestor,
                typeof(StackRegionWindowControl), 1);
            vBind.Path = new PropertyPath(StackRegionWindowControl.LayoutWindowVisibilityProperty);

            var pBind = new System.Windows.Data.Binding();
            pBind.RelativeSource = new System.Windows.Data.RelativeSource(
                System.Windows.Data.RelativeSourceMode.FindAncestor,
                typeof(StackRegionWindowControl), 1);
            pBind.Path = new PropertyPath(StackRegionWindowControl.PropertiesModeProperty);

            var mBind = new System.Windows.Data.MultiBinding();
            mBind.Converter = new LayoutVisibilityToWpfVisibilityConverter();
            mBind.Bindings.Add(vBind);
            mBind.Bindings.Add(pBind);
            this.SetBinding(VisibilityProperty, mBind);
        }

        /// <summary>
        /// When called off the UI thread, it posts itself back to the dispatcher with the same
        /// arguments, so the switch and every dependency property write run on the dispatcher
        /// thread. Exceptions are logged, not rethrown.
        /// </summary>
        protected override void OnPropertyChanged(Menus.ActionParameterChangedEventArgs e)
        {
            try
            {
                if (this.Dispatcher.CheckAccess())
                {
                    base.OnPropertyChanged(e);

                    switch (e.PropertyId)
                    {
                        case "CaptureController":
                            this.CaptureController = (e.NewValue as CaptureVisualiserController);

                            break;

                        case "QuadViewMode":
                            // An unchanged value returns early, so panels are only re-laid out
                            // when the mode really flips. OnVisualiserOpened then adds any missing
                            // hosts and shows or hides panels 1 to 3.
                            if (QuadViewMode == ((bool)e.NewValue))
                            {
                                return;
                            }
                            QuadViewMode = (bool)e.NewValue;
                            OnVisualiserOpened(null);

                            break;

                        case "SelectedCamera":

                            // Compared before assignment, because SelectedCamera is overwritten
                            // next. Only the single view is rebuilt, since quad mode picks its
                            // cameras by panel index and not by SelectedCamera. In quad mode the
                            // new value is stored without a rebuild.
                            bool refresh = SelectedCamera != ((AvailableCameras)e.NewValue);

                            SelectedCamera = (AvailableCameras)e.NewValue;

                            if(refresh && !QuadViewMode)
                            {
                                RefreshHosts();
                            }
                            break;
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new OnPropertyChangedHandler(this.OnPropertyChanged), e);
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Disposes every host and clears its slot, posting itself to the dispatcher when called
        /// from another thread. Unlike RefreshHosts, it leaves the panels' children in place and
        /// builds nothing new.
        /// </summary>
        private void DestroyHosts()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Menus.VoidHandler)DestroyHosts);
                return;
            }

            for (int i = 0; i < MaxHosts; i++)
            {
                if (hosts[i] != null)
                {
                    hosts[i].Dispose();
                    hosts[i] = null;
                }
            }
        }
        /// <summary>
        /// Rebuilds all hosts. Each host is disposed and its panel emptied, because
        /// OnVisualiserOpened only creates a host in a panel with no children. It touches the
        /// panels directly, so both callers reach it on the dispatcher thread.
        /// </summary>
        private void RefreshHosts()
        {
            for (int i = 0; i < MaxHosts; i++)
            {
                if (hosts[i] != null)
                {
                    hosts[i].Dispose();
                    hosts[i] = null;
                }

                if(panels[i] != null)
                {
                    panels[i].Children.Clear();
                }
            }

            OnVisualiserOpened(null); 
        }

        /// <summary>
        /// Collects the template parts Quad_Screen_Panel_0 to Quad_Screen_Panel_3; a missing part
        /// leaves a null slot that the other methods skip. It then raises Loading and starts the
        /// asynchronous open, whose callback builds the hosts and lowers Loading again.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();

                for (int i = 0; i < MaxHosts; ++i)
                {
                    panels[i] = (Panel)this.GetTemplateChild("Quad_Screen_Panel_" + i);
                }

                // Show loading indicator while the visualizer opens.
                this.Loading = true;
                this.CaptureController.BeginOpenVisualiser(this.OnVisualiserOpened);
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Completion callback of the open, also called directly to redo the layout. It builds
        /// hosts only into empty panels, so repeated calls don't stack hosts. In single view, panel
        /// 0 gets one host for SelectedCamera and panels 1 to 3 are hidden, keeping any hosts they
        /// hold. In quad view, panel i gets a host for the camera cast from i, and every panel is
        /// shown.
        /// </summary>
        private void OnVisualiserOpened(object state)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new WaitCallback(OnVisualiserOpened), state);
                return;
            }

            this.Loading = false;

            // After disposal no new hosts are made, though Loading is still cleared and
            // visualiserOpened still set.
            if (!IsDisposed)
            {
                if (!QuadViewMode)
                {
                    if(panels[0] != null && panels[0].Children.Count == 0)
                    {
                        hosts[0] = new CaptureHost(SelectedCamera, CaptureController);
                        panels[0].Children.Add(hosts[0]);
                    }

                    for (int i = 1; i < MaxHosts; ++i)
                    {
                        if (panels[i] != null)
                        {
                            panels[i].Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < MaxHosts; ++i)
                    {
                        if (panels[i] != null)
                        {
                            if (panels[i].Children.Count == 0)
                            {
                                hosts[i] = new CaptureHost((AvailableCameras)i, CaptureController);
                                panels[i].Children.Add(hosts[i]);
                            }
                            panels[i].Visibility = Visibility.Visible;
                        }
                    }
                }
            }

            visualiserOpened = true;
        }    

        /// <summary>
        /// The setter moves the ProjectChanged subscription from the old controller to the new one,
        /// so only the current controller triggers saves and refreshes. Assigning null in
        /// OnVisualiserClosed detaches it.
        /// </summary>
        public CaptureVisualiserController CaptureController
        {
            get { return captureController; }
            private set
            {
                if (captureController != value)
                {
                    if (captureController != null)
                    {
                        captureController.ProjectChanged -= captureController_ProjectChanged;
                    }

                    captureController = value;

                    if (captureController != null)
                    {
                        captureController.ProjectChanged += captureController_ProjectChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Arrives off the UI thread. Loading is raised through the dispatcher, the old show is
        /// saved on the calling thread, and the host rebuild is queued behind it. The rebuild's
        /// call to OnVisualiserOpened lowers Loading again.
        /// </summary>
        private void captureController_ProjectChanged(object sender, System.EventArgs e)
        {            
            // This comes from the background thread, we need to update the loading indicator
            // on the dispatcher thread
            this.Dispatcher.BeginInvoke(new Action(() => { this.Loading = true; }));

            // Save the old show
            if (CaptureController.Project != null && visualiserOpened)
            {
                CaptureController.SaveCaptureShow();                

                //Refresh the rendering windows so they reflect the new project
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    RefreshHosts();
                }));
            }
        }

        public bool QuadViewMode
        {
            get { return (bool)GetValue(QuadViewModeProperty); }
            set { SetValue(QuadViewModeProperty, value); }
        }

        public AvailableCameras SelectedCamera
        {
            get { return (AvailableCameras)GetValue(SelectedCameraProperty); }
            set { SetValue(SelectedCameraProperty, value); }
        }

        public bool Loading
        {
            get { return (bool)GetValue(LoadingProperty); }
            set { SetValue(LoadingProperty, value); }
        }

        /// <summary>
        /// Clears visualiserOpened first, so project changes that arrive during the close skip
        /// saving and rebuilding. Base disposal is deferred to OnVisualiserClosed.
        /// </summary>
        public override void Dispose()
        {
            visualiserOpened = false;
            // Do the close asynchronously to remove UI hang
            this.CaptureController.BeginCloseVisualiser(this.OnVisualiserClosed);
        }

        /// <summary>
        /// Detaches from the controller and destroys the hosts. base.Dispose sits in finally, so
        /// the control is disposed even if either step throws.
        /// </summary>
        private void OnVisualiserClosed(object state)
        {
            try
            {
                // At this point we need to do this synchronoulsy as the shell has gone already
                this.CaptureController = null;

                this.DestroyHosts();
            }
            finally
            {
                base.Dispose();
            }
        }
    }
}
