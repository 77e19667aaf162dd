/*
 * Connects the menu system to the Titan engine's show service so shows can be created, loaded,
 * saved, listed and tuned. Menu actions and properties call the engine client exposed as
 * TitanShow, which exists only between the session's Connected and Disconnected events. Engine
 * callbacks arrive on a callback thread and are pushed onto asyncShowActions, where they update
 * LoadState, the show name and the named provider events in arrival order. Show files are found
 * per drive, either by asking the server or by scanning the file system, and are cached in shows
 * for the name checks and version lists. On save the engine calls SaveShowSection, which gathers
 * XML fragments from every registered controller on a pool thread within two minutes. On load
 * LoadShowSection passes the stored section XML to LoadingShow subscribers, and showLock keeps
 * section loads, new-show resets and finish events from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Threading;
using System.Threading.Tasks;

using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;

using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;


using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Show;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Acw.Titan.Clients;
using System.ServiceModel;

namespace Weltezo.Titan.Controllers
{

    /// <summary>
    /// UseSynchronizationContext = false makes WCF deliver engine callbacks on its own threads
    /// rather than a captured context, which is why the callback handlers below only queue work and
    /// return.
    /// </summary>
    [MenuProvider("Show")]
	[CallbackBehavior(UseSynchronizationContext = false)]
	public class ShowController
        : Controller
		, ITitanController
		, IDisposable
	{
        #region Private Data and Constants

		/// <summary>
		/// Held by LoadShowSection, DoNew, the finish and save-finish work items and the reconnect
		/// sequence in BeginPanelLoad, so a section load never runs alongside a new-show reset.
		/// </summary>
		private readonly object showLock = new object();
		/// <summary>
		/// Carries nearly all work raised by engine callbacks, so each callback returns at once and
		/// the state changes it triggers run one after another off the callback thread.
		/// </summary>
		private InvokeQueue asyncShowActions = new InvokeQueue();
		/// <summary>
		/// Progress and status notifications use their own queue, so they are not held up behind
		/// the longer load and new-show work on asyncShowActions.
		/// </summary>
		private InvokeQueue loadShowProgressNotifications = new InvokeQueue();
        private TitanEngineController titanEngine;

        #endregion

		public AcwPathDeviceKey LocalShowDataPath
		{
			// Returns Empty when there is no engine or when the local server or its ServerInfo is
			// still unavailable after a wait of up to one minute; otherwise it returns the
			// server's default show directory tagged with the device id LocalDevice.
			get
			{
				if (titanEngine != null)
				{
					// Need to ensure the server information has actually been fetched before we try to fetch it.
					var localKey = titanEngine.GetLocalServer();
					titanEngine.WaitForConnection(localKey, TimeSpan.FromMinutes(1)); // Max wait time before we have an exception, feels reasonable.
					if (localKey != null && localKey.ServerInfo != null)
					{
						return new AcwPathDeviceKey(localKey.ServerInfo.DefaultShowDirectory, "LocalDevice");
					}
					return AcwPathDeviceKey.Empty;
				}
				return AcwPathDeviceKey.Empty;
				
			}
		}

		[MenuAction("SetCurrentPathToShowDataPath", typeof(Weltezo.Menus.VoidHandler))]
		public void SetCurrentPathToShowDataPath()
		{
			this.CurrentPath = this.LocalShowDataPath;
		}
		

        #region Construction and Destruction

        public ShowController(TitanEngineController titanEngine)
            : this(titanEngine, false)
        {
        }
		
        /// <summary>
        /// The test flag only suppresses the startup lifecycle log entry; every other construction
        /// step runs either way.
        /// </summary>
        public ShowController(TitanEngineController titanEngine, bool test)
        {
            if (!test)
            {
                ExceptionManager.Manager.RecordException(new ObvolinLifecycleLogEntry(ApplicationLifecycleEvents.LifecycleStarting, "STARTING - Constructing Show Controller"), TraceEventType.Verbose);
            }
			
			this.titanEngine = titanEngine;
            // Assigning through the Session setter subscribes to Connected and Disconnected and
            // passes the session on to child controllers, so the engine client is created when the
            // session connects.
            this.Session = titanEngine.Session;

			// Both queues report escaped exceptions to the same handler, which logs them rather
			// than letting them end the queue thread.
			this.asyncShowActions.UnhandledException += this.asyncShowActions_UnhandledException;
			this.loadShowProgressNotifications.UnhandledException += this.asyncShowActions_UnhandledException;
			

			// Registration comes first, then Reset applies the default values through
			// RefreshProperties, one of which is written through Provider.
			this.RegisterInterfaces();
            this.Reset();
        }

		/// <summary>
		/// Associated user settings so database drives can be set
		/// </summary>
		public SettingsController UserSettings { get; set; }


		#endregion

		private void asyncShowActions_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
		{
			// The cast yields null when the thrown object is not an Exception; the null is then
			// passed on as the inner exception.
			Exception ex = e.ExceptionObject as Exception;
			ExceptionManager.LogException(new ObvolinExpertPanelException("Unhandled show action exception", ex), TraceEventType.Error);
		}

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("Show.Controller", this);

			// Used to update the colors seen in the show, based on selected faders
			ProviderBase.Executor.RegisterProperty("Show.SelectedHandles", new Dictionary<Handle, int>());

			// Register the events that will actually change the load/saving screen.
			Provider.RegisterEvent("Show.LoadStarted");
			// The names registered here are fired later by name: LoadStarted in OnLoadStarted,
			// LoadFinished after a load or a connect timeout, and the remaining ones from the load
			// error, warning, save and new-show callbacks.
			Provider.RegisterEvent("Show.LoadFinished");

			// Register events to determine what kind of error happened, so they can be handled differently.
			Provider.RegisterEvent("Show.LoadTitanNetError");
			// LoadTitanNetError comes from OnLoadError when a node is unavailable; LoadXMLWarning
			// carries a severity parameter from CallbackEvents_LoadWarning.
			Provider.RegisterEvent("Show.LoadXMLWarning");
			Provider.RegisterEvent("Show.SaveFinished");
			Provider.RegisterEvent("Show.NewFinished");
			// Fired together with Show.LoadFinished when WaitUntilShowStopsLoading gives up after
			// LoadShowTimeout.
			Provider.RegisterEvent("Show.ConnectToEngineTimeOut");				
        }

        protected override void RefreshProperties()
        {
            Provider.SetProperty("Show.ShowNameFilter", string.Empty);
            // Resets the name-check result so a fresh menu starts with no verdict shown.
            ShowFileExists = FileNameState.Empty;

			// Defaults are written with Owner credentials; the change handlers forward only
			// non-Owner changes to the engine, so these resets stay local.
			autoSaveEnabled.SetValue(true, MenuPropertyAuthorCredentials.Owner);
			autoSaveDuration.SetValue(30, MenuPropertyAuthorCredentials.Owner);
			autoSaveMaxCount.SetValue(5, MenuPropertyAuthorCredentials.Owner);

			this.WipeDmxSettings = false;
        }

		public override void InitialiseShow()
		{
			// The current path has to be set before UpdateShowName, which checks that the
			// directory exists and may reset it again.
			base.InitialiseShow();
			this.CurrentPath = this.LocalShowDataPath;
            UpdateShowName();
			UpdateAutoSave();
            UpdateShowSettings();			
		}

        #region Show Varibles, Properties and Keys

		[MenuProperty("FileExists")]
		private readonly MenuProperty<FileNameState> showFileExists = new MenuProperty<FileNameState>(FileNameState.Empty);
		public FileNameState ShowFileExists
        {
            get { return showFileExists.Value; }
            set { showFileExists.Value = value; }
        }

		[MenuProperty("ShowName.Empty")]
		private readonly MenuProperty<bool> showNameEmpty = new MenuProperty<bool>(true);
		public bool ShowNameEmpty
		{
			get { return showNameEmpty.Value; }
			set { showNameEmpty.Value = value; }
		}

        [MenuProperty("ShowNameFilter")]
		private readonly MenuProperty<string> showNameFilter = new MenuProperty<string>(string.Empty);        
        public string ShowNameFilter
        {
			get { return showNameFilter.Value; }
			set { showNameFilter.Value = value;}
		}

		/// <summary>
		/// Starts as DefaultSectionId; OnSessionConnected registers the section with the engine
		/// under this name.
		/// </summary>
		private string sectionName = DefaultSectionId;
        public const string DefaultSectionId = "Weltezo.Expert.Panel";
        public string SectionName
        {
            get { return sectionName; }
            set
            {
                // Changing the name while connected would leave the engine holding a section
                // registered under the old name, so the setter refuses.
                if (this.Session.IsConnected)
                {
                    throw new InvalidOperationException("Unable to change show section name while current session is connected!");
                }
                sectionName = value;
            }
        }

		private Version sectionVersion = new Version("1.0.0.0");
		public Version SectionVersion
		{
			get { return sectionVersion; }
			set { sectionVersion = value; }
		}

        /// <summary>
        /// Runs under showLock and returns at once when there is no engine client. Defaults to an
        /// empty document marked as a new show, replaces it with the stored section XML when the
        /// engine has a section by SectionName, and raises LoadingShow with the result; errors are
        /// logged, not thrown.
        /// </summary>
        public void LoadShowSection(object state) // state is ignored
        {
            // don't use queue since we want all to execute
            try
            {
                lock (showLock)
                {
                    if (TitanShow == null)
                    {
                        return;
                    }

                    // A show that has no section of this name is handed to listeners as a brand
                    // new show with an empty document.
                    var showInformation = new NewShowInformation() { NewShowType = AcwNewShowType.NewShow }; // if show does not have show section, then fire off "new show"

                    var document = new XmlDocument();

                    if (TitanShow.ShowSectionExists(SectionName))
                    {
                        var hs = TitanShow.GetShowSection(SectionName,this.Session.ClientId);
                        // A section that exists but comes back null still leads to the empty
                        // new-show document.
                        if (hs != null)
                        {
                            document = hs.DataAsXml();
                        }
                    }

                    OnLoadingShow(document, showInformation);
                }
            }
            catch (Exception e)
            {
				ExceptionManager.LogException(e, TraceEventType.Error);
            }
        }

		/// <summary>
		/// Answers from the shows cache filled by the last RefreshShowList, not from the disk. For
		/// example " Gig " trims to "Gig"; if "Gig" was discovered the result is Exists, otherwise
		/// New, and a blank name gives Empty.
		/// </summary>
		[MenuAction("DoesShowNameExist", typeof(StringHandler))]
        public void DoesShowFileExist(string showName)
        {
			showName = showName.Trim();
			
            if (string.IsNullOrEmpty(showName))
            {
				ShowFileExists = FileNameState.Empty;
                return;
            }
			
			// The placeholder name used by ResetNewShow is always treated as a new name, even when
			// a folder of that name exists.
			if (showName == "Unsaved Show")
			{
				ShowFileExists = FileNameState.New;
				return;
			}

			if (this.shows.ContainsKey(showName))
			{
				 ShowFileExists = FileNameState.Exists;
                 return;  
			}

			ShowFileExists = FileNameState.New;
        }
		
        /// <summary>
        /// Like DoesShowFileExist, but Exists needs both the show and a version carrying the tag.
        /// AutoSave and QuickSave tags always report New, since those saves get their own numbered
        /// names.
        /// </summary>
        [MenuAction("DoesShowTagExist", typeof(Weltezo.Menus.StringStringHandler))]
		public void DoesShowTagExist(string showName, string tag)
		{
			showName = showName.Trim();
			tag = tag.Trim();
			
			if (string.IsNullOrEmpty(showName))
			{
				ShowFileExists = FileNameState.Empty;
				return;
			}

			if (showName == "Unsaved Show" || tag == "AutoSave" || tag == "QuickSave")
			{
				ShowFileExists = FileNameState.New;
				return;
			}

			AcwShowInformation show;
			if (this.shows.TryGetValue(showName, out show))
			{
				if (show.Versions.Any(v => v.Tag == tag))
				{
					ShowFileExists = FileNameState.Exists;
					return;
				}
				ShowFileExists = FileNameState.New;
				return;
			}
			ShowFileExists = FileNameState.New;
		}

		[MenuAction("DoesShowHaveMultipleVersions", typeof(Weltezo.Menus.TestStringHandler))]
		public bool DoesShowHaveMultipleVersions(string showName)
		{
			AcwShowInformation show;
			// True only when the cached show has two or more versions; an unknown name or a null
			// version list gives false.
			return shows.TryGetValue(showName, out show) && show.Versions != null && show.Versions.Count > 1;
		}

		/// <summary>
		/// Rescans the given drive including binary files, deletes every version file of the named
		/// show, then removes its folder only if no files remain in it. IOExceptions are logged;
		/// other exceptions reach the caller.
		/// </summary>
		[MenuAction("DeleteExistingVersions", APIVisible = MenuAPIVisibility.Internal)]
		public void DeleteExistingVersions(string showName, AcwPathDeviceKey defaultShowDir)
		{
			AcwShowInformation show;
			var discoverShows = DiscoverShows(defaultShowDir, true);
			if (discoverShows.TryGetValue(showName, out show))
			{
				try {
					foreach (var filePath in show.Versions.Select(v => v.PathDevice.Path))
					{
						File.Delete(filePath);
					}
					// Only delete the showDirectory if its empty
					if (Directory.GetFiles(show.ShowDirectory.Path).Length == 0)
					{
						Directory.Delete(show.ShowDirectory.Path);
					}
				}catch(IOException e)
				{
					ExceptionManager.LogException(e, TraceEventType.Error);
				}
			}
		}

		#region WipeDmxSettings

		[MenuProperty("WipeDmxSettings")]
		private readonly MenuProperty<bool> wipeDmxSettings = new MenuProperty<bool>(false);

		public bool WipeDmxSettings
		{
			get { return wipeDmxSettings.Value; }
			set { wipeDmxSettings.Value = value;}
		}

		[MenuPropertyChanged("WipeDmxSettings")]
		void OnWipeDmxSettingsChanged(object sender, EventArgs e)
		{
			AcwShowParts newShowOptions;
			// Keeps the console's new-show options in line with the check box: All when wiping DMX
			// settings, otherwise All without DatabaseOutput. UserSettings must be assigned before
			// this property changes.
			if (this.WipeDmxSettings)
			{
				newShowOptions = AcwShowParts.All; 
			}
			else
			{
				newShowOptions = AcwShowParts.All & ~AcwShowParts.DatabaseOutput;
			}
			UserSettings.ConsoleSettings.NewShowOptions = newShowOptions;
		}

		#endregion


		[MenuAction("NewShow", typeof(StringHandler))]
        public void NewShow(string showName)
        {
			// Clears any earlier load error so UpdateLoadState is not frozen by it.
			LoadError = false;
            var defaultShowDir = LocalShowDataPath.Path;
            var nsi = new NewShowInformation()
            {
                Show = new AcwShowInformation()
				{
					Name = showName,
					ShowDirectory = new AcwPathDeviceKey(Path.Combine(defaultShowDir, showName), titanEngine.DeviceInfo.Id)
				}
            };

			
			
			if (WipeDmxSettings)
			{
				nsi.WipeOptions = AcwShowParts.All;
			}
			else
			{
				nsi.WipeOptions = AcwShowParts.All & ~AcwShowParts.DatabaseOutput;
			}

			// Any show files already saved under this name on the local data path are deleted
			// before the engine starts the new show.
			DeleteExistingVersions(showName, LocalShowDataPath);
            TitanShow.NewShow(nsi, Session.ClientId);
        }

        [MenuAction("SaveShow", APIVisible = MenuAPIVisibility.Internal)]
        public void SaveShow(string showName, string tag, AcwPathDeviceKey directory)
        {
			// An empty name is reported to the user through the menu error exception rather than
			// sent to the engine.
			if(string.IsNullOrEmpty(showName))
			{
				throw new ObvolinMenuErrorReportException("Show name can not be empty! Please enter a show name.");
			}
			
			var showDir = Path.Combine(directory.Path, showName);
			// Without a role the engine writes straight into the target folder. With a role, a
			// LocalDevice target means the server saves into its own default folder and streams
			// the file back to this client; a target on the engine's device is written directly,
			// and any other device id leaves the switch without saving.
			switch (this.Session.Role)
			{
				case AcwShowSectionRoles.None:
					TitanShow.SaveShowIntoDirectory(showName, tag, showDir, this.Session.ClientId);
					break;

				case AcwShowSectionRoles.Master:
				case AcwShowSectionRoles.Monitor:
				case AcwShowSectionRoles.Slave:
					if (directory.DeviceId == "LocalDevice")
					{
						var defaultShowDir = Path.Combine(titanEngine.DeviceInfo.DefaultShowDirectory, showName);
						try
						{
							int nextId = 0;
							// For QuickSave the next id is the larger of the next free id on the
							// client folder and on the server folder. For example local 4 and
							// server 6 give 6, so the new quick save cannot reuse a number on
							// either side.
							if (tag == "QuickSave")
							{
								var qsBasedOnVersions = AcwShowInformation.FindNextFreeId(new AcwPathDeviceKey(showDir, directory.DeviceId));
								var qsBasedOnServerFiles = this.TitanShow.GetNextQuickSaveTagFreeId(defaultShowDir);
								nextId = Math.Max(qsBasedOnVersions, qsBasedOnServerFiles);
							}
							TitanShow.SaveShowAndStreamToClientAsync(defaultShowDir, showDir, showName, tag, nextId, this.Session.ClientId);
						}
						catch (TimeoutException e)
						{
						    // A timeout is logged as a critical show report instead of being
						    // thrown to the menu.
						    ExceptionManager.LogException(new ObvolinMenuShowReportException("Failed to save the show. Timed out waiting for server to respond." , e), TraceEventType.Critical);
						}
					}
					else if (directory.DeviceId == titanEngine.DeviceInfo.Id)
					{
						TitanShow.SaveShowIntoDirectory(showName, tag, showDir, this.Session.ClientId);
					}
					break;
			}
        }

        [MenuAction("SaveAutoSave", typeof(VoidHandler))]
        public void SaveAutoSave()
        {
            TitanShow.SaveAutoSave(this.Session.ClientId);
        }

		/// <summary>
		/// Loads everything unless LoadDmxSettings is off, in which case DatabaseOutput is
		/// subtracted from All. ForceLoadXML limits the file type to XML instead of Both.
		/// </summary>
		[MenuAction("LoadShow", APIVisible = MenuAPIVisibility.Internal)]
        public void LoadShow(AcwPathDeviceKey showPath)
        {
			LoadError = false;
			var showParts = AcwShowParts.All;
				
			if (!LoadDmxSettings)
			{
				showParts -= AcwShowParts.DatabaseOutput;
			}
			
			var loadType = ForceLoadXML ? AcwTitanShowFileType.XML : AcwTitanShowFileType.Both;
				
			LoadShow(showPath, showParts, loadType);
        }
		
        #endregion

        #region Loading/Saving

        public string CurrentlySelectedShow
        {
			get { return currentlySelectedShow.Value; }
			set { currentlySelectedShow.Value = value; }
		}

		[MenuProperty("CurrentlySelectedShow")]
		private readonly MenuProperty<string> currentlySelectedShow = new MenuProperty<string>(string.Empty);

		public bool LoadDmxSettings
		{
			get { return loadDmxSettings.Value; }
			set { loadDmxSettings.Value = value; }
		}

        [MenuProperty("LoadShow.LoadDmxSettings")]
		private readonly MenuProperty<bool> loadDmxSettings = new MenuProperty<bool>(true);

        public bool ForceLoadXML
        {
            get { return forceLoadXML.Value; }
            set { forceLoadXML.Value = value; }
        }

        [MenuProperty("LoadShow.ForceLoadXML")]
        private readonly MenuProperty<bool> forceLoadXML = new MenuProperty<bool>(false);

		/// <summary>
		/// Entry point for loading a show
		/// </summary>
		/// <param name="pathDevice">Show to load</param>
		/// <param name="parts">Parts of show to load</param>
		/// <param name="loadType">Check for binary</param>

		public void LoadShow(AcwPathDeviceKey pathDevice, AcwShowParts parts, AcwTitanShowFileType loadType)
		{
			// Resets the error flag and logs the requested path before choosing how the engine
			// gets the file.
			LoadError = false;
			var logEntry = new ObvolinLifecycleLogEntry(ApplicationLifecycleEvents.ApplicationRequestingLoadShow, "Request Titan to load show");
			logEntry.Data["ShowName"] = pathDevice.Path;
			ExceptionManager.Manager.RecordException(logEntry, TraceEventType.Warning);
			switch (this.Session.Role)
			{
				// With no role the engine opens the path itself.
				case AcwShowSectionRoles.None:
					TitanShow.LoadShowAbsolutePath(pathDevice.Path, parts, loadType,Session.ClientId);
					break;

				case AcwShowSectionRoles.Master:
				case AcwShowSectionRoles.Monitor:
				case AcwShowSectionRoles.Slave:
					// A path on another device cannot be opened by the engine, so the file is
					// opened here and streamed; a path on the engine's own device is loaded in
					// place.
					if (pathDevice.DeviceId != titanEngine.DeviceInfo.Id)
					{
						// On another device, so stream the file to the default show directory and load it
						UniqueInvoke(1, new Action(() => {
							// Ensure show file can be opened
							using (FileStream showFile = File.OpenRead(pathDevice.Path))
							{
								// Determine loadType by looking at file
								AcwShowVersionInformation existingFile = null;
								// The type parsed from the file itself replaces the requested load
								// type when parsing succeeds.
								if (AcwShowVersionInformation.TryParse(pathDevice, out existingFile))
								{
									loadType = existingFile.FileType;
								}

								// Create Stream object
								var requestObj = new LoadShowFileRequest();

								requestObj.Parts = parts;
								requestObj.LoadType = loadType;
								requestObj.ClientId = Session.ClientId;
								requestObj.FileContents = showFile;

								// Send file
								Task.WaitAll(new List<Task> { FileStreaming.SendShowToLoadAsync(requestObj) }.ToArray(), ShowController.LoadShowTimeout);
							}
						}));
						break;
					}
					else
					{
						this.TitanShow.LoadShowAbsolutePath(pathDevice.Path, parts, loadType,Session.ClientId);
						break;
					}
			}
		}

		[MenuAction("RetryLoadShow", typeof(Weltezo.Menus.VoidHandler))]
		public void RetryLoadShow()
		{
			LoadError = false;
			// From LoadingTitanNetError the engine is asked to retry the start-up load (true);
			// from any other state it retries the load that hit the TitanNet error (false).
			if (LoadState == LoadStates.LoadingTitanNetError)
			{
				var logEntry = new ObvolinLifecycleLogEntry(ApplicationLifecycleEvents.ApplicationRequestingLoadShow, "Request Titan to load show for TitanNet Startup recovery");
				ExceptionManager.Manager.RecordException(logEntry, TraceEventType.Warning);
				TitanShow.ReloadTitanNetErrorShow(true, this.Session.ClientId);
			}
			else
			{
				var logEntry = new ObvolinLifecycleLogEntry(ApplicationLifecycleEvents.ApplicationRequestingLoadShow, "Request Titan to load show for TitanNet Error recovery");
				ExceptionManager.Manager.RecordException(logEntry, TraceEventType.Warning);
				TitanShow.ReloadTitanNetErrorShow(false, this.Session.ClientId);
			}
		}

        [MenuAction("ResetNewShow", typeof(Weltezo.Menus.VoidHandler))]
        public void ResetNewShow()
        {
			// Turns off DMX loading, then starts a wiped show named "Unsaved Show" in the local
			// data path; the name checks treat that name as never saved.
			this.LoadDmxSettings = false;
            TitanShow.NewShow(new NewShowInformation()
				{ 
					WipeOptions = AcwShowParts.All,
					Show = new AcwShowInformation()  
						{
							Name = "Unsaved Show",
							ShowDirectory = new AcwPathDeviceKey(Path.Combine(LocalShowDataPath.Path, "Unsaved Show"), titanEngine.DeviceInfo.Id)
						}
				}
			, this.Session.ClientId);
        }

		[MenuAction("RecoverCrashedShow", "Recover Show")]
		public void RecoverCrashedShow()
		{
			TitanShow.RecoverDatabaseShow();
		}

        #endregion
		
		private static string ReformatShowFileExtension(string name)
		{
			// Turns a file name into a list label. For example "Gig.d4b" becomes "Gig (Binary)",
			// "Gig.shw" becomes "Gig (XML)", "Gig.d4z" becomes "Gig", and "AutoSave 2.d4b" becomes
			// "AutoSave 2" because names containing AutoSave drop the binary marker.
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
		
		#region ShowList

		/// <summary>
		/// Keyed by show name; replaced wholesale by RefreshShowList and read by the name, tag and
		/// version lookups.
		/// </summary>
		private Dictionary<string, AcwShowInformation> shows = new Dictionary<string, AcwShowInformation>(); 
		
		[MenuAction("ShowList", APIVisible = MenuAPIVisibility.Internal)]
        public List<MenuItem> ShowsList(bool includeBinary)
        {			
			// Rescans CurrentPath first, then lists shows newest first by the time stamp of their
			// latest version. One reference time is shared so every item's relative age is
			// measured from the same moment.
			RefreshShowList(includeBinary);
			var referenceTime = DateTime.Now;

			return
				(from show in shows.Values
				orderby show.LatestVersion.TimeStamp descending
				select ShowMenuItem(referenceTime, show)).ToList();
        }

		static MenuItem ShowMenuItem(DateTime refrenceTime, AcwShowInformation show) 
		{
			var latestTag = show.LatestVersion;
			var savedTime = latestTag.TimeStamp.GetNaturalLanguageModifiedTime(refrenceTime);
			// The text is the name and relative age on two lines; the description adds the
			// absolute date and time.
			var text = string.Format("{0}\n[{1}]", show.Name, savedTime);

			var item = new MenuItem(show.Name, text, text);
			item.Tag = show.Name;
			item.Description = string.Format("{0}\n[{1} - {2} {3}]", show.Name, savedTime, latestTag.TimeStamp.ToShortDateString(), latestTag.TimeStamp.ToShortTimeString());
			item.SortIndex = 100;

			return item;
		}

		[MenuAction("ShowVersionList", APIVisible = MenuAPIVisibility.Internal)]
		public List<MenuItem> ShowVersionList(string showName)
		{
			AcwShowInformation show;
			if (shows.TryGetValue(showName, out show))
			{
				var referenceTime = DateTime.Now;
				// Lists versions newest first, keeping only those whose file type has the Binary
				// or XML flag.
				return (from version in show.VersionsInReverseDateOrder
						where version.FileType.HasFlag(AcwTitanShowFileType.Binary) || version.FileType.HasFlag(AcwTitanShowFileType.XML)
						select ShowVersionMenuItem(version, referenceTime)).ToList();
			}
			return new List<MenuItem>();
		}

		private static MenuItem ShowVersionMenuItem(AcwShowVersionInformation version, DateTime referenceTime)
		{
			var savedTime = version.TimeStamp.GetNaturalLanguageModifiedTime(referenceTime);
			// An untagged version shows its show name instead; the item tag is the version's path
			// and device, which LoadShow takes.
			var text = string.Format("{0}\n[{1}]", string.IsNullOrWhiteSpace(version.Tag) ? version.ShowName : version.Tag, savedTime);

			var item = new MenuItem(version.PathDevice.ToString(), text, text);
			item.SortIndex = 100;
			item.Tag = version.PathDevice;
			item.Description = string.Format("{0} - {1}\n[{2} - {3} {4}]", version.Tag, version.ShowName, savedTime, version.TimeStamp.ToShortDateString(), version.TimeStamp.ToShortTimeString());

			return item;
		}

		[MenuAction("RefreshShowList", APIVisible = MenuAPIVisibility.Internal)]
		public void RefreshShowList(bool includeBinary)
		{
			shows = DiscoverShows(CurrentPath, includeBinary);
		}

		private Dictionary<string, AcwShowInformation> DiscoverShows(AcwPathDeviceKey key, bool includeBinary)
		{
			// Scans each drive from GetDrives whose key equals the one asked for, or every drive
			// when key is All. Then drops versions that are not show files or are of unknown type,
			// drops binary versions unless includeBinary is set, and removes shows left without
			// versions.
			Dictionary<string, AcwShowInformation> discoveredShows = new Dictionary<string, AcwShowInformation>();
			foreach(TitanShowFileDirectory drive in this.GetDrives(false))
			{
				if (key == AcwPathDeviceKey.All || key.Equals(drive.PathDevice))
				{
					DiscoverShows(drive, discoveredShows);
				}
			}

			// Empty shows are collected first and removed afterwards, because a dictionary cannot
			// be changed while it is being enumerated.
			var showsToRemove = new List<string>();
			Predicate<AcwShowVersionInformation> veryVersion = v => v.FileType == AcwTitanShowFileType.NotShowFile || v.FileType == AcwTitanShowFileType.Unknown;
			foreach (var show in discoveredShows)
			{
				show.Value.Versions.RemoveAll(veryVersion);
				if (!includeBinary)
				{
					show.Value.Versions.RemoveAll(v => v.FileType == AcwTitanShowFileType.Binary);
				}
				if (show.Value.Versions.Count == 0)
				{
					showsToRemove.Add(show.Key);
				}
			}

			foreach(var show in showsToRemove)
			{
				discoveredShows.Remove(show);
			}

			return discoveredShows;
		}

		public void DiscoverShows(TitanShowFileDirectory drive, Dictionary<string, AcwShowInformation> discoveredShows)
		{
			// A drive on the engine's device is listed by the server; any other drive is scanned
			// on the local file system.
			if (drive.PathDevice.DeviceId == titanEngine.DeviceInfo.Id)
			{
				try
				{
					var listTask = this.TitanShow.GetServerShows();
					// Blocks until the server returns its show list.
					listTask.Wait();

					foreach (var show in listTask.Result)
					{
						foreach (var version in show.Versions)
						{
							// Server time stamps are shifted by the session's server time offset
							// so they compare with local times in the lists.
							version.TimeStamp = version.TimeStamp - this.Session.ServerTimeOffset;
							AcwShowInformation.AddVersionToShows(version, discoveredShows);
						}
					}
				}
				catch (Exception e)
				{
					ExceptionManager.LogException(e, TraceEventType.Error);
					// Any failure is logged and then reported to the menu as a failure to get
					// server shows, ending the whole discovery.
					throw new ObvolinMenuErrorReportException("Failed to Get Server shows");
				}
			}else
			{ 
				// Check all directories configured to be valid
				// Check Path specifed
				string checkDir = drive.PathDevice.Path;
				List<string> scannedDirs = new List<string>();
				try
				{
					// The configured folder is scanned with all subfolders; a failure is logged
					// and the extra scans below still run.
					AcwShowInformation.DiscoverShows(checkDir, SearchOption.AllDirectories, "LocalDevice", discoveredShows);
				}
				catch(Exception e)
				{
					ExceptionManager.LogException(e, TraceEventType.Error);
				}
				finally
				{
					scannedDirs.Add(checkDir);
				}

				// Check Titan/Show Files or Show Files specified
				foreach (var possibleToken in new string[] { ShowController.TitanShowFilePath, "Show Files" })
				{
					// Stripping each token from the configured path yields a parent folder scanned
					// at top level only. For example "E:\Titan\Show Files" gives "E:\" for the
					// first token and "E:\Titan\" for the second; folders already scanned or
					// missing are skipped.
					string searchDir = checkDir.Replace(possibleToken, string.Empty);
					if (Directory.Exists(searchDir) && !scannedDirs.Contains(searchDir))
					{
						try
						{
							AcwShowInformation.DiscoverShows(searchDir, SearchOption.TopDirectoryOnly, "LocalDevice", discoveredShows);
						}
						catch (Exception e)
						{
							ExceptionManager.LogException(e, TraceEventType.Error);
						}
						finally
						{
							scannedDirs.Add(searchDir);
						}
					}
				}
			}
		}

		#endregion
        #region Default Show functions

        [MenuAction("UpdateShowName", typeof(Weltezo.Menus.VoidHandler))]
        public void UpdateShowName()
        {
			// reset sources
			if (!System.IO.Directory.Exists(CurrentPath.Path)
				&& CurrentPath != AcwPathDeviceKey.All)
			{
				this.CurrentPath = this.LocalShowDataPath;
				if (defaultDriveMenuItem != null)
				{
					defaultDriveMenuItem.Highlight = ((AcwPathDeviceKey)this.defaultDriveMenuItem.Tag == this.CurrentPath);
				}
			}
			
			
            if (TitanShow != null)
            {
                // Strips the .d4z, .shw and .d4b extensions from the engine's current show name
                // and copies the result into the save name as well.
                var showInfo = TitanShow.CurrentShow;
                if (showInfo != null && showInfo.Name != null)
                {
					// Get information from current show
                    var name = showInfo.Name;
                    name = name.Replace(".d4z", "");
					name = name.Replace(".shw", "");
                    name = name.Replace(".d4b", "");
                    ShowName = name;
					SaveShowName = ShowName;
					ShowNameEmpty = string.IsNullOrEmpty(ShowName);
                    return;
                }
            }
            // With no engine or no current show the name is cleared and marked empty.
            ShowName = string.Empty;
            ShowNameEmpty = string.IsNullOrEmpty(ShowName);
        }

		#region ShowName

		[MenuProperty("ShowName")]
		private readonly MenuProperty<string> showName = new MenuProperty<string>(string.Empty);
		
		public string ShowName
		{
			get { return showName.Value; }
			set { showName.Value = value; }
		}

		
        [MenuProperty("SaveShowName")]
		private readonly MenuProperty<string> saveShowName = new MenuProperty<string>("Unsaved Show");
        
        public string SaveShowName
        {
        	get { return saveShowName.Value; }
			set { saveShowName.Value = value;}
        }

		[MenuProperty("ShowNameValid")]
		private readonly MenuProperty<bool> showNameValid = new MenuProperty<bool>(false);
		
		public bool ShowNameValid 
		{
			get { return showNameValid.Value; }
			set { showNameValid.Value = value; }
		}

		[MenuAction("UpdateShowNameValid", APIVisible = MenuAPIVisibility.Internal)]
		public void UpdateShowNameValid()
		{
			// A name counts as valid only if it is not empty and neither the shown nor the save
			// name is the "Unsaved Show" placeholder.
			if (SaveShowName == "Unsaved Show" || ShowName == "Unsaved Show" || ShowNameEmpty)
			{
				this.ShowNameValid = false;
			}
			else
			{
				this.ShowNameValid = true;
			}
		}
		
		#endregion
		
		#region StoreSource
		
		[MenuProperty("CurrentPath")]
		private readonly MenuProperty<AcwPathDeviceKey> currentPath = new MenuProperty<AcwPathDeviceKey>(AcwPathDeviceKey.Empty);
		public AcwPathDeviceKey CurrentPath
        {
			get { return currentPath.Value; }
			set { currentPath.Value = value; }
		}
		
		[MenuProperty("CurrentFiles")]
        private readonly MenuProperty<List<MenuItem>> currentFiles = new MenuProperty<List<MenuItem>>(new List<MenuItem>());
        public List<MenuItem> CurrentFiles
        {
			get { return currentFiles.Value; }
			set { currentFiles.Value = value;}
		}
		
		MenuItem defaultDriveMenuItem = null;
		/// <summary>
		/// Moves to the next file in CurrentFiles after the one whose formatted name equals
		/// ShowName; if none matches, the first file is picked, and at the end of the list nothing
		/// changes.
		/// </summary>
		[MenuAction("SelectNext", APIVisible = MenuAPIVisibility.Internal)]
		public void SelectNext()
		{
			var index = 0;
			var current = CurrentFiles.Find(item => ReformatShowFileExtension(item.Tag.ToString()) == ShowName);
			if (current != null) index = CurrentFiles.IndexOf(current) + 1;
			
			if (CurrentFiles.Count > index) ShowName = ReformatShowFileExtension((string)CurrentFiles[index].Tag);
		}
		
		[MenuAction("SelectPrevious", APIVisible = MenuAPIVisibility.Internal)]
		public void SelectPrevious()
		{
			// Mirror of SelectNext, except that with no match the index stays -1 and nothing is
			// selected.
			var index = -1;
			var current = CurrentFiles.Find(item => ReformatShowFileExtension(item.Tag.ToString()) == ShowName);
			if (current != null) index = CurrentFiles.IndexOf(current) - 1;
			
			if (index >= 0 && index < CurrentFiles.Count) ShowName = ReformatShowFileExtension((string)CurrentFiles[index].Tag);
		}
		
		/// <summary>
		/// Keeps one menu item per drive key, so repeated drive lists reuse the same items.
		/// </summary>
		Dictionary<AcwPathDeviceKey, MenuItem> driveItemCache = new Dictionary<AcwPathDeviceKey, MenuItem>();
		[MenuAction("DriveList", APIVisible = MenuAPIVisibility.Internal)]
		public List<MenuItem> DrivesList(bool ignoreMaster)
		{
			var drives = new List<MenuItem>();
			foreach (var drive in GetDrives(ignoreMaster))
			{
				AddDriveItem(drives, drive);
			}
			return drives;
		}
		
		[MenuAction("DriveListOneSelected", APIVisible = MenuAPIVisibility.Internal)]
		public List<MenuItem> DriveListOneSelected(bool ignoreMaster, AcwPathDeviceKey selectedDrive)
		{
			// Highlights only the first item whose key equals selectedDrive; if none matches, no
			// item is highlighted.
			var list = DrivesList(ignoreMaster);

			if (selectedDrive != null)
			{
				var selected = list.Where(drive => (AcwPathDeviceKey)drive.Tag == selectedDrive);

				if (selected.Count() > 0)
				{
					selected.First().Highlight = true;
				}
			}
			return list;
		}
		
		public IEnumerable<TitanShowFileDirectory> GetDrives(bool ignoreMaster)
		{
			// Uses the standard Titan show-files folder on every external drive and includes the
			// internal entry.
			return GetDrives(ignoreMaster, true, TitanShowFilePath);
		}

		public IEnumerable<TitanShowFileDirectory> GetDrives(bool ignoreMaster, bool includeInternal, string pathToInclude)
		{
			// Order is the internal entry, then the engine's directory as a network entry when a
			// role is set and ignoreMaster is false, then ready removable and network drives not
			// listed in IgnoreDrives.
			List<TitanShowFileDirectory> drives = new List<TitanShowFileDirectory>();
			if (includeInternal)
			{
				drives.Add(new TitanShowFileDirectory()
				{
					PathDevice = this.LocalShowDataPath,
					Label = "Internal\nHardDrive",
					Type = DriveType.Fixed
				});
			}
			
			if (!ignoreMaster && this.Session.Role != AcwShowSectionRoles.None)
			{
				drives.Add(new TitanShowFileDirectory()
				{
					PathDevice = new AcwPathDeviceKey(titanEngine.DeviceInfo.DefaultShowDirectory, titanEngine.DeviceInfo.Id),
					Label = titanEngine.DeviceLegend,
					Type = DriveType.Network
				});
			}
			
			try
			{
				foreach (var drive in DriveInfo.GetDrives())
				{
					try
					{
						if (UserSettings.ConsoleSettings != null && !UserSettings.ConsoleSettings.IgnoreDrives.Contains(drive.Name) && drive.IsReady)
						{
							var driveInfo = new TitanShowFileDirectory();
							driveInfo.PathDevice = new AcwPathDeviceKey(Path.Combine(drive.Name, pathToInclude), "LocalDevice");
							driveInfo.Type = drive.DriveType;
							switch (drive.DriveType)
							{
								case DriveType.Removable:
									driveInfo.Label = FormatDriveCaption(drive, "Removable Disk");
									break;
								case DriveType.Network:
									driveInfo.Label = FormatDriveCaption(drive, "Network Disk");
									break;
								// Fixed, optical and other drive types are skipped; the only fixed
								// entry comes from includeInternal.
								default:
									continue;
							}

							drives.Add(driveInfo);
						}
					}catch(IOException e)
					{
						// A drive that fails while being read is logged and skipped; the remaining
						// drives are still checked.
						ExceptionManager.LogException(e, TraceEventType.Warning);
					}
				}
			}
			catch (IOException e)
			{
				ExceptionManager.LogException(e, TraceEventType.Warning);
			}
			catch (UnauthorizedAccessException e)
			{
				ExceptionManager.LogException(e, TraceEventType.Warning);
			}
			return drives;
		}

		private string FormatDriveCaption(DriveInfo drive, string typeName)
		{
			// Network drives are always labelled by drive name; others use the volume label, or
			// the drive name if it is blank, for example "Removable Disk\nE:\".
			string volumeLabel = drive.DriveType == DriveType.Network ? string.Empty : drive.VolumeLabel;
			return string.Format("{0}\n{1}", typeName, string.IsNullOrEmpty(volumeLabel) ? drive.Name : volumeLabel);
		}

		private MenuItem AddDriveItem(List<MenuItem> driveItems, TitanShowFileDirectory drive)
		{
			MenuItem driveItem;
			var key = drive.PathDevice;
			// A cached item is reused; its handlers are cleared each time and its highlight
			// recomputed against CurrentPath.
			if (!driveItemCache.TryGetValue(key, out driveItem))
			{
				driveItem = new MenuItem(key.ToString(), key.ToString(), drive.Label);
				driveItem.Tag = key;
				driveItemCache.Add(key, driveItem);
			}
			driveItem.ClearEvents(); // Clear events from users, as they are updated quite often
			driveItem.Highlight = ((AcwPathDeviceKey)driveItem.Tag == this.CurrentPath);
			driveItems.Add(driveItem);
			return driveItem;
		}
		
		#endregion

		[MenuProperty("LoadState")]
		private readonly MenuProperty<LoadStates> loadState = new MenuProperty<LoadStates>(LoadStates.NoShow);
		
		public LoadStates LoadState
		{
			get { return loadState.Value; }
			set { loadState.Value = value; }
		}

        /// <summary>
        /// Copies the engine's load state into LoadState unless LoadError is set, so an error
        /// screen stays until ClearError or a new load resets the flag.
        /// </summary>
        public void UpdateLoadState()
        {
			// Do not close the savingscreen with successful load,
			// if there was a previous error. Ensures load friendly
			// messages stay on screen.
			if(LoadError)
			{
				return;
			}
            try
            {
                if (TitanShow != null)
                {
                    LoadState = TitanShow.LoadState;
                }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
		}


		
		/// <summary>
		/// Poll interval for WaitUntilShowStopsLoading.
		/// </summary>
		private readonly TimeSpan DefaultPollTime = TimeSpan.FromMilliseconds(900);
		
		/// <summary>
		/// Blocks until the engine is no longer loading, polling every 900 ms on a timer thread.
		/// The event is set once the state leaves Loading, or when there is no engine client or an
		/// error is flagged; the state seen last is copied into LoadState.
		/// </summary>
		private void WaitUntilShowStopsLoading()
		{
			ManualResetEvent loadedShowEvent = new ManualResetEvent(false);
			
            Timer timer = new Timer(
                status =>
                {
                    try
                    {
                        if (TitanShow != null && !this.LoadError)
                        {
                            var state = TitanShow.LoadState;
                            if (state == LoadStates.Loading)
                            {
                                loadedShowEvent.Reset();
                            }
                            else
                            {
                                loadedShowEvent.Set();
                                LoadState = state;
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
                }
            );

            try
            {
                timer.Change(DefaultPollTime, DefaultPollTime);

                // After LoadShowTimeout without the event, the timeout is logged and LoadFinished
                // plus ConnectToEngineTimeOut are fired so the UI can leave the loading screen.
                if (!loadedShowEvent.WaitOne(ShowController.LoadShowTimeout))
                {
                    throw new System.TimeoutException("The Load Show action is taking too much time. Please try again.");
                }
            }
            catch(TimeoutException te)
            {
                ExceptionManager.LogException(te, TraceEventType.Error);
                Provider.FireEvent("Show.LoadFinished");
                Provider.FireEvent("Show.ConnectToEngineTimeOut");
            }
			finally
			{
				// The timer is stopped and disposed on every path, so no poll runs after the
				// method returns.
				timer.Change(Timeout.Infinite, Timeout.Infinite);
				timer.Dispose();
			}
        }
		
		#region AutoSave

        [MenuProperty("AutoSave.Enabled")]
		private readonly MenuProperty<bool> autoSaveEnabled = new MenuProperty<bool>(false);

		public bool AutoSaveEnabled
		{
			get { return autoSaveEnabled.Value; }
			set { autoSaveEnabled.Value = value;}
		}

		[MenuPropertyChanged("AutoSave.Enabled", "Autosave On/Off")]
		void ShowController_AutosaveValueChanged(object sender, EventArgs e)
		{
			// Only changes not authored by Owner reach the engine; values copied from the engine
			// or reset locally use Owner and are not sent back. The other property handlers below
			// follow the same rule.
			var param = e as ActionParameterChangedEventArgs;
			if (TitanShow != null
				&& param != null && param.Author != MenuPropertyAuthorCredentials.Owner)
			{
				SetShowPropertyValue(new TitanProperty<ShowProperties>(ShowProperties.AutosaveEnabled, this.AutoSaveEnabled));
			}
		}

        [MenuProperty("AutoSave.Duration")]
		private readonly MenuProperty<int> autoSaveDuration = new MenuProperty<int>(0);
		
		public int AutoSaveDuration
		{
			get { return autoSaveDuration.Value; }
			set { autoSaveDuration.Value = value; }
		}		
		
		[MenuPropertyChanged("AutoSave.Duration", "Autosave Duration Changed")]
		void ShowController_AutosaveDurationValueChanged(object sender, EventArgs e)
		{
			var param = e as ActionParameterChangedEventArgs;
			if (TitanShow != null
				&& param != null && param.Author != MenuPropertyAuthorCredentials.Owner)
			{
				SetShowPropertyValue(new TitanProperty<ShowProperties>(ShowProperties.AutosaveDuration, this.AutoSaveDuration));
			}
		}

        [MenuProperty("AutoSave.MaxCount")]
		private readonly MenuProperty<int> autoSaveMaxCount = new MenuProperty<int>(5);
		
		public int AutoSaveMaxCount
		{
			get { return autoSaveMaxCount.Value; }
			set { 
				// Assigns only when the value differs from the current one.
				if (value != autoSaveMaxCount.Value)
				{
					autoSaveMaxCount.Value = value;
				}
			}
		}
		
		[MenuPropertyChanged("AutoSave.MaxCount", "Autosave Number Changed")]
		void OnAutoSaveMaxCountChanged(object sender, EventArgs e)
		{
			var param = e as ActionParameterChangedEventArgs;
			if (TitanShow != null
				&& param != null && param.Author != MenuPropertyAuthorCredentials.Owner)
			{
				SetShowPropertyValue(new TitanProperty<ShowProperties>(ShowProperties.AutosaveMaxCount, this.AutoSaveMaxCount));
			}
		}

		[MenuAction("AutoSave.Update", typeof(VoidHandler))]
		public void UpdateAutoSave()
		{
			// Copies autosave settings from the engine; without an engine client the defaults are
			// on, a duration of 30 and a count of 5.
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

        /// <summary>
        /// Values outside 1 to 44 Hz are clipped at both ends; the engine-side property is
        /// RenderFrameRate.
        /// </summary>
        [MenuProperty("RenderFrameRate")]
		private readonly MenuProperty<int> _RenderFrameRate = new MenuProperty<int>(40)
        {DisplayName = "Render Frame Rate (Hz)", MinValue = 1, MaxValue = 44, ClipValue = ClippingType.ClipBoth, Description = "The system wide render frame rate. Modifying this value changes the DMX output frame rate."};
		
		public int RenderFrameRate
		{
			get { return _RenderFrameRate.Value; }
			set { _RenderFrameRate.Value = value; }
		}
		
		[MenuPropertyChanged("RenderFrameRate", "Render Frame Rate (Hz)")]
		void ShowController_RenderFrameRateChanged(object sender, EventArgs e)
		{
			var param = e as ActionParameterChangedEventArgs;
			if (TitanShow != null
				&& param != null && param.Author != MenuPropertyAuthorCredentials.Owner)
			{
				SetShowPropertyValue(new TitanProperty<ShowProperties>(ShowProperties.RenderFrameRate, this._RenderFrameRate.Value));
			}
		}

        [MenuProperty("LockStartUpShowFile")]
		private readonly MenuProperty<bool> lockStartUpShowFile = new MenuProperty<bool>(false);
		
		public bool LockStartUpShowFile
		{
			get { return lockStartUpShowFile.Value; }
			set { lockStartUpShowFile.Value = value;}
		}

        [MenuPropertyChanged("LockStartUpShowFile", "Lock Startup Show Changed")]
		void ShowController_LockShutdownFileValueChanged(object sender, EventArgs e)
		{
			var param = e as ActionParameterChangedEventArgs;
			if (TitanShow != null
				&& param != null && param.Author != MenuPropertyAuthorCredentials.Owner)
			{
				SetShowPropertyValue(new TitanProperty<ShowProperties>(ShowProperties.LockShutdownFile, this.LockStartUpShowFile));
			}
		}

		[MenuAction("UpdateStartupShowLockFile")]
		public void UpdateStartupShowLockFile()
		{
			// Needs a connected engine client, as TitanShow is dereferenced directly.
			TitanShow.UpdateStartupShowLockFile();
		}

		public void UpdateShowSettings()
		{
			// Values are written with Owner credentials so copying them from the engine does not
			// fire a write back to it.
			if (TitanShow != null)
			{
				this.lockStartUpShowFile.SetValue(TitanShow.LockStartUpShowFile, MenuPropertyAuthorCredentials.Owner);
				this.runStartupPlaybacksEnabled.SetValue(TitanShow.RunStartupPlaybacks, MenuPropertyAuthorCredentials.Owner);
				this._RenderFrameRate.SetValue(TitanShow.GetShowPropertyValue(ShowProperties.RenderFrameRate).Value, MenuPropertyAuthorCredentials.Owner);
			}
			else
			{
				this.lockStartUpShowFile.SetValue(false, MenuPropertyAuthorCredentials.Owner);
				this.runStartupPlaybacksEnabled.SetValue(true, MenuPropertyAuthorCredentials.Owner);
				this._RenderFrameRate.SetValue(40, MenuPropertyAuthorCredentials.Owner);
			}
		}

        [MenuProperty("RunStartupPlaybacksEnabled")]
        private readonly MenuProperty<bool> runStartupPlaybacksEnabled = new MenuProperty<bool>(true) { DisplayName = "Run Startup Playbacks" };

		public bool RunStartupPlaybacksEnabled
		{
			get { return runStartupPlaybacksEnabled.Value; }
			set { runStartupPlaybacksEnabled.Value = value;}
		}

		[MenuPropertyChanged("RunStartupPlaybacksEnabled", "Run Startup Playbacks Changed")]
		void RunStartupPlaybacksEnabled_ValueChanged(object sender, EventArgs e)
		{
			var param = e as ActionParameterChangedEventArgs;
			if (TitanShow != null
				&& param != null && param.Author != MenuPropertyAuthorCredentials.Owner)
			{
				SetShowPropertyValue(new TitanProperty<ShowProperties>(ShowProperties.RunStartupPlaybacks, this.RunStartupPlaybacksEnabled));
			}
		}

		#endregion
        #endregion

        #region ITitanController
		
		private ITitanSession session;
		private TitanClientAdaptor<IShow, IShowSectionEvents> titanShowClient;
        /// <summary>
        /// Gets or sets the Titan session
        /// </summary>
		public ITitanSession Session
		{
			get { return session; }
            set
			{
                // Handlers are moved from the old session to the new one, so only one session
                // raises connect and disconnect here.
                if (this.session != null)
                {
                    this.session.Connected -= this.OnSessionConnected;
                    this.session.Disconnected -= this.OnSessionDisconnected;
                }
                this.session = value;
                if (this.session != null)
                {
                    this.session.Connected += this.OnSessionConnected;
                    this.session.Disconnected += this.OnSessionDisconnected;
                }
                
                // Child controllers that take a session get the same value, null included.
                foreach (var controller in childControllers)
                {
                    var tc = controller as ITitanController;
                    if (tc != null)
                    {
                        tc.Session = value;
                    }
                }
			}
		}

        protected TitanClientAdaptor<IShow, IShowSectionEvents> ShowClient { 
			get { return this.titanShowClient; }
			set
			{
				// Swapping clients moves every callback handler from the old client to the new
				// one; assigning the same client again does nothing, which avoids double
				// subscriptions.
				if (this.titanShowClient != value)
				{
					if (this.titanShowClient != null)
					{
						this.titanShowClient.CallbackEvents.Load -= this.OnLoad;
						this.titanShowClient.CallbackEvents.LoadError -= this.OnLoadError;
						this.titanShowClient.CallbackEvents.LoadWarning -= this.CallbackEvents_LoadWarning;
						this.titanShowClient.CallbackEvents.LoadFinished -= this.OnLoadFinished;
						this.titanShowClient.CallbackEvents.LoadStarted -= this.OnLoadStarted;
						this.titanShowClient.CallbackEvents.LoadShowProgress -= this.OnLoadSaveShowProgress;

						this.titanShowClient.CallbackEvents.NewError -= this.OnNewError;
						this.titanShowClient.CallbackEvents.BeforeNew -= this.OnBeforeNew;
						this.titanShowClient.CallbackEvents.New -= this.OnNew;
						this.titanShowClient.CallbackEvents.AfterNew -= this.OnNewFinished;
						
						this.titanShowClient.CallbackEvents.SaveError -= this.OnSaveError;
						this.titanShowClient.CallbackEvents.SaveFinished -= this.OnSaveFinished;
						
						this.titanShowClient.CallbackEvents.StartupShowFailed -= this.OnStartupShowFailed;

						this.titanShowClient.CallbackEvents.ClientStreamSaveFinished -= this.titanShow_ClientStreamSaveFinished;
						this.titanShowClient.CallbackEvents.StreamingEvent -= this.show_StreamingEvent;
					}
					
					this.titanShowClient = value;
					
					if (this.titanShowClient != null)
					{
						this.titanShowClient.CallbackEvents.Load += this.OnLoad;
						this.titanShowClient.CallbackEvents.LoadError += this.OnLoadError;
						this.titanShowClient.CallbackEvents.LoadWarning += this.CallbackEvents_LoadWarning;
						this.titanShowClient.CallbackEvents.LoadFinished += this.OnLoadFinished;
						this.titanShowClient.CallbackEvents.LoadStarted += this.OnLoadStarted;
						this.titanShowClient.CallbackEvents.LoadShowProgress += this.OnLoadSaveShowProgress;

						this.titanShowClient.CallbackEvents.NewError += this.OnNewError;
						this.titanShowClient.CallbackEvents.BeforeNew += this.OnBeforeNew;
						this.titanShowClient.CallbackEvents.New += this.OnNew;
						this.titanShowClient.CallbackEvents.AfterNew += this.OnNewFinished;
						
						this.titanShowClient.CallbackEvents.SaveError += this.OnSaveError;
						this.titanShowClient.CallbackEvents.SaveFinished += this.OnSaveFinished;
						
						this.titanShowClient.CallbackEvents.StartupShowFailed += this.OnStartupShowFailed;
						
						this.titanShowClient.CallbackEvents.ClientStreamSaveFinished += this.titanShow_ClientStreamSaveFinished;
						this.titanShowClient.CallbackEvents.StreamingEvent += this.show_StreamingEvent;
					}
				}
			}
		}

		private void titanShow_ClientStreamSaveFinished(object sender, ClientStreamSaveFinishedEventArgs args)
		{
			// Acts only on successful stream saves addressed to this client id. The server file is
			// copied into a temporary file first and copied over the client path only when that
			// temporary file exists and is not empty, so a failed transfer leaves the previous
			// client file alone.
			if (args.Status && args.ClientId == this.Session.ClientId)
			{
				// In case of a failure, the client file could be destroyed before copying begins, so we use techniqueby http://stackoverflow.com/a/7679710
				// which involves using a temp file
				string tempFilePath = Path.GetTempFileName();
				try
				{
				    using (Stream showStream = FileStreaming.GetShow(args.ServerFilePath))
					using (FileStream tempStream = new FileStream(tempFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write))
				    {
					    byte[] buffer = new byte[65000];
						int read = 1;
						while (read > 0)
						{
							// Copies in 65000-byte chunks until Read returns 0; the loop starts
							// with read = 1 so the first read always happens.
							read = showStream.Read(buffer, 0, buffer.Length);
							tempStream.Write(buffer, 0, read);
							tempStream.Flush();
						}
				    }
				}
				catch (System.IO.IOException e)
				{
					// On a disk or timeout failure the partial temporary file is removed, so the
					// length check below skips the copy.
					ExceptionManager.LogException(new ObvolinMenuShowReportException("Failed to save the show. Disk Full.",e), TraceEventType.Critical);
					if (File.Exists(tempFilePath))
					{
						File.Delete(tempFilePath);
					}
				}
				catch (TimeoutException e)
				{
					ExceptionManager.LogException(new ObvolinMenuShowReportException("Failed to save the show. Timed out waiting for server to respond.", e), TraceEventType.Critical);
					if (File.Exists(tempFilePath))
					{
						File.Delete(tempFilePath);
					}
				}

				if (File.Exists(tempFilePath) && new FileInfo(tempFilePath).Length > 0)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(args.ClientFilePath));
					File.Copy(tempFilePath, args.ClientFilePath, true);
				}
				// The temporary file is always removed after the copy.
				if (File.Exists(tempFilePath))
				{
					File.Delete(tempFilePath);
				}
			}
		}

        protected virtual IShow TitanShow
        {
            get
            {
                // Null while disconnected; members that call TitanShow directly need a connected
                // session.
                if (this.ShowClient != null)
                {
                    return this.ShowClient.Client;
                }
                return null;
            }
        }

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The first callback runs when the client is set up: it registers SaveShowSection as
            // the section save handler, registers the section under this role and client id, and
            // copies name and version onto the session. The second unregisters the section when
            // the client is torn down.
            this.ShowClient = this.Session.GetClient<IShow, IShowSectionEvents>(
                c =>
                {
                    ShowSection.RegisterSectionSaveHandler(new SaveShowSectionHandler(SaveShowSection));
					
                    c.RegisterShowSection(this.SectionName, this.Session.Role, this.Session.ClientId);
					this.Session.SectionName = this.SectionName;
					this.Session.SectionVersion = this.SectionVersion;
                },
                c => { 
					c.UnregisterShowSection(this.SectionName, this.Session.ClientId);
				});

			// A separate streaming client carries show files for streamed loads and client-side
			// saves.
			this.FileStreamingClient = this.Session.GetClient<IStreaming>();
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Clearing the client unsubscribes every engine callback through the ShowClient
            // setter.
            this.ShowClient = null;
			this.FileStreamingClient = null;
        }

		private IStreaming FileStreaming
		{
			get
			{
				if (this.FileStreamingClient != null)
				{
					return this.FileStreamingClient.Client;
				}
				return null;
			}
		}

		TitanClientAdaptor<IStreaming, Weltezo.Acw.INullInterface> FileStreamingClient { get; set; }
        #endregion
        #region Loading and Saving stub calls

        public void Dispose()
		{
            base.Dispose();
            ExceptionManager.Manager.RecordException(new ObvolinLifecycleLogEntry(ApplicationLifecycleEvents.LifecycleEnd, "SHUTDOWN - Disposing Show Controller"), TraceEventType.Information);
		}
		
    	/// <summary>
    	/// Controllers whose Save output forms the show section, written in registration order.
    	/// </summary>
    	List<Controller> showSaveClients = new List<Controller>();
        public void RegisterToLoadSaveReset(Controller saveableController)
        {
            showSaveClients.Add(saveableController);
        }

		public void RemoveLoadSaveReset(Controller saveableController)
		{
			showSaveClients.Remove(saveableController);
		}

        // build section data and compress, catch any errors and create empty section
        // this is used by the engine call backs for save show
        public SectionClientData SaveShowSection()
        {
            // With no registered controllers the save fails through a FaultException to the engine
            // instead of returning an empty section.
            if (showSaveClients.Count == 0)
            {
			    throw new FaultException("All controllers are shutdown, aborting save");
            }

			// The Save Show is running on a callback thread from Titan, but the .Net operations that generate the save data
            // can block waiting for MessageBox's etc, which then blocks the code in Titan that has Titans main lock. So, we need
            // to run the actual XML generation code on a menu thread, not on the callback thread.
			// After a timeout of 2 minutes, do a save anyway, even if we are still waiting.
						
			ShowController.SaveShowState saveState = new ShowController.SaveShowState();
			// The XML is built on a pool thread while this callback thread waits up to 120000 ms,
			// two minutes. On time the built data is returned; otherwise the failure is logged and
			// null goes back to the engine.
			ThreadPool.QueueUserWorkItem(this.SaveShowSectionThread, saveState);
			
			if (saveState.Wait.WaitOne(1000 * 120, false))
			{
				return saveState.ShowData;
			}
			ExceptionManager.LogException(new ObvolinSaveShowException("Failed to save the show section within the 2 minute time limit. An empty show section is being returned to the Titan engine."), TraceEventType.Error);
            return null;
        }
		
        /// <summary>
        /// Shared between the waiting callback and the pool thread: the thread fills ShowData and
        /// then signals Wait.
        /// </summary>
        private class SaveShowState
        {
        	public SectionClientData ShowData = null;
        	public AutoResetEvent Wait = new AutoResetEvent(false);
        }
        
        public void SaveShowSectionThread(object state)
		{
        	// Builds the section under a system thread token; any error is logged and ShowData
        	// stays null, and Wait is always signalled so SaveShowSection returns without waiting
        	// out the full limit.
        	var saveState = state as ShowController.SaveShowState;
			try
        	{
        		using (var token = this.Session.CreateThreadToken("Panel Update Show Section"))
				{
					token.Token.System = true;
					if (saveState == null)
        		    {
        		        throw new ObvolinSaveShowException("The save state when saving the show sections is of the wrong type.");
        		    }
        		    saveState.ShowData = this.BuildShowSectionDataForSave();
				}
        	}
        	catch (Exception e)
        	{
        		ExceptionManager.LogException(new ObvolinSaveShowException("An error occurred while saving the show.", e), TraceEventType.Warning);
        	}
        	finally
        	{
        	    saveState.Wait.Set();
        	}
		}
		
		public SectionClientData BuildShowSectionDataForSave()
		{
			ExceptionManager.Manager.RecordException(new ObvolinLifecycleLogEntry(ApplicationLifecycleEvents.ShowSectionSave, "Building show section to save"), TraceEventType.Verbose);
            // Fragment conformance lets each controller write sibling root elements, which are
            // joined into one string.
            var settings = new XmlWriterSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.Indent = true;

            StringBuilder sb = new StringBuilder();
            var windowData = new StringBuilder();
            foreach (var controller in showSaveClients)
            {
                try
                {
                    // The builder is cleared for each controller and appended only after a clean
                    // Save, so a controller that throws adds nothing and the rest are still saved.
                    sb.Clear();
                    using (var writer = XmlWriter.Create(sb, settings))
                    {
                        controller.Save(writer);
                    }

                    windowData.Append(sb.ToString());
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(new ObvolinSaveShowException(string.Format("Failed to save the show information for {0}.",
                        controller.GetType().ToString()), ex), TraceEventType.Warning);
                }
            }
			
			// Until this section is fully loaded, the Session.SectionName and Session.SectionVersion arnt correctly set.
			return new SectionClientData()
			{
			    Name = this.SectionName,
			    Version = this.SectionVersion,
			    ClientId = this.Session.ClientId,
			    Data = windowData.ToString()
			};
		}
		
		
		public event EventHandler BeforeNewShowEvent;
		
		protected void RaiseBeforeNewShowEvent()
		{
			if (this.BeforeNewShowEvent != null)
			{
				this.BeforeNewShowEvent(this, EventArgs.Empty);
			}
		}
		
		public event EventHandler<LoadingShowArgs> LoadingShow;

        protected void OnLoadingShow(XmlDocument document, NewShowInformation showInformation)
        {
            if (LoadingShow != null)
            {
                LoadingShow(this, new LoadingShowArgs(document, showInformation));
            }
        }

        public void OnLoadSaveShowProgress(object sender, LoadShowProgressEventArgs e)
		{
			// Dispatches by payload type: progress information and status information each raise
			// their own event, and any other payload is ignored.
			this.loadShowProgressNotifications.Invoke(() =>
			{
				var progressInfo = e.Info as LoadShowProgressInformation;
				if (progressInfo != null)
				{
					this.RaiseLoadSaveShowProgressReceivedNotification(progressInfo);
					return;
				}

				var statusInfo = e.Info as LoadShowStatusInformation;
				if (statusInfo != null)
				{
					this.RaiseLoadSaveShowStatusReceivedNotification(statusInfo);
					return;
				}
			});
		}

		public event EventHandler<EventArgs<LoadShowProgressInformation>> LoadSaveShowProgressReceived;

		private void RaiseLoadSaveShowProgressReceivedNotification(LoadShowProgressInformation info)
		{
			if (this.LoadSaveShowProgressReceived != null)
			{
				this.LoadSaveShowProgressReceived(this, new EventArgs<LoadShowProgressInformation>(info));
			}
		}

		public event EventHandler<EventArgs<LoadShowStatusInformation>> LoadSaveShowStatusReceived;

		private void RaiseLoadSaveShowStatusReceivedNotification(LoadShowStatusInformation info)
		{
			if (this.LoadSaveShowStatusReceived != null)
			{
				this.LoadSaveShowStatusReceived(this, new EventArgs<LoadShowStatusInformation>(info));
			}
		}
		
		public IEnumerable<AcwLoadShowProgressType> GetValidLoadSaveShowSections(int showFileVersion)
		{
			return this.TitanShow.GetValidLoadSaveShowSections(showFileVersion);
		}

        private delegate string GetStringHandler();
		

		private delegate void NewShowHandler(NewShowInformation info);
		
		/// <summary>
		/// Moves LoadState to WaitingOnOtherApp unless the engine says to wait for a new show, runs
		/// DoNew, and re-reads the engine's load state in finally whether or not DoNew failed.
		/// </summary>
		private void NewShowWorkItem(NewShowInformation info)
		{
			try
			{
			    // set to waiting on other settings while loading the new show
			    if (info.NewShowType != AcwNewShowType.WaitForNewShow)
			    {
			        LoadState = LoadStates.WaitingOnOtherApp;
			    }
			    DoNew(info);
			}
			catch (Exception e)
			{
				ExceptionManager.LogException(e, TraceEventType.Error);
			}
			finally
			{	// Need to let Expert know that its lockup timeout should be checked in case it was disabled when the new Show was sent
				UpdateLoadState();
			}
		}

        private void DoNew(NewShowInformation info)
        {
            ExceptionManager.Manager.RecordException(new ObvolinLifecycleLogEntry(ApplicationLifecycleEvents.ShowNew, "Starting new show"), TraceEventType.Verbose);
			// Listeners get an empty document with the new-show information under showLock and a
			// system thread token, then the show name is refreshed from the engine.
			lock (showLock)
			{
                using (var token = this.Session.CreateThreadToken("Panel New Show"))
				{
					token.Token.System = true;
					this.OnLoadingShow(new XmlDocument(), info);
				}
			}
			this.UpdateShowName();
        }
		
		private void OnBeforeNew(object sender, EventArgs e)
		{
			// Raised from the queue so BeforeNewShowEvent handlers never run on the callback
			// thread.
			asyncShowActions.Invoke( ()=>{ RaiseBeforeNewShowEvent(); });
		}
		
        public void OnNew(object sender, NewEventArgs eo)
        {
            asyncShowActions.Invoke(
				() => {
		            // WaitForNewShow means the engine is still loading, so Loading is set
		            // directly; otherwise the engine's state is read.
		            if (eo.Info.NewShowType == AcwNewShowType.WaitForNewShow) 
					{ // This state requires us to wait, cause the engine is probably just loading a show.
						LoadState = LoadStates.Loading;
		            } 
					else 
					{
						UpdateLoadState();
		            }
				});
        }

        public void OnNewError(object sender, NewErrorEventArgs e)
        {
        	asyncShowActions.Invoke(
				() => {
		        ExceptionManager.LogException(new ObvolinException(e.Ex.Message),TraceEventType.Error);
		        UpdateLoadState();
				}
        	);
        }		

        public void OnLoadFinished(object sender, EventArgs e)
        {
            // Each finished load queues DoLoading, which reads the show section and then reports
            // the load as finished.
            asyncShowActions.Invoke(() => { DoLoading(); });
        }

        public void DoLoading()
        {
            try
            {
				// Sets Loading, loads the section, then runs the finish steps directly; LoadState
				// is re-read from the engine in finally even after an error.
				using (var token = this.Session.CreateThreadToken("Panel Load Show"))
				{ // Session Role and TitanShow are now valid.
					token.Token.System = true;
		            LoadState = LoadStates.Loading;
		            ExceptionManager.Manager.RecordException(new ObvolinLifecycleLogEntry(ApplicationLifecycleEvents.ShowLoad, "Starting loading show"), TraceEventType.Verbose);
					LoadShowSection(null);
					this.LoadFinishedWorkItem(null);
				}
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
			finally
			{
				UpdateLoadState();
			}
        }

		#region LoadError

        [MenuProperty("LoadError")]
		private readonly MenuProperty<bool> loadError = new MenuProperty<bool>(false);

		public bool LoadError
		{
			get { return loadError.Value; }
			set { loadError.Value = value;}
		}

        [MenuProperty("ShowEventLogButton")]
        private readonly MenuProperty<bool> showEventLogButton = new MenuProperty<bool>(false);

        public bool ShowEventLogButton
        {
            get { return showEventLogButton.Value; }
            set { showEventLogButton.Value = value; }
        }

		[MenuAction("ClearError", typeof(VoidHandler))]
		public void ClearError()
		{
			this.LoadError = false;
			UpdateLoadState();
		}
		#endregion

		public event EventHandler LoadShowFinished;
		private void RaiseLoadShowFinished()
		{
			if (LoadShowFinished != null)
			{
				this.LoadShowFinished(this, EventArgs.Empty);
			}
		}

        private void LoadFinishedWorkItem(object state)
        {
            try
            {
		        // Subscribers to LoadShowFinished run before the menu event is fired under
		        // showLock, then the name and load state are refreshed.
		        if (LoadShowFinished != null)
		        {
		            LoadShowFinished(this, EventArgs.Empty);
		        }

		        lock (showLock)
		        {					
					Provider.FireEvent("Show.LoadFinished");
		        }
                this.UpdateShowName();
				UpdateLoadState();
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
        }
		
		public event EventHandler LoadStarted;
        public void OnLoadStarted(object sender, EventArgs e)
        {
						
            asyncShowActions.Invoke(
				() => {
					// Fired before the engine state is read, and before the LoadStarted
					// subscribers run.
					Provider.FireEvent("Show.LoadStarted");
		            UpdateLoadState();
		            if (LoadStarted != null)
		            {
		            	LoadStarted(this, EventArgs.Empty);
		            }
				});
        }

        private void OnLoad(object sender, EventArgs e)
        {
            asyncShowActions.Invoke(
				() => {
            	UpdateLoadState();
				}
			);
        }

		public void OnLoadError(object sender, LoadErrorEventArgs e)
		{
			asyncShowActions.Invoke(
				() => {
					TitanLoadShowException tEx = e.Ex;

					ExceptionManager.LogException(new ObvolinException(tEx.Message), TraceEventType.Error);
					
					// A node-unavailable error fires the TitanNet error event and still runs the
					// normal finish path. Other errors are shown to the user and set LoadError,
					// which freezes LoadState; file version errors also reveal the event-log
					// button.
					if ( tEx is TitanLoadShowNodeUnavailableException )
					{
						Provider.FireEvent("Show.LoadTitanNetError");
						OnLoadFinished(this, EventArgs.Empty);
					}
					else
					{
						string messageToUser = null;	
						if ( tEx is TitanLoadFileVersionException )
						{
							ShowEventLogButton = true;
							messageToUser = tEx.UserMessage + " See event log for details.";
						}
						else 
						{
							messageToUser = "An error occurred loading or saving the show:\n" + tEx.UserMessage;
						}
						
						ExceptionManager.LogException(new ObvolinMenuShowReportException(messageToUser), TraceEventType.Critical);
						LoadError = true; 
					}
					
					UpdateLoadState();
				}
			);
		}

		private void CallbackEvents_LoadWarning(object sender, LoadWarningEventArgs e)
		{
			asyncShowActions.Invoke(
				() =>
				{
					// A null warning exception is ignored; otherwise the message is logged and the
					// severity passed with the LoadXMLWarning event.
					TitanLoadShowLoadXmlException ex = e.Ex;
					if (ex != null)
					{
						ExceptionManager.LogException(new ObvolinException(ex.UserMessage), TraceEventType.Error);
						Provider.FireEvent("Show.LoadXMLWarning", new ActionParameter("severity", ex.SeverityLevel));
					}
				}
			);
		}
		
        public void OnSaveFinished(object sender, EventArgs e)
        {
			// Events that are not SaveFinishedEventArgs are ignored.
			var args = e as SaveFinishedEventArgs;
			if (args != null)
			{
				asyncShowActions.Invoke(() =>
				{
					SaveFinishedWorkItem(args);
				});	
			}
        }				
        
		private void SaveFinishedWorkItem(SaveFinishedEventArgs args)
		{
		    try
			{
                // A save to SHUTDOWN.d4b raises no SaveFinished event and leaves the show name
                // alone.
                if (System.IO.Path.GetFileName(args.ShowFullPath) == "SHUTDOWN.d4b")
				{
					return;
				}
				lock (showLock)
					{
		            this.UpdateShowName();
					Provider.FireEvent("Show.SaveFinished");
					}
			}
			catch (Exception e)
			{
				ExceptionManager.LogException(e, TraceEventType.Error);
			}
		}

        public void OnSaveError(object sender, SaveErrorEventArgs e)
        {
			asyncShowActions.Invoke(()=>{

					// The technical message is logged as an error and the user message separately
					// as a critical show report.
					TitanSaveShowException titanEx = e.Ex;

					ExceptionManager.LogException(new ObvolinException(titanEx.Message), TraceEventType.Error);
					ExceptionManager.LogException(new ObvolinMenuShowReportException(titanEx.UserMessage), TraceEventType.Critical);
				});
        }

		[MenuAction("UpdateShowSection", typeof(VoidHandler))]
		public void UpdateShowSection()
		{
            if (this.TitanShow != null)
			{
				// Rebuilds the section from every registered controller and pushes it to the
				// engine under a system thread token; does nothing while disconnected.
				using (var token = this.Session.CreateThreadToken("Panel Save"))
				{
					token.Token.System = true;
					this.TitanShow.UpdateShowSection(this.BuildShowSectionDataForSave());
				}
			}
		}

        public void OnStartupShowFailed(object sender, EventArgs e)
        {
        	asyncShowActions.Invoke(()=>{UpdateLoadState();});
        }


        public void OnNewFinished(object sender, AfterNewEventArgs e)
        {
            var info = e.Info;
			try
			{
	            // NewShowWorkItem is always queued; NewFinishedWorkItem follows it on the same
	            // queue only when the engine is not waiting for a new show.
	            asyncShowActions.Invoke(new NewShowHandler(NewShowWorkItem), info);
                if (info.NewShowType != AcwNewShowType.WaitForNewShow)
                {
                    asyncShowActions.Invoke(NewFinishedWorkItem);
                }
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}
		
		private void NewFinishedWorkItem()
		{
			try
			{
				lock (showLock)
				{
					UpdateLoadState();
					Provider.FireEvent("Show.NewFinished");
				}
			}
			catch (Exception e)
			{
				ExceptionManager.LogException(e, TraceEventType.Error);
			}
		}

        public event EventHandler<StreamingEventEventArgs> StreamingEvent;
        private void show_StreamingEvent(object sender, StreamingEventEventArgs args)
        {
            if (StreamingEvent != null)
            {
                StreamingEvent(this, args);
            }
        }
        #endregion

        /// <summary>
        /// The XML node name of this controller
        /// </summary>
        public override string XmlNodeName
        {
            get { return "showController"; }
        }
        /// <summary>
        /// Reset the properties
        /// </summary>
        public override void Reset()
        {
            this.RefreshProperties();
        }

        internal void BeginPanelLoad(bool firstConnect)
        {
			// First connect reads the engine's state and runs the normal finish path unless the
			// engine is loading or has no show. Otherwise LoadState is set to Loading and a second
			// action is queued that waits for the engine, resets listeners to an empty
			// WaitForNewShow document, loads the section and fires the finish events, refreshing
			// name and state in finally.
			asyncShowActions.Invoke(() =>
			{
				if (firstConnect)
				{
					UpdateLoadState();
					if (LoadState != LoadStates.Loading
						&& LoadState != LoadStates.LoadingNoControl
						&& LoadState != LoadStates.NoShow)
					{
						OnLoadFinished(this, EventArgs.Empty);
					}
				}
				else
				{
					this.LoadState = LoadStates.Loading;
                    // This is done asynchronously, to avoid other WPF services timing out.
		            asyncShowActions.Invoke(() =>
		            {
		                try
		                {
		                    WaitUntilShowStopsLoading();

		                    using (var token = this.Session.CreateThreadToken("Panel Connect"))
		                    {
		                        token.Token.System = true;
		                        lock (this.showLock)
		                        {
		                            ExceptionManager.Manager.RecordException(new ObvolinLifecycleLogEntry(ApplicationLifecycleEvents.ShowNew, "Starting new show"), TraceEventType.Verbose);
		                            var nsi = new NewShowInformation()
		                            {
		                                NewShowType = AcwNewShowType.WaitForNewShow,
		                                WipeOptions = AcwShowParts.All
		                            };
		                            this.OnLoadingShow(new XmlDocument(), nsi);
		                            ExceptionManager.Manager.RecordException(new ObvolinLifecycleLogEntry(ApplicationLifecycleEvents.ShowLoad, "Starting loading show"), TraceEventType.Verbose);
		                            this.LoadShowSection(null);
		                            this.RaiseLoadShowFinished();
		                            this.Provider.FireEvent("Show.LoadFinished");
		                        }
		                    }
		                }
		                catch (Exception e)
		                {
		                    ExceptionManager.LogException(e, TraceEventType.Error);
                        }
                        finally
                        {
                            UpdateShowName();
                            UpdateLoadState();
                        }
					});
				}
			});
        }

        public void SetShowPropertyValue(TitanProperty<ShowProperties> value)
        {
			// Requires a connected engine client; a fresh session token goes with each write.
			this.TitanShow.SetShowPropertyValue(Session.CreateToken(), value);
        }

        public T1 GetShowPropertyValue<T1>(ShowProperties propertyId)
        {
            // The cast throws if the stored value is not of type T1.
            return (T1)this.TitanShow.GetShowPropertyValue(propertyId).Value;
        }
        
		[MenuAction("AdvanceFade", typeof(FloatHandler))]
		public void AdvanceFade(float seconds)
		{
			// Seconds are converted to a TimeSpan; the second argument is always true here.
			this.TitanShow.AdvanceFade(TimeSpan.FromSeconds(seconds), true);
		}

		[MenuAction("StopUpdateFade", typeof(VoidHandler))]
		public void StopUpdateFade()
		{
			this.TitanShow.StopUpdateFade();
		}

		[MenuAction("StartUpdateFade", typeof(VoidHandler))]
		public void StartUpdateFade()
		{
			this.TitanShow.StartUpdateFade();
		}
		
		[MenuAction("CleanCurrentShow")]
		public void CleanCurrentShow()
		{
			this.TitanShow.CleanCurrentShow();
		}


        /// <summary>
        /// Relative folder appended to each external drive and stripped by DiscoverShows when it
        /// also scans parent folders.
        /// </summary>
        public static string TitanShowFilePath = Path.Combine("Titan", "Show Files");
		
		public class TitanShowFileDirectory
		{
			public AcwPathDeviceKey PathDevice {get;set;}
			
			public string Label {get;set;}
			
			public DriveType Type { get; set; }
		}

		/// <summary>
		/// Limit for streamed loads and for WaitUntilShowStopsLoading.
		/// </summary>
		public static readonly TimeSpan LoadShowTimeout = TimeSpan.FromMinutes(15);

		/// <summary>
		/// Result of the name checks: Empty for a blank name, New when nothing saved matches,
		/// Exists when a show (and tag, if given) is already on disk.
		/// </summary>
		public enum FileNameState
		{
			New = 0,
			Exists = 1,
			Empty = 2,
		}
    }
}
