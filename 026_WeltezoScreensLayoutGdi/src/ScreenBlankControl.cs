/*
 * An empty screen control whose only setup is the designer's white background, zero margin and
 * zero size.
 */
using System.Windows.Forms;

namespace Weltezo.Screens.Layout.Gdi
{
    public partial class ScreenBlankControl : ScreenControl
    {
        /// <summary>
        /// Same text as the key GdiScreenManager registers this control's factory under.
        /// </summary>
        public const string ControlId = "Blank";
        public ScreenBlankControl()
        {
            InitializeComponent();
        }
    }
}
