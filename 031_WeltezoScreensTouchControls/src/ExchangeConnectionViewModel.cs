/*
 * Pairs one exchange function as the source with one function range as the destination, and raises
 * a change notification only when either property is given a different value.
 */
namespace Weltezo.Screens.Touch.Controls
{
  using System.Windows;
  using Weltezo.General.WpfControlLibrary;

  using Weltezo.Acw.Titan;


  public class ExchangeConnectionViewModel : ViewModelBase
  {
    private ExchangeFunctionViewModel source;
    private ExchangeFunctionRangeViewModel destination;



    public ExchangeFunctionViewModel Source {
      get { return source; }
      set {
        if (source != value) {
          source = value;
          OnPropertyChanged(nameof(Source));
        }
      }
    }

    public ExchangeFunctionRangeViewModel Destination {
      get { return destination; }
      set {
        if (destination != value) {
          destination = value;
          OnPropertyChanged(nameof(Destination));
        }
      }
    }
  }
}
