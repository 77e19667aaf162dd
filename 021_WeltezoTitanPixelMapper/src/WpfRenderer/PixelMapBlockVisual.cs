/*
 * Draws an element as a unit square spanning -0.5 to 0.5 on both axes around its origin, filled
 * with the fill brush and outlined with the pen.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper.Engine;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
    internal class PixelMapBlockVisual : PixelMapGeometryVisual
    {
        /// <summary>
        /// True bounds of this visual
        /// </summary>
        Rect Bounds = new Rect(-0.5, -0.5, 1, 1);

        protected override void RenderCore(DrawingContext dc)
        {
            dc.DrawRectangle(FillBrush, Pen, Bounds);
        }
    }
}
