using System;
using System.Collections.Generic;

using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Events;
using Weltezo.Titan.Controllers.Threads;
using Weltezo.Acw;
using Weltezo.Acw.Titan.Tools;
using Weltezo.Screens.Layout;
using Weltezo.General.Utilities;

namespace Weltezo.Titan.Controllers.Editor
{
    [MenuProvider("Playbacks.Editor.Times")]
    public partial class PlaybackTimesEditor : CueEditorItem, Weltezo.Titan.Controllers.Editor.Playbacks.IPlaybackSelectionClient
    {
        /// <summary>
        /// Name of Root namespace
        /// </summary>
        string rootNamespace;
        /// <summary>
        /// List of values used to compare identical action parameter values
        /// </summary>
        private List<object> actionParameterComparisors;

        #region Converters

        /// <summary>
        /// Converts Times to Equality Strings
        /// </summary>
        [MenuPropertyConverter("TimeEqualityConverter")]
        readonly AcwTimeSpanEqualityConverter timeEqualityConverter;

        /// <summary>
        /// Converts Times to Strings
        /// </summary>
        [MenuPropertyConverter("TimeConverter")]
        readonly AcwTimeSpanConverter timeConverter;

        /// <summary>
        /// Converts Seconds to Times
        /// </summary>
        [MenuPropertyConverter("SecondsToTimeConverter")]
        readonly SecondsToAcwTimeSpanConverter secondsToTimeConverter;

        /// <summary>
        /// Converts Times to Input Strings
        /// </summary>
        [MenuPropertyConverter("TimeInputConverter")]
        readonly AcwTimeSpanConverter timeInputConverter;

        /// <summary>
        /// Converts Cue Times to Strings
        /// </summary>
        [MenuPropertyConverter("CueTimeConverter")]
        readonly AcwTimeSpanConverter cueTimeConverter;

        /// <summary>
        /// Converts Cue Times to Input Strings
        /// </summary>
        public AcwTimeSpanConverter CueTimeInputConverter
        { get { return cueTimeInputConverter; } }

        /// <summary>
        /// Backing converter for the public CueTimeInputConverter property, also registered as a
        /// menu converter under the same name so code and menus share one instance.
        /// </summary>
        [MenuPropertyConverter("CueTimeInputConverter")]
        readonly AcwTimeSpanConverter cueTimeInputConverter;

        /// <summary>
        /// Converts Autoload Times to Strings
        /// </summary>
        [MenuPropertyConverter("AutoloadTimeConverter")]
        readonly AcwTimeSpanConverter autoloadTimeConverter;

        /// <summary>
        /// Converts Autoload Times to Input Strings
        /// </summary>
        [MenuPropertyConverter("AutoloadTimeInputConverter")]
        readonly AcwTimeSpanConverter autoloadTimeInputConverter;

        /// <summary>
        /// Converts Cue in Times to Strings
        /// </summary>
        [MenuPropertyConverter("CueInTimeConverter")]
        readonly AcwTimeSpanConverter cueInTimeConverter;

        /// <summary>
        /// Converts Cue in Times to Input Strings
        /// </summary>
        [MenuPropertyConverter("CueInTimeInputConverter")]
        readonly AcwTimeSpanConverter cueInTimeInputConverter;

        /// <summary>
        /// Converts Cue Out Times to Strings
        /// </summary>
        [MenuPropertyConverter("CueOutTimeConverter")]
        readonly AcwTimeSpanConverter cueOutTimeConverter;

        /// <summary>
        /// Converts Cue Out Times to Input Strings
        /// </summary>
        [MenuPropertyConverter("CueOutTimeInputConverter")]
        readonly AcwTimeSpanConverter cueOutTimeInputConverter;

        /// <summary>
        /// Converts Flash Out Times to Strings
        /// </summary>
        [MenuPropertyConverter("FlashOutTimeConverter")]
        readonly AcwTimeSpanConverter flashOutTimeConverter;

        /// <summary>
        /// Converts Flash Out Times to input strings
        /// </summary>
        [MenuPropertyConverter("FlashOutTimeInputConverter")]
        readonly AcwTimeSpanConverter flashOutTimeInputConverter;

        /// <summary>
        /// Converts floats between 0 and 1 to percentages
        /// </summary>
        [MenuPropertyConverter("OverlapConverter")]
        readonly FloatMenuPropertyConverter overlapTestConverter;

        /// <summary>
        /// Converts floats between 0 and 1 into percentages for input
        /// </summary>
        [MenuPropertyConverter("OverlapInputConverter")]
        readonly FloatMenuPropertyConverter overlapTestInputConverter;

        /// <summary>
        /// Converts SPeed floats to textual representations of the speed value and its mode
        /// </summary>
        [MenuPropertyConverter("SpeedConverter")]
        readonly SpeedConverter speedConverter;

        /// <summary>
        /// Converts SPeed floats to textual representations of the speed value and its mode in input format
        /// </summary>
        [MenuPropertyConverter("SpeedInputConverter")]
        readonly SpeedConverter speedInputConverter;
        
        /// <summary>
        /// Converts a float speed value to a percentage string
        /// </summary>
        [MenuPropertyConverter("XFadeConverter")]
        readonly FloatMenuPropertyConverter xFadeConverter;
        
        /// <summary>
        /// Converts a float speed value to a percentage string where intput is possible
        /// </summary>
        [MenuPropertyConverter("XFadeInputConverter")]
        readonly FloatMenuPropertyConverter xFadeInputConverter;

        /// <summary>
        /// Converts a PlaybackCueHandle + a String Property path to a column format/readonly flag bundle
        /// </summary>
        [MenuPropertyConverter("CuePropertyToColumnConverter")]
        readonly CuePropertyToColumnConverter cuePropertyToColumnConverter;

        /// <summary>
        /// Converts a link value to display text for the cue link offset.
        /// </summary>
        [MenuPropertyConverter("LinkOffsetConverter")]
        readonly LinkValueConverter linkOffsetConverter;

        /// <summary>
        /// Input counterpart of the link offset converter, used where the operator types a new
        /// offset.
        /// </summary>
        [MenuPropertyConverter("LinkOffsetInputConverter")]
        readonly LinkValueConverter linkOffsetInputConverter;

        /// <summary>
        /// Converts a speed multiplier to display text.
        /// </summary>
        [MenuPropertyConverter("SpeedMultiplierConverter")]
        readonly SpeedMultiplierConverter speedMultiplierConverter;

        /// <summary>
        /// Input counterpart of the speed multiplier converter.
        /// </summary>
        [MenuPropertyConverter("SpeedMultiplierInputConverter")]
        readonly SpeedMultiplierConverter speedMultiplierInputConverter;

        #endregion Converters

        #region Selections

        /// <summary>
        /// Backing field for CueSelection; only assign it through the property so the Changed
        /// handler stays attached to the current selection.
        /// </summary>
        PlaybackCueSelectionEditor cueSelection;

        /// <summary>
        /// Current cue selection editor. Setting it moves the Changed handler from the old
        /// selection to the new one, and assigning the same instance again does nothing.
        /// </summary>
        public PlaybackCueSelectionEditor CueSelection
        {
            get
            {
                return cueSelection;
            }
            // Protected so only this class or a subclass can swap the selection, which keeps
            // subscription and unsubscription paired.
            protected set
            {
                // Compares as object so an overloaded equality operator on the editor type cannot
                // treat two different instances as equal and skip moving the subscription.
                if ((object)cueSelection != (object)value)
                {
                    // Unsubscribe from the old selection before replacing it, otherwise the old
                    // editor would keep raising CueSelection_Changed into this menu and keep it
                    // alive.
                    if (cueSelection != null) cueSelection.CueSelection.Changed -= new EventHandler<HandleSelectionChangedEventArgs<PlaybackCueHandle>>(CueSelection_Changed);

                    cueSelection = value;

                    // Subscribes only when the new value is not null, so setting null detaches the
                    // handler and leaves nothing subscribed.
                    if (cueSelection != null) cueSelection.CueSelection.Changed += new EventHandler<HandleSelectionChangedEventArgs<PlaybackCueHandle>>(CueSelection_Changed);
                }
            }
        }

        /// <summary>
        /// Display mode flag for time values.
        /// </summary>
        bool TimeCodeDisplayMode;

        /// <summary>
        /// Control times currently shown for editing.
        /// </summary>
        [MenuProperty("ActiveControlTime")]
        readonly MenuProperty<ControlTimes> activeControlTime;

        /// <summary>
        /// Name of the control whose times are being edited.
        /// </summary>
        [MenuProperty("EditControlName")]
        readonly MenuProperty<String> editControlName;

        /// <summary>
        /// Control handle that the control time properties currently refer to.
        /// </summary>
        FixtureControlHandle contextControlHandle;

        /// <summary>
        /// State info for the context control.
        /// </summary>
        PlaybackCueControlStateInfo contextControlInfo;

        /// <summary>
        /// Set while groups are being changed.
        /// </summary>
        bool changingGroups;

        /// <summary>
        /// Caption text shown by the menu.
        /// </summary>
        [MenuProperty("CaptionText")]
        readonly MenuProperty<String> captionText;

        /// <summary>
        /// Whether groups are being edited for the selected playback.
        /// </summary>
        [MenuProperty("EditingGroups")]
        readonly MenuProperty<bool> editingGroups;

        /// <summary>
        /// Whether groups are being edited for the programmer.
        /// </summary>
        [MenuProperty("Programmer.EditingGroups")]
        readonly MenuProperty<bool> programmerEditingGroups;

        /// <summary>
        /// Set when the programmer control times differ from their stored values.
        /// </summary>
        [MenuProperty("Programmer.ControlTimesChanged")]
        readonly MenuProperty<bool> controlTimesProgrammerChanged;

        /// <summary>
        /// Programmer delay time for the context control.
        /// </summary>
        [MenuProperty("Programmer.ControlDelayTime")]
        readonly MenuProperty<AcwTimeSpan> programmerControlDelayTime;
      
        /// <summary>
        /// Set when the programmer control delay time has changed.
        /// </summary>
        [MenuProperty("Programmer.ControlDelayTimeChanged")]
        readonly MenuProperty<bool> programmerControlDelayTimeChanged;

        /// <summary>
        /// Programmer fade time for the context control.
        /// </summary>
        [MenuProperty("Programmer.ControlFadeTime")]
        readonly MenuProperty<AcwTimeSpan> programmerControlFadeTime;

        /// <summary>
        /// Set when the programmer control fade time has changed.
        /// </summary>
        [MenuProperty("Programmer.ControlFadeTimeChanged")]
        readonly MenuProperty<bool> programmerControlFadeTimeChanged;

        /// <summary>
        /// Delay time of the context control within the selected cue.
        /// </summary>
        [MenuProperty("ControlDelayTime")]
        readonly MenuProperty<AcwTimeSpan> controlDelayTime;

        /// <summary>
        /// Fade time of the context control within the selected cue.
        /// </summary>
        [MenuProperty("ControlFadeTime")]
        readonly MenuProperty<AcwTimeSpan> controlFadeTime;

        /// <summary>
        /// Playback whose properties are being edited.
        /// </summary>
        PlaybackHandle selectedPlayback;

        /// <summary>
        /// State info for the selected playback.
        /// </summary>
        PlaybackStateInfo selectedPlayabckInfo;

        /// <summary>
        /// The Selected Cue Property
        /// </summary>
        [MenuProperty("SelectedCueProperty")]
        protected readonly MenuProperty<CueProperties> contextCueProperty;

        /// <summary>
        /// The Previous Selected Cue Property
        /// </summary>
        [MenuProperty("PreviousSelectedCueProperty")]
        protected readonly MenuProperty<CueProperties> previousSelectedCueProperty;

        /// <summary>
        /// The Selected Playback Property
        /// </summary>
        [MenuProperty("SelectedPlaybackProperty")]
        protected readonly MenuProperty<EditorPlaybackProperties> selectedPlaybackProperty;
        /// <summary>
        /// State info for the cue currently in context.
        /// </summary>
        PlaybackCueStateInfo contextCueInfo;
         #endregion Selections

        #region Playback Properties

        /// <summary>
        /// Playback Speed
        /// </summary>
        [MenuProperty("PlaybackSpeed")]
        readonly MenuProperty<float> playbackSpeed;

        /// <summary>
        /// Chase Crossfade
        /// </summary>
        [MenuProperty("ChaseXFade")]
        readonly MenuProperty<float> chaseXFade;

        /// <summary>
        /// Chase Beat Count
        /// </summary>
        [MenuProperty("ChaseBeatCount")]
        readonly MenuProperty<AcwBeatCount> chaseBeatCountProperty;

        /// <summary>
        /// Chase Speed Multiplier
        /// </summary>
        [MenuProperty("ChaseSpeedMultiplier")]
        readonly MenuProperty<double> chaseSpeedMultiplierProperty;

        /// <summary>
        /// Playback Release Time
        /// </summary>
        [MenuProperty("PlaybackReleaseTime")]
        protected readonly MenuProperty<AcwTimeSpan> playbackReleaseTime;

        /// <summary>
        /// Chase Fixture Overlap
        /// </summary>
        [MenuProperty("ChaseFixtureOverlap")]
        readonly MenuProperty<float> chaseFixtureOverlap;

        /// <summary>
        /// Chase Global Link
        /// </summary>
        [MenuProperty("ChaseGlobalLink")]
        readonly MenuProperty<AcwChaseGlobalLink> chaseGlobalLink;

        #endregion Playback Properties

        #region Cue Properties

        /// <summary>
        /// Cue Flash In Time
        /// </summary>
        [MenuProperty("FlashInTime")]
        protected readonly MenuProperty<AcwTimeSpan> flashInTime;

        /// <summary>
        /// Flash Out Time
        /// </summary>
        [MenuProperty("FlashOutTime")]
        protected readonly MenuProperty<AcwTimeSpan> flashOutTime;

        /// <summary>
        /// Cue Delay In Time
        /// </summary>
        [MenuProperty("CueDelayInTime")]
        protected readonly MenuProperty<AcwTimeSpan> cueDelayInTime;

        /// <summary>
        /// Cue Fade In Time
        /// </summary>
        [MenuProperty("CueFadeInTime")]
        protected readonly MenuProperty<AcwTimeSpan> cueFadeInTime;

        /// <summary>
        /// Cue Delay Out Time
        /// </summary>
        [MenuProperty("CueDelayOutTime")]
        protected readonly MenuProperty<AcwTimeSpan> cueDelayOutTime;

        /// <summary>
        /// Cue Fade Out Time
        /// </summary>
        [MenuProperty("CueFadeOutTime")]
        protected readonly MenuProperty<AcwTimeSpan> cueFadeOutTime;

        /// <summary>
        /// Cue Fixture Overlap
        /// </summary>
        [MenuProperty("CueFixtureOverlap")]
        protected readonly MenuProperty<float> cueFixtureOverlap;

        /// <summary>
        /// Cue Link Offset
        /// </summary>
        [MenuProperty("CueLinkOffset")]
        protected readonly MenuProperty<ObservableLinkValue> cueLinkOffset;

        /// <summary>
        /// Cue Link Offset Type
        /// </summary>
        [MenuProperty("CueLinkOffsetType")]
        protected readonly MenuProperty<AcwLinkOffsetType> cueLinkOffsetType;

        /// <summary>
        /// Cue Link 
        /// </summary>
        [MenuProperty("CueLink")]
        protected readonly MenuProperty<AcwLinkType> cueLink;

        /// <summary>
        /// Cue Play Mode
        /// </summary>
        [MenuProperty("CueMode")]
        protected readonly MenuProperty<AcwCueMode> cueMode;

        /// <summary>
        /// Cue Tracking
        /// </summary>
        [MenuProperty("CueTracking")]
        protected readonly MenuProperty<AcwTrackingType> cueTracking;

        /// <summary>
        /// Whether the Cue is Diaabled or not
        /// </summary>
        [MenuProperty("Disabled")]
        protected readonly MenuProperty<bool?> disabled;

        /// <summary>
        /// Cue Legend
        /// </summary>
        [MenuProperty("CueLegend")]
        protected readonly MenuProperty<String> cueLegend;

        /// <summary>
        /// Cue Preload Setting
        /// </summary>
        [MenuProperty("CuePreload")]
        protected readonly MenuProperty<bool?> cuePreload;

        /// <summary>
        /// Cue Move In Dark Mode
        /// </summary>
        [MenuProperty("CueMoveInDark")]
        protected readonly MenuProperty<AcwMoveInDarkMode> cueMoveInDark;

        /// <summary>
        /// Cue Move In Darl Trigger 
        /// </summary>
        [MenuProperty("CueMoveInDarkTrigger")]
        protected readonly MenuProperty<float> cueMoveInDarkTrigger;

        /// <summary>
        /// Cue Move in Dark Inhibit 
        /// </summary>
        [MenuProperty("CueMoveInDarkInhibit")]
        protected readonly MenuProperty<bool?> cueMoveInDarkInhibit;

        /// <summary>
        /// Cue Move In Dark Delay
        /// </summary>
        [MenuProperty("CueMoveInDarkDelay")]
        protected readonly MenuProperty<AcwTimeSpan> cueMoveInDarkDelay;

        /// <summary>
        /// Cue Move In Dark Fade
        /// </summary>
        [MenuProperty("CueMoveInDarkFade")]
        protected readonly MenuProperty<AcwTimeSpan> cueMoveInDarkFade;

        /// <summary>
        /// Whether the fade in time is taken from the programmer.
        /// </summary>
        [MenuProperty("FadeInProgrammer")]
        readonly MenuProperty<bool> fadeInProgrammer;

        /// <summary>
        /// Whether the delay in time is taken from the programmer.
        /// </summary>
        [MenuProperty("DelayInProgrammer")]
        readonly MenuProperty<bool> delayInProgrammer;

        /// <summary>
        /// Whether the fade out time is taken from the programmer.
        /// </summary>
        [MenuProperty("FadeOutInProgrammer")]
        readonly MenuProperty<bool> fadeOutInProgrammer;

        /// <summary>
        /// Whether the delay out time is taken from the programmer.
        /// </summary>
        [MenuProperty("DelayOutInProgrammer")]
        readonly MenuProperty<bool> delayOutInProgrammer;

        /// <summary>
        /// Whether the fixture overlap is taken from the programmer.
        /// </summary>
        [MenuProperty("FixtureOverlapInProgrammer")]
        readonly MenuProperty<bool> fixtureOverlapInProgrammer;

        /// <summary>
        /// Whether the move in dark fade is taken from the programmer.
        /// </summary>
        [MenuProperty("MoveInDarkFadeInProgrammer")]
        readonly MenuProperty<bool> moveInDarkFadeInProgrammer;

        /// <summary>
        /// Whether the move in dark delay is taken from the programmer.
        /// </summary>
        [MenuProperty("MoveInDarkDelayInProgrammer")]
        readonly MenuProperty<bool> moveInDarkDelayInProgrammer;

        #region Autoload Properties

        /// <summary>
        /// Cue Autoload Delay 
        /// </summary>
        [MenuProperty("CueAutoloadDelay")]
        protected readonly MenuProperty<AcwTimeSpan> cueAutoloadDelay;

        /// <summary>
        /// Cue Autload Fade In 
        /// </summary>
        [MenuProperty("CueAutoloadFade")]
        protected readonly MenuProperty<AcwTimeSpan> cueAutoloadFade;

        /// <summary>
        /// Cue Autoload Fade Out
        /// </summary>
        [MenuProperty("CueAutoloadFadeOut")]
        protected readonly MenuProperty<AcwTimeSpan> cueAutoloadFadeOut;

        #endregion Autoload Properties

        #region Curve Properties

        /// <summary>
        /// Cue Curve
        /// </summary>
        [MenuProperty("CueCurve")]
        protected readonly MenuProperty<int> cueCurve;

        /// <summary>
        /// Display name of the curve chosen by CueCurve.
        /// </summary>
        [MenuProperty("CueCurveName")]
        readonly MenuProperty<String> curveName;

        #endregion Curve Properties

        /// <summary>
        /// Cue Notes
        /// </summary>
        [MenuProperty("CueNotes")]
        protected readonly MenuProperty<String> cueNotes;

        /// <summary>
        /// Speed multiplier of the selected cue.
        /// </summary>
        [MenuProperty("CueSpeedMultiplier")]
        readonly MenuProperty<double> cueSpeedMultiplierProperty;

        #endregion Cue Properties

        /// <summary>
        /// Queue that runs time info work.
        /// </summary>
        InvokeQueue infoTimeThread;

        #region Programmer

        /// <summary>
        /// Whether the menu edits programmer times instead of playback cue times.
        /// </summary>
        [MenuProperty("ProgrammerTimesEditMode")]
        readonly MenuProperty<bool> programmerTimesEditModeProperty;

        /// <summary>
        /// Programmer playback whose times are edited.
        /// </summary>
        PlaybackHandle selectedProgrammer;

        /// <summary>
        /// Cue of the programmer playback whose times are edited.
        /// </summary>
        PlaybackCueHandle selectedProgrammerCue;

        /// <summary>
        /// Programmer cue delay in time.
        /// </summary>
        [MenuProperty("ProgrammerCueDelayInTime")]
        readonly MenuProperty<AcwTimeSpan> programmerCueDelayInTime;

        /// <summary>
        /// Programmer cue fade in time.
        /// </summary>
        [MenuProperty("ProgrammerCueFadeInTime")]
        readonly MenuProperty<AcwTimeSpan> programmerCueFadeInTime;

        /// <summary>
        /// Programmer cue delay out time.
        /// </summary>
        [MenuProperty("ProgrammerCueDelayOutTime")]
        readonly MenuProperty<AcwTimeSpan> programmerCueDelayOutTime;

        /// <summary>
        /// Programmer cue fade out time.
        /// </summary>
        [MenuProperty("ProgrammerCueFadeOutTime")]
        readonly MenuProperty<AcwTimeSpan> programmerCueFadeOutTime;

        /// <summary>
        /// Programmer cue fixture overlap.
        /// </summary>
        [MenuProperty("ProgrammerCueFixtureOverlap")]
        protected readonly MenuProperty<float> programmerCueFixtureOverlap;

        /// <summary>
        /// Programmer release time.
        /// </summary>
        [MenuProperty("ProgrammerReleaseTime")]
        protected readonly MenuProperty<AcwTimeSpan> programmerReleaseTime;

        /// <summary>
        /// Mask controller used by this editor.
        /// </summary>
        protected MaskController Masks { get; set; }

        /// <summary>
        /// History controller used by this editor.
        /// </summary>
        public HistoryController History { get; set; }
        

        #endregion Programmer
    }
}
