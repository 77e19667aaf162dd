/*
 * Keeps the timecode shown and edited for the selected playback cues, and writes user edits back
 * to those cues. A change of context cue runs RefreshTimeCodes, which loads that cue's timecode
 * and its cue list state. Setting the cue list state subscribes to its updates and looks up the
 * timecode source timer. The timer's frame rate then becomes TimecodeFrameRate, which is used to
 * read and display cue times. Menu edits to the time or the disabled flag, and the Add and
 * Subtract actions, go to every cue in the selection. Only the context cue is shown.
 */
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using System;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw.UsbExpert.Midi;


namespace Weltezo.Titan.Controllers.Console.Editor.Playbacks
{
	/// <summary>
	/// Editor for the Playback Items Type
	/// </summary>
  
  [MenuProvider("Playbacks.Editor.Timecode")]
	public class PlaybackTimecodeEditor : CueEditorItem
	{
		/// <summary>
		/// Used to read timer info and to write cue timecodes.
		/// </summary>
		private readonly TimecodeController timecodeController;
		/// <summary>
		/// Holds the cue selection; the context handle picks the displayed cue, and the whole
		/// selection takes edits.
		/// </summary>
		private readonly PlaybackCueSelectionEditor cueSelection;

		/// <summary>
		/// Subscribed to through the CuelistStateInfo setter only, so the Updated handler is always
		/// moved off the old instance.
		/// </summary>
		private CueListStateInfo cuelistStateInfo;
		/// <summary>
		/// Managed like cuelistStateInfo; its frame rate feeds TimecodeFrameRate.
		/// </summary>
		private TimerStateInfo timecodeSourceInfo;

                [MenuPropertyConverter("TimecodeFrameRateConverter")]
		private readonly TimecodeFrameRateConverter frameRateConverter = new TimecodeFrameRateConverter();

		[MenuProperty("CueTimecode", MenuAPIVisibility.None)]
		private readonly MenuProperty<ObservableTimecodeTime> cueTimecode = new MenuProperty<ObservableTimecodeTime>( new ObservableTimecodeTime(TimecodeTime.Zero) );
		
		[MenuProperty("CueTimecodeDisabled", MenuAPIVisibility.None)]
		private readonly MenuProperty<bool> cueTimecodeDisabled = new MenuProperty<bool>(true);

		[MenuProperty("TimecodeFrameRate", MenuAPIVisibility.None)]
		private readonly MenuProperty<AcwFrameRate> timecodeFrameRateProperty = new MenuProperty<AcwFrameRate>(TimecodeTime.DefaultFrameRate);

		[MenuProperty("TimecodeOffset", MenuAPIVisibility.None)]
		private readonly MenuProperty<ObservableTimecodeTime> timecodeOffset = new MenuProperty<ObservableTimecodeTime>( new ObservableTimecodeTime(TimecodeTime.Zero) );

		public PlaybackTimecodeEditor( FixtureController fixtures,
                                           PlaybackController playbacks,
                                           TimecodeController timecodeController,
                                           CueFixtureSelectionEditor selection,
                                           PlaybackCueSelectionEditor cueSelection ) : base(fixtures, playbacks, selection)
		{
			this.timecodeController = timecodeController;
			this.cueSelection = cueSelection;
			RegisterInterfaces();
                        // Subscribed after the fields are assigned, so the handler can use
                        // cueSelection and timecodeController.
                        cueSelection.CueSelection.ContextHandleChanged += CueSelection_ContextHandleChanged;
		}	
	
                public override void RegisterInterfaces()
		{
			Provider.RegisterProvider( this );
		}
		
                protected override void RefreshProperties()
		{
		}
		
                public ObservableTimecodeTime CueTimecode
		{
			get { return cueTimecode.Value; }
			set { cueTimecode.SetValue(value,MenuPropertyAuthorCredentials.Owner); }
		}
		
                [MenuPropertyChanged("CueTimecode", "Set Timecode")]
		private void CueTimecode_ValueChanged(object sender, EventArgs args) {
			// Changes whose author type is StringUpdate are ignored, so they are not written back
			// to the cues.
			if( (args as ActionParameterChangedEventArgs).Author.AuthorType != MenuPropertyAuthorTypes.StringUpdate  ) {
				foreach( PlaybackCueHandle handle in cueSelection.CueSelection ) {	
                                // The time is built from the displayed fields with Disabled false,
                                // so every selected cue gets the same enabled time.
                                TimecodeTime time = new TimecodeTime(
                                                     CueTimecode.Hours,
                                                     CueTimecode.Minutes,
                                                     CueTimecode.Seconds,
                                                     CueTimecode.Frames,
                                                     false,
                                                     CueTimecode.FrameRate
                                                );
					timecodeController.SetCueTimecode(handle, time);
                               }
			}
		}
	
                	public bool CueTimecodeDisabled
		{
			get { return cueTimecodeDisabled.Value; }
			set { cueTimecodeDisabled.SetValue(value,MenuPropertyAuthorCredentials.Owner); }
		}
		
                [MenuPropertyChanged("CueTimecodeDisabled", "Set Timecode Disabled")]
		private void CueTimecodeDisabled_ValueChanged(object sender, EventArgs args) {
			if( (args as ActionParameterChangedEventArgs).Author.AuthorType != MenuPropertyAuthorTypes.StringUpdate  ) {		
				// One token is created before the loop, so every selected cue's update uses the
				// same transaction token.
				AcwTransactionToken token = Session.CreateScriptToken(null,false);			
				foreach( PlaybackCueHandle handle in cueSelection.CueSelection ) {	
            				                Playbacks.UpdatePlaybackCueProperty(token, handle, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.TimecodeDisabled, CueTimecodeDisabled));
                                }
			}
		}

                private void CueSelection_ContextHandleChanged(object sender, EventArgs e) {
			RefreshTimeCodes();           
                }


		[MenuAction("RefreshTimecodes", description: null, visibility: MenuAPIVisibility.None)]
		public void RefreshTimeCodes()
		{
			FillCueTimecode(cueSelection.CueSelection.ContextHandle);
		}
		
                private void FillCueTimecode(PlaybackCueHandle cueHandle) 
		{
			// A null handle, info or cue leaves cue as null and takes the else branch.
			PlaybackCueInformation cue = cueHandle?.Info?.Cue;
			
                        if( cue != null ) {
				CuelistStateInfo = Playbacks.CueLists.GetInfo( cue.PlaybackId );

				TimecodeTime time = new TimecodeTime(cue.TimecodeTime, TimecodeFrameRate);
				time.Disabled = false;

                CueTimecode = new ObservableTimecodeTime(time);
				// The offset is reset to zero at the current rate each time a cue is loaded.
				TimecodeOffset = new ObservableTimecodeTime(TimecodeTime.ZeroWithRate(TimecodeFrameRate));
				CueTimecodeDisabled = cue.TimecodeDisabled;
			}
			else {
				// Clearing the state also unsubscribes and clears the source info, so the frame
				// rate falls back to the default. The displayed cue fields keep their last values.
				CuelistStateInfo = null;
			}
		}
		
		public CueListStateInfo CuelistStateInfo
		{
			get	{ return cuelistStateInfo; }
			set	{
				if( cuelistStateInfo != value)
				{
					if( cuelistStateInfo != null )
					{
						cuelistStateInfo.Updated -= CuelistStateInfo_Updated;
					}
										
					cuelistStateInfo = value;
			
					if( cuelistStateInfo != null )
					{
						cuelistStateInfo.Updated += CuelistStateInfo_Updated;
					}
			
					// Runs only when the instance really changes. Updates to the same instance are
					// handled by CuelistStateInfo_Updated.
					FillTimecodeSourceInfo();
				}
			}
		}
		
		private void CuelistStateInfo_Updated(object sender, EventArgs e)
		{
			FillTimecodeSourceInfo();	
		}
		
		public TimerStateInfo TimecodeSourceInfo
		{
			get	{ return timecodeSourceInfo; }
			set	{
				if( timecodeSourceInfo != value)
				{
					if( timecodeSourceInfo != null )
					{
						timecodeSourceInfo.Updated -= TimecodeSourceInfo_Updated;
					}
										
					timecodeSourceInfo = value;
			
					if( timecodeSourceInfo != null )
					{
						timecodeSourceInfo.Updated += TimecodeSourceInfo_Updated;
						// A timer whose Info is null still gives the default rate, not null.
						TimecodeFrameRate = timecodeSourceInfo?.Info?.FrameRate ?? TimecodeTime.DefaultFrameRate;
					}	
					else
					{
						TimecodeFrameRate = TimecodeTime.DefaultFrameRate;
					}

				}
			}
		}
		
		private void TimecodeSourceInfo_Updated(object sender, EventArgs e)
		{
			TimecodeFrameRate = timecodeSourceInfo?.Info?.FrameRate ?? TimecodeTime.DefaultFrameRate;
		}
		
		
		private void FillTimecodeSourceInfo() {
			int? timecodeId = CuelistStateInfo?.CueListInfo?.TimecodeId;
			// A lifted comparison on int?: null, zero or negative ids are all false and clear the
			// source.
			if( timecodeId > 0 ) {
				TimecodeSourceInfo = timecodeController.GetTimerInfo( (int)timecodeId );
			}
			else {
				TimecodeSourceInfo = null;
			}
		}

		public AcwFrameRate TimecodeFrameRate
		{
			get
			{ 
				return timecodeFrameRateProperty.Value; 
			}
			set
			{
				timecodeFrameRateProperty.Value = value;
			}
		}
		
		public ObservableTimecodeTime TimecodeOffset
		{
			get { return timecodeOffset.Value; }
			set { timecodeOffset.SetValue(value,MenuPropertyAuthorCredentials.Owner); }
		}

		public delegate void OffsetHandler(TimecodeTime offset);
		
		[MenuAction("Add", "Add Timecode Offset", visibility: MenuAPIVisibility.None)]
		public void Add(TimecodeTime offset)
		{
			AddOrSubtractTimecodeOffset(offset, true);
		}

		[MenuAction("Subtract", "Subtract Timecode Offset", visibility: MenuAPIVisibility.None)]
		public void Subtract(TimecodeTime offset)
		{
			AddOrSubtractTimecodeOffset(offset, false);
		}
		
		/// <summary>
		/// For each selected cue, the stored time is read, shifted by offset, clamped at zero and
		/// saved. After the loop the display shows the last cue handled.
		/// </summary>
		private void AddOrSubtractTimecodeOffset(TimecodeTime offset, bool add) {
			// This value is what the display shows if the selection is empty: zero at the offset's
			// rate.
			TimecodeTime time = TimecodeTime.ZeroWithRate(offset.FrameRate);
			
			foreach( PlaybackCueHandle handle in cueSelection.CueSelection ) {						
				time = new TimecodeTime(handle.Info.Cue.TimecodeTime, TimecodeFrameRate);				
				time.Disabled = handle.Info.Cue.TimecodeDisabled;				
                // When the cue is disabled or the rates match, the cue's total frame count is
                // split again into hours, minutes, seconds and frames at the offset's rate.
                // Drop-frame is set only for Fps29DF. Otherwise the time stays at the editor rate.
                if ( handle.Info.Cue.TimecodeDisabled || TimecodeFrameRate == offset.FrameRate ) {
					MidiTime temporaryMidiTime = new MidiTime();
					temporaryMidiTime.FrameRate = AcwFrameRateConverter.GetFrameRateValue(offset.FrameRate);
					temporaryMidiTime.DropFrame = (offset.FrameRate == AcwFrameRate.Fps29DF);
					temporaryMidiTime.Frames = time.TotalFrames;
					time = new TimecodeTime(
									temporaryMidiTime.Hours,
									temporaryMidiTime.Minutes,
									temporaryMidiTime.Seconds,
									temporaryMidiTime.Frames,
									handle.Info.Cue.TimecodeDisabled,
									offset.FrameRate);
                }

				if( add ) {
					time.Add(offset);
				}
				else {
					time.Subtract(offset);
				}
				
				// Subtracting can go below zero, for example 00:00:02:00 minus 00:00:05:00. Such
				// times are clamped to zero.
				if( time.Time < TimeSpan.Zero) {
					time.Time = TimeSpan.Zero;
				}
				
				timecodeController.SetCueTimecode(handle, time);
			}
			
			// Disabled is forced to false for display, even when the last cue was disabled.
			CueTimecode = new ObservableTimecodeTime(time) { Disabled = false };
		}
	}
}
