namespace Weltezo.Titan.Controllers.Console
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Xml;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Show;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.Menus;
    using Weltezo.Menus.Property;
    using Weltezo.Screens.Layout.Stack;
    using Weltezo.Titan.Controllers.Console.Properties;
    using Weltezo.Titan.Controllers.Session;

    [MenuProvider("System")]
    public class SystemController : Controller, ITitanController, IDisposable
    {
        private readonly PanelItemDecoder panel;
        private readonly ProfileController profileController;
        private readonly ShowController showController;
        protected bool PanelShutdownDataLoadFailed;
        private bool keyswitchEnabled;
        private bool locked;
        private bool disposed;
        private ITitanSession session;

        [MenuProperty("SoftwareVersion")]
        private readonly MenuProperty<string> softwareVersion = new MenuProperty<string>(string.Empty);

        [MenuProperty("DeskMode")]
        private readonly MenuProperty<DeskMode?> mode = new MenuProperty<DeskMode?>(null);

        [MenuProperty("ModeMainMenu")]
        private readonly MenuProperty<string> modeMainMenu = new MenuProperty<string>(string.Empty);
        private DeskMode defaultDeskMode = DeskMode.Program;

        [MenuProperty("ExternalDisplay.Enabled")]
        private readonly MenuProperty<bool> externalDisplayEnabled = new MenuProperty<bool>(false);

        [MenuProperty("ExpertWing.Enabled")]
        private readonly MenuProperty<bool> wingEnabled = new MenuProperty<bool>(false);

        [MenuProperty("ExpertWing.ConnectionMode")]
        private readonly MenuProperty<PeripheralAttached> wingAttached =
            new MenuProperty<PeripheralAttached>(PeripheralAttached.Auto);

        [MenuProperty("SapphireWingA.Enabled")]
        private readonly MenuProperty<WingEnabled> sapphireWingAEnabled = new MenuProperty<WingEnabled>(WingEnabled.Dumb);

        [MenuProperty("SapphireWingA.ConnectionMode")]
        private readonly MenuProperty<PeripheralAttached> sapphireWingAAttached =
            new MenuProperty<PeripheralAttached>(PeripheralAttached.DumbScreen);

        [MenuProperty("SapphireWingB.Enabled")]
        private readonly MenuProperty<WingEnabled> sapphireWingBEnabled = new MenuProperty<WingEnabled>(WingEnabled.Dumb);

        [MenuProperty("SapphireWingB.ConnectionMode")]
        private readonly MenuProperty<PeripheralAttached> sapphireWingBAttached =
            new MenuProperty<PeripheralAttached>(PeripheralAttached.DumbScreen);

        [MenuProperty("ShowLicenseAgreement", true)]
        private readonly MenuProperty<bool> showTitanOneLicenseAgreement =
            new MenuProperty<bool>(Settings.Default.showLicenseAgreement);
        private string password = string.Empty;
        [MenuProperty("PCEditorMode")]
        private readonly MenuProperty<bool> pcEditorMode = new MenuProperty<bool>(false);

        public SystemController(PanelItemDecoder panel, ProfileController profileController,
            ShowController showController, TitanEngineController titanEngineController, bool pcEditorMode)
        {
            this.panel = panel;

            this.profileController = profileController;
            this.profileController.AnyProfileChanged += this.profileController_AnyProfileChanged;

            this.showController = showController;

            titanEngineController.PanelShutdownDataLoadEvent += this.TitanEngineController_PanelShutdownDataLoadFailedEvent;

            this.PCEditorMode = pcEditorMode;

            this.RegisterInterfaces();
            this.Reset();
        }

        protected void TitanEngineController_PanelShutdownDataLoadFailedEvent(object sender, TitanEngineController.LoadFailedEventArgs e)
        {
            if (this.PanelShutdownDataLoadFailed != e.Failed)
            {
                this.PanelShutdownDataLoadFailed = e.Failed;
                this.RefreshDeskMode();
            }
        }

        private void profileController_AnyProfileChanged(object sender, EventArgs e)
        {
            this.SetFlashAndSwopFunctions();
        }

        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {
            this.ShowLicenseAgreement = Settings.Default.showLicenseAgreement;
            this.RefreshDeskMode();
            this.OnModeChanged(null, this.Mode);
            this.UpdateSoftwareVersion();
            this.ExternalDisplayEnabled = Settings.Default.externalVduEnabled;

            var attached = Settings.Default.expertWingConnectionMode;

            if (Enum.IsDefined(typeof(PeripheralAttached), attached))
            {
                this.ExpertWingUserConnectionMode = (PeripheralAttached)Enum.Parse(typeof(PeripheralAttached), attached);
            }

            this.UpdatePeripheralEnabled("ExpertWing", false);

            attached = Settings.Default.sapphireWingAConnectionMode;

            if (Enum.IsDefined(typeof(PeripheralAttached), attached))
            {
                this.SapphireWingAUserConnectionMode = (PeripheralAttached)Enum.Parse(typeof(PeripheralAttached), attached);
            }

            this.UpdatePeripheralEnabled("SapphireWingA", true);

            attached = Settings.Default.sapphireWingBConnectionMode;

            if (Enum.IsDefined(typeof(PeripheralAttached), attached))
            {
                this.SapphireWingBUserConnectionMode = (PeripheralAttached)Enum.Parse(typeof(PeripheralAttached), attached);
            }

            this.UpdatePeripheralEnabled("SapphireWingB", true);
        }

        private void UpdateSoftwareVersion()
        {
            this.SoftwareVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location).ProductVersion;
        }

        public string SoftwareVersion
        {
            get { return this.softwareVersion.Value; }
            set { this.softwareVersion.Value = value; }
        }

        public DeskMode? Mode
        {
            get { return this.mode.Value; }
            private set
            {
                var oldMode = this.Mode;

                if (oldMode != value)
                {
                    this.mode.Value = value;
                    this.ModeMainMenu = "Expert.Root." + value;
                    this.OnModeChanged(oldMode, value);
                }
            }
        }

        private string ModeMainMenu
        {
            get { return this.modeMainMenu.Value; }
            set { this.modeMainMenu.Value = value; }
        }

        public DeskMode DefaultDeskMode
        {
            get { return this.defaultDeskMode; }
            set { this.defaultDeskMode = value; }
        }

        public bool KeyswitchEnabled
        {
            get { return this.keyswitchEnabled; }
            set { this.keyswitchEnabled = value; }
        }

        [MenuAction("RefreshDeskMode", typeof(VoidHandler))]
        public void RefreshDeskMode()
        {
            try
            {
                if (this.PanelShutdownDataLoadFailed)
                {
                    this.Mode = DeskMode.PanelError;
                }
                else if (this.Session == null)
                {
                    this.Mode = DeskMode.Initialising;
                }
                else if (this.Session.State == TitanEngineController.StartupStates.Startup
                    || this.Session.State == TitanEngineController.StartupStates.Waiting
                    || this.Session.State == TitanEngineController.StartupStates.RemoteEngineUnavailable
                    || this.Session.State == TitanEngineController.StartupStates.ChangingSession)
                {
                    this.Mode = DeskMode.Startup;
                }
                else if (this.ShowLicenseAgreement)
                {
                    this.Mode = DeskMode.LicenseAgreement;
                }
                else if (this.Session != null && !this.Session.IsConnected)
                {
                    if (this.Session.Id != "LocalDevice" || this.Mode != DeskMode.Initialising)
                    {
                        this.Mode = DeskMode.PanelError;
                    }
                }
                else if (this.showController.LoadState == LoadStates.Loading)
                {
                    this.Mode = DeskMode.Loading;
                }
                else if (this.showController.LoadState == LoadStates.SavingShow
                         || this.showController.LoadState == LoadStates.SavingShowToDevice)
                {
                    this.Mode = DeskMode.Saving;
                }
                else if (this.Session != null && this.Session.IsConnected && this.Session.ServerInfo != null
                         && this.Session.ServerInfo.ServerMode == AcwDeviceMode.Backup)
                {
                    this.Mode = DeskMode.Backup;
                }
                else if (this.showController.LoadState == LoadStates.NewShow
                         || this.showController.LoadState == LoadStates.LoadFailed)
                {
                    this.Mode = DeskMode.Boot;
                }
                else if (this.Locked)
                {
                    this.Mode = DeskMode.Locked;
                }
                else if (this.KeyswitchEnabled)
                {
                    if (this.panel.GetLastState("SystemKeyswitch", 0) == 1)
                    {
                        this.Mode = DeskMode.System;
                    }
                    else if (this.panel.GetLastState("ProgramKeyswitch", 0) == 1)
                    {
                        this.Mode = DeskMode.Program;
                    }
                    else
                    {
                        this.Mode = DeskMode.Run;
                    }
                }
                else
                {
                    this.Mode = this.DefaultDeskMode;
                }
            }
            catch (Exception cause)
            {
                ExceptionManager.LogException(cause, System.Diagnostics.TraceEventType.Error);
                this.Mode = DeskMode.PanelError;
            }
        }

        [MenuAction("ToggleMode", typeof(VoidHandler))]
        public void ToggleMode()
        {
            this.Mode = this.Mode == DeskMode.Run ? DeskMode.Program : DeskMode.Run;
        }

        [MenuAction("IsProgramMode", typeof(TestHandler))]
        public bool IsProgramMode()
        {
            return this.Mode == DeskMode.Program;
        }

        private void OnModeChanged(DeskMode? oldMode, DeskMode? newMode)
        {
            this.SetFlashAndSwopFunctions();

            if (this.Mode != null)
            {
                var mode = this.Mode.Value;

                if ((mode == DeskMode.LicenseAgreement
                     || mode == DeskMode.Boot
                     || mode == DeskMode.Loading
                     || mode == DeskMode.Saving
                     || mode == DeskMode.Startup
                     || mode == DeskMode.PanelError
                     || mode == DeskMode.Initialising) && SharedWindowStack.SharedStack != null)
                {
                    SharedWindowStack.SharedStack.ExitRootOrLatched();
                }
            }
        }

        /// <summary>
        /// Used to set the Latch (Flash) and Swop functions according to the current mode.
        /// </summary>
        [MenuAction("RefreshKeyProfile", typeof(VoidHandler))]
        public void SetFlashAndSwopFunctions()
        {
            if (this.Mode == null)
            {
                throw new ObvolinExpertPanelException("Unknown desk mode");
            }

            var mode = this.Mode.Value;

            if (mode == DeskMode.Run)
            {
                this.profileController.CurrentProfileId = this.profileController.RunModeProfileId;
            }
            else if (mode == DeskMode.Program)
            {
                this.profileController.CurrentProfileId = this.profileController.ProgramModeProfileId;
            }
            else
            {
                this.profileController.CurrentProfileId = this.profileController.GetDeskModeProfile(DeskMode.System);
            }
        }


        [MenuAction("GetLicenseDaysRemaining", typeof(Func<string>))]
        public string GetLicenseDaysRemaining()
        {
            try
            {
                // Get the license Expiry Date from the server
                var client = this.Session as TitanSessionAdapter;

                if (client != null && client.Session != null && client.Session.ServerInfo != null)
                {
                    var expiryDate = client.Session.ServerInfo.LicenseExpiryDate;

                    // Check number of days left on the license
                    var numberOfDaysLeft = (expiryDate - DateTime.UtcNow).TotalDays;

                    // Don't Allow Days less than zero, just display "0"
                    if (numberOfDaysLeft < 0)
                    {
                        return "0";
                    }

                    // Limit maximum number of days displayed to 365
                    if (numberOfDaysLeft <= 365)
                    {
                        // Convert the number of days left to an integer for display
                        return ((int)numberOfDaysLeft).ToString();
                    }
                }
            }
            catch (CommunicationException commEx)
            {
                ExceptionManager.LogException(commEx, System.Diagnostics.TraceEventType.Warning);
            }

            // If License Expiry Date is unknown, simple return an empty string
            return string.Empty;
        }

        public bool ExternalDisplayEnabled
        {
            get { return this.externalDisplayEnabled.Value; }
            set { this.externalDisplayEnabled.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        [MenuPropertyChanged("ExternalDisplay.Enabled")]
        private void ExternalDisplayEnabled_ValueChanged(object sender, EventArgs args)
        {
            if (((ActionParameterChangedEventArgs)args).Author.AuthorType != MenuPropertyAuthorTypes.Persistence)
            {
                this.PersistDisplaySettings();
            }
        }

        public bool ExpertWingEnabled
        {
            get { return this.wingEnabled.Value; }
            set { this.wingEnabled.Value = value; }
        }

        public PeripheralAttached ExpertWingUserConnectionMode
        {
            get { return this.wingAttached.Value; }
            set
            {
                this.wingAttached.SetValue(value, MenuPropertyAuthorCredentials.Owner);
            }
        }

        [MenuPropertyChanged("ExpertWing.ConnectionMode")]
        private void ExpertWingEnabledProperty_ValueChanged(object sender, EventArgs args)
        {
            if (((ActionParameterChangedEventArgs)args).Author.AuthorType != MenuPropertyAuthorTypes.Persistence)
            {
                this.PersistDisplaySettings();
            }

            this.UpdatePeripheralEnabled("ExpertWing", false);
        }

        public WingEnabled SapphireWingAEnabled
        {
            get { return this.sapphireWingAEnabled.Value; }
            set { this.sapphireWingAEnabled.Value = value; }
        }

        public PeripheralAttached SapphireWingAUserConnectionMode
        {
            get { return this.sapphireWingAAttached.Value; }
            set
            {
                this.sapphireWingAAttached.SetValue(value, MenuPropertyAuthorCredentials.Owner);
            }
        }

        [MenuPropertyChanged("SapphireWingA.ConnectionMode")]
        private void SapphireWingAEnabledProperty_ValueChanged(object sender, EventArgs args)
        {
            if (((ActionParameterChangedEventArgs)args).Author.AuthorType != MenuPropertyAuthorTypes.Persistence)
            {
                this.PersistDisplaySettings();
            }

            this.UpdatePeripheralEnabled("SapphireWingA", true);
        }

        public WingEnabled SapphireWingBEnabled
        {
            get { return this.sapphireWingBEnabled.Value; }
            set { this.sapphireWingBEnabled.Value = value; }
        }

        public PeripheralAttached SapphireWingBUserConnectionMode
        {
            get { return this.sapphireWingBAttached.Value; }
            set
            {
                this.sapphireWingBAttached.SetValue(value, MenuPropertyAuthorCredentials.Owner);
            }
        }

        [MenuPropertyChanged("SapphireWingB.ConnectionMode")]
        private void SapphireWingBEnabledProperty_ValueChanged(object sender, EventArgs args)
        {
            if (((ActionParameterChangedEventArgs)args).Author.AuthorType != MenuPropertyAuthorTypes.Persistence)
            {
                this.PersistDisplaySettings();
            }

            this.UpdatePeripheralEnabled("SapphireWingB", true);
        }

        [MenuAction("UpdateConnected", typeof(StringBooleanHandler))]
        public void UpdatePeripheralEnabled(string peripheralId, bool triState)
        {
            var connectionMode = PeripheralAttached.Auto;

            ActionParameter connectionModeParam;

            if (this.Provider.TryGetProperty("System." + peripheralId + ".ConnectionMode", out connectionModeParam))
            {
                connectionMode = (PeripheralAttached)connectionModeParam.Value;
            }

            var connected = false;
            var enabled = WingEnabled.False;

            switch (connectionMode)
            {
                case PeripheralAttached.Connected:
                    connected = true;
                    enabled = WingEnabled.True;
                    break;
                case PeripheralAttached.Disconnected:
                    connected = false;
                    enabled = WingEnabled.False;
                    break;
                case PeripheralAttached.Auto:
                    ActionParameter connectedParam;
                    if (this.Provider.TryGetProperty("Panel." + peripheralId + ".Connected", out connectedParam))
                    {
                        connected = (bool)connectedParam.Value;
                        enabled = connected ? WingEnabled.True : WingEnabled.False;
                    }
                    else
                    {
                        enabled = WingEnabled.False;
                    }
                    break;
                case PeripheralAttached.DumbScreen:
                    enabled = WingEnabled.Dumb;
                    break;
                default:
                    throw new ObvolinExpertPanelException("Unexpected peripheral attachment mode");
            }

            if (triState)
            {
                this.Provider.SetProperty("System." + peripheralId + ".Enabled", enabled);
            }
            else
            {
                this.Provider.SetProperty("System." + peripheralId + ".Enabled", connected);
            }
        }

        private void PersistDisplaySettings()
        {
            Settings.Default.externalVduEnabled = this.ExternalDisplayEnabled;
            Settings.Default.expertWingConnectionMode = this.ExpertWingUserConnectionMode.ToString();
            Settings.Default.sapphireWingAConnectionMode = this.SapphireWingAUserConnectionMode.ToString();
            Settings.Default.sapphireWingBConnectionMode = this.SapphireWingBUserConnectionMode.ToString();

            Settings.Default.Save();
        }

        public bool ShowLicenseAgreement
        {
            get { return this.showTitanOneLicenseAgreement.Value; }
            set { this.showTitanOneLicenseAgreement.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        [MenuPropertyChanged("ShowLicenseAgreement")]
        private void ShowLicenseAgreement_ValueChanged(object sender, ActionParameterChangedEventArgs e)
        {
            if (e.Author != MenuPropertyAuthorCredentials.Owner)
            {
                Settings.Default.showLicenseAgreement = this.ShowLicenseAgreement;
                Settings.Default.Save();
                this.RefreshDeskMode();
            }
        }

        public bool Locked
        {
            get { return this.locked; }
            protected set
            {
                if (string.IsNullOrEmpty(this.Password))
                {
                    value = false;
                }

                if (value != this.locked)
                {
                    this.locked = value;
                    this.RefreshDeskMode();
                }
            }
        }

        public string Password
        {
            get { return this.password; }
            protected set { this.password = value; }
        }

        [MenuAction("LockConsole", typeof(StringHandler))]
        public void LockConsole(string lockCode)
        {
            if (lockCode.Length < 4)
            {
                throw new ObvolinMenuErrorReportException("The password must be 4 characters or more.");
            }
            else
            {
                this.Password = lockCode;
                this.Locked = true;
            }
        }

        [MenuAction("UnlockConsole")]
        public bool UnlockConsole(string password)
        {
            if (password == this.Password)
            {
                this.Locked = false;
            }

            return !this.Locked;
        }

        public override string XmlNodeName
        {
            get { return "modeController"; }
        }

        public override bool Load(XmlDocument doc, NewShowInformation info, out bool titanUpdated)
        {
            if (info.NewShowType == AcwNewShowType.Permanent)
            {
                this.Locked = false;
            }

            return base.Load(doc, info, out titanUpdated);
        }

        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;

            if (node == null || node.Name != this.XmlNodeName)
            {
                throw new ApplicationException("Attempt to load a SystemController from a node that isn't a SystemController");
            }

            var attribute =
                node.SelectSingleNode("@password");
            this.Password = attribute == null || string.IsNullOrEmpty(attribute.Value)
                ? string.Empty
                : attribute.Value;

            attribute =
                node.SelectSingleNode("@locked");

            bool locked;

            this.Locked = (attribute != null && bool.TryParse(attribute.Value, out locked)) ? locked : false;
        }

        public override void Save(XmlWriter writer)
        {
            this.PersistDisplaySettings();

            writer.WriteStartElement(this.XmlNodeName);
            writer.WriteAttributeString("locked", this.Locked.ToString());
            writer.WriteAttributeString("password", this.Password);
            writer.WriteEndElement();
        }

        public override void Reset()
        {
            this.RefreshProperties();
        }

        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (!this.disposed)
                    {
                        this.profileController.AnyProfileChanged -= this.profileController_AnyProfileChanged;
                    }
                }
            }
            finally
            {
                this.disposed = true;
                base.Dispose(disposing);
            }
        }

        public bool PCEditorMode
        {
            get { return this.pcEditorMode.Value; }
            set { this.pcEditorMode.Value = value; }
        }

        public ITitanSession Session
        {
            get { return this.session; }
            set
            {
                if (this.session != null)
                {
                    this.session.Connected -= this.OnSessionConnected;
                }

                this.session = value;

                if (this.session != null)
                {
                    this.session.Connected += this.OnSessionConnected;
                }

                foreach (Controller child in this.childControllers)
                {
                    if (child is ITitanController)
                    {
                        ((ITitanController)child).Session = value;
                    }
                }
            }
        }

        private void OnSessionConnected(object sender, EventArgs e)
        {
            this.RefreshDeskMode();
        }

        public class GraphicsCard
        {
            public string Name { get; set; }
            public string DeviceId { get; set; }
            public uint AdapterRam { get; set; }
            public string AdapterDacType { get; set; }
            public bool Monochrome { get; set; }
            public string InstalledDisplayDrivers { get; set; }
            public string DriverVersion { get; set; }
            public string VideoProcessor { get; set; }
            public ushort VideoArchitecture { get; set; }
            public ushort VideoMemoryType { get; set; }
        }

        public static bool? HasLowPerformanceGraphicsCard { get; set; }

        public static bool SystemHasLowPerformanceGraphicsCard()
        {
            if (HasLowPerformanceGraphicsCard.HasValue)
            {
                // Short circuit: we know the answer
                return HasLowPerformanceGraphicsCard.Value;
            }

            HasLowPerformanceGraphicsCard = System.Linq.Enumerable.Any(GetGraphicsCards(),
                    gpu => System.Linq.Enumerable.Any(LowPerformanceGraphicsCards, issueCard => gpu.Name.Contains(issueCard)));

            return HasLowPerformanceGraphicsCard.Value;
        }

        private static List<string> LowPerformanceGraphicsCards = new List<string>
            {
                "HD Graphics 3000",
                "AMD FirePro 2460"
            };

        /// <summary>
        /// Enumerate the graphics cards in the local computer using WMI.  If there are problems the list may be empty or partially filled.
        /// </summary>
        /// <returns>The graphics card inventory</returns>
        public static List<GraphicsCard> GetGraphicsCards()
        {
            var searcher = new System.Management.ManagementObjectSearcher("select * from Win32_VideoController");
            var cards = new List<GraphicsCard>();

            if (searcher == null)
            {
                LogGraphicsCardMessage("got null ManagementObjectSearcher", System.Diagnostics.TraceEventType.Error, null);
                return cards;
            }

            var collection = searcher.Get();

            if (collection == null)
            {
                LogGraphicsCardMessage("got null ManagementObjectCollection", System.Diagnostics.TraceEventType.Error, null);
                return cards;
            }

            LogGraphicsCardMessage(String.Format("found {0} controllers", collection.Count), System.Diagnostics.TraceEventType.Information, null);

            foreach (System.Management.ManagementObject mo in collection)
            {
                if (mo == null)
                {
                    LogGraphicsCardMessage("collection had null controller", System.Diagnostics.TraceEventType.Warning, null);
                    continue;
                }

                try
                {
                    System.Management.PropertyDataCollection properties = mo.Properties;

                    if (properties == null)
                    {
                        LogGraphicsCardMessage("controller had null properties", System.Diagnostics.TraceEventType.Warning, null);
                        continue;
                    }

                    var card = new GraphicsCard
                    {
                        Name = GetWmiProperty<string>(properties, "Name"),
                        DeviceId = GetWmiProperty<string>(properties, "DeviceID"),
                        AdapterRam = GetWmiProperty<uint>(properties, "AdapterRAM"),
                        AdapterDacType = GetWmiProperty<string>(properties, "AdapterDACType"),
                        Monochrome = GetWmiProperty<bool>(properties, "Monochrome"),
                        InstalledDisplayDrivers = GetWmiProperty<string>(properties, "InstalledDisplayDrivers"),
                        DriverVersion = GetWmiProperty<string>(properties, "DriverVersion"),
                        VideoProcessor = GetWmiProperty<string>(properties, "VideoProcessor"),
                        VideoArchitecture = GetWmiProperty<ushort>(properties, "VideoArchitecture"),
                        VideoMemoryType = GetWmiProperty<ushort>(properties, "VideoMemoryType")
                    };

                    cards.Add(card);
                }
                catch(Exception ex)
                {
                    LogGraphicsCardMessage("exception initialising GraphicsCard instance", System.Diagnostics.TraceEventType.Error, ex);
                }
            }

            LogGraphicsCardMessage(String.Format("Built list of {0} GraphicsCards", cards.Count), System.Diagnostics.TraceEventType.Information, null);

            return cards;
        }

        internal static void LogGraphicsCardMessage(string message, System.Diagnostics.TraceEventType severity, Exception innerException)
        {
            ExceptionManager.LogException(new Exception("GetGraphicsCards: " + message, innerException), severity);
        }

        private static T GetWmiProperty<T>(System.Management.PropertyDataCollection properties, string propertyName)
        {
            try
            {
                var property = properties[propertyName];

                if (property == null)
                {
                    LogGraphicsCardMessage("property '" + propertyName + "' instance was null", System.Diagnostics.TraceEventType.Warning, null);
                    return default(T);
                }
                return (T)property.Value;
            }
            catch (Exception ex)
            {
                LogGraphicsCardMessage("exception getting property " + propertyName, System.Diagnostics.TraceEventType.Warning, ex);
                return default(T);
            }
        }
    }
}
