/*
 * Wires a fixture controller to the handle, settings and Titan engine controllers, and keeps
 * fixture handles in step with the programmer. Construction builds Titan-id-to-handle maps for
 * real and dummy fixtures, creates child controllers, registers handle types and menu interfaces,
 * and resets state. When the programmer changes, handlers are queued through BeginInvoke. The
 * queued work updates each handle's in-programmer flag and renews the editor-state subscription
 * with the current programmer ids. Fields also hold the Titan client adaptors, personality and
 * model caches, the event filters used for notification subscriptions, and a lock-guarded control
 * value cache.
 */
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities.Threading;
using Weltezo.Screens.Layout.Focus;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PowerCollections;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Request;
using System.ServiceModel;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Fixtures", DefaultHandle = "fixtureHandle")]
    [CallbackBehavior(UseSynchronizationContext = false)]
    public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider, IActiveFixtureVideoSink, IDistributedMenuProperties
    {
        /// <summary>
        /// Being a public const, this value is compiled into any assembly that reads it, so
        /// changing it needs those callers rebuilt.
        /// </summary>
        public const string DefaultFixturesGroup = "Presets";

        private object stateLock = new object();

        private object disposeLock = new object();

        /// <summary>
        /// Readonly, so only the public constructor assigns it, passing this controller. The
        /// protected parameterless constructor leaves it null.
        /// </summary>
        [MenuPropertyConverter("AttributeIdToNameConverter")]
        private readonly AttributeIdToNameConverter attributelIdToNameConverter;

        protected HandleController handleController;

        protected TitanEngineController titanEngineController;

        private ITitanSession session;

        private PatchController patchController;
        public PatchController Patch
        {
            get { return patchController; }
        }

        protected SettingsController settingsController;
        public SettingsController Settings
        {
            get { return settingsController; }
        }

        private ProgrammerController programmers;
        public ProgrammerController Programmers
        {
            get { return programmers; }
            // The inequality check stops a handler from being attached twice when the same
            // controller is set again. Setting null only detaches the handler from the old
            // controller. A non-null value also gets a synthetic Initialise change, so state is
            // brought in line straight away.
            set
            {
                if (programmers != value)
                {
                    if (programmers != null)
                    {
                        programmers.ProgrammerChanged -= OnProgrammerChanged;
                    }
                    programmers = value;
                    if (programmers != null)
                    {
                        programmers.ProgrammerChanged += OnProgrammerChanged;
                        ProgrammerChangedEventArgs e = new ProgrammerChangedEventArgs();
                        e.ChangeType = ProgrammerChangeEventTypes.Initialise;
                        OnProgrammerChanged(null, e);
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once: the work is queued through BeginInvoke, and the captured event args are
        /// handled later on the controller's invoke path rather than on the raising thread.
        /// </summary>
        private void OnProgrammerChanged(object sender, ProgrammerChangedEventArgs e)
        {
            BeginInvoke((Action)(() =>
            {
                ProcessProgrammerChanged(e);
            }));
        }

        /// <summary>
        /// Only Select, Blind and KeyFrameSelect resync the in-programmer flags. Initialise and
        /// every other change type go straight to renewing the subscription. Programmers must be
        /// non-null here because its CurrentProgrammerIds is read. If FixtureNotifications is null,
        /// the subscribe call is skipped.
        /// </summary>
        public void ProcessProgrammerChanged(ProgrammerChangedEventArgs e)
        {
            switch (e.ChangeType)
			{
                case ProgrammerChangeEventTypes.Select:
                case ProgrammerChangeEventTypes.Blind:
                case ProgrammerChangeEventTypes.KeyFrameSelect:
                    SynchroniseFixturesInProgrammer();
                    break;
            }

            //When the programmer changes, keep listening for changes in the fixtures opened up by the editor.
            editorStateChangedFilter.Programmer = Programmers.CurrentProgrammerIds;
            FixtureNotifications?.Subscribe(FixtureEvents.EditorStateChanged, editorStateChangedFilter, Session.ClientId.ClientId);

        }

        /// <summary>
        /// If the programmer has no cue handle, or the cue has no info, no flags change. Otherwise
        /// each handle that has Info and FixtureInfo is checked against the cue's fixture keys.
        /// OnUpdated is raised only when the flag actually flips, so unchanged fixtures send no
        /// update. For example, fixture 12 is in the cue with a false flag, so it becomes true and
        /// OnUpdated fires. Fixture 13 is absent with a false flag, so nothing happens.
        /// </summary>
        private void SynchroniseFixturesInProgrammer()
        {
            PlaybackCueHandle cueInfo = Programmers.GetProgrammerCueHandle();
            if (cueInfo == null || cueInfo.Info == null)
            {
                return;
            }
            //Get a list of the fixtures in the programmer and compare with the selected fixtures
            foreach(FixtureHandle fixtureHandle in GetAllFixtureHandles(true).Where( f => (f.Info != null) && (f.Info.FixtureInfo != null)))
            {
                bool isInProgrammer = cueInfo.Info.Fixtures.ContainsKey(fixtureHandle.FixtureId);
                if (isInProgrammer != fixtureHandle.Info.FixtureInfo.IsInContextProgrammer)
                {
                    fixtureHandle.Info.FixtureInfo.IsInContextProgrammer = isInProgrammer;
                    fixtureHandle.Info.OnUpdated();
                }
            }
        }

        private PlaybackController playbackController;
        public PlaybackController Playbacks
        {
            get { return playbackController; }
            // A plain assignment guarded by equality. Unlike Programmers, no handlers are attached
            // here.
            set
            {
                if (playbackController != value)
                {
                    playbackController = value;
                }
            }
        }

        private FixturePersonalityCache personalityCache;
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

        #region Event Raising

        public event EventHandler<EventArgs<AcwClientId>> FixturesPatched;

        /// <summary>
        /// The null check stops the raise from throwing when nothing is subscribed. The client id
        /// is wrapped in EventArgs for subscribers.
        /// </summary>
        private void RaiseFixturesPatchedEvent(AcwClientId clientId)
        {
            if (FixturesPatched != null)
            {
                FixturesPatched(this, new EventArgs<AcwClientId>(clientId));
            }
        }

        public event EventHandler<FixtureHandleEventArgs> FixtureRepatched;

        public event EventHandler<FixtureHandleEventArgs> FixtureDeleted;

        public event EventHandler TitanFixtureDeleted;

        public event EventHandler<FixtureHandleEventArgs> FixtureMoved;

        public event EventHandler<EventArgs<IEnumerable<int>>> FixtureExchanged;

        #endregion

        #region Cached Information - Titan Eng Handle List, Client Lists

        /// <summary>
        /// Maps Titan fixture ids to real fixture handles. It is replaced only through the
        /// TitanIdToHandleMap property, so the previous map gets disposed.
        /// </summary>
        private TitanToHandleMap<FixtureHandle> titanIdToHandleMap;

        /// <summary>
        /// Does the same for dummy fixture handles, through TitanIdToDummyHandleMap.
        /// </summary>
        private TitanToHandleMap<DummyFixtureHandle> titanIdToDummyHandleMap;

        private FixtureHandle globalFixtureHandle;

        private TitanToHandleMap<FixtureHandle> TitanIdToHandleMap
        {
            get
            {
                return titanIdToHandleMap;
            }
            // Disposes the outgoing map before replacing it. Sub-class handles are switched off on
            // each new non-null map; the dummy map keeps its own default.
            set
            {
                if (titanIdToHandleMap!=null)
                {
                    titanIdToHandleMap.Dispose();
                }
                titanIdToHandleMap = value;
                if (titanIdToHandleMap != null)
                {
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
            // Disposes the previous dummy map before taking the new one. Assigning null just
            // disposes the old map and leaves none.
            set
            {
                if (titanIdToDummyHandleMap != null)
                {
                    titanIdToDummyHandleMap.Dispose();
                }
                titanIdToDummyHandleMap = value;
            }
        }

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

        #endregion

        private FixtureControlController controls;

        private FixtureSwatchController swatches;

        private FixtureModelModesController fixtureTypeModes;

        #region Conflicting handles & patch in progress prpoerties

        /// <summary>
        /// Starts as an empty list, so readers never see null before the first update.
        /// </summary>
        [MenuProperty("ConflictingHandles", false)]
        private readonly MenuProperty<HandleReferenceList> conflictingHandles = new MenuProperty<HandleReferenceList>(new HandleReferenceList());

        /// <summary>
        /// Reset to false by RefreshProperties, together with the published total and count.
        /// </summary>
        [MenuProperty("PatchOrExchangeInProgress", false)]
        private readonly MenuProperty<bool> patchOrExchangeInProgress = new MenuProperty<bool>(false);

        #endregion

        #region Menu API properties

        /// <summary>
        /// Set in PostConstructionShared to GetFixtureHandle, turning a fixture id into its handle.
        /// </summary>
        private Converter<int, FixtureHandle> fixtureIdToHandleConverter;

        [MenuProperty("ActivePatchOperation", false)]
        private readonly MenuProperty<PatchOperation> activePatchOperation = new MenuProperty<PatchOperation>(null);

        /// <summary>
        /// A distributed menu property defaulting to false. The controller registers as a
        /// distributed-properties client in its constructor.
        /// </summary>
        [MenuProperty("ShowDmxAddress", false)]
        private readonly DistributedProperty<bool> showDmxAddress = new DistributedProperty<bool>(false) { DisplayName = "Show Dmx Address on Handles" };

        /// <summary>
        /// Defaults to HandleHaloView.Custom, and its DisplayName is what gets shown for it.
        /// </summary>
        [MenuProperty("ShowHalo", false)]
        private readonly DistributedProperty<HandleHaloView> showHalo = new DistributedProperty<HandleHaloView>(HandleHaloView.Custom) { DisplayName = "Show Halo on Handles" };

        #endregion

        #region Constructor

        /// <summary>
        /// The order of steps matters. The collaborators and Session are assigned first, because
        /// CreateChildren passes handleController and titanEngineController to the child
        /// controllers. PostConstructionShared runs after the children exist, since it finishes
        /// with Reset. Registering for distributed properties comes last, once the controller is
        /// fully set up.
        /// </summary>
        public FixtureController(HandleController handleController, SettingsController settingsController, TitanEngineController titanController, DistributedPropertiesController distributedProperties)
            : base(true)
        {
            this.handleController = handleController;
            this.settingsController = settingsController;
            this.titanEngineController = titanController;
            this.Session = settingsController.Session;
            TitanIdToHandleMap = new TitanToHandleMap<FixtureHandle>(handleController);
            TitanIdToDummyHandleMap = new TitanToHandleMap<DummyFixtureHandle>(handleController);
            attributelIdToNameConverter = new AttributeIdToNameConverter(this);
            PersonalityCache = new FixturePersonalityCache();

            // The deferred work subscribes to the filtered fixture notifications.
            this.BackgroundSubscribeFixtures = new DeferredTask()
            {
                Work = () => SubscribeToFilteredFixtureNotifications()
            };
            
            // Exceptions thrown by the deferred subscription are logged at Critical level by this
            // handler.
            this.BackgroundSubscribeFixtures.UnhandledException += (object o, UnhandledExceptionEventArgs e) => ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Critical);

            CreateChildren();

            PostConstructionShared();
            distributedProperties.RegisterDistributedPropertiesClient(this);
        }

        /// <summary>
        /// Constructor for derived classes only
        /// </summary>
        protected FixtureController() : base(false)
        {
        }

        /// <summary>
        /// Patch is stored in its field directly, while the other three go through their
        /// properties. Each child is added right after it is created.
        /// </summary>
        protected void CreateChildren()
        {
            patchController = new PatchController(handleController, this, titanEngineController);
            AddChildController(Patch);
            Controls = new FixtureControlController(this, handleController);
            AddChildController(Controls);
            Swatches = new FixtureSwatchController(this);
            AddChildController(Swatches);
            FixtureTypeModes = new FixtureModelModesController(this);
            AddChildController(FixtureTypeModes);
        }

        /// <summary>
        /// Registers this controller as the actions handler for four handle types, so the handle
        /// controller routes their actions here. Stale info is set not to trigger an async update.
        /// </summary>
        private void PostConstructionShared()
        {
            InfoOptions = GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate;
            EventFrequency = 3;
            handleController.RegisterHandleActionsController(typeof(FixtureHandle), this);
            handleController.RegisterHandleActionsController(typeof(FixtureUnfoldHandle), this);
            handleController.RegisterHandleActionsController(typeof(DummyFixtureHandle), this);
            handleController.RegisterHandleActionsController(typeof(GlobalFixtureHandle), this);
            // GetFixtureHandle is bound here so that code needing a converter can resolve a
            // fixture id without calling the method directly.
            FixtureIdToHandleConverter = new Converter<int, FixtureHandle>(GetFixtureHandle);
            RegisterInterfaces();
            // Reset comes last, after handle registration and interface registration are done.
            Reset();
        }

        #endregion

        #region Menu System Exposure

        /// <summary>
        /// Publishes the controller itself under Fixtures.Controller and as a provider. It also
        /// registers two progress count properties and five events for macro and patch/exchange
        /// completion.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Fixtures.Controller", this);
            Provider.RegisterProvider(this);

            Provider.RegisterProperty("Fixtures.PatchOrExchangeTotal");
            Provider.RegisterProperty("Fixtures.PatchOrExchangeCount");
            Provider.RegisterEvent("Fixtures.Macros.MacroStarted");
            Provider.RegisterEvent("Fixtures.Macros.MacroError");
            Provider.RegisterEvent("Fixtures.Macros.MacroFinished");
            Provider.RegisterEvent("Fixtures.PatchFixturesComplete");
            Provider.RegisterEvent("Fixtures.ExchangeFixturesComplete");
        }

        /// <summary>
        /// Clears the in-progress flag and publishes zero for both counts, so menus show no
        /// operation in flight.
        /// </summary>
        protected override void RefreshProperties()
        {
            PatchOrExchangeInProgress = false;
            Provider.SetProperty("Fixtures.PatchOrExchangeTotal", 0);
            Provider.SetProperty("Fixtures.PatchOrExchangeCount", 0);
        }

        #endregion

        #region TitanClient Acessors and Maintenance

        /// <summary>
        /// Each adaptor pairs a Titan service interface with the interface for its event callbacks.
        /// </summary>
        private TitanClientAdaptor<IFixtures, IFixturesStatusEvents> titanFixturesClient;
        private TitanClientAdaptor<IFixtureEvents, INotifyFixtureEventsEvents> titanFixturesEventsClient;
        private TitanClientAdaptor<IActiveFixtureVideo, IActiveFixtureVideoSinkEvents> titanActiveFixtureVideoClient;
        /// <summary>
        /// INullInterface is passed as its event type.
        /// </summary>
        private TitanClientAdaptor<IProgrammer, INullInterface> titanProgrammersClient;


        /// <summary>
        /// Holds the personality list, a comparer for it, and fixture models keyed by an int id.
        /// </summary>
        private List<AcwFixturePersonalityInformation> allFixturePersonalities;

        private PersonalityComparer personalitycomparer = new PersonalityComparer();

        private Dictionary<int, AcwFixtureModelInformation> fixtureModels;

        /// <summary>
        /// Used to subscribe to all attribute changes that result in a change in intensity.
        /// Is used both to subcribe to all instensity changes and also to ung subscribe to all
        /// intensity changes.
        /// </summary>
        private FixtureEventFilter intensityChangedFilter = new FixtureEventFilter();

        /// <summary>
        /// Used to subscribe to a notification when the programmer is updated or the editor state changes.
        /// When the programmer is updated then we make sure that all the fixtures that are contained in the programmer 
        /// are marked as selected.
        /// Is set with the programmer id number the first time used. Used to unsubscribe just for the effects of the
        /// programmer, and NOT the rest of the editor actions.
        /// </summary>
        private FixtureProgrammerEventFilter editorStateChangedFilter = new FixtureProgrammerEventFilter();
        
        /// <summary>
        /// A subscription to shape changes on fixtures.
        /// </summary>
        private AcwAllowAllEventFilter shapeParameterChangedFilter = new AcwAllowAllEventFilter();

        /// <summary>
        /// A subscription to changes in other parts of the fixtures. For example name etc.
        /// </summary>
        private AcwAllowAllEventFilter fixtureChangedFilter = new AcwAllowAllEventFilter();

        /// <summary>
        /// A subscription to controls changing on the fixture. This is used when we need
        /// to marshal all the info in the editor into the info given to the menu system.
        /// We do not subscribe to this normally.
        /// </summary>
        private FixtureEventFilter controlsChangedFilter = new FixtureEventFilter();

        /// <summary>
        /// A lock to make sure we don't have foul problems adding and removing
        /// Controls when send events back for the same fixture
        /// </summary>
        private object controlsChangedFilterLock = new object();

        /// <summary>
        /// A subscription to changes in the group on the fixture.
        /// </summary>
        private AcwAllowAllEventFilter groupChangedFilter = new AcwAllowAllEventFilter();

        /// <summary>
        /// A subscription to changes in the swatch setting on the fixture.
        /// </summary>
        private AcwAllowAllEventFilter swatchChangedFilter = new AcwAllowAllEventFilter();


        /// <summary>
        /// Assigned only by the public constructor, so an instance built with the protected
        /// constructor has none.
        /// </summary>
        protected DeferredTask BackgroundSubscribeFixtures;

        #endregion

        /// <summary>
        /// Keyed by an int id, each entry holding a string.
        /// </summary>
        private Dictionary<int, string> activeVideoStreams = new Dictionary<int, string>();

        /// <summary>
        /// Cached control values keyed by string.
        /// </summary>
        private Dictionary<string, FixtureControlCachedValues> controlInfoCache = new Dictionary<string, FixtureControlCachedValues>();
        /// <summary>
        /// The lock object that goes with controlInfoCache.
        /// </summary>
        private object controlInfoCacheLock = new object();
    }
}
