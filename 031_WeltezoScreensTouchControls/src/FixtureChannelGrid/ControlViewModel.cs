/*
 * Presents one fixture control in the channel grid, turning its state info into display text for
 * level, fade and delay, plus the name of the playback and cue currently driving it.
 * OnControlUpdated is the entry point: it derives InProgrammer according to the display style,
 * copies frozen state and times, then either tracks the active playback and cue (Levels style) or
 * clears them, and finally lets the base class refresh. UpdateToActivePlayback builds the
 * playback/cue name, and UpdateDisplayValueForUnsupportedDisplaySyle prefixes it to the formatted
 * level. Icon updates rerun that lookup, because the name text depends on whether an icon is
 * shown.
 */
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls.FixtureChannelGrid
{
	public class ControlViewModel : ControlViewModelBase
	{
		/// <summary>
		/// Backing field for InProgrammer; the setter raises a change notification only when the
		/// value actually changes.
		/// </summary>
		private bool inProgrammer = false;
		private string activePlaybackCueName = string.Empty;
		/// <summary>
		/// Last playback and cue ids seen by SetActivePlaybackCue, where 0 means none; a change in
		/// either one triggers a lookup or a clear.
		/// </summary>
		private int activePlaybackId = 0;
		private int activeCueId = 0;

		#region Constructor

		/// <summary>
		/// Constructor for ControlViewModel
		/// </summary>
		public ControlViewModel()
			: base()
		{
		}

		#endregion Constructor

		#region Properties

		public FixtureControlStateInfo FixtureControlInfo
		{
			get
			{
				return this.ControlInfo as FixtureControlStateInfo;
			}
		}

		public override float Level
		{
			get
			{
				// Value passed to the level format string in FormatLevel's numeric branch.
				return this.ControlInfo.ControlInfo.ProgrammerLevel.RangeValue.DisplayValue;
			}
		}

		public override bool InProgrammer
		{
			get
			{
				return this.inProgrammer;
			}
			set
			{
				if(this.inProgrammer != value)
				{
					this.inProgrammer = value;
					this.OnPropertyChanged("InProgrammer");
				}
			}
		}

		public string ActivePlaybackCueName
		{
			get
			{
				return this.activePlaybackCueName;
			}
			set
			{
				if(value != this.activePlaybackCueName)
				{
					this.activePlaybackCueName = value;

					// Only the Levels style shows the cue name, so other styles skip the refresh.
					if(this.DisplayStyle == ControlDisplayStyles.Levels)
					{
						this.UpdateDisplayValue();
					}
				}
			}
		}

		/// <summary>
		/// Stores the new ids and decides what to do. A nonzero playback (other than the
		/// programmer) or a nonzero cue that changed requests a lookup; a change to 0 or to the
		/// programmer requests a clear; the lookup takes priority. For example, if the playback
		/// changes from 5 to 0 while the cue changes to 3, both flags are set and the lookup runs.
		/// Unchanged ids do nothing.
		/// </summary>
		private void SetActivePlaybackCue(int playbackId, int cueId)
		{
			bool needsLevelUpdating = false;
			bool needsClearing = false;

			if(this.activePlaybackId != playbackId)
			{
				this.activePlaybackId = playbackId;
				if(playbackId != ControlViewModelBase.ProgrammerId && playbackId != 0)
				{
					needsLevelUpdating = true;
				}
				else
				{
					needsClearing = true;
				}
			}

			if(this.activeCueId != cueId)
			{
				this.activeCueId = cueId;
				if(cueId != 0)
				{
					needsLevelUpdating = true;
				}
				else
				{
					needsClearing = true;
				}
			}

			if(needsLevelUpdating)
			{
				this.UpdateToActivePlayback();
			}
			else if(needsClearing)
			{
				this.ActivePlaybackCueName = string.Empty;
				this.ActivePaletteIconId = 0;
			}
		}

		/// <summary>
		/// Resetting the ids to 0 means a later return to Levels style sees any nonzero ids as
		/// changed and looks them up again.
		/// </summary>
		private void ClearActivePlaybackInformation()
		{
			this.activePlaybackId = 0;
			this.activeCueId = 0;
			this.ActivePlaybackCueName = string.Empty;
			this.ActivePaletteIconId = 0;
		}

		protected override void OnIconUpdated()
		{
			// IconSource is set before the lookup, because UpdateToActivePlayback reads it to
			// choose between legend text and padding.
			if(this.ActivePaletteIconInfo != null && this.ActivePaletteIconInfo.IconData != null)
			{
				this.IconSource = this.ActivePaletteIconInfo.IconData.ImageSource;
			}
			else
			{
				this.IconSource = null;
			}

			if(this.ViewPaletteOption)
			{
				this.UpdateToActivePalette();
			}
			else
			{
				this.UpdateToActivePlayback();
			}

			this.UpdateDisplayValue();
		}

		private void UpdateToActivePlayback()
		{
			var playback = Playbacks.GetPlaybackHandle(this.activePlaybackId, true, true);

			if(playback != null)
			{
				// Stepped playbacks report a per-cue description; other playbacks only report a
				// name.
				if(playback is SteppedPlaybackHandle)
				{
					var steppedInfo = ((SteppedPlaybackHandle)playback).Info;

					PlaybackCueStateInfo cueInfo = null;
					if(steppedInfo != null && steppedInfo.CuesInfo.TryGetValue(this.activeCueId, out cueInfo))
					{
						// Without an icon, the legend leads the text (legend "Wash" with cue
						// description "2" gives "Wash 2"); with an icon, the legend is replaced by
						// a run of spaces.
						if(this.IconSource == null)
						{
							this.ActivePlaybackCueName = playback.Legend + " " + cueInfo.Cue.GetDescription();
						}
						else
						{
							this.ActivePlaybackCueName = "         " + cueInfo.Cue.GetDescription();      
						}
					}
					else
					{
						this.ActivePlaybackCueName = string.Empty;
					}

					// The icon id comes from the stepped info even when the active cue is not
					// found in CuesInfo.
					this.ActivePaletteIconId = steppedInfo != null ? steppedInfo.Icon : 0;
				}
				else
				{
					var playbackInfo = playback.Info;
					if(playbackInfo != null)
					{
						this.ActivePaletteIconId = playbackInfo.Icon;
						if(this.IconSource == null)
						{
							// An empty playback name falls back to the legend.
							this.ActivePlaybackCueName = string.IsNullOrEmpty(playbackInfo.PlaybackInfo.Name) ? playback.Legend : playbackInfo.PlaybackInfo.Name;
						}
						else
						{
							this.ActivePlaybackCueName = "         ";                        
						}
					}
					else
					{
						this.ActivePlaybackCueName = string.Empty;
						this.ActivePaletteIconId = 0;
					}
				}
			}
			else
			{
				this.ActivePlaybackCueName = string.Empty;
				this.ActivePaletteIconId = 0;
			}
		}

		protected override void UpdateDisplayValueForUnsupportedDisplaySyle()
		{
			if(this.DisplayStyle == ControlDisplayStyles.Levels)
			{
				if(!string.IsNullOrEmpty(this.ActivePlaybackCueName))
				{
					// With a name present the text reads "name [level]", for example "Wash 2
					// [50]"; without one it is just the level.
					this.Value = string.Format("{0} [{1}]", this.ActivePlaybackCueName, this.FormatLevel());
				}
				else
				{
					this.Value = this.FormatLevel();
				}

				this.DualValue = string.Empty;
				this.DualMode = false;
			}
			else
			{
				base.UpdateDisplayValueForUnsupportedDisplaySyle();
			}
		}

		public override void UpdateDisplayValue()
		{
			// Dual display is switched off in Levels style before the base class recomputes the
			// value.
			if(this.DisplayStyle == ControlDisplayStyles.Levels)
			{
				this.DualValue = string.Empty;
				this.DualMode = false;
			}

			base.UpdateDisplayValue();
		}

		/// <summary>
		/// Checks run in order. A level equal to the power-on default, outside the programmer,
		/// shows "-". Otherwise Off or On text is used, and any other level goes through the
		/// selected format. IsNumericValue is only cleared in the first three cases when no cue
		/// name is shown.
		/// </summary>
		protected override string FormatLevel()
		{
			if(this.FixtureControlInfo != null)
			{
				var programmerLevel = this.FixtureControlInfo.ControlInfo.ProgrammerLevel;
				if(!this.InProgrammer && this.FixtureControlInfo.DefaultValues != null && programmerLevel.RangeValue.DisplayValue == this.FixtureControlInfo.DefaultValues.PowerOn.RangeValue.DisplayValue && programmerLevel.FunctionId == this.FixtureControlInfo.DefaultValues.PowerOn.FunctionId)
				{
					if(string.IsNullOrEmpty(this.ActivePlaybackCueName))
					{
						this.IsNumericValue = false;
					}
					return "-";
				}
				else if(programmerLevel.IsOff())
				{
					if(string.IsNullOrEmpty(this.ActivePlaybackCueName))
					{
						this.IsNumericValue = false;
					}
					return OffControlText;
				}
				else if(programmerLevel.IsOn())
				{
					if(string.IsNullOrEmpty(this.ActivePlaybackCueName))
					{
						this.IsNumericValue = false;
					}
					return OnControlText;
				}
				else
				{
					var format = this.SelectedFunctionDisplayFormat;
					// Only a format starting with '%' counts as numeric.
					this.IsNumericValue = format.Length > 0 && format[0] == '%';
					var formattedString = CFormatString.SPrintfUltraLight(this.NumberStyle, format, this.Level);
					if(!string.IsNullOrEmpty(formattedString))
					{
						// Trims '%' from both ends of the result, so "50%" would display as "50".
						return formattedString.Trim(new char[] { '%' });
					}
				}
			}

			// Reached when there is no fixture info or the formatted string is empty.
			return string.Empty;
		}

		/// <summary>
		/// Shows "-" unless the control is in the programmer with a fade time that is Off, On or
		/// strictly positive; a zero time also gives "-".
		/// </summary>
		protected override string FormatFadeTime()
		{
			if(!this.InProgrammer)
			{
				return "-";
			}
			else if(this.FadeTime == null)
			{
				return "-";
			}
			else if(this.FadeTime.Time.TimeType == AcwTimeUsage.Off)
			{
				return OffControlText;
			}
			else if(this.FadeTime.Time.TimeType == AcwTimeUsage.On)
			{
				return OnControlText;
			}
			else if(this.FadeTime.Time.HasValue)
			{
				if(this.FadeTime.Time.TimeValue > TimeSpan.Zero)
				{
					return this.FadeTime.ToString();
				}
			}

			return "-";
		}

		/// <summary>
		/// Same rules as FormatFadeTime, applied to the delay time.
		/// </summary>
		protected override string FormatDelayTime()
		{
			if(!this.InProgrammer)
			{
				return "-";
			}
			else if(this.DelayTime == null)
			{
				return "-";
			}
			else if(this.DelayTime.Time.TimeType == AcwTimeUsage.Off)
			{
				return OffControlText;
			}
			else if(this.DelayTime.Time.TimeType == AcwTimeUsage.On)
			{
				return OnControlText;
			}
			 else if(this.DelayTime.Time.HasValue)
			{
				if(this.DelayTime.Time.TimeValue > TimeSpan.Zero)
				{
					return this.DelayTime.ToString();
				}
			}

			return "-";
		}

		protected override void OnControlUpdated()
		{
			if(this.ControlInfo != null && this.ControlInfo.ControlInfo != null)
			{
				// How InProgrammer is derived depends on the style. Shapes use the effect editor's
				// shape info; Effects use whether a live pixel map effect runs on this control;
				// ProgrammerTimes use the times' flag; any other style uses the programmer level.
				switch(this.DisplayStyle)
				{
					case ControlDisplayStyles.Shapes:
						this.InProgrammer = this.ShapeInfo != null && this.ShapeInfo.EffectEditorShapeInformation != null ? this.ShapeInfo.EffectEditorShapeInformation.InProgrammer : false;
						break;

					case ControlDisplayStyles.Effects:
						{
							if(this.ControlHandle != null)
							{
								this.EffectAvailable = PixelMapEffect.IsFixtureControlRunningLiveEffect(this.ControlHandle.FixtureId, this.ControlInfo.ControlInfo.Id);
							}
							this.InProgrammer = this.EffectAvailable;
							break;
						}

					case ControlDisplayStyles.ProgrammerTimes:
						this.InProgrammer = this.ControlInfo.ControlInfo.Times.InProgrammer;
						break;

					default:
						// Normal case
						this.InProgrammer = this.ControlInfo.ControlInfo.ProgrammerLevel.IsInProgrammer();
						break;
				}

				this.Frozen = this.ControlInfo.ControlInfo.Frozen;

				if(this.DisplayStyle == ControlDisplayStyles.Levels)
				{
					// Only Levels style tracks the active playback and cue; every other style
					// clears them.
					this.SetActivePlaybackCue(this.ControlInfo.ControlInfo.ActivePlayback, this.ControlInfo.ControlInfo.ActiveCue);
				}
				else
				{
					this.ClearActivePlaybackInformation();
				}

				this.FadeTime = this.ControlInfo.ControlInfo.Times.Fade;
				this.DelayTime = this.ControlInfo.ControlInfo.Times.Delay;
			}
			else
			{
				this.InProgrammer = false;
				this.Frozen = false;
			}

			// Runs last so the base refresh sees the state set above.
			base.OnControlUpdated();
		}

		/// <summary>
		/// All four in/out time properties report Recorded usage regardless of the control's state.
		/// </summary>
		public override AcwTimeSpan FadeIn
		{
			get
			{
				return AcwTimeUsage.Recorded;
			}
		}

		public override AcwTimeSpan FadeOut
		{
			get
			{
				return AcwTimeUsage.Recorded;
			}
		}

		public override AcwTimeSpan DelayIn
		{
			get
			{
				return AcwTimeUsage.Recorded;
			}
		}

		public override AcwTimeSpan DelayOut
		{
			get
			{
				return AcwTimeUsage.Recorded;
			}
		}
		#endregion
	}
}
