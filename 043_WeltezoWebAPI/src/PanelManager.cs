using System;
using System.Threading;

using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;

using Weltezo.Console;

using Weltezo.General.ExceptionHandling;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.General.Utilities;
using System.Diagnostics;
using System.Reflection;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Console.Editor.Playbacks;

namespace Weltezo.WebAPI
{
    public partial class PanelManager : ConsolePanelManager
    {
        // The Web API services
        private WebAPIRestService webApiHttp;

        // Used to allow control over waiting for data to complete loading
        private ManualResetEvent LoadCompleteSignal;

        private InvokeQueueItem<int> connectToTitanTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="PanelManager"/> class.
        /// </summary>
        public PanelManager() : base(true)
        {
        }

        /// <summary>
        /// Starts the web API service.
        /// </summary>
        public void StartWebAPIService()
        {

            // This must run before Start, because Start registers the controllers on webApiHttp
            // and fails if it is not set.
            try
            {
                webApiHttp = new WebAPIRestService(this.MenuSystem);

                // The handler is attached before Open and is removed in Stop after Close.
                webApiHttp.ApiConnected += OnApiConnected;

                webApiHttp.Open();
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown. If construction failed, webApiHttp stays null
                // and the later Start returns false.
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

        /// <summary>
        /// The first API request queues the panel's start on the host's thread, so a service that
        /// only opened the Web API builds its controllers when a client first calls. Requests that
        /// come while it starts find the start queued and do not queue another.
        /// </summary>
        private void OnApiConnected(object sender, EventArgs e)
        {
            if (this.connectToTitanTask == null)
            {
                this.connectToTitanTask = (InvokeQueueItem<int>)this.UIThreadInvokeDelegate(new Func<bool>(this.Start));
            }
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public override bool Start()
        {
            try
            {
                // Load the controller mapping xml
                Assembly assembly = Assembly.GetExecutingAssembly();
                // The mapping must load first, because InitialiseControllers reads
                // PanelController.HandleGroups and passes PanelController to SystemController.
                this.PanelController = new PanelItemDecoder();
                this.PanelController.LoadItemMappingXml(assembly, null);

                // Set up show files
                this.InitialiseSession();

                // Set up controllers
                this.InitialiseControllers();

                // Put the desk in extended mode
                this.Show.Session.Role = AcwShowSectionRoles.Web;

                // SystemControl is only created at the end of InitialiseControllers, so the desk
                // mode can be set only after that. RefreshDeskMode applies the new default.
                this.SystemControl.DefaultDeskMode = DeskMode.Extended;

                this.SystemControl.RefreshDeskMode();

                // Now open up the connection to Titan processor
                this.Titan.Connect();

                // Needs the controllers from InitialiseControllers and webApiHttp from
                // StartWebAPIService. A null service throws here and is caught below.
                webApiHttp.RegisterAndInitaliseControllers(Handles, Icons, Playbacks, Fixtures);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Critical);

                // Any start-up failure is logged as Critical and reported as false instead of
                // being thrown.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public override void Stop()
        {
            // The null check and the reset let Stop run when the service never started, and let a
            // second Stop skip the close.
            if (webApiHttp != null)
            {
                webApiHttp.Close();

                webApiHttp.ApiConnected -= OnApiConnected;

                webApiHttp = null;
            }

            base.Stop();
        }

        /// <summary>
        /// Initialises the controllers.
        /// </summary>
        protected override void InitialiseControllers()
        {
            // Show comes first because the Titan session takes its section name and version from
            // it.
            this.Show = new ShowController(this.Titan);

            this.Titan.Session.SectionName = this.Show.SectionName;
            this.Titan.Session.SectionVersion = this.Show.SectionVersion;

            this.DistributedProperties = new DistributedPropertiesController();
            this.DistributedProperties.Session = Titan.Session;

            // Settings depends on DistributedProperties, so the two must stay in this order.
            this.Settings = new SettingsController(this.SettingsProvider, this.DistributedProperties);
            this.Show.UserSettings = this.Settings;
            this.Settings.Session = this.Titan.Session;

            this.CreateIconController();

            // Crete HandleController and initialise with default handles
            this.CreateHandleController();
            // The handle groups come from the mapping XML loaded in Start, so this method must not
            // run before that.
            this.Handles.Initialise(PanelController.HandleGroups.Values);

            this.Users = new Weltezo.Titan.Controllers.Users.UserController(this.Handles, this.Settings);
            this.Users.Session = this.Session;
            this.Users.PropertiesController = this.DistributedProperties;

            this.CreateConnectedHandleController(this.Users);

            this.CreateProfileController(this.Settings);

            this.Fixtures = new FixtureController(this.Handles, this.Settings, this.Titan, this.DistributedProperties);

            this.ExchangeController = new FixtureExchangeController(this.Fixtures);

            this.CreateHistoryController(this.DistributedProperties);

            this.CreateFixtureSelection();
            this.CreateUserMacroController();

            this.Masks = new MaskController(this.DistributedProperties);
            this.Groups = new GroupController(this.Handles, this.Fixtures, this.Selection);

            this.CreatePixelMapController();

            this.CreatePlaybackController();
            this.CreatePlaybackGroupController();
            this.CreateShapeController();
            this.CreateKeyFrameShapeController();

            // Uses the selection and user macros created above. Playbacks and the editor refer to
            // each other, so the link back is set once both exist.
            this.PlaybackEditor = new PlaybackEditorController(this.Handles, this.Playbacks, this.Fixtures, this.Settings, this.Masks, this.Selection, this.UserMacros, this.Titan);

            this.Playbacks.EditorController = this.PlaybackEditor;

            this.Timecode = new TimecodeController(this.Playbacks, this.DistributedProperties, this.Handles);

            this.TimecodeEditor = new PlaybackTimecodeEditor(
                this.Fixtures,
                this.Playbacks,
                this.Timecode,
                PlaybackEditor.CueFixtureSelection,
                PlaybackEditor.CueSelectionEditor);

            this.CreateTimelineController();

            this.TitanSurfaces = new Weltezo.Titan.Controllers.Media.TitanSurfaceController(DistributedProperties, Fixtures, Handles);
            TitanSurfaces.Session = Session;

            // Create the editor controller that accessess Titan
            this.Editor = new EditorController(
                this.Fixtures,
                this.Groups,
                this.Handles,
                this.Settings,
                this.Masks,
                this.Selection,
                this.History,
                this.Playbacks.Programmers,
                this.PixelMapper,
                this.Shapes,
                this.Playbacks,
                this.KeyFrameShapes,
                this.DistributedProperties,
                this.Fixtures.Patch,
                this.PhysicalInformation,
                this.Timelines,
                Timecode,
                TitanSurfaces);

            // Now start all the playback internals
            this.Playbacks.Start(this.Editor, this.PixelMapper);

            this.CreateMastersController();

            // Add in the DMX input model - this is a DMX pass thru, so does not have any of the fixture functionality
            this.CreateDmxController();

            this.CreateUnfoldController();

            // Its system property wiring is left until after SystemControl is created further
            // down.
            this.WheelController = new WheelController(this.Playbacks.ConnectedPlaybackController, this.ConnectedHandleController, this.DistributedProperties);

            this.CreateNetworkController();

            this.PatchViews = new PatchViewController(this.Handles, this.Fixtures, this.Editor);

            this.Commands = new CommandController(this.Fixtures, this.Editor, this.Groups, this.Handles, this.Playbacks, this.ConnectedHandleController);
            this.Commands.PlaybackEditor = this.PlaybackEditor;

            this.PaletteEditor = new PaletteEditorController(this.Handles, this.Playbacks, this.Fixtures, this.Settings, this.Masks, this.Selection, this.History);

            this.CreateRdmController();

            this.SetList = new SetListController(this.Session, this.Vdu, this.UserMacros, this.Icons, this.Handles);

            // Create an object that manages the file contents when updating a Show from an older Titan version
            this.ShowImport = new ShowImportController(
                this.Handles,
                this.Playbacks,
                this.Fixtures,
                this.Groups,
                this.Users,
                this.Playbacks.Palettes,
                this.Profiles,
                this.Titan);
            this.ShowImport.Session = this.Session;

            this.EventLog = new EventLogController();
            this.EventLog.Session = this.Session;

            // Created near the end, after the controllers it takes. Start uses it only after this
            // method returns.
            this.SystemControl = new SystemController(this.PanelController, this.Profiles, this.Show, this.Titan, this.PCEditorMode);
            this.SystemControl.Session = this.Session;

            this.WheelController.WireSystemProperties();

            // Now we can create the command line handler as we are more likely to have all the Controllers available
            this.Shell = new ShellController();

            this.CreateHandleOptionEditors();
        }

        /// <summary>
        /// Gets a value that controls the GUID for the playback engine.
        /// </summary>
        /// <remarks>
        /// This is sent up to Titan
        /// </remarks>
        /// <returns>A unique guid value - used for sync logic in Titan</returns>
        protected override string GetHardwareIdentifier()
        {
            // A new random GUID is made on every call, so the identifier is not kept across calls
            // or restarts.
            return Guid.NewGuid().ToString(); // No support for DSS and therefore a random guid will sufice
        }

        protected override void show_LoadShowFinished(object sender, EventArgs e)
        {
            // Releases the thread blocked in ConnectToTitan during the first connect. Before it no
            // signal is made, and nothing waits.
            this.LoadCompleteSignal?.Set();
        }

        protected override void ConnectToTitan(TitanEngineController.StartupStates startupState)
        {
            // On the first connect the caller blocks, with no timeout, until the show has loaded.
            // Later reconnects return right after the base call.
            if (firstConnect)
            {
                // Made before the base call starts the load, so a load that finishes during the
                // call still releases the wait.
                this.LoadCompleteSignal = new ManualResetEvent(false);
                base.ConnectToTitan(startupState);
                this.LoadCompleteSignal.WaitOne();
            }
            else
            {
                base.ConnectToTitan(startupState);
            }

        }
    }
}
