/*
 * Renders a fixture handle button in one of two layouts, chosen by FixtureOrderNumber. With no
 * order, it shows normal content plus an optional DMX address at the top right and time-group
 * ipcgbes. With an order, it shows the icon and user number, then the order number scaled to fill
 * the space above a one-line legend, which is ellipsized if too long.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Weltezo.Acw;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
    internal class FixtureHandleButtonVisual : ContentHandleButtonVisual
    {
        public static Brush FixtureBackgroundBrush;
        public static Brush FixtureOrderBrush;
        /// <summary>
        /// Creates the order-number brush once and freezes it so all instances share it.
        /// </summary>
        static FixtureHandleButtonVisual()
        {
            FixtureOrderBrush = new SolidColorBrush(Color.FromArgb(255, 121, 154, 136));
            FixtureOrderBrush.Freeze();
        }

        protected override Brush BackgroundBrush
        {
            get
            {
                return FixtureBackgroundBrush;
            }
        }

        protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
        {
            // if the control has no order then render normal content
            if (FixtureInfo.FixtureOrderNumber <= -2f)
            {
                base.RenderContents(foregroundBrush, dc, bounds);

                if (FixtureInfo.ShowDmxAddress)
                {
                    // A null FixtureAddress makes ?. yield null, which never equals Dmx, so
                    // nothing is drawn.
                    if (FixtureInfo.FixtureAddress?.Output == ControlOutputSink.Dmx)
                    {
                        var text = FixtureInfo.FixtureAddress.ToString();
                        DrawTopRightText(foregroundBrush, dc, bounds, text);
                    }
                }

                if (FixtureInfo.TimeGroups.HasValue)
                {
                    // Drawn only when TimeGroups has a value, using the current DPI scale.
                    RenderIpcgbes(dc, FixtureInfo.TimeGroups.Value, bounds, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                }
            }

            // otherwise change the content layout so order number is presented top right (with a drag icon behind)
            else
            {
                RenderIcon(dc, bounds);

                RenderUserNumber(foregroundBrush, dc, bounds);

                // Built here rather than through FormatLegendText so it can be trimmed with an
                // ellipsis and capped at one line and the bounds size.
                var legendText = new FormattedText(Info.Legend, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(Constants.General.StandardFontName), FontSize, foregroundBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                legendText.Trimming = TextTrimming.CharacterEllipsis;
                legendText.MaxLineCount = 1;
                legendText.TextAlignment = TextAlignment.Center;
                legendText.MaxTextWidth = bounds.Width;
                legendText.MaxTextHeight = bounds.Height;

                // The order number gets the area above the legend, e.g. height 60 with a 15-high
                // legend leaves 45.
                var viewboxBounds = new Rect(bounds.Left, bounds.Top, bounds.Width, bounds.Height - legendText.Height);
                var formattext = FormatText(FixtureOrderConverter.Convert(FixtureInfo.FixtureOrderNumber), FixtureOrderBrush, bounds.Size,
                    TextAlignment.Right, NumberFontSize);

                var textSize = new Size(formattext.Width, formattext.Height);
                // The scale makes the order text fill the area above the legend.
                var scale = CaclulateViewBoxScale(viewboxBounds.Size, textSize);

                // Scaling about the midpoint of the right edge keeps the right-aligned number
                // pinned to that edge and centred vertically.
                var midBounds = GeometryExtensions.Midpoint(viewboxBounds.TopRight, viewboxBounds.BottomRight);

                dc.PushTransform(new ScaleTransform(scale, scale, midBounds.X, midBounds.Y));
                DrawText(dc, formattext, viewboxBounds, VerticalAlignment.Center);
                dc.Pop();

                // The legend's bottom sits on the bottom edge of the bounds.
                dc.DrawText(legendText, new Point(bounds.Left, bounds.Bottom - legendText.Height));
            }
        }

        protected FixtureHandleViewModel FixtureInfo
        {
            // Null when Info is not a FixtureHandleViewModel.
            get { return Info as FixtureHandleViewModel; }
        }
    }
}
