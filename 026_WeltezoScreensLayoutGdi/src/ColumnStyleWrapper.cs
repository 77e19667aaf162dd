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
            : base(ToWinForms(rowStyle.SizeMode), rowStyle.Size)
        {
        }

        /// <summary>
        /// A row or column with no size (Default) keeps its Size of 100 as a percentage, so such
        /// rows and columns share the space evenly.
        /// </summary>
        internal static System.Windows.Forms.SizeType ToWinForms(Layout.SizeType sizeMode)
        {
            switch (sizeMode)
            {
                case Layout.SizeType.Absolute:
                    return System.Windows.Forms.SizeType.Absolute;
                case Layout.SizeType.AutoSize:
                    return System.Windows.Forms.SizeType.AutoSize;
                default:
                    return System.Windows.Forms.SizeType.Percent;
            }
        }
    }
}
