/*
 * Holds the state of one timeline (its Titan id, legend, time range, view settings, cursor and
 * fader options) and of each of its tracks. Tracks live in a NotifyDictionary whose add and remove
 * callbacks hook and unhook each track's Updated event, so any track change is re-raised as
 * TrackUpdated with that track's TitanId. An attached TimerHandle has its Info events forwarded as
 * TimerUpdated, with a flag that tells poll updates apart. Disposing the timeline disposes every
 * track before clearing the dictionary, and disposing a track clears its trigger group list.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Editor.HandleOptions;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using System;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Info
{
    public class TimelineStateInfo : StateInfo, ILevelChangedStateInfo, IDisposable
    {
        public int TitanId { get; set; }
        public string Legend { get; set; }
        public int IconId { get; set; }
        public AcwColour Halo { get; set; }
        public AcwUserNumber UserNumber { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        /// <summary>
        /// Worked out on each read as EndTime minus StartTime, so it is negative when EndTime is
        /// earlier; for example, a start of 10s and an end of 4s give -6s.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return EndTime - StartTime;
            }
        }
        public bool Loop { get; set; }
        public TimeSpan ViewTimeOffset { get; set; }
        public double ViewVerticalOffset { get; set; }
        public TimeSpan ViewWidth { get; set; }
        public TimeSpan SkipLength { get; set; }
        public int SoloTrackId { get; set; }
        public float FaderLevel { get; set; }
        public bool PlayOnFader { get; set; }

        public NotifyDictionary<int, TimelineTrackStateInfo> TracksInfo { get; private set; }

        public bool Preload { get; set; }
        public TimeSpan PreloadFade { get; set; }
        public TimeSpan PreloadDelayOut { get; set; }

        /// <summary>
        /// The stored position of a Timeline's cursor.
        /// Performance: this field should accessed by <see cref="CursorPosition"/> instead of referring to this directly.
        /// </summary>
        private TimeSpan? cursorPosition;

        /// <summary>
        /// The timer associated with this timeline.
        /// </summary>
        private TimerHandle timer;

        /// <summary>
        /// Reads fall back to StartTime while nothing is stored. The setter compares against the
        /// stored nullable value, so setting a value equal to StartTime after a reset still stores
        /// it and raises Updated. Setting the value already stored raises nothing.
        /// </summary>
        public TimeSpan CursorPosition
        {
            get { return cursorPosition ?? StartTime; }
            set
            {
                var temp = value;
                if (cursorPosition != temp)
                {
                    cursorPosition = value;
                    OnUpdated();
                }
            }
        }

        /// <summary>
        /// TracksInfo is created here with its callbacks, so every track added to it later has its
        /// Updated event hooked.
        /// </summary>
        public TimelineStateInfo(int titanId, string legend, AcwUserNumber userNumber, TimeSpan startTime, TimeSpan endTime)
        {
            TitanId = titanId;
            Legend = legend;
            UserNumber = userNumber;
            StartTime = startTime;
            EndTime = endTime;

            TracksInfo = new NotifyDictionary<int, TimelineTrackStateInfo>(TracksInfo_ItemAdded, TracksInfo_ItemRemoved);
        }

        /// <summary>
        /// Sets the position of the cursor to the default (start-time).
        /// </summary>
        public void ResetCursorPosition()
        {
            // Clearing to null rather than copying StartTime keeps the cursor following later
            // changes to StartTime. Updated is raised even when nothing was stored.
            cursorPosition = null;
            OnUpdated();
        }

        public event EventHandler LevelChanged;
        /// <summary>
        /// Raises LevelChanged with empty arguments; nothing in this class calls it on its own.
        /// </summary>
        public void OnLevelChanged()
        {
            if (LevelChanged != null) LevelChanged.Invoke(this, EventArgs.Empty);
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The disposedValue flag makes any call after the first do nothing. Tracks are disposed
        /// before the dictionary is cleared, while they can still be reached through it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach( TimelineTrackStateInfo info in TracksInfo.Values )
                    {
                        info.Dispose();
                    }

                    TracksInfo.Clear();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support

        /// <summary>
        /// Gives 0 when no timer is attached, otherwise the Titan id of the attached timer.
        /// </summary>
        public int TimecodeId
        {
            get
            {
                if (Timer == null) return 0;
                return Timer.TitanId;
            }
        }

        /// <summary>
        /// Moves the Updated and PollUpdated subscriptions from the old timer's Info to the new
        /// one. Assigning the same instance again changes nothing, so handlers are never attached
        /// twice. Any non-null timer must have a non-null Info.
        /// </summary>
        public TimerHandle Timer
        {
            get
            {
                return timer;
            }
            set
            {
                if (timer != value)
                {
                    if (timer != null)
                    {
                        timer.Info.Updated -= Timer_Updated;
                        timer.Info.PollUpdated -= Timer_PollUpdated;
                    }

                    timer = value;

                    if (timer != null)
                    {
                        timer.Info.Updated += Timer_Updated;
                        timer.Info.PollUpdated += Timer_PollUpdated;
                    }
                }
            }
        }

        public event EventHandler<EventArgs<bool>> TimerUpdated;

        /// <summary>
        /// Forwards a normal timer update with the flag set to false.
        /// </summary>
        private void Timer_Updated(object sender, EventArgs e)
        {
            if (TimerUpdated != null)
            {
                TimerUpdated(this, new EventArgs<bool>(false));
            }
        }

        /// <summary>
        /// Forwards a polled timer update with the flag set to true, which separates it from
        /// Timer_Updated.
        /// </summary>
        private void Timer_PollUpdated(object sender, EventArgs e)
        {
            if (TimerUpdated != null)
            {
                TimerUpdated(this, new EventArgs<bool>(true));
            }
        }

        /// <summary>
        /// Called when a Timeline Track is updated.
        /// </summary>
        public event EventHandler<int> TrackUpdated;

        /// <summary>
        /// Called when a Timeline Track is updated.
        /// </summary>
        /// <param name="trackId"></param>
        protected void OnTrackUpdated(int trackId)
        {
            if( TrackUpdated != null ) TrackUpdated( this, trackId );
        }

        /// <summary>
        /// Hooks each added track so its updates reach TracksInfo_ItemUpdated; this expects every
        /// added value to be non-null.
        /// </summary>
        private void TracksInfo_ItemAdded(IDictionary<int, TimelineTrackStateInfo> items)
        {
            foreach (TimelineTrackStateInfo trackInfo in items.Values)
            {
                trackInfo.Updated += TracksInfo_ItemUpdated;
            }
        }

        /// <summary>
        /// Unhooks removed tracks so they no longer raise TrackUpdated on this timeline.
        /// </summary>
        private void TracksInfo_ItemRemoved(IDictionary<int, TimelineTrackStateInfo> items)
        {
            foreach (TimelineTrackStateInfo trackInfo in items.Values)
            {
                trackInfo.Updated -= TracksInfo_ItemUpdated;
            }
        }

        /// <summary>
        /// A sender that is not a TimelineTrackStateInfo is reported as track id 0.
        /// </summary>
        private void TracksInfo_ItemUpdated(object sender, EventArgs e)
        {
            var info = sender as TimelineTrackStateInfo;
            OnTrackUpdated(info?.TitanId ?? 0);
        }
    }

    /// <summary>
    /// State of a single track: the owning timeline's id, its own Titan id, mute and lock flags,
    /// its view mode and its trigger groups.
    /// </summary>
    public class TimelineTrackStateInfo : StateInfo, IDisposable
    {
        public int TimelineId { get; set; }
        public int TitanId { get; set; }
        public bool Muted { get; set; }
        public bool Locked { get; set; }
        public TimelineTrackViewMode ViewMode { get; set; }
        public List<TimelineTriggerGroupHandle> TriggerGroups { get; set; }

        public TimelineTrackStateInfo()
        {
            // Starts as an empty list, so Dispose can clear it straight away unless a caller has
            // replaced it with null.
            TriggerGroups = new List<TimelineTriggerGroupHandle>();
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only empties the list; the trigger group handles it held are not disposed
                    // here.
                    TriggerGroups.Clear();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
