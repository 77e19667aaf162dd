/*
 * Editable grid of fixture cells for a touch layout editor. A left press on an already selected
 * fixture drags every selected fixture, snapping moves to whole cells of NativeCellEdgeLength. Any
 * other press draws a rubber-band SelectionBox, whose hit test reports fixtures through the
 * bubbling FixturesSelected, StartNewSelection and ClearSelection events. The press, move and
 * release handlers share m_clickPoint, draggingItem and the box origin: the press sets them, each
 * move updates them, and FinishDrag on release commits the result and clears them. HandleDragDelta
 * and HandleDragComplete resize the background and then the grid model in whole cells.
 */
using Weltezo.Acw;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    /// <summary>
    /// Mouse gestures work only between Loaded and Unloaded, because the mouse handlers and the
    /// selection queue exist only in that span.
    /// </summary>
    internal class LayoutEditorGrid : LayoutBase
    {
        /// <summary>
        /// These delegates are created once, so RemoveHandler in UnLoaded gets the same instances
        /// that AddHandler registered in ReLoaded.
        /// </summary>
        private MouseButtonEventHandler LMB_Down;
        private MouseEventHandler Mouse_Move;
        private MouseButtonEventHandler LMB_Up;

        #region properties
        /// <summary>
        /// Passed to each ResizeHandleAdorner when it is created; changing it later does not reach
        /// an adorner that was already added.
        /// </summary>
        public Style ThumbStyle { get; set; }

        /// <summary>
        /// One shadow serves every drag. The press fills it with the selected outlines, each move
        /// shifts it, and FinishDrag removes and resets it.
        /// </summary>
        private FloatShadowVisual dropShadow = new FloatShadowVisual();
        private AdornerLayer adornerLayer;
        /// <summary>
        /// Last tracked pointer position in grid coordinates. During a fixture drag it moves by the
        /// clamped step instead of following the pointer; during a box drag it is the box's moving
        /// corner.
        /// </summary>
        private Point m_clickPoint;
        /// <summary>
        /// The outline pressed when a drag of selected fixtures began. It is non-null only from
        /// that press until FinishDrag, and it decides which branch MouseMove and FinishDrag take.
        /// </summary>
        private FixtureVisual draggingItem;

        public LayoutEditorGrid()
        {
            LMB_Down = Grid_PreviewMouseLeftButtonDown;
            Mouse_Move = Grid_MouseMove;
            LMB_Up = Grid_PreviewMouseLeftButtonUp;
            // Only Loaded is hooked here; the mouse handlers and the queue are attached by the
            // load handlers.
            Loaded += LayoutEditorGrid_Loaded;
        }

        private void LayoutEditorGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached first, so this one-time setup runs on the first load only; later loads go
            // through ReLoaded, which UnLoaded subscribes again.
            Loaded -= LayoutEditorGrid_Loaded;
            LayoutEditorGrid_ReLoaded(sender, e);

            // GetAdornerLayer returns null when no ancestor supplies an adorner layer; in that
            // case no resize handles are added.
            adornerLayer = AdornerLayer.GetAdornerLayer(GridBackground);
            if (adornerLayer != null)
            {
                adornerLayer.Add(new ResizeHandleAdorner(GridBackground, ThumbStyle) { Grid = this });
            }
        }

        /// <summary>
        /// Attaches what UnLoaded removes: on the first load and again each time the grid is loaded
        /// after an unload. The adorner is added once, by the first load.
        /// </summary>
        private void LayoutEditorGrid_ReLoaded(object sender, RoutedEventArgs e)
        {
            // On the first load this handler was never subscribed, so removing it does nothing.
            // After an unload, removing it keeps the handler from being attached more than once.
            Loaded -= LayoutEditorGrid_ReLoaded;
            Unloaded += LayoutEditorGrid_UnLoaded;

            // A new queue is created on every load, because UnLoaded disposes the previous one and
            // sets the field to null.
            selectionQueue = new InvokeQueue();

            // The preview events tunnel, so the grid sees left presses and releases before its
            // children do. Moves use the bubbling MouseMoveEvent.
            AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, LMB_Down);
            AddHandler(UIElement.MouseMoveEvent, Mouse_Move);
            AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, LMB_Up);
        }

        private void LayoutEditorGrid_UnLoaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= LayoutEditorGrid_UnLoaded;
            // Switches back to ReLoaded, so the next Loaded restores the handlers and the queue
            // that this method tears down.
            Loaded += LayoutEditorGrid_ReLoaded;

            if(selectionQueue != null)
            {
                // Flushed and then disposed before the field is set to null; the next load creates
                // a new queue.
                selectionQueue.Flush(150);
                selectionQueue.Dispose();
                selectionQueue = null;
            }
            RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, LMB_Down);
            RemoveHandler(UIElement.MouseMoveEvent, Mouse_Move);
            RemoveHandler(UIElement.PreviewMouseLeftButtonUpEvent, LMB_Up);
        }

        /// <summary>
        /// Border used as the rubber-band rectangle. CreateSelectionBox and the box branch of
        /// FinishDrag use it without a null check, so it must be set before the grid takes clicks.
        /// </summary>
        public static readonly DependencyProperty SelectionBoxProperty = DependencyProperty.Register("SelectionBox", typeof(Border), typeof(LayoutEditorGrid), new UIPropertyMetadata(OnSelectionBoxChanged));

        public Border SelectionBox
        {
            get
            {
                return (Border)GetValue(SelectionBoxProperty);
            }
            set
            {
                SetValue(SelectionBoxProperty, value);
            }
        }

        private static void OnSelectionBoxChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) => ((LayoutEditorGrid)obj).OnSelectionBoxChanged(args);

        /// <summary>
        /// Replacing the box removes the old visual and inserts the new one, hidden, on the
        /// SelectionBox layer. It becomes visible only when CreateSelectionBox starts a selection.
        /// </summary>
        private void OnSelectionBoxChanged(DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null)
            {
                RemoveVisual(args.OldValue as Visual);
            }
            if (args.NewValue != null)
            {
                (args.NewValue as Border).Visibility = Visibility.Hidden;
                SetZIndex(args.NewValue as Border, ZLayer.SelectionBox);
                InsertVisualInZOrder(args.NewValue as Visual);
            }
        }

        /// <summary>
        /// The visual element to use for the background grid.
        /// </summary>
        protected override void OnGridBackgroundChanged(DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null)
            {
                RemoveVisual(args.OldValue as Visual);
            }
            if (args.NewValue != null)
            {
                SetZIndex(args.NewValue as Border, ZLayer.BackgroundGrid);
                InsertVisualInZOrder(args.NewValue as Visual);

                // Every new background gets its own resize adorner, with this grid assigned as its
                // Grid and ThumbStyle as it is at that moment.
                adornerLayer = AdornerLayer.GetAdornerLayer(args.NewValue as Visual);
                if (adornerLayer != null)
                {
                    adornerLayer.Add(new ResizeHandleAdorner(args.NewValue as UIElement, ThumbStyle) { Grid = this });
                }
            }

            // This runs whether the new background is null or not.
            OnGridModelPropertyChanged();
        }

        /// <summary>
        /// Defaults to SelectAndMove. In any other mode, a press on a fixture starts a selection
        /// box instead of a drag.
        /// </summary>
        public static readonly DependencyProperty DesignModeProperty = DependencyProperty.Register("DesignMode", typeof(LayoutEditorDesignModes), typeof(LayoutEditorGrid), new UIPropertyMetadata(LayoutEditorDesignModes.SelectAndMove));
        
        public LayoutEditorDesignModes DesignMode
        {
            get
            {
                return (LayoutEditorDesignModes)GetValue(DesignModeProperty);
            }
            set
            {
                SetValue(DesignModeProperty, value);
            }
        }

        #region display properties
        /// <summary>
        /// Shares Panel's Background property; OnRender fills the grid's whole render size with it.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = Panel.BackgroundProperty.AddOwner(typeof(LayoutEditorGrid));

        /// <summary>
        /// Every style property below uses OnDisplayStyleChanged, so changing any one of them
        /// restyles and re-renders all fixture visuals. CellForeground and SelectedCellForeground
        /// default to white; the others default to null.
        /// </summary>
        public static readonly DependencyProperty CellBackgroundProperty = DependencyProperty.Register("CellBackground", typeof(Brush), typeof(LayoutEditorGrid), new UIPropertyMetadata(null, OnDisplayStyleChanged));
        public static readonly DependencyProperty TopCellBackgroundProperty = DependencyProperty.Register("TopCellBackground", typeof(Brush), typeof(LayoutEditorGrid), new UIPropertyMetadata(null, OnDisplayStyleChanged));
        public static readonly DependencyProperty BottomCellBackgroundProperty = DependencyProperty.Register("BottomCellBackground", typeof(Brush), typeof(LayoutEditorGrid), new UIPropertyMetadata(null, OnDisplayStyleChanged));
        public static readonly DependencyProperty CellForegroundProperty = DependencyProperty.Register("CellForeground", typeof(Brush), typeof(LayoutEditorGrid), new UIPropertyMetadata(Brushes.White, OnDisplayStyleChanged));
        public static readonly DependencyProperty CellBorderProperty = DependencyProperty.Register("CellBorder", typeof(Pen), typeof(LayoutEditorGrid), new UIPropertyMetadata(null, OnDisplayStyleChanged));

        public static readonly DependencyProperty SelectedCellBackgroundProperty = DependencyProperty.Register("SelectedCellBackground", typeof(Brush), typeof(LayoutEditorGrid), new UIPropertyMetadata(null, OnDisplayStyleChanged));
        public static readonly DependencyProperty SelectedCellBorderProperty = DependencyProperty.Register("SelectedCellBorder", typeof(Pen), typeof(LayoutEditorGrid), new UIPropertyMetadata(null, OnDisplayStyleChanged));
        public static readonly DependencyProperty SelectedCellForegroundProperty = DependencyProperty.Register("SelectedCellForeground", typeof(Brush), typeof(LayoutEditorGrid), new UIPropertyMetadata(Brushes.White, OnDisplayStyleChanged));

        public static readonly DependencyProperty PreviewSelectedCellBackgroundProperty = DependencyProperty.Register("PreviewSelectedCellBackground", typeof(Brush), typeof(LayoutEditorGrid), new UIPropertyMetadata(null, OnDisplayStyleChanged));
        public static readonly DependencyProperty PreviewSelectedCellBorderProperty = DependencyProperty.Register("PreviewSelectedCellBorder", typeof(Pen), typeof(LayoutEditorGrid), new UIPropertyMetadata(null, OnDisplayStyleChanged));

        public static readonly DependencyProperty PreviewDeSelectedCellBackgroundProperty = DependencyProperty.Register("PreviewDeSelectedCellBackground", typeof(Brush), typeof(LayoutEditorGrid), new UIPropertyMetadata(null, OnDisplayStyleChanged));
        public static readonly DependencyProperty PreviewDeSelectedCellBorderProperty = DependencyProperty.Register("PreviewDeSelectedCellBorder", typeof(Pen), typeof(LayoutEditorGrid), new UIPropertyMetadata(null, OnDisplayStyleChanged));

        /// <summary>
        /// The Pixel styles reach only the CellBackgroundVisual layer, where TransferDisplayStyles
        /// uses them for every selection state.
        /// </summary>
        public static readonly DependencyProperty PixelBackgroundProperty = DependencyProperty.Register("PixelBackground", typeof(Brush), typeof(LayoutEditorGrid), new UIPropertyMetadata(null, OnDisplayStyleChanged));
        public static readonly DependencyProperty PixelBorderProperty = DependencyProperty.Register("PixelBorder", typeof(Pen), typeof(LayoutEditorGrid), new UIPropertyMetadata(null, OnDisplayStyleChanged));

        private static void OnDisplayStyleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) => ((LayoutEditorGrid)obj).OnDisplayStyleChanged(args);

        /// <summary>
        /// Walks VisualChildren, copies the full style set onto each outline and background visual,
        /// and re-renders it. Children of any other type are skipped.
        /// </summary>
        private void OnDisplayStyleChanged(DependencyPropertyChangedEventArgs args)
        {
            foreach (Visual child in VisualChildren)
            {
                if (child is FixtureOutlineVisual drawingVisual)
                {
                    TransferDisplayStyles(drawingVisual);

                    drawingVisual.Render();
                }
                else if(child is CellBackgroundVisual visual)
                {
                    TransferDisplayStyles(visual);

                    visual.Render();
                }
            }
        }

        public Brush Background
        {
            get
            {
                return (Brush)GetValue(BackgroundProperty);
            }
            set
            {
                SetValue(BackgroundProperty, value);
            }
        }

        public Brush CellBackground
        {
            get
            {
                return (Brush)GetValue(CellBackgroundProperty);
            }
            set
            {
                SetValue(CellBackgroundProperty, value);
            }
        }

        public Brush TopCellBackground
        {
            get
            {
                return (Brush)GetValue(TopCellBackgroundProperty);
            }
            set
            {
                SetValue(TopCellBackgroundProperty, value);
            }
        }

        public Brush BottomCellBackground
        {
            get
            {
                return (Brush)GetValue(BottomCellBackgroundProperty);
            }
            set
            {
                SetValue(BottomCellBackgroundProperty, value);
            }
        }

        public Brush CellForeground
        {
            get
            {
                return (Brush)GetValue(CellForegroundProperty);
            }
            set
            {
                SetValue(CellForegroundProperty, value);
            }
        }

        public Pen CellBorder
        {
            get
            {
                return (Pen)GetValue(CellBorderProperty);
            }
            set
            {
                SetValue(CellBorderProperty, value);
            }
        }

        public Brush SelectedCellBackground
        {
            get
            {
                return (Brush)GetValue(SelectedCellBackgroundProperty);
            }
            set
            {
                SetValue(SelectedCellBackgroundProperty, value);
            }
        }

        public Pen SelectedCellBorder
        {
            get
            {
                return (Pen)GetValue(SelectedCellBorderProperty);
            }
            set
            {
                SetValue(SelectedCellBorderProperty, value);
            }
        }

        public Brush SelectedCellForeground
        {
            get
            {
                return (Brush)GetValue(SelectedCellForegroundProperty);
            }
            set
            {
                SetValue(SelectedCellForegroundProperty, value);
            }
        }

        public Brush PreviewSelectedCellBackground
        {
            get
            {
                return (Brush)GetValue(PreviewSelectedCellBackgroundProperty);
            }
            set
            {
                SetValue(PreviewSelectedCellBackgroundProperty, value);
            }
        }

        public Pen PreviewSelectedCellBorder
        {
            get
            {
                return (Pen)GetValue(PreviewSelectedCellBorderProperty);
            }
            set
            {
                SetValue(PreviewSelectedCellBorderProperty, value);
            }
        }

        public Brush PreviewDeSelectedCellBackground
        {
            get
            {
                return (Brush)GetValue(PreviewDeSelectedCellBackgroundProperty);
            }
            set
            {
                SetValue(PreviewDeSelectedCellBackgroundProperty, value);
            }
        }

        public Pen PreviewDeSelectedCellBorder
        {
            get
            {
                return (Pen)GetValue(PreviewDeSelectedCellBorderProperty);
            }
            set
            {
                SetValue(PreviewDeSelectedCellBorderProperty, value);
            }
        }

        public Brush PixelBackground
        {
            get
            {
                return (Brush)GetValue(PixelBackgroundProperty);
            }
            set
            {
                SetValue(PixelBackgroundProperty, value);
            }
        }

        public Pen PixelBorder
        {
            get
            {
                return (Pen)GetValue(PixelBorderProperty);
            }
            set
            {
                SetValue(PixelBorderProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// During a fixture drag this holds the dragged fixture's snapped one-based cell. During a
        /// corner resize it holds the new grid size in cells. It is reset to null when either
        /// gesture ends.
        /// </summary>
        public static readonly DependencyProperty DraggingLocationProperty =
            DependencyProperty.Register("DraggingLocation", typeof(Point?), typeof(LayoutEditorGrid), new UIPropertyMetadata(null));

        public Point? DraggingLocation
        {
            get
            {
                return (Point?)GetValue(DraggingLocationProperty);
            }
            set
            {
                SetValue(DraggingLocationProperty, value);
            }
        }

        /// <summary>
        /// Raised by FinishDrag with the location of every selected fixture, even when the drag
        /// moved less than half a cell and nothing changed place.
        /// </summary>
        public event EventHandler<FixtureOrderChangedEventArgs> FixtureOrderChanged;

        #endregion //properties

        #region events

        /// <summary>
        /// Bubbles up from the grid. Preview separates the live results during a box drag from the
        /// final result on release.
        /// </summary>
        public static readonly RoutedEvent FixturesSelectedEvent = EventManager.RegisterRoutedEvent("FixturesSelected", RoutingStrategy.Bubble, typeof(FixtureSelectionEventHandler), typeof(LayoutEditorGrid)); 

        public event FixtureSelectionEventHandler FixturesSelected { add { AddHandler(FixturesSelectedEvent, value); } remove { RemoveHandler(FixturesSelectedEvent, value); } }

        /// <summary>
        /// The selection is copied into a new list. Callers pass a lazy query over the shared
        /// selection list, and the next DoSelection clears that list.
        /// </summary>
        private void NotifySelection(IEnumerable<FixtureHandle> selection, bool preview)
        {
            FixtureSelectionEventArgs eventArgs = new FixtureSelectionEventArgs(FixturesSelectedEvent, this)
            {
                Fixtures = new List<FixtureHandle>(selection),
                Preview = preview
            };
            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// Raised by FinishDrag when a fixture drag did not count as a click.
        /// </summary>
        public static readonly RoutedEvent StartNewSelectionEvent = EventManager.RegisterRoutedEvent("StartNewSelection", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LayoutEditorGrid));

        public event RoutedEventHandler StartNewSelection { add { AddHandler(StartNewSelectionEvent, value); } remove { RemoveHandler(StartNewSelectionEvent, value); } }

        private void NotifyStartNewSelection()
        {
            RaiseEvent(new RoutedEventArgs(StartNewSelectionEvent, this ));
        }

        /// <summary>
        /// Raised after a final box selection that hit nothing, when the pointer is within 40 units
        /// of the box's last tracked corner.
        /// </summary>
        public static readonly RoutedEvent ClearSelectionEvent = EventManager.RegisterRoutedEvent("ClearSelection", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LayoutEditorGrid));

        public event RoutedEventHandler ClearSelection { add { AddHandler(ClearSelectionEvent, value); } remove { RemoveHandler(ClearSelectionEvent, value); } }

        private void NotifyClearSelection()
        {
            RaiseEvent(new RoutedEventArgs(ClearSelectionEvent, this));
        }

        #endregion

        #region drag and selection

        /// <summary>
        /// Fixed corner of the rubber-band box, set on the press; m_clickPoint is the opposite
        /// corner.
        /// </summary>
        Point selectionBoxOrgin;
        /// <summary>
        /// Set to false on each drag press and in FinishDrag. FinishDrag reports a click selection
        /// only while it is false.
        /// </summary>
        bool hasSelected;

        /// <summary>
        /// Sorts fixtures by row, then by column, so a final box selection lists them in the
        /// direction the box was dragged. Example: with BottomUp false, a fixture at Y 1 comes
        /// before one at Y 3, and BottomUp true reverses this. Fixtures on the same row compare by
        /// X, reversed when RightLeft is set.
        /// </summary>
        class SpacialHandleOrder : IComparer<FixtureViewModel>
        {
            public bool BottomUp { get; set; }
            public bool RightLeft { get; set; }

            public int Compare(FixtureViewModel a, FixtureViewModel b)
            {
                int result;
                result = a.Y.CompareTo(b.Y);
                if (result != 0)
                {
                    if (BottomUp) result = result * -1;
                    return result;
                }

                result = a.X.CompareTo(b.X);
                if (RightLeft) result = result * -1;
                return result;
            }
        }

        /// <summary>
        /// Hit tests the pointer for the topmost fixture outline. The search stops at the grid
        /// itself or at a LayoutEditor, so nothing behind the grid is picked. In SelectAndMove
        /// mode, a press on a selected fixture starts a drag. A press on an unselected fixture, on
        /// empty space or in another mode starts a selection box.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_clickPoint = e.GetPosition(this);

            FixtureOutlineVisual hitTestHit = null;
            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback((result) =>
            {
                if ((result.VisualHit as Visual) is FixtureOutlineVisual)
                {
                    hitTestHit = result.VisualHit as FixtureOutlineVisual;
                    return HitTestResultBehavior.Stop;
                }
                else if ((result.VisualHit as Visual) == this || (result.VisualHit as Visual) is LayoutEditor)
                {
                    return HitTestResultBehavior.Stop;
                }
                return HitTestResultBehavior.Continue;
            }), new PointHitTestParameters(Mouse.GetPosition(this)));

            if(hitTestHit != null && DesignMode == LayoutEditorDesignModes.SelectAndMove)
            {
                hasSelected = false;
                // A fixture that is not yet selected is not dragged. The press instead opens a
                // zero-size box, and DoSelection treats a box under 2 by 2 as a pick of the
                // topmost fixture.
                if (hitTestHit.ViewModel.Selected != true)
                {
                    CreateSelectionBox(e);
                    return;
                }

                draggingItem = hitTestHit;
                dragMovedPastClickDistance = false;

                // VisualChildren is copied into a list first, so the loop does not enumerate the
                // live children while their z-order changes.
                foreach (var child in new List<Visual>(VisualChildren.OfType<Visual>()))
                {
                    if (child is FixtureOutlineVisual && (child as FixtureOutlineVisual).ViewModel.Handle.Selected)
                    {
                        // The selected outlines are lifted to the floating layer and gathered into
                        // the shadow, which is drawn at the FloatingCellShadow layer.
                        SetVisualZIndex(child, ZLayer.FloatingCellOutline);
                        dropShadow.Cells.Add(child as FixtureOutlineVisual);
                    }
                }
                dropShadow.Render();
                SetZIndex(dropShadow, ZLayer.FloatingCellShadow);
                InsertVisualInZOrder(dropShadow);

                // Marking the event handled keeps the press from reaching children. Capture keeps
                // move and release events coming to the grid even after the pointer leaves it.
                e.Handled = true;
                Mouse.Capture(this);
            }
            else
            {
                CreateSelectionBox(e);
            }
        }

        /// <summary>
        /// Shows the box anchored at the press point. m_clickPoint equals that point at this
        /// moment, so the box starts at zero size, and InvalidateMeasure lets MeasureOverride and
        /// ArrangeOverride lay it out.
        /// </summary>
        private void CreateSelectionBox(MouseButtonEventArgs e)
        {
            SelectionBox.Visibility = Visibility.Visible;
            selectionBoxOrgin = e.GetPosition(this);

            InvalidateMeasure();
            Mouse.Capture(this);
        }

        /// <summary>
        /// Becomes true once the dragged fixture is offset by half a cell or more on either axis,
        /// and stays true even if the fixture is dragged back.
        /// </summary>
        bool dragMovedPastClickDistance;
        /// <summary>
        /// Acts only while the left button is held. A fixture drag adds each pointer step to every
        /// selected fixture's DragOffset; a box drag resizes the box and runs a preview selection.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            bool updateOverlay = true;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point clickPoint = e.GetPosition(this);
                double moveX = (clickPoint.X - m_clickPoint.X);
                double moveY = (clickPoint.Y - m_clickPoint.Y);
                if (draggingItem != null)
                {
                    // Shrinks the step so no selected fixture would snap to a negative cell.
                    // Example with edge 40: a fixture at X 1 with DragOffset.X -30 and a step of
                    // -40 rounds to 1 + Math.Round(-70/40) = -1. moveX then becomes -1*40 + 30 =
                    // -10, leaving DragOffset.X at -40, which is exactly column 0.
                    foreach ( var item in ItemsSource.Where((FixtureViewModel m) => m.Selected))
                    {
                        if((item.X + Math.Round((item.DragOffset.X + moveX)/NativeCellEdgeLength)) < 0 )
                        {
                            moveX = -item.X * NativeCellEdgeLength - item.DragOffset.X;
                        }
                        if ((item.Y + Math.Round((item.DragOffset.Y + moveY)/NativeCellEdgeLength)) < 0)
                        {
                            moveY = -item.Y * NativeCellEdgeLength - item.DragOffset.Y;
                        }
                    }
                    updateOverlay = false;
                    // The anchor moves by the clamped step instead of jumping to the pointer.
                    // While the pointer is past the left or top edge, the fixtures stay put, and
                    // they follow again only after the pointer comes back to where the clamp
                    // stopped them.
                    m_clickPoint = new Point(m_clickPoint.X + moveX, m_clickPoint.Y + moveY);
                    foreach (var item in ItemsSource.Where((FixtureViewModel m) => m.Selected))
                    {
                        item.DragOffset = new Point(item.DragOffset.X + moveX, item.DragOffset.Y + moveY);
                    }
                    dropShadow.DragDelta(moveX, moveY);
                    // Offsets are measured in cells. At half a cell, Math.Round snaps to the next
                    // cell, so that is where the press stops counting as a click.
                    var threhold = draggingItem.ViewModel.DragOffset.X / NativeCellEdgeLength;
                    var verticalThreshold = draggingItem.ViewModel.DragOffset.Y / NativeCellEdgeLength;
                    dragMovedPastClickDistance |= Math.Abs(threhold) >= 0.5 || Math.Abs(verticalThreshold) >= 0.5;

                    // Snapped cell of the dragged fixture, one-based. Example with edge 40: X 2
                    // and DragOffset.X 65 give 2 + Math.Round(1.625) + 1 = 5.
                    DraggingLocation = new Point(
                        Math.Round(draggingItem.ViewModel.X + Math.Round(draggingItem.ViewModel.DragOffset.X / NativeCellEdgeLength) + 1.0,2),
                        Math.Round(draggingItem.ViewModel.Y + Math.Round(draggingItem.ViewModel.DragOffset.Y / NativeCellEdgeLength) + 1.0,2));
                    e.Handled = true;
                }
                else if (SelectionBox != null && SelectionBox.Visibility == Visibility.Visible)
                {
                    // Box branch: InvalidateMeasure resizes the box to the new corner, and
                    // DoSelection(true) queues a preview hit test.
                    InvalidateMeasure();
                    e.Handled = true;
                    DoSelection(true);
                }

                // Outside a fixture drag the anchor follows the pointer, which makes it the moving
                // corner of the box.
                if (updateOverlay)
                {
                    m_clickPoint = e.GetPosition(this);
                }
            }
        }

        /// <summary>
        /// Ends whichever gesture the press began. For a fixture drag, each selected fixture gets
        /// its rounded cell and a cleared DragOffset, and FixtureOrderChanged carries the new
        /// locations; then a still click reports the fixture as selected, and anything else raises
        /// StartNewSelection. For a box, a final DoSelection runs if the box is showing, and the
        /// box is hidden even if that call throws.
        /// </summary>
        private void FinishDrag()
        {
            if (draggingItem != null)
            {
                double x = draggingItem.ViewModel.DragOffset.X / NativeCellEdgeLength;
                double y = draggingItem.ViewModel.DragOffset.Y / NativeCellEdgeLength;

                // A click means both offsets round to zero, so the fixtures land where they
                // started. Example with edge 40: DragOffset (15, -10) gives 0.375 and -0.25, which
                // is a click.
                bool hasClicked = Math.Abs(x) < 0.5 && Math.Abs(y) < 0.5;
                var locations = new List<AcwFixtureLocation>();

                foreach (var item in ItemsSource.Where((FixtureViewModel m) => m.Selected))
                {
                    item.DragOffset = new Point();
                    // Every selected fixture moves by the same whole number of cells, taken from
                    // the dragged fixture's offset. All selected fixtures share that offset,
                    // because MouseMove adds the same step to each of them.
                    var posX = item.X + (int)Math.Round(x);
                    var posY = item.Y + (int)Math.Round(y);
                    item.SetOrder(posX, posY);
                    // Each location carries the fixture's TitanId, its new cell as floats and its
                    // current Angle, which is unchanged.
                    locations.Add(new AcwFixtureLocation(item.Handle.TitanId, (float)posX, (float)posY) { Angle = (float)item.Angle });
                }
                FixtureOrderChanged?.Invoke(this, new FixtureOrderChangedEventArgs() { Locations = locations });
                // Both conditions are needed: a final offset under half a cell, and no moment
                // during the drag at half a cell or more. Dragging a fixture away and back
                // therefore does not count as a click.
                if (hasClicked && !dragMovedPastClickDistance)
                {
                    if (draggingItem.ViewModel.Selected && !hasSelected)
                    {
                        NotifySelection(new List<FixtureHandle>(Enumerable.Repeat<FixtureHandle>(draggingItem.ViewModel.Handle, 1)), false);
                    }
                }
                else
                {
                    NotifyStartNewSelection();
                }

                hasSelected = false;

                // All outlines return to the CellOutline layer, not only the selected ones that
                // were lifted.
                foreach (var child in new List<Visual>(VisualChildren.OfType<Visual>()))
                {
                    if (child is FixtureOutlineVisual)
                        SetVisualZIndex(child, ZLayer.CellOutline);
                }

                // The shadow leaves the visual children and is reset before the next drag uses it
                // again.
                RemoveVisual(dropShadow);
                dropShadow.Reset();
            }
            else
            {
                try
                {
                    if (SelectionBox.Visibility == Visibility.Visible)
                    {
                        DoSelection(false);
                    }
                }
                finally
                {
                    SelectionBox.Visibility = Visibility.Hidden;
                }
            }
            // Cleared on both branches; releasing capture ends the capture taken in the press
            // handler.
            draggingItem = null;
            DraggingLocation = null;
            Mouse.Capture(null);
        }

        /// <summary>
        /// True only while a box smaller than 2 by 2 is hit tested; it makes SelectionBoxHit stop
        /// at the first fixture found.
        /// </summary>
        protected bool HitTestTopMost { get; set; }

        /// <summary>
        /// Result list filled by SelectionBoxHit during DoSelection's hit test and cleared at the
        /// start of each run.
        /// </summary>
        List<FixtureViewModel> selection = new List<FixtureViewModel>();

        /// <summary>
        /// Queues a hit test of the current box on selectionQueue, with key 0 for previews and 1
        /// for the final pass. Dispatcher.Invoke runs the body on the grid's UI thread, whatever
        /// thread the queue uses. Thread.Sleep(50) then holds the queued action for 50 ms after
        /// each run.
        /// </summary>
        private void DoSelection(bool preview)
        {
            selectionQueue.UniqueInvoke(preview ? 0 : 1, new Action(() =>
            {
                this.Dispatcher.Invoke(new Action(()=>
                {
                    HitTestTopMost = false;
                    selection.Clear();
                    var rect = GetSelectionBoxBounds();
                    // When both sides of the box are under 2, as with a plain click, the box grows
                    // to 2 by 2 at its origin and only the topmost fixture is taken. Example: a 1
                    // by 0 box becomes 2 by 2, but a 1 by 5 box is left as it is.
                    if (rect.Width < 2.0 && rect.Height < 2.0)
                    {
                        rect.Width = 2.0;
                        rect.Height = 2.0;
                        HitTestTopMost = true;
                    }
                    RectangleGeometry rg = new RectangleGeometry(rect);
                    VisualTreeHelper.HitTest(this, new HitTestFilterCallback(SelectionBoxFilter), new HitTestResultCallback(SelectionBoxHit), new GeometryHitTestParameters(rg));
                    if (!preview)
                    {
                        // Final results follow the drag direction. A box dragged up and to the
                        // left, with its origin right of and below the last tracked corner, lists
                        // the bottom row first and goes right to left within each row.
                        var handleOrder = new SpacialHandleOrder() { RightLeft = selectionBoxOrgin.X > m_clickPoint.X, BottomUp = selectionBoxOrgin.Y > m_clickPoint.Y };
                        NotifySelection(selection.OrderBy(m => m, handleOrder).Select((b) => b.Handle), preview);
                    }
                    else
                    {
                        NotifySelection(selection.Select((b) => b.Handle), preview);
                    }
                    // An empty final selection raises ClearSelection only when the pointer is
                    // within 40 units of m_clickPoint, the box's last tracked corner.
                    if (selection.Count == 0 && !preview && Math.Abs(GeometryExtensions.Distance(m_clickPoint, Mouse.GetPosition(this))) < 40.0)
                    {
                        NotifyClearSelection();
                    }

                }));

                Thread.Sleep(50);
            }));
        }

        /// <summary>
        /// Together with the two methods below, this spans the origin and m_clickPoint in any drag
        /// direction: Min gives the top-left corner and Abs gives the size. Example: origin (100,
        /// 50) and pointer (40, 80) give a box at (40, 50) that is 60 by 30.
        /// </summary>
        Size GetSelectionBoxSize()
        {
            return new Size(Math.Abs(selectionBoxOrgin.X - m_clickPoint.X), Math.Abs(selectionBoxOrgin.Y - m_clickPoint.Y));
        }

        Rect GetSelectionBoxBounds()
        {
            return new Rect(GetSelectionBoxOrigin(), GetSelectionBoxSize());
        }

        Point GetSelectionBoxOrigin()
        {
            return new Point(Math.Min(selectionBoxOrgin.X, m_clickPoint.X), Math.Min(selectionBoxOrgin.Y, m_clickPoint.Y));
        }

        /// <summary>
        /// SelectionBoxFilter passes only FixtureOutlineVisual candidates to the hit test, so every
        /// result here is an outline.
        /// </summary>
        private HitTestResultBehavior SelectionBoxHit(HitTestResult result)
        {
            selection.Add(((FixtureOutlineVisual)result.VisualHit).ViewModel);

            if (!HitTestTopMost)
            {
                return HitTestResultBehavior.Continue;
            }

            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// The grid itself is skipped but its children are searched. An outline is tested without
        /// searching its children. Every other visual is skipped together with its subtree.
        /// </summary>
        private HitTestFilterBehavior SelectionBoxFilter(DependencyObject candidate)
        {
            if (candidate == this)
            {
                return HitTestFilterBehavior.ContinueSkipSelf;
            }
            else if (candidate is FixtureOutlineVisual)
            {
                return HitTestFilterBehavior.ContinueSkipChildren;
            }

            return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
        }
        #endregion

        /// <summary>
        /// Only the selection box is sized here, to the current box size; all other children are
        /// left to the base layout.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (SelectionBox != null)
                SelectionBox.Measure(GetSelectionBoxSize());
            
            return base.MeasureOverride(availableSize);
        }
        
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (SelectionBox != null)
                SelectionBox.Arrange(GetSelectionBoxBounds());
            
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Draws only the background fill; the cells are separate child visuals.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(RenderSize));
        }

        /// <summary>
        /// After the base class handles the new source, the selection box is inserted into the
        /// z-order again.
        /// </summary>
        protected override void OnItemsSourceChanged(DependencyPropertyChangedEventArgs args)
        {
            base.OnItemsSourceChanged(args);
            if(SelectionBox != null)
            {
                InsertVisualInZOrder(SelectionBox);
            }

        }

        /// <summary>
        /// Each fixture gets two visuals: a clipped background on the CellBackground layer, then an
        /// outline on the CellOutline layer. The outline is the target of every hit test in this
        /// class.
        /// </summary>
        protected override void CreateVisualsForFixture(FixtureViewModel dataPoint)
        {
            {
                CreateFixtureBackgroundVisual(dataPoint);

                CreateFixtureForegroundVisual(dataPoint);
            }
        }

        #region Cell Rendering
        private void CreateFixtureForegroundVisual(FixtureViewModel dataPoint)
        {
            var drawingVisual = new FixtureOutlineVisual();
            drawingVisual.ViewModel = dataPoint;

            TransferDisplayStyles(drawingVisual);

            drawingVisual.Render();

            SetZIndex(drawingVisual, ZLayer.CellOutline);

            InsertVisualInZOrder(drawingVisual);
        }

        private void CreateFixtureBackgroundVisual(FixtureViewModel dataPoint)
        {
            var bgDrawingVisual = new CellBackgroundVisual();
            bgDrawingVisual.ViewModel = dataPoint;

            TransferDisplayStyles(bgDrawingVisual);

            // Only the background visual is clipped to ClipBounds; the outline is not.
            bgDrawingVisual.SetClipRegion(ClipBounds);

            bgDrawingVisual.Render();

            SetZIndex(bgDrawingVisual, ZLayer.CellBackground);

            InsertVisualInZOrder(bgDrawingVisual);
        }

        /// <summary>
        /// The Pixel styles fill every state, so a background visual looks the same whether its
        /// fixture is selected, preview-selected or preview-deselected.
        /// </summary>
        private void TransferDisplayStyles(CellBackgroundVisual drawingVisual)
        {
            drawingVisual.Background = PixelBackground;
            drawingVisual.Border = PixelBorder;
            drawingVisual.SelectedBackground = PixelBackground;
            drawingVisual.SelectedBorder = PixelBorder;
            drawingVisual.PreviewSelectedBackground = PixelBackground;
            drawingVisual.PreviewSelectedBorder = PixelBorder;
            drawingVisual.PreviewDeSelectedBackground = PixelBackground;
            drawingVisual.PreviewDeSelectedBorder = PixelBorder;
        }

        /// <summary>
        /// Maps each cell style property to the matching state on the outline visual, one to one.
        /// </summary>
        private void TransferDisplayStyles(FixtureOutlineVisual drawingVisual)
        {
            drawingVisual.Background = CellBackground;
            drawingVisual.TopCellBackground = TopCellBackground;
            drawingVisual.BottomCellBackground = BottomCellBackground;
            drawingVisual.Border = CellBorder;
            drawingVisual.SelectedBackground = SelectedCellBackground;
            drawingVisual.SelectedBorder = SelectedCellBorder;
            drawingVisual.PreviewSelectedBackground = PreviewSelectedCellBackground;
            drawingVisual.PreviewSelectedBorder = PreviewSelectedCellBorder;
            drawingVisual.PreviewDeSelectedBackground = PreviewDeSelectedCellBackground;
            drawingVisual.PreviewDeSelectedBorder = PreviewDeSelectedCellBorder;
            drawingVisual.Foreground = CellForeground;
            drawingVisual.SelectedForeground = SelectedCellForeground;
        }

        #endregion

        /// <summary>
        /// Created on each load and disposed on unload; DoSelection posts its work here.
        /// </summary>
        InvokeQueue selectionQueue;
        /// <summary>
        /// Every left release goes to FinishDrag, which uses draggingItem to decide whether a
        /// fixture drag or a box selection is ending.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FinishDrag();
        }

        #region LayoutEditorGridWindow

        /// <summary>
        /// Resizes the background live while a corner handle is dragged. TopRight changes only the
        /// width, BottomLeft only the height, and BottomRight both; any other corner applies no
        /// change and only re-snaps. matchX and matchY hold how far the background already differs
        /// from the model's bounds, so each call works from the model size instead of adding up
        /// rounded steps.
        /// </summary>
        internal void HandleDragDelta(Corners corners, DragDeltaEventArgs args)
        {
            double moveY = 0.0;
            double moveX = 0.0;
            switch (corners)
            {
                case Corners.TopRight:
                    moveX = args.HorizontalChange;
                    break;
                case Corners.BottomLeft:
                    moveY = args.VerticalChange;
                    break;
                case Corners.BottomRight:
                    moveY = args.VerticalChange;
                    moveX = args.HorizontalChange;
                    break;
            }
            double x, y;
            GetGridModelBounds(out x, out y);
            double matchX = GridBackground.Width - x;
            double matchY = GridBackground.Height - y;
            // Sizes are whole cells, at least 1. Example with edge 40: a model width of 10, a
            // background 40 wider than the model bounds and a change of 25 give 10 +
            // Math.Round(65/40) = 12 cells, so the background becomes 12*40 + 6 = 486 wide.
            var newsizex = Math.Max(1, GridModel.Width + Math.Round((moveX + matchX) / NativeCellEdgeLength));
            var newsizey = Math.Max(1, GridModel.Height + Math.Round((moveY + matchY) / NativeCellEdgeLength));
            SetBackgroundGridBounds((newsizex * NativeCellEdgeLength) + 6, (newsizey * NativeCellEdgeLength)+6);
            // Here DraggingLocation holds the new size in cells, not a position.
            DraggingLocation = new Point(newsizex,newsizey );

            InvalidateMeasure();
            UpdateBounds();
        }

        /// <summary>
        /// Commits the resize. A cancelled drag restores the background to the model's bounds.
        /// Otherwise the model takes its old size plus the background's difference rounded to
        /// cells, at least 1 per axis. Example with edge 40: a background 50 wider than the bounds
        /// and a width of 10 give 10 + Math.Round(1.25) = 11.
        /// </summary>
        internal void HandleDragComplete(Corners corners, DragCompletedEventArgs e)
        {
            double x, y;
            GetGridModelBounds(out x, out y);
            double matchX = GridBackground.Width - x;
            double matchY = GridBackground.Height - y;
            if(e.Canceled)
            {
                SetBackgroundGridBounds(x, y);
            }
            else
            {
                GridModel.SetGridSize((int)Math.Max(1, GridModel.Width + Math.Round(matchX / NativeCellEdgeLength)), (int)Math.Max(1, GridModel.Height + Math.Round(matchY / NativeCellEdgeLength)));
            }

            InvalidateMeasure();
            DraggingLocation = null;
        }

        #endregion
    }
}
