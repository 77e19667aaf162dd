/*
 * Keeps an in-memory model of patched fixtures and answers fixture queries and control changes
 * from it. Load reads fixture types from the FixtureTypes node first, filing each type and its
 * modes. It then reads FixtureData instances, which are given the type map and filed by id and by
 * user number. Reset empties all four maps before the next show is loaded. The implemented
 * IFixtures members look fixtures up by id or user number, mostly after a call to
 * EmulatorHub.CommunicationDelay, and pass control reads and writes on to the Fixture objects;
 * event subscription calls are accepted and keep no state.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Linq;
using Weltezo.TitanEmulator.Fixtures;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus.Maths;

namespace Weltezo.TitanEmulator
{
    /// <summary>
    /// Acts as fixture manager, fixture event source and fixture status event source at once. All
    /// of its answers come from the maps below, so a query made before Load, or after Reset, finds
    /// nothing: lookups that use the dictionary indexer throw KeyNotFoundException,
    /// DoesFixtureExist returns False, and the collection properties return empty lists.
    /// </summary>
    class FixtureManager : IFixtures, IManager, IFixtureEvents, IAcwEvents<FixtureEvents, IAcwEventFilter>, IFixturesStatusEvents
    {
        /// <summary>
        /// Every fixture from the last Load, keyed by fixture.Id. It is the source for all id-based
        /// calls and for the Fixtures list, and its Fixture values are the objects the control
        /// setters act on.
        /// </summary>
        private Dictionary<int, Fixture> fixtureIdMap = new Dictionary<int, Fixture>();
        /// <summary>
        /// The same Fixture objects keyed by their user number, used by the user-number queries.
        /// Keys match by AcwUserNumber's own equality. If two instances share a user number, only
        /// the later one stays here, while both remain in fixtureIdMap.
        /// </summary>
        private Dictionary<AcwUserNumber, Fixture> userNumberMap = new Dictionary<AcwUserNumber, Fixture>();
        /// <summary>
        /// Fixture types keyed by FixtureModel.Id, as filled by LoadFixtureTypes. LoadFixtureData
        /// hands this map to each Fixture.Load, and FixtureModels lists its values.
        /// </summary>
        private Dictionary<int, FixtureModel> fixtureTypeMap = new Dictionary<int, FixtureModel>();

        /// <summary>
        /// Every mode of every loaded type, keyed by Id.ModelModeId. It backs FixtureModelModes and
        /// both GetFixtureModelModeInfo methods, and a fixture's FixtureModelModeId.ModelModeId is
        /// looked up here.
        /// </summary>
        private Dictionary<int, AcwFixtureModelModeInformation> dummyFixtures = new Dictionary<int, AcwFixtureModelModeInformation>();

        /// <summary>
        /// Handed to FixtureModel.Load and Fixture.Load for every type and instance, so assign it
        /// before calling Load.
        /// </summary>
        public IdManager IdManager { get; set; }

        /// <summary>
        /// Clears the fixture types and their modes with the patched fixtures, since the next show
        /// brings its own types and the reset IdManager gives them new ids.
        /// </summary>
        public void Reset()
        {
            // All four maps are cleared together. Load only adds entries, so without this a second
            // Load would mix both shows and could hit duplicate mode ids in dummyFixtures.Add.
            this.fixtureIdMap.Clear();
            this.userNumberMap.Clear();
            this.fixtureTypeMap.Clear();
            this.dummyFixtures.Clear();
        }

        /// <summary>
        /// Types are read before instances because LoadFixtureData passes fixtureTypeMap to each
        /// Fixture.Load; reversing the two calls would hand every instance a map without this
        /// show's types.
        /// </summary>
        public void Load(XPathNavigator node)
        {
            // SelectSingleNode returns null when the child element is missing, and the loader then
            // throws NullReferenceException on its first Select call.
            this.LoadFixtureTypes(node.SelectSingleNode("FixtureTypes"));
            this.LoadFixtureData(node.SelectSingleNode("FixtureData"));
        }

        private void LoadFixtureTypes(XPathNavigator xPathNavigator)
        {
            // Each Type child becomes one FixtureModel. A later type whose Id equals an earlier
            // one replaces it in fixtureTypeMap, but its modes are still added to dummyFixtures.
            foreach (XPathNavigator navigator in xPathNavigator.Select("Type"))
            {
                String xmlCheck = navigator.InnerXml;
                FixtureModel fixture = new FixtureModel();
                // fixture.Id and the mode ids are read only after Load has filled the model from
                // the node and the IdManager.
                fixture.Load(navigator, this.IdManager);

                // The type is stored before its modes are added. If a duplicate mode id throws
                // below, the type is already in fixtureTypeMap and the remaining Type nodes are
                // not read.
                this.fixtureTypeMap[fixture.Id] = fixture;

                foreach (AcwFixtureModelModeInformation dummyFixture in fixture.Modes)
                {
                    // Add, unlike the indexer used for fixtureTypeMap, throws ArgumentException
                    // when a ModelModeId is already in the map.
                    this.dummyFixtures.Add(dummyFixture.Id.ModelModeId, dummyFixture);
                }
            }
        }

        private void LoadFixtureData(XPathNavigator xPathNavigator)
        {
            // Each Instance child becomes one Fixture filed under two keys. For example, instances
            // (Id 10, user number 1) and (Id 11, user number 1) leave both ids in fixtureIdMap,
            // but only Id 11 under user number 1.
            foreach (XPathNavigator navigator in xPathNavigator.Select("Instance"))
            {
                Fixture fixture = new Fixture();
                // Fixture.Load receives the types read so far together with IdManager. The Id and
                // UserNumber used as keys are read only after it returns.
                fixture.Load(navigator, this.fixtureTypeMap, this.IdManager);

                this.fixtureIdMap[fixture.Id] = fixture;
                this.userNumberMap[fixture.UserNumber] = fixture;
            }
        }

        #region IManager methods

        /// <summary>
        /// Fixed element name reported through IManager. Load itself looks for FixtureTypes and
        /// FixtureData children of whatever node it receives.
        /// </summary>
        public string XmlNodeName
        {
            get { return "FixtureInfo"; }
        }
        #endregion

        #region IAcwEvents<FixtureEvents,IAcwEventFilter> Members

        public List<AcwEventDefinition<FixtureEvents>> AvailableEvents
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Reads 3 whatever value a caller assigns, since the setter stores nothing.
        /// </summary>
        public int EventFrequency
        {
            get
            {
                return 3;
            }
            set
            {
                // Ignored
            }
        }

        /// <summary>
        /// Nothing is recorded here, so UnSubscribe and UnSubscribeAll below have nothing to remove
        /// either.
        /// </summary>
        public void Subscribe(FixtureEvents eventId, IAcwEventFilter filter, string clientId, bool masterClient)
        {
            // Ignored
        }

        public void UnSubscribe(FixtureEvents eventId, string clientId)
        {
            // Ignored
        }

        public void UnSubscribeAll(string clientId)
        {
            // Ignored
        }

        #endregion

        /// <summary>
        /// Uses the indexer, so an unknown user number throws KeyNotFoundException rather than
        /// returning null. DoesUserNumberExist is the check that avoids this.
        /// </summary>
        public FixtureInformation GetFixtureFromUserNumber(AcwUserNumber userNumber)
        {
            EmulatorHub.CommunicationDelay();
            return this.userNumberMap[userNumber];
        }

        /// <summary>
        /// Unknown user numbers are skipped, so the result can be shorter than the input. For [1,
        /// 2, 99] with 99 not loaded, it holds the ids for numbers 1 and 2, in that order. A number
        /// listed twice yields its id twice.
        /// </summary>
        public List<int> GetFixtureIdsFromUserNumbers(List<AcwUserNumber> userNumbers)
        {
            EmulatorHub.CommunicationDelay();
            List<int> fixtureIds = new List<int>();
            foreach (AcwUserNumber userNumber in userNumbers)
            {
                Fixture fixtureInfo;
                if (this.userNumberMap.TryGetValue(userNumber,out fixtureInfo))
                {
                    fixtureIds.Add(fixtureInfo.Id);
                }
            }
            return fixtureIds;
        }

        /// <summary>
        /// GetNextAvailableFixtureNumber also calls this once per loop test, so each test adds its
        /// own CommunicationDelay on top of that method's own.
        /// </summary>
        public bool DoesUserNumberExist(AcwUserNumber userNumber)
        {
            EmulatorHub.CommunicationDelay();
            return this.userNumberMap.ContainsKey(userNumber);
        }

        /// <summary>
        /// Steps upward from StartFrom until a number is free. With numbers 5 and 6 loaded and
        /// StartFrom 5, it tests 5 and 6, finds both taken, then tests and returns 7. A StartFrom
        /// that is already free is returned as given.
        /// </summary>
        public AcwUserNumber GetNextAvailableFixtureNumber(AcwUserNumber StartFrom)
        {
            EmulatorHub.CommunicationDelay();
            while (this.DoesUserNumberExist(StartFrom))
            {
                // Each step builds the next AcwUserNumber from StartFrom[0] + 1 only.
                StartFrom = new AcwUserNumber(StartFrom[0] + 1);
            }
            return StartFrom;
        }

        /// <summary>
        /// An unknown id throws KeyNotFoundException. DoesFixtureExist is the non-throwing check
        /// for the same id.
        /// </summary>
        public FixtureInformation GetFixture(int fixtureId)
        {
            EmulatorHub.CommunicationDelay();
            return this.fixtureIdMap[fixtureId];
        }

        public List<FixtureInformation> Fixtures
        {
            // Builds a new list on each read, so callers can change the list without touching
            // fixtureIdMap. Its order is the dictionary's enumeration order, not sorted by id.
            get { EmulatorHub.CommunicationDelay(); return this.fixtureIdMap.Values.Cast<FixtureInformation>().ToList(); }
        }

        /// <summary>
        /// Both control queries look the fixture up by id, throwing KeyNotFoundException if it is
        /// missing, and leave the rest to the Fixture. group is passed on as the filter.
        /// </summary>
        public List<FixtureControlInformation> GetFixtureControls(int fixtureId, AcwRecordMask group)
        {
            EmulatorHub.CommunicationDelay();
            return this.fixtureIdMap[fixtureId].GetControls(group);
        }

        public FixtureControlInformation GetFixtureControl(int fixtureId, int controlId)
        {
            EmulatorHub.CommunicationDelay();
            return this.fixtureIdMap[fixtureId].GetControlInformation(controlId);
        }

        /// <summary>
        /// Applies the value to each listed fixture in turn. An unknown id throws partway through,
        /// leaving fixtures earlier in the list already changed.
        /// </summary>
        public void SetFixtureControlCurrentValue(AcwProgrammerIdPair programmerIds, List<int> FixtureIds, int ControlId, ControlValue Value, bool Programmer, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            foreach (int fixtureId in FixtureIds)
            {
                this.fixtureIdMap[fixtureId].SetControlValue(ControlId, Value, Programmer);
            }
        }

        /// <summary>
        /// Gives a three-way answer: False for an id not loaded, otherwise Dummy or True by the
        /// fixture's IsDummy flag. A caller testing for a real patched fixture must compare with
        /// True, not just with False.
        /// </summary>
        public FixtureExists DoesFixtureExist(int fixtureId)
        {
            EmulatorHub.CommunicationDelay();
            Fixture fixture;
            if (this.fixtureIdMap.TryGetValue(fixtureId, out fixture))
            {
                return fixture.IsDummy ? FixtureExists.Dummy : FixtureExists.True;
            }
            return FixtureExists.False;
        }
        
        /// <summary>
        /// Like the other per-fixture queries here, this and the two function queries below throw
        /// KeyNotFoundException for an unknown fixture id and let the Fixture resolve the control.
        /// </summary>
        public ControlDefaultValues GetFixtureControlDefaultValues(int fixtureId, int controlId)
        {
            EmulatorHub.CommunicationDelay();
            return this.fixtureIdMap[fixtureId].GetControlDefaultValues(controlId);
        }
        
        /// <summary>
        /// useCurrentControlCondition is passed straight through to the Fixture.
        /// </summary>
        public List<FixtureControlFunctionsList> GetFixtureControlFunctionsAll(int fixtureId, bool useCurrentControlCondition)
        {
            EmulatorHub.CommunicationDelay();
            return this.fixtureIdMap[fixtureId].GetFixtureControlFunctionsAll(useCurrentControlCondition);
        }

        public List<FixtureControlFunctionInformation> GetFixtureControlFunctions(int fixtureId, int ControlId, bool UseCurrentControlCondition)
        {
            EmulatorHub.CommunicationDelay();
            return this.fixtureIdMap[fixtureId].GetFixtureControlFunctions(ControlId, UseCurrentControlCondition);
        }

        #region IFixtures interface methods

        /// <summary>
        /// A fixed limit, independent of anything loaded, read after the same delay as the queries.
        /// </summary>
        public int MaxDmxAddress
        {
            get { EmulatorHub.CommunicationDelay(); return 511; }
        }

        /// <summary>
        /// Also fixed. Neither limit is compared with the fixtures loaded here.
        /// </summary>
        public int MaxDmxUniverse
        {
            get { EmulatorHub.CommunicationDelay(); return 64; }
        }

        /// <summary>
        /// Clears fixtures one by one. An unknown id throws KeyNotFoundException after the earlier
        /// fixtures in the sequence have been cleared.
        /// </summary>
        public void ClearHighlightLowlight(IEnumerable<int> fixtureIds, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            foreach (int Id in fixtureIds)
            {
                fixtureIdMap[Id].ClearHighlightLowlight();
            }
        }

        /// <summary>
        /// Lowlight runs before Highlight, so a fixture id in both lists gets Highlight last. This
        /// method adds no delay of its own, but each of the two calls adds one, giving two per
        /// call.
        /// </summary>
        public void HighlightLowlight(List<int> highlightFixtureIds,List<int> lowlightFixtureIds,bool blind, bool showOrientation, AcwClientId clientId )
        {
            this.Lowlight(lowlightFixtureIds, blind, clientId);
            this.Highlight(highlightFixtureIds, blind, showOrientation, clientId );
        }

        /// <summary>
        /// An unknown id stops the loop with KeyNotFoundException after the earlier fixtures have
        /// been highlighted.
        /// </summary>
        public void Highlight(List<int> fixtureIds, bool blind, bool showOrientation, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            foreach (int Id in fixtureIds)
            {
                fixtureIdMap[Id].Highlight();
            }
        }
        
        /// <summary>
        /// Walks the locations in FixtureIds.Fixtures and changes each fixture found by loc.Id,
        /// giving Value and timeDelta to the Fixture, which does the increment itself.
        /// </summary>
        public void IncrementFixtureControlValue(AcwClientId clientId, AcwProgrammerIdPair programmerIds, FixtureSelection FixtureIds, int ControlId, float Value, double timeDelta, bool Programmer,FanCurve Fan, int RevolutionsForFullRange, AcwAccelerationOptions accelerationOptions)
        {
            EmulatorHub.CommunicationDelay();
            foreach (AcwFixtureLocation loc in FixtureIds.Fixtures)
            {
                Fixture fixture = fixtureIdMap[loc.Id];
                fixture.IncrementControlValue(ControlId, Value, timeDelta);
            }
        }

        /// <summary>
        /// Calls each fixture's Lowlight in the order of the list, stopping with
        /// KeyNotFoundException at the first unknown id.
        /// </summary>
        public void Lowlight(List<int> fixtureIds, bool blind, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            foreach (int Id in fixtureIds)
            {
                fixtureIdMap[Id].Lowlight();
            }
        }

        public void AddControlDmxChannel(AcwTransactionToken token, int fixtureId, int controlId, DmxAssignment dmxAddress)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void Align(AcwProgrammerIdPair programmerIds, int masterFixtureId, List<int> fixtureIds, AcwRecordMask attributeGroups, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void AlignFixtures(AcwProgrammerIdPair programmerIds, List<AcwFixtureLocation> srcFixtures, List<AcwFixtureLocation> destFixtures, AlignOptions alignOptions, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void AssignActiveFixture(AcwTransactionToken token, int fixtureId, string activeFixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void AssignPendingDimmerAddress(AcwTransactionToken token, int fixtureId, DmxAssignment dmxAddress)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public bool AutoUpdatePalettePlaybacks
        {
            get { EmulatorHub.CommunicationDelay(); throw new NotImplementedException(); }
            set { EmulatorHub.CommunicationDelay(); throw new NotImplementedException(); }
        }

        public void ChangeActiveFixtureDmxAddress(string fixtureId, DmxAssignment newDmxAddress)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void ClearAddressRange(AcwTransactionToken token, DmxAssignment startAddress, int width)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void ClearFixtureControlsFromProgrammer(AcwProgrammerIdPair programmerIds, int FixtureId, int ControlId, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<ActiveFixtureDeviceInformation> ConnectedActiveFixtureDevices
        {
            get { EmulatorHub.CommunicationDelay(); throw new NotImplementedException(); }
        }

        public int CopyFixture(AcwTransactionToken token, int sourceFixtureId, bool copyLegend)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void DeleteFixture(AcwTransactionToken token, int fixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<int> DmxRangeUsage(DmxAssignment startAddress, DmxAssignment endAddress, bool returnSuperId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public bool DoesDmxAddressRangeCrossUniverseBoundary(DmxAssignment startAddress, int width)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void FireMacro(string id, List<int> fixtureIds)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public event EventHandler MacroStarted;

        public event EventHandler MacroFinished;

        public event EventHandler MacroError;

        /// <summary>
        /// Each FixtureModel is cast to AcwFixtureModelInformation as a new list is built on every
        /// read.
        /// </summary>
        public List<AcwFixtureModelInformation> FixtureModels
        {
            get { EmulatorHub.CommunicationDelay(); return fixtureTypeMap.Values.Cast<AcwFixtureModelInformation>().ToList(); }
        }

        /// <summary>
        /// Lists the modes of every loaded type, not only those used by a patched fixture, since
        /// dummyFixtures is filled from all Type nodes.
        /// </summary>
        public List<AcwFixtureModelModeInformation> FixtureModelModes
        {
            get { EmulatorHub.CommunicationDelay(); return dummyFixtures.Values.ToList(); }
        }

        public void FlashFixture(List<int> fixtureIds, float level, bool on, bool xFade, AcwClientId clientId, AcwOutputStream stream)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void FlipPanAndTilt(AcwClientId clientId, AcwProgrammerIdPair programmerIds, List<int> fixtureIds)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void FreezeFixtureControl(List<int> fixtureIds, int controlId, bool frozen)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void FreezeFixtures(List<int> fixtureIds, bool frozen)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public ActiveFixtureInformation GetActiveFixture(string activeFixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public ActiveFixtureDeviceInformation GetActiveFixtureDevice(string deviceId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public int GetActiveFixturePatchedId(string fixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<AcwFixturePersonalityInformation> GetAllFixtureTypes()
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<DmxAssignment> GetControlDmxChannels(int fixtureId, int controlId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<DmxAssignment> GetDimmerDmxAddresses(int fixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public AcwColour GetFixtureColour(AcwProgrammerIdPair programmerIds, int fixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public FixtureControlFunctionInformation GetFixtureControlFunction(int FixtureId, int ControlId, int FunctionId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<int> GetFixtureControlsRelated(int FixtureId, int ControlId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public DmxAssignment GetFixtureDmxAddress(int FixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public int GetFixtureDmxChannelCount(string Manufacturer, string FixtureName, string Mode)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        List<AcwFixtureExchangeInformation> IFixtures.GetFixtureExchangesCompleted()
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<int> GetFixtureExchangeFailedControls(AcwFixtureExchangeInformation exchange)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public AcwBitmap GetFixtureFunctionSwatch(int fixtureId, int controlId, int functionId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<int> GetFixtureIdsAtIntensityRange(List<int> fixtureIds, float bottomIntensityRange, float topIntensityRange)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<int> GetFixtureIdsWithActivePalette(AcwProgrammerIdPair programmerIds, int paletteId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public string GetFixtureLegend(int FixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<string> GetFixtureManufacturers()
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<string> GetFixtureModes(string Manufacturer, string FixtureName)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<string> GetFixtureNames(string Manufacturer)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public bool GetFixturePanTiltSwapped(int fixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public AcwBitmap GetFixtureSwatch(int swatchId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public AcwFixtureModelInformation GetFixtureModelInfo(int fixtureModelId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public AcwFixtureModelInformation GetFixtureModelInfoForFixtureId(int fixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public AcwUserNumber GetFixtureUserNumber(int FixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }


        public List<int> GetFixturesOfModel(int fixtureModelId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public bool IsDmxRangeClear(DmxAssignment startAddress, int width)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public bool IsPersonalityUpdateAvailable(int fixtureTypeId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public DmxAssignment NextAvailablePatchSlot(DmxAssignment searchStartAddress, int slotWidth)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void ParkFixtures(AcwTransactionToken token, List<int> FixturesIds)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public int PatchActiveFixture(AcwTransactionToken token, string activeFixtureId, DmxAssignment dmxAddress, AcwUserNumber userNumber, string legend)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public int PatchFixture(AcwTransactionToken token, string manufacturerName, string fixtureName, string fixtureMode, DmxAssignment dmxAddress, AcwUserNumber userNumber)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<int> PatchFixtures(AcwTransactionToken token, string manufacturer, string model, string mode, DmxAssignment nextAddress, AcwUserNumber userNumber, int number)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the delay runs; the notification id is not stored.
        /// </summary>
        public void RegisterFixtureNotification(string notificationId)
        {
            EmulatorHub.CommunicationDelay();
        }

        public void RemoveControlDmxChannel(AcwTransactionToken token, int fixtureId, int controlId, DmxAssignment dmxAddress)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void RescanFixtureLibrary()
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetAccelerationSensitivity(float sensitivity)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetAccelerationThresholds(bool enabled, float panThreshold, float tiltTheshold)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureControlFunctionValue(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, AcwRangeValue Value, bool Programmer, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureControlInverted(List<int> fixtureIds, int controlId, bool inverted)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureControlOff(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, bool setOff)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureControlOn(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, bool setOn)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets each fixture's control to its live value moved by the delta (a part of its range,
        /// kept within it), as SetFixtureControlCurrentValue sets a value.
        /// </summary>
        public void SetFixtureControlValueDelta(AcwProgrammerIdPair programmerIds, List<int> FixtureId, int ControlId, float Delta, bool Programmer, AcwClientId clientId)
        {
            // Each fixture starts from its own LiveLevel, so one Delta moves fixtures at different
            // levels by the same amount until a bound is reached.
            EmulatorHub.CommunicationDelay();
            foreach (int fixtureId in FixtureId)
            {
                var value = this.fixtureIdMap[fixtureId].GetControlInformation(ControlId).LiveLevel;
                // The result is clamped to 0..1. For example, 0.9 + 0.25 gives 1.15, which Min
                // brings down to 1, and 0.1 - 0.3 gives -0.2, which Max brings up to 0.
                value.RangeValue.ScaledValue = Math.Min(Math.Max(value.RangeValue.ScaledValue + Delta, 0), 1);
                // An unknown id throws KeyNotFoundException at the lookup above, after the earlier
                // fixtures have already been set.
                this.fixtureIdMap[fixtureId].SetControlValue(ControlId, value, Programmer);
            }
        }

        public void SetFixtureDmxAddress(AcwTransactionToken token, int FixtureId, DmxAssignment dmxAddress)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureIcon(AcwTransactionToken token, int FixtureId, int iconId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureLegend(AcwTransactionToken token, int FixtureId, string Legend)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureHalo(AcwTransactionToken token, int FixtureId, AcwColour newHalo)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureOff(AcwProgrammerIdPair programmerIds, List<int> FixtureId, AcwRecordMask mask)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureOn(AcwProgrammerIdPair programmerIds, List<int> FixtureId, AcwRecordMask mask)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixturePanTiltSwapped(AcwTransactionToken token, List<int> fixtureIds, bool panTiltSwap)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }
        
        public void SetFixtureUserNumber(AcwTransactionToken token, int fixtureId, AcwUserNumber userNumber)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public SetLevelReturn SetLevelIfMatched(
            AcwProgrammerIdPair programmerIds,
            int fixtureId,
            LevelAdjust level,
            bool presetOnly,
            bool zeroedSinceClear,
            bool blind,
            AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }
        
        public void SetPresetLevel(AcwProgrammerIdPair programmerIds, List<FixtureLevel> levels, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void StoreHighlightState(AcwProgrammerIdPair programmerIds, List<int> fixtureIds, AcwRecordMask mask, AcwRecordMask forceGroupsMask, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void StoreLowlightState(AcwProgrammerIdPair programmerIds, List<int> fixtureIds, AcwRecordMask mask, AcwRecordMask forceGroupsMask, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SwopFixture(List<int> fixtureId, bool swopped, AcwClientId clientId, AcwOutputStream stream)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the delay runs, matching RegisterFixtureNotification, as no id was stored to
        /// remove.
        /// </summary>
        public void UnRegisterFixtureNotification(string notificationId)
        {
            EmulatorHub.CommunicationDelay();
        }

        public void UpdatePersonality(AcwTransactionToken token, int fixtureTypeId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void ZeroPresetLevels(List<int> excludeFixtures, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public string GetFixtureNotes(int fixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureNotes(AcwTransactionToken token, int fixtureId, string Notes)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public string GetFixturePersonality(string strManufacturer, string strFixtureName, string strMode)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureControlCurve(List<int> fixtureIds, int controlId, String curve)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void RemoveFixturesFromCue(AcwTransactionToken token, List<int> fixtureIds, int cueId, int playbackId, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void RemoveLimit(List<int> fixtureIds, int controlId, bool upperLimit)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetLimit(List<int> fixtureIds, int controlId, bool upperLimit, float limitValue)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetLimitToCurrent(List<int> fixtureIds, int controlId, bool upperLimit)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetControlOffsetToDifferenceFromPalette(AcwProgrammerIdPair programmerIds, List<int> fixtureIds, int paletteId)
        {
            throw new NotImplementedException();
        }

        public void SetControlOffsetToDifferenceFromLocate(AcwProgrammerIdPair programmerIds, List<int> fixtureIds)
        {
            throw new NotImplementedException();
        }

        public void SetControlOffset(List<int> fixtureIds, int controlId, float offsetValue)
        {
            throw new NotImplementedException();
        }

        public void RemoveControlOffset(List<int> fixtureIds, int controlId)
        {
            throw new NotImplementedException();
        }

        public string GetPersonalityString(int fixtureTypeId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void ResetFixtureTypePath(int fixtureTypeId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void UpdateFixtureModelPath(int fixtureModelId, string path)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public AcwFixtureExchangeInformation GetFixtureExchangeInfo(AcwFixtureExchangeInformation info)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void GetPersonalityControlNameAndChannel(int controlId, string manufacturer, string name, string mode, out string controlName, out int channel)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public AcwFunctionMappingBase GetExchangeControlFunction(AcwExchangeNameInformation typeInfo, int sourceControlId, int sourceFunctionId, int destControlId, int destFunctionId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        AcwFixtureExchangeInformation IFixtures.ResetExchangeMapping(AcwTransactionToken token, AcwExchangeNameInformation exchange)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void RemoveUserMappings(AcwExchangeNameInformation exchangeFixtures)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void FindFixtureModeFinish(int fixtureId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public int FindFixtureModeStart(string manufacturerName, string fixtureName, string fixtureMode, DmxAssignment dmxAddress)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetFixtureDmxAddressFindMode(int FixtureId, DmxAssignment dmxAddress)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }
        public string GetDestinationControlDmxOffset(int fixId, int controlId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void DeleteFixtureExchangeMappingFiles()
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void ResetFixturesBehaviour(List<int> fixtureIds, bool rootBehaviour, AcwRecordMask controlMask)
        {
            throw new NotImplementedException();
        }

        public FixtureControlFunctionInformation GetExchangeControlFunction(string Man, string Name, string Mode, int ControlId, int FunctionId)
        {
            throw new NotImplementedException();
        }

        public List<FixtureControlFunctionInformation> GetExchangeControlFunctions(string Man, string Name, string Mode, int ControlId)
        {
            throw new NotImplementedException();
        }

        public event EventHandler<FixtureContaminationEventArgs> FixtureContamination;

        public void SetFixtureExchangeMapping(AcwTransactionToken token, AcwExchangeNameInformation exchangeFixtures, List<AcwUserMappingBase> userEdits)
        {
            throw new NotImplementedException();
        }

        public string GetExchangeControlName(string Man, string Name, string Mode, int ControlId)
        {
            throw new NotImplementedException();
        }

        public bool IsFixtureControlInverted(int fixtureId, int controlId)
        {
            throw new NotImplementedException();
        }

        public ControlDefaultValues GetExchangeControlLocateValues(AcwExchangeNameInformation nameInfo, int controlId)
        {
            throw new NotImplementedException();
        }

        public List<int> GetFixturesFromDummyFixtureId(int dummyFixtureId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Results follow fixtureIds in order, one entry per id with duplicates included. Each
        /// fixture's controls are requested with AcwRecordMask.All.
        /// </summary>
        public List<FixtureBehaviour> GetFixturesBehaviour(List<int> fixtureIds)
        {
            EmulatorHub.CommunicationDelay();
            // Each fixture's controls as they stand; an unknown id throws KeyNotFoundException.
            return fixtureIds.Select(id => new FixtureBehaviour
            {
                FixtureId = id,
                ControlsBehaviours = this.fixtureIdMap[id].GetControls(AcwRecordMask.All).Select(c => new FixtureControlBehaviour
                {
                    Id = c.Id, Name = c.Name, Group = c.Group, Inverted = c.Inverted, Frozen = c.Frozen,
                    Curve = c.Curve, UpperLimit = c.UpperLimit, LowerLimit = c.LowerLimit, Offset = c.Offset
                }).ToList()
            }).ToList();
        }

        public void SetControlOffsetToDifferenceFromRelease(AcwProgrammerIdPair programmerIds, List<int> fixtureIds)
        {
            throw new NotImplementedException();
        }

        public Dictionary<int, AcwColour> GetFixtureColours(AcwProgrammerIdPair programmerIds, List<int> fixtureIds)
        {
            throw new NotImplementedException();
        }

        public AcwFixtureExchangeInformation SetFixtureExchangeMapping(AcwTransactionToken token, AcwExchangeNameInformation exchangeFixtures, List<AcwUserMappingBase> userEdits, bool applyNow)
        {
            throw new NotImplementedException();
        }

        public AcwFixtureExchangeInformation CancelPendingExchangeMappingEdits(AcwExchangeNameInformation exchangeFixtures)
        {
            throw new NotImplementedException();
        }

        public AcwExchangeFixedPointsSummary GetExchangeRGBValues(AcwExchangeNameInformation exchangeFixtures)
        {
            throw new NotImplementedException();
        }

        public AtlaBaseKey GetFixtureTypeAtlaBaseKey(int typeId, string mode)
        {
            throw new NotImplementedException();
        }

        public void SetFixtureControlEffectBlocked(AcwTransactionToken token, AcwProgrammerIdPair programmerIds,
            List<int> fixtureIds, int controlId, bool block)
        {
            throw new NotImplementedException();
        }

        public string GetFixtureControlName(int controlId)
        {
            throw new NotImplementedException();
        }

        public bool Verify()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Looks the mode up by its ModelModeId. A mode id not among the loaded types throws
        /// KeyNotFoundException.
        /// </summary>
        public AcwFixtureModelModeInformation GetFixtureModelModeInfo(int fixtureTypeModeId)
        {
            EmulatorHub.CommunicationDelay();
            return this.dummyFixtures[fixtureTypeModeId];
        }

        /// <summary>
        /// Makes two lookups: the fixture by id, then its FixtureModelModeId.ModelModeId in
        /// dummyFixtures. A missing key at either step throws KeyNotFoundException, so the
        /// instance's mode must belong to a type read in the same Load.
        /// </summary>
        public AcwFixtureModelModeInformation GetFixtureModelModeInfoForFixtureId(int fixtureId)
        {
            EmulatorHub.CommunicationDelay();
            return this.dummyFixtures[this.fixtureIdMap[fixtureId].FixtureModelModeId.ModelModeId];
        }

        public void ExchangeFixtures(AcwTransactionToken token, Dictionary<int, DmxAssignment> fixturesWithAddresses, string manufacturerName, string fixtureName,
            string fixtureMode, bool isPersonalityUpdate)
        {
            throw new NotImplementedException();
        }

        public void RepatchFixtures(AcwTransactionToken token, Dictionary<int, DmxAssignment> addresses)
        {
            throw new NotImplementedException();
        }

        public void LogTestOTronState(int fixtureId, int controlId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<int> GetFixtureCellsOrdered(int fixtureId)
        {
            throw new NotImplementedException();
        }

        public AcwColour GetFixtureCueColourCached(int fixtureId, int cueId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Same rule as GetFixture: an unknown id throws KeyNotFoundException.
        /// </summary>
        public IEnumerable<FixtureInformation> GetFixtures(IEnumerable<int> fixtureIds)
        {
            EmulatorHub.CommunicationDelay();
            // ToList runs the lookups at once, so the delay and any missing-id error happen inside
            // this call rather than later, when the caller enumerates the result.
            return fixtureIds.Select(id => (FixtureInformation)this.fixtureIdMap[id]).ToList();
        }

        public Dictionary<int, int> CopyFixtures(AcwTransactionToken token, IEnumerable<int> sourceFixtureId, bool copyLegend)
        {
            throw new NotImplementedException();
        }

        public void DeleteFixtures(AcwTransactionToken token, IEnumerable<int> fixtureIds)
        {
            throw new NotImplementedException();
        }

        public bool DoesSynergyPersonalityExist()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<ActiveFixtureInformation> GetActiveFixtures(IEnumerable<string> activeFixtureId)
        {
            throw new NotImplementedException();
        }

        public List<AcwFixturePersonalityInformation> GetAllPersonalities()
        {
            throw new NotImplementedException();
        }

        public AcwRecordMask GetAvailableControlGroups(IEnumerable<int> fixtures)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<string> GetModesOfFixture(string manufacturer, string model)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<AcwFixturePersonalityInformation> GetPersonalityInformation(string manufacturer, string model)
        {
            throw new NotImplementedException();
        }

        public AcwBitmap GetPersonalityThumbnail(string manufacturer, string model)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<int> ParkFixturesInDmxRange(AcwTransactionToken token, IEnumerable<DmxAssignment> addresses, int width)
        {
            throw new NotImplementedException();
        }

        public void SetFixtureControlxFade(AcwProgrammerIdPair programmerIds, IEnumerable<int> fixtureIds, int controlId, bool xFadeOn)
        {
            throw new NotImplementedException();
        }

        public List<AcwFixtureModelInformation> FixtureModelsIncludingNonPatched
        {
            get { throw new NotImplementedException(); }
        }

        public int GlobalFixtureId
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
}
