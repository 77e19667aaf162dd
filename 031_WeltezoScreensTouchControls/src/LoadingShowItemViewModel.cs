namespace Weltezo.Screens.Touch.Controls {
  using Weltezo.General.Utilities;
  using Weltezo.General.WpfControlLibrary;
  using Weltezo.Acw.Titan.Show;


  public class LoadingShowItemViewModel : ViewModelBase {
    private float percentageComplete;
    private LoadShowProgressTypeState sectionStatus = LoadShowProgressTypeState.NotStarted;


    public LoadingShowItemViewModel(AcwLoadShowProgressType type) {
      LoadShowType = type;
      Reset();
    }


    public AcwLoadShowProgressType LoadShowType {
      get;
      private set;
    }


    /// <summary>
    /// The value is stored as a fraction from 0 to 1 but read back as a percentage, so setting 0.25
    /// reads back as 25. Values below 0 store 0 and values from 1 up store 1.
    /// </summary>
    public float PercentageComplete {
      get { return percentageComplete * 100.0f; }
      set {
        if (value < 0.0f) {
          percentageComplete = 0.0f;
        }
        else if (value >= 1.0f) {
          percentageComplete = 1.0f;
          // Reaching 1 marks the section Finished, unless it has already ended as Finished or
          // FinishedWithWarning. Those two states are kept.
          if (SectionStatus != LoadShowProgressTypeState.Finished && SectionStatus != LoadShowProgressTypeState.FinishedWithWarning) {
            SectionStatus = LoadShowProgressTypeState.Finished;
          }
        }
        else {
          percentageComplete = value;
        }
        OnPropertyChanged(nameof(PercentageComplete));
      }
    }


    public LoadShowProgressTypeState SectionStatus {
      get { return sectionStatus; }
      set { 
        if (sectionStatus != value) {
          sectionStatus = value;
          OnPropertyChanged(nameof(SectionStatus));
        } 
      }
    }


    public override string DisplayName {
      get { return LoadShowType.GetDescription(); }
    }

    
    /// <summary>
    /// Resetting the percentage cannot change the status, because 0 never reaches the Finished
    /// branch. The explicit NotStarted is what clears a finished section.
    /// </summary>
    public void Reset() {
      PercentageComplete = 0.0f;
      SectionStatus = LoadShowProgressTypeState.NotStarted;
    }
  }
}
