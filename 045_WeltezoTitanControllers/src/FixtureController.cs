#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.Utilities.Threading;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Media;
using Weltezo.Titan.Controllers.Session;

#endregion

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Fixtures", DefaultHandle = "fixtureHandle")]
    [CallbackBehavior(UseSynchronizationContext = false)]
    public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider, IActiveFixtureVideoSink, IDistributedMenuProperties
    {
        private object stateLock = new();  // Internal synchronisation object
        private object disposeLock = new(); // A synchronisation object for dispose

        [MenuPropertyConverter("AttributeIdToNameConverter")]
        private readonly AttributeIdToNameConverter attributelIdToNameConverter;

        protected PatchController patchController;
        private ProgrammerController programmers;
        private PlaybackController playbackController;
        private FixturePersonalityCache personalityCache;

        // Some children we get a reference to rather than instantiate as they can be used for many things perhaps
        //
        protected HandleController handleController;

        protected SettingsController settingsController;
        protected TitanEngineController titanEngineController;

        public const string DefaultFixturesGroup = "Presets";

        private TitanToHandleMap<FixtureHandle> titanIdToHandleMap;      // A map of titan fixture ids to fixture handles
        private TitanToHandleMap<DummyFixtureHandle> titanIdToDummyHandleMap;      // A map of titan fixture ids to dummy fixture handles

        private FixtureHandle globalFixtureHandle;                  // If present, the global fixture

        /// <summary>
        /// Being a set, an id exchanged more than once before the deferred raise is reported once.
        /// For example, adding 12, 12 and 40 gives a single event carrying 12 and 40.
        /// </summary>
        private HashSet<int> exchangedFixtureIds = new(); // A list which holds the pending fixture ids
                                                          // exchanged during executing patching process.
                                                          // When the patch has been executed, the
                                                          // fixture exchanged event will be raised, in order
                                                          // to notify all subscribers.

        private DeferredTask RaiseFixtureExchangeDeferred;

        private Action<int, string> UpdateFixturePropertyDelegate;

        private FixtureControlController controls;
        private FixtureSwatchController swatches;
        private FixtureModelModesController fixtureTypeModes;

        [MenuProperty("ConflictingHandles")]
        private readonly MenuProperty<HandleReferenceList> conflictingHandles = new(new HandleReferenceList());

        [MenuProperty("PatchOrExchangeInProgress")]
        private readonly MenuProperty<bool> patchOrExchangeInProgress = new(false);

        private Converter<int, FixtureHandle> fixtureIdToHandleConverter;

        [MenuProperty("ActivePatchOperation")]
        private readonly MenuProperty<PatchOperation> activePatchOperation = new MenuProperty<PatchOperation>(null);

        [MenuProperty("ShowDmxAddress")]
        private readonly DistributedProperty<bool> showDmxAddress = new(false) { DisplayName = "Show Dmx Address on Handles" };

        [MenuProperty("ShowHalo")]
        private readonly DistributedProperty<HandleHaloView> showHalo = new(HandleHaloView.Custom) { DisplayName = "Show Halo on Handles" };

        #region Titan specific stuff

        private ITitanSession session;

        // Public access to Titan Services

        private TitanClientAdaptor<IFixtures, INullInterface> titanFixturesClient;
        private TitanClientAdaptor<IFixtureEvents, INotifyFixtureEventsEvents> titanFixturesEventsClient;
        private TitanClientAdaptor<IActiveFixtureVideo, IActiveFixtureVideoSinkEvents> titanActiveFixtureVideoClient;


        private TitanClientAdaptor<IProgrammer, INullInterface> titanProgrammersClient;
        private TitanClientAdaptor<IPixelMapperEvents, INotifyPixelMapperEventsEvents> titanPixelMapperEventsClient;

        #endregion Titan specific stuff

        private InvokeQueue macroStatusWorker = new();
        private List<AcwFixturePersonalityInformation> allFixturePersonalities;
        private PersonalityComparer personalitycomparer = new();

        public const string WeltezoManufacturer = "Weltezo";
        public const string PixelMapperLayerModel = "Pixel Mapper Layer";
        public const string SynergyModel = "Synergy";

        private Dictionary<int, AcwFixtureModelInformation> fixtureModels;

        private FixtureEventFilter intensityChangedFilter = new();
        private FixtureProgrammerEventFilter editorStateChangedFilter = new();
        private AcwAllowAllEventFilter shapeParameterChangedFilter = new();
        private AcwAllowAllEventFilter fixtureChangedFilter = new();
        private FixtureEventFilter controlsChangedFilter = new();
        private object controlsChangedFilterLock = new();
        private AcwAllowAllEventFilter groupChangedFilter = new();
        private AcwAllowAllEventFilter swatchChangedFilter = new();
        private AcwAllowAllEventFilter macroStatusFilter = new();

        protected DeferredTask BackgroundSubscribeFixtures;

        private Dictionary<int, string> activeVideoStreams = new();
        private Dictionary<string, FixtureControlCachedValues> controlInfoCache = new();
        private object controlInfoCacheLock = new();
        private InvokeQueue<object> controlChangedWorker = new();

        #region Public controller references

        /// <summary>
        /// A reference to the patch controller. Many external decisions rely on this controller which lists patches and
        /// global levels (patch menu).
        /// </summary>
        public PatchController Patch
        {
            get
            {
                return patchController;
            }
        }

        /// <summary>
        /// A reference to the settings controller, this is what provides access to the protocol adaptors.
        /// </summary>
        public SettingsController Settings
        {
            get
            {
                return settingsController;
            }
        }

        /// <summary>
        /// A reference to the programmers controller. Therefore gives access to the preview monitoring.
        /// </summary>
        public ProgrammerController Programmers
        {
            get
            {
                return programmers;
            }
            set
            {
                // Assigning the same instance again does nothing, which avoids a second handler
                // and repeated Initialise processing.
                if (programmers != value)
                {
                    if (programmers != null)
                    {
                        // The handler is detached from the old controller before replacement so
                        // its events stop reaching this one.
                        programmers.ProgrammerChanged -= OnProgrammerChanged;
                    }

                    programmers = value;

                    if (programmers != null)
                    {
                        programmers.ProgrammerChanged += OnProgrammerChanged;

                        // Now, process the current state (i.e. properties & filters) of the programmer.  This is necessary on initialization of the controller,
                        // since the programmers could have been prepopulated during initialization of the programmer controller (i.e. the initialization of the
                        // programmer controller defaulting some fixtures, or setting the current cue).  The programmer does not become active itself at the end
                        // of its initialization, so we manually force the call of ProcessProgrammerChanged.  This will possibly also cause a fake update onto the
                        // fixture controller's info (because this.Info.FixtureInfo is not yet initialized) but that does not matter since processing will happen
                        // again when subsequently a real update comes for this info item.
                        //
                        OnProgrammerChanged(null, new ProgrammerChangedEventArgs() { ChangeType = ProgrammerChangeEventTypes.Initialise });
                    }
                }
            }
        }

        void OnProgrammerChanged(object sender, ProgrammerChangedEventArgs e)
        {
            // Processing is queued with BeginInvoke, so the thread raising ProgrammerChanged does
            // not wait for resynchronisation. The forced Initialise call in the setter takes the
            // same path.
            BeginInvoke(() => { ProcessProgrammerChanged(e); });
        }

        public void ProcessProgrammerChanged(ProgrammerChangedEventArgs e)
        {
            ProgrammerChangeEventTypes changeType = e.ChangeType;

            // Initialise and the other change types skip this walk; only these three states
            // resynchronise every fixture handle.
            if (changeType == ProgrammerChangeEventTypes.Select
            || changeType == ProgrammerChangeEventTypes.Blind
            || changeType == ProgrammerChangeEventTypes.KeyFrameSelect)
            {
                // Resynchronise fixtures incase they were added while not active - _only_ if selection, blind or keyframe selection state have changed.
                SynchroniseFixturesInProgrammer();
            }

            // Unconditionally reset the ids of programmer we use to subscribe with.
            editorStateChangedFilter.Programmer = Programmers.CurrentProgrammerIds;

            // While notifications are not connected, only the filter is updated and the
            // subscription is skipped.
            if (FixtureNotifications != null)
            {
                FixtureNotifications.Subscribe(
                    FixtureEvents.ProgrammerStateChanged | FixtureEvents.ProgrammerSelectStateChanged,
                    editorStateChangedFilter, Session.ClientId.ClientId, false);
            }
        }


        /// <summary>
        /// Synchronise fixtures in programmer.
        /// </summary>
        private void SynchroniseFixturesInProgrammer()
        {
            PlaybackCueHandle cue = Programmers.GetProgrammerCueHandle();

            // Without a programmer cue, or before its info is loaded, membership flags are left
            // unchanged.
            if (cue == null || cue.Info == null)
            {
                return;
            }

            // Passing true takes every mapped handle, not only DMX512-addressed ones. Handles
            // whose info is not loaded yet are skipped.
            IEnumerable<FixtureHandle> fixtureHandles = GetAllFixtureHandles(true).Where( f => f.Info != null && f.Info.FixtureInfo != null );

            foreach (FixtureHandle fixtureHandle in fixtureHandles)
            {
                bool isInCue = cue.Info.Fixtures.ContainsKey(fixtureHandle.FixtureId);

                // Only handles whose membership actually changed call OnUpdated, so an unchanged
                // cue produces no updates.
                if (isInCue != fixtureHandle.Info.FixtureInfo.IsInContextProgrammer)
                {
                    fixtureHandle.Info.FixtureInfo.IsInContextProgrammer = isInCue;

                    // Updating conflict lists is also not necessary as we can only de-activate / remove
                    // fixture and this doesn't add conflicts
                    fixtureHandle.Info.OnUpdated();
                }
            }
        }

        /// <summary>
        /// Gets the Playback Controller.
        /// </summary>
        public PlaybackController Playbacks
        {
            get
            {
                return playbackController;
            }
            set
            {
                if (playbackController != value)
                {
                    playbackController = value;
                }
            }
        }

        public TitanSurfaceController TitanSurfaces { get; set; }


        /// <summary>
        /// Gets or sets the PersonalityCache controller - there can there only be one of these controller per titan installation
        /// and so it lives and dies with the main fixture controller and cannot be replaced by a device fixture controller a sparse dev one etc.
        /// </summary>
        public FixturePersonalityCache PersonalityCache
        {
            get
            {
                return personalityCache;
            }
            set
            {
                personalityCache = value;
            }
        }

        /// <summary>
        /// Event raised if one or more fixture from the patch controller are patched
        /// for all fixture type modes.
        /// </summary>
        public event EventHandler<EventArgs<AcwClientId>> FixturesPatched;

        private void RaiseFixturesPatchedEvent(AcwClientId clientId)
        {
            // Does nothing when no one is subscribed; the client id is forwarded unchanged.
            if (FixturesPatched != null)
            {
                FixturesPatched(this, new EventArgs<AcwClientId>(clientId));
            }
        }

        /// <summary>
        /// Every personality update triggers a full library rescan, whichever personality changed.
        /// </summary>
        protected void OnPatchController_PersonalityUpdated(object source, EventArgs args)
        {
            // Custom Personality was updated
            // need to refresh the fixture types
            RescanFixtureLibrary();
        }

        /// <summary>
        /// Event raised when one or more fixture(s) have been repatched.
        /// </summary>
        public event EventHandler<FixtureRepatchedEventArgs> FixtureRepatched;

        /// <summary>
        /// Event raised when a fixture is deleted
        /// </summary>
        public event EventHandler<FixtureHandlesDeletedEventArgs> FixtureDeleted;

        /// <summary>
        /// Event raised when a fixture is deleted
        /// </summary>
        public event EventHandler TitanFixtureDeleted;

        /// <summary>
        /// Event raised when a fixture is moved
        /// </summary>
        public event EventHandler<FixtureHandleEventArgs> FixtureMoved;

        /// <summary>
        /// Event raised when a fixture is exchanged.
        /// </summary>
        public event EventHandler<EventArgs<IEnumerable<int>>> FixtureExchanged;

        /// <summary>
        /// Raises a number of pending fixture exchanged events.
        /// </summary>
        /// <param name="fixtureIds">The fixture ids that has been exchanged.</param>
        private void RaiseFixtureExchanged(IEnumerable<int> fixtureIds)
        {
            if (FixtureExchanged != null)
            {
                FixtureExchanged(this, new EventArgs<IEnumerable<int>>(fixtureIds));
            }
        }

        /// <summary>
        /// Raises a number of pending fixture exchanged events.
        /// </summary>
        private void RaiseFixtureExchanged()
        {
            int[] fixtureIdArr;

            // The pending ids are copied and cleared under the lock, and the event is raised only
            // after the lock is released. Handlers therefore never run while the set is held, and
            // ids added during raising go into the next batch. With nothing pending, the event
            // still fires, carrying an empty array.
            lock (exchangedFixtureIds)
            {
                fixtureIdArr = exchangedFixtureIds.ToArray();
                exchangedFixtureIds.Clear();
            }

            RaiseFixtureExchanged(fixtureIdArr);
        }

        #endregion Public controller references

        #region Constructor Code

        /// <summary>
        ///  A map of Titan fixture ids to patched handles for the sake of performance
        /// </summary>
        /// <remarks>
        /// We could just search like other handles handle do but we need to be able to cope with 100,000 handles
        /// so this becomes our map from titan to handle & handle to titan - however if you are chasing this to see how
        /// a handle is mapped to a physical fixture in the rig this is a bad place to look !!
        /// </remarks>
        private TitanToHandleMap<FixtureHandle> TitanIdToHandleMap
        {
            get
            {
                return titanIdToHandleMap;
            }
            set
            {
                // Clean up any old map
                if (titanIdToHandleMap != null)
                {
                    // The previous map is disposed when replaced. GetFixtureHandle and
                    // GetAllUniqueControls lock on the map instance itself, so a replacement map
                    // brings its own lock object.
                    titanIdToHandleMap.Dispose();
                }

                titanIdToHandleMap = value;

                if (titanIdToHandleMap != null)
                {
                    // Applied to every map assigned here, replacements included.
                    value.AddSubClassHandles = false;
                }
            }
        }

        private TitanToHandleMap<DummyFixtureHandle> TitanIdToDummyHandleMap
        {
            get
            {
                return titanIdToDummyHandleMap;
            }
            set
            {
                // Clean up any old map
                if (titanIdToDummyHandleMap != null)
                {
                    titanIdToDummyHandleMap.Dispose();
                }

                titanIdToDummyHandleMap = value;
            }
        }

        /// <summary>
        /// The global fixture handle, if present
        /// </summary>
        private FixtureHandle GlobalFixtureHandle
        {
            get
            {
                return globalFixtureHandle;
            }
            set
            {
                globalFixtureHandle = value;
            }
        }

        /// <summary>
        /// Construction occurs to enable creation of the core objects etc but the subsystems are not initialised
        /// until PostConstruction has completed.
        /// </summary>
        public FixtureController(HandleController handleController, SettingsController settingsController, TitanEngineController titanController, DistributedPropertiesController distributedProperties) : base(true)
        {
            this.handleController = handleController;
            this.settingsController = settingsController;
            titanEngineController = titanController;
            Session = settingsController.Session;

            // Both maps exist before CreateChildren runs, because the children are handed this
            // instance during construction and GetFixtureHandle reads both maps.
            TitanIdToHandleMap = new(handleController);
            TitanIdToDummyHandleMap = new(handleController);
            attributelIdToNameConverter = new AttributeIdToNameConverter(this);

            PersonalityCache = new FixturePersonalityCache();
            BackgroundSubscribeFixtures = new DeferredTask
            {
                // Our only concern is to capture the event and schedule it...
                Work = () => { SubscribeToFilteredFixtureNotifications(); }
            };

            // A failure in the background subscription is only logged at Critical level; it does
            // not propagate to the caller.
            BackgroundSubscribeFixtures.UnhandledException += delegate (object o, UnhandledExceptionEventArgs e)
            { ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Critical); };

            // Exchanged events go through this deferred task rather than being raised inline. Each
            // run drains whatever ids are pending at that moment.
            RaiseFixtureExchangeDeferred = new DeferredTask
            {
                Work = RaiseFixtureExchanged
            };

            RaiseFixtureExchangeDeferred.UnhandledException += delegate (object o, UnhandledExceptionEventArgs e)
            { ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Critical); };

            UpdateFixturePropertyDelegate = UpdateFixtureProperty;

            // CreateChildren is virtual. PostConstructionShared must come after it, since it
            // registers and resets using the children just created.
            CreateChildren();
            PostConstructionShared();

            // The distributed properties controller is normally initialised afterwards, and since it
            // requires both itself, as well as our own InfoController, to be initialised, it will
            // do the registration for us.  However, in order to receive the first DMX value update,
            // also trigered by a distributed property callback, this controller needs to already
            // be registered...
            //
            distributedProperties.RegisterDistributedPropertiesClient(this);
            
            // An override of CreateChildren may leave patchController unset, so the personality
            // handler is attached only when it exists.
            if (patchController != null)
            {
                patchController.PersonalityUpdated += OnPatchController_PersonalityUpdated;
            }
        }

        /// <summary>
        /// Construction occurs to enable creation of the core objects etc but the subsystems are not initialised
        /// until PostConstruction has completed. Base class and object construction
        /// </summary>
        protected FixtureController() : base(false)
        {
        }

        /// <summary>
        /// Internal core construction that can be replaced if desired by device or dev install constructors
        /// </summary>
        protected virtual void CreateChildren()
        {
            patchController = new PatchController(handleController, this, titanEngineController);
            AddChildController(Patch);

            // Controls

            Controls = new FixtureControlController(this, handleController);
            AddChildController(Controls);

            // Swatches
            Swatches = new FixtureSwatchController(this);
            AddChildController(Swatches);

            // type modes
            FixtureTypeModes = new FixtureModelModesController(this);
            AddChildController(FixtureTypeModes);
        }

        /// <summary>
        /// Call this after the subobjects are created so that the feature objects can use those things
        /// </summary>
        void PostConstructionShared()
        {
            InfoOptions = GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate;
            EventFrequency = 3;
            // Register for groups and pages as well
            handleController.RegisterHandleActionsController(typeof(FixtureHandle), this);
            handleController.RegisterHandleActionsController(typeof(FixtureUnfoldHandle), this);
            handleController.RegisterHandleActionsController(typeof(DummyFixtureHandle), this);
            handleController.RegisterHandleActionsController(typeof(GlobalFixtureHandle), this);

            // Cached once so that GetFixtureHandles reuses one delegate instead of converting the
            // method group on every call.
            FixtureIdToHandleConverter = GetFixtureHandle;
            RegisterInterfaces();
            // Kept last, after the handle types and provider entries are registered.
            Reset();
        }

        public override void RegisterInterfaces()
        {
            // Interface for the monitors to get at this.
            // Note that this will never be unregistered
            Provider.RegisterProperty("Fixtures.Controller", this);
            Provider.RegisterProvider(this);

            //Patch or Exchange Fixtures
            Provider.RegisterProperty("Fixtures.PatchOrExchangeTotal");
            Provider.RegisterProperty("Fixtures.PatchOrExchangeCount");

            // Macro event handling
            Provider.RegisterEvent("Fixtures.Macros.MacroStarted");
            Provider.RegisterEvent("Fixtures.Macros.MacroError");
            Provider.RegisterEvent("Fixtures.Macros.MacroFinished");

            // Patch & Exchange Fixtures registration
            Provider.RegisterEvent("Fixtures.PatchFixturesComplete");
            Provider.RegisterEvent("Fixtures.ExchangeFixturesComplete");
        }

        protected override void RefreshProperties()
        {
            // Modify the patch or exchange in progress, which allows providing or
            // preventing certain appliance activities to be active during state changes.
            PatchOrExchangeInProgress = false;

            // Both counters return to 0 together with the in-progress flag, so progress readers
            // see no leftover totals.
            Provider.SetProperty("Fixtures.PatchOrExchangeTotal", 0);
            Provider.SetProperty("Fixtures.PatchOrExchangeCount", 0);
        }

        // If we have no handles in a reloaded show we will attempt to synch any and all titan ids into the handle application
        // it's difficult to give any sort of view as to what the extent of the handles should be until this time
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            // Does nothing until TitanFixtures is available.
            if (TitanFixtures != null)
            {
                // A null type means every handle type. Any type other than FixtureHandle leaves
                // nothing to do here.
                if (handleType == null || handleType == typeof(FixtureHandle))
                {
                    // Patch all the known fixtures
                    foreach (FixtureInformation fixtureInfo in TitanFixtures.Fixtures)
                    {
                        // Ensure a handle is allocated for the unpatched fixtures - even if it is a dummy set it's Info when we don't already both
                        // have the same Info
                        _ = GetFixtureHandle(fixtureInfo.Id);

                        // Do not start an asynchronous settle process here.  This is done by the PatchController that was initialised prior to
                        // us, and sets up the required information first. Hence, set the staleness flag initially to true.
                        //
                        // Now, we need to ensure that any asynchronous notifications with interim state that had raced around here is discarded.
                        // However, we can only discard it if the current state is not new information.  Hence, we cannot just use a sync guard
                        // around the creation of the info item, anc check the return value... we will do something like a spinlock here...
                        //

                        EnsureItemExists(fixtureInfo.Id, GetInfoOptions.None, out bool wasAdded, out _, out StateInfo info);

                        // The update runs inside try so that the finally block always marks the
                        // item stale and signals initialisation, even when the update throws.
                        try
                        {
                            UpdateInfoItem(fixtureInfo.Id, fixtureInfo, false); /* skipping onadd */
                        }
                        finally
                        {
                            // info can be null here, and then nothing is signalled.
                            if (info != null)
                            {
                                // Staleness stays set so that the next update replaces this
                                // synchronously loaded state instead of treating it as current.
                                info.Stale = true;
                                info.SignalInitialised();
                            }
                        }

                        // A per-fixture asynchronous update is requested only when asynchronous
                        // updates are not already forced.
                        if (!ForceAsyncUpdate)
                        {
                            // This allows setting the current info to stale and thereby
                            // starts a process which will update the info without
                            // blocking a user interface.
                            UpdateInfoItemAsync(fixtureInfo.Id);
                        }
                    }
                }
            }
        }

        #endregion Constructor Code

        #region Public controller references

        public FixtureControlController Controls
        {
            get
            {
                return controls;
            }
            protected set
            {
                controls = value;
            }
        }

        public FixtureSwatchController Swatches
        {
            get
            {
                return swatches;
            }
            protected set
            {
                swatches = value;
            }
        }

        public FixtureModelModesController FixtureTypeModes
        {
            get
            {
                return fixtureTypeModes;
            }
            protected set
            {
                fixtureTypeModes = value;
            }
        }

        public HandleReferenceList ConflictingHandles
        {
            get
            {
                return conflictingHandles.Value;
            }
            set
            {
                conflictingHandles.Value = value;
            }
        }

        public bool PatchOrExchangeInProgress
        {
            get
            {
                return patchOrExchangeInProgress.Value;
            }
            set
            {
                patchOrExchangeInProgress.Value = value;
            }
        }
        #endregion

        #region Public methods for easy access from other controllers

        public bool HandleInUse(Handle refHandle)
        {
            // Any handle deriving from FixtureHandle counts, dummy handles included. An empty slot
            // returns false.
            Handle handle = handleController[refHandle.Group].Item(refHandle.Page, refHandle.Index, false);
            return handle != null && handle is FixtureHandle;
        }

        public FixtureHandle LookupFixtureHandle(string group, int index)
        {
            // Null when the slot holds another handle type or nothing.
            return handleController.GetHandle(group, index) as FixtureHandle;
        }

        /// <summary>
        /// Gets all the fixture handles currently mapped from titan - including the global fixture
        /// </summary>
        public IEnumerable<FixtureHandle> GetAllFixtureHandles(bool includeLayers = false)
        {
            if (includeLayers)
            {
                // Includes every mapped handle, whatever its output.
                return TitanIdToHandleMap.AllHandles;
            }

            // Otherwise only handles with loaded info whose DMX address outputs to DMX512. Handles
            // with no info or no address are left out.
            return TitanIdToHandleMap.AllHandles.Where(
                    (handle) =>
                    {
                        FixtureStateInfo fixtureInfo = handle.Info;
                        return fixtureInfo != null && fixtureInfo.FixtureInfo != null &&
                                fixtureInfo.FixtureInfo.DmxAddress != null &&
                                fixtureInfo.FixtureInfo.DmxAddress.Output == ControlOutputSink.Dmx;
                    });
        }

        /// <summary>
        /// Get a list of the distinct controls that are used by all the mapped fixtures.
        /// </summary>
        /// <returns>a list of unique controls</returns>
        public List<FixtureControlStateInfo> GetAllUniqueControls()
        {
            return GetAllUniqueControls(TitanIdToHandleMap.AllHandles);
        }

        /// <summary>
        /// Get a list of the distinct controls that are used by the fixtures
        /// in the list of fixture ids supplied.
        /// </summary>
        /// <param name="titanFixtureIds">titan fixture ids to get control information for</param>
        /// <returns>a list of unique controls</returns>
        internal List<FixtureControlStateInfo> GetAllUniqueControls(IEnumerable<int> titanFixtureIds)
        {
            List<FixtureHandle> handleList = new();

            // Same lock object as GetFixtureHandle, so these lookups cannot interleave with handle
            // creation.
            lock (TitanIdToHandleMap)
            {
                foreach (int titanId in titanFixtureIds)
                {
                    handleList.Add(TitanIdToHandleMap[titanId]);
                }
            }

            return GetAllUniqueControls(handleList);
        }

        /// <summary>
        /// Get a list of the distinct controls that are used by the fixtures
        /// supplied.
        /// </summary>
        /// <param name="handles">fixture handles to get control information for</param>
        /// <returns>a list of unique controls</returns>
        public List<FixtureControlStateInfo> GetAllUniqueControls(IEnumerable<FixtureHandle> handles)
        {
            // Handles with a null Info are dropped first, then infos are deduplicated by type-mode
            // string, so only the first fixture of each mode contributes. For example, 100
            // fixtures spread over 2 modes give DistinctControls just 2 infos.
            return FixtureStateInfo.DistinctControls(handles.SelectNotNull((h) => h.Info).Distinct((fixtureInfo) => fixtureInfo.GetFixtureTypeModeString));
        }

        /// <summary>
        /// Converts a titan fixture id into a stored subobject
        /// In the base 3d class we always use this as the recommended path so we can use a dictionary
        /// as the object store for -HUGE- performance gains. Basically the leaf object beneath here should be shared for all
        /// info across the system - local handles or titan handles
        /// </summary>
        /// <param name="fixtureId"></param>
        public FixtureHandle GetFixtureHandle(int fixtureId)
        {
            // Lock cause we don't want the handle going away while we look up the info block for it - the handle is what owns
            // the info block anyhow but they will race otherwise because we could reassign
            lock (TitanIdToHandleMap)
            {
                // Try to get hold of an existing handle - use the mapping so we can search 100,000 handles fast
                if (TitanIdToHandleMap.TryGetValue(fixtureId, out FixtureHandle handle))
                {
                    return handle;
                }

                // Try to get an existing dummy handle instead
                if (TitanIdToDummyHandleMap.TryGetValue(fixtureId, out DummyFixtureHandle dummyHandle))
                {
                    return dummyHandle;
                }

                // Try to get an existing global handle if it is the global one that we are requesting the information about.
                if (GlobalFixtureHandle != null && GlobalFixtureHandle.FixtureId == fixtureId)
                {
                    return GlobalFixtureHandle;
                }

                // If there's no existing handle then the fixture may or may not exist in running titan - if it does we create
                // a handle for it that is not in the groups, otherwise we create one in the dummy group which is never
                // really displayed so we still have a handle we can reference but that doesn't exist or isn't patched although you
                // can do most things to it.
                FixtureExists fixtureStatus = TitanFixtures.DoesFixtureExist(fixtureId);
                // Reached only when neither map nor the global handle holds the id. The map lock
                // is still held here, so two callers asking for the same new id cannot each claim
                // a handle for it.
                switch (fixtureStatus)
                {
                    // A patched fixture that has no handle yet is claimed at page 0, index 0 of
                    // the "Unassigned" group.
                    case FixtureExists.True:
                        // The OEM asked us for a fixture id that titan hasn't loaded AND which clearly has no handle so we need to assign one
                        // and it's an unassigned one - that naturally displays in the unassigned group at the moment...
                        return ClaimHandle(fixtureId, new HandleReference("Unassigned", 0, 0), null);


                    // A hypothetical fixture gets a dummy handle rather than one in the Unassigned
                    // group.
                    case FixtureExists.Dummy:
                        return AssignDummyFixtureHandle(fixtureId);

                    case FixtureExists.Global:
                        return AssignGlobalFixtureHandle(fixtureId);

                    // Any other status, Unknown included, yields null, so callers must expect
                    // null; GetFixtureHandles drops these. In debug builds, an Unknown answer is
                    // first asserted to repeat on a second query.
                    default:
                        // We shouldn't try to create handles for fixtures that don't actually exist!
                        //
                        Debug.Assert(fixtureStatus != FixtureExists.Unknown || TitanFixtures.DoesFixtureExist(fixtureId) == FixtureExists.Unknown);
                        return null;
                }
            }
        }

        /// <summary>
        /// Projects a sequence of titan fixture ids to handle references to get the fixture control information.
        /// </summary>
        /// <param name="titanIds">The titan ids of fixtures to gets the handle references for</param>
        /// <returns>a sequence of fixture handles represented by titanIds</returns>
        public IEnumerable<FixtureHandle> GetFixtureHandles(IEnumerable<int> titanIds)
        {
            // The projection is lazy. Each enumeration calls the converter again, which may claim
            // new handles. Ids that get no handle are dropped rather than yielded as null.
            return titanIds.Select((id) => FixtureIdToHandleConverter(id)).Where((item) => item != null);
        }

        /// <summary>
        /// A cached function to convert fixture titan ids to fixture handles.
        /// </summary>
        public Converter<int, FixtureHandle> FixtureIdToHandleConverter
        {
            get
            {
                return fixtureIdToHandleConverter;
            }
            private set
            {
                fixtureIdToHandleConverter = value;
            }
        }

        /// <summary>
        /// Gets all the dimmer addresses for the specified fixture
        /// </summary>
        /// <param name="fixtureHandle">The fixture to get the dimmer addresses for</param>
        /// <returns>an array of dimmer addresses</returns>
        public List<DmxAssignment> GetFixtureDimmerAddresses(FixtureHandle fixtureHandle)
        {
            // fixtureHandle must not be null; only its FixtureId is used.
            return GetFixtureDimmerAddresses(fixtureHandle.FixtureId);
        }

        /// <summary>
        /// Gets all the dimmer addresses for the specified fixture id
        /// </summary>
        /// <param name="fixtureId">The fixture to get the dimmer addresses for</param>
        /// <returns>an array of dimmer addresses</returns>
        public List<DmxAssignment> GetFixtureDimmerAddresses(int fixtureId)
        {
            return TitanFixtures.GetDimmerDmxAddresses(fixtureId);
        }
        #endregion

        /// <summary>
        /// Fire a local macro against the specified fixtures
        /// </summary>
        public void FireMacro(string macroId, List<int> fixtureIds)
        {
            TitanFixtures.FireMacro(macroId, fixtureIds);
        }

        public PatchOperation ActivePatchOperation
        {
            get
            {
                return activePatchOperation.Value;
            }
            set
            {
                activePatchOperation.Value = value;
            }
        }
    }
}
