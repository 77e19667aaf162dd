namespace Weltezo.Titan.Controllers
{
	using Weltezo.Acw;
	using Weltezo.Acw.Titan;
	using Weltezo.Acw.Titan.Clients;
	using Weltezo.General.ExceptionHandling;
	using Weltezo.Menus;
	using Weltezo.Menus.Property;
	using Weltezo.Menus.Providers;
	using Weltezo.Titan.Controllers.Editor.Playbacks;
	using Weltezo.Titan.Controllers.Handles;
	using Weltezo.Titan.Controllers.Handles.Custom;
	using Weltezo.Titan.Controllers.Info;
	using Weltezo.Titan.Controllers.Session;
	using Weltezo.Titan.Controllers.Timecode;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.ServiceModel;
	using JetBrains.Annotations;

	/// <summary>A controller representing the timecode settings</summary>
	[MenuProvider("Timecode", DefaultHandle = "playbackHandle")]
	public class TimecodeController : InfoController<int, TimerStateInfo>, ITitanController, Acw.Titan.ITimecodeUpdate, IDistributedMenuProperties, IHandleFunctionProvider
	{
		#region menu values

		/// <summary>The timecode time converter</summary>
		[MenuPropertyConverter("timecode", true)]
		private readonly TimecodeTimeConverter timecodeTimeConverter = new TimecodeTimeConverter();

		/// <summary>The Titan playback manager</summary>
		private PlaybackController playbackController;

		/// <summary>A handle controller for converting handles to cue lists and vice-versa</summary>
		private readonly HandleController Handles;

		/// <summary>A mapping from Titan Ids to handles</summary>
		private IdToHandleMap<int, TimerHandle> titanIdMap;

        /// <summary>The list of timecode editors</summary>
        private List<TimecodeEditor> timecodeEditors = new List<TimecodeEditor>();

        /// <summary>A dictionary of timecode clock ids to timecode editors</summary>
        private Dictionary<AcwTimecodeClock, TimecodeEditor> timecodeEditorLookup = new Dictionary<AcwTimecodeClock, TimecodeEditor>();

        /// <summary>The timecode editor used as the primary / context timecode editor</summary>
        private TimecodeEditor contextEditor;

        /// <summary>If the timecode is sending values</summary>
        [MenuProperty("Enabled", false, MenuAPIVisibility.All)]
		private readonly MenuProperty<bool> enabled = new MenuProperty<bool>(false);

		/// <summary>A collection of enabled sources</summary>
		[MenuProperty("AvailableSources", false, MenuAPIVisibility.All)]
		private readonly MenuProperty<Dictionary<AcwTimecodeSource, string>> availableSources = new MenuProperty<Dictionary<AcwTimecodeSource, string>>(new Dictionary<AcwTimecodeSource, string>());

		/// <summary>If the timer is recording</summary>
		[MenuProperty("Record", false, MenuAPIVisibility.All)]
		private readonly MenuProperty<bool> record = new MenuProperty<bool>(false);

		/// <summary>The timecode timecode selection width</summary>
		[MenuProperty("Edit.SelectionWidth", false, MenuAPIVisibility.All)]
		private readonly MenuProperty<int> selectionWidth = new MenuProperty<int>(1);

		/// <summary>If out-of-range playbacks are killed</summary>
		[MenuProperty("KillOutOfRangePlaybacks", false, MenuAPIVisibility.All)]
		private readonly DistributedProperty<bool> killOutOfRangePlaybacks = new DistributedProperty<bool>(false);

		/// <summary>If MIDI timecode glitch detection is enabled</summary>
		[MenuProperty("Midi.EnableGlitchDetect", false, MenuAPIVisibility.All)]
		private readonly DistributedProperty<bool> enableGlitchDetection = new DistributedProperty<bool>(false);

		/// <summary>The toleration for MIDI glitch detection</summary>
		[MenuProperty("Midi.GlitchTolerance", false, MenuAPIVisibility.All)]
		protected readonly DistributedProperty<AcwTimeSpan> glitchTolerance = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(1))
			{
				DisplayName = "Glitch Tolerance",
				DefaultValue = AcwTimeSpan.FromSeconds(1),
				CoerseOldCallback = (val, version) => version < new Version("1.0.0.0") && val is float ? AcwTimeSpan.FromSeconds((float)val) : val
			};

		/// <summary>The timeout for MIDI glitch detection</summary>
		[MenuProperty("Midi.GlitchTimeout", false, MenuAPIVisibility.All)]
		protected readonly DistributedProperty<AcwTimeSpan> glitchTimeout = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(1))
			{
				DisplayName = "Glitch Timeout",
				DefaultValue = AcwTimeSpan.FromSeconds(1),
				CoerseOldCallback = (val, version) => version < new Version("1.0.0.0") && val is float ? AcwTimeSpan.FromSeconds((float)val) : val
			};

        #endregion menu values

		/// <summary>The Titan session</summary>
		private ITitanSession session;

		/// <summary>The Titan timecode client</summary>
		private TitanClientAdaptor<ITimecode, ITimecodeUpdate> titanTimecodeClient;

		/// <summary>The Titan timecode events client</summary>
		private TitanClientAdaptor<Weltezo.Acw.Titan.Timecode.Events.ITimecodeEvents, INotifyTimecodeEventsEvents> titanTimecodeEventsClient;

		/// <summary>A value indicating whether this instance has been disposed</summary>
		private bool disposed;

        #region constructor and properties

		/// <summary>Gets or sets the mapping from Titan Ids to handles</summary>
		private IdToHandleMap<int, TimerHandle> TitanIdMap
		{
			get
			{
				return this.titanIdMap;
			}

			set
			{
				// The previous map is disposed before it is replaced. Assigning null, as Dispose
				// does, disposes the current map and leaves nothing in its place.
				if (this.titanIdMap != null)
				{
					this.titanIdMap.Dispose();
				}

				this.titanIdMap = value;
			}
		}

        /// <summary>Initialises a new instance of the TimecodeController class</summary>
        /// <param name="playbackController">The playback controller used to get selected playbacks</param>
        /// <param name="distributedProperties">The distributed properties controller</param>
        /// <param name="handles">The handle controller in use</param>
        public TimecodeController([CanBeNull] PlaybackController playbackController, [NotNull] DistributedPropertiesController distributedProperties, Handles.HandleController handles)
			: base(true)
		{
			// The context editor goes into the list but not into the lookup, so GetEditor never
			// returns it. Being first in the list, it is registered, reset and initialised before
			// the clock editors.
			this.timecodeEditors.Add(this.contextEditor = new TimecodeEditor(this, "Timecode.Context"));

            // Create the timer editors we may need
            this.AddTimecodeEditor("One", AcwTimecodeClock.Master);
            this.AddTimecodeEditor("Two", AcwTimecodeClock.Alternate1);
            this.AddTimecodeEditor("Three", AcwTimecodeClock.Alternate2);
            this.AddTimecodeEditor("Four", AcwTimecodeClock.Alternate3);

            this.playbackController = playbackController;
			// Assigning Session subscribes to Connected and Disconnected. The Titan clients are
			// only created on connection, so Timecode stays null until then.
			this.Session = playbackController.Session;
			this.Handles = handles;

			// This needs Handles, so it must come after the assignment above.
			this.TitanIdMap = new IdToHandleMap<int, TimerHandle>(this.Handles);

			// Each source may appear only once, because Dictionary.Add throws on a duplicate key.
			this.AvailableSources.Add(AcwTimecodeSource.Internal, "Internal");
			this.AvailableSources.Add(AcwTimecodeSource.Midi, "MIDI");
			this.AvailableSources.Add(AcwTimecodeSource.Smpte, "SMPTE");
			this.AvailableSources.Add(AcwTimecodeSource.Winamp, "Winamp");
			this.AvailableSources.Add(AcwTimecodeSource.Clock, "Clock");

			this.RegisterInterfaces();
			// Reset runs RefreshProperties before any session is connected. Timecode is null at
			// that point, so Enabled starts false.
			this.Reset();
			distributedProperties.RegisterDistributedPropertiesClient(this);
			this.Handles.RegisterHandleActionsController(typeof(TimerHandle), this);
		}

		/// <summary>Registers all interfaces of this instance</summary>
		public override void RegisterInterfaces()
		{
			this.Provider.RegisterProperty("Timecode.Controller", this);
			this.Provider.RegisterProvider(this);
			foreach (TimecodeEditor te in this.timecodeEditors)
			{
				te.RegisterInterfaces();
			}
		}

		/// <summary>Resets the properties of this controller</summary>
		protected override void RefreshProperties()
		{
			// Record is cleared on every refresh.
			this.Record = false;
			// Enabled falls back to false while there is no timecode client.
			this.Enabled = this.Timecode != null ? this.Timecode.Enabled : false;
		}

		/// <summary>Gets the context timecode editor</summary>
		public TimecodeEditor ContextEditor
		{
			get
			{
				return this.contextEditor;
			}

			set
			{
				this.contextEditor = value;
			}
		}

		#endregion constructor and properties

		/// <summary>Gets a single timecode editor</summary>
		/// <param name="timecodeId">The ID of the timecode to get a editor for</param>
		/// <returns>Returns the timecode editor for <paramref name="timecodeId"/></returns>
		public TimecodeEditor GetEditor(AcwTimecodeClock timecodeId)
        {
			// Only the clocks added through AddTimecodeEditor have entries. Any other value throws
			// ArgumentOutOfRangeException.
			if (!this.timecodeEditorLookup.TryGetValue(timecodeId, out TimecodeEditor editor))
            {
				throw new ArgumentOutOfRangeException(nameof(timecodeId));
            }

			return editor;
        }

		/// <summary>Gets a value indicating whether the timecode is enabled</summary>
		public bool Enabled
		{
			get
			{
				return this.enabled.Value;
			}

			private set
			{
				// Writing as Owner marks this as a mirror of Titan's state, and EnabledChanged
				// ignores it for that reason.
				this.enabled.SetValue(value, MenuPropertyAuthorCredentials.Owner);
			}
		}

		/// <summary>Gets the MenuProperty representation of the timecode enabled</summary>
		public MenuProperty<bool> TimecodeEnabledProperty
		{
			get
			{
				return this.enabled;
			}
		}

		#region actions

		/// <summary>Handles the Value changed event of the enabled property</summary>
		/// <param name="sender">The sender of the event</param>
		/// <param name="args">The arguments passed with this event</param>
		[MenuPropertyChanged("Enabled", "Set Timecode Enabled")]
		private void EnabledChanged(object sender, ActionParameterChangedEventArgs args)
		{
			// Only changes made by someone other than this class are sent to Titan. Writes through
			// the Enabled setter use Owner credentials and only mirror Titan's state, so
			// forwarding them would echo the value straight back.
			if (args.Author != MenuPropertyAuthorCredentials.Owner)
			{
				this.SetEnabled((bool)args.NewValue);
			}
		}

		/// <summary>Sets whether timecode should be sent</summary>
		/// <param name="enabled">A value indicating whether timecode should be sent</param>
		[MenuAction("SetEnabled", "Set Timecode Enabled", false, MenuAPIVisibility.All)]
		public void SetEnabled(bool enabled)
		{
			this.Timecode.SetTimecodeEnabled(this.Session.CreateToken(), enabled);
			// The property is read back from Titan rather than set to the requested value, so the
			// menu shows what Titan accepted. The private setter writes as Owner, so
			// EnabledChanged does not send it again.
			Enabled = this.Timecode.Enabled;
		}

		/// <summary>Sets where the timecode should come from</summary>
		/// <param name="timecodeId">The ID of the timecode to set</param>
		/// <param name="source">A value indicating where Titan should get its timecode from</param>
		[MenuAction("SetTimecodeSource", "Set Timecode Source", false, MenuAPIVisibility.All)]
		public void SetTimecodeSource(int timecodeId, AcwTimecodeSource source)
		{
			// The edit token is scoped to this timecode id and the "Source" property name.
			this.Timecode.SetTimecodeSource(this.Session.CreatePropertyEditToken(timecodeId, "Source"), timecodeId, source);
		}

		/// <summary>Sets the MIDI input port timecode should come from</summary>
		/// <param name="timecodeId">The ID of the timecode to set</param>
		/// <param name="port">The MIDI input port to read timecode from</param>
		[MenuAction("SetTimecodePort", "Set Timecode Port", false, MenuAPIVisibility.All)]
		public void SetTimecodePort(int timecodeId, int port)
		{
			this.Timecode.SetTimecodePort(this.Session.CreatePropertyEditToken(timecodeId, "Port"), timecodeId, port);
		}

		/// <summary>Gets the available sources</summary>
		public Dictionary<AcwTimecodeSource, string> AvailableSources
		{
			get
			{
				return this.availableSources.Value;
			}

			set
			{
				this.availableSources.Value = value;
			}
		}

		/// <summary>Starts the timecode if it has stopped due to a Stop all playbacks command</summary>
		/// <param name="timecodeId">The ID of the timecode to play</param>
		/// <returns>Returns a value indicating whether the time play worked or not</returns>
		[MenuAction("Play")]
		public bool Play(int timecodeId)
		{
			this.Timecode.Play(timecodeId);
			// This reports success only if Titan says the timer is not paused after the call.
			return !this.Timecode.IsPaused(timecodeId);
		}

		/// <summary>Pauses the timecode</summary>
		/// <param name="timecodeId">The ID of the timecode to pause</param>
		/// <returns>Returns a value indicating whether the time stopped or not</returns>
		[MenuAction("Pause")]
		public bool Pause(int timecodeId)
		{
			this.Timecode.Pause(timecodeId);
			// This reports success only if Titan says the timer is paused after the call.
			return this.Timecode.IsPaused(timecodeId);
		}

		/// <summary>Restarts the timecode</summary>
		/// <param name="timecodeId">The ID of the timecode to restart</param>
		[MenuAction("Restart")]
		public void Restart(int timecodeId)
		{
			this.Timecode.Restart(timecodeId);
		}

		/// <summary>Gets or sets a value indicating whether Titan is recording</summary>
		public bool Record
		{
			get
			{
				return this.record.Value;
			}

			set
			{
				this.record.Value = value;
			}
		}

		/// <summary>Sets the Timecode property of a cue adopting the current timer value in the show</summary>
		/// <param name="handle">A handle to a cue list playback cue</param>
		[MenuAction("AssignTimecode", "Set Timecode Value", false, MenuAPIVisibility.All)]
		public void AssignTimecode(Handle handle)
		{
			if (handle is CueListHandle cueList)
			{
				int timecodeId = cueList.Info.PlaybackInfo.TimecodeId;
				// A timecode id of zero or less means the cue list has no timer, so nothing is
				// assigned. Handles that are not cue lists are ignored as well.
				if (timecodeId > 0)
				{
					TimecodeTime time = new TimecodeTime(this.Timecode.GetCurrentTime(timecodeId));
					this.Timecode.AssignTimecodeToNextCue(this.Session.CreateToken(), cueList.TitanId, time);
				}
			}
		}

		public delegate void SetCueTimecodeWithCueNumberHandler(Handle handle, float cueNumber, TimecodeTime time);
		/// <summary>Sets the Timecode property of a cue to popupModal time value</summary>
		/// <param name="handle">A handle to a cue list playback cue</param>
		/// <param name="cueNumber">The cue number to set the timecode for</param>
		/// <param name="time">The time the cue should have</param>
		[MenuAction("SetCueTimecodeWithCueNumber", "Set Cue Timecode", false, MenuAPIVisibility.All)]
		public void SetCueTimecodeWithCueNumber(Handle handle, float cueNumber, TimecodeTime time)
		{
			// The handle must be a PlaybackHandle, or this cast throws InvalidCastException.
			// Whatever cue id comes back is passed on, and SetCueTimecode drops negative ids and
			// non-cue-list handles.
			int cueId = this.playbackController.GetPlaybackCueId((PlaybackHandle)handle, cueNumber);
			this.SetCueTimecode(handle, cueId, time);
		}

		public delegate void SetCueTimecodeHandler(Handle handle, int cueId, TimecodeTime time);
		/// <summary>Sets the Timecode property of a cue to popupModal time value</summary>
		/// <param name="handle">A handle to a cue list playback cue</param>
		/// <param name="cueId">The Titan identifier of the cue to set the timecode of</param>
		/// <param name="time">The time the cue should have</param>
		[MenuAction("SetCueTimecode", "Set Timecode", false, MenuAPIVisibility.All)]
		public void SetCueTimecode(Handle handle, int cueId, TimecodeTime time)
		{
			// Negative cue ids and handles that are not cue lists are ignored without error.
			if (handle is CueListHandle cueList && cueId >= 0)
			{
				this.Timecode.AssignTimecode(this.Session.CreatePropertyEditToken(cueId, "Timecode"), cueList.TitanId, cueId, time);
			}
		}

		/// <summary>Sets the Timecode property of a cue to popupModal time value</summary>
		/// <param name="handle">A handle to a cue list playback cue</param>
		/// <param name="time">The time the cue should have</param>
		public void SetCueTimecode(PlaybackCueHandle handle, TimecodeTime time)
		{
			// A null handle is ignored.
			if (handle != null)
			{
				this.Timecode.AssignTimecode(this.Session.CreatePropertyEditToken(handle.CueId, "Timecode"), handle.PlaybackId, handle.CueId, time);
			}
		}

		/// <summary>Gets or sets the selection width used on the Timecode Editor popup whilst adjusting parts of the timecode</summary>
		public int SelectionWidth
		{
			get
			{
				return this.selectionWidth.Value;
			}

			set
			{
				// Zero and negative widths are dropped, so the width keeps its previous value,
				// which starts at 1.
				if (value > 0)
				{
					this.selectionWidth.Value = value;
				}
			}
		}

		/// <summary>Parses the frame rate</summary>
		/// <param name="frameRate">The frame rate who's value we want</param>
		/// <returns>Returns an AcwFrameRate representing <paramref name="frameRate"/></returns>
		[MenuAction("ParseFrameRate")]
		public AcwFrameRate ParseFrameRate(object frameRate)
		{
			if (frameRate is AcwFrameRate)
			{
				return (AcwFrameRate)frameRate;
			}

			if (frameRate != null)
			{
				// The lower-cased text is matched against the names of the enum, and the first
				// name containing it wins, in the order returned by Enum.GetNames. An empty string
				// matches every name, so it returns the first one. Text that matches nothing gives
				// null here, which TryParse rejects, so the result falls through to the default.
				string[] possibleFramerates = Enum.GetNames(typeof(AcwFrameRate));
				string search = frameRate.ToString().ToLower();
				if (Enum.TryParse(possibleFramerates.FirstOrDefault(n => n.ToLower().Contains(search)), true, out AcwFrameRate convertedFrameRate))
				{
					return convertedFrameRate;
				}
			}

			// The default framerate
			return AcwFrameRate.Fps25;
		}

		/// <summary>Makes a new Timecode Time from the specified components</summary>
		/// <param name="hours">The hours component</param>
		/// <param name="minutes">The minutes component</param>
		/// <param name="seconds">The seconds component</param>
		/// <param name="frames">The frames component</param>
		/// <param name="disabled">A value indicating whether the timecode is disabled or not</param>
		/// <param name="frameRate">The framerate</param>
		/// <returns>The made TimecodeTime</returns>
		[MenuAction("MakeTimecodeTime")]
		public TimecodeTime MakeTimecodeTime(int hours, int minutes, int seconds, int frames, bool disabled, object frameRate)
		{
			// The frame rate goes through ParseFrameRate, so null or unrecognised text yields
			// Fps25.
			return new TimecodeTime(hours, minutes, seconds, frames, disabled, this.ParseFrameRate(frameRate));
		}

		/// <summary>Makes a new Timecode Time from the specified timespan</summary>
		/// <param name="timeSpan">The timespan</param>
		/// <param name="frameRate">The framerate</param>
		/// <returns>The made TimecodeTime</returns>
		[MenuAction("MakeTimecodeTimeFromTimeSpan")]
		public TimecodeTime MakeTimecodeTime(TimeSpan timeSpan, object frameRate)
		{
			// As above, a null or unknown frame rate becomes Fps25.
			return new TimecodeTime(timeSpan, this.ParseFrameRate(frameRate));
		}

		/// <summary>Converts a Timecode Time into a Observable Timecode Time</summary>
		/// <param name="time">The timecode time</param>
		/// <returns>The observable timecode time</returns>
		[MenuAction("AsObservable")]
		public ObservableTimecodeTime AsObservable(TimecodeTime time)
		{
			return new ObservableTimecodeTime(time);
		}

		/// <summary>Gets a timecode time part</summary>
		/// <param name="time">The timecode time</param>
		/// <param name="index">The index of the required timecode part</param>
		/// <returns>The part of the timecode time (or the total frames for any other index)</returns>
		[MenuAction("GetTimecodeTimePart")]
		public int GetTimecodeTimePart(TimecodeTime time, int index)
		{
			// Indexes 0 to 3 select hours, minutes, seconds and frames. Any other index, including
			// a negative one, returns TotalFrames.
			switch (index)
			{
				case 0:
					return time.Hours;
				case 1:
					return time.Minutes;
				case 2:
					return time.Seconds;
				case 3:
					return time.Frames;
				default:
					return time.TotalFrames;
			}
		}

		/// <summary>Gets a timecode time's frame rate</summary>
		/// <param name="time">The timecode time</param>
		/// <returns>The frame rate of the timecode</returns>
		[MenuAction("GetTimecodeTimeFrameRate")]
		public AcwFrameRate GetTimecodeTimeFrameRate(TimecodeTime time)
		{
			return time.FrameRate;
		}

		/// <summary>Gets whether a timecode time is disabled or not</summary>
		/// <param name="time">The timecode time</param>
		/// <returns>True if the timecode time is disabled</returns>
		[MenuAction("IsTimecodeTimeDisabled")]
		public bool IsTimecodeTimeDisabled(TimecodeTime time)
		{
			return time.Disabled;
		}

		#region Kill Out Of Range Playbacks

		/// <summary>Gets or sets a value indicating whether out of range playbacks should be killed or not</summary>
		public bool KillOutOfRangePlaybacks
		{
			get
			{
				return this.killOutOfRangePlaybacks.Value;
			}

			set
			{
				this.killOutOfRangePlaybacks.SetValue(value, MenuPropertyAuthorCredentials.Owner);
			}
		}

		/// <summary>Handles the Value changed event</summary>
		/// <param name="sender">The sender of the event</param>
		/// <param name="eventArgs">The arguments of the event</param>
		[MenuPropertyChanged("KillOutOfRangePlaybacks", "Kill Out Of Range Playbacks On/Off")]
		private void KillOutOfRangePlaybacks_ValueChanged(object sender, EventArgs eventArgs)
		{
			ActionParameterChangedEventArgs args = (ActionParameterChangedEventArgs)eventArgs;
			// Owner writes mirror Titan and DistributedSystem writes already came from elsewhere,
			// so only changes from other authors are pushed to Titan. Without this check, every
			// refresh would be sent back.
			if (args.Author != MenuPropertyAuthorCredentials.Owner && args.Author != MenuPropertyAuthorCredentials.DistributedSystem)
			{
				// The property is identified by its name, cast to TimecodeProperties.
				this.Timecode.SetPropertyValue(this.Session.CreateToken(), new TitanProperty<TimecodeProperties>((TimecodeProperties)"KillOutOfRangePlaybacks", this.KillOutOfRangePlaybacks));
			}
		}

		#endregion

		#region Timecode Glitch Detection

		/// <summary>Gets or sets a value indicating whether Titan should use MIDI Timecode glitch detection</summary>
		public bool EnableGlitchDetection
		{
			get
			{
				return this.enableGlitchDetection.Value;
			}

			set
			{
				this.enableGlitchDetection.SetValue(value, MenuPropertyAuthorCredentials.Owner);
			}
		}

		/// <summary>Handles the Value changed event</summary>
		/// <param name="sender">The sender of the event</param>
		/// <param name="eventArgs">The arguments of the event</param>
		[MenuPropertyChanged("Midi.EnableGlitchDetect", "Timecode Glitch Detection On/Off")]
		private void EnableGlitchDetect_ValueChanged(object sender, EventArgs eventArgs)
		{
			ActionParameterChangedEventArgs args = (ActionParameterChangedEventArgs)eventArgs;
			// The same author filter as KillOutOfRangePlaybacks applies here, so values read back
			// from Titan do not start another round trip.
			if (args.Author != MenuPropertyAuthorCredentials.Owner && args.Author != MenuPropertyAuthorCredentials.DistributedSystem)
			{
				// Turning detection on sends the current tolerance and timeout together. Turning
				// it off sends only the disable call.
				if (this.EnableGlitchDetection)
				{
					this.Timecode.EnableMidiTimecodeGlitchDetection(this.Session.CreateToken(), (AcwTimeSpan)this.GlitchTolerance.TimeValue, (AcwTimeSpan)this.GlitchTimeout.TimeValue);
				}
				else
				{
					this.Timecode.DisableMidiTimecodeGlitchDetection(this.Session.CreateToken());
				}

				// After sending, all three MIDI values are read back from Titan with Owner
				// credentials. The menu then shows Titan's values, and the changed handlers ignore
				// the reread.
				this.UpdateMidiSettingsProperties();
			}
		}

		/// <summary>Gets or sets the glitch toleration value</summary>
		public AcwTimeSpan GlitchTolerance
		{
			get
			{
				return this.glitchTolerance.Value;
			}

			set
			{
				this.glitchTolerance.SetValue(value, MenuPropertyAuthorCredentials.Owner);
			}
		}

		/// <summary>Handles the Value changed event</summary>
		/// <param name="sender">The sender of the event</param>
		/// <param name="eventArgs">The arguments of the event</param>
		[MenuPropertyChanged("Midi.GlitchTolerance", "Timecode Glitch Tolerance")]
		private void GlitchTolerance_ValueChanged(object sender, EventArgs eventArgs)
		{
			ActionParameterChangedEventArgs args = (ActionParameterChangedEventArgs)eventArgs;
			if (args.Author != MenuPropertyAuthorCredentials.Owner && args.Author != MenuPropertyAuthorCredentials.DistributedSystem)
			{
				// Both current values go through the enable call. The reread below then sets
				// EnableGlitchDetection from whatever Titan reports.
				this.Timecode.EnableMidiTimecodeGlitchDetection(this.Session.CreateToken(), this.GlitchTolerance, this.GlitchTimeout);
				this.UpdateMidiSettingsProperties();
			}
		}

		/// <summary>Gets or sets the glitch timeout value</summary>
		public AcwTimeSpan GlitchTimeout
		{
			get
			{
				return this.glitchTimeout.Value;
			}

			set
			{
				this.glitchTimeout.SetValue(value, MenuPropertyAuthorCredentials.Owner);
			}
		}

		/// <summary>Handles the Value changed event</summary>
		/// <param name="sender">The sender of the event</param>
		/// <param name="eventArgs">The arguments of the event</param>
		[MenuPropertyChanged("Midi.GlitchTimeout", "Timecode Glitch Timeout")]
		private void GlitchTimeout_ValueChanged(object sender, EventArgs eventArgs)
		{
			ActionParameterChangedEventArgs args = (ActionParameterChangedEventArgs)eventArgs;
			if (args.Author != MenuPropertyAuthorCredentials.Owner && args.Author != MenuPropertyAuthorCredentials.DistributedSystem)
			{
				this.Timecode.EnableMidiTimecodeGlitchDetection(this.Session.CreateToken(), this.GlitchTolerance, this.GlitchTimeout);
				this.UpdateMidiSettingsProperties();
			}
		}

		/// <summary>Updates the MIDI Settings by polling the values from Titan</summary>
		public void UpdateMidiSettingsProperties()
		{
			// If Titan returns no MIDI settings, all three properties keep their previous values.
			MidiTimecodeInformation midiTimecodeInformation = this.Timecode.MidiTimecodeSettings;
			if (midiTimecodeInformation != null)
			{
				this.glitchTolerance.SetValue(midiTimecodeInformation.GlitchTolerance, MenuPropertyAuthorCredentials.Owner);
				this.glitchTimeout.SetValue(midiTimecodeInformation.GlitchTimeout, MenuPropertyAuthorCredentials.Owner);
				this.enableGlitchDetection.SetValue(midiTimecodeInformation.GlitchDetectionEnabled, MenuPropertyAuthorCredentials.Owner);
			}
		}

		#endregion

		/// <summary>Handles the Timecode value changing</summary>
		/// <param name="newTime">The new time</param>
		public void TimerChanged(TimecodeTime newTime)
		{
			// not implemented
		}

		#endregion actions

		#region ITitanController

		/// <summary>Gets the XML nodename of this controller to store it in Titan Show files</summary>
		public override string XmlNodeName
		{
			get { return "timecodeController"; }
		}

		#endregion ITitanController

		#region session

		/// <summary>Gets or sets the Titan session</summary>
		public ITitanSession Session
		{
			get
			{
				return this.session;
			}

			set
			{
				if (this.session != null)
				{
					this.session.Connected -= this.OnSessionConnected;
					this.session.Disconnected -= this.OnSessionDisconnected;
				}

				this.session = value;
				if (this.session != null)
				{
					this.session.Connected += this.OnSessionConnected;
					this.session.Disconnected += this.OnSessionDisconnected;
				}
			}
		}

		#endregion session

		#region Titan

		/// <summary>Gets or sets the Titan timecode client</summary>
		protected TitanClientAdaptor<ITimecode, ITimecodeUpdate> TimecodeClient
		{
			get
			{
				return this.titanTimecodeClient;
			}

			set
			{
				// The field is only assigned when the value actually changes.
				if (this.titanTimecodeClient != value)
				{
					this.titanTimecodeClient = value;
				}
			}
		}

		/// <summary>Gets the Titan timecode handler</summary>
		public virtual ITimecode Timecode
		{
			get
			{
				if (this.TimecodeClient != null)
				{
					return this.TimecodeClient.Client;
				}

				return null;
			}
		}

        #endregion Titan

		#region Titan Events

		/// <summary>Gets or sets the Titan Timecode Events client</summary>
		protected virtual TitanClientAdaptor<Weltezo.Acw.Titan.Timecode.Events.ITimecodeEvents, INotifyTimecodeEventsEvents> TitanTimecodeEventsClient
		{
			get
			{
				return this.titanTimecodeEventsClient;
			}

			set
			{
				// Reassigning the same client does nothing, so the handler is never attached
				// twice. The old client's handler is removed before the new one is attached.
				if (this.titanTimecodeEventsClient != value)
				{
					if (this.titanTimecodeEventsClient != null)
					{
						this.titanTimecodeEventsClient.CallbackEvents.TimecodeTimerChanged -= this.TimecodeCallbackEvent_TimecodeTimerChanged;
					}

					this.titanTimecodeEventsClient = value;
					if (this.titanTimecodeEventsClient != null)
					{
						this.titanTimecodeEventsClient.CallbackEvents.TimecodeTimerChanged += this.TimecodeCallbackEvent_TimecodeTimerChanged;
					}
				}
			}
		}

		/// <summary>Gets the Titan Timecode Events handler</summary>
		public virtual Weltezo.Acw.Titan.Timecode.Events.ITimecodeEvents TitanTimecodeEvents
		{
			get
			{
				if (this.TitanTimecodeEventsClient != null)
				{
					return this.TitanTimecodeEventsClient.Client;
				}

				return null;
			}
		}

		/// <summary>Called when the session connects</summary>
		/// <param name="sender">The sender of the event</param>
		/// <param name="e">The arguments of the event</param>
		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			// The connect and disconnect delegates for the command client are empty. Only the
			// events client below sets anything up.
			this.TimecodeClient = this.Session.GetClient<ITimecode, ITimecodeUpdate>(
				delegate (Weltezo.Acw.Titan.ITimecode c)
				{
				},
				delegate (Weltezo.Acw.Titan.ITimecode c)
				{
				});

			this.TitanTimecodeEventsClient = this.session.GetClient<Weltezo.Acw.Titan.Timecode.Events.ITimecodeEvents, INotifyTimecodeEventsEvents>(
				delegate (Weltezo.Acw.Titan.Timecode.Events.ITimecodeEvents c)
				{
					c.EventFrequency = Weltezo.Acw.Titan.Timecode.Events.TimecodeEventFrequency.Transmitted;

					// Timer-changed events are subscribed with an allow-all filter under the
					// session's client id. The disconnect delegate removes every subscription for
					// that same id.
					c.Subscribe(Weltezo.Acw.Titan.Timecode.Events.TimecodeEvents.TimecodeTimerChanged, new Weltezo.Acw.Events.AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
				},
				delegate (Weltezo.Acw.Titan.Timecode.Events.ITimecodeEvents c)
				{
					c.UnSubscribeAll(this.Session.ClientId.ClientId);
				}
			);

			// Polling stopped on disconnect resumes if timer info clients are still registered.
			if (this.infoClients.Count > 0)
			{
				this.StartPollTimer();
			}
		}

		/// <summary>Called when the session disconnects</summary>
		/// <param name="sender">The sender of the event</param>
		/// <param name="e">The arguments of the event</param>
		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			// Polling is stopped before the clients are cleared. After this, Timecode returns null
			// until the next connection.
			this.StopPollTimer();
			this.TimecodeClient = null;
			this.TitanTimecodeEventsClient = null;
		}

		/// <summary>Creates a timecode editor for a timecode clock and registers it</summary>
		/// <param name="menuNamespace">The suffix of the menu namespace of the editor</param>
		/// <param name="id">The timecode clock the editor edits</param>
		private void AddTimecodeEditor(string menuNamespace, AcwTimecodeClock id)
		{
			// The menu namespace is "Timecode.Timecode" plus the suffix, so "One" becomes
			// "Timecode.TimecodeOne".
			TimecodeEditor newEditor = new TimecodeEditor(this, "Timecode.Timecode" + menuNamespace) { SelectedTimecode = id };
			this.timecodeEditors.Add(newEditor);
			this.timecodeEditorLookup.Add(id, newEditor);
		}

		/// <summary>Called when Titan changes a Timecode Property</summary>
		/// <param name="sender">The sender of the event</param>
		/// <param name="e">The event arguments</param>
		private void TimecodeCallbackEvent_TimecodeTimerChanged(object sender, TimecodeTimerChangedEventArgs e)
		{
			// Each timer in the event batch is only queued here. The actual fetch from Titan
			// happens in UpdateInfoItemMarshalled.
			foreach (Acw.Titan.Timecode.Events.TimecodeTimerChangedData item in e.TimecodeTimerStates.Items)
			{
				this.UpdateInfoItemAsync(item.TimerId);
			}
		}
		#endregion Titan Events

		#region disposal

		/// <summary>Disposes of this instance</summary>
		/// <param name="disposing">A value indicating whether we are disposing or finalising</param>
		public override void Dispose(bool disposing)
		{
			try
			{
				// The disposed flag keeps the map from being disposed a second time. Assigning
				// null disposes it through the TitanIdMap setter.
				if (disposing && !this.disposed)
				{
					this.TitanIdMap = null;
				}
			}
			finally
			{
				// Because this is in finally, the flag is set and the base class is disposed even
				// if disposing the map throws.
				this.disposed = true;
				base.Dispose(disposing);
			}
		}
		#endregion disposal

		#region show
		/// <summary>Resets the Titan Show asynchronously</summary>
		public override void Reset()
		{
			// Properties are refreshed first, then every editor, then the base class.
			this.RefreshProperties();
			foreach (TimecodeEditor te in this.timecodeEditors)
			{
				te.Reset();
			}

			base.Reset();
		}

		/// <summary>Initialises the show after it has been loaded</summary>
		public override void InitialiseShow()
		{
			// The base class is initialised first. Then the editors are initialised, and the MIDI,
			// kill-out-of-range and enabled values are read from Titan.
			base.InitialiseShow();
			foreach (TimecodeEditor te in this.timecodeEditors)
			{
				te.InitialiseShow();
			}

			this.UpdateMidiSettingsProperties();
			// This is written as Owner, so KillOutOfRangePlaybacks_ValueChanged does not send it
			// back to Titan.
			this.killOutOfRangePlaybacks.SetValue(
				this.Timecode.KillOutOfRangePlaybacks,
				MenuPropertyAuthorCredentials.Owner);

			this.Enabled = this.Timecode != null ? this.Timecode.Enabled : false;
		}
		#endregion

		#region information

		/// <summary>Gets the action provider</summary>
		ActionProvider IDistributedMenuProperties.GetActionProvider()
		{
			return this.Provider;
		}

		/// <summary>Creates a information item to associate with playbacks</summary>
		/// <returns>The newly created information item</returns>
		protected override TimerStateInfo CreateInfoItem()
		{
			return new TimerStateInfo();
		}

		/// <summary>Gets the state information of a timer</summary>
		/// <param name="timerId">The ID of the timer</param>
		/// <returns>The state information of the timer</returns>
		public TimerStateInfo GetTimerInfo(int timerId)
		{
			return this.GetInfoItem(timerId);
		}

		/// <summary>Called from the information thread to update the specified item informaton</summary>
		/// <param name="id">The Titan ID of the playback to update</param>
		/// <param name="info">The info item to update</param>
		protected override void UpdateInfoItemMarshalled(int id, TimerStateInfo info)
		{
			try
			{
				// A TitanNotFoundException fault means the timer no longer exists, so its info
				// item is deleted. Other communication errors are logged as Warning, and the item
				// keeps its last info.
				info.Info = this.Timecode.GetTimerInfo(id);
				info.OnUpdated();
			}
			catch (FaultException<TitanNotFoundException> e)
			{
				// whilst we had a fault, the playback doesn't exist anymore
				ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Information);
				this.InfoItemDeleted(id);
			}
			catch (CommunicationException e)
			{
				ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Warning);
			}
		}

		/// <summary>Gets a value indicating whether a poller is required for this controller</summary>
		protected override bool PollRequired
		{
			get
			{
				// Polling is always required, but the timer only runs while timer info clients are
				// registered.
				return true;
			}
		}

		/// <summary>Gets the time between next poll.</summary>
		protected override TimeSpan PollTime
		{
			get
			{
				// The poll runs every 100 ms, which is up to ten polls a second.
				return TimeSpan.FromMilliseconds(100);
			}
		}

		/// <summary>Poles a specific item</summary>
		/// <param name="id">The Titan Id of the item</param>
		protected override void PollUpdateInfoItem(int id)
		{
			try
			{
				// Only timers that already have an info item are polled. Polling never creates
				// one.
				if (this.TryGetInfoItem(id, out TimerStateInfo info))
				{
					// With no timecode client, the time is taken as zero. OnPollUpdated is raised
					// only when UpdateCurrentTime returns true.
					if (info.UpdateCurrentTime(this.Timecode?.GetTimerTime(id) ?? TimeSpan.Zero))
					{
						info.OnPollUpdated();
					}
				}
			}
			catch (FaultException<TitanNotFoundException> e)
			{
				// whilst we had a fault, the playback doesn't exist anymore
				ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Information);
				this.InfoItemDeleted(id);
			}
			catch (CommunicationException e)
			{
				// Communication errors and timeouts are logged as Error, and the item is kept so
				// the next poll can try again.
				ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
			}
			catch (TimeoutException e)
			{
				ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
			}
		}

		/// <summary>Sets the time for a timer</summary>
		/// <param name="timerId">The ID of the timer to set</param>
		/// <param name="delta">Whether the time is a delta or absolute</param>
		/// <param name="timeValue">The time to set</param>
		public void SetCurrentTime(int timerId, bool delta, TimeSpan timeValue)
		{
			if (delta)
			{
				// Delta mode passes the value to Skip, and absolute mode sets it outright. Both
				// use 25 fps whatever the timer's own rate. For example, 10 seconds with delta
				// true is passed to Skip as 00:00:10:00.
				this.Timecode.Skip(timerId, new TimecodeTime(timeValue, AcwFrameRate.Fps25));
			}
			else
			{
				this.Timecode.SetCurrentTime(timerId, new TimecodeTime(timeValue, AcwFrameRate.Fps25));
			}
		}

		/// <summary>Sets the start time and start time behaviour of a timecode timer</summary>
		/// <param name="timerId">The ID of the timer to set</param>
		/// <param name="timeValue">The start time value</param>
		/// <param name="delta">If the <paramref name="timeValue"/> should be added to the currentime</param>
		/// <param name="reset">If the timer should be reset at the same time as setting the time</param>
		[MenuAction("SetStartTime", "Set Timecode Start Time", false, MenuAPIVisibility.All)]
		public void SetStartTime(int timerId, TimecodeTime timeValue, bool delta, bool reset)
		{
			// The edit token is scoped to this timer and the "StartTime" property.
			this.Timecode.SetStartTime(this.Session.CreatePropertyEditToken(timerId, "StartTime"), timerId, new TimecodeTime(timeValue), delta, reset);
		}

		/// <summary>Gets information for the provided handle</summary>
		/// <param name="handle">The handle to get information for</param>
		/// <returns>The information for the handle</returns>
		public StateInfo GetInfo(Handle handle)
		{
			// Handles that are not timers have no info and return null.
			if (!(handle is TimerHandle timerHandle))
			{
				return null;
			}

			// The cached item is returned straight away, and an asynchronous refresh is forced.
			return this.GetInfoItem(timerHandle.TitanId, GetInfoOptions.ForceAsyncUpdate);
		}

		/// <summary>Registers a client against information about a specific handle</summary>
		/// <param name="client">The client to register</param>
		/// <param name="handle">The handle to register against</param>
		public void RegisterInfoClient(object client, Handle handle)
		{
			if (handle is TimerHandle timerHandle)
			{
				// Registering a timer client starts polling. Handles that are not timers are
				// ignored.
				this.StartPollTimer();
				this.RegisterInfoClient(client, timerHandle.TitanId);
			}
		}

		/// <summary>Deregisters a client against information about a specific handle</summary>
		/// <param name="client">The client to deregister</param>
		/// <param name="handle">The handle to deregister from</param>
		public void DeRegisterInfoClient(object client, Handle handle)
		{
			if (handle is TimerHandle timerHandle)
			{
				this.DeRegisterInfoClient(client, timerHandle.TitanId);

				// The count covers every registered client, so polling stops only once the last
				// one has gone.
				if (this.infoClients.Count == 0)
				{
					this.StopPollTimer();
				}
			}
		}
		#endregion information

		#region generic handle

		/// <summary>Build a list of handles for all timer handles assigned in Titan</summary>
		/// <param name="handleType">The handle type</param>
		/// <param name="includeUnassignedHandles">True if this method should include unassigned playback handles</param>
		/// <returns>A list of handles for all timer handles assigned in Titan</returns>
		public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
		{
			// Both parameters are ignored, and every handle in the map is returned.
			return this.TitanIdMap.AllHandles;
		}

		/// <summary>Gets a handle off the internal id</summary>
		/// <param name="id">The user number to convert</param>
		/// <returns>The handle assigned to the specified number</returns>
		public TimerHandle GetHandleFromId(int id)
		{
			// The lock is on the current map instance, which serialises lookups and claims against
			// each other.
			lock (this.TitanIdMap)
			{
				if (this.TitanIdMap.TryGetValue(id, out TimerHandle handle))
				{
					return handle;
				}

				// Ids missing from the map are checked with Titan. Only an existing timer gets a
				// new handle, which is then claimed through the handle controller. Otherwise the
				// result is null.
				if (!this.Timecode.DoesTimecodeExist(id))
				{
					return null;
				}

				handle = new TimerHandle(id);
				this.Handles.ClaimUnassignedHandle(handle);
				return handle;
			}
		}

		/// <summary>
		/// The explicit interface member returns the same handle, typed as Handle.
		/// </summary>
		Handle IHandleFunctionProvider.GetHandleFromId(int id)
		{
			return this.GetHandleFromId(id);
		}

		/// <summary>Synchronises the provided handles with Titan</summary>
		/// <param name="handleType">The handle type</param>
		public void SynchroniseHandlesWithTitan(Type handleType)
		{
		}

		/// <summary>Gets a description of the timer</summary>
		/// <param name="handle">The handle to get information for</param>
		/// <param name="shortDescription">True to get a short version</param>
		/// <returns>String representing the description</returns>
		public string GetDescription(Handle handle, bool shortDescription)
		{
			return "Timer";
		}

		/// <summary>Gets the notes</summary>
		/// <param name="handle">The handle to get information for</param>
		/// <returns>String representing the notes</returns>
		public string GetNotes(Handle handle)
		{
			return string.Empty;
		}

		/// <summary>Gets the legend</summary>
		/// <param name="handle">The handle to get information for</param>
		/// <returns>String representing the legend</returns>
		public string GetLegend(Handle handle)
		{
			return "Timer";
		}

		/// <summary>Gets the icon ID</summary>
		/// <param name="handle">The handle to get information for</param>
		/// <returns>String representing the icon ID</returns>
		public int GetIconId(Handle handle)
		{
			return 0;
		}

		/// <summary>Gets the halo colour</summary>
		/// <param name="handle">The handle to get information for</param>
		/// <param name="haloView">The halo view mode</param>
		/// <returns>The halo colour</returns>
		public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
		{
			return AcwColour.DefaultHaloColour;
		}

		/// <summary>Gets the user number for the given handle</summary>
		/// <param name="handle">The handle to get information for</param>
		/// <returns>The user number</returns>
		public AcwUserNumber GetUserNumber(Handle handle)
		{
			return AcwUserNumber.Empty;
		}

		/// <summary>Gets a value indicating if a user number is available</summary>
		/// <param name="handle">The handle to get user number for</param>
		/// <param name="userNumber">The user number to test</param>
		/// <returns>True if <paramref name="userNumber"/> is available</returns>
		public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
		{
			return false;
		}

		/// <summary>Gets the next free user number</summary>
		/// <param name="handle">The handle to get user number for</param>
		/// <param name="start">Where to start looking</param>
		/// <returns>The next free user number</returns>
		public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
		{
			return AcwUserNumber.Empty;
		}

		/// <summary>Gets a value indicating if we can set user numbers</summary>
		public bool CanSetUserNumber
		{
			get { return false; }
		}

		/// <summary>Gets a handle off the internal id</summary>
		/// <param name="userNumber">The user number to convert</param>
		/// <returns>The handle assigned to the specified number</returns>
		public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
		{
			// Timers have no user numbers, so this always returns null. CanSetUserNumber is false
			// for the same reason.
			return null;
		}

		/// <summary>Deletes a set of handles</summary>
		/// <param name="token">A token representing the change</param>
		/// <param name="handles">The handles to delete</param>
		public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
		{
			// Timer handles cannot be deleted, copied, moved, linked or regrouped. Each of these
			// throws NotSupportedException.
			throw new NotSupportedException();
		}

		/// <summary>Copies the source handles to the given destinations</summary>
		/// <param name="token">A token representing the change</param>
		/// <param name="srcHandles">The handles to copy</param>
		/// <param name="destGroup">The destination group</param>
		/// <param name="destPage">The destination page</param>
		/// <param name="copyLegend">True to copy the legend</param>
		public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
		{
			throw new NotSupportedException();
		}

		/// <summary>Moves the source handles to the given destinations</summary>
		/// <param name="token">A token representing the change</param>
		/// <param name="srcHandle">The handles to move</param>
		/// <param name="destGroup">The destination group</param>
		/// <param name="destPage">The destination page</param>
		/// <param name="destIndex">The destination index</param>
		/// <param name="swapIfRequired">If a swap is required (if the source handle is not empty) do it</param>
		public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
		{
			throw new NotSupportedException();
		}

		/// <summary>Links a handle to another destination</summary>
		/// <param name="token">A token representing the change</param>
		/// <param name="srcHandle">The source handle to link from</param>
		/// <param name="destGroup">The destination group</param>
		/// <param name="destPage">The destination page</param>
		/// <param name="destIndex">The destination index</param>
		public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
		{
			throw new NotSupportedException();
		}

		/// <summary>Checks to see if changed the group for a handle is allowed by the controller</summary>
		/// <param name="handle">The handle to check</param>
		/// <param name="group">The new group to put this handle in</param>
		/// <returns>True if allowed, false otherwise</returns>
		public bool IsAllowedGroup(Handle handle, string group)
		{
			throw new NotSupportedException();
		}
		#endregion

		#region Handle wrappers

		/// <summary>Sets the notes on a playback handle</summary>
		/// <param name="token">A token representing the change</param>
		/// <param name="handle">The playback to set</param>
		/// <param name="newNotes">The nottes</param>
		public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
		{
			// Timer notes, legends, icons, halos and user numbers cannot be edited. Each setter
			// throws NotSupportedException.
			throw new NotSupportedException();
		}

		/// <summary>Sets the legend on a playback handle</summary>
		/// <param name="token">A token representing the change</param>
		/// <param name="handle">The playback to set</param>
		/// <param name="newLegend">The legend</param>
		public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
		{
			throw new NotSupportedException();
		}

		/// <summary>Sets the IconId on a playback handle</summary>
		/// <param name="token">A token representing the change</param>
		/// <param name="handle">The playback to set</param>
		/// <param name="iconId">The iconId</param>
		public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
		{
			throw new NotSupportedException();
		}

		/// <summary>Sets the halo MenuProperty on a playback handle</summary>
		/// <param name="token">A token representing the change</param>
		/// <param name="handle">The playback to set</param>
		/// <param name="newHalo">The group</param>
		public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
		{
			throw new NotSupportedException();
		}

		/// <summary>Sets the user number for a playback</summary>
		/// <param name="token">A token representing the change</param>
		/// <param name="handle">The playback to set</param>
		/// <param name="userNumber">The user number</param>
		public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
		{
			throw new NotSupportedException();
		}

		/// <summary>Mutates a handle</summary>
		/// <param name="token">A token representing the change</param>
		/// <param name="sourceHandle">The handle to mutate</param>
		/// <param name="targetType">The target type</param>
		/// <returns>The handle created as a result of the mutation</returns>
		public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
		{
			throw new NotSupportedException();
		}

		/// <summary>Sets the playback user numbers</summary>
		/// <param name="token">A token representing the change</param>
		/// <param name="handles">The handles to set</param>
		/// <param name="idToUserNumber">Mappings from the internal Id to the user numbers to set</param>
		public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
		{
			throw new NotSupportedException();
		}

		/// <summary>Gets the mapping of User Numbers for actions in Titan</summary>
		/// <param name="handles">The handles to get user numbers for</param>
		/// <returns>The dictionary of handle Ids to user numbers</returns>
		public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
		{
			throw new NotSupportedException();
		}

		/// <summary>Gets the mapping of User Numbers for actions in Titan</summary>
		/// <param name="handles">The handles to get user numbers for</param>
		/// <param name="handlesToIgnore">Handles assigned to these types are assigned a zero user number</param>
		/// <param name="start">Where the first handle should be assigned to</param>
		/// <param name="first">True to start the sequence at <paramref name="start"/></param>
		/// <returns>The dictionary of handle Ids to user numbers</returns>
		public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
		{
			throw new NotSupportedException();
		}

		/// <summary>Builds a list of handle from Titan Ids</summary>
		/// <param name="titanIds">The titan Ids to quick assign from</param>
		/// <param name="unassigned">If boxes should be returned for new playback Ids</param>
		/// <returns>Returns the handles that have been newly assigned in this method</returns>
		public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, [UsedImplicitly]bool unassigned)
		{
			// No handles are ever quick-assigned, so the result is always empty.
			return Enumerable.Empty<Handle>();
		}
        #endregion
    }
}
