/*
 * Drives a 3D lighting visualiser hosted in a separate rendering component: it loads or builds a
 * CaptureProject, mirrors the console's patched fixtures and stored physical stage objects into
 * it, feeds it live DMX, and saves it back to the server. Opening goes BeginOpenVisualiser →
 * OpenVisualiser, which starts the CaptureDomain and library, fetches the stored show or builds a
 * new project, then syncs fixtures (UpdatePatch), stage objects and universes before starting
 * LiveDmx. Patch, selection, programmer and show-streaming events are routed to the project,
 * mostly through deferred or queued work. Project access is serialised on the static accessLock,
 * and several entry points only proceed while CaptureStatus is Loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Weltezo.Titan.Controllers.Console.Dmx;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Show;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.PixelMapper.Info;
using Acn.Packets.sAcn;
using Acn.Sockets;
using Weltezo.Acw;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Streaming;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.Utilities.Threading;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.TextInput;
using Weltezo.Menus.Property;
using Wintellect.PowerCollections;
using static Capture.Component;


namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
	/// <summary>
	/// Holds at most one CaptureProject at a time, because CreateProject throws if one already
	/// exists, and owns two child controllers: CameraPositions and CaptureStageObjects.
	/// CaptureStageObjects is given the current project from OnProjectChanged, and every child
	/// implementing ITitanController is handed the session from the Session setter. Menu-bound
	/// fields below are exposed through the MenuProperty attributes, and their MenuPropertyChanged
	/// handlers forward new values to the project.
	/// </summary>
	[MenuProvider("Visualiser.Capture")]
    public class CaptureVisualiserController : Controller, IDistributedMenuProperties
    {

        /// <summary>
        /// Static, so every instance shares it. It guards Project and the work done on it. C# lock
        /// is re-entrant on one thread, so nested calls such as OpenVisualiser →
        /// RequestAndLoadCaptureShow → LoadCaptureShow → UpdateStageObjects each take it again
        /// without blocking. SendCurrentShowToTitanAsync checks that the caller already holds it.
        /// </summary>
        public static object accessLock = new object();
        protected TitanEngineController titanEngineController;
        /// <summary>
        /// De-duplicates warning logs by (type id, error code). For example, ten NotInLibraryError
        /// reports for one fixture type produce one log entry. Pairs with an empty type id are
        /// never added, so those errors are either logged every time (domain error handler) or not
        /// at all (UpdatePatch). This class never removes entries.
        /// </summary>
        HashSet<Tuple<Guid, CCResult>> loggedErrorTypeIds = new HashSet<Tuple<Guid, CCResult>>();
        FixtureController fixtures;
        ContextFixtureSelectionEditor selection;
        /// <summary>
        /// Stored as a plain Delegate so that it can be passed to UniqueInvoke together with the
        /// two collection arguments from the selection event.
        /// </summary>
        Delegate SynchroniseFixtureSelectionDelegate;
        ProgrammerController programmer;
        ShowController ShowController;
        ITitanSession session;
        CaptureProject project;
        /// <summary>
        /// Set only by InitialiseLibrary after CaptureDomain.InitialiseLibrary succeeds. It is
        /// cleared by Reset, RestartCaptureDomain and EndVisualiser (after LibraryCleanup).
        /// HostVisualiser refuses to host a view while it is false.
        /// </summary>
        bool libraryInitialised = false;

        /// <summary>
        /// Starts at Loaded. BeginOpenVisualiser, Wipe, ImportCaptureShow and the streaming handler
        /// only act while it is Loaded, and SendDmxToCapture drops packets otherwise.
        /// </summary>
        [MenuProperty("CaptureStatus", false)]
        readonly MenuProperty<CaptureStatus> captureStatus = new MenuProperty<CaptureStatus>(CaptureStatus.Loaded);

        /// <summary>
        /// Holds the single pending patch refresh. UpdatePatchDeferred refuses to queue another run
        /// while one is pending.
        /// </summary>
        DeferredTask UpdatePatchTask;

        /// <summary>
        /// True whenever Project is null. OnProjectChanged rewrites it on each project change.
        /// </summary>
        [MenuProperty("ProjectEmpty", false)]
		readonly MenuProperty<bool> projectEmpty = new MenuProperty<bool>(true);

        /// <summary>
        /// When false, UpdatePatch returns at once, OpenVisualiser skips creating fixtures from
        /// stored physical info, SyncProjectStageObjectsWithTitan keeps unmatched fixtures, and
        /// UpdateStageObjects leaves fixtures alone unless matchFixtures is set.
        /// </summary>
        [MenuProperty("AutoUpdate", false)]
        readonly DistributedProperty<bool> autoUpdate = new DistributedProperty<bool>(true)
        {
            DisplayName = "Auto Update",
        };

        /// <summary>
        /// The coerce callback clamps into 0..1, so an entry of 1.4 becomes 1.0 and −0.2 becomes
        /// 0.0, before BloomAmount_ValueChanged forwards it.
        /// </summary>
        [MenuProperty("BloomAmount", true)]
        readonly DistributedProperty<float> bloomAmount = new DistributedProperty<float>(0.1f)
        {
            DisplayName = "Bloom",
            FormatString = "0%",
            DefaultValue = 0.1f,
            MinValue = 0,
            MaxValue = 1.0f,
            CoerceCallback = delegate(float v) { return Math.Max(0.0f, Math.Min(1.0f, v)); }
        };

        [MenuProperty("AutomaticExposure", true)]
        readonly DistributedProperty<bool> automaticExposure = new DistributedProperty<bool>(true)
        {
            DisplayName = "Exposure"
        };

        /// <summary>
        /// The clamp range is −3..3, so a value of 4.2 is stored as 3.0. The value reaches the
        /// project from its own handler and also from RefreshSettings.
        /// </summary>
        [MenuProperty("ExposureAdjustment", true)]
        readonly DistributedProperty<float> exposureAdjustment = new DistributedProperty<float>(0.0f)
        {
            DisplayName = "Exposure",
            FormatString = "0%",
            DefaultValue = 0.0f,
            MinValue = -3,
            MaxValue = 3.0f,
            CoerceCallback = delegate(float v) { return Math.Max(-3.0f, Math.Min(3.0f, v)); }
        };

        [MenuProperty("AmbientLighting", true)]
        readonly DistributedProperty<float> ambientLighting = new DistributedProperty<float>(0.6f)
        {
            DisplayName = "Ambient",
            FormatString = "0%",
            DefaultValue = 0.6f,
            MinValue = 0,
            MaxValue = 1.0f,
            CoerceCallback = delegate (float v) { return Math.Max(0.0f, Math.Min(1.0f, v)); },
            CoerseOldCallback = delegate (object val, Version version) { return version <= new Version("1.0.0.0") ? (object)0.6f : val; }
        };

        /// <summary>
        /// The menu name "Atmosphere" differs from the field name. The handler
        /// SmokeDensity_ValueChanged is bound through that menu name, not through the field.
        /// </summary>
        [MenuProperty("Atmosphere", true)]
        readonly DistributedProperty<float> smokeDensity = new DistributedProperty<float>(0.3f)
        {
            DisplayName = "Density",
            FormatString = "0%",
            DefaultValue = 0.3f,
            MinValue = 0,
            MaxValue = 1.0f,
            CoerceCallback = delegate(float v) { return Math.Max(0.0f, Math.Min(1.0f, v)); }
        };

        /// <summary>
        /// Exposed as "AtmosphereContrast", clamped to 0..1, and forwarded as
        /// Project.SmokeVariation.
        /// </summary>
        [MenuProperty("AtmosphereContrast", true)]
        readonly DistributedProperty<float> smokeVariation = new DistributedProperty<float>(0.75f)
        {
            DisplayName = "Variation",
            FormatString = "0%",
            DefaultValue = 0.75f,
            MinValue = 0,
            MaxValue = 1.0f,
            CoerceCallback = delegate(float v) { return Math.Max(0.0f, Math.Min(1.0f, v)); }
        };

        /// <summary>
        /// Exposed as "AtmosphereSpeed", clamped to 0..1, and forwarded as Project.SmokeSpeed.
        /// </summary>
        [MenuProperty("AtmosphereSpeed", true)]
        readonly DistributedProperty<float> smokeSpeed = new DistributedProperty<float>(0.25f)
        {
            DisplayName = "Smoke Speed",
            FormatString = "0%",
            DefaultValue = 0.25f,
            MinValue = 0,
            MaxValue = 1.0f,
            CoerceCallback = delegate(float v) { return Math.Max(0.0f, Math.Min(1.0f, v)); }
        };

        /// <summary>
        /// Only pushed to the project by its change handler. RefreshSettings does not reapply it to
        /// a newly set project.
        /// </summary>
        [MenuProperty("ShowDiagnostics", false)]
        readonly DistributedProperty<bool> showDiagnostics = new DistributedProperty<bool>(false)
        {
            DisplayName = "Show Diagnostics",
        };

        /// <summary>
        /// Selects one of four preset performance setting objects. Both
        /// CaptureRenderingSettings_ValueChanged and RefreshSettings map it to a preset; any other
        /// enum value applies nothing.
        /// </summary>
        [MenuProperty("CaptureRenderingSettings", true)]
        readonly DistributedProperty<CaptureRenderingSettingsOption> renderingSettings = new DistributedProperty<CaptureRenderingSettingsOption>(CaptureRenderingSettingsOption.Medium)
        {
            DisplayName = "Capture Render Quality",
        };

        /// <summary>
        /// True only for the duration of OpenVisualiser, including when it throws. The camera menu
        /// actions return early while it is set.
        /// </summary>
        bool OpeningVisualiser;
        LiveDmx liveDmx;
        /// <summary>
        /// Carries live DMX packets from the receive event to SendDmxToCapture. It is flushed with
        /// the value 1000 before LiveDmx is stopped and before a project is disposed, so queued
        /// sends run or time out before the project goes away.
        /// </summary>
        InvokeQueue liveDMXQueue = new InvokeQueue();
        
        /// <summary>
        /// Cached once so that the same delegate instance is handed to UniqueInvoke for every
        /// packet.
        /// </summary>
        Action<StreamingAcnDmxPacket> SendDmxToCaptureDelegate;
        
        const Int32 UpdatePhysicalPropertiesKeyId = 0;

        /// <summary>
        /// Filled with four fresh CaptureCamera objects by RefreshProperties, keyed Camera1 to
        /// Camera4. AddCamera, DeleteCamera and UpdateCameraPositions index it directly.
        /// </summary>
        public Dictionary<AvailableCameras, CaptureCamera> Cameras;

        /// <summary>
        /// Import limit in mebibytes. ImportCaptureShowTask divides the file length by 1024 twice
        /// before comparing.
        /// </summary>
        const Double MaxImportSizeMb = 200d;

        /// <summary>
        /// Gives menus the limit as text, "200", for the size error message.
        /// </summary>
        [MenuProperty("SizeErrorMessageSize", false)]
        readonly MenuProperty<String> sizeErrorMessageSize = new MenuProperty<String>(MaxImportSizeMb.ToString());

        /// <summary>
        /// The order of steps matters. The property setters hook their controllers' events, and
        /// LiveDmx is created before Reset, because Reset → DisposeProject uses LiveDmx and
        /// liveDMXQueue. Child controllers are added before the Session setter can reach them.
        /// Reset also calls RefreshProperties, which fills Cameras.
        /// </summary>
        public CaptureVisualiserController(
            FixtureController fixtures,
            PhysicalInformationController physicalInformation,
            IconController icons,
            Weltezo.Titan.Controllers.Handles.HandleController handleController,
            ContextFixtureSelectionEditor selection,
            ProgrammerController programmer,
            DmxController dmx,
            ShowController showController,
            TitanEngineController titanController,
            DistributedPropertiesController distributedPropertiesController)
        {
            this.Fixtures = fixtures;
            this.Selection = selection;
            this.Programmer = programmer;
            this.Show = showController;
            // Assigned through the LiveDmx property so that its DmxReceived event is hooked to
            // liveDmx_DmxRecieved.
            this.LiveDmx = new LiveDmx(dmx);
            this.titanEngineController = titanController;
            this.CameraPositions = new CaptureCameraPositionsController(icons, handleController, distributedPropertiesController);

            AddChildController(CameraPositions);


            // Receives this controller as well, and later gets the current project from
            // OnProjectChanged.
            CaptureStageObjects = new CaptureStageObjectsController(handleController, physicalInformation, this);
            AddChildController(CaptureStageObjects);
            
            SendDmxToCaptureDelegate = this.SendDmxToCapture;
            // Wraps SynchroniseFixtureSelection in a typed Action so that UniqueInvoke can invoke
            // it with the added and removed collections from the selection event.
            SynchroniseFixtureSelectionDelegate = new Action<ICollection<HandleOrderPair<FixtureHandle>>, ICollection<HandleOrderPair<FixtureHandle>>>(
                delegate(ICollection<HandleOrderPair<FixtureHandle>> added, ICollection<HandleOrderPair<FixtureHandle>> removed)
                {
                    SynchroniseFixtureSelection(added, removed);
                });

            // Exceptions thrown inside deferred patch updates surface through UnhandledException
            // and are logged as errors instead of propagating.
            UpdatePatchTask = new DeferredTask();
            UpdatePatchTask.UnhandledException += UpdatePatchTask_UnhandledException;
            this.RegisterInterfaces();
            // Fills Cameras and clears any project before the menu system or session can call in.
            this.Reset();
            // Registers this controller as a distributed-properties client, which is what
            // IDistributedMenuProperties supports.
            distributedPropertiesController.RegisterDistributedPropertiesClient(this);
            this.liveDMXQueue.UnhandledException += this.liveDMXQueue_UnhandledException;
        }

        /// <summary>
        /// Logs failures from the deferred UpdatePatch work at error level.
        /// </summary>
        void UpdatePatchTask_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);
        }

        /// <summary>
        /// Receives errors raised by the rendering domain as EventArgs&lt;Exception&gt;. Other
        /// argument types are ignored. A CaptureComponentException is triaged by error code, and
        /// the three non-component exception types handled below either tear down or flag the
        /// status.
        /// </summary>
        void CaptureDomain_CaptureDomainError(object sender, EventArgs e)
        {
            var d = e as EventArgs<Exception>;

            if (d != null)
            {
                var e1 = d.Data as CaptureComponentException;
                if(e1 != null)
                {
                    switch(e1.ErrorCode)
                    {
                        // Argument type, graphics and file type or version errors are dropped
                        // here. File type or version errors during import are handled by
                        // ImportCaptureShowTask's own catch.
                        case CCResult.ArgumentTypeError:
                        case CCResult.GraphicsError:
                        case CCResult.FileTypeOrVersionError:
                            break;
                        case CCResult.ArgumentError:
                            ExceptionManager.LogException(e1, TraceEventType.Warning);
                            break;
                        // Logged only the first time per (type id, code) pair when a type id
                        // exists. With an empty type id, every occurrence is logged.
                        case CCResult.Error:
                        case CCResult.NotInLibraryError:
                            var key = new Tuple<Guid, CCResult>(e1.AtlaBaseTypeId, e1.ErrorCode);
                            if(e1.AtlaBaseTypeId != Guid.Empty)
                            {
                                if(loggedErrorTypeIds.Contains(key) == false)
                                {
                                    ExceptionManager.LogException(e1, TraceEventType.Warning);
                                    loggedErrorTypeIds.Add(key);
                                }
                            }
                            else
                                ExceptionManager.LogException(e1, TraceEventType.Warning);
                            break;
                        // CaptureStatusError always throws InvalidOperationException after setting
                        // CaptureError and logging, so this raises back into whoever fired the
                        // domain event.
                        case CCResult.APIVersionError:
                            CaptureStatusError(e1);
                            break;
                    }
                }
                else if(d.Data is AccessViolationException)
                {
                    this.DisposeProject();
                    CaptureDomain.CaptureDomainError -= this.CaptureDomain_CaptureDomainError;
                    CaptureDomain.Stop();
                    e1 = new CaptureComponentException(CCResult.Error, Environment.StackTrace, "Unrecoverable error on the Capture Component");
                    this.CaptureStatusError(e1);
                }
                else if(d.Data is ThreadAbortException)
                {
                    // Sets CaptureError, logs, and throws through CaptureStatusError without
                    // stopping the domain.
                    this.CaptureStatusError(new Exception("Error in Capture Component."));
                }
                else if( d.Data is FileLoadException)
                {
                    // Sets the status directly and logs, so unlike the cases above nothing is
                    // thrown back to the event source.
                    this.CaptureStatus = CaptureStatus.CaptureError;
                    ExceptionManager.LogException( d.Data, TraceEventType.Error );
                }
            }
        }

        public CaptureCameraPositionsController CameraPositions { get; protected set; }

        public CaptureStageObjectsController CaptureStageObjects { get; protected set; }

        /// <summary>
        /// Registers the controller and the events it fires later. BeginFireEvent and FireEvent
        /// calls elsewhere rely on these names: physical-info updates, camera property edits and
        /// the three import outcomes.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("Visualiser.Capture.Controller", this);
            Provider.TryRegisterEvent("SelectedCamera.ChangeProperties");
            Provider.TryRegisterEvent("Visualiser.Capture.ContextFixture.PhysicalInfoUpdated");
            Provider.TryRegisterEvent("Visualiser.Capture.ImportSizeError");
            Provider.TryRegisterEvent("Visualiser.Capture.ImportFileError");
            Provider.TryRegisterEvent("Visualiser.Capture.ImportFinished");
        }

        /// <summary>
        /// Replaces all four camera objects, so any frame rate, position or orbit state held on the
        /// previous instances is discarded. Reset calls this.
        /// </summary>
        protected override void RefreshProperties()
        {
            this.Cameras = new Dictionary<AvailableCameras, CaptureCamera>(4);
            this.Cameras[AvailableCameras.Camera1] = new CaptureCamera();
            this.Cameras[AvailableCameras.Camera2] = new CaptureCamera();
            this.Cameras[AvailableCameras.Camera3] = new CaptureCamera();
            this.Cameras[AvailableCameras.Camera4] = new CaptureCamera();
        }

        /// <summary>
        /// Moves the patch, repatch and exchange subscriptions from the old controller to the new
        /// one. Dispose sets it to null to unhook.
        /// </summary>
        public FixtureController Fixtures
        {
            get
            {
                return this.fixtures;
            }
            private set
            {
                if(this.fixtures != null)
                {
                    this.fixtures.FixturesPatched -= this.fixtures_FixturesPatched;
                    this.fixtures.FixtureRepatched -= this.fixtures_FixtureRepatched;
                    this.fixtures.FixtureExchanged -= this.fixtures_FixtureExchanged;
                }
                this.fixtures = value;
                if(this.fixtures != null)
                {
                    this.fixtures.FixturesPatched += this.fixtures_FixturesPatched;
                    this.fixtures.FixtureRepatched += this.fixtures_FixtureRepatched;
                    this.fixtures.FixtureExchanged += this.fixtures_FixtureExchanged;
                }
            }
        }

		/// <summary>
		/// Maps the current camera and fixture actions to one edit mode. When the wheels control
		/// the visualiser, a camera action wins and a fixture action is used only when the camera
		/// action is None. For example, Visualiser with None and Rotate gives FixtureRotate. When
		/// the wheels control anything else, fixture actions are ignored: Orbit still gives
		/// CameraOrbit, but None with Move gives None.
		/// </summary>
		[MenuAction("GetVisualiserEditAction")]
        public VisualiserEditAction GetVisualiserEditAction(CameraActions cameraAction, FixtureActions fixtureAction, AttributeElement wheelControl)
        {
            if(wheelControl == AttributeElement.Visualiser)
            {
                if(cameraAction == CameraActions.None)
                {
                    switch(fixtureAction)
                    {
                        case FixtureActions.Move:
                            return VisualiserEditAction.FixturePosition;
                        case FixtureActions.Scale:
                            return VisualiserEditAction.FixtureScale;
                        case FixtureActions.Rotate:
                            return VisualiserEditAction.FixtureRotate;
                    }
                }
                else
                {
                    switch(cameraAction)
                    {
                        case CameraActions.Position:
                            return VisualiserEditAction.CameraPosition;
                        case CameraActions.Orientation:
                            return VisualiserEditAction.CameraOrientation;
                        case CameraActions.Orbit:
                            return VisualiserEditAction.CameraOrbit;
                    }
                }
            }
            else if(cameraAction != CameraActions.None)
            {
                switch(cameraAction)
                {
                    case CameraActions.Position:
                        return VisualiserEditAction.CameraPosition;
                    case CameraActions.Orientation:
                        return VisualiserEditAction.CameraOrientation;
                    case CameraActions.Orbit:
                        return VisualiserEditAction.CameraOrbit;
                }
            }
            return VisualiserEditAction.None;
        }

        /// <summary>
        /// Moves the SelectionChanged subscription between editors. Dispose sets it to null.
        /// </summary>
        public ContextFixtureSelectionEditor Selection
        {
            get
            {
                return this.selection;
            }
            private set
            {
                if(this.selection != null)
                {
                    this.selection.SelectionChanged -= this.Selection_FixtureSelectionChanged;
                }
                this.selection = value;
                if(this.selection != null)
                {
                    this.selection.SelectionChanged += this.Selection_FixtureSelectionChanged;
                }
            }
        }

        /// <summary>
        /// Forwards the pattern-added and pattern-removed fixtures through UniqueInvoke under key
        /// 1, using the delegate built in the constructor.
        /// </summary>
        void Selection_FixtureSelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            UniqueInvoke(1, this.SynchroniseFixtureSelectionDelegate, e.PatternAddedFixtures, e.PatternRemovedFixtures);
        }

        /// <summary>
        /// Does nothing while no project exists. Fixtures created later get their Selected flag
        /// from the selection snapshot taken in UpdatePatch or UpdateStageObjects instead.
        /// </summary>
        void SynchroniseFixtureSelection(ICollection<HandleOrderPair<FixtureHandle>> addedFixtures, ICollection<HandleOrderPair<FixtureHandle>> removedFixtures)
        {
            lock(accessLock)
            {
                if(this.Project != null)
                {
                    this.Project.SynchroniseFixtureSelection(addedFixtures, removedFixtures);
                }
            }
        }

        /// <summary>
        /// The equality guard stops setting the same programmer from detaching and reattaching its
        /// handler.
        /// </summary>
        public ProgrammerController Programmer
        {
            get
            {
                return this.programmer;
            }
            private set
            {
                if(this.programmer != value)
                {
                    if(this.programmer != null)
                    {
                        this.programmer.VisualiserStreamChangedChanged -= this.programmer_VisualiserStreamChangedChanged;
                    }
                    this.programmer = value;
                    if(this.programmer != null)
                    {
                        this.programmer.VisualiserStreamChangedChanged += this.programmer_VisualiserStreamChangedChanged;
                    }
                }
            }
        }

        /// <summary>
        /// A change of the programmer's visualiser stream makes LiveDmx refresh, and
        /// liveDmx_DmxRecieved filters incoming packets by that stream.
        /// </summary>
        void programmer_VisualiserStreamChangedChanged(object sender, EventArgs e)
        {
            LiveDmx.RefreshDmx();
        }

        public ShowController Show
        {
            get
            {
                return this.ShowController;
            }
            private set
            {
                if(this.ShowController != value)
                {
                    if(this.ShowController != null)
                    {
                        this.ShowController.StreamingEvent -= this.ShowController_StreamingEvent;
                    }
                    this.ShowController = value;
                    if(this.ShowController != null)
                    {
                        this.ShowController.StreamingEvent += this.ShowController_StreamingEvent;
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to streaming events from other clients that announce a new Capture file. On
        /// the invoke queue it closes the visualiser without sending this client's show, so the
        /// other client's save is not overwritten. It then marks the status Syncing, waits one
        /// second and returns to Loaded, leaving Project null. The sleep runs while holding
        /// accessLock, so other lock users wait for it.
        /// </summary>
        void ShowController_StreamingEvent(object sender, StreamingEventEventArgs args)
        {
            if(args.StreamingData.ClientId != this.Session.ClientId)
            {
                if(args.StreamingData.FileAction == AcwStreamingAction.New && args.StreamingData.FileType == AcwStreamingFileType.Capture)
                {
                    BeginInvoke(new VoidHandler(
                        delegate()
                        {
                            lock(accessLock)
                            {
                                if(this.Project == null)
                                {
                                    return;
                                }
                                if(this.CaptureStatus != CaptureStatus.Loaded)
                                {
                                    return;
                                }
                                this.EndVisualiser(false);
                                this.CaptureStatus = CaptureStatus.Syncing;
                                Thread.Sleep(1000); //attempt to combat Capture from it's bad habit of deadlocking. 
                                this.ResetCaptureStatus();
                            }
                        }));
                }
            }
        }

        /// <summary>
        /// No equality guard: assigning the same session detaches and reattaches its handlers and
        /// pushes it to the child controllers again.
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return this.session;
            }

            set
            {
                if(this.session != null)
                {
                    session.Connected -= session_Connected;
                    session.Disconnected -= session_DisConnected;
                }
                this.session = value;
                if(this.session != null)
                {
                    session.Connected += session_Connected;
                    session.Disconnected += session_DisConnected;
                }
                foreach(var child in this.childControllers)
                {
                    if(child is ITitanController)
                    {
                        ((ITitanController)child).Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the LiveDmx session id from the server info, or an empty string when there is none.
        /// A CaptureError status survives reconnection; any other status is reset to Loaded. The
        /// streaming client is then fetched, and the capture save handler is registered once the
        /// show client is available.
        /// </summary>
        void session_Connected(object sender, EventArgs e)
        {
            LiveDmx.SessionId = Session.ServerInfo != null ? Session.ServerInfo.Id : String.Empty;
            if(CaptureStatus != CaptureStatus.CaptureError)
            {
                this.ResetCaptureStatus();
            }
            this.FileStreamingClient = this.Session.GetClient<IStreaming>();
            this.Session.GetClient<IShow, IShowSectionEvents>(
                delegate(IShow c)
                {
                    ShowSection.RegisterSectionCaptureSaveHandler(this.SaveCaptureShow);
                },
                delegate(IShow c)
                {
                    // We don't really care if we fail to send the upload request... The most likely
                    // explanation for getting here is that the client failed to connect or doesn't
                    // know about the upload method. We can reconnect later.
                }
            );
        }

        /// <summary>
        /// A disconnect disposes the project and drops the streaming client, so FileStreaming
        /// returns null until the next connection.
        /// </summary>
        void session_DisConnected(object sender, EventArgs e)
        {
            DisposeProject();
            this.FileStreamingClient = null;
        }

        /// <summary>
        /// Null while no streaming client is attached, which happens between a disconnect and the
        /// next connect.
        /// </summary>
        IStreaming FileStreaming
        {
            get
            {
                if(this.FileStreamingClient != null) // We might not have a client when the info loads first (shows in template when new owl started).
                {
                    return this.FileStreamingClient.Client;
                }
                return null;
            }
        }

        TitanClientAdaptor<IStreaming, INullInterface> FileStreamingClient { get; set; }

        class SaveCaptureShowState
        {
            public Boolean Success = false;
            public AutoResetEvent Wait = new AutoResetEvent(false);
        }

        /// <summary>
        /// Registered with ShowSection as the capture save handler on connect. It blocks the
        /// calling thread while the upload runs. The lock must be held because
        /// SendCurrentShowToTitanAsync checks for it. A false result covers every unsuccessful
        /// path: timeout, another client holding the last update, no project, a failed export or a
        /// logged exception.
        /// </summary>
        public Boolean SaveCaptureShow()
        {
                lock(accessLock)
                {
                    AcwTransactionToken token = Session.CreateToken("Panel Send Capture Show");
                    token.System = true;
                    var task = this.SendCurrentShowToTitanAsync(token);

                    task.Wait();
   
                    if(task.Result == false)
                    {

                    ExceptionManager.LogException(new ObvolinSaveShowException("Failed to save the Capture Show within the 2 minute time limit. It might be that the Capture show in Titan might be erroneous."), TraceEventType.Error);
                    return false;
                    }
                    return true;
                }
        }

        /// <summary>
        /// Moves the UniverseAdded subscription to the new project and calls OnProjectChanged, but
        /// only when the value actually changes. Assigning null twice raises nothing the second
        /// time.
        /// </summary>
        public CaptureProject Project
        {
            get
            {
                return this.project;
            }
            set
            {
                if (this.project != value)
                {
                    if (this.project != null)
                    {
                        this.project.UniverseAdded -= this.Project_UniverseAdded;
                    }
                    this.project = value;
                    if (this.project != null)
                    {
                        this.project.UniverseAdded += this.Project_UniverseAdded;
                    }

                    OnProjectChanged();
                }
            }
        }

        /// <summary>
        /// Raised after the lock is released, so subscribers never run while holding accessLock.
        /// </summary>
        public event EventHandler ProjectChanged;

        /// <summary>
        /// Inside the lock it updates ProjectEmpty, reapplies the render settings to the new
        /// project, and hands the project to CaptureStageObjects. The event is raised outside the
        /// lock.
        /// </summary>
        void OnProjectChanged()
        {
            lock (accessLock)
            {
                this.ProjectEmpty = (this.Project == null);
                this.RefreshSettings();
                this.CaptureStageObjects.Project = this.Project;
            }
            if (ProjectChanged != null)
                ProjectChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Applies the quality preset and then bloom, exposure adjustment and ambient lighting in
        /// one call. Automatic exposure, the three atmosphere values and diagnostics are only sent
        /// by their own change handlers. Both OnProjectChanged and AddCamera call this, so newly
        /// added views pick up the current settings.
        /// </summary>
        void RefreshSettings()
        {
            lock(accessLock)
            {
                if(this.Project != null)
                {
                    switch(this.RenderingSettings)
                    {
                        case CaptureRenderingSettingsOption.Simple: 
                            this.SetSimpleCaptureSettings();
                            break;
                        case CaptureRenderingSettingsOption.Low:
                            this.SetLowCaptureSettings();
                            break;
                        case CaptureRenderingSettingsOption.Medium:
                            this.SetMediumSCaptureSettings();
                            break;
                        case CaptureRenderingSettingsOption.High: 
                            this.SetHighCaptureSettings();
                            break;
                        default:
                            break;
                    }
                    this.Project.SetRenderingSettings(this.BloomAmount, this.ExposureAdjustment, this.AmbientLighting);
                }
            }
        }

        /// <summary>
        /// Backed by the menu property, so a status change is visible to menus as "CaptureStatus".
        /// </summary>
        public CaptureStatus CaptureStatus
        {
            get
            {
                return this.captureStatus.Value;
            }
            set
            {
                this.captureStatus.Value = value;
            }
        }
        public void ResetCaptureStatus()
        {
            this.CaptureStatus = CaptureStatus.Loaded;
        }
        /// <summary>
        /// Always ends by throwing InvalidOperationException carrying the original message. Code
        /// after a call to it does not run, so callers set Project or other state beforehand.
        /// </summary>
        public void CaptureStatusError(Exception exception)
        {
            this.CaptureStatus = CaptureStatus.CaptureError;
            ExceptionManager.LogException(exception, TraceEventType.Error);
            throw new InvalidOperationException(exception.Message); 
        }

		/// <summary>
		/// While Cameras holds the four entries from RefreshProperties, the throw is reached only
		/// for an index outside Camera1–Camera4.
		/// </summary>
		[MenuAction("GetFrameRate", null, true)]
        public int GetFrameRate(AvailableCameras cameraIndex)
        {
            lock(accessLock)
            {
                CaptureCamera camera;
                if(this.Cameras.TryGetValue(cameraIndex, out camera))
                {
                    return camera.FrameRate;
                }
                throw new InvalidOperationException("An an attempt was made to get capture views when no views were available.");
            }
        }

        public bool ProjectEmpty
        {
            get
            {
                return this.projectEmpty.Value;
            }
            set
            {
                this.projectEmpty.Value = value;
            }
        }

        public Boolean AutoUpdate
        {
            get
            {
                return this.autoUpdate.Value;
            }
            set
            {
                this.autoUpdate.Value = value;
            }
        }

        /// <summary>
        /// Only a change made by someone other than the owner, and only to true, queues a patch
        /// refresh. Turning AutoUpdate off changes nothing in the project.
        /// </summary>
        [MenuPropertyChanged("AutoUpdate")]
        void AutoUpdate_Changed(object sender, EventArgs args)
        {
            var aArgs = args as ActionParameterChangedEventArgs;
            if(aArgs != null && aArgs.Author != MenuPropertyAuthorCredentials.Owner && ((Boolean)aArgs.NewValue) == true)
            {
                this.UpdatePatchDeferred(false);
            }
        }

        public Single BloomAmount
        {
            get
            {
                return this.bloomAmount.Value;
            }
            set
            {
                this.bloomAmount.Value = value;
            }
        }

        /// <summary>
        /// The bloom, exposure and ambient handlers take the lock and skip silently when no project
        /// exists. A later project still receives these values through RefreshSettings.
        /// </summary>
        [MenuPropertyChanged("BloomAmount")]
        void BloomAmount_ValueChanged(object sender, EventArgs e)
        {
            lock(accessLock)
            {
                if(this.Project != null)
                {
                    this.Project.BloomAmount = this.BloomAmount;
                }
            }
        }

        public Boolean AutomaticExposure
        {
            get
            {
                return this.automaticExposure.Value;
            }
            set
            {
                this.automaticExposure.Value = value;
            }
        }

        /// <summary>
        /// Automatic exposure is only sent from here, so a project created afterwards keeps its own
        /// default until this value next changes.
        /// </summary>
        [MenuPropertyChanged("AutomaticExposure")]
        void AutomaticExposure_ValueChanged(object sender, EventArgs e)
        {
            lock(accessLock)
            {
                if(this.Project == null)
                {
                    return;
                }

                this.Project.AutomaticExposure = this.AutomaticExposure;
            }
        }

        public Single ExposureAdjustment
        {
            get
            {
                return this.exposureAdjustment.Value;
            }
            set
            {
                this.exposureAdjustment.Value = value;
            }
        }

        [MenuPropertyChanged("ExposureAdjustment")]
        void ExposureAdjustment_ValueChanged(object sender, EventArgs e)
        {
            lock(accessLock)
            {
                if(this.Project == null)
                {
                    return;
                }
                this.Project.ExposureAdjustment = this.ExposureAdjustment;
            }
        }

        public Single AmbientLighting
        {
            get
            {
                return this.ambientLighting.Value;
            }
            set
            {
                this.ambientLighting.Value = value;
            }
        }

        [MenuPropertyChanged("AmbientLighting")]
        void AmbientLighting_ValueChanged(object sender, EventArgs e)
        {
            lock(accessLock)
            {
                if(this.Project == null)
                {
                    return;
                }
                this.Project.AmbientLighting = this.AmbientLighting;
            }
        }

        public Single SmokeDensity
        {
            get 
            {
                return this.smokeDensity.Value; 
            }
            set
            {
                this.smokeDensity.Value = value;
            }
        }

        /// <summary>
        /// The atmosphere and diagnostics handlers check for a project before taking the lock, then
        /// assign inside it.
        /// </summary>
        [MenuPropertyChanged("Atmosphere")]
        void SmokeDensity_ValueChanged(object sender, EventArgs e)
        {
            if(this.Project == null)
            {
                return;
            }
            lock(accessLock)
            {
                this.Project.SmokeDensity = this.SmokeDensity;
            }
        }

        public Single SmokeVariation
        {
            get 
            { 
                return this.smokeVariation.Value; 
            }
            set
            {
                this.smokeVariation.Value = value;
            }
        }

        [MenuPropertyChanged("AtmosphereContrast")]
        void SmokeVariation_ValueChanged(object sender, EventArgs e)
        {
            if(this.Project == null)
            {
                return;
            }
            lock(accessLock)
            {
                this.Project.SmokeVariation = this.SmokeVariation;
            }
        }

        public Single SmokeSpeed
        {
            get 
            { 
                return this.smokeSpeed.Value; 
            }
            set
            {
                this.smokeSpeed.Value = value;
            }
        }

        [MenuPropertyChanged("AtmosphereSpeed")]
        void SmokeSpeed_ValueChanged(object sender, EventArgs e)
        {
            if(this.Project == null)
            {
                return;
            }
            lock(accessLock)
            {
                this.Project.SmokeSpeed = this.SmokeSpeed;
            }
        }

        public Boolean ShowDiagnostics
        {
            get
            {
                return this.showDiagnostics.Value;
            }
            set
            {
                this.showDiagnostics.Value = value;
            }
        }

        [MenuPropertyChanged("ShowDiagnostics")]
        void ShowDiagnostics_ValueChanged(object sender, EventArgs e)
        {
            if(this.Project == null)
            {
                return;
            }
            lock(accessLock)
            {
                this.Project.ShowDiagnostics = this.ShowDiagnostics;
            }
        }

        public CaptureRenderingSettingsOption RenderingSettings
        {
            get
            {
                return this.renderingSettings.Value;
            }
            set
            {
                this.renderingSettings.Value = value;
            }
        }

        /// <summary>
        /// Records the new value in the action's context description and applies the matching
        /// preset under a thread token from the session, when one can be created.
        /// </summary>
        [MenuPropertyChanged("CaptureRenderingSettings", "Set Capture Render Quality {0}")]
        void CaptureRenderingSettings_ValueChanged(object sender, ActionParameterChangedEventArgs e)
        {
            ActionScript.AnnotateContextDescription(e.NewValue);
            using(this.Session.TryCreateThreadToken())
            {
                switch(this.RenderingSettings)
                {
                    case CaptureRenderingSettingsOption.Simple: 
                        this.SetSimpleCaptureSettings();
                        break;
                    case CaptureRenderingSettingsOption.Low:
                        this.SetLowCaptureSettings();
                        break;
                    case CaptureRenderingSettingsOption.Medium:
                        this.SetMediumSCaptureSettings();
                        break;
                    case CaptureRenderingSettingsOption.High: 
                        this.SetHighCaptureSettings();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The four public setters differ only in which static preset they pass. Medium maps to
        /// MediumSettings and High maps to HighestSettings.
        /// </summary>
        public void SetSimpleCaptureSettings()
        {
            this.SetRenderingPerformanceSettings(CaptureRenderingSettings.SimpleSettings);
        }

        public void SetLowCaptureSettings()
        {
            this.SetRenderingPerformanceSettings(CaptureRenderingSettings.LowSettings);
        }

        public void SetMediumSCaptureSettings()
        {
            this.SetRenderingPerformanceSettings(CaptureRenderingSettings.MediumSettings);
        }

        public void SetHighCaptureSettings()
        {
            this.SetRenderingPerformanceSettings(CaptureRenderingSettings.HighestSettings);
        }

        /// <summary>
        /// Does nothing without a project. The preset is still reapplied by RefreshSettings when a
        /// project is set later.
        /// </summary>
        private void SetRenderingPerformanceSettings(CaptureRenderingSettings settings)
        {
            lock(accessLock)
            {
                if(this.Project == null)
                {
                    return;
                }
                this.Project.SetRenderingPerformanceSettings(settings);
            }
        }

        /// <summary>
        /// Only patches made by this session's own client queue a refresh. Patches from other
        /// clients are ignored here.
        /// </summary>
        void fixtures_FixturesPatched(object args, EventArgs<AcwClientId> owner)
        {
            if(this.Project == null || owner.Data != this.Session.ClientId)
            {
                return;
            }
            UpdatePatchDeferred(false);
        }

        /// <summary>
        /// Applied immediately instead of deferred. The fixture is looked up by id together with
        /// its old DMX address, so a fixture already moved or missing is left alone. The new
        /// address comes from the fixture handle, which already holds it.
        /// </summary>
        void fixtures_FixtureRepatched(object sender, FixtureRepatchedEventArgs args)
        {
            if(this.AutoUpdate == true)
            {
                lock(accessLock)
                {
                    if(this.Project != null)
                    {
                        var fixtureId = args.FixtureHandle.FixtureId;
                        var newDmxAddress = args.FixtureHandle.Info.FixtureInfo.DmxAddress;
                        CaptureFixture cf;
                        if(this.Project.TryFindFixture(new FixtureInformation(){ Id = fixtureId, DmxAddress = args.OldDmxAddress }, out cf))
                        {
                            cf.DmxAddress = newDmxAddress;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues a refresh with exchangeFixture set, so UpdatePatch compares each fixture's
        /// personality reference and recreates fixtures whose type changed.
        /// </summary>
        void fixtures_FixtureExchanged(object sender, EventArgs<IEnumerable<int>> args)
        {
            if(this.Project == null)
            {
                return;
            }
            this.UpdatePatchDeferred(true);

        }

        /// <summary>
        /// Coalesces bursts: while a run is pending, later calls return without change, so the
        /// token and exchangeFixture of the first call in each 0.2 s window are the ones used. The
        /// token is created now, at request time, not when the work runs.
        /// </summary>
        void UpdatePatchDeferred(bool exchangeFixture)
        {
            if(this.UpdatePatchTask.IsPending == false)
            {
                var token = this.Fixtures.Session.CreateScriptToken("Fixtures Patch Changed", false);
                this.UpdatePatchTask.Work = delegate
                {
                    UpdatePatch(token, exchangeFixture);
                };
                this.UpdatePatchTask.RunDefered(TimeSpan.FromSeconds(0.2));
            }
        }

        /// <summary>
        /// Runs on the controller's invoke queue. When the status is not Loaded the delegate
        /// returns from inside the lock, so notifyOpened is not called in that case. When opening
        /// fails, OpenVisualiser logs the error and notifyOpened is still called.
        /// </summary>
        public void BeginOpenVisualiser(WaitCallback notifyOpened)
        {
            this.BeginInvoke(new VoidHandler(
                delegate()
                {
                    lock(accessLock)
                    {
                        if(this.CaptureStatus != CaptureStatus.Loaded)
                        {
                            return;
                        }
                        var token = this.Fixtures.Session.CreateScriptToken("Open Visualiser", false);
                        token.System = true;
                        this.OpenVisualiser(token);
                    }
                    if(notifyOpened != null)
                    {
                        notifyOpened(null);
                    }
                }));
        }

        /// <summary>
        /// Starts the library, drops any old project and tries to load the show stored on the
        /// server. With no stored show, it rebuilds from stored physical info items if there are
        /// any, and otherwise from a fresh stage and the current patch. With a stored show, it
        /// prunes objects whose source has gone. It then subscribes universes and starts live DMX.
        /// </summary>
        void OpenVisualiser(AcwTransactionToken token)
        {
            try
            {
                this.OpeningVisualiser = true;
                this.InitialiseLibrary();
                this.DisposeProject();
                this.RequestAndLoadCaptureShow(token);
                if(this.Project == null)
                {
                    var stageObjectsItems = this.CaptureStageObjects.GetAllInfoItems();
                    if(stageObjectsItems.Count > 0)
                    {
                        // True only when no stored item is a box, and it is passed as createStage.
                        // For example, three stored fixtures and no box create a project with a
                        // stage, while one stored box creates a project without one.
                        var allItemBoxes = stageObjectsItems.Any(item => item.Info is PhysicalBoxInformation) == false;
                        this.CreateProject(token, allItemBoxes);
                        var fixtureStructureChanged = false;
                        var boxStructureChanged = false;
                        foreach(var item in stageObjectsItems)
                        {
                            var info = item.Info;
                            if(info == null)
                            {
                                continue;
                            }
                            switch(info.TypeId)
                            {
                                case "PhysicalFixture":
                                    if(AutoUpdate)
                                    {
                                        this.CreateFixtureFromTitan(item, info as PhysicalFixtureInformation);
                                        fixtureStructureChanged = true;
                                    }
                                    break;

                                case "PhysicalBox":
                                    this.CreateBoxFromTitan(item, info as PhysicalBoxInformation);
                                    boxStructureChanged = true;
                                    break;
                            }
                        }

                        // Adds any patched fixtures that had no stored physical info, since the
                        // loop above only recreates fixtures that did.
                        this.UpdatePatch(token, false);
                        if(fixtureStructureChanged )
                            LiveDmx.RefreshDmx();

                        //Just one raise for both fixtures and boxes
                        if(fixtureStructureChanged || boxStructureChanged)
                            Project.RaiseStageObjectsUpdated();
                    }
                    else // couldn't find any capture information from titan, could be titan running for the first time, or something has gone very wrong
                    {
                        // No stored show and no stored items: a new project with a stage is filled
                        // from the current patch, and its stage objects are written back as
                        // physical info.
                        this.CreateProject(token, true);
                        this.UpdatePatch(token, false);
                        this.UpdateStageObjects(token);
                    }
                }
                else
                {
                    SyncProjectStageObjectsWithTitan();
                }
                SynchroniseUniverses();
                this.LiveDmx.Start();
            }
            catch(Exception ex)
            {
                // Catches the FileNotFoundException from InitialiseLibrary and the
                // InvalidOperationException from CaptureStatusError alike, logging them as
                // warnings. LiveDmx.Start is skipped in that case.
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
            finally
            {
                this.OpeningVisualiser = false;
            }
        }

        /// <summary>
        /// Recreates one fixture from its stored physical info. It returns without creating
        /// anything when the linked fixture handle or its state info is missing, when there is no
        /// mode info, when the mode's AtlaBase is null or its ModeId is empty, or when
        /// CaptureFixture.Create returns null. The stored info is linked to the fixture, with a
        /// change subscription, only if the fixture had none.
        /// </summary>
        public void CreateFixtureFromTitan( PhysicalInformationStateInfo physicalStateInfo, PhysicalFixtureInformation physicalInfo )
        {
            var fixtureHandle = this.Fixtures.GetFixtureHandle( physicalInfo.LinkedTitanId );
            var fixtureStateInfo = fixtureHandle != null ? fixtureHandle.Info : null;
            if( fixtureStateInfo != null )
            {
                var fixtureInfo = fixtureStateInfo.FixtureInfo;
                var fixtureId = fixtureInfo.Id;
                var fixtureModelModeInfo = fixtureStateInfo.FixtureModelModeInfo;
                if( fixtureModelModeInfo != null )
                {
                    var modelModeInfo = fixtureModelModeInfo.Info;
                    if( modelModeInfo.AtlaBase != null && modelModeInfo.AtlaBase.ModeId != Guid.Empty )
                    {
                        var captureFixture = CaptureFixture.Create( this.Project, fixtureId, modelModeInfo );
                        if( captureFixture == null )
                        {
                            return;
                        }
                        captureFixture.Mode = modelModeInfo.AtlaBase.ModeId;
                        captureFixture.DmxAddress = fixtureInfo.DmxAddress;
                        captureFixture.Selected = this.Selection.GetSelectedFixtureIds().Contains( fixtureId );
                        captureFixture.TransferPropertySettings( physicalInfo );
                        captureFixture.Info = physicalInfo;
                        captureFixture.SetValuesInCapture();
                        captureFixture.RaiseMoveInCapture();
                        this.CheckContextSelectedFixture( fixtureId );

                        if( fixtureStateInfo.PhysicalInfo == null )
                        {
                            fixtureStateInfo.PhysicalInfo = physicalStateInfo;
                            fixtureStateInfo.PhysicalInfoChanged += this.PhysicalInfo_Changed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a deferred patch refresh, which runs about 0.2 s later, and then prunes the
        /// loaded project. A fixture is removed when its TitanFixtureId is 0 or no longer resolves
        /// to a handle, unless AutoUpdate is off. A box is removed when CaptureStageObjects has no
        /// physical info for its id. Errors are logged as warnings.
        /// </summary>
        void SyncProjectStageObjectsWithTitan()
        {
            try
            {
                this.UpdatePatchDeferred( true ); //Update Fixtures
                if(this.Project != null)
                {
                    var stageObjects = Project.GetStageObjects(true);
                    if(stageObjects.Any() == true)
                    {
                        var structureChangedFixtures = false;
                        var structureChangedBoxes = false;
                        foreach(var so in stageObjects)
                        {
        					switch(so.TypeId)
        					{
        						case "PhysicalFixture":
        							if(AutoUpdate == false)
        							{
        								continue; // Just go to next physicalFixtureInfo. Nothing more for this fixture
        							}
        
        							var cf = so as CaptureFixture;
        							if ( cf.TitanFixtureId != 0 && this.Fixtures.GetFixtureHandle(cf.TitanFixtureId) != null)
        							{
        								continue; // Just go to next physicalFixtureInfo. Nothing more for this fixture
        							}
        							//The Delete code here is for when syncing fixtures in the Visualiser with Titan.
        							//i.e., When a fixture is deleted in the Visualiser, the FixtureController's AreaPreparedFixturesRemoved method is not called.
        							//Which means CaptureFixture.Selected will never be set to false.
        							//So, this "Delete" raises "FixtureEditsCompleted" handler, which is listened to by "Handle Controller".
        							//Which initiates the dmxAddressTranslation, and deselection of the fixture.
        							this.Project.DeleteStageObject(so.Info.Id, false); //Delete the fixture in the Visualiser project
        							structureChangedFixtures = true;
        							break;
        
        						case "PhysicalBox":
        							if(CaptureStageObjects.GetPhysicalInfo(((CaptureBox)so).Id) == null)
        							{
        								this.Project.DeleteStageObject(so.Info.Id, false); //Delete the box in the Visualiser project
        								structureChangedBoxes = true;
        							}
        							break;
        					}
                        }

                        // Live DMX is refreshed only when fixtures were removed. A single
                        // stage-objects update is raised for fixture and box changes together.
                        if(structureChangedFixtures)
                            LiveDmx.RefreshDmx(); //Is a bit heavyweight. But maintaining another universe list might be worse

                        if(structureChangedFixtures || structureChangedBoxes)
                            Project.RaiseStageObjectsUpdated();
                    }
                }
            }
            catch(Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Fires the physical-info update event only when the fixture is the selection's context
        /// fixture, so menus showing it can refresh.
        /// </summary>
        void CheckContextSelectedFixture( int fixtureId )
        {
            if( Selection.ContextFixtureId == fixtureId )
            {
                Provider.BeginFireEvent( "Visualiser.Capture.ContextFixture.PhysicalInfoUpdated" );
            }
        }


        /// <summary>
        /// Adds a box to the project only when CaptureStageObjects holds a box handle for the
        /// stored physical id.
        /// </summary>
        public void CreateBoxFromTitan(PhysicalInformationStateInfo physicalStateInfo, PhysicalBoxInformation boxInfo)
        {
            var boxHandle = this.CaptureStageObjects.GetHandle(physicalStateInfo.PhysicalId, "PhysicalBox") as CaptureBoxObjectHandle;
            if(boxHandle != null)
            {
                var captureBox = CaptureBox.Create(this.Project, boxInfo);
                captureBox.Info = boxInfo;          
                var boxStateInfo = boxHandle.Info;
            }
        }

        /// <summary>
        /// Runs once until libraryInitialised is cleared. The error handler is attached and the
        /// domain started before the library file is checked. When the file is missing, the status
        /// becomes LibraryError and FileNotFoundException is thrown with libraryInitialised still
        /// false.
        /// </summary>
        private void InitialiseLibrary()
        {
            if(libraryInitialised == true)
            {
                return;
            }
            CaptureDomain.CaptureDomainError += CaptureDomain_CaptureDomainError;
            CaptureDomain.Start();
            var path = titanEngineController.GetLocalLibraryPath(AcwLibrary.Visualiser);
            if(File.Exists(path) == false)
            {
                this.CaptureStatus = CaptureStatus.LibraryError;
                throw new FileNotFoundException("Unable to Find the Capture Library, please install it.");
            }
            CaptureDomain.InitialiseLibrary(path);
            libraryInitialised = true;
        }

        /// <summary>
        /// Detaches the handler before stopping so that shutdown errors are not handled, then
        /// reattaches and starts again. The status is reset to Loaded and libraryInitialised
        /// cleared so that InitialiseLibrary really reloads the library.
        /// </summary>
        private void RestartCaptureDomain()
        {
            CaptureDomain.CaptureDomainError -= CaptureDomain_CaptureDomainError;
            CaptureDomain.Stop();
            CaptureDomain.CaptureDomainError += CaptureDomain_CaptureDomainError;
            CaptureDomain.Start();
            this.ResetCaptureStatus();
            libraryInitialised = false;
            this.InitialiseLibrary();
        }

        /// <summary>
        /// Returns the queued work's completion signal so callers can wait for the close, including
        /// the blocking show upload in EndVisualiser.
        /// </summary>
        public ManualResetEvent BeginCloseVisualiser(WaitCallback notifyClosed)
        {
            return this.BeginInvoke(new VoidHandler(
                delegate()
                {
                    lock(accessLock)
                    {
                        EndVisualiser(true);
                    }
                    if( notifyClosed != null)
                    {
                        notifyClosed(null);
                    }
                })).CompleteSignal;
        }

        /// <summary>
        /// Flushes queued packets before stopping LiveDmx, under the lock, and logs any failure as
        /// a warning instead of throwing.
        /// </summary>
        void StopDMXLive()
        {
            try
            {
                lock( accessLock )
                {
                    this.liveDMXQueue.Flush( 1000 );
                    this.LiveDmx.Stop( );
                }
            }
            catch( Exception e )
            {
                ExceptionManager.LogException( e, TraceEventType.Warning );
            }
        }

        /// <summary>
        /// Moves the DmxReceived subscription between instances. Dispose sets it to null.
        /// </summary>
        internal LiveDmx LiveDmx
        {
            get
            {
                return this.liveDmx;
            }
            set
            {
                if(this.liveDmx != value)
                {
                    if(this.liveDmx != null)
                    {
                        this.liveDmx.DmxReceived -= this.liveDmx_DmxRecieved;
                    }
                    this.liveDmx = value;
                    if(this.liveDmx != null)
                    {
                        this.liveDmx.DmxReceived += this.liveDmx_DmxRecieved;
                    }
                }
            }
        }

        private void liveDMXQueue_UnhandledException( object sender, UnhandledExceptionEventArgs e )
        {
            ExceptionManager.LogException( (Exception)e.ExceptionObject, TraceEventType.Error );
        }

        /// <summary>
        /// Only packets whose sACN priority equals the programmer's visualiser stream are queued.
        /// The universe number is the queue key, so work is tracked per universe.
        /// </summary>
        private void liveDmx_DmxRecieved( object sender, NewPacketEventArgs<StreamingAcnDmxPacket> e )
        {
            if( e.Packet.Framing.Priority == ( Int32 )this.Programmer.VisualiserStream )
            {
                this.liveDMXQueue.UniqueInvoke( ( int )e.Packet.Framing.Universe, this.SendDmxToCaptureDelegate, e.Packet );
            }
        }

        /// <summary>
        /// Rechecks the stream and the status at send time, because either may change between
        /// queuing and running. Packets are dropped without a project or when the status is not
        /// Loaded.
        /// </summary>
        void SendDmxToCapture(StreamingAcnDmxPacket packet)
        {
            var priority = (AcwOutputStream)packet.Framing.Priority;
            lock(accessLock)
            {
                if(this.Project != null)
                {
                    if(priority == this.Programmer.VisualiserStream && this.CaptureStatus == CaptureStatus.Loaded)
                    {
                        this.Project.SendDmx(packet.Framing.Universe, packet.Dmx.Data);
                    }
                }
            }
        }

        /// <summary>
        /// Points LiveDmx at exactly the project's universes, or at none when there is no project.
        /// New universes added later arrive through Project_UniverseAdded.
        /// </summary>
        void SynchroniseUniverses()
        {
            lock(accessLock)
            {
                if(this.Project != null)
                {
                    this.LiveDmx.SetUniverses(this.Project.GetUniverses());
                }
                else
                {
                    this.LiveDmx.ClearUniverses();
                }
            }
        }

        void Project_UniverseAdded(object sender, Int32 universe)
        {
            this.LiveDmx.AddUniverse(universe);
        }

        /// <summary>
        /// Returns a zero handle wrapped around a new object when the library or project is not
        /// ready, and the caller sees IntPtr.Zero. If the new view's handle is zero,
        /// CaptureStatusError throws and the return is not reached. Otherwise a stored camera
        /// position is pushed to the renderer.
        /// </summary>
        public HandleRef HostVisualiser(AvailableCameras hostIndex, IntPtr hostWindowHandle)
        {
            lock(accessLock)
            {
                if(this.libraryInitialised == false || this.Project == null)
                {
                    return new HandleRef(new Object(), IntPtr.Zero);
                }

                CaptureCamera view = this.AddCamera(hostIndex, hostWindowHandle);

                HandleRef windowHandle = view.WindowHandle;
                if(HandleRef.ToIntPtr(windowHandle) == IntPtr.Zero)
                {
                    this.CaptureStatusError(new Exception("Error in Capture Component."));
                }
                else
                {
                    if(view.Position != null)
                    {
                        view.UpdatePositionInCapture();
                    }
                }
                return windowHandle;
            }
        }

        /// <summary>
        /// Stops live DMX first. In the error state it also stops the domain and disposes the
        /// project, which then triggers the early return. Otherwise it optionally uploads the show
        /// while the caller holds accessLock, disposes the project, cleans up the library and stops
        /// the domain.
        /// </summary>
        void EndVisualiser(Boolean sendShow)
        {
            this.StopDMXLive();
            if(this.CaptureStatus == CaptureStatus.CaptureError)
            {
                CaptureDomain.CaptureDomainError -= this.CaptureDomain_CaptureDomainError;
                CaptureDomain.Stop();
                DisposeProject();
            }

            if(this.Project == null)
            {
                return;
            }

            // Uploads only when asked and when the show's load state reads Loaded. The streaming
            // handler passes false here.
            if(sendShow && (LoadStates)this.Provider.GetPropertyValue("Show.LoadState") == LoadStates.Loaded)
            {
                var token = this.Session.CreateScriptToken("Save Capture File", false);
                token.System = true;
                this.SendCurrentShowToTitanAsync(token).Wait();
            }

            this.DisposeProject();
            if(libraryInitialised == true)
            {
                CaptureDomain.LibraryCleanup();
                libraryInitialised = false;
            }
            CaptureDomain.CaptureDomainError -= this.CaptureDomain_CaptureDomainError;
            CaptureDomain.Stop();
        }

        /// <summary>
        /// Reconciles the project with the current patch. Each main fixture that has a valid mode
        /// is found in the project or created, given its address, mode and selection, and linked to
        /// stored physical info; new fixtures without stored info are placed at their handle
        /// location and stored first. Failures for one fixture are caught so the loop continues.
        /// Live DMX is refreshed only when fixtures were added or recreated.
        /// </summary>
        void UpdatePatch(AcwTransactionToken token, bool exchangeFixture)
        {
            lock(accessLock)
            {
                if(this.Project == null)
                {
                    return;
                }

                if(this.AutoUpdate == false)
                {
                    return;
                }

                // Taking one snapshot of the selection avoids querying the editor for each
                // fixture.
                var selectedFixtures = new Set<Int32>(this.Selection.GetSelectedFixtureIds());

                var structureChanged = false;

                // Copies the handles into a list first, so the loop works on a fixed list.
                var fixtureHandles = new List<FixtureHandle>(this.Fixtures.GetAllFixtureHandles(false));
                foreach(var fixtureHandle in fixtureHandles)
                {
                    try
                    {
                        var stateInfo = fixtureHandle.Info;
                        if(stateInfo != null)
                        {
                            var titanFixtureInfo = stateInfo.FixtureInfo; //titanFixtureInfo.DmxAddress contains the "newest" DMxAddress.
                            var titanFixtureId = titanFixtureInfo.Id;

                            // A SuperId of 0 or −2 counts as a main fixture. Any other value is
                            // skipped here.
                            Boolean mainFixture = titanFixtureInfo.SuperId == 0 || titanFixtureInfo.SuperId == -2;
                            if(mainFixture == false) //Leave this handling to fixtureHandle.FixtureTypeRepatched
                            {
                                continue;
                            }

                            var captureFixtureModeInfo = stateInfo.FixtureModelModeInfo;
                            if(captureFixtureModeInfo != null)
                            {
                                var titanAcwFixtureModeInfo = captureFixtureModeInfo.Info;
                                if(titanAcwFixtureModeInfo.AtlaBase != null && titanAcwFixtureModeInfo.AtlaBase.ModeId != Guid.Empty)
                                {
                                    var capturePhysicalInfoUpdateRequired = false;

                                    CaptureFixture captureFixture = null;
                                    // Looks up by the fixture information, id and DMX address. A
                                    // hit gets only its address updated, so existing fixtures keep
                                    // their current mode unless an exchange pass follows.
                                    if(this.Project.TryFindFixture(titanFixtureInfo, out captureFixture) == false)//lookup by id v. dmx addr
                                    {
                                        captureFixture = CaptureFixture.Create(this.Project, titanFixtureId, titanAcwFixtureModeInfo);

                                        if(captureFixture == null)
                                        {
                                            continue;
                                        }

                                        //The mode might not get updated on creation because the capture fixture already exists, and has been updated with the new dmxAddres etc.
                                        //Should still set the mode anyway for an unpatched fixture. 

                                        captureFixture.Mode = titanAcwFixtureModeInfo.AtlaBase.ModeId;
                                        captureFixture.DmxAddress = titanFixtureInfo.DmxAddress;
                                        captureFixture.Selected = selectedFixtures.Contains(titanFixtureId);
                                        capturePhysicalInfoUpdateRequired = true;
                                        structureChanged = true;
                                    }
                                    else
                                    {
                                        captureFixture.DmxAddress = titanFixtureInfo.DmxAddress; //Updates Venue
                                    }

                                    // On an exchange pass, a fixture whose personality reference
                                    // no longer matches the mode's type id is deleted and
                                    // recreated. Every matched fixture then has its mode and
                                    // address reassigned.
                                    if(captureFixture.TitanFixtureId == titanFixtureId && exchangeFixture == true)
                                    {
                                        if(captureFixture.PersonalityReference != titanAcwFixtureModeInfo.AtlaBase.TypeId)
                                        {
                                            this.Project.DeleteFixture(titanFixtureId);
                                            captureFixture = CaptureFixture.Create(this.Project, titanFixtureId, titanAcwFixtureModeInfo);
                                            capturePhysicalInfoUpdateRequired = true;
                                            structureChanged = true;
                                        }

                                        captureFixture.Mode = titanAcwFixtureModeInfo.AtlaBase.ModeId;
                                        captureFixture.DmxAddress = titanFixtureInfo.DmxAddress;
                                    }

                                    // Only new or recreated fixtures are linked to physical info.
                                    // Stored info is reused when CaptureStageObjects has it;
                                    // otherwise the fixture is positioned from its handle and
                                    // stored, which returns the physical id used to fetch the info
                                    // back.
                                    if(capturePhysicalInfoUpdateRequired == true)
                                    {
                                        PhysicalInformationStateInfo physicalStateInfo;
                                        if(this.CaptureStageObjects.TryGetFixturePhysicalInfo(titanFixtureId, out physicalStateInfo) == false)
                                        {
                                            captureFixture.SetPositionByHandleLocation(fixtureHandle);
                                            this.CaptureStageObjects.StorePhysicalFixtureInfo(token, titanFixtureId, captureFixture); // This stores to Titan, meaning the physicalId gets populated and returned
                                            stateInfo.PhysicalInfo = this.CaptureStageObjects.GetPhysicalInfo(captureFixture.Info.Id);
                                        }
                                        else
                                        {
                                            stateInfo.PhysicalInfo = physicalStateInfo;
                                        }
                                        captureFixture.Info = (stateInfo.PhysicalInfo.Info as PhysicalFixtureInformation);
                                        stateInfo.PhysicalInfoChanged += this.PhysicalInfo_Changed;
                                    }
                                    captureFixture.Selected = selectedFixtures.Contains(titanFixtureId);
                                    captureFixture.SetFixtureCharacteristics(stateInfo.FixtureModelModeInfo.Info);
                                    captureFixture.RaiseMoveInCapture();
                                    this.CheckContextSelectedFixture(titanFixtureId);
                                }
                            }
                        }
                    }
                    catch(CaptureComponentException e)
                    {
                        // log the first occurrence of each error type
                        var key = new Tuple<Guid, CCResult>(e.AtlaBaseTypeId, e.ErrorCode);
                        // Only errors carrying a type id are logged, once per (type id, code).
                        // Errors with an empty type id are swallowed here, and the loop moves on
                        // to the next fixture.
                        if (e.AtlaBaseTypeId != Guid.Empty && loggedErrorTypeIds.Contains(key) == false)
                        {
                            ExceptionManager.LogException(e, TraceEventType.Warning);
                            loggedErrorTypeIds.Add(key);
                        }
                    }
                }

                if(structureChanged)
                {
                    LiveDmx.RefreshDmx();
                    this.Project.RaiseStageObjectsUpdated();
                }
            }
        }

        /// <summary>
        /// Finds the stage object by physical id. For fixtures it refreshes the selection flag,
        /// replaces the info, then moves the fixture and pushes values to the renderer, and
        /// notifies menus when it is the context fixture. Non-fixture objects are left unchanged.
        /// </summary>
        void PhysicalInfo_Changed(object sender, EventArgs e)
        {
            var stateInfo = sender as PhysicalInformationStateInfo;
            if(stateInfo != null && this.Project != null)
            {
                CaptureStageObject captureStageObject;
                if(this.Project.TryFindStageObject(stateInfo.PhysicalId, out captureStageObject))
                {
                    if(captureStageObject != null)
                    {
                        var captureFixture = captureStageObject as CaptureFixture;
                        if(captureFixture != null)
                        {
                            //Update fixture selection as we are resuing Capture Fixture objects
                            captureFixture.Selected = this.Selection.GetSelectedFixtureIds().Contains(captureFixture.TitanFixtureId);

                            captureFixture.Info = ( stateInfo.Info as PhysicalFixtureInformation );

                            captureFixture.RaiseMoveInCapture();
                            captureFixture.SetValuesInCapture();
                            this.CheckContextSelectedFixture(captureFixture.TitanFixtureId);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Creates a box named "Box", stores its physical properties through CaptureStageObjects,
		/// and raises one stage-objects update. Nothing happens without a project.
		/// </summary>
		[MenuAction("AddBoxToCapture", "Add Capture Box")]
        public void AddBoxToCapture()
        {
            lock(accessLock)
            {
                if(this.Project != null)
                {
                    var captureBox = CaptureBox.Create(this.Project, "Box");

                    AcwTransactionToken token = Fixtures.Session.CreateToken(null);
                    this.CaptureStageObjects.StoreOrUpdatePhysicalPropertiesInTitan(token, captureBox);
                    this.Project.RaiseStageObjectsUpdated();
                }
            }
        }

		/// <summary>
		/// Only boxes are deleted. Ids of fixtures in the list are ignored. Each box is removed
		/// from the project first, and its stored physical info is deleted afterwards.
		/// </summary>
		[MenuAction("DeleteStageObjects", "Delete Capture Object")]
        public void DeleteStageObjects(List<Int32> stageObjectsIds)
        {
            lock(accessLock)
            {
                if(this.Project != null)
                {
                    AcwTransactionToken token = this.Session.CreateScriptToken(null, false);
                    var captureStageObjects = this.Project.GetStageObjects(false);
                    foreach(var stageObject in captureStageObjects)
                    {
                        var stageObjectId = stageObject.Info.Id;
        
                        if(stageObjectsIds.Contains(stageObjectId) && stageObject is CaptureBox) //Id can only be used on capture boxes
                        {
                            this.Project.DeleteStageObject(stageObjectId, false); //CCProject.Cleanup hangs, if the handles are disposed. This expects a fixture handle (CaptureUnits) not capture boxes. So false.
                            this.CaptureStageObjects.DeleteInformation(token, stageObjectId);
                        }
                    }
                }
            }
        }
        
		/// <summary>
		/// Every stage object, fixtures included, is selected exactly when its id is in the list,
		/// so an empty list deselects everything.
		/// </summary>
		[MenuAction("SelectStageObjects", null)]
        public void SelectStageObjects(List<Int32> stageObjectsIds)
        {
            lock(accessLock)
            {
                if(this.Project != null)
                {
                    var captureStageObjects = this.Project.GetStageObjects(false);
                    foreach(var stageObject in captureStageObjects)
                    {
                        var stageObjectId = stageObject.Info.Id;
                        stageObject.Selected = stageObjectsIds.Contains(stageObjectId);
                    }
                }
            }
        }

		/// <summary>
		/// Builds one update entry for each key in properties that the stage object's Info has,
		/// skipping unknown keys. With an unknown stageId the list stays empty but is still sent
		/// with a Start edit token.
		/// </summary>
		[MenuAction("SetStageObjectProperties", "Set Capture Object Properties")]
        public void SetStageObjectProperties(Int32 stageId, IEnumerable<KeyValuePair<String, Object>> properties)
        {
            var stageName = String.Empty;
            var propertyValues = new List<UpdateStoreInfoProperty>();
            CaptureStageObject captureStageObject; 
            if(this.Project.TryFindStageObject(stageId, out captureStageObject))
            {
                foreach(var propertyValue in properties)
                {
                    ActionParameter property;
                    captureStageObject.Info.TryGetProperty(propertyValue.Key, out property);
                    if(property != null)
                    {
                        propertyValues.Add(new UpdateStoreInfoProperty(captureStageObject.Info.Id, propertyValue.Key, property.Value));
                    }
                }
            }

            var transactionToken = this.Session.CreatePropertyEditToken(AcwPropertyEditType.Start, stageName);
        
            //properties provided here are from the Titan Server (refactored to controller). This controller is the client.
            //Except, in this instance where the client has created the updates (upon selecting a light/crate on the visualiser). 
            this.CaptureStageObjects.UpdatePhysicalProperties( transactionToken, propertyValues );
        }
        
        /// <summary>
        /// Adds the view and reapplies render settings so the new view matches the others. The view
        /// is the camera object already held in Cameras, not a new one.
        /// </summary>
        CaptureCamera AddCamera(AvailableCameras cameraIndex, IntPtr hostWindowHandle)
        {
            this.Project.AddView(this.Cameras[cameraIndex], hostWindowHandle);
            RefreshSettings();
            return this.Cameras[cameraIndex];
        }

        void DeleteCamera(AvailableCameras cameraIndex)
        {
            this.Project.DeleteView(this.Cameras[cameraIndex]);
        }

		/// <summary>
		/// Seeds default positions only when none are stored or the stored value has another type:
		/// Camera1 front, Camera2 top, Camera3 left side, Camera4 right side. Existing positions
		/// are kept.
		/// </summary>
		[MenuAction("InitialiseCameraPositions", null)]
        public void InitialiseCameraPositions()
        {
            ActionParameter property;
            if(this.Provider.TryGetProperty("Windows.Visualiser.Capture.CameraPositions", out property) == false || property == null ||
                property.Value == null || (property.Value is CaptureCameraPositionsContainer) == false)
            {
                var initialPositions = new Dictionary<AvailableCameras, CaptureCameraPosition>();
                initialPositions.Add(AvailableCameras.Camera1, CaptureCameraPosition.Front);
                initialPositions.Add(AvailableCameras.Camera2, CaptureCameraPosition.Top);
                initialPositions.Add(AvailableCameras.Camera3, CaptureCameraPosition.LeftSide);
                initialPositions.Add(AvailableCameras.Camera4, CaptureCameraPosition.RightSide);

                var container = new CaptureCameraPositionsContainer();
                container.Positions = initialPositions;
                this.Provider.SetProperty("Windows.Visualiser.Capture.CameraPositions", container);
            }
        }

		/// <summary>
		/// Clears each camera's Position before assigning it, so the final assignment always goes
		/// from null to the stored position even when the same instance is already set.
		/// </summary>
		[MenuAction("UpdateCameraPositions", null)]
        public void UpdateCameraPositions()
        {
            ActionParameter property;
            if(this.Provider.TryGetProperty("Windows.Visualiser.Capture.CameraPositions", out property))
            {
                var positionsContainer = property.Value as CaptureCameraPositionsContainer;
                if(positionsContainer != null)
                {    
                    this.Cameras[AvailableCameras.Camera1].Position = null;
                    this.Cameras[AvailableCameras.Camera1].Position = positionsContainer.Positions[AvailableCameras.Camera1];

                    this.Cameras[AvailableCameras.Camera2].Position = null;
                    this.Cameras[AvailableCameras.Camera2].Position = positionsContainer.Positions[AvailableCameras.Camera2];

                    this.Cameras[AvailableCameras.Camera3].Position = null;
                    this.Cameras[AvailableCameras.Camera3].Position = positionsContainer.Positions[AvailableCameras.Camera3];

                    this.Cameras[AvailableCameras.Camera4].Position = null;
                    this.Cameras[AvailableCameras.Camera4].Position = positionsContainer.Positions[AvailableCameras.Camera4];
                }
            }
        }

		/// <summary>
		/// The camera-editing actions ignore input while the visualiser is opening or when no
		/// container is given, and act only when the selected camera has a position.
		/// </summary>
		[MenuAction("UpdatePosition", null)]
        public void UpdatePosition(CaptureCameraPositionsContainer postionsContainer, AvailableCameras selectedCamera, CaptureCameraPosition sourcePosition)
        {
            if(this.OpeningVisualiser == true || postionsContainer == null)
            {
                return;
            }
            var position = postionsContainer.Positions[selectedCamera];
            if(position != null)
            {
                position.UpdatePosition(sourcePosition);
            }
        }

		[MenuAction("DragPosition", null)]
        public void DragPosition(CaptureCameraPositionsContainer postionsContainer, AvailableCameras selectedCamera, double dx, double dy, double dz)
        {
            if(this.OpeningVisualiser == true || postionsContainer == null)
            {
                return;
            }
            var position = postionsContainer.Positions[selectedCamera];
            if(position != null)
            {
                position.DragPosition(dx, dy, dz);
            }
        }

		/// <summary>
		/// Orbit mode is set on the camera before the drag is applied, so the angle change is
		/// interpreted in the new mode.
		/// </summary>
		[MenuAction("DragAngle", null)]
        public void DragAngle(CaptureCameraPositionsContainer postionsContainer, AvailableCameras selectedCamera, bool orbitMode, double dx, double dy)
        {
            if(this.OpeningVisualiser == true || postionsContainer == null)
            {
                return;
            }
            var position = postionsContainer.Positions[selectedCamera];
            if(position != null)
            {
                CaptureCamera camera;
                if(this.Cameras.TryGetValue(selectedCamera, out camera) == true)
                {
                    camera.OrbitCamera = orbitMode;
                }

                position.DragAngle(dx, dy);
            }
        }

		/// <summary>
		/// Wheels map to X, Y and zoom. The property shown as being edited is X only when the menu
		/// item id is "propertyX", and Y for any other id.
		/// </summary>
		[MenuAction("ChangePosition", null)]
        public void ChangePosition(CaptureCameraPositionsContainer postionsContainer, AvailableCameras selectedCamera, Int32 numberOfWheels, Boolean wideView, String selectedMenuItemId)
        {
            if(this.OpeningVisualiser == true || postionsContainer == null)
            {
                return;
            }
            var position = postionsContainer.Positions[selectedCamera];
            if(position != null)
            {
                this.RaiseChangePropertiesEvent(numberOfWheels, wideView, position.PositionXProperty, position.PositionYProperty, position.ZoomProperty, selectedMenuItemId == "propertyX" ? position.PositionXProperty : position.PositionYProperty, CameraActions.Position);
            }
        }

		/// <summary>
		/// Wheels map to the three orientation axes, and the action reported is Orbit or
		/// Orientation depending on orbitMode.
		/// </summary>
		[MenuAction("ChangeAngle", null)]
        public void ChangeAngle(CaptureCameraPositionsContainer postionsContainer, AvailableCameras selectedCamera, Boolean orbitMode, Int32 numberOfWheels, Boolean wideView)
        {
            if(this.OpeningVisualiser == true || postionsContainer == null)
            {
                return;
            }
            var position = postionsContainer.Positions[selectedCamera];
            if(position != null)
            {
                CaptureCamera camera;
                if(this.Cameras.TryGetValue(selectedCamera, out camera) == true)
                {
                    camera.OrbitCamera = orbitMode;
                }
                this.RaiseChangePropertiesEvent(numberOfWheels, wideView, position.OrientationXProperty, position.OrientationYProperty, position.OrientationZProperty, position.OrientationXProperty, orbitMode == true ? CameraActions.Orbit : CameraActions.Orientation);
            }
        }

        /// <summary>
        /// Builds a wheel map holding up to three properties (fewer when numberOfWheels is lower)
        /// and fires the camera-property event with two wheel callbacks. The callbacks close over
        /// the map, so they keep addressing these properties for as long as the receiver holds
        /// them.
        /// </summary>
        void RaiseChangePropertiesEvent(Int32 numberOfWheels, Boolean wideView, 
            MenuProperty xProperty, MenuProperty yProperty, MenuProperty zProperty, MenuProperty edittingProperty, CameraActions cameraAction)
        {
            var wheelValues = new Dictionary<int,MenuProperty>(3);
            if(numberOfWheels >= 1)
            {
                wheelValues.Add(0, xProperty);
            }
            if(numberOfWheels >= 2)
            {
                wheelValues.Add(1, yProperty);
            }
            if(numberOfWheels >= 3)
            {
                wheelValues.Add(2, zProperty);
            }
            var offsetProperty = new WheelViewParameters(numberOfWheels, String.Empty, String.Empty, wideView, wheelValues);
            this.Provider.FireEvent(  "SelectedCamera.ChangeProperties", 
                new ActionParameter( "WheelChangedAction", new Action<Double, Int32, Boolean, Double>(
				    delegate( Double delta, Int32 index, Boolean shiftEnabled, Double timeDelta )
				    {
				    	// Wheels beyond the mapped count are ignored. A shifted turn is left to
				    	// the step action, so each turn is handled by exactly one of the two
				    	// callbacks.
				    	if( index < wheelValues.Count )
                        {
                            if( shiftEnabled == true )
                            {
                                return;
                            }

                            // The cast assumes the mapped properties are double-valued, as the
                            // camera position and orientation properties passed in here are.
                            var p = (MenuProperty<Double>)wheelValues[index];

                            if( p != null )
                            {
                                var type = p.GetValueType();

                                // Scales a wheel delta into a relative change. For example, a
                                // delta of 0.25 × 540 = 135 is converted to the property's value
                                // type and applied as a PropertyDelta.
                                const Double range = 720d * 0.75d;

                                var value = new PropertyDelta( Convert.ChangeType( delta * range , type ) );
                                p.SetValue( value, MenuPropertyAuthorCredentials.Empty, false );
                            }
                        }
                    }
                    ) ),
                new ActionParameter( "WheelStepAction", new Action<Double, Int32, Boolean, Double>(
				    delegate( Double delta, Int32 index, Boolean shiftEnabled, Double timeDelta )
				    {
				    	if( index < wheelValues.Count )
                        {
                            if( shiftEnabled == false )
                            {
                                return;
                            }

                            var p = (MenuProperty<Double>)wheelValues[index];

                            if( p != null )
                            {
                                // Steps ignore the delta's size and use only its sign: +100 or
                                // −100, or +45 or −45 for degree-formatted properties. A delta of
                                // 0.01 and one of 5 both step by the same amount.
                                var deltaChange = delta > 0 ? 100 : -100;
                                if(String.IsNullOrEmpty(p.FormatString) == false && p.FormatString.Contains("°")) // bit of a hack. 
                                {
                                    deltaChange = delta > 0 ? 45 : -45;
                                }
                                p.SetValue( p.Value + deltaChange , MenuPropertyAuthorCredentials.Empty );
                            }
                        }
                    }
                    ) ),
                new ActionParameter("FinishAction", null),
                new ActionParameter("WheelParameters", offsetProperty),
                new ActionParameter("SourceXProperty", xProperty),
                new ActionParameter("SourceYProperty", yProperty),
                new ActionParameter("SourceZProperty", zProperty),
                new ActionParameter("EdittingProperty", edittingProperty),
                new ActionParameter("CameraAction", cameraAction)
                );
        }

        /// <summary>
        /// Names this controller's node in the show XML.
        /// </summary>
        public override String XmlNodeName { get { return "captureVisualiser"; } }

        /// <summary>
        /// The caller must already hold accessLock; this is checked on the calling thread, while
        /// the export and upload run on a pool thread. Upload is skipped when another client made
        /// the last stage update. The project is exported to a temp file, streamed to the server
        /// and deleted in all cases. The result is true only when the upload finishes within
        /// ShowSection.SendShowToTitanTimeout.
        /// </summary>
        Task<bool> SendCurrentShowToTitanAsync(AcwTransactionToken token)
        {
            if(Monitor.IsEntered(accessLock) == false)
            {
                throw new InvalidOperationException("You must obtain the capture access lock before attempting to save the show to Titan.");
            }
			
			
            return Task.Run(()=>
            {
                try
                {
                    var lastClientUpdated = CaptureStageObjects.GetLastClientUpdated();
                    if(lastClientUpdated == this.Session.ClientId || lastClientUpdated.IsEmpty)
                    {
                        if(this.Project != null)
                        {
                            var filePath = Path.GetTempFileName();
                            try
                            {
                                Project.Export(filePath);

                                if(File.Exists(filePath))
                                {
                                    using(var filestream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                    {
                                        var request = new UploadCaptureFileRequest();
                                        request.Token = token;
                                        request.FileContents = filestream;
                                        if( Task.WaitAll( new List< Task > (){ this.FileStreaming.SendCaptureShowToSaveAsync(request) }.ToArray(), ShowSection.SendShowToTitanTimeout) == false )
                                        {
                                            return false;
                                        }

                                    }
                                    return true;
                                }
                            }
                            finally
                            {
                                File.Delete(filePath);
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    ExceptionManager.LogException(new ObvolinSaveShowException("An error occurred while saving the show.", e), TraceEventType.Warning);
                }
                return false;
            });
        }

        /// <summary>
        /// titanUpdated is assigned before the base call only to satisfy the out rule. The base
        /// Load sets the value that is returned.
        /// </summary>
        public override Boolean Load(XmlDocument doc, NewShowInformation info, out Boolean titanUpdated)
        {
            titanUpdated = false;
            return base.Load(doc, info, out titanUpdated);
        }

        /// <summary>
        /// Downloads the stored show into a temp file with a .c2p extension and loads it only when
        /// non-empty. A zero-length download leaves Project null, which makes OpenVisualiser build
        /// a new project. Only IOException is caught and logged as critical; other errors propagate
        /// to OpenVisualiser. The temp file is deleted either way.
        /// </summary>
        void RequestAndLoadCaptureShow(AcwTransactionToken token)
        {
            lock(accessLock)
            {
                var theatreFile = Path.GetTempFileName();
                theatreFile = Path.ChangeExtension(theatreFile, ".c2p");
                try
                {
                    var responseStream = FileStreaming.GetCurrentCaptureShow();
                    using(responseStream)
                    {
                        using(var fileStream = new FileStream(theatreFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write))
                        {
                            const Int32 bufferSize = 65000;
    
                            var buffer = new Byte[bufferSize];
                            // Seeded with 1 so the loop runs at least once. It ends when Read
                            // returns 0, after a final zero-length write.
                            var read = 1;
                            while(read > 0)
                            {
                                read = responseStream.Read(buffer, 0, buffer.Length);
                                fileStream.Write(buffer, 0, read);
                                fileStream.Flush();
                            }
                        }
                    }
    
                    var theatreFileInfo = new FileInfo(theatreFile);
    
                    if(theatreFileInfo.Length > 0)
                    {
                        this.LoadCaptureShow(theatreFile, token);
                    }
                }
                catch(IOException e)
                {
                    ExceptionManager.LogException(new ObvolinMenuShowReportException("Failed to Load the Capture Show.", e), TraceEventType.Critical);
                }
                finally
                {
                    if(File.Exists(theatreFile))
                    {
                        File.Delete(theatreFile);
                    }
                }
            }
        }

		/// <summary>
		/// An error or file-error status first restarts the domain, which resets the status to
		/// Loaded. Any other non-Loaded status refuses. The wipe itself is queued, and afterwards
		/// the status is set back to Loaded under the lock.
		/// </summary>
		[MenuAction("Wipe", "Wipe Capture Show")]
        public void Wipe()
        {
            lock(accessLock)
            {
                if(this.CaptureStatus == CaptureStatus.CaptureError || this.CaptureStatus == CaptureStatus.FileError)
                {
                    this.RestartCaptureDomain();
                }
                if(this.CaptureStatus != CaptureStatus.Loaded)
                {
                    return;
                }
                var token = this.Session.CreateScriptToken((String)null, false);
                token.System = true;
                BeginInvoke(new VoidHandler(
                    delegate()
                    {
                        this.WipeCaptureShow(token);
                        lock(accessLock)
                        {
                            this.CaptureStatus = CaptureStatus.Loaded;
                        }
                    }));
            }
        }

        /// <summary>
        /// Deletes all stored physical info and the server copy of the show, disposes the project
        /// and, if the domain is running, builds a fresh one with a stage from the current patch.
        /// Its stage objects are then stored back.
        /// </summary>
        void WipeCaptureShow(AcwTransactionToken token)
        {
            lock(accessLock)
            {
            	DeleteAllPhysicalInfo(token);
                FileStreaming.DeleteCaptureShow(token);

                this.DisposeProject();
                if(CaptureDomain.IsStarted)
                {
                    this.CreateProject(token, true);
                    this.UpdatePatch(token, false);
                    this.UpdateStageObjects(token);
                }
            }
        }

        /// <summary>
        /// Deletes stored physical info and also detaches it from each project fixture's state
        /// info, so CreateFixtureFromTitan and UpdateStageObjects treat those fixtures as having
        /// none.
        /// </summary>
        void DeleteAllPhysicalInfo(AcwTransactionToken token)
        {
            this.CaptureStageObjects.DeleteAllInformation(token);
            if(Project != null)
            {
                foreach(var item in this.Project.GetStageObjects(true))
                {
                    var fixture = item as CaptureFixture;
                    if(fixture != null && fixture.TitanFixtureId > 0)
                    {
                        FixtureStateInfo fixtureInfo = null;
                        if(Fixtures.TryGetFixtureInfo(fixture.TitanFixtureId, out fixtureInfo) == true)
                        {
                            fixtureInfo.PhysicalInfo = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null project handle sets Project to null and throws through CaptureStatusError, so the
        /// stage-object sync after it does not run for a failed load.
        /// </summary>
        void LoadCaptureShow(String theatreFile, AcwTransactionToken token)
        {
            lock(accessLock)
            {
                this.Project = CaptureProject.CreateFromFile(theatreFile);

                if(this.Project.CCHandle == CCProjectHandle.Null)
                {
                    this.Project = null;
                    this.CaptureStatusError(new Exception("Error loading Capture Show."));
                }

                this.UpdateStageObjects(token, true);
            }
        }

        /// <summary>
        /// Pushes each project stage object back to stored physical info. Fixtures are handled only
        /// with matchFixtures or AutoUpdate, and only when linked: existing info is updated and
        /// keeps its physical id, missing info is created and subscribed, and a fixture whose id no
        /// longer resolves is unlinked by setting its id to 0. Non-fixture objects are always
        /// stored or updated.
        /// </summary>
        void UpdateStageObjects(AcwTransactionToken token, Boolean matchFixtures = false)
        {
            lock(accessLock)
            {
                if(this.Project != null)
                {
                    var selectedFixtures = new Set<Int32>(this.Selection.GetSelectedFixtureIds());
                    var stageObjects = this.Project.GetStageObjects(true);
                    foreach(var so in stageObjects)
                    {
                        var cf = so as CaptureFixture;
                        if(cf != null)
                        {
                            if((matchFixtures == true || this.AutoUpdate == true) && cf.TitanFixtureId > 0)
                            {
                                cf.Selected = selectedFixtures.Contains(cf.TitanFixtureId);

                                FixtureStateInfo fixtureInfo = null;
                                if(Fixtures.TryGetFixtureInfo(cf.TitanFixtureId, out fixtureInfo))
                                {
                                    if(fixtureInfo.PhysicalInfo != null)
                                    {
                                        // The physical id is read before storing and written into
                                        // the fixture's Info afterwards, so the existing id is
                                        // kept on the linked info.
                                        var physicalId = fixtureInfo.PhysicalInfo.PhysicalId;
                                        this.CaptureStageObjects.StoreOrUpdatePhysicalPropertiesInTitan(token, cf);
                                        cf.Info.Id = physicalId;
                                        fixtureInfo.PhysicalInfo.Info = cf.Info;
                                    }
                                    else
                                    {
                                        fixtureInfo.PhysicalInfo = this.CaptureStageObjects.GetFixturePhysicalInfo(token, cf.TitanFixtureId, cf);
                                        fixtureInfo.PhysicalInfoChanged += this.PhysicalInfo_Changed;
                                    }
                                    cf.Info = (fixtureInfo.PhysicalInfo.Info as PhysicalFixtureInformation);
                                    cf.SetFixtureCharacteristics(fixtureInfo.FixtureModelModeInfo.Info);
                                }
                                else
                                {
                                    cf.TitanFixtureId = 0;
                                }

                                if(this.Selection.ContextFixtureId == cf.TitanFixtureId)
                                {
                                    this.Provider.BeginFireEvent("Visualiser.Capture.ContextFixture.PhysicalInfoUpdated");
                                }
                            }
                        }
                        else
                        {
                            this.CaptureStageObjects.StoreOrUpdatePhysicalPropertiesInTitan(token, so);
                        }
                    }

                    this.Project.RaiseStageObjectsUpdated();
                }
            }
        }

        /// <summary>
        /// Deletes every stage object with a non-zero id from the project, passing the disposing
        /// flag on. It is called only from DisposeProject, after a project has been checked to
        /// exist.
        /// </summary>
        void ClearStageObjects(Boolean disposing = false)
        {
            if(this.CaptureStageObjects != null)
            {
                foreach(var so in Project.GetStageObjects(false))
                {
                    var id = so.Info.Id; 
                    if(id != 0)
                    {
                        Project.DeleteStageObject(id, disposing);
                    }
                }
            }
        }

		/// <summary>
		/// When the status stays non-Loaded after any restart, ImportFinished is still fired so
		/// waiting menus can close. Otherwise the import is queued with a system token.
		/// </summary>
		[MenuAction("ImportCaptureShow", "Import Capture Show", true)]
        public void ImportCaptureShow(String theatreFile)
        {
            lock(accessLock)
            {
                if(this.CaptureStatus == CaptureStatus.CaptureError || this.CaptureStatus == CaptureStatus.FileError)
                {
                    this.RestartCaptureDomain();
                }
                if(this.CaptureStatus != CaptureStatus.Loaded)
                {
                    this.Provider.BeginFireEvent("Visualiser.Capture.ImportFinished");
                    return;
                }
                var token = this.Session.CreateScriptToken((String)null, false);
                token.System = true;
                BeginInvoke(new VoidHandler(
                    delegate()
                    {
                        this.ImportCaptureShowTask(theatreFile, token);
                    }));
            }
        }

        /// <summary>
        /// Size-checks the file, deletes the current stored show and physical info, and replaces
        /// the project with one loaded from the file. Once past the size check, the previous stored
        /// show is gone even when the load then fails. A successful load is synced, its universes
        /// subscribed, the status set to Loaded and the show uploaded while the lock is held.
        /// </summary>
        void ImportCaptureShowTask(String theatreFile, AcwTransactionToken token)
        {
            lock(accessLock)
            {
                if(!CaptureDomain.IsStarted)
                {
                    this.InitialiseLibrary();
                }
                var fi = new FileInfo(theatreFile);
                // For example, a file of 250,000,000 bytes is about 238.4 MiB, which is over 200,
                // so SizeError is set and nothing is deleted.
                if(fi.Length / 1024f / 1024f > MaxImportSizeMb)
                {
                    this.Provider.BeginFireEvent("Visualiser.Capture.ImportSizeError");
                    this.CaptureStatus = CaptureStatus.SizeError;
                    return;
                }
                DeleteAllPhysicalInfo(token);
                this.FileStreaming.DeleteCaptureShow(token);
                // The importing flag skips per-object deletion before disposal, since the stored
                // info was already wiped just above.
                this.DisposeProject(true, false);

                try
                {
                    this.Project = CaptureProject.CreateFromFile(theatreFile);
                }
                catch(CaptureComponentException e)
                {
                    // Only file type or version errors are caught. Other component exceptions pass
                    // up once the finally block has run.
                    if(e.ErrorCode == CCResult.FileTypeOrVersionError)
                    {
                        this.Project = null;
                        this.Provider.BeginFireEvent("Visualiser.Capture.ImportFileError");
                        this.CaptureStatus = CaptureStatus.FileError;
                    }
                }
                finally
                {
                    // Covers both a load that threw and one that returned a null handle. The error
                    // event and FileError status may therefore be set twice for a caught version
                    // error.
                    if(this.Project == null || this.Project.CCHandle == CCProjectHandle.Null)
                    {
                        this.Project = null;
                        this.Provider.BeginFireEvent("Visualiser.Capture.ImportFileError");
                        this.CaptureStatus = CaptureStatus.FileError;
                    }
                }



                if(this.Project == null)
                {
                    return;
                }
                this.UpdateStageObjects(token);
                this.SynchroniseUniverses();
                this.Provider.BeginFireEvent("Visualiser.Capture.ImportFinished");
                this.CaptureStatus = CaptureStatus.Loaded;
                this.SendCurrentShowToTitanAsync(token).Wait();
            }
        }

		/// <summary>
		/// Replaces each invalid file-name character in the show name with "_". On Windows, "Act 1:
		/// Intro" becomes "Act 1_ Intro". The export path is then
		/// &lt;drive&gt;/&lt;show&gt;/&lt;show&gt; [&lt;capture&gt;] with the .c2p extension.
		/// </summary>
		[MenuAction("ExportCurrentProject", "Exported the current Capture Project to a file")]
        public void ExportCurrentProject(AcwPathDeviceKey driveFilter, String showName, String captureName)
        {
            AcwTransactionToken token = this.Session.CreateScriptToken(null, false);
            showName = String.Join("_", showName.Split(Path.GetInvalidFileNameChars()));
            string exportPath = Path.ChangeExtension(Path.Combine(driveFilter.Path, showName, showName + " [" + captureName + "]"), ".c2p");
            this.ExportCurrentProjectTask(token, exportPath);
        }

        /// <summary>
        /// Refreshes the patch and stage objects first so that the file matches the console,
        /// exports to a temp file, creates the target folder if needed and overwrites any existing
        /// file. The temp file is always deleted.
        /// </summary>
        void ExportCurrentProjectTask(AcwTransactionToken token, String exportPath)
        {
            lock(accessLock)
            {
                if(this.Project != null)
                {
                    UpdatePatch(token, false);
                    UpdateStageObjects(token);

                    var filePath = Path.GetTempFileName();
                    try
                    {
                        Project.Export(filePath);

                        var dir = Path.GetDirectoryName(exportPath);
                        if(!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        File.Copy(filePath, exportPath, true);
                    }
                    finally
                    {
                        File.Delete(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the cameras, disposes any project and forces the library to be initialised
        /// again on the next open.
        /// </summary>
        public override void Reset()
        {
            lock(accessLock)
            {
                this.RefreshProperties();
                this.DisposeProject();
                libraryInitialised = false;
            }
        }

        /// <summary>
        /// The caller must have disposed the previous project, otherwise this throws. A null result
        /// from Create goes through CaptureStatusError, which throws.
        /// </summary>
        void CreateProject(AcwTransactionToken token, Boolean createStage)
        {
            lock(accessLock)
            {
                if(this.Project != null)
                {
                    throw new InvalidOperationException("YOu can not create a project without having disposed the previous one.");
                }
                this.Project = CaptureProject.Create(createStage);
                if(this.Project == null)
                {
                   this.Project = null;
                   CaptureStatusError(new Exception("Error Creating a Capture Show."));
                }
            }
        }

        private void DisposeProject()
        {
            DisposeProject(false, false);
        }

        /// <summary>
        /// Guards against re-entry on the same thread, which the re-entrant lock would not stop,
        /// while a disposal is in progress.
        /// </summary>
        Boolean projectIsDisposing = false;
        /// <summary>
        /// Clears live universes and flushes queued packets before disposing, so no DMX reaches a
        /// disposed project. Stage objects are deleted first unless importing. Dispose errors are
        /// logged, and Project is always nulled, which runs OnProjectChanged.
        /// </summary>
        private void DisposeProject(Boolean importing, Boolean disposing)
        {
            lock(accessLock)
            {
                if(projectIsDisposing == true)
                {
                    return;
                }
                try
                {
                    projectIsDisposing = true;
                    this.LiveDmx.ClearUniverses();
                    this.liveDMXQueue.Flush(1000);
                    if(this.Project != null)
                    {
                        if(importing == false)
                        {
                            this.ClearStageObjects(disposing);
                        }
                        try
                        { 
                            this.Project.Dispose();
                        }
                        catch(Exception e)
                        {
                            ExceptionManager.LogException(e, TraceEventType.Error);
                        }
                        finally
                        {
                            this.Project = null;
                        }
                    }
                }
                finally
                {
                    projectIsDisposing = false;
                }
            }
        }

        /// <summary>
        /// Exposes this controller's action provider.
        /// </summary>
        public ActionProvider GetActionProvider()
        {
            return this.Provider;
        }

        Boolean disposed = false;
        /// <summary>
        /// Runs once when disposing. It unhooks controller events, disposes the project with the
        /// disposing flag set, and drops LiveDmx. In the error state the library is not cleaned up
        /// and only the domain is stopped; otherwise the library is cleaned up if initialised
        /// before the domain stops. disposed is set and the base disposal runs even if a step
        /// throws.
        /// </summary>
        public override void Dispose(Boolean disposing)
        {
            try
            {
                if(disposing && !disposed)
                {
                 
                    Fixtures = null;
                    Selection = null;
                    Programmer = null;
                    DisposeProject(false, true);
                    LiveDmx = null;
                    if(CaptureStatus == CaptureStatus.CaptureError)
                    {
                        CaptureDomain.CaptureDomainError -= CaptureDomain_CaptureDomainError;
                        CaptureDomain.Stop();
                    }
                    else
                    {
                        if(libraryInitialised == true)
                        {
                            CaptureDomain.LibraryCleanup();
                        }
                        CaptureDomain.CaptureDomainError -= CaptureDomain_CaptureDomainError;
                        CaptureDomain.Stop();
                    }
                }
            }
            finally
            {
                disposed = true;
                base.Dispose(disposing);
            }
        }
    }
}
