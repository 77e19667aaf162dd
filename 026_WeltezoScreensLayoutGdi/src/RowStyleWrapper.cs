using System.Windows.Forms;

namespace Weltezo.Screens.Layout.Gdi
{
    /// <summary>
    /// This class wraps the ScreenLayoutRow to allow it to be used as a
    /// standard WinForms RowStyle for a TableLayoutPanel
    /// </summary>
    public class RowStyleWrapper : RowStyle
    {
        /// <summary>
        /// Constructor for the RowStyleWrapper
        /// </summary>
        /// <param name="rowStyle">The ScreenLayoutRow we are wrapping</param>
        public RowStyleWrapper(ScreenLayoutRow rowStyle)
            : base(ColumnStyleWrapper.ToWinForms(rowStyle.SizeMode), rowStyle.Size)
        {
        }
    }
}
