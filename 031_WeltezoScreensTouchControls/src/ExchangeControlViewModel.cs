/*
 * Holds one control's id, name, mapped and selected flags for binding, and turns its list of DMX
 * offsets into a comma-separated Channels string. Setting DmxOffset rebuilds Channels, and only
 * Channels raises the change notification.
 */
namespace Weltezo.Screens.Touch.Controls {
  using Weltezo.Acw.Titan;
  using Weltezo.General.WpfControlLibrary;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;

  public class ExchangeControlViewModel : ViewModelBase {
    private int id;
    private List<int> dmxOffset;
    private string controlName = string.Empty;
    private string channels;
    private bool unmapped;
    private bool selected;


    public ExchangeControlViewModel() {
    }
    
    public int Id {
      get { return id; }
      set {
        // Id raises no change notification, so a bound view does not refresh if it changes after
        // binding.
        id = value;
      }
    }

    public List<int> DmxOffset {
      get { return dmxOffset; }
      set {
        // Only assigning a different list rebuilds Channels. Editing the items of the same list
        // leaves Channels as it was.
        if (dmxOffset != value) {
          dmxOffset = value;
          if (dmxOffset == null) {
            Channels = string.Empty;
          }
          else {
            // Zero offsets are skipped. For example, [1, 0, 5] gives "1, 5" and an all-zero list
            // gives an empty string.
            Channels = string.Join(", ", dmxOffset.Where(i => i != 0));
          }
        }
      }
    }

    public string Channels {
      get { return channels; }
      set {
        if (channels != value) {
          channels = value;
          OnPropertyChanged(nameof(Channels));
        }
      }
    }

    public string ControlName {
      get { return controlName; }
      set {
        if (controlName != value) {
          controlName = value;
          OnPropertyChanged(nameof(ControlName));
        }
      }
    }

    public bool Unmapped {
      get { return unmapped; }
      set {
        if (unmapped != value) {
          unmapped = value;
          OnPropertyChanged(nameof(Unmapped));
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
