/*
 * Turns chase state from the handle's info into bindable properties on top of the stepped playback
 * base. Each Fill override reads chase-specific data (speed text, play order, crossfade level,
 * current cue index), then calls the base version so the shared playback fields are still filled.
 * Most setters raise PropertyChanged only when the value really changes. CurrentCueIndex raises
 * none; it pushes the index to an attached ChaseProgressIndicator instead. The indicator is
 * attached from outside through Progress and cleared on dispose.
 */
namespace Weltezo.Screens.Touch.ViewModels
{
    using System;
    using Weltezo.Acw.Titan;
    using Weltezo.Screens.Touch.Controls;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Info;

    /// <summary>
    /// Chase Handle View Model.
    /// </summary>
    public class ChaseHandleViewModel : SteppedPlaybackHandleViewModel
    {
        /// <summary>
        /// Latest XFade value from the live chase info. GetFaderLevel returns it when the fader is
        /// in Crossfade mode.
        /// </summary>
        private float crossFade;
        private int currentCueIndex;
        private AcwChasePlayOrder playOrder = AcwChasePlayOrder.Loop;
        private string speed = string.Empty;
        /// <summary>
        /// Optional indicator. While it is null, cue index changes and stop notices are simply not
        /// passed on.
        /// </summary>
        private ChaseProgressIndicator progress;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChaseHandleViewModel"/> class.
        /// </summary>
        public ChaseHandleViewModel()
        {
        }

        /// <inheritdoc/>
        public override bool HandleStepTotalTimeIsAccurate => false;

        /// <summary>
        /// Updates local properties when information has changed.
        /// </summary>
        protected override void FillStateInfo()
        {
            // When Info is not chase state, Speed is blanked so text from an earlier chase does
            // not stay on screen.
            if (this.Info is ChaseStateInfo info)
            {
                this.Speed = Titan.Controllers.Info.ChaseStateInfo.FormatChaseSpeed(info.Speed, info.SpeedUnits, true);
            }
            else
            {
                this.Speed = string.Empty;
            }

            // The index is taken from Cues and CurrentCue as they stand before base.FillStateInfo
            // runs.
            this.CurrentCueIndex = this.Cues.IndexOf(this.CurrentCue);

            base.FillStateInfo();
        }

        protected override void FillPlaybackInfo()
        {
            if (this.Info is ChaseStateInfo info)
            {
                var chaseInfo = info.ChaseInfo;
                // With no ChaseInfo, PlayOrder keeps its previous value, which starts as Loop.
                if (chaseInfo != null)
                {
                    this.PlayOrder = chaseInfo.PlayOrder;
                }
            }

            base.FillPlaybackInfo();
        }

        protected override void FillLivePlaybackInfo()
        {
            // A null live info skips the stop notice and the crossfade update, but the base method
            // still runs.
            var livePlaybackInfo = this.Info.LivePlaybackInfo;
            if (livePlaybackInfo != null)
            {
                // The progress indicator is told the chase stopped only when the live state is Stopped
                // and an indicator is attached.
                if (livePlaybackInfo.State == LivePlaybackStates.Stopped && this.progress != null)
                {
                    this.progress.Stopped();
                }

                // Precondition: live info here must be a LiveChaseInformation, or the cast throws
                // InvalidCastException.
                this.CrossFade = ((LiveChaseInformation)livePlaybackInfo).XFade;
            }

            base.FillLivePlaybackInfo();
        }

        protected override StreamValueMultiplexer<float> GetFaderLevel(HandleFaderMode mode)
        {
            // In crossfade mode the fader shows the single CrossFade value. Every other mode,
            // including Level with its split between the Live and AB streams, is left to the base
            // class.
            if (mode == HandleFaderMode.Crossfade)
            {
                return new StreamValueMultiplexer<float>(this.CrossFade);
            }

            return base.GetFaderLevel(mode);
        }

        public AcwChasePlayOrder PlayOrder
        {
            get => this.playOrder;
            protected set
            {
                if (this.playOrder != value)
                {
                    this.playOrder = value;
                    this.OnPropertyChanged(nameof(this.PlayOrder));
                }
            }
        }

        /// <summary>
        /// Gets the current Chase speed.
        /// </summary>
        public string Speed
        {
            get => this.speed;
            protected set
            {
                if (this.speed != value)
                {
                    this.speed = value;
                    this.OnPropertyChanged(nameof(this.Speed));
                }
            }
        }

        public float CrossFade
        {
            get => this.crossFade;
            protected set
            {
                if (this.crossFade != value)
                {
                    this.crossFade = value;
                    this.OnPropertyChanged(nameof(this.CrossFade));
                }
            }
        }

        public int CurrentCueIndex
        {
            get => this.currentCueIndex;
            protected set
            {
                // The setter never raises PropertyChanged. Its only effect besides storing the
                // value is forwarding it to the progress indicator.
                if (this.currentCueIndex != value)
                {
                    this.currentCueIndex = value;

                    if (this.progress != null)
                    {
                        this.progress.CurrentCueIndex = this.currentCueIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Setting an indicator does not push the current index to it. It first receives one on the
        /// next index change.
        /// </summary>
        public ChaseProgressIndicator Progress
        {
            get => this.progress;
            set => this.progress = value;
        }

        protected override void OnDispose()
        {
            // The try/finally makes base.OnDispose run even if detaching the indicator throws.
            try
            {
                this.Progress = null;
            }
            finally
            {
                base.OnDispose();
            }
        }
    }
}
