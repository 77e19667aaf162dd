namespace Weltezo.Acw.Titan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;
    using System.Threading.Tasks;

    using Weltezo.Acw.Titan.Democracy;
    using Weltezo.Acw.Titan.Fader;
    using Weltezo.Acw.Titan.FadeTime;
    using Weltezo.Acw.Titan.Fixture;
    using Weltezo.Acw.Titan.FixtureControls;
    using Weltezo.Acw.Titan.Group;
    using Weltezo.Acw.Titan.LibraryStorage;
    using Weltezo.Acw.Titan.PixelMapper;
    using Weltezo.Acw.Titan.Playback;
    using Weltezo.Acw.Titan.Show;
    using Weltezo.Acw.Titan.Spoiler;
    using Weltezo.Acw.Titan.Streaming;
    using Weltezo.Acw.Titan.TimeCode;
    using Weltezo.Acw.Titan.User;

    #region interface IShow

    /// <summary>
    /// This interface is the heart of Titan to control the show lifecycle and the services
    /// that are on show level.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IShowSection))]
    public interface IShow
    {
        /// <summary>
        /// Gets the service status for the load show service.
        /// </summary>
        /// <value>The service status.</value>
        Show.LoadStates LoadState { [OperationContract]
        get; }

        /// <summary>
        /// Gets the unique identifier of the current opened show.
        /// </summary>
        /// <value>The current show.</value>
        Show.AcwShowInformation CurrentShow { [OperationContract]
        get; }

        /// <summary>
        /// Retrieves all Show Information regarding the currently running show.
        /// </summary>
        /// <value>The items.</value>
        List<Show.AcwShowInformation> Items { [OperationContract]
        get; }

        /// <summary>
        /// Clears the current show and makes the new show the current show.
        /// </summary>
        /// <param name="info">The info structure for the showname.</param>
        /// <param name="clientId">
        /// The Id of the client requesting this service. Used to notify
        /// completion.
        /// </param>
        [OperationContract(IsOneWay = true)]
        void NewShow(Show.NewShowInformation info, AcwClientId clientId);

        /// <summary>
        /// Loads a show /session from the show directory.
        /// </summary>
        /// <param name="showId">
        /// Defines the filename of the show to load
        /// INCLUDING the extension 'aad8' or 'acs8'.
        /// </param>
        /// <param name="clientId">
        /// The Id of the client requesting this service. Used to notify
        /// completion.
        /// </param>
        [OperationContract(IsOneWay = true)]
        void LoadShow(string showId, AcwClientId clientId);

        /// <summary>
        /// Loads a show /session from an absolute path. This is used for both file types .acs8 and .aad8
        /// </summary>
        /// <param name="path">
        /// Contains the path including the file name and its extension 'aad8' or 'acs8'.
        /// </param>
        /// <param name="parts">The parts which should be imported.</param>
        /// <param name="loadType">Type of the load.</param>
        /// <param name="clientId">
        /// The Id of the client requesting this service. Used to notify
        /// completion.
        /// </param>
        [OperationContract(IsOneWay = true)]
        void LoadShowAbsolutePath(
            string path, AcwShowParts parts, AcwTitanShowFileType loadType, AcwClientId clientId);

        /// <summary>
        /// Reloads the titan net data error show.
        /// </summary>
        /// <param name="shutdownFile">if set to <c>true</c> this will delete the recovery file and then shut down.</param>
        /// <param name="clientId">The client id.</param>
        [OperationContract(IsOneWay = true)]
        void ReloadTitanNetErrorShow(bool shutdownFile, AcwClientId clientId);

        /// <summary>
        /// Loads a fixture patch and apply it to the current show to overwrite the current one. This is used for .acff8 file types.
        /// </summary>
        /// <param name="showId">Defines the filename of the show to load INCLUDING the extension 'aad8' or 'acs8'.</param>
        [OperationContract(IsOneWay = true)]
        void LoadFixturePatch(string showId);

        /// <summary>
        /// Saves the current show into the show directory.
        /// </summary>
        /// <param name="showName">Defines the filename of the show to save
        /// WITHOUT extension, this still needs to be added by using the type from the configuration.
        /// </param>
        /// <param name="clientId">
        /// The Id of the client requesting this service. Used to notify
        /// completion.
        /// </param>
        [OperationContract(IsOneWay = true)]
        void SaveShow(string showName, AcwClientId clientId);

        /// <summary>
        /// The Save will automatically create a new directory for the show and reset the current show directory
        /// to that directory of the new show being saved.
        /// </summary>
        /// <param name="showName">Name of the show.</param>
        /// <param name="tag">The tag added to the show file name extension.</param>
        /// <param name="showDir">The directory to save the show into</param>
        /// <param name="clientId">The client requesting the save</param>
        /// <remarks>If the directory exists subsequent calls to save with the same name will overwrite the original.
        /// If the showDirectory already ends in the showname this will not be duplicated.
        /// </remarks>
        [OperationContract(IsOneWay = true)]
        void SaveShowIntoDirectory(string showName, string tag, string showDir, AcwClientId clientId);

        /// <summary>
        /// Stors the morrent show into the next auto save file. Sets all configuration and names up appropriately.
        /// </summary>
        /// <param name="clientId">
        /// The Id of the client requesting this service. Used to notify
        /// completion.
        /// </param>
        [OperationContract(IsOneWay = true)]
        void SaveAutoSave(AcwClientId clientId);

        /// <summary>
        /// Deletes the specified show from the current show directory.
        /// </summary>
        /// <param name="showId">Defines the filename of the show to load
        /// WITHOUT extension, including possible tags attached to the acs or aad filename.
        /// </param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void DeleteShow(string showId);

        /// <summary>
        /// Gets the list of valid show sections for the selected show file version
        /// </summary>
        /// <param name="showFileVersion">The show file version.</param>
        /// <returns>The list of valid show sections for the selected show file version</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        IEnumerable<AcwLoadShowProgressType> GetValidLoadSaveShowSections(int showFileVersion);

        /// <summary>
        /// Returns the next free quick save tag Id.
        /// To find the new quick save tag Id, any files matching a quick save tag
        /// Id will be parsed, and it's numeric suffix found.
        /// These are then cached, sorted and the first free Id returned.
        /// If an exception is encountered for a particular file it will be skipped.
        /// </summary>
        /// <param name="serverShowPath">Full path to shows directory.</param>
        /// <returns>Next free Id for the filetag.</returns>
        [OperationContract]
        int GetNextQuickSaveTagFreeId(string serverShowPath);

        /// <summary>
        /// Saves the show and streams it from the server to the client asynchronously.
        /// </summary>
        /// <param name="serverShowFileDirectory">The server show file directory.</param>
        /// <param name="showName">Name of the show.</param>
        /// <param name="serverShowFileName">Name of the server show file.</param>
        /// <param name="clientFilePath">The client file path.</param>
        /// <param name="clientId">The client id.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanSaveShowException))]
        void SaveShowAndStreamToClientAsync(
            string serverShowFileDirectory,
            string showName,
            string serverShowFileName,
            string clientFilePath,
            AcwClientId clientId);

        /// <summary>
        /// Creates and lock start up show.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanSaveShowException))]
        void CreateAndLockStartUpShow();

        #region Show Import

        /// <summary>
        /// Catalogues the show. Returns an object of known elements to the current show. Such as fixtures
        /// precedence levels, HTP etc.
        /// </summary>
        /// <param name="path">The fulled qualified path to the show.</param>
        /// <returns>Information regarding the import, such as the showId.</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwShowImportInformation CatalogueShow(string path);

        /// <summary>
        /// Sets the import fixture mapping. Displays what imported fixture ids refer to on the current show.
        /// </summary>
        /// <param name="importedShowId">The imported show id.</param>
        /// <param name="fixtureMapping">A dictionary with the selected fixtures that will be imported, and the matching
        /// fixture at the same ID position on the current show.</param>
        [OperationContract]
        [FaultContract(typeof(TitanNotFoundException))]
        
        [FaultContract(typeof(TitanException))]
        void SetImportFixtureMapping(
            AcwShowId importedShowId,
            Dictionary<int, IEnumerable<int>> fixtureMapping);

        /// <summary>
        /// Gets the import fixture mapping.
        /// </summary>
        /// <param name="importedShowId">The imported show id.</param>
        /// <returns>The fixture mapping</returns>
        [OperationContract]
        [FaultContract(typeof(TitanNotFoundException))]
        
        [FaultContract(typeof(TitanException))]
        Dictionary<int, IEnumerable<int>> GetImportFixtureMapping(AcwShowId importedShowId);

        /// <summary>
        /// Adds the import fixture mappings.
        /// </summary>
        /// <param name="showId">The imported show id.</param>
        /// <param name="fixtureMappingsToAdd">The fixture mappings to add.</param>
        [OperationContract]
        [FaultContract(typeof(TitanNotFoundException))]
        
        [FaultContract(typeof(TitanException))]
        void AddImportFixtureMappings(
            AcwShowId showId, Dictionary<int, int> fixtureMappingsToAdd);

        /// <summary>
        /// Clears all import fixture mappings.
        /// </summary>
        /// <param name="importedShowId">The imported show id.</param>
        [OperationContract]
        [FaultContract(typeof(TitanNotFoundException))]
        
        [FaultContract(typeof(TitanException))]
        void ClearAllImportFixtureMappings(AcwShowId importedShowId);

        /// <summary>
        /// Clears the import fixture mappings of a fixture in the imported show.
        /// </summary>
        /// <param name="importedShowId">The imported show id.</param>
        /// <param name="fixtureInImportShow">The fixture in import show.</param>
        [OperationContract]
        [FaultContract(typeof(TitanNotFoundException))]
        
        [FaultContract(typeof(TitanException))]
        void ClearImportFixtureMappings(AcwShowId importedShowId, int fixtureInImportShow);

        /// <summary>
        /// Clears specific import fixture mapping.
        /// </summary>
        /// <param name="importedShowId">The imported show id.</param>
        /// <param name="fixtureInImportShow">The fixture in import show.</param>
        /// <param name="fixtureInCurrentShow">The fixture in current show.</param>
        [OperationContract]
        [FaultContract(typeof(TitanNotFoundException))]
        
        [FaultContract(typeof(TitanException))]
        void ClearImportFixtureMapping(
            AcwShowId importedShowId, int fixtureInImportShow, int fixtureInCurrentShow);

        /// <summary>
        /// Begins the import fixtures from the imported show matching the fixture ids passed in. If any child entities are referenced, the importation will be 
        /// mapped to match any matching fixture patch entities in the current show.
        /// "Matching" fixture patch components means matching DMX Address and Intensity channels.
        /// Any fixtures which are imported in this way will be patched into 1 universe higher than the
        /// current show.
        /// If no matching fixture patch entities were found, the entity will be patched into the next free address in a 
        /// higher universe, patched to the same DMX addresses as the Generic fixture.
        /// Then the remaining attributes for each entity will be mapped correctly to the fixture type attributes.
        /// These two functions will be performed on all children holder.
        /// </summary>
        /// <param name="token">The transaction token.</param>
        /// <param name="fixtureIds">The fixture ids.</param>
        /// <param name="showId">The show id.</param>
        /// <returns>Async result</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [FaultContract(typeof(TitanException))]
        IAsyncResult BeginImportFixturesAsync(
            AcwTransactionToken token, 
            IEnumerable<int> fixtureIds, 
            AcwShowId showId,
            AsyncCallback callback,
            object asyncState);

        /// <summary>
        /// Completes the async import.
        /// </summary>
        /// <param name="r">The token.</param>
        /// <returns>A dictionary mapping imported fixture ids to current show ids.</returns>
        Dictionary<int, int> EndImportFixturesAsync(IAsyncResult r);

        /// <summary>
        /// Imports the playbacks into the current show using the matching against the current showFixture Ids imported.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="playbackIds">The playback ids.</param>
        /// <param name="showId">The show id.</param>
        /// <returns>The playbacks imported.</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [FaultContract(typeof(TitanException))]
        IAsyncResult BeginImportPlaybacksAsync(
            AcwTransactionToken token, IEnumerable<int> playbackIds, AcwShowId showId,
            AsyncCallback callback, object asyncState);

        /// <summary>
        /// completes the imports the playbacks.
        /// </summary>
        /// <param name="r">The token.</param>
        /// <returns>The playbacks imported and mapped</returns>
        IEnumerable<int> EndImportPlaybacksAsync(IAsyncResult r);

        /// <summary>
        /// Imports the palettes into the current show using the matching against the current showFixture Ids imported.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="paletteIds">The palettes ids.</param>
        /// <param name="showId">The show id.</param>
        /// <returns>The palettes imported and mapped.</returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        IAsyncResult BeginImportPalettesAsync(
            AcwTransactionToken token, IEnumerable<int> paletteIds, AcwShowId showId, 
            AsyncCallback callback, object asyncState);

        /// <summary>
        /// completes the imports the palettes.
        /// </summary>
        /// <param name="r">The token.</param>
        /// <returns>The palettes imported and mapped.</returns>
        IEnumerable<int> EndImportPalettesAsync(IAsyncResult r);

        /// <summary>
        /// Starts importing the given group ids from the imported show identified by showId into
        /// the current show, inside the transaction given by token. Because AsyncPattern is set,
        /// WCF exposes this Begin method and EndImportGroupsAsync as a single operation on the
        /// wire. The End method must keep the matching name and take the IAsyncResult returned
        /// here. It must also carry no OperationContract of its own. The callback and asyncState
        /// are handed back through that IAsyncResult and never go to the server. The declared
        /// faults are the same three as for the playback and palette imports, so clients can handle
        /// every import step the same way.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        IAsyncResult BeginImportGroupsAsync(AcwTransactionToken token, IEnumerable<int> groupsIds, AcwShowId showId,
                                            AsyncCallback callback, object asyncState);

        /// <summary>
        /// Completes the async import.
        /// </summary>
        /// <param name="r">The Async Request</param>
        /// <returns>Return list IDs of the newly imported items.</returns>
        IEnumerable<int> EndImportGroupsAsync(IAsyncResult r);

        /// <summary>
        /// Import users Async.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="userMapping">The user id to import, matched against pin.</param>
        /// <param name="showId">The show ID.</param>
        /// <param name="updateProfiles">Update the profiles form the imported show.</param>
        /// <returns>
        /// The ids of the imported users.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        Task<IEnumerable<int>> ImportUsersAsync(
            AcwTransactionToken token, Dictionary<int, int> userMapping, 
            AcwShowId showId,
            bool updateProfiles);

        /// <summary>
        /// Import any other items.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="entityType">Type of the entity / service to import from.</param>
        /// <param name="sourceIds">The source ids.</param>
        /// <param name="showId">The show id.</param>
        /// <returns>
        /// A dictionary mapping source keys to import keys.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        Task<Dictionary<int, int>> ImportGenericEntitiesAsync(
            AcwTransactionToken token, 
            string entityType, 
            IEnumerable<int> sourceIds, 
            AcwShowId showId);

        #endregion

        #region Show Properties

        /// <summary>
        /// Gets or sets a value indicating whether [auto save enabled].
        /// </summary>
        /// <value><c>true</c> if [auto save enabled]; otherwise, <c>false</c>.</value>
        bool AutoSaveEnabled { [OperationContract]
        [FaultContract(typeof(TitanException))]
 get; [OperationContract]
        [FaultContract(typeof(TitanException))]
 set; }

        /// <summary>
        /// Gets or sets the duration of the auto save in minutes.
        /// </summary>
        /// <value>The duration of the auto save in minutes.</value>
        int AutoSaveDuration { [OperationContract]
        [FaultContract(typeof(TitanException))]
 get; [OperationContract]
        [FaultContract(typeof(TitanException))]
 set; }

        /// <summary>
        /// Gets or sets the maximum count of saves the auto save service can perform.
        /// </summary>
        /// <value>The auto save max count.</value>
        int AutoSaveMaxCount { [OperationContract]
        [FaultContract(typeof(TitanException))]
 get; [OperationContract]
        [FaultContract(typeof(TitanException))]
 set; }

        /// <summary>
        /// Gets or sets a value indicating whether [lock start up show file].
        /// </summary>
        /// <value><c>true</c> if [lock start up show file]; otherwise, <c>false</c>.</value>
        bool LockStartUpShowFile { [OperationContract]
        [FaultContract(typeof(TitanException))]
 get; [OperationContract]
        [FaultContract(typeof(TitanException))]
 set; }

        /// <summary>
        /// Gets or sets a value indicating whether [run startup playbacks].
        /// </summary>
        /// <value><c>true</c> if [run startup playbacks]; otherwise, <c>false</c>.</value>
        bool RunStartupPlaybacks { [OperationContract]
         [FaultContract(typeof(TitanException))]
        get; [OperationContract]
         [FaultContract(typeof(TitanException))]
        set; }

        #endregion
        #region Section Registration

        /// <summary>
        /// Registers client to a show section, enforcing the role upon connection.
        /// </summary>
        /// <param name="sectionName">Name of the section to register on. </param>
        /// <param name="role">The Role the client will register as.</param>
        /// <param name="clientId">
        /// ClientId the client will has to register with.
        /// </param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void RegisterShowSection(string sectionName, AcwShowSectionRoles role, AcwClientId clientId);

        /// <summary>
        /// Unregisters a client from a show section.
        /// </summary>
        /// <param name="sectionName">Name of the section to unregister from.</param>
        /// <param name="clientId">ClientId the client is registered with.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UnregisterShowSection(string sectionName, AcwClientId clientId);

        /// <summary>
        /// Deletes a show section, deletes the show section if all roles unregister.
        /// </summary>
        /// <param name="sectionName">Name of the section to unregister from.</param>
        /// <param name="clientId">ClientId the client is registered with.</param>
        /// <param name="allClients">if set to <c>true</c> [all clients].</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void DeleteShowSection(string sectionName, AcwClientId clientId, bool allClients);

        /// <summary>
        /// Determines if a section already exists under a given section name.
        /// </summary>
        /// <param name="sectionName">The name of the section to check.</param>
        /// <returns><c>True</c> if file already exists; <c>False</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool ShowSectionExists(string sectionName);

        /// <summary>
        /// Gets the show section.
        /// </summary>
        /// <param name="sectionName">Name of the section to retrieve.</param>
        /// <param name="clientId">ClientId the client is registered with.</param>
        /// <returns>Section data that has been requested.</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        SectionClientData GetShowSection(string sectionName, AcwClientId clientId);

        /// <summary>
        /// Updates the show section.
        /// </summary>
        /// <param name="sectionData">The section data.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UpdateShowSection(SectionClientData sectionData);

        #endregion

        #region Fading

        /// <summary>
        /// Stops the update fade.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void StopUpdateFade();

        /// <summary>
        /// Starts the update fade.
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void StartUpdateFade();

        /// <summary>
        /// Advances the fade by the given TimeSpan.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="waitForNotifications">if set to <c>true</c> [wait for notifications].</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void AdvanceFade(TimeSpan time, bool waitForNotifications);

        #endregion
        #region DMX Manipulation

        /// <summary>
        /// Connects the lines to test node.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="nodeId">The node id.</param>
        /// <param name="url">The URL.</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void ConnectLinesToTestNode(List<int> lines, string nodeId, string url);

        /// <summary>
        /// Updates the device URL.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="urls">The URLs.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UpdateDeviceUrl(string nodeId, List<string> urls);

        #endregion
        /// <summary>
        /// Gets the global tick count.
        /// </summary>
        /// <returns>TimeSpan with the value of the tickcount</returns>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        TimeSpan GetGlobalTickCount();

        /// <summary>
        /// Gets the server shows in an async manner, can take a few seconds to complete the load
        /// </summary>
        /// <param name="callback">The callback invoked on completion.</param>
        /// <param name="asyncState">The async state.</param>
        /// <returns>
        /// Async result
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(TitanException))]
        IAsyncResult BeginGetServerShowsAsync(AsyncCallback callback, object asyncState);
        /// <summary>
        /// Completes the async call
        /// </summary>
        /// <param name="r">The abstract results object.</param>
        /// <returns>A list of Show Info objects</returns>
        List<AcwShowInformation> EndGetServerShowsAsync(IAsyncResult r);
        /// <summary>
        /// Gets the temporary directory path.
        /// </summary>
        /// <returns>System temp directory</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        string GetTempDirectory();

        /// <summary>
        /// Returns the assigned Id Pool Mappings for the show.
        /// </summary>
        /// <returns>The mapping of ids to pool names</returns>
        [OperationContract]
        AcwIdPoolMappings GetIdPoolMappings();


        /// <summary>
        /// Request-reply with no FaultContract, unlike most operations here. The caller blocks
        /// until the server returns, and a server-side error reaches the client only as an untyped
        /// fault, never as a TitanException.
        /// </summary>
        [OperationContract]
        void CleanCurrentShow();
    }
    #endregion

    /// <summary>
    /// Service Contract between a show section and the ShowManager. This service contract handles all invocation
    /// from the ShowManager calls to the registered ShowSections for notification.
    /// </summary>
    public interface IShowSection
    {
        #region New Show

        /// <summary>
        /// Actions performed before a new show is loaded. Cleanup etc.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnBeforeNew();

        /// <summary>
        /// The new show is loaded. Initialize all defaults. e.g. groupmaster 1.
        /// </summary>
        /// <param name="info">The information.</param>
        [OperationContract(IsOneWay = true)]
        void OnNew(Show.NewShowInformation info);

        /// <summary>
        /// Actions performed after a new show has been loaded.
        /// </summary>
        /// <param name="info">The information.</param>
        [OperationContract(IsOneWay = true)]
        void OnAfterNew(Show.NewShowInformation info);

        /// <summary>
        /// New show exception during any sub operation
        /// </summary>
        /// <param name="ex">The ex.</param>
        [OperationContract(IsOneWay = true)]
        void OnNewError(TitanNewShowException ex);

        #endregion

        #region Section Access Through Change Notification

        /// <summary>
        /// Saves the show section data for capture.
        /// </summary>
        /// <returns>Save Show</returns>
        [FaultContract(typeof(TitanSaveShowException))]
        [OperationContract]
        SectionClientData SaveShowSection();

        /// <summary>
        /// Saves the show section data for capture.
        /// </summary>
        /// <returns>Save Show</returns>
        [OperationContract]
        bool SaveCaptureShow();
        #endregion
        #region Load Show

        /// <summary>
        /// Load status notification - start load  - only the server is notified
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnLoadStarted();

        /// <summary>
        /// Notifies the show section before any reading is performed
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnLoad();

        /// <summary>
        /// Load status notification - finished load.
        /// </summary>
        /// <param name="showDirectory">The show directory.</param>
        /// <param name="showName">Name of the show.</param>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="clientId">The client id.</param>
        /// <param name="loadType">Type of the load.</param>
        [OperationContract(IsOneWay = true)]
        void OnLoadFinished(
             string showDirectory,
             string showName,
             string fileExtension,
            AcwClientId clientId,
            AcwTitanShowFileType loadType);

        /// <summary>
        /// Sends progress information to the client's UI.
        /// *Obsolete.
        /// </summary>
        /// <param name="status">Progress status</param>
        /// <param name="progress">Progress value</param>
        [Obsolete("Please use OnLoadSaveShowProgress Instead, obsolete")]
        [OperationContract(IsOneWay = true)]
        void OnLoadProgress(string status, float progress);

        /// <summary>
        /// Sends progress information to the client's UI.
        /// </summary>
        /// <param name="info">The Load Information</param>
        [ServiceKnownType(typeof(LoadShowStatusInformation))]
        [ServiceKnownType(typeof(LoadShowProgressInformation))]
        [ServiceKnownType(typeof(LoadShowProgressTypeState))]
        [OperationContract(IsOneWay = true)]
        void OnLoadShowProgress(LoadShowInformationNotification info);

        /// <summary>
        /// Notifies a problem with loading the show at hand.
        /// </summary>
        /// <param name="ex">
        /// The additional info regarding the load show progress
        /// problem..
        /// </param>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(TitanLoadShowNodeUnavailableException))]
        [ServiceKnownType(typeof(TitanException))]
        void OnLoadError(TitanLoadShowException ex);

        /// <summary>
        /// Notifies a problem with loading the show at hand.
        /// </summary>
        /// <param name="ex">The additional info regarding the load show progress
        /// problem.</param>
        [ServiceKnownType(typeof(TitanLoadShowLoadXmlException))]
        [ServiceKnownType(typeof(TitanException))]
        [OperationContract(IsOneWay = true)]
        void OnLoadWarning(TitanLoadShowException ex);

        #endregion
        #region Section Notification only

        /// <summary>
        /// Called when the save start is notified
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnSaveStarted();

        /// <summary>
        /// Save status notification - finished save.
        /// </summary>
        /// <param name="showDirectory">The show directory.</param>
        /// <param name="showName">Name of the show.</param>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="clientId">The client id.</param>
        /// <param name="saveType">The type of save called.</param>
        /// <param name="progressReport">The progress report.</param>
        [OperationContract(IsOneWay = true)]
        void OnSaveFinished(
            string showDirectory,
            string showName,
            string fileExtension,
            AcwClientId clientId,
            AcwTitanShowFileType saveType,
            SaveShowProgressInformation progressReport);

        /// <summary>
        /// Sends progress information to the client's UI.
        /// </summary>
        /// <param name="status">Progress status</param>
        /// <param name="progress">Progress value</param>
        [OperationContract(IsOneWay = true)]
        [Obsolete("Function obsolete")]
        void OnSaveProgress(string status, float progress);

        /// <summary>
        /// The save show section has failed, output the error
        /// </summary>
        /// <param name="ex">The Save Show Exception</param>
        [OperationContract(IsOneWay = true)]
        void OnSaveError(TitanSaveShowException ex);

        /// <summary>
        /// Notifies the on client stream save finished.
        /// </summary>
        /// <param name="status">if set to <c>true</c> [status].</param>
        /// <param name="serverFilePath">The server file path.</param>
        /// <param name="clientFilePath">The client file path.</param>
        /// <param name="clientId">The client id.</param>
        [OperationContract(IsOneWay = true)]
        void OnClientStreamSaveFinished(
            bool status,
            string serverFilePath,
            string clientFilePath,
            AcwClientId clientId);

        #endregion

        #region Service Status

        /// <summary>
        /// Called only if the start-up show fails to load.
        /// </summary>
        /// <param name="state">The state.</param>
        [OperationContract(IsOneWay = true)]
        void OnStartupShowFailed(LoadStates state);

        #endregion

        #region Streaming

        /// <summary>
        /// Called on the client side (not showmanager), after the Stream state machines has updated its current
        /// state. Streaming on acw will block for any notifications to the client (is the only service to do so)
        /// please minimize calls.
        /// </summary>
        /// <param name="streamingData">The streaming data.</param>
        [ServiceKnownType(typeof(AcwStreamingFileType))]
        [ServiceKnownType(typeof(StreamingEventData))]
        [ServiceKnownType(typeof(AcwStreamingAction))]
        [ServiceKnownType(typeof(AcwClientId))]
        [OperationContract(IsOneWay = true)]
        void OnStreamingEvent(StreamingEventData streamingData);
        #endregion
    }

    /// <summary>
    /// Service contract used by all clients that wish to have access to any
    /// registered show sections. The Client decides which show sections to
    /// listen on. The sections themselves must be registered to expose their
    /// data.
    /// </summary>
    [ServiceContract]
    public interface IShowSections
    {
        /// <summary>
        /// Creates the show section in the ShowManager. All information on this show section
        /// will be registered.
        /// </summary>
        /// <param name="token">
        /// The transaction token.
        /// </param>
        /// <param name="showSectionId">
        /// The show section id.
        /// </param>
        /// <returns>
        /// The success operation.
        /// </returns>
        /// <remarks>
        /// The Id is unique per type (playback, fixture, etc..) and there can be multiple of each type.
        /// </remarks>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool CreateShowSection(AcwTransactionToken token, string showSectionId);

        /// <summary>
        /// Copies the show section in the ShowManager. 
        /// </summary>
        /// <param name="token">
        /// The transaction token.
        /// </param>
        /// <param name="sourceShowSectionId">
        /// The source to copy from
        /// sectionId.
        /// </param>
        /// <param name="newShowSectionId">
        /// The new Show section Id.
        /// </param>
        /// <param name="clientId">
        /// The requesting client Id.
        /// </param>
        /// <returns>
        /// True if successful
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool CopyShowSection(AcwTransactionToken token, string sourceShowSectionId, string newShowSectionId, AcwClientId clientId);
        /// <summary>
        /// Check if a show section already exists, use in conjunction with create, which will fail if the calue already exists.
        /// You can check to see if a fixture has already been created with this function.
        /// </summary>
        /// <param name="showSectionId">The section ID to check for on the titan hub.</param>
        /// <returns>True if the section already exists</returns>
        [OperationContract]
        bool DoesShowSectionExist(string showSectionId);

        /// <summary>
        /// Subscribes to a certain piece of show section.
        /// </summary>
        /// <param name="showSectionId">
        /// The show section id.
        /// </param>
        /// <param name="clientId">
        /// The client id.
        /// </param>
        /// <returns>
        /// Indicates whether the subscription succeeded.
        /// </returns>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        bool SubscribeToShowSection(string showSectionId, AcwClientId clientId);

        /// <summary>
        /// Unsubscribes from a certain piece of show section.
        /// </summary>
        /// <param name="showSectionId">
        /// The show section id.
        /// </param>
        /// <param name="clientId">
        /// The client id.
        /// </param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UnsubscribeToShowSection(string showSectionId, AcwClientId clientId);

        /// <summary>
        /// Get a list of show section ID names from the server of all live entities.
        /// </summary>
        /// <returns>
        /// Returns a list of all ids for a restoration after a crash.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<string> GetShowSectionIds();
    }

    /// <summary>
    /// Service for streaming .acs8 or .aad8 files to the server instead of shared drive.
    /// </summary>
    [ServiceContract]
    public interface IStreaming : IAcwServiceKeepAlive
    {
        /// <summary>
        /// Streams the specified file as a memory stream from a currently loaded show.
        /// </summary>
        /// <param name="showLocation">The show location including the show file type file extension. e.g. .acs8</param>
        /// <returns>Memorystream of the file.</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        Stream GetShow(string showLocation);

        /// <summary>
        /// Streams the specified file as a memory stream from a currently loaded show.
        /// </summary>
        /// <returns>
        /// Memory stream of the file.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanSaveShowException))]
        Stream GetCurrentShow(AcwClientId clientId);

        /// <summary>
        /// Streams the file as a memory stream from the remote client to the server - for a file which will eventually
        /// become the next current show.
        /// </summary>
        /// <param name="stream">Details of streamed files, name, type, and the memorystream.</param>
        /// <returns>
        /// Clients can wait until this call has completed before calling the CurrentShow functions.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        Task SendShowToLoadAsync(LoadShowFileRequest stream);

        /// <summary>
        /// Streams the file as a memory stream from the remote client to the server -for a file which will eventually
        /// become the next current show.
        /// </summary>
        /// <param name="stream">Details of streamed files, name, type, and the memorystream.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SendShowToImport(UploadFileRequest stream);

        /// <summary>
        /// Streams the file as a memory stream from the remote client to the server -for a file which will eventually
        /// become the next current show.
        /// </summary>
        /// <param name="stream">Details of streamed files, name, type, and the memorystream.</param>
        /// <returns>
        /// A task that completes once the capture show has been received.
        /// </returns>
        [OperationContract]        
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(AcwTransactionToken))]
        Task SendCaptureShowToSaveAsync(UploadCaptureFileRequest stream);

        /// <summary>
        /// Gets the current show which is about to be saved as a capture file.
        /// </summary>
        /// <returns>A stream containing the show.</returns>
        [FaultContract(typeof(TitanSaveShowException))]
        [OperationContract]        
        [FaultContract(typeof(TitanException))]
        Stream GetCurrentCaptureShow();

        /// <summary>
        /// Deletes the capture show if one exists.
        /// </summary>
        /// <param name="token">The transaction token of the request.</param>
        [OperationContract]        
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanSaveShowException))]
        void DeleteCaptureShow(AcwTransactionToken token);

    }

    /// <summary>
    /// Service exposing interface for updating timecode assignment on client side.
    /// </summary>
    public interface ITimecodeUpdate
    {
        /// <summary>
        /// Notification conveying timer change from the server.
        /// </summary>
        /// <param name="newTime">Current time in the timer.</param>
        [OperationContract(IsOneWay = true)]
        void TimerChanged(TimecodeTime newTime);
    }

    /// <summary>
    /// Service providing access to show-level control of timecode facilities.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ITimecodeUpdate))]
    public interface ITimecode
    {
        /// <summary>
        /// Gets or sets the enabled state of timecode.
        /// If this is set to true when timecode is already enabled, it has no effect.
        /// If this is set to false when timecode is already disabled, it has no effect.
        /// If this is set to true when timecode is disabled, a new timecode instance will
        /// be created and started of the types specified in the MidiTimecodeSettings and LtcTimecodeSettings.
        /// At least one of the types must be set to enabled, else an exception will be thrown.
        /// If this is set to false when timecode is enabled, the timecode is reset and disabled.
        /// The timecode times are saved from the current timecode last time it was enabled for the show.
        /// By clearing the current show time values are lost regardless of this property.
        /// </summary>
        /// <value>The enabled.</value>
        bool Enabled { [OperationContract]
        [FaultContract(typeof(TitanException))]
 get; [FaultContract(typeof(TitanException))]
        [OperationContract]
        set; }

        /// <summary>
        /// Gets the time value.
        /// </summary>
        /// <value>The time value.</value>
        TimecodeTime TimeValue { [OperationContract]
        [FaultContract(typeof(TitanException))]
 get; }

        /// <summary>
        /// Gets or sets the source of timecode.
        /// </summary>
        /// <value>The source.</value>
        AcwTimecodeSource Source { [FaultContract(typeof(TitanException))]
        [OperationContract]
 get; [OperationContract]
        [FaultContract(typeof(TitanException))]
 set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ITimecode"/> is paused.
        /// </summary>
        /// <value><c>true</c> if paused; otherwise, <c>false</c>.</value>
        bool Paused { [FaultContract(typeof(TitanWrongStateException))]
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        get; [FaultContract(typeof(TitanWrongStateException))]
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        set; }

        /// <summary>
        /// Restarts the timecode timer at the last assigned start time,
        /// disables and resets the timecode timer if it is stopped.
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        [FaultContract(typeof(TitanWrongStateException))]
        void Restart();

        /// <summary>
        /// Gets or Sets the start time for the timecode timer.
        /// Maximum time is 3 hours, 59 minutes and 59
        /// seconds. All time values, except the above, are reset to 0 when the
        /// timer is restarted using the <see cref="Restart"/> method very first time. If the timer was 
        /// already started, the Start Time will be set next time the timer is reset.
        /// </summary>
        /// <value>The start time.</value>
        TimecodeTime StartTime { [FaultContract(typeof(TitanWrongStateException))]
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        get; [FaultContract(typeof(TitanWrongStateException))]
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        set; }

        /// <summary>
        /// Determines whether source type is enabled. 
        /// </summary>
        /// <param name="sourceType">sourceType to check status.</param>
        /// <returns>True if Active.</returns>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        bool IsSourceControlAllowed(AcwTimecodeSource sourceType);

        /// <summary>
        /// Assigns a timecode value to a cue playing from a playback. The timecode value is normalized to the time
        /// at which this cue starts.
        /// </summary>
        /// <param name="token">transaction token.</param>
        /// <param name="playbackId">The parent playback id.</param>
        /// <param name="cueId">The cue id.</param>
        /// <param name="time">The time value in hours,minutes,frames and milliseconds.</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void AssignTimecode(AcwTransactionToken token, int playbackId, int cueId, TimecodeTime time);
        /// <summary>
        /// Assigns the timecode time to the next cue in the playback, if there is none throws TitanTimecodeNoNextCueException
        /// </summary>
        /// <param name="token">The transaction token.</param>
        /// <param name="playbackId">The playback id.</param>
        /// <param name="time">The time to trigger the next cue.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void AssignTimecodeToNextCue(AcwTransactionToken token, int playbackId, TimecodeTime time);

        /// <summary>
        /// Sets the shared timecode property value. Do not use this as it is internal, instead just call the property or function required to set settings.
        /// </summary>
        /// <param name="token">transaction token.</param>
        /// <param name="property">The property information.</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void SetPropertyValue(AcwTransactionToken token, TitanProperty<TimecodeProperties> property);

        /// <summary>
        /// Gets a value indicating whether [kill out of range playbacks].
        /// </summary>
        /// <value><c>true</c> if [kill out of range playbacks]; otherwise, <c>false</c>.</value>
        bool KillOutOfRangePlaybacks { [OperationContract]
        [FaultContract(typeof(TitanException))]
 get; }

        /// <summary>
        /// Gets the MIDI timecode settings.
        /// </summary>
        /// <value>The MIDI timecode settings</value>
        MidiTimecodeInformation MidiTimecodeSettings { [OperationContract]
        [FaultContract(typeof(TitanException))]
 get; }

        /// <summary>
        /// Enables the midi timecode glitch detection and nudge.
        /// </summary>
        /// <param name="token">The transaction token.</param>
        /// <param name="tolerance">The tolerance you should be in the midi timecode to stay synchronized and not nudge.</param>
        /// <param name="timeout">The no midi timecode input timeout for nudging.</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void EnableMidiTimecodeGlitchDetection(AcwTransactionToken token, AcwTimeSpan tolerance, AcwTimeSpan timeout);

        /// <summary>
        /// Disables the midi timecode glitch detection and nudge.
        /// </summary>
        /// <param name="token">The transaction token.</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void DisableMidiTimecodeGlitchDetection(AcwTransactionToken token);

    }

    /// <summary>
    /// Secondary services for the Titan Hub, data on travel route.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ITitanHubClientNotify))]
    public interface ITitanHub
    {
        /// <summary>
        /// Gets info of the current device.
        /// </summary>
        /// <value>Information of the current device.</value>
        AcwTitanNetServerInformation DeviceInfo { [OperationContract]
        [FaultContract(typeof(TitanException))]
        get; }

        /// <summary>
        /// sets a legend for the device.
        /// </summary>
        /// <param name="legend"> The string which represents the device legend</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetDeviceLegend(string legend);

        /// <summary>
        /// Sets the color of the device id.
        /// </summary>
        /// <param name="colour">The colour.</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void SetDeviceIdColour(AcwColour colour);

        /// <summary>
        /// Registers a client with the hub.
        /// </summary>
        /// <param name="clientId">
        /// Complete id of the remote device.
        /// </param>
        /// <param name="deviceInfo">
        /// Device information registered with the server.
        /// </param>
        [ServiceKnownType(typeof(AcwTitanNetServerInformation))]
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void RegisterClient(AcwClientId clientId, AcwTitanNetDeviceInformation deviceInfo);

        /// <summary>
        /// Connects a pre-registered client to the current hub's services.
        /// </summary>
        /// <param name="clientId">
        /// The client id.
        /// </param>
        /// <param name="role">
        /// The role of the client on connecting.
        /// </param>
        /// <returns>
        /// A value indicating the outcome of the connection operation.
        /// </returns>
        [FaultContract(typeof(TitanNotFoundException))]
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        AcwConnectionState Connect(AcwClientId clientId, AcwDeviceMode role);

        /// <summary>
        /// Disconnects the client with the specified id.
        /// </summary>
        /// <param name="clientId">
        /// The client id.
        /// </param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void Disconnect(AcwClientId clientId);

        /// <summary>
        /// Gets all the configured clients and their connection information.
        /// </summary>
        /// <returns>
        /// The information on the connected clients.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<AcwTitanNetDeviceInformation> GetClients();

        /// <summary>
        /// Terminates all connected clients.
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void TerminateAllClients();

        /// <summary>
        /// Gets or sets a value indicating whether [block new backup connections].
        /// </summary>
        /// <value><c>true</c> if [block new backup connections]; otherwise, <c>false</c>.</value>
        bool BlockNewBackupConnections { [OperationContract]
        [FaultContract(typeof(TitanException))]
 get; [OperationContract]
        [FaultContract(typeof(TitanException))]
 set; }

        /// <summary>
        /// Connects as backup.
        /// </summary>
        /// <param name="masterServerUrl">The master server URL.</param>
        /// <param name="clientId">This device id.</param>
        /// <param name="showSectionId">The show section id.</param>
        /// <param name="remoteMode">True if this is a remote unit wanting to backup on either monitor ot output</param>
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanAccessDeniedException))]
        [OperationContract]
        void ConnectAsBackup(string masterServerUrl, AcwClientId clientId, string showSectionId, bool remoteMode);

        /// <summary>
        /// Restores from backup.
        /// </summary>
        /// <param name="masterServerUrl">The master server URL.</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        [FaultContract(typeof(TitanAccessDeniedException))]
        void RestoreFromBackup(string masterServerUrl);
        /// <summary>
        /// Backups the takeover.
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void TakeOverFromMaster();
        /// <summary>
        /// Leaves the backup.
        /// This means a backup no longer should keep up with the backups.
        /// </summary>
        /// <param name="clearShow">Whether to clear any updates that happened in this period, does not unload the show file.</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void LeaveBackup(bool clearShow);
        /// <summary>
        /// Syncs the now on this device master or backup server. The client ID decides which.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SyncNow(AcwClientId clientId);

        /// <summary>
        /// Backup takeover after master has shut down.
        /// </summary>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void BackupTakeover();
        /// <summary>
        /// Sets the safe mode of the Titan Hub.
        /// True equals Safe Mode, false run normnal.
        /// </summary>
        /// <param name="safeMode">if set to <c>true</c> [safe mode].</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void SetSafeMode(bool safeMode);

        /// <summary>
        /// Sets the slave mode.
        /// </summary>
        /// <param name="slaveMode">if set to <c>true</c> [slave mode].</param>
        /// <param name="masterDeviceId">The master device id.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetSlaveMode(bool slaveMode, string masterDeviceId);
        /// <summary>
        /// Gets the fade engine status.
        /// </summary>
        /// <value>The fade engine status.</value>
        FadeEngineInformation FadeEngineStatus { [FaultContract(typeof(TitanException))]
        [OperationContract]
        get; }
        /// <summary>
        /// Gets the fade engine status of a particular device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>The status</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        FadeEngineInformation GetFadeEngineStatus(string deviceId);

        /// <summary>
        /// Gets or sets a value indicating whether [effect engine counters enabled].
        /// </summary>
        /// <value><c>true</c> if [effect engine counters enabled]; otherwise, <c>false</c>.</value>
        bool EffectEngineCountersEnabled { [OperationContract]
        [FaultContract(typeof(NotImplementedException))]
        [FaultContract(typeof(TitanException))]
 get; [FaultContract(typeof(TitanException))]
        [OperationContract]
        [FaultContract(typeof(NotImplementedException))]
        set; }
        /// <summary>
        /// Gets the effect engine status.
        /// </summary>
        /// <value>The effect engine status.</value>
        PixelMapperPerformanceInformation EffectEngineStatus { [OperationContract]
        [FaultContract(typeof(TitanException))]
        get; }
        /// <summary>
        /// Gets the spoiler engine status.
        /// </summary>
        /// <returns>Boolean showing running state of current Spoiler Engine</returns>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        bool GetSpoilerEngineStatus();

        /// <summary>
        /// Gets the library path.
        /// </summary>
        /// <param name="library">The library type</param>
        /// <returns>The library path from the hub..</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        string GetLibraryPath(AcwLibrary library);

    }
}
