/*
 * Hosts a grid of handle items that can be picked by tapping one item or by dragging a marquee
 * rectangle across rows and columns, and the list scrolls by itself when the drag leaves the top
 * or bottom edge. A press on an item records the start item, its row and column and the press
 * point. Each mouse move and each scroll change then turns the pointer offset into whole rows and
 * columns moved, and PreviewSelect marks the covered rectangle of items and raises a preview range
 * event. Releasing the button outside the captured control, or a call to
 * listHandleDisplay_MouseLeftButtonUp, raises a final range event and clears the marks and the
 * marquee. The drag state lives in shared fields, so a press handler must run before the move,
 * scroll and release handlers read them.
 */
using System;

namespace Weltezo.Screens.Touch.Controls
{
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.Screens.Touch.ViewModels;
    using Weltezo.Titan.Controllers;
    using Weltezo.Titan.Controllers.Handles;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using Wintellect.PowerCollections;
    using static Weltezo.Titan.Controllers.Handles.Handle;
    /// <summary>
    /// Represents a scrollable and marquee selectable list for handles.
    /// </summary>
    [TemplatePart(Name = "PART_Panel", Type = typeof(Panel))]
    public class PaneContainer : ItemsControl, IDisposable
    {
        #region PaneContainer Events

        /// <summary>
        /// Raised when a single handle or a range of handles is selected.
        /// </summary>
        public EventHandler<RangeSelectionEventArgs> RangeSelected;

        /// <summary>
        /// Identifies the RoutedEvent = "HandleRangeSelected".
        /// </summary>
        /// <value>The handle range selected event.</value>
        public static readonly RoutedEvent HandleRangeSelectedEvent = EventManager.RegisterRoutedEvent("HandleRangeSelected", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PaneContainer));


        /// <summary>
        /// Triggers when the mouse down event is triggered on a handle
        /// </summary>
        public EventHandler<HandleEventArgs> MouseDownOnHandle;
        /// <summary>
        /// Handle under the press that started the current drag; it is sent with the range events
        /// and reset to null when the drag ends.
        /// </summary>
        public Handle startHandle = null;

        #endregion

        #region PaneContainer Fields

        /// <summary>
        /// True from a press on a handle until release; the move, scroll and release logic only
        /// acts while it is set.
        /// </summary>
        private bool selectionStarted = false;
        /// <summary>
        /// Anchor corner of the marquee. The class press handler stores it relative to this
        /// control, while the public press method stores screen pixels. Auto-scroll shifts its Y by
        /// one handle height per step.
        /// </summary>
        private Point selectionStartPoint = new Point();
        private ScrollViewer scrollViewer;
        private Border marquee = null;
        /// <summary>
        /// Template part name looked up in OnApplyTemplate to find the marquee border.
        /// </summary>
        private static readonly string marqueeSelectionAreaComponentName = "PART_MarqueeSelectionPreview";
        /// <summary>
        /// Items currently highlighted by the marquee, in row order starting from the start cell;
        /// null until the first press.
        /// </summary>
        private List<HandleViewModel> previewSelectionList = null;
        /// <summary>
        /// Columns per row, found by dividing the container width by one item's width and
        /// truncating; all row and column arithmetic depends on it.
        /// </summary>
        private int handlesPerRow = 0;
        /// <summary>
        /// Index of the pressed item in Items, or -1 when IndexOf does not find it.
        /// </summary>
        private int selectionStartIndex = -1;
        /// <summary>
        /// Row and column of the pressed item; while either is -1, PreviewSelect does nothing.
        /// </summary>
        private int marqueeSelectionStartRow = -1;
        private int marqueeSelectionStartColumn = -1;
        /// <summary>
        /// Gap kept from the left edge when a leftward drag is clamped in UpdateMarqueeSelection;
        /// the outer margin below is the gap kept from the right edge.
        /// </summary>
        private double marqueeSelectionMargin = 2;
        private double marqueeSelectionOuterMargin = 10;
        /// <summary>
        /// Vertical offset at the first scroll of the current drag; its difference from
        /// currentScrollOffset says how far the content moved under the marquee.
        /// </summary>
        private double scrollOffsetBeforeMarqueeSelection = 0;
        /// <summary>
        /// Set by the first scroll change during a drag; cleared whenever a list range event is
        /// raised or the drag ends.
        /// </summary>
        private bool scrollingStarted;
        private double currentScrollOffset;
        /// <summary>
        /// Press point inside the pressed item, used to tell when the pointer has crossed that
        /// item's edges.
        /// </summary>
        private Point selectionStartPointInRespectToHandle;
        private Size handleSize;
        /// <summary>
        /// Last two pointer positions relative to this control, recorded by AutoScroll to tell
        /// which way the drag is going.
        /// </summary>
        private Point mouseDragCurrentPoint;
        private Point mouseDragPreviousPoint;
        /// <summary>
        /// Set after AutoScroll asks for a one-step scroll and cleared by the scroll change that
        /// follows, so only one step is pending at a time.
        /// </summary>
        protected bool autoScrollFlag = false;
        protected double previousScrollOffset = 0;

        /// <summary>
        /// Template panel that lays out the items; when the template has none, childGrid is used
        /// for width measurements instead.
        /// </summary>
        private UniformVirtualizingPanel childPanel;
        private Grid childGrid;

        #endregion
        private Weltezo.Titan.Controllers.CommandController.ChannelSelectionModes displayNumberType;

        #region PaneContainer DependencyProperties
        
        public static readonly DependencyProperty RegulationFactorProperty = DependencyProperty.Register("RegulationFactor", typeof(int), typeof(PaneContainer), new UIPropertyMetadata(1));

        public static readonly DependencyProperty IsMarqueeSelectionEnabledProperty = DependencyProperty.Register("IsMarqueeSelectionEnabled", typeof(bool), typeof(PaneContainer), new UIPropertyMetadata(true));

        public static readonly DependencyProperty CurrentScrollPositionProperty = DependencyProperty.Register("CurrentScrollPosition", typeof(double), typeof(PaneContainer), new UIPropertyMetadata(0.0));


        /// <summary>
        /// Gets or sets the maximum visible items.
        /// </summary>
        /// <value>The maximum visible items.</value>
        public static readonly DependencyProperty MaxVisibleItemsProperty = DependencyProperty.Register("MaxVisibleItems", typeof(Int32), typeof(PaneContainer), new UIPropertyMetadata(25, OnMaxVisibleItemsChanged));

        /// <summary>
        /// Gets or sets the item width scale.
        /// </summary>
        /// <value>
        /// The item width scale.
        /// </value>
        /// 
        /// <returns>See <see cref="System.Double"/></returns>
        public static readonly DependencyProperty ItemWidthScaleProperty = DependencyProperty.Register("ItemWidthScale", typeof(Double), typeof(PaneContainer), new UIPropertyMetadata(1.0));

        /// <summary>
        /// Gets or sets the item height scale.
        /// </summary>
        /// <value>
        /// The item height scale.
        /// </value>
        /// 
        /// <returns>See <see cref="System.Double"/></returns>
        public static readonly DependencyProperty ItemHeightScaleProperty = DependencyProperty.Register("ItemHeightScale", typeof(Double), typeof(PaneContainer), new UIPropertyMetadata(1.0));

        /// <summary>
        /// Gets or sets the fixed item count.
        /// </summary>
        /// <value>
        /// The fixed item count.
        /// </value>
        /// 
        /// <returns>See <see cref="System.Int32"/></returns>
        public static readonly DependencyProperty FixedItemCountProperty = DependencyProperty.Register("FixedItemCount", typeof(Int32?), typeof(PaneContainer), new UIPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets or sets the width of the fixed columns.
        /// </summary>
        /// <value>
        /// The width of the fixed columns.
        /// </value>
        /// 
        /// <returns>See <see cref="System.Double"/></returns>
        public static readonly DependencyProperty FixedColumnsWidthProperty = DependencyProperty.Register("FixedColumnsWidth", typeof(Double), typeof(PaneContainer), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Identifies the ExtraWidthForColumns dependency property.
        /// </summary>
        /// <value>
        /// The extra width for columns.
        /// </value>
        /// 
        /// <returns>See <see cref="System.Double"/></returns>
        public static readonly DependencyProperty ExtraWidthForColumnsProperty = DependencyProperty.Register("ExtraWidthForColumns", typeof(Double), typeof(PaneContainer), new UIPropertyMetadata(0.0));

        #endregion PaneContainer DependencyProperties

        #region PaneContainer Constructor

        /// <summary>
        /// Class handlers run for every instance, ahead of instance handlers. The tunnelling
        /// preview press reaches this control before the item that was touched, the outside-release
        /// event arrives when the button is let go while this control holds the capture, and
        /// ScrollChanged bubbles up from the ScrollViewer inside the template.
        /// </summary>
        static PaneContainer()
        {
            EventManager.RegisterClassHandler(typeof(PaneContainer), PaneContainer.PreviewMouseLeftButtonDownEvent, new RoutedEventHandler(UIElement_PreviewMouseLeftButtonDown));
            EventManager.RegisterClassHandler(typeof(PaneContainer), System.Windows.Input.Mouse.PreviewMouseUpOutsideCapturedElementEvent, new RoutedEventHandler(Mouse_MouseUpOutsideCapturedElement));
            EventManager.RegisterClassHandler(typeof(PaneContainer), ScrollViewer.ScrollChangedEvent, new RoutedEventHandler(ScrollViewer_ScrollChanged));
        }
        #endregion

        #region PageContainer Methods

        /// <summary>
        /// Every generated item is wrapped in a HandlePaneItem, which the press handler finds by
        /// walking up from the touched element and the nearest-handle search finds through
        /// ContainerFromItem.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new HandlePaneItem();
        }
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is HandlePaneItem;
        }

        /// <summary>
        /// CLR wrapper for the routed event; since the event is registered as Direct, only handlers
        /// attached to this control receive it.
        /// </summary>
        public event RoutedEventHandler HandleRangeSelected
        {
            add
            {
                AddHandler(PaneContainer.HandleRangeSelectedEvent, value);
            }
            remove
            {
                RemoveHandler(PaneContainer.HandleRangeSelectedEvent, value);
            }
        }

        /// <summary>
        /// Two-handle form, used for a plain tap where start and end are the same handle; it raises
        /// the CLR event first, then the routed event.
        /// </summary>
        private void RaiseRangeSelected(Handle startIndexHandle, Handle endIndexHandle)
        {
            if (this.RangeSelected != null)
            {
                this.RangeSelected(this, new RangeSelectionEventArgs(startIndexHandle, endIndexHandle));
            }
            this.RaiseEvent(new HandleRangeSelectionRoutedEventArgs(startIndexHandle, endIndexHandle) { RoutedEvent = PaneContainer.HandleRangeSelectedEvent, Source = this });
        }

        /// <summary>
        /// List form: turns the view models into their Handle objects, skipping null entries and
        /// null handles, and sends them with startHandle. Preview is true for live updates from
        /// PreviewSelect and false for the final selection. Clearing scrollingStarted means the
        /// next scroll change during the drag takes a new baseline offset.
        /// </summary>
        private void RaiseRangeSelected(List<HandleViewModel> handleList,bool preview)
        {
            scrollingStarted = false;

            var selectedHandleList = new List<Handle>();
            foreach (HandleViewModel handle in handleList)
            {
                if (handle != null && handle.Handle != null)
                    selectedHandleList.Add(handle.Handle);
            }
            if (this.RangeSelected != null)
            {
                this.RangeSelected(this, new RangeSelectionEventArgs(selectedHandleList,startHandle) { Preview = preview });
            }
            this.RaiseEvent(new HandleRangeSelectionRoutedEventArgs(selectedHandleList,startHandle) { Preview = preview, RoutedEvent = PaneContainer.HandleRangeSelectedEvent, Source = this });
        }

        private void RaiseMouseDownOnHandle(Handle handle)
        {
            if (this.MouseDownOnHandle != null)
            {
                this.MouseDownOnHandle(this, new HandleEventArgs(handle));
            }
        }

        /// <summary>
        /// Only stores the value; unlike the dependency properties it raises no change notification
        /// and cannot be a binding target.
        /// </summary>
        public Weltezo.Titan.Controllers.CommandController.ChannelSelectionModes DisplayNumberType
        {
            get
            {
                return this.displayNumberType;
            }
            set
            {
                if (this.displayNumberType != value)
                {
                    this.displayNumberType = value;
                }
            }
        }


        #region PageContainer Properties

        public int RegulationFactor
        {
            get
            {
                return (int)this.GetValue(PaneContainer.RegulationFactorProperty);
            }
            set
            {
                this.SetValue(PaneContainer.RegulationFactorProperty, value);
            }
        }


        public bool IsMarqueeSelectionEnabled
        {
            get
            {
                return (bool)this.GetValue(PaneContainer.IsMarqueeSelectionEnabledProperty);
            }
            set
            {
                this.SetValue(PaneContainer.IsMarqueeSelectionEnabledProperty, value);
            }
        }

        #endregion

        #region PaneContainer CLR

        /// <summary>
        /// Does nothing until the first ScrollChanged has supplied the scroll viewer.
        /// </summary>
        public void ScrollPageContent(double verticalOffset)
        {
            if (this.scrollViewer != null)
            {
                this.scrollViewer.ScrollToVerticalOffset(verticalOffset);
            }
        }

        #endregion

        #endregion PaneContainer Methods

        #region Event Callbacks

        /// <summary>
        /// Runs when the button is released away from this control while it holds the capture. A
        /// marquee covering more than one item is committed as a final list; otherwise startHandle
        /// is sent as both start and end, and it is null if the press did not land on a handle. All
        /// drag state is then reset and capture released, and the event is marked handled in every
        /// case.
        /// </summary>
        private static void Mouse_MouseUpOutsideCapturedElement(object sender, RoutedEventArgs e)
        {
            var container = sender as PaneContainer;
            if (container != null)
            {
                if (container.previewSelectionList != null && container.previewSelectionList.Count > 1 && container.selectionStarted) {
                    container.RaiseRangeSelected(container.previewSelectionList, false);
                }
                else {
                    container.RaiseRangeSelected(container.startHandle, container.startHandle);
                }
                container.startHandle = null;
                container.selectionStarted = false;
                container.scrollingStarted = false;
                container.HideMarquee();
                container.ClearPreview();
                Mouse.Capture(null);
            }
            e.Handled = true; 
        }

        /// <summary>
        /// Returns the realized item nearest the pointer. The screen position from the Forms API is
        /// converted into each container's own coordinates, and with release set the reference
        /// point moves to 50,40 inside the item instead of its top-left corner. Axes are compared
        /// separately: a candidate wins only if it is no farther on either axis and nearer on at
        /// least one, so with a best of 30,5 a candidate at 10,20 does not replace it. Items
        /// without a generated container are skipped, and null comes back when no container exists.
        /// </summary>
        private HandleViewModel GetClosestHandleToMousePosition(MouseEventArgs e, bool release)
        {
            System.Windows.Point mousePosition = new System.Windows.Point(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y);
            System.Windows.Point shortestSquaredDistanceBetweenHandles = new System.Windows.Point(Double.MaxValue, Double.MaxValue);
            System.Windows.Point distance;
            HandleViewModel currentHandle = null;

            foreach (HandleViewModel h in this.Items)
            {
                var item = this.ItemContainerGenerator.ContainerFromItem(h) as HandlePaneItem;
                if (item != null)
                {
                    System.Windows.Point point = item.PointFromScreen(mousePosition);
                    // Taking the absolute value makes a pointer left or right of the reference
                    // point count alike; the next line does the same for Y.
                    point.X = Math.Abs(point.X - (release ? 50 : 0)); //to which part of the the handle to select when mouse up  - default left
                    point.Y = Math.Abs(point.Y - (release ? 40 : 0)); //to which part of the the handle to select when mouse up  - default top
                    distance = point;
                    if (shortestSquaredDistanceBetweenHandles.X > distance.X && shortestSquaredDistanceBetweenHandles.Y > distance.Y
                        || shortestSquaredDistanceBetweenHandles.X == distance.X && shortestSquaredDistanceBetweenHandles.Y > distance.Y
                        || shortestSquaredDistanceBetweenHandles.X > distance.X && shortestSquaredDistanceBetweenHandles.Y == distance.Y)
                    {
                        shortestSquaredDistanceBetweenHandles = distance;
                        currentHandle = h;
                    }
                }
            }
            return currentHandle;
        }

        /// <summary>
        /// Press logic that a caller invokes with its own event args. It stores the start point in
        /// screen pixels, picks the nearest item rather than the one under the pointer, measures it
        /// to get handlesPerRow and starts an empty preview list. Unlike the class handler, it
        /// computes no marquee row and column and takes no mouse capture.
        /// </summary>
        public void listHandleDisplay_PreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.OriginalSource is UIElement)
            {
                var childPanel = VisualTreeHelperExtended.GetVisualChild<PaneContainer>((UIElement)e.OriginalSource);
                if (childPanel != null)
                {
                    this.selectionStartPoint = new System.Windows.Point(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y);
                    
                    HandleViewModel handleViewModel = this.GetClosestHandleToMousePosition(e, true);
                    HandlePaneItem handlePaneItem = this.ItemContainerGenerator.ContainerFromItem(handleViewModel) as HandlePaneItem;
                    if(handlePaneItem != null)
                    {
                        this.selectionStartPointInRespectToHandle = System.Windows.Input.Mouse.GetPosition(handlePaneItem);
                        this.handleSize = new Size(handlePaneItem.ActualWidth, handlePaneItem.ActualHeight);
                        // Example: a control 520 wide with items 100 wide gives 5 items per row
                        // after truncation.
                        this.handlesPerRow = (int)(this.ActualWidth / this.handleSize.Width);
                    }

                    // Null when no item container was found near the pointer.
                    this.startHandle = handleViewModel?.Handle;

                    this.ClearPreview();
                    this.previewSelectionList = new List<HandleViewModel>();
                    
                    this.selectionStartIndex = this.GetSelectionStartIndex(handleViewModel);
                                      
                    this.selectionStarted = true;
                }
            }
        }

        /// <summary>
        /// Release logic. If the pointer is back at the stored press point, compared both in screen
        /// pixels and relative to this control to match either press path, it counts as a tap and
        /// startHandle alone is selected. Otherwise the item nearest the release point is appended
        /// if missing and the whole preview list is committed. Both flags are cleared even when no
        /// drag was in progress.
        /// </summary>
        public void listHandleDisplay_MouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.selectionStarted)
            {
                #region back button =select
                if ((this.selectionStartPoint.X == System.Windows.Forms.Control.MousePosition.X && this.selectionStartPoint.Y == System.Windows.Forms.Control.MousePosition.Y) || this.selectionStartPoint == System.Windows.Input.Mouse.GetPosition(this)) {
                   this.RaiseRangeSelected(this.startHandle, this.startHandle);
                }
                else {
                #endregion
                
                    HandleViewModel handleViewModel = this.GetClosestHandleToMousePosition(e, true);
                    // The list is empty when no move happened, so this puts the item under the
                    // release into the committed range.
                    if (!this.previewSelectionList.Contains(handleViewModel)) {
                        this.previewSelectionList.Add(handleViewModel); 
                    }
                    this.RaiseRangeSelected(previewSelectionList, false);
                    // Clears only the highlight flags; the list itself stays until the next press
                    // replaces it.
                    this.ClearPreview();
                }
                this.HideMarquee();
                this.startHandle = null;
            }
            this.scrollingStarted = false;
            this.selectionStarted = false;
        }
        
        /// <summary>
        /// Class handler for presses. It walks from the touched element up to its HandlePaneItem
        /// and does nothing unless that item holds a HandleViewModel. It measures the item, derives
        /// handlesPerRow from the grid's width when a grid is used or from this control's width
        /// otherwise, and records the start index, row, column and handle before raising
        /// MouseDownOnHandle. With marquee selection on, a zero-size marquee is shown at the press
        /// point; with it off, only the pressed item is marked.
        /// </summary>
        private static void UIElement_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            var listHandleDisplay = sender as PaneContainer;
            if (listHandleDisplay != null)
            {
                HandlePaneItem visualParent = VisualTreeHelperExtended.FindVisualParent<HandlePaneItem>(e.OriginalSource as DependencyObject);

                if (visualParent != null)
                {
                    HandleViewModel handleViewModel = visualParent.Content as HandleViewModel;
                    if (handleViewModel != null)
                    {
                        listHandleDisplay.ClearPreview();
                        // Kept for the drag arithmetic, which treats every item as this size.
                        listHandleDisplay.handleSize = new System.Windows.Size(visualParent.ActualWidth, visualParent.ActualHeight);
                        // Calculate the number of columns that are within the same row
                        if(listHandleDisplay.ChildGrid == null)
                            listHandleDisplay.handlesPerRow = (int)(listHandleDisplay.ActualWidth / visualParent.ActualWidth);
                        else
                            listHandleDisplay.handlesPerRow = (int)(listHandleDisplay.ChildGrid.ActualWidth / visualParent.ActualWidth);
                        // Example: index 12 with 5 per row gives column 2 and row 2 in
                        // GetMarqueeStartRowAndColumnFromHandle.
                        listHandleDisplay.selectionStartIndex = listHandleDisplay.GetSelectionStartIndex(handleViewModel);
                        listHandleDisplay.GetMarqueeStartRowAndColumnFromHandle();
                        listHandleDisplay.startHandle = handleViewModel.Handle;
                        listHandleDisplay.RaiseMouseDownOnHandle(listHandleDisplay.startHandle);
                        listHandleDisplay.selectionStarted = true;
                        listHandleDisplay.previewSelectionList = new List<HandleViewModel>();
                        if (listHandleDisplay.IsMarqueeSelectionEnabled)
                        {
                            listHandleDisplay.selectionStartPoint = System.Windows.Input.Mouse.GetPosition(listHandleDisplay);
                            listHandleDisplay.selectionStartPointInRespectToHandle = System.Windows.Input.Mouse.GetPosition(visualParent);
                            listHandleDisplay.PositionMarquee(listHandleDisplay.selectionStartPoint, listHandleDisplay.selectionStartPoint);
                            listHandleDisplay.ShowMarquee();
                        }
                        else
                        {
                            handleViewModel.PreviewMarqueeTouched = true;
                            listHandleDisplay.previewSelectionList.Add(handleViewModel);
                        }
                        // Capture sends later moves and the release to this control even after the
                        // pointer leaves it, which auto-scrolling and the outside-release handler
                        // rely on.
                        System.Windows.Input.Mouse.Capture(listHandleDisplay);
                        // A handled press is no longer delivered to ordinary handlers further
                        // along the route, including the item itself.
                        e.Handled = true;
                    }
                }
            }
        }
        #endregion

        #region PaneContainer CLR

        /// <summary>
        /// Clears the highlight on each item in the preview list but keeps the list, so a new drag
        /// must replace it.
        /// </summary>
        private void ClearPreview()
        {
            if (this.previewSelectionList != null)
            {
                foreach (HandleViewModel handleViewModel in this.previewSelectionList)
                {
                    handleViewModel.PreviewMarqueeTouched = false;
                }
            }
        }
        
        public double CurrentScrollPosition
        {
            get
            {
                return (double)this.GetValue(PaneContainer.CurrentScrollPositionProperty);
            }
            set
            {
                this.SetValue(PaneContainer.CurrentScrollPositionProperty, value);
            }
        }

        /// <summary>
        /// Clearance from the right edge used when a rightward drag is clamped to the panel width.
        /// </summary>
        public double MarqueeSelectionOuterMargin
        {
            get
            {
                return this.marqueeSelectionOuterMargin;
            }
            set
            {
                this.marqueeSelectionOuterMargin = value;
            }
        }

        /// <summary>
        /// Position in Items, or -1 when the item is not present.
        /// </summary>
        private int GetSelectionStartIndex(Object item)
        {
            return this.Items.IndexOf(item);
        }

        /// <summary>
        /// Called from the scroll handler after the scroll that AutoScroll requested. Scrolling up
        /// while the pointer is above the top moves the content down by one handle height, so the
        /// anchor moves down too; scrolling down while the pointer is below the bottom moves both
        /// up. This keeps the marquee anchored on the pressed item. The flag is cleared afterwards
        /// whether or not anything moved.
        /// </summary>
        protected void AutoScrollPositionMarquee()
        {
            if (this.autoScrollFlag && this.previousScrollOffset != this.currentScrollOffset)
            {
                if (this.mouseDragCurrentPoint.Y < 0 && this.mouseDragCurrentPoint.Y < this.mouseDragPreviousPoint.Y && (int)this.scrollViewer.VerticalOffset >= 0)
                {
                    this.selectionStartPoint.Y += this.handleSize.Height;
                    this.PositionMarquee(this.selectionStartPoint, this.mouseDragCurrentPoint);
                }
                if (this.mouseDragCurrentPoint.Y > this.ActualHeight && this.mouseDragCurrentPoint.Y > this.mouseDragPreviousPoint.Y && (int)this.scrollViewer.VerticalOffset <= (int)this.scrollViewer.ScrollableHeight)
                {
                    this.selectionStartPoint.Y -= this.handleSize.Height;
                    this.PositionMarquee(this.selectionStartPoint, this.mouseDragCurrentPoint);
                }
            }
            this.autoScrollFlag = false;

        }

        /// <summary>
        /// Handles automatic scrolling when the mouse it at the boundaries.
        /// </summary>   
        private void AutoScroll(System.Windows.Input.MouseEventArgs e)
        {   
            // A pending step is dropped when the list is already at the top but the pointer is
            // below the bottom, or already at the bottom but the pointer is above the top.
            if (this.autoScrollFlag && this.scrollViewer != null)
            {
                if (this.scrollViewer.VerticalOffset <= 0)
                {
                    if (e.MouseDevice.GetPosition(this).Y > this.ActualHeight)
                    {
                        this.autoScrollFlag = false;
                    }
                }
                if (this.scrollViewer.VerticalOffset >= this.scrollViewer.ScrollableHeight)
                {
                    if (e.MouseDevice.GetPosition(this).Y < 0)
                    {
                        this.autoScrollFlag = false;

                    }
                }
            }
            // Runs only while this control holds the capture and no step is pending. The last two
            // pointer positions give the drag direction; mostly horizontal moves and moves heading
            // back toward the control are ignored. Once the pointer is above the top or below the
            // bottom, the list scrolls one handle height that way: with items 80 high, a pointer
            // at Y -15 moving further up lowers the offset by 80. The flag then blocks another
            // step until the scroll change arrives.
            if (this.IsMouseCaptured && !this.autoScrollFlag)
            {
                this.mouseDragPreviousPoint = this.mouseDragCurrentPoint;
                this.mouseDragCurrentPoint = e.MouseDevice.GetPosition(this);

                // If it is a horizontal movement skip the scrolling
                if (Math.Abs(this.mouseDragCurrentPoint.Y - this.mouseDragPreviousPoint.Y) < Math.Abs(this.mouseDragCurrentPoint.X - this.mouseDragPreviousPoint.X))
                {
                    return;
                }
                if (this.mouseDragCurrentPoint.Y > this.ActualHeight && this.mouseDragCurrentPoint.Y < this.mouseDragPreviousPoint.Y)
                {
                    return;
                }
                if (this.mouseDragCurrentPoint.Y < 0 && this.mouseDragCurrentPoint.Y > this.mouseDragPreviousPoint.Y)
                {
                    return;
                }
                if (this.mouseDragCurrentPoint.Y > this.ActualHeight || this.mouseDragCurrentPoint.Y < 0)
                {
                    double vertOffset = e.MouseDevice.GetPosition(this).Y > this.ActualHeight ? this.handleSize.Height : -this.handleSize.Height;
                    this.scrollViewer?.ScrollToVerticalOffset(this.scrollViewer.VerticalOffset + vertOffset);
                    this.autoScrollFlag = true;
                }
            }
        }

        /// <param name="currentMousePosition">See <see cref="System.Windows.Point"/></param>
        private void UpdateMarqueeSelection(Point currentMousePosition)
        {
            // Redraws the marquee first, then converts the pointer offset from the press point
            // into whole columns and rows moved and passes them to PreviewSelect.
            this.PositionMarquee(this.selectionStartPoint, currentMousePosition);

            double deltaX = currentMousePosition.X - this.selectionStartPoint.X;
            double deltaY = currentMousePosition.Y - this.selectionStartPoint.Y;

            // Once the drag has scrolled, the content has moved under the anchor, so the scrolled
            // distance plus one handle height is added to the vertical offset.
            if (this.scrollingStarted) {
                deltaY += (this.currentScrollOffset - this.scrollOffsetBeforeMarqueeSelection + this.handleSize.Height);
            }

            int columnsMoved = 0;
            int rowsMoved = 0;

            #region handle preview consider double sizes

            // Rightward: the offset is first capped so the count cannot run past the panel width
            // minus the outer margin. Leaving the pressed item only needs the distance to its
            // right edge; after that, each full item width adds a column. Example: items 100 wide,
            // press 30 inside, offset 250: 70 reaches the edge for one column, and the remaining
            // 180 adds one more by truncation, two in all.
            if (deltaX > 0)
            {
                double widthToUse = 0;
                if (this.ChildPanel != null)
                {
                    widthToUse = this.ChildPanel.ActualWidth;
                }
                else if (this.ChildGrid != null)
                {
                    widthToUse = this.ChildGrid.ActualWidth;
                }
                double maxDeltaX = widthToUse - this.selectionStartPoint.X - this.marqueeSelectionOuterMargin;

                if (deltaX > maxDeltaX)
                {
                    deltaX = maxDeltaX;
                }

                if (deltaX > (this.handleSize.Width - this.selectionStartPointInRespectToHandle.X))
                {
                    columnsMoved++;
                    deltaX -= (this.handleSize.Width - this.selectionStartPointInRespectToHandle.X);
                }
            }
            else
            {
                // Leftward: the offset is capped at the press point's distance from the left edge
                // less the margin, and crossing the pressed item's left edge counts one column.
                // Example: press 30 inside, offset -50: one column, the remaining -20 truncates to
                // 0, so -1 in all.
                if (-deltaX>this.selectionStartPoint.X)
                {
                    deltaX = -this.selectionStartPoint.X + this.marqueeSelectionMargin; 
                }
                if (-deltaX>this.selectionStartPointInRespectToHandle.X)
                {
                    columnsMoved --;
                    deltaX += this.selectionStartPointInRespectToHandle.X; 
                } 
            }


            // Rows follow the same edge-first rule, using the item height and the press point's Y
            // inside the item.
            if (deltaY > 0)
            {
                if (deltaY > (this.handleSize.Height - this.selectionStartPointInRespectToHandle.Y))
                {
                    rowsMoved ++;
                    deltaY -= (this.handleSize.Height - this.selectionStartPointInRespectToHandle.Y);
                }
            }
            else if (-deltaY > this.selectionStartPointInRespectToHandle.Y)
            {
                rowsMoved--;
                deltaY += this.selectionStartPointInRespectToHandle.Y;
            }
            #endregion

            // The cast truncates toward zero, so a partly crossed item never counts in either
            // direction.
            columnsMoved += (int)(deltaX / this.handleSize.Width);
            rowsMoved += (int)(deltaY / this.handleSize.Height);
            
            this.PreviewSelect(columnsMoved, rowsMoved);
        }

        /// <summary>
        /// Marquee work happens only while it is enabled, a drag is in progress and the left button
        /// is down. AutoScroll runs first, so a step it requests is picked up by the following
        /// scroll change.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (this.IsMarqueeSelectionEnabled && this.selectionStarted && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.AutoScroll(e);
                this.UpdateMarqueeSelection(e.MouseDevice.GetPosition(this));
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Class handler for scroll changes bubbling up from inside the template. The first
        /// ScrollViewer seen becomes the control's scroll viewer. During a captured drag, the first
        /// scroll records the baseline offset, the clamped current offset is stored, the anchor is
        /// adjusted and the selection is recomputed, because the content has moved under a pointer
        /// that may be still. Every scroll change ends by clearing the pending auto-scroll step and
        /// copying the offset into CurrentScrollPosition.
        /// </summary>
        private static void ScrollViewer_ScrollChanged(object sender, RoutedEventArgs e)
        {
            var args = (System.Windows.Controls.ScrollChangedEventArgs)e;
            var container = sender as PaneContainer;
            if (container != null)
            {
                var scrollViewer = e.OriginalSource as ScrollViewer;
                if (container.scrollViewer == null)
                {
                    container.scrollViewer = scrollViewer;
                }
                if (scrollViewer != null)
                {
                    #region preview with scrolling
                    if (scrollViewer != null && container.selectionStarted && System.Windows.Input.Mouse.LeftButton == MouseButtonState.Pressed && Mouse.Captured == container)
                    {
                        if(!container.scrollingStarted)
                        {
                            container.scrollOffsetBeforeMarqueeSelection = scrollViewer.VerticalOffset;
                            container.scrollingStarted = true;   
                        }
                        double adjustedOffset = scrollViewer.VerticalOffset;
                        if (adjustedOffset < 0)
                        {
                            adjustedOffset = 0;
                        }
                        else if (adjustedOffset > scrollViewer.ScrollableHeight)
                        {
                            adjustedOffset = scrollViewer.ScrollableHeight;
                        }

                        container.previousScrollOffset = container.currentScrollOffset;
                        container.currentScrollOffset = adjustedOffset;

                        container.AutoScrollPositionMarquee();
                        container.UpdateMarqueeSelection(System.Windows.Input.Mouse.GetPosition(container));
                    }
                    #endregion
                    container.autoScrollFlag = false;
                    container.CurrentScrollPosition = scrollViewer.VerticalOffset;
                }
            }
        }
        


        #region End filterbar content reset
        /// <summary>
        /// Scrolls back to the top through the panel's scroll owner; nothing happens when the
        /// template supplied a grid instead of the panel.
        /// </summary>
        public void HandleReset()
        {
            if (this.childPanel != null)
                this.childPanel.ScrollOwner.ScrollToTop();
        }
        #endregion

        /// <summary>
        /// Requires handlesPerRow to be nonzero, since it is the divisor. A start index of -1 gives
        /// column -1, because the C# remainder keeps the sign of the dividend, and PreviewSelect
        /// treats that as no start.
        /// </summary>
        private void GetMarqueeStartRowAndColumnFromHandle()
        {
            // Calculate the number of columns that are within the same row
            this.marqueeSelectionStartColumn = this.selectionStartIndex % this.handlesPerRow;
            this.marqueeSelectionStartRow = this.selectionStartIndex / this.handlesPerRow;
        }
        /// <summary>
        /// Builds the rectangle of cells from the start cell to the start cell moved by the given
        /// columns and rows, inclusive at both ends. Each cell becomes index row times
        /// handlesPerRow plus column, and indices outside Items are dropped. Example: start row 2
        /// column 2, 5 per row, one row down and one column left cover rows 2 to 3 and columns 2
        /// down to 1, giving indices 12, 11, 17, 16 in that order.
        /// </summary>
        private void PreviewSelect(int colums, int rows)
        {
            if (this.marqueeSelectionStartRow >= 0 && this.marqueeSelectionStartColumn >= 0)
            {
                int startRow = this.marqueeSelectionStartRow;
                int endRow = this.marqueeSelectionStartRow + rows;
                int startColumns = this.marqueeSelectionStartColumn;
                int endColumns = this.marqueeSelectionStartColumn + colums;
                // This holds the row distance and the next line holds the column distance; the
                // loops below use them that way.
                int columnsMovedFromStartPoint = Math.Abs(endRow - startRow);
                int rowsMovedFromStartPoint = Math.Abs(endColumns - startColumns);
                int stepDirectionRow = 1;
                int stepDirectionColumn = 1;
                if (startRow > endRow)
                {
                    stepDirectionRow = -1;
                }
                if (startColumns > endColumns)
                {
                    stepDirectionColumn = -1;
                }

                var selectionHandles = new List<HandleViewModel>();

                for (int rowsMoved = 0; rowsMoved <= columnsMovedFromStartPoint; rowsMoved++)
                {
                    for (int columnsMoved = 0; columnsMoved <= rowsMovedFromStartPoint; columnsMoved++)
                    {
                        int selectionIndex = (startRow + (rowsMoved * stepDirectionRow)) * this.handlesPerRow + (startColumns + (columnsMoved * stepDirectionColumn));
                        if (selectionIndex >= 0 && selectionIndex < this.Items.Count)
                        {
                            HandleViewModel handleViewModel = (HandleViewModel)this.Items[selectionIndex];
                            selectionHandles.Add(handleViewModel);
                        }
                    }
                }
                // if the sequence has not changed don't trigger a new rangeselected since the backend has not changed
                if (!selectionHandles.SequenceEqual(this.previewSelectionList))
                {
                    // SetDifference yields the items of the first list that are not in the second,
                    // so only items whose state changes get their flag flipped. The comparison
                    // above is order-sensitive, so the same items in a new order also count as a
                    // change.
                    var added = Algorithms.SetDifference(selectionHandles, this.previewSelectionList);
                    foreach (var handleViewModelToAdd in added)
                    {
                        handleViewModelToAdd.PreviewMarqueeTouched = true;                        
                    }

                    var removed = Algorithms.SetDifference(this.previewSelectionList, selectionHandles);
                    foreach (var handleViewModelToRemove in removed)
                    {
                        handleViewModelToRemove.PreviewMarqueeTouched = false;
                    }

                    // The new list replaces the old one and is sent as a preview range.
                    this.previewSelectionList = selectionHandles;
                    this.RaiseRangeSelected(this.previewSelectionList, true);
                }
            }
        }

        #endregion


        #region IDisposable

        /// <summary>
        /// Drops the panel reference through the ChildPanel setter.
        /// </summary>
        public void Dispose()
        {
            this.ChildPanel = null;
        }

        #endregion

        /// <summary>
        /// A new panel gets this control's MaxVisibleItems bound to the panel's property of that
        /// name. The binding's default mode comes from this control's metadata, which is one-way
        /// here, so values flow from the panel to this control.
        /// </summary>
        public UniformVirtualizingPanel ChildPanel
        {
            get
            {
                return this.childPanel;
            }
            set
            {
                if (this.childPanel != value)
                {
                    this.childPanel = value;
                    if (this.childPanel != null)
                    {
                        var realMaxVisiblePropertyBinding = new Binding("MaxVisibleItems");
                        realMaxVisiblePropertyBinding.Source = this.childPanel;
                        this.SetBinding(PaneContainer.MaxVisibleItemsProperty, realMaxVisiblePropertyBinding);
                    }
                }
            }
        }

        /// <summary>
        /// Fallback layout element when the template has no PART_Panel; its width sets
        /// handlesPerRow and limits rightward drags.
        /// </summary>
        public Grid ChildGrid
        {
            get
            {
                return this.childGrid;
            }
            set
            {
                if (this.childGrid != value)
                {
                    this.childGrid = value;
                }
            }
        }

        /// <summary>
        /// Invoked when a new template has been applied to this control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Looks up PART_Panel first and falls back to PART_PanelGrid, then finds the marquee
            // border by name and hides it. Exceptions are logged and not rethrown, so the parts
            // stay unset.
            try
            {
                base.OnApplyTemplate();

                this.ChildPanel = this.GetTemplateChild("PART_Panel") as UniformVirtualizingPanel;
                if (this.ChildPanel == null)
                {
                    this.ChildGrid = this.GetTemplateChild("PART_PanelGrid") as Grid;
                }

                this.marquee = this.GetTemplateChild(PaneContainer.marqueeSelectionAreaComponentName) as Border;
                this.HideMarquee();
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Normally fed by the binding to the panel; each change raises MaxVisibleItemsChanged.
        /// </summary>
        public int MaxVisibleItems
        {
            get
            {
                return (int)(GetValue(PaneContainer.MaxVisibleItemsProperty));
            }
            set
            {
                SetValue(PaneContainer.MaxVisibleItemsProperty, value);
            }
        }

        public event EventHandler MaxVisibleItemsChanged;

        /// <summary>
        /// Static change callback that forwards to the instance CLR event with empty arguments.
        /// </summary>
        private static void OnMaxVisibleItemsChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var realSource = source as PaneContainer;
            if (realSource.MaxVisibleItemsChanged != null)
            {
                realSource.MaxVisibleItemsChanged(realSource, EventArgs.Empty);
            }
        }
        public double ItemWidthScale
        {
            get
            {
                return (double)GetValue(PaneContainer.ItemWidthScaleProperty);
            }
            set
            {
                SetValue(PaneContainer.ItemWidthScaleProperty, value);
            }
        }
        public double ItemHeightScale
        {
            get
            {
                return (double)GetValue(PaneContainer.ItemHeightScaleProperty);
            }
            set
            {
                SetValue(PaneContainer.ItemHeightScaleProperty, value);
            }
        }

        public int? FixedItemCount
        {
            get
            {
                return (int?)GetValue(PaneContainer.FixedItemCountProperty);
            }
            set
            {
                SetValue(PaneContainer.FixedItemCountProperty, value);
            }
        }

        public double FixedColumnsWidth
        {
            get
            {
                return (double)GetValue(PaneContainer.FixedColumnsWidthProperty);
            }
            set
            {
                SetValue(PaneContainer.FixedColumnsWidthProperty, value);
            }
        }

        /// <returns>See <see cref="System.Double"/></returns>
        public double ExtraWidthForColumns
        {
            get
            {
                return (double)GetValue(PaneContainer.ExtraWidthForColumnsProperty);
            }
            set
            {
                SetValue(PaneContainer.ExtraWidthForColumnsProperty, value);
            }
        }
        /// <summary>
        /// Sets the extra width for columns.
        /// </summary>
        /// <param name="addExtraWidth">if set to <c>true</c> [add extra width].</param>
        public void SetExtraWidthForColumns(bool addExtraWidth)
        {
            // Example: with FixedColumnsWidth 120, true sets 120 and false sets 0.
            this.ExtraWidthForColumns = addExtraWidth ? this.FixedColumnsWidth : 0;
        }


        #region NuiHandleList CLR

        private void ShowMarquee()
        {
            if (this.marquee != null)
            {
                this.marquee.Visibility = Visibility.Visible;
            }
        }

        private void HideMarquee()
        {
            if (this.marquee != null)
            {
                this.marquee.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Places the marquee from two corners given in any order. Once the drag has scrolled, the
        /// anchor's Y is first moved up by the scrolled distance; the corners are then swapped per
        /// axis so width and height are not negative. Example: anchor Y 200, 160 scrolled, pointer
        /// Y 300 gives top 40 and height 260. Canvas.Left and Canvas.Top only take effect when the
        /// border sits in a Canvas.
        /// </summary>
        private void PositionMarquee(Point selectionStartPosition, Point currentMousePosition)
        {
            if (this.marquee != null)
            {
                Point leftTopCorderOfMarqueeSelectionArea = selectionStartPosition;
                Point rightBottomCorderOfMarqueeSelectionArea = currentMousePosition;

                if (this.scrollingStarted) {
                    leftTopCorderOfMarqueeSelectionArea.Y -= (this.currentScrollOffset - this.scrollOffsetBeforeMarqueeSelection);
                }

                if (leftTopCorderOfMarqueeSelectionArea.X > rightBottomCorderOfMarqueeSelectionArea.X)
                {
                    double tempX = leftTopCorderOfMarqueeSelectionArea.X;
                    leftTopCorderOfMarqueeSelectionArea.X = rightBottomCorderOfMarqueeSelectionArea.X;
                    rightBottomCorderOfMarqueeSelectionArea.X = tempX;
                }
                if (leftTopCorderOfMarqueeSelectionArea.Y > rightBottomCorderOfMarqueeSelectionArea.Y)
                {
                    double tempY = leftTopCorderOfMarqueeSelectionArea.Y;
                    leftTopCorderOfMarqueeSelectionArea.Y = rightBottomCorderOfMarqueeSelectionArea.Y;
                    rightBottomCorderOfMarqueeSelectionArea.Y = tempY;
                }

                this.marquee.SetValue(Canvas.LeftProperty, leftTopCorderOfMarqueeSelectionArea.X);
                this.marquee.SetValue(Canvas.TopProperty, leftTopCorderOfMarqueeSelectionArea.Y);
                this.marquee.Width = rightBottomCorderOfMarqueeSelectionArea.X - leftTopCorderOfMarqueeSelectionArea.X;
                this.marquee.Height = rightBottomCorderOfMarqueeSelectionArea.Y - leftTopCorderOfMarqueeSelectionArea.Y;
            }
        }

        #endregion
    }

    #region RangeSelected Event

    /// <summary>
    /// Carries either a start and end handle for a tap, or a handle list plus the start handle for
    /// a marquee; in the list form EndHandle stays null.
    /// </summary>
    public class HandleRangeSelectionRoutedEventArgs : RoutedEventArgs
    {
        private Handle startHandle;
        private Handle endHandle;
        private List<Handle> handleList;

        public HandleRangeSelectionRoutedEventArgs(Handle startIndexHandle, Handle endIndexHandle)
        {
            this.startHandle = startIndexHandle;
            this.endHandle = endIndexHandle;
        }

        public HandleRangeSelectionRoutedEventArgs(List<Handle> selectionList,Handle startIndexHandle)
        {
            this.handleList = selectionList;
            this.startHandle = startIndexHandle;
        }

        public HandleRangeSelectionRoutedEventArgs()
        {
        }

        public Handle StartHandle
        {
            get
            {
                return this.startHandle;
            }
            set
            {
                this.startHandle = value;
            }
        }

        public Handle EndHandle
        {
            get
            {
                return this.endHandle;
            }
            set
            {
                this.endHandle = value;
            }
        }
        public List<Handle> HandleList
        {
            get
            {
                return this.handleList;
            }
            set
            {
                this.handleList = value;
            }
        }
        /// <summary>
        /// True for live marquee updates, false for the final selection.
        /// </summary>
        public bool Preview
        {
            get;
            set;
        }

    }
    #endregion
}
