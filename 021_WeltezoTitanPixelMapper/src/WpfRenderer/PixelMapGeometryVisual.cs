/*
 * Bounded visual for geometry elements that draws either a fill or an outline: when Fill is true,
 * FillBrush returns the brush and Pen returns null, and the reverse holds otherwise. Fill and
 * BorderThickness are copied from the element alongside the base class's property handling.
 * Changing Fill marks the visual for a re-render in the next PrePaint.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper;
using Weltezo.Titan.PixelMapper.Engine;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
    internal abstract class PixelMapGeometryVisual : PixelMapBoundedVisual
    {
        /// <summary>
        /// The cast throws if Element is set and is not an EffectGeometryElement.
        /// </summary>
        public EffectGeometryElement CastElement { get { return (EffectGeometryElement)Element; } }

        private bool fill;

        public bool Fill
        {
            get
            {
                return fill;
            }
            set
            {
                // An unchanged value skips the re-render request.
                if (fill != value)
                {
                    fill = value;
                    InvalidateRender();
                }
            }
        }

        public override Brush FillBrush
        {
            get
            {
                if (Fill)
                {
                    return fillBrush;
                }
                else
                {
                    return null;
                }
            }
        }

        public override Pen Pen
        {
            get
            {
                if (Fill)
                {
                    return null;
                }
                else
                {
                    return pen;
                }
            }
        }

        protected override void OnElementPropertyChanged(Menus.ActionParameterChangedEventArgs e)
        {
            base.OnElementPropertyChanged(e);
            if (Element != null)
            {
                // A null argument is a full refresh, as in the base class. Otherwise only Fill and
                // BorderThickness changes are handled here.
                if (e == null)
                {
                    Fill = CastElement.Fill;
                    StrokeThickness = CastElement.BorderThickness;
                }
                else
                {
                    switch (e.PropertyId)
                    {
                        case "Fill":
                            Fill = CastElement.Fill;
                            break;
                        case "BorderThickness":
                            StrokeThickness = CastElement.BorderThickness;
                            break;
                    }
                }
            }
        }
    }
}
