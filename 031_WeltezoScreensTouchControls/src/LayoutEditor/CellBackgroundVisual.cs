/*
 * Draws a fixture's cell background squares snapped to whole grid cells, even mid-drag.
 * UpdateTransforms recomputes two translations from the view model, and RenderCore pushes both
 * around the squares.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    class CellBackgroundVisual : FixtureVisual
    {
        public CellBackgroundVisual()
        {
            PixelCellsTranslation = new TranslateTransform();
            // The visual's own transform stays unset, and RenderCore pushes PlacementTranslation
            // itself instead.
            Transform = null;
        }

        public TranslateTransform PixelCellsTranslation { get; set; }

        internal override void UpdateTransforms()
        {
            PlacementTranslation.X = (Math.Round(ViewModel.X) + CellOffset) * LayoutBase.NativeCellEdgeLength + ViewModel.DragOffset.X + GlobalOffset;
            PlacementTranslation.Y = (Math.Round(ViewModel.Y) + CellOffset) * LayoutBase.NativeCellEdgeLength + ViewModel.DragOffset.Y + GlobalOffset;

            // Cancels the part of the drag that is less than a whole cell. With DragOffset.X 55,
            // Round(1.375) = 1 gives 40 - 55 = -15, so the squares move a net 40. At 65 the result
            // is 80 - 65 = 15, a net 80.
            PixelCellsTranslation.X = Math.Round(ViewModel.DragOffset.X / LayoutBase.NativeCellEdgeLength) * LayoutBase.NativeCellEdgeLength - ViewModel.DragOffset.X;
            PixelCellsTranslation.Y = Math.Round(ViewModel.DragOffset.Y / LayoutBase.NativeCellEdgeLength) * LayoutBase.NativeCellEdgeLength - ViewModel.DragOffset.Y;
        }

        protected override void RenderCore(Brush backgroundBrush, Pen outlinePen, Brush foregroundBrush, DrawingContext dc)
        {
            dc.PushTransform(PlacementTranslation);
            dc.PushTransform(PixelCellsTranslation);
            foreach (CellViewModel cell in ViewModel.Cells)
            {
                // Each square starts 1.5 in and is 37 wide, so it ends at 38.5, inside the
                // 40-pixel cell.
                dc.DrawRectangle(backgroundBrush, outlinePen, new Rect(Math.Round(cell.X) * LayoutBase.NativeCellEdgeLength + 1.5, Math.Round(cell.Y) * LayoutBase.NativeCellEdgeLength + 1.5, 37, 37));   
            }
            dc.Pop();
            dc.Pop();
        }

        public void SetClipRegion(Geometry clipRegion)
        {
            VisualClip = clipRegion;
        }
    }
}
