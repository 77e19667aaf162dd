/*
 * Hosts fixture drawings as its own visual children in one VisualCollection ordered by an attached
 * ZIndex, so higher layers draw on top. It listens to an ItemsSource collection of fixture view
 * models and asks subclasses, through CreateVisualsForFixture, for visuals on additions. It
 * removes visuals by view model and sends each item property change to a transform update or a
 * full redraw. A GridViewModel and a Border background set the grid size. From these and the items
 * it derives MinWidth, MinHeight and a clip rectangle, measured in 40-pixel cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    abstract class LayoutBase : FrameworkElement
    {
        #region Visual Children

        /// <summary>
        /// InsertVisualInZOrder and SetVisualZIndex both expect this list to be ordered by
        /// ascending ZIndex.
        /// </summary>
        VisualCollection visualChildren;

        #region Z layering

        /// <summary>
        /// Attached, so any visual can carry a layer. The default 0 places an untagged visual in
        /// the BackgroundGrid layer.
        /// </summary>
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(LayoutBase), new UIPropertyMetadata(0));

        public static int GetZIndex(DependencyObject obj)
        {
            return (int)obj.GetValue(ZIndexProperty);
        }

        public static void SetZIndex(DependencyObject obj, int value)
        {
            obj.SetValue(ZIndexProperty, value);
        }

        public static void SetZIndex(DependencyObject obj, ZLayer value)
        {
            SetZIndex(obj, (int)value);
        }

        /// <summary>
        /// Values are the ZIndex numbers. Later children draw over earlier ones, so SelectionBox
        /// ends up on top.
        /// </summary>
        public enum ZLayer
        {
            BackgroundGrid = 0,
            CellBackground = 1,
            CellOutline = 2,
            FloatingCellShadow = 3,
            FloatingCellOutline = 4,
            SelectionBox = 5
        }

        #endregion

        #region Base Types

        /// <summary>
        /// Passing this makes the element the visual parent of every child added to the collection.
        /// </summary>
        public LayoutBase()
        {
            visualChildren = new VisualCollection(this);
        }

        #endregion

        protected VisualCollection VisualChildren
        {
            get { return visualChildren; }
            set { visualChildren = value; }
        }

        #region VisualChild Maintenance

        /// <summary>
        /// Scans back from the end for the last child whose layer is at or below the new visual's,
        /// then inserts right after it, so the newest comes last within a layer. Example: with
        /// layers [0,1,1,2] and a layer-1 visual, index 3 is skipped and index 2 stops the scan.
        /// The visual lands at 3, giving [0,1,1,new,2]. An empty collection leaves index -1, so the
        /// visual goes in at 0.
        /// </summary>
        protected void InsertVisualInZOrder(Visual visual)
        {
            int index = visualChildren.Count - 1;
            int zIndex = GetZIndex(visual);

            for (; index >= 0; index--)
            {
                if (GetZIndex(visualChildren[index]) <= zIndex)
                    break;
            }

            visualChildren.Insert(index + 1, visual);
        }

        /// <summary>
        /// Moves a visual to the edge of its new layer. Raised, it goes just before the first child
        /// above that layer; lowered, just after the last child below it. Raising v from 1 to 3 in
        /// [0,v,2,3,4] stops the scan at 4, the removal shifts that to 3, and v lands between the 3
        /// and the 4. Lowering v from 3 to 1 in [0,1,2,v] stops at 0, and v is inserted at 1, ahead
        /// of the old layer-1 child.
        /// </summary>
        protected void SetVisualZIndex(Visual visual, ZLayer layer)
        {
            int newIndex = (int)layer;
            int oldIndex = GetZIndex(visual);
            if (newIndex == oldIndex)
                return;

            SetZIndex(visual, newIndex);

            // Maintain child order
            int origFixtureIndex = visualChildren.IndexOf(visual);
            int visualChildIndex = origFixtureIndex;

            if (newIndex > oldIndex)
            {
                visualChildIndex++;
                for (; visualChildIndex < visualChildren.Count; visualChildIndex++)
                {
                    if (GetZIndex(visualChildren[visualChildIndex]) > newIndex)
                        break;
                }
            }
            else if (newIndex < oldIndex)
            {
                visualChildIndex--;
                for (; visualChildIndex >= 0; visualChildIndex--)
                {
                    if (GetZIndex(visualChildren[visualChildIndex]) < newIndex)
                        break;
                }
            }

            if (visualChildIndex < 0 || visualChildIndex >= visualChildren.Count || GetZIndex(visualChildren[visualChildIndex]) != newIndex)
            {
                visualChildren.RemoveAt(origFixtureIndex);
                if (visualChildIndex > origFixtureIndex)
                {
                    visualChildIndex--;
                }
                else
                {
                    visualChildIndex++;
                }

                visualChildren.Insert(visualChildIndex, visual);
            }
        }

        /// <summary>
        /// A fixture may own several visuals, so every FixtureVisual whose ViewModel is that same
        /// object is collected first. All are removed after the scan, leaving the loop over
        /// visualChildren unchanged while it runs.
        /// </summary>
        void RemoveVisualChildren(ICollection coll)
        {
            foreach (object item in coll)
            {
                FixtureViewModel toRemove = item as FixtureViewModel;
                List<FixtureVisual> drawingVisualsToRemove = new List<FixtureVisual>();
                foreach (Visual visual in visualChildren)
                {
                    FixtureVisual drawingVisual = visual as FixtureVisual;
                    if (drawingVisual != null && drawingVisual.ViewModel == toRemove)
                    {
                        drawingVisualsToRemove.Add(drawingVisual);
                    }
                }

                foreach (FixtureVisual drawingVisual in drawingVisualsToRemove)
                {
                    visualChildren.Remove(drawingVisual);
                }
            }
        }

        protected void RemoveVisual(Visual visual)
        {
            visualChildren.Remove(visual);
        }

        #endregion

        #region VisualTree overrides

        protected override int VisualChildrenCount
        {
            get { return visualChildren.Count; }
        }

        /// <summary>
        /// Together with VisualChildrenCount, this hands the collection to WPF for rendering and
        /// hit testing. Out-of-range indexes throw.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= visualChildren.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return visualChildren[index];
        }

        #endregion

        #endregion

        #region Segment Display Properties

        public GridViewModel GridModel
        {
            get { return (GridViewModel)GetValue(GridModelProperty); }
            set { SetValue(GridModelProperty, value); }
        }

        public static readonly DependencyProperty GridModelProperty = DependencyProperty.Register("GridModel", typeof(GridViewModel), typeof(LayoutBase), new UIPropertyMetadata(null, OnGridViewModelChanged));

        private static void OnGridViewModelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as LayoutBase).OnGridViewModelChanged(args);
        }

        /// <summary>
        /// Moves the PropertyChanged subscription to the new model and refreshes sizes at once.
        /// Clearing the model only unsubscribes.
        /// </summary>
        private void OnGridViewModelChanged(DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null)
            {
                ((GridViewModel)args.OldValue).PropertyChanged -= GridModel_PropertyChanged;
            }

            if (GridModel != null)
            {
                GridModel.PropertyChanged += GridModel_PropertyChanged;
                OnGridModelPropertyChanged();
            }
        }

        void GridModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes raised off the UI thread are queued with BeginInvoke, so the refresh runs
            // later rather than inside the raising call.
            if (Dispatcher.CheckAccess())
                OnGridModelPropertyChanged();
            else
                Dispatcher.BeginInvoke(new Menus.VoidHandler(OnGridModelPropertyChanged));
        }

        /// <summary>
        /// With GridModel.Width 10, the background becomes 10 × 40 + 3 × 2 = 406 pixels wide before
        /// the minimum size is recomputed.
        /// </summary>
        protected virtual void OnGridModelPropertyChanged()
        {
            if (GridModel != null && GridBackground != null)
            {
                double width, height;
                GetGridModelBounds(out width, out height);
                SetBackgroundGridBounds(width, height);
            }

            UpdateBounds();
        }

        protected void SetBackgroundGridBounds(double width, double height)
        {
            // OnGridBoundsChanged is raised only when a dimension actually changes.
            if (GridBackground.Width != width || GridBackground.Height != height)
            {
                GridBackground.Width = width;
                GridBackground.Height = height;
                OnGridBoundsChanged();
            }
        }

        protected virtual void OnGridBoundsChanged()
        { }

        #endregion

        #region ItemsView Properties

        public ObservableNotifiableCollection<FixtureViewModel> ItemsSource
        {
            get { return (ObservableNotifiableCollection<FixtureViewModel>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(ObservableNotifiableCollection<FixtureViewModel>), typeof(LayoutBase), new PropertyMetadata(OnItemsSourceChanged));

        private static void OnItemsSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as LayoutBase).OnItemsSourceChanged(args);
        }

        protected virtual void OnItemsSourceChanged(DependencyPropertyChangedEventArgs args)
        {
            // Clear also removes GridBackground, which is why it is inserted again at the end,
            // after the new fixture visuals.
            visualChildren.Clear();

            if (args.OldValue != null)
            {
                ObservableNotifiableCollection<FixtureViewModel> coll = args.OldValue as ObservableNotifiableCollection<FixtureViewModel>;
                coll.CollectionCleared -= OnCollectionCleared;
                coll.CollectionChanged -= OnCollectionChanged;
                coll.ItemPropertyChanged -= OnItemPropertyChanged;
            }

            if (args.NewValue != null)
            {
                ObservableNotifiableCollection<FixtureViewModel> coll = args.NewValue as ObservableNotifiableCollection<FixtureViewModel>;
                coll.CollectionCleared += OnCollectionCleared;
                coll.CollectionChanged += OnCollectionChanged;
                coll.ItemPropertyChanged += OnItemPropertyChanged;

                CreateVisualChildren(coll);
            }

            if (GridBackground != null)
            {
                InsertVisualInZOrder(GridBackground);
            }

            UpdateBounds();
        }

        private void OnCollectionCleared(object sender, EventArgs args)
        {
            // The cleared event carries no old items, so the view models are recovered from the
            // current visuals. ToList ends the query before RemoveVisualChildren edits the
            // collection it reads from.
            RemoveVisualChildren(visualChildren.OfType<FixtureVisual>().Select(v => v.ViewModel).Distinct().ToList());
        }

        protected virtual void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Old visuals go before new ones are made, so a replace never leaves both sets side by
            // side. When both lists are null, as for a reset, nothing changes here.
            if (args.OldItems != null)
            {
                RemoveVisualChildren(args.OldItems);
            }

            if (args.NewItems != null)
            {
                CreateVisualChildren(args.NewItems);
            }
        }

        /// <summary>
        /// Every visual belonging to the changed item is handled, and bounds are recomputed once
        /// after the loop rather than per visual.
        /// </summary>
        protected virtual void OnItemPropertyChanged(object sender, ItemPropertyChangedEventArgs args)
        {
            FixtureViewModel item = args.Item as FixtureViewModel;
            bool boundsPropertyChange = false;
            foreach (Visual visual in visualChildren)
            {
                FixtureVisual drawingVisual = visual as FixtureVisual;
                if (drawingVisual != null && item == drawingVisual.ViewModel)
                {
                    switch (args.PropertyName)
                    {
                        // Position changes move the visual and may change the extent, while
                        // DragOffset only moves it.
                        case "X":
                        case "Y":
                            boundsPropertyChange = true;
                            drawingVisual.UpdateTransforms();
                            break;
                        case "DragOffset":
                            drawingVisual.UpdateTransforms();
                            break;
                        case "Angle":
                            if (drawingVisual is CellBackgroundVisual)
                            {
                                // Since CellBackgroundVisual needs to be refreshed while dragging, we need to update the whole visual.
                                UpdateVisual(drawingVisual);
                            }
                            else
                            {
                                drawingVisual.UpdateTransforms();
                            }
                            break;
                        case "Cells.UserNumber":
                            // In this class, only the FixtureOutlineVisual is affected by the UserNumber of the CellViewModel.
                            if (drawingVisual is FixtureOutlineVisual)
                            {
                                UpdateVisual(drawingVisual);
                            }
                            break;
                        // Any other property name causes a full redraw through UpdateVisual, which
                        // subclasses can override.
                        default:
                            UpdateVisual(drawingVisual);
                            break;
                    }
                }
            }

            if (boundsPropertyChange)
                UpdateBounds();
        }

        protected virtual void UpdateVisual(FixtureVisual drawingVisual)
        {
            drawingVisual.Update();
        }

        #endregion

        #region Offsets and Bounds

        /// <summary>
        /// Offset, in cells, of the background and clip from the element origin; the default 1
        /// gives 40 pixels. None of these three setters refreshes bounds or layout by itself.
        /// </summary>
        public int CellOffset
        {
            get { return offset; }
            set
            {
                if (offset != value)
                {
                    offset = value;
                }
            }
        }

        /// <summary>
        /// Extra cells added beyond the farthest fixture or grid edge when sizing; the default is
        /// 5.
        /// </summary>
        public int Padding
        {
            get { return padding; }
            set
            {
                if (padding != value)
                {
                    padding = value;
                }
            }
        }

        /// <summary>
        /// Pixels added on each side of the grid extent; the default is 3.
        /// </summary>
        public int OuterBorderInset
        {
            get { return outerBorderInset; }
            set
            {
                if (outerBorderInset != value)
                {
                    outerBorderInset = value;
                }
            }
        }

        protected void GetGridModelBounds(out double width, out double height)
        {
            width = GridModel.Width * NativeCellEdgeLength + OuterBorderInset * 2;
            height = GridModel.Height * NativeCellEdgeLength + OuterBorderInset * 2;
        }

        protected virtual void UpdateBounds()
        {
            // Skipped until ItemsSource is set. From then on GridModel is read without a null
            // check, so a grid model is needed too.
            if (ItemsSource == null)
                return;

            // Example, with fixtures reaching X 12, grid width 10 and the defaults: Max(17, 15) ×
            // 40 + 6 = 686. Compared with the background's 406, that gives MinWidth 686. An empty
            // source counts its fixtures as 0.
            MinWidth = Math.Max(Math.Max((ItemsSource.Count > 0 ? ItemsSource.Max(i => i.X) : 0) + Padding, GridModel.Width + Padding) * NativeCellEdgeLength + OuterBorderInset * 2, GridBackground == null ? 0 : GridBackground.Width);
            MinHeight = Math.Max(Math.Max((ItemsSource.Count > 0 ? ItemsSource.Max(i => i.Y) : 0) + Padding, GridModel.Height + Padding) * NativeCellEdgeLength + OuterBorderInset * 2, GridBackground == null ? 0 : GridBackground.Height);
            UpdateClipBounds();
        }

        protected void UpdateClipBounds()
        {
            double width, height;
            GetGridModelBounds(out width, out height);
            // The existing geometry is changed in place rather than replaced, so anything already
            // clipped with it follows. With CellOffset 1 and grid width 10, the rectangle starts
            // at 40 and spans 406.
            ClipBounds.Rect = new Rect(NativeCellEdgeLength * CellOffset, NativeCellEdgeLength * CellOffset, width, height);
        }

        protected RectangleGeometry ClipBounds
        {
            get { return clipBounds; }
            set { clipBounds = value; }
        }

        #endregion

        #region Background Layers

        public Border GridBackground
        {
            get { return (Border)GetValue(GridBackgroundProperty); }
            set { SetValue(GridBackgroundProperty, value); }
        }

        public static readonly DependencyProperty GridBackgroundProperty = DependencyProperty.Register("GridBackground", typeof(Border), typeof(LayoutBase), new UIPropertyMetadata(null, OnGridBackgroundChanged));

        private static void OnGridBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as LayoutBase).OnGridBackgroundChanged(args);
        }

        protected virtual void OnGridBackgroundChanged(DependencyPropertyChangedEventArgs args)
        {
            // The old border leaves the children, and the new one is tagged BackgroundGrid and
            // placed in the bottom layer. The grid size is then refreshed.
            if (args.OldValue != null)
            {
                RemoveVisual(args.OldValue as Visual);
            }

            if (args.NewValue != null)
            {
                SetZIndex((Border)args.NewValue, ZLayer.BackgroundGrid);
                InsertVisualInZOrder((Visual)args.NewValue);
            }

            OnGridModelPropertyChanged();
        }
        
        #endregion

        /// <summary>
        /// Subclasses create and insert the visuals for one fixture; this is called once for each
        /// new item.
        /// </summary>
        protected abstract void CreateVisualsForFixture(FixtureViewModel dataPoint);

        #region Create Visual Children

        protected virtual void CreateVisualChildren(ICollection coll)
        {
            // The foreach casts each item to FixtureViewModel, so any other item type throws
            // InvalidCastException.
            foreach (FixtureViewModel dataPoint in coll)
            {
                CreateVisualsForFixture(dataPoint);
            }
        }

        #endregion

        #region Layout

        /// <summary>
        /// The desired size is the background's explicit Width and Height, whatever space is
        /// offered. If either is unset (NaN), the background is measured at 0 by 0 and that size is
        /// returned. Without a background, the base result is used.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (GridBackground != null)
            {
                Size infiniteSize = new Size(GridBackground.Width, GridBackground.Height);
                if (double.IsNaN(infiniteSize.Width) || double.IsNaN(infiniteSize.Height))
                    infiniteSize = new Size();
                GridBackground.Measure(infiniteSize);
                return infiniteSize;
            }
            else
                return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (GridBackground != null && !double.IsNaN(GridBackground.Width) && !double.IsNaN(GridBackground.Height))
            {
                // Placed CellOffset cells in, at (40, 40) by default, which matches the clip
                // rectangle's origin. This runs only once both dimensions are set.
                GridBackground.Arrange(new Rect(NativeCellEdgeLength * CellOffset, NativeCellEdgeLength * CellOffset, GridBackground.Width, GridBackground.Height));
            }
            return base.ArrangeOverride(finalSize);
        }

        #endregion

        #region NativeCellDimension

        /// <summary>
        /// Pixels per grid cell. FloatShadowVisual uses a literal 40, so a change here must be
        /// made there too.
        /// </summary>
        public const double NativeCellEdgeLength = 40;

        #endregion

        int offset = 1;

        /// <summary>
        /// When autosizing, this is the extra space around the edge of the grid.
        /// </summary>
        int padding = 5;
        int outerBorderInset = 3;

        /// <summary>
        /// UpdateClipBounds only changes this instance's Rect, so it stays one object unless
        /// ClipBounds is reassigned.
        /// </summary>
        RectangleGeometry clipBounds = new RectangleGeometry();
    }
}
