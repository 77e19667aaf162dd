/*
 * Holds the timing part of the playback cue editor: a menu provider whose fields are named menu
 * properties for cue, chase, flash, release and programmer timing values. Alongside them are named
 * converters that turn those values to and from text. Most display converters are shared
 * singletons, while each input converter is its own instance, so entry formatting can differ from
 * display. The constructor wires the editor to its cue selection, its fixture selection and two
 * user settings, and applies the tempo-unit and time-code setup to the converters. It then builds
 * a list of comparers, each tying a cue menu property to a reader of that value from a
 * PlaybackCueHandle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Personality;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Editor.Programmer;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;


namespace Weltezo.Titan.Controllers.Editor
{
    #region Programmer Times Editor
    /// <summary>
    /// Class for issuing commands for the Programmer's Times editor
    /// </summary>
    [MenuProvider( "Playbacks.Editor.Times" )]
    public partial class PlaybackTimesEditor : CueEditorItem, IPlaybackSelectionClient
    {
        #region Fields

        private string rootNamespace;


        /// <summary>
        /// Comparers built in the constructor, one for each listed cue menu property. They have
        /// different generic arguments (AcwTimeSpan?, float, enums, bool? and ObservableLinkValue),
        /// so the list holds them as object.
        /// </summary>
        private List<object> actionParameterComparisors;

        #region Menu Property Converters

        /// <summary>
        /// Singleton of a separate equality converter type, registered under its own name next to
        /// the plain time converters.
        /// </summary>
        [MenuPropertyConverter("TimeEqualityConverter")]
        private readonly AcwTimeSpanEqualityConverter timeEqualityConverter = AcwTimeSpanEqualityConverter.Instance;

        /// <summary>
        /// General time display converter. The cue, playback group release, autoload, cue in, cue
        /// out and flash out display converters below are this same Instance object under different
        /// names.
        /// </summary>
        [MenuPropertyConverter("TimeConverter")]
        private readonly AcwTimeSpanConverter timeConverter = AcwTimeSpanConverter.Instance;


        /// <summary>
        /// Singleton of a converter between seconds and AcwTimeSpan. No input counterpart is
        /// declared beside it.
        /// </summary>
        [MenuPropertyConverter("SecondsToTimeConverter")]
        private readonly SecondsToAcwTimeSpanConverter secondsToTimeConverter = SecondsToAcwTimeSpanConverter.Instance;


        /// <summary>
        /// Every input converter here is its own instance in the default input display mode,
        /// while each display converter shares the Instance singleton. Entry can therefore be set
        /// up apart from display, but any change to the singleton alters all the display converters
        /// at once.
        /// </summary>
        [MenuPropertyConverter("TimeInputConverter")]
        private readonly AcwTimeSpanConverter timeInputConverter = new AcwTimeSpanConverter();


        /// <summary>
        /// Cue time display converter. Each converter from here down to flash out comes as a pair:
        /// Name for display, and Name plus Input for entry.
        /// </summary>
        [MenuPropertyConverter("CueTimeConverter")]
        private readonly AcwTimeSpanConverter cueTimeConverter = AcwTimeSpanConverter.Instance;


        [MenuPropertyConverter("CueTimeInputConverter")]
        private readonly AcwTimeSpanConverter cueTimeInputConverter = new AcwTimeSpanConverter();


        /// <summary>
        /// Release time pair for playback groups, with the same display and input split as the cue
        /// time pair.
        /// </summary>
        [MenuPropertyConverter("PlaybackGroupReleaseTimeConverter")]
        private readonly AcwTimeSpanConverter playbackGroupReleaseTimeConverter = AcwTimeSpanConverter.Instance;


        [MenuPropertyConverter("PlaybackGroupReleaseTimeInputConverter")]
        private readonly AcwTimeSpanConverter playbackGroupReleaseTimeInputConverter = new AcwTimeSpanConverter();


        /// <summary>
        /// Autoload time pair. The display side is again the shared Instance, and the input side is
        /// a fresh instance.
        /// </summary>
        [MenuPropertyConverter("AutoloadTimeConverter")]
        private readonly AcwTimeSpanConverter autoloadTimeConverter = AcwTimeSpanConverter.Instance;


        [MenuPropertyConverter("AutoloadTimeInputConverter")]
        private readonly AcwTimeSpanConverter autoloadTimeInputConverter = new AcwTimeSpanConverter();

        /// <summary>
        /// Cue in and cue out keep their own named pairs, even though every display side resolves
        /// to the same shared Instance object.
        /// </summary>
        [MenuPropertyConverter("CueInTimeConverter")]
        private readonly AcwTimeSpanConverter cueInTimeConverter = AcwTimeSpanConverter.Instance;


        [MenuPropertyConverter("CueInTimeInputConverter")]
        private readonly AcwTimeSpanConverter cueInTimeInputConverter = new AcwTimeSpanConverter();


        [MenuPropertyConverter("CueOutTimeConverter")]
        private readonly AcwTimeSpanConverter cueOutTimeConverter = AcwTimeSpanConverter.Instance;


        [MenuPropertyConverter("CueOutTimeInputConverter")]
        private readonly AcwTimeSpanConverter cueOutTimeInputConverter = new AcwTimeSpanConverter();

        [MenuPropertyConverter("FlashOutTimeConverter")]
        private readonly AcwTimeSpanConverter flashOutTimeConverter = AcwTimeSpanConverter.Instance;


        [MenuPropertyConverter("FlashOutTimeInputConverter")]
        private readonly AcwTimeSpanConverter flashOutTimeInputConverter = new AcwTimeSpanConverter();


        /// <summary>
        /// ClearValue -2 maps to "Global". The input converter has no -3 alias and no units.
        /// </summary>
        [MenuPropertyConverter("OverlapConverter")]
        private readonly FloatMenuPropertyConverter overlapTestConverter = new FloatMenuPropertyConverter() { ClearValue = -2, Units = "%", Aliases = new Dictionary<object, string> { { -3f, "Not Set" }, { -2f, "Global" }, { -7f, "*" }, { -5f, "Off" } } };

        /// <summary>
        /// Clearing either form of the overlap converter gives -2, which both show as "Global". For
        /// example, stored -7 and -5 read as "*" and "Off" in both forms, while -3 has an alias
        /// only in the display form.
        /// </summary>
        [MenuPropertyConverter("OverlapInputConverter")]
        private readonly FloatMenuPropertyConverter overlapTestInputConverter = new FloatMenuPropertyConverter() { ClearValue = -2, Aliases = new Dictionary<object, string> { { -2f, "Global" }, { -7f, "*" }, { -5f, "Off" } } };

        /// <summary>
        /// Upper bound handed to both SpeedConverter instances. Being a public const, its value is
        /// compiled into any code that reads it, so changing it needs those callers rebuilt.
        /// </summary>
        public const float MaxChaseSpeedValue = 3600f;

        /// <summary>
        /// Display form with units. The constructor sets ShowUnits again to the same value.
        /// </summary>
        [MenuPropertyConverter("SpeedConverter")]
        private readonly SpeedConverter speedConverter = new SpeedConverter(MaxChaseSpeedValue) { ShowUnits = true };

        /// <summary>
        /// Input differs from display only by showing no units.
        /// </summary>
        [MenuPropertyConverter("SpeedInputConverter")]
        private readonly SpeedConverter speedInputConverter = new SpeedConverter(MaxChaseSpeedValue) { ShowUnits = false };

        /// <summary>
        /// Crossfade display converter: clearing gives 0, values show with %, and -2 shows as
        /// "Global".
        /// </summary>
        [MenuPropertyConverter("XFadeConverter")]
        private readonly FloatMenuPropertyConverter xFadeConverter = new FloatMenuPropertyConverter() { ClearValue = 0, Units = "%", Aliases = new Dictionary<object, string> { { -2f, "Global" } } };

        /// <summary>
        /// Entry form keeps only the clear value of 0, with neither the % units nor the "Global"
        /// alias.
        /// </summary>
        [MenuPropertyConverter("XFadeInputConverter")]
        private readonly FloatMenuPropertyConverter xFadeInputConverter = new FloatMenuPropertyConverter() { ClearValue = 0 };

        /// <summary>
        /// Built with no options set, and unlike the time converters it is its own instance rather
        /// than a shared singleton.
        /// </summary>
        [MenuPropertyConverter("CuePropertyToColumnConverter")]
        private readonly CuePropertyToColumnConverter cuePropertyToColumnConverter = new CuePropertyToColumnConverter();

        /// <summary>
        /// -1 ("Not Set") is the clear value, and -2 is "Global". Only the display shows units.
        /// </summary>
        [MenuPropertyConverter("LinkOffsetConverter")]
        private readonly LinkValueConverter linkOffsetConverter = new LinkValueConverter() { UseUnits = true, ClearValue = -1f, Aliases = new Dictionary<object, string>() { { -1f, "Not Set" }, { -2f, "Global" } } };

        [MenuPropertyConverter("LinkOffsetInputConverter")]
        private readonly LinkValueConverter linkOffsetInputConverter = new LinkValueConverter() { UseUnits = false, ClearValue = -1f, Aliases = new Dictionary<object, string>() { { -1f, "Not Set" }, { -2f, "Global" } } };

        [MenuPropertyConverter("SpeedMultiplierConverter")]
        private readonly SpeedMultiplierConverter speedMultiplierConverter = new SpeedMultiplierConverter() { ShowPrefix = true };

        /// <summary>
        /// As with chase speed, input differs from display only by showing no prefix.
        /// </summary>
        [MenuPropertyConverter("SpeedMultiplierInputConverter")]
        private readonly SpeedMultiplierConverter speedMultiplierInputConverter = new SpeedMultiplierConverter() { ShowPrefix = false };

        /// <summary>
        /// Clearing restores 1, the unmodified multiplier. It has no separate input converter.
        /// </summary>
        [MenuPropertyConverter("PlaybackEffectSpeedMultiplierConverter")]
        private readonly FloatMenuPropertyConverter PlaybackEffectSpeedMultiplierConverter = new FloatMenuPropertyConverter() { ClearValue = 1f, Units = "%" };

        #endregion

        /// <summary>
        /// This is the only converter exposed outside the class. It returns the input instance,
        /// not the cue time display converter.
        /// </summary>
        public AcwTimeSpanConverter CueTimeInputConverter
        {
            get
            {
                return this.cueTimeInputConverter;
            }
        }


        /// <summary>
        /// Control the Playback Cue Selection
        /// </summary>
        private PlaybackCueSelectionEditor cueSelection;

        /// <summary>
        /// Setting this moves the Changed subscription of the inner CueSelection from the old
        /// editor to the new one. As a result, only the current editor's changes reach
        /// CueSelection_Changed.
        /// </summary>
        public PlaybackCueSelectionEditor CueSelection
        {
            get
            {
                return this.cueSelection;
            }
            protected set
            {
                // Reassigning the same instance does nothing, which keeps the handler from being
                // attached twice.
                if ( this.cueSelection != value )
                {
                    // Detach before replacing. Otherwise the old editor's event would keep a
                    // reference to this object and keep calling the handler.
                    if ( this.cueSelection != null )
                    {
                        this.cueSelection.CueSelection.Changed -= CueSelection_Changed;
                    }

                    this.cueSelection = value;

                    // A null value leaves the editor with no subscription at all.
                    if ( this.cueSelection != null )
                    {
                        this.cueSelection.CueSelection.Changed += CueSelection_Changed;
                    }
                }
            }
        }


        /// <summary>
        /// Public get with protected set, so outside code can read it, but only this class or a
        /// subclass can replace it.
        /// </summary>
        public PlaybackController PlaybackController
        {
            get; protected set;
        }

        protected MaskController Masks
        {
            get; set;
        }

        public HistoryController History
        {
            get; set;
        }

        /// <summary>
        /// Are we displaying Time units as 25fps timecode frames or seconds and tenths
        /// </summary>
        private bool TimeCodeDisplayMode = false;

        /// <summary>
        /// Passes fixtures, playbacks and selection to the base, then stores the remaining
        /// controllers and wires events. CueSelection goes through its property so that its handler
        /// is attached. Each converter setup call runs once here, and its user setting's
        /// ValueChanged event is subscribed right after it. The comparer list is filled last, after
        /// every menu property field it refers to has already been created by its field
        /// initializer.
        /// </summary>
        public PlaybackTimesEditor(FixtureController fixtures, PlaybackController playbacks, CueFixtureSelectionEditor selection, PlaybackCueSelectionEditor cueSelection, MaskController masks, HistoryController history) : base(fixtures, playbacks, selection)
        {
            Masks = masks;
            // Assigned through the property, not the field, so CueSelection_Changed is subscribed
            // to the new editor's CueSelection.
            CueSelection = cueSelection;
            History = history;

            RegisterInterfaces();

            // Context control changes from the fixture selection are routed to the handler named
            // selection_FirstSelectedChanged.
            selection.ContextControlChanged += new EventHandler(selection_FirstSelectedChanged);

            // Rate Converters
            speedConverter.ShowUnits = true;
            // These restate the field initializer values. Initializers run before the constructor
            // body, so these assignments are the ones that stand.
            speedInputConverter.ShowUnits = false;
            // The setup runs once at construction. The subscription below runs its handler only
            // when the TempoUnits setting raises ValueChanged afterwards.
            SetConverterTempoUnits();
            Provider.GetProperty("UserSettings.TempoUnits").ValueChanged += new EventHandler(UserSettingsTempoUnits_ValueChanged);

            // Time Converters
            SetConvertesrTimeCodeDisplayMode();
            // The time code mode setting gets the same treatment: one setup call just above, then
            // a handler for later changes.
            Provider.GetProperty("UserSettings.TimeCodeDisplayMode").ValueChanged += new EventHandler(UserSettingsTimeCodeDisplayMode_ValueChanged);

            // The first argument is the menu property being filled. The second reads the cue's
            // value through .Value, or gives AcwTimeSpan.Global when the handle's Info is null.
            // The third is the value passed for the multiple-values case, here AcwTimeSpan.Unused.
            // The other time entries follow this same Global and Unused pattern.
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueDelayInTime, handle => handle.Info != null ? handle.Info.Cue.Delay.Value : AcwTimeSpan.Global, AcwTimeSpan.Unused));
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueFadeInTime, handle => handle.Info != null ? handle.Info.Cue.Fade.Value : AcwTimeSpan.Global, AcwTimeSpan.Unused));
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueDelayOutTime, handle => handle.Info != null ? handle.Info.Cue.DelayOut.Value : AcwTimeSpan.Global, AcwTimeSpan.Unused));
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueFadeOutTime, handle => handle.Info != null ? handle.Info.Cue.FadeOut.Value : AcwTimeSpan.Global, AcwTimeSpan.Unused));
            // Overlap uses float sentinels: a handle without Info reads -3 and the multiple-values
            // value is -7. Through the display overlap converter's aliases, these read as "Not
            // Set" and "*".
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, float>(cueFixtureOverlap, handle => handle.Info != null ? handle.Info.Cue.FixtureOverlap.Value : -3f, -7f));
            // Link is read directly rather than through .Value. It defaults to None without Info
            // and uses As_PB as the multiple-values value.
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwLinkType>(cueLink, handle => handle.Info != null ? handle.Info.Cue.Link : AcwLinkType.None, AcwLinkType.As_PB));
            // Each read wraps the cue's LinkOffset in a new ObservableLinkValue. Both the no-Info
            // default and the multiple-values value are fresh, empty ObservableLinkValue
            // instances.
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, ObservableLinkValue>(cueLinkOffset, handle => handle.Info != null ? new ObservableLinkValue(handle.Info.Cue.LinkOffset) : new ObservableLinkValue(), new ObservableLinkValue()));
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueMoveInDarkDelay, handle => handle.Info != null ? handle.Info.Cue.MoveInDarkDelay.Value : AcwTimeSpan.Global, AcwTimeSpan.Unused));
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueMoveInDarkFade, handle => handle.Info != null ? handle.Info.Cue.MoveInDarkFade.Value : AcwTimeSpan.Global, AcwTimeSpan.Unused));
            // Unknown marks mixed move-in-dark modes; Disabled is assumed for a handle without Info.
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwMoveInDarkMode>(cueMoveInDark, handle => handle.Info != null ? handle.Info.Cue.MoveInDark : AcwMoveInDarkMode.Disabled, AcwMoveInDarkMode.Unknown));
            // Trigger uses the same -3 and -7 numbers as fixture overlap, but it is read directly
            // rather than through .Value.
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, float>(cueMoveInDarkTrigger, handle => handle.Info != null ? handle.Info.Cue.MoveInDarkTrigger : -3f, -7f));
            // For the bool? properties, null is the multiple-values value, while a handle without
            // Info counts as false.
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, bool?>(cueMoveInDarkInhibit, handle => handle.Info != null ? handle.Info.Cue.MoveInDarkInhibit : false, null));
            // Without Info, tracking is taken as Block, and Default is the multiple-values value.
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTrackingType>(cueTracking, handle => handle.Info != null ? handle.Info.Cue.Tracking : AcwTrackingType.Block, AcwTrackingType.Default));
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, bool?>(disabled, handle => handle.Info != null ? handle.Info.Cue.Disabled : false, null));
            // The three autoload times follow the Global and Unused pattern of the other time
            // entries.
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueAutoloadDelay, handle => handle.Info != null ? handle.Info.Cue.AutoloadDelay.Value : AcwTimeSpan.Global, AcwTimeSpan.Unused));
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueAutoloadFade, handle => handle.Info != null ? handle.Info.Cue.AutoloadFade.Value : AcwTimeSpan.Global, AcwTimeSpan.Unused));
            actionParameterComparisors.Add(new ActionParameterTestMultipleValues<PlaybackCueHandle, AcwTimeSpan?>(cueAutoloadFadeOut, handle => handle.Info != null ? handle.Info.Cue.AutoloadFadeOut.Value : AcwTimeSpan.Global, AcwTimeSpan.Unused));
        }

        #region Menu Properties

        /// <summary>
        /// Are we adjusting the Down fade time of a Fixture Control
        /// </summary>
        [MenuProperty("ActiveControlTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<ControlTimes> activeControlTime = new MenuProperty<ControlTimes>( ControlTimes.Fade );

        [MenuProperty("EditControlName", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<string> editControlName = new MenuProperty<string>();

        /// <summary>
        /// The context Fixture Control (to be un-set when we leave this editor)
        /// </summary>
        private FixtureControlHandle contextControlHandle = null;
        private PlaybackCueControlStateInfo contextControlInfo = null;

        /// <summary>
       /// The Menu Property holding the Caption text to be used when editing a Capture Scene Control
       /// </summary>
        [MenuProperty("CaptionText", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<string> captionText = new MenuProperty<string>();


        /// <summary>
        /// Are we changing groups?
        /// </summary>
        private bool changingGroups = false;

        /// <summary>
        /// Two separate flags exist, "EditingGroups" and "Programmer.EditingGroups", and both start
        /// false. The changingGroups field above is a plain bool and is not exposed as a menu
        /// property.
        /// </summary>
        [MenuProperty("EditingGroups", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> editingGroups = new MenuProperty<bool>( false );

        [MenuProperty("Programmer.EditingGroups", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> programmerEditingGroups = new MenuProperty<bool>(false);


        /// <summary>
        /// Each programmer control time has a partner bool property whose name adds "Changed". The
        /// delay pair comes first and the fade pair follows.
        /// </summary>
        [MenuProperty("Programmer.ControlDelayTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwTimeSpan> programmerControlDelayTime = new MenuProperty<AcwTimeSpan>();

        [MenuProperty("Programmer.ControlDelayTimeChanged", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> programmerControlDelayTimeChanged = new MenuProperty<bool>();


        [MenuProperty("Programmer.ControlFadeTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwTimeSpan> programmerControlFadeTime = new MenuProperty<AcwTimeSpan>();  

        [MenuProperty("Programmer.ControlFadeTimeChanged", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> programmerControlFadeTimeChanged = new MenuProperty<bool>();
        

        /// <summary>
        /// Control delay and fade times outside the programmer set, with no Changed partners.
        /// </summary>
        [MenuProperty("ControlDelayTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwTimeSpan> controlDelayTime = new MenuProperty<AcwTimeSpan>();

        [MenuProperty("ControlFadeTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwTimeSpan> controlFadeTime = new MenuProperty<AcwTimeSpan>();

        /// <summary>
        /// Starts null rather than empty, so readers must allow for null until it is assigned. The
        /// same holds for the ordered info list beside it.
        /// </summary>
        private List<PlaybackHandle> selectedPlaybacks = null;

        private List<PlaybackStateInfo> selectedPlayabckInfos = null;   // an Ordered generation based on Property.Masters selection

        /// <summary>
        /// Selected Cue Property of the Context Cue
        /// </summary>
        [MenuProperty( "SelectedCueProperty", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None )]
        protected readonly MenuProperty<CueProperties> contextCueProperty = new MenuProperty<CueProperties>( CueProperties.FadeIn ); // default to show Cue FadeIn time first

        /// <summary>
        /// Starts at FadeIn, the same as SelectedCueProperty, so before any change the previous
        /// and the current selection are equal.
        /// </summary>
        [MenuProperty( "PreviousSelectedCueProperty", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None )]
        protected readonly MenuProperty<CueProperties> previousSelectedCueProperty = new MenuProperty<CueProperties>( CueProperties.FadeIn ); // default to not a GO state to start with

        /// <summary>
        /// Starts at None, so no playback property is selected until one is chosen.
        /// </summary>
        [MenuProperty("SelectedPlaybackProperty", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<EditorPlaybackProperties> selectedPlaybackProperty = new MenuProperty<EditorPlaybackProperties>(EditorPlaybackProperties.None);

        private PlaybackCueStateInfo contextCueInfo;


        /// <summary>
        /// The Chase Speed for Playbacks
        /// </summary>
        [MenuProperty( "PlaybackSpeed", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None )]
        private readonly MenuProperty<float> playbackSpeed = new MenuProperty<float>();


        /// <summary>
        /// Chase Cross Fade
        /// </summary>
        [MenuProperty( "ChaseXFade", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None )]
        private readonly MenuProperty<float> chaseXFade = new MenuProperty<float>();


        /// <summary>
        /// Beat count starts at Beat16. The other chase values declared here are given no explicit
        /// initial value.
        /// </summary>
        [MenuProperty( "ChaseBeatCount", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None )]
        private readonly MenuProperty<AcwBeatCount> chaseBeatCountProperty = new MenuProperty<AcwBeatCount>( AcwBeatCount.Beat16 );

        /// <summary>
        /// The chase speed multiplier is a double, while playback speed and chase crossfade are
        /// floats.
        /// </summary>
        [MenuProperty("ChaseSpeedMultiplier", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<double> chaseSpeedMultiplierProperty = new MenuProperty<double>();

        /// <summary>
        /// Protected, like the flash and cue times, so subclasses can reach it. The chase values
        /// above are private.
        /// </summary>
        [MenuProperty("PlaybackReleaseTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> playbackReleaseTime = new MenuProperty<AcwTimeSpan>();


        [MenuProperty("ChaseFixtureOverlap", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<float> chaseFixtureOverlap = new MenuProperty<float>();

        [MenuProperty("ChaseGlobalLink", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwChaseGlobalLink> chaseGlobalLink = new MenuProperty<AcwChaseGlobalLink>();

        [MenuProperty("FlashInTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> flashInTime = new MenuProperty<AcwTimeSpan>();

        [MenuProperty("FlashOutTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> flashOutTime = new MenuProperty<AcwTimeSpan>();


        /// <summary>
        /// The four cue delay and fade times are registered with comparers in the constructor. The
        /// properties are typed AcwTimeSpan, while the comparers work with AcwTimeSpan?.
        /// </summary>
        [MenuProperty("CueDelayInTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> cueDelayInTime = new MenuProperty<AcwTimeSpan>();

        [MenuProperty("CueFadeInTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> cueFadeInTime = new MenuProperty<AcwTimeSpan>();

        [MenuProperty("CueDelayOutTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> cueDelayOutTime = new MenuProperty<AcwTimeSpan>();

        [MenuProperty("CueFadeOutTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> cueFadeOutTime = new MenuProperty<AcwTimeSpan>();
     
        /// <summary>
        /// A float whose comparer in the constructor uses -3 for a handle without Info and -7 as
        /// its multiple-values value.
        /// </summary>
        [MenuProperty("CueFixtureOverlap", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<float> cueFixtureOverlap = new MenuProperty<float>();

        [MenuProperty("CueLinkOffset", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<ObservableLinkValue> cueLinkOffset = new MenuProperty<ObservableLinkValue>();

        /// <summary>
        /// Link offset type has no comparer in the constructor, unlike the link offset itself.
        /// </summary>
        [MenuProperty("CueLinkOffsetType", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwLinkOffsetType> cueLinkOffsetType = new MenuProperty<AcwLinkOffsetType>();

        [MenuProperty("CueLink", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwLinkType> cueLink = new MenuProperty<AcwLinkType>();

        /// <summary>
        /// Cue mode also has no comparer in the constructor.
        /// </summary>
        [MenuProperty("CueMode", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwCueMode> cueMode = new MenuProperty<AcwCueMode>();

        [MenuProperty("CueTracking", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTrackingType> cueTracking = new MenuProperty<AcwTrackingType>();

        /// <summary>
        /// Nullable, with an initial value of false. The constructor's comparer passes null as its
        /// multiple-values value.
        /// </summary>
        [MenuProperty("Disabled", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<bool?> disabled = new MenuProperty<bool?>(false);

        [MenuProperty("CueLegend", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<string> cueLegend = new MenuProperty<string>();

        /// <summary>
        /// Nullable like disabled, but it has no comparer in the constructor and no explicit
        /// initial value.
        /// </summary>
        [MenuProperty("CuePreload", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<bool?> cuePreload = new MenuProperty<bool?>();

        [MenuProperty("CueMoveInDark", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwMoveInDarkMode> cueMoveInDark = new MenuProperty<AcwMoveInDarkMode>();

        [MenuProperty("CueMoveInDarkTrigger", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<float> cueMoveInDarkTrigger = new MenuProperty<float>();

        [MenuProperty("CueMoveInDarkInhibit", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<bool?> cueMoveInDarkInhibit = new MenuProperty<bool?>();

        [MenuProperty("CueMoveInDarkDelay", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> cueMoveInDarkDelay = new MenuProperty<AcwTimeSpan>();

        [MenuProperty("CueMoveInDarkFade", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> cueMoveInDarkFade = new MenuProperty<AcwTimeSpan>();
        
        /// <summary>
        /// Seven bool flags follow, named after cue timing values plus InProgrammer: fade in, delay
        /// in, fade out, delay out, fixture overlap, move-in-dark fade and move-in-dark delay. No
        /// such flag is declared for the autoload times.
        /// </summary>
        [MenuProperty("FadeInProgrammer", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> fadeInProgrammer = new MenuProperty<bool>();
        
        [MenuProperty("DelayInProgrammer", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> delayInProgrammer = new MenuProperty<bool>();

        [MenuProperty("FadeOutInProgrammer", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> fadeOutInProgrammer = new MenuProperty<bool>();
        
        [MenuProperty("DelayOutInProgrammer", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> delayOutInProgrammer = new MenuProperty<bool>();

        [MenuProperty("FixtureOverlapInProgrammer", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> fixtureOverlapInProgrammer = new MenuProperty<bool>();
        
        [MenuProperty("MoveInDarkFadeInProgrammer", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> moveInDarkFadeInProgrammer = new MenuProperty<bool>();
        
        [MenuProperty("MoveInDarkDelayInProgrammer", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> moveInDarkDelayInProgrammer = new MenuProperty<bool>();

        [MenuProperty("CueAutoloadDelay", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> cueAutoloadDelay = new MenuProperty<AcwTimeSpan>();

        [MenuProperty("CueAutoloadFade", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> cueAutoloadFade = new MenuProperty<AcwTimeSpan>();

        [MenuProperty("CueAutoloadFadeOut", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> cueAutoloadFadeOut = new MenuProperty<AcwTimeSpan>();

        /// <summary>
        /// The curve is held as an int, with a curve name in a separate string property.
        /// </summary>
        [MenuProperty("CueCurve", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<int> cueCurve = new MenuProperty<int>();

        /// <summary>
        /// The field name curveName differs from its menu name "CueCurveName", so search for both
        /// when renaming.
        /// </summary>
        [MenuProperty("CueCurveName", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<string> curveName = new MenuProperty<string>();



        [MenuProperty("CueNotes", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<string> cueNotes = new MenuProperty<string>();


        /// <summary>
        /// The Cue Speed Multiplier Property
        /// </summary>
        [MenuProperty("CueSpeedMultiplier", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<double> cueSpeedMultiplierProperty = new MenuProperty<double>();


        /// <summary>
        /// Queue processor if not using InvokeQueue global pool based on Archiving / Validation thread
        /// </summary>
        private InvokeQueue infoTimeThread = null;

        #endregion

        #region Programmer Properties

        /// <summary>
        /// Mode flag for the programmer region. The ProgrammerCue properties below are separate
        /// from the Cue properties above, and none of them gets a comparer in the constructor.
        /// </summary>
        [MenuProperty("ProgrammerTimesEditMode", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<bool> programmerTimesEditModeProperty = new MenuProperty<bool>();

        /// <summary>
        /// Both this field and selectedProgrammerCue start null.
        /// </summary>
        private PlaybackHandle selectedProgrammer = null;

        private PlaybackCueHandle selectedProgrammerCue = null;


        [MenuProperty("ProgrammerCueDelayInTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwTimeSpan> programmerCueDelayInTime = new MenuProperty<AcwTimeSpan>();

        [MenuProperty("ProgrammerCueFadeInTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwTimeSpan> programmerCueFadeInTime = new MenuProperty<AcwTimeSpan>();

        [MenuProperty("ProgrammerCueDelayOutTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwTimeSpan> programmerCueDelayOutTime = new MenuProperty<AcwTimeSpan>();

        [MenuProperty("ProgrammerCueFadeOutTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        private readonly MenuProperty<AcwTimeSpan> programmerCueFadeOutTime = new MenuProperty<AcwTimeSpan>();

        /// <summary>
        /// Overlap and release are protected here, while the four programmer cue times above are
        /// private.
        /// </summary>
        [MenuProperty("ProgrammerCueFixtureOverlap", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<float> programmerCueFixtureOverlap = new MenuProperty<float>();

        [MenuProperty("ProgrammerReleaseTime", UseContext = false, MenuAPIVisibility = MenuAPIVisibility.None)]
        protected readonly MenuProperty<AcwTimeSpan> programmerReleaseTime = new MenuProperty<AcwTimeSpan>();

        #endregion

        #endregion
    }
    #endregion




}
