/*
 * Top-level view model for one timeline. It holds the track view models and converts timeline and
 * timer times from minutes to pixels using a static scale shared by every instance. It also pushes
 * selection, wheel view and trigger-creation state down to the tracks and their trigger groups.
 * Setting TimelineInfo subscribes to its TimerUpdated event and derives TimerHandle. TimerHandle
 * registers this object as an info client and supplies the timer state behind Playing, CurrentTime
 * and LivePosition. Fill copies timeline values and then syncs tracks, and SetScale repeats both
 * at a new scale. Timer events raised on other threads are moved onto the dispatcher captured in
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

using TitanEventArgs = Weltezo.Titan.Controllers.Handles.EventArgs<bool>;

namespace Weltezo.Screens.Touch.Controls
{
    public class TimelineViewModel : ViewModelBase
    {
        private IconController iconController;

        public ObservableCollection<TimelineTrackViewModel> Tracks
        {
            get => tracks;
            set
            {
                if (tracks != value)
                {
                    tracks = value;
                    OnPropertyChanged(nameof(Tracks));
                }
            }
        }

        private ObservableCollection<TimelineTrackViewModel> tracks = new ObservableCollection<TimelineTrackViewModel>();

        /// <summary>
        /// Keyed by track TitanId. It is cleared and rebuilt on every SyncTracks call.
        /// </summary>
        public Dictionary<int, TimelineTrackViewModel> TrackModelLookup = new Dictionary<int, TimelineTrackViewModel>();
        /// <summary>
        /// Ids of the selected tracks. SyncTracks uses them to restore each model's Selected flag
        /// after a sync.
        /// </summary>
        public HashSet<int> SelectedTracks = new HashSet<int>();

        /// <summary>
        /// This setter raises no notification. The controller reaches the tracks on the next
        /// SyncTracks call.
        /// </summary>
        public IconController IconController
        {
            get => iconController;
            set
            {
                if (iconController != value)
                {
                    iconController = value;
                }
            }
        }

        private readonly Dispatcher Dispatcher;

        /// <summary>
        /// 1440 minutes is 24 × 60. At a scale of 500 this gives a MaxDuration of 720000 pixels.
        /// </summary>
        public const int MaximumMinutes = 1440;

        /// <summary>
        /// This field is static, so it is shared by every TimelineViewModel and read by
        /// TimelineTriggerGroupViewModel. Changing Scale on one instance changes the pixel
        /// positions computed by all of them.
        /// </summary>
        private static double scale = 500;
        public static double MinuteToPixelScale => scale;

        private bool multiSelectMode = false;
        public bool MultiSelectMode
        {
            get { return multiSelectMode; }
            set
            {
                if (multiSelectMode != value)
                {
                    multiSelectMode = value;
                    OnPropertyChanged(nameof(MultiSelectMode));
                }
            }
        }

        /// <summary>
        /// Set from TimelineInfo.TitanId in FillTimelineProperties.
        /// </summary>
        public int Id;

        public string Legend
        {
            get => legend;
            set
            {
                if (legend != value)
                {
                    legend = value;
                    OnPropertyChanged(nameof(Legend));
                }
            }
        }

        private string legend = string.Empty;

        private bool inTriggerCreationMenu;
        /// <summary>
        /// Raises no notification of its own. It pushes the value to the tracks present now, and
        /// SyncTracks copies it to the tracks it fills later.
        /// </summary>
        public bool InTriggerCreationMenu
        {
            get => inTriggerCreationMenu;
            set
            {
                if (inTriggerCreationMenu != value)
                {
                    inTriggerCreationMenu = value;
                    foreach (var track in this.Tracks)
                    {
                        track.InTriggerCreationMenu = value;
                    }
                }
            }
        }

        public double StartOffset
        {
            get => startOffset;
            set
            {
                if (startOffset != value)
                {
                    startOffset = value;
                    OnPropertyChanged(nameof(StartOffset));
                }
            }
        }

        private double startOffset;

        public double Duration
        {
            get => duration;
            set
            {
                if (duration != value)
                {
                    duration = value;
                    OnPropertyChanged(nameof(Duration));
                }
            }

        }
        private double duration;

        public double MaxDuration
        {
            get => maxDuration;
            set
            {
                if (maxDuration != value)
                {
                    maxDuration = value;
                    OnPropertyChanged(nameof(MaxDuration));
                }
            }
        }

        private double maxDuration;

        public double CursorPosition
        {
            get => cursorPosition;
            set
            {
                if (cursorPosition != value)
                {
                    cursorPosition = value;
                    OnPropertyChanged(nameof(CursorPosition));
                }
            }
        }

        private double cursorPosition;


        public bool Playing
        {
            get => playing;
            set
            {
                if (playing != value)
                {
                    playing = value;
                    OnPropertyChanged(nameof(Playing));
                }
            }
        }
        private bool playing = false;

        public string CurrentTime
        {
            get { return currentTime; }
            set
            {
                if (value != currentTime)
                {
                    currentTime = value;
                    OnPropertyChanged(nameof(CurrentTime));
                }
            }
        }
        private string currentTime = string.Empty;

        public double LivePosition
        {
            get => livePosition;
            set
            {
                if (livePosition != value)
                {
                    livePosition = value;
                    OnPropertyChanged(nameof(LivePosition));
                }
            }
        }

        private double livePosition;

        /// <summary>
        /// This is a plain field. SetWheelView changes it and propagates the new value.
        /// </summary>
        public TimelineWheelViews WheelView;

        public bool TimecodeControlAllowed
        {
            get => timecodeControlAllowed;
            set
            {
                if (timecodeControlAllowed != value)
                {
                    timecodeControlAllowed = value;
                    OnPropertyChanged(nameof(TimecodeControlAllowed));
                }
            }
        }
        private bool timecodeControlAllowed = true;

        public bool AddPaneVisible
        {
            get => addPaneVisible;
            set
            {
                if (addPaneVisible != value)
                {
                    addPaneVisible = value;
                    OnPropertyChanged(nameof(AddPaneVisible));
                }
            }
        }
        private bool addPaneVisible = false;

        public TimelineSelectedItem MouseDown
        {
            get => mouseDown;
            set
            {
                if (value != mouseDown)
                {
                    mouseDown = value;
                    OnPropertyChanged(nameof(MouseDown));
                }
            }
        }
        private TimelineSelectedItem mouseDown;

        /// <summary>
        /// Writes the shared static scale, so the change is seen by all instances.
        /// </summary>
        public double Scale
        {
            get => scale;
            set
            {
                if (scale != value)
                {
                    scale = value;
                    OnPropertyChanged(nameof(Scale));
                }
            }
        }

        /// <summary>
        /// Swapping the info moves the TimerUpdated subscription to the new object and re-derives
        /// TimerHandle from its Timer, or sets it to null.
        /// </summary>
        public TimelineStateInfo TimelineInfo
        {
            get => timelineInfo;
            set
            {
                if (timelineInfo != value)
                {
                    if (timelineInfo != null)
                    {
                        timelineInfo.TimerUpdated -= TimelineStateInfo_TimerUpdated;
                    }
                    timelineInfo = value;
                    if (timelineInfo != null)
                    {
                        timelineInfo.TimerUpdated += TimelineStateInfo_TimerUpdated;
                        TimerHandle = timelineInfo.Timer;
                    }
                    else
                    {
                        TimerHandle = null;
                    }
                }
            }
        }
        private TimelineStateInfo timelineInfo;


        /// <summary>
        /// Must be constructed on the UI thread, because timer events are marshalled to that
        /// thread's dispatcher.
        /// </summary>
        public TimelineViewModel()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        protected override void OnDispose()
        {
            // Clearing the info first unsubscribes from the timer events and deregisters from the
            // timer before the tracks are disposed.
            TimelineInfo = null;
            TimerHandle = null;

            Tracks.DisposeAndClear();

            base.OnDispose();
        }



        /// <summary>
        /// Timeline values are filled before the tracks are synced.
        /// </summary>
        public void Fill()
        {
            FillTimelineProperties();
            SyncTracks();
        }

        public void FillTimelineProperties()
        {
            if (TimelineInfo != null)
            {
                Id = TimelineInfo.TitanId;

                Legend = TimelineInfo.Legend;
                // Example: a start of 6:00 is 360 minutes, giving 180000 pixels at a scale of 500.
                // An end of 8:00 gives a duration of 120 × 500 = 60000 pixels.
                StartOffset = TimelineInfo.StartTime.TotalMinutes * MinuteToPixelScale;
                Duration = (TimelineInfo.EndTime.TotalMinutes - TimelineInfo.StartTime.TotalMinutes) * MinuteToPixelScale;
                MaxDuration = MaximumMinutes * MinuteToPixelScale;
                // While the cursor item is held down, the timeline's cursor time does not
                // overwrite the position being dragged.
                if (MouseDown != TimelineSelectedItem.Cursor)
                {
                    CursorPosition = TimelineInfo.CursorPosition.TotalMinutes * MinuteToPixelScale;
                }
            }
        }

        /// <summary>
        /// The lookup is emptied first and refilled inside the callback. topTrack is true only for
        /// the first invocation of the callback.
        /// </summary>
        public void SyncTracks()
        {
            TrackModelLookup.Clear();
            // With no info, or with no tracks, the existing models are disposed and removed.
            if (TimelineInfo != null && TimelineInfo.TracksInfo.Any())
            {
                bool topTrack = true;
                Tracks.SyncModels(TimelineInfo.TracksInfo.Values, (info, model) =>
                {
                    model.TimelineInfo = TimelineInfo;
                    model.IconController = IconController;
                    model.WheelView = WheelView;
                    model.InTriggerCreationMenu = InTriggerCreationMenu;
                    // Highlight is reset on every sync, while Selected is restored from
                    // SelectedTracks.
                    model.Highlighted = false;
                    model.Selected = SelectedTracks.Contains(info.TitanId);
                    model.Fill(info, topTrack);
                    TrackModelLookup[info.TitanId] = model;
                    topTrack = false;
                });
            }
            else
            {
                Tracks.DisposeAndClear();
            }
        }

        /// <summary>
        /// Empties the triggers, rows, playbacks and tracks collections without disposing the
        /// models. SyncTracks and OnDispose use DisposeAndClear instead.
        /// </summary>
        public void ClearAllTrackAndTriggerModels()
        {
            foreach (var track in Tracks)
            {
                track.Triggers.Clear();
                foreach (var row in track.Rows)
                {
                    row.Triggers.Clear();
                    row.Playbacks.Clear();
                }
                track.Rows.Clear();
            }
            Tracks.Clear();
        }


        /// <summary>
        /// Scale is set first because FillTimelineProperties and OnTimerUpdated both read
        /// MinuteToPixelScale. Passing false leaves track and trigger positions at the old scale
        /// until a later sync.
        /// </summary>
        public void SetScale(double scale, bool syncTracks = true)
        {
            Scale = scale;
            FillTimelineProperties();
            OnTimerUpdated(false);
            if (syncTracks)
            {
                SyncTracks();
            }
        }

        /// <summary>
        /// Does nothing when the view is unchanged. Trigger group models only raise WheelView while
        /// they are selected.
        /// </summary>
        public void SetWheelView(TimelineWheelViews view)
        {
            if (WheelView != view)
            {
                WheelView = view;
                foreach (TimelineTrackViewModel track in Tracks)
                {
                    track.WheelView = view;
                    foreach (TimelineTriggerGroupViewModel trigger in track.TriggerViewModelLookup.Values)
                    {
                        trigger.WheelView = view;
                    }
                }
            }
        }

        /// <summary>
        /// Selection clears both the id set and each track's Selected flag. The two flags work
        /// independently.
        /// </summary>
        public void ClearTrackHighlights(bool seletion, bool highlight)
        {
            if (seletion)
            {
                SelectedTracks.Clear();
            }
            foreach (var track in Tracks)
            {
                if (seletion)
                {
                    track.Selected = false;
                }
                if (highlight)
                {
                    track.Highlighted = false;
                }
            }
        }

        public IEnumerable<TimelineTrackViewModel> GetSelectedTrackModels()
        {
            return Tracks.Where(t => t.Selected);
        }

        /// <summary>
        /// The results are produced lazily, so they reflect selection state at the time of
        /// enumeration, not at the time of the call.
        /// </summary>
        public IEnumerable<TimelineTriggerGroupViewModel> GetSelectedTriggerModels()
        {
            foreach (TimelineTrackViewModel track in Tracks)
            {
                foreach (TimelineTriggerGroupViewModel trigger in track.TriggerViewModelLookup.Values.Where(t => t.IsSelected))
                {
                    yield return trigger;
                }
            }
        }

        public IEnumerable<TimelineTriggerGroupViewModel> GetAllTriggerModels()
        {
            foreach (TimelineTrackViewModel track in Tracks)
            {
                foreach (TimelineTriggerGroupViewModel trigger in track.TriggerViewModelLookup.Values)
                {
                    yield return trigger;
                }
            }
        }

        private TimerHandle timerHandle;

        /// <summary>
        /// Deregisters from the old handle. For a new handle, TimerStateInfo is taken from the
        /// handle's Info before this object registers as a client.
        /// </summary>
        public TimerHandle TimerHandle
        {
            get { return timerHandle; }
            internal set
            {
                if (value != timerHandle)
                {
                    if (timerHandle != null)
                    {
                        timerHandle.DeRegisterInfoClient(this);
                    }
                    timerHandle = value;
                    if (timerHandle != null)
                    {
                        TimerStateInfo = timerHandle.Info;
                        timerHandle.RegisterInfoClient(this);
                    }
                    else
                    {
                        TimerStateInfo = null;
                    }
                }
            }
        }

        private TimerStateInfo timerStateInfo;

        /// <summary>
        /// Assigning a different info refreshes all timer-derived properties through a full update.
        /// </summary>
        private TimerStateInfo TimerStateInfo
        {
            get => timerStateInfo;
            set
            {
                if (value != timerStateInfo)
                {
                    timerStateInfo = value;
                    OnTimerUpdated(false);
                }
            }
        }


        /// <summary>
        /// e.Data is passed through as the fromTimerPollUpdate flag.
        /// </summary>
        private void TimelineStateInfo_TimerUpdated(object sender, TitanEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                OnTimerUpdated(e.Data);
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    OnTimerUpdated(e.Data);
                }));
            }
        }

        /// <summary>
        /// A poll update refreshes only the timecode text and LivePosition. A full update also
        /// refreshes Playing and TimecodeControlAllowed. With no timer info, CurrentTime shows
        /// TimecodeTime.Zero and LivePosition keeps its last value.
        /// </summary>
        private void OnTimerUpdated(bool fromTimerPollUpdate)
        {
            TimecodeTime timecodeTime = TimecodeTime.Zero;
            if (TimerStateInfo != null && TimerStateInfo.Info != null)
            {
                if (!fromTimerPollUpdate)
                {
                    Playing = TimerStateInfo.Info.IsRunning;
                    TimecodeControlAllowed = TimerStateInfo.Info.IsControlAllowed;
                }
                timecodeTime = TimerStateInfo.Info.TimecodeTime;
                LivePosition = TimerStateInfo.Info.CurrentTime.TotalMinutes * MinuteToPixelScale;
            }

            CurrentTime = timecodeTime.ToString();

        }
    }
}
