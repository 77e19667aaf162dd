/*
 * Patches fixture personalities onto handles, repatches them in a mode already in the show,
 * exchanges patched fixtures for another personality, and claims or releases the handles that
 * represent fixtures. The public PatchFixtures entry points turn the request into a list of handle
 * references and check the user number. A private PatchFixtures then validates every target before
 * patching any of them, and calls PatchFixture once per handle, which patches through
 * TitanFixtures, claims the handle and advances the patch controller's next address.
 * ActivePatchOperation, PatchOrExchangeInProgress, ConflictingHandles,
 * Patch.ConflictingDmxAssignment and the Fixtures.PatchOrExchange* properties are the state these
 * methods share with the menus. ActivePatchOperation is cleared only when a patch succeeds, so
 * ClearAndResumePatchFixtures can rerun a patch that stopped on an address conflict.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;

using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;

using Weltezo.Menus;


using Weltezo.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Exceptions;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers
{
    public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, Handles.IHandleFunctionProvider, IActiveFixtureVideoSink, IDistributedMenuProperties
    {
        #region Titan Fixture Controller

        #region PatchFixtures

        /// <summary>
        /// Starts from the next free handle in the group and passes it as a one-element list.
        /// PatchFixtures therefore takes its single-handle branch, treating that handle as the
        /// first of currentFixtureQuantity consecutive handles.
        /// </summary>
        [MenuAction("PatchFixturesToVacantHandles", "Patch Fixtures", true, ScreenUsage = MenuAPIVisibility.UIDependent)]
        public void PatchFixturesToVacantHandles(string group, string fixtureManufacturer, string fixtureName, string fixtureMode, int currentFixtureQuantity, int currentDmxSpacing, string patchedHandles)
        {

            var defaultHandle = handleController.Group(group).NextFreeHandle();
            this.PatchFixtures(defaultHandle.Group, defaultHandle.ToEnumerable().ToList(), fixtureManufacturer, fixtureName, fixtureMode, currentFixtureQuantity, currentDmxSpacing, patchedHandles);
        }

        [MenuAction("PatchFixtures", "Patch Fixtures", ScreenUsage = MenuAPIVisibility.UIDependent)]
        public void PatchFixtures(string group, IEnumerable<Handle> handleList, string fixtureManufacturer, string fixtureName, string fixtureMode, int currentFixtureQuantity, int currentDmxSpacing, string patchedHandles)
        {
            // Any negative universe or address becomes the pair universe 0, address -1.
            // ExchangeFixtures writes the same pair onto fixtures it drops from an overlapping
            // address sequence.
            if (patchController.CurrentDmxAssignment.Universe < 0 || patchController.CurrentDmxAssignment.Address < 0)
            {
                patchController.CurrentDmxAssignment.Universe = 0;
                patchController.CurrentDmxAssignment.Address = -1;
            }
            HandleReferenceList patchedHandleList = null;
            // One script token is shared by every fixture patched in this call, including the
            // range clearing.
            AcwTransactionToken token = this.Session.CreateScriptToken();
            // With several handles the caller's explicit selection is used as given and
            // currentFixtureQuantity is ignored. With one handle, that handle's index starts a
            // block of currentFixtureQuantity handles, which must fit in the group.
            if (handleList.Count() > 1)
            {
                patchedHandleList = this.handleController.ConvertHandleReferences(handleList);

                // Only the first handle in the list is checked against CurrentUserNumber, before
                // anything is patched.
                if (!this.IsUserNumberFree(patchedHandleList[0], this.patchController.CurrentUserNumber))
                {
                    throw new ObvolinMenuErrorReportException("User number is already in use.  Please select another user number.");
                }

                this.PatchFixtures(token, patchedHandleList, fixtureManufacturer, fixtureName, fixtureMode, currentDmxSpacing);
            }
            else if(handleController.CheckHandleGroupRangeValid(group, handleList.First().Index, currentFixtureQuantity))
            {
                // Example: index 5 and quantity 3 give three references starting at index 5, laid
                // out across pages by the handle controller.
                patchedHandleList = handleController.GetPagedHandleReferences(handleList.First().Index,currentFixtureQuantity, group);
                if (!this.IsUserNumberFree(patchedHandleList[0], this.patchController.CurrentUserNumber))
                {
                    throw new ObvolinMenuErrorReportException("User number is already in use.  Please select another user number.");
                }

                this.PatchFixtures(token, patchedHandleList, fixtureManufacturer, fixtureName, fixtureMode, currentDmxSpacing);
            }
            else
            {
                throw new ObvolinMenuErrorReportException("Not enough free handles to patch fixtures.");
            }

            // patchedHandles names a property that receives the resulting handle list. A null or
            // empty name skips publishing it.
            if (!string.IsNullOrEmpty(patchedHandles))
            {
                Provider.SetProperty(patchedHandles, patchedHandleList);
            }
        }

        /// <summary>
        /// Runs in two passes. The first loop only validates, so an illegal group or an occupied
        /// handle that refuses a dimmer stops the whole request before any fixture is patched. The
        /// second loop patches each handle in order. The checkpoint flag is true only for a
        /// one-handle list, and PatchFixture receives it as patchingSingleFixture.
        /// </summary>
        private void PatchFixtures(Acw.AcwTransactionToken token, List<HandleReference> handleList, string fixtureManufacturer, string fixtureName, string fixtureMode, int currentDmxSpacing)
        {
            bool addScriptCheckPoint = (handleList.Count == 1);
            // Kept on the controller until the patch completes. If anything below throws, the
            // operation stays set, and ClearAndResumePatchFixtures reads it back.
            this.ActivePatchOperation = new PatchOperation(handleList, fixtureManufacturer, fixtureName, fixtureMode);
            // The total and a zero count are published first so a progress display has a
            // denominator before the first fixture is patched.
            Provider.SetProperty("Fixtures.PatchOrExchangeTotal",handleList.Count);
            Provider.SetProperty("Fixtures.PatchOrExchangeCount", 0);
            this.PatchOrExchangeInProgress = true;
            try
            {
                #region Validate patch
                bool first = true;
                int offset = 0;
                int firstOffSetAddress = 0;
                // offset counts the targets seen so far. For occupied handles with valid spacing,
                // each target after the first is given firstOffSetAddress + offset × spacing.
                // Example: start address 101 and spacing 10 give the third target 121.
                foreach (var target in handleList)
                {
                    // Each target must lie in a group that allows fixture handles, whether or not
                    // the handle is vacant.
                    if (!handleController.IsAllowedGroup<FixtureHandle>(target.Group))
                    {
                        throw new ObvolinMenuErrorReportException("You can't patch a fixture there.");
                    }
                    
                    // An occupied handle is acceptable only if a pending dimmer or an appended
                    // dimmer can be patched onto it at the address computed here.
                    if (!handleController.Vacant(target))
                    {
                        int dmxStartAddress = this.patchController.CurrentDmxAssignment.AbsoluteAddress();
                        if (!first && this.Patch.CurrentDmxSpacingValid)
                        {
                            dmxStartAddress = ((offset) * currentDmxSpacing) + firstOffSetAddress;
                        }
                        else
                        {
                            dmxStartAddress = this.patchController.CurrentDmxAssignment.AbsoluteAddress(); 
                            firstOffSetAddress = dmxStartAddress;
                        }

                        // The pending-dimmer attempt runs first. The append attempt runs only when
                        // the pending attempt returns false.
                        if (!this.TryPatchPendingDimmer(token, target, new DmxAssignment(dmxStartAddress), fixtureManufacturer, fixtureName, fixtureMode, true) && !this.TryPatchAppendDimmer(token, target, new DmxAssignment(dmxStartAddress), fixtureManufacturer, fixtureName, fixtureMode, true))
                        {
                            // The whole request list is recorded as conflicting, not just the
                            // failing handle, so the caller can show every handle involved.
                            this.ConflictingHandles = new HandleReferenceList(handleList);
                            // A single occupied handle produces a message naming its occupant. A
                            // fixture occupant raises the specific in-use-for-fixture exception,
                            // so callers can tell it apart from other handle types.
                            if (handleList.Count == 1)
                            {
                                var existingHandle = this.handleController.GetHandle(target.Group, target.Page, target.Index);

                                if (existingHandle is FixtureHandle)
                                {
                                    throw new ObvolinPatchHandleInUseForFixtureException("Handle is in use for " + existingHandle.Description);
                                }

                                throw new ObvolinMenuErrorReportException("Handle is in use for " + existingHandle.Description);
                            }

                            throw new ObvolinPatchHandleInUseForFixtureException("One or more handles already occupied");
                        }
                    }
                    else if (first)
                    {
                        firstOffSetAddress = this.patchController.CurrentDmxAssignment.AbsoluteAddress();
                    }

                    first = false;
                    offset++;
                }

                #endregion

                // The channel width of one fixture in this personality mode is used for range
                // checks and address advancement below.
                int requiredChannels = this.TitanFixtures.GetFixtureDmxChannelCount(fixtureManufacturer, fixtureName, fixtureMode);

                #region Do patch

                // When the user is not prompted to park, the current start address is checked for
                // one fixture's width. If that is not clear, the cleared range is that width times
                // the handle count. Example: 16 channels and 4 handles clear 64 channels.
                if (!this.settingsController.PromptForPark)
                {
                    if (!this.TitanFixtures.IsDmxRangeClear(new DmxAssignment(this.patchController.CurrentDmxAssignment.AbsoluteAddress()), requiredChannels))
                    {
                        this.ClearAddressRangeForPatch(token, this.ActivePatchOperation);
                    }
                }

                // The count starts at 1 and is published before each patch, so the display reads
                // "1 of N" while the first fixture is being patched.
                int countPatch = 1;
                first = true;
                List<int> fixtureIds = new List<int>();
                foreach (var target in handleList)
                {
                    // Spacing stays 0 unless the patch's spacing is valid. PatchFixture uses it to
                    // advance the next address after each fixture in a multi-fixture patch.
                    int spacing = 0;
                    if (this.Patch.CurrentDmxSpacingValid)
                    {
                        spacing = currentDmxSpacing;
                    }

                    this.Provider.SetProperty("Fixtures.PatchOrExchangeCount", countPatch);
                    countPatch++;
                    // Each call reads the patch controller's current address afresh, so successive
                    // fixtures land at successive addresses only because PatchFixture advances
                    // that address after each one.
                    var fixtureId = this.PatchFixture(token, target, fixtureManufacturer, fixtureName, fixtureMode, requiredChannels, spacing, currentDmxSpacing, addScriptCheckPoint);

                    // Only positive IDs are reported. Occupied handles patched as dimmers return
                    // 0, and a vacant-handle path that fails never reaches the list.
                    if (fixtureId > 0)
                    {
                        fixtureIds.Add(fixtureId);
                    }

                    first = false;
                }
                    
                // Reached only when every fixture has been patched, so a failed operation stays
                // available for resuming.
                this.ActivePatchOperation = null;
               
                #endregion

                this.Provider.FireEvent("Fixtures.PatchFixturesComplete", new ActionParameter("TitanFixtureIds", fixtureIds));
            }
            finally
            {
                // Runs on success and on failure, so the in-progress flag never stays set after an
                // exception.
                this.RefreshFixturePersonalityList();
                this.PatchOrExchangeInProgress = false;
            }
        }

        /// <summary>
        /// Does nothing when no patch operation is pending. Otherwise it clears the range at the
        /// current start address and reruns the stored request with a new token. The spacing comes
        /// from the caller, not from the stored operation.
        /// </summary>
        [MenuAction("Patch.ClearAddressRangeAndResumePatch", "Resume Patch", ScreenUsage = MenuAPIVisibility.UIDependent)]
        public void ClearAndResumePatchFixtures(int currentDmxSpacing)
        {
            PatchOperation operation = this.ActivePatchOperation;
            AcwTransactionToken token = this.Session.CreateScriptToken();
            if (operation != null)
            {
                ClearAddressRangeForPatch(token, operation);
                PatchFixtures(token, operation.HandleList, operation.FixtureManufacturer, operation.FixtureName, operation.FixtureMode, currentDmxSpacing);
            }
        }

        /// <summary>
        /// Clears one fixture's channel count times the number of handles in the operation,
        /// starting at the current absolute address. Example: 12 channels and 5 handles clear 60
        /// channels.
        /// </summary>
        private void ClearAddressRangeForPatch(Acw.AcwTransactionToken token, PatchOperation patchOperation)
        {
            var startDmxAssignment = new DmxAssignment(this.patchController.CurrentDmxAssignment.AbsoluteAddress());
            int channelCount = this.TitanFixtures.GetFixtureDmxChannelCount(patchOperation.FixtureManufacturer, patchOperation.FixtureName, patchOperation.FixtureMode);
            channelCount = channelCount * patchOperation.HandleList.Count;
            this.Patch.ClearAddressRange(token, startDmxAssignment, channelCount);
        }

        /// <summary>
        /// For a vacant handle it patches a new fixture, claims the handle and returns the fixture
        /// ID. For an occupied handle it only tries to add a pending or appended dimmer and returns
        /// 0.
        /// </summary>
        private int PatchFixture(Acw.AcwTransactionToken token, HandleReference target, string fixtureManufacturer, string fixtureName, string fixtureMode, int requiredChannels, int dmxSpacing, int userSpecifiedDmxSpacing, bool patchingSingleFixture)
        {
            if (handleController.Vacant(target))
            {
                int fixtureId = -1;

                var dmxStartAssignment = new DmxAssignment(this.patchController.CurrentDmxAssignment.AbsoluteAddress());
                // A negative universe or address patches the fixture as parked.
                if (dmxStartAssignment.Universe < 0 || dmxStartAssignment.Address < 0)
                {
                    dmxStartAssignment = DmxAssignment.Parked;
                }

                string error;
                // The start address must hold requiredChannels according to the patch controller.
                // Otherwise its error text is raised to the menu.
                if (!this.patchController.ValidatePatchAddress(dmxStartAssignment, requiredChannels, out error))
                {
                    throw new ObvolinMenuErrorReportException(error);
                }

                // Example: current absolute address 1 and 16 channels give an end address of 16.
                DmxAssignment dmxEndAssignment = new DmxAssignment(this.patchController.CurrentDmxAssignment.AbsoluteAddress() + (requiredChannels - 1));
                // When any fixture already uses the range, AddressRangeInUse either throws so the
                // user can be prompted, or clears the range, depending on the prompt-for-park
                // setting.
                if (this.TitanFixtures.DmxRangeUsage(dmxStartAssignment, dmxEndAssignment, false).Count > 0)
                {
                    this.AddressRangeInUse(token, dmxStartAssignment, requiredChannels);
                }

                try
                {
                    // The fixture is patched with the current user number. Claiming the handle
                    // comes after it because the new fixture ID is needed to claim it.
                    fixtureId = this.TitanFixtures.PatchFixture(token, fixtureManufacturer, fixtureName, fixtureMode, dmxStartAssignment, this.patchController.CurrentUserNumber);

                    // A pending legend is applied to the new fixture unless it is the empty
                    // string.
                    if (patchController.PendingLegend != "")
                    {
                        this.TitanFixtures.SetFixtureLegend(token, fixtureId, patchController.PendingLegend);
                    }

                    this.ClaimHandle(fixtureId, target, token);

                    if (patchingSingleFixture)
                    {
                        // For a single fixture the next address moves past its channels. If the
                        // user's spacing is wider, the extra gap is added as well. Example:
                        // spacing 20 with 16 channels adds a further 4.
                        if (this.Patch.CurrentDmxSpacingValid && userSpecifiedDmxSpacing > requiredChannels)
                        {
                            this.patchController.RefreshNextPatchAddress(requiredChannels);
                            this.patchController.SetNextPatchAddress(userSpecifiedDmxSpacing - requiredChannels, requiredChannels);
                        }
                        else
                        {
                            this.patchController.RefreshNextPatchAddress(requiredChannels);
                        }
                    }
                    else if (!dmxStartAssignment.IsParked())
                    {
                        // Within a multi-fixture patch the next address is the start plus the
                        // spacing, or the start itself when the spacing is 0. requiredChannels is
                        // passed along with it.
                        this.patchController.RefreshNextPatchAddress(new DmxAssignment(dmxStartAssignment.AbsoluteAddress() + dmxSpacing), requiredChannels);
                    }
                    else
                    {
                        // A parked fixture occupies no address, so only the user number advances.
                        this.patchController.RefreshNextUserNumber();
                    }
                }
                catch (FaultException<TitanPatchException> ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Information);
                    throw new ObvolinMenuErrorReportException(ex.Message);
                }
                catch (FaultException<TitanNotFoundException> ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Information);
                    throw new ObvolinFixtureModeDoesNotExistException("Mode does not exist in show");
                }

                return fixtureId;
            }
            else
            {
                try
                {
                    // Same dimmer attempts as the validation pass, but at the current address
                    // rather than the computed offset address, and with the final flag false.
                    if (!this.TryPatchPendingDimmer(token, target, new DmxAssignment(this.patchController.CurrentDmxAssignment.AbsoluteAddress()), fixtureManufacturer, fixtureName, fixtureMode, false) && !this.TryPatchAppendDimmer(token, target, new DmxAssignment(this.patchController.CurrentDmxAssignment.AbsoluteAddress()), fixtureManufacturer, fixtureName, fixtureMode, false))
                    {
                        throw new ObvolinMenuErrorReportException("Handle is is use for " + this.handleController.GetHandle(target).Description);
                    }
                }
                catch (FaultException<TitanPatchException> ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Information);
                    throw new ObvolinMenuErrorReportException(ex.Message);
                }
            }

            return 0;
        }

        #endregion

        #region Repatch

        /// <summary>
        /// The chosen menu item's Id is the mode name, and its Tag is the mode's channel count from
        /// GetShowExistingModeForFixture. Each repatched fixture is therefore spaced by exactly its
        /// own width.
        /// </summary>
        [MenuAction("PatchFixtureSpecifedMode", ScreenUsage = MenuAPIVisibility.UIDependent)]
        public void RepatchFixture(PatchOperation patchOperation, MenuItem menuItem)
        {
            this.PatchFixtures(this.Session.CreateScriptToken("PatchFixture"), patchOperation.HandleList, patchOperation.FixtureManufacturer, patchOperation.FixtureName, menuItem.Id, (int)menuItem.Tag);
        }

        /// <summary>
        /// Finds the fixture model by a case-insensitive match on manufacturer and name, and lists
        /// its modes as menu items. First throws if no model matches. Titan faults are logged and
        /// return whatever items were gathered so far.
        /// </summary>
        [MenuAction("GetShowExistingModeForFixture", ScreenUsage = MenuAPIVisibility.UIDependent)]
        public List<MenuItem> GetShowExistingModeForFixture(PatchOperation patchoperation)
        {
            List<MenuItem> modesInShow = new List<MenuItem>();

            try
            {
                var fixtureModels = this.TitanFixtures.FixtureModelsIncludingNonPatched;
                string searchManufacturer = patchoperation.FixtureManufacturer.ToLower();
                string searchFixture = patchoperation.FixtureName.ToLower();
                
                var fixtureModelInfo = fixtureModels.First((acwFixtureModelInformation =>
                    acwFixtureModelInformation.Manufacturer.ToLower() == searchManufacturer && acwFixtureModelInformation.Name.ToLower() == searchFixture));

                foreach (var modesInShowing in fixtureModelInfo.FixtureModesToChannelCount)
                {
                    // Id, text and key are all the mode name. Tag carries the channel count that
                    // RepatchFixture reads back as spacing.
                    modesInShow.Add(new MenuItem(modesInShowing.Key,modesInShowing.Key, modesInShowing.Key) { Tag = modesInShowing.Value});
                }
            }
            catch (FaultException<TitanException> ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }

            return modesInShow;
        }

        #endregion

        /// <summary>
        /// With prompting enabled it records the conflicting start and throws so the menu can ask
        /// the user. Otherwise it clears width channels from the start address within the caller's
        /// token.
        /// </summary>
        private void AddressRangeInUse(AcwTransactionToken token, DmxAssignment startAddress, int width)
        {
            if (this.settingsController.PromptForPark)
            {
                this.Patch.ConflictingDmxAssignment = startAddress;
                throw new ObvolinPatchAddressRangeInUseException();
            }
            else
            {
                this.Patch.ClearAddressRange(token, startAddress, width);
            }
        }

        /// <summary>
        /// Claim the handle identifed by targetHandle as a title fixture.
        /// Move it if it exists in another handle.
        /// </summary>
        public FixtureHandle ClaimHandle(int fixtureId, HandleReference targetHandle, AcwTransactionToken token)
        {
            // Holding the map lock serialises claims with DoesHandleExistForFixture. A fixture
            // already mapped in the "Unassigned" group is moved to the target handle. A fixture
            // mapped to any other group throws. An unmapped fixture gets a new FixtureHandle at
            // the target.
            lock (this.TitanIdToHandleMap)
            {
                FixtureHandle existingHandle = null;
                if (this.TitanIdToHandleMap.TryGetValue(fixtureId, out existingHandle))
                {
                    if (existingHandle.Group == "Unassigned")
                    {
                        this.handleController.Move(token, existingHandle, targetHandle.Group, targetHandle.Page, targetHandle.Index, false);
                    }
                    else
                    {
                        throw new InvalidOperationException("Attempt to claim an already claimed handle");
                    }
                }
                else
                {
                    existingHandle = new FixtureHandle(targetHandle.Group, targetHandle.Page, targetHandle.Index, fixtureId);
                    this.handleController.ClaimHandle(token, existingHandle);
                }

                return existingHandle;
            }
        }

        /// <summary>
        /// Looks up the fixture ID under the same lock that ClaimHandle holds.
        /// </summary>
        public bool DoesHandleExistForFixture(int fixtureId)
        {
            lock (TitanIdToHandleMap)
            {
                return this.TitanIdToHandleMap.ContainsKey(fixtureId);
            }
        }

        /// <summary>
        /// Assign a handle for a fixture that does not exist in titan (i.e. is a host of another fixture)
        /// </summary>
        public FixtureHandle AssignDummyFixtureHandle(int fixtureId)
        {
            // The dummy handle is claimed as unassigned, so it takes no grid position.
            FixtureHandle dummyFixtureHandle = new DummyFixtureHandle(fixtureId);

            //Don't call control operations on the dummy handle - they should only be used against the underlying fixture handle
            this.handleController.ClaimUnassignedHandle(dummyFixtureHandle);

            return dummyFixtureHandle;
        }

        /// <summary>
        /// Assigns a handle for the global fixture params.
        /// </summary>
        public FixtureHandle AssignGlobalFixtureHandle(int fixtureId)
        {
            FixtureHandle globalFixtureHandle = new GlobalFixtureHandle(fixtureId);

            //Don't call control operations on the global fixture handle - they should only be used against the underlying fixture handle
            this.handleController.ClaimUnassignedHandle(globalFixtureHandle);
            // Also kept on the controller as its GlobalFixtureHandle.
            this.GlobalFixtureHandle = globalFixtureHandle;
            return globalFixtureHandle;
        }

        /// <summary>
        /// FixtureDeleted subscribers are notified before the handle is released, so they can still
        /// see it. The release uses its own new script token.
        /// </summary>
        public void ReleaseFixtureHandle(FixtureHandle handle)
        {
            var handler = FixtureDeleted; 
            if (handler != null)
            {
                FixtureDeleted(this,new FixtureHandlesDeletedEventArgs(handle.ToEnumerable()));
            }

            this.handleController.ReleaseHandle(this.Session.CreateScriptToken("Release Fixture Handle"), handle);
        }

        #region Distributed Menu Properties

        /// <summary>
        /// Reads and writes go through the showDmxAddress wrapper's Value.
        /// </summary>
        public bool ShowDmxAddress
        {
            get { return this.showDmxAddress.Value; }
            set { this.showDmxAddress.Value = value; }
        }

        /// <summary>
        /// Reads and writes go through the showHalo wrapper's Value.
        /// </summary>
        public HandleHaloView ShowHalo
        {
            get { return this.showHalo.Value; }
            set { this.showHalo.Value = value; }
        }

        #endregion

        #region Exchange

        /// <summary>
        /// Maps each fixture ID to a target address, either keeping its own address or taking
        /// consecutive slots from the current patch address. It then parks or rejects conflicting
        /// fixtures, and exchanges all of them in one Titan call.
        /// </summary>
        [MenuAction("ExchangeFixtures", "Exchange Fixture", ScreenUsage = MenuAPIVisibility.UIDependent)]
        public void ExchangeFixtures(List<HandleReference> handleList, string fixtureManufacturer, string fixtureName, string fixtureMode, bool useExistingAddress, bool orderByAddress, bool forcePark, bool isPersonalityUpdate)
        {
            // Handles that are not fixture handles are dropped. Ordering by address puts parked
            // fixtures last, so sequential addresses follow the existing address order.
            var fixtureHandlesEnum = handleList.SelectNotNull(item => handleController.GetHandle(item) as FixtureHandle);

            if (orderByAddress)
            {
                fixtureHandlesEnum = fixtureHandlesEnum.OrderBy(item => item.Info.FixtureInfo.DmxAddress, new DmxAssignment.ParkedLastComparer());
            }

            this.Provider.SetProperty("Fixtures.PatchOrExchangeTotal", fixtureHandlesEnum.Count());
            this.PatchOrExchangeInProgress = true;
            try
            {
                // Keyed by fixture ID. Dictionary.Add throws if the same fixture appears twice in
                // the selection.
                Dictionary<int, DmxAssignment> addressMap = new Dictionary<int, DmxAssignment>();
                int requiredChannels = this.TitanFixtures.GetFixtureDmxChannelCount(fixtureManufacturer, fixtureName, fixtureMode);

                if (useExistingAddress)
                {
                    foreach (var fixtureHandle in fixtureHandlesEnum)
                    {
                        addressMap.Add(fixtureHandle.FixtureId, fixtureHandle.Info.FixtureInfo.DmxAddress);
                    }
                }
                else
                {
                    // Example: a start address of 1 and a 16-channel mode give the second fixture
                    // the slot that NextSlot(16, 0) yields after 1, and so on.
                    var nextAddress = new DmxAssignment(this.patchController.CurrentDmxAssignment);
                    foreach (var fixtureHandle in fixtureHandlesEnum)
                    {
                        addressMap.Add(fixtureHandle.FixtureId, nextAddress);
                        nextAddress = nextAddress.NextSlot(requiredChannels, 0);
                    } 
                }

                AcwTransactionToken token = this.Session.CreateScriptToken();

                // This branch runs when parking is forced or the user is not prompted. Fixtures
                // occupying the target ranges are parked first. The loop then walks the non-parked
                // addresses in ascending order and, for each, tracks the first address after the
                // previous kept fixture.
                if (forcePark || !Provider.GetPropertyBoolean("UserSettings.PromptForPark"))
                {
                    this.TitanFixtures.ParkFixturesInDmxRange(token, addressMap.Values, requiredChannels);

                    DmxAssignment dmxStartAssignment = null;
                    foreach (var item in addressMap.Where((item) => !item.Value.IsParked()).OrderBy((item) => item.Value))
                    {
                        if (dmxStartAssignment != null)
                        {
                            // A start before the previous fixture's end would overlap it, so that
                            // fixture's address is set to universe 0, address -1. Example: kept
                            // addresses 1 and 10 with 12 channels; the next free slot is 13, and
                            // 10 < 13, so the second fixture loses its address.
                            if (dmxStartAssignment > item.Value)
                            {
                                item.Value.Universe = 0;
                                item.Value.Address = -1;
                            }
                            else
                            {
                                dmxStartAssignment = item.Value + requiredChannels;
                            }
                        }
                        else
                        {
                            dmxStartAssignment = item.Value + requiredChannels;
                        }
                    }
                }
                else
                {
                    // When prompting, nothing is parked; a conflict raises the exchange exception.
                    // Kept addresses are checked one fixture range at a time, and only use by a
                    // fixture other than the one being exchanged counts.
                    if (useExistingAddress)
                    {
                        var addressBasedMapping = addressMap.Where((item) => !item.Value.IsParked());

                        if (addressBasedMapping.Any())
                        {
                            foreach (var address in addressBasedMapping)
                            {
                                DmxAssignment startAddress = address.Value;
                                DmxAssignment endAddress = address.Value + requiredChannels - 1;
                                if (this.TitanFixtures.DmxRangeUsage(startAddress, endAddress, true).Any((item) => item != address.Key))
                                {
                                    this.Patch.ConflictingDmxAssignment = startAddress;
                                    this.ConflictingHandles = new HandleReferenceList(handleList);
                                    throw new ObvolinExchangeAddressInUseException(isPersonalityUpdate);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Sequential addresses form one block from the lowest start to the highest
                        // start plus the width minus 1. Any user of that block outside the
                        // exchanged set is a conflict.
                        var addressBasedMapping = addressMap.Values.Where((item) => !item.IsParked());

                        if (addressBasedMapping.Any())
                        {
                            var addressRangeMin = addressBasedMapping.Min();
                            var addressRangeMax = addressBasedMapping.Max()+requiredChannels-1;

                            if(this.TitanFixtures.DmxRangeUsage(addressRangeMin,addressRangeMax, true).Except(addressMap.Keys).Any())
                            {
                                this.Patch.ConflictingDmxAssignment = addressRangeMin;
                                this.ConflictingHandles = new HandleReferenceList(handleList);
                                throw new ObvolinExchangeAddressInUseException(isPersonalityUpdate);
                            }
                        }
                    }
                }
                    
                // The next patch address is recomputed from the new personality only after the
                // exchange succeeds.
                this.TitanFixtures.ExchangeFixtures(token, addressMap, fixtureManufacturer, fixtureName, fixtureMode, isPersonalityUpdate);
                this.Provider.FireEvent("Fixtures.ExchangeFixturesComplete");
                patchController.RefreshNextPatchAddress(fixtureManufacturer, fixtureName, fixtureMode);
            }
            catch (FaultException<TitanAddressInUseException> ex)
            {
                this.Patch.ConflictingDmxAssignment = ex.Detail.Address;
                this.PatchOrExchangeInProgress = false;
                this.ConflictingHandles = new HandleReferenceList(handleList);
                throw new ObvolinExchangeAddressInUseException(isPersonalityUpdate);
            }
            catch (FaultException<TitanPatchException> ex)
            {
                this.Patch.ConflictingDmxAssignment = ex.Detail.DmxAddress;
                this.PatchOrExchangeInProgress = false;
                this.ConflictingHandles = new HandleReferenceList(handleList);
                throw new ObvolinExchangeAddressInUseException(isPersonalityUpdate);

            }
            catch (FaultException<TitanNotFoundException>)
            {
                // A missing mode means the show's personality is out of date. It is reported as an
                // up-root report rather than a plain error.
                throw new ObvolinMenuUpRootReportException("The requested mode was not found in the personality currently in the showfile. Please update your show personality.");
            }
            catch (FaultException<TitanException> ex)
            {
                throw new ObvolinMenuErrorReportException(ex.Message);
            }
            finally
            {
                this.PatchOrExchangeInProgress = false;
            }
        }

        #endregion

        #endregion
    }
}
