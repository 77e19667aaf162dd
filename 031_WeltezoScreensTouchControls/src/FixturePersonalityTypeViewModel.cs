/*
 * Holds one personality record for binding. Every other property is read through it, so a change
 * of the record is announced for each of them as well.
 */
namespace Weltezo.Screens.Touch.Controls {
  using Weltezo.Acw.Titan;
  using Weltezo.General.WpfControlLibrary;

  /// <summary>
  /// A fixture personality (make, model and mode) in the patch screen's personality list.
  /// </summary>
  public class FixturePersonalityTypeViewModel : ViewModelBase {
    private AcwFixturePersonalityInformation info;

    public AcwFixturePersonalityInformation Info {
      get { return info; }
      set {
        if (info != value) {
          info = value;
          OnPropertyChanged(nameof(Info));
          // These read-only properties raise no notices of their own, so without these lines bound
          // columns would keep showing the old record's values.
          OnPropertyChanged(nameof(Manufacturer));
          OnPropertyChanged(nameof(Model));
          OnPropertyChanged(nameof(Mode));
          OnPropertyChanged(nameof(ChannelCount));
        }
      }
    }

    public string Manufacturer => info?.Manufacturer;

    public string Model => info?.Model;

    public string Mode => info?.Mode;

    public int ChannelCount => info?.ChannelCount ?? 0;
  }
}
