/*
 * Base view model for playback handles. It turns PlaybackStateInfo into bindable fader levels,
 * delay and fade texts, and timecode data. OnInfoUpdated runs three virtual fill steps (live info,
 * state, playback info) that subclasses extend. Info events keep the levels current between full
 * updates. Setting TimecodeId moves a live-time listener from one TimecodeEditor to another,
 * identified by a per-instance id drawn from a static counter, and OnDispose removes it. Property
 * setters raise PropertyChanged only on a real change.
 */
namespace Weltezo.Screens.Touch.ViewModels
{
    using System;
    using Weltezo.Acw.Titan;
    using Weltezo.Titan.Controllers;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Timecode;

    /// <summary>
    /// Playback Handle View Model.
    /// </summary>
    public class PlaybackHandleViewModel : HandleViewModel
    {
        /// <summary>
        /// The controller for timecode.
        /// </summary>
        public TimecodeController TimecodeController;

        /// <summary>
        /// Enables subscribing to the live time of the playback's timecode clock.
        /// </summary>
        public bool SubscribeLiveTimecode;

        /// <summary>
        /// Changing it through TimecodeId also re-targets the live-time listener.
        /// </summary>
        private AcwTimecodeClock timecodeId;
        private string timecodeLiveTime;
        /// <summary>
        /// Counter shared by every instance. It is incremented atomically, so concurrent instances
        /// get distinct indices.
        /// </summary>
        private static long GlobalListenerIndex;
        /// <summary>
        /// Null until ListenerId is first read. It then keeps this instance's index for its whole
        /// lifetime.
        /// </summary>
        private long? MyListenerIndex;
        private string listenerIdCached;
        /// <summary>
        /// The editor currently listened to, or null when none is attached.
        /// </summary>
        private TimecodeEditor attachedTimecodeEditor;
        private AcwRecordMask attributeMask;
        private string delayInDisplay = string.Empty;
        private string delayOutDisplay = string.Empty;
        private string fadeInDisplay = string.Empty;
        /// <summary>
        /// Protected so subclasses can write the field directly, which skips the setter's change
        /// notification.
        /// </summary>
        protected string fadeOutDisplay = string.Empty;
        private float liveLevel;
        private float aBLevel;
        private bool startupPlayback;

        /// <summary>
        /// Read by FormatTime: false gives the first ToString argument true, true gives false.
        /// </summary>
        protected bool timeCodeDisplayMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackHandleViewModel"/> class.
        /// </summary>
        public PlaybackHandleViewModel()
        {
        }

        /// <summary>
        /// Gets the Playback State Info.
        /// </summary>
        public PlaybackStateInfo Info => base.Info as PlaybackStateInfo;

        /// <summary>
        /// Gets the Handle.
        /// </summary>
        public new PlaybackHandle Handle => base.Handle as PlaybackHandle;

        /// <summary>
        /// Add event handlers to read updates from info.
        /// </summary>
        protected override void AddInfoEventHandlers()
        {
            base.AddInfoEventHandlers();
            // The same two handlers are removed in RemoveInfoEventHandlers, which keeps
            // subscriptions balanced.
            this.Info.LivePlaybackInfoUpdated += this.Info_LivePlaybackInfoUpdated;
            this.Info.PlaybackLevelChanged += this.Info_PlaybackLevelChanged;
        }

        /// <summary>
        /// Remove event handlers to read updates from info.
        /// </summary>
        protected override void RemoveInfoEventHandlers()
        {
            base.RemoveInfoEventHandlers();
            this.Info.LivePlaybackInfoUpdated -= this.Info_LivePlaybackInfoUpdated;
            this.Info.PlaybackLevelChanged -= this.Info_PlaybackLevelChanged;
        }

        private void Info_LivePlaybackInfoUpdated(object sender, EventArgs<bool> e)
        {
            this.FillLivePlaybackInfo();
        }

        private void Info_PlaybackLevelChanged(object sender, PlaybackFaderLevelChangedEventArgs args)
        {
            // Only plain level changes are handled here. Other fader modes arrive through full
            // updates and GetFaderLevel.
            if (args.ChangeType != HandleFaderMode.Level)
            {
                return;
            }

            switch (args.Stream)
            {
                case AcwOutputStream.Live:
                    this.LiveLevel = args.Level;
                    break;
                case AcwOutputStream.AB:
                    // The AB level is shown only while the handle's StreamStateChange is AB;
                    // otherwise it is forced to 0.
                    this.ABLevel = this.Handle.StreamStateChange == AcwOutputStream.AB ? args.Level : 0;
                    break;
            }
        }

        /// <summary>
        /// Updates local properties when information has changed.
        /// </summary>
        protected override void OnInfoUpdated()
        {
            // Info is null when the base info is not a PlaybackStateInfo. In that case only the
            // base update runs.
            if (this.Info != null)
            {
                // Order: live info, then state, then playback. FillPlaybackInfo sets TimecodeId,
                // which can attach a timecode editor.
                this.FillLivePlaybackInfo();
                this.FillStateInfo();
                this.FillPlaybackInfo();
            }

            base.OnInfoUpdated();
        }

        protected virtual void FillStateInfo()
        {
            this.FillFadeTimes();
        }

        protected virtual void FillPlaybackInfo()
        {
            var playbackInfo = this.Info.PlaybackInfo;
            if (playbackInfo != null)
            {
                this.Lowlighted = playbackInfo.Blind;
                this.StartupPlayback = playbackInfo.StartupPlayback;

                // The raw id is cast straight to the enum. Zero means no clock, and
                // GetTimecodeEditor rejects it.
                this.TimecodeId = (AcwTimecodeClock)playbackInfo.TimecodeId;

                // The star marks a playback that belongs to at least one exclusive group.
                if (playbackInfo.ExclusivePlaybackGroups.Count > 0)
                {
                    this.SecondaryNumberText = "★";
                }
                else
                {
                    this.SecondaryNumberText = string.Empty;
                }
            }
        }

        /// <summary>
        /// The base version always reads false and ignores writes; subclasses override it to supply
        /// a real value.
        /// </summary>
        public virtual bool TimecodeEnabled
        {
            get => false;
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the timecode clock.
        /// </summary>
        public AcwTimecodeClock TimecodeId
        {
            get => this.timecodeId;
            set
            {
                if (this.timecodeId != value)
                {
                    this.timecodeId = value;
                    this.OnPropertyChanged(nameof(this.TimecodeId));
                    // Runs after the change notification, so TimecodeLiveTime updates follow the
                    // TimecodeId notice.
                    this.UpdateLiveTimecode(this.timecodeId);
                }
            }
        }

        public string TimecodeLiveTime
        {
            get => this.timecodeLiveTime;
            set
            {
                if (this.timecodeLiveTime != value)
                {
                    this.timecodeLiveTime = value;
                    this.OnPropertyChanged(nameof(this.TimecodeLiveTime));
                }
            }
        }

        /// <summary>
        /// Built lazily and cached, so add and remove calls use the same id. It is the prefix plus
        /// the index in hex, for example index 26 gives "handleViewModel:1a".
        /// </summary>
        private string ListenerId
        {
            get
            {
                if (this.listenerIdCached != null)
                {
                    return this.listenerIdCached;
                }

                if (!this.MyListenerIndex.HasValue)
                {
                    this.MyListenerIndex = System.Threading.Interlocked.Increment(ref GlobalListenerIndex);
                }

                // The counter starts at 0 and the first increment gives 1, so a returned 0 can
                // only mean the long counter has wrapped around completely.
                if (this.MyListenerIndex == 0)
                {
                    throw new OverflowException("Ran out of timecode listener indices");
                }

                return this.listenerIdCached = $"handleViewModel:{this.MyListenerIndex.Value:x}";
            }
        }

        protected void UpdateLiveTimecode(AcwTimecodeClock newClockId)
        {
            // The new editor is looked up before the old one is detached. If both are the same
            // editor, it is detached and then attached again.
            TimecodeEditor newTimecodeEditor = this.GetTimecodeEditor(newClockId);

            if (this.attachedTimecodeEditor != null)
            {
                this.UnregisterAttachedLiveTimeListener();
            }

            if (newTimecodeEditor != null)
            {
                this.attachedTimecodeEditor = newTimecodeEditor;
                newTimecodeEditor.AddLiveTimeListener(this.ListenerId);
                newTimecodeEditor.LiveTimeProperty.ValueChanged += this.TimecodeEditorLiveTime_ValueChanged;
                // Seeds the current live time at once, instead of leaving it empty until the
                // editor's next change.
                this.TimecodeLiveTime = newTimecodeEditor.LiveTime;
            }
            else
            {
                // With no editor (no controller, subscription off, or clock zero), the live time
                // is blanked.
                this.TimecodeLiveTime = string.Empty;
            }
        }

        protected override void OnDispose()
        {
            // Detaching here stops the editor from calling back into a disposed view model.
            this.UnregisterAttachedLiveTimeListener();
            base.OnDispose();
        }

        private void UnregisterAttachedLiveTimeListener()
        {
            if (this.attachedTimecodeEditor == null)
            {
                return;
            }

            // Removal uses the cached id, which matches the one passed to AddLiveTimeListener.
            this.attachedTimecodeEditor.RemoveLiveTimeListener(this.ListenerId);
            this.attachedTimecodeEditor.LiveTimeProperty.ValueChanged -= this.TimecodeEditorLiveTime_ValueChanged;
            this.attachedTimecodeEditor = null;
        }

        private void TimecodeEditorLiveTime_ValueChanged(object sender, EventArgs e)
        {
            this.TimecodeLiveTime = this.attachedTimecodeEditor.LiveTime;
        }

        protected TimecodeEditor GetTimecodeEditor(AcwTimecodeClock clockId)
        {
            // All three conditions must hold. Otherwise null is returned and UpdateLiveTimecode
            // attaches nothing.
            if (this.TimecodeController != null && this.SubscribeLiveTimecode && clockId > 0)
            {
                return this.TimecodeController.GetEditor(clockId);
            }

            return null;
        }

        // For derived classes to use
        protected virtual void FillLivePlaybackInfo()
        {
            // LivePlaybackInfos is indexed by the stream enum cast to int. A null entry gives a
            // level of 0.
            this.LiveLevel = this.Info.LivePlaybackInfos[(int)AcwOutputStream.Live]?.Level ?? 0;

            // A null Handle makes this comparison false, so ABLevel becomes 0.
            if (this.Handle?.StreamStateChange == AcwOutputStream.AB)
            {
                this.ABLevel = this.Info.LivePlaybackInfos[(int)AcwOutputStream.AB]?.Level ?? 0;
            }
            else
            {
                this.ABLevel = 0;
            }

            // Stream flags are refreshed only when a PlaybackHandle is present.
            if (this.Handle != null)
            {
                this.RefreshStreamFlags();
            }
        }

        protected override StreamValueMultiplexer<float> GetFaderLevel(HandleFaderMode mode)
        {
            if (mode == HandleFaderMode.Level)
            {
                // In Level mode the fader carries both streams, Live and AB, with their current
                // levels.
                return new StreamValueMultiplexer<float>((AcwOutputStream.Live, this.LiveLevel), (AcwOutputStream.AB, this.ABLevel));
            }

            return base.GetFaderLevel(mode);
        }

        /// <summary>
        /// Gets or sets the attribute mask.
        /// </summary>
        public AcwRecordMask AttributeMask
        {
            get => this.attributeMask;
            set
            {
                if (this.attributeMask != value)
                {
                    this.attributeMask = value;
                    this.OnPropertyChanged(nameof(this.AttributeMask));
                }
            }
        }

        public virtual bool TimeCodeDisplayMode
        {
            get => this.timeCodeDisplayMode;
            set
            {
                if (this.timeCodeDisplayMode != value)
                {
                    this.timeCodeDisplayMode = value;
                    // Fade texts are rebuilt before the mode change is announced, because
                    // FormatTime reads the new mode value.
                    this.FillFadeTimes();
                    this.OnPropertyChanged(nameof(this.TimeCodeDisplayMode));
                }
            }
        }

        protected virtual void FillFadeTimes()
        {
            // A null TimesDisplayCue makes FormatTime return an empty string for each time.
            this.DelayInDisplay = this.FormatTime(this.TimesDisplayCue?.Delay);
            this.FadeInDisplay = this.FormatTime(this.TimesDisplayCue?.Fade);

            // When delay-out times are not displayed, DelayOutDisplay keeps whatever value it had
            // before.
            if (this.DisplayDelayOutTimes)
            {
                this.DelayOutDisplay = this.FormatTime(this.TimesDisplayCue?.DelayOut);
            }

            this.FadeOutDisplay = this.FormatTime(this.TimesDisplayCue?.FadeOut);
        }

        /// <summary>
        /// By default the cue shown is the Cue of a MemoryStateInfo, or null for any other info
        /// type.
        /// </summary>
        protected virtual PlaybackCueInformation TimesDisplayCue => (this.Info as MemoryStateInfo)?.Cue;

        public string DelayInDisplay
        {
            get => this.delayInDisplay;
            protected set
            {
                if (this.delayInDisplay != value)
                {
                    this.delayInDisplay = value;
                    this.OnPropertyChanged(nameof(this.DelayInDisplay));
                }
            }
        }

        public string DelayOutDisplay
        {
            get => this.delayOutDisplay;
            protected set
            {
                if (this.delayOutDisplay != value)
                {
                    this.delayOutDisplay = value;
                    this.OnPropertyChanged(nameof(this.DelayOutDisplay));
                }
            }
        }

        public string FadeInDisplay
        {
            get => this.fadeInDisplay;
            protected set
            {
                if (this.fadeInDisplay != value)
                {
                    this.fadeInDisplay = value;
                    this.OnPropertyChanged(nameof(this.FadeInDisplay));
                }
            }
        }

        public string FadeOutDisplay
        {
            get => this.fadeOutDisplay;
            protected set
            {
                if (this.fadeOutDisplay != value)
                {
                    this.fadeOutDisplay = value;
                    this.OnPropertyChanged(nameof(this.FadeOutDisplay));
                }
            }
        }

        /// <summary>
        /// Subclasses return false to leave DelayOutDisplay untouched by FillFadeTimes.
        /// </summary>
        protected virtual bool DisplayDelayOutTimes => true;

        protected string FormatTime(PlaybackCueTimePropertyInformation time)
        {
            // A time is blank when it is missing, driven by a negative timecode fade, a FadeIn
            // usage, or set to exactly zero.
            if (time == null)
            {
                return string.Empty;
            }

            if (time.Source.HasFlag(AcwControlSource.Timecode_FadeNegative))
            {
                return string.Empty;
            }

            if (time.Value.TimeType == AcwTimeUsage.FadeIn)
            {
                return string.Empty;
            }

            // The zero check applies only when a value is present.
            if (time.Value.HasValue && time.Value.TimeValue == TimeSpan.Zero)
            {
                return string.Empty;
            }

            // Toggling TimeCodeDisplayMode changes the first ToString argument for every time,
            // which is why its setter calls FillFadeTimes.
            return time.Value.ToString(!this.timeCodeDisplayMode, "s");
        }

        public float LiveLevel
        {
            get => this.liveLevel;
            set
            {
                if (this.liveLevel != value)
                {
                    this.liveLevel = value;
                    this.OnPropertyChanged(nameof(this.LiveLevel));
                }
            }
        }

        /// <summary>
        /// Set to 0 whenever the handle is not in AB stream state.
        /// </summary>
        public float ABLevel
        {
            get => this.aBLevel;
            set
            {
                if (this.aBLevel != value)
                {
                    this.aBLevel = value;
                    this.OnPropertyChanged(nameof(this.ABLevel));
                }
            }
        }

        /// <summary>
        /// Copied from PlaybackInfo.StartupPlayback in FillPlaybackInfo.
        /// </summary>
        public bool StartupPlayback
        {
            get => this.startupPlayback;
            set
            {
                if (this.startupPlayback != value)
                {
                    this.startupPlayback = value;
                    this.OnPropertyChanged(nameof(this.StartupPlayback));
                }
            }
        }
    }
}
