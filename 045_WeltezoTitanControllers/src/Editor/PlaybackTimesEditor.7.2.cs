namespace Weltezo.Titan.Controllers.Editor
{
	using System;
	using System.Linq;
	using Acw.Titan;
	using Acw.Titan.Clients;
	using Audio;
	using Class;
	using ExceptionHandling;
	using Handles;
	using Info;
	using Menus;
	using Menus.Action;
	using Menus.Property;
	using Personality;
	using Editor.Playbacks;
	using Editor.Cues;

	/// <summary>
	/// A class to handle the editing of playback cue times
	/// </summary>
	public partial class PlaybackTimesEditor : CueEditorItem, IPlaybackSelectionClient
	{
		#region Times

		#region Fade In

		/// <summary>
		/// Sends a changed programmer cue fade in time to the console
		/// </summary>
		[MenuPropertyChanged("ProgrammerCueFadeInTime", "Set Programmer Fade In Time")]
		protected void ProgrammerCueFadeInTime_ValueChanged(object sender, EventArgs args)
		{
			var eventArgs = args as ActionParameterChangedEventArgs;

			// Changes whose Author is MenuPropertyAuthorCredentials.Owner are skipped, so a value
			// the editor pushes into the menu does not come back as a console edit. Null values
			// are also ignored, because the casts below would fail on them.
			if (eventArgs != null && eventArgs.Author != MenuPropertyAuthorCredentials.Owner && eventArgs.NewValue != null)
			{
				// The token is keyed on the selected cue's TitanId and the name "Fade".
				// SelectedProgrammerCue is read here without a null check, so a cue must be
				// selected before this handler runs.
				var AcwTransactionToken = this.Session.CreatePropertyEditToken(this.SelectedProgrammerCue.TitanId, "Fade");

				// A Highlight value is never written as a fade time. It only changes the
				// FadeSource flags, passing Blind and Highlight with reset set to true.
				if ((AcwTimeSpan)eventArgs.NewValue == AcwTimeSpan.Highlight)
				{
					Playbacks.UpdateCueControlSource(AcwTransactionToken, "FadeSource", AcwControlSource.Blind | AcwControlSource.Highlight, this.SelectedProgrammerCue, reset: true);
				}
				else if ((AcwTimeSpan)eventArgs.NewValue == AcwTimeSpan.Blind)
				{
					Playbacks.UpdateCueControlSource(AcwTransactionToken, "FadeSource", AcwControlSource.Highlight, this.SelectedProgrammerCue, reset: false);
				}
				else
				{
					// The source is updated before the property, and both calls share one edit
					// token. Both steps then fall under the same "Fade" edit on the selected cue.
					Playbacks.UpdateCueControlSource(AcwTransactionToken, "FadeSource", AcwControlSource.Highlight, this.SelectedProgrammerCue, reset: false);
					Playbacks.UpdatePlaybackCueProperty(AcwTransactionToken, this.SelectedProgrammerCue, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.Fade, (AcwTimeSpan)eventArgs.NewValue));
				}
			}
		}

		#endregion

		#region Delay Out

		/// <summary>
		/// Menu property mapping to the programmer cue delay out time
		/// </summary>
        public AcwTimeSpan ProgrammerCueDelayOutTime
        {
            // The menu reads and writes through the backing field's Value, so a set here goes to
            // the stored value and not directly to the console.
            get { return this.programmerCueDelayOutTime.Value; }
            set { this.programmerCueDelayOutTime.Value = value; }
        }

		/// <summary>
		/// Sends a changed programmer cue delay out time to the console
		/// </summary>
		[MenuPropertyChanged("ProgrammerCueDelayOutTime", "Set Programmer Delay Out Time")]
		protected void ProgrammerCueDelayOutTime_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			// This has the same guards as the fade in handler. Echoes from the owner and null
			// values send nothing.
			if (eventArgs != null && eventArgs.Author != MenuPropertyAuthorCredentials.Owner && eventArgs.NewValue != null)
			{
				// The "DelayOut" token groups the source update and the value write below into a
				// single edit.
				var AcwTransactionToken = this.Session.CreatePropertyEditToken(this.SelectedProgrammerCue.TitanId, "DelayOut");

				// Highlight and Blind only change DelayOutSource, and only Highlight resets it.
				// Any other value also writes DelayOut.
				if ((AcwTimeSpan)eventArgs.NewValue == AcwTimeSpan.Highlight)
				{
					Playbacks.UpdateCueControlSource(AcwTransactionToken, "DelayOutSource", AcwControlSource.Blind | AcwControlSource.Highlight, this.SelectedProgrammerCue, reset: true);
				}
				else if ((AcwTimeSpan)eventArgs.NewValue == AcwTimeSpan.Blind)
				{
					Playbacks.UpdateCueControlSource(AcwTransactionToken, "DelayOutSource", AcwControlSource.Highlight, this.SelectedProgrammerCue, reset: false);
				}
				else
				{
					Playbacks.UpdateCueControlSource(AcwTransactionToken, "DelayOutSource", AcwControlSource.Highlight, this.SelectedProgrammerCue, reset: false);
					Playbacks.UpdatePlaybackCueProperty(AcwTransactionToken, this.SelectedProgrammerCue, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.DelayOut, (AcwTimeSpan)eventArgs.NewValue));
				}
			}
		}
		#endregion

		#region Fade Out

		/// <summary>
		/// Menu property mapping to the programmer cue fade out time
		/// </summary>
		public AcwTimeSpan ProgrammerCueFadeOutTime 
        {
            // The value is stored through the backing field. Sending a change to the console is
            // left to ProgrammerCueFadeOutTime_ValueChanged.
            get { return this.programmerCueFadeOutTime.Value; }
            set { this.programmerCueFadeOutTime.Value = value; }
        }

		/// <summary>
		/// Sends a changed programmer cue fade out time to the console
		/// </summary>
		[MenuPropertyChanged("ProgrammerCueFadeOutTime", "Set Programmer Fade Out Time")]
		protected void ProgrammerCueFadeOutTime_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			// This has the same guards as the other time handlers. Only user-made, non-null
			// changes reach the console.
			if (eventArgs != null && eventArgs.Author != MenuPropertyAuthorCredentials.Owner && eventArgs.NewValue != null)
			{
				var AcwTransactionToken = this.Session.CreatePropertyEditToken(this.SelectedProgrammerCue.TitanId, "FadeOut");

				// This follows the fade in pattern on FadeOutSource. The FadeOut value is written
				// only in the last branch.
				if ((AcwTimeSpan)eventArgs.NewValue == AcwTimeSpan.Highlight)
				{
					Playbacks.UpdateCueControlSource(AcwTransactionToken, "FadeOutSource", AcwControlSource.Blind | AcwControlSource.Highlight, this.SelectedProgrammerCue, reset: true);
				}
				else if ((AcwTimeSpan)eventArgs.NewValue == AcwTimeSpan.Blind)
				{
					Playbacks.UpdateCueControlSource(AcwTransactionToken, "FadeOutSource", AcwControlSource.Highlight, this.SelectedProgrammerCue, reset: false);
				}
				else
				{
					Playbacks.UpdateCueControlSource(AcwTransactionToken, "FadeOutSource", AcwControlSource.Highlight, this.SelectedProgrammerCue, reset: false);
					Playbacks.UpdatePlaybackCueProperty(AcwTransactionToken, this.SelectedProgrammerCue, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.FadeOut, (AcwTimeSpan)eventArgs.NewValue));
				}
			}
		}

		#endregion

		#region Fixture Overlap

		/// <summary>
		/// Menu property mapping to the programmer cue fixture overlap
		/// </summary>
        public float ProgrammerCueFixtureOverlap
        {
            // The overlap is kept as a float so that it can hold the -5f and -6f sentinels
            // alongside real overlap values.
            get { return this.programmerCueFixtureOverlap.Value; }
            set { this.programmerCueFixtureOverlap.Value = value; }
        }

		/// <summary>
		/// Sends a changed programmer cue fixture overlap to the console
		/// </summary>
		[MenuPropertyChanged("ProgrammerCueFixtureOverlap", "Set Fixture Overlap")]
		protected void ProgrammerCueFixtureOverlap_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			// This has the same guards as the time handlers. NewValue must box a float here, not
			// an AcwTimeSpan, or the casts below throw.
			if (eventArgs != null && eventArgs.Author != MenuPropertyAuthorCredentials.Owner && eventArgs.NewValue != null)
			{
				var AcwTransactionToken = this.Session.CreatePropertyEditToken(this.SelectedProgrammerCue.TitanId, "FixtureOverlap");

				// -5f is the sentinel this editor treats like AcwTimeSpan.Highlight for overlap:
				// it takes the reset branch, and FixtureOverlap returns the same -5f when the
				// cue's overlap source carries the Highlight flag, so both sides must keep using
				// this exact value.
				if ((float)eventArgs.NewValue == -5f)
				{
					Playbacks.UpdateCueControlSource(AcwTransactionToken, "FixtureOverlapSource", AcwControlSource.Blind | AcwControlSource.Highlight, this.SelectedProgrammerCue, reset: true);
				}
				else if ((float)eventArgs.NewValue == -6f)
				{
					Playbacks.UpdateCueControlSource(AcwTransactionToken, "FixtureOverlapSource", AcwControlSource.Highlight, this.SelectedProgrammerCue, reset: false);
				}
				else
				{
					Playbacks.UpdateCueControlSource(AcwTransactionToken, "FixtureOverlapSource", AcwControlSource.Highlight, this.SelectedProgrammerCue, reset: false);
					// This runs only for values other than the -5f and -6f sentinels. It writes
					// the raw float unchanged, after setting the Highlight source without a reset.
					Playbacks.UpdatePlaybackCueProperty(AcwTransactionToken, this.SelectedProgrammerCue, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.FixtureOverlap, (float)eventArgs.NewValue));
				}
			}
		}

		#endregion

		#region Programmer Release Time

		/// <summary>
		/// Menu property mapping to the programmer release time
		/// </summary>
        public AcwTimeSpan ProgrammerReleaseTime
        {
            // The value is stored through the backing field. Sending a change to the console is
            // left to ProgrammerReleaseTime_ValueChanged.
            get { return this.programmerReleaseTime.Value; }
            set { this.programmerReleaseTime.Value = value; }
        }

		/// <summary>
		/// Sends a changed programmer release time to the console
		/// </summary>
		[MenuPropertyChanged("ProgrammerReleaseTime", "Set Programmer Release Time")]
		protected void ProgrammerReleaseTime_ValueChanged(object sender, EventArgs args)
		{
			ActionParameterChangedEventArgs eventArgs = args as ActionParameterChangedEventArgs;

			// Release time belongs to the whole programmer playback, not to a cue. So no edit
			// token is made, and there is no sentinel branching; every accepted value is written
			// directly.
			if (eventArgs != null && eventArgs.Author != MenuPropertyAuthorCredentials.Owner && eventArgs.NewValue != null)
			{
				Playbacks.UpdatePlaybackProperty(SelectedProgrammer, new TitanProperty<PlaybackProperties>(PlaybackProperties.ReleaseTime, (AcwTimeSpan)eventArgs.NewValue));
			}
		}

		#endregion

		#endregion

		#region Static Methods

		/// <summary>
		/// Makes sure the value does not exceed the range of the dmx context, namely 0 to 3600
		/// </summary>
		/// <param name="v">The value to check</param>
		/// <returns>The clamped value</returns>
		private static float clampSeconds(float v)
		{
			// This bounds a value to the range 0 to 3600 seconds. For example, -2 gives 0 and 4000
			// gives 3600.
			return Math.Max(0, Math.Min(3600f, v));
		}

		/// <summary>
		/// Makes sure the value does not exceed the range of the dmx context, namely 0 to 1
		/// </summary>
		/// <param name="v">The value to check</param>
		/// <returns>The clamped value</returns>
		private static float clamp(float v)
		{
			// This bounds a value to the range 0 to 1. For example, 1.4 gives 1 and -0.2 gives 0.
			return Math.Max(0, Math.Min(1, v));
		}

		/// <summary>
		/// Makes sure the value does not exceed the range of the dmx context, namely 0 to 1
		/// </summary>
		/// <param name="v">The value to check</param>
		/// <returns>The clamped value</returns>
		private static float clampLevel(float v)
		{
			// The result is the same 0 to 1 bounding as clamp. For example, 0.5 stays 0.5.
			return Math.Max(0, Math.Min(1, v));
		}

		/// <summary>
		/// Makes sure the value does not exceed the range of the dmx context, namely 0 to 1
		/// </summary>
		/// <param name="v">The value to check</param>
		/// <returns>The clamped value</returns>
		private static float clampRatio(float v)
		{
			// The result is the same 0 to 1 bounding as clamp.
			return Math.Max(0, Math.Min(1, v));
		}

		/// <summary>
		/// Makes sure the value does not exceed the range of the dmx context, namely 0 to 1
		/// </summary>
		/// <param name="v">The value to check</param>
		/// <returns>The clamped value</returns>
		private static float clampFraction(float v)
		{
			// The result is the same 0 to 1 bounding as clamp.
			return Math.Max(0, Math.Min(1, v));
		}

		/// <summary>
		/// Gets the delay for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue whose delay will be obtained</param>
		/// <returns>The delay of the cue <see cref="FadeInSpeed"/></returns>
		private static AcwTimeSpan? Delay(object Info)
		{
			// Null Info falls through to AcwTimeSpan.Global. When Info is present, a Highlight
			// flag on the delay source wins over the stored value and returns
			// AcwTimeSpan.Highlight, which matches the sentinel the handlers treat as a reset
			// request. Info must be a PlaybackCueHandle, or the cast throws.
			return (((Handles.Custom.PlaybackCueHandle)Info).Info != null && ((AcwControlSource)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.Delay.Source).HasFlag(AcwControlSource.Highlight)) ? AcwTimeSpan.Highlight :
				((Handles.Custom.PlaybackCueHandle)Info).Info != null ? (AcwTimeSpan?)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.Delay.Value :
					AcwTimeSpan.Global;
		}

		/// <summary>
		/// Gets a fade for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue whose fade will be obtained</param>
		/// <returns>The fade in time of the cue</returns>
		private static AcwTimeSpan? FadeInSpeed(object Info)
		{
			// The order of checks matters. The Highlight source flag is tested before the stored
			// fade value, so a highlighted cue shows Highlight whatever its Fade.Value holds. With
			// no Info the result is Global.
			return (((Handles.Custom.PlaybackCueHandle)Info).Info != null && ((AcwControlSource)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.Fade.Source).HasFlag(AcwControlSource.Highlight)) ? AcwTimeSpan.Highlight :
				(((Handles.Custom.PlaybackCueHandle)Info).Info != null) ? (AcwTimeSpan?)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.Fade.Value :
					AcwTimeSpan.Global;
		}

		/// <summary>
		/// Gets a delay out value for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue whose delay out time will be returned</param>
		/// <returns>The delayOut time of the cue <see cref="FadeInSpeed"/></returns>
		private static AcwTimeSpan? DelayOutSpeed(object Info)
		{
			// This uses the same precedence for delay out: Highlight flag first, then the stored
			// value, then Global when the handle has no Info.
			return (((Handles.Custom.PlaybackCueHandle)Info).Info != null && ((AcwControlSource)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.DelayOut.Source).HasFlag(AcwControlSource.Highlight)) ? AcwTimeSpan.Highlight :
				(((Handles.Custom.PlaybackCueHandle)Info).Info != null) ? (AcwTimeSpan?)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.DelayOut.Value :
					AcwTimeSpan.Global;
		}

		/// <summary>
		/// Gets a fade out value for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue whose fade out time will be returned</param>
		/// <returns>The fade out time of the cue <see cref="FadeInSpeed"/></returns>
		private static AcwTimeSpan? FadeOutSpeed(object Info)
		{
			// This uses the same precedence for fade out: Highlight flag first, then the stored
			// value, then Global when the handle has no Info.
			return (((Handles.Custom.PlaybackCueHandle)Info).Info != null && ((AcwControlSource)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.FadeOut.Source).HasFlag(AcwControlSource.Highlight)) ? AcwTimeSpan.Highlight :
				(((Handles.Custom.PlaybackCueHandle)Info).Info != null) ? (AcwTimeSpan?)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.FadeOut.Value :
					AcwTimeSpan.Global;
		}

		/// <summary>
		/// Gets a fixture overlap for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue whose fixture overlap will be returned</param>
		/// <returns>The fixture overlap of the cue <see cref="FadeInSpeed"/></returns>
		private static float FixtureOverlap(object Info)
		{
			// Returns -5f when the overlap source has the Highlight flag, so the value round-trips
			// into the -5f branch of ProgrammerCueFixtureOverlap_ValueChanged. When the handle has
			// no Info it returns -3f, in the place where the time readers return
			// AcwTimeSpan.Global.
			return (((Handles.Custom.PlaybackCueHandle)Info).Info != null && ((AcwControlSource)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.FixtureOverlap.Source).HasFlag(AcwControlSource.Highlight)) ? -5f :
				(((Handles.Custom.PlaybackCueHandle)Info).Info != null) ? ((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.FixtureOverlap.Value :
					-3f;
		}

		/// <summary>
		/// Gets a link for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue to return the link from</param>
		/// <returns>The link of a cue <see cref="FadeInSpeed"/></returns>
		private static AcwLinkType Link(object Info)
		{
			// With no Info, the link reads as AcwLinkType.Off.
			return (((Handles.Custom.PlaybackCueHandle)Info).Info != null) ? ((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.Link : AcwLinkType.Off;
		}

		/// <summary>
		/// Gets a link offset for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue to return the link offset from</param>
		/// <returns>The link offset of a cue <see cref="FadeInSpeed"/></returns>
		private static ObservableLinkValue LinkOffset(object Info)
		{
			// A handle without Info yields a new default ObservableLinkValue instead of null, so
			// callers always receive an object.
			return ((Handles.Custom.PlaybackCueHandle)Info).Info != null ? new ObservableLinkValue(((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.LinkOffset) : new ObservableLinkValue();
		}

		/// <summary>
		/// Gets a move in dark delay for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue to get the move in dark delay for</param>
		/// <returns>The move in dark delay for the cue <see cref="FadeInSpeed"/></returns>
		private static AcwTimeSpan? MoveInDarkDelay(object Info)
		{
			// This uses the same precedence for the move in dark delay: Highlight flag first, then
			// the stored value, then Global.
			return (((Handles.Custom.PlaybackCueHandle)Info).Info != null && ((AcwControlSource)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.MoveInDarkDelay.Source).HasFlag(AcwControlSource.Highlight)) ? AcwTimeSpan.Highlight :
				(((Handles.Custom.PlaybackCueHandle)Info).Info != null) ? (AcwTimeSpan?)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.MoveInDarkDelay.Value :
					AcwTimeSpan.Global;
		}

		/// <summary>
		/// Gets a move in dark fade for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue to get the move in dark fade for</param>
		/// <returns>The move in dark fade for the cue <see cref="FadeInSpeed"/></returns>
		private static AcwTimeSpan? MoveInDarkFade(object Info)
		{
			// This uses the same precedence for the move in dark fade: Highlight flag first, then
			// the stored value, then Global.
			return (((Handles.Custom.PlaybackCueHandle)Info).Info != null && ((AcwControlSource)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.MoveInDarkFade.Source).HasFlag(AcwControlSource.Highlight)) ? AcwTimeSpan.Highlight :
				(((Handles.Custom.PlaybackCueHandle)Info).Info != null) ? (AcwTimeSpan?)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.MoveInDarkFade.Value :
					AcwTimeSpan.Global;
		}

		/// <summary>
		/// Gets a move in dark mode for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The playback cue to obtain the move in dark mode</param>
		/// <returns>The move in dark mode of the cue <see cref="FadeInSpeed"/></returns>
		private static AcwMoveInDarkMode MoveInDarkMode(object Info)
		{
			// With no Info, move in dark reads as AcwMoveInDarkMode.Off.
			return ((Handles.Custom.PlaybackCueHandle)Info).Info != null ? ((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.MoveInDark : AcwMoveInDarkMode.Off;
		}

		/// <summary>
		/// Gets a move in dark trigger mode for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue to obtain the move in dark trigger mode from</param>
		/// <returns>The move in dark trigger mode of the cue <see cref="FadeInSpeed"/></returns>
		private static float MoveInDarkTrigger(object Info)
		{
			// This returns the stored trigger float, or -3f when the handle has no Info. It is the
			// same fallback that FixtureOverlap uses.
			return ((Handles.Custom.PlaybackCueHandle)Info).Info != null ? ((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.MoveInDarkTrigger : -3f;
		}

		/// <summary>
		/// Gets a move in dark inhibit mode for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue to get the move in dark inhibit from</param>
		/// <returns>THe move in dark inhibit of the cue <see cref="FadeInSpeed"/></returns>
		private static bool? MoveInDarkInhibit(object Info)
		{
			// With no Info this gives false rather than null, so the nullable result is never null
			// here.
			return ((Handles.Custom.PlaybackCueHandle)Info).Info != null ? (bool?)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.MoveInDarkInhibit : false;
		}

		/// <summary>
		/// Gets a cue tracking mode for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue to return the cue tracking mode from</param>
		/// <returns>The cue tracking mode of the cue <see cref="FadeInSpeed"/></returns>
		private static AcwTrackingType CueTracking(object Info)
		{
			// With no Info, tracking defaults to AcwTrackingType.On, whereas the other readers
			// mostly fall back to Off or false.
			return ((Handles.Custom.PlaybackCueHandle)Info).Info != null ? ((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.Tracking : AcwTrackingType.On;
		}

		/// <summary>
		/// Gets a value indicating whether the cue is disabled for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue to check whether or not it is disabled</param>
		/// <returns>Whether or not the cue is disabled <see cref="FadeInSpeed"/></returns>
		private static bool? Disabled1(object Info)
		{
			// With no Info this gives false, so the result is never null.
			return ((Handles.Custom.PlaybackCueHandle)Info).Info != null ? (bool?)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.Disabled : false;
		}

		/// <summary>
		/// Gets an AutoloadDelay for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue to return the autoload delay from</param>
		/// <returns>The AutoloadDelay of the cue <see cref="FadeInSpeed"/></returns>
		private static AcwTimeSpan? AutoloadDelay(object Info)
		{
			// Unlike the cue time readers, the autoload times check no source flag. They return
			// the stored value, or Global when the handle has no Info.
			return (((Handles.Custom.PlaybackCueHandle)Info).Info != null) ? (AcwTimeSpan?)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.AutoloadDelay.Value :
					AcwTimeSpan.Global;
		}

		/// <summary>
		/// Gets an AutoloadFade for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// <seealso cref="AutoloadFadeOut(object)"/>
		/// </summary>
		/// <param name="Info">The cue to return the autoload fade from</param>
		/// <returns>The AutoloadFade of the cue <see cref="FadeInSpeed"/></returns>
		private static AcwTimeSpan? AutoloadFade(object Info)
		{
			// No Highlight check is made here either. The result is the stored autoload fade, or
			// Global when the handle has no Info.
			return (((Handles.Custom.PlaybackCueHandle)Info).Info != null) ? (AcwTimeSpan?)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.AutoloadFade.Value :
					AcwTimeSpan.Global;
		}

		/// <summary>
		/// Gets an AutoloadFadeOut for a (<see cref="PlaybackCueHandle"/>)
		/// <seealso cref="FadeInSpeed(object)"/>
		/// <seealso cref="Delay(object)"/>
		/// <seealso cref="DelayOutSpeed(object)"/>
		/// <seealso cref="FadeOutSpeed(object)"/>
		/// <seealso cref="Link(object)"/>
		/// <seealso cref="LinkOffset(object)"/>
		/// <seealso cref="MoveInDarkMode(object)"/>
		/// <seealso cref="MoveInDarkFade(object)"/>
		/// <seealso cref="MoveInDarkTrigger(object)"/>
		/// <seealso cref="MoveInDarkInhibit(object)"/>
		/// <seealso cref="CueTracking(object)"/>
		/// <seealso cref="Disabled1(object)"/>
		/// <seealso cref="AutoloadDelay(object)"/>
		/// <seealso cref="AutoloadFade(object)"/>
		/// <seealso cref="MoveInDarkDelay(object)"/>
		/// </summary>
		/// <param name="Info">The cue to return the autoload fade out from</param>
		/// <returns>The AutoloadFadeOut of the cue <see cref="FadeInSpeed"/></returns>
		private static AcwTimeSpan? AutoloadFadeOut(object Info)
		{
			// The result is the stored autoload fade out, or Global when the handle has no Info.
			return (((Handles.Custom.PlaybackCueHandle)Info).Info != null) ? (AcwTimeSpan?)((Handles.Custom.PlaybackCueHandle)Info).Info.Cue.AutoloadFadeOut.Value :
					AcwTimeSpan.Global;
		}
		#endregion

		delegate void ControlTimesHandler(ControlTimes time);
		delegate void CuePropertyHandler(CueProperties property);
	}
}
