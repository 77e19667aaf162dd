/*
 * Base for handle buttons that show content. It draws the icon, then the user number at the top
 * left, then the centred legend, so later items paint over earlier ones. It also keeps a one-entry
 * cache of a formatted legend that is reused while the text is unchanged and dropped whenever
 * cached text is invalidated.
 */
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
    internal class ContentHandleButtonVisual : HandleButtonVisual
    {
        /// <summary>
        /// Cached legend text, paired with legendCacheText. Null means the next FormatLegendText
        /// call rebuilds it.
        /// </summary>
        private FormattedText lengendFormatText;
        private string legendCacheText;

        protected override void InvalidateCachedText()
        {
            base.InvalidateCachedText();

            // Clearing the cache forces a rebuild even if the legend text is the same, e.g. after
            // a size change.
            lengendFormatText = null;
        }

        protected FormattedText FormatLegendText(string text, Brush brush, Size size)
        {
            // may use cached text if legend has not changed.
            if (lengendFormatText == null || legendCacheText != text)
            {
                lengendFormatText = FormatText(text, brush, size, TextAlignment.Center, FontSize);
                legendCacheText = text;
            }
            else
                lengendFormatText.SetForegroundBrush(brush);

            return lengendFormatText;
        }

        protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
        {
            RenderIcon(dc, bounds);

            RenderUserNumber(foregroundBrush, dc, bounds);

            RenderLegend(foregroundBrush, dc, bounds);
        }

        protected virtual void RenderIcon(DrawingContext dc, Rect bounds)
        {
            if (Info.IconSource != null)
            {
                // Shrinks the icon area by 2 at top and bottom, e.g. height 40 becomes 36.
                bounds = Rect.Inflate(bounds, 0, -2);
                DrawImageUniformFill(dc, Info.IconSource, bounds, HorizontalAlignment.Center);
            }
        }

        protected void RenderLegend(Brush foregroundBrush, DrawingContext dc, Rect bounds)
        {
            // Draws Info.Legend directly through DrawText rather than through FormatLegendText.
            DrawText(dc, Info.Legend, foregroundBrush, bounds, TextAlignment.Center, FontSize, VerticalAlignment.Center);
        }

        protected void RenderUserNumber(Brush foregroundBrush, DrawingContext dc, Rect bounds)
        {
            // Left-aligned at NumberFontSize and drawn from the top-left corner of the bounds.
            var formattext = FormatText(Info.UserNumber.ToString(), foregroundBrush, bounds.Size, TextAlignment.Left,
                NumberFontSize);
            dc.DrawText(formattext, bounds.TopLeft);
        }
    }
}
