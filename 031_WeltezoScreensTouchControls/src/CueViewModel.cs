/*
 * Presents one cue of a playback as bindable properties for a touch-screen cue list. It listens to
 * a parent playback handle and to a cue handle. Their info objects raise events that are posted
 * onto the dispatcher captured at construction. On that thread, FillCueInformation copies the
 * stored cue fields into display properties, while FillLiveCueInfo and OnParentInfoLiveUpdated
 * compute the progress bars and the live, next and A/B flags. The controllers it uses are injected
 * through static setters and shared by every instance; the playback controller is held only
 * weakly. Setting CueHandle and ParentPlayback to null, as OnDispose does, removes the handle and
 * info subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using StringHandler = Weltezo.Menus.StringHandler;
using Weltezo.Screens.Touch.Controls.PlaybackView.FadeProgressCalculator;
using Weltezo.Screens.Touch.ViewModels.Cue;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// One instance backs one cue row. Collaborators come from static fields, so they are set once
    /// for all rows. Cue data enters through CueHandle and live playback state through
    /// ParentPlayback. Most setters skip equal values and raise PropertyChanged only on a real
    /// change.
    /// </summary>
    public class CueViewModel : ViewModelBase
    {
        /// <summary>
        /// Placeholder shown by Curve and Tracking until a cue is filled; UpdateTracking also uses
        /// it for AcwTrackingType.NotSet.
        /// </summary>
        public const string EmptyControlText = "-";

        /// <summary>
        /// Weakly held and static, so no row keeps the playback controller alive; every instance
        /// reads the same target.
        /// </summary>
        protected static WeakReference<PlaybackController> playbackControllerReference;
        /// <summary>
        /// Returns null when no controller was ever set or the target has been collected, so
        /// callers must check the result; the Legend setter does this before writing back.
        /// </summary>
        protected static PlaybackController PlaybackControllerReference
        {
            get
            {
                PlaybackController player = null;
                if (playbackControllerReference != null)
                    playbackControllerReference.TryGetTarget(out player);
                return player;
            }
        }

        /// <summary>
        /// A null argument is ignored, so an earlier controller stays referenced rather than being
        /// cleared.
        /// </summary>
        public static void SetPlaybackController(PlaybackController controller)
        {
            if (controller != null)
                playbackControllerReference = new WeakReference<PlaybackController>(controller);
        }

        protected static PaletteController PalettesControllerReference;
        /// <summary>
        /// The same palette controller is also handed to CuePropertyViewModelBase, so the delay,
        /// fade and overlap child view models share it with the rows.
        /// </summary>
        public static void SetPaletteController(PaletteController palettes)
        {
            PalettesControllerReference = palettes;
            CuePropertyViewModelBase.PalettesControllerReference = palettes;
        }

        protected static IconController IconControllerReference;
        /// <summary>
        /// Like the palette setter, this also pushes the icon controller into
        /// CuePropertyViewModelBase for the child property view models.
        /// </summary>
        public static void SetIconController(IconController icons)
        {
            IconControllerReference = icons;
            CuePropertyViewModelBase.IconControllerReference = icons;
        }

        /// <summary>
        /// Read only when building MacroLinks. The lookup there uses null-conditional access, so
        /// without a controller the macro list is empty.
        /// </summary>
        private static UserMacroController MacroControllerReference;
        public static void SetMacroController(UserMacroController controller)
        {
            MacroControllerReference = controller;
        }

        /// <summary>
        /// Used by UpdateShapes to turn each shape id in the cue into shape information for its
        /// CueShapeViewModel.
        /// </summary>
        private static ShapeEditor ShapeEditorReference;
        public static void SetShapeEditor(ShapeEditor shapeEditor)
        {
            ShapeEditorReference = shapeEditor;
        }

        /// <summary>
        /// Handle and info events may be raised on other threads; their work is posted here so that
        /// bound properties change on this dispatcher's thread.
        /// </summary>
        private Dispatcher Dispatcher { get; set; }

        public CueViewModel()
        {
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so updates are
            // marshalled to whichever thread constructed the row.
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// CueHandle is assigned before ParentPlayback. Assigning the playback sets PlaybackInfo,
        /// which runs OnParentInfoLiveUpdated, and that reads Cue.Id and CueInfo.Id. With the cue
        /// handle first, the cue info is already in place.
        /// </summary>
        public CueViewModel(PlaybackHandle parentPlayback, PlaybackCueHandle cueHandle) : this()
        {
            CueHandle = cueHandle;
            ParentPlayback = parentPlayback;
        }

        private PlaybackHandle parentPlayback;
        /// <summary>
        /// A new value unhooks the old handle, registers with the new one, copies its Info into
        /// PlaybackInfo, and then re-derives the A/B state. Assigning the same handle again does
        /// nothing.
        /// </summary>
        public PlaybackHandle ParentPlayback
        {
            get => parentPlayback;
            set
            {
                if (parentPlayback != value)
                {
                    if (parentPlayback != null)
                    {
                        // Deregistering before the swap stops the old playback from feeding this
                        // row once it points at another playback.
                        parentPlayback.DeRegisterInfoClient(this);
                        parentPlayback.StreamStateChanged -= parentPlayback_StreamStateChanged;
                    }

                    parentPlayback = value;

                    if (parentPlayback != null)
                    {
                        parentPlayback.RegisterInfoClient(this);
                        // The PlaybackInfo setter hooks the info events and recomputes live flags
                        // before the stream-state event is attached.
                        PlaybackInfo = parentPlayback.Info;
                        parentPlayback.StreamStateChanged += parentPlayback_StreamStateChanged;
                    }
                    else
                    {
                        // Clearing PlaybackInfo makes its setter run OnParentInfoLiveUpdated with
                        // no info, which resets the progress bars and clears the live and next
                        // flags.
                        PlaybackInfo = null;
                    }

                    // Runs for a null playback too, where UpdateIsInABMode clears both A/B flags.
                    UpdateIsInABMode();
                }
            }
        }

        /// <summary>
        /// The stream state can change on any thread; UpdateIsInABMode re-posts itself when it is
        /// not on the dispatcher thread.
        /// </summary>
        private void parentPlayback_StreamStateChanged(object sender, EventArgs e)
        {
            UpdateIsInABMode();
        }

        /// <summary>
        /// A/B mode holds only while the stream state is AB. Leaving it clears the A/B live
        /// flag; entering it clears the next-cue flag. OnParentInfoLiveUpdated then recomputes the
        /// live flags for the new mode.
        /// </summary>
        private void UpdateIsInABMode()
        {
            // Off the dispatcher thread, the call queues itself with BeginInvoke and returns, so
            // the flags change later and not before this call returns.
            if (Dispatcher.CheckAccess())
            {
                if(ParentPlayback != null)
                {
                    IsInABMode = ParentPlayback.StreamStateChange == AcwOutputStream.AB;
                    if (!IsInABMode)
                        IsABLiveCue = false;
                    else
                        IsNextCue = false;
                    OnParentInfoLiveUpdated();
                }
                else
                {
                    // Without a parent playback there is no stream state to compare, so the row is
                    // shown as outside A/B mode.
                    IsInABMode = false;
                    IsABLiveCue = false;
                }
            }
            else
            {
                Dispatcher.BeginInvoke((System.Action)UpdateIsInABMode);
            }
        }

        private PlaybackStateInfo playbackInfo;
        /// <summary>
        /// A new value moves three subscriptions (information updated, live info updated and, for
        /// stepped info only, cue updated) from the old info to the new one. It then picks a
        /// progress calculator and recomputes the live flags. A null value only unhooks and
        /// recomputes.
        /// </summary>
        public PlaybackStateInfo PlaybackInfo
        {
            get => playbackInfo;
            set
            {
                if (playbackInfo != value)
                {
                    if (playbackInfo != null)
                    {
                        playbackInfo.PlaybackInformationUpdated -= playbackInfo_PlaybackInformationUpdated;
                        playbackInfo.LivePlaybackInfoUpdated -= parentInfo_LiveUpdated;
                        // CueUpdated exists only on SteppedPlaybackStateInfo, so both the unhook
                        // and the hook are guarded by a type test.
                        if(playbackInfo is SteppedPlaybackStateInfo)
                        {
                            ((SteppedPlaybackStateInfo)playbackInfo).CueUpdated -= CueViewModel_CueUpdated;
                        }
                    }

                    playbackInfo = value;

                    if (playbackInfo != null)
                    {
                        playbackInfo.PlaybackInformationUpdated += playbackInfo_PlaybackInformationUpdated;
                        playbackInfo.LivePlaybackInfoUpdated += parentInfo_LiveUpdated;
                        if (playbackInfo is SteppedPlaybackStateInfo)
                        {
                            ((SteppedPlaybackStateInfo)playbackInfo).CueUpdated += CueViewModel_CueUpdated;
                        }
                        // The calculator depends on the playback type, so it is chosen again
                        // whenever a different info object arrives.
                        SetProgressCalaculator(value);
                    }

                    // Runs for null as well, where OnParentInfoLiveUpdated resets progress and
                    // clears the live flags.
                    OnParentInfoLiveUpdated();
                }
            }
        }

        /// <summary>
        /// Reacts only to this cue while it is not live (state Stopped), which is when a move in dark
        /// can run. Existing live info keeps its other fields; only the two move in dark durations
        /// are copied in.
        /// </summary>
        private void CueViewModel_CueUpdated(object sender, LivePlayBackCueInformation cueInfo)
        {
            // Updates for other cues in the same playback are dropped by the id comparison.
            if(CueInfo.Id == cueInfo.CueId && cueInfo.State == LivePlaybackStates.Stopped)
            {
                // The first update is stored as the live information itself; later ones change
                // only the two durations, as described above.
                if (CueInfo.LiveCueInformation == null)
                    CueInfo.LiveCueInformation = cueInfo;
                else
                {
                    CueInfo.LiveCueInformation.LiveCueMoveInDarkDelayDuration = cueInfo.LiveCueMoveInDarkDelayDuration;
                    CueInfo.LiveCueInformation.LiveCueMoveInDarkFadeDuration = cueInfo.LiveCueMoveInDarkFadeDuration;
                }
                UpdateMoveInDarkState();
            }
        }

        /// <summary>
        /// Assigns false and then true. The MoveInDarkStarted setter has no equality check, so both
        /// assignments raise PropertyChanged, and bindings see a false-to-true transition on every
        /// call, even when the flag was already true.
        /// </summary>
        private void UpdateMoveInDarkState()
        {
            if (Dispatcher.CheckAccess())
            {
                MoveInDarkStarted = false;
                MoveInDarkStarted = true;
            }
            else
            {
                // Called from CueUpdated, which can arrive off the dispatcher thread, so the
                // method re-queues itself there.
                Dispatcher.BeginInvoke((VoidHandler)UpdateMoveInDarkState);
            }
        }

        private PlaybackCueHandle cueHandle;
        /// <summary>
        /// A new value moves the selection and info subscriptions to the new handle. Assigning
        /// CueInfo from the handle immediately fills the display and live properties.
        /// OnCueHandleUpdated then derives Selected and Highlighted.
        /// </summary>
        public PlaybackCueHandle CueHandle
        {
            get => cueHandle;
            set
            {
                if (cueHandle != value)
                {
                    // Unregister from any existing handle and info
                    if (cueHandle != null)
                    {
                        cueHandle.SelectedChanged -= cueHandle_SelectedChanged;
                        // Deregistering before the swap stops the previous handle from pushing
                        // info into this row.
                        cueHandle.DeRegisterInfoClient(this);
                    }

                    cueHandle = value;

                    // Register to cue handle and get its info
                    if (cueHandle != null)
                    {
                        cueHandle.RegisterInfoClient(this);
                        cueHandle.SelectedChanged += cueHandle_SelectedChanged;
                        // The CueInfo setter runs FillCueInformation and FillLiveCueInfo straight
                        // away, so the row is populated before any update event arrives.
                        CueInfo = cueHandle.Info;
                    }
                    else
                    {
                        CueInfo = null;
                    }

                    // Runs for null too, where both Selected and Highlighted become false.
                    OnCueHandleUpdated();
                }
            }
        }

        private double cueProgress;
        /// <summary>
        /// Progress bars are filled by FillLiveCueInfo. FillLiveCueInfo treats a CueProgress of
        /// exactly 1.0 as done and zeroes every bar.
        /// </summary>
        public double CueProgress
        {
            get => cueProgress;
            set
            {
                if (cueProgress != value)
                {
                    cueProgress = value;
                    OnPropertyChanged(nameof(CueProgress));
                }
            }
        }

        private double delayInProgress;
        public double DelayInProgress
        {
            get => delayInProgress;
            set
            {
                if (delayInProgress != value)
                {
                    delayInProgress = value;
                    OnPropertyChanged(nameof(DelayInProgress));
                }
            }
        }

        private double delayOutProgress;
        public double DelayOutProgress
        {
            get => delayOutProgress;
            set
            {
                if (delayOutProgress != value)
                {
                    delayOutProgress = value;
                    OnPropertyChanged(nameof(DelayOutProgress));
                }
            }
        }

        private double fadeInProgress;
        public double FadeInProgress
        {
            get => fadeInProgress;
            set
            {
                if (fadeInProgress != value)
                {
                    fadeInProgress = value;
                    OnPropertyChanged(nameof(FadeInProgress));
                }
            }
        }

        private double fadeOutProgress;
        public double FadeOutProgress
        {
            get => fadeOutProgress;
            set
            {
                if (fadeOutProgress != value)
                {
                    fadeOutProgress = value;
                    OnPropertyChanged(nameof(FadeOutProgress));
                }
            }
        }

        private double linkProgress;
        public double LinkProgress
        {
            get => linkProgress;
            set
            {
                if (linkProgress != value)
                {
                    linkProgress = value;
                    OnPropertyChanged(nameof(LinkProgress));
                }
            }
        }

        private bool moveInDarkStarted;
        /// <summary>
        /// Unlike the other setters, this one has no equality check, so every assignment notifies;
        /// UpdateMoveInDarkState depends on this.
        /// </summary>
        public bool MoveInDarkStarted
        {
            get => moveInDarkStarted;
            set
            {
                moveInDarkStarted = value;
                OnPropertyChanged(nameof(MoveInDarkStarted));
            }
        }

        /// <summary>
        /// Each setter notifies only for bars that were not already zero. MoveInDarkStarted is not
        /// touched here.
        /// </summary>
        public void ResetProgress()
        {
            CueProgress = 0d;
            DelayInProgress = 0d;
            DelayOutProgress = 0d;
            FadeInProgress = 0d;
            FadeOutProgress = 0d;
            LinkProgress = 0d;
        }

        private PlaybackCueStateInfo cueInfo;
        /// <summary>
        /// Each fill runs before its event is hooked, so the current state is read directly rather
        /// than waiting for the first event. Setting null only unhooks; the values already shown
        /// stay as they were.
        /// </summary>
        protected PlaybackCueStateInfo CueInfo
        {
            get => cueInfo;
            set
            {
                if (cueInfo != value)
                {
                    // Unregister from any existing cue
                    if (cueInfo != null)
                    {
                        cueInfo.SelfUpdated -= cueInfo_Updated;
                        cueInfo.LiveInfoUpdated -= cueLiveInfo_Updated;
                    }

                    cueInfo = value;

                    // Register to new cue info
                    if (cueInfo != null)
                    {
                        FillCueInformation();
                        cueInfo.SelfUpdated += cueInfo_Updated;
                        FillLiveCueInfo();
                        cueInfo.LiveInfoUpdated += cueLiveInfo_Updated;
                    }
                }
            }
        }

        /// <summary>
        /// Selection can change on any thread, so the recompute is posted to the dispatcher and
        /// runs after this handler returns.
        /// </summary>
        private void cueHandle_SelectedChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke((VoidHandler)OnCueHandleUpdated);
        }

        /// <summary>
        /// Called directly from the CueHandle setter and posted from the selection event. With no
        /// handle, both flags are cleared.
        /// </summary>
        protected void OnCueHandleUpdated()
        {
            if (CueHandle == null)
            {
                Selected = false;
                Highlighted = false;
            }
            else
            {
                // && binds tighter than ||. The row counts as selected when preview is Selected, or in
                // Inactive when the handle is selected; any other preview state gives
                // false.
                Selected = CueHandle.PreviewSelected == PreviewState.Selected ||
                           CueHandle.PreviewSelected == PreviewState.Inactive && CueHandle.Selected;

                // Highlighted mirrors the handle as-is, with no dependence on preview state.
                Highlighted = CueHandle.Highlighted;
            }
        }

        private bool selected;
        public bool Selected
        {
            get => selected;
            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged(nameof(Selected));
                }
            }
        }

        private bool highlighted;
        public bool Highlighted
        {
            get => highlighted;
            set
            {
                if (highlighted != value)
                {
                    highlighted = value;
                    OnPropertyChanged(nameof(Highlighted));
                }
            }
        }

        private bool showPalettes;
        /// <summary>
        /// The flag is pushed to seven child models: the four delay and fade times, the overlap and
        /// the two move-in-dark times. The three autoload time models are not included.
        /// </summary>
        public bool ShowPalettes
        {
            get => showPalettes;
            set
            {
                if (showPalettes != value)
                {
                    showPalettes = value;

                    DelayIn.ShowPalette = showPalettes;
                    FadeIn.ShowPalette = showPalettes;
                    DelayOut.ShowPalette = showPalettes;
                    FadeOut.ShowPalette = showPalettes;

                    FixtureOverlap.ShowPalette = showPalettes;

                    MoveInDarkDelay.ShowPalette = showPalettes;
                    MoveInDarkFade.ShowPalette = showPalettes;

                    OnPropertyChanged(nameof(ShowPalettes));
                }
            }
        }

        private bool timeCodeDisplayMode;
        /// <summary>
        /// The flag goes to all nine time models, including the autoload ones but not the overlap.
        /// AutoloadTimes is then rebuilt, because its text comes from the autoload models'
        /// DisplayValue.
        /// </summary>
        public bool TimeCodeDisplayMode
        {
            get => timeCodeDisplayMode;
            set
            {
                if (timeCodeDisplayMode != value)
                {
                    timeCodeDisplayMode = value;

                    DelayIn.TimeCodeDisplayMode = timeCodeDisplayMode;
                    FadeIn.TimeCodeDisplayMode = timeCodeDisplayMode;
                    DelayOut.TimeCodeDisplayMode = timeCodeDisplayMode;
                    FadeOut.TimeCodeDisplayMode = timeCodeDisplayMode;

                    MoveInDarkDelay.TimeCodeDisplayMode = timeCodeDisplayMode;
                    MoveInDarkFade.TimeCodeDisplayMode = timeCodeDisplayMode;

                    AutoloadDelay.TimeCodeDisplayMode = timeCodeDisplayMode;
                    AutoloadFade.TimeCodeDisplayMode = timeCodeDisplayMode;
                    AutoloadFadeOut.TimeCodeDisplayMode = timeCodeDisplayMode;

                    UpdateAutoLoadTimesDisplay();

                    OnPropertyChanged(nameof(TimeCodeDisplayMode));
                }
            }
        }

        /// <summary>
        /// Null until cue info is assigned; OnParentInfoLiveUpdated reads Cue.Id, so it relies on a
        /// cue being present when playback info is set.
        /// </summary>
        public PlaybackCueInformation Cue => cueInfo?.Cue;

        /// <summary>
        /// -1 marks a row that has not been filled from a cue yet; FillCueInformation replaces it
        /// with the cue's number.
        /// </summary>
        private float cueNumber = -1;
        public float CueNumber
        {
            get => cueNumber;
            set
            {
                if (cueNumber != value)
                {
                    cueNumber = value;
                    OnPropertyChanged(nameof(CueNumber));
                }
            }
        }

        private string legend = string.Empty;
        /// <summary>
        /// After updating locally, the new text is sent to the playback controller for the current
        /// CueNumber. This happens only when both the controller and a parent playback exist;
        /// otherwise the change stays local.
        /// </summary>
        public string Legend
        {
            get => legend;
            set
            {
                if (legend != value)
                {
                    UpdateLegend(value);

                    if (PlaybackControllerReference != null && ParentPlayback != null)
                    {
                        PlaybackControllerReference.SetCueLegend(ParentPlayback, CueNumber, legend);
                    }
                }
            }
        }

        /// <summary>
        /// Skips the equality check and the write-back, so FillCueInformation can show a cue's own
        /// description without sending it back to the controller.
        /// </summary>
        private void UpdateLegend(string value)
        {
            legend = value;
            OnPropertyChanged(nameof(Legend));
        }

        /// <summary>
        /// The time child models are filled through SetInfo in FillCueInformation. Replacing one
        /// through the setter raises no change notification and leaves the old one undisposed by
        /// this class.
        /// </summary>
        private CueAcwTimePropertyViewModel delayIn = new CueAcwTimePropertyViewModel(string.Empty);
        public CueAcwTimePropertyViewModel DelayIn
        {
            get => delayIn; set { delayIn = value; }
        }

        private CueAcwTimePropertyViewModel fadeIn = new CueAcwTimePropertyViewModel(string.Empty);
        public CueAcwTimePropertyViewModel FadeIn
        {
            get => fadeIn; set { fadeIn = value; }
        }

        private CueAcwTimePropertyViewModel delayOut = new CueAcwTimePropertyViewModel(string.Empty);
        public CueAcwTimePropertyViewModel DelayOut
        {
            get => delayOut; set { delayOut = value; }
        }

        private CueAcwTimePropertyViewModel fadeOut = new CueAcwTimePropertyViewModel(string.Empty);
        public CueAcwTimePropertyViewModel FadeOut
        {
            get => fadeOut; set { fadeOut = value; }
        }

        /// <summary>
        /// Filled from the cue's fixture overlap; it takes ShowPalette but not the time-code
        /// display mode.
        /// </summary>
        private CueOverlapPropertyViewModel fixtureOverlap = new CueOverlapPropertyViewModel("%");
        public CueOverlapPropertyViewModel FixtureOverlap
        {
            get => fixtureOverlap; set { fixtureOverlap = value; }
        }

        private LinkValue linkOffset = new LinkValue();
        public LinkValue LinkOffset
        {
            get => linkOffset;
            set
            {
                if (linkOffset != value)
                {
                    linkOffset = value;
                    OnPropertyChanged(nameof(LinkOffset));
                }
            }
        }

        private AcwLinkType link = AcwLinkType.Go;
        public AcwLinkType Link
        {
            get => link;
            set
            {
                if (link != value)
                {
                    link = value;
                    OnPropertyChanged(nameof(Link));
                }
            }
        }

        private AcwMoveInDarkMode moveInDark;
        /// <summary>
        /// MoveInDarkDisplay is computed from this value, so both names are notified.
        /// </summary>
        public AcwMoveInDarkMode MoveInDark
        {
            get => moveInDark;
            set
            {
                if (moveInDark != value)
                {
                    moveInDark = value;
                    OnPropertyChanged(nameof(MoveInDark));
                    OnPropertyChanged(nameof(MoveInDarkDisplay));
                }
            }
        }

        private float moveInDarkTrigger;
        /// <summary>
        /// The trigger also feeds MoveInDarkDisplay, so that computed name is notified too.
        /// </summary>
        public float MoveInDarkTrigger
        {
            get => moveInDarkTrigger;
            set
            {
                if (moveInDarkTrigger != value)
                {
                    moveInDarkTrigger = value;
                    OnPropertyChanged(nameof(MoveInDarkTrigger));
                    OnPropertyChanged(nameof(MoveInDarkDisplay));
                }
            }
        }

        /// <summary>
        /// Example: mode CueNumber with trigger 5.5 gives "Cue 5.5", and mode OffsetSeconds with
        /// trigger 2 gives "Offset 2". Any other mode shows its enum name and ignores the trigger.
        /// </summary>
        public string MoveInDarkDisplay
        {
            get
            {
                switch (MoveInDark)
                {
                    case AcwMoveInDarkMode.CueNumber:
                        return string.Format("Cue {0}", MoveInDarkTrigger);
                    case AcwMoveInDarkMode.OffsetSeconds:
                        return string.Format("Offset {0}", MoveInDarkTrigger);
                    default:
                        return MoveInDark.ToString();
                }
            }
        }

        private bool moveInDarkInhibit;
        public bool MoveInDarkInhibit
        {
            get => moveInDarkInhibit;
            set
            {
                if (moveInDarkInhibit != value)
                {
                    moveInDarkInhibit = value;
                    OnPropertyChanged(nameof(MoveInDarkInhibit));
                }
            }
        }

        private CueAcwTimePropertyViewModel moveInDarkDelay = new CueAcwTimePropertyViewModel(string.Empty);
        public CueAcwTimePropertyViewModel MoveInDarkDelay
        {
            get => moveInDarkDelay; set { moveInDarkDelay = value; }
        }

        private CueAcwTimePropertyViewModel moveInDarkFade = new CueAcwTimePropertyViewModel(string.Empty);
        public CueAcwTimePropertyViewModel MoveInDarkFade
        {
            get => moveInDarkFade; set { moveInDarkFade = value; }
        }

        private bool disabled;
        public bool Disabled
        {
            get => disabled;
            set
            {
                if (disabled != value)
                {
                    disabled = value;
                    OnPropertyChanged(nameof(Disabled));
                }
            }
        }

        private bool isLiveCue;
        /// <summary>
        /// The field changes at once, but PropertyChanged is posted through BeginInvoke, so
        /// bindings hear of it only when the dispatcher runs the queued call, even when it is set
        /// on the dispatcher thread.
        /// </summary>
        public bool IsLiveCue
        {
            get => isLiveCue;
            set
            {
                if (isLiveCue != value)
                {
                    isLiveCue = value;
                    Dispatcher.BeginInvoke(
                        new StringHandler(OnPropertyChanged),
                        nameof(IsLiveCue));
                }
            }
        }

        private bool isNextCue;
        /// <summary>
        /// Notification is posted later through the dispatcher, as for IsLiveCue.
        /// </summary>
        public bool IsNextCue
        {
            get => isNextCue;
            set
            {
                if (isNextCue != value)
                {
                    isNextCue = value;
                    Dispatcher.BeginInvoke(
                        new StringHandler(OnPropertyChanged),
                        nameof(IsNextCue));
                }
            }
        }

        private bool isInABMode;
        /// <summary>
        /// Set only by UpdateIsInABMode; the notification is posted through the dispatcher, as for
        /// IsLiveCue.
        /// </summary>
        public bool IsInABMode
        {
            get => isInABMode;
            set
            {
                if (isInABMode != value)
                {
                    isInABMode = value;
                    Dispatcher.BeginInvoke(
                        new StringHandler(OnPropertyChanged),
                        nameof(IsInABMode));
                }
            }
        }

        private bool isABLiveCue;
        /// <summary>
        /// Set in A/B mode from the A/B live info in OnParentInfoLiveUpdated, and cleared whenever
        /// A/B mode ends or the playback goes away.
        /// </summary>
        public bool IsABLiveCue
        {
            get => isABLiveCue;
            set
            {
                if (isABLiveCue != value)
                {
                    isABLiveCue = value;
                    Dispatcher.BeginInvoke(
                        new StringHandler(OnPropertyChanged),
                        nameof(IsABLiveCue));
                }
            }
        }

        private bool isContextCue;
        public bool IsContextCue
        {
            get => isContextCue;
            set
            {
                if (isContextCue != value)
                {
                    isContextCue = value;
                    OnPropertyChanged(nameof(IsContextCue));
                }
            }
        }

        private string curve = EmptyControlText;
        public string Curve
        {
            get => curve;
            set
            {
                if (curve != value)
                {
                    curve = value;
                    OnPropertyChanged(nameof(Curve));
                }
            }
        }

        private string tracking = EmptyControlText;
        public string Tracking
        {
            get => tracking;
            set
            {
                if (tracking != value)
                {
                    tracking = value;
                    OnPropertyChanged(nameof(Tracking));
                }
            }
        }

        /// <summary>
        /// Maps known tracking types to display text. NotSet shows the placeholder and any other
        /// value shows its enum name.
        /// </summary>
        public void UpdateTracking(AcwTrackingType tracking)
        {
            switch (tracking)
            {
                case AcwTrackingType.CueOnly:
                    Tracking = "Cue Only";
                    break;
                case AcwTrackingType.SoloIndex:
                    Tracking = "Solo Excluding Shapes";
                    break;
                case AcwTrackingType.Solo:
                    Tracking = "Solo";
                    break;
                case AcwTrackingType.BlockShape:
                    Tracking = "Block Shapes";
                    break;
                case AcwTrackingType.NotSet:
                    Tracking = EmptyControlText;
                    break;

                default:
                    Tracking = tracking.ToString();
                    break;
            }
        }

        private string autoload = string.Empty;
        public string Autoload
        {
            get => autoload;
            set
            {
                if (autoload != value)
                {
                    autoload = value;
                    OnPropertyChanged(nameof(Autoload));
                }
            }
        }

        private string autoloadTimes = string.Empty;
        public string AutoloadTimes
        {
            get => autoloadTimes;
            set
            {
                if (autoloadTimes != value)
                {
                    autoloadTimes = value;
                    OnPropertyChanged(nameof(AutoloadTimes));
                }
            }
        }

        /// <summary>
        /// Builds the short autoload time text from the three autoload models; the branches are
        /// checked in order and the first match wins.
        /// </summary>
        void UpdateAutoLoadTimesDisplay()
        {
            var times = string.Empty;

            // All three times are Disabled, so the text is "Target Time". A single Disabled time
            // falls through to a later branch.
            if (autoloadDelay.TimeValue == autoloadFade.TimeValue &&
                autoloadDelay.TimeValue == autoloadFadeOut.TimeValue &&
                autoloadDelay.TimeValue == AcwTimeSpan.Disabled)
            {
                times = @"Target Time";
            }
            else if ((autoloadDelay.TimeValue == AcwTimeSpan.Global || autoloadDelay.TimeValue == AcwTimeSpan.NotUsed) &&
                     (autoloadFade.TimeValue == AcwTimeSpan.Global || autoloadFade.TimeValue == AcwTimeSpan.NotUsed) &&
                     (autoloadFadeOut.TimeValue == AcwTimeSpan.Global || autoloadFadeOut.TimeValue == AcwTimeSpan.NotUsed))
            {
                times = @"Cue Time";
            }
            else if (autoloadDelay.TimeValue == AcwTimeSpan.Global || autoloadDelay.TimeValue == AcwTimeSpan.NotUsed ||
                     autoloadFade.TimeValue == AcwTimeSpan.Global || autoloadFade.TimeValue == AcwTimeSpan.NotUsed ||
                     autoloadFadeOut.TimeValue == AcwTimeSpan.Global || autoloadFadeOut.TimeValue == AcwTimeSpan.NotUsed)
            {
                times = "*";
            }
            else if (autoloadDelay.TimeValue == AcwTimeSpan.Disabled ||
                     autoloadFade.TimeValue == AcwTimeSpan.Disabled ||
                     autoloadFadeOut.TimeValue == AcwTimeSpan.Disabled)
            {
                times = "*";
            }
            else
            {
                // Only positive times are shown. With delay D, fade F and fade-out O all positive,
                // the text is "D/F|O". With a zero delay it is "F|O". With only a delay it is
                // "D/". With all zero it is empty.
                times += autoloadDelay.TimeValue.TotalSeconds > 0f ? autoloadDelay.DisplayValue : string.Empty;
                times += !string.IsNullOrEmpty(times) ? @"/" : string.Empty;
                times += autoloadFade.TimeValue.TotalSeconds > 0f ? autoloadFade.DisplayValue : string.Empty;
                times += autoloadFadeOut.TimeValue.TotalSeconds > 0f ? @"|" + autoloadFadeOut.DisplayValue : string.Empty;
            }

            AutoloadTimes = times;
        }

        /// <summary>
        /// Together with AutoloadFade and AutoloadFadeOut, this feeds UpdateAutoLoadTimesDisplay;
        /// all three are filled by SetInfo before that method runs.
        /// </summary>
        private CueAcwTimePropertyViewModel autoloadDelay = new CueAcwTimePropertyViewModel(string.Empty);
        public CueAcwTimePropertyViewModel AutoloadDelay
        {
            get => autoloadDelay; set { autoloadDelay = value; }
        }

        private CueAcwTimePropertyViewModel autoloadFade = new CueAcwTimePropertyViewModel(string.Empty);
        public CueAcwTimePropertyViewModel AutoloadFade
        {
            get => autoloadFade; set { autoloadFade = value; }
        }

        private CueAcwTimePropertyViewModel autoloadFadeOut = new CueAcwTimePropertyViewModel(string.Empty);
        public CueAcwTimePropertyViewModel AutoloadFadeOut
        {
            get => autoloadFadeOut; set { autoloadFadeOut = value; }
        }

        private string speedMultiplier = string.Empty;
        public string SpeedMultiplier
        {
            get => speedMultiplier;
            set
            {
                if (speedMultiplier != value)
                {
                    speedMultiplier = value;
                    OnPropertyChanged(nameof(SpeedMultiplier));
                }
            }
        }

        private string macroLinks = string.Empty;
        public string MacroLinks
        {
            get => macroLinks;
            set
            {
                if (macroLinks != value)
                {
                    macroLinks = value;
                    OnPropertyChanged(nameof(MacroLinks));
                }
            }
        }

        private string notes;
        public string Notes
        {
            get => notes;
            set
            {
                if (notes != value)
                {
                    UpdateNotes(value);
                }
            }
        }

        private void UpdateNotes(string value)
        {
            notes = value;
            OnPropertyChanged(nameof(Notes));
        }

        private string button1Profile = string.Empty;
        public string Button1Profile
        {
            get => button1Profile;
            set
            {
                if (button1Profile != value)
                {
                    button1Profile = value;
                    OnPropertyChanged(nameof(Button1Profile));
                }
            }
        }

        private string button2Profile = string.Empty;
        public string Button2Profile
        {
            get => button2Profile;
            set
            {
                if (button2Profile != value)
                {
                    button2Profile = value;
                    OnPropertyChanged(nameof(Button2Profile));
                }
            }
        }

        private TimeSpan timecodeTime = TimeSpan.Zero;
        public TimeSpan TimecodeTime
        {
            get => timecodeTime;
            set
            {
                if (timecodeTime != value)
                {
                    timecodeTime = value;
                    OnPropertyChanged(nameof(TimecodeTime));
                    OnPropertyChanged(nameof(Timecode));
                }
            }
        }

        private bool timecodeDisabled = true;
        public bool TimecodeDisabled
        {
            get => timecodeDisabled;
            set
            {
                if (timecodeDisabled != value)
                {
                    timecodeDisabled = value;
                    OnPropertyChanged(nameof(TimecodeDisabled));
                    OnPropertyChanged(nameof(Timecode));
                }
            }
        }

        private AcwFrameRate timecodeFrameRate = AcwFrameRate.Fps30;
        public AcwFrameRate TimecodeFrameRate
        {
            get => timecodeFrameRate;
            set
            {
                if (timecodeFrameRate != value)
                {
                    timecodeFrameRate = value;
                    OnPropertyChanged(nameof(TimecodeFrameRate));
                    OnPropertyChanged(nameof(Timecode));
                }
            }
        }

        /// <summary>
        /// Formatted on demand from TimecodeTime, TimecodeFrameRate and TimecodeDisabled. Each of
        /// those setters notifies Timecode, so bindings refresh when any input changes.
        /// </summary>
        public string Timecode
        {
            get
            {
                return new TimecodeTime(TimecodeTime, TimecodeFrameRate) { Disabled = TimecodeDisabled }.ToString();
            }
        }


        private bool containsPixelEffect;
        public bool ContainsPixelEffect
        {
            get => containsPixelEffect;
            set
            {
                if (containsPixelEffect != value)
                {
                    containsPixelEffect = value;
                    OnPropertyChanged(nameof(ContainsPixelEffect));
                }
            }
        }

        private string editingText = string.Empty;
        public string EditingText
        {
            get => editingText;
            set
            {
                if (editingText != value)
                {
                    editingText = value;
                    OnPropertyChanged(nameof(EditingText));
                }
            }
        }

        private readonly ObservableCollection<CueShapeViewModel> cueShapes = new ObservableCollection<CueShapeViewModel>();
        public ObservableCollection<CueShapeViewModel> CueShapes => cueShapes;

        /// <summary>
        /// Shapes of type Skip are dropped and the rest ordered by ShapeId. SyncModels is then
        /// given the list, and its callback sets each model's shape info from the shape editor, its
        /// tracking type, and this row's cue handle.
        /// </summary>
        private void UpdateShapes(List<CueShapeInformation> shapesInCue)
        {
            var newShapes = shapesInCue
                .Where(info => info.ShapeType != AcwShapeType.Skip)
                .OrderBy(info => info.ShapeId);

            CueShapes.SyncModels(newShapes, (info, model) =>
            {
                model.ShapeInfo = ShapeEditorReference.Shapes.GetShapeInfo(info.ShapeId);
                model.TrackingType = info.TrackingType;
                model.CueHandle = this.CueHandle;
            });
        }

        /// <summary>
        /// Cue data may change off-thread; the refill is posted to the dispatcher.
        /// </summary>
        private void cueInfo_Updated(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke((VoidHandler)FillCueInformation);
        }

        /// <summary>
        /// Live cue data may change off-thread; the live refill is posted to the dispatcher.
        /// </summary>
        private void cueLiveInfo_Updated(object sender, System.EventArgs e)
        {
            Dispatcher.BeginInvoke((VoidHandler)FillLiveCueInfo);
        }

        /// <summary>
        /// Chase and CueList playbacks each get their own calculator. For other types it is null,
        /// and FillLiveCueInfo then only sets CueProgress.
        /// </summary>
        private void SetProgressCalaculator(PlaybackStateInfo stateInfo)
        {
           
            switch (stateInfo.PlaybackInfo.Type)
            {
                case AcwPlaybackType.Chase:
                    progressCalculator = new ChaseProgressCalculator();
                    break;
                case AcwPlaybackType.CueList:
                    progressCalculator = new CueListProgressCalculator();
                    break;
                default:
                    progressCalculator = null;
                    break;
            }
        }

        IProgressCalculator progressCalculator;
        /// <summary>
        /// Without live info, every bar is zeroed. With live info, CueProgress is always copied,
        /// but the other bars are computed only when a calculator exists. Example: with DelayIn at
        /// 2 s and the fade position halfway through that delay, DelayInProgress is 0.5 and
        /// FadeInProgress stays 0.
        /// </summary>
        private void FillLiveCueInfo()
        {
            if (CueInfo == null)
                return;

            if(CueInfo.LiveCueInformation != null)
            {
                CueProgress = this.cueInfo.LiveCueInformation.CueProgress;

                if (this.progressCalculator == null)
                    return;

                // The calculator is given the current playback info before each calculation.
                progressCalculator.CueStateInfo = this.PlaybackInfo;
                // Any live state other than Stopped ends a move in dark indication.
                if (this.cueInfo.LiveCueInformation.State != LivePlaybackStates.Stopped)
                    MoveInDarkStarted = false;
                DelayInProgress = this.progressCalculator.CalculateDelayInProgress(this.cueInfo.LiveCueInformation.FadePosition, this.DelayIn);
                DelayOutProgress = this.progressCalculator.CalulateDelayOutProgress(this.cueInfo.LiveCueInformation.FadePosition, this.DelayOut, this.DelayIn);
                // Fade-in progress is computed only once the delay-in has finished or when there
                // is no delay-in; before that, the fade-in bar is held at 0.
                if (this.DelayInProgress >= 1 || DelayIn.TimeValue.TotalSeconds == 0)
                    FadeInProgress = this.progressCalculator.CalulateFadeInProgress(this.cueInfo.LiveCueInformation.FadePosition, this.FadeIn, this.DelayIn);
                else
                    FadeInProgress = 0;
                // Fade-out waits for its own delay to finish or be zero. When the delay-out is set
                // to UseCueFade, it waits instead for the delay-in to finish or be zero.
                if (this.DelayOutProgress >= 1 || DelayOut.TimeValue.TotalSeconds == 0 || (DelayOut.TimeValue == AcwTimeSpan.UseCueFade && (DelayInProgress >= 1 || DelayIn.TimeValue.TotalSeconds == 0)))
                    FadeOutProgress = this.progressCalculator.CalulateFadeOutProgress(this.cueInfo.LiveCueInformation.FadePosition, this.FadeOut, this.FadeIn, this.DelayOut, this.DelayIn);
                else
                    FadeOutProgress = 0;
                LinkProgress = this.cueInfo.LiveCueInformation.LinkProgress;
                // A cue at exactly 1.0 is treated as complete and every bar is cleared, so a
                // finished cue shows empty bars rather than full ones.
                if (CueProgress == 1.0)
                    ResetProgress();

            }
            else
            {
                ResetProgress();
            }
        }

        /// <summary>
        /// Copies stored cue data into the display properties. It reads the playback controller for
        /// the curve name and autoload targets, and UpdateShapes reads the shape editor, so those
        /// static references are set before cue info arrives.
        /// </summary>
        private void FillCueInformation()
        {
            if (CueInfo != null)
            {
                var cue = CueInfo.Cue;
                if (cue != null)
                {
                    CueNumber = cue.CueNumber;
                    Curve = PlaybackControllerReference.GetCurveInfo(cue.Curve).Name;

                    UpdateTracking(cue.Tracking);

                    // The backing fields are written directly, so only Timecode is notified, once,
                    // even when both values changed. TimecodeTime and TimecodeDisabled raise no
                    // change here.
                    var timecodeChanged = false;
                    if (timecodeTime != cue.TimecodeTime)
                    {
                        timecodeTime = cue.TimecodeTime;
                        timecodeChanged = true;
                    }
                    if (timecodeDisabled != cue.TimecodeDisabled)
                    {
                        timecodeDisabled = cue.TimecodeDisabled;
                        timecodeChanged = true;
                    }
                    if (timecodeChanged)
                    {
                        OnPropertyChanged(nameof(Timecode));
                    }


                    Link = cue.Link;
                    LinkOffset = cue.LinkOffset;
                    MoveInDark = cue.MoveInDark;
                    MoveInDarkTrigger = cue.MoveInDarkTrigger;
                    MoveInDarkInhibit = cue.MoveInDarkInhibit;

                    // The Update helpers are used so that refreshing from the cue does not send
                    // the legend back to the controller.
                    UpdateLegend(cue.GetDescription());

                    UpdateNotes(cue.Notes);
                    // Shapes
                    UpdateShapes(cue.CueShapes);
                    // A cue with at least one effect is flagged as containing a pixel effect.
                    ContainsPixelEffect = cue.CueEffects.Count > 0;

                    Disabled = cue.Disabled;
                    // All child models are filled before UpdateAutoLoadTimesDisplay, because that
                    // method reads the three autoload models.
                    DelayIn.SetInfo(cue.Delay);
                    FadeIn.SetInfo(cue.Fade);
                    DelayOut.SetInfo(cue.DelayOut);
                    FadeOut.SetInfo(cue.FadeOut);
                    FixtureOverlap.SetInfo(cue.FixtureOverlap);
                    MoveInDarkDelay.SetInfo(cue.MoveInDarkDelay);
                    MoveInDarkFade.SetInfo(cue.MoveInDarkFade);

                    AutoloadDelay.SetInfo(cue.AutoloadDelay);
                    AutoloadFade.SetInfo(cue.AutoloadFade);
                    AutoloadFadeOut.SetInfo(cue.AutoloadFadeOut);

                    UpdateAutoLoadTimesDisplay();

                    // Each resolved autoload target adds one line ending in ";\n", such as "Action
                    // CueName in Target;\n". Targets the controller cannot find are skipped.
                    var autoload = string.Empty;
                    foreach (var autoloadInfo in cue.Autoloads.Values)
                    {
                        var target = PlaybackControllerReference.GetPlaybackHandle(autoloadInfo.TargetPlaybackId, true, true);
                        if (target != null)
                        {
                            // For a stepped target with a positive goto cue id, the cue's
                            // description is looked up in the target's CueIdMap and named in the
                            // text; otherwise only the action and the target are named.
                            if (target is SteppedPlaybackHandle && autoloadInfo.GotoCueId > 0)
                            {
                                var cueName = ((SteppedPlaybackStateInfo)target.Info).CueIdMap[autoloadInfo.GotoCueId].GetDescription();
                                autoload += $"{autoloadInfo.Action} {cueName.Trim()} in {target.Description};\n";
                            }
                            else
                            {
                                autoload += $"{autoloadInfo.Action} {target.Description};\n";
                            }
                        }
                    }
                    Autoload = autoload;

                    // Entries whose macro handle or legend resolves to null are dropped; with no
                    // macro controller, all are dropped. The rest are joined with ";\n", with no
                    // trailing separator.
                    var macroLinkStrings = cue.MacroLinks.SelectNotNull(link =>
                        MacroControllerReference?.GetMacroHandleFromId(link)?.Legend);
                    MacroLinks = string.Join(";\n", macroLinkStrings);

                    // Values of at least 1, or exactly 0, show as a multiplier: 1.5 gives "× 1.5".
                    // Others show as a divisor of their absolute value: 0.5 and -0.5 both give "/
                    // 2", 0.3 gives "/ 3.33", and -2 gives "/ 0.5".
                    if (cue.SpeedMultiplier >= 1.0 || cue.SpeedMultiplier == 0.0)
                        SpeedMultiplier = $"× {cue.SpeedMultiplier:0.##}";
                    else
                        SpeedMultiplier = $"/ {(cue.SpeedMultiplier < 0.0 ? -1.0 : 1.0) / cue.SpeedMultiplier:0.##}";
                }
            }
        }

        /// <summary>
        /// Live playback info may arrive on any thread; OnParentInfoLiveUpdated re-posts itself
        /// when needed.
        /// </summary>
        private void parentInfo_LiveUpdated(object sender, EventArgs<bool> e)
        {
            OnParentInfoLiveUpdated();
        }

        /// <summary>
        /// Recomputes this row's live state from the playback info. Index 0 of LivePlaybackInfos is
        /// read as the main live info and index 2 as the A/B info.
        /// </summary>
        private void OnParentInfoLiveUpdated()
        {
            if (Dispatcher.CheckAccess())
            {
                if (PlaybackInfo != null)
                {
                    // The playback's frame rate drives Timecode formatting, so the row follows the
                    // playback's setting rather than the default of 30 fps.
                    TimecodeFrameRate = PlaybackInfo.PlaybackInfo.TimecodeFrameRate;

                    var liveInfo = PlaybackInfo.LivePlaybackInfos[0];
                    var abInfo = PlaybackInfo.LivePlaybackInfos[2];

                    // While the playback is Stopped every bar is cleared. Otherwise live info is taken
                    // only from the active cue matching this cue's id; with no match, the bars are
                    // cleared.
                    if (liveInfo.State == LivePlaybackStates.Stopped)
                    {
                        ResetProgress();
                    }
                    else
                    {
                        var updatedProgress = false;
                        if (liveInfo.ActiveCuesInfo != null)
                        {
                            foreach (var info in liveInfo.ActiveCuesInfo)
                            {
                                if (info.CueId == CueInfo.Id)
                                {
                                    updatedProgress = true;
                                    // The matching active cue entry becomes this cue's live
                                    // information, which FillLiveCueInfo reads later.
                                    CueInfo.LiveCueInformation = info;
                                    break;
                                }
                            }
                        }

                        if (!updatedProgress)
                        {
                            ResetProgress();
                        }
                    }

                    // In A/B mode, the A/B live flag follows the A/B info, while the main live
                    // flag is refreshed only during a manual crossfade and otherwise keeps its
                    // previous value.
                    if (IsInABMode)
                    {
                        IsABLiveCue = (abInfo?.LiveCue) == Cue.Id;

                        if (liveInfo.State == LivePlaybackStates.ManualCrossfade)
                        {
                            IsLiveCue = liveInfo.LiveCue == Cue.Id;
                        }
                    }
                    else
                    {
                        IsLiveCue = liveInfo.LiveCue == Cue.Id;
                    }

                    // The next-cue flag comes from LivePlaybackInfo, not from the indexed list,
                    // and is false when that info is null.
                    IsNextCue = PlaybackInfo.LivePlaybackInfo != null &&
                                (PlaybackInfo.LivePlaybackInfo.NextCue == Cue.Id);
                }
                else
                {
                    // With no playback info, all bars and the live, next and A/B live flags are
                    // cleared. IsInABMode itself is left to UpdateIsInABMode.
                    ResetProgress();

                    IsLiveCue = false;
                    IsNextCue = false;
                    IsABLiveCue = false;
                }
            }
            else
            {
                Dispatcher.BeginInvoke((System.Action)OnParentInfoLiveUpdated);
            }
        }

        /// <summary>
        /// Any change to the playback's information recomputes the live state and flags.
        /// </summary>
        private void playbackInfo_PlaybackInformationUpdated(object sender, System.EventArgs e)
        {
            OnParentInfoLiveUpdated();
        }

        /// <summary>
        /// Clearing CueHandle and then ParentPlayback runs their setters, which deregister from
        /// both handles and unhook the info events. With PlaybackInfo going null,
        /// OnParentInfoLiveUpdated takes its null branch, which does not read Cue. The child models
        /// are disposed afterwards, and base.OnDispose runs even if one of those calls throws.
        /// </summary>
        protected override void OnDispose()
        {
            try
            {
                // Disconnect Everything
                CueHandle = null;
                ParentPlayback = null;

                CueShapes.DisposeAndClear();
                this.delayIn.Dispose();
                this.fadeIn.Dispose();
                this.delayOut.Dispose();
                this.fadeOut.Dispose();
                this.fixtureOverlap.Dispose();
                this.moveInDarkDelay.Dispose();
                this.moveInDarkFade.Dispose();
                this.autoloadDelay.Dispose();
                this.autoloadFade.Dispose();
                this.autoloadFadeOut.Dispose();
            }
            finally
            {
                base.OnDispose();
            }
        }
    }
}
