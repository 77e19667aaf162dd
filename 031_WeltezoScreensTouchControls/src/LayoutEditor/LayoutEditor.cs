/*
 * Hosts a zoomable, pannable fixture layout editor with an optional NDI video overlay, and turns
 * grid interactions into named events sent through ContextExecutor.FireEvent. The template
 * supplies the grid, overlay and scroll viewer parts; their setters attach the handlers for mouse
 * dragging, wheel zoom and scroll correction, and those handlers share drag points and remembered
 * zoom anchors. Settings arrive through the Properties dictionary and are copied onto dependency
 * properties on the UI thread. Some settings are also written back to that dictionary. The NDI
 * library is initialised in the constructor and destroyed in Dispose, and a two-second timer
 * refreshes the video frame rate in between.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Property = Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using NewTek.NDI;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    [LayoutControl("LayoutEditor")]
    public class LayoutEditor : SkinableScreenControl // base class for us
    {
        /// <summary>
        /// Border taken from the template's PART_VideoOverlay; it shares the grid's ScaleTransform,
        /// so video and layout zoom together.
        /// </summary>
        private Border videoOverlay;
        /// <summary>
        /// Grid taken from PART_LayoutGrid; its setter keeps the size and fixture-order
        /// subscriptions on whichever instance is current.
        /// </summary>
        private LayoutEditorGrid grid;
        private ScrollViewer scrollViewer;
        public static readonly DependencyProperty ScaleValueProperty;
        /// <summary>
        /// Registers every dependency property before any instance exists.
        /// ShowVideoOverlayPropertyId is a const, so it can be used here even though it is declared
        /// further down. The DefaultStyleKey override makes WPF look up the style keyed by this
        /// type.
        /// </summary>
        static LayoutEditor()
        {
            // Zoom factor for the grid and overlay, default 1.0; each change runs
            // OnScaleValueChanged, which rescales and records the viewport centre.
            ScaleValueProperty =
                DependencyProperty.Register("ScaleValue",
                    typeof(double),
                    typeof(LayoutEditor),
                    new UIPropertyMetadata(1.0, OnScaleValueChanged));

            // Lower zoom bound used by the wheel and the zoom button; 0.8 until
            // UpdateMinScaleValue can measure the template parts.
            MinScaleValueProperty =
                DependencyProperty.Register("MinScaleValue",
                    typeof(double),
                    typeof(LayoutEditor),
                    new UIPropertyMetadata(0.8));

            GridModelProperty =
                DependencyProperty.Register("GridModel",
                    typeof(GridViewModel),
                    typeof(LayoutEditor),
                    new UIPropertyMetadata(null));

            DesignModeProperty =
                DependencyProperty.Register("DesignMode",
                    typeof(LayoutEditorDesignModes),
                    typeof(LayoutEditor),
                    new UIPropertyMetadata(LayoutEditorDesignModes.SelectAndMove));

            ShowVideoOverlayProperty =
                DependencyProperty.Register(ShowVideoOverlayPropertyId, 
                                            typeof(bool), 
                                            typeof(LayoutEditor), 
                                            new UIPropertyMetadata(false, OnShowVideoOverlayChanged));

            ConnectedSourceProperty =
                DependencyProperty.Register(nameof(ConnectedSource),
                                            typeof(Source),
                                            typeof(LayoutEditor), 
                                            new UIPropertyMetadata(null));

            VideoFrameRateProperty =
                DependencyProperty.Register(nameof(VideoFrameRate), typeof(int), typeof(LayoutEditor),
                                            new PropertyMetadata(30));

            ShowStreamFinderProperty =
                DependencyProperty.Register(nameof(ShowStreamFinder),
                    typeof(bool), typeof(LayoutEditor),
                    new UIPropertyMetadata(false, OnShowStreamFinderChanged));

            SearchResultsProperty =
                DependencyProperty.Register(nameof(SearchResults),
                    typeof(ObservableCollection<Source>),
                    typeof(LayoutEditor));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(LayoutEditor), new FrameworkPropertyMetadata(typeof(LayoutEditor)));
        }

        /// <summary>
        /// Owner of the registered LayoutEditor.* event names; it is replaced through Provider,
        /// which disposes the old instance first.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// If NDI initialisation fails, ndiHelper stays null and the timer is never created.
        /// StartSearch, EndSearch and Dispose all allow for that null. The other setup below runs
        /// in either case.
        /// </summary>
        public LayoutEditor()
        {
            if (!NewTek.NDIlib.initialize())
            {
                // Only the logged message differs between these branches; both log at Critical
                // level and leave the control without video support.
                if (!NewTek.NDIlib.is_supported_CPU())
                {
                    ExceptionManager.LogException(
                        new Exception("Failed to initialize the NDI library. The CPU is not supported."),
                        TraceEventType.Critical);
                }
                else
                {
                    ExceptionManager.LogException(new Exception("Failed to initialize the NDI library."),
                        TraceEventType.Critical);
                }
            }
            else
            {
                ndiHelper = NdiHelper.Instance;
                ndiHelper.NdiFinderDisposed += ndiHelper_NdiFinderDisposed;

                // Every 2 seconds CpuPollTimer_Tick copies the helper's target frame rate into
                // VideoFrameRate; the timer exists only when ndiHelper is set.
                cpuPollTimer = new DispatcherTimer();
                cpuPollTimer.Interval = TimeSpan.FromSeconds(2);
                cpuPollTimer.Tick += CpuPollTimer_Tick;
                cpuPollTimer.Start();
            }

            this.RegisterInterfaces();

            // Grid selection events bubble up to this control, so the handlers work without direct
            // references to the grid instance.
            this.AddHandler(LayoutEditorGrid.FixturesSelectedEvent, new FixtureSelectionEventHandler(this.Grid_FixturesSelected));
            this.AddHandler(LayoutEditorGrid.StartNewSelectionEvent, new RoutedEventHandler(this.Grid_StartNewSelection));
            this.AddHandler(LayoutEditorGrid.ClearSelectionEvent, new RoutedEventHandler(this.Grid_ClearSelection));
            // Listens to every button click under this control; ButtonClicked reacts only to the
            // one named ZoomButton.
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(this.ButtonClicked));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseStreamFinderExecuted));
            this.CommandBindings.Add(new CommandBinding(SelectStreamCommand, SelectStreamCommandExecuted));

            // Starts with a default 100 by 15 model. Its SizeChanged handler is removed again in
            // Dispose before the model is disposed.
            this.GridModel = new GridViewModel()
            {
                Width = 100,
                Height = 15
            };
            this.GridModel.SizeChanged += this.GridModel_SizeChanged;
        }

        public Border VideoOverlay
        {
            get => this.videoOverlay;
            set
            {
                if (this.videoOverlay != value)
                {
                    this.videoOverlay = value;
                }
            }
        }

        #region Grid
        /// <summary>
        /// Moving the handlers in the setter means a new template cannot leave events attached to
        /// an old grid. MinScaleValue is recomputed because the fit depends on the grid's bounds.
        /// </summary>
        private LayoutEditorGrid Grid
        {
            get => this.grid;
            set
            {
                if (this.grid != value)
                {
                    if (this.grid != null)
                    {
                        this.grid.SizeChanged -= this.grid_SizeChanged;
                        this.grid.FixtureOrderChanged -= this.grid_FixtureOrderChanged;
                    }

                    this.grid = value;

                    if (this.grid != null)
                    {
                        this.grid.SizeChanged += this.grid_SizeChanged;
                        this.grid.FixtureOrderChanged += this.grid_FixtureOrderChanged;
                    }

                    this.UpdateMinScaleValue();
                }
            }
        }

        private void grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateMinScaleValue();
        }

        /// <summary>
        /// Forwards the new fixture order for the current group. With no group selected the change
        /// is dropped.
        /// </summary>
        private void grid_FixtureOrderChanged(object sender, FixtureOrderChangedEventArgs args)
        {
            if (this.SelectedGroup != null)
            {
                ContextExecutor.FireEvent("LayoutEditor.OrderValueChanged",
                    new ActionParameter("groupId", this.SelectedGroup.TitanId),
                    new ActionParameter("orders", args.Locations));
            }
        }

        /// <summary>
        /// Fits the grid's full drawn bounds into the viewport. Example: viewport 800x600 and
        /// bounds 1600x900 give min(0.5, 0.667) = 0.5, rounded to three decimals. It does nothing
        /// until both ScrollViewer and Grid are set.
        /// </summary>
        private void UpdateMinScaleValue()
        {
            if (this.ScrollViewer != null && this.Grid != null)
            {
                var r = VisualTreeHelper.GetDescendantBounds(this.Grid);

                this.MinScaleValue = Math.Round(
                    Math.Min(this.ScrollViewer.ViewportWidth / r.Width, this.ScrollViewer.ViewportHeight / r.Height),
                    3);
            }
        }

        /// <summary>
        /// Swapping the scroll viewer moves every mouse and scroll handler from the old one to the
        /// new one.
        /// </summary>
        public ScrollViewer ScrollViewer
        {
            get => this.scrollViewer;
            set
            {
                if (this.scrollViewer != value)
                {
                    if (this.scrollViewer != null)
                    {
                        this.scrollViewer.ScrollChanged -= this.OnScrollViewerScrollChanged;
                        this.scrollViewer.MouseUp -= this.OnMouseButtonUp;
                        scrollViewer.PreviewMouseUp -= this.OnMouseButtonUp;
                        this.scrollViewer.PreviewMouseWheel -= this.OnPreviewMouseWheel;
                        this.scrollViewer.PreviewMouseDown -= this.OnMouseButtonDown;
                        this.scrollViewer.RemoveHandler(
                            UIElement.MouseMoveEvent,
                            new RoutedEventHandler(this.OnMouseMove));
                    }

                    this.scrollViewer = value;

                    if (this.scrollViewer != null)
                    {
                        this.scrollViewer.ScrollChanged += this.OnScrollViewerScrollChanged;
                        this.scrollViewer.MouseUp += this.OnMouseButtonUp;
                        scrollViewer.PreviewMouseUp += this.OnMouseButtonUp;
                        this.scrollViewer.PreviewMouseWheel += this.OnPreviewMouseWheel;
                        this.scrollViewer.PreviewMouseDown += this.OnMouseButtonDown;
                        // handledEventsToo is true so moves already handled by the grid or its
                        // children still reach OnMouseMove, which does the edge auto-scroll during
                        // a drag.
                        this.scrollViewer.AddHandler(
                            UIElement.MouseMoveEvent,
                            new RoutedEventHandler(this.OnMouseMove),
                            true);
                    }
                }
            }
        }

        public double ScaleValue
        {
            get => (double)this.GetValue(ScaleValueProperty);
            set => this.SetValue(ScaleValueProperty, value);
        }

        private static void OnScaleValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((LayoutEditor)obj).OnScaleValueChanged();
        }

        public static readonly DependencyProperty MinScaleValueProperty;
        public double MinScaleValue
        {
            get => (double)this.GetValue(MinScaleValueProperty);
            set => this.SetValue(MinScaleValueProperty, value);
        }

        /// <summary>
        /// Grid is set before ScrollViewer, so the min-scale fit is computed when the ScrollViewer
        /// setter runs. Failures while looking up parts are logged rather than rethrown.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                this.Grid = this.Template.FindName("PART_LayoutGrid", this) as LayoutEditorGrid;
                VideoOverlay = this.Template.FindName("PART_VideoOverlay", this) as Border;
                this.ScrollViewer = this.Template.FindName("PART_ScrollViewer", this) as ScrollViewer;
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }
        #endregion

        #region Actions & Commands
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
        /// Registers the event names later passed to ContextExecutor.FireEvent; the Try form lets
        /// registration run even if a name is already known.
        /// </summary>
        public void RegisterInterfaces()
        {
            this.Provider.TryRegisterEvent("LayoutEditor.Selection");
            this.Provider.TryRegisterEvent("LayoutEditor.PreviewSelection");
            this.Provider.TryRegisterEvent("LayoutEditor.StartNewSelection");
            this.Provider.TryRegisterEvent("LayoutEditor.ClearSelection");
            this.Provider.TryRegisterEvent("LayoutEditor.OrderValueChanged");
            this.Provider.TryRegisterEvent("LayoutEditor.SizeChanged");
            this.Provider.TryRegisterEvent("LayoutEditor.Media.SampleRegionOverlay");
        }

        /// <summary>
        /// Properties may change on a background thread, and the dependency properties set in
        /// PropertiesChanged need the dispatcher thread, so the work is queued there when needed.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                if (this.Dispatcher.CheckAccess())
                {
                    this.PropertiesChanged();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new VoidHandler(PropertiesChanged));
                }
            }
        }

        /// <summary>
        /// Each key is read on its own, so a missing key leaves that setting unchanged.
        /// FixtureController, DesignMode and the two flags use direct casts and throw on a wrong
        /// type. SelectedGroup uses 'as' and becomes null instead.
        /// </summary>
        private void PropertiesChanged()
        {
            if (this.Properties != null)
            {
                ActionParameter value;
                if (this.Properties.TryGetValue("FixtureController", out value))
                {
                    this.Fixtures = (FixtureController)value.Value;
                }

                if (this.Properties.TryGetValue("SelectedGroup", out value))
                {
                    this.SelectedGroup = value.Value as GroupHandle;
                }

                if (this.Properties.TryGetValue("DesignMode", out value))
                {
                    this.DesignMode = (LayoutEditorDesignModes)value.Value;
                }

                if (this.Properties.TryGetValue(ShowVideoOverlayPropertyId, out value))
                {
                    this.ShowVideoOverlay = (bool)value.Value;
                }

                if (this.Properties.TryGetValue(ShowSampleRegionsPropertyId, out value))
                {
                    this.ShowSampleRegions = (bool)value.Value;
                }
            }
        }
        #endregion

        #region Related Controller Properties

        private GroupHandle selectedGroup;
        /// <summary>
        /// Changing the group is passed straight on to the grid model as its handle.
        /// </summary>
        public GroupHandle SelectedGroup
        {
            get => this.selectedGroup;
            set
            {
                if (this.selectedGroup != value)
                {
                    this.selectedGroup = value;
                    this.GridModel.Handle = this.SelectedGroup;
                }
            }
        }

        private FixtureController fixtures;
        /// <summary>
        /// The value is also copied to GridModel; the null check only matters during teardown,
        /// because the constructor creates GridModel.
        /// </summary>
        public FixtureController Fixtures
        {
            get => this.fixtures;
            set
            {
                if (this.fixtures != value)
                {
                    this.fixtures = value;
                    if (this.GridModel != null)
                    {
                        this.GridModel.Fixtures = this.fixtures;
                    }
                }
            }
        }
        #endregion

        #region Data Properties
        public static readonly DependencyProperty GridModelProperty;
        public GridViewModel GridModel
        {
            get => (GridViewModel)this.GetValue(GridModelProperty);
            set => this.SetValue(GridModelProperty, value);
        }

        public static readonly DependencyProperty DesignModeProperty;
        public LayoutEditorDesignModes DesignMode
        {
            get => (LayoutEditorDesignModes)this.GetValue(DesignModeProperty);
            set => this.SetValue(DesignModeProperty, value);
        }
        #endregion

        #region Events
        /// <summary>
        /// Reports the model's new width and height along with the selected group's TitanId; with
        /// no group selected nothing is sent.
        /// </summary>
        private void GridModel_SizeChanged(object sender, EventArgs e)
        {
            if (this.SelectedGroup != null)
            {
                ContextExecutor.FireEvent("LayoutEditor.SizeChanged",
                    new ActionParameter("groupId", this.SelectedGroup.TitanId),
                    new ActionParameter("width", this.GridModel.Width),
                    new ActionParameter("height", this.GridModel.Height));
            }
        }
        #endregion

        #region Scrolling Functionality
        /// <summary>
        /// Reads the pointer in scroll viewer coordinates. When lastDragPoint holds a value, the
        /// content scrolls against the pointer's movement and the point is updated for the next
        /// move. Otherwise, during a drag that started on the grid, a pointer outside the viewport
        /// scrolls toward it.
        /// </summary>
        private void OnMouseMove(object sender, RoutedEventArgs e)
        {
            MouseEventArgs me = (MouseEventArgs)e;

            if (this.lastDragPoint.HasValue)
            {
                var pos = me.GetPosition(this.ScrollViewer);
                double dX = pos.X - this.lastDragPoint.Value.X;
                double dY = pos.Y - this.lastDragPoint.Value.Y;

                this.lastDragPoint = pos;

                this.ScrollViewer.ScrollToHorizontalOffset(this.ScrollViewer.HorizontalOffset - dX);
                this.ScrollViewer.ScrollToVerticalOffset(this.ScrollViewer.VerticalOffset - dY);
            }
            else if (this.dragStartPoint.HasValue)
            {
                var pos = me.GetPosition(this.ScrollViewer);

                // Edge auto-scroll grows with the square root of the distance beyond the edge.
                // Example: 25 px left of the viewport scrolls 5 * 0.3 = 1.5 px per move event.
                if (pos.X < 0)
                {
                    this.ScrollViewer.ScrollToHorizontalOffset(this.ScrollViewer.HorizontalOffset - Math.Sqrt(Math.Abs(pos.X)) * .3);
                }
                else if (pos.X > this.ScrollViewer.ViewportWidth)
                {
                    this.ScrollViewer.ScrollToHorizontalOffset(this.ScrollViewer.HorizontalOffset + Math.Sqrt(Math.Abs(pos.X - this.ScrollViewer.ViewportWidth)) * .3);
                }

                if (pos.Y < 0)
                {
                    this.ScrollViewer.ScrollToVerticalOffset(this.ScrollViewer.VerticalOffset - Math.Sqrt(Math.Abs(pos.Y)) * .3);
                }
                else if (pos.Y > this.ScrollViewer.ViewportHeight)
                {
                    this.ScrollViewer.ScrollToVerticalOffset(this.ScrollViewer.VerticalOffset + Math.Sqrt(Math.Abs(pos.Y - this.ScrollViewer.ViewportHeight)) * .3);
                }
            }
        }

        /// <summary>
        /// Starts a drag only for presses inside the viewport, so scrollbar presses keep working.
        /// The hit must belong to the grid, either directly or through an adorner. Adorners sit in
        /// the adorner layer rather than under the grid, so the search continues from the adorned
        /// element.
        /// </summary>
        private void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(this.ScrollViewer);
            if (position.X <= this.ScrollViewer.ViewportWidth && position.Y < this.ScrollViewer.ViewportHeight) //make sure we still can use the scrollbars
            {
                var hitTestResult = VisualTreeHelper.HitTest(this.ScrollViewer, position);
                var visualHit = hitTestResult.VisualHit;
                var gridVisual = VisualTreeHelperExtended.FindVisualParent<LayoutEditorGrid>(visualHit);
                if (gridVisual == null)
                {
                    var adorner = VisualTreeHelperExtended.FindVisualParent<Adorner>(visualHit);
                    if (adorner != null && adorner.AdornedElement != null)
                    {
                        gridVisual = VisualTreeHelperExtended.FindVisualParent<LayoutEditorGrid>(adorner.AdornedElement);
                    }
                }

                if (gridVisual != null)
                {
                    this.dragStartPoint = position;

                    // SubTree capture keeps mouse moves coming while the pointer is outside the
                    // viewport, which the edge auto-scroll in OnMouseMove relies on.
                    Mouse.Capture(this.ScrollViewer, CaptureMode.SubTree);
                }
            }
        }

        /// <summary>
        /// Point in grid coordinates under the mouse when the wheel zoomed. The next extent change
        /// keeps that point under the mouse and then clears it.
        /// </summary>
        private Point? lastMousePositionOnTarget;
        /// <summary>
        /// Viewport centre in grid coordinates, recorded after every scale change. It is used when
        /// the zoom did not come from the wheel, such as the zoom button.
        /// </summary>
        private Point? lastCenterPositionOnTarget;

        /// <summary>
        /// Zooms in steps of 0.1. The limit is tested before the step, so 2.95 becomes 3.05 and
        /// then stops. Marking the event handled keeps the scroll viewer from also scrolling on the
        /// wheel.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.lastMousePositionOnTarget = Mouse.GetPosition(this.Grid);

            if (e.Delta > 0 && this.ScaleValue < 3)
            {
                this.ScaleValue += 0.1;
            }
            if (e.Delta < 0 && this.ScaleValue > this.MinScaleValue)
            {
                this.ScaleValue -= 0.1;
            }

            e.Handled = true;
        }

        Point? lastDragPoint;
        Point? dragStartPoint;

        /// <summary>
        /// Hooked to both MouseUp and PreviewMouseUp; it resets the cursor, releases the capture
        /// taken in OnMouseButtonDown and ends any drag.
        /// </summary>
        private void OnMouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ScrollViewer.Cursor = Cursors.Arrow;
            this.ScrollViewer.ReleaseMouseCapture();
            this.lastDragPoint = null;
            this.dragStartPoint = null;
        }

        /// <summary>
        /// The ScaleTransform is created once and shared by the grid and the overlay, so later
        /// changes only adjust ScaleX and ScaleY. The overlay margin scales as well, for example 60
        /// at a scale of 1.5.
        /// </summary>
        private void OnScaleValueChanged()
        {
            ScaleTransform tran = this.Grid.LayoutTransform as ScaleTransform;
            if (tran == null)
            {
                tran = new ScaleTransform();
                this.Grid.LayoutTransform = tran;
                VideoOverlay.LayoutTransform = tran;
            }
            VideoOverlay.Margin = new Thickness(40 * ScaleValue);
            tran.ScaleX = ScaleValue;
            tran.ScaleY = ScaleValue;

            // The centre is recorded after the transform changes, before layout updates.
            // OnScrollViewerScrollChanged compares it with the centre after the new extent is
            // applied.
            var center = new Point(this.ScrollViewer.ViewportWidth / 2, this.ScrollViewer.ViewportHeight / 2);
            this.lastCenterPositionOnTarget = this.ScrollViewer.TranslatePoint(center, this.Grid);
        }

        /// <summary>
        /// Acts only when the extent changes, which happens on a rescale, not on a plain scroll. It
        /// scrolls so the remembered grid point stays where it was on screen. A wheel anchor takes
        /// priority over the centre anchor.
        /// </summary>
        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
            {
                Point? targetBefore = null;
                Point? targetNow = null;

                if (!this.lastMousePositionOnTarget.HasValue)
                {
                    if (this.lastCenterPositionOnTarget.HasValue)
                    {
                        var center = new Point(this.ScrollViewer.ViewportWidth / 2, this.ScrollViewer.ViewportHeight / 2);
                        Point centerOfTargetNow = this.ScrollViewer.TranslatePoint(center, this.Grid);

                        targetBefore = this.lastCenterPositionOnTarget;
                        targetNow = centerOfTargetNow;
                    }
                }
                else
                {
                    targetBefore = this.lastMousePositionOnTarget;
                    targetNow = Mouse.GetPosition(this.Grid);

                    this.lastMousePositionOnTarget = null;
                }

                if (targetBefore.HasValue)
                {
                    double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                    double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                    // Converts the grid-space shift into extent pixels. Example: an anchor that
                    // moved from x=100 to x=90 with extent 2000 over Grid.Width 1000 gives dX =
                    // -10 and multiplier 2, so the horizontal offset grows by 20.
                    double multiplicatorX = e.ExtentWidth / this.Grid.Width;
                    double multiplicatorY = e.ExtentHeight / this.Grid.Height;

                    double newOffsetX = this.ScrollViewer.HorizontalOffset - dXInTargetPixels * multiplicatorX;
                    double newOffsetY = this.ScrollViewer.VerticalOffset - dYInTargetPixels * multiplicatorY;

                    // Grid.Width or Height can be NaN when no explicit size is set, which makes
                    // the offsets NaN; in that case scrolling is left unchanged.
                    if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
                    {
                        return;
                    }

                    this.ScrollViewer.ScrollToHorizontalOffset(newOffsetX);
                    this.ScrollViewer.ScrollToVerticalOffset(newOffsetY);
                }
            }
        }
        #endregion

        #region Fixture selection : UI -> Actions
        /// <summary>
        /// Copies the selected fixtures into a new list before sending them. The Preview flag picks
        /// between the preview and final selection events.
        /// </summary>
        protected void Grid_FixturesSelected(object sender, FixtureSelectionEventArgs e)
        {
            ContextExecutor.FireEvent(
                e.Preview ? "LayoutEditor.PreviewSelection" : "LayoutEditor.Selection",
                new ActionParameter("handles", new List<FixtureHandle>(e.Fixtures)));
        }

        protected void Grid_StartNewSelection(object sender, RoutedEventArgs e)
        {
            ContextExecutor.FireEvent("LayoutEditor.StartNewSelection");
        }

        protected void Grid_ClearSelection(object sender, RoutedEventArgs e)
        {
            ContextExecutor.FireEvent("LayoutEditor.ClearSelection");
        }
        #endregion


        #region Zoom Button (test)

        /// <summary>
        /// Toggles between fitting the whole grid and 100 percent. MinScaleValue is refreshed
        /// first, so the comparison uses the current fit. Example: with a fit of 0.5, a scale of
        /// 0.5 becomes 1.0 and any other scale becomes 0.5.
        /// </summary>
        protected void ButtonClicked(object sender, RoutedEventArgs e)
        {
            ButtonBase button = e.OriginalSource as ButtonBase;
            if (button != null && button.Name == "ZoomButton")
            {
                this.UpdateMinScaleValue();
                if (this.ScaleValue == this.MinScaleValue)
                {
                    this.ScaleValue = 1.0;
                }
                else
                {
                    this.ScaleValue = this.MinScaleValue;
                }
            }
        }
        #endregion

        #region Show Video Overlay

        private const String ShowVideoOverlayPropertyId = "ShowVideoOverlay";
        public static readonly DependencyProperty ShowVideoOverlayProperty;

        public bool ShowVideoOverlay
        {
            get => (bool)GetValue(ShowVideoOverlayProperty);
            set => SetValue(ShowVideoOverlayProperty, value);
        }

        /// <summary>
        /// Turning the overlay on opens the stream finder. Turning it off closes the finder, hides
        /// sample regions and drops the connected stream, so a later overlay starts without a
        /// source.
        /// </summary>
        private static void OnShowVideoOverlayChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is LayoutEditor editor)
            {
                if ((bool)e.NewValue)
                {
                    editor.ShowStreamFinder = true;
                }
                else
                {
                    editor.ShowStreamFinder = false;
                    editor.ShowSampleRegions = false;
                    editor.ConnectedSource = null;
                }
            }
        }
        #endregion

        #region Show Sample Regions

        private const String ShowSampleRegionsPropertyId = "ShowSampleRegions";
        private bool showSampleRegions;

        /// <summary>
        /// Not a dependency property. A real change is sent as a SampleRegionOverlay event when a
        /// stream is connected. When regions are turned on with no stream, the ShowVideoOverlay
        /// entry in Properties is set to true instead. The new flag is then written back to its own
        /// Properties entry.
        /// </summary>
        public bool ShowSampleRegions
        {
            get => this.showSampleRegions;
            set
            {
                if (this.showSampleRegions != value)
                {
                    this.showSampleRegions = value;

                    if (this.ConnectedSource != null)
                    {
                        ContextExecutor.FireEvent("LayoutEditor.Media.SampleRegionOverlay",
                                                  new ActionParameter("streamName", this.ConnectedSource.SourceName),
                                                  new ActionParameter("showSampleRegions", this.showSampleRegions));
                    }
                    else if (this.showSampleRegions && 
                             this.Properties.TryGetValue(ShowVideoOverlayPropertyId, out ActionParameter value1))
                    {
                        value1.SetValue(true, Property.MenuPropertyAuthorCredentials.User, false);
                    }

                    if (this.Properties.TryGetValue(ShowSampleRegionsPropertyId, out ActionParameter value2))
                    {
                        value2.SetValue(this.showSampleRegions, Property.MenuPropertyAuthorCredentials.User, false);
                    }
                }
            }
        }
        #endregion

        #region Video source search (ConnectedSource, VideoFrameRate, ShowStreamFinder)
        /// <summary>
        /// Currently selected Source (NDI Stream)
        /// </summary>
        public static readonly DependencyProperty ConnectedSourceProperty;
        /// <summary>
        /// Set only to a copy of the source chosen through SelectStreamCommand, or to null.
        /// </summary>
        public Source ConnectedSource
        {
            get => (Source)GetValue(ConnectedSourceProperty);
            set => SetValue(ConnectedSourceProperty, value);
        }

        /// <summary>
        /// Frame rate to render the video at
        /// </summary>
        public static readonly DependencyProperty VideoFrameRateProperty;
        /// <summary>
        /// Defaults to 30 and is refreshed every 2 seconds by the poll timer when NDI initialised.
        /// </summary>
        public int VideoFrameRate
        {
            get => (int)GetValue(VideoFrameRateProperty);
            set => SetValue(VideoFrameRateProperty, value);
        }

        /// <summary>
        /// Show the LE stream finder
        /// </summary>
        public static readonly DependencyProperty ShowStreamFinderProperty;
        public bool ShowStreamFinder
        {
            get => (bool)GetValue(ShowStreamFinderProperty);
            set => SetValue(ShowStreamFinderProperty, value);
        }

        /// <summary>
        /// Showing the finder subscribes to the NDI finder; hiding it unsubscribes.
        /// </summary>
        private static void OnShowStreamFinderChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is LayoutEditor editor)
            {
                if ((bool)e.NewValue)
                {
                    editor.StartSearch();
                }
                else
                {
                    editor.EndSearch();
                }
            }
        }

        /// <summary>
        /// List of all NDI Streams
        /// </summary>
        public static readonly DependencyProperty SearchResultsProperty;
        public ObservableCollection<Source> SearchResults
        {
            get => (ObservableCollection<Source>)GetValue(SearchResultsProperty);
            set => SetValue(SearchResultsProperty, value);
        }

        /// <summary>
        /// Does nothing without an NDI helper. SearchResults is linked to the helper's FoundSources
        /// collection only when a finder instance exists after subscribing.
        /// </summary>
        public void StartSearch()
        {
            if (this.ndiHelper == null)
            {
                return;
            }

            this.ndiHelper.SubscribeToFinder();
            if (this.ndiHelper.HasFinderInstance)
            {
                this.SearchResults = this.ndiHelper.FoundSources;
            }
        }

        public void EndSearch()
        {
            this.ndiHelper?.UnsubscribeFromFinder();
        }

        private NdiHelper ndiHelper;

        /// <summary>
        /// The callback may arrive off the UI thread, so the clear is queued on the dispatcher. It
        /// runs only if no finder instance exists by the time the queued work executes.
        /// </summary>
        private void ndiHelper_NdiFinderDisposed(object sender, EventArgs args)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                if (!this.ndiHelper.HasFinderInstance)
                {
                    this.SearchResults.Clear();
                }
            });
        }

        /// <summary>
        /// Closing the finder without picking a stream also switches the ShowVideoOverlay entry in
        /// Properties off, so no empty overlay is left showing.
        /// </summary>
        private void CloseStreamFinderExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowStreamFinder = false;

            if (this.ConnectedSource == null && this.Properties.TryGetValue(ShowVideoOverlayPropertyId, out ActionParameter value))
            {
                value.SetValue(false, Property.MenuPropertyAuthorCredentials.User, false);
            }
        }

        /// <summary>
        /// Bound in the constructor to SelectStreamCommandExecuted; the command parameter is the
        /// stream to connect.
        /// </summary>
        public static RoutedUICommand SelectStreamCommand = new RoutedUICommand("Selects an NDI stream for display", nameof(SelectStreamCommand), typeof(LayoutEditor));

        /// <summary>
        /// A Source parameter is copied and connected, and the sample-region event is sent again
        /// for the new stream if regions are shown. Any other parameter, including null,
        /// disconnects. The finder is closed in every case.
        /// </summary>
        private void SelectStreamCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is Source source)
            {
                this.ConnectedSource = new Source(source);

                if (this.ShowSampleRegions)
                {
                    ContextExecutor.FireEvent("LayoutEditor.Media.SampleRegionOverlay",
                              new ActionParameter("streamName", this.ConnectedSource.SourceName),
                              new ActionParameter("showSampleRegions", true));
                }
            }
            else
            {
                this.ConnectedSource = null;
            }

            this.ShowStreamFinder = false;
        }
        #endregion


        #region CPU Polling/Background Task

        private DispatcherTimer cpuPollTimer;

        /// <summary>
        /// Runs only when the timer exists, which requires a non-null ndiHelper at construction.
        /// </summary>
        private void CpuPollTimer_Tick(object sender, EventArgs args)
        {
            this.VideoFrameRate = this.ndiHelper.GetTargetFrameRate();
        }
        #endregion

        /// <summary>
        /// The overlay entry and sample regions are reset before base.Dispose and before
        /// ConnectedSource is cleared. Turning the regions off while a source is still connected
        /// sends the off event with that stream's name.
        /// </summary>
        public override void Dispose()
        {
            if (this.Properties.TryGetValue(ShowVideoOverlayPropertyId, out ActionParameter value))
            {
                value.SetValue(false, Property.MenuPropertyAuthorCredentials.User, false);
            }
            this.ShowSampleRegions = false;

            this.ConnectedSource = null;

            base.Dispose();
            this.Provider.Dispose();
            
            this.SelectedGroup = null;
            // The handler is removed before disposing the model, so a late size change cannot send
            // an event from a disposed editor.
            this.GridModel.SizeChanged -= this.GridModel_SizeChanged;
            this.GridModel.Dispose();

            if (this.ndiHelper != null)
            {
                this.ndiHelper.NdiFinderDisposed -= this.ndiHelper_NdiFinderDisposed;
                this.ndiHelper = null;
            }
            this.SearchResults = null;

            // Stops the poll timer and removes its handler so ticks no longer call into this
            // editor once ndiHelper is null.
            if (this.cpuPollTimer != null)
            {
                this.cpuPollTimer.Stop();
                this.cpuPollTimer.Tick -= this.CpuPollTimer_Tick;
                this.cpuPollTimer = null;
            }

            // Balances the NDIlib.initialize call in the constructor; nothing NDI-related should
            // be used after this point.
            NewTek.NDIlib.destroy();
        }
    }
}
