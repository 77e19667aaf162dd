/*
 * Edits cue attribute delay and fade times, the programmer's control times, and playback-level
 * settings such as speed, release time, chase options and flash times. Each value lives in a menu
 * property. Fill methods copy live state into those properties with Owner credentials. The change
 * handlers skip Owner-authored changes and send user edits to the cue library or to every selected
 * playback. Changing the playback or cue selection moves the update-event subscriptions to the
 * newly selected state objects, so later updates refill the properties. While
 * FillingAttributeTimes is set, the control-time handlers return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw;


namespace Weltezo.Titan.Controllers.Editor {
	[MenuProvider( "Playbacks.Editor.Times" )]
	public partial class PlaybackTimesEditor: CueEditorItem, IPlaybackSelectionClient {
		#region Delay and Attribute Time Functions
		#region Control Times Handler Declaration

		// This handler is to hardcode certain actions with the following set of parameters {Delay, Fade}
		public class ControlTimesHandler:AcwActionHandler {
			/// <summary>
			/// The lambda gives the action exactly two parameter values, Delay and Fade.
			/// ResetProgrammerToGlobalTime and ResetToGlobalTime handle only these two and throw on
			/// any other ControlTimes value.
			/// </summary>
			public ControlTimesHandler( MenuAction action ) : base( action, () => new ControlTimes[] {
																	  ControlTimes.Delay,
																	  ControlTimes.Fade
																  } ) { }

		}
		#endregion

		/// <summary>
		/// Sets the programmer's delay or fade to the AcwTimeSpan.Global marker, chosen by the menu
		/// parameter. Any value other than Delay or Fade throws.
		/// </summary>
		[MenuAction( "ResetProgrammerControlToGlobalTime", typeof( ControlTimesHandler ) )]
		public void ResetProgrammerToGlobalTime( ControlTimes time ) {
			switch (time) {
				case ControlTimes.Delay:
					this.ProgrammerControlDelayTime = AcwTimeSpan.Global;
					break;
				case ControlTimes.Fade:
					this.ProgrammerControlFadeTime = AcwTimeSpan.Global;
					break;
				default:
					throw new ObvolinExpertPanelException( "Unknown control time" );
			}
		}

		#region Functions for programmer attribute times
		#region FillProgrammerAttributeTimes

		/// <summary>
		/// Loads the programmer's context control times into ProgrammerControlDelayTime and
		/// ProgrammerControlFadeTime. In group mode it asks the library for the times of the edited
		/// attribute group across the selected fixtures. Otherwise it prefers the times held in the
		/// control's fixture state and falls back to the library's stored times for that cue,
		/// fixture and control.
		/// </summary>
		[MenuAction( "Programmer.FillProgrammerAttributeTimes" )]
		public void FillProgrammerAttributeTimes() {
			try {
				// The flag is raised before any property is written and cleared in the finally
				// block, even if a lookup throws. Handlers that check it will not write the loaded
				// values back.
				this.FillingAttributeTimes = true;

				List<AttributeTimes> cueAttributeTimes = new List<AttributeTimes>();

				// With no context control the list stays empty, so both times below become None
				// and EditControlName keeps its previous value.
				if (this.Playbacks.ContextProgrammerSelection.ContextControl != null) {
					if (this.ProgrammerEditingGroups ) {
						// This path can return several entries. Delay and fade are then each taken
						// from the first entry that has one.
						cueAttributeTimes = this.CueLibrary.GetCueAttributeGroupTimes( this.Playbacks.Programmers.CurrentProgrammerIds.CueId, this.Playbacks.ContextProgrammerSelection.SelectedFixtures.Select( item => item.FixtureId ).ToList( ), this.EditTimesAttributeGroup );
					}
					else {
						// Fixture state is read from the cue the current programmer is editing.
						// Whether ControlMap holds the control id decides between the static and
						// the stored times.
						PlaybackCueFixtureStateInfo fixtureStateInfo = this.Playbacks.CueController.GetCueInfo(this.Playbacks.Programmers.CurrentProgrammerIds.CueId).GetFixtureInfo(this.Playbacks.ContextProgrammerSelection.ContextFixtureId);
						if (fixtureStateInfo != null && fixtureStateInfo.ControlMap.ContainsKey(this.Playbacks.ContextProgrammerSelection.ContextControl.Info.ControlInfo.Id)) {
							// Use the control's static times (hack)
							cueAttributeTimes.Add(fixtureStateInfo.GetControl(this.Playbacks.ContextProgrammerSelection.ContextControl.Info.ControlInfo.Id).ControlInfo.Times);
						}
						else {
							// No static times for control. Go into the DB and try to get the persisting times.
							cueAttributeTimes.Add( this.CueLibrary.GetCueAttributeTimes( this.Playbacks.Programmers.CurrentProgrammerIds.CueId, this.Playbacks.ContextProgrammerSelection.ContextFixtureId, this.Playbacks.ContextProgrammerSelection.ContextControl.Info.ControlInfo.Id ) );
						}
					}

					this.EditControlName = this.Playbacks.ContextProgrammerSelection.ContextControl.Info.ControlInfo.Name;
				}

				// Delay and fade are picked independently. For example, from [A{Delay=null,
				// Fade=2s}, B{Delay=1s}] the delay comes from B and the fade from A. Null entries
				// are skipped, and if nothing matches, AcwTimeUsage.None cast to AcwTimeSpan is
				// used.
				AttributeTimes retTime = cueAttributeTimes.FirstOrDefault(item => item != null && item.Delay != null);
				this.ProgrammerControlDelayTime = retTime != null ? retTime.Delay.Time : (AcwTimeSpan)AcwTimeUsage.None;

				AttributeTimes retTime2 = cueAttributeTimes.FirstOrDefault(item => item != null && item.Fade != null);
				this.ProgrammerControlFadeTime = retTime2 != null ? retTime2.Fade.Time : (AcwTimeSpan)AcwTimeUsage.None;
			}
			finally {
				this.FillingAttributeTimes = false;
			}
		}
		#endregion
		#endregion
		#region Private Helper Functions

		/// <summary>
		/// With a positive context cue id, the result is keyed to the selected playback, that cue,
		/// and the handle's fixture and control. A cue id of zero or less gives an unkeyed
		/// AttributeTimes. The caller then sets only Delay or Fade on it.
		/// </summary>
		AttributeTimes PrepareAttributeTime( FixtureControlHandle controlHandle ) {
			int cueId = this.CueFixtureSelection.ContextCue.CueId;
			AttributeTimes attributeTimes = cueId > 0
											? new AttributeTimes( this.SelectedPlayback.PlaybackId, cueId, controlHandle.FixtureId, controlHandle.ControlId )
											: new AttributeTimes();
			return attributeTimes;
		}
		#endregion

		#region ControlDelayTime M

		/// <summary>
		/// Wraps the controlDelayTime menu property. User edits reach the method marked
		/// MenuPropertyChanged("ControlDelayTime").
		/// </summary>
		public AcwTimeSpan ControlDelayTime {
			get {
				return this.controlDelayTime.Value;
			}

			set {
				this.controlDelayTime.Value = value;
			}
		}

		/// <summary>
		/// Builds one AttributeTimes per target, each carrying only the new delay. In group mode
		/// there is one per selected fixture, masked by EditTimesAttributeGroup. Otherwise there is
		/// one per selected control. All entries go to the library in a single SetCueAttributeTimes
		/// call.
		/// </summary>
		[MenuPropertyChanged("ControlDelayTime", "Set Attribute Delay Time")]
		void ControlDelayTime_ValueChanged( object sender, EventArgs args ) {
			if (this.FillingAttributeTimes)
				return;

			List<AttributeTimes> attributeTimesList = new List<AttributeTimes>();

			if (this.EditingGroups) {
				// In group mode one AttributeTime instance is shared by every fixture entry.
				AttributeTime delay = new AttributeTime(this.ControlDelayTime);
				AcwRecordMask mask = this.EditTimesAttributeGroup;
				attributeTimesList.AddRange(this.CueFixtureSelection.SelectedFixtures.Select(fixtureHandle => new AttributeTimes( this.SelectedPlayback.PlaybackId, this.ContextCueInfo.Id, fixtureHandle.TitanId, mask ) { Delay = delay } ));
			}
			else {
				foreach (FixtureControlHandle controlHandle in this.CueFixtureSelection.SelectedControls) {
					AttributeTimes times = this.PrepareAttributeTime(controlHandle);
					times.Delay = new AttributeTime(this.ControlDelayTime);
					attributeTimesList.Add(times);
				}
			}

			// The edit token uses the first entry's cue id and "Delay" plus its control id, so
			// control 12 gives "Delay12". With an empty selection nothing is sent.
			if (attributeTimesList.Count > 0)
				this.CueLibrary.SetCueAttributeTimes(this.Session.CreatePropertyEditToken(attributeTimesList[0].CueId, "Delay" + attributeTimesList[0].ControlId.ToString()), attributeTimesList, this.Playbacks.Programmers.ABOutputStream , this.Session.ClientId);

			// The selection reset and the ControlTimesUpdated event happen even when nothing was
			// sent.
			this.CueFixtureSelection.StartNewSelection = true;
			this.Provider.FireEvent(rootNamespace + ".ControlTimesUpdated");
		}

		#endregion

		/// <summary>
		/// true switches the delay to Off but keeps its time via TimeOrDefault. false switches it
		/// back On only if it is currently Off, so Global or other usages are left alone. Each
		/// assignment goes through the property, so the change handler sends it.
		/// </summary>
		[MenuAction("SetControlDelayTimeOff", "Set Attribute Delay Off", false, default( MenuAPIVisibility ))]
		public void SetControlDelayTimeOff(bool OnOff) {
			if (OnOff)
				ControlDelayTime = new AcwTimeSpan(AcwTimeUsage.Off, ControlDelayTime.TimeOrDefault);
			else {
				if (ControlDelayTime.TimeType == AcwTimeUsage.Off)
					ControlDelayTime = new AcwTimeSpan(AcwTimeUsage.On, ControlDelayTime.TimeOrDefault);
			}
		}

		#region ControlFadeTime M

		/// <summary>
		/// Fade counterpart of ControlDelayTime. It follows the same path through
		/// ControlFadeTime_ValueChanged.
		/// </summary>
		public AcwTimeSpan ControlFadeTime {
			get {
				return this.controlFadeTime.Value;
			}

			set {
				this.controlFadeTime.Value = value;
			}
		}

		/// <summary>
		/// Same flow as the delay handler, except each entry carries only a Fade time.
		/// </summary>
		[MenuPropertyChanged("ControlFadeTime", "Set Attribute Fade Time")]
		void ControlFadeTime_ValueChanged( object sender, EventArgs args ) {
			if (this.FillingAttributeTimes)
				return;

			List<AttributeTimes> attributeTimesList = new List<AttributeTimes>();

			if (this.EditingGroups) {
				AttributeTime fade = new AttributeTime(this.ControlFadeTime);
				AcwRecordMask mask = this.EditTimesAttributeGroup;
				attributeTimesList.AddRange(this.CueFixtureSelection.SelectedFixtures.Select(fixtureHandle => new AttributeTimes( this.SelectedPlayback.PlaybackId, this.ContextCueInfo.Id, fixtureHandle.TitanId, mask ) { Fade = fade } ));
			}
			else {
				foreach (FixtureControlHandle controlHandle in this.CueFixtureSelection.SelectedControls) {
					AttributeTimes times = this.PrepareAttributeTime(controlHandle);
					times.Fade = new AttributeTime(this.ControlFadeTime);
					attributeTimesList.Add(times);
				}
			}

			// The "Fade" prefix keeps this token distinct from the delay token for the same
			// control, e.g. "Fade12" versus "Delay12".
			if (attributeTimesList.Count > 0)
				this.CueLibrary.SetCueAttributeTimes(this.Session.CreatePropertyEditToken(attributeTimesList[0].CueId, "Fade" + attributeTimesList[0].ControlId.ToString()), attributeTimesList, this.Playbacks.Programmers.ABOutputStream , this.Session.ClientId);

			this.CueFixtureSelection.StartNewSelection = true;
			this.Provider.FireEvent(rootNamespace + ".ControlTimesUpdated");
		}

		#endregion

		/// <summary>
		/// Same Off/On rule as SetControlDelayTimeOff, applied to the fade time.
		/// </summary>
		[MenuAction("SetControlFadeTimeOff", "Set Attribute Time Off", false, default( MenuAPIVisibility ))]
		public void SetControlFadeTimeOff(bool OnOff) {
			if (OnOff)
				this.ControlFadeTime = new AcwTimeSpan(AcwTimeUsage.Off, ControlFadeTime.TimeOrDefault);
			else {
				if (this.ControlFadeTime.TimeType == AcwTimeUsage.Off)
					this.ControlFadeTime = new AcwTimeSpan(AcwTimeUsage.On, ControlFadeTime.TimeOrDefault);
			}
		}

		/// <summary>
		/// Cue-control counterpart of ResetProgrammerToGlobalTime. Assigning Global goes through
		/// the properties, so the change handlers send it to the selected controls.
		/// </summary>
		[MenuAction( "ResetToGlobalTime", typeof( ControlTimesHandler ) )]
		public void ResetToGlobalTime( ControlTimes time ) {
			switch (time) {
				case ControlTimes.Delay:
					this.ControlDelayTime = AcwTimeSpan.Global;
					break;
				case ControlTimes.Fade:
					this.ControlFadeTime = AcwTimeSpan.Global;
					break;
				default:
					throw new ObvolinExpertPanelException( "Unknown control time" );
			}
		}
		#endregion

		#region ISelectionClient Members
		/// <summary>
		/// Stores the list, then builds one state info per handle, keeping the same order. Setting
		/// SelectedPlaybackInfos moves the update subscriptions. Properties are then refilled from
		/// the last playback. A null or empty list clears the infos but leaves the property values
		/// unchanged.
		/// </summary>
		public void SetSelectedPlaybacks( List<PlaybackHandle> playbacks ) {
			this.selectedPlaybacks = playbacks;
			if (this.SelectedPlaybacks != null && this.SelectedPlaybacks.Count > 0) {
				List<PlaybackStateInfo> infos = new List<PlaybackStateInfo>(this.SelectedPlaybacks.Count);
				foreach (PlaybackHandle item in this.SelectedPlaybacks) {
					infos.Add(item.Info);
				}
				this.SelectedPlaybackInfos = infos;
				// SelectedPlaybackInfos must already be set here, because ContextCueHandle falls
				// back to the first cue of the last info when no cue is selected.
				this.FillPlaybackProperties(this.SelectedPlayback);

				if (this.ContextCueHandle != null && this.CueSelection.CueSelection.Count <= 1) {
					this.ContextCueInfo = this.ContextCueHandle.Info;
				}
			}
			else {
				this.SelectedPlaybackInfos = null;
			}
		}

		public List<PlaybackHandle> SelectedPlaybacks {
			get {
				return this.selectedPlaybacks;
			}
		}

		/// <summary>
		/// The last handle of the list, or null when the list is null or empty.
		/// </summary>
		public PlaybackHandle SelectedPlayback {
			get {
				return this.SelectedPlaybacks?.LastOrDefault();
			}
		}

		protected List<PlaybackStateInfo> SelectedPlaybackInfos {
			get {
				return this.selectedPlayabckInfos;
			}

			// Reference comparison, so assigning the same list again does nothing. Otherwise every
			// old info is unsubscribed before the new ones are subscribed, so updates from
			// playbacks no longer selected stop refilling the editor.
			set {
				if (this.selectedPlayabckInfos != value) {
					if (this.selectedPlayabckInfos != null && this.selectedPlayabckInfos.Count > 0) {
						foreach (PlaybackStateInfo playbackInfo in this.SelectedPlaybackInfos) {
							if (playbackInfo != null)
								playbackInfo.PlaybackInformationUpdated -= this.selectedPlayabckInfo_PlaybackInformationUpdated;
						}
					}
					this.selectedPlayabckInfos = value;
					if (this.selectedPlayabckInfos != null && this.selectedPlayabckInfos.Count > 0) {
						foreach (PlaybackStateInfo playbackInfo in this.SelectedPlaybackInfos) {
							if (playbackInfo != null)
								playbackInfo.PlaybackInformationUpdated += this.selectedPlayabckInfo_PlaybackInformationUpdated;
						}
					}
				}
			}
		}

		/// <summary>
		/// An update from any selected playback refills the properties from the last selected
		/// playback only.
		/// </summary>
		void selectedPlayabckInfo_PlaybackInformationUpdated( object sender, EventArgs e ) {
			this.FillPlaybackProperties(this.SelectedPlaybacks.LastOrDefault());
		}
		#endregion

		#region CueSelection Changed

		public CueProperties SelectedCueProperty {
			get {
				return this.contextCueProperty.Value;
			}

			set {
				this.contextCueProperty.Value = value;
			}
		}

		[MenuPropertyChanged("SelectedCueProperty")]
		protected void SelectedCueProperty_ValueChanged( Object sender, ActionParameterChangedEventArgs args ) {
			// The undo entry captures the old value from the event args and restores it through
			// the property setter.
			this.History.AddCustomUndoAction(() => this.SelectedCueProperty = (CueProperties)args.OldValue);
			if (this.CueSelection != null) { this.CueSelection.CueSelection.StartNew = true; }
		}

		public EditorPlaybackProperties SelectedPlaybackProperty {
			get {
				return this.selectedPlaybackProperty.Value;
			}

			set {
				this.selectedPlaybackProperty.Value = value;
			}
		}

		/// <summary>
		/// With zero or one cue selected, ContextCueInfo follows the context handle. With several
		/// cues it is cleared and the multi-cue fill runs. With none selected and no fallback cue
		/// it is cleared without a fill. SelectedCueChanged fires in every case.
		/// </summary>
		void CueSelection_Changed( object sender, HandleSelectionChangedEventArgs<PlaybackCueHandle> e ) {
			if (this.ContextCueHandle != null && this.CueSelection.CueSelection.Count <= 1) {
				this.ContextCueInfo = this.ContextCueHandle.Info;
			}
			else {
				this.ContextCueInfo = null;
				if (this.cueSelection.CueSelection.Count > 1) {
					this.FillCuePropertiesMultipleCues();
				}
			}
			this.Provider.FireEvent(rootNamespace + ".SelectedCueChanged");
		}

		#region ContextCueHandle/ContextCueInfo

		/// <summary>
		/// Returns null when there is no cue selection. With an empty selection and a last selected
		/// playback that has cues, it returns that playback's first cue; for cues [5, 7] that is
		/// cue 5. Otherwise it returns the selection's context handle.
		/// </summary>
		protected PlaybackCueHandle ContextCueHandle {
			get {
				if (this.CueSelection?.CueSelection == null) {
					return null;
				}
				else {
					if (this.CueSelection.CueSelection.Count == 0 && this.SelectedPlaybackInfos != null) {
						int cueCount = this.SelectedPlaybackInfos.LastOrDefault()?.Cues?.Count ?? 0;
						if (cueCount > 0) {
							// SelectedPlayback and the last info both come from the end of lists
							// built in the same order in SetSelectedPlaybacks, so the playback id
							// and cue list refer to the same playback.
							return this.Playbacks.CueController.GetHandle(this.SelectedPlayback.PlaybackId, this.SelectedPlaybackInfos.LastOrDefault().Cues[0].Id);
						}
					}
					if (this.CueSelection.CueSelection.Count > 0)
						return this.CueSelection.CueSelection.ContextHandle;
					else
						return null;
				}
			}
		}

		protected PlaybackCueStateInfo ContextCueInfo {
			get {
				return this.contextCueInfo;
			}

			// Moves the SelfUpdated subscription from the old info to the new one. It then refills
			// from ContextCueHandle, which is re-read rather than taken from the assigned value.
			set {
				if (this.contextCueInfo != value) {
					if (this.contextCueInfo != null)
						this.contextCueInfo.SelfUpdated -= this.contextCueInfo_SelfUpdated;

					this.contextCueInfo = value;

					if (this.contextCueInfo != null)
						this.contextCueInfo.SelfUpdated += this.contextCueInfo_SelfUpdated;

					this.FillCueProperties(this.ContextCueHandle);
				}
			}
		}

		void contextCueInfo_SelfUpdated( object sender, EventArgs e ) {
			this.FillCueProperties(this.ContextCueHandle);
		}
		#endregion

		#region Playback Properties

		/// <summary>
		/// Writes state with Owner credentials, which every playback handler below skips, so
		/// loading values does not echo back to the playbacks. Release time and speed come from any
		/// playback with PlaybackInfo. Memories add cue mode and flash times, chases add
		/// cross-fade, overlap, link, beats, multiplier and flash times, and cue lists add only
		/// flash times. RefreshProperties runs even when the handle is null.
		/// </summary>
		void FillPlaybackProperties( PlaybackHandle playbackHandle ) {
			if (playbackHandle != null) {
				PlaybackStateInfo info = playbackHandle.Info;
				if (info != null) {
					if (info.PlaybackInfo != null) {
						this.playbackReleaseTime.SetValue(info.PlaybackInfo.ReleaseTime, MenuPropertyAuthorCredentials.Owner);
						this.playbackSpeed.SetValue(info.PlaybackSpeed, MenuPropertyAuthorCredentials.Owner);
					}

					if (playbackHandle is MemoryHandle) {
						MemoryStateInfo memoryInfo = info as MemoryStateInfo;
						if (memoryInfo != null && memoryInfo.PlaybackInfo != null) {
							this.cueMode.SetValue(memoryInfo.FaderMode, MenuPropertyAuthorCredentials.Owner);
							this.flashInTime.SetValue(memoryInfo.FlashFadeInTime, MenuPropertyAuthorCredentials.Owner);
							this.flashOutTime.SetValue(memoryInfo.FlashFadeOutTime, MenuPropertyAuthorCredentials.Owner);
						}
					}
					else if (playbackHandle is ChaseHandle) {
						ChaseStateInfo chaseInfo = info as ChaseStateInfo;
						if (chaseInfo != null && chaseInfo.ChaseInfo != null) {
							this.chaseXFade.SetValue(chaseInfo.XFade, MenuPropertyAuthorCredentials.Owner);
							this.chaseFixtureOverlap.SetValue(chaseInfo.ChaseInfo.FixtureOverlap, MenuPropertyAuthorCredentials.Owner);
							this.chaseGlobalLink.SetValue(chaseInfo.Linking, MenuPropertyAuthorCredentials.Owner);
							this.chaseBeatCountProperty.SetValue(chaseInfo.ChaseInfo.BeatsPerCycle, MenuPropertyAuthorCredentials.Owner);
							this.chaseSpeedMultiplierProperty.SetValue(chaseInfo.SpeedMultiplier, MenuPropertyAuthorCredentials.Owner);
							this.flashInTime.SetValue(chaseInfo.FlashFadeInTime, MenuPropertyAuthorCredentials.Owner);
							this.flashOutTime.SetValue(chaseInfo.FlashFadeOutTime, MenuPropertyAuthorCredentials.Owner);
						}
					}
					else if (playbackHandle is CueListHandle) {
						CueListStateInfo memoryListInfo = info as CueListStateInfo;
						if (memoryListInfo != null && memoryListInfo.CueListInfo != null) {
							this.flashInTime.SetValue(memoryListInfo.FlashFadeInTime, MenuPropertyAuthorCredentials.Owner);
							this.flashOutTime.SetValue(memoryListInfo.FlashFadeOutTime, MenuPropertyAuthorCredentials.Owner);
						}
					}
				}
			}
			this.RefreshProperties();
		}

		/// <summary>
		/// Sends one update per selected playback, each with the same property name and value.
		/// SelectedPlaybacks must be non-null here.
		/// </summary>
		void SetPlaybackProperty(string property, object value) {
			foreach (PlaybackHandle item in this.SelectedPlaybacks) {
				this.Playbacks.UpdatePlaybackProperty(item, new TitanProperty<PlaybackProperties>(property, value));
			}
		}

		#region PlaybackSpeed M

		public float PlaybackSpeed {
			get {
				return this.playbackSpeed.Value;
			}

			set {
				this.playbackSpeed.Value = value;
			}
		}

		/// <summary>
		/// Runs only for ActionParameterChangedEventArgs authored by someone other than Owner. The
		/// speed is sent under the name "BPM".
		/// </summary>
		[MenuPropertyChanged("PlaybackSpeed", "Set Playback Speed")]
		void PlaybackSpeed_ValueChanged( object sender, EventArgs args ) {
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
			if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
				this.SetPlaybackProperty("BPM", this.PlaybackSpeed);
		}

		#endregion

		#region ChaseXFade property

		public float ChaseXFade {
			get {
				return this.chaseXFade.Value;
			}

			set {
				this.chaseXFade.Value = value;
			}
		}

		/// <summary>
		/// Exposes the MenuProperty object itself rather than its value.
		/// </summary>
		public MenuProperty ChaseXFadeProperty {
			get {
				return this.chaseXFade;
			}
		}

		[MenuPropertyChanged("ChaseXFade", "Set Chase X-Fade")]
		void ChaseXFade_ValueChanged( object sender, EventArgs args ) {
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
			if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
				this.SetPlaybackProperty("Xfade", this.ChaseXFade);
		}
		#endregion

		#region ChaseBeatCountProperty M

		public AcwBeatCount ChaseBeatCount {
			get {
				return this.chaseBeatCountProperty.Value;
			}

			set {
				this.chaseBeatCountProperty.Value = value;
			}
		}

		[MenuPropertyChanged("ChaseBeatCount", "Set Chase Beat Count")]
		void ChaseBeatCount_ValueChanged( object sender, EventArgs args ) {
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
			if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
				this.SetPlaybackProperty("BeatsPerCycle", this.ChaseBeatCount);
		}

		#endregion

		#region ChaseSpeedMultiplier M

		/// <summary>
		/// Chase only property.  Acts on Speed of playback.
		/// </summary>
		public double ChaseSpeedMultiplier {
			get {
				return this.chaseSpeedMultiplierProperty.Value;
			}

			set {
				this.chaseSpeedMultiplierProperty.Value = value;
			}
		}

		[MenuPropertyChanged("ChaseSpeedMultiplier", "Set Chase Speed")]
		void ChaseSpeedMultiplierr_ValueChanged( object sender, ActionParameterChangedEventArgs changedArgs ) {
			if (changedArgs.Author != MenuPropertyAuthorCredentials.Owner) {
				double v = (double)changedArgs.NewValue;
				this.SetPlaybackProperty("SpeedMultiplier", v < 0 ? v * 1 : v);
			}
		}
		#endregion

		#region PlaybackReleaseTime M

		public AcwTimeSpan PlaybackReleaseTime {
			get {
				return this.playbackReleaseTime.Value;
			}

			set {
				this.playbackReleaseTime.Value = value;
			}
		}

		public MenuProperty PlaybackReleaseTimeProperty {
			get {
				return this.playbackReleaseTime;
			}
		}

		[MenuPropertyChanged("PlaybackReleaseTime", "Set Playback Release Time")]
		protected void PlaybackReleaseTime_ValueChanged( object sender, EventArgs args ) {
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
			if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
				this.SetPlaybackProperty("ReleaseTime", (AcwTimeSpan)changedArgs.NewValue);
		}

		#endregion

		#region ChaseFixtureOverlap M

		public float ChaseFixtureOverlap {
			get {
				return this.chaseFixtureOverlap.Value;
			}

			set {
				this.chaseFixtureOverlap.Value = value;
			}
		}

		[MenuPropertyChanged("ChaseFixtureOverlap", "Set Playback Fixture Overlap")]
		void ChaseFixtureOverlap_ValueChanged( object sender, EventArgs args ) {
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
			if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
				this.SetPlaybackProperty("FixtureOverlap", this.ChaseFixtureOverlap);
		}
		#endregion

		#region ChaseGlobalLink property

		public AcwChaseGlobalLink ChaseGlobalLink {
			get {
				return this.chaseGlobalLink.Value;
			}

			set {
				this.chaseGlobalLink.Value = value;
			}
		}

		public MenuProperty ChaseGlobalLinkProperty {
			get {
				return this.chaseGlobalLink;
			}
		}

		[MenuPropertyChanged("ChaseGlobalLink", "Set Playback Global Link")]
		void ChaseGlobalLink_ValueChanged( object sender, EventArgs args ) {
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
			if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner) {
				AcwTransactionToken tok = this.Session.CreateScriptToken();
				foreach (PlaybackHandle playback in this.SelectedPlaybacks ) {
					PlaybackStateInfo playbackInfo = playback.Info;
					foreach (PlaybackCueHandle cue in playbackInfo.PlaybackInfo.Cues.Select( item => this.Playbacks.CueController.GetHandle( playback.PlaybackId, item ) ) ) {
						PlaybackCueStateInfo info = cue.Info;
						if (info != null && info.Cue.Link == AcwLinkType.None)
							this.Playbacks.UpdatePlaybackCueProperty(tok, cue, new TitanProperty<PlaybackCueProperties>("Trigger", AcwLinkType.NextCue));

						if (info != null && info.Cue.Link != AcwLinkType.NextCue)
							this.Playbacks.UpdatePlaybackCueProperty(tok, cue, new TitanProperty<PlaybackCueProperties>("StartCueOffset", default( Single )));
					}
				}
				this.SetPlaybackProperty("GlobalLink", this.ChaseGlobalLink);
			}
		}

		/// <summary>
		/// Write-only. It marks the chase global link property as showing mixed values.
		/// </summary>
		public bool ChaseGlobalLinkMixedValues {
			set {
				this.chaseGlobalLink.MixedValues = value;
			}
		}

		#endregion

		#region Flash in/out times

		#region flashInTime M

		public AcwTimeSpan FlashInTime {
			get {
				return this.flashInTime.Value;
			}

			set {
				this.flashInTime.Value = value;
			}
		}

		/// <summary>
		/// Forwards the user's new value to every selected playback as "FlashInTime", casting
		/// NewValue to AcwTimeSpan.
		/// </summary>
		[MenuPropertyChanged("FlashInTime", "Set Flash Fade In Time")]
		protected void FlashInTime_ValueChanged( object sender, EventArgs args ) {
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;
			if (changedArgs != null && changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
				this.SetPlaybackProperty("FlashInTime", (AcwTimeSpan)changedArgs.NewValue);
		}

		#endregion

		#region flashOutTime M

		/// <summary>
		/// Wraps flashOutTime. FillPlaybackProperties loads it for memories, chases and cue lists.
		/// </summary>
		public AcwTimeSpan FlashOutTime {
			get {
				return this.flashOutTime.Value;
			}

			set {
				this.flashOutTime.Value = value;
			}
		}
		#endregion

		#endregion
		#endregion
		#endregion
	}
}
