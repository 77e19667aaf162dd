/*
 * Wraps a duplex service channel for show management. Each request method and property forwards
 * its arguments straight to Channel and adds no checks, caching or state, so the server alone
 * validates and decides. Server notifications come in through the explicit IShowSection methods
 * and are re-raised as .NET events. Requests such as NewShow, LoadShowAbsolutePath and
 * SaveShowIntoDirectory return void, so any outcome reaches the caller only through those events.
 * The class keeps nothing of its own beyond event subscriptions and the binding and endpoint it
 * hands to the base. Subclasses must supply section and capture save content through the two
 * abstract methods.
 */
namespace Weltezo.Acw.Titan.Clients
{
    using Weltezo.Acw;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    
    
    /// <summary>
    /// Callbacks may arrive on several threads at once and are not marshalled to a UI thread, so
    /// every handler raised here runs on a WCF worker thread and must do its own marshalling and
    /// locking.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    [DebuggerStepThroughAttribute()]
    public abstract class ShowClient : AcwSessionDuplexClientBase<IShow>, IShow, IShowSectionEvents, IShowSection
    {
        
        /// <summary>
        /// Stores the binding and endpoint for the base class, which uses them when it builds the
        /// channel.
        /// </summary>
        public ShowClient(Binding binding, EndpointAddress endpoint)
        {
            // Both values are stored exactly as given, with no null check, and nothing else
            // happens in this constructor.
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        /// <summary>
        /// Leaves the binding and endpoint unset, so whatever creates the channel must provide them
        /// before any member that touches Channel is used.
        /// </summary>
        public ShowClient()
        {
        }
        
        /// <summary>
        /// Every property here is a live call to the server on each read, not a cached value, so
        /// reading it in a loop costs a round trip each time and may fail if the channel is
        /// faulted.
        /// </summary>
        public virtual Weltezo.Acw.Titan.Show.LoadStates LoadState
        {
            get
            {
                // Each read asks the server again, so two reads taken during a load can return
                // different states.
                return this.Channel.LoadState;
            }
        }
        
        public virtual Weltezo.Acw.Titan.Show.AcwShowInformation CurrentShow
        {
            get
            {
                // Two reads can return different information if a new, load or save happens
                // between them, so keep one result only as long as it is known to be current.
                return this.Channel.CurrentShow;
            }
        }
        
        public virtual bool AutoSaveEnabled
        {
            get
            {
                // This client exposes the autosave settings and the two startup flags below as
                // getters only; it has no setter for any of them.
                return this.Channel.AutoSaveEnabled;
            }
        }
        
        public virtual int AutoSaveDuration
        {
            get
            {
                // The integer is returned exactly as the server sends it; this client applies no
                // unit conversion or range check.
                return this.Channel.AutoSaveDuration;
            }
        }
        
        public virtual int AutoSaveMaxCount
        {
            get
            {
                return this.Channel.AutoSaveMaxCount;
            }
        }
        
        public virtual bool LockStartUpShowFile
        {
            get
            {
                return this.Channel.LockStartUpShowFile;
            }
        }
        
        public virtual bool RunStartupPlaybacks
        {
            get
            {
                return this.Channel.RunStartupPlaybacks;
            }
        }
        
        /// <summary>
        /// The three new-show events correspond to the OnBeforeNew, OnNew and OnAfterNew callbacks.
        /// Their order depends entirely on the order in which the server calls them, because this
        /// class does not enforce any sequence.
        /// </summary>
        public event System.EventHandler BeforeNew;
        
        public event System.EventHandler<NewEventArgs> New;
        
        public event System.EventHandler<AfterNewEventArgs> AfterNew;
        
        /// <summary>
        /// NewError carries the server's TitanNewShowException as data in its args; the exception
        /// is not thrown on the client.
        /// </summary>
        public event System.EventHandler<NewErrorEventArgs> NewError;
        
        /// <summary>
        /// LoadStarted and Load carry no data, while LoadProgress carries a status string and a
        /// float, and LoadShowProgress carries a structured notification object.
        /// </summary>
        public event System.EventHandler LoadStarted;
        
        public event System.EventHandler Load;
        
        public event System.EventHandler<LoadFinishedEventArgs> LoadFinished;
        
        public event System.EventHandler<LoadProgressEventArgs> LoadProgress;
        
        public event System.EventHandler<LoadShowProgressEventArgs> LoadShowProgress;
        
        /// <summary>
        /// LoadError carries a TitanLoadShowException, whereas LoadWarning carries a
        /// TitanLoadShowLoadXmlException, so handlers can tell the two apart by event as well as by
        /// type.
        /// </summary>
        public event System.EventHandler<LoadErrorEventArgs> LoadError;
        
        public event System.EventHandler<LoadWarningEventArgs> LoadWarning;
        
        public event System.EventHandler SaveStarted;
        
        public event System.EventHandler<SaveFinishedEventArgs> SaveFinished;
        
        public event System.EventHandler<SaveProgressEventArgs> SaveProgress;
        
        public event System.EventHandler<SaveErrorEventArgs> SaveError;
        
        /// <summary>
        /// This event is the only report for SaveShowAndStreamToClientAsync, because that method
        /// itself returns nothing.
        /// </summary>
        public event System.EventHandler<ClientStreamSaveFinishedEventArgs> ClientStreamSaveFinished;
        
        /// <summary>
        /// The args carry only the LoadStates value the server reports, not the path of the show
        /// that failed.
        /// </summary>
        public event System.EventHandler<StartupShowFailedEventArgs> StartupShowFailed;
        
        public event System.EventHandler<StreamingEventEventArgs> StreamingEvent;
        
        /// <summary>
        /// Every operation below only forwards to the channel; the clientId passed in is what lets
        /// the completion callbacks be matched back to the requesting client.
        /// </summary>
        public virtual void NewShow(Weltezo.Acw.Titan.Show.NewShowInformation info, AcwClientId clientId)
        {
            // The info object is sent once here and comes back in the New and AfterNew args when
            // the server raises those callbacks.
            this.Channel.NewShow(info, clientId);
        }
        
        public virtual void LoadShowAbsolutePath(string path, Weltezo.Acw.Titan.Show.AcwShowParts parts, Weltezo.Acw.Titan.Show.AcwTitanShowFileType loadType, AcwClientId clientId)
        {
            // The loadType sent here is of the same type as LoadType in LoadFinishedEventArgs, so
            // a listener can compare the finished load with the one it requested.
            this.Channel.LoadShowAbsolutePath(path, parts, loadType, clientId);
        }
        
        public virtual void RecoverDatabaseShow()
        {
            // Takes no clientId, unlike the new, load and save requests, so nothing from this call
            // can be matched to a requester by id.
            this.Channel.RecoverDatabaseShow();
        }
        
        public virtual void ReloadTitanNetErrorShow(bool shutdownFile, AcwClientId clientId)
        {
            // The shutdownFile flag is forwarded unchanged; this client attaches no meaning to it.
            this.Channel.ReloadTitanNetErrorShow(shutdownFile, clientId);
        }
        
        public virtual void SaveShowIntoDirectory(string showName, string tag, string showDir, AcwClientId clientId)
        {
            // A SaveFinished listener can match its event to this request by comparing e.ClientId
            // with the clientId passed here.
            this.Channel.SaveShowIntoDirectory(showName, tag, showDir, clientId);
        }
        
        public virtual void SaveAutoSave(AcwClientId clientId)
        {
            // Takes no name, tag or directory, so any choice of target location is made by the
            // server.
            this.Channel.SaveAutoSave(clientId);
        }
        
        public virtual System.Collections.Generic.IEnumerable<Weltezo.Acw.Titan.Show.AcwLoadShowProgressType> GetValidLoadSaveShowSections(int showFileVersion)
        {
            // The sequence comes straight from the server; an empty result is passed through, not
            // replaced with a default.
            return this.Channel.GetValidLoadSaveShowSections(showFileVersion);
        }
        
        public virtual int GetNextQuickSaveTagFreeId(string serverShowPath)
        {
            // Returns the server's integer as is; this client neither reserves nor caches the id.
            return this.Channel.GetNextQuickSaveTagFreeId(serverShowPath);
        }
        
        /// <summary>
        /// Returns once the call is sent; completion is reported later through
        /// OnClientStreamSaveFinished rather than by this method.
        /// </summary>
        public virtual void SaveShowAndStreamToClientAsync(string serverShowFileDirectory, string clientShowFileDirectory, string showName, string tag, int quickSaveId, AcwClientId clientId)
        {
            // Both directories are sent, and they correspond to ServerFilePath and ClientFilePath
            // in the ClientStreamSaveFinished args that report the result.
            this.Channel.SaveShowAndStreamToClientAsync(serverShowFileDirectory, clientShowFileDirectory, showName, tag, quickSaveId, clientId);
        }
        
        public virtual void UpdateStartupShowLockFile()
        {
            this.Channel.UpdateStartupShowLockFile();
        }
        
        public virtual Weltezo.Acw.Titan.Show.AcwShowImportInformation CatalogueShow(string path)
        {
            // The returned import information comes straight from the server for the given path;
            // this client does not check that the path exists.
            return this.Channel.CatalogueShow(path);
        }
        
        public virtual void SetImportFixtureMapping(Weltezo.Acw.Titan.Show.AcwShowId importedShowId, System.Collections.Generic.Dictionary<int, System.Collections.Generic.IEnumerable<int>> fixtureMapping)
        {
            // This method sends a whole mapping that allows several values per key.
            // AddImportFixtureMappings, by contrast, takes a Dictionary<int, int>, which can hold
            // only one value per key. For example, mapping key 3 to both 10 and 11 needs this
            // method, or two separate Add calls.
            this.Channel.SetImportFixtureMapping(importedShowId, fixtureMapping);
        }
        
        public virtual System.Collections.Generic.Dictionary<int, System.Collections.Generic.IEnumerable<int>> GetImportFixtureMapping(Weltezo.Acw.Titan.Show.AcwShowId importedShowId)
        {
            return this.Channel.GetImportFixtureMapping(importedShowId);
        }
        
        public virtual void AddImportFixtureMappings(Weltezo.Acw.Titan.Show.AcwShowId showId, System.Collections.Generic.Dictionary<int, int> fixtureMappingsToAdd)
        {
            // Whether these entries merge with or replace existing mappings is decided by the
            // server; the dictionary is forwarded unchanged.
            this.Channel.AddImportFixtureMappings(showId, fixtureMappingsToAdd);
        }
        
        public virtual void ClearAllImportFixtureMappings(Weltezo.Acw.Titan.Show.AcwShowId importedShowId)
        {
            // The three clear calls differ in scope: this one takes only a show id, the next adds
            // one import-show fixture, and the last adds a specific target fixture as well.
            this.Channel.ClearAllImportFixtureMappings(importedShowId);
        }
        
        public virtual void ClearImportFixtureMappings(Weltezo.Acw.Titan.Show.AcwShowId importedShowId, int fixtureInImportShow)
        {
            this.Channel.ClearImportFixtureMappings(importedShowId, fixtureInImportShow);
        }
        
        public virtual void ClearImportFixtureMapping(Weltezo.Acw.Titan.Show.AcwShowId importedShowId, int fixtureInImportShow, int fixtureInCurrentShow)
        {
            this.Channel.ClearImportFixtureMapping(importedShowId, fixtureInImportShow, fixtureInCurrentShow);
        }
        
        /// <summary>
        /// The import calls return the server's task directly, so faults surface when the task is
        /// awaited rather than at the call.
        /// </summary>
        public virtual System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<int, int>> ImportFixtures(AcwTransactionToken token, System.Collections.Generic.IEnumerable<int> fixtureIds, Weltezo.Acw.Titan.Show.AcwShowId showId)
        {
            // ImportFixtures returns a Dictionary<int, int>, and ImportGenericEntitiesAsync does
            // too. The other imports return only an IEnumerable<int>, so pairing source and result
            // ids is possible only from the two dictionary results.
            return this.Channel.ImportFixtures(token, fixtureIds, showId);
        }
        
        public virtual System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<int>> ImportPlaybacks(AcwTransactionToken token, System.Collections.Generic.IEnumerable<int> playbackIds, Weltezo.Acw.Titan.Show.AcwShowId showId)
        {
            // The ids enumerable is passed through without being enumerated here. A null or empty
            // sequence therefore reaches the server exactly as given.
            return this.Channel.ImportPlaybacks(token, playbackIds, showId);
        }
        
        public virtual System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<int>> ImportPalettes(AcwTransactionToken token, System.Collections.Generic.IEnumerable<int> paletteIds, Weltezo.Acw.Titan.Show.AcwShowId showId)
        {
            return this.Channel.ImportPalettes(token, paletteIds, showId);
        }
        
        public virtual System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<int>> ImportGroups(AcwTransactionToken token, System.Collections.Generic.IEnumerable<int> groupsIds, Weltezo.Acw.Titan.Show.AcwShowId showId)
        {
            return this.Channel.ImportGroups(token, groupsIds, showId);
        }
        
        public virtual System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<int>> ImportUsersAsync(AcwTransactionToken token, System.Collections.Generic.Dictionary<int, int> userMapping, Weltezo.Acw.Titan.Show.AcwShowId showId, bool updateProfiles)
        {
            // Takes a mapping in place of an id list, plus an updateProfiles flag that this client
            // forwards without interpreting it.
            return this.Channel.ImportUsersAsync(token, userMapping, showId, updateProfiles);
        }
        
        public virtual System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<int, int>> ImportGenericEntitiesAsync(AcwTransactionToken token, string entityType, System.Collections.Generic.IEnumerable<int> sourceIds, Weltezo.Acw.Titan.Show.AcwShowId showId)
        {
            // The entityType string is forwarded unchecked. An unknown or empty type is left for
            // the server to reject.
            return this.Channel.ImportGenericEntitiesAsync(token, entityType, sourceIds, showId);
        }
        
        public virtual void RegisterShowSection(string sectionName, AcwShowSectionRoles role, AcwClientId clientId)
        {
            // The sectionName used here is the same key that UnregisterShowSection,
            // DeleteShowSection, ShowSectionExists and GetShowSection take.
            this.Channel.RegisterShowSection(sectionName, role, clientId);
        }
        
        public virtual void UnregisterShowSection(string sectionName, AcwClientId clientId)
        {
            this.Channel.UnregisterShowSection(sectionName, clientId);
        }
        
        public virtual void DeleteShowSection(string sectionName, AcwClientId clientId, bool allClients)
        {
            // The allClients flag is passed through as given; this client does not widen or narrow
            // the scope itself.
            this.Channel.DeleteShowSection(sectionName, clientId, allClients);
        }
        
        public virtual bool ShowSectionExists(string sectionName)
        {
            // The answer reflects the server at the time of the call. Another client may register
            // or delete the section before a later GetShowSection.
            return this.Channel.ShowSectionExists(sectionName);
        }
        
        public virtual SectionClientData GetShowSection(string sectionName, AcwClientId clientId)
        {
            return this.Channel.GetShowSection(sectionName, clientId);
        }
        
        public virtual void UpdateShowSection(SectionClientData sectionData)
        {
            // Unlike GetShowSection, no sectionName or clientId is sent, only the data object, so
            // anything that identifies the section has to travel inside it.
            this.Channel.UpdateShowSection(sectionData);
        }
        
        public virtual void StopUpdateFade()
        {
            // This class does not record whether fade updates are stopped, so a caller that stops
            // them is the only party that can start them again.
            this.Channel.StopUpdateFade();
        }
        
        public virtual void StartUpdateFade()
        {
            this.Channel.StartUpdateFade();
        }
        
        public virtual void AdvanceFade(TimeSpan time, bool waitForNotifications)
        {
            // The time and waitForNotifications arguments are forwarded unchanged; any waiting
            // happens on the server side of the call.
            this.Channel.AdvanceFade(time, waitForNotifications);
        }
        
        public virtual void ConnectLinesToTestNode(List<int> lines, string nodeId, string url)
        {
            // The list, nodeId and url are sent as given, with no null or duplicate checks on the
            // client.
            this.Channel.ConnectLinesToTestNode(lines, nodeId, url);
        }
        
        public virtual void UpdateDeviceUrl(string nodeId, List<string> urls)
        {
            this.Channel.UpdateDeviceUrl(nodeId, urls);
        }
        
        public virtual TimeSpan GetGlobalTickCount()
        {
            // Returns the server's value; it is not measured or adjusted locally.
            return this.Channel.GetGlobalTickCount();
        }
        
        public virtual System.Threading.Tasks.Task<System.Collections.Generic.List<Weltezo.Acw.Titan.Show.AcwShowInformation>> GetServerShows()
        {
            // Returns the server's task directly, so a fault surfaces when the task is awaited, as
            // with the import calls.
            return this.Channel.GetServerShows();
        }
        
        public virtual string GetTempDirectory()
        {
            return this.Channel.GetTempDirectory();
        }
        
        public virtual string GetCurrentShowDataDirectory()
        {
            return this.Channel.GetCurrentShowDataDirectory();
        }
        
        public virtual Weltezo.Acw.Titan.AcwIdPoolMappings GetIdPoolMappings()
        {
            return this.Channel.GetIdPoolMappings();
        }
        
        public virtual void CleanCurrentShow()
        {
            // Takes no token or clientId, so nothing from this call can be tied to a transaction
            // or requester.
            this.Channel.CleanCurrentShow();
        }
        
        public virtual void SetShowPropertyValue(AcwTransactionToken token, TitanProperty<Weltezo.Acw.Titan.Show.ShowProperties> value)
        {
            // Setting a show property requires a transaction token, while reading one with
            // GetShowPropertyValue does not.
            this.Channel.SetShowPropertyValue(token, value);
        }
        
        public virtual TitanProperty<Weltezo.Acw.Titan.Show.ShowProperties> GetShowPropertyValue(Weltezo.Acw.Titan.Show.ShowProperties propertyId)
        {
            // The returned TitanProperty comes from the server for the requested id; no local
            // default is provided for an unknown id.
            return this.Channel.GetShowPropertyValue(propertyId);
        }
        
        /// <summary>
        /// Called by the server when it gathers section data for a save; the returned data is what
        /// gets stored for this section.
        /// </summary>
        public abstract SectionClientData SaveShowSection();
        
        /// <summary>
        /// Abstract like SaveShowSection, so every concrete client must decide this result; this
        /// class supplies no default.
        /// </summary>
        public abstract bool SaveCaptureShow();
        
        /// <summary>
        /// Each callback below follows the same pattern: skip building arguments when no handler is
        /// attached, and route any exception a handler throws to RaiseUnhandledException so it
        /// never propagates back into the WCF callback dispatcher.
        /// </summary>
        void IShowSection.OnBeforeNew()
        {
            try {
                // The event is read twice (test, then invoke), so with multiple concurrent
                // callbacks a handler removed on another thread between the two reads can leave
                // the invoke with null; the resulting exception is caught below like any handler
                // error.
                if ((this.BeforeNew != null)) {
                    this.BeforeNew(this, System.EventArgs.Empty);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void IShowSection.OnNew(Weltezo.Acw.Titan.Show.NewShowInformation info)
        {
            try {
                if ((this.New != null)) {
                    NewEventArgs e = new NewEventArgs();
                    e.Info = info;
                    // Multicast delegates run their handlers in subscription order. If one handler
                    // throws, the handlers after it do not run for this notification, and the
                    // exception goes to the catch below.
                    this.New(this, e);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void IShowSection.OnAfterNew(Weltezo.Acw.Titan.Show.NewShowInformation info)
        {
            try {
                if ((this.AfterNew != null)) {
                    AfterNewEventArgs e = new AfterNewEventArgs();
                    e.Info = info;
                    this.AfterNew(this, e);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// The server's error arrives as an argument and is passed on in the event args; the catch
        /// variable is named error so it does not clash with that parameter.
        /// </summary>
        void IShowSection.OnNewError(TitanNewShowException ex)
        {
            try {
                if ((this.NewError != null)) {
                    NewErrorEventArgs e = new NewErrorEventArgs();
                    // The server's exception is stored as data in the args; it is never thrown on
                    // this thread.
                    e.Ex = ex;
                    this.NewError(this, e);
                }
            }
            catch (Exception error) {
                this.RaiseUnhandledException(error);
            }
        }
        
        void IShowSection.OnLoadStarted()
        {
            try {
                if ((this.LoadStarted != null)) {
                    this.LoadStarted(this, System.EventArgs.Empty);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void IShowSection.OnLoad()
        {
            try {
                if ((this.Load != null)) {
                    this.Load(this, System.EventArgs.Empty);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void IShowSection.OnLoadFinished(string showFullPath, string showName, AcwClientId clientId, Weltezo.Acw.Titan.Show.AcwTitanShowFileType loadType)
        {
            try {
                // ClientId is copied into the args so a listener can ignore loads that other
                // clients requested.
                if ((this.LoadFinished != null)) {
                    LoadFinishedEventArgs e = new LoadFinishedEventArgs();
                    e.ShowFullPath = showFullPath;
                    e.ShowName = showName;
                    e.ClientId = clientId;
                    e.LoadType = loadType;
                    this.LoadFinished(this, e);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// Progress is passed through as the server sends it; no range is checked or clamped here.
        /// </summary>
        void IShowSection.OnLoadProgress(string status, float progress)
        {
            try {
                if ((this.LoadProgress != null)) {
                    LoadProgressEventArgs e = new LoadProgressEventArgs();
                    e.Status = status;
                    e.Progress = progress;
                    // The float goes out exactly as received, so listeners must handle whatever
                    // scale and range the server uses.
                    this.LoadProgress(this, e);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void IShowSection.OnLoadShowProgress(Weltezo.Acw.Titan.Show.LoadShowInformationNotification info)
        {
            try {
                if ((this.LoadShowProgress != null)) {
                    // Unlike OnLoadProgress, which sends a status string and a float, this
                    // callback forwards a single notification object unchanged.
                    LoadShowProgressEventArgs e = new LoadShowProgressEventArgs();
                    e.Info = info;
                    this.LoadShowProgress(this, e);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void IShowSection.OnLoadError(TitanLoadShowException ex)
        {
            try {
                if ((this.LoadError != null)) {
                    LoadErrorEventArgs e = new LoadErrorEventArgs();
                    e.Ex = ex;
                    this.LoadError(this, e);
                }
            }
            catch (Exception error) {
                this.RaiseUnhandledException(error);
            }
        }
        
        void IShowSection.OnLoadWarning(TitanLoadShowLoadXmlException ex)
        {
            try {
                if ((this.LoadWarning != null)) {
                    LoadWarningEventArgs e = new LoadWarningEventArgs();
                    e.Ex = ex;
                    // A warning uses its own event and args type, so subscribing only to LoadError
                    // does not receive it.
                    this.LoadWarning(this, e);
                }
            }
            catch (Exception error) {
                this.RaiseUnhandledException(error);
            }
        }
        
        void IShowSection.OnSaveStarted()
        {
            try {
                if ((this.SaveStarted != null)) {
                    this.SaveStarted(this, System.EventArgs.Empty);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        /// <summary>
        /// The save type and the server's progress report are forwarded unchanged, so listeners can
        /// tell an autosave from a user save by SaveType.
        /// </summary>
        void IShowSection.OnSaveFinished(string showFullPath, string showName, AcwClientId clientId, Weltezo.Acw.Titan.Show.AcwTitanShowFileType saveType, SaveShowProgressInformation progressReport)
        {
            try {
                if ((this.SaveFinished != null)) {
                    SaveFinishedEventArgs e = new SaveFinishedEventArgs();
                    e.ShowFullPath = showFullPath;
                    e.ShowName = showName;
                    e.ClientId = clientId;
                    e.SaveType = saveType;
                    // The progress report is attached by reference as received; this client does
                    // not summarise or validate it.
                    e.ProgressReport = progressReport;
                    this.SaveFinished(this, e);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void IShowSection.OnSaveProgress(string status, float progress)
        {
            try {
                if ((this.SaveProgress != null)) {
                    SaveProgressEventArgs e = new SaveProgressEventArgs();
                    e.Status = status;
                    e.Progress = progress;
                    this.SaveProgress(this, e);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void IShowSection.OnSaveError(TitanSaveShowException ex)
        {
            try {
                if ((this.SaveError != null)) {
                    SaveErrorEventArgs e = new SaveErrorEventArgs();
                    e.Ex = ex;
                    this.SaveError(this, e);
                }
            }
            catch (Exception error) {
                this.RaiseUnhandledException(error);
            }
        }
        
        /// <summary>
        /// Status reports whether streaming the saved show to the client path succeeded; a false
        /// value still raises the event.
        /// </summary>
        void IShowSection.OnClientStreamSaveFinished(bool status, string serverFilePath, string clientFilePath, AcwClientId clientId)
        {
            try {
                if ((this.ClientStreamSaveFinished != null)) {
                    ClientStreamSaveFinishedEventArgs e = new ClientStreamSaveFinishedEventArgs();
                    // The status is copied first so a listener can check it before using the two
                    // paths, which are forwarded whether or not the stream succeeded.
                    e.Status = status;
                    e.ServerFilePath = serverFilePath;
                    e.ClientFilePath = clientFilePath;
                    e.ClientId = clientId;
                    this.ClientStreamSaveFinished(this, e);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void IShowSection.OnStartupShowFailed(Weltezo.Acw.Titan.Show.LoadStates state)
        {
            try {
                if ((this.StartupShowFailed != null)) {
                    StartupShowFailedEventArgs e = new StartupShowFailedEventArgs();
                    // Only the LoadStates value reaches listeners; no exception or message is
                    // available for a failed startup show.
                    e.State = state;
                    this.StartupShowFailed(this, e);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
        
        void IShowSection.OnStreamingEvent(Weltezo.Acw.Titan.Streaming.StreamingEventData streamingData)
        {
            try {
                if ((this.StreamingEvent != null)) {
                    StreamingEventEventArgs e = new StreamingEventEventArgs();
                    // The streaming data is forwarded unchanged and is not interpreted by this
                    // client.
                    e.StreamingData = streamingData;
                    this.StreamingEvent(this, e);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
    }
}
