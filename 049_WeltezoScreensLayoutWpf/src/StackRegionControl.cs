/*
 * Shows, inside one screen region, a control for each layout window of a WindowStack whose display
 * region matches the region's Id, and lets the user activate, close, move and resize those
 * windows. The stack is the source of truth. Its MenuChanged, OverlayModeChanged and
 * CurrentPopupWindowChanged events, which may arrive off the UI thread, lead to UpdateStack
 * rebuilding the grid children and z-order, to overlay modes being copied to each window control,
 * or to a popup being opened or closed. User actions flow the other way, as routed commands and
 * thumb drags that either inject named commands into the stack's menu system or write window
 * positions directly. Quick draw and corner drags use a 12 by 8 cell grid mapped onto a layout
 * range of 0 to 2 on each axis, so they snap to whole cells. Region must be set before the stack
 * is attached, because attaching registers the display under Region.Id.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.General.ExceptionHandling.TraceSources;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout.Stack;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using RectangleF = System.Drawing.RectangleF;

namespace Weltezo.Screens.Layout.Wpf
{
    /// <summary>
    /// The template must supply a Grid named PART_displayGrid; until it is found, UpdateStack
    /// leaves the window controls untouched.
    /// </summary>
    [TemplatePart(Name = "PART_displayGrid", Type = typeof(Grid))]
    public class StackRegionControl : SkinableScreenControl
    {
        #region Common areas

        #region Local Vars
        private Grid grid;

        #endregion

        #region Constructor, Dispose, ApplyTemplate
        /// <summary>
        /// Registers the dependency properties and creates the single ActionProvider that every
        /// instance shares. LayoutMode alone gets a change callback, which cancels any
        /// half-finished quick draw.
        /// </summary>
        static StackRegionControl()
        {
            LayoutModeProperty = DependencyProperty.Register(
                "LayoutMode",
                typeof(bool),
                typeof(StackRegionControl),
                new FrameworkPropertyMetadata(false,
                    OnLayoutModeChanged));

            OpenOverlayModeProperty = DependencyProperty.Register(
                "OpenOverlayMode",
                typeof(bool),
                typeof(StackRegionControl),
                new FrameworkPropertyMetadata(false));

            ModalWarningModeProperty = DependencyProperty.Register(
                "ModalWarningMode",
                typeof(bool),
                typeof(StackRegionControl),
                new FrameworkPropertyMetadata(false));

            PendingSecondTapProperty = DependencyProperty.Register(
                "PendingSecondTap",
                typeof(bool),
                typeof(StackRegionControl),
                new PropertyMetadata(false));


            RegionProperty = DependencyProperty.Register("Region", typeof(LoadedStackRegion), typeof(StackRegionControl), new UIPropertyMetadata(null));
            GroupOverlayProperty = DependencyProperty.Register("GroupOverlay", typeof(bool), typeof(StackRegionControl), new UIPropertyMetadata(true));
            ContextOverlayProperty = DependencyProperty.Register("ContextOverlay", typeof(bool), typeof(StackRegionControl), new UIPropertyMetadata(true));

            BoundMenuStackProperty = DependencyProperty.Register("BoundMenuStack", typeof(MenuStack), typeof(StackRegionControl), new UIPropertyMetadata(null));
            actionProvider = new ActionProvider();

            // Points the default style key at this type, so the theme style for
            // StackRegionControl, with the template that carries PART_displayGrid, is looked up.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(StackRegionControl), new FrameworkPropertyMetadata(typeof(StackRegionControl)));
        }


        /// <summary>
        /// Maps a layout window Id to the control showing it; after UpdateStack, only windows of
        /// this region that are in the stack have an entry.
        /// </summary>
        private Dictionary<string, StackRegionWindowControl> displayWindows = new Dictionary<string, StackRegionWindowControl>();

        /// <summary>
        /// Order matters here: Region is assigned before TiedStack because the TiedStack setter
        /// registers the display with Region and immediately calls UpdateStack.
        /// </summary>
        public StackRegionControl(WindowStack stack, LoadedStackRegion region, bool groupOverlay, bool contextOverlay)
        {
            Region = region;
            TiedStack = stack;
            GroupOverlay = groupOverlay;
            ContextOverlay = contextOverlay;

            // Commands raised inside window controls bubble up to these bindings; most forward the
            // window Id in the command parameter to the menu system.
            CommandBindings.Add(new CommandBinding(StackRegionWindowControl.ActivateCommand, ActivateExecuted));
            CommandBindings.Add(new CommandBinding(StackRegionWindowControl.CloseCommand, CloseExecuted));

            CommandBindings.Add(new CommandBinding(StackRegionWindowControl.ScreenCommand, ScreenExecuted));
            CommandBindings.Add(new CommandBinding(StackRegionWindowControl.SizePositionCommand, SizePositionExecuted));
            CommandBindings.Add(new CommandBinding(StackRegionWindowControl.LayoutCommand, LayoutCommandExecuted));

            CommandBindings.Add(new CommandBinding(StackRegionWindowControl.CloseOverlayCommand, CloseContextOverlayExecuted));
            CommandBindings.Add(new CommandBinding(StackRegionWindowControl.OpenContextOverlayCommand, OpenContextOverlayExecuted));
            CommandBindings.Add(new CommandBinding(StackRegionWindowControl.OpenAppearanceOverlayCommand, OpenAppearanceOverlayExecuted));

            //handle resize of the selected panel with the dragger
            AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(DragStartedEventExecuted));
            AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(DragDeltaEventExecuted));
            AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompletedEventExecuted));

            // The popup is built once here and reused; GenerateWindowPopup rebuilds it only if
            // Dispose has cleared it.
            CreatePopUp();

            // Registers StackRegion.ActiveWindowChanged on the shared provider;
            // OnActiveWindowChanged fires that event.
            RegisterInterfaces();
        }

        public Grid DisplayGrid
        {
            get { return grid; }
            set { grid = value; }
        }

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();

                // A template without the part yields null here, and UpdateStack then does nothing.
                DisplayGrid = Template.FindName("PART_displayGrid", this) as Grid;

                // The stack may have been attached before the template was applied, when
                // UpdateStack had no grid to fill, so the windows are built now.
                UpdateStack();
            }
            catch (Exception ex)
            {
                // Template errors are logged rather than rethrown, which leaves the control
                // without a grid.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void TiedStack_MenuChanged(object sender, MenuChangedEventArgs e)
        {
            // double check on Dispatcher is needed in cases like the editor due to the multi-threaded
            // approach. For the main UI, Menu Changed is already on the correct thread, so no
            // dispatch will be performed
            if (Dispatcher.CheckAccess())
            {
                UpdateStack();
            }
            else
            {
                // BeginInvoke only queues the call, so the raising thread does not wait for the
                // rebuild.
                Dispatcher.BeginInvoke(new VoidHandler(UpdateStack));
            }
        }

        #endregion

        #region Layout & Properties

        /// <summary>
        /// Set by UpdateStack when TiedStack.OverlayMode is LayoutOverlayMode; turning it off
        /// cancels any pending quick draw.
        /// </summary>
        public bool LayoutMode
        {
            get { return (bool)GetValue(LayoutModeProperty); }
            set { SetValue(LayoutModeProperty, value); }
        }

        public bool OpenOverlayMode
        {
            get { return (bool)GetValue(OpenOverlayModeProperty); }
            set { SetValue(OpenOverlayModeProperty, value); }
        }

        public bool ModalWarningMode
        {
            get { return (bool)GetValue(ModalWarningModeProperty); }
            set { SetValue(ModalWarningModeProperty, value); }
        }

        public static readonly DependencyProperty LayoutModeProperty;

        public static readonly DependencyProperty OpenOverlayModeProperty;

        public static readonly DependencyProperty ModalWarningModeProperty;

        /// <summary>
        /// Kept equal to whether PendingTwoTouchWindow holds a window, meaning a single tap that
        /// waits for its second; inside this class only that setter writes it.
        /// </summary>
        public bool PendingSecondTap
        {
            get { return (bool)GetValue(PendingSecondTapProperty); }
            set { SetValue(PendingSecondTapProperty, value); }
        }

        public static readonly DependencyProperty PendingSecondTapProperty;


        /// <summary>
        /// Static callback that routes the change to the instance; newValue is read back from the
        /// property.
        /// </summary>
        private static void OnLayoutModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StackRegionControl region = (StackRegionControl)d;
            bool oldValue = (bool)e.OldValue;
            bool newValue = region.LayoutMode;

            region.OnLayoutModeChanged(oldValue, newValue);
        }

        /// <summary>
        /// Leaving layout mode drops the capture point and the mouse capture. If a first tap was
        /// waiting for its second, that window's position, size, maximised state and region saved
        /// at the first press are restored. Entering layout mode needs no work here.
        /// </summary>
        protected virtual void OnLayoutModeChanged(bool oldLayoutMode, bool newLayoutMode)
        {
            if (!newLayoutMode)
            {
                capturePoint = null;
                Mouse.Capture(null);
                if (PendingTwoTouchWindow != null)
                {
                    RevertWindow(PendingTwoTouchWindow, originalLayout);
                }
                PendingTwoTouchWindow = null;
            }
        }

        #endregion

        #region Display Management
        /// <summary>
        /// Rebuilds the grid from a copy of TiedStack.Stack. Each stack entry gets a z value that
        /// starts at 0 and falls by one, counted over every entry, including windows of other
        /// regions. So a control here is Active only when its window is at the top of the whole
        /// stack. Existing controls are reused and reordered and new ones created. Controls whose
        /// window left the stack or moved to another region are removed and disposed. Example:
        /// stack [A (other region), B, C] gives B z -1 and C z -2, and neither is active.
        /// </summary>
        public virtual void UpdateStack()
        {
            if (DisplayGrid != null && TiedStack != null)
            {
                // At most one of these three flags is true; all are false for any other overlay
                // mode.
                LayoutMode = TiedStack.OverlayMode == OverlayModes.LayoutOverlayMode;
                OpenOverlayMode = TiedStack.OverlayMode == OverlayModes.OpenOverlayMode;
                ModalWarningMode = TiedStack.OverlayMode == OverlayModes.ModalWarningMode;

                // Without quick draw, a waiting first tap is abandoned; its window is not reverted
                // here.
                if (!TiedStack.QuickDrawEnabled)
                {
                    PendingTwoTouchWindow = null;
                }

                int z = 0;
                // Starts with every shown window; each one found in the stack for this region is
                // struck off, leaving the ones to remove.
                List<string> unusedWindows = new List<string>(DisplayWindows.Keys);
                List<string> currentStack;

                // The stack is copied under its lock so it can be walked while other threads
                // change it.
                lock (TiedStack.menuStackLock)
                {
                    currentStack = new List<string>(TiedStack.Stack);
                }

                foreach (string windowId in currentStack)
                {
                    // Entries that are not a LayoutWindow or belong to another region are skipped
                    // but still use up a z value.
                    LayoutWindow window = TiedStack.Library[windowId] as LayoutWindow;

                    if (window != null && window.DisplayRegionId == this.Region.Id)
                    {
                        StackRegionWindowControl windowControl;

                        if (DisplayWindows.TryGetValue(windowId, out windowControl))
                        {
                            windowControl.ZIndex = z;
                            unusedWindows.Remove(windowId);
                        }
                        else
                        {
                            // CreateDisplayWindow already adds the new control to DisplayWindows;
                            // it cannot be in unusedWindows because that list was taken before the
                            // loop.
                            windowControl = CreateDisplayWindow(window);
                            windowControl.ZIndex = z;
                            DisplayGrid.Children.Add(windowControl);
                        }

                        windowControl.Active = z == 0;
                    }

                    z--;
                }

                // Removing a window that was waiting for its second tap also ends the capture, so
                // a later press cannot resize a window that is no longer shown.
                foreach (string windowId in unusedWindows)
                {
                    StackRegionWindowControl windowControl = DisplayWindows[windowId];
                    DisplayGrid.Children.Remove(windowControl);
                    windowControl.Dispose();
                    DisplayWindows.Remove(windowId);

                    if (PendingTwoTouchWindow != null && windowId == PendingTwoTouchWindow.Id)
                    {
                        PendingTwoTouchWindow = null;
                        Mouse.Capture(null);
                        capturePoint = null;
                    }
                }
            }

            // Runs even when the grid or stack is missing; OnActiveWindowChanged checks TiedStack
            // itself.
            OnActiveWindowChanged();
        }

        /// <summary>
        /// Creates the control for one window, links it to the stack and records it in
        /// DisplayWindows; the caller places it in the grid. The SpeedTrace wraps the creation.
        /// </summary>
        protected virtual StackRegionWindowControl CreateDisplayWindow(LayoutWindow layoutWindow)
        {
            using (SpeedTrace trace = new SpeedTrace("Menu: Open Window", layoutWindow.Id))
            {
                StackRegionWindowControl window = new StackRegionWindowControl();

                window.SourceWindow = layoutWindow;
                window.WindowStack = this.TiedStack;
                DisplayWindows.Add(layoutWindow.Id, window);

                return window;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Supplies the Id that UpdateStack matches against each window's DisplayRegionId and under
        /// which the display is registered with the stack.
        /// </summary>
        public LoadedStackRegion Region
        {
            get { return (LoadedStackRegion)GetValue(RegionProperty); }
            set { SetValue(RegionProperty, value); }
        }

        public bool GroupOverlay
        {
            get { return (bool)GetValue(GroupOverlayProperty); }
            set { SetValue(GroupOverlayProperty, value); }
        }
        /// <summary>
        /// When false, OverlayModeChanged switches group and context overlays straight back to
        /// None.
        /// </summary>
        public bool ContextOverlay
        {
            get { return (bool)GetValue(ContextOverlayProperty); }
            set { SetValue(ContextOverlayProperty, value); }
        }
        #endregion

        #region Registrations

        public static readonly DependencyProperty RegionProperty;
        public static readonly DependencyProperty GroupOverlayProperty;
        public static readonly DependencyProperty ContextOverlayProperty;
        #endregion


        #region Protected Properties
        private WindowStack stack;

        /// <summary>
        /// Swapping the stack moves every subscription and the display registration from the old
        /// stack to the new one. Setting the same stack again does nothing, and setting null only
        /// detaches.
        /// </summary>
        protected WindowStack TiedStack
        {
            get { return stack; }
            set
            {
                // stack can have connections to Region.Id (which comes from hardware setup); so typically
                // when the application is starting up, we might get a null for this value, create connections to a null
                // places and then ApplyTemplate - and never disconnect those null connections.
                // To avoid, we'll use "hot swappsable" UI and RegionIDs to rebind to the right place after
                // menu values have been loaded, and disconnect/reconnect for consistency while it's at it...
                if (stack != value)
                {
                    // disconnect from stack properly
                    if (stack != null)
                    {
                        stack.MenuChanged -= TiedStack_MenuChanged;
                        stack.OverlayModeChanged -= TiedStack_OverlayModeChanged;
                        stack.CurrentPopupWindowChanged -= TiedStack_CurrentPopupWindowChanged;
                        // Region should not change while a stack is attached: deregistration here
                        // uses the current Region.Id, which has to match the region passed to
                        // RegisterDisplay.
                        stack.DeRegisterDisplay(Region.Id);
                    }

                    // replace reference
                    stack = value;
                    // Exposes the same stack as a dependency property so bindings can reach it.
                    this.BoundMenuStack = TiedStack;

                    // reconnect to stack properly
                    if (stack != null)
                    {
                        stack.RegisterDisplay(Region);

                        stack.MenuChanged += TiedStack_MenuChanged;
                        stack.OverlayModeChanged += TiedStack_OverlayModeChanged;
                        stack.CurrentPopupWindowChanged += TiedStack_CurrentPopupWindowChanged;

                        // Fills the grid right away if the template has already been applied.
                        UpdateStack();
                    }
                }
            }
        }

        private void TiedStack_OverlayModeChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                OverlayModeChanged();
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(OverlayModeChanged));
            }
        }

        /// <summary>
        /// Refreshes the windows first. Group and context overlays are then forced back to None
        /// when there are no windows or ContextOverlay is off. Otherwise the stack's overlay mode
        /// is copied onto every window control. The early return means the copy loop does not run
        /// in the call that sets None.
        /// </summary>
        private void OverlayModeChanged()
        {
            UpdateStack();

            if (TiedStack.OverlayMode == OverlayModes.GroupOverlay || TiedStack.OverlayMode == OverlayModes.ContextOverlayMode)
            {
                if (DisplayWindows.Values.Count == 0 || !ContextOverlay)  // auto-close if required
                {
                    TiedStack.OverlayMode = OverlayModes.None;
                    return;
                }
            }
            foreach (StackRegionWindowControl window in DisplayWindows.Values)
            {
                window.OverlayMode = TiedStack.OverlayMode;
            }
        }

        public MenuStack BoundMenuStack
        {
            get { return (MenuStack)GetValue(BoundMenuStackProperty); }
            set { SetValue(BoundMenuStackProperty, value); }
        }

        public static readonly DependencyProperty BoundMenuStackProperty;

        protected Dictionary<string, StackRegionWindowControl> DisplayWindows
        {
            get { return displayWindows; }
            set { displayWindows = value; }
        }

        /// <summary>
        /// Clears the popup field, then detaches through the TiedStack setter, which unsubscribes
        /// the events and deregisters the display, and then disposes each window control.
        /// </summary>
        public override void Dispose()
        {
            CurrentActivePopup = null;
            TiedStack = null;

            foreach (StackRegionWindowControl window in DisplayWindows.Values)
            {
                window.Dispose();
            }

            base.Dispose();
        }
        #endregion

        #region Routed UI Events and Commands

        /// <summary>
        /// The command parameter is the Id of the window to activate and is passed to the menu
        /// system as a string.
        /// </summary>
        private void ActivateExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (TiedStack != null)
            {
                TiedStack.MenuSystem.InjectInput(MenuEventTypes.Command, "Activate", (string)e.Parameter);
            }
        }

        /// <summary>
        /// The command parameter is the Id of the window to close.
        /// </summary>
        private void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (TiedStack != null)
            {
                TiedStack.MenuSystem.InjectInput(MenuEventTypes.Command, "Close", (string)e.Parameter);
            }
        }

        /// <summary>
        /// The three overlay commands act on the shared stack, cast to PrimaryWindowStack, rather
        /// than on TiedStack.
        /// </summary>
        private void CloseContextOverlayExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((PrimaryWindowStack)SharedWindowStack.SharedStack).CloseOverlay();
        }

        private void OpenContextOverlayExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((PrimaryWindowStack)SharedWindowStack.SharedStack).ContextOverlayMode();
        }

        private void OpenAppearanceOverlayExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((PrimaryWindowStack)SharedWindowStack.SharedStack).AppearanceOverlayMode();
        }

        /// <summary>
        /// Moves the window that contains the command source to the region whose Id is the command
        /// parameter, then activates it. The window control is found by walking up the visual tree
        /// from OriginalSource.
        /// </summary>
        private void ScreenExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (TiedStack != null)
            {
                StackRegionWindowControl window = VisualTreeHelperExtended.FindVisualParent<StackRegionWindowControl>(e.OriginalSource as DependencyObject);

                if (window != null)
                {
                    string id = window.SourceWindowId;

                    if (!string.IsNullOrEmpty(id))
                    {
                        TiedStack.SetWindowRegion(id, e.Parameter as string, true);
                        TiedStack.MenuSystem.InjectInput(MenuEventTypes.Command, "Activate", id);
                    }
                }
            }
        }

        private void SizePositionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (TiedStack != null)
            {
                StackRegionWindowControl window = VisualTreeHelperExtended.FindVisualParent<StackRegionWindowControl>(e.OriginalSource as DependencyObject);

                if (window != null)
                {
                    string id = window.SourceWindowId;

                    if (!string.IsNullOrEmpty(id))
                    {
                        // The parameter is a Rect in invariant text, such as "0,0,1,2", which
                        // becomes X 0, Y 0, Width 1, Height 2. Those values go to the stack as
                        // they are, without snapping to cells.
                        Rect size = (Rect)TypeDescriptor.GetConverter(typeof(Rect)).ConvertFromInvariantString(e.Parameter as string);
                        TiedStack.SetWindowLayout(id, new RectangleF((float)size.X, (float)size.Y, (float)size.Width, (float)size.Height));
                        // Leaves the window's properties mode once the new layout is set.
                        window.PropertiesMode = false;
                        TiedStack.MenuSystem.InjectInput(MenuEventTypes.Command, "Activate", id);
                    }
                }
            }
        }

        /// <summary>
        /// Activates the window named by the parameter first, so the following Layout command
        /// applies to it.
        /// </summary>
        private void LayoutCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (TiedStack != null)
            {
                TiedStack.MenuSystem.InjectInput(MenuEventTypes.Command, "Activate", (string)e.Parameter);
                TiedStack.MenuSystem.InjectInput(MenuEventTypes.Command, "Layout", string.Empty);
            }
        }

        #endregion

        #region Action Provider Management
        /// <summary>
        /// The provider is static and shared, so assigning a new one disposes the previous provider
        /// for every instance.
        /// </summary>
        protected ActionProvider Provider
        {
            get { return actionProvider; }
            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }

                actionProvider = value;
            }
        }

        private void RegisterInterfaces()
        {
            Provider.TryRegisterEvent("StackRegion.ActiveWindowChanged");
        }

        /// <summary>
        /// Fires StackRegion.ActiveWindowChanged with the stack's current menu when it is a
        /// LayoutWindow, together with its Id and its context menu stack. Otherwise all three
        /// parameters are null. Nothing is fired without a stack or a ContextExecutor.
        /// </summary>
        protected void OnActiveWindowChanged()
        {
            if (TiedStack != null)
            {
                LayoutWindow window = TiedStack.CurrentMenu as LayoutWindow;
                MenuStack windowMenuStack = null;
                string activeWindowId = null;

                if (window != null)
                {
                    windowMenuStack = window.ContextMenuStack;
                    activeWindowId = window.Id;
                }

                if (this.ContextExecutor != null)
                {
                    this.ContextExecutor.FireEvent(
                        "StackRegion.ActiveWindowChanged",
                        new ActionParameter("activeWindow", window),
                        new ActionParameter("activeWindowId", activeWindowId),
                        new ActionParameter("activeWindowStack", windowMenuStack));
                }
            }
        }

        protected static ActionProvider actionProvider;

        #endregion

        #endregion

        #region Display Window Layout Management
        /// <summary>
        /// Snapshot taken at the first press of a quick draw, so RevertWindow can restore position,
        /// size, maximised state and region if the draw is abandoned.
        /// </summary>
        private class WindowLayoutProperties
        {
            public WindowLayoutProperties()
            {
            }

            public WindowLayoutProperties(LayoutWindow activeWindow)
            {
                Size = new RectangleF(activeWindow.X, activeWindow.Y, activeWindow.Width, activeWindow.Height);
                Maximised = activeWindow.Maximised;
                RegionId = activeWindow.RegionId;
            }

            public RectangleF Size { get; set; }
            public bool Maximised { get; set; }
            public string RegionId { get; set; }
        }

        /// <summary>
        /// Converts grid columns to layout units, where 12 columns span 2.0, rounded to four
        /// decimals; for example, 3 columns give 0.5 and 1 column gives 0.1667.
        /// </summary>
        public static float GridXToLayoutSystem(double v)
        {
            return (float)(Math.Round(v / TotalColumns * 2.0, 4));
        }
        /// <summary>
        /// Eight rows span 2.0, so one row is 0.25.
        /// </summary>
        public static float GridYToLayoutSystem(double v)
        {
            return (float)(Math.Round(v / TotalRows * 2.0, 4));
        }

        /// <summary>
        /// Inverse of GridXToLayoutSystem, rounded to the nearest whole column; 0.1667 gives
        /// round(1.0002), which is 1.
        /// </summary>
        public static int LayoutSystemToGridX(float v)
        {
            return (int)Math.Round(v * TotalColumns / 2.0);
        }
        public static int LayoutSystemToGridY(float v)
        {
            return (int)Math.Round(v * TotalRows / 2.0);
        }

        /// <summary>
        /// In layout mode with quick draw, a press either starts a draw or finishes a two-tap draw.
        /// A first press saves the current window's layout and captures the mouse, so moves and the
        /// release still arrive outside the control. It then shrinks the window to the single cell
        /// under the pointer. A press while a tap is pending stretches the window from the first
        /// tap to this point and ends the draw. The event is marked handled so it stops bubbling.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (LayoutMode && TiedStack.QuickDrawEnabled)
            {
                if (PendingTwoTouchWindow == null)
                {
                    // TiedStack.CurrentMenu must be a LayoutWindow here; the snapshot is taken
                    // before ResizeWindow changes it.
                    this.originalLayout = new WindowLayoutProperties(TiedStack.CurrentMenu as LayoutWindow);
                    this.capturePoint = Mouse.GetPosition(this);
                    Mouse.Capture(this);
                    ResizeWindow(new System.Windows.Rect(capturePoint.Value, capturePoint.Value));
                }
                else
                {
                    // Example on a 1200 pixel wide control: a first tap in column 2 and a second
                    // in column 5 give columns 2 to 6, a width of 4 columns or 0.6667.
                    ResizeWindow(new System.Windows.Rect(originalCapturePoint.Value, Mouse.GetPosition(this)));
                    LayoutWindow window = TiedStack.CurrentMenu as LayoutWindow;

                    // Two taps in the same cell still give a one by one window, which counts as no
                    // draw, so the saved layout is restored.
                    if ((LayoutSystemToGridX(window.DisplayWidth) <= 1) && (LayoutSystemToGridY(window.DisplayHeight) <= 1))
                    {
                        RevertWindow(window, originalLayout);
                    }

                    PendingTwoTouchWindow = null;
                    capturePoint = null;
                    Mouse.Capture(null);
                    TiedStack.MenuSystem.InjectInput(MenuEventTypes.Command, "LayoutDrawComplete", string.Empty);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Puts the current window in this region and sets it to the cells the pixel rectangle
        /// touches. Left and top edges round down and right and bottom edges round up. The size is
        /// at least one cell and at most the full span of 2.0. Example with ActualWidth 1200: Left
        /// 250 and Right 610 give columns 2 to 7, so DisplayX is 0.3333 and DisplayWidth is 0.8333.
        /// </summary>
        private void ResizeWindow(Rect size)
        {
            LayoutWindow window = TiedStack.CurrentMenu as LayoutWindow;

            // The region is set first, so a window drawn while it belonged to another region ends
            // up in this one.
            TiedStack.SetWindowRegion(window.Id, this.Region.Id, true);

            double left = Math.Max(0, Math.Floor(size.Left / ActualWidth * TotalColumns));
            double top = Math.Max(0, Math.Floor(size.Top / ActualHeight * TotalRows));
            double right = Math.Ceiling(size.Right / ActualWidth * TotalColumns);
            double bottom = Math.Ceiling(size.Bottom / ActualHeight * TotalRows);

            float x = GridXToLayoutSystem(left);
            float y = GridYToLayoutSystem(top);

            window.DisplayX = RoundX(x);
            window.DisplayY = RoundY(y);
            window.DisplayWidth = RoundX(Math.Min(2, GridXToLayoutSystem(Math.Max(1, right - left))));
            window.DisplayHeight = RoundY(Math.Min(2, GridYToLayoutSystem(Math.Max(1, bottom - top))));
            // A drawn layout always clears the maximised state.
            window.Maximised = false;
        }

        /// <summary>
        /// Window that got a single tap and waits for its second. Assignments go through this
        /// setter so that PendingSecondTap stays in step.
        /// </summary>
        private LayoutWindow PendingTwoTouchWindow
        {
            get { return this.pendingTwoTouchWindow; }
            set
            {
                if (pendingTwoTouchWindow != value)
                {
                    pendingTwoTouchWindow = value;
                    PendingSecondTap = pendingTwoTouchWindow != null;
                }
            }
        }

        /// <summary>
        /// Grid size for all snapping: 12 columns by 8 rows over the 2.0 layout span on each axis.
        /// </summary>
        public const double TotalColumns = 12;

        public const double TotalRows = 8;

        /// <summary>
        /// Ends a press started in OnMouseLeftButtonDown. A drawn area larger than one cell in
        /// either direction completes the draw. A single-cell release with no pending tap becomes
        /// the first of two taps: the press point is kept and the window waits for a second press.
        /// The remaining branch reverts a pending window and completes. In every case the capture
        /// is released.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // capturePoint is set only by a quick-draw press, so other releases are ignored.
            if (capturePoint.HasValue)
            {
                LayoutWindow window = TiedStack.CurrentMenu as LayoutWindow;

                // Example: a draw of 2 by 1 cells gives width 0.3333, which maps back to 2
                // columns, so the draw completes.
                if ((LayoutSystemToGridX(window.DisplayWidth) > 1) || (LayoutSystemToGridY(window.DisplayHeight) > 1))
                {
                    TiedStack.MenuSystem.InjectInput(MenuEventTypes.Command, "LayoutDrawComplete", string.Empty);
                }
                else if (PendingTwoTouchWindow != null)
                {
                    RevertWindow(PendingTwoTouchWindow, originalLayout);
                    PendingTwoTouchWindow = null;
                    TiedStack.MenuSystem.InjectInput(MenuEventTypes.Command, "LayoutDrawComplete", string.Empty);
                }
                else
                {
                    // The second press in OnMouseLeftButtonDown draws from this point.
                    originalCapturePoint = capturePoint;
                    PendingTwoTouchWindow = window;
                }

                capturePoint = null;
                Mouse.Capture(null);
            }
        }

        /// <summary>
        /// Restores the snapshot's rectangle, maximised flag and region.
        /// </summary>
        private void RevertWindow(LayoutWindow window, WindowLayoutProperties originalLayout)
        {
            window.SetLayout(originalLayout.Size);
            window.Maximised = originalLayout.Maximised;
            TiedStack.SetWindowRegion(window.Id, originalLayout.RegionId, true);
        }

        /// <summary>
        /// While a press is held, the window follows the rectangle from the press point to the
        /// pointer. Any pending two-tap state is dropped because this is now a drag draw.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (capturePoint.HasValue)
            {
                PendingTwoTouchWindow = null;
                ResizeWindow(new Rect(capturePoint.Value, Mouse.GetPosition(this)));
            }
        }

        /// <summary>
        /// Layout of the window before the current quick draw, used by RevertWindow when the draw
        /// is cancelled.
        /// </summary>
        private WindowLayoutProperties originalLayout;
        private LayoutWindow pendingTwoTouchWindow;
        /// <summary>
        /// Pixel point of the current quick-draw press; set at the press and cleared at the
        /// matching release or on cancel.
        /// </summary>
        private Point? capturePoint = null;
        /// <summary>
        /// Point of the first tap, read by the second press; it is overwritten, never cleared.
        /// </summary>
        private Point? originalCapturePoint = null;

        #region drag
        /// <summary>
        /// Window whose corner thumb is being dragged; null when no corner drag is active.
        /// </summary>
        private LayoutWindow cornerDragWindow = null;
        private DragCorner draggingCorner = DragCorner.None;
        private enum DragCorner { None, TopLeft, BottomRight };

        /// <summary>
        /// A thumb named LayoutHandleTopLeft or LayoutHandleBottomRight picks the corner, and its
        /// Tag carries the Id of the window to resize. For other thumbs draggingCorner stays None
        /// after a completed drag, so cornerDragWindow stays null and deltas are ignored. Every
        /// drag start that reaches here is marked handled.
        /// </summary>
        private void DragStartedEventExecuted(object sender, DragStartedEventArgs e)
        {
            var thumbDragSource = e.OriginalSource as Thumb;
            if (thumbDragSource.Name == "LayoutHandleTopLeft")
            {
                draggingCorner = DragCorner.TopLeft;
            }
            else if (thumbDragSource.Name == "LayoutHandleBottomRight")
            {
                draggingCorner = DragCorner.BottomRight;
            }

            if (draggingCorner != DragCorner.None)
            {
                cornerDragWindow = (TiedStack.Library[(string)thumbDragSource.Tag] as LayoutWindow);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Turns the thumb's pixel change into whole cells, then into layout units, and applies it
        /// to the dragged corner. Example with ActualWidth 1200: a change of 70 pixels is 0.7
        /// columns, rounded to 1, giving 0.1667. Changes under half a cell round to 0 and move
        /// nothing.
        /// </summary>
        private void DragDeltaEventExecuted(object sender, DragDeltaEventArgs e)
        {
            if (cornerDragWindow != null)
            {
                double horizontalChangeInCells = Math.Round(e.HorizontalChange / ActualWidth * TotalColumns);
                double verticalChangeInCells = Math.Round(e.VerticalChange / ActualHeight * TotalRows);

                double layoutDeltaX = GridXToLayoutSystem(horizontalChangeInCells);
                double layoutDeltaY = GridYToLayoutSystem(verticalChangeInCells);

                // Both flags come from StickyWindowLayout, so neighbours are either pushed and
                // pulled, or left alone.
                bool pushyWindows = TiedStack.StickyWindowLayout;
                bool stickyWindows = TiedStack.StickyWindowLayout;

                if (draggingCorner == DragCorner.TopLeft)
                {
                    AdjustTopLeft(cornerDragWindow, layoutDeltaX, layoutDeltaY, stickyWindows, pushyWindows);
                }
                else if (draggingCorner == DragCorner.BottomRight)
                {
                    AdjustBottomRight(cornerDragWindow, layoutDeltaX, layoutDeltaY, stickyWindows, pushyWindows);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves the right and bottom edges by the deltas, snapped to cells, keeping the top-left
        /// corner fixed. Each axis changes only if its delta is non-zero and the new size stays
        /// above 0 and at most 2.0, the full grid. Neighbours touching the moving edge are adjusted
        /// before the window itself. Example: width 0.5 plus 0.1667 gives 0.6667, four columns.
        /// </summary>
        private void AdjustBottomRight(LayoutWindow targetWindow, double layoutDeltaX, double layoutDeltaY, bool stickyWindows, bool pushyWindows)
        {
            float newWidth = RoundX(targetWindow.DisplayWidth + layoutDeltaX);
            float newHeight = RoundY(targetWindow.DisplayHeight + layoutDeltaY);

            if ((Math.Abs(layoutDeltaX) > 0) && (newWidth > 0) && (newWidth <= GridXToLayoutSystem(TotalColumns)))
            {
                if (stickyWindows || pushyWindows)
                {
                    AdjustPushyAndStickyWindows(targetWindow, Dock.Right, (float)layoutDeltaX, stickyWindows);
                }
                targetWindow.SetLayout(targetWindow.DisplayX, targetWindow.DisplayY, newWidth, newHeight, false);
            }

            // GridYToLayoutSystem(8) is 2.0, the full height.
            if ((Math.Abs(layoutDeltaY) > 0) && (newHeight > 0) && (newHeight <= GridYToLayoutSystem(8)))
            {
                if (stickyWindows || pushyWindows)
                {
                    AdjustPushyAndStickyWindows(targetWindow, Dock.Bottom, (float)layoutDeltaY, stickyWindows);
                }
                targetWindow.SetLayout(targetWindow.DisplayX, targetWindow.DisplayY, newWidth, newHeight, false);
            }
        }

        /// <summary>
        /// Moves the left and top edges while the opposite edges stay put, by shifting the position
        /// and shrinking the size by the same delta. The new position must lie between 0 and one
        /// cell before the far edge (1.8333 across, 1.75 down). The size must stay above 0 and at
        /// most 2.0. Example: X 0.5 and width 0.5 with delta -0.1667 give X 0.3333 and width
        /// 0.6667.
        /// </summary>
        private void AdjustTopLeft(LayoutWindow targetWindow, double layoutDeltaX, double layoutDeltaY, bool stickyWindows, bool pushyWindows)
        {
            float newX = RoundX(targetWindow.DisplayX + layoutDeltaX);
            float newY = RoundY(targetWindow.DisplayY + layoutDeltaY);

            float newWidth = RoundX(targetWindow.DisplayWidth - layoutDeltaX);
            float newHeight = RoundY(targetWindow.DisplayHeight - layoutDeltaY);

            if ((Math.Abs(layoutDeltaX) > 0) && (newX >= 0) && (newX <= GridXToLayoutSystem(TotalColumns - 1)) && (newWidth > 0) && (newWidth <= GridXToLayoutSystem(TotalColumns)))
            {
                if (stickyWindows || pushyWindows)
                {
                    AdjustPushyAndStickyWindows(targetWindow, Dock.Left, layoutDeltaX, stickyWindows);
                }
                targetWindow.SetLayout(newX, newY, newWidth, newHeight, false);
            }

            if ((Math.Abs(layoutDeltaY) > 0) && (newY >= 0) && (newY <= GridYToLayoutSystem(7)) && (newHeight > 0) && (newHeight <= GridYToLayoutSystem(8)))
            {
                if (stickyWindows || pushyWindows)
                {
                    AdjustPushyAndStickyWindows(targetWindow, Dock.Top, layoutDeltaY, stickyWindows);
                }
                targetWindow.SetLayout(newX, newY, newWidth, newHeight, false);
            }
        }


        /// <summary>
        /// Snaps a layout value to the nearest whole column: 0.7 is 4.2 columns, rounded to 4,
        /// giving 0.6667.
        /// </summary>
        private float RoundX(double value)
        {
            return GridXToLayoutSystem(LayoutSystemToGridX((float)value));
        }
        private float RoundY(double value)
        {
            return GridYToLayoutSystem(LayoutSystemToGridY((float)value));
        }

        /// <summary>
        /// Finds the other windows of this region whose opposite edge touches the moving edge
        /// within 0.0002 and whose span along that edge overlaps the target's, then moves their
        /// touching edge by the same delta. A neighbour moves when the edge pushes into it, or when
        /// sticky is set and the edge pulls away. Nested calls pass sticky false and pushy true, so
        /// a chain of windows is pushed along but only direct neighbours are pulled. Example: a
        /// right edge at 1.0 moving by +0.1667 moves a neighbour whose DisplayX is 1.0 to 1.1667
        /// and shrinks it by the same amount.
        /// </summary>
        private void AdjustPushyAndStickyWindows(LayoutWindow targetWindow, Dock edge, double delta, bool sticky)
        {
            List<LayoutWindow> neighbours = new List<LayoutWindow>();

            // The contact test runs while the target still has its old edges, because the callers
            // call SetLayout only after this returns.
            foreach (LayoutWindow window in TiedStack.Stack.Select(id => TiedStack.Library[id]).OfType<LayoutWindow>().Where(w => w.Id != targetWindow.Id && w.DisplayRegionId == Region.Id))
            {
                switch (edge)
                {
                    case Dock.Left:
                        if ((AreClose(targetWindow.DisplayX, window.Right)) && (Overlap(targetWindow.Top, targetWindow.Bottom, window.Top, window.Bottom)))
                        {
                            neighbours.Add(window);
                        }
                        break;

                    case Dock.Right:
                        if ((AreClose(targetWindow.Right, window.DisplayX)) && (Overlap(targetWindow.Top, targetWindow.Bottom, window.Top, window.Bottom)))
                        {
                            neighbours.Add(window);
                        }
                        break;

                    case Dock.Top:
                        if ((AreClose(targetWindow.Top, window.Bottom)) && (Overlap(targetWindow.DisplayX, targetWindow.Right, window.DisplayX, window.Right)))
                        {
                            neighbours.Add(window);
                        }
                        break;

                    case Dock.Bottom:
                        if ((AreClose(targetWindow.Bottom, window.Top)) && (Overlap(targetWindow.DisplayX, targetWindow.Right, window.DisplayX, window.Right)))
                        {
                            neighbours.Add(window);
                        }
                        break;
                }
            }

            // push is true when the moving edge heads into the neighbour: leftward or upward for
            // left and top edges, rightward or downward for right and bottom edges.
            foreach (LayoutWindow window in neighbours)
            {
                bool push = false;

                switch (edge)
                {
                    case Dock.Left:
                        push = (delta < 0);
                        if (sticky || push) AdjustBottomRight(window, delta, 0, false, true);
                        break;

                    case Dock.Right:
                        push = (delta > 0);
                        if (sticky || push) AdjustTopLeft(window, delta, 0, false, true);
                        break;

                    case Dock.Top:
                        push = (delta < 0);
                        if (sticky || push) AdjustBottomRight(window, 0, delta, false, true);
                        break;

                    case Dock.Bottom:
                        push = (delta > 0);
                        if (sticky || push) AdjustTopLeft(window, 0, delta, false, true);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Strict comparisons: spans that only meet at an end, such as 0 to 0.5 and 0.5 to 1, do
        /// not overlap, so windows touching only at a corner are not neighbours.
        /// </summary>
        private bool Overlap(float aMin, float aMax, float bMin, float bMax)
        {
            return (aMin < bMax && bMin < aMax);
        }

        /// <summary>
        /// The 0.0002 tolerance absorbs the four-decimal rounding of layout values; for example,
        /// three single columns add up to 0.5001, which still matches 0.5.
        /// </summary>
        private bool AreClose(float p1, float p2)
        {
            return (Math.Abs(p1 - p2) <= 0.0002);
        }

        /// <summary>
        /// Clears the corner drag and tells the menu system the layout draw is complete; this runs
        /// for every thumb drag that ends under this control.
        /// </summary>
        private void DragCompletedEventExecuted(object sender, DragCompletedEventArgs e)
        {
            cornerDragWindow = null;
            draggingCorner = DragCorner.None;
            TiedStack.MenuSystem.InjectInput(MenuEventTypes.Command, "LayoutDrawComplete", string.Empty);
        }

        #endregion

        #endregion

        #region Menu Popup
        /// <summary>
        /// Single popup reused for every menu popup of this region; Dispose sets it to null, and
        /// GenerateWindowPopup recreates it when needed.
        /// </summary>
        private AbsolutePopup CurrentActivePopup;

        /// <summary>
        /// Queues the work on the dispatcher in both cases because the event may arrive on another
        /// thread. A null popup window or null info closes the popup; otherwise a popup opens for
        /// the stack's current popup window.
        /// </summary>
        private void TiedStack_CurrentPopupWindowChanged(object sender, MenuPopupInfo e)
        {
            if (TiedStack.CurrentPopupWindow == null || e == null)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(CloseActivePopup));
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<LayoutWindow, MenuPopupInfo>(GenerateWindowPopup), TiedStack.CurrentPopupWindow, e);
            }
        }

        /// <summary>
        /// StaysOpen keeps the popup open when the user clicks elsewhere, and absolute placement
        /// makes the offsets set in GenerateWindowPopup screen coordinates.
        /// </summary>
        private void CreatePopUp()
        {
            this.CurrentActivePopup = new AbsolutePopup();
            this.CurrentActivePopup.AllowsTransparency = true;
            this.CurrentActivePopup.StaysOpen = true;
            this.CurrentActivePopup.Placement = PlacementMode.Absolute;
            this.CurrentActivePopup.IsOpen = false;
        }

        /// <summary>
        /// Opens a popup that shows the window's screen group, sized and placed relative to this
        /// control or, for global placement, to the content of the top-level Window. Info for
        /// another region closes this region's popup. If a popup is already open, it is cleaned up
        /// and closed, and the same call is queued at Render priority to open it again once the
        /// close has been processed.
        /// </summary>
        private void GenerateWindowPopup(LayoutWindow layoutWindow, MenuPopupInfo popupInfo)
        {
            if (this.CurrentActivePopup == null)
            {
                CreatePopUp();
            }

            if (this.Region.Id != popupInfo.RegionId)
            {
                CloseActivePopup();
            }
            else if (this.CurrentActivePopup?.IsOpen == true)
            {
                // Cleanup runs before IsOpen is cleared and detaches the Closed handler, so
                // closing here does not queue a second cleanup.
                OnActivePopupClosed();
                this.CurrentActivePopup.IsOpen = false;
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action<LayoutWindow, MenuPopupInfo>(GenerateWindowPopup), layoutWindow, popupInfo);
            }
            else
            {
                FrameworkElement parent = this;

                if (popupInfo.GlobalPlacement)
                {
                    // Walks the logical Parent chain to the root, which must be a Window for the
                    // cast below to succeed.
                    while (parent.Parent != null)
                    {
                        parent = (FrameworkElement)parent.Parent;
                    }

                    parent = (FrameworkElement)((Window)parent).Content;
                }
                
                double parentWidth = parent.ActualWidth;
                double parentHeight = parent.ActualHeight;

                // A width or height of 0 means filling the parent; the value is written back into
                // popupInfo.
                if (popupInfo.Width == 0)
                {
                    popupInfo.Width = parentWidth;
                }

                if (popupInfo.Height == 0)
                {
                    popupInfo.Height = parentHeight;
                }

                // Margins are added on top of the content size. WindowMargin's items are used as
                // left, top, right and bottom, the same order as the Thickness below. Example:
                // width 300 with side margins of 10 and 10 gives a popup 320 wide.
                this.CurrentActivePopup.Width = popupInfo.Width + popupInfo.WindowMargin.Item1 + popupInfo.WindowMargin.Item3;
                this.CurrentActivePopup.Height = popupInfo.Height + popupInfo.WindowMargin.Item2 + popupInfo.WindowMargin.Item4;

                var panel = new ScreenView()
                {
                    ScreenGroup = layoutWindow.Id,
                    MenuStack = layoutWindow.LayoutStack,
                    ControlFactory = ScreenManager<WpfScreenView, ScreenControl>.ControlFactory,
                    Padding = new Thickness(popupInfo.WindowMargin.Item1, popupInfo.WindowMargin.Item2, popupInfo.WindowMargin.Item3, popupInfo.WindowMargin.Item4)
                };

                Point pos;

                // Corner positions are computed in parent coordinates and then converted to screen
                // points for absolute placement. Example: a parent 800 wide and a popup 320 wide
                // put a right-aligned popup at x 480. Unknown placements fall through to top-left.
                switch (popupInfo.Placement)
                {
                    case MenuPopupPlacement.BottomRight:
                        pos = parent.PointToScreen(new Point(parentWidth - this.CurrentActivePopup.Width, parentHeight - CurrentActivePopup.Height));
                        break;

                    case MenuPopupPlacement.TopRight:
                        pos = parent.PointToScreen(new Point(parentWidth - this.CurrentActivePopup.Width, 0));
                        break;

                    case MenuPopupPlacement.BottomLeft:
                        pos = parent.PointToScreen(new Point(0, parentHeight - this.CurrentActivePopup.Height));
                        break;

                    default:
                    case MenuPopupPlacement.TopLeft:
                        pos = parent.PointToScreen(new Point(0, 0));
                        break;
                }

                // XOffset and YOffset shift the popup away from the chosen corner position.
                this.CurrentActivePopup.HorizontalOffset = pos.X + popupInfo.XOffset;
                this.CurrentActivePopup.VerticalOffset = pos.Y + popupInfo.YOffset;
                this.CurrentActivePopup.Child = panel;

                // The handler is subscribed on each open and removed in OnActivePopupClosed, so
                // one handler is attached at a time.
                this.CurrentActivePopup.Closed += CurrentActivePopup_Closed;

                // The window is told it is being entered before the popup appears.
                layoutWindow.OnEnteringMenu();
                this.CurrentActivePopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Defers cleanup to the dispatcher instead of running it inside the Closed event.
        /// </summary>
        private void CurrentActivePopup_Closed(object sender, EventArgs args)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(OnActivePopupClosed));
        }

        /// <summary>
        /// Disposes the ScreenView shown in the popup, empties the popup and detaches the Closed
        /// handler, so the popup can be opened again.
        /// </summary>
        private void OnActivePopupClosed()
        {
            ScreenView screen = CurrentActivePopup.Child as ScreenView;

            if (screen != null)
            {
                screen.Dispose();
            }

            CurrentActivePopup.Child = null;
            CurrentActivePopup.Closed -= CurrentActivePopup_Closed;
        }

        /// <summary>
        /// Closes the popup on the UI thread, re-queuing itself when called from another thread;
        /// any failure is logged rather than thrown.
        /// </summary>
        private void CloseActivePopup()
        {
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    CurrentActivePopup.IsOpen = false;
                }
                else
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(CloseActivePopup));
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        #endregion
    }
}
