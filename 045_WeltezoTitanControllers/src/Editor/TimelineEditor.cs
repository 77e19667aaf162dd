/*
 * Keeps the editor's menu state for timelines. It tracks a context timeline and a context trigger
 * group, copies their state into menu properties, and sends edits made through those properties
 * back to the TimelineController and TimecodeController. Most property setters write with the
 * Owner credential, and the change handlers ignore changes made by Owner, so a refresh from the
 * model is never sent back as an edit. A list of selected trigger groups, together with its
 * earliest start and latest end, drives three wheels. The wheel view decides what each wheel shows
 * and edits. Absolute values, accelerated increments and deltas all go through the
 * selected-trigger setters, and scrolling helpers move the view offset and raise
 * TimelineScrollUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Personality;
using Weltezo.General.Utilities;
using Weltezo.Acw.Ai;
using Weltezo.Acw;
using Weltezo.General.IconLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Timeline;
using Property = Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Editor
{
	/// <summary>
	/// Window dispaying the Timeline Editor properties and settings
	/// </summary>
	[MenuProvider("Editor.Timelines")]
	public class TimelineEditor : EditorItem
	{
		#region Constructor

		/// <summary>
		/// The controllers are stored before RegisterInterfaces runs. Timelines is assigned through
		/// its property, so the deletion handler is already attached when construction ends.
		/// ContextTimelineOffset starts at zero, and it is reset again on every refresh of the
		/// context timeline properties.
		/// </summary>
		public TimelineEditor(FixtureController fixtures, TimelineController timelines, TimecodeController timecode, SettingsController settings) :
			base(fixtures)
		{
            this.Timelines = timelines;
            Timecode = timecode;
            Settings = settings;
			ContextTimelineOffset = new ObservableTimecodeTime(TimecodeTime.Zero);

			RegisterInterfaces();
		}

		/// <summary>
		/// Register this menu provider with the menu system
		/// </summary>
		public override void RegisterInterfaces()
		{
			Provider.RegisterProperty("Editor.Timelines", this);
			Provider.RegisterProvider(this);
		}

		/// <summary>
		/// Both contexts are cleared only when disposing is true. They are cleared inside the try,
		/// so the base disposal in the finally block still runs if one of those assignments throws.
		/// </summary>
		public override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					ContextTimeline = null;

					ContextTriggerGroup = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private TimelineController timelines;
		/// <summary>
		/// A new controller takes over the TimelineItemDeleted subscription from the old one, so at
		/// most one controller notifies this editor. Assigning the same instance again does
		/// nothing, and assigning null only unsubscribes.
		/// </summary>
		public TimelineController Timelines
		{
			get { return timelines; }
			set
			{
				if (value != timelines)
				{
					if (timelines != null)
					{
						timelines.TimelineItemDeleted -= Timelines_TimelineItemDeleted;
					}

					timelines = value;

					if (timelines != null)
					{
						timelines.TimelineItemDeleted += Timelines_TimelineItemDeleted;
					}
				}
			}
		}

		private void Timelines_TimelineItemDeleted(object sender, TimelineController.TimelineEventArgs e)
		{
			// Only deletions in the context timeline matter. Deleting the timeline clears both
			// contexts; otherwise the context group is dropped when its track is deleted or one of
			// the other checked ids matches its id.
			if (e.TimelineId == ContextTimelineId)
			{
				if (e.IsTimelineEvent)
				{
					ContextTimeline = null;
					ContextTriggerGroup = null;
				}
				else
				{
					if (ContextTriggerGroup != null)
					{
						// For example, if the context group sits on track 4, a track event for
						// track 4 clears the context group. The last test compares TriggerId with
						// the group's id whatever kind of event it is.
						if ((e.IsTrackEvent && e.TrackId == ContextTriggerGroup.Info?.TrackId) ||
							((e.IsTriggerGroupEvent && e.TriggerGroupId == ContextTriggerGroup.TitanId) || e.TriggerId == ContextTriggerGroup.TitanId))
						{
							ContextTriggerGroup = null;
						}
					}
				}
			}
		}

		public TimecodeController Timecode { get; set; }

		public SettingsController Settings { get; set; }

		#endregion Constructor

		#region Context Properties
		/// <summary>
		/// The Menu system context timeline that is used for all menu operations
		/// </summary>
		[MenuProperty("ContextTimeline", false)]
		private readonly MenuProperty<TimelineHandle> contextTimelineProperty = new MenuProperty<TimelineHandle>(null);

		/// <summary>
		/// This setter assigns Value directly, unlike the copied properties below, which use
		/// SetValue with the Owner credential. ContextTimeline_ValueChanged reacts only to changes
		/// whose author is not Owner. SetContextTimeline, SetContextTimelineById, Dispose and Reset
		/// all go through this setter.
		/// </summary>
		public TimelineHandle ContextTimeline
		{
			get { return contextTimelineProperty.Value; }
			set
			{
				contextTimelineProperty.Value = value;
			}
		}

		[MenuAction("SetContextTimeline")]
		public void SetContextTimeline(Handle handle)
		{
			// A handle that is not a TimelineHandle becomes null here, which clears the context
			// timeline.
			this.ContextTimeline = handle as TimelineHandle;
		}

		[MenuAction("SetContextTimelineById")]
		public void SetContextTimelineById(int timelineId)
		{
			// An id of 0 means no timeline, so the context is cleared without asking the
			// controller for a handle.
			if (timelineId != 0)
				ContextTimeline = Timelines.GetTimelineHandle(timelineId);
			else
				ContextTimeline = null;
		}

		[MenuPropertyChanged("ContextTimeline")]
		protected void ContextTimeline_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			// A timeline switch rebinds the state info, which refreshes every ContextTimeline
			// property. It also drops the whole trigger selection, because those groups belong to
			// the previous timeline, and deselects the cursor. The state info becomes null when
			// the timeline is cleared.
			if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				this.ContextTimelineStateInfo = ContextTimeline != null ? ContextTimeline.Info : null;

				ClearTriggerSelection();

				CursorSelected = false;
			}
		}

		/// <summary>
		/// The state info for the context timeline
		/// </summary>
		private TimelineStateInfo contextTimelineStateInfo;
		/// <summary>
		/// The Updated and TrackUpdated subscriptions move from the old state info to the new one,
		/// and the copied properties are refreshed, only when the instance actually changes.
		/// Setting null unhooks both events and resets every context timeline property to its
		/// default.
		/// </summary>
		public TimelineStateInfo ContextTimelineStateInfo
		{
			get { return contextTimelineStateInfo; }
			set
			{
				if (value != contextTimelineStateInfo)
				{
					if (contextTimelineStateInfo != null)
					{
						contextTimelineStateInfo.Updated -= ContextTimelineStateInfo_Updated;

						contextTimelineStateInfo.TrackUpdated -= ContextTimelineStateInfo_TrackUpdated;
					}

					contextTimelineStateInfo = value;

					if (contextTimelineStateInfo != null)
					{
						contextTimelineStateInfo.Updated += ContextTimelineStateInfo_Updated;

						contextTimelineStateInfo.TrackUpdated += ContextTimelineStateInfo_TrackUpdated;
					}

					UpdateContextTimelineProperties();
				}
			}
		}

		/// <summary>
		/// Updates the context timeline properties in response to property changes on the timeline info.
		/// </summary>
		private void ContextTimelineStateInfo_Updated(object sender, EventArgs e)
		{
			UpdateContextTimelineProperties();
		}

		/// <summary>
		/// Only tracks found in the current context timeline's TracksInfo are handled; an unknown
		/// track id, or no state info at all, does nothing.
		/// </summary>
		private void ContextTimelineStateInfo_TrackUpdated(object sender, int trackId)
		{
			TimelineTrackStateInfo track;

			if (ContextTimelineStateInfo != null && ContextTimelineStateInfo.TracksInfo.TryGetValue(trackId, out track))
			{
				if (track.Locked)
				{
					//if in the selected trigger list remove it.

					ClearTrackFromSelection(track.TitanId);
				}
				else
				{
					//if the track is modified while selected force an update.

					if (ContextTriggerGroup != null && ContextTriggerGroup.Info.TrackId == trackId)
					{
						UpdatesContextTriggerGroupProperties();
					}
				}
			}
		}

		/// <summary>
		/// Updates all the context timeline information to reflect the latest state of the context timeline.
		/// </summary>
		private void UpdateContextTimelineProperties()
		{
			// The menu properties take the timeline's values only when both the handle and its
			// Info exist. Otherwise each property is reset to its default with the Owner
			// credential, so the change handlers do not send the defaults back to the timeline.
			if (ContextTimeline != null && ContextTimeline.Info != null)
			{
				ContextTimelineId = ContextTimeline.TitanId;

				ContextTimelineLegend = ContextTimeline.Description;

				// This call must come before any time below is built, because it sets
				// ContextTimelineFrameRate, which every TimecodeTime here uses. If the order were
				// swapped, the times would be built with the previous timeline's frame rate.
				UpdateContextTimelineTimerProperties();

				ContextTimelineStartTime = new ObservableTimecodeTime(new TimecodeTime(ContextTimeline.Info.StartTime, ContextTimelineFrameRate));

				ContextTimelineEndTime = new ObservableTimecodeTime(new TimecodeTime(ContextTimeline.Info.EndTime, ContextTimelineFrameRate));

				ContextTimelineLoop = ContextTimeline.Info.Loop;

				ContextTimelineViewTimeOffset = new ObservableTimecodeTime(new TimecodeTime(ContextTimeline.Info.ViewTimeOffset, ContextTimelineFrameRate));

				ContextTimelineViewWidth = new AcwTimeSpan(ContextTimeline.Info.ViewWidth);

				ContextTimelinePreload = ContextTimeline.Info.Preload;

				ContextTimelinePreloadFadeIn = ContextTimeline.Info.PreloadFade;

				ContextTimelinePreloadDelayOut = ContextTimeline.Info.PreloadDelayOut;

				// The offset is an entry value for the timeline offset action, not a value stored
				// on the timeline, so every refresh returns it to its default.
				contextTimelineOffsetProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				// The cursor is set with the Owner credential so that
				// ContextTimelineCursorPosition_ValueChanged does not write the same position back
				// into the state info.
				contextTimelineCursorPosition.SetValue(new ObservableTimecodeTime(new TimecodeTime(ContextTimeline.Info.CursorPosition, ContextTimelineFrameRate)), Property.MenuPropertyAuthorCredentials.Owner);

				// Only ids that TimecodeInformation reports as global are cast directly onto the
				// AcwTimecodeClock enum. Any other timecode id shows as None.
				ContextTimelineTimecodeSource = TimecodeInformation.IsTimecodeGlobal(ContextTimeline.Info.TimecodeId) ? (AcwTimecodeClock)ContextTimeline.Info.TimecodeId : AcwTimecodeClock.None;
			}
			else
			{
				contextTimelineIdProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTimelineLegendProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTimelineStartTimeProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTimelineEndTimeProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTimelineLoopProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTimelineViewTimeOffsetProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTimelineViewWidthProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTimelinePreloadProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTimelinePreloadFadeInProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTimelinePreloadDelayOutProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTimelineOffsetProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTimelineCursorPosition.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTimelineTimecodeSourceProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);
			}
		}

		/// <summary>
		/// Updates all of the context timecode values for the context timeline
		/// </summary>
		private void UpdateContextTimelineTimerProperties()
		{
			// The whole chain has to exist: timer handle, its Info, and that Info's Info. If any
			// link is missing, the timer properties fall back to id 0, 60 fps, a zero paused time
			// at that rate, and not paused.
			if (ContextTimeline != null && ContextTimeline.TimerHandle != null && ContextTimeline.TimerHandle.Info != null && ContextTimeline.TimerHandle.Info.Info != null)
			{
				ContextTimelineTimecodeId = ContextTimeline.TimerHandle.TitanId;

				ContextTimelineFrameRate = ContextTimeline.TimerHandle.Info.Info.FrameRate;

				ContextTimelinePausedTime = new ObservableTimecodeTime(ContextTimeline.TimerHandle.Info.Info.TimecodeTime);

				// Paused means neither running nor stopped, so a stopped timer reads as not
				// paused.
				ContextTimelineIsPaused = !ContextTimeline.TimerHandle.Info.Info.IsRunning && !ContextTimeline.TimerHandle.Info.Info.IsStopped;
			}
			else
			{
				ContextTimelineTimecodeId = 0;

				ContextTimelineFrameRate = AcwFrameRate.Fps60;

				ContextTimelinePausedTime = new ObservableTimecodeTime(TimecodeTime.ZeroWithRate(ContextTimelineFrameRate));

				ContextTimelineIsPaused = false;
			}
		}

		/// <summary>
		/// Toggles the global live on wheel setting when the context timecode becomes paused.
		/// </summary>
		private bool contextTimelineIsPaused;
		/// <summary>
		/// Only a real change is passed on, and each one copies the paused state into
		/// ShowPausedTimeOnWheels. Pausing the timer therefore switches the cursor wheel views over
		/// to the live time.
		/// </summary>
		public bool ContextTimelineIsPaused
		{
			get { return contextTimelineIsPaused; }
			private set
			{
				if (value != contextTimelineIsPaused)
				{
					contextTimelineIsPaused = value;
					this.ShowPausedTimeOnWheels = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show live time on wheels.
		/// </summary>
		/// <value>
		///   <c>true</c> if [show live time on wheels]; otherwise, <c>false</c>.
		/// </value>
		bool showPausedTimeOnWheels;
		/// <summary>
		/// A change re-runs the wheel view choice only while CursorPosition or CurrentTime is
		/// shown. With the cursor selected and no context group, that choice gives CurrentTime when
		/// this flag is set and CursorPosition when it is not. SetCursorPosition also clears the
		/// flag when it moves the live time.
		/// </summary>
		private bool ShowPausedTimeOnWheels
		{
			get { return showPausedTimeOnWheels; }
			set
			{
				if (value != showPausedTimeOnWheels)
				{
					showPausedTimeOnWheels = value;

					switch (this.WheelView)
					{
						case TimelineWheelViews.CursorPosition:
						case TimelineWheelViews.CurrentTime:
							UpdateWheelView(true);
							break;

						default:
							break;
					}
				}
			}
		}


		/// <summary>
		/// The Menu system context timeline id that is used for all menu operations
		/// </summary>
		[MenuProperty("ContextTimeline.Id", false)]
		private readonly MenuProperty<int> contextTimelineIdProperty = new MenuProperty<int>(0);

		/// <summary>
		/// An id of 0 means there is no context timeline; the change handlers below check for it
		/// and then send nothing to the controller.
		/// </summary>
		public int ContextTimelineId
		{
			get { return contextTimelineIdProperty.Value; }
			set { contextTimelineIdProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		/// <summary>
		/// Gets or sets the context timeline legend.
		/// </summary>
		/// <value>
		/// The context timeline legend.
		/// </value>
		[MenuProperty("ContextTimeline.Legend", false)]
		private readonly MenuProperty<string> contextTimelineLegendProperty = new MenuProperty<string>(string.Empty);
		public string ContextTimelineLegend
		{
			get { return contextTimelineLegendProperty.Value; }
			set { contextTimelineLegendProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		/// <summary>
		/// Gets or sets the context timeline start time.
		/// </summary>
		/// <value>
		/// The context timeline start time.
		/// </value>
		[MenuProperty("ContextTimeline.StartTime", false)]
		private readonly MenuProperty<ObservableTimecodeTime> contextTimelineStartTimeProperty = new MenuProperty<ObservableTimecodeTime>(new ObservableTimecodeTime(TimecodeTime.Zero));
		/// <summary>
		/// The copied properties below follow one pattern. The setter writes with the Owner
		/// credential, and the matching change handler sends a value to the TimelineController only
		/// when another author made the change and a context timeline id is set.
		/// </summary>
		public ObservableTimecodeTime ContextTimelineStartTime
		{
			get { return contextTimelineStartTimeProperty.Value; }
			set { contextTimelineStartTimeProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		[MenuPropertyChanged("ContextTimeline.StartTime", "Set Timeline Start Time")]
		protected void ContextTimelineStartTime_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			// The new start time is written to the timeline. When the timeline's timecode id is
			// not a global clock, the same start time is also passed to the TimecodeController for
			// that timecode id.
			if (args != null
				&& args.Author != Property.MenuPropertyAuthorCredentials.Owner
				&& ContextTimelineId != 0)
			{
				Timelines.SetTimelinePropertyValue(ContextTimelineId, TimelineProperties.StartTime, this.ContextTimelineStartTime.Time);

				//if the timeline does not have an assigned hardware timecode update it's start time.

                if (!TimecodeInformation.IsTimecodeGlobal(this.ContextTimeline.Info.TimecodeId))
                {
                    this.Timecode.SetStartTime(this.ContextTimeline.Info.TimecodeId, this.ContextTimelineStartTime, false, false);
                }
			}
		}

		/// <summary>
		/// Gets or sets the context timeline end time.
		/// </summary>
		/// <value>
		/// The context timeline end time.
		/// </value>
		[MenuProperty("ContextTimeline.EndTime", false)]
		private readonly MenuProperty<ObservableTimecodeTime> contextTimelineEndTimeProperty = new MenuProperty<ObservableTimecodeTime>(new ObservableTimecodeTime(TimecodeTime.Zero));
		public ObservableTimecodeTime ContextTimelineEndTime
		{
			get { return contextTimelineEndTimeProperty.Value; }
			set { contextTimelineEndTimeProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		[MenuPropertyChanged("ContextTimeline.EndTime", "Set Timeline End Time")]
		protected void ContextTimelineEndTime_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			if (args != null
				&& args.Author != Property.MenuPropertyAuthorCredentials.Owner
				&& ContextTimelineId != 0)
			{
				Timelines.SetTimelinePropertyValue(ContextTimelineId, TimelineProperties.EndTime, this.ContextTimelineEndTime.Time);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [context timeline loop].
		/// </summary>
		/// <value>
		///   <c>true</c> if [context timeline loop]; otherwise, <c>false</c>.
		/// </value>
		[MenuProperty("ContextTimeline.Loop", false)]
		private readonly MenuProperty<bool> contextTimelineLoopProperty = new MenuProperty<bool>(false);
		public bool ContextTimelineLoop
		{
			get { return contextTimelineLoopProperty.Value; }
			set { contextTimelineLoopProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		[MenuPropertyChanged("ContextTimeline.Loop", "Toggle Timeline Loop")]
		protected void ContextTimelineLoop_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			if (args != null
				&& args.Author != Property.MenuPropertyAuthorCredentials.Owner
				&& ContextTimelineId != 0)
			{
				Timelines.SetTimelinePropertyValue(ContextTimelineId, TimelineProperties.Loop, this.ContextTimelineLoop);
			}
		}

		/// <summary>
		/// The Menu system context timeline timecode context propery id.
		/// </summary>
		[MenuProperty("ContextTimeline.TimecodeId", false)]
		private readonly MenuProperty<int> contextTimelineTimecodeId = new MenuProperty<int>(0);
		/// <summary>
		/// This setter assigns Value directly, and ContextTimelineTimecodeId_ValueChanged does not
		/// check the author, so the timer rebinding also runs when
		/// UpdateContextTimelineTimerProperties refreshes the id.
		/// </summary>
		public int ContextTimelineTimecodeId
		{
			get { return contextTimelineTimecodeId.Value; }
			set { contextTimelineTimecodeId.Value = value; }
		}

		[MenuPropertyChanged("ContextTimeline.TimecodeId")]
		protected void ContextTimelineTimecodeId_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			// The old timer's Updated and PollUpdated handlers are removed before the new timer's
			// are added, so at most one timer drives this editor. Missing args, or an old id of 0,
			// skip the unhook. For example, switching from timer 5 to id 0 only unhooks timer 5.
			int oldValue = args != null ? (int)args.OldValue : 0;

			if (oldValue != 0)
			{
				TimerHandle oldTimecodeHandle = this.Timecode.GetHandleFromId(oldValue);

				if (oldTimecodeHandle != null && oldTimecodeHandle.Info != null)
				{
					oldTimecodeHandle.Info.Updated -= ContextTimelineTimerStateInfo_Updated;
					oldTimecodeHandle.Info.PollUpdated -= ContextTimelineTimerStateInfo_PollUpdated;
				}
			}

			if (ContextTimelineTimecodeId != 0)
			{
				TimerHandle contextTimecodeHandle = this.Timecode.GetHandleFromId(ContextTimelineTimecodeId);

				if (contextTimecodeHandle != null && contextTimecodeHandle.Info != null)
				{
					contextTimecodeHandle.Info.Updated += ContextTimelineTimerStateInfo_Updated;
					contextTimecodeHandle.Info.PollUpdated += ContextTimelineTimerStateInfo_PollUpdated;
				}
			}
		}

		/// <summary>
		/// Gets or sets the context timeline timecode.
		/// </summary>
		/// <value>
		/// The context timeline timecode.
		/// </value>
		[MenuProperty("ContextTimeline.TimecodeSource", false)]
		private readonly MenuProperty<AcwTimecodeClock> contextTimelineTimecodeSourceProperty = new MenuProperty<AcwTimecodeClock>(AcwTimecodeClock.None);
		public AcwTimecodeClock ContextTimelineTimecodeSource
		{
			get
			{
				return contextTimelineTimecodeSourceProperty.Value;
			}
			set
			{
				contextTimelineTimecodeSourceProperty.Value = value;
			}
		}

		/// <summary>
		/// This handler takes plain EventArgs and casts it, so any other argument type does
		/// nothing. The selected clock's numeric value is stored as the timeline's timecode id,
		/// which is the reverse of the cast in UpdateContextTimelineProperties.
		/// </summary>
		[MenuPropertyChanged("ContextTimeline.TimecodeSource", "Set Timeline Timecode Source")]
		protected void TimecodeSource_ValueChanged(object sender, EventArgs args)
		{
			var changeEvents = args as ActionParameterChangedEventArgs;

			if (changeEvents != null && changeEvents.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				Timelines.SetTimelinePropertyValue(ContextTimelineId, TimelineProperties.TimecodeId, (int)ContextTimelineTimecodeSource);
			}
		}

		/// <summary>
		/// A timer state change refreshes the frame rate, the paused time and the paused flag.
		/// Through ContextTimelineIsPaused, this can switch the cursor wheel views.
		/// </summary>
		private void ContextTimelineTimerStateInfo_Updated(object sender, EventArgs e)
		{
			UpdateContextTimelineTimerProperties();
		}

		/// <summary>
		/// Each poll checks whether the live time has moved outside the visible range and scrolls
		/// if needed.
		/// </summary>
		private void ContextTimelineTimerStateInfo_PollUpdated(object sender, EventArgs e)
		{
			EnsureLiveTimeIsVisible();
		}

		/// <summary>
		/// Gets or sets the context timeline paused time. Allows updates of the paused time on the live wheel.
		/// </summary>
		/// <value>
		/// The context timeline paused time.
		/// </value>
		[MenuProperty("ContextTimeline.PausedTime", false)]
		private readonly MenuProperty<ObservableTimecodeTime> contextTimelinePausedTime = new MenuProperty<ObservableTimecodeTime>(new ObservableTimecodeTime(TimecodeTime.Zero));
		/// <summary>
		/// The setter is private and writes with the Owner credential, so only edits made by other
		/// authors reach the handler below.
		/// </summary>
		public ObservableTimecodeTime ContextTimelinePausedTime
		{
			get { return contextTimelinePausedTime.Value; }
			private set { contextTimelinePausedTime.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		[MenuPropertyChanged("ContextTimeline.PausedTime", "Set Timecode Current Time")]
		protected void ContextTimelinePausedTime_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			// Edits reach the timecode only while the wheels show the paused time. The call passes
			// false with an absolute time, as SetCursorPosition does; IncrementCursorPosition
			// passes true with a relative span.
			if (ShowPausedTimeOnWheels && args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				this.Timecode.SetCurrentTime(ContextTimelineTimecodeId, false, ContextTimelinePausedTime.Time);
			}
		}

		/// <summary>
		/// The frame rate of the context timeline's timecode.
		/// </summary>
		private AcwFrameRate ContextTimelineFrameRate = AcwFrameRate.Fps60;

		/// <summary>
		/// Gets or sets the context timeline time offset.
		/// </summary>
		/// <value>
		/// The context timeline time offset.
		/// </value>
		[MenuProperty("ContextTimeline.ViewTimeOffset", false)]
		private readonly MenuProperty<ObservableTimecodeTime> contextTimelineViewTimeOffsetProperty = new MenuProperty<ObservableTimecodeTime>(new ObservableTimecodeTime(TimecodeTime.Zero));
		public ObservableTimecodeTime ContextTimelineViewTimeOffset
		{
			get { return contextTimelineViewTimeOffsetProperty.Value; }
			set { contextTimelineViewTimeOffsetProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		/// <summary>
		/// Gets or sets the context timeline view width.
		/// </summary>
		/// <value>
		/// The context timeline view width.
		/// </value>
		[MenuProperty("ContextTimeline.ViewWidth", false)]
		private readonly MenuProperty<AcwTimeSpan> contextTimelineViewWidthProperty = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Zero);
		public AcwTimeSpan ContextTimelineViewWidth
		{
			get { return contextTimelineViewWidthProperty.Value; }
			set { contextTimelineViewWidthProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		/// <summary>
		/// The context timeline preload property.
		/// </summary>
		[MenuProperty("ContextTimeline.Preload", false)]
		protected readonly MenuProperty<bool> contextTimelinePreloadProperty = new MenuProperty<bool>(false);
		/// <summary>
		/// The preload properties assign Value directly, but their handlers still ignore changes
		/// made by Owner and changes made while no context timeline id is set.
		/// </summary>
		public bool ContextTimelinePreload
		{
			get { return contextTimelinePreloadProperty.Value; }
			set { contextTimelinePreloadProperty.Value = value; }
		}

		[MenuPropertyChanged("ContextTimeline.Preload", "Set Preload")]
		protected void Preload_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			if (args != null
				&& args.Author != Property.MenuPropertyAuthorCredentials.Owner
				&& ContextTimelineId != 0)
			{
				Timelines.SetTimelinePropertyValue(ContextTimelineId, TimelineProperties.Preloaded, this.ContextTimelinePreload);
			}
		}

		/// <summary>
		/// The context timeline preload fade in property.
		/// </summary>
		[MenuProperty("ContextTimeline.PreloadFadeIn", false)]
		protected readonly MenuProperty<AcwTimeSpan> contextTimelinePreloadFadeInProperty = new MenuProperty<AcwTimeSpan>(TimeSpan.FromSeconds(2));
		/// <summary>
		/// The 2 second default applies only until a timeline is loaded; each refresh overwrites it
		/// with the timeline's value, and a reset returns to it.
		/// </summary>
		public AcwTimeSpan ContextTimelinePreloadFadeIn
		{
			get { return contextTimelinePreloadFadeInProperty.Value; }
			set { contextTimelinePreloadFadeInProperty.Value = value; }
		}

		[MenuPropertyChanged("ContextTimeline.PreloadFadeIn", "Set Preload Fade In Time")]
		protected void PreloadFadeIn_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			if (args != null
				&& args.Author != Property.MenuPropertyAuthorCredentials.Owner
				&& ContextTimelineId != 0)
			{
				Timelines.SetTimelinePropertyValue(ContextTimelineId, TimelineProperties.PreloadFade, this.ContextTimelinePreloadFadeIn.TimeOrDefault);
			}
		}

		/// <summary>
		/// The context timeline preload delay out property.
		/// </summary>
		[MenuProperty("ContextTimeline.PreloadDelayOut", false)]
		protected readonly MenuProperty<AcwTimeSpan> contextTimelinePreloadDelayOutProperty = new MenuProperty<AcwTimeSpan>(TimeSpan.FromSeconds(0.5));
		/// <summary>
		/// The 0.5 second default follows the same rule: a timeline refresh replaces it, and
		/// clearing the context restores it.
		/// </summary>
		public AcwTimeSpan ContextTimelinePreloadDelayOut
		{
			get { return contextTimelinePreloadDelayOutProperty.Value; }
			set { contextTimelinePreloadDelayOutProperty.Value = value; }
		}

		[MenuPropertyChanged("ContextTimeline.PreloadDelayOut", "Set Preload Offset Time")]
		protected void PreloadDelayOut_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			if (args != null
				&& args.Author != Property.MenuPropertyAuthorCredentials.Owner
				&& ContextTimelineId != 0)
			{
				Timelines.SetTimelinePropertyValue(ContextTimelineId, TimelineProperties.PreloadDelayOut, this.ContextTimelinePreloadDelayOut.TimeOrDefault);
			}
		}

		/// <summary>
		/// The Context timeline time offset property
		/// </summary>
		[MenuProperty("ContextTimeline.Offset", false)]
		protected readonly MenuProperty<ObservableTimecodeTime> contextTimelineOffsetProperty = new MenuProperty<ObservableTimecodeTime>(new ObservableTimecodeTime(TimecodeTime.Zero));
		public ObservableTimecodeTime ContextTimelineOffset
		{
			get { return contextTimelineOffsetProperty.Value; }
			set { contextTimelineOffsetProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		[MenuAction("ApplyOffsetToTimeline", "{0} Timeline Offset")]
		public void ApplyOffsetToTimeline(ObservableTimecodeTime offset, bool add)
		{
			// The word "Add" or "Subtract" fills the {0} in the action's "{0} Timeline Offset"
			// description. The annotation is made even when there is no context timeline.
			ActionScript.AnnotateContextDescription(add ? "Add" : "Subtract");

			if (ContextTimelineId != 0)
			{
				// For example, an offset of 2 s with add set to false sends -2 s as the timeline's
				// Offset property.
				TimeSpan timespan = add ? offset.Time : -offset.Time;

				Timelines.SetTimelinePropertyValue(ContextTimelineId, TimelineProperties.Offset, timespan);

			}
		}

		/// <summary>
		/// The Menu system context trigger group property.
		/// </summary>
		[MenuProperty("ContextTriggerGroup", false)]
		private readonly MenuProperty<TimelineTriggerGroupHandle> contextTriggerGroupProperty = new MenuProperty<TimelineTriggerGroupHandle>(null);
		/// <summary>
		/// Like ContextTimeline, this setter assigns Value directly. SelectTriggerGroup,
		/// ClearTriggerSelection, ClearTrackFromSelection, Dispose and Reset all change the context
		/// group through it.
		/// </summary>
		public TimelineTriggerGroupHandle ContextTriggerGroup
		{
			get { return contextTriggerGroupProperty.Value; }
			set { contextTriggerGroupProperty.Value = value; }
		}

		[MenuPropertyChanged("ContextTriggerGroup")]
		protected void ContextTriggerGroup_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			// For every author, the Updated handler is removed from the old group and added to the
			// new one, so only the current context group's Info updates reach this editor.
			// Rebuilding the properties, and reselecting the wheel view after the group is
			// cleared, happen only for changes not made by Owner.
			if (args != null)
			{
				TimelineTriggerGroupHandle oldTriggerGroup = args.OldValue as TimelineTriggerGroupHandle;

				if (oldTriggerGroup != null && oldTriggerGroup.Info != null)
				{
					oldTriggerGroup.Info.Updated -= ContextTriggerGroupStateInfo_Updated;
				}

				if (ContextTriggerGroup != null)
				{
					ContextTriggerGroup.Info.Updated += ContextTriggerGroupStateInfo_Updated;
				}

				if (args.Author != Property.MenuPropertyAuthorCredentials.Owner)
				{
					UpdatesContextTriggerGroupProperties();

					if (ContextTriggerGroup == null)
					{
						UpdateWheelView(true);
					}
				}
			}
		}

		private void ContextTriggerGroupStateInfo_Updated(object sender, EventArgs e)
		{
			UpdatesContextTriggerGroupProperties();
		}

		/// <summary>
		/// This needs a context timeline id and a group with Info. Every group refreshes its id,
		/// repeats and repeat offset. Singular groups add their position; playback groups add
		/// position, end, both fades and level. The selection's earliest and latest times are then
		/// recomputed. Without a group, all trigger group properties reset with the Owner
		/// credential.
		/// </summary>
		private void UpdatesContextTriggerGroupProperties()
		{
			if (ContextTimelineId != 0
				&& ContextTriggerGroup != null && ContextTriggerGroup.Info != null)
			{
				ContextTriggerGroupId = ContextTriggerGroup.TitanId;

				ContextTriggerGroupRepeats = ContextTriggerGroup.Info.Repetitions;

				ContextTriggerGroupRepeatOffset = new AcwTimeSpan(ContextTriggerGroup.Info.RepetitionOffset);

				if (ContextTriggerGroup.Info.IsSingularTriggerGroup)
				{
					ContextTriggerGroupPosition = new ObservableTimecodeTime(new TimecodeTime(ContextTriggerGroup.Info.Time, ContextTimelineFrameRate));
				}
				else if (ContextTriggerGroup.Info.TriggerGroupType == TimelineTriggerTypes.Playback)
				{
					// The level is read from the group's Fire trigger, whose action is cast to
					// FirePlaybackActionInfo, and the double level is narrowed to float for the
					// menu property.
					TimelineTriggerInfo playbackTrigger = ContextTriggerGroup.Info.GetTriggerWithCommand(AcwEngineQueueCommands.Fire, true);

					ContextTriggerGroupPosition = new ObservableTimecodeTime(new TimecodeTime(ContextTriggerGroup.Info.Time, ContextTimelineFrameRate));

					ContextTriggerGroupEndTime = new ObservableTimecodeTime(new TimecodeTime(ContextTriggerGroup.Info.EndTime, ContextTimelineFrameRate));

					ContextTriggerGroupFadeInTime = new AcwTimeSpan(ContextTriggerGroup.Info.FadeInTime);

					ContextTriggerGroupFadeOutTime = new AcwTimeSpan(ContextTriggerGroup.Info.FadeOutTime);

					ContextTriggerGroupLevel = (float)((FirePlaybackActionInfo)playbackTrigger.Action).Level;
				}

				UpdateEarliestAndLatestSelectedTriggerTimes();
			}
			else
			{
				contextTriggerGroupIdProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTriggerGroupPositionProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTriggerGroupEndTimeProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTriggerGroupFadeInTimeProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTriggerGroupFadeOutTimeProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTriggerGroupLevelProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTriggerGroupRepeatsProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);

				contextTriggerGroupRepeatOffsetProperty.Reset(Property.MenuPropertyAuthorCredentials.Owner);
			}
		}

		/// <summary>
		/// Gets or sets the context trigger group id.
		/// </summary>
		/// <value>
		/// The context trigger group id.
		/// </value>
		[MenuProperty("ContextTriggerGroup.Id", false)]
		private readonly MenuProperty<int> contextTriggerGroupIdProperty = new MenuProperty<int>(0);
		public int ContextTriggerGroupId
		{
			get { return contextTriggerGroupIdProperty.Value; }
			set { contextTriggerGroupIdProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		[MenuProperty("ContextTriggerGroup.Position", false)]
		private readonly MenuProperty<ObservableTimecodeTime> contextTriggerGroupPositionProperty = new MenuProperty<ObservableTimecodeTime>(new ObservableTimecodeTime(TimecodeTime.Zero));
		public ObservableTimecodeTime ContextTriggerGroupPosition
		{
			get { return contextTriggerGroupPositionProperty.Value; }
			set { contextTriggerGroupPositionProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		/// <summary>
		/// Gets or sets the context trigger group end time.
		/// </summary>
		/// <value>
		/// The context trigger group end time.
		/// </value>
		[MenuProperty("ContextTriggerGroup.EndTime", false)]
		private readonly MenuProperty<ObservableTimecodeTime> contextTriggerGroupEndTimeProperty = new MenuProperty<ObservableTimecodeTime>(new ObservableTimecodeTime(TimecodeTime.Zero));
		public ObservableTimecodeTime ContextTriggerGroupEndTime
		{
			get { return contextTriggerGroupEndTimeProperty.Value; }
			set { contextTriggerGroupEndTimeProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		/// <summary>
		/// Gets or sets the context trigger group fade in time.
		/// </summary>
		/// <value>
		/// The context trigger group fade in time.
		/// </value>
		[MenuProperty("ContextTriggerGroup.FadeInTime", false)]
		private readonly MenuProperty<AcwTimeSpan> contextTriggerGroupFadeInTimeProperty = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.NotUsed);
		public AcwTimeSpan ContextTriggerGroupFadeInTime
		{
			get { return contextTriggerGroupFadeInTimeProperty.Value; }
			set { contextTriggerGroupFadeInTimeProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		/// <summary>
		/// Gets or sets the context trigger group fade out time.
		/// </summary>
		/// <value>
		/// The context trigger group fade out time.
		/// </value>
		[MenuProperty("ContextTriggerGroup.FadeOutTime", false)]
		private readonly MenuProperty<AcwTimeSpan> contextTriggerGroupFadeOutTimeProperty = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.NotUsed);
		public AcwTimeSpan ContextTriggerGroupFadeOutTime
		{
			get { return contextTriggerGroupFadeOutTimeProperty.Value; }
			set { contextTriggerGroupFadeOutTimeProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		/// <summary>
		/// Gets or sets the context trigger group level.
		/// </summary>
		/// <value>
		/// The context trigger group level.
		/// </value>
		[MenuProperty("ContextTriggerGroup.Level", false)]
		private readonly MenuProperty<float> contextTriggerGroupLevelProperty = new MenuProperty<float>(0);
		public float ContextTriggerGroupLevel
		{
			get { return contextTriggerGroupLevelProperty.Value; }
			set { contextTriggerGroupLevelProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		/// <summary>
		/// Gets or sets the context trigger group repeats.
		/// </summary>
		/// <value>
		/// The context trigger group repeats.
		/// </value>
		[MenuProperty("ContextTriggerGroup.Repeats", false)]
		private readonly MenuProperty<int> contextTriggerGroupRepeatsProperty = new MenuProperty<int>(0);
		public int ContextTriggerGroupRepeats
		{
			get { return contextTriggerGroupRepeatsProperty.Value; }
			set { contextTriggerGroupRepeatsProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		/// <summary>
		/// Gets or sets the context trigger group repeat offset.
		/// </summary>
		/// <value>
		/// The context trigger group repeat offset.
		/// </value>
		[MenuProperty("ContextTriggerGroup.RepeatOffset", false)]
		private readonly MenuProperty<AcwTimeSpan> contextTriggerGroupRepeatOffsetProperty = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Zero);
		public AcwTimeSpan ContextTriggerGroupRepeatOffset
		{
			get { return contextTriggerGroupRepeatOffsetProperty.Value; }
			set { contextTriggerGroupRepeatOffsetProperty.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}
		#endregion Context Properties

		#region Selection

		/// <summary>
		/// A collection of references to the all the currently selected trigger groups.
		/// </summary>
		[MenuProperty("SelectedTriggers", false)]
		private readonly MenuProperty<List<TimelineTriggerGroupHandle>> selectedTriggerGroupsProperty = new MenuProperty<List<TimelineTriggerGroupHandle>>(new List<TimelineTriggerGroupHandle>());
		/// <summary>
		/// Selection code adds to, removes from and clears this list in place; within this class no
		/// new list is assigned.
		/// </summary>
		public List<TimelineTriggerGroupHandle> SelectedTriggerGroups
		{
			get { return selectedTriggerGroupsProperty.Value; }
			set { selectedTriggerGroupsProperty.Value = value; }
		}

		/// <summary>
		/// A flag that determines if the next click should dump the current selection.
		/// </summary>
		[MenuProperty("StartNewTriggerGroupSelection", false)]
		private readonly MenuProperty<bool> startNewTriggerGroupSelectionProperty = new MenuProperty<bool>(true);
		/// <summary>
		/// The flag starts true. ClearTriggerSelection sets it false, and edits and offset actions
		/// set it true. So the first SelectTriggerGroup call from a menu after an edit replaces the
		/// selection instead of adding to it.
		/// </summary>
		public bool StartNewTriggerGroupSelection
		{
			get { return startNewTriggerGroupSelectionProperty.Value; }
			set { startNewTriggerGroupSelectionProperty.Value = value; }
		}

		/// <summary>
		/// The value type and displayed name of each wheel for every wheel view.
		/// </summary>
		private Dictionary<TimelineWheelViews, Tuple<TimelineWheelViewPropertyTypes, string>[]> WheelTypeValueLookup = new Dictionary<TimelineWheelViews, Tuple<TimelineWheelViewPropertyTypes, string>[]>
		{
			{ TimelineWheelViews.None, new Tuple<TimelineWheelViewPropertyTypes, string>[3] },
			{ TimelineWheelViews.StartLengthEnd, new Tuple<TimelineWheelViewPropertyTypes, string>[] { new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.SnappableTime, "Start Time"), new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.RelativeTime, "Length"), new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.SnappableTime, "End Time")} },
			{ TimelineWheelViews.FadeInFadeOutLevel, new Tuple<TimelineWheelViewPropertyTypes, string>[] { new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.FadeTime, "Fade In"), new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.FadeTime, "Fade Out"), new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.Percentage, "Level") } },
			{ TimelineWheelViews.RepeatsOffset, new Tuple<TimelineWheelViewPropertyTypes, string>[] { new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.Integer, "Repeats"), new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.RelativeTime, "Offset"), null } },
			{ TimelineWheelViews.Position, new Tuple<TimelineWheelViewPropertyTypes, string>[] { new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.SnappableTime, "Position"), null, null } },
			{ TimelineWheelViews.ScrollZoom, new Tuple<TimelineWheelViewPropertyTypes, string>[] { new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.AbsoluteTime, "Horizontal Scroll"), new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.None, "Vertical Scroll"), new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.RelativeTime, "Zoom") } },
			{ TimelineWheelViews.CursorPosition, new Tuple<TimelineWheelViewPropertyTypes, string>[] { new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.CursorTime, "Cursor Position"), null, null } },
			{ TimelineWheelViews.CurrentTime, new Tuple<TimelineWheelViewPropertyTypes, string>[] { new Tuple<TimelineWheelViewPropertyTypes, string>(TimelineWheelViewPropertyTypes.AbsoluteTime, "Current Time"), null, null } },
			{ TimelineWheelViews.Connected, new Tuple<TimelineWheelViewPropertyTypes, string>[] { null, null, null } },
		};

		/// <summary>
		/// The last wheel view used for playback trigger groups.
		/// </summary>
		private TimelineWheelViews triggerView = TimelineWheelViews.StartLengthEnd;

		/// <summary>
		/// Gets or sets the time span of the earliest trigger group and the time span of the latest trigger group from the set of selected triggers
		/// </summary>
		/// <value>
		/// The earliest and latest trigger times.
		/// </value>
		private Tuple<TimeSpan, TimeSpan> earliestAndLatestSelectedTriggerGroupTimes;
		/// <summary>
		/// Item1 is the earliest start and Item2 the latest end across the selection; the value is
		/// null when nothing is selected. EnsureTriggerSelectionIsVisible does nothing while it is
		/// null.
		/// </summary>
		public Tuple<TimeSpan, TimeSpan> EarliestAndLatestSelectedTriggerGroupTimes
		{
			get { return earliestAndLatestSelectedTriggerGroupTimes; }
			set { earliestAndLatestSelectedTriggerGroupTimes = value; }
		}

		/// <summary>
		/// Selects the specified trigger group.
		/// </summary>
		/// <param name="triggerGroup">The trigger group.</param>
		[MenuAction("SelectTriggerGroup")]
		public void SelectTriggerGroup(TimelineTriggerGroupHandle triggerGroup)
		{
			// A menu call lets StartNewTriggerGroupSelection decide whether to replace the
			// selection, and it never scrolls.
			SelectTriggerGroup(triggerGroup, this.StartNewTriggerGroupSelection, false);
		}

		/// <summary>
		/// Selects the specified trigger group handle.
		/// </summary>
		/// <param name="triggerGroup">The trigger group.</param>
		/// <param name="startNewSelection">if set to <c>true</c> [start new selection].</param>
		/// <param name="scrollIntoView">if set to <c>true</c> whether the selecteded triggergout should be forcibly scrolled into view.</param>
		public void SelectTriggerGroup(TimelineTriggerGroupHandle triggerGroup, bool startNewSelection, bool scrollIntoView)
		{
			// Clearing first means the group chosen here becomes the context group, because the
			// selection count is then zero.
			if (startNewSelection)
			{
				ClearTriggerSelection();
			}

			if (!triggerGroup.Selected)
			{
				int prevSelCount = this.SelectedTriggerGroups.Count;

				// The first group in a selection becomes the context group and sets the starting
				// wheel view: StartLengthEnd for playback groups, Position for all others. Later
				// groups only join the list.
				if (prevSelCount == 0)
				{
					this.ContextTriggerGroup = triggerGroup;

					this.WheelView = ContextTriggerGroup.Info.TriggerGroupType == TimelineTriggerTypes.Playback ? TimelineWheelViews.StartLengthEnd : TimelineWheelViews.Position;
				}

				SelectedTriggerGroups.Add(triggerGroup);

				// TriggerSelectionChanged is raised only when a group joins a selection that
				// already had members. The first pick is reported through the context group
				// instead.
				if (prevSelCount >= 1 && TriggerSelectionChanged != null)
				{
					TriggerSelectionChanged(this, null);
				}

				triggerGroup.Selected = true;

				// Selecting a trigger deselects the cursor. The Owner credential stops
				// CursorSelected_ValueChanged from clearing the selection that was just made.
				cursorSelectedProperty.SetValue(false, Property.MenuPropertyAuthorCredentials.Owner);

				// The span grows one group at a time. For example, a selection spanning 5 s to 8
				// s, plus a group from 3 s to 6 s, becomes 3 s to 8 s.
				if (EarliestAndLatestSelectedTriggerGroupTimes == null)
				{
					EarliestAndLatestSelectedTriggerGroupTimes = new Tuple<TimeSpan, TimeSpan>(triggerGroup.Info.Time, triggerGroup.Info.EndTime);
				}
				else
				{
					TimeSpan time1 = EarliestAndLatestSelectedTriggerGroupTimes.Item1;
					TimeSpan time2 = EarliestAndLatestSelectedTriggerGroupTimes.Item2;

					if (triggerGroup.Info.Time < time1)
					{
						time1 = triggerGroup.Info.Time;
					}

					if (triggerGroup.Info.EndTime > time2)
					{
						time2 = triggerGroup.Info.EndTime;
					}

					EarliestAndLatestSelectedTriggerGroupTimes = new Tuple<TimeSpan, TimeSpan>(time1, time2);
				}
			}
			else
			{
				// Picking an already selected group again steps the wheel view up. For a playback
				// context, StartLengthEnd goes to FadeInFadeOutLevel, then to RepeatsOffset.
				UpdateWheelView(true);
			}

			if (scrollIntoView)
			{
				bool updatedOffset = false;

				// A group that starts left of the view makes its own start the new view offset.
				if (triggerGroup.Info.Time < ContextTimeline.Info.ViewTimeOffset)
				{
					ContextTimeline.Info.ViewTimeOffset = triggerGroup.Info.Time;
					updatedOffset = true;
				}
				else if (triggerGroup.Info.Time > ContextTimeline.Info.ViewTimeOffset + ContextTimeline.Info.ViewWidth)
				{
					// Example: view offset 10 s, width 20 s, and a group from 40 s to 41 s. The
					// margin end is 40 + 20/20 = 41 s, and the 1 s span is narrower than the view,
					// so the offset becomes 41 − 20 = 21 s and the group sits at the right edge. A
					// group wider than the view is aligned to the left edge instead.
					TimeSpan endTime = triggerGroup.Info.Time + ContextTimeline.Info.ViewWidth.DivideBy(20);

					if (triggerGroup.Info.EndTime > endTime)
					{
						endTime = triggerGroup.Info.EndTime;
					}

					if ((endTime - triggerGroup.Info.Time) >= ContextTimeline.Info.ViewWidth)
					{
						ContextTimeline.Info.ViewTimeOffset = triggerGroup.Info.Time;
					}
					else
					{
						ContextTimeline.Info.ViewTimeOffset = endTime - ContextTimeline.Info.ViewWidth;
					}

					updatedOffset = true;
				}

				// Only a changed offset refreshes the copied view properties and notifies scroll
				// listeners.
				if (updatedOffset)
				{
					UpdateContextTimelineProperties();

					if (TimelineScrollUpdated != null)
					{
						TimelineScrollUpdated(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// The span is rebuilt from scratch when groups leave the selection or the context group's
		/// info changes. Starting from MaxValue and MinValue lets the first group set both ends; an
		/// empty selection gives null.
		/// </summary>
		private void UpdateEarliestAndLatestSelectedTriggerTimes()
		{
			if (SelectedTriggerGroups.Any())
			{
				TimeSpan earliestTriggerTime = TimeSpan.MaxValue;
				TimeSpan latestTriggerTime = TimeSpan.MinValue;

				foreach (TimelineTriggerGroupHandle triggerHandle in SelectedTriggerGroups)
				{
					if (triggerHandle.Info.Time < earliestTriggerTime)
					{
						earliestTriggerTime = triggerHandle.Info.Time;
					}

					if (triggerHandle.Info.EndTime > latestTriggerTime)
					{
						latestTriggerTime = triggerHandle.Info.EndTime;
					}
				}

				EarliestAndLatestSelectedTriggerGroupTimes = new Tuple<TimeSpan, TimeSpan>(earliestTriggerTime, latestTriggerTime);
			}
			else
			{
				EarliestAndLatestSelectedTriggerGroupTimes = null;
			}
		}

		/// <summary>
		/// Unselects all references to all currently selected trigger groups.
		/// </summary>
		[MenuAction("ClearTriggerSelection")]
		public void ClearTriggerSelection()
		{
			// Each handle's Selected flag is cleared before the list itself is emptied. Then the
			// context group, the new-selection flag and the span are reset.
			foreach (TimelineTriggerGroupHandle triggerHandle in this.SelectedTriggerGroups)
			{
				triggerHandle.Selected = false;
			}

			this.SelectedTriggerGroups.Clear();

			this.ContextTriggerGroup = null;

			this.StartNewTriggerGroupSelection = false;

			EarliestAndLatestSelectedTriggerGroupTimes = null;
		}

		/// <summary>
		/// Clears the trigger selection only for triggers in the specified trackId.
		/// <param name="trackId">The track id.</param>
		/// </summary>
		public void ClearTrackFromSelection(int trackId)
		{
			bool removed = false;
			bool contextRemoved = false;

			// Walking the list backwards means RemoveAt never shifts entries that have not yet
			// been visited.
			for (int x = this.SelectedTriggerGroups.Count - 1; x >= 0; x--)
			{
				TimelineTriggerGroupHandle triggerHandle = this.SelectedTriggerGroups[x];

				if (triggerHandle.Info.TrackId == trackId)
				{
					triggerHandle.Selected = false;
					SelectedTriggerGroups.RemoveAt(x);
					removed = true;

					//if we are removing the context trigger we will need to reset it.

					if (ContextTriggerGroupId == triggerHandle.TitanId)
					{
						contextRemoved = true;
					}
				}
			}

			// If the context group was removed, the first remaining selected group becomes the
			// context, or null when none remain. The span is recomputed only if something was
			// actually removed.
			if (contextRemoved)
			{
				//Since the selection changed without the trigger knowing, we need to reset it manually.

				this.ContextTriggerGroup = this.SelectedTriggerGroups.FirstOrDefault();
			}

			if (removed)
			{
				UpdateEarliestAndLatestSelectedTriggerTimes();
			}
		}

		/// <summary>
		/// Returns a list of trigger pair ids for the merged time of the current selection.
		/// </summary>
		/// <returns></returns>
		private IEnumerable<AcwTimelineTrackTriggerPair> GetSelectedTriggerIds(bool endTriggers = false, TimelineTriggerTypes typeFilter = TimelineTriggerTypes.None)
		{
			// With endTriggers set, only playback groups are used, each mapped to its end trigger
			// pair, and typeFilter is ignored. Otherwise the groups are filtered by type when a
			// filter is given and then turned into trigger pairs. The Where and Select steps are
			// deferred.
			IEnumerable<TimelineTriggerGroupHandle> query = SelectedTriggerGroups;

			if (endTriggers)
			{
				return query.Where(g => g.Info.TriggerGroupType == TimelineTriggerTypes.Playback).Select(t => t.Info.ToEndTriggerPair());
			}

			if (typeFilter != TimelineTriggerTypes.None)
			{
				query = query.Where(t => t.Info.TriggerGroupType == typeFilter);
			}

			return query.Select(g => g.Info).ToTiggerPairs();
		}

		/// <summary>
		/// Occurs when the trigger selection changes.
		/// </summary>
		public event EventHandler TriggerSelectionChanged;

		/// <summary>
		/// A flag indicating whether the cursor position has been selected.
		/// </summary>
		[MenuProperty("CursorSelected", false)]
		private readonly MenuProperty<bool> cursorSelectedProperty = new MenuProperty<bool>(false);
		/// <summary>
		/// This setter assigns Value directly, so ClearTriggerSelection's handler logic runs when
		/// CursorSelected is set here. SelectTriggerGroup instead uses the Owner credential to
		/// avoid that.
		/// </summary>
		public bool CursorSelected
		{
			get { return cursorSelectedProperty.Value; }
			set { cursorSelectedProperty.Value = value; }
		}

		[MenuPropertyChangedAttribute("CursorSelected")]
		protected void CursorSelected_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			// Selecting the cursor from a menu clears the trigger selection. Any change not made
			// by Owner then steps the wheel view; with no context group, that gives a cursor view
			// or ScrollZoom.
			if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				if ((bool)args.NewValue)
				{
					ClearTriggerSelection();
				}

				UpdateWheelView(true);
			}
		}

		/// <summary>
		/// The timeline cursor position context
		/// </summary>
		[MenuProperty("ContextTimeline.CursorPosition", false)]
		private readonly MenuProperty<ObservableTimecodeTime> contextTimelineCursorPosition = new MenuProperty<ObservableTimecodeTime>(new ObservableTimecodeTime(TimecodeTime.Zero));
		public ObservableTimecodeTime ContextTimelineCursorPosition
		{
			get { return contextTimelineCursorPosition.Value; }
			private set { contextTimelineCursorPosition.Value = value; }
		}

		[MenuPropertyChanged("ContextTimeline.CursorPosition")]
		protected void ContextTimelineCursorPosition_ValueChanged(object sender, ActionParameterChangedEventArgs args)
		{
			// Cursor edits from menus are written into the state info. Refreshes made with the
			// Owner credential in UpdateContextTimelineProperties are not written back.
			if (args != null && args.Author != Property.MenuPropertyAuthorCredentials.Owner && ContextTimelineStateInfo != null)
			{
				ContextTimelineStateInfo.CursorPosition = ContextTimelineCursorPosition.Time;
			}
		}

		#endregion selection

		#region Wheels

		/// <summary>
		/// Selects the next trigger group of the target playback on the specified timeline track.
		/// </summary>
		/// <param name="trackId">The track identifier.</param>
		/// <param name="targetPlaybackId">The target playback identifier.</param>
		/// <param name="forwards">if set to <c>true</c> [forwards].</param>
		[MenuAction("SeekNextPlayback")]
		public void SeekNextPlayback(int trackId, int targetPlaybackId, bool forwards)
		{
			TimelineTrackStateInfo track;

			// Only an unlocked track of the context timeline is searched; an unknown track id or a
			// locked track does nothing.
			if (ContextTimelineId != 0 && ContextTimeline.Info.TracksInfo.TryGetValue(trackId, out track))
			{
				if (!track.Locked)
				{
					// The candidates are playback groups on this track whose referenced playback
					// has the target id. Each one is then resolved to the controller's handle for
					// that group, which carries the Selected flag.
					var currentTracks = track.TriggerGroups.Where(g => g.Info.TriggerGroupType == TimelineTriggerTypes.Playback && ((PlaybackHandle)g.Info.ReferencedHandle).TitanId == targetPlaybackId);

					var tracks = currentTracks.Select(g => Timelines.TimelineTriggerGroups.GetTimelineTriggerGroupHandle(g.TitanId));

					// Forwards orders the groups latest first, otherwise earliest first, and
					// SkipUntil with the Selected test picks the group to jump to. A null result
					// leaves the selection unchanged; otherwise the group replaces the selection
					// and is scrolled into view.
					tracks = forwards ? tracks.OrderByDescending(g => g.Info.Time) : tracks.OrderBy(g => g.Info.Time);

					var trackToSeek = tracks.SkipUntil(g => g.Selected, true);

					if (trackToSeek != null)
					{
						SelectTriggerGroup(trackToSeek, true, true);
					}
				}
			}
		}

		/// <summary>
		/// Applies an offset to the selected trigger times.
		/// </summary>
		[MenuAction("ApplyOffsetToTriggerTimes", "Set Timeline Trigger Times")]
		public void ApplyOffsetToTriggerTimes(int timelineId, TimeSpan offset, bool keepInView)
		{
			// A negative offset keeps the earliest start in view, any other offset the latest end.
			// The view is moved before the triggers, using the span recorded before the edit.
			if (keepInView)
			{
				EnsureTriggerSelectionIsVisible(offset, true, offset.Ticks < 0);
			}

			// PropertyDelta makes the controller add the offset to each selected trigger's time
			// instead of replacing it.
			SetSelectedTriggersProperty(TimelineTriggerProperties.Time, new Property.PropertyDelta(offset));

			StartNewTriggerGroupSelection = true;
		}

		[MenuProperty("ShowTimelineOnWheels", false)]
		private readonly MenuProperty<bool> showTimelineOnWheelsProperty = new MenuProperty<bool>(false);
		/// <summary>
		/// When this is false and the controller reports a connected timeline, the wheels show the
		/// Connected view whatever is selected.
		/// </summary>
		public bool ShowTimelineOnWheels
		{
			get { return showTimelineOnWheelsProperty.Value; }
			set { showTimelineOnWheelsProperty.Value = value; }
		}

		[MenuProperty("WheelView", false)]
		private readonly MenuProperty<TimelineWheelViews> wheelViewProperty = new MenuProperty<TimelineWheelViews>(TimelineWheelViews.ScrollZoom);
		public TimelineWheelViews WheelView
		{
			get { return wheelViewProperty.Value; }
			set { wheelViewProperty.Value = value; }
		}

		/// <summary>
		/// Returns the wheel's value type based on the wheel view and the wheel number.
		/// <param name="index">The wheel count indexed from 0.</param>
		/// </summary>
		[MenuAction("GetWheelValueType")]
		public TimelineWheelViewPropertyTypes GetWheelValueType(int index)
		{
			// Every row of WheelTypeValueLookup has three entries, and a null entry marks an
			// unused wheel. Both an index outside 0 to 2 and an unused wheel give None.
			if (index >= 0 && index < 3)
			{
				var entry = WheelTypeValueLookup[this.WheelView][index];

				if (entry != null)
				{
					return entry.Item1;
				}
			}

			return TimelineWheelViewPropertyTypes.None;
		}

		/// <summary>
		/// Returns the wheel's displayed name based on the wheel view and the wheel number.
		/// <param name="index">The wheel count indexed from 0.</param>
		/// </summary>
		[MenuAction("GetWheelValueName")]
		public string GetWheelValueName(int index)
		{
			// An unused wheel gives an empty name, which also becomes the action annotation in
			// SetWheelValue and IncrementTriggerWheelParameter.
			var entry = WheelTypeValueLookup[this.WheelView][index];

			if (entry != null)
			{
				return entry.Item2;
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns whether the current wheel view specified should display trigger values.
		/// </summary>
		[MenuAction("GetWheelIsTriggerValues")]
		public bool GetWheelIsTriggerValues()
		{
			// These four views show and edit the selected triggers. The cursor, current time,
			// scroll, connected and none views do not.
			switch (this.WheelView)
			{
				case TimelineWheelViews.Position:
				case TimelineWheelViews.StartLengthEnd:
				case TimelineWheelViews.RepeatsOffset:
				case TimelineWheelViews.FadeInFadeOutLevel:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the snap point nearest the selected start or end of the context trigger group.
		/// </summary>
		/// <returns></returns>
		[MenuAction("GetSnapPoint")]
		public ObservableTimecodeTime GetSnapPoint(int index, bool earlyPoint)
		{
			// This needs both a context timeline and a context group. The reference time is the
			// context group's start for wheel 0, or its end for wheel 2 in StartLengthEnd. Other
			// wheels and views return zero.
			if (ContextTimelineId != 0 && ContextTriggerGroupId != 0)
			{
				TimeSpan cursorPos = TimeSpan.Zero;

				switch (this.WheelView)
				{
					case TimelineWheelViews.StartLengthEnd:
						if (index == 0)
						{
							cursorPos = ContextTriggerGroupPosition.Time;
						}
						else if (index == 2)
						{
							cursorPos = ContextTriggerGroupEndTime.Time;
						}
						else
						{
							return new ObservableTimecodeTime(TimecodeTime.Zero);
						}
						break;

					case TimelineWheelViews.Position:
						if (index == 0)
						{
							cursorPos = ContextTriggerGroupPosition.Time;
						}
						else
						{
							return new ObservableTimecodeTime(TimecodeTime.Zero);
						}
						break;

					case TimelineWheelViews.FadeInFadeOutLevel:
					case TimelineWheelViews.RepeatsOffset:
					case TimelineWheelViews.CursorPosition:
					case TimelineWheelViews.CurrentTime:
					case TimelineWheelViews.ScrollZoom:
						return new ObservableTimecodeTime(TimecodeTime.Zero);
				}

				//set a default time of the timeline length.

				TimeSpan time = earlyPoint ? ContextTimeline.Info.StartTime : ContextTimeline.Info.EndTime;
				// The default result is the timeline start for an early point and the timeline end
				// otherwise. minDistance starts at MaxValue, so any candidate found below replaces
				// that default.
				TimeSpan minDistance = TimeSpan.MaxValue;
				TimeSpan distance;

				//iterate the group of triggers on the same track.

				TimelineTrackStateInfo track;

				// Only unselected groups on the context group's track are candidates, so the
				// selection never snaps to itself.
				if (ContextTimeline.Info.TracksInfo.TryGetValue(ContextTriggerGroup.Info.TrackId, out track))
				{
					foreach (TimelineTriggerGroupHandle g in track.TriggerGroups)
					{
						//ignore handles to triggers in this selection.

						if (!g.Selected)
						{
							distance = cursorPos - g.Info.Time;

							//get the nearest earlier trigger edge.

							if (earlyPoint)
							{
								// Early search example: reference 20 s and an unselected group
								// from 12 s to 16 s. Its start, 8 s back, becomes the best; then
								// its end, 4 s back, replaces it. The loop stops at the first
								// unselected group that starts at or after the reference.
								if (distance.Ticks <= 0)
								{
									break;
								}

								if (distance < minDistance)
								{
									time = g.Info.Time;
									minDistance = distance;
								}

								distance = cursorPos - g.Info.EndTime;

								if (distance.Ticks > 0 && distance < minDistance)
								{
									time = g.Info.EndTime;
									minDistance = distance;
								}
							}
							else
							{
								//get the closest spot on the timeline.

								if (distance.Ticks < 0)
								{
									// In the late search, a group starting after the reference
									// offers both edges, compared by absolute distance. A group
									// starting at or before the reference offers only an end that
									// lies after it.
									distance = distance.Duration();

									if (distance < minDistance)
									{
										time = g.Info.Time;
										minDistance = distance;
									}

									distance = (cursorPos - g.Info.EndTime).Duration();

									if (distance < minDistance)
									{
										time = g.Info.EndTime;
										minDistance = distance;
									}
								}
								else
								{
									distance = cursorPos - g.Info.EndTime;

									if (distance.Ticks < 0)
									{
										distance = distance.Duration();

										if (distance < minDistance)
										{
											time = g.Info.EndTime;
											minDistance = distance;
										}
									}
								}
							}
						}
					}
				}

				//check the cursor position.

				TimeSpan cursorTime = ContextTimelineCursorPosition.Time;
				// The cursor is a candidate as well: behind the reference for an early point,
				// ahead of it otherwise. Continuing the example, a cursor at 18 s is 2 s back,
				// closer than 16 s, so 18 s is returned.
				distance = cursorPos - cursorTime;

				if (earlyPoint)
				{
					if (distance.Ticks > 0 && distance < minDistance)
					{
						time = cursorTime;
						minDistance = distance;
					}
				}
				else if (distance.Ticks < 0)
				{
					distance = distance.Duration();

					if (distance < minDistance)
					{
						time = cursorTime;
						minDistance = distance;
					}
				}

				// The result is built at the context timeline's frame rate, so it shows in the
				// same units as the other times.
				return new ObservableTimecodeTime(new TimecodeTime(time, ContextTimelineFrameRate));
			}

			return new ObservableTimecodeTime(TimecodeTime.Zero);
		}

		/// <summary>
		/// Returns the wheel's displayed value based on the wheel view and the wheel number.
		/// <param name="index">The wheel count indexed from 0.</param>
		/// </summary>
		[MenuAction("GetWheelValue")]
		public object GetWheelValue(int index)
		{
			// Combinations of view and wheel that have no value fall through to null, which
			// includes the None and Connected views.
			switch (this.WheelView)
			{
				case TimelineWheelViews.StartLengthEnd:
					switch (index)
					{
						case 0:
							return ContextTriggerGroupPosition;
						case 1:
							// The length is derived, not stored. For example, position 10 s and
							// end 14 s show 4 s.
							return new AcwTimeSpan(ContextTriggerGroupEndTime.Time - ContextTriggerGroupPosition.Time);
						case 2:
							return ContextTriggerGroupEndTime;
					}
					break;
				case TimelineWheelViews.FadeInFadeOutLevel:
					switch (index)
					{
						case 0:
							return ContextTriggerGroupFadeInTime;
						case 1:
							return ContextTriggerGroupFadeOutTime;
						case 2:
							// The level is shown multiplied by 100, so a stored 0.75 shows as 75.
							return ContextTriggerGroupLevel * 100;
					}
					break;
				case TimelineWheelViews.RepeatsOffset:
					switch (index)
					{
						case 0:
							return ContextTriggerGroupRepeats;
						case 1:
							return ContextTriggerGroupRepeatOffset;
						case 2:
							return null;
					}
					break;
				case TimelineWheelViews.Position:
					if (index == 0)
					{
						return ContextTriggerGroupPosition;
					}
					break;
				case TimelineWheelViews.CursorPosition:
					if (index == 0)
					{
						return new ObservableTimecodeTime(ContextTimelineCursorPosition);
					}
					break;
				case TimelineWheelViews.CurrentTime:
					if (index == 0)
					{
						return new ObservableTimecodeTime(ContextTimelinePausedTime);
					}
					break;
				case TimelineWheelViews.ScrollZoom:
					switch (index)
					{
						case 0:
							return ContextTimelineViewTimeOffset;
						case 1:
							// The vertical scroll wheel has no tracked value here and always reads
							// 0.
							return 0f;
						case 2:
							return ContextTimelineViewWidth;
					}
					break;
			}

			return null;
		}

		/// <summary>
		/// Sets the value for the wheel of the current wheel view.
		/// <param name="index">The wheel count indexed from 0.</param>
		/// <param name="value">The new value for the wheel.</param>
		/// <param name="maintainTriggerOffset">if set to <c>true</c> space between triggers will be maintained.</param>
		/// </summary>
		[MenuAction("SetWheelValue", "Set {0}")]
		public void SetWheelValue(int index, object value, bool maintainTriggerOffset)
		{
			// The wheel name fills the {0} in "Set {0}".
			ActionScript.AnnotateContextDescription(GetWheelValueName(index));

			switch (this.WheelView)
			{
				case TimelineWheelViews.StartLengthEnd:
					switch (index)
					{
						case 0:
							if (maintainTriggerOffset)
							{
								// With maintainTriggerOffset, the absolute value becomes a delta
								// from the context group. For example, a context group at 10 s set
								// to 12 s moves every selected trigger by 2 s and keeps their
								// spacing. Without it, every selected trigger gets the same start
								// time.
								TimeSpan delta = ((ObservableTimecodeTime)value).Time - ContextTriggerGroup.Info.Time;

								EnsureTriggerSelectionIsVisible(delta, true, delta.Ticks < 0);

								SetSelectedTriggersProperty(TimelineTriggerProperties.Time, new Property.PropertyDelta(delta));
							}
							else
							{
								TimeSpan time = ((ObservableTimecodeTime)value).Time;

								EnsureTriggerSelectionIsVisible(time, false, true);

								SetSelectedTriggersProperty(TimelineTriggerProperties.Time, time, false);
							}
							break;

						case 1:
							if (maintainTriggerOffset)
							{
								// Example: a context group from 10 s to 14 s given a new length of
								// 6 s gives a delta of 2 s. The delta is applied to end triggers
								// only, so each selected playback group grows by 2 s.
								TimeSpan delta = ((AcwTimeSpan)value).TimeOrDefault - (ContextTriggerGroup.Info.EndTime - ContextTriggerGroup.Info.Time);

								EnsureTriggerSelectionIsVisible(delta, true, false);

								SetSelectedTriggersProperty(TimelineTriggerProperties.Time, new Property.PropertyDelta(delta), true);
							}
							else
							{
								//stacked triggers will ignore other trigger events, we need to move them individual.

								TimeSpan length = ((AcwTimeSpan)value).TimeOrDefault;
								// Example: a group at 10 s with a 2 s fade out and a length of 5 s
								// puts its end trigger at 10 + 5 − 2 = 13 s. endTime keeps the
								// latest new end, 15 s here, to scroll into view.
								TimeSpan endTime = TimeSpan.MinValue;

								foreach (TimelineTriggerGroupHandle trigger in this.SelectedTriggerGroups.Where(g => !g.Info.IsSingularTriggerGroup))
								{
									TimelineTriggerInfo endTrigger = trigger.Info.GetEndTrigger();

									if (endTrigger != null)
									{
										TimeSpan newEndTime = trigger.Info.Time + length;

										if (newEndTime > endTime)
										{
											endTime = newEndTime;
										}

										Timelines.SetTimelineTrackTriggerPropertyValue(
											ContextTimelineId,
											trigger.Info.TrackId,
											endTrigger.Id,
											TimelineTriggerProperties.Time, newEndTime - trigger.Info.FadeOutTime);
									}
								}

								EnsureTriggerSelectionIsVisible(endTime, false, false);
							}
							break;

						case 2:
							if (maintainTriggerOffset)
							{
								TimeSpan delta = ((ObservableTimecodeTime)value).Time - ContextTriggerGroup.Info.EndTime;

								EnsureTriggerSelectionIsVisible(delta, true, false);

								SetSelectedTriggersProperty(TimelineTriggerProperties.Time, new Property.PropertyDelta(delta), true);
							}
							else
							{
								//stacked triggers will ignore other trigger events, we need to move them individual.

								TimeSpan endTime = ((ObservableTimecodeTime)value).Time;

								foreach (TimelineTriggerGroupHandle trigger in this.SelectedTriggerGroups.Where(g => !g.Info.IsSingularTriggerGroup))
								{
									TimelineTriggerInfo endTrigger = trigger.Info.GetEndTrigger();

									if (endTrigger != null)
									{
										// Every end trigger gets the same absolute end minus its
										// own fade out. For example, an end of 20 s with a 3 s
										// fade puts the end trigger at 17 s.
										Timelines.SetTimelineTrackTriggerPropertyValue(
											ContextTimelineId,
											trigger.Info.TrackId,
											endTrigger.Id,
											TimelineTriggerProperties.Time, endTime - trigger.Info.FadeOutTime);
									}
								}

								EnsureTriggerSelectionIsVisible(endTime, false, false);
							}
							break;
					}
					break;

				case TimelineWheelViews.FadeInFadeOutLevel:
					switch (index)
					{
						case 0:
							if (maintainTriggerOffset)
							{
								// Fade-in edits go only to playback groups, on their non-end
								// triggers. Fade-out edits go to end triggers.
								SetSelectedTriggerActionsProperty(TimelineActionProperties.FadeTime, new Property.PropertyDelta(new AcwTimeSpan(((AcwTimeSpan)value).TimeOrDefault - ContextTriggerGroup.Info.FadeInTime)), false, TimelineTriggerTypes.Playback);
							}
							else
							{
								SetSelectedTriggerActionsProperty(TimelineActionProperties.FadeTime, new AcwTimeSpan(((AcwTimeSpan)value).TimeOrDefault), false, TimelineTriggerTypes.Playback);
							}
							break;

						case 1:
							if (maintainTriggerOffset)
							{
								SetSelectedTriggerActionsProperty(TimelineActionProperties.FadeTime, new Property.PropertyDelta(new AcwTimeSpan(((AcwTimeSpan)value).TimeOrDefault - ContextTriggerGroup.Info.FadeOutTime)), true);
							}
							else
							{
								SetSelectedTriggerActionsProperty(TimelineActionProperties.FadeTime, new AcwTimeSpan(((AcwTimeSpan)value).TimeOrDefault), true);
							}
							break;

						case 2:
							// The wheel value is divided by 100 before it is sent, so 75 becomes
							// 0.75. The cast expects a boxed float.
							SetSelectedTriggerActionsProperty(TimelineActionProperties.Level, (double)((float)value / 100), false, TimelineTriggerTypes.Playback);
							break;
					}
					break;

				case TimelineWheelViews.RepeatsOffset:
					switch (index)
					{
						case 0:
							// Repetitions take the absolute int. SetSelectedTriggerGroupsProperty
							// skips singular groups.
							SetSelectedTriggerGroupsProperty(TimelineTriggerGroupProperties.Repetitions, (int)value);
							break;

						case 1:
							// Both branches are typed object so that either a PropertyDelta or a
							// plain TimeSpan can be passed.
							SetSelectedTriggerGroupsProperty(TimelineTriggerGroupProperties.RepetitionDelay, maintainTriggerOffset ? new Property.PropertyDelta(((AcwTimeSpan)value).TimeOrDefault - ContextTriggerGroup.Info.RepetitionOffset) : (object)((AcwTimeSpan)value).TimeOrDefault);
							break;

						case 2:
							return;
					}
					break;

				case TimelineWheelViews.Position:
					if (index == 0)
					{
						if (maintainTriggerOffset)
						{
							SetSelectedTriggersProperty(TimelineTriggerProperties.Time, new Property.PropertyDelta(((ObservableTimecodeTime)value).Time - ContextTriggerGroup.Info.Time));
						}
						else
						{
							SetSelectedTriggersProperty(TimelineTriggerProperties.Time, ((ObservableTimecodeTime)value).Time);
						}
					}
					break;

				case TimelineWheelViews.CursorPosition:
					if (index == 0)
					{
						// The absolute cursor time is applied with SetCursorPosition's defaults,
						// so the live timecode moves as well.
						SetCursorPosition(((ObservableTimecodeTime)value).Time);
					}
					return;

				case TimelineWheelViews.CurrentTime:
					if (index == 0)
					{
						// The false flag sets the live time absolutely, as opposed to the relative
						// call in IncrementTriggerWheelParameter.
						this.Timecode.SetCurrentTime(ContextTimelineTimecodeId, false, ((ObservableTimecodeTime)value).Time);
					}
					return;

				case TimelineWheelViews.ScrollZoom:
					switch (index)
					{
						case 0:
							// Wheel 0 sets the offset and wheel 2 sets the width. Wheel 1 changes
							// nothing, but the view properties are still refreshed and the scroll
							// event still raised.
							ContextTimeline.Info.ViewTimeOffset = ((ObservableTimecodeTime)value).Time;
							break;

						case 2:
							ContextTimeline.Info.ViewWidth = ((AcwTimeSpan)value).TimeOrDefault;
							break;
					}

					UpdateContextTimelineProperties();

					if (TimelineScrollUpdated != null)
					{
						TimelineScrollUpdated(this, EventArgs.Empty);
					}
					return;

				default:
					return;
			}

			// Only trigger-editing views reach this point; the cursor, current time, scroll and
			// default cases return earlier.
			StartNewTriggerGroupSelection = true;
		}

		/// <summary>
		/// Sets the selected triggers property.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="propertyId">The property id.</param>
		/// <param name="endTriggers">if set to <c>true</c> [end triggers] only use end triggers.</param>
		/// <param name="typeFilter">The type filter.</param>
		private void SetSelectedTriggersProperty(TimelineTriggerProperties propertyId, object value, bool endTriggers = false, TimelineTriggerTypes typeFilter = TimelineTriggerTypes.None)
		{
			// The list of selected trigger ids is rebuilt for each call, so it reflects the
			// selection at the moment of the edit.
			Timelines.SetTimelineTrackTriggerPropertyValues(ContextTimelineId, GetSelectedTriggerIds(endTriggers, typeFilter), propertyId, value);
		}

		/// <summary>
		/// Sets the selected triggers action property.
		/// </summary>
		/// <param name="propertyId">The property id.</param>
		/// <param name="value">The value.</param>
		/// <param name="endTriggers">if set to <c>true</c> [end triggers].</param>
		/// <param name="typeFilter">The type filter.</param>
		private void SetSelectedTriggerActionsProperty(TimelineActionProperties propertyId, object value, bool endTriggers = false, TimelineTriggerTypes typeFilter = TimelineTriggerTypes.None)
		{
			Timelines.SetTimelineTrackTriggerActionPropertyValues(ContextTimelineId, GetSelectedTriggerIds(endTriggers, typeFilter), propertyId, value);
		}

		/// <summary>
		/// Sets a property on the selected non singular trigger groups.
		/// </summary>
		/// <param name="propertyId">The property id.</param>
		/// <param name="value">The value.</param>
		private void SetSelectedTriggerGroupsProperty(TimelineTriggerGroupProperties propertyId, object value)
		{
			// Singular groups are skipped. When none remain, the controller is not called at all.
			IEnumerable<AcwTimelineTrackTriggerGroupPair> triggerPairs = SelectedTriggerGroups.Where(g => !g.Info.IsSingularTriggerGroup).Select(g => new AcwTimelineTrackTriggerGroupPair(g.Info.TrackId, g.TitanId));

			if (triggerPairs.Any())
			{
				Timelines.SetTimelineTrackTriggerGroupPropertyValues(ContextTimelineId, triggerPairs, propertyId, value);
			}
		}

		/// <summary>
		/// Applies an offset to the cursor position.
		/// </summary>
		[MenuAction("ApplyOffsetToCursorPosition")]
		public void ApplyOffsetToCursorPosition(ObservableTimecodeTime offset, bool add)
		{
			// For example, 3 s with add set to false moves the cursor 3 s earlier and also moves
			// the live time.
			TimeSpan timespan = add ? offset.Time : -offset.Time;

			this.SetCursorPosition(timespan, true);
		}

		[MenuAction("IncrementTriggerWheelParameter", "Wheel Timeline Property")]
		public void IncrementTriggerWheelParameter(int wheelIndex, float value, double timeDelta, bool fast)
		{
			// Nothing happens without a context timeline and its Info. Time deltas come from
			// WheelAccelerationHelper, scaled by the view width in milliseconds, so the same turn
			// moves further when zoomed out.
			if (ContextTimeline != null && ContextTimeline.Info != null)
			{
				ActionScript.AnnotateContextDescription(GetWheelValueName(wheelIndex));

				switch (this.WheelView)
				{
					case TimelineWheelViews.StartLengthEnd:
						switch (wheelIndex)
						{
							case 0:
								{
									TimeSpan delta = TimeSpan.FromMilliseconds(WheelAccelerationHelper.AccelerateWheelIncrement(value, timeDelta, fast, this.ContextTimelineViewWidth.TimeOrDefault.TotalMilliseconds, Settings.WheelAccelerationOptions));

									EnsureTriggerSelectionIsVisible(delta, true, delta.Ticks < 0);

									SetSelectedTriggersProperty(TimelineTriggerProperties.Time, new Property.PropertyDelta(delta));
								}
								break;

							case 1:
								{
									TimeSpan delta = TimeSpan.FromMilliseconds(WheelAccelerationHelper.AccelerateWheelIncrement(value, timeDelta, fast, this.ContextTimelineViewWidth.TimeOrDefault.TotalMilliseconds, Settings.WheelAccelerationOptions));

									EnsureTriggerSelectionIsVisible(delta, true, false);

									// Wheels 1 and 2 both move only the end triggers by the delta,
									// lengthening or shortening each selected playback group.
									SetSelectedTriggersProperty(TimelineTriggerProperties.Time, new Property.PropertyDelta(delta), true);
								}
								break;
							case 2:
								{
									TimeSpan delta = TimeSpan.FromMilliseconds(WheelAccelerationHelper.AccelerateWheelIncrement(value, timeDelta, fast, this.ContextTimelineViewWidth.TimeOrDefault.TotalMilliseconds, Settings.WheelAccelerationOptions));

									EnsureTriggerSelectionIsVisible(delta, true, false);

									SetSelectedTriggersProperty(TimelineTriggerProperties.Time, new Property.PropertyDelta(delta), true);
								}
								break;
						}
						break;

					case TimelineWheelViews.FadeInFadeOutLevel:
						switch (wheelIndex)
						{
							case 0:
								{
									TimeSpan delta = TimeSpan.FromMilliseconds(WheelAccelerationHelper.AccelerateWheelIncrement(value, timeDelta, fast, this.ContextTimelineViewWidth.TimeOrDefault.TotalMilliseconds, Settings.WheelAccelerationOptions));

									SetSelectedTriggerActionsProperty(TimelineActionProperties.FadeTime, new Property.PropertyDelta(new AcwTimeSpan(delta)));
								}
								break;

							case 1:
								{
									TimeSpan delta = TimeSpan.FromMilliseconds(WheelAccelerationHelper.AccelerateWheelIncrement(value, timeDelta, fast, this.ContextTimelineViewWidth.TimeOrDefault.TotalMilliseconds, Settings.WheelAccelerationOptions));

									SetSelectedTriggerActionsProperty(TimelineActionProperties.FadeTime, new Property.PropertyDelta(new AcwTimeSpan(delta)), true);
								}
								break;

							case 2:
								{
									// The level is accelerated against a range of 1000 and then
									// divided by 1000, giving a fractional level delta.
									double delta = WheelAccelerationHelper.AccelerateWheelIncrement(value, timeDelta, fast, 1000, Settings.WheelAccelerationOptions) / 1000;

									SetSelectedTriggerActionsProperty(TimelineActionProperties.Level, new Property.PropertyDelta(delta));
								}
								break;
						}
						break;

					case TimelineWheelViews.RepeatsOffset:
						switch (wheelIndex)
						{
							case 0:
								// Each event steps repetitions by exactly one, whatever its size;
								// a value of 0 counts as a step down.
								SetSelectedTriggerGroupsProperty(TimelineTriggerGroupProperties.Repetitions, value > 0 ? new Property.PropertyDelta(1) : new Property.PropertyDelta(-1));
								break;

							case 1:
								TimeSpan delta = TimeSpan.FromMilliseconds(WheelAccelerationHelper.AccelerateWheelIncrement(value, timeDelta, fast, this.ContextTimelineViewWidth.TimeOrDefault.TotalMilliseconds, Settings.WheelAccelerationOptions));

								SetSelectedTriggerGroupsProperty(TimelineTriggerGroupProperties.RepetitionDelay, new Property.PropertyDelta(delta));
								break;

							case 2:
								return;
						}
						break;

					case TimelineWheelViews.Position:
						if (wheelIndex == 0)
						{
							TimeSpan delta = TimeSpan.FromMilliseconds(WheelAccelerationHelper.AccelerateWheelIncrement(value, timeDelta, fast, this.ContextTimelineViewWidth.TimeOrDefault.TotalMilliseconds, Settings.WheelAccelerationOptions));

							EnsureTriggerSelectionIsVisible(delta, true, delta.Ticks < 0);

							SetSelectedTriggersProperty(TimelineTriggerProperties.Time, new Property.PropertyDelta(delta));
						}
						break;

					case TimelineWheelViews.CursorPosition:
						if (wheelIndex == 0)
						{
							TimeSpan delta = TimeSpan.FromMilliseconds(WheelAccelerationHelper.AccelerateWheelIncrement(value, timeDelta, fast, this.ContextTimelineViewWidth.TimeOrDefault.TotalMilliseconds, Settings.WheelAccelerationOptions));

							SetCursorPosition(delta, true);
						}
						return;

					case TimelineWheelViews.CurrentTime:
						if (wheelIndex == 0)
						{
							TimeSpan delta = TimeSpan.FromMilliseconds(WheelAccelerationHelper.AccelerateWheelIncrement(value, timeDelta, fast, this.ContextTimelineViewWidth.TimeOrDefault.TotalMilliseconds, Settings.WheelAccelerationOptions));

							this.Timecode.SetCurrentTime(ContextTimelineTimecodeId, true, delta);
						}
						return;

					case TimelineWheelViews.ScrollZoom:
						switch (wheelIndex)
						{
							case 0:
								TimeSpan delta = TimeSpan.FromMilliseconds(WheelAccelerationHelper.AccelerateWheelIncrement(value, timeDelta, fast, this.ContextTimelineViewWidth.TimeOrDefault.TotalMilliseconds, Settings.WheelAccelerationOptions));

								// The view offset is clamped at zero, so scrolling left stops at
								// the timeline start.
								TimeSpan viewTimeOffset = ContextTimeline.Info.ViewTimeOffset + delta;

								if (viewTimeOffset.Ticks < 0)
								{
									viewTimeOffset = TimeSpan.Zero;
								}

								ContextTimeline.Info.ViewTimeOffset = viewTimeOffset;
								break;

							case 1:
								// The vertical offset adds the raw wheel value with no
								// acceleration and is clamped at zero.
								double vertOffset = ContextTimeline.Info.ViewVerticalOffset + value;

								if (vertOffset < 0)
								{
									vertOffset = 0;
								}

								ContextTimeline.Info.ViewVerticalOffset = vertOffset;
								break;

							case 2:
								TimeSpan viewWidth;

								// Example: a width of 10 s turned up becomes 10.5 s, or about
								// 11.58 s when fast, using 1.05 cubed. Turning down divides
								// instead. The result is clamped between 500 ms and 24 hours.
								double screenDelta = Math.Pow(1.05, fast ? 3 : 1);

								if (value > 0)
								{
									viewWidth = TimeSpan.FromMilliseconds(ContextTimeline.Info.ViewWidth.TotalMilliseconds * screenDelta);
								}
								else
								{
									viewWidth = TimeSpan.FromMilliseconds(ContextTimeline.Info.ViewWidth.TotalMilliseconds / screenDelta);
								}

								if (viewWidth < TimeSpan.FromMilliseconds(500))
								{
									viewWidth = TimeSpan.FromMilliseconds(500);
								}

								if (viewWidth > TimeSpan.FromHours(24))
								{
									viewWidth = TimeSpan.FromHours(24);
								}

								ContextTimeline.Info.ViewWidth = viewWidth;
								break;
						}

						UpdateContextTimelineProperties();

						if (TimelineScrollUpdated != null)
						{
							TimelineScrollUpdated(this, EventArgs.Empty);
						}
						return;

					default:
						return;
				}

				// Only edits to trigger views reach this point, so the next menu selection starts
				// a new selection.
				this.StartNewTriggerGroupSelection = true;
			}
		}

		public event EventHandler TimelineScrollUpdated;

		[MenuAction("UpdateTimelineViewProperties")]
		public void UpdateTimelineViewProperties(TimeSpan viewTimeOffset, double viewVerticaOffset, TimeSpan viewWidth)
		{
			// The view values are written only when a context exists, but the refresh always runs.
			// Without a context it resets the copied properties.
			if (ContextTimeline != null && ContextTimeline.Info != null)
			{
				ContextTimeline.Info.ViewTimeOffset = viewTimeOffset;
				ContextTimeline.Info.ViewVerticalOffset = viewVerticaOffset;
				ContextTimeline.Info.ViewWidth = viewWidth;
			}

			UpdateContextTimelineProperties();
		}

		[MenuAction("RefreshWheelView")]
		public void RefreshWheelView()
		{
			// A null direction leaves a playback context on its current view, while
			// UpdateWheelView steps through the playback views.
			UpdateOrRefreshWheelView(null);
		}

		[MenuAction("UpdateWheelView")]
		public void UpdateWheelView(bool up)
		{
			UpdateOrRefreshWheelView(up);
		}

		/// <summary>
		/// Updates, refreshes or changes the wheel views based on the current selection and context state.
		/// </summary>
		/// <param name="up">if set to <c>true</c> [up].</param>
		private void UpdateOrRefreshWheelView(bool? up = null)
		{
			// The checks run in this order: a connected timeline not shown on the wheels, then no
			// context timeline (None), a context group, a selected cursor, and finally ScrollZoom.
			if (!ShowTimelineOnWheels && Timelines.IsTimelineConnected)
			{
				WheelView = TimelineWheelViews.Connected;
			}
			else if (ContextTimeline != null)
			{
				if (ContextTriggerGroup != null)
				{
					if (ContextTriggerGroup.Info.TriggerGroupType == TimelineTriggerTypes.Playback)
					{
						// The three playback views form a cycle. Going up runs StartLengthEnd,
						// FadeInFadeOutLevel, RepeatsOffset, then back to StartLengthEnd; going
						// down reverses it. Any other current view returns to the remembered
						// triggerView.
						if (up != null)
						{
							switch (this.WheelView)
							{
								case TimelineWheelViews.StartLengthEnd:
									this.WheelView = up.Value ? TimelineWheelViews.FadeInFadeOutLevel : TimelineWheelViews.RepeatsOffset;
									break;

								case TimelineWheelViews.FadeInFadeOutLevel:
									this.WheelView = up.Value ? TimelineWheelViews.RepeatsOffset : TimelineWheelViews.StartLengthEnd;
									break;

								case TimelineWheelViews.RepeatsOffset:
									this.WheelView = up.Value ? TimelineWheelViews.StartLengthEnd : TimelineWheelViews.FadeInFadeOutLevel;
									break;

								default:
									this.WheelView = triggerView;
									break;
							}

							// The result is remembered, so leaving the playback views and coming
							// back restores the last one used.
							triggerView = this.WheelView;
						}
					}
					else
					{
						// A context group that is not a playback group always uses the Position
						// view.
						this.WheelView = TimelineWheelViews.Position;
					}
				}
				else
				{
					if (CursorSelected)
					{
						// A selected cursor shows the live time while the timer is paused, and the
						// cursor position otherwise.
						this.WheelView = ShowPausedTimeOnWheels ? TimelineWheelViews.CurrentTime : TimelineWheelViews.CursorPosition;
					}
					else
					{
						this.WheelView = TimelineWheelViews.ScrollZoom;
					}
				}
			}
			else
			{
				this.WheelView = TimelineWheelViews.None;
			}
		}

		/// <summary>
		/// Set the selected trigger into the current view.
		/// </summary>
		/// <param name="time">The time.</param>
		/// <param name="delta">if set to <c>true</c> [delta].</param>
		/// <param name="prioritizeEarlyTime">if set to <c>true</c> [prioritize early time].</param>
		private void EnsureTriggerSelectionIsVisible(TimeSpan time, bool delta, bool prioritizeEarlyTime)
		{
			// With delta set, time is added to the earliest start or latest end; otherwise it is
			// an absolute time. Example: earliest start 12 s, delta −5 s, view 10 s to 30 s. The
			// sample at 7 s is outside, and 7 − 10 = −3 s is clamped, so the offset becomes 0.
			if (ContextTimelineId != 0 && EarliestAndLatestSelectedTriggerGroupTimes != null)
			{
				bool updatedOffset = false;

				if (prioritizeEarlyTime)
				{
					TimeSpan sample = delta ? EarliestAndLatestSelectedTriggerGroupTimes.Item1 + time : time;

					if (sample < ContextTimeline.Info.ViewTimeOffset || sample > ContextTimeline.Info.ViewTimeOffset + ContextTimeline.Info.ViewWidth)
					{
						// A sample outside the view is centred by moving the offset half a view
						// width before it.
						TimeSpan newTime = sample - TimeSpan.FromTicks((long)(ContextTimeline.Info.ViewWidth.Ticks / 2d));

						if (newTime.Ticks < 0)
						{
							newTime = TimeSpan.Zero;
						}

						ContextTimeline.Info.ViewTimeOffset = newTime;

						updatedOffset = true;
					}
				}
				else
				{
					TimeSpan sample = delta ? EarliestAndLatestSelectedTriggerGroupTimes.Item2 + time : time;

					if (sample < ContextTimeline.Info.ViewTimeOffset || sample > ContextTimeline.Info.ViewTimeOffset + ContextTimeline.Info.ViewWidth)
					{
						TimeSpan newTime = sample - TimeSpan.FromTicks((long)(ContextTimeline.Info.ViewWidth.Ticks / 2d));

						if (newTime.Ticks < 0)
						{
							newTime = TimeSpan.Zero;
						}

						ContextTimeline.Info.ViewTimeOffset = newTime;

						updatedOffset = true;
					}
				}

				// The refresh and the event both run only when there is a listener; without one,
				// only the offset on the state info changes.
				if (updatedOffset && TimelineScrollUpdated != null)
				{
					UpdateContextTimelineProperties();

					TimelineScrollUpdated(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Helper function that updates the selection when the live timed value changes out of view.
		/// </summary>
		private void EnsureLiveTimeIsVisible()
		{
			// The view follows the live time only while nothing is selected and the cursor is not
			// selected, so editing is never scrolled away.
			if (ContextTimelineId != 0 && SelectedTriggerGroups.Count == 0 && !this.CursorSelected)
			{
				bool updatedOffset = false;

				if (ContextTimeline.TimerHandle != null && ContextTimeline.TimerHandle.Info != null && ContextTimeline.TimerHandle.Info.Info != null)
				{
					var currTime = ContextTimeline.TimerHandle.Info.Info.CurrentTime;

					// Example: view 0 s to 20 s and live time at 25 s. The new offset is 25 − 5 =
					// 20 s, which puts the live time a quarter of the way in.
					if (currTime > ContextTimeline.Info.ViewTimeOffset + ContextTimeline.Info.ViewWidth)
					{
						var newOffs = currTime - TimeSpan.FromTicks((long)(ContextTimeline.Info.ViewWidth.Ticks * 0.25));

						if (newOffs.Ticks < 0)
						{
							newOffs = TimeSpan.Zero;
						}

						ContextTimeline.Info.ViewTimeOffset = newOffs;

						updatedOffset = true;
					}
					else if (ContextTimeline.TimerHandle.Info.Info.CurrentTime < ContextTimeline.Info.ViewTimeOffset)
					{
						// A live time left of the view becomes the new offset, clamped at zero.
						var newOffs = currTime;

						if (newOffs.Ticks < 0)
						{
							newOffs = TimeSpan.Zero;
						}

						ContextTimeline.Info.ViewTimeOffset = newOffs;

						updatedOffset = true;
					}
				}

				if (updatedOffset && TimelineScrollUpdated != null)
				{
					UpdateContextTimelineProperties();

					TimelineScrollUpdated(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Moves the cursor, or the live time when the paused time is shown on the wheels, by the specified time.
		/// </summary>
		/// <param name="timeSpan">The time span.</param>
		/// <param name="fast">if set to <c>false</c> the time span is reduced to a tenth.</param>
		[MenuAction("IncrementCursorPosition")]
		public void IncrementCursorPosition(TimeSpan timeSpan, bool fast)
		{
			// Without fast, the step is cut to a tenth, so 1 s becomes 100 ms.
			if (!fast)
			{
				timeSpan = timeSpan.DivideBy(10);
			}

			// While the wheels show the paused time, the step moves the live timecode. Otherwise
			// it moves the cursor, which also moves the live time.
			if (ShowPausedTimeOnWheels && ContextTimelineTimecodeId != 0)
			{
				this.Timecode.SetCurrentTime(ContextTimelineTimecodeId, true, timeSpan);
			}
			else
			{
				SetCursorPosition(timeSpan, true);
			}
		}

		/// <summary>
		/// Sets the cursor position.
		/// </summary>
		/// <param name="timeSpan">The time span.</param>
		/// <param name="delta">if set to <c>true</c> [delta].</param>
		/// <param name="setLiveTime">if set to <c>true</c> [set live time].</param>
		public void SetCursorPosition(TimeSpan timeSpan, bool delta = false, bool setLiveTime = true)
		{
			// With delta, the span is added to the current cursor; otherwise it replaces the
			// cursor. Both use the context frame rate.
			if (delta)
			{
				ContextTimelineCursorPosition.Add(new TimecodeTime(timeSpan, ContextTimelineFrameRate));
			}
			else
			{
				ContextTimelineCursorPosition = new ObservableTimecodeTime(new TimecodeTime(timeSpan, ContextTimelineFrameRate));
			}

			TimeSpan target = ContextTimelineCursorPosition.Time;

			// Moving the live time to the cursor turns off the paused-time view, so the wheels
			// switch back to the cursor position.
			if (setLiveTime && ContextTimelineTimecodeId != 0)
			{
				this.Timecode.SetCurrentTime(ContextTimelineTimecodeId, false, target);

				ShowPausedTimeOnWheels = false;
			}

			if (ContextTimelineStateInfo != null)
			{
				TimeSpan time = target;

				//sync the scroll view

				if (time < ((TimecodeTime)ContextTimelineViewTimeOffset).GetTime() || time > ((TimecodeTime)ContextTimelineViewTimeOffset).GetTime() + ContextTimelineViewWidth.TimeOrDefault)
				{
					// Example: cursor at 50 s and view 10 s to 30 s. The new offset is 50 − 10 =
					// 40 s, which centres the cursor. The offset is clamped at zero.
					TimeSpan newTime = target - TimeSpan.FromTicks((long)(ContextTimelineViewWidth.TimeValue.Ticks / 2d));

					if (newTime.Ticks < 0)
					{
						newTime = TimeSpan.Zero;
					}

					ContextTimelineStateInfo.ViewTimeOffset = newTime;

					// The refresh and the scroll event run only when a listener is attached.
					if (TimelineScrollUpdated != null)
					{
						UpdateContextTimelineProperties();

						TimelineScrollUpdated(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Resets the cursor position.
		/// </summary>
		[MenuAction("ResetCursorPosition")]
		public void ResetCursorPosition()
		{
			// Without context state info, the reset does nothing.
			if (ContextTimelineStateInfo != null)
			{
				ContextTimelineStateInfo.ResetCursorPosition();
			}
		}


		#endregion Wheels

		/// <summary>
		/// The contexts, the cursor flag, the span and the selection list are all cleared before
		/// the base reset runs.
		/// </summary>
		public override void Reset()
		{
			ContextTimeline = null;
			ContextTriggerGroup = null;
			CursorSelected = false;
			EarliestAndLatestSelectedTriggerGroupTimes = null;

			SelectedTriggerGroups.Clear();

			base.Reset();
		}
	}
}
