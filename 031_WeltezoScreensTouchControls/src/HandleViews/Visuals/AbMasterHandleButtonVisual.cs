/*
 * Renders a master handle button whose left 30% shows one status letter scaled to fill that area,
 * and whose remaining width shows the legend. When active, it uses its own static background brush
 * with the default foreground brush.
 */
using System.Windows;
using System.Windows.Media;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
    internal class AbMasterHandleButtonVisual : MasterHandleButtonVisual
    {
        /// <summary>
        /// Static brushes shared by every instance. They are not assigned in this class and stay
        /// null until set from outside.
        /// </summary>
        public static Brush AbMasterActiveBackgroundBrush;
        public static Brush ABLoadedLegendBrush;
        protected override Brush ActiveBrush
        {
            get { return AbMasterActiveBackgroundBrush; }
        }

        protected override Brush ActiveForegroundBrush
        {
            get { return DefaultForegroundBrush; }
        }

        protected override void RenderContents(Brush foregroundBrush, DrawingContext dc, Rect bounds)
        {
            // Splits the bounds horizontally, e.g. width 100 at X 0 gives a motif box 0–30 and a
            // legend box 30–100.
            var motifBounds = new Rect(bounds.X, bounds.Y, bounds.Width * 0.3, bounds.Height);
            var legendBounds = new Rect(motifBounds.Right, bounds.Y, bounds.Width - motifBounds.Width, bounds.Height);

            // Active wins over Disabled: an active handle shows "P" even when disabled. Otherwise
            // a disabled handle shows "X" and any other shows "L".
            var avMediaStatusSymbol = this.Info.Active ? "P" : (this.Info.Handle.Disabled ? "X" : "L");

            FormattedText formatText = FormatText(avMediaStatusSymbol, ABLoadedLegendBrush, 
                                                  motifBounds.Size, 
                                                  TextAlignment.Center, 20);

            // The scale stretches the letter to fit the motif box, and scaling about the box
            // midpoint keeps it centred.
            double scale = CaclulateViewBoxScale(motifBounds.Size, new Size(formatText.Width, formatText.Height));

            var midBounds = motifBounds.Midpoint();

            dc.PushTransform(new ScaleTransform(scale, scale, midBounds.X, midBounds.Y));

            DrawText(dc, formatText, motifBounds, VerticalAlignment.Center);

            // Pops the scale so the legend is drawn at normal size.
            dc.Pop();

            RenderLegend(foregroundBrush, dc, legendBounds);
        }
    }
}
