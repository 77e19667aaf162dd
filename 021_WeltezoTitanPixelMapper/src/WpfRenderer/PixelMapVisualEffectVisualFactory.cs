/*
 * Builds frozen gradient brushes that serve as opacity masks for element visuals. Every stop is
 * black and only its alpha varies, so only alpha affects the mask. Each brush has three stops: the
 * start alpha at 0, the mean of the two alphas at Info.Offset and the end alpha at 1.
 * GetOpacityMask picks the builder by the info's type.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper;
using Weltezo.Titan.PixelMapper.Engine;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
    public class PixelMapVisualEffectVisualFactory
    {
        protected static Brush GetBrush(LinearGradientFillVisualEffectInfo Info)
        {
            LinearGradientBrush b = new LinearGradientBrush();
            if (Info != null)
            {
                // The +270 rotates the angle so that 0 degrees runs bottom to top. Example: Angle
                // 0, Length 1, X 0.5 and Y 0.5 give dx 0 and dy −0.5, so the start is (0.5, 1) and
                // the end is (0.5, 0).
                double radians = NumericExtensions.DegreesToRadians(Info.Angle + 270d);
                double dx = Info.Length / 2d * Math.Cos(radians);
                double dy = Info.Length / 2d * Math.Sin(radians);
                b.StartPoint = new Point(Info.X - dx, Info.Y - dy);
                b.EndPoint = new Point(Info.X + dx, Info.Y + dy);

                // FromScRgb takes linear scRGB values, and the alpha is cast to float.
                var startColor = Color.FromScRgb((float)Info.StartAlpha, 0f, 0f, 0f);
                var endColor = Color.FromScRgb((float)Info.EndAlpha, 0f, 0f, 0f);
                // The middle stop holds the midpoint of the two alphas. Example: start 1.0
                // and end 0.2 give a mid alpha of 0.6.
                var midColor = Color.FromScRgb((float)(Info.StartAlpha + Info.EndAlpha) / 2f, 0f, 0f, 0f);

                b.GradientStops.Add(new GradientStop(startColor, 0d));
                b.GradientStops.Add(new GradientStop(midColor, Info.Offset));
                b.GradientStops.Add(new GradientStop(endColor, 1d));

                b.SpreadMethod = Info.Spread;

                // For Reflect and Repeat the start moves to the centre, so one gradient span
                // covers half the length and then mirrors or repeats beyond it.
                switch (b.SpreadMethod)
                {
                    case GradientSpreadMethod.Reflect:
                    case GradientSpreadMethod.Repeat:
                        b.StartPoint = new Point(Info.X, Info.Y);
                        break;
                }
            }
            // Freezing makes the brush unmodifiable and usable from other threads. With null info
            // the brush is frozen with no stops.
            if (b.CanFreeze)
            {
                b.Freeze();
            }
            return b;
        }

        protected static Brush GetBrush(RadialGradientFillVisualEffectInfo Info)
        {
            RadialGradientBrush b = new RadialGradientBrush();
            if (Info != null)
            {
                b.Center = new Point(Info.X, Info.Y);
                // With the origin on the centre, the gradient spreads evenly outward.
                b.GradientOrigin = new Point(Info.X, Info.Y);
                // The radii are scaled by zoom. Example: Width 0.5 and Zoom 2 give RadiusX 1.
                b.RadiusX = Info.Width * Info.Zoom;
                b.RadiusY = Info.Height * Info.Zoom;

                var startColor = Color.FromScRgb((float)Info.StartAlpha, 0f, 0f, 0f);
                var endColor = Color.FromScRgb((float)Info.EndAlpha, 0f, 0f, 0f);
                var midColor = Color.FromScRgb((float)(Info.StartAlpha + Info.EndAlpha) / 2f, 0f, 0f, 0f);

                b.GradientStops.Add(new GradientStop(startColor, 0d));
                b.GradientStops.Add(new GradientStop(midColor, Info.Offset));
                b.GradientStops.Add(new GradientStop(endColor, 1d));

                b.SpreadMethod = Info.Spread;
            }
            if (b.CanFreeze)
            {
                b.Freeze();
            }
            return b;
        }

        public static Brush GetOpacityMask(VisualEffectInfo visualInfo)
        {
            if (visualInfo is LinearGradientFillVisualEffectInfo)
            {
                return GetBrush(visualInfo as LinearGradientFillVisualEffectInfo);
            }
            else if (visualInfo is RadialGradientFillVisualEffectInfo)
            {
                return GetBrush(visualInfo as RadialGradientFillVisualEffectInfo);
            }
            // Any other effect type gets no brush. The element visual requests a mask only for the
            // two gradient types.
            return null;
        }
    }
}
