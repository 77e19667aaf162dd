/*
 * A content handle button that differs only in using the static DefaultHandleBackgroundBrush,
 * assigned outside this class, as its background.
 */
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
    internal class DefaultHandleButtonVisual : ContentHandleButtonVisual
    {
        public static Brush DefaultHandleBackgroundBrush;

        protected override Brush BackgroundBrush
        {
            get
            {
                return DefaultHandleBackgroundBrush;
            }
        }
    }
}
