/*
 * Draws an element as a circle of radius 0.5 at the origin, matching the unit extent of the block
 * visual.
 */
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
    internal class PixelMapCircleVisual : PixelMapGeometryVisual
    {
        Point centre = new Point(0, 0);

        protected override void RenderCore(DrawingContext dc)
        {
            dc.DrawEllipse(FillBrush, Pen, centre, 0.5, 0.5 );
        }
    }
}
