/*
 * Holds the display state of one row in an exchange mapping view, filled either from a fixture
 * control function or from a source fixed point. Assigning FunctionInfo copies the function's id,
 * name, range, inversion and control id into bindable properties. ShowSourceFixedPoint instead
 * clears FunctionInfo and builds a multi-line name from the source values. Most setters raise
 * PropertyChanged only when the value really changes. ConnectionPoint, ConnectionOffset, IdColour
 * and MappedTo hold layout and link data that outside code sets.
 */
namespace Weltezo.Screens.Touch.Controls {
  using Weltezo.Acw.Titan;
  using Weltezo.General.WpfControlLibrary;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Windows;
  using System.Windows.Media;


  public class ExchangeFunctionViewModel : ViewModelBase {
    private FixtureControlFunctionInformation info = null;
    private AcwSourceFixedPointMappingInformation fixedPointInfo = null;

    private int id = default(int);
    private string idDisplay = string.Empty;
    private int controlId = default(int);
    private string name = string.Empty;
    /// <summary>
    /// Both bounds stay at -1 until OnInfoUpdated copies a function's MinValue and MaxValue.
    /// </summary>
    private float rangeMin = -1.0f;
    private float rangeMax = -1.0f;
    private bool inverted = default(bool);
    private bool selected = false;
    private bool unmapped = false;
    private bool hasRange = true;
    private string rangeDisplay = string.Empty;
    private bool isHeader = false;
    private bool specificRange = false;
    private Point connectionPoint = default(Point);
    private System.Windows.Media.Color idColour = default(System.Windows.Media.Color);
    private double connectionOffset = 0.5;
    private List<ExchangeFunctionRangeViewModel> mappedTo = new List<ExchangeFunctionRangeViewModel>();
    private bool isSource = true;


    public ExchangeFunctionViewModel() {
      IsSource = true;
    }

    /// <summary>
    /// Assigning null, as ShowSourceFixedPoint does, still runs OnInfoUpdated, which then changes
    /// nothing.
    /// </summary>
    public FixtureControlFunctionInformation FunctionInfo {
      get { return info; }
      set {
        info = value;
        OnInfoUpdated();
      }
    }

    public AcwSourceFixedPointMappingInformation SourceFixedPointInfo {
      get { return fixedPointInfo; }
      // Raises no change notification. Outside code sets it only through ShowSourceFixedPoint.
      protected set {
        if (fixedPointInfo != value) {
          fixedPointInfo = value;
        }
      }
    }

    /// <summary>
    /// Writes one line per source value, starting with the first character of the control name. For
    /// example, a control "Dimmer" with two functions, whose ranged function "Level" has Range 0.5,
    /// gives "D = Level@" followed by 50 in the display format. Every source ControlId must be a
    /// key of controlInfo, every FunctionId must match one of that control's functions, and control
    /// names must not be empty, or this throws.
    /// </summary>
    public void ShowSourceFixedPoint(AcwSourceFixedPointMappingInformation info, Dictionary<int, AcwExchangeControlInformation> controlInfo) {
      FunctionInfo = null;
      SourceFixedPointInfo = info;

      StringBuilder sb = new StringBuilder();

      foreach (var source in info.SourceValues) {
        AcwExchangeControlInformation control = controlInfo[source.ControlId];
        sb.Append(control.Name.First());
        sb.Append(" = ");
        FixtureControlFunctionInformation function = control.Functions.First(f => f.Id == source.FunctionId);
        if (function.HasRange) {
          // The function name and "@" are added only when the control has more than one function.
          if (control.Functions.Count > 1) {
            sb.Append(function.Name);
            sb.Append("@");
          }
          string format = ExchangeFunctionRangeViewModel.GetDisplayFormat(function);
          // Range is scaled by 100, so 0.25 is printed as 25 in the function's display format.
          sb.Append(Titan.Controllers.CFormatString.SPrintfUltraLight(format, source.Range * 100.0f));
        }
        else {
          sb.Append(function.Name);
        }

        sb.Append("\n");
      }

      IsHeader = false;
      HasRange = false;
      // The row shows as unmapped when the fixed point has no destination mappings.
      Unmapped = info.DestinationMappings.Count < 1;
      // Id and ControlId are zeroed so no id from an earlier FunctionInfo stays on the row.
      ControlId = 0;
      Id = 0;
      Name = sb.ToString();
    }


    /// <summary>
    /// Does nothing when FunctionInfo is null, so earlier values stay.
    /// </summary>
    protected void OnInfoUpdated() {

      if (FunctionInfo != null) {
        // A negative function id marks a header row.
        IsHeader = FunctionInfo.Id < 0;
        Id = FunctionInfo.Id;
        HasRange = FunctionInfo.HasRange;
        StringBuilder sb = new StringBuilder();
        // With a condition name, Name spans two lines. For example, condition "Open" and function
        // "Gobo" give "Open:\nGobo".
        if (!string.IsNullOrEmpty(FunctionInfo.ConditionName)) {
          sb.Append(FunctionInfo.ConditionName);
          sb.Append(":\n");
        }
        sb.Append(FunctionInfo.Name);
        Name = sb.ToString();
        RangeMax = FunctionInfo.MaxValue;
        RangeMin = FunctionInfo.MinValue;
        Inverted = FunctionInfo.Invert;
        ControlId = FunctionInfo.ControlId;
      }
    }

    public int Id {
      get { return id; }
      set {
        if (id != value) {
          id = value;
          OnPropertyChanged(nameof(Id));
        }
      }
    }

    public string IdDisplay {
      get { return idDisplay; }
      set {
        if (idDisplay != value) {
          idDisplay = value;
          OnPropertyChanged(nameof(IdDisplay));
        }
      }
    }

    /// <summary>
    /// Unlike most properties here, it raises no change notification.
    /// </summary>
    public int ControlId {
      get { return controlId; }
      set {
        controlId = value;
      }
    }

    public string Name {
      get { return name; }
      set {
        if (name != value) {
          name = value;
          OnPropertyChanged(nameof(Name));
        }
      }
    }

    /// <summary>
    /// Also signals RangeDisplay so its binding re-reads, although rangeDisplay changes only
    /// through its own setter.
    /// </summary>
    public float RangeMin {
      get { return rangeMin; }
      set {
        if (rangeMin != value) {
          rangeMin = value;
          OnPropertyChanged(nameof(RangeMin));
          OnPropertyChanged(nameof(RangeDisplay));
        }
      }
    }

    public float RangeMax {
      get { return rangeMax; }
      set {
        if (rangeMax != value) {
          rangeMax = value;
          OnPropertyChanged(nameof(RangeMax));
          OnPropertyChanged(nameof(RangeDisplay));
        }
      }
    }

    public bool Inverted {
      get { return inverted; }
      set {
        if (inverted != value) {
          inverted = value;
          OnPropertyChanged(nameof(Inverted));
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

    public bool Unmapped {
      get { return unmapped; }
      set {
        if (unmapped != value) {
          unmapped = value;
          OnPropertyChanged(nameof(Unmapped));
        }
      }
    }

    public bool IsHeader {
      get { return isHeader; }
      set {
        if (isHeader != value) {
          isHeader = value;
          OnPropertyChanged(nameof(IsHeader));
        }
      }
    }

    public bool HasRange {
      get { return hasRange; }
      set {
        if (hasRange != value) {
          hasRange = value;
          OnPropertyChanged(nameof(HasRange));
        }
      }
    }

    public bool SpecificRange {
      get { return specificRange; }
      set {
        if (specificRange != value) {
          specificRange = value;
          OnPropertyChanged(nameof(SpecificRange));
        }
      }
    }

    public string RangeDisplay {
      get { return rangeDisplay; }
      set {
        if (rangeDisplay != value) {
          rangeDisplay = value;
          OnPropertyChanged(nameof(RangeDisplay));
        }
      }
    }

    public Point ConnectionPoint {
      get { return connectionPoint; }
      set {
        if (connectionPoint != value) {
          connectionPoint = value;
          OnPropertyChanged(nameof(ConnectionPoint));
        }
      }
    }

    public double ConnectionOffset {
      get { return connectionOffset; }
      set {
        if (connectionOffset != value) {
          connectionOffset = value;
          OnPropertyChanged(nameof(ConnectionOffset));
        }
      }
    }

    public System.Windows.Media.Color IdColour {
      get { return idColour; }
      set {
        if (idColour != value) {
          idColour = value;
          OnPropertyChanged(nameof(IdColour));
        }
      }
    }

    /// <summary>
    /// The setter swaps the list without notifying, so bound views keep the old list.
    /// </summary>
    public List<ExchangeFunctionRangeViewModel> MappedTo {
      get { return mappedTo; }
      set { mappedTo = value;  }
    }

    public bool IsSource {
      get { return isSource; }
      set {
        if (isSource != value) {
          isSource = value;
          OnPropertyChanged(nameof(IsSource));
        }
      }
    }
  }
}
