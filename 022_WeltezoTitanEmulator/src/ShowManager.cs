/*
 * Emulates a show store that keeps each show section's XML text in a dictionary keyed by the
 * section's name attribute. IManager.Load fills the dictionary from "acw.section" child elements,
 * and RegisterShowSection adds an empty section for any name not yet held. GetShowSection and
 * ShowSectionExists read that same dictionary, and Reset empties it. Load moves LoadState from
 * Loading to Loaded, and Reset moves it back to NoShow. Show properties live in a second
 * dictionary, and SetShowPropertyValue copies a few ids onto the auto-save, startup-playback and
 * lock properties. Most On... methods raise the event of the same name with a new argument object,
 * but only when a handler is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Show;
using System.Threading.Tasks;
using Weltezo.Acw.Titan.Streaming;
using System.Xml.XPath;

namespace Weltezo.TitanEmulator
{
    /// <summary>
    /// A single instance serves IManager, IShow, IShowSection and IShowSectionEvents, so callers
    /// holding any of these interfaces share one section dictionary, one load state and one set of
    /// property values.
    /// </summary>
    class ShowManager : IManager, IShow, IShowSection, IShowSectionEvents
    {
        #region Member variables
        /// <summary>
        /// Maps a section's name attribute to that section's full markup, tag included. Keys use
        /// the default case-sensitive string comparer, so "Sec" and "sec" are separate sections.
        /// Writing a name that is already present replaces the text stored under it.
        /// </summary>
        Dictionary<string, string> showSections = new Dictionary<string, string>();
        #endregion

        #region Constructor
        public ShowManager()
        {
            // A new instance reports NoShow until Load runs, the same state Reset returns to.
            this.LoadState = LoadStates.NoShow;
        }
        #endregion

        #region IManager members

        #region Public methods
        /// <summary>
        /// Drops every stored section and returns to NoShow, so a later Load starts from an
        /// empty set.
        /// </summary>
        public void Reset()
        {
            this.showSections.Clear();
            this.LoadState = LoadStates.NoShow;
            // After a reset, CurrentShow reports a null name until Name is set again.
            this.Name = null;
        }

        /// <summary>
        /// The loaded show's name; null for a show read from a stream.
        /// </summary>
        internal string Name { get; set; }
        #endregion

        #region Implementation of IManager.Load
        /// <summary>
        /// This is an explicit implementation, so it can only be reached through an IManager
        /// reference. It does not clear earlier entries: sections from a previous load whose names
        /// do not appear in this node are kept unless Reset ran first. If a section has no name
        /// attribute, SelectSingleNode returns null and reading Value throws, which leaves
        /// LoadState at Loading.
        /// </summary>
        void IManager.Load(XPathNavigator node)
        {
            this.LoadState = LoadStates.Loading;
            // The relative path "acw.section" selects only direct child elements of node with that
            // name. Deeper descendants and other element names are skipped.
            foreach (XPathNavigator showSectionNode in node.Select("acw.section"))
            {
                XPathNavigator nameNode = showSectionNode.SelectSingleNode("@name");
                // Example: a child written as <acw.section name="a">...</acw.section> is stored
                // under the key "a", and its value is that whole element's markup. If two children
                // share a name, the later one in document order overwrites the earlier one.
                this.showSections[nameNode.Value] = showSectionNode.OuterXml;
            }
            // Loaded is set only after every child section has been stored without an exception.
            this.LoadState = LoadStates.Loaded;
        }
        #endregion

        #region XmlNodeName property implementation
        /// <summary>
        /// Names the container element, in plural form. Load then selects the singular
        /// "acw.section" children beneath the node it is given.
        /// </summary>
        public string XmlNodeName
        {
            get { return "acw.sections"; }
        }
        #endregion


        #endregion

        #region IShow members

        #region Implementation of AutoSaveDuration property
        /// <summary>
        /// A stored value with no range check. SetShowPropertyValue writes this property when the
        /// AutosaveDuration id is set, but setting it directly does not update showProperties, so
        /// GetShowPropertyValue may then report a different value.
        /// </summary>
        public int AutoSaveDuration
        {
            get;
            set;
        }
        #endregion

        #region Implementation of AutoSaveEnabled property
        /// <summary>
        /// SetShowPropertyValue writes this flag for the AutosaveEnabled id. A direct assignment
        /// here is not copied back into showProperties.
        /// </summary>
        public bool AutoSaveEnabled
        {
            get;
            set;
        }
        #endregion

        #region Implementation of AutoSaveMaxCount property
        /// <summary>
        /// SetShowPropertyValue writes this count for the AutosaveMaxCount id. It is stored as
        /// given, with no check for zero or negative values.
        /// </summary>
        public int AutoSaveMaxCount
        {
            get;
            set;
        }
        #endregion

        #region Implementation of RunStartupPlaybacks property
        /// <summary>
        /// SetShowPropertyValue writes this flag for the RunStartupPlaybacks id. Apart from that
        /// write, the class itself only stores it.
        /// </summary>
        public bool RunStartupPlaybacks
        {
            get;
            set;
        }
        #endregion

        #region Implementation of CurrentShow property
        public AcwShowInformation CurrentShow
        {
            // A new object is built on every read, so callers never share an instance. The name is
            // the only field set.
            get { return new AcwShowInformation { Name = this.Name }; }
        }
        #endregion

        #region Implementation of DeleteShow(string)
        public void DeleteShow(string showId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of GetShowSection(string,AcwClientId)
        /// <summary>
        /// Returns the text held for the name, either the markup Load stored or the empty element
        /// RegisterShowSection created. The clientId is not used, so every client receives the same
        /// text. Each call builds a new Version. A name not in the dictionary throws
        /// KeyNotFoundException from the indexer, so callers check ShowSectionExists or register
        /// the section first.
        /// </summary>
        public SectionClientData GetShowSection(string sectionName, AcwClientId clientId)
        {
            return new SectionClientData { Data = this.showSections[sectionName], Version = new Version() };
        }
        #endregion

        #region Implementation of GetValidLoadSaveShowSections(int)
        public IEnumerable<AcwLoadShowProgressType> GetValidLoadSaveShowSections(int showFileVersion)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of Items property
        public List<AcwShowInformation> Items
        {
            get { throw new NotImplementedException(); }
        }
        #endregion

        #region Implementation of LoadFixturePatch(string)
        public void LoadFixturePatch(string showId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of LoadShow(string,AcwClientId)
        public void LoadShow(string showId, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of LoadShowAbsolutePath(string,AcwShowParts,AcwTitanShowFileType,AcwClientId)
        public void LoadShowAbsolutePath(string path, AcwShowParts parts, AcwTitanShowFileType loadType, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of LoadState property
        /// <summary>
        /// The setter is protected, so inside this class only the constructor, Reset and Load
        /// change the value.
        /// </summary>
        public LoadStates LoadState
        {
            get;
            protected set;
        }
        #endregion

        #region Implementation of NewShow(NewShowInformation,AcwClientId)
        public void NewShow(NewShowInformation info, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of SaveShow(string,AcwClientId)
        public void SaveShow(string showName, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of SaveShowIntoDirectory(string,string,string,AcwClientId)
        public void SaveShowIntoDirectory(string showName, string tag, string showDir, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of CatalogueShow(string)
        public AcwShowImportInformation CatalogueShow(string showId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of SetImportFixtureMapping(string,Dictionary<int,int>)
        public void SetImportFixtureMapping(string showName, Dictionary<int, int> fixtureMapping)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of ShowSectionExists(string)
        /// <summary>
        /// Uses the same case-sensitive keys as GetShowSection. It is true for any section stored
        /// by Load or RegisterShowSection, until Reset clears them.
        /// </summary>
        public bool ShowSectionExists(string sectionName)
        {
            return this.showSections.ContainsKey(sectionName);
        }
        #endregion

        #region Implementation of UpdateShowSection(SectionClientData)
        public void UpdateShowSection(SectionClientData sectionData)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of UnregisterShowSection(string,AcwClientId)
        public void UnregisterShowSection(string sectionName, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of DeleteShowSection(string,AcwClientId,bool)
        public void DeleteShowSection(string sectionName, AcwClientId clientId, bool allClients)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of RegisterShowSection(string,AcwShowSectionRoles,AcwClientId)
        /// <summary>
        /// The role and clientId are not used. A name that is already present keeps its text, so
        /// registering a section after Load does not erase the loaded data.
        /// </summary>
        public void RegisterShowSection(string sectionName, AcwShowSectionRoles role, AcwClientId clientId)
        {
            // A client's section is kept with the show; a name the show does not hold starts empty.
            if (!this.showSections.ContainsKey(sectionName))
                this.showSections[sectionName] = new System.Xml.Linq.XElement("acw.section", new System.Xml.Linq.XAttribute("name", sectionName)).ToString();
        }
        #endregion

        #region Implementation of StopUpdateFade()
        public void StopUpdateFade()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of StartUpdateFade()
        public void StartUpdateFade()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of GetGlobalTickCount()
        public TimeSpan GetGlobalTickCount()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of AdvanceFade(TimeSpan,bool)
        public void AdvanceFade(TimeSpan time, bool waitForNotifications)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of SaveAutoSave(AcwClientId)
        public void SaveAutoSave(AcwClientId clientId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of ConnectLinesToTestNode(List<int>,string,string)
        public void ConnectLinesToTestNode(List<int> lines, string nodeId, string url)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of UpdateDeviceUrl(string,List<string>)
        public void UpdateDeviceUrl(string nodeId, List<string> urls)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of GetNextQuickSaveTagFreeId(string)
        public int GetNextQuickSaveTagFreeId(string serverShowPath)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of SaveShowAndStreamToClientAsync(string,string,string,string,int,AcwClientId)
        public void SaveShowAndStreamToClientAsync(string serverShowFileDirectory, string clientShowFileDirectory, string showName, string tag, int quickSaveId, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Event OnBeforeNew
        /// <summary>
        /// Raises BeforeNew with this instance as sender and EventArgs.Empty. With no subscribers,
        /// the call does nothing.
        /// </summary>
        public void OnBeforeNew()
        {
            if (this.BeforeNew != null)
            {
                this.BeforeNew(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Event OnNew
        /// <summary>
        /// Passes info to handlers unchanged, wrapped in a new NewEventArgs. OnAfterNew below works
        /// the same way with AfterNewEventArgs.
        /// </summary>
        public void OnNew(NewShowInformation info)
        {
            if (this.New != null)
            {
                this.New(this, new NewEventArgs { Info = info });
            }
        }
        #endregion

        #region Event OnNewError
        /// <summary>
        /// Hands the exception to NewError subscribers inside NewErrorEventArgs. The method does
        /// not throw it, so with no subscribers the error is not reported anywhere.
        /// </summary>
        public void OnNewError(TitanNewShowException ex)
        {
            if (this.NewError != null)
            {
                this.NewError(this, new NewErrorEventArgs { Ex = ex });
            }
        }
        #endregion

        #region Event OnAfterNew
        public void OnAfterNew(NewShowInformation info)
        {
            if (this.AfterNew != null)
            {
                this.AfterNew(this, new AfterNewEventArgs { Info = info });
            }
        }
        #endregion

        #region Implementation of SaveShowSection()
        public SectionClientData SaveShowSection()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of SaveCaptureShow()
        public bool SaveCaptureShow()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Event OnLoadStarted
        /// <summary>
        /// Raises LoadStarted with EventArgs.Empty. Nothing in this class calls it: Load changes
        /// LoadState but raises no events.
        /// </summary>
        public void OnLoadStarted()
        {
            if (this.LoadStarted != null)
            {
                this.LoadStarted(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Event OnLoad
        /// <summary>
        /// Raises the Load event. Because of its name, it can only be reached by that name inside
        /// the class, and as the IManager.Load method only through an IManager reference.
        /// </summary>
        public void OnLoad()
        {
            if (this.Load != null)
            {
                this.Load(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Event OnLoadFinished
        /// <summary>
        /// Copies all four arguments into a new LoadFinishedEventArgs, so each handler sees the
        /// same path, name, client and load type that the caller supplied.
        /// </summary>
        public void OnLoadFinished(string showFullPath, string showName, AcwClientId clientId, AcwTitanShowFileType loadType)
        {
            if (this.LoadFinished != null)
            {
                this.LoadFinished(this, new LoadFinishedEventArgs { ShowFullPath = showFullPath, ShowName = showName, ClientId = clientId, LoadType = loadType });
            }
        }
        #endregion

        #region Event OnLoadProgress
        public void OnLoadProgress(string status, float progress)
        {
        }
        #endregion

        #region Event OnLoadShowProgress
        /// <summary>
        /// Wraps the notification unchanged in LoadShowProgressEventArgs. LoadShowProgress is the
        /// only progress event that an On... method here raises.
        /// </summary>
        public void OnLoadShowProgress(LoadShowInformationNotification info)
        {
            if (this.LoadShowProgress != null)
            {
                this.LoadShowProgress(this, new LoadShowProgressEventArgs { Info = info });
            }
        }
        #endregion

        #region Event OnLoadError
        /// <summary>
        /// Passes the load exception to LoadError subscribers without throwing it.
        /// </summary>
        public void OnLoadError(TitanLoadShowException ex)
        {
            if (this.LoadError != null)
            {
                this.LoadError(this, new LoadErrorEventArgs { Ex = ex });
            }
        }
        #endregion

        #region Event OnSaveStarted
        /// <summary>
        /// Raises SaveStarted with EventArgs.Empty, and does nothing when no handler is attached.
        /// </summary>
        public void OnSaveStarted()
        {
            if (this.SaveStarted != null)
            {
                this.SaveStarted(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Event OnSaveFinished
        /// <summary>
        /// Only the path, name, client and save type reach SaveFinishedEventArgs; progressReport is
        /// not passed on to handlers.
        /// </summary>
        public void OnSaveFinished(string showFullPath, string showName, AcwClientId clientId, AcwTitanShowFileType saveType, SaveShowProgressInformation progressReport)
        {
            if (this.SaveFinished != null)
            {
                this.SaveFinished(this, new SaveFinishedEventArgs { ShowFullPath = showFullPath, ShowName = showName, ClientId = clientId, SaveType = saveType });
            }
        }
        #endregion

        #region Event OnSaveProgress
        public void OnSaveProgress(string status, float progress)
        {
        }
        #endregion

        #region Event OnSaveError
        /// <summary>
        /// Passes the save exception to SaveError subscribers without throwing it.
        /// </summary>
        public void OnSaveError(TitanSaveShowException ex)
        {
            if (this.SaveError != null)
            {
                this.SaveError(this, new SaveErrorEventArgs { Ex = ex });
            }
        }
        #endregion

        #region Event OnStartupShowFailed
        /// <summary>
        /// Creates a new StartupShowFailedEventArgs for each call and raises the class's public
        /// StartupShowFailed event. Handlers added through an IShowSectionEvents reference are not
        /// stored, so they are not reached.
        /// </summary>
        public void OnStartupShowFailed()
        {
            if (this.StartupShowFailed != null)
            {
                this.StartupShowFailed(this, new StartupShowFailedEventArgs());
            }
        }
        #endregion

        #region Event OnClientStreamSaveFinished
        /// <summary>
        /// Copies the status flag, both file paths and the client id into new event arguments for
        /// ClientStreamSaveFinished subscribers.
        /// </summary>
        public void OnClientStreamSaveFinished(bool status, string serverFilePath, string clientFilePath, AcwClientId clientId)
        {
            if (this.ClientStreamSaveFinished != null)
            {
                this.ClientStreamSaveFinished(this, new ClientStreamSaveFinishedEventArgs { Status = status, ServerFilePath = serverFilePath, ClientFilePath = clientFilePath, ClientId = clientId });
            }
        }
        #endregion

        #region Event OnStreamingEvent
        /// <summary>
        /// Raises the public StreamingEvent declared in the IShowSectionEvents region. Subscribers
        /// reach it either through the class or through that interface.
        /// </summary>
        public void OnStreamingEvent(StreamingEventData data)
        {
            if (this.StreamingEvent != null)
            {
                this.StreamingEvent(this, new StreamingEventEventArgs { StreamingData = data });
            }
        }
        #endregion

        #region Event BeforeNew
        /// <summary>
        /// C# lets only the declaring class invoke an event. In this class, BeforeNew and the
        /// events below are raised only by the On... method of the matching name.
        /// </summary>
        public event EventHandler BeforeNew;
        #endregion

        #region Event New
        public event EventHandler<NewEventArgs> New;
        #endregion

        #region Event NewError
        public event EventHandler<NewErrorEventArgs> NewError;
        #endregion

        #region Event AfterNew
        public event EventHandler<AfterNewEventArgs> AfterNew;
        #endregion

        #region Event LoadStarted
        public event EventHandler LoadStarted;
        #endregion

        #region Event Load
        public event EventHandler Load;
        #endregion

        #region Event LoadFinished
        public event EventHandler<LoadFinishedEventArgs> LoadFinished;
        #endregion

        #region Event LoadError
        public event EventHandler<LoadErrorEventArgs> LoadError;
        #endregion

        #region Event SaveStarted
        public event EventHandler SaveStarted;
        #endregion

        #region Event SaveFinished
        public event EventHandler<SaveFinishedEventArgs> SaveFinished;
        #endregion

        #region Event ClientStreamSaveFinished
        public event EventHandler<ClientStreamSaveFinishedEventArgs> ClientStreamSaveFinished;
        #endregion

        #region Event SaveError
        public event EventHandler<SaveErrorEventArgs> SaveError;
        #endregion

        #region Event StartupShowFailed
        public event EventHandler<StartupShowFailedEventArgs> StartupShowFailed;
        #endregion

        #region Event LoadShowProgress
        public event EventHandler<LoadShowProgressEventArgs> LoadShowProgress;
        #endregion
        #endregion

        #region IShowSectionEvents members

        #region Event StartupShowFailed
        /// <summary>
        /// This explicit implementation's add and remove bodies are empty, so a handler subscribed
        /// through an IShowSectionEvents reference is discarded and never called. Subscribing
        /// through the class reaches the public StartupShowFailed event instead.
        /// </summary>
        event EventHandler<StartupShowFailedEventArgs> IShowSectionEvents.StartupShowFailed { add { } remove { } }
        #endregion

        #region Event OnStartupShowFailed
        public void OnStartupShowFailed(LoadStates state)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Event StreamingEvent
        /// <summary>
        /// Raised by OnStreamingEvent with the data wrapped in StreamingEventEventArgs.
        /// </summary>
        public event EventHandler<StreamingEventEventArgs> StreamingEvent;
        #endregion

        #region Event LoadProgress
        public event EventHandler<LoadProgressEventArgs> LoadProgress;
        #endregion

        #region Event SaveProgress
        public event EventHandler<SaveProgressEventArgs> SaveProgress;
        #endregion

        #region Event LoadWarning
        public event EventHandler<LoadWarningEventArgs> LoadWarning;
        #endregion

        #endregion

        #region IShow members
        #region Implementation of OnLoadWarning(TitanLoadShowLoadXmlException)
        public void OnLoadWarning(TitanLoadShowLoadXmlException ex)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of SetImportFixtureMapping(AcwShowId,Dictionary<int,IEnumerable<int>>)
        public void SetImportFixtureMapping(AcwShowId importedShowId, Dictionary<int, IEnumerable<int>> fixtureMapping)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of AddImportFixtureMappings(AcwShowId,Dictionary<int,int>)
        public void AddImportFixtureMappings(AcwShowId importedShowId, Dictionary<int, int> fixtureMappingsToAdd)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of ClearAllImportFixtureMappings(AcwShowId)
        public void ClearAllImportFixtureMappings(AcwShowId importedShowId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of ClearImportFixtureMappings(AcwShowId,int)
        public void ClearImportFixtureMappings(AcwShowId importedShowId, int fixtureInImportShow)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of ClearImportFixtureMapping(AcwShowId,int,int)
        public void ClearImportFixtureMapping(AcwShowId importedShowId, int fixtureInImportShow, int fixtureInCurrentShow)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of BeginImportFixturesAsync(AcwTransactionToken,IEnumerable<int>,AcwShowId,AsyncCallback,object)
        public IAsyncResult BeginImportFixturesAsync(AcwTransactionToken token, IEnumerable<int> fixtureIds, AcwShowId showId, AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of EndImportFixturesAsync(IAsyncResult)
        public Dictionary<int, int> EndImportFixturesAsync(IAsyncResult r)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of BeginImportPlaybacksAsync(AcwTransactionToken,IEnumerable<int>,AcwShowId,AsyncCallback,object)
        public IAsyncResult BeginImportPlaybacksAsync(AcwTransactionToken token, IEnumerable<int> playbackIds, AcwShowId showId, AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of EndImportPlaybacksAsync(IAsyncResult)
        public IEnumerable<int> EndImportPlaybacksAsync(IAsyncResult r)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of BeginImportPalettesAsync(AcwTransactionToken,IEnumerable<int>,AcwShowId,AsyncCallback,object)
        public IAsyncResult BeginImportPalettesAsync(AcwTransactionToken token, IEnumerable<int> paletteIds, AcwShowId showId, AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of EndImportPalettesAsync(IAsyncResult)
        public IEnumerable<int> EndImportPalettesAsync(IAsyncResult r)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of BeginImportGroupsAsync(AcwTransactionToken,IEnumerable<int>,AcwShowId,AsyncCallback,object)
        public IAsyncResult BeginImportGroupsAsync(AcwTransactionToken token, IEnumerable<int> groupsIds, AcwShowId showId, AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of EndImportGroupsAsync(IAsyncResult)
        public IEnumerable<int> EndImportGroupsAsync(IAsyncResult r)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of ImportUsersAsync(AcwTransactionToken,Dictionary<int,int>,AcwShowId,bool)
        public Task<IEnumerable<int>> ImportUsersAsync(AcwTransactionToken token, Dictionary<int, int> userMapping, AcwShowId showId, bool updateProfiles)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of ImportGenericEntitiesAsync(AcwTransactionToken,string,IEnumerable<int>,AcwShowId)
        public Task<Dictionary<int, int>> ImportGenericEntitiesAsync(AcwTransactionToken token, string entityType, IEnumerable<int> sourceIds, AcwShowId showId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of ReloadTitanNetErrorShow(bool,AcwClientId)
        public void ReloadTitanNetErrorShow(bool shutdownFile, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of BeginGetServerShowsAsync(AsyncCallback,object)
        public IAsyncResult BeginGetServerShowsAsync(AsyncCallback callback, object asyncState)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of EndGetServerShowsAsync(IAsyncResult)
        public List<AcwShowInformation> EndGetServerShowsAsync(IAsyncResult r)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of GetTempDirectory()
        public string GetTempDirectory()
        {
            throw new NotImplementedException();
        }

        public string GetCurrentShowDataDirectory()
        {
            throw new NotImplementedException();
        }

        public Task<List<AcwShowInformation>> GetServerShows()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Show property values by their id's key; the render frame rate starts at 40 Hz.
        /// </summary>
        Dictionary<string, object> showProperties = new Dictionary<string, object> { { ShowProperties.RenderFrameRate, 40 } };

        /// <summary>
        /// Looks up the id by its string form. TryGetValue leaves value null on a miss, so an id
        /// that was never stored produces a property with a null value instead of an error.
        /// Example: on a new instance, RenderFrameRate returns the boxed int 40, while
        /// AutosaveEnabled returns null until SetShowPropertyValue stores it, even if
        /// AutoSaveEnabled was assigned directly.
        /// </summary>
        public TitanProperty<ShowProperties> GetShowPropertyValue(ShowProperties propertyId)
        {
            object value;
            this.showProperties.TryGetValue(propertyId, out value);
            return new TitanProperty<ShowProperties>(propertyId, value);
        }

        /// <summary>
        /// Stores the value; an id that IShow also reads as a property sets that property.
        /// </summary>
        public void SetShowPropertyValue(AcwTransactionToken token, TitanProperty<ShowProperties> value)
        {
            // The raw value is stored before the switch, so GetShowPropertyValue returns it for
            // every id, including ids that have no matching property. Setting the same id again
            // replaces the value. If an ExplicitValue conversion below throws, the dictionary
            // already holds the new value while the property keeps its old one.
            this.showProperties[value.PropertyId] = value.Value;
            // Ids that are not listed among the cases are only stored in the dictionary.
            switch ((string)value.PropertyId)
            {
                // Each listed case converts the value to the property's type and assigns it. A
                // later direct assignment to these properties does not flow back into the
                // dictionary.
                case ShowProperties.AutosaveEnabled: this.AutoSaveEnabled = value.ExplicitValue<bool>(); break;
                case ShowProperties.AutosaveDuration: this.AutoSaveDuration = value.ExplicitValue<int>(); break;
                case ShowProperties.AutosaveMaxCount: this.AutoSaveMaxCount = value.ExplicitValue<int>(); break;
                // The LockShutdownFile id writes LockStartUpShowFile; the id and the property have
                // different names.
                case ShowProperties.LockShutdownFile: this.LockStartUpShowFile = value.ExplicitValue<bool>(); break;
                case ShowProperties.RunStartupPlaybacks: this.RunStartupPlaybacks = value.ExplicitValue<bool>(); break;
            }
        }

        public Task<Dictionary<int, int>> ImportFixtures(AcwTransactionToken token, IEnumerable<int> fixtureIds, AcwShowId showId)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<int>> ImportGroups(AcwTransactionToken token, IEnumerable<int> groupsIds, AcwShowId showId)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<int>> ImportPalettes(AcwTransactionToken token, IEnumerable<int> paletteIds, AcwShowId showId)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<int>> ImportPlaybacks(AcwTransactionToken token, IEnumerable<int> playbackIds, AcwShowId showId)
        {
            throw new NotImplementedException();
        }

        public void RecoverDatabaseShow()
        {
            throw new NotImplementedException();
        }

        public void UpdateStartupShowLockFile()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of GetIdPoolMappings()
        public AcwIdPoolMappings GetIdPoolMappings()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of DeleteShowIdLogs()
        public void DeleteShowIdLogs()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of GetImportFixtureMapping(AcwShowId)
        public Dictionary<int, IEnumerable<int>> GetImportFixtureMapping(AcwShowId importedShowId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of CreateAndLockStartUpShow()
        public void CreateAndLockStartUpShow()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of CleanCurrentShow()
        public void CleanCurrentShow()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Implementation of LockStartUpShowFile
        /// <summary>
        /// A stored flag, set either directly or by SetShowPropertyValue with the LockShutdownFile
        /// id. Only that second path also records the value in showProperties.
        /// </summary>
        public bool LockStartUpShowFile { get; set; }
        #endregion

        #endregion
    }
}
