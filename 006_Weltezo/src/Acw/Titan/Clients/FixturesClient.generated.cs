/*
 * Gives callers the fixture service contract IFixtures as a class. Every property and method
 * passes its arguments unchanged to the Channel of the AcwSessionClientBase base and returns
 * whatever the channel returns. The only state this class sets is the binding and endpoint stored
 * by one constructor. Channel creation, session handling and lifetime stay with the base class.
 * Because every member is virtual, a derived class or test double can replace any single call and
 * keep the rest. The CallbackBehavior attribute lets WCF dispatch callbacks on several threads at
 * once, not marshalled onto a captured synchronization context such as a UI thread, and
 * DebuggerStepThrough makes the debugger step over these forwarding members.
 */
namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// Every member forwards straight to the service channel with no local caching, validation or
    /// retry, so each property read and method call is a separate round trip and can throw any WCF
    /// communication or fault exception.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ServiceModel.CallbackBehavior(ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class FixturesClient : Weltezo.Acw.AcwSessionClientBase<IFixtures>, IFixtures
    {
        /// <summary>
        /// The binding and endpoint are only stored here; they take effect when the base class
        /// builds the channel, so they must be set before the first member is used.
        /// </summary>
        public FixturesClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            // Both arguments are assigned as given with no null check, so a null binding or
            // endpoint passes straight into the base class members.
            this.ChannelBinding = binding;
            // WCF requires the endpoint address scheme to match the binding, for example a net.tcp
            // address with a NetTcpBinding, or it throws when the channel is created.
            this.Endpoint = endpoint;
        }
        /// <summary>
        /// Leaves binding and endpoint unset, so the base class must supply them from elsewhere
        /// before any call succeeds.
        /// </summary>
        public FixturesClient()
        {
        }
        /// <summary>
        /// Each read fetches a fresh list from the service; read it once into a local rather than
        /// indexing the property in a loop.
        /// </summary>
        public virtual System.Collections.Generic.List<FixtureInformation> Fixtures
        {
            get
            {
                // The property has a getter only, so the fixture list can't be replaced through
                // it; fixtures are added, moved or removed through the methods that take a
                // transaction token.
                return Channel.Fixtures;
            }
        }
        /// <summary>
        /// Fetched from the service on every read, so callers checking many addresses should read
        /// it once.
        /// </summary>
        public virtual int MaxDmxAddress
        {
            get
            {
                // A caller can compare a candidate address with this value and MaxDmxUniverse
                // before patching. Nothing in this class makes that check, so an out-of-range
                // DmxAssignment reaches the service unchanged.
                return Channel.MaxDmxAddress;
            }
        }
        public virtual int MaxDmxUniverse
        {
            get
            {
                // This is read separately from MaxDmxAddress, so the two values come from two
                // calls and need not reflect the same moment if the show changes between them.
                return Channel.MaxDmxUniverse;
            }
        }
        public virtual System.Collections.Generic.List<ActiveFixtureDeviceInformation> ConnectedActiveFixtureDevices
        {
            get
            {
                // Fetches the whole connected-device list in one call, whereas
                // GetActiveFixtureDevice fetches a single device by its string id.
                return Channel.ConnectedActiveFixtureDevices;
            }
        }
        public virtual System.Collections.Generic.List<AcwFixtureModelInformation> FixtureModels
        {
            get
            {
                // This and FixtureModelsIncludingNonPatched are two separate service operations,
                // so switching between them changes which list the service builds, not a filter
                // applied here.
                return Channel.FixtureModels;
            }
        }
        /// <summary>
        /// Kept apart from FixtureModels so callers can choose whether models with no patched
        /// fixture are included.
        /// </summary>
        public virtual System.Collections.Generic.List<AcwFixtureModelInformation> FixtureModelsIncludingNonPatched
        {
            get
            {
                return Channel.FixtureModelsIncludingNonPatched;
            }
        }
        public virtual System.Collections.Generic.List<AcwFixtureModelModeInformation> FixtureModelModes
        {
            get
            {
                // Mode information comes as its own list. GetFixtureModelModeInfo and
                // GetFixtureModelModeInfoForFixtureId return a single entry, looked up by mode id
                // or by fixture id.
                return Channel.FixtureModelModes;
            }
        }
        public virtual int GlobalFixtureId
        {
            get
            {
                // Like the other getters, this holds no copy, so two reads can differ if the show
                // changes between them.
                return Channel.GlobalFixtureId;
            }
        }
        public virtual ActiveFixtureDeviceInformation GetActiveFixtureDevice(string deviceId)
        {
            // deviceId is forwarded as given. A null or unknown id gets whatever the service
            // returns or throws, since nothing here checks it.
            return Channel.GetActiveFixtureDevice(deviceId);
        }
        public virtual System.Collections.Generic.IEnumerable<ActiveFixtureInformation> GetActiveFixtures(System.Collections.Generic.IEnumerable<string> activeFixtureId)
        {
            // The ids travel as one IEnumerable argument. If the caller passes a lazy query, WCF
            // enumerates it when serializing the request, so any side effects in it run at call
            // time.
            return Channel.GetActiveFixtures(activeFixtureId);
        }
        /// <summary>
        /// Methods taking a transaction token change show data and belong to that transaction; the
        /// returned int is whatever identifier the service reports back.
        /// </summary>
        public virtual int PatchActiveFixture(AcwTransactionToken token, string activeFixtureId, Weltezo.Acw.DmxAssignment dmxAddress, AcwUserNumber userNumber, string legend)
        {
            // dmxAddress has the same DmxAssignment type that NextAvailablePatchSlot returns and
            // IsDmxRangeClear takes, so a free slot found there can be passed straight in.
            return Channel.PatchActiveFixture(token, activeFixtureId, dmxAddress, userNumber, legend);
        }
        public virtual void AssignActiveFixture(AcwTransactionToken token, int fixtureId, string activeFixtureId)
        {
            // Unlike PatchActiveFixture, this pairs a numeric fixture id with the string
            // active-fixture id and returns nothing, so a failure shows only as an exception.
            Channel.AssignActiveFixture(token, fixtureId, activeFixtureId);
        }
        public virtual int GetActiveFixturePatchedId(string fixtureId)
        {
            // Maps a string id to an int id, whereas AssignActiveFixture takes the int as an
            // input.
            return Channel.GetActiveFixturePatchedId(fixtureId);
        }
        /// <summary>
        /// Calls in this group take no transaction token, so they are not grouped with token-based
        /// edits.
        /// </summary>
        public virtual void SetFixtureControlCurve(System.Collections.Generic.List<int> fixtureIds, int controlId, string curve)
        {
               Channel.SetFixtureControlCurve(fixtureIds, controlId, curve);
        }
        public virtual void SetLimitToCurrent(System.Collections.Generic.List<int> fixtureIds, int controlId, bool upperLimit)
        {
               // upperLimit picks which bound is meant. SetLimit and RemoveLimit take the same
               // flag in the same position, so one bool value names the same bound in all three
               // calls.
               Channel.SetLimitToCurrent(fixtureIds, controlId, upperLimit);
        }
        public virtual void SetLimit(System.Collections.Generic.List<int> fixtureIds, int controlId, bool upperLimit, float limitValue)
        {
               // limitValue is a float passed unchanged. Nothing here clamps it or compares it
               // with the other limit.
               Channel.SetLimit(fixtureIds, controlId, upperLimit, limitValue);
        }
        public virtual void RemoveLimit(System.Collections.Generic.List<int> fixtureIds, int controlId, bool upperLimit)
        {
               Channel.RemoveLimit(fixtureIds, controlId, upperLimit);
        }
        public virtual void SetControlOffsetToDifferenceFromPalette(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> fixtureIds, int paletteId)
        {
               // The three SetControlOffsetToDifferenceFrom methods share programmerIds and
               // fixtureIds and differ in the reference named in the method. Only this one takes a
               // paletteId.
               Channel.SetControlOffsetToDifferenceFromPalette(programmerIds, fixtureIds, paletteId);
        }
        public virtual void SetControlOffsetToDifferenceFromLocate(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> fixtureIds)
        {
               Channel.SetControlOffsetToDifferenceFromLocate(programmerIds, fixtureIds);
        }
        public virtual void SetControlOffsetToDifferenceFromRelease(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> fixtureIds)
        {
               Channel.SetControlOffsetToDifferenceFromRelease(programmerIds, fixtureIds);
        }
        public virtual void SetControlOffset(System.Collections.Generic.List<int> fixtureIds, int controlId, float offsetValue)
        {
               // Sets an explicit offset for one control id, and RemoveControlOffset clears it for
               // the same fixtures and control. Neither takes a programmer pair.
               Channel.SetControlOffset(fixtureIds, controlId, offsetValue);
        }
        public virtual void RemoveControlOffset(System.Collections.Generic.List<int> fixtureIds, int controlId)
        {
               Channel.RemoveControlOffset(fixtureIds, controlId);
        }
        public virtual void ResetFixturesBehaviour(System.Collections.Generic.List<int> fixtureIds, bool rootBehaviour, AcwRecordMask controlMask)
        {
               // controlMask is the same AcwRecordMask type that GetAvailableControlGroups
               // returns, so a mask read there can be passed here.
               Channel.ResetFixturesBehaviour(fixtureIds, rootBehaviour, controlMask);
        }
        public virtual void DeleteFixtureExchangeMappingFiles()
        {
            // Takes no arguments and returns nothing, so the caller learns of a failure only
            // through an exception.
            Channel.DeleteFixtureExchangeMappingFiles();
        }
        public virtual System.Collections.Generic.List<int> GetFixturesFromDummyFixtureId(int dummyFixtureId)
        {
            return Channel.GetFixturesFromDummyFixtureId(dummyFixtureId);
        }
        public virtual bool IsPersonalityUpdateAvailable(int fixtureTypeId)
        {
            // The answer can be stale by the time UpdatePersonality runs, since the check and the
            // update are separate calls.
            return Channel.IsPersonalityUpdateAvailable(fixtureTypeId);
        }
        public virtual string GetPersonalityString(int fixtureTypeId)
        {
            return Channel.GetPersonalityString(fixtureTypeId);
        }
        public virtual void UpdatePersonality(AcwTransactionToken token, int fixtureTypeId)
        {
               // Of the three personality calls keyed on fixtureTypeId, only this one takes a
               // transaction token, so only this one is part of an edit.
               Channel.UpdatePersonality(token, fixtureTypeId);
        }
        public virtual void RescanFixtureLibrary()
        {
            Channel.RescanFixtureLibrary();
        }
        public virtual Weltezo.Acw.AcwColour GetFixtureColour(AcwProgrammerIdPair programmerIds, int fixtureId)
        {
            return Channel.GetFixtureColour(programmerIds, fixtureId);
        }
        public virtual System.Collections.Generic.Dictionary<int, Weltezo.Acw.AcwColour> GetFixtureColours(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> fixtureIds)
        {
            // The dictionary is keyed by int. Read it with TryGetValue, because the indexer throws
            // KeyNotFoundException for any requested id missing from the reply.
            return Channel.GetFixtureColours(programmerIds, fixtureIds);
        }
        /// <summary>
        /// Start and finish are a pair: the id returned here is the one to pass to
        /// FindFixtureModeFinish when the search ends.
        /// </summary>
        public virtual int FindFixtureModeStart(string manufacturerName, string fixtureName, string fixtureMode, Weltezo.Acw.DmxAssignment dmxAddress)
        {
            // The manufacturer, name and mode strings are the same triple taken by PatchFixture
            // and GetFixtureDmxChannelCount.
            return Channel.FindFixtureModeStart(manufacturerName, fixtureName, fixtureMode, dmxAddress);
        }
        /// <summary>
        /// Call with the id returned by FindFixtureModeStart so the service can end that search.
        /// </summary>
        public virtual void FindFixtureModeFinish(int fixtureId)
        {
               Channel.FindFixtureModeFinish(fixtureId);
        }
        public virtual System.Collections.Generic.List<FixtureBehaviour> GetFixturesBehaviour(System.Collections.Generic.List<int> fixtureIds)
        {
            return Channel.GetFixturesBehaviour(fixtureIds);
        }
        public virtual bool Verify()
        {
            // Takes no argument and returns a single bool. This wrapper adds nothing to the check.
            return Channel.Verify();
        }
        public virtual AcwFixtureModelInformation GetFixtureModelInfo(int fixtureModelId)
        {
            // Two routes lead to the same model information type: by model id here, and by fixture
            // id in GetFixtureModelInfoForFixtureId.
            return Channel.GetFixtureModelInfo(fixtureModelId);
        }
        public virtual AcwFixtureModelInformation GetFixtureModelInfoForFixtureId(int fixtureId)
        {
            return Channel.GetFixtureModelInfoForFixtureId(fixtureId);
        }
        public virtual System.Collections.Generic.List<int> GetFixturesOfModel(int fixtureModelId)
        {
            // Returns the ids as List<int>, the type the list-based setters such as
            // SetFixtureControlInverted take as fixtureIds.
            return Channel.GetFixturesOfModel(fixtureModelId);
        }
        public virtual AcwFixtureModelModeInformation GetFixtureModelModeInfo(int fixtureTypeModeId)
        {
            // Looks up by mode id, while GetFixtureModelModeInfoForFixtureId reaches the same type
            // from a fixture id.
            return Channel.GetFixtureModelModeInfo(fixtureTypeModeId);
        }
        public virtual AcwFixtureModelModeInformation GetFixtureModelModeInfoForFixtureId(int fixtureId)
        {
            return Channel.GetFixtureModelModeInfoForFixtureId(fixtureId);
        }
        public virtual void LogTestOTronState(int fixtureId, int controlId)
        {
               Channel.LogTestOTronState(fixtureId, controlId);
        }
        public virtual System.Collections.Generic.IEnumerable<int> GetFixtureCellsOrdered(int fixtureId)
        {
            return Channel.GetFixtureCellsOrdered(fixtureId);
        }
        public virtual Weltezo.Acw.AcwColour GetFixtureCueColourCached(int fixtureId, int cueId)
        {
            // Whatever the name says about caching, this wrapper keeps nothing and still calls the
            // channel each time.
            return Channel.GetFixtureCueColourCached(fixtureId, cueId);
        }
        public virtual System.Collections.Generic.IEnumerable<string> GetModesOfFixture(string manufacturer, string model)
        {
            // Returns mode names as strings, the same type PatchFixture and FindFixtureModeStart
            // take for their mode argument.
            return Channel.GetModesOfFixture(manufacturer, model);
        }
        public virtual void SetFixtureControlxFade(AcwProgrammerIdPair programmerIds, System.Collections.Generic.IEnumerable<int> fixtureIds, int controlId, bool xFadeOn)
        {
               // fixtureIds is an IEnumerable<int> here rather than a List, so any sequence is
               // accepted. It is enumerated when the request is serialized.
               Channel.SetFixtureControlxFade(programmerIds, fixtureIds, controlId, xFadeOn);
        }
        public virtual bool DoesSynergyPersonalityExist()
        {
            return Channel.DoesSynergyPersonalityExist();
        }
        /// <summary>
        /// The width is the number of consecutive channels the slot must hold, counted from the
        /// search start.
        /// </summary>
        public virtual Weltezo.Acw.DmxAssignment NextAvailablePatchSlot(Weltezo.Acw.DmxAssignment searchStartAddress, int slotWidth)
        {
            // IsDmxRangeClear and DoesDmxAddressRangeCrossUniverseBoundary take the same
            // start-plus-width form, so a found slot can be checked again with the same width
            // before patching.
            return Channel.NextAvailablePatchSlot(searchStartAddress, slotWidth);
        }
        public virtual System.Collections.Generic.List<int> DmxRangeUsage(Weltezo.Acw.DmxAssignment startAddress, Weltezo.Acw.DmxAssignment endAddress, bool returnSuperId)
        {
            // Unlike the width-based checks, this takes an explicit start and end address.
            // returnSuperId changes what kind of id fills the returned list, so read the list with
            // the flag that was passed.
            return Channel.DmxRangeUsage(startAddress, endAddress, returnSuperId);
        }
        /// <summary>
        /// Start address and width together describe the channel range to test.
        /// </summary>
        public virtual bool IsDmxRangeClear(Weltezo.Acw.DmxAssignment startAddress, int width)
        {
            return Channel.IsDmxRangeClear(startAddress, width);
        }
        /// <summary>
        /// Lets a caller reject a patch whose channels would run past the end of one universe into
        /// the next.
        /// </summary>
        public virtual bool DoesDmxAddressRangeCrossUniverseBoundary(Weltezo.Acw.DmxAssignment startAddress, int width)
        {
            return Channel.DoesDmxAddressRangeCrossUniverseBoundary(startAddress, width);
        }
        public virtual FixtureExists DoesFixtureExist(int fixtureId)
        {
            // Returns a FixtureExists value rather than a bool, so check its members instead of
            // assuming a plain yes or no.
            return Channel.DoesFixtureExist(fixtureId);
        }
        public virtual FixtureInformation GetFixture(int fixtureId)
        {
            return Channel.GetFixture(fixtureId);
        }
        public virtual System.Collections.Generic.IEnumerable<FixtureInformation> GetFixtures(System.Collections.Generic.IEnumerable<int> fixtureIds)
        {
            // One call with many ids replaces a loop of GetFixture calls, saving a round trip per
            // fixture.
            return Channel.GetFixtures(fixtureIds);
        }
        public virtual FixtureInformation GetFixtureFromUserNumber(AcwUserNumber userNumber)
        {
            return Channel.GetFixtureFromUserNumber(userNumber);
        }
        public virtual System.Collections.Generic.List<int> GetFixtureIdsFromUserNumbers(System.Collections.Generic.List<AcwUserNumber> userNumbers)
        {
            // The List form resolves many user numbers per call. GetFixtureFromUserNumber handles
            // one and returns the full fixture information.
            return Channel.GetFixtureIdsFromUserNumbers(userNumbers);
        }
        public virtual System.Collections.Generic.List<int> GetFixtureIdsWithActivePalette(AcwProgrammerIdPair programmerIds, int paletteId)
        {
            return Channel.GetFixtureIdsWithActivePalette(programmerIds, paletteId);
        }
        public virtual System.Collections.Generic.List<int> GetFixtureIdsAtIntensityRange(System.Collections.Generic.List<int> fixtureIds, float bottomIntensityRange, float topIntensityRange)
        {
            // The two floats are passed without checking that the bottom value is not above the
            // top value.
            return Channel.GetFixtureIdsAtIntensityRange(fixtureIds, bottomIntensityRange, topIntensityRange);
        }
        public virtual bool DoesUserNumberExist(AcwUserNumber userNumber)
        {
            // The answer can go stale before a following SetFixtureUserNumber call, since the two
            // are separate calls.
            return Channel.DoesUserNumberExist(userNumber);
        }
        public virtual string GetFixturePersonality(string strManufacturer, string strFixtureName, string strMode)
        {
            return Channel.GetFixturePersonality(strManufacturer, strFixtureName, strMode);
        }
        public virtual int PatchFixture(AcwTransactionToken token, string manufacturerName, string fixtureName, string fixtureMode, Weltezo.Acw.DmxAssignment dmxAddress, AcwUserNumber userNumber)
        {
            // Returns one int for one fixture. PatchFixtures below takes a count and returns a
            // list.
            return Channel.PatchFixture(token, manufacturerName, fixtureName, fixtureMode, dmxAddress, userNumber);
        }
        public virtual System.Collections.Generic.List<int> PatchFixtures(AcwTransactionToken token, string manufacturer, string model, string mode, Weltezo.Acw.DmxAssignment nextAddress, AcwUserNumber userNumber, int number)
        {
            // nextAddress and userNumber are passed once as starting values, and nothing here
            // advances them for each of the number fixtures.
            return Channel.PatchFixtures(token, manufacturer, model, mode, nextAddress, userNumber, number);
        }
        public virtual void ExchangeFixtures(AcwTransactionToken token, System.Collections.Generic.Dictionary<int, Weltezo.Acw.DmxAssignment> fixturesWithAddresses, string fixtureManufacturer, string fixtureName, string fixtureMode, bool isPersonalityUpdate)
        {
               // Each dictionary key is a fixture id and can appear only once, because Dictionary
               // keys are unique. The manufacturer, name and mode strings apply to every entry
               // together.
               Channel.ExchangeFixtures(token, fixturesWithAddresses, fixtureManufacturer, fixtureName, fixtureMode, isPersonalityUpdate);
        }
        public virtual System.Collections.Generic.List<AcwFixtureExchangeInformation> GetFixtureExchangesCompleted()
        {
            return Channel.GetFixtureExchangesCompleted();
        }
        public virtual AcwFixtureExchangeInformation SetFixtureExchangeMapping(AcwTransactionToken token, AcwExchangeNameInformation exchangeFixtures, System.Collections.Generic.List<AcwUserMappingBase> userEdits, bool applyNow)
        {
            // This and ResetExchangeMapping take a transaction token, unlike
            // CancelPendingExchangeMappingEdits. All three return an
            // AcwFixtureExchangeInformation.
            return Channel.SetFixtureExchangeMapping(token, exchangeFixtures, userEdits, applyNow);
        }
        public virtual AcwFixtureExchangeInformation CancelPendingExchangeMappingEdits(AcwExchangeNameInformation exchangeFixtures)
        {
            return Channel.CancelPendingExchangeMappingEdits(exchangeFixtures);
        }
        public virtual AcwFixtureExchangeInformation ResetExchangeMapping(AcwTransactionToken token, AcwExchangeNameInformation exchange)
        {
            return Channel.ResetExchangeMapping(token, exchange);
        }
        /// <summary>
        /// The returned dictionary pairs each source fixture id with the id the service gives its
        /// copy.
        /// </summary>
        public virtual System.Collections.Generic.Dictionary<int, int> CopyFixtures(AcwTransactionToken token, System.Collections.Generic.IEnumerable<int> sourceFixtureId, bool copyLegend)
        {
            return Channel.CopyFixtures(token, sourceFixtureId, copyLegend);
        }
        public virtual void DeleteFixtures(AcwTransactionToken token, System.Collections.Generic.IEnumerable<int> fixtureIds)
        {
               // Takes the ids as IEnumerable<int> and returns nothing, so the caller gets no list
               // of what was removed.
               Channel.DeleteFixtures(token, fixtureIds);
        }
        public virtual void AssignPendingDimmerAddress(AcwTransactionToken token, int fixtureId, Weltezo.Acw.DmxAssignment dmxAddress)
        {
               Channel.AssignPendingDimmerAddress(token, fixtureId, dmxAddress);
        }
        public virtual void AddControlDmxChannel(AcwTransactionToken token, int fixtureId, int controlId, Weltezo.Acw.DmxAssignment dmxAddress)
        {
               // Add and Remove take the same fixture, control and address triple, so a remove
               // names the exact address given earlier. GetControlDmxChannels lists the current
               // addresses.
               Channel.AddControlDmxChannel(token, fixtureId, controlId, dmxAddress);
        }
        public virtual void RemoveControlDmxChannel(AcwTransactionToken token, int fixtureId, int controlId, Weltezo.Acw.DmxAssignment dmxAddress)
        {
               Channel.RemoveControlDmxChannel(token, fixtureId, controlId, dmxAddress);
        }
        public virtual System.Collections.Generic.List<Weltezo.Acw.DmxAssignment> GetControlDmxChannels(int fixtureId, int controlId)
        {
            return Channel.GetControlDmxChannels(fixtureId, controlId);
        }
        public virtual System.Collections.Generic.List<Weltezo.Acw.DmxAssignment> GetDimmerDmxAddresses(int fixtureId)
        {
            return Channel.GetDimmerDmxAddresses(fixtureId);
        }
        public virtual void SetPresetLevel(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<FixtureLevel> levels, AcwClientId clientId)
        {
               // clientId is passed here and also to SetLevelIfMatched and ZeroPresetLevels. No
               // transaction token is involved.
               Channel.SetPresetLevel(programmerIds, levels, clientId);
        }
        public virtual SetLevelReturn SetLevelIfMatched(AcwProgrammerIdPair programmerIds, int fixtureId, Weltezo.Menus.Maths.LevelAdjust level, bool presetOnly, bool zeroedSinceClear, bool blind, AcwClientId clientId)
        {
            // Returns a SetLevelReturn rather than void, so the outcome is visible. presetOnly,
            // zeroedSinceClear and blind share a type and must be passed in this exact order,
            // because swapping them still compiles.
            return Channel.SetLevelIfMatched(programmerIds, fixtureId, level, presetOnly, zeroedSinceClear, blind, clientId);
        }
        public virtual void ZeroPresetLevels(System.Collections.Generic.List<int> excludeFixtures, AcwClientId clientId)
        {
               // Unlike SetPresetLevel, no programmer pair is passed. The ids given are the ones
               // to exclude.
               Channel.ZeroPresetLevels(excludeFixtures, clientId);
        }
        public virtual void FlashFixture(System.Collections.Generic.List<int> fixtureIds, float level, bool on, bool xFade, AcwClientId clientId, AcwOutputStream stream)
        {
               // The same method is called with on true or false. Nothing here tracks which
               // fixtures are currently flashed.
               Channel.FlashFixture(fixtureIds, level, on, xFade, clientId, stream);
        }
        public virtual void SwopFixture(System.Collections.Generic.List<int> fixtureIds, bool swopped, AcwClientId clientId, AcwOutputStream stream)
        {
               // swopped is forwarded each call. Nothing here keeps a record of the swop state.
               Channel.SwopFixture(fixtureIds, swopped, clientId, stream);
        }
        public virtual System.Collections.Generic.List<AcwFixturePersonalityInformation> GetAllPersonalities()
        {
            // Fetches every personality in one list, while GetPersonalityInformation narrows the
            // request by manufacturer and model.
            return Channel.GetAllPersonalities();
        }
        public virtual System.Collections.Generic.IEnumerable<AcwFixturePersonalityInformation> GetPersonalityInformation(string manufacturer, string model)
        {
            return Channel.GetPersonalityInformation(manufacturer, model);
        }
        public virtual AcwBitmap GetPersonalityThumbnail(string manufacturer, string model)
        {
            return Channel.GetPersonalityThumbnail(manufacturer, model);
        }
        public virtual void SetFixtureNotes(AcwTransactionToken token, int fixtureId, string Notes)
        {
               // Notes, legend, icon and halo each change one field of one fixture under a token,
               // so changing several fields means one call per field.
               Channel.SetFixtureNotes(token, fixtureId, Notes);
        }
        public virtual void SetFixtureLegend(AcwTransactionToken token, int FixtureId, string Legend)
        {
               Channel.SetFixtureLegend(token, FixtureId, Legend);
        }
        public virtual void SetFixtureIcon(AcwTransactionToken token, int FixtureId, int iconId)
        {
               Channel.SetFixtureIcon(token, FixtureId, iconId);
        }
        public virtual void SetFixtureHalo(AcwTransactionToken token, int fixtureId, Weltezo.Acw.AcwColour newHalo)
        {
               Channel.SetFixtureHalo(token, fixtureId, newHalo);
        }
        public virtual AcwUserNumber GetNextAvailableFixtureNumber(AcwUserNumber StartFrom)
        {
            // This only looks a number up and reserves nothing here. The number is applied by a
            // later SetFixtureUserNumber or SetFixtureUserNumbers call.
            return Channel.GetNextAvailableFixtureNumber(StartFrom);
        }
        public virtual void SetFixtureUserNumber(AcwTransactionToken token, int fixtureId, AcwUserNumber userNumber)
        {
               Channel.SetFixtureUserNumber(token, fixtureId, userNumber);
        }
        public virtual void SetFixtureUserNumbers(AcwTransactionToken token, System.Collections.Generic.Dictionary<int, AcwUserNumber> idToUserNumber)
        {
               // The dictionary is keyed by fixture id, so each fixture can appear only once per
               // call.
               Channel.SetFixtureUserNumbers(token, idToUserNumber);
        }
        /// <summary>
        /// start is passed by reference, so the service may move it; reuse the updated value when
        /// mapping the next batch to keep numbers sequential.
        /// </summary>
        public virtual System.Collections.Generic.Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(System.Collections.Generic.IEnumerable<int> ids, System.Collections.Generic.HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first)
        {
            // The ref argument is sent to the service and the value it returns is written back
            // into start.
            return Channel.GetSequentialUserNumberMapping(ids, idsToIgnore, ref start, first);
        }
        public virtual int GetFixtureDmxChannelCount(string Manufacturer, string FixtureName, string Mode)
        {
            // Returns an int width for a manufacturer, name and mode triple. The width can be
            // passed to IsDmxRangeClear or NextAvailablePatchSlot.
            return Channel.GetFixtureDmxChannelCount(Manufacturer, FixtureName, Mode);
        }
        public virtual bool GetFixturePanTiltSwapped(int fixtureId)
        {
            return Channel.GetFixturePanTiltSwapped(fixtureId);
        }
        public virtual void SetFixturePanTiltSwapped(AcwTransactionToken token, System.Collections.Generic.List<int> fixtureIds, bool panTiltSwap)
        {
               // The getter takes one fixture while this setter takes a list and a token, so
               // reading back a bulk change takes one call per fixture.
               Channel.SetFixturePanTiltSwapped(token, fixtureIds, panTiltSwap);
        }
        public virtual Weltezo.Acw.DmxAssignment GetFixtureDmxAddress(int FixtureId)
        {
            return Channel.GetFixtureDmxAddress(FixtureId);
        }
        public virtual void SetFixtureDmxAddress(AcwTransactionToken token, int FixtureId, Weltezo.Acw.DmxAssignment dmxAddress)
        {
               // Single-fixture form of RepatchFixtures, with the same token and DmxAssignment
               // types.
               Channel.SetFixtureDmxAddress(token, FixtureId, dmxAddress);
        }
        /// <summary>
        /// Each fixture id is mapped to its new address, so all moves go in a single call under one
        /// token.
        /// </summary>
        public virtual void RepatchFixtures(AcwTransactionToken token, System.Collections.Generic.Dictionary<int, Weltezo.Acw.DmxAssignment> addresses)
        {
               // For example, a dictionary {12: addrA, 13: addrB} moves fixtures 12 and 13 in one
               // call. Unique keys mean a fixture can't be given two addresses in one request.
               Channel.RepatchFixtures(token, addresses);
        }
        public virtual void ParkFixtures(AcwTransactionToken token, System.Collections.Generic.List<int> FixturesIds)
        {
               // Selects fixtures by id, whereas ParkFixturesInDmxRange selects them by address
               // range and reports which ones it parked.
               Channel.ParkFixtures(token, FixturesIds);
        }
        /// <summary>
        /// Returns the ids of the fixtures that were parked, which the caller may need in order to
        /// repatch them later.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<int> ParkFixturesInDmxRange(AcwTransactionToken token, System.Collections.Generic.IEnumerable<Weltezo.Acw.DmxAssignment> addresses, int width)
        {
            return Channel.ParkFixturesInDmxRange(token, addresses, width);
        }
        public virtual void FreezeFixtures(System.Collections.Generic.List<int> fixtureIds, bool frozen)
        {
               // frozen sets the state in either direction. FreezeFixtureControl does the same for
               // one control id, and neither takes a token.
               Channel.FreezeFixtures(fixtureIds, frozen);
        }
        public virtual void FreezeFixtureControl(System.Collections.Generic.List<int> fixtureIds, int controlId, bool frozen)
        {
               Channel.FreezeFixtureControl(fixtureIds, controlId, frozen);
        }
        public virtual void SetFixtureControlEffectBlocked(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> fixtureIds, int controlId, bool block)
        {
               // Of all the methods here, this is the only one that takes both a transaction token
               // and a programmer pair.
               Channel.SetFixtureControlEffectBlocked(token, programmerIds, fixtureIds, controlId, block);
        }
        public virtual System.Collections.Generic.List<FixtureControlInformation> GetFixtureControls(int fixtureId, AcwRecordMask group)
        {
            return Channel.GetFixtureControls(fixtureId, group);
        }
        public virtual AcwRecordMask GetAvailableControlGroups(System.Collections.Generic.IEnumerable<int> fixtures)
        {
            // The returned AcwRecordMask is the type GetFixtureControls takes as its group
            // argument.
            return Channel.GetAvailableControlGroups(fixtures);
        }
        public virtual FixtureControlInformation GetFixtureControl(int FixtureId, int ControlId)
        {
            return Channel.GetFixtureControl(FixtureId, ControlId);
        }
        public virtual System.Collections.Generic.List<FixtureControlFunctionInformation> GetFixtureControlFunctions(int FixtureId, int ControlId, bool UseCurrentControlCondition)
        {
            // GetFixtureControlFunctionsAll takes no control id and returns a list of
            // FixtureControlFunctionsList for the fixture in one call.
            return Channel.GetFixtureControlFunctions(FixtureId, ControlId, UseCurrentControlCondition);
        }
        public virtual System.Collections.Generic.List<FixtureControlFunctionsList> GetFixtureControlFunctionsAll(int FixtureId, bool UseCurrentControlCondition)
        {
            return Channel.GetFixtureControlFunctionsAll(FixtureId, UseCurrentControlCondition);
        }
        public virtual FixtureControlFunctionInformation GetFixtureControlFunction(int FixtureId, int ControlId, int FunctionId)
        {
            return Channel.GetFixtureControlFunction(FixtureId, ControlId, FunctionId);
        }
        public virtual AcwBitmap GetFixtureSwatch(int swatchId)
        {
            return Channel.GetFixtureSwatch(swatchId);
        }
        public virtual string GetFixtureControlName(int controlId)
        {
            return Channel.GetFixtureControlName(controlId);
        }
        /// <summary>
        /// The FixtureId parameter is a list, so one call applies the value to every fixture in it.
        /// </summary>
        public virtual void SetFixtureControlCurrentValue(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> FixtureId, int ControlId, ControlValue Value, bool Programmer, AcwClientId clientId)
        {
               Channel.SetFixtureControlCurrentValue(programmerIds, FixtureId, ControlId, Value, Programmer, clientId);
        }
        public virtual void SetFixtureControlFunctionValue(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> FixtureId, int ControlId, AcwRangeValue Value, bool Programmer, AcwClientId clientId)
        {
               // Same argument shape as SetFixtureControlCurrentValue but with an AcwRangeValue.
               // SetFixtureControlValueDelta takes a float delta instead.
               Channel.SetFixtureControlFunctionValue(programmerIds, FixtureId, ControlId, Value, Programmer, clientId);
        }
        public virtual void SetFixtureControlValueDelta(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> FixtureId, int ControlId, float Delta, bool Programmer, AcwClientId clientId)
        {
               Channel.SetFixtureControlValueDelta(programmerIds, FixtureId, ControlId, Delta, Programmer, clientId);
        }
        /// <summary>
        /// timeDelta and RevolutionsForFullRange are forwarded together with the acceleration
        /// options, so the service has the timing it needs to scale each step.
        /// </summary>
        public virtual void IncrementFixtureControlValue(AcwClientId clientId, AcwProgrammerIdPair programmerIds, Weltezo.Acw.Titan.Fixtures.FixtureSelection FixtureId, int ControlId, float Value, double timeDelta, bool Programmer, Weltezo.Acw.Titan.Fixtures.FanCurve Fan, int RevolutionsForFullRange, AcwAccelerationOptions accelerationOptions)
        {
               // FixtureId here is a FixtureSelection, not a List<int> as in the other control
               // setters, so callers must build that type.
               Channel.IncrementFixtureControlValue(clientId, programmerIds, FixtureId, ControlId, Value, timeDelta, Programmer, Fan, RevolutionsForFullRange, accelerationOptions);
        }
        public virtual void SetFixtureControlOff(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> FixtureId, int ControlId, bool setOff)
        {
               // SetFixtureControlOff and SetFixtureControlOn each carry their own bool, so these
               // are two separate operations rather than one toggle.
               Channel.SetFixtureControlOff(programmerIds, FixtureId, ControlId, setOff);
        }
        public virtual void SetFixtureControlOn(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> FixtureId, int ControlId, bool setOn)
        {
               Channel.SetFixtureControlOn(programmerIds, FixtureId, ControlId, setOn);
        }
        public virtual void SetFixtureOff(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> FixtureId, AcwRecordMask mask)
        {
               // Takes an AcwRecordMask instead of a single control id. SetFixtureOn has the same
               // arguments.
               Channel.SetFixtureOff(programmerIds, FixtureId, mask);
        }
        public virtual void SetFixtureOn(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> FixtureId, AcwRecordMask mask)
        {
               Channel.SetFixtureOn(programmerIds, FixtureId, mask);
        }
        public virtual void SetFixtureControlInverted(System.Collections.Generic.List<int> fixtureIds, int controlId, bool inverted)
        {
               // Unlike most control setters, this takes no programmer pair and no client id.
               Channel.SetFixtureControlInverted(fixtureIds, controlId, inverted);
        }
        public virtual void FireMacro(string id, System.Collections.Generic.List<int> fixtureIds)
        {
               // id is a string passed unchanged with the fixture list. Nothing here checks that a
               // macro with that id exists.
               Channel.FireMacro(id, fixtureIds);
        }
        public virtual void Align(AcwProgrammerIdPair programmerIds, int masterFixtureId, System.Collections.Generic.List<int> fixtureIds, AcwRecordMask attributeGroups, AcwClientId clientId)
        {
               // Takes one master fixture id and a list, whereas AlignFixtures takes separate
               // source and destination location lists together with AlignOptions.
               Channel.Align(programmerIds, masterFixtureId, fixtureIds, attributeGroups, clientId);
        }
        public virtual void AlignFixtures(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<Weltezo.Acw.AcwFixtureLocation> srcFixtures, System.Collections.Generic.List<Weltezo.Acw.AcwFixtureLocation> destFixtures, AlignOptions alignOptions, AcwClientId clientId)
        {
               Channel.AlignFixtures(programmerIds, srcFixtures, destFixtures, alignOptions, clientId);
        }
        public virtual void FlipPanAndTilt(AcwClientId clientId, AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> fixtureIds)
        {
               Channel.FlipPanAndTilt(clientId, programmerIds, fixtureIds);
        }
        public virtual void Highlight(System.Collections.Generic.List<int> fixtureIds, bool blind, bool showOrientation, AcwClientId clientId)
        {
               Channel.Highlight(fixtureIds, blind, showOrientation, clientId);
        }
        public virtual void Lowlight(System.Collections.Generic.List<int> fixtureIds, bool blind, AcwClientId clientId)
        {
               // Has no showOrientation flag, unlike Highlight and HighlightLowlight.
               Channel.Lowlight(fixtureIds, blind, clientId);
        }
        /// <summary>
        /// Sets highlight and lowlight in a single call instead of two separate calls.
        /// </summary>
        public virtual void HighlightLowlight(System.Collections.Generic.List<int> highlightFixtureIds, System.Collections.Generic.List<int> lowlightFixtureIds, bool blind, bool showOrientation, AcwClientId clientId)
        {
               // The two lists are separate arguments, so one fixture id can be put in both.
               // Nothing here stops that.
               Channel.HighlightLowlight(highlightFixtureIds, lowlightFixtureIds, blind, showOrientation, clientId);
        }
        public virtual void StoreHighlightState(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> fixtureIds, AcwRecordMask mask, AcwRecordMask forceGroupsMask, AcwClientId clientId)
        {
               // mask and forceGroupsMask are both AcwRecordMask values in the same order here and
               // in StoreLowlightState, so swapping them compiles without error.
               Channel.StoreHighlightState(programmerIds, fixtureIds, mask, forceGroupsMask, clientId);
        }
        public virtual void StoreLowlightState(AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> fixtureIds, AcwRecordMask mask, AcwRecordMask forceGroupsMask, AcwClientId clientId)
        {
               Channel.StoreLowlightState(programmerIds, fixtureIds, mask, forceGroupsMask, clientId);
        }
        public virtual void ClearHighlightLowlight(System.Collections.Generic.IEnumerable<int> fixtureIds, AcwClientId clientId)
        {
               // Takes only ids and a client id, with no programmer pair or mask.
               Channel.ClearHighlightLowlight(fixtureIds, clientId);
        }
        /// <summary>
        /// The fixturId spelling is part of the contract's parameter name and stays as it is.
        /// </summary>
        public virtual ControlDefaultValues GetFixtureControlDefaultValues(int fixturId, int controlId)
        {
            return Channel.GetFixtureControlDefaultValues(fixturId, controlId);
        }
    }
}
