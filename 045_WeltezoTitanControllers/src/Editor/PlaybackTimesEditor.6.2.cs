/*
 * Edits a cue's timing, legend, notes, curve, preload and move-in-dark settings through menu
 * properties, and fills fixture info records with per-fixture times for display. Each
 * menu-property changed callback ignores changes authored by MenuPropertyAuthorCredentials.Owner.
 * Only edits from other authors get a transaction token and are written to the cue through
 * SetCueProperty or the Playbacks controller. Values the editor pushes itself, such as those from
 * FillProgrammerCueProperties and FillProgrammerProperties, carry the Owner credential, so they
 * are never written back. BeginProgrammerTimesEdit picks the current programmer playback and cue
 * and subscribes to their update events, and FinishProgrammerTimesEdit drops both handles, which
 * removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Personality.Desk;
using Weltezo.Screens.Dialogs;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Interface;
using Weltezo.Titan.Controllers.Programmer;
using Weltezo.Titan.Controllers.StateControllers;
using Weltezo.Titan.Controllers.TitanSession;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Titan.Controllers.Editor
{
	public partial class PlaybackTimesEditor : CueEditorItem, IPlaybackSelectionClient
	{
		#region Cue Legend

		/// <summary>
		/// Creates a token named "Legend" and writes the new string as the cue's Legend property; a
		/// changed event with any other args type is ignored because the as-cast yields null.
		/// </summary>
		[MenuPropertyChanged("CueLegend", "Set Cue Legend")]
		protected void CueLegend_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			if (action != null && action.Author != MenuPropertyAuthorCredentials.Owner)
			{
				AcwTransactionToken token = CreateToken("Legend");
				SetCueProperty(token, "Legend", (string)action.NewValue);
			}
		}

		#endregion

		#region Cue Preload

		public bool? CuePreload
		{
			// Like the other cue properties here, this getter and setter pass straight through to
			// the backing menu property field, so the menu and this property always share one
			// value.
			get { return cuePreload.Value; }
			set { cuePreload.Value = value; }
		}

		[MenuPropertyChanged("CuePreload", null)]
		protected void CuePreload_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			if (action != null && action.Author != MenuPropertyAuthorCredentials.Owner)
			{
				// Unlike the legend and time handlers, preload takes its token from
				// Session.CreateScriptToken rather than CreateToken with a name.
				SetCueProperty(Session.CreateScriptToken(), "PreloadNextCue", (bool)action.NewValue);
			}
		}


		#endregion

		#region Cue MoveInDark mode

		public AcwMoveInDarkMode CueMoveInDark
		{
			get { return cueMoveInDark.Value; }
			set { cueMoveInDark.Value = value; }
		}

		[MenuPropertyChanged("CueMoveInDark", "Set Move In Dark {0}")]
		protected void CueMoveInDark_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			if (action != null && action.Author != MenuPropertyAuthorCredentials.Owner)
			{
				// The attribute's description has a {0} placeholder, and the new mode is handed to
				// the action script's context description before the cue is changed.
				ActionScript.AnnotateContextDescription(action.NewValue);
				SetCueProperty(Session.CreateScriptToken(), "MoveInDark", (AcwMoveInDarkMode)action.NewValue);
			}
		}

		#endregion

		#region Cue MoveInDarkTrigger

		public float CueMoveInDarkTrigger
		{
			get { return cueMoveInDarkTrigger.Value; }
			set { cueMoveInDarkTrigger.Value = value; }
		}

		[MenuPropertyChanged("CueMoveInDarkTrigger", "Set Move In Dark")]
		protected void CueMoveInDarkTrigger_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			if (action != null && action.Author != MenuPropertyAuthorCredentials.Owner)
			{
				// The trigger is written as a plain float with no source handling, unlike the
				// move-in-dark delay and fade below.
				AcwTransactionToken token = CreateToken("MoveInDarkTrigger");
				SetCueProperty(token, "MoveInDarkTrigger", (float)action.NewValue);
			}
		}

		#endregion

		#region Cue MoveInDarkInhibit


		public bool? CueMoveInDarkInhibit
		{
			get { return cueMoveInDarkInhibit.Value; }
			set { cueMoveInDarkInhibit.Value = value; }
		}

		[MenuPropertyChanged("CueMoveInDarkInhibit", "Set Move In Dark")]
		private void CueMoveInDarkInhibit_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			if (action != null && action.Author != MenuPropertyAuthorCredentials.Owner)
			{
				// Inhibit follows the same pattern as preload: a script token and a bool cast of
				// the new value.
				SetCueProperty(Session.CreateScriptToken(), "MoveInDarkInhibit", (bool)action.NewValue);
			}
		}

		#endregion

		#region Cue MoveInDarkDelay

		public AcwTimeSpan CueMoveInDarkDelay
		{
			get { return cueMoveInDarkDelay.Value; }
			set { cueMoveInDarkDelay.Value = value; }
		}

		[MenuPropertyChanged("CueMoveInDarkDelay", "Set Move In Dark Delay")]
		protected void CueMoveInDarkDelay_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			if (action != null && action.Author != MenuPropertyAuthorCredentials.Owner)
			{
				AcwTransactionToken token = CreateToken("MoveInDarkDelay");
				// Three cases, told apart by comparing with the AcwTimeSpan sentinels. Global sets
				// only the source, to Global, passing true. Visualiser sets only the source, to
				// Desk, passing false. Any other value sets the source to Desk and then writes its
				// TimeValue on the same token. For example, choosing Global leaves any stored
				// delay in place, while choosing a fixed time writes the source and then that
				// time.
				if ((AcwTimeSpan)action.NewValue == AcwTimeSpan.Global)
				{
					// Change from fixed to use global
					SetCueProperty(token, "MoveInDarkDelaySource", AcwControlSource.Global, true);
				}
				else if ((AcwTimeSpan)action.NewValue == AcwTimeSpan.Visualiser)
				{
					// Change from fixed or global to visualiser
					SetCueProperty(token, "MoveInDarkDelaySource", AcwControlSource.Desk, false);
				}
				else
				{
					// Change from global to fixed
					SetCueProperty(token, "MoveInDarkDelaySource", AcwControlSource.Desk, false);
					// The source is switched before the time is written, so both changes travel
					// under the one "MoveInDarkDelay" token.
					SetCueProperty(token, "MoveInDarkDelay", ((AcwTimeSpan)action.NewValue).TimeValue);
				}
			}
		}

		#endregion

		#region Cue MoveInDarkFade

		public AcwTimeSpan CueMoveInDarkFade
		{
			get { return cueMoveInDarkFade.Value; }
			set { cueMoveInDarkFade.Value = value; }
		}

		[MenuPropertyChanged("CueMoveInDarkFade", "Set Move In Dark Fade")]
		protected void CueMoveInDarkFade_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			if (action != null && action.Author != MenuPropertyAuthorCredentials.Owner)
			{
				AcwTransactionToken token = CreateToken("MoveInDarkFade");
				// The same three-way choice as the move-in-dark delay, applied to
				// MoveInDarkFadeSource and MoveInDarkFade.
				if ((AcwTimeSpan)action.NewValue == AcwTimeSpan.Global)
				{
					// Change from fixed to use global
					SetCueProperty(token, "MoveInDarkFadeSource", AcwControlSource.Global, true);
				}
				else if ((AcwTimeSpan)action.NewValue == AcwTimeSpan.Visualiser)
				{
					// Change from fixed or global to visualiser
					SetCueProperty(token, "MoveInDarkFadeSource", AcwControlSource.Desk, false);
				}
				else
				{
					// Change from global to fixed
					SetCueProperty(token, "MoveInDarkFadeSource", AcwControlSource.Desk, false);
					SetCueProperty(token, "MoveInDarkFade", ((AcwTimeSpan)action.NewValue).TimeValue);
				}
			}
		}

		#endregion

		#region Times In Programmer

		/// <summary>
		/// FillProgrammerCueProperties sets the first five of these flags from
		/// ProgrammerCueTimeSourceProperties; the two move-in-dark flags are not set by any code in
		/// this class part.
		/// </summary>
		public bool FadeInProgrammer
		{
			get { return fadeInProgrammer.Value; }
			set { fadeInProgrammer.Value = value; }
		}

		public bool DelayInProgrammer
		{
			get { return delayInProgrammer.Value; }
			set { delayInProgrammer.Value = value; }
		}

		public bool FadeOutInProgrammer
		{
			get { return fadeOutInProgrammer.Value; }
			set { fadeOutInProgrammer.Value = value; }
		}

		public bool DelayOutInProgrammer
		{
			get { return delayOutInProgrammer.Value; }
			set { delayOutInProgrammer.Value = value; }
		}

		public bool FixtureOverlapInProgrammer
		{
			get { return fixtureOverlapInProgrammer.Value; }
			set { fixtureOverlapInProgrammer.Value = value; }
		}

		public bool MoveInDarkFadeInProgrammer
		{
			get { return moveInDarkFadeInProgrammer.Value; }
			set { moveInDarkFadeInProgrammer.Value = value; }
		}

		public bool MoveInDarkDelayInProgrammer
		{
			get { return moveInDarkDelayInProgrammer.Value; }
			set { moveInDarkDelayInProgrammer.Value = value; }
		}

		#endregion

		#region Cue Autoload
		#region Cue Autoload Delay

		/// <summary>
		/// The autoload delay, fade and fade out handlers pass the whole AcwTimeSpan to
		/// SetCueProperty and set no separate source property, unlike the move-in-dark times.
		/// </summary>
		public AcwTimeSpan CueAutoloadDelay
		{
			get { return cueAutoloadDelay.Value; }
			set { cueAutoloadDelay.Value = value; }
		}

		[MenuPropertyChanged("CueAutoloadDelay", "Set Autoload Delay")]
		protected void CueAutoloadDelay_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			if (action != null && action.Author != MenuPropertyAuthorCredentials.Owner)
			{
				AcwTransactionToken token = CreateToken("AutoloadDelay");
				SetCueProperty(token, "AutoloadDelay", (AcwTimeSpan)action.NewValue);
			}
		}
		#endregion

		#region Cue Autoload Fade

		public AcwTimeSpan CueAutoloadFade
		{
			get { return cueAutoloadFade.Value; }
			set { cueAutoloadFade.Value = value; }
		}

		[MenuPropertyChanged("CueAutoloadFade", "Set Autoload Fade Time")]
		protected void CueAutoloadFade_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			if (action != null && action.Author != MenuPropertyAuthorCredentials.Owner)
			{
				AcwTransactionToken token = CreateToken("AutoloadFade");
				SetCueProperty(token, "AutoloadFade", (AcwTimeSpan)action.NewValue);
			}
		}
		#endregion

		#region Cue Autoload Fade Out

		public AcwTimeSpan CueAutoloadFadeOut
		{
			get { return cueAutoloadFadeOut.Value; }
			set { cueAutoloadFadeOut.Value = value; }
		}

		[MenuPropertyChanged("CueAutoloadFadeOut", "Set Autoload Fade Out Time")]
		protected void CueAutoloadFadeOut_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			if (action != null && action.Author != MenuPropertyAuthorCredentials.Owner)
			{
				AcwTransactionToken token = CreateToken("AutoloadFadeOut");
				SetCueProperty(token, "AutoloadFadeOut", (AcwTimeSpan)action.NewValue);
			}
		}
		#endregion
		#endregion

		#region Cue Curve
		public int CueCurve
		{
			get { return cueCurve.Value; }
			set { cueCurve.Value = value; }
		}
		public string CueCurveName
		{
			get { return curveName.Value; }
			set { curveName.Value = value; }
		}

		[MenuPropertyChanged("CueCurve", "Set Cue Curve")]
		void CueCurve_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			// A curve id of -1 is ignored entirely, name included. Any other id refreshes
			// CueCurveName for every author, so the name follows even Owner pushes, but only a
			// non-Owner change writes Curve. For example, id 3 from the menu sets the name from
			// GetCurveInfo(3) and then writes Curve = 3.
			if (action != null && ((int)action.NewValue) != -1)
			{
				CueCurveName = Playbacks.GetCurveInfo((int)action.NewValue).Name;
				if (action.Author != MenuPropertyAuthorCredentials.Owner)
				{
					SetCueProperty(Session.CreateScriptToken(), "Curve", (int)action.NewValue);
				}
			}
		}
		#region Cue Curve Menu Hints

		[MenuAction("SetCueCurve", typeof(StringHandler))]
		public void SetCueCurve(string curveId)
		{
			// int.Parse throws on an empty or non-numeric id, so the menu action must pass a
			// decimal curve number.
			CueCurve = int.Parse(curveId);
		}
		#endregion
		#endregion

		#region Cue Notes
		public string CueNotes
		{
			get { return cueNotes.Value; }
			set { cueNotes.Value = value; }
		}

		[MenuPropertyChanged("CueNotes", "Set Cue Notes")]
		void CueNotes_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			if (action != null && action.Author != MenuPropertyAuthorCredentials.Owner)
			{
				AcwTransactionToken token = CreateToken("Notes");
				SetCueProperty(token, "Notes", (string)action.NewValue);
			}
		}
		#endregion

		#region Cue Speed Multiplier
		
		public double CueSpeedMultiplier
		{
			get { return cueSpeedMultiplierProperty.Value; }
			set { cueSpeedMultiplierProperty.Value = value; }
		}

		[MenuPropertyChanged("CueSpeedMultiplier", "Set Effect Speed")]
		void CueSpeedMultiplier_ValueChanged(object sender, ActionParameterChangedEventArgs changedArgs)
		{
			// This handler takes ActionParameterChangedEventArgs directly, so unlike the others it
			// has no as-cast or null check before reading Author.
			if (changedArgs.Author != MenuPropertyAuthorCredentials.Owner)
			{
				AcwTransactionToken token = CreateToken("SpeedMultiplier");
				double effSpeed = (double)changedArgs.NewValue;
				SetCueProperty(token, "SpeedMultiplier", effSpeed < 0 ? effSpeed*1 : effSpeed);
			}
		}
		#endregion

		#region Cue Time Summary

		private InvokeQueue TimeEditorAsyncWorkQueue
		{
			get { return infoTimeThread; }
			set { infoTimeThread = value; }
		}

		[MenuAction("SetInfoSummaryTimes", typeof(VoidHandler))]
		public void SetInfoSummaryTimes()
		{
			// The work goes through the InvokeQueue with key 1 instead of running inline;
			// ClearInfoTimes flushes and clears this same queue.
			TimeEditorAsyncWorkQueue.UniqueInvoke(1, new VoidHandler(SetInfoSummaryTimesWork));
		}

		private void SetInfoSummaryTimesWork()
		{
			if (ContextCueHandle != null)
			{
				PlaybackCueStateInfo info = ContextCueHandle.Info;
				if (info != null)
				{
					// Gets time-group masks only for fixtures recorded in the cue. Each returned
					// fixture that has info gets its mask. Every other fixture handle with info
					// whose id is not in the cue is then set to null. For example, with cue
					// fixtures 1 and 2 and masks returned for 1 only, fixture 1 is updated, 2
					// keeps its previous mask, and a desk fixture 5 outside the cue is cleared.
					Dictionary<int, AcwRecordMask> groupIds = CueLibrary.GetCueTimeGroupsForFixtures(info.Cue.Id, info.Cue.FixturesInThisCue.Select((loc) => loc.Id).ToList());
					foreach (var fixture in groupIds)
					{
						FixtureStateInfo fixtureInfo = null;
						if (Fixtures.TryGetFixtureInfo(fixture.Key, out fixtureInfo))
						{
							fixtureInfo.TimeGroups = fixture.Value;
						}
					}
					// Handles without Info are filtered out before reading FixtureId, so the
					// Except compares only fixtures that have state info.
					foreach (int fixtureId in Fixtures.GetAllFixtureHandles().Where((handle) => handle.Info != null).Select((handle) => handle.Info.FixtureId).Except(info.Cue.FixturesInThisCue.Select((loc) => loc.Id).ToList()))
					{
						FixtureStateInfo fixtureInfo = null;
						if (Fixtures.TryGetFixtureInfo(fixtureId, out fixtureInfo))
						{
							fixtureInfo.TimeGroups = null;
						}
					}
				}
			}
		}
		#endregion

		#region Cue Group Times

		/// <summary>
		/// Returns null when no handle exists for the id or the handle has no Info; both
		/// attribute-time loops below rely on that to skip fixtures.
		/// </summary>
		private FixtureStateInfo GetFixtureInfo(int fixtureId)
		{
			FixtureHandle handle = Fixtures.GetFixtureHandle(fixtureId);
			FixtureStateInfo fixtureInfo = null;
			if (handle != null)
			{
				fixtureInfo = handle.Info;
			}
			return fixtureInfo;
		}

		[MenuAction("SetInfoAttributeTimes", typeof(VoidHandler))]
		public void SetInfoAttributeTimes()
		{
			if (ContextCueHandle != null)
			{
				int id = ContextCueHandle.CueId;
				// In group mode a group of 0 returns at once, so neither attribute times nor the
				// summary are refreshed. In control mode a null ContextControlInfo skips the
				// attribute times, but the summary is still queued.
				if (EditingGroups)
				{
					if (EditTimesAttributeGroup == 0)
					{
						return;
					}
					// Each AttributeTimes entry replaces the fixture's Times as a whole, and
					// fixtures absent from the list keep whatever Times they had.
					List<AttributeTimes> times = CueLibrary.GetCueAttributeGroupTimesAllFixtures(id, EditTimesAttributeGroup);
					if (times != null)
					{
						foreach (AttributeTimes time in times)
						{
							FixtureStateInfo fixtureInfo = GetFixtureInfo(time.FixtureId);
							// GetFixtureInfo returns null when the fixture has no handle or no
							// info, so a fixture id in the returned times that has no handle here
							// is skipped.
							if (fixtureInfo != null)
							{
								fixtureInfo.Times = time;
							}
						}
					}
				}
				else if (ContextControlInfo != null)
				{
					List<AttributeTimes> times = CueLibrary.GetCueAttributeTimesAllFixtures(id, ContextControlInfo.ControlInfo.Id);
					if (times != null)
					{
						foreach (AttributeTimes time in times)
						{
							FixtureStateInfo fixtureInfo = GetFixtureInfo(time.FixtureId);
							if (fixtureInfo != null)
							{
								fixtureInfo.Times = time;
							}
						}
					}
				}
				// The summary runs last and through the work queue, so TimeGroups may update after
				// this method has returned.
				SetInfoSummaryTimes();
			}
		}

		[MenuAction("ClearInfoTimes", typeof(VoidHandler))]
		public void ClearInfoTimes()
		{
			// clear pending asynchronous work and flush anything already being done.
			TimeEditorAsyncWorkQueue.Flush(100);
			// Fixture info is cleared only after the queue has been flushed and emptied, so a
			// queued summary job cannot run afterwards and refill TimeGroups.
			TimeEditorAsyncWorkQueue.Clear();
			
			// then continue and just clear everything
			foreach (FixtureHandle handle in Fixtures.GetAllFixtureHandles())
			{
				FixtureStateInfo fixtureInfo = handle.Info;
				if (fixtureInfo != null)
				{
					fixtureInfo.Times = null;
					fixtureInfo.TimeGroups = null;
				}
			}
		}
		#endregion

		/// <summary>
		/// Virtual so a subclass can supply another ICueLibrary; by default it reads
		/// Playbacks.TitanCueLibrary each time.
		/// </summary>
		public virtual ICueLibrary CueLibrary
		{
			get { return Playbacks.TitanCueLibrary; }
		}

		#region Programmer Times

		public bool ProgrammerTimesEditMode
		{
			get { return programmerTimesEditModeProperty.Value; }
			set { programmerTimesEditModeProperty.Value = value; }
		}

		/// <summary>
		/// Assigning the same handle does nothing. A new handle moves the
		/// PlaybackInformationUpdated subscription from the old Info to the new one and fills the
		/// programmer properties at once. A handle with null Info is stored but not subscribed or
		/// filled.
		/// </summary>
		protected PlaybackHandle SelectedProgrammer
		{
			get { return selectedProgrammer; }
			set
			{
				if (selectedProgrammer != value)
				{
					if ((selectedProgrammer != null) && (selectedProgrammer.Info != null))
					{
						selectedProgrammer.Info.PlaybackInformationUpdated -= selectedProgrammerInfo_Updated;
					}
					selectedProgrammer = value;
					if ((selectedProgrammer != null) && (selectedProgrammer.Info != null))
					{
						selectedProgrammer.Info.PlaybackInformationUpdated += selectedProgrammerInfo_Updated;
						FillProgrammerProperties(selectedProgrammer.Info);
					}
				}
			}
		}

		/// <summary>
		/// Refills from the current handle rather than from sender, so only the selected
		/// programmer's values reach the menu.
		/// </summary>
		void selectedProgrammerInfo_Updated(object sender, EventArgs e)
		{
			if ((selectedProgrammer != null) && (selectedProgrammer.Info != null))
			{
				FillProgrammerProperties(selectedProgrammer.Info);
			}
		}

		/// <summary>
		/// Same swap pattern as SelectedProgrammer, but it listens to SelfUpdated and fills from
		/// Info.Cue.
		/// </summary>
		protected PlaybackCueHandle SelectedProgrammerCue
		{
			get { return selectedProgrammerCue; }
			set
			{
				if (selectedProgrammerCue != value)
				{
					if ((selectedProgrammerCue != null) && (selectedProgrammerCue.Info != null))
					{
						selectedProgrammerCue.Info.SelfUpdated -= selectedProgrammerCueInfo_SelfUpdated;
					}
					selectedProgrammerCue = value;
					if ((selectedProgrammerCue != null) && (selectedProgrammerCue.Info != null))
					{
						selectedProgrammerCue.Info.SelfUpdated += selectedProgrammerCueInfo_SelfUpdated;
						FillProgrammerCueProperties(selectedProgrammerCue.Info.Cue);
					}
				}
			}
		}

		void selectedProgrammerCueInfo_SelfUpdated(object sender, EventArgs e)
		{
			if ((selectedProgrammerCue != null) && (selectedProgrammerCue.Info != null))
			{
				FillProgrammerCueProperties(selectedProgrammerCue.Info.Cue);
			}
		}

		[MenuAction("BeginProgrammerTimesEdit")]
		public void BeginProgrammerTimesEdit()
		{
			// Both handles come from the same CurrentProgrammerIds, and they are assigned before
			// edit mode is switched on, so the properties are already filled when the mode turns
			// true.
			SelectedProgrammer = Playbacks.GetPlaybackHandle(Playbacks.Programmers.CurrentProgrammerIds.PlaybackId);
			SelectedProgrammerCue = Playbacks.CueController.GetHandle(Playbacks.Programmers.CurrentProgrammerIds.PlaybackId, Playbacks.Programmers.CurrentProgrammerIds.CueId);
			ProgrammerTimesEditMode = true;
		}

		[MenuAction("FinishProgrammerTimesEdit")]
		public void FinishProgrammerTimesEdit()
		{
			// Setting the handles to null unsubscribes both update events; the menu properties
			// keep their last filled values.
			SelectedProgrammer = null;
			SelectedProgrammerCue = null;
			ProgrammerTimesEditMode = false;
		}

		protected void FillProgrammerCueProperties(PlaybackCueInformation timeInfo)
		{
			if (timeInfo != null)
			{
				// Each time shows the Visualiser sentinel when its source has the Desk flag,
				// otherwise the stored value. Owner authorship keeps
				// ProgrammerCueDelayInTime_ValueChanged from writing these back. For example, a
				// fade whose source includes Desk appears as Visualiser whatever its stored value.
				programmerCueDelayInTime.SetValue((timeInfo.Delay.Source.HasFlag(AcwControlSource.Desk)) ? AcwTimeSpan.Visualiser : timeInfo.Delay.Value, MenuPropertyAuthorCredentials.Owner);
				programmerCueFadeInTime.SetValue((timeInfo.Fade.Source.HasFlag(AcwControlSource.Desk)) ? AcwTimeSpan.Visualiser : timeInfo.Fade.Value, MenuPropertyAuthorCredentials.Owner);
				programmerCueDelayOutTime.SetValue((timeInfo.DelayOut.Source.HasFlag(AcwControlSource.Desk)) ? AcwTimeSpan.Visualiser : timeInfo.DelayOut.Value, MenuPropertyAuthorCredentials.Owner);
				programmerCueFadeOutTime.SetValue((timeInfo.FadeOut.Source.HasFlag(AcwControlSource.Desk)) ? AcwTimeSpan.Visualiser : timeInfo.FadeOut.Value, MenuPropertyAuthorCredentials.Owner);
				// Fixture overlap uses AcwPlaybackCue.OVERLAP_VIA_VISUALISER as its sentinel
				// instead of an AcwTimeSpan.
				programmerCueFixtureOverlap.SetValue((timeInfo.FixtureOverlap.Source.HasFlag(AcwControlSource.Desk)) ? AcwPlaybackCue.OVERLAP_VIA_VISUALISER : timeInfo.FixtureOverlap.Value, MenuPropertyAuthorCredentials.Owner);
				ProgrammerCueTimeSourceProperties sources = new ProgrammerCueTimeSourceProperties(timeInfo);
				FadeInProgrammer = sources.IsFadeTimeInProgrammer;
				DelayInProgrammer = sources.IsDelayTimeInProgrammer;
				FadeOutInProgrammer = sources.IsFadeOutTimeInProgrammer;
				DelayOutInProgrammer = sources.IsDelayOutTimeInProgrammer;
				FixtureOverlapInProgrammer = sources.IsFixtureOverlapInProgrammer;
			}
		}

		protected void FillProgrammerProperties(PlaybackStateInfo info)
		{
			// A playback without PlaybackInfo shows the Global sentinel as its release time; info
			// itself must not be null, which both callers check.
			if (info.PlaybackInfo != null)
			{
				programmerReleaseTime.SetValue(info.PlaybackInfo.ReleaseTime, MenuPropertyAuthorCredentials.Owner);
			}
			else
			{
				programmerReleaseTime.SetValue(AcwTimeSpan.Global, MenuPropertyAuthorCredentials.Owner);
			}
			 
		}

		#region Programmer Cue Delay In Time

		public AcwTimeSpan ProgrammerCueDelayInTime
		{
			get { return programmerCueDelayInTime.Value; }
			set { programmerCueDelayInTime.Value = value; }
		}

		[MenuPropertyChanged("ProgrammerCueDelayInTime", "Set Programmer Delay In Time")]
		protected void ProgrammerCueDelayInTime_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs action = args as ActionParameterChangedEventArgs;
			// Also ignores a null new value, then edits the selected programmer cue through a
			// property-edit token keyed by its TitanId and "Delay".
			if (action != null && (action.Author != MenuPropertyAuthorCredentials.Owner) && (action.NewValue != null))
			{
				AcwTransactionToken token = Session.CreatePropertyEditToken(SelectedProgrammerCue.TitanId, "Delay");
				// Same three-way choice as the cue-level times, but sources go through
				// Playbacks.UpdateCueControlSource, and a fixed value is stored as the whole
				// AcwTimeSpan in a TitanProperty rather than as TimeValue.
				if ((AcwTimeSpan)action.NewValue == AcwTimeSpan.Global)
				{
					// Change from fixed to use global
					Playbacks.UpdateCueControlSource(token, "DelaySource", AcwControlSource.Global, SelectedProgrammerCue, true);
				}
				else if ((AcwTimeSpan)action.NewValue == AcwTimeSpan.Visualiser)
				{
					// Change from fixed or global to visualiser
					Playbacks.UpdateCueControlSource(token, "DelaySource", AcwControlSource.Desk, SelectedProgrammerCue, false);
				}
				else
				{
					// Change from global to fixed
					Playbacks.UpdateCueControlSource(token, "DelaySource", AcwControlSource.Desk, SelectedProgrammerCue, false);
					Playbacks.UpdatePlaybackCueProperty(token, SelectedProgrammerCue, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.Delay, ((AcwTimeSpan)action.NewValue)));
				}
				
			}
		}
		#endregion

		#region Programmer Cue Fade In Time
		/// <summary>
		/// The fade-in value is loaded by FillProgrammerCueProperties with Owner authorship, like
		/// the delay in.
		/// </summary>
		public AcwTimeSpan ProgrammerCueFadeInTime
		{
			get { return programmerCueFadeInTime.Value; }
			set { programmerCueFadeInTime.Value = value; }
		}
		#endregion
		#endregion
	}
}
