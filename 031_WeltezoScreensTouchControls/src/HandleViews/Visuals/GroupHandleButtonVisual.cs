/*
 * A content handle button that uses group-specific static brushes for both its normal and selected
 * backgrounds. Both brushes are assigned outside this class.
 */
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
    internal class GroupHandleButtonVisual : ContentHandleButtonVisual
    {

        public static Brush GroupHandleBackgroundBrush;
        public static Brush SelectedGroupHandleBackgroundBrush;
        protected override Brush BackgroundBrush
        {
            get
            {
                return GroupHandleBackgroundBrush;
            }
        }

        /// <summary>
        /// While selected, SelectedGroupHandleBackgroundBrush is used in place of the base selected
        /// brush.
        /// </summary>
        protected override Brush SelectedBrush
        {
            get
            {
                return SelectedGroupHandleBackgroundBrush;
            }
        }
    }
}
