/*
 * A WPF touch control for editing the cameras of a capture visualiser. It turns routed commands,
 * thumb drags and taps, and mouse-wheel turns into named events fired through ContextExecutor. At
 * construction it registers those event names with its action provider. Whenever the layout
 * Properties change, it copies controllers and flags from them into its view model on the UI
 * thread. The AddingCameraPosition dependency property starts and ends add-position mode, and
 * disposal releases the view model and the provider.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Weltezo.Acw.Ai;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers.Console.CaptureVisualiser;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("CaptureSettingsCameras")]
    public class CaptureSettingsCamerasControl : SkinableScreenControl
    {
        #region Fields

        /// <summary>
        /// The drag offset already reported during the current drag. DragDeltaEventExecuted treats
        /// e.HorizontalChange and e.VerticalChange as totals since drag start and subtracts these
        /// values, so each fired event carries only the new movement. DragStartedEventExecuted
        /// resets them to zero.
        /// </summary>
        private double CurrentHorizontalPosition;
        private double CurrentVerticalPosition;

        private CaptureCamerasControlViewModel viewmodel;

        #endregion Fields

        #region Public Properties

        /// <summary>
        /// Setting the view model also makes it the DataContext, so template bindings follow the
        /// new instance.
        /// </summary>
        public CaptureCamerasControlViewModel ViewModel
        {
            get => this.viewmodel;

            set
            {
                this.viewmodel = value;
                this.DataContext = value;
            }
        }

        /// <summary>
        /// Replacing the provider disposes the previous one first. Assigning null, as Dispose does,
        /// therefore just disposes the current provider.
        /// </summary>
        protected ActionProvider Provider
        {
            get => this.actionProvider;
            set
            {
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }

                this.actionProvider = value;
            }
        }

        /// <summary>
        /// Created with the control, so Provider is non-null for RegisterInterfaces in the
        /// constructor and stays set until Dispose.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// Setting true starts add-position mode and setting false ends it; both happen in
        /// AddingCameraPositionChanged.
        /// </summary>
        public bool AddingCameraPosition
        {
            get => (bool) this.GetValue(AddingCameraPositionProperty);
            set => this.SetValue(AddingCameraPositionProperty, value);
        }

        public static readonly DependencyProperty AddingCameraPositionProperty =
            DependencyProperty.Register("AddingCameraPosition", typeof(bool), typeof(CaptureSettingsCamerasControl),
                new UIPropertyMetadata(false, AddingCameraPositionChanged));

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting true twice fires
        /// AddCameraPosition once. On true it passes the drop handle and a finishAction that sets
        /// the flag back to false. That reset re-enters this callback and fires
        /// AddCameraPositionEnd, so one add cycle produces a start event and an end event.
        /// </summary>
        private static void AddingCameraPositionChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var control = depObj as CaptureSettingsCamerasControl;
            if (control != null)
            {
                if (control.AddingCameraPosition)
                {
                    control.ContextExecutor.BeginFireEvent("CaptureSettingsCamerasControls.AddCameraPosition",
                        new ActionParameter("handle", CaptureCamerasControlViewModel.DropCameraPostion),
                        new ActionParameter("finishAction", (Action) delegate
                        {
                            // The finishAction may be invoked from another thread, and a
                            // dependency property can only be set on its owning dispatcher thread,
                            // so the reset is marshalled with a blocking Invoke.
                            control.Dispatcher.Invoke((Action) delegate
                            {
                                control.AddingCameraPosition = false;
                            });

                        }));
                }
                else
                {
                    control.ContextExecutor.BeginFireEvent("CaptureSettingsCamerasControls.AddCameraPositionEnd");
                }
            }
        }

        #endregion Public Properties

        #region static Methods

        /// <summary>
        /// Points the default style key at this type so the theme style defined for it is applied.
        /// </summary>
        static CaptureSettingsCamerasControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CaptureSettingsCamerasControl),
                new FrameworkPropertyMetadata(typeof(CaptureSettingsCamerasControl)));
        }

        #endregion static Methods

        public static RoutedUICommand SelectCamera = new RoutedUICommand("Select Camera", "SelectCamera", typeof(CaptureSettingsCamerasControl));

        /// <summary>
        /// Parameters that are not a CaptureCameraViewModel are ignored. The camera Id is sent as a
        /// string.
        /// </summary>
        private void SelectCameraExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var cameraViewModel = e.Parameter as CaptureCameraViewModel;
            if (cameraViewModel != null)
            {
                this.ContextExecutor.BeginFireEvent("CaptureSettingsCamerasControls.SelectCamera",
                    new ActionParameter("selectedCamera", cameraViewModel.Id.ToString()));
            }
        }

        public static RoutedUICommand SelectCameraPosition = new RoutedUICommand("Select Camera Position", "SelectCameraPosition", typeof(CaptureSettingsCamerasControl));

        /// <summary>
        /// Sends the position's underlying info together with its handle, passed through
        /// ToEnumerable&lt;Handle&gt;() as the "handles" parameter. Other parameter types fire
        /// nothing.
        /// </summary>
        private void SelectCameraPositionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var cameraPositionViewModel = e.Parameter as CaptureCameraPositionViewModel;
            if (cameraPositionViewModel != null)
            {
                CaptureCameraPosition sourcePosition = cameraPositionViewModel.PositionInfo.Info;
                this.ContextExecutor.BeginFireEvent("CaptureSettingsCamerasControls.SelectCameraPosition",
                    new ActionParameter("sourcePosition", sourcePosition),
                    new ActionParameter("handles", cameraPositionViewModel.Handle.ToEnumerable<Handle>()));
            }
        }

        public static RoutedUICommand ChangePositon = new RoutedUICommand("Change Positon", "ChangePositon", typeof(CaptureSettingsCamerasControl));

        /// <summary>
        /// Fires with no parameters. The tap path in DragCompletedEventExecuted fires the same
        /// event with a SelectedMenuItemId.
        /// </summary>
        private void ChangePositonExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.BeginFireEvent("CameraEdit.ChangePosition");
        }

        public static RoutedUICommand ChangeAngle = new RoutedUICommand("Change Angle", "ChangeAngle", typeof(CaptureSettingsCamerasControl));

        /// <summary>
        /// Passes the current orbit flag so the angle editor knows which mode it is in.
        /// </summary>
        private void ChangeAngleExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.BeginFireEvent("CameraEdit.ChangeAngle",
                new ActionParameter("orbitMode", this.ViewModel.OrbitCameraMode));
        }

        public static RoutedUICommand QuadViewMode = new RoutedUICommand("Quad View Mode", "QuadViewMode", typeof(CaptureSettingsCamerasControl));

        private void QuadViewModeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.BeginFireEvent("CameraEdit.SetQuadViewMode",
                new ActionParameter("mode", this.ViewModel.QuadViewMode));
        }

        public static RoutedUICommand AddCameraPosition = new RoutedUICommand("Add Camera Position", "AddCameraPosition", typeof(CaptureSettingsCamerasControl));

        private void AddCameraPositionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // When the flag was false, setting it already fires AddCameraPosition with a
            // finishAction through the change callback. When it was already true, the event is
            // fired directly without one.
            var wasAdding = this.AddingCameraPosition;
            this.AddingCameraPosition = true;
            if (wasAdding)
                this.ContextExecutor.BeginFireEvent("CaptureSettingsCamerasControls.AddCameraPosition", new ActionParameter("handle", CaptureCamerasControlViewModel.DropCameraPostion));
        }

        public static RoutedUICommand ResetCameraPosition = new RoutedUICommand("Reset Camera Position", "ResetCameraPosition", typeof(CaptureSettingsCamerasControl));

        private void ResetCameraPositionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // This is a hard cast, so a parameter of another type throws InvalidCastException
            // instead of being ignored.
            var presetPosition = (CaptureCameraPresetPosition)e.Parameter;
            this.ContextExecutor.BeginFireEvent("CaptureSettingsCamerasControls.ResetCameraPosition",
                new ActionParameter("sourcePosition", presetPosition));
        }

        /// <summary>
        /// Registers every event name this control fires: ten names covering the drag, edit,
        /// quad-view, selection, reset and add-position events. Nothing is registered when no
        /// static executor exists.
        /// </summary>
        private void RegisterInterfaces()
        {
            if (Weltezo.Menus.Providers.ProviderBase.Executor != null)
            {
                this.Provider.TryRegisterEvent("CameraEdit.DragPosition");
                this.Provider.TryRegisterEvent("CameraEdit.DragAngle");
                this.Provider.TryRegisterEvent("CameraEdit.ChangePosition");
                this.Provider.TryRegisterEvent("CameraEdit.ChangeAngle");
                this.Provider.TryRegisterEvent("CameraEdit.SetQuadViewMode");
                this.Provider.TryRegisterEvent("CaptureSettingsCamerasControls.SelectCamera");
                this.Provider.TryRegisterEvent("CaptureSettingsCamerasControls.SelectCameraPosition");
                this.Provider.TryRegisterEvent("CaptureSettingsCamerasControls.ResetCameraPosition");
                this.Provider.TryRegisterEvent("CaptureSettingsCamerasControls.AddCameraPosition");
                this.Provider.TryRegisterEvent("CaptureSettingsCamerasControls.AddCameraPositionEnd");
            }
        }

        #region Constructor

        public CaptureSettingsCamerasControl()
        {
            // The view model is created first so the DataContext is in place before any command or
            // drag handler can use ViewModel.
            this.ViewModel = new CaptureCamerasControlViewModel();
            this.RegisterInterfaces();

            this.CommandBindings.Add(new CommandBinding(CaptureSettingsCamerasControl.SelectCamera, SelectCameraExecuted));
            this.CommandBindings.Add(new CommandBinding(CaptureSettingsCamerasControl.SelectCameraPosition, SelectCameraPositionExecuted));
            this.CommandBindings.Add(new CommandBinding(CaptureSettingsCamerasControl.ChangePositon, ChangePositonExecuted));
            this.CommandBindings.Add(new CommandBinding(CaptureSettingsCamerasControl.ChangeAngle, ChangeAngleExecuted));
            this.CommandBindings.Add(new CommandBinding(CaptureSettingsCamerasControl.QuadViewMode, QuadViewModeExecuted));
            this.CommandBindings.Add(new CommandBinding(CaptureSettingsCamerasControl.AddCameraPosition, AddCameraPositionExecuted));
            this.CommandBindings.Add(new CommandBinding(CaptureSettingsCamerasControl.ResetCameraPosition, ResetCameraPositionExecuted));
            // Registered on the control itself so that drag and wheel events bubbling up from
            // thumbs inside the template reach it. The handlers tell the thumbs apart by their
            // Name.
            AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(DragStartedEventExecuted));
            AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(DragDeltaEventExecuted));
            AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompletedEventExecuted));
            AddHandler(Mouse.MouseWheelEvent, new MouseWheelEventHandler(MouseWheelEventExecuted));
        }

        private void DragStartedEventExecuted(object sender, DragStartedEventArgs e)
        {
            // Resets the baseline so the first delta of a new drag is reported in full.
            if (e.OriginalSource is Thumb)
            {
                this.CurrentHorizontalPosition = 0;
                this.CurrentVerticalPosition = 0;
            }
        }

        private void DragDeltaEventExecuted(object sender, DragDeltaEventArgs e)
        {
            var source = e.OriginalSource as Thumb;

            if (source != null)
            {
                // Example: successive e.HorizontalChange values of 10 and then 25 give increments
                // of 10 and then 15.
                var horizontalChange = e.HorizontalChange - this.CurrentHorizontalPosition;
                var verticalChange = e.VerticalChange - this.CurrentVerticalPosition;
                if (source.Name == "positionThumb")
                {
                    // Horizontal movement drives dx and vertical movement drives dz, with dy held
                    // at zero. An increment of 15 becomes 10.5.
                    horizontalChange *= 0.7;
                    verticalChange *= 0.7;

                    this.ContextExecutor.BeginFireEvent("CameraEdit.DragPosition", new ActionParameter("dx", horizontalChange), new ActionParameter("dy", 0d), new ActionParameter("dz", verticalChange));
                }
                else if (source.Name == "heightThumb")
                {
                    // Only vertical movement counts here and goes to dy; horizontal movement is
                    // dropped.
                    verticalChange *= 0.7;
                    this.ContextExecutor.BeginFireEvent("CameraEdit.DragPosition", new ActionParameter("dx", 0d), new ActionParameter("dy", verticalChange), new ActionParameter("dz", 0d));
                }
                else if (source.Name == "angleThumb")
                {
                    // Angle drags are damped less in orbit mode: an increment of 10 gives 3 in
                    // orbit mode and 2 otherwise.
                    horizontalChange *= ViewModel.OrbitCameraMode ? 0.3 : 0.2;
                    verticalChange *= ViewModel.OrbitCameraMode ? 0.3 : 0.2;
                    this.ContextExecutor.BeginFireEvent("CameraEdit.DragAngle",
                        new ActionParameter("orbitMode", ViewModel.OrbitCameraMode),
                        new ActionParameter("dx", horizontalChange),
                        new ActionParameter("dy", verticalChange));
                }

                // Updated for any Thumb source, including unnamed ones, so the next increment is
                // always measured from the last reported total.
                this.CurrentHorizontalPosition = e.HorizontalChange;
                this.CurrentVerticalPosition = e.VerticalChange;
            }
        }

        private void DragCompletedEventExecuted(object sender, DragCompletedEventArgs e)
        {
            var source = e.OriginalSource as Thumb;
            // A drag whose total movement stays strictly within ±3 on both axes is treated as a
            // tap. A tap opens the matching direct-edit event instead of moving the camera; a
            // movement of exactly 3 does not count as a tap.
            if (source != null && e.HorizontalChange > -3 && e.HorizontalChange < 3 && e.VerticalChange > -3 && e.VerticalChange < 3)
            {
                if (source.Name == "positionThumb")
                {
                    // Opens position editing with the X property selected, while heightThumb opens
                    // it with Y.
                    this.ContextExecutor.BeginFireEvent("CameraEdit.ChangePosition",
                        new ActionParameter("SelectedMenuItemId", "propertyX")
                        );
                }
                if (source.Name == "heightThumb")
                {
                    this.ContextExecutor.BeginFireEvent("CameraEdit.ChangePosition",
                        new ActionParameter("SelectedMenuItemId", "propertyY")
                        );

                    return;
                }
                if (source.Name == "angleThumb")
                {
                    this.ContextExecutor.BeginFireEvent("CameraEdit.ChangeAngle",
                        new ActionParameter("orbitMode", ViewModel.OrbitCameraMode)
                        );
                }
            }
        }

        /// <summary>
        /// Each wheel delta is scaled by 0.01, so a standard notch of 120 moves by 1.2 and the
        /// opposite direction by -1.2. The position thumb maps the wheel to dz, the height thumb to
        /// dy, and the angle thumb to the angle's dy.
        /// </summary>
        private void MouseWheelEventExecuted(object sender, MouseWheelEventArgs e)
        {
            var source = e.Source as Thumb;
            if (source != null)
            {
                if (source.Name == "positionThumb")
                {
                    this.ContextExecutor.BeginFireEvent("CameraEdit.DragPosition", new ActionParameter("dx", 0d), new ActionParameter("dy", 0d), new ActionParameter("dz", (double)e.Delta * 0.01));
                    return;
                }
                else if (source.Name == "heightThumb")
                {
                    this.ContextExecutor.BeginFireEvent("CameraEdit.DragPosition", new ActionParameter("dx", 0d), new ActionParameter("dy", (double)e.Delta * 0.01), new ActionParameter("dz", 0d));
                    return;
                }
                else if (source.Name == "angleThumb")
                {
                    this.ContextExecutor.BeginFireEvent("CameraEdit.DragAngle",
                        new ActionParameter("orbitMode", ViewModel.OrbitCameraMode),
                        new ActionParameter("dx", 0d), new ActionParameter("dy", (double)e.Delta * 0.01));
                }
            }
        }
        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Public entry point for re-running the property sync from outside.
        /// </summary>
        public void CheckPropertiesChanged()
        {
            this.OnPropertiesChanged();
        }

        /// <summary>
        /// Only keys present in Properties are copied; missing keys leave view model values
        /// unchanged. The casts are hard, so a wrong type throws InvalidCastException and a null
        /// unboxed to bool throws NullReferenceException. Off the UI thread the whole method is
        /// reposted through BeginInvoke, so the copy happens later and base.OnPropertiesChanged
        /// runs a second time there.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                if (this.Dispatcher.CheckAccess())
                {
                    if (this.Properties.ContainsKey("CaptureController"))
                    {
                        this.ViewModel.CaptureController = (CaptureVisualiserController)this.Properties["CaptureController"].Value;
                    }
                    if (this.Properties.ContainsKey("PositionsController"))
                    {
                        this.ViewModel.CameraPositionsController = (CaptureCameraPositionsController)this.Properties["PositionsController"].Value;
                    }
                    if (this.Properties.ContainsKey("SelectedCamera"))
                    {
                        this.ViewModel.SelectedCamera = (AvailableCameras)this.Properties["SelectedCamera"].Value;
                    }
                    if (this.Properties.ContainsKey("QuadViewMode"))
                    {
                        this.ViewModel.QuadViewMode = (bool)this.Properties["QuadViewMode"].Value;
                    }
                    if (this.Properties.ContainsKey("ShowDropZones"))
                    {
                        this.ViewModel.ShowDropZones = (bool)this.Properties["ShowDropZones"].Value;
                    }
                    if (this.Properties.ContainsKey("DisplayHalo"))
                    {
                        this.ViewModel.DisplayHalo = (bool)this.Properties["DisplayHalo"].Value;
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke((VoidHandler)this.OnPropertiesChanged);
                }
            }
        }

        #endregion Public Methods

        #region Dispose

        /// <summary>
        /// Disposes the view model, then the provider through the Provider setter. The finally
        /// block ensures base disposal runs even if either of those throws.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                this.ViewModel.Dispose();
                this.Provider = null;
            }
            finally
            {
                base.Dispose();
            }
        }
        #endregion Dispose
    }
}
