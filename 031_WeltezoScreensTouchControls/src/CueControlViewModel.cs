/*
 * Drives one control's cell in a cue view: it turns the cue's live level for the control into
 * display text, and in the Levels style it adds a short second marker. The ViewTrackingOption
 * switch decides two things. It picks whether that marker shows the control's tracking type as a
 * letter or a crossfade "Xf" flag. It also picks whether tracking-blocked levels are shown as
 * tracked values or hidden. Fade and delay in-times come from the cue's own times, and the
 * out-times are always reported as Unused.
 */
namespace Weltezo.Screens.Touch.Controls {
	public class CueControlViewModel : ControlViewModelBase {
		public CueControlViewModel() {
		}

		protected override void OnControlUpdated() {
			base.OnControlUpdated();
		}

		/// <summary>
		/// Is null when ControlInfo is not the cue subtype; the members below check only
		/// ControlInfo for null and then dereference this, so any non-null ControlInfo must be a
		/// PlaybackCueControlStateInfo.
		/// </summary>
		public Titan.Controllers.Info.PlaybackCueControlStateInfo CueControlInfo
			=> ControlInfo as Titan.Controllers.Info.PlaybackCueControlStateInfo;

		private bool viewTrackingOption;

		public bool ViewTrackingOption {
			get {
				return viewTrackingOption;
			}
			// The option changes both the marker chosen in UpdateDisplayValue and how FormatLevel
			// treats tracking-blocked levels, so the control is re-updated before bindings are
			// notified.
			set {
				if (viewTrackingOption != value) {
					viewTrackingOption = value;
					OnControlUpdated();
					OnPropertyChanged(nameof(ViewTrackingOption));
				}
			}
		}

		/// <summary>
		/// Only the Levels style touches DualMode and DualValue; other styles leave them as they
		/// were. Example: tracking view on with Block tracking gives "B", and tracking view off on
		/// a crossfading cue gives "Xf".
		/// </summary>
		public override void UpdateDisplayValue() {
			if (DisplayStyle == ControlDisplayStyles.Levels) {
				if (ViewTrackingOption) {
					// With tracking view on, DualMode stays true even with no ControlInfo or an
					// unlisted tracking type, so the marker slot shows empty rather than
					// disappearing.
					DualMode = true;
					if (ControlInfo != null) {
						switch (ControlInfo.ControlInfo.Tracking) {
							case Acw.Titan.AcwTrackingType.Block:
								DualValue = "B";
								break;
							case Acw.Titan.AcwTrackingType.SoloIndex:
								DualValue = "S";
								break;
							case Acw.Titan.AcwTrackingType.CueOnly:
								DualValue = "C";
								break;
							default:
								DualValue = string.Empty;
								break;
						}
					} else {
						DualValue = string.Empty;
					}
				} else {
					if (ControlInfo != null && CueControlInfo.PlaybackCueControlInfo.XFade) {
						DualValue = "Xf";
						DualMode = true;
					} else {
						DualValue = string.Empty;
						DualMode = false;
					}
				}
			}

			// Runs after the dual fields are set, so the base update sees the new marker.
			base.UpdateDisplayValue();
		}

		/// <summary>
		/// Returns empty when there is no ControlInfo, and "-" when there is no live level, the
		/// level is NotFound, or it is tracking-blocked with tracking view off. That last case also
		/// sets HideControl.
		/// </summary>
		protected override string FormatLevel() {
			if (ControlInfo != null) {
				HideControl = false;
				if (!ControlInfo.ControlInfo.HasLiveLevel()) {
					IsTrackedValue = false;
					return "-";
				}
				// Source is a flag set, so each condition is tested by masking out its own bit.
				if ((ControlInfo.ControlInfo.LiveLevel.Source & Acw.Titan.ControlValueSource.NotFound) == Acw.Titan.ControlValueSource.NotFound) {
					IsTrackedValue = false;
					IsNumericValue = false;
					return "-";
				}
				var level = Level;

				// With tracking view on, a tracking-blocked level is still formatted but flagged
				// through IsTrackedValue instead of hidden.
				if (ViewTrackingOption) {
					if ((ControlInfo.ControlInfo.LiveLevel.Source & Acw.Titan.ControlValueSource.TrackingBlocked) == Acw.Titan.ControlValueSource.TrackingBlocked) {
						IsTrackedValue = true;
					} else {
						IsTrackedValue = false;
					}
				} else {
					if ((ControlInfo.ControlInfo.LiveLevel.Source & Acw.Titan.ControlValueSource.TrackingBlocked) == Acw.Titan.ControlValueSource.TrackingBlocked) {
						IsTrackedValue = false;
						IsNumericValue = false;
						HideControl = true;
						return "-";
					} else {
						HideControl = false;
						IsTrackedValue = false;
					}
				}
				var format = SelectedFunctionDisplayFormat;
				// Only a format whose first character is '%' counts as numeric; an empty format
				// does not.
				IsNumericValue = format.Length > 0 && format[0] == '%';
				string levelText = format;
				if (ControlInfo.ControlInfo.FunctionLegendLookup != null) {
					var functionId = ControlInfo.ControlInfo.LiveLevel.FunctionId;
					// A legend for the live function replaces the format text, and the format from
					// its first '%' onward is appended. Example: legend "Open" with format "%d"
					// gives "Open %d"; a format without '%' leaves just "Open".
					if (ControlInfo.ControlInfo.FunctionLegendLookup.TryGetValue(functionId, out Acw.Titan.AcwFixtureControlFunctionLookupValue lookupValue)) {
						levelText = lookupValue.Legend;
						int idx = format.IndexOf('%');
						if (idx >= 0) {
							levelText = levelText + " " + format.Substring(idx);
						}
					}
				}
				// The text is formatted with NumberStyle and the level, and any leading or
				// trailing '%' characters are trimmed from the result.
				string valueText = Titan.Controllers.CFormatString.SPrintfUltraLight(NumberStyle, levelText, level).Trim('%');
				// An off level is never numeric. Tracked values keep their number in front of
				// OffControlText, while others show OffControlText alone.
				if (ControlInfo.ControlInfo.LiveLevel.IsOff()) {
					IsNumericValue = false;
					return (IsTrackedValue ? valueText : string.Empty) + OffControlText;
				} else {
					return valueText;
				}
			}
			return string.Empty;
		}

		public override float Level => ControlInfo.ControlInfo.LiveLevel.RangeValue.DisplayValue;

		/// <summary>
		/// Unused when there is no info or no Fade entry, Disabled when the fade's TimeType is
		/// Disabled, and otherwise the fade time itself.
		/// </summary>
		public override Acw.Titan.AcwTimeSpan FadeIn {
			get {
				Acw.Titan.AcwTimeSpan fadeIn = Acw.Titan.AcwTimeUsage.Unused;
				if (ControlInfo != null && (CueControlInfo.PlaybackCueControlInfo.Times.Fade != null)) {
					if (CueControlInfo.PlaybackCueControlInfo.Times.Fade.Time.TimeType == Acw.Titan.AcwTimeUsage.Disabled) {
						fadeIn = Acw.Titan.AcwTimeUsage.Disabled;
					} else {
						fadeIn = CueControlInfo.PlaybackCueControlInfo.Times.Fade.Time;
					}
				}
				return fadeIn;
			}
		}

		public override Acw.Titan.AcwTimeSpan FadeOut => Acw.Titan.AcwTimeUsage.Unused;

		/// <summary>
		/// Same rules as FadeIn, applied to the cue's Delay entry.
		/// </summary>
		public override Acw.Titan.AcwTimeSpan DelayIn {
			get {
				Acw.Titan.AcwTimeSpan delayIn = Acw.Titan.AcwTimeUsage.Unused;
				if (ControlInfo != null && (CueControlInfo.PlaybackCueControlInfo.Times.Delay != null)) {
					if (CueControlInfo.PlaybackCueControlInfo.Times.Delay.Time.TimeType == Acw.Titan.AcwTimeUsage.Disabled) {
						delayIn = Acw.Titan.AcwTimeUsage.Disabled;
					} else {
						delayIn = CueControlInfo.PlaybackCueControlInfo.Times.Delay.Time;
					}
				}
				return delayIn;
			}
		}

		public override Acw.Titan.AcwTimeSpan DelayOut => Acw.Titan.AcwTimeUsage.Unused;

		/// <summary>
		/// Reads the same cue flag that produces the "Xf" marker in UpdateDisplayValue.
		/// </summary>
		public bool XFade {
			get {
				return ControlInfo != null && CueControlInfo.PlaybackCueControlInfo.XFade;
			}
		}
	}
}
