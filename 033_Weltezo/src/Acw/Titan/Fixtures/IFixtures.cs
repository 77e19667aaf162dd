using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Menus.Maths;
using System.ServiceModel;
using System.Collections.Generic;


namespace Weltezo.Acw.Titan
{
    //The service contract is defined in IFixtures.
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IFixtures
    {
        /// <summary>
        /// Return a list of the available fixtures
        /// </summary>
        List<FixtureInformation> Fixtures
        {
            // Only the getter is exposed as a service operation, so remote clients can read this
            // property but not assign it. If a setter is added later, clients cannot call it
            // unless it is also marked OperationContract. WCF names the operation after the
            // accessor method, get_Fixtures, so renaming the property changes the operation on the
            // wire and breaks clients built against the old name. The contract uses
            // SessionMode.Required, so this and every other operation must be hosted on a binding
            // that supports sessions. On a binding without sessions, WCF refuses to open the
            // service or channel. The list is serialized into the reply, so each read returns a
            // new snapshot of all fixtures. Editing the returned list on the client has no effect
            // on the console. Callers that poll often should keep in mind that the whole list is
            // sent every time.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }

        /// <summary>
        /// Return the lowest DMX address that cannot used.
        /// If nothing is returned then that value is 512.
        /// </summary>
        int MaxDmxAddress
        {
            // Taking the summary as written, this value is an exclusive upper bound: an address is
            // usable only if it is below the returned value. A fixture of width w starting at s
            // therefore fits only when s + w is at most this value. For example, with the stated
            // default of 512 and a width of 16, the last usable start is 496, because 496 + 16 =
            // 512. Any range check written against this value should use "less than" on the end
            // address, not "less than or equal", or it will let one channel too many through.
            // Declaring TitanException as a fault lets clients catch the detail as
            // FaultException<TitanException>, not just a bare FaultException.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }


        /// <summary>
        /// Return the nunber of universes that the uses are allowed to patch into
        /// This number may depend on the license being used with the product
        /// </summary>
        int MaxDmxUniverse
        {
            // This is a count of universes, not an address, so compare a universe number against
            // it rather than against MaxDmxAddress. The summary says the count may depend on the
            // licence in use. Clients should therefore read it from the console instead of
            // assuming one fixed value across installations. The operation name on the wire is
            // get_MaxDmxUniverse, so renaming the property breaks existing clients.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }


        /// <summary>
        /// Returns the next available DMX patch Slot.
        /// Start Address and End Address define the range we want a patch slot for.
        /// If of value 0, then patch is anywhere in the DMX space.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        DmxAssignment NextAvailablePatchSlot(DmxAssignment searchStartAddress, int slotWidth);


        /// <summary>
        /// Returns whether a given range of addresses is free.
        /// Returns a list of fixture ids or 0 if free.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<int> DmxRangeUsage(DmxAssignment startAddress, DmxAssignment endAddress, bool returnSuperId);

        /// <summary>
        /// Check that a DMX address range is clear
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool IsDmxRangeClear(DmxAssignment startAddress, int width);


        /// <summary>
        /// Return true if the proposed DMX range crosses a universe boundary
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool DoesDmxAddressRangeCrossUniverseBoundary(DmxAssignment startAddress, int width);

        /// <summary>
        /// Returns whether a given fixture exists
        /// or not the id is valid.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        FixtureExists DoesFixtureExist(int fixtureId);


        /// <summary>
        /// Returns all the available data on a fixture. 
        /// If the fixture id does not exist then NULL is returned
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        FixtureInformation GetFixture(int fixtureId);

        /// <summary>
        /// Returns all the available data on a set of fixtures. 
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        IEnumerable<FixtureInformation> GetFixtures(IEnumerable<int> fixtureIds);

        /// <summary>
        /// Returns all the available data on a fixture. 
        /// If the fixture id does not exist then NULL is returned
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        FixtureInformation GetFixtureFromUserNumber(AcwUserNumber userNumber);


        /// <summary>
        /// Returns all the fixture ids that match a list of (patched) user numbers
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<int> GetFixtureIdsFromUserNumbers(List<AcwUserNumber> userNumbers);


        /// <summary>
        /// Returns the fixture ids that use a given palette id
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<int> GetFixtureIdsWithActivePalette(AcwProgrammerIdPair programmerIds, int paletteId);


        /// <summary>
        /// Returns the fixture ids of fixtures with combined intensity within range
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<int> GetFixtureIdsAtIntensityRange(List<int> fixtureIds, float bottomIntensityRange, float topIntensityRange);
 
        
        /// <summary>
        /// Return true if the user number exists
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool DoesUserNumberExist(AcwUserNumber userNumber);


        /// <summary>
        /// Returns the specified personality
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        string GetFixturePersonality(string strManufacturer, string strFixtureName, string strMode);


        /// <summary>
        /// Patches a new fixture.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanNotFoundException))]
        int PatchFixture(AcwTransactionToken token, string manufacturerName, string fixtureName, string fixtureMode, DmxAssignment dmxAddress, AcwUserNumber userNumber);


        /// <summary>
        /// Patches multiple new fixtures.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        List<int> PatchFixtures(AcwTransactionToken token, string manufacturer, string model, string mode, DmxAssignment nextAddress, AcwUserNumber userNumber, int number);


        /// <summary>
        /// Exchange a set of Fixtures with a new fixtyre.
        /// Make a copu of each Fixture at an address and then delete it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [FaultContract(typeof(TitanAddressInUseException))]
        [FaultContract(typeof(TitanNotFoundException))]
        void ExchangeFixtures(AcwTransactionToken token, Dictionary<int, DmxAssignment> fixturesWithAddresses, string fixtureManufacturer, string fixtureName, string fixtureMode, bool isPersonalityUpdate);


        /// <summary>
        /// Returns a list of the completed fixture exchange details
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(AcwExchangeMappedControlBase))]
        [ServiceKnownType(typeof(AcwExchangeSingleControl))]
        [ServiceKnownType(typeof(AcwExchangeMultiSourceControl))]
        [ServiceKnownType(typeof(AcwFunctionMappingBase))]
        [ServiceKnownType(typeof(AcwFunctionMapping))]
        [ServiceKnownType(typeof(AcwSpecificRangeFunctionMapping))]
        [ServiceKnownType(typeof(AcwSourceFixedPointMappingInformation))]
        [ServiceKnownType(typeof(AcwUnmappedFunctionMapping))]
        List<AcwFixtureExchangeInformation> GetFixtureExchangesCompleted();


        /// <summary>
        /// Sets a user mapping at an address that may or may not have a fixture
        /// in it for the current mapping.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(AcwUserMappingBase))]
        [ServiceKnownType(typeof(AcwUserMappingControlEdit))]
        [ServiceKnownType(typeof(AcwUserMappingFunctionEdit))]
        [ServiceKnownType(typeof(AcwUserMappingFixedPointEdit))]
        [ServiceKnownType(typeof(AcwUserMappingRangeEdit))]
        [ServiceKnownType(typeof(AcwUserMappingFixedRangeEdit))]
        [ServiceKnownType(typeof(AcwUserMappingMultiSourceFunctionEdit))]
        [ServiceKnownType(typeof(AcwExchangeMappedControlBase))]
        [ServiceKnownType(typeof(AcwExchangeSingleControl))]
        [ServiceKnownType(typeof(AcwExchangeMultiSourceControl))]
        [ServiceKnownType(typeof(AcwFunctionMappingBase))]
        [ServiceKnownType(typeof(AcwFunctionMapping))]
        [ServiceKnownType(typeof(AcwSpecificRangeFunctionMapping))]
        [ServiceKnownType(typeof(AcwSourceFixedPointMappingInformation))]
        [ServiceKnownType(typeof(AcwUnmappedFunctionMapping))]
        AcwFixtureExchangeInformation SetFixtureExchangeMapping(AcwTransactionToken token, AcwExchangeNameInformation exchangeFixtures, List<AcwUserMappingBase> userEdits, bool applyNow);


        /// <summary>
        /// Canvel any pending mapping edits
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(AcwExchangeMappedControlBase))]
        [ServiceKnownType(typeof(AcwExchangeSingleControl))]
        [ServiceKnownType(typeof(AcwExchangeMultiSourceControl))]
        [ServiceKnownType(typeof(AcwFunctionMappingBase))]
        [ServiceKnownType(typeof(AcwFunctionMapping))]
        [ServiceKnownType(typeof(AcwSpecificRangeFunctionMapping))]
        [ServiceKnownType(typeof(AcwSourceFixedPointMappingInformation))]
        [ServiceKnownType(typeof(AcwUnmappedFunctionMapping))]
        AcwFixtureExchangeInformation CancelPendingExchangeMappingEdits(AcwExchangeNameInformation exchangeFixtures);



        /// <summary>
        /// Reset any mapping edits or custom mapping 
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [ServiceKnownType(typeof(AcwExchangeMappedControlBase))]
        [ServiceKnownType(typeof(AcwExchangeSingleControl))]
        [ServiceKnownType(typeof(AcwExchangeMultiSourceControl))]
        [ServiceKnownType(typeof(AcwFunctionMappingBase))]
        [ServiceKnownType(typeof(AcwFunctionMapping))]
        [ServiceKnownType(typeof(AcwSpecificRangeFunctionMapping))]
        [ServiceKnownType(typeof(AcwSourceFixedPointMappingInformation))]
        [ServiceKnownType(typeof(AcwUnmappedFunctionMapping))]
        AcwFixtureExchangeInformation ResetExchangeMapping(AcwTransactionToken token, AcwExchangeNameInformation exchange);



        /// <summary>
        /// Copy a fixture. Returns a dictionary AcwTitan new fixture id to source id.
        /// Copy a set of fixtures.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        Dictionary<int, int> CopyFixtures(AcwTransactionToken token, IEnumerable<int> sourceFixtureId, bool copyLegend);


        /// <summary>
        /// Delete a fixture.
        /// Also can delete a set of fixtures
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void DeleteFixtures(AcwTransactionToken token, IEnumerable<int> fixtureIds);



        /// <summary>
        /// Assign a dimmer control dmx address to a fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [FaultContract(typeof(TitanPatchException))]
        void AssignPendingDimmerAddress(AcwTransactionToken token, int fixtureId, DmxAssignment dmxAddress);

        /// <summary>
        /// Add a dmx channel to a fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [FaultContract(typeof(TitanPatchException))]
        void AddControlDmxChannel(AcwTransactionToken token, int fixtureId, int controlId, DmxAssignment dmxAddress);

        /// <summary>
        /// Remove a dmx channel from a fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void RemoveControlDmxChannel(AcwTransactionToken token, int fixtureId, int controlId, DmxAssignment dmxAddress);


        /// <summary>
        /// Return the assigned dmx addresses for a fixtures custom control
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        List<DmxAssignment> GetControlDmxChannels(int fixtureId, int controlId);

        /// <summary>
        /// Return the dimmer dmx addresses for a fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        List<DmxAssignment> GetDimmerDmxAddresses(int fixtureId);

        /// <summary>
        /// Sets the Preset Level of a Fixture.
        /// FixtureIds will either be an fixture object
        /// or a virtual fixture. Union groups etc.
        /// A Fixture object is specified by a positive number
        /// A Virtual Fixture is indicated by a negative number which
        /// then can be decoded elsewhere.
        /// A zero value should not be allowed.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetPresetLevel(AcwProgrammerIdPair programmerIds, List<FixtureLevel> levels, AcwClientId clientId);



        /// <summary>
        /// Sets the Level of a Fixture if they match.
        /// PresetOnly is States we only want to do anything if
        /// there is no programmer level currently.
        /// zeroedSinceClear is states we only want to do anything if,
        /// the preset has been zeroed since last clear state was applied.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        SetLevelReturn SetLevelIfMatched(AcwProgrammerIdPair programmerIds, int fixtureId, LevelAdjust level, bool presetOnly, bool zeroedSinceClear, bool blind, AcwClientId clientId);


        /// <summary>
        /// Zero out preset levels
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void ZeroPresetLevels(List<int> excludeFixtures, AcwClientId clientId);


        /// <summary>
        /// Flashes the intensity of a fixture up or down
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void FlashFixture(List<int> fixtureIds, float level, bool on, bool xFade, AcwClientId clientId, AcwOutputStream stream);


        /// <summary>
        /// Swops off the level of a fixture and sets it down low.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void SwopFixture(List<int> fixtureIds, bool swopped, AcwClientId clientId, AcwOutputStream stream);


        /// <summary>
        /// Get Personalities
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<AcwFixturePersonalityInformation> GetAllPersonalities();


        /// <summary>
        /// Get Personalities
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        IEnumerable<AcwFixturePersonalityInformation> GetPersonalityInformation(string manufacturer, string model);


        /// <summary>
        /// Get the personality thumbnail image. 
        /// If there is no personality thumbnail, then the thumbnail and empty bitmap.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwBitmap GetPersonalityThumbnail(string manufacturer, string model);


        /// <summary>
        /// Set fixture notes
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [FaultContract(typeof(TitanException))]
        void SetFixtureNotes(AcwTransactionToken token, int fixtureId, string Notes);


        /// <summary>
        /// Set fixture legend
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [FaultContract(typeof(TitanException))]
        void SetFixtureLegend(AcwTransactionToken token, int FixtureId, string Legend);


        /// <summary>
        /// Set a new Icon for a fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [FaultContract(typeof(TitanException))]
        void SetFixtureIcon(AcwTransactionToken token, int FixtureId, int iconId);


        /// <summary>
        /// Set a halo colour for the fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [FaultContract(typeof(TitanException))]
        void SetFixtureHalo(AcwTransactionToken token, int fixtureId, AcwColour newHalo);

        /// <summary>
        /// Return the next available user number after the start one
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwUserNumber GetNextAvailableFixtureNumber(AcwUserNumber StartFrom);

        /// <summary>
        /// Set fixture user number
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void SetFixtureUserNumber(AcwTransactionToken token, int fixtureId, AcwUserNumber userNumber);


        /// <summary>
        /// Set fixture user numbers
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void SetFixtureUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber);


        /// <summary>
        /// Get and sort a number sequential use number mapping for a range of AcwTitan ids
        /// Also passed in parameter is a set of ids that will be handled,
        /// but not assigned the passed etc.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first);


        /// <summary>
        /// Get the number of dmx channels that a fixtures mode uses
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        int GetFixtureDmxChannelCount(string Manufacturer, string FixtureName, string Mode);


        /// <summary>
        /// Get the pan/tilt swap settings for a fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool GetFixturePanTiltSwapped(int fixtureId);


        /// <summary>
        /// Set the pan/tilt swap settings for given fixtures. 
        /// pan/tilt swap = any pan/tilt control will be sent and received over pantilt dmx addresses.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetFixturePanTiltSwapped(AcwTransactionToken token, List<int> fixtureIds, bool panTiltSwap);


        /// <summary>
        /// Get fixture dmx address
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        DmxAssignment GetFixtureDmxAddress(int FixtureId);


        /// <summary>
        /// Set fixture dmx address
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void SetFixtureDmxAddress(AcwTransactionToken token, int FixtureId, DmxAssignment dmxAddress);


        /// <summary>
        /// Re-Patch a set of Fixutes to a new series of Dmx addresses
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void RepatchFixtures(AcwTransactionToken token, Dictionary<int, DmxAssignment> addresses);



        /// <summary>
        /// Park/unpark a set of fixtures
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void ParkFixtures(AcwTransactionToken token, List<int> FixturesIds);


        /// <summary>
        /// Park any fixtures in the specified address range that are not assigned to active fixtures
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        IEnumerable<int> ParkFixturesInDmxRange(AcwTransactionToken token, IEnumerable<DmxAssignment> addresses, int width);


        /// <summary>
        /// Freeze/unfreeze a set of fixtures
        /// Pass true to the Freeze state to Freeze, false to unfreeze
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void FreezeFixtures(List<int> fixtureIds, bool frozen);


        /// <summary>
        /// Freeze/unfreeze a fixtures control
        /// Pass true to the Freeze state to Freeze, false to unfreeze
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void FreezeFixtureControl(List<int> fixtureIds, int controlId, bool frozen);


        /// <summary>
        /// Sets the effect blocked state of a fixtures control
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetFixtureControlEffectBlocked(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, List<int> fixtureIds, int controlId, bool block);
   

        /// <summary>
        /// Returns a list of controls and the value of a fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        List<FixtureControlInformation> GetFixtureControls(int fixtureId, AcwRecordMask group);

        /// <summary>
        /// Returns all the control groups that are present for the given fixtures
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwRecordMask GetAvailableControlGroups(IEnumerable<int> fixtures);


        /// <summary>
        /// Returns a control of a fixture and its current value
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [ServiceKnownType(typeof(AcwFixtureControlFunctionLookupValue))]
        FixtureControlInformation GetFixtureControl(int FixtureId, int ControlId);


        /// <summary>
        /// Returns a list of Control Functions
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        List<FixtureControlFunctionInformation> GetFixtureControlFunctions(int FixtureId, int ControlId, bool UseCurrentControlCondition);

        /// <summary>
        /// Returns a list of Control Functions
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        List<FixtureControlFunctionsList> GetFixtureControlFunctionsAll(int FixtureId, bool UseCurrentControlCondition);

        /// <summary>
        /// Returns a Control Function
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        FixtureControlFunctionInformation GetFixtureControlFunction(int FixtureId, int ControlId, int FunctionId);


        /// <summary>
        /// Returns the fixture swatch based by an ID
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        AcwBitmap GetFixtureSwatch(int swatchId);



        /// <summary>
        /// Returns the friendly name of a fixture control
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        string GetFixtureControlName(int controlId);


        /// <summary>
        /// Set the value of a fixtures control
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void SetFixtureControlCurrentValue(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, ControlValue Value, bool Programmer, AcwClientId clientId);

        /// <summary>
        /// Set the range value of a fixtures control
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void SetFixtureControlFunctionValue(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, AcwRangeValue Value, bool Programmer, AcwClientId clientId);

        /// <summary>
        /// Sets a relative change in the control value. The range is -1 to +1
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void SetFixtureControlValueDelta(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, float Delta, bool Programmer, AcwClientId clientId);


        /// <summary>
        /// Increments the value of a Dimmer or other control
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void IncrementFixtureControlValue(AcwClientId clientId, AcwProgrammerIdPair programmerIds, FixtureSelection FixtureId, int ControlId, float Value, double timeDelta, bool Programmer, FanCurve Fan, int RevolutionsForFullRange, AcwAccelerationOptions accelerationOptions);




        /// <summary>
        /// Sets whether a fixture control is Off
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void SetFixtureControlOff(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, bool setOff);

        /// <summary>
        /// Sets whether a fixture control is On
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void SetFixtureControlOn(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, bool setOn);

        /// <summary>
        /// Sets whether a set of fixture controls are off
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void SetFixtureOff(AcwProgrammerIdPair programmerIds, List<int> FixtureId, AcwRecordMask mask);


        /// <summary>
        /// Set whether a set of controls is back on
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void SetFixtureOn(AcwProgrammerIdPair programmerIds, List<int> FixtureId, AcwRecordMask mask);


        /// <summary>
        /// Set whether a fixture control is inverted
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void SetFixtureControlInverted(List<int> fixtureIds, int controlId, bool inverted);


        /// <summary>
        /// Fire an unpatched fixture macro to specified fixtures options
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void FireMacro(string id, List<int> fixtureIds);


        /// <summary>
        /// Align fixtures based on their relative angle to the master fixture, or relative to a fake master fixture above the curretn if the master isnt valid.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void Align(AcwProgrammerIdPair programmerIds, int masterFixtureId, List<int> fixtureIds, AcwRecordMask attributeGroups, AcwClientId clientId);


        /// <summary>
        /// Align fixtures based on one set of fixture locations to another set
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanNotFoundException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void AlignFixtures(AcwProgrammerIdPair programmerIds, List<AcwFixtureLocation> srcFixtures, List<AcwFixtureLocation> destFixtures, AlignOptions alignOptions, AcwClientId clientId);


        /// <summary>
        /// Flip a fixtures orientation about its pan and tilt axes
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void FlipPanAndTilt(AcwClientId clientId, AcwProgrammerIdPair programmerIds, List<int> fixtureIds);


        /// <summary>
        /// Highlight a fixture, passing in the ID of a fixture or
        /// Virtual Fixture group
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void Highlight(List<int> fixtureIds, bool blind,bool showOrientation, AcwClientId clientId);


        /// <summary>
        /// Lowlight a fixture, passing in the ID of a fixture or
        /// Virtual Fixture group
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void Lowlight(List<int> fixtureIds, bool blind, AcwClientId clientId);


        /// <summary>
        /// Highlight and lowlight a list of fixtures, handling any fixtures in both lists appropriately
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void HighlightLowlight(List<int> highlightFixtureIds, List<int> lowlightFixtureIds, bool blind, bool showOrientation, AcwClientId clientId);


        /// <summary>
        /// Store the new highlight state of fixture(s)
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void StoreHighlightState(AcwProgrammerIdPair programmerIds, List<int> fixtureIds, AcwRecordMask mask, AcwRecordMask forceGroupsMask, AcwClientId clientId);


        /// <summary>
        /// Store the new lowlight state of fixture(s)
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void StoreLowlightState(AcwProgrammerIdPair programmerIds, List<int> fixtureIds, AcwRecordMask mask, AcwRecordMask forceGroupsMask, AcwClientId clientId);


        /// <summary>
        /// Clear the highlight/lowlight state of fixing, passing in the ID of a fixture or
        /// Virtual Fixture group
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void ClearHighlightLowlight(IEnumerable<int> fixtureIds, AcwClientId clientId);


        /// <summary>
        /// Get the default values of a fixture control
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        ControlDefaultValues GetFixtureControlDefaultValues(int fixturId, int controlId);

        /// <summary>
        /// Gets the list of all the active fixture devices that are known on the network
        /// </summary>
        List<ActiveFixtureDeviceInformation> ConnectedActiveFixtureDevices
        {
            // The device list is serialized as a copy, so it shows only the devices known when the
            // call was made. Devices that join or leave the network afterwards appear only after
            // another read. To look up a single device by its id without transferring the whole
            // list, use GetActiveFixtureDevice. Renaming the property changes the
            // get_ConnectedActiveFixtureDevices operation name and breaks callers.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }


        /// <summary>
        /// Gets the active fixture device by its device id
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        ActiveFixtureDeviceInformation GetActiveFixtureDevice(string deviceId);


        /// <summary>
        /// Returns a configured collection of active fixture configurations based on the collection of active fixture ids given
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        IEnumerable<ActiveFixtureInformation> GetActiveFixtures(IEnumerable<string> activeFixtureId);


        /// <summary>
        /// Patch active fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        int PatchActiveFixture(AcwTransactionToken token, string activeFixtureId, DmxAssignment dmxAddress, AcwUserNumber userNumber, string legend);


        /// <summary>
        /// Map an active fixture set to a normal Fixture id
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void AssignActiveFixture(AcwTransactionToken token, int fixtureId, string activeFixtureId);



        /// <summary>
        /// Returns the patched fixture id of an active fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanDeviceNotFoundException))]
        int GetActiveFixturePatchedId(string fixtureId);


        /// <summary>
        /// Set a curve to use for a fixture control
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetFixtureControlCurve(List<int> fixtureIds, int controlId, string curve);


        /// <summary>
        /// Sets the limit of a control on a fixture to the fixtures current value
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetLimitToCurrent(List<int> fixtureIds, int controlId, bool upperLimit);

        /// <summary>
        /// Sets the limit of a control on a fixture to the given value
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetLimit(List<int> fixtureIds, int controlId, bool upperLimit, float limitValue);


        /// <summary>
        /// Removes the limit of a control on a fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RemoveLimit(List<int> fixtureIds, int controlId, bool upperLimit);


        /// <summary>
        /// Sets the control offset of a control to the difference between the current value of the control and the value of a palette
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetControlOffsetToDifferenceFromPalette(AcwProgrammerIdPair programmerIds, List<int> fixtureIds, int paletteId);


        /// <summary>
        /// Sets the control offset of a control to the difference between the current value of the control and its locate value
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetControlOffsetToDifferenceFromLocate(AcwProgrammerIdPair programmerIds, List<int> fixtureIds);


        /// <summary>
        /// Sets the control offset of a control to the difference between the current value of the control and its release value
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetControlOffsetToDifferenceFromRelease(AcwProgrammerIdPair programmerIds, List<int> fixtureIds);


        /// <summary>
        /// Applies an offset to a control on a fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void SetControlOffset(List<int> fixtureIds, int controlId, float offsetValue);


        /// <summary>
        /// Removes the fader offset from a control on a fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RemoveControlOffset(List<int> fixtureIds, int controlId);


        /// <summary>
        /// Resets the active control values of a fixture control group back to the defaults
        /// Override the behaviour either at the root or the head level
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void ResetFixturesBehaviour(List<int> fixtureIds, bool rootBehaviour, AcwRecordMask controlMask);


        /// <summary>
        /// Deletes all the fixture equivalence mapping files
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void DeleteFixtureExchangeMappingFiles();


        /// <summary>
        /// Get a list of fixture ids assigned to a given exchange fixture
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<int> GetFixturesFromDummyFixtureId(int dummyFixtureId);


        /// <summary>
        /// Return true if the personality for the given fixture needs an update.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        bool IsPersonalityUpdateAvailable(int fixtureTypeId);


        /// <summary>
        /// Return the personality string for the specified fixture type
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        string GetPersonalityString(int fixtureTypeId);


        /// <summary>
        /// Replaces a fixture the specified fixture with the specified fixture from the library
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        [FaultContract(typeof(TitanModeNotFoundException))]
        void UpdatePersonality(AcwTransactionToken token, int fixtureTypeId);


        /// <summary>
        /// Causes a rescan of fixtures from the fixture library
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        void RescanFixtureLibrary();


        /// <summary>
        /// Get the colour that is going to be output 
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        AcwColour GetFixtureColour(AcwProgrammerIdPair programmerIds, int fixtureId);

        /// <summary>
        /// Returns the output colour of a set of fixtures
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        Dictionary<int, AcwColour> GetFixtureColours(AcwProgrammerIdPair programmerIds, List<int> fixtureIds);


        /// <summary>
        /// Returns the start channel of a fixture that matches the given manufacturer, fixture name and mode and DMX address.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanPatchException))]
        int FindFixtureModeStart(string manufacturerName, string fixtureName, string fixtureMode, DmxAssignment dmxAddress);


        /// <summary>
        /// Deletes a fixture.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        void FindFixtureModeFinish(int fixtureId);


        /// <summary>
        /// Gets the behaviour attributes for a set of fixtures
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        List<FixtureBehaviour> GetFixturesBehaviour(List<int> fixtureIds);


        /// <summary>
        /// The test command being sent from Venue
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        bool Verify();

        /// <summary>
        /// Retrieve a list of the available fixture models
        /// </summary>
        List<AcwFixtureModelInformation> FixtureModels
        {
            // Going by the two summaries, the difference from FixtureModelsIncludingNonPatched is
            // that models with no patched instances are left out here. Code that needs to offer
            // unpatched models, for example when picking a type to patch, should read the other
            // property. Like the other property getters, the wire name is get_FixtureModels, and
            // TitanException is the declared fault.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }


        /// <summary>
        /// Retrieve a list of the available fixture models including those that have no patched instances
        /// </summary>
        List<AcwFixtureModelInformation> FixtureModelsIncludingNonPatched
        {
            // This is a superset of FixtureModels: it also includes models that have no patched
            // instances, so it can be larger and slower to transfer. The result is a serialized
            // snapshot, so models added to the library later, for instance after
            // RescanFixtureLibrary, show up only on a later read. The wire name is
            // get_FixtureModelsIncludingNonPatched.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }


        /// <summary>
        /// Retrieve information about a fixture model
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        AcwFixtureModelInformation GetFixtureModelInfo(int fixtureModelId);

        /// <summary>
        /// Retrieve information about a fixture model
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        AcwFixtureModelInformation GetFixtureModelInfoForFixtureId(int fixtureId);


        /// <summary>
        /// Returns the list of fixture ids for the selected fixture model
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        [FaultContract(typeof(TitanFixtureNotFoundException))]
        List<int> GetFixturesOfModel(int fixtureModelId);


        /// <summary>
        /// Retrieve a list of the available fixture models
        /// </summary>
        List<AcwFixtureModelModeInformation> FixtureModelModes
        {
            // Each entry is an AcwFixtureModelModeInformation, so this list is keyed by model
            // and mode rather than by model alone. To look up a single entry by its mode id, or
            // for a given fixture, use GetFixtureModelModeInfo and
            // GetFixtureModelModeInfoForFixtureId. The whole list is sent on every read, and the
            // wire name is get_FixtureModelModes.
            [OperationContract]
            [FaultContract(typeof(TitanException))]
            get;
        }


        /// <summary>
        /// Retrieve information about a fixture model
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwFixtureModelModeInformation GetFixtureModelModeInfo(int fixtureTypeModeId);

        /// <summary>
        /// Retrieve information about a fixture model
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(TitanException))]
        AcwFixtureModelModeInformation GetFixtureModelModeInfoForFixtureId(int fixtureId);


        /// <summary>
        /// Record details of the state of the given fixture for the OTron (DMX) HAL
        /// </summary>
        [OperationContract]
        void LogTestOTronState(int fixtureId, int controlId);


        /// <summary>
        /// Returns a list of all the fixture cells in an order where the ones containing a static reference (not tracked) are first
        /// This allows you to iterate all the cache cells and copy values to static references before accidentally preventing a tracking reference being copied first
        /// </summary>
        [OperationContract]
        IEnumerable<int> GetFixtureCellsOrdered(int fixtureId);


        /// <summary>
        /// Returns the colour of a cued fixture if cached in the fixture on stage
        /// </summary>
        [OperationContract]
        AcwColour GetFixtureCueColourCached(int fixtureId, int cueId);


        /// <summary>
        /// Returns a list of unique modes for the given fixture type
        /// </summary>
        [OperationContract]
        IEnumerable<string> GetModesOfFixture(string manufacturer, string model);


        /// <summary>
        /// Returns the GlobalFixture id - note, sends back 0 if no GlobalFixture
        /// </summary>
        int GlobalFixtureId
        {
            // Per the summary, 0 means there is no GlobalFixture, so callers must check for 0
            // before passing this value on as a fixture id. The SetPresetLevel summary also treats
            // zero as not a valid fixture id. Unlike the other getters, this one declares no
            // FaultContract. Any failure therefore reaches the client as an untyped fault, not as
            // FaultException<TitanException>. The wire name is get_GlobalFixtureId.
            [OperationContract]
            get;
        }

        /// <summary>
        /// Trigger a Xfade restart via all fixtures in the selection
        /// Pass true or false
        /// </summary>
        [OperationContract]
        void SetFixtureControlxFade(AcwProgrammerIdPair programmerIds, IEnumerable<int> fixtureIds, int controlId, bool xFadeOn);


        /// <summary>
        /// Checks if legacy personality data fixture library exists and is shipped with installation
        /// </summary>
        [OperationContract]
        bool DoesSynergyPersonalityExist();
    }
}
