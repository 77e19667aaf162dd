using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Titan.Controllers;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Because the session mode is Required, this contract can only be hosted on a binding that
    /// supports sessions; hosting it on one that does not fails when the service or channel is
    /// opened.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IPaletteLibrary : IAcwUserNumber, IAcwServiceKeepAlive
    {
        /// <summary>
        /// Gets a list of all Palette Information in the Palette Library
        /// Ordered into Dimmers, Positions, Colours, Beams, Others
        /// </summary>
        List<PaletteInformation> Palettes
        {
            // WCF exposes a property as an operation only through attributes on its accessors.
            // This getter becomes an operation whose action is derived from get_Palettes, so
            // renaming the property changes the action that clients call.
            [OperationContract]
            [FaultContract(typeof (TitanException))]
            get;
        }

        /// <summary>
        /// Gets the list of available Ids for Palettes in the current Palette Library
        /// </summary>
        [OperationContract]
        [FaultContract(typeof (TitanException))]
        [FaultContract(typeof (TitanPlaybackNotFoundException))]
        List<int> GetPaletteIds();

        /// <summary>
        /// Gets the Palette Information for a given PaletteID in the current Palette Library
        /// </summary>
        /// <param name="PaletteId">The ID of the palette to get information about</param>
        /// <returns>Information about the specified palette</returns>
        [OperationContract]
        [FaultContract(typeof (TitanException))]
        [FaultContract(typeof (TitanPlaybackNotFoundException))]
        PaletteInformation GetPalette(int PaletteId);

        /// <summary>
        /// Includes a Palette to the list of fixtures being processed by the specified programmer
        /// </summary>
        /// <param name="token">The Change Token to associate with acquired locks for this command when executed</param>
        /// <param name="programmerIds">The programmer to include this Palette</param>
        /// <param name="PaletteId">The ID of a palette to add to the fixtures processed by the programmer</param>
        /// <param name="Fixtures">The fixtures to include the contents of this palette in</param>
        /// <param name="clientId">The client Id to associate with the pending updates generated as a result of including this palette to programmer</param>
        [OperationContract]
        [FaultContract(typeof (TitanException))]
        [FaultContract(typeof (TitanPlaybackNotFoundException))]
        [FaultContract(typeof (TitanFixtureNotFoundException))]
        void IncludePalette (AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int PaletteId, List<AcwFixtureLocation> Fixtures, AcwClientId clientId);

        /// <summary>
        /// Applies a Palette without changing active cuspalettes
        /// </summary>
        /// <param name="programmerIds">The programmer</param>
        /// <param name="PaletteId">Id of the Palette to apply</param>
        /// <param name="Fixtures">A list of fixtures</param>
        /// <param name="groups">List of fixture ids to apply the palette into</param>
        /// <param name="selectionPattern">Selection Pattern to use to specify order to fire palette in.</param>
        /// <param name="paletteTime">Time to timed in the Palette - Timing is available for only PatchChannel palettes. Interpolation timing will be used for all other palette types</param>
        /// <param name="masterTime">An optional master time to override at the time when applying the palette - use AcwTimeSpan.Null to use the programmer's setting</param>
        /// <param name="FixtureOverlap">The time for fixture overlap - use -1.0f to use the programmer's setting</param>
        /// <param name="fireFlags">Flags to control firing behaviour</param>
        /// <param name="clientId">Client id</param>
        /// <newclientparam name="stream">Output Stream to output against. Use AcwOutputStream.Playback to default the output to Playback and change it to AcwOutputStream.ProgrammerCommand to disable applying palettes into Playback. All palettes applied to Playback are 100 Percent.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void ApplyPaletteOrdered(AcwProgrammerIdPair programmerIds, int PaletteId, List<AcwFixtureLocation> Fixtures, List<int> groups, SelectionPattern selectionPattern, AcwTimeSpan paletteTime, AcwTimeSpan masterTime, float FixtureOverlap, FireFlags fireFlags, AcwClientId clientId, AcwOutputStream stream);

        /// <summary>
        /// Quick Apply a Palette.  The pallete retains its internal state & response to what is running
        /// </summary>
        /// <param name="programmerIds">The Programmer Ids</param>
        /// <param name="PaletteId">The ID of a Palette to apply to fixtures</param>
        /// <param name="paletteTime">Palette time to use to fire a palette. By default is set to AcwTimeSpan.Null meaning that the system will use either timing based on the palette information or based on the Interpolation Time that is selected.</param>
        /// <param name="masterTime">Master time to use to fire a palette. By default is set to AcwTimeSpan.Null meaning that the interpolation time is in control.</param>
        /// <param name="FixtureOverlap">The overlap time. Use -1.0f to use the time from the programmer</param>
        /// <param name="fireFlags">Interpolation flags to use in this operation</param>
        /// <param name="clientId">The client id to associate with this apply operation</param>
        /// <newclientparam name="stream">Output Stream to output against. Use AcwOutputStream.Playback to default the output to Playback and change it to AcwOutputStream.ProgrammerCommand to disable applying palettes into Playback. All palettes applied to Playback are 100 Percent.</param>
        [OperationContract]
        [FaultContract (typeof(TitanException))]
        [FaultContract (typeof(TitanPlaybackNotFoundException))]
        void ApplyQuickPalette(AcwProgrammerIdPair programmerIds, int PaletteId, AcwTimeSpan paletteTime, AcwTimeSpan masterTime, float FixtureOverlap, FireFlags fireFlags, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Apply a Palette to specified list of fixture ids
        /// </summary>
        /// <param name="programmerIds">The Programmer Ids</param>
        /// <param name="PaletteId">The ID of a Palette to apply to fixtures</param>
        /// <param name="fixtures">The list of fixtures</param>
        /// <param name="paletteTime">Palette time to use to fire a palette. By default is set to AcwTimeSpan.Null meaning that the system will use either timing based on the palette information or based on the Interpolation Time that is selected.</param>
        /// <param name="masterTime">Master time to use to fire a palette. By default is set to AcwTimeSpan.Null meaning that the interpolation time is in control.</param>
        /// <param name="FixtureOverlap">The overlap time. Use -1.0f to use the time from the programmer</param>
        /// <param name="fireFlags">Interpolation flags to use in this operation</param>
        /// <param name="clientId">The client id to associate with this apply operation</param>
        /// <newclientparam name="stream">Output Stream to output against. Use AcwOutputStream.Playback to default the output to Playback and change it to AcwOutputStream.ProgrammerCommand to disable applying palettes into Playback. All palettes applied to Playback are 100 Percent.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPlaybackNotFoundException))]
        void ApplyQuickPaletteToFixtures(AcwProgrammerIdPair programmerIds, int PaletteId, List<int> fixtures, AcwTimeSpan paletteTime, AcwTimeSpan masterTime, float FixtureOverlap, FireFlags fireFlags, AcwOutputStream stream, AcwClientId clientId);
        /// <summary>
        /// Creates a new Palette from the current contents of the programmer or applied to the given list of fixtures determined by the programmerIds and mask provided
        /// </summary>
        /// <param name="programmerIds">The programmer information for where to get the latest values</param>
        /// <param name="token">The palette to obtain a lock</param>
        /// <param name="paletteMode">The type of palette to create based off the parent of control attributes</param>
        /// <param name="mask">Specifies on a group by group basis what controls should be recorded</param>
        /// <param name="forceRecordGroups">Record mask to determine if values inside of the fixtures are filtered based on the groups - can used to always include channels in groups</param>
        /// <param name="aliasControlsGroups">Specifies on a group by group basis what controls should be aliased into channel groups</param>
        /// <param name="recordPaletteReferences">Record palette references.  Default is true so we create a reference to the underlying palette during the creation</param>
        /// <param name="autoUpdatePalettePlaybacks">Flags whether Palettes that are on playback should be automatically updated to use the new palette</param>
        [OperationContract]
        [FaultContract(typeof (TitanException))]
        [FaultContract(typeof(TitanEmptyProgrammerException))]
        int CreatePalette(AcwTransactionToken token, AcwPaletteMode paletteMode, AcwProgrammerIdPair programmerIds, AcwRecordMask mask, AcwRecordMask forceRecordGroups, AcwRecordMask aliasControlsGroups, bool recordPaletteReferences, bool autoUpdatePalettePlaybacks);

        /// <summary>
        /// Updates an existing palette using the contents of the programmer  from the palette programmer.
        /// If the supplied palette is used by one or more presets, the palette instance content will be updated, but the information copies in those presets that reference the palette will NOT be updated (except in review preset view)
        /// </summary>
        /// <param name="token">The palette to obtain a lock</param>
        /// <param name="programmerIds">The programmer ids for the programmers to use to update the palette</param>
        /// <param name="paletteId">The palette to update</param>
        /// <param name="mask">Specifies on a group by group basis what controls should be recorded</param>
        /// <param name="forceRecordGroups">Record mask to determine if values inside of the fixtures are filtered based on the groups - can used to always include channels in groups</param>
        /// <param name="aliasControlsGroups">Specifies on a group by group basis what controls should be aliased into channel groups</param>
        /// <param name="overwrite">Determines if the palette should be updated with new information on a per fixture basis(as selected in the Record Mask), or if the entire palette should be overwritten with new information</param>
        /// <param name="paletteMode">The type of palette to update based off the parent of control attributes</param>
        /// <param name="autoUpdatePalettePlaybacks">Flags whether Palettes that are on playback should be automatically updated to use the new palette</param>
        [OperationContract]
        [FaultContract (typeof(TitanException))]
        void UpdatePalette(AcwTransactionToken token, AcwProgrammerIdPair programmerIds ,int paletteId, AcwRecordMask mask, AcwRecordMask forceRecordGroups, AcwRecordMask aliasControlsGroups, bool overwrite, AcwPaletteMode paletteMode, bool autoUpdatePalettePlaybacks);

        /// <summary>
        /// For each supplied fixture, this function will create or update one preset palette per fixture type / module type
        /// </summary>
        /// <param name="token">The client transaction token</param>
        /// <param name="fixtureIds">List of fixture ids</param>
        /// <param name="clientId">Client id</param>
        [OperationContract]
        [FaultContract(typeof (TitanException))]
        [FaultContract (typeof(TitanFixtureNotFoundException))]
        List<PresetPaletteInformation> CreateOrMergePresetPalettes(AcwTransactionToken token, List<int> fixtureIds, AcwClientId clientId);

        /// <summary>
        /// Update the preset palette reference information for the given palette.
        /// </summary>
        /// <param name="token">The client transaction token</param>
        /// <param name="paletteId">The preset palette id</param>
        /// <param name="paletteGroup">The preset Palette group</param>
        /// <param name="presetId">The preset ID</param>
        [OperationContract]
        [FaultContract (typeof(TitanException))]
        void SetPresetPaletteInformation(AcwTransactionToken token, int paletteId, string paletteGroup, int presetId);

        /// <summary>
        /// Returns the Palette Information of the Palette id in the palette library specified by the user number
        /// </summary>
        /// <param name="userNumber">The number of the palette to find</param>
        [OperationContract]
        [FaultContract (typeof(TitanException))]
        PaletteInformation GetPaletteFromUserNumber(AcwUserNumber userNumber);

        /// <summary>
        /// Returns a list of all the fixtures referenced and the channels inside of them from this palette
        /// </summary>
        /// <param name="paletteId">The id to read its information from</param>
        /// <param name="fixtureTypes">The fixture types used to constrain the scope of the located fixtures</param>
        [OperationContract]
        [FaultContract (typeof(TitanException))]
        [FaultContract (typeof(TitanPlaybackNotFoundException))]
        List<AcwFixtureLocation> GetPaletteFixtures(int paletteId, AcwPaletteMode fixtureTypes);

        /// <summary>
        /// Returns the fixture type ids covered by this palette
        /// </summary>
        /// <param name="paletteId">The id to read fixture type information from</param>
        [OperationContract]
        [FaultContract (typeof(TitanException))]
        [FaultContract (typeof(TitanPlaybackNotFoundException))]
        List<int> GetSharedFixtureTypes(int paletteId);

        ///<summary>
        /// Returns the palettes used by playbacks
        /// </summary>
        ///<param name="paletteFilter">Filter to be used when searching for playbacks using palettes</param>
        /// <returns>Dictionary of palette IDs and list of playbacks using them</returns>
        [OperationContract]
        [FaultContract (typeof(TitanException))]
        [FaultContract (typeof(TitanPlaybackNotFoundException))]
        Dictionary<int, List<AcwPlaybackIdPair>> GetPlaybackCuesUsingPalettes(IEnumerable<int> paletteFilter);
    }
}
