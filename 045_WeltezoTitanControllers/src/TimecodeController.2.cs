using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor.Playbacks.Cues;
using System.Threading;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Session;
namespace Weltezo.Titan.Controllers {
[MenuProvider("Timecode")]
public class TimecodeController : DistributedController, ITitanController, ITimecodeUpdate {
public delegate void SetSourceHandler(AcwTimecodeSource source);

public delegate void TimecodeHandler(TimecodeTime time);

public delegate void SetCueTimecodeWithCueNumberHandler (Handle handle, float cueNumber, TimecodeTime time);

public delegate void SetCueTimecodeHandler(Handle handle, int cueId, TimecodeTime time);

		Timer updateTimer;
		PlaybackController playbackController;
		[MenuProperty("Source", false)]
		readonly MenuProperty<AcwTimecodeSource> source = new MenuProperty<AcwTimecodeSource>(AcwTimecodeSource.Off);
		[MenuProperty("Enabled", false)]
		readonly MenuProperty<bool> enabled = new MenuProperty<bool>(false);
		[MenuProperty("StartTime", false)]
		readonly MenuProperty<Editor.Playbacks.ObservableTimecodeTime> startTime = new MenuProperty<Editor.Playbacks.ObservableTimecodeTime>(new Editor.Playbacks.ObservableTimecodeTime( TimecodeTime.ZeroWithRate(AcwFrameRate.Drop30)));
		[MenuProperty("Record", false)]
		readonly MenuProperty<bool> record = new MenuProperty<bool>(false);
		[MenuProperty("IsControlAllowed", false)]
		readonly MenuProperty<bool> isControlAllowed = new MenuProperty<bool>(false);
		[MenuProperty("Timer.Paused", false)]
		readonly MenuProperty<bool> paused = new MenuProperty<bool>(false);
		[MenuProperty("Timer.LiveTime", false)]
		readonly MenuProperty<string> liveTime = new MenuProperty<string>(string.Empty); 
		[MenuProperty("AvailableSources", false)]
		readonly MenuProperty<Dictionary<AcwTimecodeSource, string>> availableSources = new MenuProperty<Dictionary<AcwTimecodeSource, string>>(new Dictionary<AcwTimecodeSource, string>());
		Dictionary<string, bool> LiveTimeListeners = new Dictionary<string, bool>();
		[MenuProperty("FrameRate", false)]
		readonly DistributedProperty<AcwFrameRate> frameRate = new DistributedProperty<AcwFrameRate>(AcwFrameRate.Drop30);

		public event EventHandler FrameRateChanged;

        [MenuProperty("Edit.SelectionWidth", false)]
        readonly MenuProperty<int> selectionWidth = new MenuProperty<int>(1);

        [MenuProperty("KillOutOfRangePlaybacks", false)]
		readonly DistributedProperty<bool> killOutOfRangePlaybacks = new DistributedProperty<bool>(false);

        [MenuProperty("Midi.EnableGlitchDetect", false)]
		readonly DistributedProperty<bool> enableGlitchDetection = new DistributedProperty<bool>(false);

        [MenuProperty("Midi.GlitchTolerance", false)]
		protected readonly DistributedProperty<AcwTimeSpan> glitchTolerance = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(1.0f)) {
			DisplayName = "Glitch Tolerance",
			DefaultValue = AcwTimeSpan.FromSeconds(1.0f),
			CoerseOldCallback = (val, version) => version < new Version("1.0.0.0") && val is float? AcwTimeSpan.FromSeconds((float)val): val
		};

        [MenuProperty("Midi.GlitchTimeout", false)]
		protected readonly DistributedProperty<AcwTimeSpan> glitchTimeout = new DistributedProperty<AcwTimeSpan>(AcwTimeSpan.FromSeconds(1.0f)) {
			DisplayName = "Glitch Timeout",
			DefaultValue = AcwTimeSpan.FromSeconds(1.0f),
			CoerseOldCallback = (val, version) => version < new Version("1.0.0.0") && val is float? AcwTimeSpan.FromSeconds((float)val): val
		};

		ITitanSession session;
		TitanClientAdaptor<ITimecode, ITimecodeUpdate> titanTimecodeClient;

		bool disposed;
		
		/// <summary>
		/// Public constructor for the TimecodeController class.
		/// </summary>
		public TimecodeController (PlaybackController playbackController, DistributedPropertiesController distributedProperties)
		{
			updateTimer = new Timer(updateTimer_Elapsed);
			this.playbackController = playbackController;
			this.Session = playbackController.Session;
			// These are the sources the menu offers. Off is left out, so it cannot be chosen from
			// this list.
			AvailableSources.Add(AcwTimecodeSource.Internal, "Internal"); 
			AvailableSources.Add(AcwTimecodeSource.Midi, "MIDI");
			AvailableSources.Add(AcwTimecodeSource.Smpte, "SMPTE");
			AvailableSources.Add(AcwTimecodeSource.Winamp, "Winamp");
			AvailableSources.Add(AcwTimecodeSource.Clock, "Clock");
			RegisterInterfaces();
			Reset();
			distributedProperties.RegisterDistributedPropertiesClient(this);	
		}
		
		void updateTimer_Elapsed(object sender)
		{			
			try{
				// Between ticks the session can disconnect and set TimecodeClient to null, so the
				// live time is read only while a client exists and a source is selected.
				if (Timecode != null && Source != AcwTimecodeSource.Off) {
					LiveTime = new TimecodeTime(Timecode.TimeValue).ToString();
				}
				// The timer is re-armed as one-shot at the end of each tick, instead of using a
				// period, so a slow TimeValue round trip can never overlap the next tick. It also
				// keeps running after an exception, since that is caught below. A tick is roughly
				// 200 ms plus however long the call takes.
			}
			 catch(Exception ex)
			{
				ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
			}
			finally
			{
				lock (LiveTimeListeners) {
					if (!disposed && LiveTimeListeners.Count > 0) {
						updateTimer.Change(200,Timeout.Infinite);//change timer - don't want timer events to overlap
					}
				}
			}
		}	
		
		/// <summary>
		/// Registers the interfaces with the locator.
		/// </summary>
		public override void RegisterInterfaces ()
		{
			Provider.RegisterProvider(this);
		}
		
		/// <summary>
		/// Refreshes the menu properties managed by this controller.
		/// </summary>
		protected override void RefreshProperties()
		{
			Record=false;
		}
		
		/// <summary>
		/// Fills the timecode properties.
		/// </summary>
		                           
		[MenuAction("Fill", typeof(VoidHandler))]
		public void FillTimecodeProperties()
		{
			// With no client, the menu shows a neutral state that matches Reset, so the UI does
			// not display stale values from an earlier connection.
			if (Timecode == null) {
				Source = AcwTimecodeSource.Off;
				Enabled = false;
				IsControlAllowed = false;
				Paused = false;
				LiveTime = "00:00:00.00";
				return;
			}
			
			Source = Timecode.Source;
			IsControlAllowed = Timecode.IsSourceControlAllowed(Source);
			Enabled = Timecode.Enabled;
			Paused = Timecode.Paused;
			
			// The start time is published only for sources that allow control. For other sources
			// the last published start time is left as it was.
			if (IsControlAllowed) {			
				Provider.SetProperty("Timecode.StartTime", new Editor.Playbacks.ObservableTimecodeTime(new TimecodeTime(Timecode.StartTime))); 
			}
		}
		
		/// <summary>
		/// Gets or sets the source.
		/// </summary>
		/// <value>
		/// The timecode source.
		/// </value>
		public AcwTimecodeSource Source {
			get { 
				return source.Value; 
			}
			set {
				source.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner);
			}
		}

		[MenuPropertyChanged("Source")]
		void OnSourceChanged(object sender, EventArgs args) {
			var paramArgs = args as ActionParameterChangedEventArgs;
			// Only non-Owner edits react here, so the Owner writes made by FillTimecodeProperties
			// and Reset never re-trigger the frame rate change or the push to the server. Owner
			// writes are also what keeps this handler from calling itself again.
			if (paramArgs != null && paramArgs.Author != Property.MenuPropertyAuthorCredentials.Owner) {
				switch (Source) {
					// Each source picks an advisory frame rate: Internal gives Thirty, MIDI and
					// SMPTE give TwentyFive, and every other source, including Off, Winamp and
					// Clock, gives Drop30.
					case AcwTimecodeSource.Internal: FrameRate = AcwFrameRate.Thirty; break;
					case AcwTimecodeSource.Midi: 
					case AcwTimecodeSource.Smpte: FrameRate = AcwFrameRate.TwentyFive; break;
					default: FrameRate = AcwFrameRate.Drop30; break;
				}
				// Only a User edit, which comes through SetSource, is pushed to the service. Other
				// authors, such as a distributed sync, update the frame rate locally but leave the
				// server source alone. Timecode is not null-checked here, so a User edit while
				// disconnected throws.
				if (paramArgs.Author == Property.MenuPropertyAuthorCredentials.User) {
					Timecode.Source = Source;
					FillTimecodeProperties();
				}
			}
		}
		/// <summary>
		/// Gets or sets the timecode enabled indicator.
		/// </summary>
		/// <value>
		/// <c>true</c> if the timecode is currently enabled; <c>false</c> otherwise.
		/// </value>
		public bool Enabled {
			get { 
				return enabled.Value; 
			}
			set {
				enabled.Value = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the timecode start time.
		/// </summary>
		/// <value>
		/// The timecode start time.
		/// </value>
		public Editor.Playbacks.ObservableTimecodeTime StartTime {
			get { 
				return startTime.Value; 
			}
			set {
				startTime.Value = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the record indicator.
		/// </summary>
		/// <value>
		/// <c>true</c> if the record indicator is currently turned on; <c>false</c> otherwise.
		/// </value>
		public bool Record {
			get { 
				return record.Value; 
			}
			set {
				record.Value = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether control of the timecode is permitted.
		/// </summary>
		/// <value>
		/// <c>true</c> if timecode can be controlled; <c>false</c> otherwise.
		/// </value>
		public bool IsControlAllowed {
			get { 
				return isControlAllowed.Value; 
			}
			set {
				isControlAllowed.Value = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the internal timer is currently paused.
		/// </summary>
		/// <value>
		/// <c>true</c> if the internal timer is currently paused; <c>false</c> otherwise.
		/// </value>
		public bool Paused {
			get { 
				return paused.Value; 
			}
			set {
				paused.Value = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the live time of the timecode generator.
		/// </summary>
		/// <value>
		/// The live timecode value.
		/// </value>
		public string LiveTime {
			get { 
				return liveTime.Value; 
			}
			set {
				liveTime.Value = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the available timecode sources.
		/// </summary>
		/// <value>
		/// The available timecode sources.
		/// </value>
		public Dictionary<AcwTimecodeSource, string> AvailableSources {
			get { 
				return availableSources.Value; 
			}
			set {
				availableSources.Value = value;
			}
		}
		
		/// <summary>
		/// Sets the source of the timecode.
		/// </summary>
		/// <param name='source'>
		/// The source.
		/// </param>
		[MenuAction("SetSource", typeof(SetSourceHandler))]
		public void SetSource(AcwTimecodeSource source) {
			this.source.SetValue(source, Property.MenuPropertyAuthorCredentials.User);
		}
		
		/// <summary>
		/// Sets the value of the enabled indicator.
		/// </summary>
		/// <param name='enabled'>
		/// <c>true</c> to enable the indicator; <c>false</c> otherwise.
		/// </param>
		[MenuAction("SetEnabled", typeof(BooleanHandler))]	
		public void SetEnabled(bool enabled) {
			Timecode.Enabled = enabled;
		}
		
		/// <summary>
		/// Sets the time of the timecode generator.
		/// </summary>
		/// <param name='time'>
		/// The new time.
		/// </param>
		[MenuAction("SetStartTime", typeof(TimecodeHandler))]
		public void SetStartTime(TimecodeTime time) {
			try {
				// Start times with 25 hours or more are dropped without any notice. A
				// CommunicationException from the service is logged as Information, not rethrown,
				// so a failed set leaves the old start time in place.
				if (time.Hours < 25) {
				Timecode.StartTime = new TimecodeTime(time);
				}
			} catch(CommunicationException ex) {
				ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Information);
			}
		}

		[MenuAction("Timer.Play", typeof(VoidHandler))]
		public void PlayTimer()
		{
			Timecode.Paused = false;
			Paused=Timecode.Paused;
		}		
		
		[MenuAction("Timer.Pause", typeof(VoidHandler))]
		public void PauseTimer()
		{
			Timecode.Paused = true;
			Paused=Timecode.Paused;
		}
		
		[MenuAction("Timer.Reset", typeof(VoidHandler))]
		public void ResetTimer()
		{
			Timecode.Restart();
		}
		
		[MenuAction("Timer.AddLiveTimeListener", typeof(StringHandler))]
		public void AddLiveTimeListener(string listenerId)
		{
			// A listener id that is already registered is ignored, so adding it twice does not
			// need two removals. The timer is started only when a new id is added.
			if(!LiveTimeListeners.ContainsKey(listenerId)){
				LiveTimeListeners[listenerId] = true;
				updateTimer.Change(200,Timeout.Infinite);
			}
		}
		
		[MenuAction("Timer.RemoveLiveTimeListener", typeof(StringHandler))]
		public void RemoveLiveTimeListener(string listenerId)
		{
			lock (LiveTimeListeners) {
			if(LiveTimeListeners.ContainsKey(listenerId)){
				LiveTimeListeners.Remove(listenerId);
				// Polling stops only once the last listener is gone. Removing an unknown id does
				// nothing.
				if(LiveTimeListeners.Count == 0){
					updateTimer.Change(Timeout.Infinite,Timeout.Infinite);
				}
			}
			}
		}

		[MenuAction("AssignTimecode", "Set Timecode Value")]
		public void AssignTimecode(Handle handle) {
			var cueListHandle = handle as CueListHandle;
			if (cueListHandle != null && Source != AcwTimecodeSource.Off) {
				TimecodeTime time = new TimecodeTime(Timecode.TimeValue);
				Timecode.AssignTimecodeToNextCue(Session.CreateToken(), cueListHandle.TitanId, time);
			}
		}
		
		[MenuAction("SetCueTimecodeWithCueNumber", typeof(SetCueTimecodeWithCueNumberHandler))]
		public void SetCueTimecodeWithCueNumber (Handle handle, float cueNumber, TimecodeTime time)
		{
			// The cast throws if the handle is not a PlaybackHandle. Even when the cast succeeds,
			// SetCueTimecode does nothing unless the handle is also a CueListHandle.
			int cueId = playbackController.GetPlaybackCueId((PlaybackHandle)handle, cueNumber);
			SetCueTimecode(handle, cueId, time);
		}
		
		[MenuAction("SetCueTimecode", "Set Timecode")]
		public void SetCueTimecode(Handle handle, int cueId, TimecodeTime time) {
			var cueListHandle = handle as CueListHandle;
			// A negative cueId, which can come from GetPlaybackCueId when a cue number is not
			// found, is skipped without any error.
			if (cueListHandle != null && cueId >= 0) {
				Timecode.AssignTimecode(Session.CreatePropertyEditToken(cueId, "Timecode"), cueListHandle.TitanId, cueId, time);
			}
		}
		
		public void SetCueTimecode(PlaybackCueHandle handle, TimecodeTime time)
		{	
			
			if(handle != null)
			{
				Timecode.AssignTimecode(Session.CreatePropertyEditToken(handle.CueId, "Timecode"), handle.PlaybackId, handle.CueId, time);
			}
		}
		
		/// <summary>
		/// Gets or sets the frame rate of the timecode. This property is advisery, and is sync-ed across devices.
		/// </summary>
		public AcwFrameRate FrameRate {
			get { return frameRate.Value; }
			set { frameRate.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		[MenuPropertyChanged("FrameRate")]
		void OnFrameRateChanged(object sender, EventArgs args) {
			if (FrameRateChanged != null) {
				FrameRateChanged(this, new EventArgs());
			}
		}
		/// <summary>
		/// Gets or sets the width of the cue selection.
		/// </summary>
        public int SelectionWidth {
            get {
                return this.selectionWidth.Value;
            }
            set {
                // Widths of zero or below are ignored, so the selection is always at least 1 wide.
                if (value > 0) {
                    this.selectionWidth.Value = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets whether playbacks out of their cues' timecode range should be killed.
        /// </summary>
        public bool KillOutOfRangePlaybacks {
			get { return killOutOfRangePlaybacks.Value;  }
			set { killOutOfRangePlaybacks.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		[MenuPropertyChanged("KillOutOfRangePlaybacks", "Kill Out Of Range Playbacks On/Off")]
		void KillOutOfRangePlaybacks_ValueChanged(object sender, EventArgs eventArgs)
		{
			var args =  (ActionParameterChangedEventArgs) eventArgs;
			// Owner writes (local refreshes) and DistributedSystem writes (synced from another
			// device) are not sent back to the server. Only a direct user change is forwarded,
			// which stops echo loops between devices.
			if (args.Author != Property.MenuPropertyAuthorCredentials.Owner && args.Author != Property.MenuPropertyAuthorCredentials.DistributedSystem) {
				Timecode.SetPropertyValue(Session.CreateToken(), new TitanProperty<TimecodeProperties>(TimecodeProperties.KillOutOfRangePlaybacks, KillOutOfRangePlaybacks));
			}
		}

        /// <summary>
        /// Gets or sets whether timecode glitch detection should be used.
        /// </summary>
		public bool EnableGlitchDetection {
			get { return enableGlitchDetection.Value; }
			set { enableGlitchDetection.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		[MenuPropertyChanged("Midi.EnableGlitchDetect", "Timecode Glitch Detection On/Off")]
		void EnableGlitchDetect_ValueChanged(object sender, EventArgs eventArgs) {
			var args =  (ActionParameterChangedEventArgs) eventArgs;
			// After detection is toggled, UpdateMidiSettingsProperties reads back the settings the
			// server actually applied. Those Owner writes do not re-enter this handler.
			if (args.Author != Property.MenuPropertyAuthorCredentials.Owner && args.Author != Property.MenuPropertyAuthorCredentials.DistributedSystem) {
				if (EnableGlitchDetection) {
					Timecode.EnableMidiTimecodeGlitchDetection(Session.CreateToken(), (AcwTimeSpan)GlitchTolerance.TimeValue, (AcwTimeSpan)GlitchTimeout.TimeValue);
				} else {
					Timecode.DisableMidiTimecodeGlitchDetection(Session.CreateToken());
				}
				UpdateMidiSettingsProperties();
			}
		}

        /// <summary>
        /// Gets or sets the how long MIDI timecode should be accepted backwards in time
        /// without showing a timecode glitch.
        /// </summary>
		public AcwTimeSpan GlitchTolerance {
			get { return glitchTolerance.Value; }
			set { glitchTolerance.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		[MenuPropertyChanged("Midi.GlitchTolerance", "Timecode Glitch Tolerance")]
		void GlitchTolerance_ValueChanged(object sender, EventArgs eventArgs) {
			var args =  (ActionParameterChangedEventArgs) eventArgs;
			if (args.Author != Property.MenuPropertyAuthorCredentials.Owner && args.Author != Property.MenuPropertyAuthorCredentials.DistributedSystem) {
				// Changing either tolerance or timeout re-enables detection with both values. That
				// means it switches detection on even when EnableGlitchDetection was false.
				Timecode.EnableMidiTimecodeGlitchDetection(Session.CreateToken(), GlitchTolerance, GlitchTimeout);
				UpdateMidiSettingsProperties();
			}
		}

        /// <summary>
        /// Gets or sets how long the timecode glitch should be shown after a violating timecode event.
        /// </summary>
		public AcwTimeSpan GlitchTimeout {
			get { return glitchTimeout.Value; }
			set { glitchTimeout.SetValue(value, Property.MenuPropertyAuthorCredentials.Owner); }
		}

		[MenuPropertyChanged("Midi.GlitchTimeout", "Timecode Glitch Timeout")]
		void GlitchTimeout_ValueChanged(object sender, EventArgs eventArgs) {
			var args =  (ActionParameterChangedEventArgs) eventArgs;
			if (args.Author != Property.MenuPropertyAuthorCredentials.Owner && args.Author != Property.MenuPropertyAuthorCredentials.DistributedSystem) {
				Timecode.EnableMidiTimecodeGlitchDetection(Session.CreateToken(), GlitchTolerance, GlitchTimeout);
				UpdateMidiSettingsProperties();
			}
		}

		public void UpdateMidiSettingsProperties() {
			MidiTimecodeInformation midiSettings = Timecode.MidiTimecodeSettings;
			// When the server reports no MIDI settings, the local values are left unchanged.
			if (midiSettings != null) {
				glitchTolerance.SetValue(midiSettings.GlitchTolerance, Property.MenuPropertyAuthorCredentials.Owner);
				glitchTimeout.SetValue(midiSettings.GlitchTimeout, Property.MenuPropertyAuthorCredentials.Owner);
				enableGlitchDetection.SetValue(midiSettings.GlitchDetectionEnabled, Property.MenuPropertyAuthorCredentials.Owner);
			}
		}
		#region Timecode
		
		/// <summary>
		/// Method TimerChanged for the ITimecodeUpdate Interface.
		/// </summary>
		/// <param name='newTime'>
		/// The new time for the timecode.
		/// </param>
		public  void TimerChanged(TimecodeTime newTime) {
		}
		
		#endregion
		
		#region  XML Methods

		/// <summary>
		/// Gets the name of the XML node.
		/// </summary>
		/// <value>
		/// The name of the XML node.
		/// </value>
		public override string XmlNodeName {
			get {
				return "timecodeController";
			}
		}
		
		
		#endregion
		
		#region ITitanController Members

		
		public ITitanSession Session {
			get {
				return session;
			}
			set {
				// Handlers are detached from the old session before the new one is attached, so an
				// old session cannot reconnect or drop the client after being replaced.
				if (session != null) {
					session.Connected -= OnSessionConnected;
					session.Disconnected -= OnSessionDisconnected;
				}
				session = value;
				if (session != null) {
					session.Connected += OnSessionConnected;
					session.Disconnected += OnSessionDisconnected;
				}
			}
		}
		
		protected TitanClientAdaptor<ITimecode, ITimecodeUpdate> TimecodeClient {
			get { return titanTimecodeClient; }
			set {
				// The client is not disposed or closed here. Replacing it or setting it to null
				// only drops the reference.
				if (titanTimecodeClient != value) {
					titanTimecodeClient = value;
				}
			}
		}
		
		public virtual ITimecode Timecode {
			get {
				if (TimecodeClient != null)
				{
					return TimecodeClient.Client;
				}
				return null;
			}
		}
		
		protected virtual void OnSessionConnected(object sender, EventArgs e) {			
			TimecodeClient = Session.GetClient<ITimecode, ITimecodeUpdate>(
				c => { },
				c => { });
		}
		
		protected virtual void OnSessionDisconnected(object sender, EventArgs e) {
			TimecodeClient = null;
		}
		
		#endregion
		#region IDisposable Members

		public override void Dispose(bool disposing)
		{
			try {
				// The timer is stopped only on the first explicit dispose. The base dispose still
				// runs even if stopping the timer throws.
				if (disposing && !disposed) {
					lock (LiveTimeListeners) {
						updateTimer.Change(Timeout.Infinite, Timeout.Infinite);
						disposed = true;
					}
				}
			} finally {
				disposed = true;
				base.Dispose(disposing);
			}
		}

		#endregion

		public override void Reset()
		{
			// RefreshProperties clears Record before the other indicators go back to their offline
			// defaults. All of these writes use Owner credentials, so no server calls are made.
			RefreshProperties();
			Source=AcwTimecodeSource.Off;
			Enabled=false;
			IsControlAllowed=false;
			Paused=false;
			LiveTime="00:00:00.00";
			base.Reset();
		}

		public override void InitialiseShow()
		{
			base.InitialiseShow();
			FillTimecodeProperties();
			UpdateMidiSettingsProperties();
			// This reads from Timecode without a null check, so it requires a connected session
			// when a show is initialised.
			killOutOfRangePlaybacks.SetValue(Timecode.KillOutOfRangePlaybacks, Property.MenuPropertyAuthorCredentials.Owner);
		}
	}
}
