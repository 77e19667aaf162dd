using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using Weltezo.Acw.Titan.Fixtures;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The interface for fixture management
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IFixturesStatus))]
#pragma warning disable 612,618
	public interface IFixtures
#pragma warning restore 612,618
	{
		/// <summary>
		/// Gets a list of all the fixtures in the show.
		/// </summary>
		/// <value>The fixtures.</value>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<FixtureInformation> Fixtures { get; }

		/// <summary>
		/// Gets the current maximum DMX address.
		/// </summary>
		/// <value>The max DMX address.</value>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		int MaxDmxAddress { get; }

		/// <summary>
		/// Gets the maximum number of DMX universes.
		/// If the maximum DMX Universe is <c>15</c>, then the maximum DMX address
		/// would be <c>8192</c>.
		/// The maximum value allowed to be set is <c>16</c>
		/// </summary>
		/// <value>The maximum DMX universe.</value>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		int MaxDmxUniverse { get; } // 0-indexed

		/// <summary>
		/// Suggests the next available patch slot.
		/// </summary>
		/// <param name="searchStartAddress">The search start address.</param>
		/// <param name="slotWidth">Width of the slot to search for.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		DmxAssignment NextAvailablePatchSlot(DmxAssignment searchStartAddress, int slotWidth);

		/// <summary>
		/// Finds out which ids are associated with addresses in the range.
		/// </summary>
		/// <param name="startAddress">The start address.</param>
		/// <param name="endAddress">The end address.</param>
		/// <param name="returnSuperId">if set to <c>true</c> [return super id].</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<int> DmxRangeUsage(DmxAssignment startAddress, DmxAssignment endAddress, bool returnSuperId);

		/// <summary>
		/// Determines whether the specified DMX address range is clear.
		/// </summary>
		/// <param name="startAddress">The start address.</param>
		/// <param name="width">The tentative number of channels </param>
		/// <returns>
		/// 	<c>true</c> if [is DMX address range clear] [the specified start address]; otherwise, <c>false</c>.
		/// </returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool IsDmxRangeClear(DmxAssignment startAddress, int width);

		/// <summary>
		/// Determines whether the range occupied by the <c>startAddress</c>
		/// and <c>width</c> crosses a DMX universe boundary.
		/// </summary>
		/// <param name="startAddress">The start address.</param>
		/// <param name="width">The width.</param>
		/// <returns>
		/// 	<c>true</c> if [does DMX address range cross universe boundary] [the specified start address]; otherwise, <c>false</c>.
		/// </returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool DoesDmxAddressRangeCrossUniverseBoundary(DmxAssignment startAddress, int width);

		/// <summary>
		/// Determines whether a fixture with the ID <c>fixtureId</c> exists.
		/// </summary>
		/// <param name="fixtureId">The fixture id.</param>
		/// <returns>
		/// 	<c>true</c> if [does fixture with fixtureId exist] [the specified fixture id]; otherwise, <c>false</c>.
		/// </returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		FixtureExists DoesFixtureExist(int fixtureId);
		
		/// <summary>
		/// Gets a fixture with the ID <c>fixtureId</c>.
		/// </summary>
		/// <param name="fixtureId">The fixture id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		FixtureInformation GetFixture(int fixtureId);

		/// <summary>
		/// Finds the fixture with the user number <c>userNumber</c>.
		/// </summary>
		/// <param name="userNumber">The user number.</param>
		/// <returns>The matching fixture</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		FixtureInformation GetFixtureFromUserNumber(AcwUserNumber userNumber);

		/// <summary>
		/// Looks up all the fixtures that match the specified user number.
		/// </summary>
		/// <param name="userNumbers">The user numbers.</param>
		/// <returns>The ids of the matching fixtures</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<int> GetFixtureIdsFromUserNumbers(List<AcwUserNumber> userNumbers);

		/// <summary>
		/// Returns which fixtures have the specified Palette Active.
		/// </summary>
		/// <param name="programmerIds">the programmer's ids.</param>
		/// <param name="paletteId">the Palette Id</param>
		/// <returns>a list of ids of all the fixtures that share that palette.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<int> GetFixtureIdsWithActivePalette(AcwProgrammerIdPair programmerIds, int paletteId);

		/// <summary>
		/// Returns what fixtures are within the level range at the time of the request.
		/// </summary>
		/// <param name="fixtureIds">A list of fixtures to check.</param>
		/// <param name="bottomIntensityRange">The bottom intensity range (inclusive).</param>
		/// <param name="topIntensityRange">The top intensity range (inclusive).</param>
		/// <returns>the ids of all the fixtures, in the supplied list, that are at the specified levels.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<int> GetFixtureIdsAtIntensityRange(List<int> fixtureIds, float bottomIntensityRange, float topIntensityRange);

		/// <summary>
		/// Determines whether the specified user number is in use.
		/// </summary>
		/// <param name="userNumber">The user number.</param>
		/// <returns>A <see cref="bool"/> indicating whether or not a fixture
		/// with the specified user number exists.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool DoesUserNumberExist(AcwUserNumber userNumber);

		/// <summary>
		/// Gets the fixture personality.
		/// </summary>
		/// <param name="strManufacturer">The STR manufacturer.</param>
		/// <param name="strFixtureName">Name of the STR fixture.</param>
		/// <param name="strMode">The STR mode.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		string GetFixturePersonality(string strManufacturer, string strFixtureName, string strMode);

		/// <summary>
		/// Patches a fixture given the details in <c>strManufacturer</c>,
		/// <c>strFixtureName</c> and <c>strMode</c> at the address in
		/// <c>dmxAddress</c>.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="manufacturerName">Name of the manufacturer.</param>
		/// <param name="fixtureName">The fixture's name.</param>
		/// <param name="fixtureMode">The mode to patch the fixture in.</param>
		/// <param name="dmxAddress">The DMX address to patch the fixture at.</param>
		/// <param name="userNumber">The user number to assign to the fixture.</param>
		/// <returns>A reference to the fixture created.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPatchException))]
		[FaultContract(typeof(TitanNotFoundException))]
		int PatchFixture(AcwTransactionToken token, string manufacturerName, string fixtureName, string fixtureMode,
						 DmxAssignment dmxAddress, AcwUserNumber userNumber);

		/// <summary>
		/// Patches the fixtures starting on the next channel available after <c>nextAddress</c>.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="manufacturer">The manufacturer.</param>
		/// <param name="model">The model name.</param>
		/// <param name="mode">the mode.</param>
		/// <param name="nextAddress">The first address to attempt to patch at.</param>
		/// <param name="userNumber">The initial user number to start numbering from.</param>
		/// <param name="number">The number of fixtures to patch.</param>
		/// <returns>the ids of the newly patched fixtures.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        List<int> PatchFixtures(AcwTransactionToken token, string manufacturer, string model, string mode, DmxAssignment nextAddress, AcwUserNumber userNumber, int number);

		/// <summary>
		/// Replaces a fixture.
		/// </summary>
		/// <param name="token">the transaction token, or null for no undo.</param>
		/// <param name="fixtureIds">the list of fixtures to exchange.</param>
		/// <param name="manufacturerName">Name of the manufacturer.</param>
		/// <param name="fixtureName">the fixture's name to replace with.</param>
		/// <param name="fixtureMode">the fixture's mode to replace with.</param>
		/// <param name="isPersonalityUpdate">A bool stating whether
		/// the exchange is a simple change of personality or not.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPatchException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void ExchangeFixtures(AcwTransactionToken token, IEnumerable<int> fixtureIds, string manufacturerName,
			string fixtureName, string fixtureMode, bool isPersonalityUpdate);
        
		/// <summary>
		/// Returns a list of summary of any fixture exchanges that need to be
		/// completed before performing any programmer commands.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(AcwExchangeMappedControlBase))]
		[ServiceKnownType(typeof(AcwExchangeMultiSourceControl))]
		[ServiceKnownType(typeof(AcwExchangeSingleControl))]
		[ServiceKnownType(typeof(AcwSpecificRangeFunctionMapping))]
		[ServiceKnownType(typeof(AcwSourceFixedPointMappingInformation))]
		[ServiceKnownType(typeof(AcwFunctionMappingBase))]
		[ServiceKnownType(typeof(AcwFunctionMapping))]
		[ServiceKnownType(typeof(AcwUnmappedFunctionMapping))]
		List<AcwFixtureExchangeInformation> GetFixtureExchangesCompleted();

		/// <summary>
		/// Sets the mapping for the specified fixture exchange.
		/// This controls what the Old fixture's controls will drive the
		/// New fixture's controls to.
		/// </summary>
		/// <param name="token">The transaction token, or null for no undo.</param>
		/// <param name="exchangeFixtures">The exchange fixtures.</param>
		/// <param name="applyNow">A bool stating whether
		/// the changes should be applied immediately or not.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(AcwUserMappingControlEdit))]
		[ServiceKnownType(typeof(AcwUserMappingFixedPointEdit))]
		[ServiceKnownType(typeof(AcwUserMappingFunctionEdit))]
		[ServiceKnownType(typeof(AcwUserMappingMultiSourceFunctionEdit))]
		[ServiceKnownType(typeof(AcwUnmappedFunctionMapping))]
		[ServiceKnownType(typeof(AcwUserMappingFixedRangeEdit))]
		[ServiceKnownType(typeof(AcwUserMappingRangeEdit))]
		[ServiceKnownType(typeof(AcwUserMappingBase))]
		[ServiceKnownType(typeof(AcwExchangeSingleControl))]
		[ServiceKnownType(typeof(AcwExchangeMappedControlBase))]
		[ServiceKnownType(typeof(AcwExchangeMultiSourceControl))]
		[ServiceKnownType(typeof(AcwSpecificRangeFunctionMapping))]
		[ServiceKnownType(typeof(AcwSourceFixedPointMappingInformation))]
		[ServiceKnownType(typeof(AcwFunctionMappingBase))]
		[ServiceKnownType(typeof(AcwFunctionMapping))]
		AcwFixtureExchangeInformation SetFixtureExchangeMapping(AcwTransactionToken token, AcwExchangeNameInformation exchangeFixtures,
			List<AcwUserMappingBase> userEdits, bool applyNow);

		/// <summary>
		/// Discards the changes in the current mapping.
		/// This undoes the work done by <see cref="SetFixtureExchangeMapping"/>.
		/// </summary>
		/// <param name="exchangeFixtures">The exchange fixtures.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(AcwExchangeSingleControl))]
		[ServiceKnownType(typeof(AcwExchangeMappedControlBase))]
		[ServiceKnownType(typeof(AcwExchangeMultiSourceControl))]
		[ServiceKnownType(typeof(AcwSpecificRangeFunctionMapping))]
		[ServiceKnownType(typeof(AcwUnmappedFunctionMapping))]
		[ServiceKnownType(typeof(AcwSourceFixedPointMappingInformation))]
		[ServiceKnownType(typeof(AcwFunctionMappingBase))]
		[ServiceKnownType(typeof(AcwFunctionMapping))]
		AcwFixtureExchangeInformation CancelPendingExchangeMappingEdits(AcwExchangeNameInformation exchangeFixtures);

		/// <summary>
		/// Gets the exchange RGB values.
		/// </summary>
		/// <param name="exchangeFixtures">The exchange fixtures.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		AcwExchangeFixedPointsSummary GetExchangeRGBValues(AcwExchangeNameInformation exchangeFixtures);

		/// <summary>
		/// Get the control functions associated with a control in an exchange.
		/// </summary>
		/// <param name="Man">The fixture's manufacturer.</param>
		/// <param name="Name">The fixture's model name.</param>
		/// <param name="Mode">The fixture's mode.</param>
		/// <param name="ControlId">The Control Name that is Specified by the Fixture Manager</param>
		/// <returns>the control functions.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<FixtureControlFunctionInformation> GetExchangeControlFunctions(string Man, string Name, string Mode, int ControlId);

		/// <summary>
		/// Get the name of a control in a fixture
		/// </summary>
		/// <param name="Man">The Fixture's Manufacturer</param>
		/// <param name="Name">The Fixture's Name (Model Name)</param>
		/// <param name="Mode">The Fixture's Mode</param>
		/// <param name="ControlId">The Control Name that is Specified by the Fixture Manager</param>
		/// <returns>The Control Name</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		string GetExchangeControlName(string Man, string Name, string Mode, int ControlId);

		/// <summary>
		/// Get the Locate Values for a control
		/// </summary>
		/// <param name="nameInfo">The unique details of an exchange</param>
		/// <param name="controlId">The id of a control in the exchange.</param>
		/// <returns>The Locate Value for a specific control.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		ControlDefaultValues GetExchangeControlLocateValues(AcwExchangeNameInformation nameInfo, int controlId);
		
		/// <summary>
		/// Resets the user mapping to the purely automatic mapping.
		/// </summary>
		/// <param name="token">The transaction token, or null for no undo.</param>
		/// <param name="exchange">The exchange.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(AcwExchangeMappedControlBase))]
		[ServiceKnownType(typeof(AcwExchangeMultiSourceControl))]
		[ServiceKnownType(typeof(AcwExchangeSingleControl))]
		[ServiceKnownType(typeof(AcwUnmappedFunctionMapping))]
		[ServiceKnownType(typeof(AcwSpecificRangeFunctionMapping))]
		[ServiceKnownType(typeof(AcwSourceFixedPointMappingInformation))]
		[ServiceKnownType(typeof(AcwFunctionMappingBase))]
		[ServiceKnownType(typeof(AcwFunctionMapping))]
		AcwFixtureExchangeInformation ResetExchangeMapping(AcwTransactionToken token, AcwExchangeNameInformation exchange);

		/// <summary>
		/// Copy a fixture to another fixture.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="sourceFixtureId">The id of the source fixture.</param>
		/// <param name="copyLegend">if set to <c>true</c> [copy legend].</param>
		/// <returns>
		/// The id of the new copy.
		/// </returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		int CopyFixture(AcwTransactionToken token, int sourceFixtureId, bool copyLegend);

		/// <summary>
		/// Parks the specified fixtures.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="FixturesIds">The list of fixture ids to park.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void ParkFixtures(AcwTransactionToken token, List<int> FixturesIds);

		/// <summary>
		/// Freezes the specified fixtures.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <param name="frozen">true to freeze; otherwise false.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void FreezeFixtures(AcwTransactionToken token, List<int> fixtureIds, bool frozen);

		/// <summary>
		/// Freezes the specified fixture controls.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="fixtureIds">The fixture ids</param>
		/// <param name="controlId">The control id</param>
		/// <param name="frozen">true to freeze; otherwise false.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void FreezeFixtureControl(AcwTransactionToken token, List<int> fixtureIds, int controlId, bool frozen);

		/// <summary>
		/// Sets the fixture control effect blocked.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <param name="controlId">The control Id.</param>
		/// <param name="block">if set to <c>true</c> [block].</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetFixtureControlEffectBlocked(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, List<int> fixtureIds, int controlId, bool block);

		/// <summary>
		/// Sets the control DMX channels.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="fixtureId">The fixture id.</param>
		/// <param name="controlId">The control id.</param>
		/// <param name="dmxAddress">The DMX address.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void AddControlDmxChannel(AcwTransactionToken token, int fixtureId, int controlId, DmxAssignment dmxAddress);

		/// <summary>
		/// Removes the control DMX channel.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="fixtureId">The fixture id.</param>
		/// <param name="controlId">The control id.</param>
		/// <param name="dmxAddress">The DMX address.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void RemoveControlDmxChannel(AcwTransactionToken token, int fixtureId, int controlId, DmxAssignment dmxAddress);

		/// <summary>
		/// Gets the control DMX channels.
		/// </summary>
		/// <param name="fixtureId">The fixture id.</param>
		/// <param name="controlId">The control id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<DmxAssignment> GetControlDmxChannels(int fixtureId, int controlId);

		/// <summary>
		/// Gets the dimmer DMX addresses.
		/// </summary>
		/// <param name="fixtureId">The fixture id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<DmxAssignment> GetDimmerDmxAddresses(int fixtureId);

		#region Values
		/// <summary>
		/// Sets the level of the fixtures to the specified values.
		/// </summary>
		/// <param name="programmerIds">the programmer that we are setting this level in.</param>
		/// <param name="levels">a list of <see cref="FixtureLevel"/>s to set that specify the levels.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetPresetLevel(AcwProgrammerIdPair programmerIds, List<FixtureLevel> levels, AcwClientId clientId);

        /// <summary>
        /// Sets the level of a fixture, given the previous level that we assume it is at.
        /// </summary>
        /// <param name="programmerIds">the programmer that we are setting this level in.</param>
        /// <param name="fixtureId">the fixture</param>
        /// <param name="oldLevel">what we are assuming the old level to be.</param>
        /// <param name="newLevel">the new level.</param>
        /// <param name="presetOnly">if true, then the fixture will be <b>not</b>
        /// removed from the programmer if its new value is the same as the value
        /// in the <i>preset</i> layer
        /// however, if false, then if the background layer <i>preset</i> level is
        /// equal to the new level, the fixture will be removed from the programmer
        /// instead of being set.</param>
        /// <param name="zeroedSinceClear">if <c>true</c>, then it is safe to <b>not</b>
        /// set an explicit zero level going into the programmer, and just remove the
        /// fixture from the programmer. This functions much like <b>zeroedSinceClear</b> does in
        /// <see cref="Fixture.SetLevelIfMatched"/>.</param>
        /// <param name="blind">if <c>true</c> , then set it in Programmer Blind, instead
        /// of just the programmer.</param>
        /// <returns>the new value of the fixture's control.</returns>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        SetLevelReturn SetLevelIfMatched(AcwProgrammerIdPair programmerIds, int fixtureId, float oldLevel, float newLevel, bool presetOnly, bool zeroedSinceClear, bool blind, AcwClientId clientId);

		/// <summary>
		/// Zeros the preset levels on the fixtures.
		/// </summary>
		/// <param name="excludeFixtures">A list of fixtures to exclude.</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
        void ZeroPresetLevels(List<int> excludeFixtures, AcwClientId clientId);

		/// <summary>
		/// Flashes the list of fixtures specified.
		/// </summary>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <param name="level">The level to flash the fixture at (i.e. 1.0);</param>
		/// <param name="on">if set to <c>true</c> [on].</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void FlashFixture(List<int> fixtureIds, float level, bool on, AcwClientId clientId, AcwOutputStream stream);

		/// <summary>
		/// Flashes the list of fixtures off
		/// </summary>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <param name="swopped">true to swop; otherwise false.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SwopFixture(List<int> fixtureIds, bool swopped, AcwClientId clientId, AcwOutputStream stream);

		/// <summary>
		/// Gets the manufacturers.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<string> GetFixtureManufacturers();

		/// <summary>
		/// Gets the fixture names.
		/// </summary>
		/// <param name="Manufacturer">The manufacturer.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<string> GetFixtureNames(string Manufacturer);

		/// <summary>
		/// Gets the fixture modes.
		/// </summary>
		/// <param name="Manufacturer">The manufacturer.</param>
		/// <param name="FixtureName">Name of the fixture.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<string> GetFixtureModes(string Manufacturer, string FixtureName);

		/// <summary>
		/// Gets all fixture types.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<AcwFixturePersonalityInformation> GetAllFixtureTypes();

		/// <summary>
		/// Gets the notes associated with a fixture.
		/// </summary>
		/// <param name="fixtureId">The fixture's id.</param>
		/// <returns>the notes.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		string GetFixtureNotes(int fixtureId);

		/// <summary>
		/// Sets the fixture notes.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="fixtureId">The fixture id.</param>
		/// <param name="Notes">The notes.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureNotes(AcwTransactionToken token, int fixtureId, string Notes);

		/// <summary>
		/// Gets a fixture's legend.
		/// </summary>
		/// <param name="FixtureId">The displayed id of the fixture</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		string GetFixtureLegend(int FixtureId);

		/// <summary>
		/// Sets a fixture's legend
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="FixtureId">The fixture's displayed id.</param>
		/// <param name="Legend">The legend to set.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureLegend(AcwTransactionToken token, int FixtureId, string Legend);

		/// <summary>
		/// Sets the fixture icon.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="FixtureId">The fixture id.</param>
		/// <param name="iconId">The icon id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureIcon(AcwTransactionToken token, int FixtureId, int iconId);

		/// <summary>
		/// Set's a fixture's halo.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="fixtureId">The fixture's Id.</param>
		/// <param name="newHalo">The new halo.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureHalo(AcwTransactionToken token, int fixtureId, AcwColour newHalo);

		/// <summary>
		/// Gets the next available fixture number.
		/// Scans forwards from StartFrom to look for an available number.
		/// </summary>
		/// <param name="StartFrom">The start from.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		AcwUserNumber GetNextAvailableFixtureNumber(AcwUserNumber StartFrom);

		/// <summary>
		/// Gets the user number of a fixture.
		/// </summary>
		/// <param name="FixtureId">The fixture's id.</param>
		/// <returns>The fixture's user number.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		AcwUserNumber GetFixtureUserNumber(int FixtureId);

		/// <summary>
		/// Sets the user number of the fixture with id <c>fixtureId</c>.
		/// </summary>
		/// <param name="fixtureId">The fixture's id.</param>
		/// <param name="userNumber">The new user number.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureUserNumber(AcwTransactionToken token, int fixtureId, AcwUserNumber userNumber);

		/// <summary>
		/// Sets the fixture user numbers.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="idToUserNumber">A mapping from fixture id to fixture.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber);

		/// <summary>
		/// Gets the sequential user number mapping for a list of fixture ids.
		/// Numbers the fixtures in the list sequentially from <paramref name="start"/>,
		/// skipping any fixtures in the idsToIgnore list.
		/// If <paramref name="first"/> is <c>true</c>, starts numbering from <paramref name="start"/>,
		/// otherwise it starts from the next user number.
		/// </summary>
		/// <param name="ids">The fixture ids.</param>
		/// <param name="idsToIgnore">An list of ids to skip in the numbering.</param>
		/// <param name="start">The start user number.</param>
		/// <param name="first">If <c>true</c> start numbering from <paramref name="start"/>,
		/// otherwise begin from the next fixture number.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore,
		                                                              ref AcwUserNumber start, bool first);

		/// <summary>
		/// Gets the fixture DMX channel count.
		/// </summary>
		/// <param name="Manufacturer">The manufacturer.</param>
		/// <param name="FixtureName">The fixture name.</param>
		/// <param name="Mode">The mode.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		int GetFixtureDmxChannelCount(string Manufacturer, string FixtureName, string Mode);

		/// <summary>
		/// Gets if a fixture is pan tilt swapped.
		/// </summary>
		/// <param name="fixtureId">The fixture id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool GetFixturePanTiltSwapped(int fixtureId);

		/// <summary>
		/// Sets the fixture pan tilt swapped.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <param name="panTiltSwap">if set to true, then the fixture is Pan Tilt Swapped.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetFixturePanTiltSwapped(AcwTransactionToken token, List<int> fixtureIds, bool panTiltSwap);

		/// <summary>
		/// Gets a fixture's dmx address.
		/// </summary>
		/// <param name="FixtureId">The fixture id.</param>
		/// <returns>the fixture's address.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		DmxAssignment GetFixtureDmxAddress(int FixtureId);

		/// <summary>
		/// Sets the fixture dmx address.
		/// Does not move other fixtures.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="FixtureId">The fixture id.</param>
		/// <param name="dmxAddress">The DMX address.</param>
		[OperationContract]
		[FaultContract(typeof(TitanPatchException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		void SetFixtureDmxAddress(AcwTransactionToken token, int FixtureId, DmxAssignment dmxAddress);

		/// <summary>
		/// Repatches the fixtures in a specifc way: Conserving the order, but attempting to fit them
		/// in all at once. Ids are new addresses and fixture ids are dictionary keys.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="addresses">The addresses.</param>
		[OperationContract]
		[FaultContract(typeof(TitanPatchException))]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void RepatchFixtures(AcwTransactionToken token, Dictionary<int, DmxAssignment> addresses);

		/// <summary>
		/// Sets the pending dimmer address.
		/// Used when we want to move a fixture to a new dmx address.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="fixtureId">The fixture's id.</param>
		/// <param name="dmxAddress">The new DMX address.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void AssignPendingDimmerAddress(AcwTransactionToken token, int fixtureId, DmxAssignment dmxAddress);

		/// <summary>
		/// Deletes a fixture.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="fixtureId">The fixture to delete.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void DeleteFixture(AcwTransactionToken token, int fixtureId);

		/// <summary>
		/// Clears the address range.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="startAddress">The start address.</param>
		/// <param name="width">The width.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void ClearAddressRange(AcwTransactionToken token, DmxAssignment startAddress, int width);
		#endregion

		#region Controls

		#region Control Values
		/// <summary>
		/// Gets a list of the fixture's controls.
		/// </summary>
		/// <param name="fixtureId">The fixture to obtain control information for.</param>
		/// <param name="group">The group of control to obtain information on.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<FixtureControlInformation> GetFixtureControls(int fixtureId, AcwRecordMask group);

		/// <summary>
		/// Gets the details of a control in a fixture.
		/// </summary>
		/// <param name="FixtureId">The fixture's id.</param>
		/// <param name="ControlId">The control's id.</param>
		/// <returns>full details of the control's current state</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		FixtureControlInformation GetFixtureControl(int FixtureId, int ControlId);

		/// <summary>
		/// Gets the functions of a control based on all of the conditions.
		/// <para>
		/// If <c>UseCurrentControlCondition</c> is set, the result will
		/// contain only the control functions for whatever condition the control
		/// is currently set at (as a background value). In this case, only one
		/// control can be specified.
		/// </para>
		/// </summary>
		/// <param name="FixtureId">The fixture's id.</param>
		/// <param name="ControlId">The control's id.</param>
		/// <param name="UseCurrentControlCondition">if <c>false</c>, then return all
		/// control functions in all possible conditions, otherwise return only the
		/// condition that the control is current at.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<FixtureControlFunctionInformation> GetFixtureControlFunctions(int FixtureId, int ControlId, bool UseCurrentControlCondition);

		/// <summary>
		/// Gets the functions of all the controls based on all of the conditions.
		/// </summary>
		/// <param name="FixtureId">The fixture's id.</param>
		/// <param name="UseCurrentControlCondition">if <c>false</c>, then return all
		/// control functions in all possible conditions, otherwise return only the
		/// condition that the control is current at.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<FixtureControlFunctionsList> GetFixtureControlFunctionsAll(int FixtureId, bool UseCurrentControlCondition);

		/// <summary>
		/// Gets the details of a control function with the specified function id.
		/// </summary>
		/// <param name="FixtureId">The fixture's id.</param>
		/// <param name="ControlId">The control's id.</param>
		/// <param name="FunctionId">The function's id.</param>
		/// <returns>detailed information on the specific control function.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		FixtureControlFunctionInformation GetFixtureControlFunction(int FixtureId, int ControlId, int FunctionId);

		/// <summary>
		/// Gets a list of all the controls in the fixture related to
		/// this particular control (multifunctional controls on the same button, i.e. Pan/Tilt)
		/// </summary>
		/// <param name="FixtureId">The fixture's id.</param>
		/// <param name="ControlId">The control's id.</param>
		/// <returns>the ids of all the controls related to this control</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<int> GetFixtureControlsRelated(int FixtureId, int ControlId);

		/// <summary>
		/// Gets the fixture swatch.
		/// </summary>
		/// <param name="swatchId">The swatch id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		AcwBitmap GetFixtureSwatch(int swatchId);

		/// <summary>
		/// ** OBSOLETE **
		/// Gets the name associated with a control id.
		/// </summary>
		/// <param name="controlId">The control's id.</param>
		/// <returns>The name of the control.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		string GetFixtureControlName(int controlId);
		#endregion

		#region Set Control Values

		/// <summary>
		/// Sets the control value of a control in a fixture to a specified value.
		/// </summary>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="FixtureId">The fixtures' ids.</param>
		/// <param name="ControlId">The control's id.</param>
		/// <param name="Value">The value to set the control to.</param>
		/// <param name="Programmer">Bool specifies Programmer or Backgrounds.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureControlCurrentValue(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, ControlValue Value, bool Programmer, AcwClientId clientId);

		/// <summary>
		/// Sets the control value of a control in a fixture
		/// </summary>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="FixtureId">The fixtures' ids.</param>
		/// <param name="ControlId">The control's id.</param>
		/// <param name="Value">The value that indicates the function to set and the value related.</param>
		/// <param name="Programmer">if <c>true</c>, set backgrounds, otherwise set in the programmer.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureControlFunctionValue(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, AcwRangeValue Value, bool Programmer, AcwClientId clientId);

		/// <summary>
		/// Sets the control value of a control in a fixture
		/// </summary>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="FixtureId">The fixtures' ids.</param>
		/// <param name="ControlId">The control's id.</param>
		/// <param name="Delta">The change in value to be applied to each control.</param>
		/// <param name="Programmer">if <c>true</c>, set backgrounds, otherwise set in the programmer.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureControlValueDelta(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, float Delta,
										 bool Programmer, AcwClientId clientId);

		
		/// <summary>
		/// Increments one control on a selection of fixtures by a float amount, with a time delta,
		/// a fan curve, a revolution count for the full range and acceleration options passed along
		/// with it. Unlike the other setters in this region, it takes a FixtureSelection rather
		/// than a list of ids, and the client id comes first rather than last, so callers must not
		/// assume the sibling parameter order. It declares the same two faults as its neighbours,
		/// so a missing fixture comes back to the caller as TitanFixtureNotFoundException and any
		/// other failure as TitanException. The contract uses the default operation name taken from
		/// the method name, so renaming it, or reordering or retyping its parameters, changes the
		/// wire contract and breaks clients built against the current one.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void IncrementFixtureControlValue(AcwClientId clientId, AcwProgrammerIdPair programmerIds, FixtureSelection FixtureId, int ControlId, float Value, double timeDelta,
										 bool Programmer, FanCurve Fan, int RevolutionsForFullRange, AcwAccelerationOptions accelerationOptions);
		/// <summary>
		/// Sets a fixture control off.
		/// </summary>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="FixtureId">The fixture id.</param>
		/// <param name="ControlId">The control id.</param>
        /// <param name="setOff">if true, then lock the fixture off, otherwise return it to zero.</param>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureControlOff(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, bool setOff);

		/// <summary>
		/// Sets a fixture control on.
		/// </summary>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="FixtureId">The fixture id.</param>
		/// <param name="ControlId">The control id.</param>
		/// <param name="setOn">if true, then lock the fixture on, otherwise return it to zero.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureControlOn(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, bool setOn);

		/// <summary>
		/// Sets all Controls in the specified Group on or off.
		/// </summary>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="FixtureId">The fixture id.</param>
		/// <param name="mask">The mask.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureOff(AcwProgrammerIdPair programmerIds, List<int> FixtureId, AcwRecordMask mask);

		/// <summary>
		/// Sets all Controls in the specified Group on or off.
		/// </summary>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="FixtureId">The fixture id.</param>
		/// <param name="mask">The mask.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureOn(AcwProgrammerIdPair programmerIds, List<int> FixtureId, AcwRecordMask mask);

		/// <summary>
		/// Sets a fixture control inverted.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="fixtureIds">The fixture ids to set.</param>
		/// <param name="controlId">The control id.</param>
		/// <param name="inverted">if set to <c>true</c> [inverted].</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFixtureControlInverted(AcwTransactionToken token, List<int> fixtureIds, int controlId, bool inverted);

		/// <summary>
		/// Clears the fixture controls from programmer.
		/// </summary>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="FixtureId">The fixture id.</param>
		/// <param name="ControlId">The control id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void ClearFixtureControlsFromProgrammer(AcwProgrammerIdPair programmerIds, int FixtureId, int ControlId, AcwClientId clientId);
		#endregion
		#endregion

		#region Macros
		/// <summary>
		/// Calls a macro on the selected fixtures.
		/// </summary>
		/// <param name="id">The id of the macro.</param>
		/// <param name="fixtureIds">The fixture ids.</param>
		[OperationContract(IsOneWay = true)]
		void FireMacro(string id, List<int> fixtureIds);

		/// <summary>
		/// Alligns the fixtures given the aligning fixture in the fixtureId
		/// </summary>
		/// <param name="programmerIds">the programmer ids.</param>
		/// <param name="masterFixtureId">the fixture that we shoud align to</param>
		/// <param name="fixtureIds">The fixture ids to align.</param>
		/// <param name="attributeGroups">The attribute group to align.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void Align(AcwProgrammerIdPair programmerIds, int masterFixtureId, List<int> fixtureIds, AcwRecordMask attributeGroups, AcwClientId clientId);

		/// <summary>
		/// Aligns the fixtures given the src and destination positions.
		/// </summary>
		/// <param name="programmerIds">the programmer ids.</param>
		/// <param name="srcFixtures">The src fixtures.</param>
		/// <param name="destFixtures">The destination fixtures.</param>
		/// <param name="alignOptions">the options we should consider when aligning. <see cref="AlignOptions"/>.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanNotFoundException))]
		void AlignFixtures(AcwProgrammerIdPair programmerIds, List<FixtureLocation> srcFixtures, List<FixtureLocation> destFixtures, AlignOptions alignOptions, AcwClientId clientId);

		/// <summary>
		/// Flips the pan and tilt onto the same side of the default position.
		/// </summary>
		/// <param name="programmerIds">programmer ids.</param>
		/// <param name="fixtureIds">fixture ids.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void FlipPanAndTilt(AcwProgrammerIdPair programmerIds, List<int> fixtureIds);

		/// <summary>
		/// Highlights the fixture specified.
		/// </summary>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <param name="blind">if true, then highlight in a blind programmer.</param>
		/// <param name="showOrientation">If <c>true</c> show the orientation of the fixture
		/// by performing <b>Look Where You're Going</b>. Else just normally highlight.</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
        void Highlight(List<int> fixtureIds, bool blind, bool showOrientation, AcwClientId clientId);

        /// <summary>
		/// Lowlights the fixtures specified.
		/// </summary>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <param name="blind">if true, then lowlight in a blind programmer.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void Lowlight(List<int> fixtureIds, bool blind, AcwClientId clientId);

		/// <summary>
		/// Highlights and lowlights the specified fixtures.
		/// </summary>
		/// <param name="highlightFixtureIds">The highlight fixture ids.</param>
		/// <param name="lowlightFixtureIds">The lowlight fixture ids.</param>
		/// <param name="blind">if true, then highlight/lowlight in blind.</param>
		/// <param name="showOrientation">If <c>true</c> show the orientation of the fixture
		/// by performing <b>Look Where You're Going</b>. Else just normally highlight.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void HighlightLowlight(List<int> highlightFixtureIds, List<int> lowlightFixtureIds, bool blind, bool showOrientation, AcwClientId clientId);

		/// <summary>
		/// Stores the state of the highlight levels.
		/// </summary>
		/// <param name="programmerIds">the programmer ids.</param>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <param name="mask">The mask of attributes to use when storing the highlight state.</param>
		 /// <param name="forceGroupsMask">The mask of attributes that we always store in the highlight state.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void StoreHighlightState(AcwProgrammerIdPair programmerIds, List<int> fixtureIds, AcwRecordMask mask, AcwRecordMask forceGroupsMask, AcwClientId clientId);

		/// <summary>
		/// Stores the state of the lowlight levels.
		/// </summary>
		/// <param name="programmerIds">the programmer ids.</param>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <param name="mask">The mask of attributes to use when storing the lowlight state.</param>
		 /// <param name="forceGroupsMask">The mask of attributes that we always store in the lowlight state.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void StoreLowlightState(AcwProgrammerIdPair programmerIds, List<int> fixtureIds, AcwRecordMask mask, AcwRecordMask forceGroupsMask, AcwClientId clientId);

		/// <summary>
		/// Clears the high and lowlights on the specified fixtures.
		/// </summary>
		/// <param name="fixtureIds">The fixture ids to clear.</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void ClearHighlightLowlight(IEnumerable<int> fixtureIds, AcwClientId clientId);
		#endregion

		#region Control Defaults
		/// <summary>
		/// Get the default values of a control, in a fixture
		/// </summary>
		/// <param name="fixturId">The fixture's id.</param>
		/// <param name="controlId">The control's id.</param>
		/// <returns>The control's default values.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		ControlDefaultValues GetFixtureControlDefaultValues(int fixturId, int controlId);
		#endregion
		
		#region Fixture Notifications
		/// <summary>
		/// Registers a fixture notification.
		/// </summary>
		/// <param name="notificationId">The notification id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RegisterFixtureNotification(string notificationId);
		
		/// <summary>
		/// Uns the register fixture notification.
		/// </summary>
		/// <param name="notificationId">The notification id.</param>
        [OperationContract]
		[FaultContract(typeof(TitanException))]
		void UnRegisterFixtureNotification(string notificationId);
		#endregion

		#region Active Fixtures
		/// <summary>
		/// Gets a list of all the currently connected active fixture devices.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<ActiveFixtureDeviceInformation> ConnectedActiveFixtureDevices { get; }

		/// <summary>
		/// Gets the active fixture device information.
		/// </summary>
		/// <param name="deviceId">The id of the device.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		ActiveFixtureDeviceInformation GetActiveFixtureDevice(string deviceId);

		/// <summary>
		/// Gets the information about an active fixture.
		/// </summary>
		/// <param name="activeFixtureId">The id of the active fixture.</param>
		/// <returns>detailed information on the fixture mode.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		ActiveFixtureInformation GetActiveFixture(string activeFixtureId);

		/// <summary>
		/// Patches an active fixture.
		/// Unlike <see cref="PatchFixture"/>, does not search for a fixture
		/// path, instead it takes the active fixture id as its main input.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="activeFixtureId">The id of the active fixture.</param>
		/// <param name="dmxAddress">The DMX address.</param>
		/// <param name="userNumber">The user number.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		int PatchActiveFixture(AcwTransactionToken token, string activeFixtureId, DmxAssignment dmxAddress, AcwUserNumber userNumber);

		/// <summary>
		/// Assigns an active fixture.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="fixtureId">The id of the fixture.</param>
		/// <param name="activeFixtureId">The id of the active fixture.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void AssignActiveFixture(AcwTransactionToken token, int fixtureId, string activeFixtureId);

		/// <summary>
		/// Gets the Id of the active fixture patched in a fixture.
		/// </summary>
		/// <param name="fixtureId">The fixture id to look at.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanDeviceNotFoundException))]
		int GetActiveFixturePatchedId(string fixtureId);

		#endregion

		/// <summary>
		/// Sets a fixture control's dimming curve.
		/// </summary>
		/// <param name="fixtureIds">The fixture to set the dimming curve on.</param>
		/// <param name="controlId">The id of the control to set the dimming curve on.</param>
		/// <param name="curve">The dimming curve to set</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetFixtureControlCurve(List<int> fixtureIds, int controlId, string curve);

		/// <summary>
		/// Sets a fixture control's limbo values.
		/// </summary>
		/// <param name="fixtureIds">A list of fixtures to set the control limbo values on.</param>
		/// <param name="controlId">The id of the control to set the limbo value for.</param>
		/// <param name="upperLimit">if set to <c>true</c>, then set the value at the upper limit, otherwise, set the lower limit.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetLimitToCurrent(List<int> fixtureIds, int controlId, bool upperLimit);
	
		/// <summary>
		/// Sets a fixture control's limbo at an explicit value.
		/// </summary>
		/// <param name="fixtureIds">A list of fixtures to set the control limbo values on.</param>
		/// <param name="controlId">The id of the control to set the limbo value for.</param>
		/// <param name="upperLimit">if set to <c>true</c>, then set the value at the upper limit, otherwise, set the lower limit.</param>
		/// <param name="limitValue">The value to set the limit to.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetLimit(List<int> fixtureIds, int controlId, bool upperLimit, float limitValue);

		/// <summary>
		/// Removes the fixture control limbo values.
		/// </summary>
		/// <param name="fixtureIds">A list of fixtures to remove the limbo values from.</param>
		/// <param name="controlId">The id of the control to remove the limbo values of.</param>
		/// <param name="upperLimit">if set to <c>true</c>, then remove the upper limit, otherwise, remove the lower limit.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RemoveLimit(List<int> fixtureIds, int controlId, bool upperLimit);

		/// <summary>
		/// Sets the controls offset to the difference from the specified palette for all
		/// the specified fixtures.
		/// </summary>
		/// <param name="programmerIds">The ids of the programmers.</param>
		/// <param name="fixtureIds">A list of fixtures to set.</param>
		/// <param name="paletteId">The id of the palette to offset against.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetControlOffsetToDifferenceFromPalette(AcwProgrammerIdPair programmerIds, List<int> fixtureIds, int paletteId);

		/// <summary>
		/// Sets the controls offset to the difference from the specified locate values for all
		/// the specified fixtures.
		/// </summary>
		/// <param name="programmerIds">The ids of the programmer.</param>
		/// <param name="fixtureIds">A list of fixtures to set.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetControlOffsetToDifferenceFromLocate(AcwProgrammerIdPair programmerIds, List<int> fixtureIds);

		/// <summary>
		/// Sets the controls offset to the difference from the current release values for all
		/// the specified fixtures.
		/// </summary>
		/// <param name="programmerIds">The ids of the programmer.</param>
		/// <param name="fixtureIds">A list of fixtures to set.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetControlOffsetToDifferenceFromRelease(AcwProgrammerIdPair programmerIds, List<int> fixtureIds);

		/// <summary>
		/// Sets the controls's offset value.
		/// </summary>
		/// <param name="fixtureIds">A list of fixtures to apply the offset to.</param>
		/// <param name="controlId">The id of the control to set.</param>
		/// <param name="offsetValue">The delta to apply to the control.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetControlOffset(List<int> fixtureIds, int controlId, float offsetValue);
		/// <summary>
		/// Removes a fixture control offset.
		/// </summary>
		/// <param name="fixtureIds">A list of fixtures to remove the offset from.</param>
		/// <param name="controlId">The id of the control to clear the offset from.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RemoveControlOffset(List<int> fixtureIds, int controlId);
		
		/// <summary>
		/// Resets the fixtures behaviour to the way it was before editing with Drareria
		/// </summary>
		/// <param name="fixtureIds">the fixture IDs.</param>
		/// <param name="rootBehaviour">if true, then restore both control based behvaiour 
		/// and the behaviour on the root of the fixture.</param>
		/// <param name="controlMask">the mask of control groups that we should apply 
		/// on a per control basis.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void ResetFixturesBehaviour(List<int> fixtureIds, bool rootBehaviour, AcwRecordMask controlMask);
		
		/// <summary>
		/// Deletes the fixture exchange mapping files.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void DeleteFixtureExchangeMappingFiles();
		/// <summary>
		/// Gets the fixture(s) used to create a specific dummy fixture.
		/// </summary>
		/// <param name="dummyFixtureId">The dummy fixture id.</param>
		/// <returns>
		/// The fixture id(s) of the original fixtures.
		/// </returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<int> GetFixturesFromDummyFixtureId(int dummyFixtureId);
		
		/// <summary>
		/// Determines whether [is personality update available] [the specified fixture type id].
		/// </summary>
		/// <param name="fixtureTypeId">The fixture type id.</param>
		/// <returns>
		/// 	<c>true</c> if [is personality update available] [the specified fixture type id]; otherwise, <c>false</c>.
		/// </returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		bool IsPersonalityUpdateAvailable(int fixtureTypeId);

		/// <summary>
		/// Gets the personality string.
		/// </summary>
		/// <param name="fixtureTypeId">The fixture type id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		string GetPersonalityString(int fixtureTypeId);

		/// <summary>
		/// Updates the fixture type in the fixture library, so that we can then patch with it.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="fixtureTypeId">the fixture type Id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void UpdatePersonality(AcwTransactionToken token, int fixtureTypeId);

		/// <summary>
		/// Call this to rescan the fixture library addition by user.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RescanFixtureLibrary();

		/// <summary>
		/// Gets the colour of the fixture.
		/// </summary>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="fixtureId">The fixture id.</param>
		/// <returns>The fixtures OutputColour</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		AcwColour GetFixtureColour(AcwProgrammerIdPair programmerIds, int fixtureId);

		/// <summary>
		/// Gets the colour of the fixture.
		/// </summary>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="fixtureIds">The fixture ids.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Dictionary<int, AcwColour> GetFixtureColours(AcwProgrammerIdPair programmerIds, List<int> fixtureIds);

		/// <summary>
		/// This function allows us to complete a fixture patch one by one. It affects the undo buffer as would normal patch which allows us to "finish off" patching trailing mode functions and fixtures with extra "optional" functions.
		/// </summary>
		/// <param name="manufacturerName">Name of the manufacturer.</param>
		/// <param name="fixtureName">Name of the fixture.</param>
		/// <param name="fixtureMode">The fixture mode.</param>
		/// <param name="dmxAddress">The DMX address.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPatchException))]
		int FindFixtureModeStart(string manufacturerName, string fixtureName, string fixtureMode, DmxAssignment dmxAddress);
	
		/// <summary>
		/// Signifies an end to being in Fixture Mode Add state.
		/// </summary>
		/// <param name="fixtureId">The fixture Id (specfically, the root fixture Id as returned from FindFixtureModeStart</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void FindFixtureModeFinish(int fixtureId);

		/// <summary>
		/// Checks to see if the control in the fixture is inverted.
		/// </summary>
		/// <param name="fixtureId">The fixture to check.</param>
		/// <param name="controlId">The control to check.</param>
		[OperationContract][FaultContract(typeof(TitanException))]
		bool IsFixtureControlInverted(int fixtureId, int controlId);

		#region Fixture Behaviour Functions
		/// <summary>
		/// Gets the fixtures behaviour.
		/// </summary>
		/// <param name="fixtureIds">A list of fixture ids to get the behaviour of.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<FixtureBehaviour> GetFixturesBehaviour(List<int> fixtureIds);
		#endregion

		/// <summary>
		/// Gets a fixture type's atlabase key. If the fixture has the same atlabase key, then we 
		/// can check for fixture personality updates.
		/// </summary>
		/// <param name="typeId">The fixture type id.</param>
		/// <param name="mode">The mode.</param>
		/// <returns>An object containing the atlabase key of the fixture type,
		/// or the atlabase key of the dummy type if it was not in the libary.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		AtlaBaseKey GetFixtureTypeAtlaBaseKey(int typeId, string mode);

		/// <summary>
		/// Forces Drareria to verify all the fixtures in the show.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool Verify();

		/// <summary>
		/// Gets the fixture model information.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<AcwFixtureModelInformation> FixtureModels { get; }

		/// <summary>
		/// Gets the fixture model information.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		AcwFixtureModelInformation GetFixtureModelInfo(int fixtureModelId);

		/// <summary>
		/// Gets the fixture model information for a fixture.
		/// </summary>
		/// <param name="fixtureId">The fixture id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		AcwFixtureModelInformation GetFixtureModelInfoForFixtureId(int fixtureId);

		/// <summary>
		/// Updates the fixture model path.
		/// </summary>
		/// <param name="fixtureModelId">The fixture model id.</param>
		/// <param name="path">The new fixture model path.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void UpdateFixtureModelPath(int fixtureModelId, string path);

		/// <summary>
		/// Gets the fixtures of model.
		/// </summary>
		/// <param name="fixtureModelId">The fixture model id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<int> GetFixturesOfModel(int fixtureModelId);

		/// <summary>
		/// Gets the fixture model modes.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<AcwFixtureModelModeInformation> FixtureModelModes { get; }

		/// <summary>
		/// Gets the fixture model mode information.
		/// </summary>
		/// <param name="fixtureTypeModeId">The fixture type mode id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		AcwFixtureModelModeInformation GetFixtureModelModeInfo(int fixtureTypeModeId);

		/// <summary>
		/// Gets the fixture model mode information for fixture id.
		/// </summary>
		/// <param name="fixtureId">The fixture id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		AcwFixtureModelModeInformation GetFixtureModelModeInfoForFixtureId(int fixtureId);

		/// <summary>
		/// Tests the OTron state.
		/// </summary>
		/// <param name="fixtureId">The fixture id.</param>
		/// <param name="controlId">The control id.</param>
		[OperationContract]
		void LogTestOTronState(int fixtureId, int controlId);

		/// <summary>
		/// Find the fixture cell ids placed from top left (0,0)
		/// </summary>
		[OperationContract]
		IEnumerable<int> GetFixtureCellsOrdered(int fixtureId);

		/// <summary>
		/// Gets the fixture cue colour cached value. This should be used for /cues.
		/// </summary>
		/// <param name="fixtureId">The fixture id.</param>
		/// <param name="cueId">The cue id.</param>
		[OperationContract]
		AcwColour GetFixtureCueColourCached(int fixtureId, int cueId);
	}
}
