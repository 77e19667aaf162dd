namespace Weltezo.Screens.Touch.ViewModels
{
    using System.ComponentModel;
    using Weltezo.Acw.Titan;

    /// <summary>
    /// Step View Model.
    /// </summary>
    public class StepViewModel : INotifyPropertyChanged
    {
        private PlaybackCueInformation cueInfo;
        private LivePlayBackCueInformation liveInfo;
        /// <summary>
        /// Fixed at construction. IsCurrentCue never changes for an instance.
        /// </summary>
        private readonly bool currentCue;
        private bool underManualCrossfadeControl;
        private readonly SteppedPlaybackHandleViewModel playback;

        public StepViewModel(SteppedPlaybackHandleViewModel playback, bool currentCue)
        {
            this.currentCue = currentCue;
            this.playback = playback;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the step's memory information.
        /// </summary>
        public PlaybackCueInformation CueInfo
        {
            get => this.cueInfo;
            set
            {
                if (this.cueInfo != value)
                {
                    // Nullness before the change is recorded so that IsNull is raised only when
                    // the step gains or loses its cue, not when one cue replaces another.
                    bool isNull = this.cueInfo == null;
                    this.cueInfo = value;
                    this.OnPropertyChanged(nameof(this.CueInfo));

                    if (isNull != (this.cueInfo == null))
                    {
                        this.OnPropertyChanged(nameof(this.IsNull));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the step's live information.
        /// </summary>
        public LivePlayBackCueInformation LiveInfo
        {
            get => this.liveInfo;
            set
            {
                if (this.liveInfo != value)
                {
                    this.liveInfo = value;
                    this.OnPropertyChanged(nameof(this.LiveInfo));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this point on the chase has a memory assigned.
        /// </summary>
        public bool IsNull => this.cueInfo == null;

        /// <summary>
        /// Gets a value indicating whether this StepViewModel is describing the cue currently being triggered by a chase.
        /// </summary>
        public bool IsCurrentCue => this.currentCue;

        /// <summary>
        /// Gets or sets a value indicating whether this cue is currently involved in a manual crossfade.
        /// </summary>
        public bool UnderManualCrossfadeControl
        {
            get => this.underManualCrossfadeControl;
            set
            {
                if (this.underManualCrossfadeControl != value)
                {
                    this.underManualCrossfadeControl = value;
                    this.OnPropertyChanged(nameof(this.UnderManualCrossfadeControl));
                }
            }
        }

        /// <summary>
        /// Gets the SteppedPlaybackHandleViewModel that this StepViewModel is in.
        /// </summary>
        public SteppedPlaybackHandleViewModel Playback => this.playback;

        protected void OnPropertyChanged(string name)
        {
            // Property names are raised as given, so callers pass nameof of the property.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
