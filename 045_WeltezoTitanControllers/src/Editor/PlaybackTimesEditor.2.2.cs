/*
 * Holds the state of a partial menu editor for cue and playback timing. There is one MenuProperty
 * field per editable value: control, cue, flash, chase, link, move-in-dark, autoload and
 * programmer times, each built with its starting value. There are also converters that turn those
 * values into text. Every AcwTimeSpanConverter comes as a pair, one in DisplayFormat.Text and one
 * in DisplayFormat.Input, built with the same usage labels and DefaultTime. Two user-setting
 * handlers send changes on to the converter setup methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Models.Playbacks;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.General.Utilities;
using Weltezo.Screens.Layout;

namespace Weltezo.Titan.Controllers.Editor
{
	[MenuProvider("Playbacks.Editor.Times")]
	public partial class PlaybackTimesEditor : CueEditorItem, IPlaybackSelectionClient
	{
		#region Temps
		public MaskController Masks { get; set; }

		public PlaybackCueSelectionEditor CueSelection { get; set; }

        public HistoryController History { get; set; }

		/// <summary>
		/// EffectsProvider and PlaybackEffectsProvider both read the one Provider and cast it
		/// directly. Each getter therefore throws InvalidCastException unless Provider is of, or
		/// derives from, the named type. Nothing is cached, so every read casts again.
		/// </summary>
		public AcwEffectsProvider EffectsProvider
		{
			get { return (AcwEffectsProvider)Provider; }
		}
		public ApvPlaybackEffectsProvider PlaybackEffectsProvider
		{
			get { return (ApvPlaybackEffectsProvider)Provider; }
		}
		#endregion
		#region Parameters
		public string rootNamespace = string.Empty;
		#endregion
		#region Converters
		List<object> actionParameterComparisors = new List<object>();
		// Cue Time
		AcwTimeSpanEqualityConverter timeEqualityConverter = new AcwTimeSpanEqualityConverter();
		/// <summary>
		/// Built with no usage labels. timeInputConverter two lines down is the same converter in
		/// Input mode.
		/// </summary>
		AcwTimeSpanConverter timeConverter = new AcwTimeSpanConverter() { DisplayMode = AcwTimeSpanConverter.DisplayFormat.Text, };
		SecondsToAcwTimeSpanConverter secondsToTimeConverter = new SecondsToAcwTimeSpanConverter();
		AcwTimeSpanConverter timeInputConverter = new AcwTimeSpanConverter() { DisplayMode = AcwTimeSpanConverter.DisplayFormat.Input, };
		/// <summary>
		/// The single KeyValuePair gives the Unused usage the text "*". cueTimeInputConverter is
		/// built with the same pair and differs only in DisplayMode.
		/// </summary>
		AcwTimeSpanConverter cueTimeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unused, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.Text, };
		AcwTimeSpanConverter cueTimeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unused, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.Input, };
		/// <summary>
		/// Four usage labels are passed, and Unknown and AsOut both carry "Cue Time". DefaultTime
		/// is Disabled here, where the cue in and out converters use Global and AsIn. The next line
		/// differs only in DisplayMode, so a label edited here is not changed there.
		/// </summary>
		AcwTimeSpanConverter autoloadTimeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Global, "Target Time"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unknown, "Cue Time"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.AsOut, "Cue Time"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unused, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.Text, DefaultTime = AcwTimeSpan.Disabled, };
		AcwTimeSpanConverter autoloadTimeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Global, "Target Time"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unknown, "Cue Time"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.AsOut, "Cue Time"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unused, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.Input, DefaultTime = AcwTimeSpan.Disabled, };
		/// <summary>
		/// AsIn carries the text "0.0" here and DefaultTime is Global. The out converters below
		/// instead default to AsIn.
		/// </summary>
		AcwTimeSpanConverter cueInTimeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unused, "*"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.AsIn, "0.0")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.Text, DefaultTime = AcwTimeSpan.Global, };
		AcwTimeSpanConverter cueInTimeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unused, "*"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.AsIn, "0.0")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.Input, DefaultTime = AcwTimeSpan.Global, };
		AcwTimeSpanConverter cueOutTimeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unused, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.Text, DefaultTime = AcwTimeSpan.AsIn, };
		AcwTimeSpanConverter cueOutTimeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unused, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.Input, DefaultTime = AcwTimeSpan.AsIn, };
		/// <summary>
		/// The AsIn usage carries the text "AsOut". DefaultTime AsIn matches the starting value of
		/// the flashOutTime property.
		/// </summary>
		AcwTimeSpanConverter flashOutTimeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.AsIn, "AsOut"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unused, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.Text, DefaultTime = AcwTimeSpan.AsIn, };
		AcwTimeSpanConverter flashOutTimeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.AsIn, "AsOut"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.Unused, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.Input, DefaultTime = AcwTimeSpan.AsIn, };

		#endregion

		#region PlaybackSelectionEditor Properties
		#region ControlTimes
		/// <summary>
		/// The editor starts on the Fade control time. editControlName and captionText start empty.
		/// </summary>
		MenuProperty<ControlTimes> activeControlTime = new MenuProperty<ControlTimes>(ControlTimes.Fade);
		MenuProperty<string> editControlName = new MenuProperty<string>(String.Empty);

		MenuProperty<string> captionText = new MenuProperty<string>(String.Empty);
		MenuProperty<bool> editingGroups = new MenuProperty<bool>(false);
		MenuProperty<bool> programmerEditingGroups = new MenuProperty<bool>(false);
		MenuProperty<bool> controlTimesProgrammerChanged = new MenuProperty<bool>(false);

		/// <summary>
		/// The programmer delay and fade values each have a matching Changed flag that starts
		/// false. All four control times start at the AcwTimeSpan converted from
		/// AcwTimeUsage.Unknown.
		/// </summary>
		MenuProperty<AcwTimeSpan> programmerControlDelayTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.Unknown);
		MenuProperty<bool> programmerControlDelayTimeChanged = new MenuProperty<bool>(false);

		MenuProperty<AcwTimeSpan> programmerControlFadeTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.Unknown);
		MenuProperty<bool> programmerControlFadeTimeChanged = new MenuProperty<bool>(false);

		MenuProperty<AcwTimeSpan> controlDelayTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.Unknown);
		MenuProperty<AcwTimeSpan> controlFadeTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.Unknown);
		#endregion
		#region CueProperties
		MenuProperty<CueProperties> contextCueProperty = new MenuProperty<CueProperties>(CueProperties.None);
		MenuProperty<CueProperties> previousSelectedCueProperty = new MenuProperty<CueProperties>(CueProperties.None);

		MenuProperty<EditorPlaybackProperties> selectedPlaybackProperty = new MenuProperty<EditorPlaybackProperties>(EditorPlaybackProperties.None);

		/// <summary>
		/// CoerceCallback clamps to MinValue and MaxValue. For 4000, Math.Min(3600, 4000) gives
		/// 3600 and Math.Max(0, 3600) keeps it. For -5, Math.Min keeps -5 and Math.Max raises it to
		/// 0.
		/// </summary>
		MenuProperty<float> playbackSpeed = new MenuProperty<float>(60)
		{
			DisplayName = "Speed",
			FormatString = "0",
			DefaultValue = 60,
			MinValue = 0,
			MaxValue = 3600,
			CoerceCallback = v => Math.Max(0, Math.Min(3600, v)),
		};
		/// <summary>
		/// Kept as a fraction from 0 to 1. For example, 1.4 becomes Math.Min(1, 1.4) = 1, and -0.2
		/// becomes Math.Max(0, -0.2) = 0. chaseFixtureOverlap, cueFixtureOverlap and
		/// programmerCueFixtureOverlap use the same clamp.
		/// </summary>
		MenuProperty<float> chaseXFade = new MenuProperty<float>(1)
		{
			DisplayName = "XFade",
			FormatString = "0%",
			DefaultValue = 1,
			MinValue = 0,
			MaxValue = 1,
			CoerceCallback = v => Math.Max(0, Math.Min(1, v)),
		};
		MenuProperty<AcwBeatCount> chaseBeatCountProperty = new MenuProperty<AcwBeatCount>(AcwBeatCount.ChaseSteps);
		MenuProperty<double> chaseSpeedMultiplierProperty = new MenuProperty<double>(1)
		{
			DisplayName = "Speed Multiplier",
		};

		/// <summary>
		/// The starting value and DefaultValue are the same AsOut-derived time.
		/// programmerReleaseTime further down is set up identically.
		/// </summary>
		MenuProperty<AcwTimeSpan> playbackReleaseTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.AsOut)
		{
			DisplayName = "Release Time",
			DefaultValue = (AcwTimeSpan)AcwTimeUsage.AsOut,
		};

		MenuProperty<float> chaseFixtureOverlap = new MenuProperty<float>(1)
		{
			DisplayName = "Fixture Overlap",
			FormatString = "0%",
			DefaultValue = 1,
			MinValue = 0,
			MaxValue = 1,
			CoerceCallback = v => Math.Max(0, Math.Min(1, v)),
		};
		MenuProperty<AcwChaseGlobalLink> chaseGlobalLink = new MenuProperty<AcwChaseGlobalLink>(AcwChaseGlobalLink.On);
		/// <summary>
		/// Both flash times start at AsIn and also use it as DefaultValue.
		/// </summary>
		MenuProperty<AcwTimeSpan> flashInTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn)
		{
			DisplayName = "Flash In Time",
			DefaultValue = AcwTimeSpan.AsIn,
		};
		MenuProperty<AcwTimeSpan> flashOutTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn)
		{
			DisplayName = "Flash Out Time",
			DefaultValue = AcwTimeSpan.AsIn,
		};
		/// <summary>
		/// In times start at TimeSpan.Zero, which reaches AcwTimeSpan through a conversion from
		/// TimeSpan. Out times start at AsIn. The programmerCue fields below repeat this pattern
		/// with AcwTimeSpan.Zero.
		/// </summary>
		MenuProperty<AcwTimeSpan> cueDelayInTime = new MenuProperty<AcwTimeSpan>(TimeSpan.Zero);
		MenuProperty<AcwTimeSpan> cueFadeInTime = new MenuProperty<AcwTimeSpan>(TimeSpan.Zero);
		MenuProperty<AcwTimeSpan> cueDelayOutTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn);
		MenuProperty<AcwTimeSpan> cueFadeOutTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn);
		MenuProperty<float> cueFixtureOverlap = new MenuProperty<float>(1)
		{
			DisplayName = "Fixture Overlap",
			FormatString = "0%",
			DefaultValue = 1,
			MinValue = 0,
			MaxValue = 1,
			CoerceCallback = v => Math.Max(0, Math.Min(1, v)),
		};
		/// <summary>
		/// Each editor instance gets its own ObservableLinkValue object as the starting offset.
		/// </summary>
		MenuProperty<ObservableLinkValue> cueLinkOffset = new MenuProperty<ObservableLinkValue>(new ObservableLinkValue()) { DisplayName = "CueLink Offset", };
		MenuProperty<AcwLinkOffsetType> cueLinkOffsetType = new MenuProperty<AcwLinkOffsetType>(AcwLinkOffsetType.Time);
		MenuProperty<AcwLinkType> cueLink = new MenuProperty<AcwLinkType>(AcwLinkType.As_PB);
		MenuProperty<AcwCueMode> cueMode = new MenuProperty<AcwCueMode>(AcwCueMode.Normal);
		MenuProperty<AcwTrackingType> cueTracking = new MenuProperty<AcwTrackingType>(AcwTrackingType.Track);
		/// <summary>
		/// bool? lets this and the other nullable flags hold null as well as true and false.
		/// </summary>
		MenuProperty<bool?> disabled = new MenuProperty<bool?>(false);
		MenuProperty<string> cueLegend = new MenuProperty<string>(String.Empty);
		MenuProperty<bool?> cuePreload = new MenuProperty<bool?>(false);
		MenuProperty<AcwMoveInDarkMode> cueMoveInDark = new MenuProperty<AcwMoveInDarkMode>(AcwMoveInDarkMode.Default);
		MenuProperty<float> cueMoveInDarkTrigger = new MenuProperty<float>(0);
		MenuProperty<bool?> cueMoveInDarkInhibit = new MenuProperty<bool?>(false);
		MenuProperty<AcwTimeSpan> cueMoveInDarkDelay = new MenuProperty<AcwTimeSpan>(TimeSpan.Zero);
		MenuProperty<AcwTimeSpan> cueMoveInDarkFade = new MenuProperty<AcwTimeSpan>(TimeSpan.Zero);

		/// <summary>
		/// Seven flags, all false at start, one each for fade in, delay in, fade out, delay out,
		/// fixture overlap, and the move-in-dark fade and delay.
		/// </summary>
		MenuProperty<bool> fadeInProgrammer = new MenuProperty<bool>(false);
		MenuProperty<bool> delayInProgrammer = new MenuProperty<bool>(false);
		MenuProperty<bool> fadeOutInProgrammer = new MenuProperty<bool>(false);
		MenuProperty<bool> delayOutInProgrammer = new MenuProperty<bool>(false);
		MenuProperty<bool> fixtureOverlapInProgrammer = new MenuProperty<bool>(false);
		MenuProperty<bool> moveInDarkFadeInProgrammer = new MenuProperty<bool>(false);
		MenuProperty<bool> moveInDarkDelayInProgrammer = new MenuProperty<bool>(false);

		MenuProperty<AcwTimeSpan> cueAutoloadDelay = new MenuProperty<AcwTimeSpan>(TimeSpan.Zero);
		MenuProperty<AcwTimeSpan> cueAutoloadFade = new MenuProperty<AcwTimeSpan>(TimeSpan.Zero);
		MenuProperty<AcwTimeSpan> cueAutoloadFadeOut = new MenuProperty<AcwTimeSpan>(TimeSpan.Zero);

		/// <summary>
		/// The curve index starts at -1 while curveName starts empty.
		/// </summary>
		MenuProperty<int> cueCurve = new MenuProperty<int>(-1);
		MenuProperty<string> curveName = new MenuProperty<string>(String.Empty);
		MenuProperty<string> cueNotes = new MenuProperty<string>(String.Empty);

		MenuProperty<double> cueSpeedMultiplierProperty = new MenuProperty<double>(1);
		#endregion

		#region Converters

		/// <summary>
		/// A new converter is built on every read. ClearValue is ActionParameter.MultipleValues.
		/// The aliases map ActionNotMonitored and MultipleValues to resource strings.
		/// </summary>
		public FloatMenuPropertyConverter cueFixtureOverlapConverter
		{
			get { return new FloatMenuPropertyConverter { ClearValue = ActionParameter.MultipleValues, Aliases = new Dictionary<object, string>() { { ActionParameter.ActionNotMonitored, Resources.Text.XfadeOverlapOptions.NotSet }, { ActionParameter.MultipleValues, Resources.Text.MiscOptions.Multi }, }, }; }
		}

		/// <summary>
		/// The two instances differ only in ShowPrefix, true for display and false for input.
		/// </summary>
		SpeedMultiplierConverter speedMultiplierConverter = new SpeedMultiplierConverter() { ShowPrefix = true };
		SpeedMultiplierConverter speedMultiplierInputConverter = new SpeedMultiplierConverter() { ShowPrefix = false };

		/// <summary>
		/// Negative floats are aliases: -3 "Not Set", -2 "Global", -7 "*", -5 "Off". ClearValue -2
		/// is the value labelled "Global". The input converter below has no -3 entry and no Units.
		/// </summary>
		FloatMenuPropertyConverter overlapTestConverter = new FloatMenuPropertyConverter { ClearValue = -2, Units = "%", Aliases = new Dictionary<object, string>() { { -3f, "Not Set" }, { -2f, "Global" }, { -7f, "*" }, { -5f, "Off" }, }, };

		FloatMenuPropertyConverter overlapTestInputConverter = new FloatMenuPropertyConverter { ClearValue = -2, Aliases = new Dictionary<object, string>() { { -2f, "Global" }, { -7f, "*" }, { -5f, "Off" }, }, };

		/// <summary>
		/// The field type is FloatMenuPropertyConverter but the instance is a LinkValueConverter.
		/// ClearValue -1 is the value aliased "Not Set". The input twin differs only in UseUnits
		/// being false.
		/// </summary>
		FloatMenuPropertyConverter linkOffsetConverter = new LinkValueConverter { UseUnits = true, ClearValue = -1, Aliases = new Dictionary<object, string>() { { -1f, "Not Set" }, { -2f, "Global" }, }, };

		FloatMenuPropertyConverter linkOffsetInputConverter = new LinkValueConverter { UseUnits = false, ClearValue = -1, Aliases = new Dictionary<object, string>() { { -1f, "Not Set" }, { -2f, "Global" }, }, };

		/// <summary>
		/// speedConverter and speedInputConverter are separate instances created with identical
		/// settings.
		/// </summary>
		SpeedConverter speedConverter = new SpeedConverter();

		SpeedConverter speedInputConverter = new SpeedConverter();

		/// <summary>
		/// ClearValue 0 has no alias, while -2 shows as "Global". xFadeInputConverter has neither
		/// Units nor aliases.
		/// </summary>
		FloatMenuPropertyConverter xFadeConverter = new FloatMenuPropertyConverter { ClearValue = 0, Units = "%", Aliases = new Dictionary<object, string>() { { -2f, "Global" }, }, };

		FloatMenuPropertyConverter xFadeInputConverter = new FloatMenuPropertyConverter { ClearValue = 0, };

		/// <summary>
		/// A new converter is built on every read. DisplayCondition reads cueMoveInDark.Value each
		/// time it runs, so it follows later mode changes and is true only for
		/// AcwMoveInDarkMode.Enabled. ActionParameter keys are cast to float here, unlike in
		/// cueFixtureOverlapConverter.
		/// </summary>
		FloatMenuPropertyConverter cueMoveInDarkTriggerConverter
		{
			get { return new FloatMenuPropertyConverter { ScaleFactor = 100, Units = "%", FormatString = "0.0", ClearValue = (float)ActionParameter.ActionNotMonitored, Aliases = new Dictionary<object, string>() { { (float)ActionParameter.ActionNotMonitored, "---" }, { (float)ActionParameter.MultipleValues, Resources.Text.MiscOptions.Multi }, }, DisplayCondition = () => cueMoveInDark.Value == AcwMoveInDarkMode.Enabled }; }
		}

		/// <summary>
		/// Same as the text converter above except that no FormatString is set.
		/// </summary>
		FloatMenuPropertyConverter cueMoveInDarkTriggerInputConverter
		{
			get { return new FloatMenuPropertyConverter { ScaleFactor = 100, Units = "%", ClearValue = (float)ActionParameter.ActionNotMonitored, Aliases = new Dictionary<object, string>() { { (float)ActionParameter.ActionNotMonitored, "---" }, { (float)ActionParameter.MultipleValues, Resources.Text.MiscOptions.Multi }, }, DisplayCondition = () => cueMoveInDark.Value == AcwMoveInDarkMode.Enabled }; }
		}

		CuePropertyToColumnConverter cuePropertyToColumnConverter = new CuePropertyToColumnConverter();
		#endregion
		#endregion

		#region Constants
		/// <summary>
		/// Starts false.
		/// </summary>
		MenuProperty<bool> programmerTimesEditModeProperty = new MenuProperty<bool>(false);
		#endregion

		InvokeQueue infoTimeThread = new InvokeQueue();

		#region Programmer 'Now' Values for Editing in the Programmer
		/// <summary>
		/// Programmer copies of the cue times. They start with the same values as cueDelayInTime
		/// through cueFadeOutTime: zero for the in times and AsIn for the out times.
		/// </summary>
		MenuProperty<AcwTimeSpan> programmerCueDelayInTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Zero);
		MenuProperty<AcwTimeSpan> programmerCueFadeInTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Zero);
		MenuProperty<AcwTimeSpan> programmerCueDelayOutTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn);
		MenuProperty<AcwTimeSpan> programmerCueFadeOutTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn);
		MenuProperty<float> programmerCueFixtureOverlap = new MenuProperty<float>(1) 
		{
			DisplayName = "Fixture Overlap",
			FormatString = "0%",
			DefaultValue = 1,
			MinValue = 0,
			MaxValue = 1,
			CoerceCallback = v => Math.Max(0, Math.Min(1, v)),
		};
		MenuProperty<AcwTimeSpan> programmerReleaseTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.AsOut)
		{
			DisplayName = "Release Time",
			DefaultValue = (AcwTimeSpan)AcwTimeUsage.AsOut,
		};
		#endregion

		#region Event Handlers
		/// <summary>
		/// Ignores sender and event arguments and passes every change on to SetConverterTempoUnits.
		/// </summary>
		void UserSettingsTempoUnits_ValueChanged(object sender, EventArgs e)
		{
			SetConverterTempoUnits();
		}

		/// <summary>
		/// Likewise passes every change of the time code display setting to
		/// SetConvertesrTimeCodeDisplayMode.
		/// </summary>
		void UserSettingsTimeCodeDisplayMode_ValueChanged(object sender, EventArgs e)
		{
			SetConvertesrTimeCodeDisplayMode();
		}

		void selection_FirstSelectedChanged(object sender, EventArgs e)
		{
		}
		#endregion
	}
}
