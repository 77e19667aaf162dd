namespace Weltezo.Acw.Titan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    using Weltezo.Menus.Maths;
    using Weltezo.Acw.Events;

    /// <summary>
    /// Palette management interface
    /// Palettes are basically cue only presets that can provide more than one state change at a time. For example you could have a colour palette 
    /// that just sets new colours, a gobo palette that just changes gobos.
    /// They are the building blocks of most show content
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IPaletteLibrary : IAcwUserNumber, IAcwServiceKeepAlive
    {
        /// <summary>
        /// Retrieve all of the palette information
        /// </summary>
		List<PaletteInformation> Palettes
        {
            // The attributes on the getter expose it as a request-reply operation, and it returns
            // the full information for every palette in a single message. GetPaletteIds together
            // with GetPalette gives a lighter path when only some palettes are needed. The
            // interface also inherits IAcwUserNumber, so palettes can be looked up by user number
            // through GetPaletteFromUserNumber. The getter declares only TitanException, while
            // GetPaletteIds and GetPalette also declare TitanPlaybackNotFoundException for palette
            // lookups. Callers handling faults must treat the two read paths differently, and
            // changing these attributes changes the contract on both ends.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// Retrieve the list of palette ids
        /// </summary>
        /// <returns>List of palette ids</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		List<int> GetPaletteIds();

        /// <summary>
        /// Retrieve the information for a specific palette
        /// </summary>
        /// <param name="PaletteId">Id of palette to retrieve</param>
        /// <returns>Information</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		PaletteInformation GetPalette(int PaletteId);


        /// <summary>
        /// Include a palette into the programmer without changing the preset mask
        /// </summary>
        /// <param name="token">transaction token</param>
        /// <param name="programmerIds">Ids of programmers</param>
        /// <param name="PaletteId">Id of palette</param>
        /// <param name="Fixtures">Fixtures to include</param>
        /// <param name="clientId">Unique client ID</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void IncludePalette(AcwTransactionToken token,  AcwProgrammerIdPair programmerIds, int PaletteId, List<FixtureLocation> Fixtures, AcwClientId clientId);

        /// <summary>
        /// Apply a palette to the programmer and optionally the output
        /// </summary>
        /// <param name="token">transaction token</param>
        /// <param name="programmerIds">Programmer ids</param>
        /// <param name="PaletteId">Id of palette</param>
        /// <param name="Fixtures">Fixture ids to apply to (sublist)</param>
        /// <param name="groups">Group ids</param>
        /// <param name="paletteTime">Paletet time</param>
        /// <param name="masterTime">Master Time</param>
        /// <param name="FixtureOverlap">Fixture overlap time in seconds</param>
        /// <param name="fireFlags">Fire mode to use</param>
        /// <param name="clientId">Unique client ID</param>
        /// <param name="stream">Output stream id to use</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void ApplyPaletteOrdered(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int PaletteId, List<FixtureLocation> Fixtures, List<int> groups, AcwTimeSpan paletteTime, AcwTimeSpan masterTime, float FixtureOverlap, FireFlags fireFlags, AcwClientId clientId, AcwOutputStream stream);

        /// <summary>
        /// Apply the palette to the programmer and output (to the programmer intensity) and time immediately - Instant method
        /// </summary>
        /// <param name="programmerIds">Ids of programmers</param>
        /// <param name="PaletteId">Id of palette</param>
        /// <param name="paletteTime">Overridden palette time</param>
        /// <param name="masterTime">Overridden master time</param>
        /// <param name="FixtureOverlap">Fixture overlap</param>
        /// <param name="fireFlags">Fire flags</param>
        /// <param name="stream">Output stream id</param>
        /// <param name="clientId">Unique client ID</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void ApplyQuickPalette(AcwProgrammerIdPair programmerIds, int PaletteId, AcwTimeSpan paletteTime, AcwTimeSpan masterTime, float FixtureOverlap, FireFlags fireFlags, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Apply the palette to the programmer and output (to the programmer intensity) and time immediately - Instant method
        /// </summary>
        /// <param name="programmerIds">Ids of programmers</param>
        /// <param name="PaletteId">Id of palette</param>
        /// <param name="fixtures">Fixtures to apply palette to</param>
        /// <param name="paletteTime">Overridden palette time</param>
        /// <param name="masterTime">Overridden master time</param>
        /// <param name="FixtureOverlap">Fixture overlap</param>
        /// <param name="fireFlags">Fire flags</param>
        /// <param name="stream">Output stream id</param>
        /// <param name="clientId">Unique client ID</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void ApplyQuickPaletteToFixtures(AcwProgrammerIdPair programmerIds, int PaletteId, List<int> fixtures, AcwTimeSpan paletteTime, AcwTimeSpan masterTime, float FixtureOverlap, FireFlags fireFlags, AcwOutputStream stream, AcwClientId clientId);

        /// <summary>
        /// Create a palette from the current state of the programmer
        /// </summary>
        /// <param name="token">Transaction Token</param>
        /// <param name="paletteMode">Mode of the palette</param>
        /// <param name="programmerIds">Programmer ids</param>
        /// <param name="mask">Mask to use for the palette</param>
        /// <param name="forceRecordGroups">How to record groups in the palette</param>
        /// <param name="aliasControlsGroups">How to record groups in the palette</param>
        /// <param name="recordPaletteReferences">Should reference or explicit values be recorded</param>
        /// <param name="autoUpdatePalettePlaybacks">Should references to the palette in palette playbacks update </param>
        /// <returns>The id of the newly created palette</returns>
        [OperationContract]
		[FaultContract(typeof(TitanEmptyProgrammerException))]
		[FaultContract(typeof(TitanException))]
		int CreatePalette(AcwTransactionToken token, AcwPaletteMode paletteMode, AcwProgrammerIdPair programmerIds, AcwRecordMask mask, AcwRecordMask forceRecordGroups, AcwRecordMask aliasControlsGroups, bool recordPaletteReferences, bool autoUpdatePalettePlaybacks);

        /// <summary>
        /// Update a palette from the current state of the programmer
        /// </summary>
        /// <param name="token">Transaction Token</param>
        /// <param name="programmerIds">ProgrammerIds</param>
        /// <param name="paletteId">Id of palette to update</param>
        /// <param name="mask">Record mask</param>
        /// <param name="forceRecordGroups">How to record groups in the palette</param>
        /// <param name="aliasControlsGroups">How to record groups in the palette</param>
        /// <param name="overwrite">Do we overwrite the palette content</param>
        /// <param name="paletteMode">What do we merge with</param>
        /// <param name="autoUpdatePalettePlaybacks">Is auto update on currently</param> 
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void UpdatePalette(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int paletteId, AcwRecordMask mask, AcwRecordMask forceRecordGroups, AcwRecordMask aliasControlsGroups, bool overwrite, AcwPaletteMode paletteMode, bool autoUpdatePalettePlaybacks);

        /// <summary>
        /// Create the presents palette using the preset mask from the programmer
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="fixtureIds">List of fixtures</param>
        /// <param name="clientId">Unique client identification</param>
        /// <remarks>This method allows fixtures palettes for multiple fixtures to be created in one call instead of multiple calls.
        /// However, if preset palettes are created across a number of fixtures and any newly created palette already exists 
        /// for fixture(s) other than the fixtures passed in, the fixture(s) not in the programmer will not have the new palette 
        /// (ie. existing palette)copied from them to the current fixtures in  the programmer</remarks>
        /// <returns>A list of information including fixture and palette ids on created or merged palettes</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<PresetPaletteInformation> CreateOrMergePresetPalettes(AcwTransactionToken token, List<int> fixtureIds, AcwClientId clientId);

        /// <summary>
        /// Edit an existing presets palette group
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="paletteId">Palette id</param>
        /// <param name="paletteGroup">Presets group name</param>
        /// <param name="presetId">Preset id</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
        void SetPresetPaletteInformation(AcwTransactionToken token, int paletteId, string paletteGroup, int presetId);
        
        /// <summary>
        /// Get a palette form a user number which is specified in the title e.g. Colour3 where it is 3
        /// </summary>
        /// <param name="userNumber">UserNumber</param>
        /// <returns>Palette information or null if not found</returns>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		PaletteInformation GetPaletteFromUserNumber(AcwUserNumber userNumber);

		/// <summary>
		/// Get the fixtures used in a palette
		/// </summary>
		/// <param name="paletteId">Id of palette</param>
		/// <param name="fixtureTypes">Flags  determining which fixture types to retrieve. Generally either colour, pos or gobro/eff</param>
		/// <returns>List of fixture ids</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		List<int> GetPaletteFixtures(int paletteId, AcwPaletteMode fixtureTypes);

		/// <summary>
		/// Retrives shared fixture types assigned to the palette. Useful for checking if palettes should be sharable.
		/// </summary>
		/// <param name="paletteId">Id of palette</param>
		/// <returns>Fixture types assigned to the palette</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		List<int> GetSharedFixtureTypes(int paletteId);

    }
}
