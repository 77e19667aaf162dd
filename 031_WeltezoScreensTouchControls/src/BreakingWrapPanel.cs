using System.Windows.Controls;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// A wrap panel for handle lists whose group headers (IWrappingGroupHeader items that report
    /// IsBreak) stand for line breaks. Such placeholders are not handles: IsBreak tells the
    /// selection code which items to drop.
    /// </summary>
    public class BreakingWrapPanel : WrapPanel
    {
        public static bool IsBreak(object item)
        {
            return item is IWrappingGroupHeader header && header.IsBreak;
        }
    }
}
