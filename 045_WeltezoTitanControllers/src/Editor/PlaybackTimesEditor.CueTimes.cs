/*
 * Synchronises the cue-timing menu properties of this editor with the selected playback cues, in
 * both directions. The Fill methods copy a cue's state (or defaults plus cross-cue comparisons for
 * a multi-cue selection) into the action-parameter fields, always writing with Owner credentials.
 * The change handlers act only on edits by any other author, which keeps the fill from echoing
 * back to the server. Each handler creates a transaction token and sends the edit to every cue in
 * CueSelection through the SetCueProperty overloads. Time values double as mode markers:
 * AcwTimeUsage.Programmer adds a programmer control source, WardrobeValue only removes it, and any
 * other value is written as the time.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Personality;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Programmer;
using Weltezo.Acw;
using Property = Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers.Editor
{
	public partial class PlaybackTimesEditor : CueEditorItem, IPlaybackSelectionClient
	{
		/// <summary>
		/// Handle the flash out time change, this changes the mode of the cuelist to cross-fade if its not already
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		[MenuPropertyChanged("FlashOutTime", "Set Flash Fade Out Time")]
		protected void FlashOutTime_ValueChanged(object sender, EventArgs args)
		{
			// The as-cast yields null for any other event-args type, so such events are ignored.
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;

			// Values written by this editor itself, such as by FillCueProperties, carry Owner
			// credentials and are skipped here, so only outside edits reach the playback.
			if (changedArgs != null && changedArgs.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				var time = (AcwTimeSpan) changedArgs.NewValue;
				SetPlaybackProperty("FlashOutTime", time);
				// The cue-mode switch applies only to memory playbacks and only when the new time
				// has a value.
				if(SelectedPlayback is MemoryHandle && time.HasValue)
				{
					MemoryStateInfo info = ((MemoryHandle) SelectedPlayback).Info;
					// Only a Normal cue is promoted, judged from the selected memory's current cue
					// info; any other mode is left as it is.
					if (info != null && info.CueInfo != null && info.CueInfo.Cue.Mode == AcwCueMode.Normal)
					{
						CueMode = AcwCueMode.CrossFade;
					}
				}

			}
		}

		/// <summary>
		/// Unwraps handle, then Info, then Cue, and delegates to the overload below; a null handle
		/// or null info leaves all properties unchanged.
		/// </summary>
		private void FillCueProperties(PlaybackCueHandle cueHandle)
		{
			if (cueHandle != null)
			{
				PlaybackCueStateInfo playbackCueStateInfo = cueHandle.Info;

				if (playbackCueStateInfo != null)
				{
					FillCueProperties(playbackCueStateInfo.Cue);
				}
			}
		}

		/// <summary>
		/// Loads one cue's settings into the menu properties. Each time property shows the
		/// Programmer marker instead of its stored value when its source has the SourceProgrammer
		/// flag. All writes use Owner credentials so the change handlers ignore them. A null info
		/// does nothing.
		/// </summary>
		protected void FillCueProperties(PlaybackCueInformation timeInfo)
		{
			if (timeInfo != null)
			{
				cueDelayInTime.SetValue(timeInfo.Delay.Source.HasFlag(AcwControlSource.SourceProgrammer) ? (AcwTimeSpan)AcwTimeUsage.Programmer : timeInfo.Delay.Value, Property.MenuPropertyAuthorCredentials.Owner);
				cueFadeInTime.SetValue(timeInfo.Fade.Source.HasFlag(AcwControlSource.SourceProgrammer) ? (AcwTimeSpan)AcwTimeUsage.Programmer : timeInfo.Fade.Value, Property.MenuPropertyAuthorCredentials.Owner);
				cueDelayOutTime.SetValue(timeInfo.DelayOut.Source.HasFlag(AcwControlSource.SourceProgrammer) ? (AcwTimeSpan)AcwTimeUsage.Programmer : timeInfo.DelayOut.Value, Property.MenuPropertyAuthorCredentials.Owner);
				cueFadeOutTime.SetValue(timeInfo.FadeOut.Source.HasFlag(AcwControlSource.SourceProgrammer) ? (AcwTimeSpan)AcwTimeUsage.Programmer : timeInfo.FadeOut.Value, Property.MenuPropertyAuthorCredentials.Owner);
				// Fixture overlap is a float property, so the Programmer marker is cast to float
				// rather than to AcwTimeSpan.
				cueFixtureOverlap.SetValue((timeInfo.FixtureOverlap.Source.HasFlag(AcwControlSource.SourceProgrammer) ? (float)AcwTimeUsage.Programmer : timeInfo.FixtureOverlap.Value), Property.MenuPropertyAuthorCredentials.Owner);
				// The offset value and its unit are kept in two properties; the link-offset
				// handlers read both to pick the cue property to write.
				cueLinkOffset.SetValue(new ObservableLinkValue(timeInfo.LinkOffset), Property.MenuPropertyAuthorCredentials.Owner);
				cueLinkOffsetType.SetValue(timeInfo.LinkOffset.ValueType, Property.MenuPropertyAuthorCredentials.Owner);
				cueMoveInDarkDelay.SetValue(timeInfo.MoveInDarkDelay.Source.HasFlag(AcwControlSource.SourceProgrammer) ? (AcwTimeSpan)AcwTimeUsage.Programmer : timeInfo.MoveInDarkDelay.Value, Property.MenuPropertyAuthorCredentials.Owner);
				cueMoveInDarkFade.SetValue(timeInfo.MoveInDarkFade.Source.HasFlag(AcwControlSource.SourceProgrammer) ? (AcwTimeSpan)AcwTimeUsage.Programmer : timeInfo.MoveInDarkFade.Value, Property.MenuPropertyAuthorCredentials.Owner);

				cueAutoloadDelay.SetValue(timeInfo.AutoloadDelay.Source.HasFlag(AcwControlSource.SourceProgrammer) ? (AcwTimeSpan)AcwTimeUsage.Programmer : timeInfo.AutoloadDelay.Value, Property.MenuPropertyAuthorCredentials.Owner);
				cueAutoloadFade.SetValue(timeInfo.AutoloadFade.Source.HasFlag(AcwControlSource.SourceProgrammer) ? (AcwTimeSpan)AcwTimeUsage.Programmer : timeInfo.AutoloadFade.Value, Property.MenuPropertyAuthorCredentials.Owner);
				cueAutoloadFadeOut.SetValue(timeInfo.AutoloadFadeOut.Source.HasFlag(AcwControlSource.SourceProgrammer) ? (AcwTimeSpan)AcwTimeUsage.Programmer : timeInfo.AutoloadFadeOut.Value, Property.MenuPropertyAuthorCredentials.Owner);

				// The programmer-source flags are derived from the same info object by
				// ProgrammerCueTimeSourceProperties, so they match the markers set above.
				ProgrammerCueTimeSourceProperties timeSources = new ProgrammerCueTimeSourceProperties(timeInfo);

				FadeInProgrammer = timeSources.IsFadeTimeInProgrammer;
				DelayInProgrammer = timeSources.IsDelayTimeInProgrammer;
				FadeOutInProgrammer = timeSources.IsFadeOutTimeInProgrammer;
				DelayOutInProgrammer = timeSources.IsDelayOutTimeInProgrammer;
				FixtureOverlapInProgrammer = timeSources.IsFixtureOverlapInProgrammer;
				MoveInDarkFadeInProgrammer = timeSources.IsMoveInDarkFadeInProgrammer;
				MoveInDarkDelayInProgrammer = timeSources.IsMoveInDarkDelayInProgrammer;


				cueLink.SetValue(timeInfo.Link, Property.MenuPropertyAuthorCredentials.Owner);
				cueMode.SetValue(timeInfo.Mode, Property.MenuPropertyAuthorCredentials.Owner);
				cueSpeedMultiplierProperty.SetValue(timeInfo.SpeedMultiplier, Property.MenuPropertyAuthorCredentials.Owner);
				cueMoveInDark.SetValue(timeInfo.MoveInDark, Property.MenuPropertyAuthorCredentials.Owner);
				cueMoveInDarkTrigger.SetValue(timeInfo.MoveInDarkTrigger, Property.MenuPropertyAuthorCredentials.Owner);
				cueMoveInDarkInhibit.SetValue(timeInfo.MoveInDarkInhibit, Property.MenuPropertyAuthorCredentials.Owner);

				cueLegend.SetValue(timeInfo.Name, Property.MenuPropertyAuthorCredentials.Owner);
				cueCurve.SetValue(timeInfo.Curve, Property.MenuPropertyAuthorCredentials.Owner);
				cueNotes.SetValue(timeInfo.Notes, Property.MenuPropertyAuthorCredentials.Owner);
				cueTracking.SetValue(timeInfo.Tracking, Property.MenuPropertyAuthorCredentials.Owner);
				disabled.SetValue(timeInfo.Disabled, Property.MenuPropertyAuthorCredentials.Owner);

			}
		}

		/// <summary>
		/// Used when several cues are selected: all programmer flags are cleared and mode, legend,
		/// notes, curve and offset type get fixed defaults before the comparisons run.
		/// </summary>
		protected void FillCuePropertiesMultipleCues()
		{
			//Fill existing values into action parameters

			// set the fade times sources and programmer values to false
			FadeInProgrammer = false;
			DelayInProgrammer = false;
			FadeOutInProgrammer = false;
			DelayOutInProgrammer = false;
			FixtureOverlapInProgrammer = false;
			MoveInDarkFadeInProgrammer = false;
			MoveInDarkDelayInProgrammer = false;

			cueMode.SetValue(AcwCueMode.Normal, Property.MenuPropertyAuthorCredentials.Owner);
			cueLegend.SetValue("", Property.MenuPropertyAuthorCredentials.Owner);
			cueNotes.SetValue("", Property.MenuPropertyAuthorCredentials.Owner);
			cueCurve.SetValue(-1, Property.MenuPropertyAuthorCredentials.Owner);
			cueLinkOffsetType.SetValue(AcwLinkOffsetType.Seconds, Property.MenuPropertyAuthorCredentials.Owner);
			//Check which values in action parameters are different - new values in action parameters are set on detection of difference
			foreach (ActionParameterTestMultipleValues comparisor in actionParameterComparisors)
			{
				// A fresh list of the current selection is built for each comparisor; the
				// selection is read once per comparisor rather than once in total.
				comparisor.TestValuesAndSet(cueSelection.CueSelection.ToList());
			}
		}

		/// <summary>
		/// Sets the given property of the current cue
		/// </summary>
		/// <param name="token"></param>
		/// <param name="property"></param>
		/// <param name="value"></param>
		protected virtual void SetCueProperty(AcwTransactionToken token, string property, object value)
		{
			// Every selected cue is updated under the same token, so all edits from one change
			// share a transaction; an empty selection sends nothing but still sets StartNew. The
			// string cast relies on an explicit conversion from string defined on
			// PlaybackCueProperties.
			foreach (PlaybackCueHandle oneHandle in CueSelection.CueSelection)
			{
				Playbacks.UpdatePlaybackCueProperty(token, oneHandle, new TitanProperty<PlaybackCueProperties>((PlaybackCueProperties)property, value));
			}

			CueSelection.CueSelection.StartNew = true; // first update should start a new transaction in UI
		}

		/// <summary>
		/// Sets the given property of the current cue
		/// </summary>
		/// <param name="token"></param>
		/// <param name="property"></param>
		/// <param name="value"></param>
		/// <param name="bAdd">Adds when true else removes</param>
		protected virtual void SetCueProperty(AcwTransactionToken token, string property, AcwControlSource value, bool bAdd)
		{
			foreach (PlaybackCueHandle oneHandle in CueSelection.CueSelection)
			{
				Playbacks.UpdateCueControlSource(token, property, value, oneHandle, bAdd);
			}

			CueSelection.CueSelection.StartNew = true; // first update should start a new transaction in UI
		}

		/// <summary>
		/// Action to toggle Property ON and OFF using the Titan internal value for 'Programmer'
		/// The property is defined using the string name feild of the property (as has been added to the particular action definition)
		/// </summary>
		/// <param name="propertyId">The name of the property to be toggled</param>
		[MenuAction("TogglePropertyOnOff", typeof(StringHandler))]
		public void TogglePropertyOnOff(string propertyId)
		{
			// A null, empty or blank property id is ignored.
			if (string.IsNullOrWhiteSpace(propertyId))
			{
				return;
			}
			
			ActionParameter prop = Provider.GetProperty(propertyId);
			// Only properties whose current value is an AcwTimeSpan are toggled; unknown ids and
			// non-time properties are left unchanged.
			if (prop != null && prop.Value is AcwTimeSpan)
			{
				AcwTimeSpan oldValue = (AcwTimeSpan) prop.Value;
				// The time type flips between Programmer and WardrobeValue while TimeOrDefault is
				// kept: a Programmer value becomes WardrobeValue, and any other type, Global
				// included, becomes Programmer.
				prop.Value = new AcwTimeSpan((oldValue.TimeType == AcwTimeUsage.Programmer) ? AcwTimeUsage.WardrobeValue : AcwTimeUsage.Programmer, oldValue.TimeOrDefault);
			}
		}

		/// <summary>
		/// Action to reset a cue time based property to it's respective global values as displayed on the Cue Recording screen.
		/// The property is defined using the string name field of the property (as has been added to the particular action definition)
		/// </summary>
		/// <param name="property">The property to be reset</param>
		[MenuAction("ResetCuePropertyToGlobalTime", typeof(CuePropertyHandler))]
		public void ResetCuePropertyToGlobalTime(CueProperties property)
		{
			// Assigns through the public properties, which write the action parameters. LinkOffset
			// and LinkOffsetType are accepted but change nothing, and any unlisted property falls
			// through the switch untouched.
			switch (property)
			{
				case CueProperties.DelayIn:
					CueDelayInTime = AcwTimeSpan.Global;
					break;

				case CueProperties.DelayOut:
					CueDelayOutTime = AcwTimeSpan.Global;
					break;

				case CueProperties.FadeIn:
					CueFadeInTime = AcwTimeSpan.Global;
					break;

				case CueProperties.FadeOut:
					CueFadeOutTime = AcwTimeSpan.Global;
					break;
					
				case CueProperties.AutoloadDelay:
					CueAutoloadDelay = AcwTimeSpan.Global;
					break;

				case CueProperties.AutoloadFade:
					CueAutoloadFade = AcwTimeSpan.Global;
					break;

				case CueProperties.AutoloadFadeOut:
					CueAutoloadFadeOut = AcwTimeSpan.Global;
					break;

				case CueProperties.FixtureOverlap:
					// Fixture overlap stores a float, so the Global marker is cast rather than
					// using AcwTimeSpan.Global.
					CueFixtureOverlap = (float)AcwTimeUsage.Global;
					break;

				case CueProperties.LinkOffset:
				case CueProperties.LinkOffsetType:
					break;
			}
		}

		/// <summary>
		/// Action to reset a cue time based property to it's respective not used value as shown on the Cue Recording Screen
		/// The property is defined using the string name field of the property (as has been added to the particular action definition)
		/// </summary>
		/// <param name="property">The property to be reset</param>
		[MenuAction("ResetCuePropertyToNotUsed", typeof(CuePropertyHandler))]
		public void ResetCuePropertyToNotUsed(CueProperties property)
		{
			// Same property set as the Global reset, minus the link-offset cases, which here fall
			// through with no effect.
			switch (property)
			{
				case CueProperties.DelayIn:
					CueDelayInTime = AcwTimeSpan.NotUsed;
					break;

				case CueProperties.DelayOut:
					CueDelayOutTime = AcwTimeSpan.NotUsed;
					break;

				case CueProperties.FadeIn:
					CueFadeInTime = AcwTimeSpan.NotUsed;
					break;

				case CueProperties.FadeOut:
					CueFadeOutTime = AcwTimeSpan.NotUsed;
					break;

				case CueProperties.AutoloadDelay:
					CueAutoloadDelay = AcwTimeSpan.NotUsed;
					break;

				case CueProperties.AutoloadFade:
					CueAutoloadFade = AcwTimeSpan.NotUsed;
					break;

				case CueProperties.AutoloadFadeOut:
					CueAutoloadFadeOut = AcwTimeSpan.NotUsed;
					break;

				case CueProperties.FixtureOverlap:
					CueFixtureOverlap = (float)AcwTimeUsage.NotUsed;
					break;
			}
		}

		/// <summary>
		/// Action to reset a cue time based property to it's respective disabled value as shown on the Cue Recording Screen
		/// The property is defined using the string name field of the property (as has been added to the particular action definition)
		/// </summary>
		/// <param name="property">The property to be reset</param>
		[MenuAction("ResetCuePropertyToDisabledTime", typeof(CuePropertyHandler))]
		public void ResetCuePropertyToDisabledTime(CueProperties property)
		{
			// Only the three autoload times have a Disabled state; every other property is
			// ignored.
			switch (property)
			{
				case CueProperties.AutoloadDelay:
					CueAutoloadDelay = AcwTimeSpan.Disabled;
					break;

				case CueProperties.AutoloadFade:
					CueAutoloadFade = AcwTimeSpan.Disabled;
					break;

				case CueProperties.AutoloadFadeOut:
					CueAutoloadFadeOut = AcwTimeSpan.Disabled;
					break;
			}
		}

		#region Delay / Fade In Time
		/// <summary>
		/// Each public property reads and writes the backing action parameter, so reading it gives
		/// the last filled or edited value.
		/// </summary>
		public AcwTimeSpan CueDelayInTime
		{
			get { return cueDelayInTime.Value; }
			set { cueDelayInTime.Value = value; }
		}


		[MenuPropertyChanged("CueDelayInTime", "Set Delay In Time")]
		protected void CueDelayInTime_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;

			// Unlike FlashOutTime_ValueChanged, this handler also skips a null new value.
			if (changedArgs != null && changedArgs.Author != Property.MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
			{
				AnnotateTimeValueChanged(changedArgs);

				// A new token is requested for each change, tagged with the context cue and the
				// "Delay" id.
				AcwTransactionToken token = CreateToken("Delay");

				// Three cases: the Programmer marker adds SourceProgrammer and Cue to DelaySource;
				// WardrobeValue only removes SourceProgrammer, leaving the stored delay as it was;
				// any other value removes SourceProgrammer and writes the delay itself.
				if ((AcwTimeSpan)changedArgs.NewValue == (AcwTimeSpan)AcwTimeUsage.Programmer)
				{
					SetCueProperty(token, "DelaySource", AcwControlSource.SourceProgrammer | AcwControlSource.Cue, true);
				}
				else if ((AcwTimeSpan)changedArgs.NewValue == (AcwTimeSpan)AcwTimeUsage.WardrobeValue)
				{
					SetCueProperty(token, "DelaySource", AcwControlSource.SourceProgrammer, false);
				}
				else
				{
					SetCueProperty(token, "DelaySource", AcwControlSource.SourceProgrammer, false);
					SetCueProperty(token, "Delay", (AcwTimeSpan)changedArgs.NewValue);
				}
			}
		}

		/// <summary>
		/// Create a property editing transaction that will be used by all commits to
		/// the titan server that are created during the time this screen is open.
		/// </summary>
		/// <returns></returns>
		private AcwTransactionToken CreateToken(string propertyId)
		{
			// Tags the token with the context cue's TitanId, or 0 when there is no context cue.
			// Each call asks Session for a token, so every change handler gets its own token.
			int cueHandleId = (ContextCueHandle != null) ? ContextCueHandle.TitanId : 0;
			return Session.CreatePropertyEditToken(cueHandleId, propertyId, null);
		}

		private void AnnotateTimeValueChanged(ActionParameterChangedEventArgs changedArgs)
		{
		}



		public AcwTimeSpan CueFadeInTime
		{
			get { return cueFadeInTime.Value; }
			set { cueFadeInTime.Value = value; }
		}

		[MenuPropertyChanged("CueFadeInTime", "Set Fade In Time")]
		protected void CueFadeInTime_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;

			if (changedArgs != null && changedArgs.Author != Property.MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
			{
				AnnotateTimeValueChanged(changedArgs);

				// Same three-way pattern as the delay handler, applied to FadeSource and Fade.
				AcwTransactionToken token = CreateToken("Fade");

				if ((AcwTimeSpan)changedArgs.NewValue == (AcwTimeSpan)AcwTimeUsage.Programmer)
				{
					SetCueProperty(token, "FadeSource", AcwControlSource.SourceProgrammer | AcwControlSource.Cue, true);
				}
				else if ((AcwTimeSpan)changedArgs.NewValue == (AcwTimeSpan)AcwTimeUsage.WardrobeValue)
				{
					SetCueProperty(token, "FadeSource", AcwControlSource.SourceProgrammer, false);
				}
				else
				{
					SetCueProperty(token, "FadeSource", AcwControlSource.SourceProgrammer, false);
					SetCueProperty(token, "Fade", (AcwTimeSpan)changedArgs.NewValue);
				}
			}
		}


		#endregion


		#region Out Times
		public AcwTimeSpan CueDelayOutTime
		{
			get { return cueDelayOutTime.Value; }
			set { cueDelayOutTime.Value = value; }
		}

		[MenuPropertyChanged("CueDelayOutTime", "Set Delay Out Time")]
		protected void CueDelayOutTime_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;

			if (changedArgs != null && changedArgs.Author != Property.MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
			{
				AnnotateTimeValueChanged(changedArgs);

				// Same three-way pattern, applied to DelayOutSource and DelayOut.
				AcwTransactionToken token = CreateToken("DelayOut");

				if ((AcwTimeSpan)changedArgs.NewValue == (AcwTimeSpan)AcwTimeUsage.Programmer)
				{
					SetCueProperty(token, "DelayOutSource", AcwControlSource.SourceProgrammer | AcwControlSource.Cue, true);
				}
				else if ((AcwTimeSpan)changedArgs.NewValue == (AcwTimeSpan)AcwTimeUsage.WardrobeValue)
				{
					SetCueProperty(token, "DelayOutSource", AcwControlSource.SourceProgrammer, false);
				}
				else
				{
					SetCueProperty(token, "DelayOutSource", AcwControlSource.SourceProgrammer, false);
					SetCueProperty(token, "DelayOut", (AcwTimeSpan)changedArgs.NewValue);
				}
			}
		}

		public AcwTimeSpan CueFadeOutTime
		{
			get { return cueFadeOutTime.Value; }
			set { cueFadeOutTime.Value = value; }
		}

		[MenuPropertyChanged("CueFadeOutTime", "Set Fade Out Time")]
		protected void CueFadeOutTime_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;

			if (changedArgs != null && changedArgs.Author != Property.MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
			{
				AnnotateTimeValueChanged(changedArgs);

				// Same three-way pattern for FadeOutSource and FadeOut, with a mode change added
				// in the explicit-time case.
				AcwTransactionToken token = CreateToken("FadeOut");

				if ((AcwTimeSpan)changedArgs.NewValue == (AcwTimeSpan)AcwTimeUsage.Programmer)
				{
					SetCueProperty(token, "FadeOutSource", AcwControlSource.SourceProgrammer | AcwControlSource.Cue, true);
				}
				else if ((AcwTimeSpan)changedArgs.NewValue == (AcwTimeSpan)AcwTimeUsage.WardrobeValue)
				{
					SetCueProperty(token, "FadeOutSource", AcwControlSource.SourceProgrammer, false);
				}
				else
				{
					SetCueProperty(token, "FadeOutSource", AcwControlSource.SourceProgrammer, false);
					SetCueProperty(token, "FadeOut", (AcwTimeSpan)changedArgs.NewValue);
					// Only an explicit fade-out time promotes the cue mode; the Programmer and
					// WardrobeValue branches never touch Mode.
					if (SelectedPlayback is MemoryHandle)
					{
						MemoryStateInfo info = ((MemoryHandle)SelectedPlayback).Info;
						if (info != null && info.CueInfo != null && info.CueInfo.Cue.Mode == AcwCueMode.Normal)
						{
							// Mode is written to every selected cue in the same token, though only
							// the selected memory's current cue was checked for Normal.
							SetCueProperty(token, "Mode", AcwCueMode.CrossFade);
						}
					}
				}
			}
		}
		#endregion


		#region Fixture Overlap
		public float CueFixtureOverlap
		{
			get { return cueFixtureOverlap.Value; }
			set { cueFixtureOverlap.Value = value; }
		}

		[MenuPropertyChanged("CueFixtureOverlap", "Set Fixture Overlap")]
		protected void CueFixtureOverlap_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;

			if (changedArgs != null && changedArgs.Author != Property.MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
			{
				AcwTransactionToken token = CreateToken("FixtureOverlap");

				// The markers are compared as floats by exact equality, so only the exact marker
				// values pick the source branches.
				if ((float)changedArgs.NewValue == (float) AcwTimeUsage.Programmer)
				{
					SetCueProperty(token, "FixtureOverlapSource", AcwControlSource.SourceProgrammer | AcwControlSource.Cue, true);
				}
				else if ((float)changedArgs.NewValue == (float) AcwTimeUsage.WardrobeValue)
				{
					SetCueProperty(token, "FixtureOverlapSource", AcwControlSource.SourceProgrammer, false);
				}
				else
				{
					SetCueProperty(token, "FixtureOverlapSource", AcwControlSource.SourceProgrammer, false);
					SetCueProperty(token, "FixtureOverlap", (float)changedArgs.NewValue);
				}
			}
		}



		public ObservableLinkValue CueLinkOffset
		{
			get { return cueLinkOffset.Value; }
			set { cueLinkOffset.Value = value; }
		}

		[MenuPropertyChanged("CueLinkOffset", "Set Link Offset")]
		protected void CueLinkOffset_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;

			if (changedArgs != null && changedArgs.Author != Property.MenuPropertyAuthorCredentials.Owner && changedArgs.NewValue != null)
			{
				// The token is tagged "Trigger" because the trigger may be changed along with the
				// offset.
				AcwTransactionToken token = CreateToken("Trigger");

				// A Go link is turned into Follow within the same token before the offset is
				// written.
				if (CueLink == AcwLinkType.Go)
				{
					SetCueProperty(token, "Trigger", AcwLinkType.Follow);
				}

				// The unit is read from the current CueLinkOffsetType. Percentage sends Offset as
				// a float to StartCueOffset; otherwise Offset is read as seconds and sent as an
				// AcwTimeSpan to LinkOffsetTime.
				if (CueLinkOffsetType == AcwLinkOffsetType.Percentage)
				{
					float value = ((ObservableLinkValue)changedArgs.NewValue).Offset;
					SetCueProperty(token, "StartCueOffset", value);
				}
				else
				{
					AcwTimeSpan value = AcwTimeSpan.FromSeconds(((ObservableLinkValue)changedArgs.NewValue).Offset);
					SetCueProperty(token, "LinkOffsetTime", value);
				}
			}
		}

		public AcwLinkOffsetType CueLinkOffsetType
		{
			get { return cueLinkOffsetType.Value; }
			set { cueLinkOffsetType.Value = value; }
		}

		[MenuPropertyChanged("CueLinkOffsetType", "Set Link Offset")]
		protected void CueLinkOffsetType_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;

			if (changedArgs != null && changedArgs.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				AcwTransactionToken token = CreateToken("Trigger");

				// Converts the existing offset into the new unit. Switching to percentage divides
				// by 100, so an offset of 50 becomes 0.5. Switching away multiplies by 100, so 0.5
				// becomes 50 seconds.
				if ((AcwLinkOffsetType)changedArgs.NewValue == AcwLinkOffsetType.Percentage)
				{
					float value = CueLinkOffset.Offset / 100.0f;
					SetCueProperty(token, "StartCueOffset", value);
				}
				else
				{
					AcwTimeSpan value = AcwTimeSpan.FromSeconds(CueLinkOffset.Offset * 100.0f);
					SetCueProperty(token, "LinkOffsetTime", value);
				}
			}
		}

		public AcwLinkType CueLink
		{
			get { return cueLink.Value; }
			set { cueLink.Value = value; }
		}

		[MenuPropertyChanged("CueLink", "Set Cue Link")]
		protected void CueLink_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs changedArgs = args as ActionParameterChangedEventArgs;

			if (changedArgs != null && changedArgs.Author != Property.MenuPropertyAuthorCredentials.Owner)
			{
				// A script token from Session is used here instead of CreateToken, so no cue or
				// property id is attached.
				AcwTransactionToken token = Session.CreateScriptToken(null, false);

				AcwLinkType value = (AcwLinkType)changedArgs.NewValue;

				// For chase playbacks any link type except Go first gets a StartCueOffset of -2,
				// in the same token as the trigger change.
				if (value != AcwLinkType.Go && (SelectedPlayback is ChaseHandle))
				{
					SetCueProperty(token, "StartCueOffset", -2f);
				}

				// The trigger is sent for every change that reaches this point, whatever the
				// playback type.
				SetCueProperty(token, "Trigger", value);
			}
		}

		/// <summary>
		/// Reads and writes the cueMode action parameter; FlashOutTime_ValueChanged assigns it to
		/// switch a Normal memory cue to CrossFade.
		/// </summary>
		public AcwCueMode CueMode
		{
			get { return cueMode.Value; }
			set { cueMode.Value = value; }
		}

		#endregion

	}
}
