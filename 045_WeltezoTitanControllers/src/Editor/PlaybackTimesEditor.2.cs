/*
 * Holds the constructor and the menu-facing state of the playback timing editor: one MenuProperty
 * per editable playback, chase, flash and cue timing value, plus paired display and input
 * converters that turn those values, including sentinel values such as MixedTime or negative float
 * codes, into menu text. The constructor stores the controllers, hooks selection, tempo-unit,
 * time-code and chase-speed events, and fills actionParameterComparisors. Each entry pairs a cue
 * MenuProperty with a selector that reads the matching value from a PlaybackCueHandle, and with
 * the value used when the selected handles differ. The sentinels chosen in those selectors line up
 * with the aliases declared in the converters further down, so the two must be changed together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Keyboard;
using Weltezo.Titan.Controllers.Editor.Control;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Menus.Custom.Playbacks;
using Weltezo.Menus;
using Weltezo.General.Utilities;
using Weltezo.Titan.Utilities;

namespace Weltezo.Titan.Controllers.Editor
{
  /// <summary>
  /// Represents the pseudo 'Playback > Times' editor for timing control
  /// </summary>
  public partial class PlaybackTimesEditor : CueEditorItem, Playbacks.IPlaybackSelectionClient
  {
    public PlaybackTimesEditor(FixtureController fixtures, PlaybackController playbacks, CueFixtureSelectionEditor selection, PlaybackCueSelectionEditor cueSelection, MaskController masks, HistoryController history)
      : base(fixtures, playbacks, selection)
    {
      // Stored before RegisterInterfaces and the event hookups run, so any handler or registration
      // that reads these controllers finds them set.
      Masks = masks;
      CueSelection = cueSelection;
      History = history;

      // The same playbacks instance goes to the base constructor; keeping it here as well gives
      // the chase-speed subscription at the end of the constructor a non-null controller.
      PlaybackController = playbacks;

      RegisterInterfaces();

      // Any change of the selection's context control is routed to selection_FirstSelectedChanged.
      selection.ContextControlChanged += new EventHandler(selection_FirstSelectedChanged);

      // The display speed converter shows units and the input converter does not, so an edit field
      // receives a bare number while the read-out keeps its unit suffix.
      speedConverter.ShowUnits = true;
      speedInputConverter.ShowUnits = false;
      // Applies the current tempo-unit setting once at construction; the ValueChanged subscription
      // on the next line repeats the call for every later change of UserSettings.TempoUnits.
      SetConverterTempoUnits();
      Provider.GetProperty("UserSettings.TempoUnits").ValueChanged += new EventHandler(UserSettingsTempoUnits_ValueChanged);
      // Same pattern as the tempo units: apply the time-code display mode now, then follow
      // UserSettings.TimeCodeDisplayMode through its ValueChanged event.
      SetConvertesrTimeCodeDisplayMode();
      Provider.GetProperty("UserSettings.TimeCodeDisplayMode").ValueChanged += new EventHandler(UserSettingsTimeCodeDisplayMode_ValueChanged);

      // Each selector resolves a handle in three steps. Programmer-sourced timing yields
      // ProgrammerTime, otherwise the cue's own value, and a handle whose Info is null yields
      // AsIn. For example, a cue whose Delay.Source includes ProgrammerValue reports
      // ProgrammerTime even when Delay.Value holds 2s. The last argument, MixedTime, is the value
      // the cue time converters display as "*".
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueDelayInTime, Info => { return ((PlaybackCueHandle)Info).Info != null && ((PlaybackCueHandle)Info).Info.Cue.Delay.Source.HasFlag(AcwControlSource.ProgrammerValue) ? (AcwTimeSpan)AcwTimeUsage.ProgrammerTime : ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.Delay.Value : (AcwTimeSpan)AcwTimeUsage.AsIn; }, (AcwTimeSpan)AcwTimeUsage.MixedTime));
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueFadeInTime, Info => { return ((PlaybackCueHandle)Info).Info != null && ((PlaybackCueHandle)Info).Info.Cue.Fade.Source.HasFlag(AcwControlSource.ProgrammerValue) ? (AcwTimeSpan)AcwTimeUsage.ProgrammerTime : ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.Fade.Value : (AcwTimeSpan)AcwTimeUsage.AsIn; }, (AcwTimeSpan)AcwTimeUsage.MixedTime));
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueDelayOutTime, Info => { return ((PlaybackCueHandle)Info).Info != null && ((PlaybackCueHandle)Info).Info.Cue.DelayOut.Source.HasFlag(AcwControlSource.ProgrammerValue) ? (AcwTimeSpan)AcwTimeUsage.ProgrammerTime : ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.DelayOut.Value : (AcwTimeSpan)AcwTimeUsage.AsIn; }, (AcwTimeSpan)AcwTimeUsage.MixedTime));
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueFadeOutTime, Info => { return ((PlaybackCueHandle)Info).Info != null && ((PlaybackCueHandle)Info).Info.Cue.FadeOut.Source.HasFlag(AcwControlSource.ProgrammerValue) ? (AcwTimeSpan)AcwTimeUsage.ProgrammerTime : ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.FadeOut.Value : (AcwTimeSpan)AcwTimeUsage.AsIn; }, (AcwTimeSpan)AcwTimeUsage.MixedTime));

      // Overlap uses float codes in place of time sentinels. Programmer-sourced gives -5 ("Off"),
      // a null Info gives -3 ("Not Set") and the mixed value is -7 ("*"), all matching the
      // overlapTestConverter aliases. A real overlap of 0.5 passes through as 0.5.
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, float>(cueFixtureOverlap, Info => { return ((PlaybackCueHandle)Info).Info != null && ((PlaybackCueHandle)Info).Info.Cue.FixtureOverlap.Source.HasFlag(AcwControlSource.ProgrammerValue) ? -5f : ((PlaybackCueHandle)Info).Info != null ? (float)((PlaybackCueHandle)Info).Info.Cue.FixtureOverlap.Value : -3f; }, -7f));

      // Link and link offset have no programmer branch. A null Info gives Wait, while the value
      // paired for differing handles is Follow.
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwLinkType>(cueLink, Info => { return ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.Link : AcwLinkType.Wait; }, AcwLinkType.Follow));
      // A new ObservableLinkValue is built for every handle read, from the cue's LinkOffset or
      // empty when Info is null.
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, ObservableLinkValue>(cueLinkOffset, Info => { return ((PlaybackCueHandle)Info).Info != null ? new ObservableLinkValue(((PlaybackCueHandle)Info).Info.Cue.LinkOffset) : new ObservableLinkValue(); }, new ObservableLinkValue()));

      // The move-in-dark delay and fade follow the same programmer / value / AsIn resolution as
      // the cue delay and fade above.
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueMoveInDarkDelay, Info => { return ((PlaybackCueHandle)Info).Info != null && ((PlaybackCueHandle)Info).Info.Cue.MoveInDarkDelay.Source.HasFlag(AcwControlSource.ProgrammerValue) ? (AcwTimeSpan)AcwTimeUsage.ProgrammerTime : ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.MoveInDarkDelay.Value : (AcwTimeSpan)AcwTimeUsage.AsIn; }, (AcwTimeSpan)AcwTimeUsage.MixedTime));
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueMoveInDarkFade, Info => { return ((PlaybackCueHandle)Info).Info != null && ((PlaybackCueHandle)Info).Info.Cue.MoveInDarkFade.Source.HasFlag(AcwControlSource.ProgrammerValue) ? (AcwTimeSpan)AcwTimeUsage.ProgrammerTime : ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.MoveInDarkFade.Value : (AcwTimeSpan)AcwTimeUsage.AsIn; }, (AcwTimeSpan)AcwTimeUsage.MixedTime));
      // With a null Info, the mode reads Global and the trigger reads -3. Their paired values are
      // None and -7.
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwMoveInDarkMode>(cueMoveInDark, Info => { return ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.MoveInDark : AcwMoveInDarkMode.Global; }, AcwMoveInDarkMode.None));
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, float>(cueMoveInDarkTrigger, Info => { return ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.MoveInDarkTrigger : -3f; }, -7f));
      // For the nullable booleans, a missing Info reads as false and the paired value is null.
      // That is why cueMoveInDarkInhibit and disabled are declared as bool?.
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, bool?>(cueMoveInDarkInhibit, Info => { return ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.MoveInDarkInhibit : false; }, default(bool?)));
      
      // Tracking reads Global when Info is null and pairs with FromCurrent.
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTrackingType>(cueTracking, Info => { return ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.Tracking : AcwTrackingType.Global; }, AcwTrackingType.FromCurrent));

      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, bool?>(disabled, Info => { return ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.Disabled : false; }, default(bool?)));

      // Autoload times skip the ProgrammerValue check and read the cue value directly. When Info
      // is null they fall back to AcwTimeSpan.Global rather than AsIn.
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueAutoloadDelay, Info => { return ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.AutoloadDelay.Value : AcwTimeSpan.Global; }, (AcwTimeSpan)AcwTimeUsage.MixedTime));
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueAutoloadFade, Info => { return ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.AutoloadFade.Value : AcwTimeSpan.Global; }, (AcwTimeSpan)AcwTimeUsage.MixedTime));
      actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueAutoloadFadeOut, Info => { return ((PlaybackCueHandle)Info).Info != null ? ((PlaybackCueHandle)Info).Info.Cue.AutoloadFadeOut.Value : AcwTimeSpan.Global; }, (AcwTimeSpan)AcwTimeUsage.MixedTime));

      // Subscribed last, once PlaybackController has been assigned.
      PlaybackController.Chases.ChaseSpeedIncremented += Chases_ChaseSpeedIncremented;
    }


    #region Public Properties

    string rootNamespace = string.Empty;

    #endregion Public Properties

    #region Menu Properties

    /// <summary>
    /// Typed as object because the entries are ActionParameterTestMultipleValues instances closed
    /// over different value types (AcwTimeSpan?, float, bool?, enums, ObservableLinkValue).
    /// </summary>
    List<object> actionParameterComparisors = new List<object>();

    AcwTimeSpanEqualityConverter timeEqualityConverter = new AcwTimeSpanEqualityConverter();

    /// <summary>
    /// The time converters come in pairs. The FloatAsTime instance formats values for display, and
    /// the FloatAsTimeInput twin formats the same value for an edit field.
    /// </summary>
    AcwTimeSpanConverter timeConverter = new AcwTimeSpanConverter() { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTime };
    SecondsToAcwTimeSpanConverter secondsToTimeConverter = new SecondsToAcwTimeSpanConverter();
    AcwTimeSpanConverter timeInputConverter = new AcwTimeSpanConverter() { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTimeInput };
    /// <summary>
    /// Cue time converters render the MixedTime sentinel as "*", so a selection of cues with
    /// differing times shows a single asterisk.
    /// </summary>
    AcwTimeSpanConverter cueTimeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.MixedTime, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTime };
    AcwTimeSpanConverter cueTimeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.MixedTime, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTimeInput };
    /// <summary>
    /// The release-time pair labels CueHandle as "Playback" and uses CueHandle as its default time,
    /// the same value playbackReleaseTime starts with.
    /// </summary>
    AcwTimeSpanConverter playbackGroupReleaseTimeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.MixedTime, "*"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.CueHandle, "Playback")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTime, DefaultTime = (AcwTimeSpan)AcwTimeUsage.CueHandle };
    AcwTimeSpanConverter playbackGroupReleaseTimeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.MixedTime, "*"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.CueHandle, "Playback")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTimeInput, DefaultTime = (AcwTimeSpan)AcwTimeUsage.CueHandle };
    /// <summary>
    /// Autoload converters label both PlaybackCueHandle and CueHandle as "Cue Time" and GroupHandle
    /// as "Target Time". Their default is Disabled.
    /// </summary>
    AcwTimeSpanConverter autoloadTimeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.GroupHandle, "Target Time"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.PlaybackCueHandle, "Cue Time"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.CueHandle, "Cue Time"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.MixedTime, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTime, DefaultTime = AcwTimeSpan.Disabled };
    AcwTimeSpanConverter autoloadTimeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.GroupHandle, "Target Time"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.PlaybackCueHandle, "Cue Time"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.CueHandle, "Cue Time"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.MixedTime, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTimeInput, DefaultTime = AcwTimeSpan.Disabled };
    /// <summary>
    /// In-time converters show AsIn as "0.0" and default to Global. This matters because the cue
    /// selectors above return AsIn for a handle without Info.
    /// </summary>
    AcwTimeSpanConverter cueInTimeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.MixedTime, "*"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.AsIn, "0.0")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTime, DefaultTime = AcwTimeSpan.Global };
    AcwTimeSpanConverter cueInTimeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.MixedTime, "*"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.AsIn, "0.0")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTimeInput, DefaultTime = AcwTimeSpan.Global };
    /// <summary>
    /// Out-time converters default to AsIn, matching the AsIn initial value of cueDelayOutTime and
    /// cueFadeOutTime.
    /// </summary>
    AcwTimeSpanConverter cueOutTimeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.MixedTime, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTime, DefaultTime = AcwTimeSpan.AsIn };
    AcwTimeSpanConverter cueOutTimeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.MixedTime, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTimeInput, DefaultTime = AcwTimeSpan.AsIn };
    /// <summary>
    /// Flash-out shows AsIn under the label "AsOut".
    /// </summary>
    AcwTimeSpanConverter flashOutTimeConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.AsIn, "AsOut"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.MixedTime, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTime, DefaultTime = AcwTimeSpan.AsIn };
    AcwTimeSpanConverter flashOutTimeInputConverter = new AcwTimeSpanConverter(new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.AsIn, "AsOut"), new KeyValuePair<AcwTimeUsage, string>(AcwTimeUsage.MixedTime, "*")) { DisplayMode = AcwTimeSpanConverter.DisplayFormat.FloatAsTimeInput, DefaultTime = AcwTimeSpan.AsIn };

    /// <summary>
    /// Alias table for the overlap codes: -3 Not Set, -2 Global, -7 mixed, -5 programmer/Off.
    /// ClearValue -2 means clearing yields Global.
    /// </summary>
    FloatMenuPropertyConverter overlapTestConverter = new FloatMenuPropertyConverter() { ClearValue = -2, Units = "%", Aliases = new Dictionary<object, string> { { -3f, "Not Set" }, { -2f, "Global" }, { -7f, "*" }, { -5f, "Off" } } };
    /// <summary>
    /// The input twin has no units and no "Not Set" alias, so -3 has no alias here.
    /// </summary>
    FloatMenuPropertyConverter overlapTestInputConverter = new FloatMenuPropertyConverter() { ClearValue = -2, Aliases = new Dictionary<object, string> { { -2f, "Global" }, { -7f, "*" }, { -5f, "Off" } } };

    /// <summary>
    /// Both speed converters are bounded by the same MaxChaseSpeedValue that clamps playbackSpeed.
    /// Their unit display is set in the constructor.
    /// </summary>
    SpeedConverter speedConverter = new SpeedConverter(MaxChaseSpeedValue);
    SpeedConverter speedInputConverter = new SpeedConverter(MaxChaseSpeedValue);
    /// <summary>
    /// XFade display maps -2 to "Global"; clearing either twin yields 0.
    /// </summary>
    FloatMenuPropertyConverter xFadeConverter = new FloatMenuPropertyConverter() { ClearValue = 0, Units = "%", Aliases = new Dictionary<object, string> { { -2f, "Global" } } };
    FloatMenuPropertyConverter xFadeInputConverter = new FloatMenuPropertyConverter() { ClearValue = 0 };

    CuePropertyToColumnConverter cuePropertyToColumnConverter = new Playbacks.CuePropertyToColumnConverter();
    /// <summary>
    /// Link offsets use -1 for Not Set (also the clear value) and -2 for Global; only the display
    /// twin shows units.
    /// </summary>
    LinkValueConverter linkOffsetConverter = new LinkValueConverter() { UseUnits = true, ClearValue = -1f, Aliases = new Dictionary<object, string>() { { -1f, "Not Set" }, { -2f, "Global" } }};
    LinkValueConverter linkOffsetInputConverter = new LinkValueConverter() { UseUnits=false, ClearValue = -1f, Aliases = new Dictionary<object, string>() { { -1f, "Not Set" }, { -2f, "Global" } } };

    /// <summary>
    /// The multiplier pair differs only in ShowPrefix, with the prefix kept for display and dropped
    /// for input.
    /// </summary>
    SpeedMultiplierConverter speedMultiplierConverter = new SpeedMultiplierConverter() { ShowPrefix = true };
    SpeedMultiplierConverter speedMultiplierInputConverter = new SpeedMultiplierConverter() { ShowPrefix = false };

    /// <summary>
    /// Clearing the effect speed multiplier returns it to 1.
    /// </summary>
    FloatMenuPropertyConverter PlaybackEffectSpeedMultiplierConverter = new FloatMenuPropertyConverter() { ClearValue = 1f, Units = "%" };

    MenuProperty<ControlTimes> activeControlTime = new MenuProperty<ControlTimes>(ControlTimes.Fade);

    MenuProperty<string> editControlName = new MenuProperty<string>(string.Empty);
    
    MenuProperty<string> captionText = new MenuProperty<string>(string.Empty);

    MenuProperty<bool> editingGroups = new MenuProperty<bool>(false);

    MenuProperty<bool> programmerEditingGroups = new MenuProperty<bool>(false);

    /// <summary>
    /// Programmer control times start at PlaybackCueHandle. Each one has a paired bool property,
    /// initially false, alongside it.
    /// </summary>
    MenuProperty<AcwTimeSpan> programmerControlDelayTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.PlaybackCueHandle);
    MenuProperty<bool> programmerControlDelayTimeChanged = new MenuProperty<bool>(false);

    MenuProperty<AcwTimeSpan> programmerControlFadeTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.PlaybackCueHandle);
    MenuProperty<bool> programmerControlFadeTimeChanged = new MenuProperty<bool>(false);
    
    MenuProperty<AcwTimeSpan> controlDelayTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.PlaybackCueHandle);

    MenuProperty<AcwTimeSpan> controlFadeTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.PlaybackCueHandle);

    MenuProperty<CueProperties> contextCueProperty = new MenuProperty<CueProperties>(CueProperties.None);

    MenuProperty<CueProperties> previousSelectedCueProperty = new MenuProperty<CueProperties>(CueProperties.None);

    MenuProperty<EditorPlaybackProperties> selectedPlaybackProperty = new MenuProperty<EditorPlaybackProperties>(EditorPlaybackProperties.None);

    /// <summary>
    /// Speed starts and defaults at 60, and CoerceCallback clamps it into 0..MaxChaseSpeedValue, so
    /// -5 becomes 0. MaxChaseSpeedValue is referenced in a field initializer, so it must be static
    /// or const.
    /// </summary>
    MenuProperty<float> playbackSpeed = new MenuProperty<float>(60)
    {
      DisplayName = "Speed",
      FormatString = "0.#",
      DefaultValue = 60f,
      MinValue = 0,
      MaxValue = MaxChaseSpeedValue,
      CoerceCallback = (float v) => { return Math.Max(0, Math.Min(MaxChaseSpeedValue, v)); }
    };

    /// <summary>
    /// XFade is a 0..1 fraction and the "0%" format multiplies by 100, so 0.25 displays as "25%".
    /// Values outside the range are clamped, so 1.3 becomes 1.
    /// </summary>
    MenuProperty<float> chaseXFade = new MenuProperty<float>(1)
    {
      DisplayName = "XFade",
      FormatString = "0%",
      DefaultValue = 1,
      MinValue = 0,
      MaxValue = 1,
      CoerceCallback = (float v) => { return Math.Max(0, Math.Min(1, v)); }
    };

    MenuProperty<AcwBeatCount> chaseBeatCountProperty = new MenuProperty<AcwBeatCount>(AcwBeatCount.ChaseSteps);

    MenuProperty<double> chaseSpeedMultiplierProperty = new MenuProperty<double>(1)
    {
      DisplayName = "Speed Multiplier",
    };

    /// <summary>
    /// Release time starts at the CueHandle sentinel, which the release-time converters label
    /// "Playback".
    /// </summary>
    MenuProperty<AcwTimeSpan> playbackReleaseTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.CueHandle)
    {
      DisplayName = "Release Time",
      DefaultValue = (AcwTimeSpan)AcwTimeUsage.CueHandle
    };

    /// <summary>
    /// Chase fixture overlap is clamped to 0..1 with no sentinel codes, unlike cueFixtureOverlap.
    /// </summary>
    MenuProperty<float> chaseFixtureOverlap = new MenuProperty<float>(1f)
    {
      DisplayName = "Fixture Overlap",
      FormatString = "0%",
      DefaultValue = 1,
      MinValue = 0,
      MaxValue = 1,
      CoerceCallback = (float v) => { return Math.Max(0, Math.Min(1, v)); }
    };

    MenuProperty<AcwChaseGlobalLink> chaseGlobalLink = new MenuProperty<AcwChaseGlobalLink>(AcwChaseGlobalLink.Reset);

    /// <summary>
    /// Both flash times start at AsIn, which flashOutTimeConverter labels "AsOut".
    /// </summary>
    MenuProperty<AcwTimeSpan> flashInTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn)
    {
      DisplayName = "Flash In Time",
      DefaultValue = (AcwTimeSpan)AcwTimeUsage.AsIn
    };

    MenuProperty<AcwTimeSpan> flashOutTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn)
    {
      DisplayName = "Flash Out Time",
      DefaultValue = (AcwTimeSpan)AcwTimeUsage.AsIn
    };

    /// <summary>
    /// Cue in-times start at zero and out-times at AsIn.
    /// </summary>
    MenuProperty<AcwTimeSpan> cueDelayInTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)TimeSpan.Zero);

    MenuProperty<AcwTimeSpan> cueFadeInTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)TimeSpan.Zero);

    MenuProperty<AcwTimeSpan> cueDelayOutTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.AsIn);

    MenuProperty<AcwTimeSpan> cueFadeOutTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.AsIn);

    /// <summary>
    /// The coerce lets the three overlap codes through untouched (-3 Not Set, -5 programmer, -7
    /// mixed) and clamps everything else to 0..1. For example, -5 stays -5, 1.4 becomes 1 and -0.2
    /// becomes 0.
    /// </summary>
    MenuProperty<float> cueFixtureOverlap = new MenuProperty<float>(1f) {
      DisplayName = "Fixture Overlap",
      FormatString = "0%",
      DefaultValue = 1f,
      MinValue = 0f,
      MaxValue = 1f,
      CoerceCallback = (float v) => { return v == -3f || v == -5f || v == -7f ? v : Math.Max(0, Math.Min(1, v)); }
    };

    /// <summary>
    /// The value is a reference type that the comparer selector recreates on every read, not a
    /// shared instance.
    /// </summary>
    MenuProperty<ObservableLinkValue> cueLinkOffset = new MenuProperty<ObservableLinkValue>(new ObservableLinkValue())
    {
      DisplayName = "CueLink Offset"
    };

    MenuProperty<AcwLinkOffsetType> cueLinkOffsetType = new MenuProperty<AcwLinkOffsetType>(AcwLinkOffsetType.Specified);
    MenuProperty<AcwLinkType> cueLink = new MenuProperty<AcwLinkType>(AcwLinkType.Follow);
    MenuProperty<AcwCueMode> cueMode = new MenuProperty<AcwCueMode>(AcwCueMode.Normal);
    MenuProperty<AcwTrackingType> cueTracking = new MenuProperty<AcwTrackingType>(AcwTrackingType.Forwards);
    /// <summary>
    /// Nullable so that null can stand for differing values across the selected cues, the paired
    /// value used in the constructor.
    /// </summary>
    MenuProperty<bool?> disabled = new MenuProperty<bool?>(false);
    MenuProperty<string> cueLegend = new MenuProperty<string>(string.Empty);
    MenuProperty<bool?> cuePreload = new MenuProperty<bool?>(false);

    MenuProperty<AcwMoveInDarkMode> cueMoveInDark = new MenuProperty<AcwMoveInDarkMode>(AcwMoveInDarkMode.Off);
    /// <summary>
    /// Starts at 0, but the constructor's selector reports -3 for a handle without Info and -7 as
    /// its paired value.
    /// </summary>
    MenuProperty<float> cueMoveInDarkTrigger = new MenuProperty<float>(0);
    MenuProperty<bool?> cueMoveInDarkInhibit = new MenuProperty<bool?>(false);
    MenuProperty<AcwTimeSpan> cueMoveInDarkDelay = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)TimeSpan.Zero);
    MenuProperty<AcwTimeSpan> cueMoveInDarkFade = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)TimeSpan.Zero);

    /// <summary>
    /// Seven flags, one for each cue timing whose constructor selector checks the ProgrammerValue
    /// source flag: delay, fade, delay out, fade out, overlap, move-in-dark delay and move-in-dark
    /// fade.
    /// </summary>
    MenuProperty<bool> fadeInProgrammer = new MenuProperty<bool>(false);
    MenuProperty<bool> delayInProgrammer = new MenuProperty<bool>(false);
    MenuProperty<bool> fadeOutInProgrammer = new MenuProperty<bool>(false);
    MenuProperty<bool> delayOutInProgrammer = new MenuProperty<bool>(false);
    MenuProperty<bool> fixtureOverlapInProgrammer = new MenuProperty<bool>(false);
    MenuProperty<bool> moveInDarkFadeInProgrammer = new MenuProperty<bool>(false);
    MenuProperty<bool> moveInDarkDelayInProgrammer = new MenuProperty<bool>(false);

    /// <summary>
    /// These start at zero, while the autoload selectors report Global for a handle without Info.
    /// </summary>
    MenuProperty<AcwTimeSpan> cueAutoloadDelay = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)TimeSpan.Zero);
    MenuProperty<AcwTimeSpan> cueAutoloadFade = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)TimeSpan.Zero);
    MenuProperty<AcwTimeSpan> cueAutoloadFadeOut = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)TimeSpan.Zero);

    /// <summary>
    /// The curve index starts at -1.
    /// </summary>
    MenuProperty<int> cueCurve = new MenuProperty<int>(-1);
    MenuProperty<string> curveName = new MenuProperty<string>(string.Empty);
    MenuProperty<string> cueNotes = new MenuProperty<string>(string.Empty);

    MenuProperty<double> cueSpeedMultiplierProperty = new MenuProperty<double>(1);

    InvokeQueue infoTimeThread = new InvokeQueue();

    MenuProperty<bool> programmerTimesEditModeProperty = new MenuProperty<bool>(false);

    MenuProperty<AcwTimeSpan> programmerCueDelayInTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Zero);

    MenuProperty<AcwTimeSpan> programmerCueFadeInTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.Zero);

    MenuProperty<AcwTimeSpan> programmerCueDelayOutTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn);

    MenuProperty<AcwTimeSpan> programmerCueFadeOutTime = new MenuProperty<AcwTimeSpan>(AcwTimeSpan.AsIn);

    /// <summary>
    /// The programmer overlap coerce clamps strictly to 0..1 with no sentinel pass-through, so a
    /// code such as -5 stored here would become 0.
    /// </summary>
    MenuProperty<float> programmerCueFixtureOverlap = new MenuProperty<float>(1f) {
      DisplayName = "Fixture Overlap",
      FormatString = "0%",
      DefaultValue = 1f,
      MinValue = 0f,
      MaxValue = 1f,
      CoerceCallback = (float v) => { return Math.Max(0, Math.Min(1, v)); }
    };

    /// <summary>
    /// Starts at CueHandle like playbackReleaseTime, with the same display name.
    /// </summary>
    MenuProperty<AcwTimeSpan> programmerReleaseTime = new MenuProperty<AcwTimeSpan>((AcwTimeSpan)AcwTimeUsage.CueHandle)
    {
      DisplayName = "Release Time",
      DefaultValue = (AcwTimeSpan)AcwTimeUsage.CueHandle
    };

    #endregion Menu Properties
  }
}
