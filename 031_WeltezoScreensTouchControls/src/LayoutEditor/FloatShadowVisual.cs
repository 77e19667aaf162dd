/*
 * Draws a drop shadow for the fixture outlines being dragged. Render unites a 40-unit square for
 * every cell of every listed outline, rotated the same way as its outline, then subtracts a copy
 * shifted up-left by the offset, leaving only the lower-right rim to fill with translucent black.
 * DragDelta moves the whole shadow and Reset returns it to the origin.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media.Effects;

namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    internal class FloatShadowVisual : DrawingVisual
    {
        public const double offset = 3;
        public FloatShadowVisual() : base()
        {
            Cells = new List<FixtureVisual>();

            // Alpha 200 of 255 keeps the shadow partly see-through.
            Fill = new SolidColorBrush(Color.FromArgb(200, 0, 0, 0));
            Fill.Freeze();

            VisualEffect = new BlurEffect()
                {
                    KernelType = KernelType.Box,
                    Radius = 4
                };

            // Freezing makes the brush and effect read-only.
            VisualEffect.Freeze();
            
            DragTransform = new TranslateTransform();
            this.Transform = DragTransform;
        }

        public List<FixtureVisual> Cells { get; set; }

        public Brush Fill { get; set; }

        public void Render()
        {
            using (DrawingContext dc = RenderOpen())
            {
                // An empty rectangle is the starting point for the union, so no cells give an
                // empty shadow.
                Geometry geometry = new RectangleGeometry();
                // Each entry is cast to FixtureOutlineVisual, so any other FixtureVisual in Cells
                // throws during Render.
                foreach (FixtureOutlineVisual visual in Cells)
                {
                    foreach (var cell in visual.ViewModel.Cells)
                    {
                        RectangleGeometry rect = new RectangleGeometry();
                        // A cell at (1, 0) with placement X 100 gives a square whose left edge is
                        // 100 + 40 + 3 = 143.
                        rect.Rect = new Rect(visual.PlacementTranslation.X + (cell.Location.XPosition * 40) + offset, visual.PlacementTranslation.Y + (cell.Location.YPosition * 40) + offset, 40, 40);
                        rect.Transform = new RotateTransform(visual.Rotation.Angle, visual.Rotation.CenterX + visual.PlacementTranslation.X + offset, visual.Rotation.CenterY + visual.PlacementTranslation.Y + offset);
                        geometry = Geometry.Combine(geometry, rect, GeometryCombineMode.Union, null);
                    }
                }

                var offsetGeom = geometry.Clone();

                offsetGeom.Transform = new TranslateTransform(-offset, -offset);

                // Removing the shifted copy leaves a three-unit band along the bottom and right
                // edges.
                geometry = Geometry.Combine(geometry, offsetGeom, GeometryCombineMode.Exclude, null);
                

                dc.DrawGeometry(Fill, null, geometry);
            }
        }

        protected TranslateTransform DragTransform { get; set; }

        public void DragDelta(double deltaX, double deltaY)
        {
            DragTransform.X += deltaX;
            DragTransform.Y += deltaY;
        }

        /// <summary>
        /// Reset does not redraw, so the old shadow shape stays until Render is called again.
        /// </summary>
        public void Reset()
        {
            DragTransform.X = 0;
            DragTransform.Y = 0;
            Cells.Clear();
        }
    }
}
