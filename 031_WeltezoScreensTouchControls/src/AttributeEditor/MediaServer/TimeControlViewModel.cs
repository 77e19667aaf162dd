/*
 * Backs the time control panel by keeping eight fixture controls and bindable values in step: a
 * timecode with a separate frame count, in and out points, play mode and play speed. Control
 * Updated events run the Set...FromControls methods, which turn control levels into model values
 * and post them to the UI dispatcher without sending them back. User edits arrive through property
 * setters or MenuProperty changes from a property editor, and the Apply... methods send them to
 * the controls through ControlSetter. The captured dispatcher and the InEditMenu flag are shared
 * by these paths.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using System;
using System.Windows;
using System.Windows.Threading;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.MediaServer
{
    public class TimeControlViewModel : AttributeControlViewModel
    {
		/// <summary>
		/// The UI template shared by all instances of TimeControlViewModel
		/// </summary>
		static DataTemplate template = null;
		/// <summary>
		/// Set by EditAttributeProperty and cleared by the editor's finish action; while true,
		/// RefreshTimecodeDisplay leaves MediaTime alone.
		/// </summary>
		bool inEditMenu = false;
		FixtureControlStateInfo hourControl = null;
		public FixtureControlStateInfo HourControl
        {
			get { return hourControl; }
			// Each control setter detaches the handler from the previous control before attaching
			// it to the new one and does nothing for the same instance, so a control is not
			// subscribed twice; assigning null only detaches, which OnDispose relies on.
			set
            {
                if (this.hourControl != value)
                {
					if (this.hourControl != null)
						this.hourControl.Updated -= TimeControlsUpdated;
                    this.hourControl = value;
					if (this.hourControl != null)
						this.hourControl.Updated += TimeControlsUpdated;
				}
			}
		}
		FixtureControlStateInfo minControl = null;
        public FixtureControlStateInfo MinControl
        {
			get { return minControl; }
			set
            {
                if (this.minControl != value)
                {
					if (this.minControl != null)
						this.minControl.Updated -= TimeControlsUpdated;
                    this.minControl = value;
					if (this.minControl != null)
						this.minControl.Updated += TimeControlsUpdated;
				}
			}
		}
		FixtureControlStateInfo secondControl = null;
		public FixtureControlStateInfo SecondControl
        {
			get { return secondControl; }
			set
            {
                if (this.secondControl != value)
                {
					if (this.secondControl != null)
						this.secondControl.Updated -= TimeControlsUpdated;
                    this.secondControl = value;
					if (this.secondControl != null)
						this.secondControl.Updated += TimeControlsUpdated;
				}
			}
		}
		FixtureControlStateInfo frameControl = null;
		public FixtureControlStateInfo FrameControl
        {
			get { return frameControl; }
			set
            {
                if (this.frameControl != value)
                {
					if (this.frameControl != null)
						this.frameControl.Updated -= TimeControlsUpdated;
                    this.frameControl = value;
					if (this.frameControl != null)
						this.frameControl.Updated += TimeControlsUpdated;
				}
			}
		}
		FixtureControlStateInfo inPointControl = null;
		public FixtureControlStateInfo InPointControl
        {
			get { return inPointControl; }
			// The in and out point controls feed PointControlsUpdated rather than the time
			// handler.
			set
            {
                if (this.inPointControl != value)
                {
					if (this.inPointControl != null)
						this.inPointControl.Updated -= PointControlsUpdated;
                    this.inPointControl = value;
					if (this.inPointControl != null)
						this.inPointControl.Updated += PointControlsUpdated;
				}
			}
		}
		FixtureControlStateInfo outPointControl = null;
		public FixtureControlStateInfo OutPointControl
        {
			get { return outPointControl; }
			set
            {
                if (this.outPointControl != value)
                {
					if (this.outPointControl != null)
						this.outPointControl.Updated -= PointControlsUpdated;
                    this.outPointControl = value;
					if (this.outPointControl != null)
						this.outPointControl.Updated += PointControlsUpdated;
				}
			}
		}
		FixtureControlStateInfo playModeControl = null;
		public FixtureControlStateInfo PlayModeControl
        {
			get { return playModeControl; }
			set
            {
                // Play mode and play speed controls share PlayControlsUpdated.
                if (this.playModeControl != value)
                {
					if (this.playModeControl != null)
						this.playModeControl.Updated -= PlayControlsUpdated;
                    this.playModeControl = value;
					if (this.playModeControl != null)
						this.playModeControl.Updated += PlayControlsUpdated;
				}
			}
		}
		FixtureControlStateInfo playSpeedControl = null;
		public FixtureControlStateInfo PlaySpeedControl
        {
			get { return playSpeedControl; }
			set
            {
                if (this.playSpeedControl != value)
                {
					if (this.playSpeedControl != null)
						this.playSpeedControl.Updated -= PlayControlsUpdated;
                    this.playSpeedControl = value;
					if (this.playSpeedControl != null)
						this.playSpeedControl.Updated += PlayControlsUpdated;
				}
			}
		}
		TimecodeTime timecode = null;
		public TimecodeTime Timecode
		{
			get { return timecode; }
			set
			{
				if(timecode != value)
                {
					timecode = value;
					// A non-null timecode refreshes the display strings and at once sends all four
					// time values, so the four time controls and ControlSetter must already be
					// set.
					if (timecode != null)
                    {
						RefreshTimecodeDisplay();
						ApplyTimes();
					}
				}
			}
		}
		int frames = 0;
		public int Frames
		{
			get { return frames; }
			set
            {
                // Frames is kept apart from Timecode, whose own frame slot
                // SetTimeValuesFromControls fills with 0; changing it sends all four time values,
                // not only the frame.
                if (frames != value)
                {
					frames = value;
					RefreshTimecodeDisplay();
					ApplyTimes();
				}
			}
		}
		/// <summary>
		/// MediaTime carries the time to the property editor with frames stored as milliseconds
		/// times ten: frame 12 becomes 120 ms, and OnAttributePropertyChanged turns 120 ms back
		/// into frame 12.
		/// </summary>
		MenuProperty<AcwTimeSpan> MediaTime = new MenuProperty<AcwTimeSpan>(TimeSpan.Zero) { DisplayName = "Time", DefaultValue = TimeSpan.Zero, Id = "MediaTime" };

		string hourDisplayString = "00";
		public string HourDisplayString
		{
			get { return hourDisplayString; }
			set
			{
				if(hourDisplayString != value)
                {
					hourDisplayString = value;
					OnPropertyChanged("HourDisplayString");
				}
			}
		}
		string minuteDisplayString = "00";
		public string MinuteDisplayString
		{
			get { return minuteDisplayString; }
			set
			{
				if (minuteDisplayString != value)
				{
					minuteDisplayString = value;
					OnPropertyChanged("MinuteDisplayString");
				}
			}
		}
		string secondDisplayString = "00";
		public string SecondDisplayString
		{
			get { return secondDisplayString; }
			set
			{
				if (secondDisplayString != value)
				{
					secondDisplayString = value;
					OnPropertyChanged("SecondDisplayString");
				}
			}
		}
		string frameDisplayString = "00";
		public string FrameDisplayString
		{
			get { return frameDisplayString; }
			set
			{
				if (frameDisplayString != value)
				{
					frameDisplayString = value;
					OnPropertyChanged("FrameDisplayString");
				}
			}
		}
		/// <summary>
		/// In and out points are limited to 0 through 0xffff; the out point starts at the top of
		/// that range and the in point at 0.
		/// </summary>
		MenuProperty<int> inPointProperty = new MenuProperty<int>(0) { DisplayName = "In Point", Id = "InPoint", MinValue = 0, MaxValue = 0xffff, DefaultValue = 0 };
		public int InPoint
        {
            get { return inPointProperty.Value; }
            set
            {
                if (inPointProperty.Value != value)
                {
                    inPointProperty.Value = value;
                    OnPropertyChanged(inPointProperty.Id);
					ApplyInOutPoints();
                }
            }
        }
		MenuProperty<int> outPointProperty = new MenuProperty<int>(0xffff) { DisplayName = "Out Point", Id = "OutPoint", MinValue = 0, MaxValue = 0xffff, DefaultValue = 0xffff };

		public int OutPoint
		{
			get { return outPointProperty.Value; }
			set
			{
				if (outPointProperty != null && outPointProperty.Value != value)
                {
					outPointProperty.Value = value;
					OnPropertyChanged(outPointProperty.Id);
					ApplyInOutPoints();
				}
			}
		}
		/// <summary>
		/// Play speed is a percentage from 1 to 1000; ApplyPlaySpeed picks the control function
		/// from which side of 100 the value lies on.
		/// </summary>
		MenuProperty<float> playSpeedProperty = new MenuProperty<float>(100f) { DisplayName = "Play Speed", Id = "PlaySpeed", MinValue = 1f, MaxValue = 1000f, DefaultValue = 100f, FormatString = "0.##" };
		public float PlaySpeed
		{
			get { return playSpeedProperty.Value; }
			set
			{
				if (playSpeedProperty != null && playSpeedProperty.Value != value)
				{
					playSpeedProperty.Value = value;
					OnPropertyChanged(playSpeedProperty.Id);
					OnPropertyChanged("PlaySpeedDisplayString");
					ApplyPlaySpeed();
				}
			}
		}
		public string PlaySpeedDisplayString
		{
			// Up to two decimals and a percent sign, e.g. 12.5 shows as 12.5% and 100 as 100%.
			get { return String.Format("{0:0.##}%", PlaySpeed); }
		}
		MediaServerPlayMode playMode = MediaServerPlayMode.LoopFWD;

		public MediaServerPlayMode PlayMode
        {
			get { return playMode; }
			set
            {
                if(playMode != value)
                {
					playMode = value;
					OnPropertyChanged("PlayMode");
					ApplyPlayMode();
				}
			}
		}

		public TimeControlViewModel()
            : base()
        {
			// The field is set instead of the Timecode property, because the property would call
			// ApplyTimes before any control or ControlSetter has been assigned.
			timecode = new TimecodeTime(0, 0, 0, 0, false);
			

			// All later UI updates are posted to the dispatcher of the constructing thread, so the
			// model has to be created on the UI thread.
			Dispatcher = Dispatcher.CurrentDispatcher;
			
			// Changes made in a property editor reach the controls through these subscriptions;
			// OnDispose removes them.
			MediaTime.ValueChanged += OnAttributePropertyChanged;
			inPointProperty.ValueChanged += OnAttributePropertyChanged;
			outPointProperty.ValueChanged += OnAttributePropertyChanged;
			playSpeedProperty.ValueChanged += OnAttributePropertyChanged;
		}

		private Dispatcher Dispatcher
        {
			get; 
			set;
        }

        protected override DependencyProperty UserControlBindingProperty
        {
            get { return TimeControl.ViewModelProperty; }
        }

        protected override Type UserControlType
        {
            get { return typeof(TimeControl); }
        }

		protected override DataTemplate Template
		{
			get { return template; }
			set { template = value; }
		}

		private void TimeControlsUpdated(object sender, EventArgs e)
		{
			// Unlike the point and play handlers this one does not test UserDrag itself;
			// SetTimecode does that check.
			SetTimeValuesFromControls();
		}

		internal void SetTimeValuesFromControls()
		{
			// Nothing happens until all four time controls are set. Display values are rounded to
			// whole numbers, e.g. 9.6 becomes hour 10.
			if (HourControl != null && MinControl != null && SecondControl != null && FrameControl != null)
			{
				int hour = (int)Math.Round(HourControl.ControlInfo.ProgrammerLevel.RangeValue.DisplayValue);
				int min = (int)Math.Round(MinControl.ControlInfo.ProgrammerLevel.RangeValue.DisplayValue);
				int second = (int)Math.Round(SecondControl.ControlInfo.ProgrammerLevel.RangeValue.DisplayValue);
				int frame = (int)Math.Round(FrameControl.ControlInfo.ProgrammerLevel.RangeValue.DisplayValue);
				SetTimecode(new TimecodeTime(hour, min, second, 0, false), frame);
			}
		}
		protected void SetTimecode(TimecodeTime times, int newFrames)
		{
			// Skipped entirely while UserDrag is true.
			if (Timecode != times && !UserDrag)
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
				{
                    
					// Writing the backing fields instead of Frames and Timecode refreshes the
					// display without calling ApplyTimes, so values read from the controls are not
					// sent back to them.
					frames = newFrames;
					timecode = times;

                    RefreshTimecodeDisplay();
				}));

			}
		}

		private void ApplyTimes()
		{
			// Each value is divided by 255 to give the level sent, e.g. 10 hours sends 10/255,
			// about 0.039; the frame level comes from Frames, not Timecode.
			ControlSetter.SetControlValueById(HourControl.ControlInfo.Id, HourControl.ControlInfo.ProgrammerLevel.FunctionId, (Timecode.Hours) / 255.0F);
			ControlSetter.SetControlValueById(MinControl.ControlInfo.Id, MinControl.ControlInfo.ProgrammerLevel.FunctionId, (Timecode.Minutes) / 255.0F);
			ControlSetter.SetControlValueById(SecondControl.ControlInfo.Id, SecondControl.ControlInfo.ProgrammerLevel.FunctionId, (Timecode.Seconds) / 255.0F);
			ControlSetter.SetControlValueById(FrameControl.ControlInfo.Id, FrameControl.ControlInfo.ProgrammerLevel.FunctionId, (Frames) / 255.0F);
		}

		private void RefreshTimecodeDisplay()
		{
			HourDisplayString = Timecode.Hours.ToString("00");
			MinuteDisplayString = Timecode.Minutes.ToString("00");
			SecondDisplayString = Timecode.Seconds.ToString("00");
			FrameDisplayString = Frames.ToString("00");

			// While an editor has MediaTime open its value is not overwritten, so the user's edit
			// stands; the Owner credential marks this write as internal, and
			// OnAttributePropertyChanged ignores it.
			if (!InEditMenu)
			{
				MediaTime.SetValue(new AcwTimeSpan(new TimeSpan(0, Timecode.Hours, Timecode.Minutes, Timecode.Seconds, Frames * 10)), MenuPropertyAuthorCredentials.Owner);
			}
        }

		private void PointControlsUpdated(object sender, EventArgs e)
		{
			if (!UserDrag)
			{
				SetPointValuesFromControls();
			}
		}

		internal void SetPointValuesFromControls()
		{
			if (InPointControl != null && OutPointControl != null)
			{
				// Both points are rounded display values; nothing happens unless both point
				// controls are set.
				int inPoint = (int)Math.Round(InPointControl.ControlInfo.ProgrammerLevel.RangeValue.DisplayValue);
				int outPoint = (int)Math.Round(OutPointControl.ControlInfo.ProgrammerLevel.RangeValue.DisplayValue);
				SetInOutPoints(inPoint, outPoint);
			}
		}

		protected void SetInOutPoints(int inPoint, int outPoint)
		{
			if (!UserDrag)
			{
				// Each point is posted only when it differs from the current value. SetValue with
				// Owner credentials keeps OnAttributePropertyChanged from sending it back, so
				// OnPropertyChanged is raised here for the binding.
				if (InPoint != inPoint)
				{
					Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
					{
						inPointProperty.SetValue(inPoint, MenuPropertyAuthorCredentials.Owner);
						OnPropertyChanged(inPointProperty.Id);
					}));
				}

				if (OutPoint != outPoint)
				{
					Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
					{
						outPointProperty.SetValue(outPoint, MenuPropertyAuthorCredentials.Owner);
						OnPropertyChanged(outPointProperty.Id);
					}));
				}
			}
		}

		private void ApplyInOutPoints()
        {
			// Each point is divided by its control's range end value to give the level sent; both
			// are sent together even when only one changed.
			ControlSetter.SetControlValueById(InPointControl.ControlInfo.Id, InPointControl.ControlInfo.ProgrammerLevel.FunctionId, InPoint / InPointControl.ControlInfo.ProgrammerLevel.RangeValue.EndValue);
			ControlSetter.SetControlValueById(OutPointControl.ControlInfo.Id, OutPointControl.ControlInfo.ProgrammerLevel.FunctionId, OutPoint / OutPointControl.ControlInfo.ProgrammerLevel.RangeValue.EndValue);
		}

		private void PlayControlsUpdated(object sender, EventArgs e)
		{
			if (!UserDrag)
			{
				SetPlayValuesFromControls();
			}
		}

		internal void SetPlayValuesFromControls()
		{
			if (PlayModeControl != null && PlaySpeedControl != null)
			{
				// The mode comes from which function the play mode control is on, not from its
				// level; ids 1 to 8 and 16 map to modes and any other id gives None.
				int playModeId = PlayModeControl.ControlInfo.ProgrammerLevel.FunctionId;
				MediaServerPlayMode playMode = MediaServerPlayMode.None;
				switch (playModeId)
				{
					case 1:
						playMode = MediaServerPlayMode.InFrame;
						break;
					case 2:
						playMode = MediaServerPlayMode.OutFrame;
						break;
					case 3:
						playMode = MediaServerPlayMode.LoopFWD;
						break;
					case 4:
						playMode = MediaServerPlayMode.LoopREV;
						break;
					case 5:
						playMode = MediaServerPlayMode.OnceFWD;
						break;
					case 6:
						playMode = MediaServerPlayMode.OnceREV;
						break;
					case 7:
						playMode = MediaServerPlayMode.Stop;
						break;
					case 8:
						playMode = MediaServerPlayMode.Pause;
						break;
					case 16:
						playMode = MediaServerPlayMode.MTC;
						break;
					default:
						playMode = MediaServerPlayMode.None;
						break;
				}
				float playSpeed = PlaySpeedControl.ControlInfo.ProgrammerLevel.RangeValue.DisplayValue;
				// On function 2 the display value is ignored and the speed is taken as 100,
				// matching ApplyPlaySpeed, which uses function 2 for a speed of exactly 100.
				if (PlaySpeedControl.ControlInfo.ProgrammerLevel.FunctionId == 2)
				{
					playSpeed = 100;
				}
				SetPlayValues(playMode, playSpeed);
			}
		}

		protected void SetPlayValues(MediaServerPlayMode playModeValue, float playSpeedValue)
		{
			if (!UserDrag)
			{
				if (PlayMode != playModeValue)
				{
					Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
					{
						// Sets the field rather than PlayMode, so ApplyPlayMode does not send the
						// mode back to the control.
						playMode = playModeValue;
						OnPropertyChanged("PlayMode");
					}));
				}

				if (PlaySpeed != playSpeedValue)
				{
					Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
					{
						playSpeedProperty.SetValue(playSpeedValue, MenuPropertyAuthorCredentials.Owner);
						OnPropertyChanged(playSpeedProperty.Id);
						OnPropertyChanged("PlaySpeedDisplayString");
					}));
				}
			}
		}

		private void ApplyPlayMode()
		{
			// The reverse of the mapping in SetPlayValuesFromControls; None or any unmapped mode
			// returns without sending anything, and a mapped mode selects its function at full
			// level 1.0.
			int modeId = -1;
			switch (PlayMode)
			{
				case MediaServerPlayMode.InFrame:
					modeId = 1;
					break;
				case MediaServerPlayMode.OutFrame:
					modeId = 2;
					break;
				case MediaServerPlayMode.LoopFWD:
					modeId = 3;
					break;
				case MediaServerPlayMode.LoopREV:
					modeId = 4;
					break;
				case MediaServerPlayMode.OnceFWD:
					modeId = 5;
					break;
				case MediaServerPlayMode.OnceREV:
					modeId = 6;
					break;
				case MediaServerPlayMode.Stop:
					modeId = 7;
					break;
				case MediaServerPlayMode.Pause:
					modeId = 8;
					break;
				case MediaServerPlayMode.MTC:
					modeId = 16;
					break;
				default:
					return;
			}
			ControlSetter.SetControlValueById(PlayModeControl.ControlInfo.Id, modeId, 1.0F);
        }

        private void ApplyPlaySpeed()
        {
			int speedFunctionId = -1;
            // Below 100 uses function 1, above 100 function 3, and exactly 100 or any value
            // outside 1 to 1000 function 2.
            if (PlaySpeed >= 1 && PlaySpeed < 100)
            {
				speedFunctionId = 1;
			}
            else if(PlaySpeed > 100 && PlaySpeed <= 1000)
            {
				speedFunctionId = 3;
            }
            else
            {
				speedFunctionId = 2;
            }

			if (speedFunctionId != 2)
			{
				float oldMin = PlaySpeedControl.Functions[speedFunctionId].MinValue;
				float oldMax = PlaySpeedControl.Functions[speedFunctionId].MaxValue;
				// The speed is scaled into the chosen function's own min to max span, e.g. if
				// function 3 spans 100 to 1000, a speed of 550 gives position 0.5.
				float newPos = (PlaySpeed - oldMin) / (oldMax - oldMin);
				ControlSetter.SetControlValueById(PlaySpeedControl.ControlInfo.Id, speedFunctionId, newPos);
			}
			else
			{
				// Function 2 is sent at full level 1.0 whatever the speed.
				ControlSetter.SetControlValueById(PlaySpeedControl.ControlInfo.Id, speedFunctionId, 1.0F);
			}
		}

		private void OnAttributePropertyChanged(object sender, EventArgs e)
		{
			// Events raised off the UI thread are re-posted to the dispatcher and handled there by
			// this same method.
			if (Dispatcher.CheckAccess())
			{
				var args = e as ActionParameterChangedEventArgs;
				// Owner-authored changes are this model's own writes and are skipped, so only
				// values set from outside, such as by a property editor, are applied to the
				// controls.
				if (args != null && (args.Author != MenuPropertyAuthorCredentials.Owner))
				{
					if (args.PropertyId == MediaTime.Id)
					{
						// The existing Timecode object is changed in place, and the frame comes
						// from milliseconds divided by ten, e.g. 250 ms gives frame 25.
						AcwTimeSpan timeSpan = (AcwTimeSpan)args.NewValue;
						Timecode.Hours = timeSpan.TimeValue.Hours;
						Timecode.Minutes = timeSpan.TimeValue.Minutes;
						Timecode.Seconds = timeSpan.TimeValue.Seconds;
						frames = (timeSpan.TimeValue.Milliseconds / 10);
						RefreshTimecodeDisplay();
						ApplyTimes();
					}
					else if (args.PropertyId == inPointProperty.Id || args.PropertyId == outPointProperty.Id)
					{
						// The MenuProperty already holds the new value, so only the binding
						// notification and the send to the controls remain.
						OnPropertyChanged(args.PropertyId);
						ApplyInOutPoints();
					}
					else if (args.PropertyId == playSpeedProperty.Id)
					{
						OnPropertyChanged(args.PropertyId);
						OnPropertyChanged("PlaySpeedDisplayString");
						ApplyPlaySpeed();
					}

				}
			}
			else
			{
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
					OnAttributePropertyChanged(sender, e);
				}));
			}
		}

		public void EditAttributeProperty(string propertyId)
		{
			MenuProperty prop = null;
			// Only the four known property ids open an editor; any other id returns without
			// touching InEditMenu.
			if (propertyId == "MediaTime")
				prop = MediaTime;
			else if (propertyId == "InPoint")
				prop = inPointProperty;
			else if (propertyId == "OutPoint")
				prop = outPointProperty;
			else if (propertyId == "PlaySpeed")
				prop = playSpeedProperty;
			else
				return;

			// The flag is set before the event fires, and FinishAction clears it on the UI thread
			// through a synchronous Dispatcher.Invoke.
			InEditMenu = true;
			ContextExecutor.BeginFireEvent("AttributeWindow.StartEditAttribute", 
				new ActionParameter("SourceProperty", prop),
				new ActionParameter("FinishAction", new Action(() =>
				{
					Dispatcher.Invoke(new Action(() =>
				{
					InEditMenu = false;
				}));
				}))
				);
		}

		/// <summary>
		/// True while one of the properties of this model is being edited in a property editor
		/// </summary>
		public bool InEditMenu { get => inEditMenu; set => inEditMenu = value; }

		protected override void OnDispose()
		{
			// Assigning null through the setters removes every Updated handler this model attached
			// to the controls.
			HourControl = null;
			MinControl = null;
			SecondControl = null;
			FrameControl = null;
			InPointControl = null;
			OutPointControl = null;
			PlayModeControl = null;
			PlaySpeedControl = null;

			MediaTime.ValueChanged -= OnAttributePropertyChanged;
			inPointProperty.ValueChanged -= OnAttributePropertyChanged;
			outPointProperty.ValueChanged -= OnAttributePropertyChanged;
			playSpeedProperty.ValueChanged -= OnAttributePropertyChanged;
			base.OnDispose();
		}
	}
}
