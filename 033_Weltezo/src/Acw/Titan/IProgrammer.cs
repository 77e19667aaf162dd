using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Provides Programmer interface
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IProgrammer : IAcwServiceKeepAlive
    {
        /// <summary>
        /// Create a programmer 
        /// </summary>
        /// <param name="clientId">This client session ID</param>
        /// <param name="stream">The stream that the programmer will 
        /// send events to(if TDmx, will echo to TC Node)</param>
        /// <param name="programmerType">The type of programmer to create(Preset or 
        /// Blind)</param>
        /// <returns>Details of the programmer created</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(PlaybackProgrammerInformation))]
        PlaybackInformation CreateProgrammer(AcwClientId clientId, AcwOutputStream stream, ProgrammerType programmerType);

        /// <summary>
        /// Gets the programmer playback Ids for a client ID, only return valid Ids
        /// </summary>
        /// <param name="clientId">Client ID to get information about</param>
        /// <returns>Collection of programmer Ids</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        ContextProgrammerCollection GetPanelProgrammerPlaybacks(AcwClientId clientId);

        /// <summary>
        /// Checks whether a panel programmer exists for a client ID
        /// </summary>
        /// <param name="clientId">Client ID to get information about</param>
        /// <returns>True if a panel programmer exists otherwise false</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool DoesPanelProgrammerExist(AcwClientId clientId);

        /// <summary>
        /// Gets the fixture IDs that are in the programmer 
        /// </summary>
        /// <param name="programmerIds">Programmer playback Ids to check on</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        IEnumerable<int> GetProgrammerFixtures(AcwProgrammerIdPair programmerIds);

        /// <summary>
        /// Gets the palette IDs that are in the programmer 
        /// </summary>
        /// <param name="programmerIds">Programmer playback Ids to check on</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        IEnumerable<int> GetPalettesInProgrammer(AcwProgrammerIdPair programmerIds);

        /// <summary>
        /// Gets the palette IDs which are applied to programmer source attributes
        /// </summary>
        /// <param name="programmerPlaybackIds">programmer playback Ids to check on</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        AcwAppliedProgrammerPalettes GetPalettesAppliedInProgrammers(params int[] programmerPlaybackIds);

        /// <summary>
        /// TryCue a programmer
        /// </summary>
        /// <param name="programmerIds">Programmers which to TryCue</param>
        /// <param name="previousCue">Previous cue(s) in programmers to use in fan begin parameters</param>
        /// <param name="stream">Stream to output playback event to(if TDmx, will echo to TC Node)</param>
        /// <param name="clientId">Client requesting the update</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void TryCue(AcwProgrammerIdPair programmerIds, AcwProgrammerIdPair previousCue, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Add/Edit fixtures in an exact order
        /// </summary>
        /// <param name="fixtures">Fixtures to locate(with priority applied) in the program editor</param>
        /// <param name="programmerIds">Programmer to edit on</param>
        /// <param name="clientId">Client requesting the update</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void AddEditFixturesOrdered(List<AcwFixtureLocation> fixtures, AcwProgrammerIdPair programmerIds, AcwClientId clientId);

        /// <summary>
        /// Selects fixtures in an exact order for editing their information
        /// </summary>
        /// <param name="fixtures">Fixtures to locate(with priority applied) in the program editor</param>
        /// <param name="programmerIds">Programmer to edit on</param>
        /// <param name="clientId">Client requesting the update</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void SetEditFixturesOrdered(List<AcwFixtureLocation> fixtures, AcwProgrammerIdPair programmerIds, AcwClientId clientId);

        /// <summary>
        /// Updates the edit order of fixtures in an exact order
        /// </summary>
        /// <param name="fixtures">Fixtures to locate(with priority applied) in the program editor</param>
        /// <param name="programmerIds">Programmer to edit on</param>
        /// <param name="clientId">Client requesting the update</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void UpdateEditFixturesOrder(List<AcwFixtureLocation> fixtures, AcwProgrammerIdPair programmerIds, AcwClientId clientId);

        /// <summary>
        /// Test fixture sub fixture is in the programmer
        /// </summary>
        /// <param name="FixtureId">Fixture ID</param>
        /// <param name="ControlId">Sub fixture ID</param>
        /// <param name="programmerIds">Programmers to test on</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        bool IsFixtureControlInProgrammer(int FixtureId, int ControlId, AcwProgrammerIdPair programmerIds);

        /// <summary>
        /// Populate fixtures for shape with 100% dim 
        /// </summary>
        /// <param name="shapeId">Shape ID of required shape</param>
        /// <param name="programmerIds">Programmer to use</param>
        /// <param name="clientId">The client id performing this action</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void LocateShapeFixturesDimmer(int shapeId, AcwProgrammerIdPair programmerIds, AcwClientId clientId);

        /// <summary>
        /// Put programmer into blind mode
        /// </summary>
        /// <param name="BlindModeActive">True if programmer is in Blind  mode otherwise false</param>
        /// <param name="blindProgrammerIds">Programmers to use</param>
        /// <param name="clientId">The client id performing this action</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void SetBlindMode(bool BlindModeActive, AcwProgrammerIdPair blindProgrammerIds, AcwClientId clientId);

        /// <summary>
        /// Set Preset Level
        /// </summary>
        /// <param name="levels">List of fixture levels</param>
        /// <param name="programmerIds">Programmers to use</param>
        /// <param name="clientId">The client id performing this action</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void SetPresetLevel(List<FixtureLevel> levels, AcwProgrammerIdPair programmerIds, AcwClientId clientId);

        /// <summary>
        /// Clear programmer
        /// </summary>
        /// <param name="clearOptions">What to clear</param>
        /// <param name="clientId">The client id performing this action</param>
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [OperationContract]
        void ClearProgrammer(ClearOptions clearOptions, AcwClientId clientId);

        /// <summary>
        /// Locate programmer cue times (wait, up, down and delay)
        /// </summary>
        /// <param name="programmers">Programmers to use</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void LocateProgrammerCueTimes(AcwProgrammerIdPair programmers);

        /// <summary>
        /// Locate object ids, some types can only be located by themselves
        /// </summary>
        /// <param name="clientId">Id of the client performing the
        /// operation</param>
        /// <param name="fixtureIds">Fixture IDs to locate into programmer</param>
        /// <param name="mask">Mask controlling what attributes are required to be locate</param>
        /// <param name="locateMode">How the fixture should be located</param>
        /// <param name="programmerIds">programmer to locate on</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void LocateFixtures(AcwClientId clientId, IEnumerable<AcwFixtureLocation> fixtureIds, AcwRecordMask mask,
                            AcwLocateMode locateMode, AcwProgrammerIdPair programmerIds);

        /// <summary>
        /// Locate fixture controls
        /// </summary>
        /// <param name="clientId">Id of the client performing the
        /// operation</param>
        /// <param name="fixtureIds">Fixture IDs to locate into programmer</param>
        /// <param name="controlIds">Control IDs to locate into programmer</param>
        /// <param name="programmerIds">programmer to locate on</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void LocateFixtureControls(AcwClientId clientId, IEnumerable<AcwFixtureLocation> fixtureIds, List<int> controlIds,
                                    AcwProgrammerIdPair programmerIds);

        /// <summary>
        /// Record to locate - record with the ability to locate
        /// </summary>
        /// <param name="token">Transaction token authorising this action</param>
        /// <param name="mask">The record mask for the data to be
        /// recorded</param>
        /// <param name="aliasControlsGroups">Record mask which allows the aliasing of controls/groups</param>
        /// <param name="shared">True if this is to be a shared record otherwise false</param>
        /// <param name="programmerIds">programmer to use</param>
        /// <param name="clientId">Client making this call - client must maintain the same session
        /// for the duration of the transaction</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RecordLocate(AcwTransactionToken token, AcwRecordMask mask, AcwRecordMask aliasControlsGroups, bool shared,
                           AcwProgrammerIdPair programmerIds, AcwClientId clientId);

        /// <summary>
        /// Record release - record and release from programmer
        /// </summary>
        /// <param name="token">Transaction token authorising this action</param>
        /// <param name="mask">The record mask for the data to be
        /// recorded</param>
        /// <param name="aliasControlsGroups">Record mask which allows the aliasing of controls/groups</param>
        /// <param name="shared">True if this is to be a shared record otherwise false</param>
        /// <param name="programmerIds">programmer to use</param>
        /// <param name="clientId">Client making this call - client must maintain the same session
        /// for the duration of the transaction</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RecordRelease(AcwTransactionToken token, AcwRecordMask mask, AcwRecordMask aliasControlsGroups, bool shared,
                           AcwProgrammerIdPair programmerIds, AcwClientId clientId);

        /// <summary>
        /// Gets all the controls in the program
        /// </summary>
        /// <param name="mask">Control mask - to filter returns</param>
        /// <param name="programmerIds">Programmer</param>
        /// <returns>List of fixture and their controls and associated palette to lookup</returns>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        List<FixtureControlInformation> GetAllControlsInProgrammer(AcwRecordMask mask, AcwProgrammerIdPair programmerIds);

        /// <summary>
        /// Includes a whole playback into the programmer
        /// </summary>
        /// <param name="playbackId">Id of the playback to include</param>
        /// <param name="programmerIds">programmer to use</param>
        /// <param name="clientId">Client making this call - client must maintain the same session
        /// for the duration of the transaction</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void IncludePlayback(int playbackId, AcwProgrammerIdPair programmerIds, AcwClientId clientId);

        /// <summary>
        /// Includes a cue from a playback into the programmer
        /// </summary>
        /// <param name="playbackId">Id of the playback to include</param>
        /// <param name="cueId">Id of the cue to include</param>
        /// <param name="programmerIds">programmer to use</param>
        /// <param name="clientId">Client making this call - client must maintain the same session
        /// for the duration of the transaction</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void IncludeCue(int playbackId, int cueId, AcwProgrammerIdPair programmerIds, AcwClientId clientId);
        
        /// <summary>
        /// Includes a cue from a playback into the programmer, but only for certain fixtures or attributes
        /// </summary>
        /// <param name="playbackId">Id of the playback to include</param>
        /// <param name="cueId">Id of the cue to include</param>
        /// <param name="fixtureIds">Ids of fixtures to include</param>
        /// <param name="attributeMask">Mask of attributes to include</param>
        /// <param name="includeCueTimes">If should include cue times</param>
        /// <param name="programmerIds">programmer to use</param>
        /// <param name="clientId">Client making this call - client must maintain the same session
        /// for the duration of the transaction</param>
        [FaultContract(typeof(TitanException))]
        [OperationContract]
        void IncludeCueFiltered(int playbackId, int cueId, List<int> fixtureIds, AcwRecordMask attributeMask, 
            bool includeCueTimes, AcwProgrammerIdPair programmerIds, AcwClientId clientId);

        /// <summary>
        /// Guess palette type used
        /// </summary>
        /// <param name="mask">The record mask for the data to be recorded</param>
        /// <param name="forceRecordGroups">Force mask to convert all controls to groups</param>
        /// <param name="aliasControlsGroups">Record mask which allows the aliasing of controls/groups</param>
        /// <param name="programmerIds">programmer to use</param>
        /// <returns>Palette mode</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwPaletteMode GuessRecordPaletteMode(AcwRecordMask mask, AcwRecordMask forceRecordGroups, AcwRecordMask aliasControlsGroups, AcwProgrammerIdPair programmerIds);

        /// <summary>
        /// Save restore point
        /// </summary>
        /// <param name="programmerIds">Programmer to use as snapshot</param>
        /// <param name="includePaletteReferenceInSnapShot">Include palette references in the snapshot</param>
        /// <param name="clientId">Client using service</param>
        /// <returns>Id of new snapshot</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int SaveRestorePoint(AcwProgrammerIdPair programmerIds, bool includePaletteReferenceInSnapShot, AcwClientId clientId);

        /// <summary>
        /// Load a restore point into programmers
        /// </summary>
        /// <param name="restorePointId">Restore point to load from</param>
        /// <param name="mode">Load mode to use</param>
        /// <param name="programmerIds">Programmer to load to</param>
        /// <param name="clientId">Client using service</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void LoadRestorePoint(int restorePointId, RestoreMode mode, AcwProgrammerIdPair programmerIds, AcwClientId clientId);

        /// <summary>
        /// Delete snapshot
        /// </summary>
        /// <param name="restorePointId">Restore point Id to delete</param>
        /// <param name="clientId">Client using service</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void DeleteRestorePoint(int restorePointId, AcwClientId clientId);

        /// <summary>
        /// Refires a programmer - A refire is a straight shot of the programmer. Only attributes that have been recorded(in the programmer) are 
        /// sent
        /// </summary>
        /// <param name="programmerIds">Programmers to refire</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RefireProgrammer(AcwProgrammerIdPair programmerIds);

        /// <summary>
        /// Enter AB mode. If currently in AB mode a new AB cue will be prepared. If not then a preset A
        /// </summary>
        /// <param name="liveProgrammerIds">The programmer with the data for AB mode.</param>
        /// <param name="abProgrammerIds">AB mode programmer to use</param>
        /// <param name="clientId">Client using service</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void EnterABMode(AcwProgrammerIdPair liveProgrammerIds, AcwProgrammerIdPair abProgrammerIds, AcwClientId clientId);

        /// <summary>
        /// Commit the AB mode state
        /// </summary>
        /// <param name="clientId">Client using service</param>
        /// <param name="liveProgrammerIds">Live programmer</param>
        /// <param name="abProgrammerIds">AB mode programmer</param>
        /// <param name="fadeTime">Fade time</param>
        /// <param name="exitAbMode">Exit AB mode</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void CommitABMode(AcwClientId clientId, AcwProgrammerIdPair liveProgrammerIds, AcwProgrammerIdPair abProgrammerIds, AcwTimeSpan fadeTime, bool exitAbMode);

        /// <summary>
        /// Commit a programmer to any playback - includes tracking
        /// </summary>
        /// <param name="sourceProgrammerIds">Source programmers to commit from</param>
        /// <param name="destProgrammerIds">Destination programmer to commit to</param>
        /// <param name="fadeTime">Fade time (determines wait time)</param>
        /// <param name="fixtureOverlap">The amount of overlap used in sequential fixture fades (with respect to fade time)</param>
        /// <param name="clientId">Client using service</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void CommitProgrammer(AcwProgrammerIdPair sourceProgrammerIds, AcwProgrammerIdPair destProgrammerIds, 
            float fadeTime, float fixtureOverlap, AcwClientId clientId);

        /// <summary>
        /// Discard AB mode state - will remain in A / AB mode
        /// </summary>
        /// <param name="abProgrammerIds">AB programmer to use</param>
        /// <param name="liveProgrammerIds">Live mode programmer</param>
        /// <param name="exitABMode">Exit AB mode</param>
        /// <param name="clientId">Client using service</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void DiscardABMode(AcwProgrammerIdPair abProgrammerIds, AcwProgrammerIdPair liveProgrammerIds, bool exitABMode, AcwClientId clientId);

        /// <summary>
        /// Preload the current AB state (copy to local to allow instant switch back to the AB scene
        /// </summary>
        /// <param name="clientId">Client using service</param>
        /// <param name="preloadTime">Preloaded time to use</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void PreloadABState(AcwClientId clientId, AcwTimeSpan preloadTime);
    }
}
