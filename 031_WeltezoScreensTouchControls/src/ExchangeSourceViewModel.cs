namespace Weltezo.Screens.Touch.Controls {
  using System.Windows.Media;
  using Weltezo.General.WpfControlLibrary;

  /// <summary>
  /// A source fixture type in the patch screen's exchange mapping: its name, the colour its
  /// connection lines take, and whether it is the selected source.
  /// </summary>
  public class ExchangeSourceViewModel : ViewModelBase {
    private string name = string.Empty;
    private Color colour;
    private bool selected;

    public string Name {
      get { return name; }
      set {
        if (name != value) {
          name = value;
          OnPropertyChanged(nameof(Name));
        }
      }
    }

    public Color Colour {
      get { return colour; }
      set {
        if (colour != value) {
          colour = value;
          OnPropertyChanged(nameof(Colour));
        }
      }
    }

    public bool Selected {
      get { return selected; }
      set {
        if (selected != value) {
          selected = value;
          OnPropertyChanged(nameof(Selected));
        }
      }
    }
  }
}
