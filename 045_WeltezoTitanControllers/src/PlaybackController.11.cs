/*
 * Partial class holding the state of a distributed playback controller: references to its
 * collaborating controllers, the Titan client adaptors, timing masks, caches and the many fields
 * bound to menu names. The Handles and Programmers setters move event subscriptions from the
 * outgoing controller to the incoming one. When the handle controller reports a world change and
 * TrackLivePlaybacks is set, loaded states are refreshed and the live playback cache is
 * invalidated. When the programmer controller reports a new AB output stream, that stream is
 * pushed to every playback handle.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.Utilities.Expando;
using Weltezo.Menus;
using Weltezo.Menus.ActionParameter.Actions;
using Weltezo.MiscComputer;
using Weltezo.MiscComputer.Constructs;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles.HandleGroup;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Layouts;
using Weltezo.Titan.Controllers.MenuProviders.Picker;
using Weltezo.Titan.Controllers.Playbacks;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Viewer;
using PowerCollections;
using Weltezo.Acw;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.IntensityMasters.Events;
using Weltezo.Acw.Titan.Playbacks;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Playbacks", DefaultHandle = "playbackHandle")]
    public partial class PlaybackController : DistributedController, IHandleFunctionProvider
    {
        /// <summary>
        /// Sentinel time value. It is negative and differs from AcwTimeGlobal, so each marker can
        /// be recognised by plain equality.
        /// </summary>
        private const float AcwTimeUndefined = -1;
        /// <summary>
        /// Second sentinel time value. It is kept distinct from AcwTimeUndefined so the two cases
        /// can be told apart.
        /// </summary>
        private const float AcwTimeGlobal = -2;

        /// <summary>
        /// Private lock object, giving one monitor per controller instance to any code that
        /// synchronises on it.
        /// </summary>
        private object stateLock = new object();

        /// <summary>
        /// Backing field for Handles. It is protected, so a derived class that assigns it directly
        /// bypasses the setter and leaves the CurrentWorldChanged subscription where it was.
        /// </summary>
        protected HandleController handleController;
        public HandleController Handles
        {
            get { return handleController; }
            protected set
            {
                // Detaching from the outgoing controller first stops a replaced controller from
                // still calling OnCurrentWorldChanged. There is no equality check, so assigning
                // the same instance removes and re-adds the handler, which still leaves exactly
                // one subscription.
                if (handleController != null)
                {
                    handleController.CurrentWorldChanged -=
                        OnCurrentWorldChanged;
                }

                handleController = value;

                // Assigning null leaves the controller with no world-change subscription at all.
                if (handleController != null)
                {
                    handleController.CurrentWorldChanged +=
                        OnCurrentWorldChanged;
                }
            }
        }

        /// <summary>
        /// Handler for CurrentWorldChanged. It does nothing when TrackLivePlaybacks is false;
        /// otherwise it refreshes the loaded states before clearing the live playback cache.
        /// </summary>
        void OnCurrentWorldChanged(object sender, EventArgs e)
        {
            if (TrackLivePlaybacks)
            {
                UpdateLoadedStates();
                InvalidateLivePlaybackCache();
            }
        }

        protected PlaybackCueController cueController;
        protected ChaseController chaseController;
        protected UserMacroController macroController;
        protected SettingsController settingsController;
        protected DistributedPropertiesController distributedPropertiesController;
        protected HistoryController historyController;
        protected IconController iconController;
        protected ProfileController profileController;

        protected MastersController mastersController;
        /// <summary>
        /// Unlike Handles and Programmers, assigning Masters attaches no handlers, so swapping it
        /// needs no cleanup.
        /// </summary>
        public  MastersController Masters
        {
            get { return mastersController; }
            set { mastersController = value; }
        }

        public PlaybackCueController CueController { get { return cueController; } }
        public ChaseController Chases { get { return chaseController; } }

        protected CueListController cueListController;
        public CueListController CueLists
        {
            get { return cueListController; }
            protected set { cueListController = value; }
        }

        public MemoryController Memories { get; protected set; }

        private ProgrammerController programmers;
        public ProgrammerController Programmers
        {
            get { return programmers; }
            protected set
            {
                // The equality test makes re-assigning the current instance a no-op, so its
                // handler is not touched. Assigning null only detaches from the old controller.
                if (programmers != value)
                {
                    if (programmers != null)
                    {
                        programmers.ABOutputStreamChanged -= 
                            programmer_OutputStreamChanged;
                    }

                    programmers = value;

                    if (programmers != null)
                    {
                        programmers.ABOutputStreamChanged += programmer_OutputStreamChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Passes the stream in e.Data to each handle returned by GetAllPlaybackHandles, one at a
        /// time. A handle that appears after the event receives no stream from this method.
        /// </summary>
        private void programmer_OutputStreamChanged(object sender, EventArgs<AcwOutputStream> e)
        {
            var pbHands = GetAllPlaybackHandles();
            foreach (var pbHand in pbHands)
                pbHand.SetContextStream(e.Data);
        }

        protected ConnectedPlaybackController connectedPlaybackController;
        public ConnectedPlaybackController ConnectedPlaybackController 
        { get { return connectedPlaybackController; } }

        protected EditorController editor;
        protected FixtureController fixtureController;
        protected GroupController groupController;


        /// <summary>
        /// Playback timing masks
        /// </summary>
        protected string releaseMaskId;
        /// <summary>
        /// Each timing mask is stored beside a string id, giving five id/mask pairs: release,
        /// temporary release, global release, update and record.
        /// </summary>
        protected IpcgbesMask releaseMask;
        protected string tempReleaseMaskId;
        protected IpcgbesMask tempReleaseMask;
        protected string globalReleaseMaskId;
        protected IpcgbesMask globalReleaseMask;
        protected string updateMaskId;
        protected IpcgbesMask updateMask;
        protected string recordMaskId;
        protected IpcgbesMask recordMask;

        public PlaybackViewController PlaybackView { get; protected set; }

        /// <summary>
        /// Backing field for TitanIdToHandleMap, a map whose values are PlaybackHandle instances.
        /// </summary>
        private Weltezo.Titan.Controllers.Handles.TitanToHandleMap<PlaybackHandle> titanIdToHandleMap;

        protected Weltezo.Titan.Controllers.Handles.TitanToHandleMap<PlaybackHandle>
            TitanIdToHandleMap
        {
            get { return titanIdToHandleMap; }
            set
            {
                // The outgoing map is disposed before the field is replaced, so a map must not be
                // used after it has been replaced here. Assigning null disposes the current map
                // and leaves the field empty. The cast is needed because Dispose is reached
                // through IDisposable.
                if(titanIdToHandleMap != null)
                {
                    ((IDisposable)titanIdToHandleMap).Dispose();
                }
		
                titanIdToHandleMap = value;	
            }
        }

        protected FixtureSelectionController FixtureSelection { get; set; }
        /// <summary>
        /// Reads straight through FixtureSelection, so it throws NullReferenceException while
        /// FixtureSelection is unset.
        /// </summary>
        internal ContextFixtureSelectionEditor ContextProgrammerSelection { get { return FixtureSelection.ContextProgrammerSelection; } }

        private CopyCuesEditor copyCuesEditor;
        internal CopyCuesEditor CopyCuesEditor
        {
            get { return copyCuesEditor; }
            set
            {
                // Only the assignment is guarded. No event or other side effect follows a change.
                if (copyCuesEditor != value)
                {
                    copyCuesEditor = value;
                }
            }
        }

        private PaletteController paletteController;

        /// <summary>
        /// Menu-bound fields are readonly, so each property object is set once. Later changes go
        /// through that object rather than by replacing the field.
        /// </summary>
        [MenuProperty("PendingLegend")]
        private readonly MenuProperty<string> pendingLegend;

        [MenuProperty("PlaybackRecordType")]
        private readonly MenuProperty<AcwPlaybackType> playbackRecordType;

        [MenuProperty("ClearRecordMask")]
        private readonly DistributedProperty<bool> clearRecordMask;

        /// <summary>
        /// List of PlaybackHandle instances with no lock of its own.
        /// </summary>
        private List<PlaybackHandle> livePlaybacks;

        [MenuProperty("EditHandle")]
        private readonly MenuProperty<PlaybackHandle> editHandle;

        [MenuProperty("EditHandles")]
        private readonly MenuProperty<IEnumerable<Handle>> editHandles;

        /// <summary>
        /// Playback ids that serve as quick build sources. QuickBuildSourcePlaybacksChanged is the
        /// event declared for changes to these sources.
        /// </summary>
        private List<int> sourceQuickBuildPlaybacks;

        /// <summary>
        /// Int field, so it reads 0 until it is assigned.
        /// </summary>
        private int quickBuildCueId;

        /// <summary>
        /// Fired when a new playback has been selected with SetEdit as the source
        /// </summary>
        public event EventHandler<PlaybackHandleEventArgs> ShouldSelectHandle;

        /// <summary>
        /// Fired when a new playback has been selected with NotifyEdit as the source
        /// </summary>
        public event EventHandler<PlaybackHandleEventArgs> NotifyEditHandleChanged;

        /// <summary>
        /// Fired when a playback is being reloaded while its being edited
        /// </summary>
        public event EventHandler<EventArgs<int>> EditHandleReloaded;

        /// <summary>
        /// Fired when the source playbacks for a quick build changed
        /// </summary>
        public event EventHandler QuickBuildSourcePlaybacksChanged;

        // Standard timings, coerced with global times:
        [MenuProperty("MasterReleaseTime")]
        private readonly DistributedProperty<AcwTimeSpan> masterReleaseTime;

        [MenuProperty("ReleaseToHome")]
        private readonly DistributedProperty<bool> releaseToHome;

        [MenuProperty("ReleasePriority")]
        private readonly DistributedProperty<AcwDefaultPlaybackPriorities> releasePriority;

        [MenuProperty("SwopAllShapes")]
        private readonly DistributedProperty<bool> swopAllShapes;

        /// <summary>
        /// Held as a plain PlaybackHandle field, not a MenuProperty, unlike the TimesEdit values
        /// declared after it.
        /// </summary>
        private PlaybackHandle timesEditHandle;

        [MenuProperty("TimesEdit.PlaybackName")]
        private readonly MenuProperty<string> selectedPlaybackName;

        [MenuProperty("TimesEdit.CueNumber")]
        private readonly MenuProperty<float> timeEditCueNumber;

        [MenuProperty("TimesEdit.CueNumber.Valid")]
        private readonly MenuProperty<bool> timeEditCueNumberIsValid;

        [MenuProperty("TimesEdit.CueListViewColumns")]
        private readonly MenuProperty<string> timeEditCueListViewColumns;

        // Playback Options:
        [MenuProperty("PlaybackOptions.PlaybackHandle")]
        private readonly MenuProperty<PlaybackHandle> playbackOptionsEditHandle;

        /// <summary>
        /// Plain field among the PlaybackOptions menu properties. It carries no MenuProperty
        /// attribute, so it is not bound to a menu name.
        /// </summary>
        private PlaybackStateInfo playbackOptionsEditInfo;

        [MenuProperty("PlaybackOptions.PlaybackName")]
        private readonly MenuProperty<string> playbackOptionsPlaybackName;

        [MenuProperty("PlaybackOptions.HandleProfileName")]
        private readonly MenuProperty<string> handleProfileName;

        [MenuProperty("PlaybackOptions.HandleLockState")]
        private readonly MenuProperty<LockStates> handleLockState;

        [MenuProperty("PlaybackOptions.CueNumber")]
        private readonly MenuProperty<float> playbackOptionsCueNumber;

        [MenuProperty("PlaybackOptions.ReleaseModeLocal")]
        private readonly MenuProperty<bool> releaseModeLocal;

        [MenuProperty("PlaybackOptions.ReleaseMaskText")]
        private readonly MenuProperty<string> releaseMaskText;

        [MenuProperty("PlaybackOptions.ShapeSizeControl")]
        private readonly MenuProperty<AcwShapeSizePlaybackOption> shapeSizeControl;

        [MenuProperty("PlaybackOptions.ShapeSpeedControl")]
        private readonly MenuProperty<bool> shapeSpeedControl;

        [MenuProperty("PlaybackOptions.ForwardTracking")]
        private readonly MenuProperty<bool> forwardTracking;

        [MenuProperty("PlaybackOptions.EffectTracking")]
        private readonly MenuProperty<AcwPlaybackEffectTracking> effectTracking;

        [MenuProperty("PlaybackOptions.Priority")]
        private readonly MenuProperty<AcwDefaultPlaybackPriorities> priority;

        [MenuProperty("PlaybackOptions.Blind")]
        private readonly MenuProperty<bool> optionsBlind;

        [MenuProperty("PlaybackOptions.StartupPlayback")]
        private readonly MenuProperty<bool> optionsStartupPlayback;

        [MenuProperty("PlaybackOptions.SpeedSource")]
        private readonly MenuProperty<AcwSpeedSource> speedSource;

        [MenuProperty("PlaybackOptions.SizeSource")]
        private readonly MenuProperty<AcwSizeSource> sizeSource;

        [MenuProperty("PlaybackOptions.MoveInDark")]
        private readonly MenuProperty<AcwMoveInDarkMode> moveInDark;

        [MenuProperty("PlaybackOptions.CurveName")]
        private readonly MenuProperty<string> curveName;

        [MenuProperty("PlaybackOptions.PlayOrder")]
        private readonly MenuProperty<AcwChasePlayOrder> playOrder;

        [MenuProperty("PlaybackOptions.StopOnFinalStep")]
        private readonly MenuProperty<bool> stopOnFinalStep;

        [MenuProperty("PlaybackOptions.CueListFaderMode")]
        private readonly MenuProperty<AcwCueListFaderControl> playbackOptionsCueListFaderMode;

        [MenuProperty("PlaybackOptions.GoOnFire")]
        private readonly MenuProperty<bool> goOnFire;

        [MenuProperty("PlaybackOptions.ReleaseBetweenCues")]
        private readonly MenuProperty<bool> releaseBetweenCues;

        [MenuProperty("PlaybackOptions.ShapeLTP")]
        private readonly MenuProperty<AcwShapeLTPType> shapeLTP;

        // Playback Editing:
        [MenuProperty("PlaybackEdit.Handle")]
        private readonly MenuProperty<PlaybackHandle> playbackEditHandle;

        [MenuProperty("PlaybackEdit.PlaybackName")]
        private readonly MenuProperty<string> playbackEditPlaybackName;

        [MenuProperty("PlaybackEdit.StepCount")]
        private readonly MenuProperty<int> playbackEditStepCount;

        [MenuProperty("PlaybackEdit.CurrentStep")]
        private readonly MenuProperty<float> playbackEditCurrentStep;

        [MenuProperty("PlaybackEdit.ActionAppendOverwriteInsertStep")]
        private readonly MenuProperty<RecordStepActions> playbackEditRecordAction;

        [MenuProperty("PlaybackEdit.InsertBeforeStep")]
        private readonly MenuProperty<float> playbackEditInsertBeforeStep;

        [MenuProperty("RecordAutoloads")]
        private readonly MenuProperty<bool> recordAutoloads;

        [MenuProperty("RecordMode")]
        private readonly DistributedProperty<RecordCueMode> recordMode;

        /// <summary>
        /// Has the same value type as recordMode but carries no MenuProperty attribute. It is a
        /// MenuProperty rather than a DistributedProperty.
        /// </summary>
        private readonly MenuProperty<RecordCueMode> lastStandardRecordMode;

        [MenuProperty("TrackingMode")]
        private readonly MenuProperty<AcwTrackingType> trackingMode;

        [MenuProperty("UpdateMode")]
        private readonly MenuProperty<AcwUpdateMode> updateMode;

        [MenuProperty("UpdateOnly")]
        private readonly MenuProperty<bool> updateOnlyProperty;

        [MenuProperty("CopyTrackedValues")]
        private readonly DistributedProperty<bool> copyTrackedValues;

        /// <summary>
        /// Titan session held alongside the client adaptors declared below.
        /// </summary>
        private ITitanSession session;

        /// <summary>
        /// Each adaptor is typed by a pair of interfaces. Playback events and master events pair
        /// with notification interfaces. The cue library, live playback and curve library adaptors
        /// pair with INullInterface instead.
        /// </summary>
        private TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents>
            titanPlaybackEventsClient;

        private TitanClientAdaptor<ICueLibrary, INullInterface>
            titanCueLibraryClient;

        private TitanClientAdaptor<IMasterEvents, INotifyMasterEventsEvents>
            titanMasterEventsClient;

        private TitanClientAdaptor<ILivePlayback, INullInterface>
            titanLivePlaybackClient;

        private TitanClientAdaptor<ICurveLibrary, INullInterface>
            titanCurveLibraryClient;

        public event EventHandler<EventArgs<int>> NotifyCueCopied;

        private PanelHandleSelection<PlaybackHandle> selection;

        /// <summary>
        /// Int field, so it reads 0 until a playback id is stored in it.
        /// </summary>
        private int lastFiredPlaybackId;

        /// <summary>
        /// Dictionary keyed by int that holds CurveInformation. Dictionary is not safe for
        /// concurrent writers, and curveCacheLock is declared beside it as a lock separate from
        /// stateLock.
        /// </summary>
        private Dictionary<int, CurveInformation> CurveCache;
        private object curveCacheLock = new object();

        public event EventHandler<PlaybackEventArgs> PlaybackFired;

        /// <summary>
        /// List of AvailableUpdateInformation entries, declared beside the Update.UpdatesAvailable
        /// flag.
        /// </summary>
        private List<AvailableUpdateInformation> availableUpdates;

        // Update stuff:
        [MenuProperty("Update.UpdatesAvailable")]
        private readonly MenuProperty<bool> updateAvailable;

        /// <summary>
        /// Tap buffer keyed by int, the last field of this part of the class.
        /// </summary>
        private TapBufferDictionary<int> tapBuffer;
    }
}
