using System.Windows.Forms;

namespace Weltezo.Screens.Layout.Gdi
{
    /// <summary>
    /// This class wraps the ScreenLayoutColumn to allow it to be used as a
    /// standard WinForms ColumnStyle for a TableLayoutPanel
    /// </summary>
    public class ColumnStyleWrapper : ColumnStyle
    {
        /// <summary>
        /// Constructor for the ColumnStyleWrapper
        /// </summary>
        /// <param name="rowStyle">The ScreenLayoutColumn we are wrapping</param>
        public ColumnStyleWrapper(ScreenLayoutColumn rowStyle)
            : base(rowStyle.SizeMode, rowStyle.Size)
        {
        }
    }
}
