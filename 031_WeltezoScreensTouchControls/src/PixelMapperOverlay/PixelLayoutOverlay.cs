/*
 * Draws a pixel-grid overlay for a layout editor. The grid background is masked so that it stays
 * visible everywhere except inside the squares that fixture cells occupy, and the cell border pen
 * strokes those same squares. Changes to layout, background, bounds or items call BeginDrawMask.
 * BeginDrawMask skips the work while the control is hidden and otherwise hands the redraw to an
 * invoke queue, whose call runs DrawMask on the dispatcher. DrawMask rebuilds both MaskDrawing,
 * which reaches the background as its opacity mask through MaskBrush, and the CellOutlines
 * geometry that OnRender strokes.
 */
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Weltezo.Screens.Touch.Controls.LayoutEditor;

namespace Weltezo.Screens.Touch.Controls.PixelMapperOverlay
{
    class PixelLayoutOverlay : LayoutEditor.LayoutBase
    {
        public static readonly DependencyProperty CellBackgroundProperty = DependencyProperty.Register("CellBackground", typeof(Brush), typeof(PixelLayoutOverlay),
            new UIPropertyMetadata(Brushes.White));
        /// <summary>
        /// Defaults to null, so with no pen set OnRender strokes nothing and the cells show only as
        /// holes in the masked background.
        /// </summary>
        public static readonly DependencyProperty CellBorderProperty = DependencyProperty.Register("CellBorder", typeof(Pen), typeof(PixelLayoutOverlay),
             new UIPropertyMetadata(null));

        /// <summary>
        /// Receives every mask redraw request, each submitted under the same key 1 through
        /// UniqueInvoke.
        /// </summary>
        InvokeQueue UpdateMaskQueue = new InvokeQueue();

        public PixelLayoutOverlay()
        {
            // With these zeros, UpdateBounds sizes the control as the grid width or height times
            // 40, and DrawMask places cells with only the 1.5 border inset.
            CellOffset = 0;
            Padding = 0;
            OuterBorderInset = 0;

            MaskDrawing = new DrawingGroup();
            // Stretch.None keeps the mask at the size it is drawn instead of scaling it to the
            // background, and the alignment anchors it at the top-left corner.
            MaskBrush = new DrawingBrush() { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top, ViewboxUnits = BrushMappingMode.Absolute };
            MaskBrush.Drawing = MaskDrawing;

            CellOutlines = new StreamGeometry();
            // Redraws are skipped while hidden, so becoming visible again is what brings the mask
            // up to date.
            IsVisibleChanged += PixelLayoutOverlay_IsVisibleChanged;
        }

        private void PixelLayoutOverlay_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            BeginDrawMask();
        }

        protected override void CreateVisualChildren(System.Collections.ICollection coll)
        {
            base.CreateVisualChildren(coll);
            BeginDrawMask();
        }

        /// <summary>
        /// Adds no per-fixture visuals; fixtures appear only through the mask holes cut by DrawMask
        /// and the outlines stroked in OnRender.
        /// </summary>
        protected override void CreateVisualsForFixture(FixtureViewModel dataPoint)
        {

        }

        protected override void UpdateBounds()
        {
            // There is nothing to size before items are bound.
            if (ItemsSource == null) return;

            // The minimum size covers the grid at 40 units per cell plus both outer insets, or the
            // background if that is larger; for example, a 10-cell-wide grid with zero padding and
            // inset needs 400 units.
            MinWidth = Math.Max((GridModel.Width + Padding) * cellSize + OuterBorderInset * 2, GridBackground == null ? 0 : GridBackground.Width);
            MinHeight = Math.Max((GridModel.Height + Padding) * cellSize + OuterBorderInset * 2, GridBackground == null ? 0 : GridBackground.Height);

            UpdateClipBounds();
            Clip = ClipBounds;
        }

        public System.Windows.Media.Brush CellBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(CellBackgroundProperty); }
            set { SetValue(CellBackgroundProperty, value); }
        }

        public System.Windows.Media.Pen CellBorder
        {
            get { return (System.Windows.Media.Pen)GetValue(CellBorderProperty); }
            set { SetValue(CellBorderProperty, value); }
        }

        private DrawingGroup MaskDrawing { get; set; }
        private DrawingBrush MaskBrush { get; set; } 

        protected override void OnGridBackgroundChanged(DependencyPropertyChangedEventArgs args)
        {
            base.OnGridBackgroundChanged(args);

            if (GridBackground != null)
            {
                // The background shows only where MaskBrush is opaque, so it is hidden inside the
                // holes that DrawMask cuts; a null background gets no mask.
                GridBackground.OpacityMask = MaskBrush;
                BeginDrawMask();
            }
        }

        protected override void OnGridBoundsChanged()
        {
            base.OnGridBoundsChanged();

            BeginDrawMask();
        }

        protected override void OnItemPropertyChanged(object sender, ItemPropertyChangedEventArgs args)
        {
            base.OnItemPropertyChanged(sender, args);

            // Only changes to position, angle and cells trigger a redraw; changes to other item
            // properties leave the mask as it is.
            switch (args.PropertyName)
            {
                case nameof(FixtureViewModel.X):
                case nameof(FixtureViewModel.Y):
                case nameof(FixtureViewModel.Angle):
                case nameof(FixtureViewModel.Cells):
                    BeginDrawMask();
                    break;
            }
        }

        private void BeginDrawMask()
        {
            // A hidden overlay does no work here, because IsVisibleChanged calls this method again
            // once the control is shown.
            if (!IsVisible) return;

            UpdateMaskQueue.UniqueInvoke(1, new VoidHandler(InvokeDrawMask));
        }
   
        private void InvokeDrawMask()
        {
            // Dispatcher.Invoke runs DrawMask on the UI thread and blocks until it finishes; the
            // 200 ms sleep then holds the calling thread before it returns.
            Dispatcher.Invoke(new VoidHandler(DrawMask));
            Thread.Sleep(200);
        }

        protected StreamGeometry CellOutlines { get; set; }

        /// <summary>
        /// This is the grid pitch. Each cell square is drawn 3 units smaller, at 37, so
        /// neighbouring squares are separated by a 3-unit gap.
        /// </summary>
        const double cellSize = 40;
        /// <summary>
        /// This is the inset of every square from its grid cell origin, and it is added to
        /// OuterBorderInset.
        /// </summary>
        const double borderSize = 1.5;

        private void DrawMask()
        {
            if (GridBackground != null && ItemsSource != null && IsVisible)
            {
                // Opening MaskDrawing replaces its previous content with what is drawn below.
                using (var dc = MaskDrawing.Open())
                {
                    // Starts from an opaque rectangle over the whole background, from which the
                    // cell squares are then cut out.
                    Geometry mask = new RectangleGeometry(new Rect(0, 0, GridBackground.Width, GridBackground.Height));

                    using (StreamGeometryContext sgc = CellOutlines.Open())
                    {
                        double borderInset = borderSize + OuterBorderInset;
                        double cellSide = cellSize - 3;
                        // Absolute positions are gathered in a set, which compares Points by
                        // value, so a cell that several fixtures share is outlined only once.
                        HashSet<Point> cellPoints = new HashSet<Point>();
                        foreach (var item in ItemsSource)
                        {
                            foreach (var cell in item.Cells)
                            {
                                // Cell offsets are relative to the fixture origin; for example, a
                                // fixture at (3, 2) with a cell at (1, 0) occupies grid point (4,
                                // 2).
                                cellPoints.Add(new Point(item.X + cell.X, item.Y + cell.Y));
                            }
                        }

                        foreach (var point in cellPoints)
                        {
                            // For example, with OuterBorderInset 0, point (2, 1) gives left 81.5,
                            // right 118.5, top 41.5 and bottom 78.5.
                            double left = (point.X * cellSize) + borderInset;
                            double right = left + cellSide;
                            double top = (point.Y * cellSize) + borderInset;
                            double bottom = top + cellSide;

                            sgc.BeginFigure(new Point(left, top), true /* is filled */, true /* is closed */);
                            sgc.LineTo(new Point(right, top), true, false);
                            sgc.LineTo(new Point(right, bottom), true, false);
                            sgc.LineTo(new Point(left, bottom), true, false);
                            sgc.LineTo(new Point(left, top), true, false);
                        }
                    }

                    // Exclude leaves the rectangle with square holes. Painted white, it makes the
                    // background opaque outside the cells and transparent inside them.
                    mask = Geometry.Combine(mask, CellOutlines, GeometryCombineMode.Exclude, null);
                    dc.DrawGeometry(Brushes.White, null, mask);
                }
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (CellOutlines == null)
                return;

            // The outlines are stroked only, with no fill brush.
            dc.DrawGeometry(null, CellBorder, CellOutlines);
        }
    }
}
