using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Net.NetworkInformation;
using System.ServiceModel;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Weltezo.Acw.Titan.Show;
using Weltezo.Menus.Property;
using System.Threading.Tasks;

namespace Weltezo.Acw.Titan {
    /// <summary>
    /// Service contracts for Show methods
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IShowSection))]
    public interface IShow {

        /// <summary>
        /// Gets the load state.
        /// </summary>
        /// <value>The load state.</value>
        LoadStates LoadState {
            // The contract names IShowSection as its callback contract together with
            // SessionMode.Required. It can therefore only be hosted and consumed over a binding
            // that supports both sessions and duplex calls. NewShow, LoadShowAbsolutePath,
            // RecoverDatabaseShow, ReloadTitanNetErrorShow, SaveShowIntoDirectory and SaveAutoSave
            // are one-way. They return as soon as the message is sent and give the caller neither
            // a result nor a fault. Apart from the callback contract, this getter and CurrentShow
            // are what the contract offers for reading show state after such a call. This getter
            // declares no FaultContract. A server exception raised while reading it therefore
            // reaches the client as an untyped fault, not a FaultException<TitanException>. If
            // that fault faults the session channel, the proxy has to be recreated before further
            // calls.
            [OperationContract]
            get;
        }

        /// <summary>
        /// Gets the current show.
        /// </summary>
        /// <value>The current show.</value>
        AcwShowInformation CurrentShow {
            // Exposed as get_CurrentShow and read-only. The one-way new and load operations return
            // before their work is done. A read made straight after one of them is therefore not
            // guaranteed to describe the show that was requested. Like LoadState, this getter
            // declares no FaultContract. Errors while building the returned information reach the
            // client only as untyped faults. Renaming the property renames the operation on the
            // wire.
            [OperationContract]
            get;
        }
        #region New/Load/Save

        /// <summary>
        /// News the show.
        /// </summary>
        /// <param name="info">New show information.</param>
        /// <param name="clientId">Client identifier.</param>
        [OperationContract(IsOneWay = true)]
        void NewShow(NewShowInformation info,
                     AcwClientId clientId);

        /// <summary>
        /// Loads the show.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="parts">Parts.</param>
        /// <param name="loadType">Load type.</param>
        /// <param name="clientId">Client identifier.</param>
        [OperationContract(IsOneWay = true)]
        void LoadShowAbsolutePath(string path,
                     AcwShowParts parts,
                     AcwTitanShowFileType loadType,
                     AcwClientId clientId);

        /// <summary>
        /// Saves the recovery database show.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RecoverDatabaseShow();

        /// <summary>
        /// Reloads the titan net error show.
        /// </summary>
        /// <param name="shutdownFile">If set to <c>true</c> shutdown file.</param>
        /// <param name="clientId">Client identifier.</param>
        [OperationContract(IsOneWay = true)]
        void ReloadTitanNetErrorShow(bool shutdownFile,
                                     AcwClientId clientId);

        /// <summary>
        /// Saves the show.
        /// </summary>
        /// <param name="showName">Show name.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="showDir">Show dir.</param>
        /// <param name="clientId">Client identifier.</param>
        [OperationContract(IsOneWay = true)]
        void SaveShowIntoDirectory(string showName,
                    string tag,
                    string showDir,
                    AcwClientId clientId);

        /// <summary>
        /// Save Autosave.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SaveAutoSave(AcwClientId clientId);

        /// <summary>
        /// Gets the valid load save show sections for the Show file version
        /// </summary>
        /// <returns>The valid sections.</returns>
        /// <param name="showFileVersion">version of the show file.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        IEnumerable<AcwLoadShowProgressType> GetValidLoadSaveShowSections(int showFileVersion);

        /// <summary>
        /// Gets the next quick save tag identifier.
        /// </summary>
        /// <returns>The next quick save tag identifier.</returns>
        /// <param name="serverShowPath">Server show path.</param>
        [OperationContract]
        int GetNextQuickSaveTagFreeId(string serverShowPath);

        /// <summary>
        /// Saves the show and stream it back to the client.
        /// </summary>
        /// <param name="serverShowFileDirectory">Server show file directory.</param>
        /// <param name="clientShowFileDirectory">Client show file directory.</param>
        /// <param name="showName">Show name.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="quickSaveId">Quick Save identifier.</param>
        /// <param name="clientId">Client Identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanSaveShowException))]
        void SaveShowAndStreamToClientAsync(string serverShowFileDirectory,
                                            string clientShowFileDirectory,
                                            string showName,
                                            string tag,
                                            int quickSaveId,
                                            AcwClientId clientId);
        /// <summary>
        /// Updates the startup show lock file.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanSaveShowException))]
        void UpdateStartupShowLockFile();
        #endregion New/Load/Save

        #region Import Show

        /// <summary>
        /// Catalogues the show.
        /// </summary>
        /// <param name="path">Path.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwShowImportInformation CatalogueShow(string path);

        /// <summary>
        /// Sets the fixture mappings between Import Show and Current Show
        /// </summary>
        /// <param name="importedShowId">Imported show identifier.</param>
        /// <param name="fixtureMapping">Fixture mapping.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void SetImportFixtureMapping(AcwShowId importedShowId, Dictionary<int, IEnumerable<int>> fixtureMapping);

        /// <summary>
        /// Gets the fixture mappings between Import Show and Current Show
        /// </summary>
        /// <returns>The import fixture mapping.</returns>
        /// <param name="importedShowId">Imported show identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        Dictionary<int, IEnumerable<int>> GetImportFixtureMapping(AcwShowId importedShowId);

        /// <summary>
        /// Adds the import fixture mappings between Import Show and Current Show
        /// </summary>
        /// <param name="showId">Show identifier.</param>
        /// <param name="fixtureMappingsToAdd">Fixture mappings to add.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void AddImportFixtureMappings(AcwShowId showId, Dictionary<int, int> fixtureMappingsToAdd);

        /// <summary>
        /// Clears the all import fixture mappings between Import Show and Current Show
        /// </summary>
        /// <param name="importedShowId">Imported show identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void ClearAllImportFixtureMappings(AcwShowId importedShowId);

        /// <summary>
        /// Clears Import show Fixture Mappings to Current Show
        /// </summary>
        /// <param name="importedShowId">Imported show identifier.</param>
        /// <param name="fixtureInImportShow">Fixture in import show.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void ClearImportFixtureMappings(AcwShowId importedShowId, int fixtureInImportShow);

        /// <summary>
        /// Clears a specific Import Show Fixture Mapping to Current Show
        /// </summary>
        /// <param name="importedShowId">Imported show identifier.</param>
        /// <param name="fixtureInImportShow">Fixture in import show.</param>
        /// <param name="fixtureInCurrentShow">Fixture in current show.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void ClearImportFixtureMapping(AcwShowId importedShowId, int fixtureInImportShow, int fixtureInCurrentShow);

        #region Import Entities

        /// <summary>
        /// Imports the fixtures.
        /// </summary>
        /// <returns>The fixtures.</returns>
        /// <param name="token">Token.</param>
        /// <param name="fixtureIds">Fixture identifiers.</param>
        /// <param name="showId">Show identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        Task<Dictionary<int, int>> ImportFixtures(AcwTransactionToken token, IEnumerable<int> fixtureIds, AcwShowId showId);

        /// <summary>
        /// Imports the playbacks.
        /// </summary>
        /// <returns>The playbacks.</returns>
        /// <param name="token">Token.</param>
        /// <param name="playbackIds">Playback identifiers.</param>
        /// <param name="showId">Show identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        Task<IEnumerable<int>> ImportPlaybacks(AcwTransactionToken token, IEnumerable<int> playbackIds, AcwShowId showId);

        /// <summary>
        /// Imports palettes
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="paletteIds">Palette identifiers.</param>
        /// <param name="showId">Show identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        Task<IEnumerable<int>> ImportPalettes(AcwTransactionToken token, IEnumerable<int> paletteIds, AcwShowId showId);

        /// <summary>
        /// Imports groups
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="groupsIds">Group identifiers.</param>
        /// <param name="showId">Show identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        Task<IEnumerable<int>> ImportGroups(AcwTransactionToken token, IEnumerable<int> groupsIds, AcwShowId showId);

        /// <summary>
        /// Imports users (including profiles)
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="userMapping">User ID mapping</param>
        /// <param name="showId">Show identifier.</param>
        /// <param name="updateProfiles">If true will also import the users Profile Images</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        Task<IEnumerable<int>> ImportUsersAsync(AcwTransactionToken token, Dictionary<int, int> userMapping, AcwShowId showId, bool updateProfiles);

        /// <summary>
        /// Generic import method
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="entityType">Specific Titan Entity Type</param>
        /// <param name="sourceIds">Source identifiers.</param>
        /// <param name="showId">Show identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        Task<Dictionary<int, int>> ImportGenericEntitiesAsync(AcwTransactionToken token, string entityType, IEnumerable<int> sourceIds, AcwShowId showId);

        #endregion Import Entities
        #endregion Import Show
        #region Autosave
        /// <summary>
        /// Gets a value indicating whether autosave is enabled
        /// </summary>
        /// <value><c>true</c> if auto save is enable; otherwise, <c>false</c>.</value>
        bool AutoSaveEnabled {
            // Read-only over the service. This contract gives no operation to switch autosave on
            // or off. SaveAutoSave is one-way and takes no enabled flag. A client that wants to
            // act on this value should read it again rather than keep it, since each read is a
            // separate round trip. Server errors arrive as typed TitanException faults.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// Gets the auto save duration.
        /// </summary>
        /// <value>The auto save duration.</value>
        int AutoSaveDuration {
            // Exposed as get_AutoSaveDuration and read-only. The contract gives the value as a
            // bare int and does not fix its unit. Any conversion into a time span has to follow
            // the server implementation, not this declaration. Server errors arrive as typed
            // TitanException faults.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// Gets the auto save max count.
        /// </summary>
        /// <value>The auto save count.</value>
        int AutoSaveMaxCount {
            // Exposed as get_AutoSaveMaxCount and read-only. It is a bare int with no range stated
            // by the contract. Callers should not assume it is positive without checking the value
            // returned. Server errors arrive as typed TitanException faults.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }
        #endregion Autosave

        #region Configuration

        /// <summary>
        /// Gets a value indicating whether the startup show file should be locked
        /// </summary>
        /// <value><c>true</c> if lock startup show file; otherwise, <c>false</c>.</value>
        bool LockStartUpShowFile {
            // Exposed as get_LockStartUpShowFile and read-only. Its only relation to
            // UpdateStartupShowLockFile in this contract is the name. That operation takes no
            // flag, so the contract itself does not tie the two together. Server errors arrive as
            // typed TitanException faults.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// Gets a value indicating whether startup playbacks should be run
        /// </summary>
        /// <value><c>true</c> if run startup playbacks; otherwise, <c>false</c>.</value>
        bool RunStartupPlaybacks {
            // Exposed as get_RunStartupPlaybacks and read-only over the service. Each read is a
            // separate round trip, so a cached value can go stale. Renaming the property renames
            // the operation, and clients built against the old name stop matching. Server errors
            // arrive as typed TitanException faults.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        #endregion Configuration

        #region Show sections

        /// <summary>
        /// Registers the show section.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="role">Role.</param>
        /// <param name="clientId">Client identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RegisterShowSection(string sectionName,
                                 AcwShowSectionRoles role,
                                 AcwClientId clientId);

        /// <summary>
        /// Unregisters the show section.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="clientId">Client identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UnregisterShowSection(string sectionName,
                                   AcwClientId clientId);

        /// <summary>
        /// Deletes the show section.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="clientId">Client identifier.</param>
        /// <param name="allClients">If set to <c>true</c> all clients.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void DeleteShowSection(string sectionName,
                               AcwClientId clientId,
                               bool allClients);

        /// <summary>
        /// Shows the section exists.
        /// </summary>
        /// <returns><c>true</c>, if the section exists, <c>false</c> otherwise.</returns>
        /// <param name="sectionName">Section name.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool ShowSectionExists(string sectionName);

        /// <summary>
        /// Gets the show section.
        /// </summary>
        /// <returns>The show section.</returns>
        /// <param name="sectionName">Section name.</param>
        /// <param name="clientId">Client identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        SectionClientData GetShowSection(string sectionName,
                                             AcwClientId clientId);

        /// <summary>
        /// Updates the show section.
        /// </summary>
        /// <param name="sectionData">Section data.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UpdateShowSection(SectionClientData sectionData);

        #endregion

        #region Device stuff

        /// <summary>
        /// Stops the update fade.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void StopUpdateFade();

        /// <summary>
        /// Starts the update fade.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void StartUpdateFade();

        /// <summary>
        /// Advances the fade.
        /// </summary>
        /// <param name="time">Time.</param>
        /// <param name="waitForNotifications">If set to <c>true</c> wait for notifications.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void AdvanceFade(TimeSpan time, bool waitForNotifications);

        /// <summary>
        /// Connects the lines to test node.
        /// </summary>
        /// <param name="lines">Lines.</param>
        /// <param name="nodeId">Node identifier.</param>
        /// <param name="url">URL.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void ConnectLinesToTestNode(List<int> lines, string nodeId, string url);

        /// <summary>
        /// Updates the device URL.
        /// </summary>
        /// <param name="nodeId">Node identifier.</param>
        /// <param name="urls">URLS.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void UpdateDeviceUrl(string nodeId, List<string> urls);
        #endregion Device stuff

        #region streaming

        /// <summary>
        /// Gets the global tick count.
        /// </summary>
        /// <returns>The global tick count.</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        TimeSpan GetGlobalTickCount();

        /// <summary>
        /// Gets the server shows.
        /// </summary>
        /// <returns>The server shows.</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        Task<List<AcwShowInformation>> GetServerShows();
        #endregion streaming

        /// <summary>
        /// Gets a temp directory on the server machine
        /// </summary>
        /// <returns>The temp directory.</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        string GetTempDirectory();


        /// <summary>
        /// Gets a Current Show Data directory on the Server Machine
        /// </summary>
        /// <returns>The current show data directory.</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        string GetCurrentShowDataDirectory();

        /// <summary>
        /// Returns the current Id Pool mapping
        /// </summary>
        [OperationContract]
        AcwIdPoolMappings GetIdPoolMappings();

        /// <summary>
        /// Cleans up the current show and regenerates default contents
        /// </summary>
        [OperationContract]
        void CleanCurrentShow();

        /// <summary>
        /// Sets the show property value.
        /// </summary>
        /// <param name="token">The transactoion token.</param>
        /// <param name="value">Value.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetShowPropertyValue(AcwTransactionToken token, TitanProperty<ShowProperties> value);

        /// <summary>
        /// Gets the show property value.
        /// </summary>
        /// <returns>The show property value.</returns>
        /// <param name="propertyId">Property identifier.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        TitanProperty<ShowProperties> GetShowPropertyValue(ShowProperties propertyId);
    }
}
