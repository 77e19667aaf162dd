/*
 * Sets up the remote device's panel: controllers, menus and the connection to a console or
 * built-in emulator session. Start reads the handle-group layout from an embedded resource and
 * creates the emulator session. It then builds every controller in dependency order, registers the
 * keyboard plugin, properties and an alert stack, and starts the subclass's screen manager. Menus
 * load on a background task that ends by showing the connection menu. ConnectToSession and
 * ConnectToEmulator switch sessions, and titan_Connected passes the startup state on to
 * ConnectToTitan.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Xml;
using System.Threading.Tasks;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Session;
using Net = System.Net;
using StringHandler = Weltezo.Menus.StringHandler;

namespace Weltezo.Remote
{
    public abstract class RemotePanelManager : PanelManagerBase
    {
        #region Construction

        /// <summary>
        /// Must exist before InitialiseControllers runs, because InitialiseSession adds it to
        /// Titan; ConnectToEmulator connects by its id.
        /// </summary>
        private TitanEmulatorSession emulatorSession;
        /// <summary>
        /// Filled in Start before the controllers are built and used only at the end of
        /// InitialiseControllers, where Handles is initialised from it.
        /// </summary>
        private List<HandleGroupDescription> handleGroups;
        private ProfileController remoteProfiles;

        public RemotePanelManager()
            : base()
        {
        }

        protected override void titan_Connected(object sender, EventArgs<TitanEngineController.StartupStates> args)
        {
            ConnectToTitan(args.Data);
        }

        protected override void CreateProfileController()
        {
            // The remote's own key-action profiles; the console's Profiles stay null here.
            this.remoteProfiles = new ProfileController();
        }

        protected abstract void StartScreenManager();

        public override bool Start()
        {
            Assembly ourAssembly;
            Stream panelMap;

            try
            {
                Assembly localAssembly = Assembly.GetExecutingAssembly();
                // Menus are searched in this assembly and in the one that defines
                // TitanEngineController.
                ourAssembly = Assembly.GetAssembly(typeof(TitanEngineController));

                List<Assembly> libraries = new List<Assembly>();

                libraries.Add(localAssembly);
                libraries.Add(ourAssembly);

                panelMap = localAssembly.GetManifestResourceStream("Weltezo.Remote.PanelMap.RemotePanelItems.xml");

                handleGroups = LoadHandleGroups(panelMap);

                emulatorSession = new TitanEmulatorSession();

                // Runs only after handleGroups and emulatorSession are set, since both are used
                // inside.
                InitialiseControllers();

                this.KeyboardPlugin = new DeviceKeyboardInputPlugin();
                // Registered before the background menu load below starts.
                MenuSystem.PluginManager.RegisterPlugin(this.KeyboardPlugin);

                MenuSystem.Executor.RegisterProperty("Panel.SoftkeysStack", MenuSystem.PrimaryStack);
                MenuSystem.Executor.RegisterProperty("Panel.ActiveMenuStack", null);

                this.AlertStack = new MenuStack("ModalAlerts", MenuSystem);
                this.AlertStack.MinimumStackLevel = 0;
                MenuSystem.RegisterStack(this.AlertStack);

                StartScreenManager();

                MenuAction.UseJitCompilation = true;

                // The task is not awaited, so Start returns true while menus are still loading,
                // and exceptions thrown inside it are not caught by the handler below.
                var menuLoading = Task.Run(() => {
                    LoadSomeMenus(localAssembly, libraries);
                });
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Critical);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the menus, finishes the load, and only then opens "Remote.ConnectionMenu" as the
        /// primary stack's main menu, so that menu is shown only after all menus are known.
        /// </summary>
        private void LoadSomeMenus(Assembly localAssembly, List<Assembly> libraries)
        {
            // Load the menus

            MenuSystem.LoadMenusFromAssembly(localAssembly, libraries);

            // Perform the final menu load step
            MenuSystem.FinishLoad();
            MenuSystem.PrimaryStack.NewMainMenu("Remote.ConnectionMenu");
        }

        public MenuStack AlertStack { get; set; }

        public override IConsoleSettingsProvider SettingsProvider { get; set; }

        /// <summary>
        /// Each controller is built from the ones created before it, so the order matters. Handles
        /// comes before Fixtures and Groups, and Playbacks before Editor, which takes
        /// Playbacks.Programmers. Playbacks.Start then receives Editor, and Commands is built last
        /// from nearly all of them.
        /// </summary>
        protected override void InitialiseControllers()
        {
            InitialiseSession();

            Show = new ShowController(Titan);
            // The session uses the show's section name, so Show must be created right after the
            // session.
            Titan.Session.SectionName = Show.SectionName;

            DistributedProperties = new DistributedPropertiesController();
            DistributedProperties.Session = Titan.Session;

            Settings = new SettingsController(this.SettingsProvider, DistributedProperties);
            Show.UserSettings = Settings;
            Settings.Session = Titan.Session;

            CreateProfileController();
            CreateIconController();
            CreateHandleController();
            // Set right after the handle controller is created, before the controllers that
            // receive Handles.
            Handles.SyncPagesWithTitan = false;

            Fixtures = new FixtureController(Handles, Settings, Titan, DistributedProperties);
            Fixtures.ForceAsyncUpdate = true;
            CreateHistoryController(DistributedProperties);
            CreateFixtureSelection();

            Masks = new MaskController(DistributedProperties);
            Groups = new GroupController(Handles, Fixtures, Selection);

            CreatePlaybackController();
            Playbacks.TrackLivePlaybacks = false;

            // Editor can only be built once CreatePlaybackController has run, and Playbacks.Start
            // can only run once Editor exists, which splits playback setup into two steps.
            Editor = new EditorController(Fixtures, Groups, Handles, Settings, Masks, Selection, History, Playbacks.Programmers, PixelMapper, Shapes, Playbacks, KeyFrameShapes,
                new[] { typeof(FixtureEditor) },
                DistributedProperties, Fixtures.Patch, PhysicalInformation, Timelines, Timecode, TitanSurfaces);

            Playbacks.Start(Editor, PixelMapper);
            Playbacks.Palettes.PalettesInProgrammerAvailable = false;
            Playbacks.Palettes.RelevantPalettesAvailable = false;
            Editor.FixtureEditor.WheelTimeDeltaToCreateRestorePoint = 20.0;
            Editor.FixtureEditor.UseWheelViewRegistration = true;
            Fixtures.EventFrequency = 80;

            Editor.SelectionManager.ContextProgrammerSelection.PatternFilteredSelection.History = null;

            // Start wheel wind controller
            WheelController = new WheelController(Playbacks.ConnectedPlaybackController, ConnectedHandleController, DistributedProperties);

            Commands = new CommandController(Fixtures, Editor, Groups, Handles, Playbacks, ConnectedHandleController);

            // Done last with the loaded groups; an empty list is passed if the panel map had no
            // matching nodes.
            Handles.Initialise(handleGroups);
        }

        // It is important that the Handle controller exists and has created the
        // correct number of Handles before the Playback controller gets initialised.
        // Certain pages (particularly Main) must be created before the Playback
        // controller will build the right amount of Playbacks.

        protected override void CreatePlaybackController()
        {
            // Fixtures, History and Handles were created before Playbacks, so their links to it
            // and to its programmers are set only after it exists.
            Playbacks = new PlaybackController(Handles, Fixtures, Groups, UserMacros, Settings, History, Icons, Profiles, DistributedProperties, Show, ConnectedHandleController);
            Fixtures.Playbacks = Playbacks;
            Fixtures.Programmers = Playbacks.Programmers;
            History.Programmers = Playbacks.Programmers;
            Handles.Programmers = Playbacks.Programmers;
        }

        #endregion
        #region Startup

        protected abstract void StoreLastConnection(Net.IPAddress address);

        /// <summary>
        /// Builds the client id from the hardware identifier followed by the entry assembly's full
        /// name. GetEntryAssembly can return null, and then "TitanPanel" is used, so an identifier
        /// "ABC" gives "ABCTitanPanel". The device info uses the legend for both Legend and
        /// ComputerName, sends an empty endpoint address, and states panel-only mode. Finally the
        /// emulator session is added, which needs Start to have created it already.
        /// </summary>
        protected override void InitialiseSession()
        {
            base.InitialiseSession();

            Assembly executingAssembly = System.Reflection.Assembly.GetEntryAssembly();

            this.Titan.ClientId = new AcwClientId(
                this.GetHardwareIdentifier() + (executingAssembly == null ? "TitanPanel" : executingAssembly.FullName));

            this.Titan.PanelOnlyDeviceInfo = new AcwTitanNetDeviceInformation()
            {
                Id = this.GetHardwareIdentifier(),
                Legend = this.GetDeviceLegend(),
                ComputerName = this.GetDeviceLegend(),
                HardwareIdentifier = this.GetHardwareDescription(),
                SoftwareVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                EndPointAddress = string.Empty,
                ServerMode = AcwDeviceMode.PanelOnly
            };

            this.Titan.AddSession(emulatorSession);
        }

        [MenuAction("GetLastConnectionIp", typeof(StringHandler))]
        public abstract void GetLastConnectionIp(string propertyId);

        protected abstract string GetDeviceLegend();

        protected virtual string GetHardwareDescription()
        {
            // Default description; subclasses may override it.
            return "Phone;Remote";
        }

        public DeviceKeyboardInputPlugin KeyboardPlugin { get; set; }

        [MenuAction("ConnectToEmulator", typeof(VoidHandler))]
        public void ConnectToEmulator()
        {
            // Takes the same path as any other session, using the emulator's id.
            this.ConnectToSession(emulatorSession.Id);
        }

        [MenuAction("ConnectToSession", typeof(StringHandler))]
        public void ConnectToSession(string sessionId)
        {
            // The current connection is dropped first. The new session's settings are then applied
            // and it is made current before Connect is called.
            this.Titan.Disconnect();

            this.Titan.ConnectSettings(sessionId, true, AcwShowSectionRoles.Remote);
            this.Titan.SetCurrentSession(sessionId);

            this.Titan.Connect();
        }

        /// <summary>
        /// Reads every handle group under /weltezo.panel/handles and closes the stream afterwards;
        /// a document without matches gives an empty list.
        /// </summary>
        protected List<HandleGroupDescription> LoadHandleGroups(Stream panelMap)
        {
            List<HandleGroupDescription> groups = new List<HandleGroupDescription>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(panelMap);
            // The stream is closed as soon as the document is parsed.
            panelMap.Close();

            // The XPath is built from the group description's own XML element name.
            foreach (XmlNode node in xmlDoc.SelectNodes("/weltezo.panel/handles/" + HandleGroupDescription.XmlName))
            {
                HandleGroupDescription description = new HandleGroupDescription(node);
                groups.Add(description);
            }

            return groups;
        }

        #endregion
    }
}
