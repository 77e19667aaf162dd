/*
 * Converts a ScreenLayoutRow into a WPF grid row. Absolute becomes a fixed height, Percent becomes
 * a star weight of Size divided by 100, and AutoSize sizes the row to its content.
 */
using layout = Weltezo.Screens.Layout;
using WPF = System.Windows;
using WpfControls = System.Windows.Controls;

namespace Weltezo.Screens.Layout.Wpf
{
  public class RowStyleWrapper : WpfControls.RowDefinition
  {
    /// <summary>
    /// Constructor for RowStyleWrapper
    /// </summary>
    /// <param name="rowStyle"></param>
    public RowStyleWrapper(ScreenLayoutRow rowStyle) : base()
    {
      switch (rowStyle.SizeMode)
      {
        case SizeType.Absolute:
          this.Height = new WPF.GridLength(rowStyle.Size);
          break;
        case SizeType.Percent:
          this.Height = new WPF.GridLength(rowStyle.Size / 100, WPF.GridUnitType.Star);
          break;
        case SizeType.AutoSize:
          this.Height = WPF.GridLength.Auto;
          break;
        // Any other size mode keeps the default RowDefinition height, which is one star.
        default:
        break;
      }
    }
  }
}
