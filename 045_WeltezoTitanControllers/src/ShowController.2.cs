/*
 * Connects a show engine session to a menu system. Through MenuAction and MenuProperty attributes
 * it exposes new, load, save, version listing and deletion, drive browsing, autosave and startup
 * settings. Engine callbacks arrive through ShowClient, which is attached when the Session
 * connects and dropped when it disconnects. Most handlers queue their work on asyncShowActions or
 * loadShowProgressNotifications so the callback thread returns quickly; the work then updates
 * LoadState and fires provider events such as "Show.LoadFinished". Loading passes an XmlDocument
 * of this panel's show section to LoadingShow subscribers, and saving joins the XML of every
 * controller registered through RegisterToLoadSaveReset into one SectionClientData. The shows
 * dictionary, filled by RefreshShowList, answers the name, tag and version queries.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.ServiceModel;
using System.Threading;
using System.Diagnostics;
using System.Text;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Show;
using Weltezo.Menus;
using Weltezo.Menus.Constraint;
using Weltezo.Menus.Providers;
using Weltezo.General.Utilities;
using Weltezo.Menus.Property;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.General;
using System.Threading.Tasks;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Provider of access to show related services provided by the engine. Also provides user setup menus for
    /// interacting with a show controller
    /// </summary>
    [MenuProvider("Show")]
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class ShowController
        :   Controller, ITitanController, IDisposable
    {
        /// <summary>
        /// Starting value of sectionName. OnSessionConnected registers the section with the engine
        /// under this name, and SaveShowSection labels the saved data with it.
        /// </summary>
        public const string DefaultSectionId = "Weltezo.Expert.Panel";

        #region Locks and Actions

        /// <summary>
        /// Serialises section loading, new-show handling and the finish notifications against each
        /// other. BeginPanelLoad holds it while calling LoadShowSection, which takes it again; a C#
        /// lock is re-entrant on the same thread, so this nesting does not deadlock.
        /// </summary>
        Object showLock = new Object();

        /// <summary>
        /// Engine callback handlers hand their work to this queue instead of running it on the
        /// thread that delivered the callback. The constructor routes its unhandled exceptions to a
        /// logger.
        /// </summary>
        InvokeQueue asyncShowActions = new InvokeQueue();
        /// <summary>
        /// Load and save progress notifications go through this queue of their own, not through
        /// asyncShowActions.
        /// </summary>
        InvokeQueue loadShowProgressNotifications = new InvokeQueue();

        /// <summary>
        /// Supplies the session, the local server's default show directory and the engine's
        /// DeviceInfo, whose Id marks paths that belong to the engine rather than to this machine.
        /// </summary>
        private TitanEngineController titanEngine;

        #endregion

        #region Menu Properties

        /// <summary>
        /// Set by DoesShowFileExist and DoesShowTagExist and read by menus as "FileExists". It
        /// starts at Empty, which is also the value RefreshProperties restores.
        /// </summary>
        [MenuProperty("FileExists")]
        private readonly MenuProperty<FileNameState> showFileExists = new MenuProperty<FileNameState>(FileNameState.Empty);

        /// <summary>
        /// Kept in step with ShowName by UpdateShowName; UpdateShowNameValid reads it.
        /// </summary>
        [MenuProperty("ShowName.Empty")]
        private readonly MenuProperty<bool> showNameEmpty = new MenuProperty<bool>(true);

        [MenuProperty("ShowNameFilter")]
        private readonly MenuProperty<string> showNameFilter = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// May only be changed while the session is disconnected; see the SectionName setter.
        /// </summary>
        private string sectionName = DefaultSectionId;
        /// <summary>
        /// Reported to the session on connect and written as the Version of every saved
        /// SectionClientData.
        /// </summary>
        private Version sectionVersion = new Version("1.0.0.0");

        #endregion

        #region Properties

        /// <summary>
        /// Re-resolved on every read. It returns AcwPathDeviceKey.Empty when there is no engine or
        /// when the local server has no ServerInfo. Otherwise it returns the server's
        /// DefaultShowDirectory tagged with the "LocalDevice" device id.
        /// </summary>
        public AcwPathDeviceKey LocalShowDataPath
        {
            get
            {
                if (titanEngine != null)
                {
                    ISessionInfo localServer = titanEngine.GetLocalServer();
                    // Blocks for up to one minute waiting for the local server connection. Every
                    // caller of this getter can stall that long, including InitialiseShow,
                    // NewShow, ResetNewShow, GetDrives and UpdateShowName.
                    titanEngine.WaitForConnection(localServer, TimeSpan.FromMinutes(1));
                    if (localServer != null && localServer.ServerInfo != null)
                    {
                        string path = localServer.ServerInfo.DefaultShowDirectory;
                        // "LocalDevice" marks a path on this machine. SaveShow, GetDrives and the
                        // local branch of DiscoverShows use the same id, while engine-side paths
                        // carry titanEngine.DeviceInfo.Id.
                        return new AcwPathDeviceKey(path, "LocalDevice");
                    }
                    else
                    {
                        return AcwPathDeviceKey.Empty;
                    }
                }
                else
                {
                    return AcwPathDeviceKey.Empty;
                }
            }
        }

        #endregion

        #region Menu Actions
        [MenuAction("SetCurrentPathToShowDataPath", typeof(VoidHandler))]
        public void SetCurrentPathToShowDataPath()
        {
            // RefreshShowList searches CurrentPath, so after this call the show list covers only
            // the local show data directory.
            CurrentPath = LocalShowDataPath;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Assigns the session, wires exception logging on both queues, registers the menu contract
        /// and then applies default property values through Reset.
        /// </summary>
        public ShowController(TitanEngineController titanEngine)
            :   base()
        {
            // Record the controller being created
            ExceptionManager.Manager.RecordException(
                new ObvolinLifecycleLogEntry(
                    ApplicationLifecycleEvents.Starting,
                    "STARTING - Constructing Show Controller"),
                TraceEventType.Verbose);

            this.titanEngine = titanEngine;
            // Assigning through the Session property, not the field, subscribes to Connected and
            // Disconnected and passes the session on to child controllers.
            Session = titanEngine.Session;

            // Connect handlers for unhandled exceptions to prevent applications from aborting
            asyncShowActions.UnhandledException += new UnhandledExceptionEventHandler(asyncShowActions_UnhandledException);
            // Both queues share one handler, so an exception escaping either one is wrapped and
            // logged the same way.
            loadShowProgressNotifications.UnhandledException += new UnhandledExceptionEventHandler(asyncShowActions_UnhandledException);

            RegisterInterfaces();
            // Reset runs RefreshProperties, which sets the menu defaults for the show name filter,
            // file state, autosave and DMX wiping.
            Reset();
        }

        #endregion

        #region User Settings

        /// <summary>
        /// Assigned from outside. OnWipeDmxSettingsChanged and GetDrives read
        /// UserSettings.ConsoleSettings, so this must be set before either of them runs.
        /// </summary>
        public SettingsController UserSettings { get; set; }

        #endregion

        #region Unhandled exception handling

        private void asyncShowActions_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // If the thrown object is not an Exception, the cast yields null and the wrapper is
            // logged with no inner exception.
            Exception exception = e.ExceptionObject as Exception;
            ObvolinExpertPanelException excep = new ObvolinExpertPanelException("Unhandled show action exception", exception);
            ExceptionManager.LogException(excep, TraceEventType.Error);
        }

        #endregion

        #region Menu Interface Contract

        // Show Interface

        public override void RegisterInterfaces()
        {
            // Registers this object with the menu provider under the "Show" name from the
            // MenuProvider attribute, and exposes the controller itself as the "Show.Controller"
            // property.
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("Show.Controller", this);
            // "Show.SelectedHandles" is registered on the executor, not the provider, and starts
            // as an empty map.
            Provider.Executor.RegisterProperty("Show.SelectedHandles", new Dictionary<Handle, int>());

            // Provider - Load/Save Events

            Provider.RegisterEvent("Show.LoadStarted");

            // Each event name registered here has to match the string later passed to
            // Provider.FireEvent. For example, "Show.LoadFinished" is fired by
            // LoadFinishedWorkItem, by BeginPanelLoad and by WaitUntilShowStopsLoading on timeout.
            Provider.RegisterEvent("Show.LoadFinished");

            Provider.RegisterEvent("Show.LoadTitanNetError");

            Provider.RegisterEvent("Show.LoadXMLWarning");

            Provider.RegisterEvent("Show.SaveFinished");

            Provider.RegisterEvent("Show.NewFinished");

            // Fired only from the timeout path of WaitUntilShowStopsLoading.
            Provider.RegisterEvent("Show.ConnectToEngineTimeOut");
        }

        /// <summary>
        /// Restores menu defaults. The autosave values are written with Owner credentials, and the
        /// AutoSave change handlers ignore Owner-authored changes, so these defaults are not pushed
        /// to the engine.
        /// </summary>
        protected override void RefreshProperties()
        {
            Provider.SetProperty("Show.ShowNameFilter", string.Empty);

            ShowFileExists = FileNameState.Empty;

            autoSaveEnabled.SetValue(true, MenuPropertyAuthorCredentials.Owner);
            autoSaveDuration.SetValue(30, MenuPropertyAuthorCredentials.Owner);
            autoSaveMaxCount.SetValue(5, MenuPropertyAuthorCredentials.Owner);

            // False means NewShow preserves DMX settings, since its wipe mask then leaves out
            // AcwShowParts.DmxSettings.
            WipeDmxSettings = false;
        }

        /// <summary>
        /// Points the browser at the local show data path, then pulls the current show name,
        /// autosave values and startup settings from the engine. Each Update method falls back to
        /// local defaults when TitanShow is null.
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // Done before UpdateShowName because that method checks CurrentPath for existence.
            CurrentPath = LocalShowDataPath;

            UpdateShowName();
            UpdateAutoSave();
            UpdateShowSettings();
        }

        public FileNameState ShowFileExists
        {
            get
            {
                return showFileExists.Value;
            }
            set
            {
                showFileExists.Value = value;
            }
        }

        public bool ShowNameEmpty
        {
            get
            {
                return showNameEmpty.Value;
            }
            set
            {
                showNameEmpty.Value = value;
            }
        }

        public string ShowNameFilter
        {
            get
            {
                return showNameFilter.Value;
            }
            set
            {
                showNameFilter.Value = value;
            }
        }

        public string SectionName
        {
            get
            {
                return sectionName;
            }
            set
            {
                // OnSessionConnected registers the section under this name and the disconnect
                // callback unregisters using the same property. Changing it while connected would
                // make those two names differ, so the change is refused.
                if (Session.IsConnected)
                {
                    throw new InvalidOperationException("Unable to change show section name while current session is connected!");
                }
                sectionName = value;
            }
        }

        public Version SectionVersion
        {
            get
            {
                return sectionVersion;     // Only V.1 currently supported
            }
            set
            {
                sectionVersion = value;
            }
        }

        #endregion

        #region Monitoring Show Loading

        /// <summary>
        /// Load the show data from the show provider, and put the resultant data into the
        /// show sections data dictionary.
        /// </summary>
        /// <param name="state">Unused</param>
        public void LoadShowSection(object state)
        {
            // Any exception, including one thrown by a LoadingShow subscriber, is logged and not
            // rethrown, so callers such as DoLoading and BeginPanelLoad always continue to their
            // own finish steps.
            try
            {
                lock (showLock)
                {
                    // With no engine client the method returns without raising LoadingShow, so
                    // subscribers see no load at all.
                    if (TitanShow == null)
                    {
                        return;
                    }

                    // Marked Normal to tell a real show load apart from the
                    // PanelStartupDefaultShow pushed by BeginPanelLoad.
                    NewShowInformation info = new NewShowInformation()
                    {
                        NewShowType = AcwNewShowType.Normal
                    };

                    // Load the show section from the show
                    XmlDocument showSection = new XmlDocument();
                    // If the section is missing, or the engine returns no data for this client id,
                    // showSection stays an empty document.
                    if (TitanShow.ShowSectionExists(SectionName))
                    {
                        SectionClientData showData = TitanShow.GetShowSection(SectionName, Session.ClientId);
                        if (showData != null)
                        {
                            showSection = showData.DataAsXml();
                        }
                    }

                    // Raised while showLock is held, so subscribers run under the lock.
                    // Subscribers always get a document, which may be empty but is never null.
                    OnLoadingShow(showSection, info);
                }
            }
            catch (Exception excep)
            {
                ExceptionManager.LogException(excep, TraceEventType.Error);
            }
        }

        [MenuAction("DoesShowNameExist", typeof(StringHandler))]
        public void DoesShowFileExist(string showName)
        {
            // Trim on a null name throws a NullReferenceException. Whitespace-only names become
            // empty and report Empty.
            showName = showName.Trim();
            if (string.IsNullOrEmpty(showName))
            {
                ShowFileExists = FileNameState.Empty;
            }
            else if (showName == "Unsaved Show")
            {
                ShowFileExists = FileNameState.New;
            }
            else if (shows.ContainsKey(showName))
            {
                ShowFileExists = FileNameState.Exists;
            }
            else
            {
                ShowFileExists = FileNameState.New;
            }
        }

        [MenuAction("DoesShowTagExist", typeof(StringStringHandler))]
        public void DoesShowTagExist(string showName, string tag)
        {
            // Both arguments are trimmed, so a null tag throws here just as a null name does.
            showName = showName.Trim();
            tag = tag.Trim();
            if (string.IsNullOrEmpty(showName))
            {
                ShowFileExists = FileNameState.Empty;
            }
            else if (showName == "Unsaved Show" || tag == "AutoSave" || tag =="QuickSave")
            {
                ShowFileExists = FileNameState.New;
            }
            else if (!shows.TryGetValue(showName, out AcwShowInformation showInfo))
            {
                ShowFileExists = FileNameState.New;
            }
            else if (!showInfo.Versions.Any(v => v.Tag == tag))
            {
                ShowFileExists = FileNameState.New;
            }
            else
            {
                ShowFileExists = FileNameState.Exists;
            }
        }

        [MenuAction("DoesShowHaveMultipleVersions", typeof(TestStringHandler))]
        public bool DoesShowHaveMultipleVersions(string showName)
        {
            // An unknown name or null Versions gives false. Two or more versions give true.
            // Dictionary lookup throws ArgumentNullException on a null name.
            if (shows.TryGetValue(showName, out AcwShowInformation showInfo))
            {
                return showInfo.Versions != null && showInfo.Versions.Count > 1;
            }
            return false;
        }

        [MenuAction("DeleteExistingVersions", typeof(StringPathDeviceKeyHandler))]
        public void DeleteExistingVersions(string showName, AcwPathDeviceKey defaultShowDir)
        {
            // Rediscovers under defaultShowDir with binaries included, instead of using the cached
            // shows, so binary versions are deleted too. Versions of type None or NotSupported are
            // removed by DiscoverShows, so their files are left on disk.
            var showsToDelete = DiscoverShows(defaultShowDir, true);
            if (showsToDelete.TryGetValue(showName, out AcwShowInformation toDelete))
            {
                // A File.Delete failure, such as a locked file, throws out of the method and stops
                // the remaining deletions.
                foreach (var path in toDelete.Versions.Select(v => v.PathDevice.Path))
                {
                    File.Delete(path);
                }
                // The show directory is removed only once no files remain. Any kept file, for
                // example one of the filtered-out types above, keeps the directory.
                if (Directory.GetFiles(toDelete.ShowDirectory.Path).Length == 0)
                {
                    Directory.Delete(toDelete.ShowDirectory.Path);
                }
            }
        }

        #endregion

        #region New Show

        [MenuProperty("WipeDmxSettings")]
        private readonly MenuProperty<bool> wipeDmxSettings = new MenuProperty<bool>(false);

        /// <summary>
        /// If true wipes DMX Settings when loading new show
        /// </summary>
        public bool WipeDmxSettings
        {
            get
            {
                return wipeDmxSettings.Value;
            }
            set
            {
                wipeDmxSettings.Value = value;
            }
        }

        [MenuPropertyChanged("WipeDmxSettings")]
        private void OnWipeDmxSettingsChanged(object sender, EventArgs e)
        {
            // Mirrors the wipe mask built in NewShow and stores it in the console settings.
            // Example: with WipeDmxSettings false the mask is All with the DmxSettings bit
            // cleared.
            AcwShowParts parts;
            if (WipeDmxSettings)
            {
                parts = AcwShowParts.All;
            }
            else
            {
                parts = AcwShowParts.All & ~AcwShowParts.DmxSettings;
            }
            // Reads UserSettings without a check, so UserSettings must be assigned before this
            // property changes.
            UserSettings.ConsoleSettings.NewShowOptions = parts;
        }

        [MenuAction("NewShow", typeof(StringHandler))]
        public void NewShow(string showName)
        {
            // Clearing LoadError lets UpdateLoadState copy the engine's state again.
            LoadError = false;

            string parentPath = LocalShowDataPath.Path;

            // The new show's directory is under the local show data path but is tagged with the
            // engine's device id, not "LocalDevice". Example: name "Gig" gives the path <data
            // path>\Gig on the engine device.
            var info = new NewShowInformation()
            {
                Show = new AcwShowInformation()
                {
                    Name = showName,
                    ShowDirectory = new AcwPathDeviceKey(Path.Combine(parentPath, showName), titanEngine.DeviceInfo.Id)
                }
            };

            if (WipeDmxSettings)
            {
                info.WipeOptions = AcwShowParts.All;
            }
            else
            {
                info.WipeOptions = AcwShowParts.All & ~AcwShowParts.DmxSettings;
            }
            
            // Every saved version of a show with the same name under the local data path is
            // deleted before the new show is created, so reusing a name discards its earlier
            // files.
            DeleteExistingVersions(showName, LocalShowDataPath);

            // The outcome arrives later through the BeforeNew, New, AfterNew or NewError
            // callbacks, not from this call.
            TitanShow.NewShow(info, Session.ClientId);
        }

        /// <summary>
        /// Lets OnNewFinished queue NewShowWorkItem together with its NewShowInformation argument.
        /// </summary>
        private delegate void NewShowHandler(NewShowInformation info);

        #endregion

        #region Saving Shows

        [MenuAction("SaveShow", typeof(StringStringPathDeviceKeyHandler))]
        public void SaveShow(string showName, string tag, AcwPathDeviceKey directory)
        {
            // Only null or empty names are rejected here. A whitespace-only name passes and is
            // used as a directory name.
            if (string.IsNullOrEmpty(showName))
            {
                throw new ObvolinMenuErrorReportException("Show name can not be empty! Please enter a show name.");
            }

            // Example: directory "D:\Titan\Show Files" and name "Gig" give "D:\Titan\Show
            // Files\Gig".
            string dataPath = Path.Combine(directory.Path, showName);
            // Roles not listed below fall through without saving anything.
            switch (Session.Role)
            {
                case AcwShowSectionRoles.Client:
                    // A client asks the engine to write straight into the chosen directory.
                    TitanShow.SaveShowIntoDirectory(showName, tag, dataPath, Session.ClientId);
                    break;

                case AcwShowSectionRoles.InventController:
                case AcwShowSectionRoles.OutputController:
                case AcwShowSectionRoles.Controller:
                    // For a local target the engine saves into its own default directory and then
                    // streams the zip back; titanShow_ClientStreamSaveFinished writes the received
                    // file to this machine.
                    if (directory.DeviceId == "LocalDevice")
                    {
                        //we need the actual locations so we can pass the zip from titannet-local up to titannet-remote
                        var serverDataPath = Path.Combine(titanEngine.DeviceInfo.DefaultShowDirectory, showName);
                        var tempDataPath = string.Empty;
                        try
                        {
                            if (tag == "QuickSave")
                            {
                                // QuickSave numbers must be free both locally and on the engine,
                                // so the larger of the two free ids is used. Example: local next
                                // id 3 and engine next id 5 give "Gig [QuickSave] [5]".
                                var nextIdInDirectory = AcwShowInformation.FindNextFreeId(directory);
                                var quickShowTagFreeId = TitanShow.GetNextQuickSaveTagFreeId(serverDataPath);
                                tempDataPath = string.Format("{0} [{1}] [{2}]", showName, tag, Math.Max(nextIdInDirectory, quickShowTagFreeId));
                            }
                            else
                            {
                                tempDataPath = AcwShowInformation.GetNextShowName(directory, showName, tag, true);
                            }

                            // The local file becomes <directory>\<show>\<generated name>.d4z, for
                            // example "...\Gig\Gig [QuickSave] [5].d4z".
                            var saveZipPath = Path.Combine(dataPath, tempDataPath) + ".d4z";
                            TitanShow.SaveShowAndStreamToClientAsync(serverDataPath, showName, tempDataPath, saveZipPath, Session.ClientId);
                        }
                        catch (TimeoutException e)
                        {
                            // A timeout is reported as a critical menu warning and is not
                            // rethrown, so the menu action returns normally.
                            var titanWarning = new ObvolinMenuShowReportException("Failed to save the show. Timed out waiting for server to respond.", e);
                            ExceptionManager.LogException(titanWarning, TraceEventType.Critical);
                        }
                    }
                    else if (directory.DeviceId == titanEngine.DeviceInfo.Id)
                    {
                        TitanShow.SaveShowIntoDirectory(showName, tag, dataPath, Session.ClientId);
                    }
                    break;
            }

        }

        [MenuAction("SaveAutoSave", typeof(VoidHandler))]
        public void SaveAutoSave()
        {
            TitanShow.SaveAutoSave(Session.ClientId);
        }

        #endregion

        #region Loading Shows

        /// <summary>
        /// These delegate types give the MenuAction attributes the parameter shapes of their
        /// actions; for example, ShowsListHandler matches ShowsList(bool).
        /// </summary>
        private delegate string GetStringHandler();
        public delegate void StringPathDeviceKeyHandler(string showname, AcwPathDeviceKey pathDevice);
        public delegate void StringStringPathDeviceKeyHandler(string showname, string tag, AcwPathDeviceKey pathDevice);
        public delegate void PathDeviceKeyHandler(AcwPathDeviceKey pathDevice);
        private delegate List<MenuItem> ShowsListHandler(bool includeBinary);

        [MenuAction("LoadShow", typeof(PathDeviceKeyHandler))]
        public void LoadShow(AcwPathDeviceKey showPath)
        {
            // Builds the default part mask and file type from the menu options, then uses the
            // three-argument overload.
            LoadError = false;

            AcwShowParts parts = AcwShowParts.All;
            if (!LoadDmxSettings)
            {
                // Example: with LoadDmxSettings false the mask is All with the DmxSettings bit
                // cleared, so the loaded show leaves the current DMX settings in place.
                parts = parts & ~AcwShowParts.DmxSettings;
            }

            // ForceLoadXML limits the load to XML show files. Otherwise either XML or binary is
            // accepted.
            AcwTitanShowFileType loadType = ForceLoadXML ? AcwTitanShowFileType.ShowXml : AcwTitanShowFileType.ShowXmlOrBinary;

            LoadShow(showPath, parts, loadType);
        }

        [MenuProperty("CurrentlySelectedShow")]
        private readonly MenuProperty<string> currentlySelectedShow = new MenuProperty<string>(string.Empty);

        public string CurrentlySelectedShow
        {
            get
            {
                return currentlySelectedShow.Value;
            }
            set
            {
                currentlySelectedShow.Value = value;
            }
        }

        [MenuProperty("LoadShow.LoadDmxSettings")]
        private readonly MenuProperty<bool> loadDmxSettings = new MenuProperty<bool>(true);

        public bool LoadDmxSettings
        {
            get
            {
                return loadDmxSettings.Value;
            }
            set
            {
                loadDmxSettings.Value = value;
            }
        }

        [MenuProperty("LoadShow.ForceLoadXML")]
        private readonly MenuProperty<bool> forceLoadXML = new MenuProperty<bool>(false);

        public bool ForceLoadXML
        {
            get
            {
                return forceLoadXML.Value;
            }
            set
            {
                forceLoadXML.Value = value;
            }
        }

        public void LoadShow(AcwPathDeviceKey pathDevice, AcwShowParts parts, AcwTitanShowFileType loadType)
        {
            // Cleared here as well, because this overload can be called directly without going
            // through the menu action.
            LoadError = false;
            ObvolinLifecycleLogEntry entry = new ObvolinLifecycleLogEntry(
                    ApplicationLifecycleEvents.Loading,
                    "Request Titan to load show");
            // Records the full requested path, not just the show name, under the "ShowName" key.
            entry.Data["ShowName"] = pathDevice.Path;
            ExceptionManager.Manager.RecordException(
                entry,
                TraceEventType.Warning);

            switch (Session.Role)
            {
                case AcwShowSectionRoles.Client:
                    // A client asks the engine to load the absolute path itself, whatever device
                    // the path is tagged with.
                    TitanShow.LoadShowAbsolutePath(pathDevice.Path, parts, loadType, Session.ClientId);
                    break;

                case AcwShowSectionRoles.InventController:
                case AcwShowSectionRoles.OutputController:
                case AcwShowSectionRoles.Controller:
                    // Paths on the engine's device are loaded by the engine in place. Any other
                    // device id, such as "LocalDevice", means the file is on this machine and must
                    // be streamed.
                    if (pathDevice.DeviceId == titanEngine.DeviceInfo.Id)
                    {
                        TitanShow.LoadShowAbsolutePath(pathDevice.Path, parts, loadType, Session.ClientId);
                    }
                    else
                    {
                        //we need the actual locations so we can pass the zip from titannet-local up to titannet-remote
                        Action sendShowToLoad = () =>
                        {
                            // The local file stays open for the whole send, because the request
                            // hands the open stream to the streaming client.
                            using (var fs = File.OpenRead(pathDevice.Path))
                            {
                                // If the path parses as a known version file, its own FileType
                                // replaces the requested loadType. The lambda captures loadType,
                                // so this assignment changes the value used in the request.
                                if (AcwShowVersionInformation.TryParse(pathDevice, out AcwShowVersionInformation versionFile))
                                {
                                    loadType = versionFile.FileType;
                                }
                                var content = new LoadShowFileRequest
                                {
                                    Parts = parts,
                                    LoadType = loadType,
                                    ClientId = Session.ClientId,
                                    FileContents = fs
                                };
                                var fileSends = new List<Task>() { FileStreaming.SendShowToLoadAsync(content) };
                                // Waits up to LoadShowTimeout (15 minutes). WaitAll with a timeout
                                // returns false instead of throwing, and its result is not
                                // checked.
                                Task.WaitAll(fileSends.ToArray(), (int)LoadShowTimeout.TotalMilliseconds);
                            }
                        };
                        // The send runs as an action handed to UniqueInvoke with key 1, not on the
                        // caller's thread.
                        UniqueInvoke(1, sendShowToLoad);
                    }
                    break;
            }
        }

        [MenuAction("RetryLoadShow", typeof(VoidHandler))]
        public void RetryLoadShow()
        {
            // Cleared before reading LoadState, so the retry can update state again afterwards.
            LoadError = false;
            // The flag passed to ReloadTitanNetErrorShow is true only when LoadState is LoadError;
            // the two branches differ only in this flag and the log text.
            if (LoadState == LoadStates.LoadError)
            {
                ObvolinLifecycleLogEntry entry = new ObvolinLifecycleLogEntry(
                    ApplicationLifecycleEvents.Loading,
                    "Request Titan to load show for TitanNet Startup recovery");
                ExceptionManager.Manager.RecordException(
                    entry,
                    TraceEventType.Warning);

                TitanShow.ReloadTitanNetErrorShow(true, Session.ClientId);
            }
            else
            {
                ObvolinLifecycleLogEntry entry = new ObvolinLifecycleLogEntry(
                    ApplicationLifecycleEvents.Loading,
                    "Request Titan to load show for TitanNet Error recovery");
                ExceptionManager.Manager.RecordException(
                    entry,
                    TraceEventType.Warning);

                TitanShow.ReloadTitanNetErrorShow(false, Session.ClientId);
            }
        }

        [MenuAction("ResetNewShow", typeof(VoidHandler))]
        public void ResetNewShow()
        {
            // Also turns off DMX loading for later LoadShow calls, because that menu property
            // stays false after this call.
            LoadDmxSettings = false;

            // Unlike NewShow, this wipes every part including DMX, whatever WipeDmxSettings says,
            // and does not delete earlier files of the placeholder show.
            TitanShow.NewShow(new NewShowInformation()
            {
                WipeOptions = AcwShowParts.All,
                Show = new AcwShowInformation()
                {
                    Name = "Unsaved Show",
                    ShowDirectory = new AcwPathDeviceKey(Path.Combine(LocalShowDataPath.Path, "Unsaved Show"), titanEngine.DeviceInfo.Id)
                }
            }, Session.ClientId);
        }

        #endregion

        #region ShowList

        /// <summary>
        /// Keyed by show name. RefreshShowList replaces the whole dictionary, and the DoesShow*
        /// queries and ShowVersionList read it between refreshes.
        /// </summary>
        private Dictionary<string, AcwShowInformation> shows = new Dictionary<string, AcwShowInformation>();

        /// <summary>
        /// Rewrites extensions into display suffixes anywhere in the name, not only at the end.
        /// Examples: "Gig.d4z" → "Gig", "Gig.d4b" → "Gig (Binary)", "Gig AutoSave.d4b" → "Gig
        /// AutoSave", "Gig.shw" → "Gig (XML)".
        /// </summary>
        private static string ReformatShowFileExtension(string name)
        {
            name = name.Replace(".d4z", "");
            if (name.Contains("AutoSave"))
            {
                name = name.Replace(".d4b", "");
            }
            else
            {
                name = name.Replace(".d4b", " (Binary)");
            }
            name = name.Replace(".shw", " (XML)");

            return name;
        }

        [MenuAction("ShowList", typeof(ShowsListHandler))]
        public List<MenuItem> ShowsList(bool includeBinary)
        {
            // Refreshes the cache first, so each call rescans the drives under CurrentPath.
            RefreshShowList(includeBinary);
            // One reference time is shared by every item so all the relative captions are measured
            // from the same moment.
            var refrenceTime = DateTime.Now;
            // Shows are ordered newest first by the time stamp of their latest version.
            return shows.Values
                .OrderByDescending(s => s.LatestVersion.TimeStamp)
                .Select(show => ShowMenuItem(refrenceTime, show))
                .ToList();
        }

        private static MenuItem ShowMenuItem(DateTime refrenceTime, AcwShowInformation show)
        {
            var latestVersion = show.LatestVersion;
            var naturalTime = TimeFunctions.GetNaturalLanguageModifiedTime(latestVersion.TimeStamp, refrenceTime);
            // Example caption: "Gig\n[<relative time>]". The item's Tag is the bare show name,
            // which the name and version queries use as the cache key.
            var caption = string.Format("{0}\n[{1}]", show.Name, naturalTime);
            MenuItem item = new MenuItem(show.Name, caption, caption);
            item.Tag = show.Name;
            // The description adds the absolute date and time to the relative one.
            item.Description = string.Format("{0}\n[{1} - {2} {3}]", show.Name, naturalTime, latestVersion.TimeStamp.ToShortDateString(), latestVersion.TimeStamp.ToShortTimeString());
            item.SortIndex = 100;
            return item;
        }

        [MenuAction("ShowVersionList", typeof(MenuItemsStringHandler))]
        public List<MenuItem> ShowVersionList(string showName)
        {
            // Uses the cache as it stands without refreshing. An unknown name gives an empty list,
            // not null.
            if (shows.TryGetValue(showName, out AcwShowInformation showInfo))
            {
                var refrenceTime = DateTime.Now;
                // Keeps only versions whose type flags overlap the XML-or-binary mask, newest
                // first.
                return showInfo.VersionsInReverseDateOrder
                    .Where(v => (v.FileType & AcwTitanShowFileType.ShowXmlOrBinary) > 0)
                    .Select(v => ShowVersionMenuItem(v, refrenceTime))
                    .ToList();
            }
            
            return new List<MenuItem>();
            
        }

        private static MenuItem ShowVersionMenuItem(AcwShowVersionInformation version, DateTime referenceTime)
        {
            var naturalTime = TimeFunctions.GetNaturalLanguageModifiedTime(version.TimeStamp, referenceTime);
            // The version's tag is shown when it has one; otherwise the show name is shown.
            var caption = string.Format("{0}\n[{1}]", string.IsNullOrWhiteSpace(version.Tag) ? version.ShowName : version.Tag, naturalTime);
            // The item id is the path-device string and the Tag is the AcwPathDeviceKey itself,
            // which the PathDeviceKeyHandler load action takes.
            var item = new MenuItem(version.PathDevice.ToString(), caption, caption);
            item.SortIndex = 100;
            item.Tag = version.PathDevice;
            item.Description = string.Format("{0} - {1}\n[{2} - {3} {4}]", version.Tag, version.ShowName, naturalTime, version.TimeStamp.ToShortDateString(), version.TimeStamp.ToShortTimeString());

            return item;
        }

        [MenuAction("RefreshShowList", typeof(BooleanHandler))]
        public void RefreshShowList(bool includeBinary)
        {
            // Replaces the cache wholesale, so shows no longer found disappear from every later
            // query.
            shows = DiscoverShows(CurrentPath, includeBinary);
        }

        private Dictionary<string, AcwShowInformation> DiscoverShows(AcwPathDeviceKey key, bool includeBinary)
        {
            // Keyed by show name so versions found on different drives under the same name merge
            // into one entry.
            var discoveredShowsByEndTitle = new Dictionary<string, AcwShowInformation>();

            // Includes the engine drive (ignoreMaster false), so engine shows are found when the
            // key matches it or is All.
            foreach (TitanShowFileDirectory drive in GetDrives(false))
            {
                if (key == AcwPathDeviceKey.All || key.Equals(drive.PathDevice))
                {
                    DiscoverShows(drive, discoveredShowsByEndTitle);
                }
            }

            var emptyShows = new List<string>();
            foreach (var show in discoveredShowsByEndTitle)
            {
                // Versions of type NotSupported or None are always dropped, whatever includeBinary
                // is.
                show.Value.Versions.RemoveAll(v => v.FileType == AcwTitanShowFileType.NotSupported || v.FileType == AcwTitanShowFileType.None);
                if (!includeBinary) //don't include binary d4b files in this mode (used only for delete version list)
                {
                    show.Value.Versions.RemoveAll(v => v.FileType == AcwTitanShowFileType.ShowBinary);
                }
                // Shows left with no versions are collected here and removed afterwards, because a
                // dictionary cannot be changed while it is being enumerated.
                if (show.Value.Versions.Count == 0)
                {
                    emptyShows.Add(show.Key);
                }
            }
            foreach (string emptyShowKey in emptyShows)
            {
                discoveredShowsByEndTitle.Remove(emptyShowKey);
            }
            return discoveredShowsByEndTitle;
        }

        /// <summary>
        /// Combined with each removable or network drive root in GetDrives, and stripped from drive
        /// paths in DiscoverShows to find parent folders.
        /// </summary>
        public static string TitanShowFilePath = Path.Combine("Titan", "Show Files");
        /// <summary>
        /// The second folder segment tried when DiscoverShows looks for shows one level up.
        /// </summary>
        private const string ShowBackupFilePath = "Show Files";

        public void DiscoverShows(TitanShowFileDirectory drive, Dictionary<string, AcwShowInformation> discoveredShows)
        {
            // A drive on the engine's device is read from the engine. Any other drive is read from
            // the local file system.
            if (drive.PathDevice.DeviceId == titanEngine.DeviceInfo.Id)
            {
                IAsyncResult result = null;
                try
                {
                    // Begin is followed straight away by End, so the call blocks until the engine
                    // answers.
                    result = TitanShow.BeginGetServerShowsAsync(null, null);
                    var serverShows = TitanShow.EndGetServerShowsAsync(result);
                    foreach (AcwShowInformation showInfo in serverShows)
                    {
                        foreach (AcwShowVersionInformation version in showInfo.Versions)
                        {
                            // Shifts each engine time stamp onto this machine's clock by
                            // subtracting the session's server time offset, so sorting and
                            // relative times compare like with like.
                            version.TimeStamp = version.TimeStamp - Session.ServerTimeOffset;
                            AcwShowInformation.AddVersionToShows(version, discoveredShows);
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Error);
                    // Unlike the local branch, engine failures are logged and rethrown as a menu
                    // error, which aborts the whole discovery.
                    throw new ObvolinMenuErrorReportException("Failed to Get Server shows");
                }
            }
            else
            {
                string currentDrive = drive.PathDevice.Path;
                var searchRoots = new List<string>();

                try
                {
                    // Searches the drive path and all of its subdirectories. A failure is logged,
                    // and the search continues with the parent folders.
                    AcwShowInformation.DiscoverShows(currentDrive, SearchOption.AllDirectories, "LocalDevice", discoveredShows);
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Error);
                }
                finally
                {
                    // Added in finally so a failed root is not searched again by the segment loop
                    // below.
                    searchRoots.Add(currentDrive);
                }

                var pathSegmentsToTry = new[] { TitanShowFilePath, ShowBackupFilePath };
                foreach (string segment in pathSegmentsToTry)
                {
                    // Example: "E:\Titan\Show Files" stripped of "Titan\Show Files" gives "E:\",
                    // and stripped of "Show Files" gives "E:\Titan\". Each is searched at top
                    // level only. If a segment is absent, the path is unchanged and searchRoots
                    // skips it.
                    var pathWithSegment = currentDrive.Replace(segment, string.Empty);
                    if (Directory.Exists(pathWithSegment) && !searchRoots.Contains(pathWithSegment))
                    {
                        try
                        {
                            AcwShowInformation.DiscoverShows(pathWithSegment, SearchOption.TopDirectoryOnly, "LocalDevice", discoveredShows);
                        }
                        catch (Exception e)
                        {
                            ExceptionManager.LogException(e, TraceEventType.Error);
                        }
                        finally
                        {
                            searchRoots.Add(pathWithSegment);
                        }
                    }
                }
            }
        }

        #endregion

        #region Show Name and Path

        [MenuProperty("ShowName")]
        private readonly MenuProperty<string> showName = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// Starts at the "Unsaved Show" placeholder; UpdateShowNameValid treats that value as
        /// invalid.
        /// </summary>
        [MenuProperty("SaveShowName")]
        private readonly MenuProperty<string> saveShowName = new MenuProperty<string>("Unsaved Show");

        [MenuProperty("ShowNameValid")]
        private readonly MenuProperty<bool> showNameValid = new MenuProperty<bool>(false);

        /// <summary>
        /// Starts Empty. InitialiseShow and SetCurrentPathToShowDataPath point it at the local show
        /// data path, and RefreshShowList searches it.
        /// </summary>
        [MenuProperty("CurrentPath")]
        private readonly MenuProperty<AcwPathDeviceKey> currentPath = new MenuProperty<AcwPathDeviceKey>(AcwPathDeviceKey.Empty);

        [MenuProperty("CurrentFiles")]
        private readonly MenuProperty<List<MenuItem>> currentFiles = new MenuProperty<List<MenuItem>>(new List<MenuItem>());

        [MenuAction("UpdateShowName", typeof(VoidHandler))]
        public void UpdateShowName()
        {
            // A browse path that no longer exists on disk, such as a removed drive, falls back to
            // the local data path. AcwPathDeviceKey.All is exempt because it names no single
            // directory.
            if (!Directory.Exists(CurrentPath.Path) && CurrentPath != AcwPathDeviceKey.All)
            {
                CurrentPath = LocalShowDataPath;
                // The default drive item, when one is set, is re-highlighted against the new path.
                if (defaultDriveMenuItem != null)
                {
                    defaultDriveMenuItem.Highlight = (AcwPathDeviceKey)defaultDriveMenuItem.Tag == CurrentPath;
                }
            }

            // Get shows and the current show name
            if (TitanShow != null)
            {
                AcwShowInformation show = TitanShow.CurrentShow;
                if (show != null && show.Name != null)
                {
                    string showName = show.Name;
                    // Example: "Gig.d4z" becomes "Gig". All three extensions are removed wherever
                    // they appear in the name.
                    showName = showName.Replace(".d4z", "");
                    showName = showName.Replace(".shw", "");
                    showName = showName.Replace(".d4b", "");

                    ShowName = showName;
                    // SaveShowName follows ShowName only when the engine reports a named show.
                    // With no show it keeps its previous value while ShowName is cleared.
                    SaveShowName = ShowName;
                }
                else
                {
                    ShowName = string.Empty;
                }
            }
            else
            {
                ShowName = string.Empty;
            }

            // Computed after every branch, so ShowNameEmpty always matches the ShowName just set.
            ShowNameEmpty = string.IsNullOrEmpty(ShowName);
        }

        public string ShowName
        {
            get
            {
                return showName.Value;
            }
            set
            {
                showName.Value = value;
            }
        }

        public string SaveShowName
        {
            get
            {
                return saveShowName.Value;
            }
            set
            {
                saveShowName.Value = value;
            }
        }

        public bool ShowNameValid
        {
            get
            {
                return showNameValid.Value;
            }
            set
            {
                showNameValid.Value = value;
            }
        }

        [MenuAction("UpdateShowNameValid", typeof(VoidHandler))]
        public void UpdateShowNameValid()
        {            
            // Saving is allowed only when neither name is the placeholder and a show name is
            // present.
            if (SaveShowName == "Unsaved Show" || 
                ShowName == "Unsaved Show" || 
                ShowNameEmpty)
            {
                ShowNameValid = false;
                return;
            }

            ShowNameValid = true;
        }

        public AcwPathDeviceKey CurrentPath
        {
            get
            {
                return currentPath.Value;
            }
            set
            {
                currentPath.Value = value;
            }
        }

        public List<MenuItem> CurrentFiles
        {
            get
            {
                return currentFiles.Value;
            }
            set
            {
                currentFiles.Value = value;
            }
        }

        [MenuAction("SelectNext", typeof(VoidHandler))]
        public void SelectNext()
        {
            var previousIndex = 0;
            // Finds the item whose reformatted Tag equals ShowName. With no match, selection
            // starts at index 0.
            var previousHighlight = CurrentFiles.Find(item => ReformatShowFileExtension(item.Tag.ToString()) == ShowName);

            if (previousHighlight != null)
            {
                previousIndex = CurrentFiles.IndexOf(previousHighlight) + 1;
            }

            // Example: items A, B, C with ShowName "B" move to index 2 and select "C". At "C" the
            // index becomes 3 and nothing changes.
            if (CurrentFiles.Count > previousIndex)
            {
                ShowName = ReformatShowFileExtension((string)CurrentFiles[previousIndex].Tag);
            }
        }

        [MenuAction("SelectPrevious", typeof(VoidHandler))]
        public void SelectPrevious()
        {
            // Starts at -1, so with no match the selection stays as it is.
            var previousIndex = -1;
            var previousHighlight = CurrentFiles.Find(item => ReformatShowFileExtension(item.Tag.ToString()) == ShowName);

            if (previousHighlight != null)
            {
                previousIndex = CurrentFiles.IndexOf(previousHighlight) - 1;
            }

            // Example: items A, B, C with ShowName "B" select "A". At "A" the index becomes -1 and
            // nothing changes.
            if (previousIndex >= 0)
            {
                ShowName = ReformatShowFileExtension((string)CurrentFiles[previousIndex].Tag);
            }
        }

        #endregion

        #region DriveList

        // Drives List

        [MenuAction("DriveList")]
        public List<MenuItem> DrivesList(bool ignoreMaster)
        {
            // With ignoreMaster true the engine drive is left out. Items come from driveItemCache,
            // so the same MenuItem is returned for a path on every call.
            List<MenuItem> driveItems = new List<MenuItem>();

            foreach(TitanShowFileDirectory drive in GetDrives(ignoreMaster))
            {
                AddDriveItem(driveItems, drive);
            }

            return driveItems;
        }

        [MenuAction("DriveListOneSelected")]
        public List<MenuItem> DriveListOneSelected(bool ignoreMaster, AcwPathDeviceKey selectedDrive)
        {
            // Each item's Highlight already reflects CurrentPath from AddDriveItem. The selected
            // drive is highlighted in addition, so two items can be highlighted at once.
            List<MenuItem> driveItems = DrivesList(ignoreMaster);
            
            if (selectedDrive != null)
            {
                // Match uses the == operator of AcwPathDeviceKey; only the first match is
                // highlighted.
                var selectedDriveMenu = driveItems.Where(drive => (AcwPathDeviceKey)drive.Tag == selectedDrive);
                if (selectedDriveMenu.Count() > 0)
                {
                    selectedDriveMenu.First().Highlight = true;
                }
            }

            return driveItems;
        }


        public IEnumerable<TitanShowFileDirectory> GetDrives(bool ignoreMaster)
        {
            // The local show data path always comes first, labelled as the internal drive,
            // whatever the role or flags.
            var drives = new List<TitanShowFileDirectory>();
            drives.Add(new TitanShowFileDirectory()
            {
                PathDevice = LocalShowDataPath,
                Label = "Internal\nHardDrive",
                Type = DriveType.Fixed
            });
            if (!ignoreMaster)
            {
                // The engine's show directory is offered only to non-client roles and only when
                // ignoreMaster is false.
                if (Session.Role != AcwShowSectionRoles.Client)
                {
                    drives.Add(new TitanShowFileDirectory()
                    {
                        PathDevice = new AcwPathDeviceKey(titanEngine.DeviceInfo.DefaultShowDirectory, titanEngine.DeviceInfo.Id),
                        Label = titanEngine.DeviceLegend,
                        Type = DriveType.Network
                    });
                }
            }
            try
            {
                foreach (DriveInfo currentDrive in DriveInfo.GetDrives())
                {
                    try
                    {
                        // Drives named in the console's IgnoreDrives list, and drives that are not
                        // ready, are skipped. This reads UserSettings, which must be assigned.
                        if (!UserSettings.ConsoleSettings.IgnoreDrives.Contains(currentDrive.Name) && currentDrive.IsReady)
                        {
                            var td = new TitanShowFileDirectory();
                            // Example: drive "E:\" gives "E:\Titan\Show Files" tagged
                            // "LocalDevice".
                            td.PathDevice = new AcwPathDeviceKey(Path.Combine(currentDrive.Name, TitanShowFilePath), "LocalDevice");
                            td.Type = currentDrive.DriveType;
                            switch (currentDrive.DriveType)
                            {
                                case DriveType.Network:
                                    td.Label = FormatDriveCaption(currentDrive, "Network Disk");
                                    break;
                                case DriveType.Removable:
                                    td.Label = FormatDriveCaption(currentDrive, "Removable Disk");
                                    break;
                                default:
                                    // Drive types other than network and removable, such as fixed
                                    // disks, are skipped; continue here moves on to the next
                                    // drive.
                                    continue;

                            }
                            drives.Add(td);
                        }
                    }
                    catch (IOException e)
                    {
                        // Can not see this disk
                        ExceptionManager.LogException(e, TraceEventType.Warning);
                    }
                }
            }
            catch (IOException e)
            {
                // Can not see any disks
                ExceptionManager.LogException(e, TraceEventType.Warning);
            }
            catch (UnauthorizedAccessException e)
            {
                // Can not see any disks
                ExceptionManager.LogException(e, TraceEventType.Warning);
            }

            // Returned in insertion order: local data path, then the engine drive if added, then
            // the external drives in the order the system lists them.
            return drives;
        }

        private string FormatDriveCaption(DriveInfo drive, string typeName)
        {
            string label = drive.VolumeLabel;
            // Example: a removable drive with label "USB" gives "Removable Disk\nUSB". With no
            // label it gives "Removable Disk\nE:\".
            return string.Format("{0}\n{1}", typeName, string.IsNullOrEmpty(label) ? drive.Name : label);
        }

        private MenuItem AddDriveItem(List<MenuItem> driveItems, TitanShowFileDirectory drive)
        {
            MenuItem item;
            AcwPathDeviceKey drivePath = drive.PathDevice;
            // The label is taken only when a path is first seen. Later calls reuse the cached item
            // with its original caption.
            if (!driveItemCache.TryGetValue(drivePath, out item))
            {
                item = new MenuItem(drivePath.ToString(), drivePath.ToString(), drive.Label);
                item.Tag = drivePath;
                driveItemCache.Add(drivePath, item);
            }

            // Cached items are reused, so their old event subscriptions are cleared before the
            // item is returned again.
            item.ClearEvents();
            item.Highlight = (AcwPathDeviceKey)item.Tag == CurrentPath;
            driveItems.Add(item);
            return item;
        }

        private MenuItem defaultDriveMenuItem = null;
        /// <summary>
        /// Maps each drive path seen so far to its MenuItem, so repeated drive lists return the
        /// same objects.
        /// </summary>
        private Dictionary<AcwPathDeviceKey, MenuItem> driveItemCache = new Dictionary<AcwPathDeviceKey, MenuItem>();

        #endregion

        #region Monitoring Show Loading

        [MenuProperty("LoadState")]
        private readonly MenuProperty<LoadStates> loadState = new MenuProperty<LoadStates>(LoadStates.Idle);

        /// <summary>
        /// How should the Load Show method wait for the Loading to complete
        /// </summary>
        readonly TimeSpan LoadShowTimeout = TimeSpan.FromMinutes(15);

        /// <summary>
        /// How often should the Load Show method wait for the Loading to complete
        /// </summary>
        readonly TimeSpan DefaultPollTime = TimeSpan.FromMilliseconds(900);

        public LoadStates LoadState
        {
            get
            {
                return loadState.Value;
            }
            set
            {
                loadState.Value = value;
            }
        }

        public void UpdateLoadState()
        {
            try
            {
                // While LoadError is set, the engine's state is not copied, so LoadState keeps its
                // current value until ClearError, NewShow, LoadShow or RetryLoadShow clears the
                // flag.
                if (LoadError)
                {
                    return;
                }

                if (TitanShow != null)
                {
                    // No change is made while the engine client is absent.
                    LoadState = TitanShow.LoadState;
                }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
        }


        private void WaitUntilShowStopsLoading()
        {
            // Starts unset. The polling callback sets it once loading is over, and the calling
            // thread waits on it.
            ManualResetEvent loadedShowEvent = new ManualResetEvent(false);

            // Set up our polling thread
            Timer pollingTimer = new Timer((status) =>
                {
                    try
                    {
                        // A missing engine client, or a load error, also counts as stopped, so the
                        // wait ends instead of running out the timeout.
                        if (TitanShow != null && !LoadError)
                        {
                            LoadStates loadState = TitanShow.LoadState;
                            if (loadState == LoadStates.Loading)
                            {
                                loadedShowEvent.Reset();
                            }
                            else
                            {
                                loadedShowEvent.Set();
                                // The final engine state is published only when loading has
                                // stopped.
                                LoadState = loadState;
                            }
                        }
                        else
                        {
                            loadedShowEvent.Set();
                        }
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e, TraceEventType.Error);
                    }
                });

            try
            {
                // Polls every 900 ms, with the first poll after 900 ms.
                pollingTimer.Change(DefaultPollTime, DefaultPollTime);
                // Blocks the calling thread for up to 15 minutes.
                if (!loadedShowEvent.WaitOne(LoadShowTimeout))
                {
                    throw new TimeoutException("The Load Show action is taking too much time. Please try again.");
                }
            }
            catch (TimeoutException te)
            {
                // The timeout is logged and turned into the finish and timeout events, and is not
                // rethrown, so the caller continues as if loading had ended.
                ExceptionManager.LogException(te, TraceEventType.Error);
                Provider.FireEvent("Show.LoadFinished");
                Provider.FireEvent("Show.ConnectToEngineTimeOut");
            }
            finally
            {
                // The timer is stopped before disposal so it is not scheduled again.
                pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                pollingTimer.Dispose();
            }
        }

        #endregion

        #region Autosave

        [MenuProperty("AutoSave.Enabled")]
        private readonly MenuProperty<bool> autoSaveEnabled = new MenuProperty<bool>(false);

        public bool AutoSaveEnabled
        {
            get
            {
                return autoSaveEnabled.Value;
            }
            set
            {
                autoSaveEnabled.Value = value;
            }
        }

        [MenuPropertyChanged("AutoSave.Enabled")]
        private void ShowController_AutosaveValueChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs args = e as ActionParameterChangedEventArgs;
            // Only changes not authored by Owner reach the engine. RefreshProperties writes with
            // Owner, so its defaults stay local. The same check is used by every property handler
            // below.
            if (TitanShow != null && args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                TitanShow.AutoSaveEnabled = AutoSaveEnabled;
            }
        }

        [MenuProperty("AutoSave.Duration")]
        private readonly MenuProperty<int> autoSaveDuration = new MenuProperty<int>(0);

        public int AutoSaveDuration
        {
            get
            {
                return autoSaveDuration.Value;
            }
            set
            {
                autoSaveDuration.Value = value;
            }
        }

        [MenuPropertyChanged("AutoSave.Duration")]
        private void ShowController_AutosaveDurationValueChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs args = e as ActionParameterChangedEventArgs;
            if (TitanShow != null && args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                TitanShow.AutoSaveDuration = AutoSaveDuration;
            }
        }

        [MenuProperty("AutoSave.MaxCount")]
        private readonly MenuProperty<int> autoSaveMaxCount = new MenuProperty<int>(5);

        public int AutoSaveMaxCount
        {
            get
            {
                return autoSaveMaxCount.Value;
            }
            set
            {
                // Assigning the current value leaves the property untouched.
                if (value != autoSaveMaxCount.Value)
                {
                    autoSaveMaxCount.Value = value;
                }
            }
        }

        [MenuPropertyChanged("AutoSave.MaxCount")]
        private void OnAutoSaveMaxCountChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs args = e as ActionParameterChangedEventArgs;
            if (TitanShow != null && args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                TitanShow.AutoSaveMaxCount = AutoSaveMaxCount;
            }
        }

        /// <summary>
        /// Pulls the engine's autosave settings into the menu properties. Without an engine client
        /// it uses the same defaults as RefreshProperties: enabled, 30 and 5.
        /// </summary>
        [MenuAction("AutoSave.Update", typeof(VoidHandler))]
        public void UpdateAutoSave()
        {
            if (TitanShow != null)
            {
                AutoSaveEnabled = TitanShow.AutoSaveEnabled;
                AutoSaveDuration = TitanShow.AutoSaveDuration;
                AutoSaveMaxCount = TitanShow.AutoSaveMaxCount;
            }
            else
            {
                AutoSaveEnabled = true;
                AutoSaveDuration = 30;
                AutoSaveMaxCount = 5;
            }
        }

        #endregion

        #region Show Lock

        [MenuProperty("LockStartUpShowFile")]
        private readonly MenuProperty<bool> lockStartUpShowFile = new MenuProperty<bool>(false);

        public bool LockStartUpShowFile
        {
            get
            {
                return lockStartUpShowFile.Value;
            }
            set
            {
                lockStartUpShowFile.Value = value;
            }
        }

        [MenuPropertyChanged("LockStartUpShowFile")]
        private void ShowController_LockShutdownFileValueChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs args = e as ActionParameterChangedEventArgs;
            if (TitanShow != null && args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                TitanShow.LockStartUpShowFile = LockStartUpShowFile;
            }
        }

        [MenuAction("CreateAndLockStartUpShow")]
        public void CreateAndLockStartUpShow()
        {
            // Calls the engine without a null check, so it needs a connected session.
            TitanShow.CreateAndLockStartUpShow();
        }

        #endregion

        #region Show Settings

        [MenuProperty("RunStartupPlaybacksEnabled")]
        private readonly MenuProperty<bool> runStartupPlaybacksEnabled = new MenuProperty<bool>(true) { DisplayName = "Run Startup Playbacks" };

        public void UpdateShowSettings()
        {
            if (TitanShow != null)
            {
                // Written with Owner credentials so these engine values are not pushed back to the
                // engine by the change handlers.
                lockStartUpShowFile.SetValue(TitanShow.LockStartUpShowFile, MenuPropertyAuthorCredentials.Owner);
                runStartupPlaybacksEnabled.SetValue(TitanShow.RunStartupPlaybacks, MenuPropertyAuthorCredentials.Owner);
            }
            else
            {
                lockStartUpShowFile.SetValue(false, MenuPropertyAuthorCredentials.Owner);
                runStartupPlaybacksEnabled.SetValue(true, MenuPropertyAuthorCredentials.Owner);
            }
        }

        public bool RunStartupPlaybacksEnabled
        {
            get
            {
                return runStartupPlaybacksEnabled.Value;
            }
            set
            {
                runStartupPlaybacksEnabled.Value = value;
            }
        }

        [MenuPropertyChanged("RunStartupPlaybacksEnabled")]
        private void RunStartupPlaybacksEnabled_ValueChanged(object sender, EventArgs e)
        {
            ActionParameterChangedEventArgs args = e as ActionParameterChangedEventArgs;
            if (TitanShow != null && args != null && args.Author != MenuPropertyAuthorCredentials.Owner)
            {
                TitanShow.RunStartupPlaybacks = RunStartupPlaybacksEnabled;
            }
        }

        #endregion

        #region Network Interface

        /// <summary>
        /// Panel level handling of the server session object
        /// </summary>
        /// 
        #region Panel Session

        public ITitanSession Session
        {
            get
            {
                return session;
            }
            set
            {
                // The old session's handlers are removed before the new ones are added. Assigning
                // the same session again therefore leaves exactly one subscription.
                if (session != null)
                {
                    session.Connected -= OnSessionConnected;
                    session.Disconnected -= OnSessionDisconnected;
                }

                session = value;

                if (session != null)
                {
                    session.Connected += OnSessionConnected;
                    session.Disconnected += OnSessionDisconnected;
                }

                // Every child controller that implements ITitanController receives the same
                // session, including null.
                foreach (Controller controller in childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }

        private ITitanSession session;

        #endregion

        #region Panel Title Client

        protected TitanClientAdaptor<IShow, IShowSectionEvents> ShowClient
        {
            get
            {
                return titanShowClient;
            }
            set
            {
                // Setting the same instance again does nothing. Otherwise the fifteen callback
                // handlers are detached from the old client before being attached to the new one,
                // so a replaced client's events no longer reach this controller.
                if (titanShowClient != value)
                {
                    if (titanShowClient != null)
                    {
                        titanShowClient.CallbackEvents.Load -= OnLoad;
                        titanShowClient.CallbackEvents.LoadError -= OnLoadError;
                        titanShowClient.CallbackEvents.LoadWarning -= CallbackEvents_LoadWarning;
                        titanShowClient.CallbackEvents.LoadFinished -= OnLoadFinished;
                        titanShowClient.CallbackEvents.LoadStarted -= OnLoadStarted;
                        titanShowClient.CallbackEvents.LoadShowProgress -= OnLoadSaveShowProgress;
                        titanShowClient.CallbackEvents.NewError -= OnNewError;
                        titanShowClient.CallbackEvents.BeforeNew -= OnBeforeNew;
                        titanShowClient.CallbackEvents.New -= OnNew;
                        titanShowClient.CallbackEvents.AfterNew -= OnNewFinished;
                        titanShowClient.CallbackEvents.SaveError -= OnSaveError;
                        titanShowClient.CallbackEvents.SaveFinished -= OnSaveFinished;
                        titanShowClient.CallbackEvents.StartupShowFailed -= OnStartupShowFailed;
                        titanShowClient.CallbackEvents.ClientStreamSaveFinished -= titanShow_ClientStreamSaveFinished;
                        titanShowClient.CallbackEvents.StreamingEvent -= show_StreamingEvent;
                    }

                    titanShowClient = value;

                    if (titanShowClient != null)
                    {
                        titanShowClient.CallbackEvents.Load += OnLoad;
                        titanShowClient.CallbackEvents.LoadError += OnLoadError;
                        titanShowClient.CallbackEvents.LoadWarning += CallbackEvents_LoadWarning;
                        titanShowClient.CallbackEvents.LoadFinished += OnLoadFinished;
                        titanShowClient.CallbackEvents.LoadStarted += OnLoadStarted;
                        titanShowClient.CallbackEvents.LoadShowProgress += OnLoadSaveShowProgress;
                        titanShowClient.CallbackEvents.NewError += OnNewError;
                        titanShowClient.CallbackEvents.BeforeNew += OnBeforeNew;
                        titanShowClient.CallbackEvents.New += OnNew;
                        titanShowClient.CallbackEvents.AfterNew += OnNewFinished;
                        titanShowClient.CallbackEvents.SaveError += OnSaveError;
                        titanShowClient.CallbackEvents.SaveFinished += OnSaveFinished;
                        titanShowClient.CallbackEvents.StartupShowFailed += OnStartupShowFailed;
                        titanShowClient.CallbackEvents.ClientStreamSaveFinished += titanShow_ClientStreamSaveFinished;
                        titanShowClient.CallbackEvents.StreamingEvent += show_StreamingEvent;
                    }
                }
            }
        }

        //Streams show data up from remote stores
        private void titanShow_ClientStreamSaveFinished(object sender, ClientStreamSaveFinishedEventArgs args)
        {
            // Only successful saves requested by this client are handled; events with a different
            // ClientId are ignored.
            if (args.Status && args.ClientId == Session.ClientId)
            {
                // GetTempFileName creates an empty file, so the temp file exists even if the
                // download below fails.
                var tempPath = System.IO.Path.GetTempFileName();
                Stream resultStream;
                try
                {
                    resultStream = FileStreaming.GetShow(args.ServerFilePath);
                    using (resultStream)
                    using (FileStream fs = new FileStream(tempPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write))
                    {
                        byte[] data = new byte[65000];
                        int count = 1;
                        // Copies in 65000-byte blocks until Read returns 0. The last pass writes
                        // zero bytes.
                        while (count > 0)
                        {
                            count = resultStream.Read(data, 0, data.Length);
                            fs.Write(data, 0, count);
                            fs.Flush();
                        }
                    }
                }
                catch (IOException e)
                {
                    // Any IOException is reported as a full disk, and the partial temp file is
                    // removed.
                    var titanWarning = new ObvolinMenuShowReportException("Failed to save the show. Disk Full.", e);
                    ExceptionManager.LogException(titanWarning, TraceEventType.Critical);
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                }
                catch (TimeoutException e)
                {
                    var titanWarning = new ObvolinMenuShowReportException("Failed to save the show. Timed out waiting for server to respond.", e);
                    ExceptionManager.LogException(titanWarning, TraceEventType.Critical);
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                }
                if (File.Exists(tempPath))
                {
                    FileInfo testSend = new FileInfo(tempPath);
                    // Only a non-empty download replaces the target. The destination directory is
                    // created if needed, and any existing file is overwritten.
                    if (testSend.Length > 0)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(args.ClientFilePath)); //not a file, create if it doesn't exist
                        File.Copy(tempPath, args.ClientFilePath, true);
                    }
                    // The temp file is always removed once it has been copied or found empty.
                    File.Delete(tempPath);
                }
            }
        }


        private TitanClientAdaptor<IShow, IShowSectionEvents> titanShowClient;

        protected virtual IShow TitanShow
        {
            get
            {
                // Null while disconnected. Members that call it without a check, such as
                // SaveAutoSave, AdvanceFade or CreateAndLockStartUpShow, need a connected session.
                return ShowClient != null ? ShowClient.Client : null;
            }
        }

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The first callback registers this panel's save handler and show section with the
            // engine, using the current role and client id, and records the section name and
            // version on the session. The second unregisters the section under the same name.
            ShowClient = Session.GetClient<IShow, IShowSectionEvents>(
                (c) =>
                {
                    ShowSection.RegisterSectionSaveHandler(new SaveShowSectionHandler(SaveShowSection));
                    c.RegisterShowSection(SectionName, Session.Role, Session.ClientId);
                    Session.SectionName = SectionName;
                    Session.SectionVersion = SectionVersion;
                },
                (c) =>
                {
                    c.UnregisterShowSection(SectionName, Session.ClientId);
                });
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Setting ShowClient to null detaches every engine callback handler.
            ShowClient = null;
            FileStreamingClient = null;
        }

        #endregion

        #region Panel File Streaming handling

        private IStreaming FileStreaming
        {
            get
            {
                // Null when there is no streaming client. LoadShow and the stream-save handler use
                // it to move show files between this machine and the engine.
                return FileStreamingClient != null ? FileStreamingClient.Client : null;
            }
        }

        private TitanClientAdaptor<IStreaming, INullInterface> FileStreamingClient { get; set; }

        #endregion


        #endregion

        #region Dispose Functionality
        public void Dispose()
        {
            // The base controller is disposed first, and the shutdown is logged afterwards.
            base.Dispose();

            // Record the controller being disposed
            ExceptionManager.Manager.RecordException(
                new ObvolinLifecycleLogEntry(
                    ApplicationLifecycleEvents.Stopping,
                    "SHUTDOWN - Disposing Show Controller"),
                TraceEventType.Information);
        }
        #endregion

        #region Saving

        #region Methods

        public void RegisterToLoadSaveReset(Controller saveableController)
        {
            // Registration order is the order of the XML fragments in the saved section. A List
            // allows duplicates, so registering a controller twice saves it twice.
            showSaveClients.Add(saveableController);
        }

        public void RemoveLoadSaveReset(Controller saveableController)
        {
            // Removes only the first matching registration.
            showSaveClients.Remove(saveableController);
        }

        #region Save Methods

        public SectionClientData SaveShowSection()
        {
            // With no registered controllers the engine gets a fault instead of an empty section.
            if (showSaveClients.Count == 0)
            {
                throw new FaultException("All controllers are shutdown, aborting save");
            }

            SaveShowState saveState = new SaveShowState();
            // Builds on a pool thread and waits up to 120000 ms (2 × 60 × 1000). If the build
            // fails, the worker still signals, ShowData stays null and null is returned at once.
            ThreadPool.QueueUserWorkItem(SaveShowSectionThread, saveState);
            if (saveState.Wait.WaitOne(2 * 60 * 1000, false))
            {
                return saveState.ShowData;
            }
            else
            {
                ExceptionManager.LogException(new ObvolinSaveShowException("Failed to save the show section within the 2 minute time limit. An empty show section is being returned to the Titan engine."), TraceEventType.Error);
                return null; // If the show takes over 2 minutes to save an emtpy show is returned to titan and that is better than a crashing because we don't return anything to the engine
            }
        }

        public void SaveShowSectionThread(object state)
        {
            SaveShowState saveState = state as SaveShowState;
            try
            {
                // The thread token is marked as a system operation for the whole build.
                using (AutoThreadTraceToken token = Session.CreateThreadToken("Panel Update Show Section"))
                {
                    token.Token.System = true;
                    if (saveState == null)
                    {
                        throw new ObvolinSaveShowException("The save state when saving the show sections is of the wrong type.");
                    }
                    saveState.ShowData = BuildShowSectionDataForSave();
                }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(new ObvolinSaveShowException("An error occurred while saving the show.", e), TraceEventType.Warning);
            }
            finally
            {
                // Signalled in finally so SaveShowSection stops waiting whether the build
                // succeeded or threw.
                saveState.Wait.Set();
            }
        }

        public SectionClientData BuildShowSectionDataForSave()
        {
            ExceptionManager.Manager.RecordException(
                new ObvolinLifecycleLogEntry(
                    ApplicationLifecycleEvents.Save,
                    "Building show section to save"),
                TraceEventType.Verbose);

            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            // Fragment conformance lets each controller write any number of top-level elements,
            // and the fragments are joined into one string.
            xmlWriterSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlWriterSettings.Indent = true;
            StringBuilder buildingShowData = new StringBuilder();
            StringBuilder finishedShowData = new StringBuilder();

            foreach (Controller controller in showSaveClients)
            {
                try
                {
                    // Each controller writes into a scratch builder. Its output is appended only
                    // after Save returns, so a controller that throws adds nothing, not partial
                    // XML.
                    buildingShowData.Clear();
                    using (XmlWriter writer = XmlWriter.Create(buildingShowData, xmlWriterSettings))
                    {
                        controller.Save(writer);
                    }
                    finishedShowData.Append(buildingShowData.ToString());
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(new ObvolinSaveShowException(string.Format("Failed to save the show information for {0}.", controller.GetType().ToString()), e), TraceEventType.Warning);
                }
            }

            // The section carries the current SectionName, SectionVersion and client id. Data is
            // an empty string when every controller failed.
            return new SectionClientData()
            {
                Name = SectionName,
                Version = SectionVersion,
                ClientId = Session.ClientId,
                Data = finishedShowData.ToString()
            };
        }

        #endregion

        #region Members

        List<Controller> showSaveClients = new List<Controller>();

        // Save variables
        private class SaveShowState
        {
            /// <summary>
            /// Filled by the worker thread and read by SaveShowSection only after Wait has been
            /// signalled.
            /// </summary>
            public SectionClientData ShowData;
            public AutoResetEvent Wait = new AutoResetEvent(false);
        }

        #endregion

        #endregion

        #endregion

        #region Before New Show

        /// <summary>
        /// Fired before starting the empty show process
        /// </summary>
        public event EventHandler BeforeNewShowEvent;

        protected void RaiseBeforeNewShowEvent()
        {
            if (BeforeNewShowEvent != null)
            {
                BeforeNewShowEvent(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Controller Load Show Events

        /// <summary>
        /// Occurs when a show is starting to load and will tell all controllers to load their data.
        /// </summary>
        public event EventHandler<LoadingShowArgs> LoadingShow;

        /// <summary>
        /// Called with showLock held by LoadShowSection, DoNew and BeginPanelLoad, so subscribers
        /// load their data under that lock.
        /// </summary>
        protected void OnLoadingShow(XmlDocument document, NewShowInformation showInformation)
        {
            if (LoadingShow != null)
            {
                LoadingShow(this, new LoadingShowArgs(document, showInformation));
            }
        }

        #endregion

        #region Load Show Progress
        #region Methods

        /// <summary>
        /// wrap the actual events in a statetched action so the actual recv thread does not block
        /// </summary>
        public void OnLoadSaveShowProgress(object sender, LoadShowProgressEventArgs e)
        {
            loadShowProgressNotifications.Invoke(new Action(() =>
            {
                // Dispatches on the runtime type of the payload: progress information, then status
                // information. Any other payload is ignored.
                var loadShowProgress = e.Info as LoadShowProgressInformation;
                if (loadShowProgress != null) RaiseLoadSaveShowProgressReceivedNotification(loadShowProgress);
                else
                {
                    var loadShowStatus = e.Info as LoadShowStatusInformation;
                    if (loadShowStatus != null) RaiseLoadSaveShowStatusReceivedNotification(loadShowStatus);
                }
            }));
        }

        #endregion

        #region Load Show Progress Events
        /// <summary>
        /// Occurs when load or save progress information is received.
        /// </summary>
        public event EventHandler<EventArgs<LoadShowProgressInformation>> LoadSaveShowProgressReceived;
        private void RaiseLoadSaveShowProgressReceivedNotification(LoadShowProgressInformation info)
        {
            if (LoadSaveShowProgressReceived != null)
            {
                LoadSaveShowProgressReceived(this, new EventArgs<LoadShowProgressInformation>(info));
            }
        }

        /// <summary>
        /// Occurs when load or save status information is received.
        /// </summary>
        public event EventHandler<EventArgs<LoadShowStatusInformation>> LoadSaveShowStatusReceived;
        private void RaiseLoadSaveShowStatusReceivedNotification(LoadShowStatusInformation info)
        {
            if (LoadSaveShowStatusReceived != null)
            {
                LoadSaveShowStatusReceived(this, new EventArgs<LoadShowStatusInformation>(info));
            }
        }

        #endregion

        #region Properties


        public IEnumerable<AcwLoadShowProgressType> GetValidLoadSaveShowSections(int showFileVersion)
        {
            // Passes the request straight to the engine and needs a connected session.
            return TitanShow.GetValidLoadSaveShowSections(showFileVersion);
        }

        #endregion
        #endregion

        #region Controller Loaded Show Events

        #region New Show
        #region New Show Methods

        private void NewShowWorkItem(NewShowInformation info)
        {
            try
            {
                // The startup default show is not shown as Waiting; BeginPanelLoad manages its
                // state instead.
                if (info.NewShowType != AcwNewShowType.PanelStartupDefaultShow)
                {
                    LoadState = LoadStates.Waiting;
                }
                DoNew(info);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
            finally
            {
                // Runs even if DoNew throws, so LoadState is synced with the engine after every
                // new-show attempt.
                UpdateLoadState();
            }

        }

        private void DoNew(NewShowInformation info)
        {
            ExceptionManager.Manager.RecordException(
                new ObvolinLifecycleLogEntry(
                    ApplicationLifecycleEvents.ShowNew,
                    "Starting new show"),
                TraceEventType.Verbose);
            lock (showLock)
            {
                using (AutoThreadTraceToken token = Session.CreateThreadToken("Panel New Show"))
                {
                    token.Token.System = true;
                    // Subscribers receive an empty document, which clears their show data for the
                    // new show.
                    OnLoadingShow(new XmlDocument(), info);
                }
            }

            // Runs outside showLock, after subscribers have reset.
            UpdateShowName();
        }

        private void OnBeforeNew(object sender, EventArgs e)
        {
            asyncShowActions.Invoke(new Action(() =>
            {
                RaiseBeforeNewShowEvent();
            }));
        }

        public void OnNew(object sender, NewEventArgs eo)
        {
            asyncShowActions.Invoke(new Action(() =>
            {
                // The startup default show is marked Loading directly. Any other new show copies
                // the engine's state instead.
                if (eo.Info.NewShowType == AcwNewShowType.PanelStartupDefaultShow)
                {
                    LoadState = LoadStates.Loading;
                }
                else
                {
                    UpdateLoadState();
                }
            }));
        }

        public void OnNewError(object sender, NewErrorEventArgs e)
        {
            asyncShowActions.Invoke(new Action(() =>
            {
                TitanNewShowException ex = e.Ex;
                // Only the message text of the engine exception is kept in the logged wrapper.
                ExceptionManager.LogException(new ObvolinException(ex.Message), TraceEventType.Error);
                UpdateLoadState();
            }));
        }

        #endregion
        #endregion

        #region Finished Loading

        /// <summary>
        /// Fires the event to indicate the show is loaded
        /// </summary>
        public event EventHandler LoadShowFinished;

        private void RaiseLoadShowFinished()
        {
            if (LoadShowFinished != null)
            {
                LoadShowFinished(this, EventArgs.Empty);
            }
        }

        public void OnLoadFinished(object sender, EventArgs e)
        {
            asyncShowActions.Invoke(new Action(() =>
            {
                // DoLoading runs from the queue, not on the callback thread.
                DoLoading();
            }));
        }

        public void DoLoading()
        {
            try
            {
                using (AutoThreadTraceToken token = Session.CreateThreadToken("Panel Load Show"))
                {
                    token.Token.System = true;
                    // Set before the section is read so menus show the load in progress. The
                    // finally block then replaces it with the engine's state.
                    LoadState = LoadStates.Loading;
                    ExceptionManager.Manager.RecordException(
                        new ObvolinLifecycleLogEntry(
                            ApplicationLifecycleEvents.Loading,
                            "Starting loading show"),
                        TraceEventType.Verbose);

                    LoadShowSection(null);
                    // Called directly, so finish events follow the section load in order on the
                    // same thread.
                    LoadFinishedWorkItem(null);
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
            finally
            {
                UpdateLoadState();
            }
        }

        public bool LoadError
        {
            get
            {
                return loadError.Value;
            }
            set
            {
                loadError.Value = value;
            }
        }

        /// <summary>
        /// Set by OnLoadError for load failures other than an unavailable node. While it is true,
        /// UpdateLoadState leaves LoadState alone.
        /// </summary>
        [MenuProperty("LoadError")]
        private readonly MenuProperty<bool> loadError = new MenuProperty<bool>(false);

        [MenuAction("ClearError", typeof(VoidHandler))]
        public void ClearError()
        {
            // Clearing the flag first lets the following UpdateLoadState take the engine's current
            // state.
            LoadError = false;
            UpdateLoadState();
        }

        #endregion

        #region OnLoadFinished WorkItem
        #region Methods

        /// <summary>
        /// called on a background thread
        /// </summary>
        private void LoadFinishedWorkItem(object state)
        {
            try
            {
                // Same effect as RaiseLoadShowFinished: controller subscribers are notified before
                // the menu event.
                if (LoadShowFinished != null)
                {
                    LoadShowFinished(this, EventArgs.Empty);
                }
                lock (showLock)
                {
                    // The menu event is fired under showLock so it does not interleave with
                    // another load or new-show step.
                    Provider.FireEvent("Show.LoadFinished");
                }
                UpdateShowName();
                UpdateLoadState();
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        #endregion
        #endregion

        #region Load Start

        /// <summary>
        /// Fired when a show is started to be loaded by the show provider
        /// </summary>
        public event EventHandler LoadStarted;

        /// <summary>
        /// Called by Titan when a Load is started, and we set threading state
        /// </summary>
        public void OnLoadStarted(object sender, EventArgs e)
        {
            asyncShowActions.Invoke(new Action(() =>
            {
                // Fired before LoadState is refreshed, and before .NET subscribers hear of the
                // start.
                Provider.FireEvent("Show.LoadStarted");
                UpdateLoadState();

                // Fire the load started event
                if (LoadStarted != null)
                {
                    LoadStarted(this, EventArgs.Empty);
                }
            }));
        }

        #endregion

        #region OnLoad

        private void OnLoad(object sender, EventArgs e)
        {
            asyncShowActions.Invoke(new Action(() =>
            {
                UpdateLoadState();
            }));
        }

        #endregion

        #region On Loaded Error

        public void OnLoadError(object sender, LoadErrorEventArgs e)
        {
            asyncShowActions.Invoke(new Action(() =>
            {
                TitanLoadShowException ex = e.Ex;
                ExceptionManager.LogException(new ObvolinException(ex.Message), TraceEventType.Error);
                // When a node is unavailable, the panel signals a network error and still runs its
                // finish path, queuing DoLoading through OnLoadFinished so its own section loads.
                if (ex is TitanLoadShowNodeUnavailableException)
                {
                    Provider.FireEvent("Show.LoadTitanNetError");
                    OnLoadFinished(this, EventArgs.Empty);
                }
                else
                {

                    ObvolinMenuShowReportException titanWarning = new ObvolinMenuShowReportException(ex.UserMessage);
                    ExceptionManager.LogException(titanWarning, TraceEventType.Critical);
                    // Other failures show the user-facing message and freeze LoadState through
                    // LoadError.
                    LoadError = true;
                }
                // Has no effect when LoadError has just been set, because UpdateLoadState returns
                // early in that case.
                UpdateLoadState();

            }));
        }

        private void CallbackEvents_LoadWarning(object sender, LoadWarningEventArgs e)
        {
            asyncShowActions.Invoke(new Action(() =>
            {
                TitanLoadShowException ex = e.Ex;
                // Only XML load warnings reach the menu, with the user message passed as the
                // "message" parameter; other warning types are ignored.
                if (ex is TitanLoadShowLoadXmlException)
                {
                    ExceptionManager.LogException(new ObvolinException(ex.UserMessage), TraceEventType.Error);
                    Provider.FireEvent("Show.LoadXMLWarning", new ActionParameter("message", ex.UserMessage));
                }
            }));
        }

        #endregion

        #region On Saved

        /// <summary>
        /// Called when a Save finished event is raised from titan.
        /// </summary>
        public void OnSaveFinished(object sender, EventArgs e)
        {
            SaveFinishedEventArgs args = e as SaveFinishedEventArgs;
            // Events whose arguments are not SaveFinishedEventArgs are dropped without queuing
            // anything.
            if (args != null)
            {
                asyncShowActions.Invoke(new Action(() =>
                {
                    SaveFinishedWorkItem(args);
                }));
            }
        }

        /// <summary>
        /// called on a background thread
        /// </summary>
        private void SaveFinishedWorkItem(SaveFinishedEventArgs args)
        {
            try
            {
                // A binary save of the show named "SHUTDOWN" neither changes the displayed name
                // nor fires "Show.SaveFinished".
                if (args.ShowName == "SHUTDOWN" && args.FileExtension == ".d4b")
                {
                    return;
                }
                lock (showLock)
                {
                    UpdateShowName();
                    Provider.FireEvent("Show.SaveFinished");
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        #endregion

        #region On Save Error

        public void OnSaveError(object sender, SaveErrorEventArgs e)
        {
            asyncShowActions.Invoke(new Action(() =>
            {
                TitanSaveShowException ex = e.Ex;
                // Logged twice: the technical message at Error level and the user message as a
                // critical menu report.
                ExceptionManager.LogException(new ObvolinException(ex.Message), TraceEventType.Error);
                ObvolinMenuShowReportException titanWarning = new ObvolinMenuShowReportException(ex.UserMessage);
                ExceptionManager.LogException(titanWarning, TraceEventType.Critical);                
            }));
        }

        #endregion

        #region Show Updates

        [MenuAction("UpdateShowSection", typeof(VoidHandler))]
        public void UpdateShowSection()
        {
            if (TitanShow != null)
            {
                // Unlike SaveShowSection, the section is built on the calling thread with no time
                // limit before being sent to the engine.
                using (AutoThreadTraceToken token = Session.CreateThreadToken("Panel Save"))
                {
                    token.Token.System = true;
                    TitanShow.UpdateShowSection(BuildShowSectionDataForSave());
                }
            }
        }

        #endregion

        #region On Show Start Failed

        public void OnStartupShowFailed(object sender, EventArgs e)
        {
            asyncShowActions.Invoke(new Action(() =>
            {
                UpdateLoadState();
            }));
        }

        #endregion

        #region Controller Loaded Show Events
        #region OnNewFinished
        #region Methods / EventHandlers

        public void OnNewFinished(object sender, AfterNewEventArgs e)
        {
            NewShowInformation info = e.Info;
            try
            {
                // The new-show work is queued first, and only non-startup new shows also queue the
                // "Show.NewFinished" notification.
                asyncShowActions.Invoke(new NewShowHandler(NewShowWorkItem), info);
                if (info.NewShowType != AcwNewShowType.PanelStartupDefaultShow)
                {
                    asyncShowActions.Invoke(new Action(NewFinishedWorkItem));
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        private void NewFinishedWorkItem()
        {
            try
            {
                lock (showLock)
                {
                    // Syncs LoadState before firing the event so listeners see the state the
                    // engine now reports.
                    UpdateLoadState();
                    Provider.FireEvent("Show.NewFinished");
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        #endregion
        #endregion
        #endregion
        #endregion

        #region Streaming Events Like Playback Feedback

        public event EventHandler<StreamingEventEventArgs> StreamingEvent;

        /// <summary>
        /// Forwarded straight away on the callback thread with the same arguments, without going
        /// through a queue.
        /// </summary>
        private void show_StreamingEvent(object sender, StreamingEventEventArgs args)
        {
            if (StreamingEvent != null)
            {
                StreamingEvent(this, args);
            }
        }

        #endregion

        public override string XmlNodeName
        {
            get
            {
                return "showController";
            }
        }

        public override void Reset()
        {
            // Reset only reapplies the default property values.
            RefreshProperties();
        }

        /// <summary>
        /// Tree Loading of Show for Panel
        /// </summary>
        internal void BeginPanelLoad(bool firstConnect)
        {
            // Handle after start-up show events

            // Start empty show loading must always occur in a background thread so if this is the
            // program initialisation then it needs to add the work to the background thread as well so that
            // the ShowNewFinished event occurs after this method completes.
            asyncShowActions.Invoke(new Action(() =>
            {
                // On first connect the engine state is read. If it is not currently loading, the
                // full finish path runs as if a load had just completed.
                if (firstConnect)
                {
                    UpdateLoadState();
                    if (LoadState != LoadStates.Loading)
                    {
                        OnLoadFinished(this, EventArgs.Empty);
                    }
                }
                else
                {
                    // Set before the queued work starts, so menus show loading while the engine
                    // finishes any load already running.
                    LoadState = LoadStates.Loading;

                    asyncShowActions.Invoke(new Action(() =>
                    {
                        try
                        {
                            // Finish any loading of shows prior to working with the loaded show.
                            WaitUntilShowStopsLoading();
                            using (AutoThreadTraceToken token = Session.CreateThreadToken("Panel Connect"))
                            {
                                token.Token.System = true;
                                lock (showLock)
                                {
                                    // Load empty show so engine is all in a known state
                                    ExceptionManager.Manager.RecordException(
                                        new ObvolinLifecycleLogEntry(
                                            ApplicationLifecycleEvents.ShowNew,
                                            "Starting new show"),
                                        TraceEventType.Verbose);

                                    // The startup default type makes NewShowWorkItem-style
                                    // handling skip the Waiting state, and the wipe covers every
                                    // part.
                                    NewShowInformation info = new NewShowInformation()
                                    {
                                        NewShowType = AcwNewShowType.PanelStartupDefaultShow,
                                        WipeOptions = AcwShowParts.All
                                    };

                                    // Subscribers first clear to an empty show, then receive the
                                    // engine's saved section from LoadShowSection.
                                    OnLoadingShow(new XmlDocument(), info);

                                    // Load the show information found
                                    ExceptionManager.Manager.RecordException(
                                        new ObvolinLifecycleLogEntry(
                                            ApplicationLifecycleEvents.Loading,
                                            "Starting loading show"),
                                        TraceEventType.Verbose);

                                    LoadShowSection(null);

                                    // Raised while showLock is held, unlike LoadFinishedWorkItem,
                                    // which raises it before taking the lock.
                                    RaiseLoadShowFinished();
                                    Provider.FireEvent("Show.LoadFinished");
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            ExceptionManager.LogException(exception, TraceEventType.Error);
                        }
                        finally
                        {
                            // Runs even after a failure so the show name and load state match the
                            // engine.
                            UpdateShowName();
                            UpdateLoadState();
                        }

                    }));
                }
            }));
        }

        [MenuAction("AdvanceFade", typeof(FloatHandler))]
        public void AdvanceFade(float seconds)
        {
            // The float is widened to double for TimeSpan.FromSeconds. Example: 2.5 gives a span
            // of 2.5 seconds.
            TitanShow.AdvanceFade(TimeSpan.FromSeconds(seconds), true);
        }

        [MenuAction("StopUpdateFade", typeof(VoidHandler))]
        public void StopUpdateFade()
        {
            TitanShow.StopUpdateFade();
        }

        [MenuAction("StartUpdateFade", typeof(VoidHandler))]
        public void StartUpdateFade()
        {
            TitanShow.StartUpdateFade();
        }

        [MenuAction("CleanCurrentShow")]
        public void CleanCurrentShow()
        {
            TitanShow.CleanCurrentShow();
        }

        /// <summary>
        /// One browsable show location: the path and device key, a two-line caption split by "\n",
        /// and the drive type.
        /// </summary>
        public class TitanShowFileDirectory
        {
            public AcwPathDeviceKey PathDevice { get; set; }

            public string Label { get; set; }

            public DriveType Type { get; set; }
        }

        /// <summary>
        /// Result of the show name checks. Empty is the starting value of showFileExists and of the
        /// menu property.
        /// </summary>
        public enum FileNameState
        {
            New = 0,
            Exists = 1,
            Empty = 2,
        }
    }
}
