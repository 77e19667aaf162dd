/*
 * Manages the fixture handles the controller keeps for Titan fixtures and runs the patch workflow
 * that creates fixtures on them. Handle lookups go through TitanIdToHandleMap under a lock, and
 * then fall back to the dummy map, the global handle, and finally Titan itself. Patching is a
 * two-pass process: a validation pass checks every target and tries dimmer attachment on occupied
 * handles, and then a patch pass creates each fixture, claims its handle and advances the patch
 * controller's next address or user number. ActivePatchOperation carries an interrupted patch so
 * that ClearAndResumePatchFixtures can clear the DMX range and run it again. The progress
 * properties Fixtures.PatchOrExchangeTotal and Fixtures.PatchOrExchangeCount are published through
 * Provider while a patch runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Personality.Model;
using Weltezo.Screens.Layout.Model.ProductModel;
using Weltezo.Titan.Controllers.Exceptions;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

using PowerCollections;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Controller for the Fixtures, containing the Patch sub-controller.
    /// </summary>
    public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, Weltezo.Titan.Controllers.Handles.IHandleFunctionProvider, IActiveFixtureVideoSink, IDistributedMenuProperties
    {
        /// <summary>
        /// Synchronizes handles with titan.
        /// </summary>
        /// <param name="handleType">Type type.</param>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            // Does nothing until the Titan fixture client is available; a null handleType means
            // every handle type should be synchronised.
            if (TitanFixtures != null)
            {
                if (handleType == null || handleType == typeof (FixtureHandle))
                {
                    // Each fixture Titan reports gets a handle, a refreshed info item and, unless
                    // ForceAsyncUpdate is set, a queued asynchronous update.
                    foreach (FixtureInformation fi in TitanFixtures.Fixtures)
                    {
                        // Ensure it exists unstale. We'll lock on the ID (well, the handle)
                        GetFixtureHandle(fi.Id);
                        // These are filled by EnsureItemExists; only state is used afterwards, and
                        // it may come back null.
                        bool hasChanged;
                        Boolean wasInstantiated;
                        StateInfo state;

                        // Try ensure. It'll lock and get us the object if it exists.
                        EnsureItemExists(fi.Id, GetInfoOptions.None, out hasChanged, out wasInstantiated, out state);

                        // The finally block marks the state stale and signals initialisation even
                        // if UpdateInfoItem throws, so anything waiting on this item is released
                        // either way.
                        try
                        {
                            UpdateInfoItem(fi.Id, fi, false);
                        }
                        finally
                        {
                            if (state != null)
                            {
                                state.Stale = true;
                                state.SignalInitialised();
                            }
                        }
                        
                        // The asynchronous refresh is queued per fixture only when
                        // ForceAsyncUpdate is false.
                        if (!ForceAsyncUpdate)
                        {
                            UpdateInfoItemAsync(fi.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the fixture control controller.
        /// </summary>
        /// <value>The fixture control controller.</value>
        public FixtureControlController Controls
        {
            get { return controls; }
            private set { controls = value; }
        }

        /// <summary>
        /// Gets the fixture swatch controller.
        /// </summary>
        /// <value>The fixture swatch controller.</value>
        public FixtureSwatchController Swatches
        {
            get { return swatches; }
            private set { swatches = value; }
        }

        /// <summary>
        /// Gets the fixture mode controller.
        /// </summary>
        /// <value>The fixture mode controller.</value>
        public FixtureModelModesController FixtureTypeModes
        {
            get { return fixtureTypeModes; }
            private set { fixtureTypeModes = value; }
        }

        /// <summary>
        /// Gets or sets the conflicting handles.
        /// </summary>
        /// <value>The conflicting handles.</value>
        public HandleReferenceList ConflictingHandles { 
            get { return conflictingHandles.Value; }
            set { conflictingHandles.Value = value; }
        }

        /// <summary>
        /// Set to true by the private PatchFixtures for its whole run and reset in its finally
        /// block, so it is false again after both success and failure.
        /// </summary>
        public Boolean PatchOrExchangeInProgress
        {
            get { return patchOrExchangeInProgress.Value; }
            set { patchOrExchangeInProgress.Value = value; }
        }

        /// <summary>
        /// Checks whether the specified handle is in use by a fixture
        /// </summary>
        /// <param name="refHandle">The reference handle.</param>
        /// <returns>True if it is, false if it is not</returns>
        public Boolean HandleInUse(Handle refHandle)
        {
            // Looks up whatever occupies the referenced group, page and index.
            Handle target = handleController[refHandle.Group].Item(refHandle.Page, refHandle.Index);
            // A slot that holds some other kind of handle counts as not in use, so only fixtures
            // count here.
            return null != target && target is FixtureHandle;
        }

        /// <summary>
        /// Looks up the fixture handle at the given group and index
        /// </summary>
        /// <param name="group">Handle group.</param>
        /// <param name="index">Handle index.</param>
        /// <returns></returns>
        public FixtureHandle LookupFixtureHandle(String group, Int32 index)
        {
            return handleController.GetHandle(group, index) as FixtureHandle;
        }

        /// <summary>
        /// Gets all fixture handles.
        /// </summary>
        /// <param name="includeLayers">True if layers should be included.</param>
        /// <returns>Fixture Handles</returns>
        public IEnumerable<FixtureHandle> GetAllFixtureHandles(Boolean includeLayers)
        {
            // With layers, every mapped handle is returned without filtering.
            if(includeLayers)
                return TitanIdToHandleMap.AllHandles;

            // Without layers, only handles that have info, fixture info and a DMX address whose
            // Output is ControlOutputSink.None are kept; a handle with no info yet is left out
            // rather than treated as a base fixture.
            return TitanIdToHandleMap.AllHandles.Where(handle =>
            {
                FixtureStateInfo info = handle.Info;
                return info != null && info.FixtureInfo != null &&
                    info.FixtureInfo.DmxAddress != null &&
                    info.FixtureInfo.DmxAddress.Output == ControlOutputSink.None;
            });
        }

        /// <summary>
        /// Gets all unique controls of all fixture handles, ordered by mask.
        /// </summary>
        /// <returns>A <see cref="List"/> of unique <see cref="FixtureControlStateInfo"/>.</returns>
        public List<FixtureControlStateInfo> GetAllUniqueControls()
        {
            return GetAllUniqueControls(TitanIdToHandleMap.AllHandles);
        }

        /// <summary>
        /// Resolves Titan ids to handles and then reuses the handle-based overload.
        /// </summary>
        internal List<FixtureControlStateInfo> GetAllUniqueControls(IEnumerable<int> titanFixtureIds)
        {
            List<FixtureHandle> handles = new List<FixtureHandle>();

            // The handles are copied out under the map lock so that the slower control walk below
            // runs without holding it.
            lock(TitanIdToHandleMap)
            {
                foreach(int titanId in titanFixtureIds)
                {
                    handles.Add(TitanIdToHandleMap[titanId]);
                }
            }

            return GetAllUniqueControls(handles);
        }

        /// <summary>
        /// Builds one entry per distinct control id and groups the result by record mask in the
        /// order GOBO, COLOUR, FOCUS, SHUTTER, IRIS, PRISM, DIMMER.
        /// </summary>
        private List<FixtureControlStateInfo> GetAllUniqueControls(ICollection<FixtureHandle> handles) 
        {
            // Only read by the Contains check below.
            List<string> uniqueFixtureTypeModes = new List<string>();

            // Result list; listCount below holds, for each mask, the index just past that mask's
            // block in this list.
            List<FixtureControlStateInfo> uniqueControlsOrderedbyMask = new List<FixtureControlStateInfo>();
            // Control ids already placed; a control id that appears in several fixtures is listed
            // once, the first time it is seen.
            List<int> listedControlIds = new List<int>();

            // Order by mask
            Dictionary<AcwRecordMask, int> listCount = new Dictionary<AcwRecordMask, int>();
            // All seven masks must be present: a control whose Group is not one of these keys
            // makes the listCount lookup throw KeyNotFoundException.
            listCount.Add(AcwRecordMask.GOBO, 0);
            listCount.Add(AcwRecordMask.COLOUR, 0);
            listCount.Add(AcwRecordMask.FOCUS, 0);
            listCount.Add(AcwRecordMask.SHUTTER, 0);
            listCount.Add(AcwRecordMask.IRIS, 0);
            listCount.Add(AcwRecordMask.PRISM, 0);
            listCount.Add(AcwRecordMask.DIMMER, 0);

            // Handles whose Info is null are skipped.
            foreach (FixtureHandle handle in handles)
            {
                FixtureStateInfo fixtureInfo = handle.Info;

                if (fixtureInfo != null)
                {
                    string fixtureTypeMode = fixtureInfo.GetFixtureTypeModeString;

                    // If we've already taken a reference of the fixture type/mode, move on
                    if (!uniqueFixtureTypeModes.Contains(fixtureTypeMode))
                    {
                        foreach (FixtureControlStateInfo controlInfo in fixtureInfo.ControlMap.Values)
                        {
                            // Worked example: the first control is COLOUR, so it is inserted at 0
                            // and COLOUR through DIMMER move to 1 while GOBO stays 0. A later GOBO
                            // control is inserted at 0, ahead of the colour one, and every count
                            // becomes one higher (GOBO 1, COLOUR 2). A second GOBO control then
                            // goes in at 1, so within a mask the controls keep their discovery
                            // order.
                            if (!listedControlIds.Contains(controlInfo.ControlInfo.Id))
                            {
                                // Duplicate the list to add it to the latest item as we count
                                Dictionary<AcwRecordMask, int> listTempCount = new Dictionary<AcwRecordMask, int>();

                                // Slot it in the correct place, inverse by number of items in the group (i.e. if more that one PIG, it should be placed before the last)
                                uniqueControlsOrderedbyMask.Insert(listCount[controlInfo.ControlInfo.Group], controlInfo);

                                // Becomes true at the inserted control's own mask; that mask and
                                // every mask walked after it are shifted by one. This depends on
                                // the dictionary enumerating in the order the masks were added
                                // above.
                                bool fromPoint = false;

                                // Count the items for the mask
                                foreach (KeyValuePair<AcwRecordMask, int> countItem in listCount)
                                {
                                    // If this is the PIG, we need to add to all the remaining columns as we've inserted an item before these groups
                                    if (countItem.Key == controlInfo.ControlInfo.Group)
                                    {
                                        fromPoint = true;
                                    }

                                    if (fromPoint)
                                    {
                                        listTempCount.Add(countItem.Key, countItem.Value + 1);
                                    }
                                    else
                                    {
                                        listTempCount.Add(countItem.Key, countItem.Value);
                                    }
                                }

                                // Duplicate the list in to count
                                listCount = listTempCount;

                                // Recorded after insertion so that repeats of this control id in
                                // later fixtures are skipped.
                                listedControlIds.Add(controlInfo.ControlInfo.Id);
                            }
                        }
                    }
                }
            }

            return uniqueControlsOrderedbyMask;
        }

        /// <summary>
        /// Returns the existing handle for a Titan fixture id, or creates one when Titan knows the
        /// fixture; the lookup order is real handles, dummy handles, the global handle, and then
        /// Titan.
        /// </summary>
        public FixtureHandle GetFixtureHandle(int fixtureId)
        {
            FixtureHandle handle;
            DummyFixtureHandle dummyHandle;

            // The whole lookup and creation runs under the map lock so that two callers cannot
            // both create a handle for the same id; ClaimHandle takes the same lock again, which
            // is allowed because Monitor locks are re-entrant.
            lock (TitanIdToHandleMap)
            {
                if (TitanIdToHandleMap.TryGetValue(fixtureId, out handle))
                {
                    return handle;
                }
                if (TitanIdToDummyHandleMap.TryGetValue(fixtureId, out dummyHandle))
                {
                    return dummyHandle;
                }
                if (GlobalFixtureHandle != null && GlobalFixtureHandle.FixtureId == fixtureId)
                {
                    return GlobalFixtureHandle;
                }

                // Only reached when no handle is cached: the answer from Titan decides which kind
                // of handle to create.
                switch (TitanFixtures.DoesFixtureExist(fixtureId))
                {
                    case FixtureExists.Exists:
                        // A real fixture with no handle gets one parked in the Unassigned group at
                        // page 0, index 0, claimed without a transaction token; a later
                        // ClaimHandle for the same id moves it out of that group.
                        return ClaimHandle(fixtureId, new HandleReference("Unassigned", 0, 0), null);
                    case FixtureExists.Dummy:
                        return AssignDummyFixtureHandle(fixtureId);
                    case FixtureExists.Global:
                        return AssignGlobalFixtureHandle(fixtureId);
                }

                // A fixture that Titan does not report in any of the three states has no handle,
                // and the caller gets null.
                return null;
            }
        }

        /// <summary>
        /// Gets the fixture handles.
        /// </summary>
        /// <param name="titanIds">Titan ids.</param>
        /// <returns>Fixture handles.</returns>
        public IEnumerable<FixtureHandle> GetFixtureHandles(IEnumerable<int> titanIds)
        {
            // Lazy: the converter runs again on each enumeration, and ids that it maps to null are
            // dropped rather than returned.
            return titanIds.Select(id => FixtureIdToHandleConverter.Invoke(id)).Where(item => item != null);
        }

        /// <summary>
        /// Gets or sets the fixture id to handle converter.
        /// </summary>
        /// <value>The fixture id to handle converter.</value>
        public Converter<int, FixtureHandle> FixtureIdToHandleConverter
        {
            get { return fixtureIdToHandleConverter; }
            private set { fixtureIdToHandleConverter = value; }
        }

        /// <summary>
        /// Gets the fixture dimmer dmx addresses.
        /// </summary>
        /// <param name="fixtureHandle">Fixture handle.</param>
        /// <returns>Fixture dimmer address.</returns>
        public List<DmxAssignment> GetFixtureDimmerAddresses(FixtureHandle fixtureHandle)
        {
            return GetFixtureDimmerAddresses(fixtureHandle.FixtureId);
        }

        /// <summary>
        /// Gets the fixture dimmer dmx addresses.
        /// </summary>
        /// <param name="fixtureId">Fixture id.</param>
        /// <returns>Fixture dimmer addresses.</returns>
        public List<DmxAssignment> GetFixtureDimmerAddresses(int fixtureId)
        {
            // Passes straight through to Titan for the given fixture id.
            return TitanFixtures.GetDimmerDmxAddresses(fixtureId);        
        }

        /// <summary>
        /// Fires the macro.
        /// </summary>
        /// <param name="macroId">Macro id.</param>
        /// <param name="fixtureIds">Fixture ids.</param>
        public void FireMacro(string macroId, List<int> fixtureIds)
        {
            TitanFixtures.FireMacro(macroId, fixtureIds);
        }

        /// <summary>
        /// Holds the patch in progress; the private PatchFixtures clears it only after a successful
        /// run, so after a conflict it still describes the failed patch for
        /// ClearAndResumePatchFixtures.
        /// </summary>
        public PatchOperation ActivePatchOperation
        {
            get { return activePatchOperation.Value; }
            set { activePatchOperation.Value = value; }
        }

        /// <summary>
        /// Quick-patch method to patch in a fixture to the next available hanldle in the group
        /// </summary>
        /// <param name="group">Group to patch into</param>
        /// <param name="fixtureManufacturer">Fixture manufacturer</param>
        /// <param name="fixtureName">Fixture name</param>
        /// <param name="fixtureMode">Fixture mode</param>
        /// <param name="currentFixtureQuantity">Required fixture count</param>
        /// <param name="currentDmxSpacing">Scalar add to DmxAddress between fixtures</param>
        /// <param name="patchedHandles">Menu property to save patched handles to.</param>
        [MenuAction("PatchFixturesToVacantHandles", "Patch Fixtures", true)]
        public void PatchFixturesToVacantHandles(string group, string fixtureManufacturer, string fixtureName, string fixtureMode, int currentFixtureQuantity, int currentDmxSpacing, string patchedHandles)
        {
            // Only the first free handle is picked; the group range path in PatchFixtures then
            // extends it to currentFixtureQuantity consecutive handles.
            Handle target = handleController.Group(group).NextFreeHandle();
            PatchFixtures(target.Group, Enumerable.Repeat(target, 1).ToList(), fixtureManufacturer, fixtureName, fixtureMode, currentFixtureQuantity, currentDmxSpacing, patchedHandles);
        }

        /// <summary>
        /// Patches in fixtures
        /// </summary>
        /// <param name="group">The target group</param>
        /// <param name="handleList">List of handles to patch into</param>
        /// <param name="fixtureManufacturer">Fixture manufacturer</param>
        /// <param name="fixtureName">Fixture name</param>
        /// <param name="fixtureMode">Fixture mode</param>
        /// <param name="currentFixtureQuantity">Required fixture count</param>
        /// <param name="currentDmxSpacing">Scalar add to DmxAddress between fixtures</param>
        /// <param name="patchedHandles">Menu property to write patched handle references to.</param>
        [MenuAction("PatchFixtures", "Patch Fixtures", false)]
        public void PatchFixtures(string group, IEnumerable<Handle> handleList, string fixtureManufacturer, string fixtureName, string fixtureMode, int currentFixtureQuantity, int currentDmxSpacing, string patchedHandles)
        {
            // If either the universe or the address is negative, both are reset together to
            // universe 0, address -1 before any target is built.
            if (patchController.CurrentDmxAssignment.Universe < 0 || patchController.CurrentDmxAssignment.Address < 0)
            {
                patchController.CurrentDmxAssignment.Universe = 0;
                patchController.CurrentDmxAssignment.Address = -1;
            }

            HandleReferenceList targets = null;
            // A single script token is shared by every patch, clear and claim step below, so they
            // belong to one transaction.
            AcwTransactionToken token = Session.CreateScriptToken(null);

            // Handle as patching multiple handles
            if (handleList.Count() > 1)
            {
                // With an explicit multi-handle selection, the handles are used as given and
                // currentFixtureQuantity is not consulted.
                targets = this.handleController.ConvertHandleReferences(handleList);

                // The user number is checked only against the first target.
                if (!IsUserNumberFree(targets[0], this.patchController.CurrentUserNumber))
                {
                    throw new ObvolinMenuErrorReportException("User number is already in use.  Please select another user number.");
                }

                this.PatchFixtures(token, (List<HandleReference>)targets, fixtureManufacturer, fixtureName, fixtureMode, currentDmxSpacing);
            }
            else if (this.handleController.CheckHandleGroupRangeValid(group, handleList.First().Index, currentFixtureQuantity))
                {
                    targets = this.handleController.GetPagedHandleReferences(handleList.First().Index, currentFixtureQuantity, group);

                    if (!IsUserNumberFree(targets[0], this.patchController.CurrentUserNumber))
                    {
                        throw new ObvolinMenuErrorReportException("User number is already in use.  Please select another user number.");
                    }

                    this.PatchFixtures(token, (List<HandleReference>)targets, fixtureManufacturer, fixtureName, fixtureMode, currentDmxSpacing);
                }
                else
                {
                    throw new ObvolinMenuErrorReportException("Not enough free handles to patch fixtures.");
                }

            // The patched references are published only when a property name was supplied and
            // targets were built; an exception thrown above skips this step.
            if (!string.IsNullOrEmpty(patchedHandles) && targets != null)
            {
                Provider.SetProperty(patchedHandles, targets);
            }
        }

        /// <summary>
        /// Two passes over the same list: the first validates every target and attaches dimmers to
        /// occupied handles in preview mode, so a conflict is found before any fixture is created;
        /// the second patches each target in order.
        /// </summary>
        private void PatchFixtures(AcwTransactionToken token, List<HandleReference> handleList, string fixtureManufacturer, 
            string fixtureName, string fixtureMode, int currentDmxSpacing)
        {
            // This also applies if we're not patching ranges, but just multipe 1:1
            bool patchingSingleFixture = handleList.Count == 1;

            ActivePatchOperation = new PatchOperation(handleList, fixtureManufacturer, fixtureName, fixtureMode);
            // Progress total for the UI; the count is reset to 0 here and raised once per target
            // in the second pass.
            Provider.SetProperty("Fixtures.PatchOrExchangeTotal", handleList.Count);
            Provider.SetProperty("Fixtures.PatchOrExchangeCount", 0);

            PatchOrExchangeInProgress = true;
            try
            {
                Boolean firstThrough = true;
                int index = 1;
                // The base address from which spaced preview addresses are computed; the first
                // target sets it whether it is vacant or occupied.
                int currentLowestAddress = 0;

                foreach (HandleReference target in handleList)
                {
                    if (!IsAllowedGroup(target, target.Group))
                    {
                        throw new ObvolinMenuErrorReportException("You can't patch a fixture there.");
                    }

                    // Only occupied targets need a preview: they may already hold a dimmer that
                    // this fixture can take over or join.
                    if (!handleController.Vacant(target))
                    {
                        int previewAddress = patchController.CurrentDmxAssignment.AbsoluteAddress();

                        // Later targets use base plus index times spacing, where index counts
                        // every target so far, vacant ones included. Example: with the base at
                        // 100, spacing 10 and the second target occupied, the preview is 2 * 10 +
                        // 100 = 120. When spacing is not valid, every occupied target previews at
                        // the current address.
                        if (!firstThrough && patchController.CurrentDmxSpacingValid)
                        {
                            previewAddress = (index * currentDmxSpacing) + currentLowestAddress;
                        }
                        else
                        {
                            previewAddress = patchController.CurrentDmxAssignment.AbsoluteAddress();
                            currentLowestAddress = previewAddress;
                        }
                        
                        // The pending-dimmer attempt runs first, and appending to a dimmer is
                        // tried only if it fails; the last argument marks both calls as previews.
                        if (!TryPatchPendingDimmer(token, target, new DmxAssignment(previewAddress), fixtureManufacturer, fixtureName, fixtureMode, true))
                        {
                            if (!TryPatchAppendDimmer(token, target, new DmxAssignment(previewAddress), fixtureManufacturer, fixtureName, fixtureMode, true))
                            {
                                // The whole list is flagged as conflicting, not just the failing
                                // handle.
                                ConflictingHandles = new HandleReferenceList(handleList);

                                // Throw an exception specialised for patch conflicts - in list mode, we don't really know what's occupying it.
                                if (handleList.Count == 1)
                                {
                                    Handle occupiedHandle = handleController.GetHandle(target.Group, target.Page, target.Index);

                                    if (occupiedHandle is FixtureHandle)
                                    {
                                        throw new ObvolinPatchHandleInUseForFixtureException("Handle is in use for " + occupiedHandle.Description);
                                    }

                                    throw new ObvolinMenuErrorReportException("Handle is in use for " + occupiedHandle.Description);
                                }

                                // Specialised exception will catch and react if it's a patch operation in progress.
                                throw new ObvolinPatchHandleInUseForFixtureException("One or more handles already occupied");
                            }
                        }
                    } 
                    else if (firstThrough)
                    {
                        // First multipatch is equal to the current DMX assignment - helps things along
                        currentLowestAddress = patchController.CurrentDmxAssignment.AbsoluteAddress();
                    }

                    firstThrough = false;
                    index++;
                }

                // First get the number of channels our fixture contains.
                int channelCount = this.TitanFixtures.GetFixtureDmxChannelCount(fixtureManufacturer, fixtureName, fixtureMode);

                // Only clear addresses here if we're specifying a Dmx address - as per the spec
                if (!this.settingsController.PromptForPark &&
                    !this.TitanFixtures.IsDmxRangeClear(new DmxAssignment(patchController.CurrentDmxAssignment.AbsoluteAddress()), channelCount))
                {
                    ClearAddressRangeForPatch(token, ActivePatchOperation);
                }

                int patchedDmxSpacing;
                int patchedFixtureID;

                // Loop through and patch each fixture.
                int colourIndex = 1;
                firstThrough = true;

                List<int> titanIds = new List<int>();
                foreach (HandleReference target in handleList)
                {
                    // Keep default spacing by default (of course)
                    patchedDmxSpacing = 0;

                    // Bypass spacing when parked
                    if (patchController.CurrentDmxSpacingValid)
                    {
                        // Spacing stays 0 unless the patch controller says spacing is valid, so
                        // parked patches ignore it.
                        patchedDmxSpacing = currentDmxSpacing;
                    }

                    Provider.SetProperty("Fixtures.PatchOrExchangeCount", colourIndex);
                    colourIndex++;

                    patchedFixtureID = PatchFixture(token, target, fixtureManufacturer, fixtureName, fixtureMode, channelCount, patchedDmxSpacing, currentDmxSpacing, patchingSingleFixture);

                    // PatchFixture returns 0 for dimmer attachments, so only newly created
                    // fixtures are reported in the completion event.
                    if (patchedFixtureID > 0)
                    {
                        titanIds.Add(patchedFixtureID);
                    }

                    firstThrough = false;
                }

                // Cleared only on success; when an exception leaves this block, the operation is
                // kept so it can be resumed.
                ActivePatchOperation = null;
                Provider.FireEvent("Fixtures.PatchFixturesComplete", new ActionParameter("TitanFixtureIds", titanIds));
            }
            finally
            {
                // Runs on both success and failure so that the personality list reflects whatever
                // was patched before an error.
                RefreshFixturePersonalityList();

                PatchOrExchangeInProgress = false;
            }
        }

        /// <summary>
        /// Clears the and resume patch fixtures.
        /// </summary>
        /// <param name="currentDmxSpacing">Current dmx spacing.</param>
        [MenuAction("Patch.ClearAddressRangeAndResumePatch", "Resume Patch", false)]
        public void ClearAndResumePatchFixtures(int currentDmxSpacing)
        {
            // Reads the operation left behind by a failed patch; nothing happens if no patch is
            // pending.
            PatchOperation patchOperation = ActivePatchOperation;
            AcwTransactionToken token = Session.CreateScriptToken(null);

            if (patchOperation != null)
            {
                // The range is cleared first and the patch then reruns with the original handles
                // and model but with the spacing supplied now.
                ClearAddressRangeForPatch(token, patchOperation);
                PatchFixtures(token, patchOperation.HandleList, patchOperation.FixtureManufacturer, patchOperation.FixtureName, patchOperation.FixtureMode, currentDmxSpacing);
            }
        }

        private void ClearAddressRangeForPatch(AcwTransactionToken token, PatchOperation patchOperation)
        {
            // Clearing always starts at the patch controller's current address.
            DmxAssignment workingAddress = new DmxAssignment(this.patchController.CurrentDmxAssignment.AbsoluteAddress());

            int channelCount = this.TitanFixtures.GetFixtureDmxChannelCount(patchOperation.FixtureManufacturer, patchOperation.FixtureName, patchOperation.FixtureMode);
            // Width covers every fixture in the operation packed back to back, e.g. a 16-channel
            // mode on 4 handles clears 64 channels; any extra spacing between fixtures is not
            // included.
            channelCount *= patchOperation.HandleList.Count;

            Patch.ClearAddressRange(token, workingAddress, channelCount);
        }

        /// <summary>
        /// Returns the new Titan fixture id for a vacant target and 0 when the target's existing
        /// dimmer took the patch instead; exceptions carry every failure.
        /// </summary>
        private int PatchFixture(AcwTransactionToken token, HandleReference target, 
            string fixtureManufacturer, string fixtureName, string fixtureMode, 
            int requiredChannels, int dmxSpacing, int userSpecifiedDmxSpacing, bool patchingSingleFixture)
        {
            int fixtureId;

            if (handleController.Vacant(target))
            {
                fixtureId = -1;
                DmxAssignment workingAddress = new DmxAssignment(this.patchController.CurrentDmxAssignment.AbsoluteAddress());

                if (workingAddress.Universe < 0 || workingAddress.Address < 0)
                {
                    // A negative universe or address turns into a parked patch.
                    workingAddress = DmxAssignment.Parked;
                }

                string address;
                // On failure, the out string holds the message shown to the user.
                if (!this.patchController.ValidatePatchAddress(workingAddress, requiredChannels, out address))
                {
                    throw new ObvolinMenuErrorReportException(address);
                }
                // Last channel of the range, e.g. a start of 1 with 16 channels ends at 16.
                DmxAssignment endDmxAssignment = new DmxAssignment(this.patchController.CurrentDmxAssignment.AbsoluteAddress() + (requiredChannels - 1));
                List<int> dmxInUse = this.TitanFixtures.DmxRangeUsage(workingAddress, endDmxAssignment, false);

                // If we're trying to patch addresses that are occupied, throw an exception
                if (dmxInUse.Count > 0)
                {
                    // Will throw exception if settings say so.
                    this.AddressRangeInUse(token, workingAddress, requiredChannels);
                }

                try
                {
                    fixtureId = TitanFixtures.PatchFixture(token, fixtureManufacturer, fixtureName, fixtureMode, workingAddress, patchController.CurrentUserNumber);

                    // A non-empty pending legend is applied to the new fixture in the same
                    // transaction.
                    if (this.patchController.PendingLegend != "")
                    {
                        TitanFixtures.SetFixtureLegend(token, fixtureId, this.patchController.PendingLegend);
                    }

                    // Binds the new fixture to the target handle; a handle that already has a
                    // non-Unassigned placement for this id makes this throw.
                    ClaimHandle(fixtureId, target, token);

                    if (patchingSingleFixture)
                    {
                        // For a single fixture, a user spacing wider than the mode leaves a gap:
                        // e.g. spacing 20 with 16 channels moves the next address on by 16 and
                        // then by a further 4.
                        if (Patch.CurrentDmxSpacingValid && userSpecifiedDmxSpacing > requiredChannels)
                        {
                            // Refresh patch address to keep reference values up-to-date
                            this.patchController.RefreshNextPatchAddress(requiredChannels);

                            // Then override into custom channel gap
                            this.patchController.SetNextPatchAddress(userSpecifiedDmxSpacing - requiredChannels, requiredChannels);
                        }
                        else
                        {
                            this.patchController.RefreshNextPatchAddress(requiredChannels);
                        }
                    }
                    else if (workingAddress.IsParked())
                    {
                        // A parked patch has no address to advance, so only the user number moves
                        // on.
                        this.patchController.RefreshNextUserNumber();
                    }
                    else
                    {
                        // In a multi-fixture patch, the next address is this fixture's start plus
                        // the spacing; with spacing 0 that is the fixture's own address.
                        this.patchController.RefreshNextPatchAddress(new DmxAssignment(workingAddress.AbsoluteAddress() + dmxSpacing), requiredChannels);                        
                    }
                }
                catch (FaultException<TitanPatchException> pe)
                {
                    ExceptionManager.LogException(pe, TraceEventType.Information);
                    // Titan patch faults are logged at information level and shown as a plain menu
                    // error.
                    throw new ObvolinMenuErrorReportException("Can't patch at that address");
                }
                catch (FaultException<TitanNotFoundException> noe)
                {
                    ExceptionManager.LogException(noe, TraceEventType.Information);
                    // A missing fixture-type mode gets its own exception type.
                    throw new ObvolinFixtureModeDoesNotExistException("Mode does not exist in show");
                }
            }
            else
            {
                // Try to patch a dimmer - exceptions will be thrown if they're not right
                if (!TryPatchPendingDimmer(token, target, new DmxAssignment(patchController.CurrentDmxAssignment.AbsoluteAddress()), fixtureManufacturer, fixtureName, fixtureMode, false))
                {
                    if (!TryPatchAppendDimmer(token, target, new DmxAssignment(patchController.CurrentDmxAssignment.AbsoluteAddress()), fixtureManufacturer, fixtureName, fixtureMode, false))
                    {
                        throw new ObvolinMenuErrorReportException("Handle is is use for " + handleController.GetHandle(target).Description);
                    }
                }

                fixtureId = 0;
            }

            return fixtureId;
        }

        /// <summary>
        /// Repatches the fixture.
        /// </summary>
        /// <param name="patchOperation">Patch operation.</param>
        /// <param name="menuItem">Menu item.</param>
        [MenuAction("PatchFixtureSpecifedMode", null, false)]
        public void RepatchFixture(PatchOperation patchOperation, MenuItem menuItem)
        {
            // The mode comes from the chosen menu item's Id and the spacing from its Tag, which
            // GetShowExistingModeForFixture sets to that mode's channel count, so the fixtures are
            // packed with no gap; a Tag that is not an int makes the cast throw.
            this.PatchFixtures(this.Session.CreateScriptToken("PatchFixture"), patchOperation.HandleList,
                patchOperation.FixtureManufacturer, patchOperation.FixtureName, menuItem.Id, (int)menuItem.Tag);
        }

        [MenuAction("GetShowExistingModeForFixture", null, false)]
        public List<MenuItem> GetShowExistingModeForFixture(PatchOperation patchoperation)
        {
            List<MenuItem> tempObject = new List<MenuItem>();
            try
            {
                // First throws InvalidOperationException when no model matches the manufacturer
                // and name, and that exception is not caught here.
                AcwFixtureModelInformation requestedValue = this.TitanFixtures.FixtureModels.First(model => model.Manufacturer == patchoperation.FixtureManufacturer && model.Model == patchoperation.FixtureName);
                
                foreach (KeyValuePair<string, int> fm in requestedValue.FixtureModesToChannelCount)
                {
                    // Each mode becomes a menu item whose Tag carries its channel count for
                    // RepatchFixture.
                    tempObject.Add(new MenuItem(fm.Key, fm.Key, fm.Key) { Tag = fm.Value});
                }

                return tempObject;
            }
            catch (FaultException<TitanException> fe)
            {
                // A Titan fault is logged as critical, and the items collected so far, possibly
                // none, are returned.
                ExceptionManager.LogException(fe, TraceEventType.Critical);
            }

            return tempObject;
        }

        private void AddressRangeInUse(AcwTransactionToken token, Weltezo.Acw.Titan.DmxAssignment startAddress,
            int width)
        {
            // With PromptForPark on, the caller must react to the exception; with it off, the
            // occupied range is cleared silently in the same transaction.
            if (settingsController.PromptForPark)
            {
                throw new ObvolinPatchAddressRangeInUseException();
            }
            
            Patch.ClearAddressRange(token, startAddress, width);
        }

        /// <summary>
        /// Moves a fixture's Unassigned handle to the target slot, or creates and claims a new
        /// handle when the id has none; a handle already placed in a real group makes this throw
        /// InvalidOperationException.
        /// </summary>
        public FixtureHandle ClaimHandle(int fixtureId, HandleReference targetHandle, AcwTransactionToken token)
        {
            lock (TitanIdToHandleMap)
            {
                FixtureHandle handle = null;
                if (TitanIdToHandleMap.TryGetValue(fixtureId, out handle))
                {
                    // Only the Unassigned group, where GetFixtureHandle parks new handles, counts
                    // as free to move.
                    if (handle.Group == "Unassigned")
                    {
                        handleController.Move(token, handle, targetHandle.Group, targetHandle.Page, targetHandle.Index, false);
                    }
                    else
                    {
                        throw new InvalidOperationException("Attempt to claim an already claimed handle");
                    }
                }
                else
                {
                    handle = new FixtureHandle(targetHandle.Group, targetHandle.Page,
                                               targetHandle.Index, fixtureId);
                    handleController.ClaimHandle(token, handle);
                }

                return handle;
            }
        }

        /// <summary>
        /// Dummy handles are claimed without a group position.
        /// </summary>
        public FixtureHandle AssignDummyFixtureHandle(int fixtureId)
        {
            FixtureHandle handle = new DummyFixtureHandle(fixtureId);
            handleController.ClaimUnassignedHandle(handle);
            return handle;
        }

        public FixtureHandle AssignGlobalFixtureHandle(int fixtureId)
        {
            FixtureHandle handle = new GlobalFixtureHandle(fixtureId);
            handleController.ClaimUnassignedHandle(handle);
            // Stored so that later GetFixtureHandle calls return it without asking Titan.
            this.GlobalFixtureHandle = handle;
            return handle;
        }

        public void ReleaseFixtureHandle(FixtureHandle handle)
        {
            // Listeners are notified before the handle controller releases the handle, using a
            // token created just for this release.
            if (alc != null)
                alc(this, new FixtureHandleEventArgs(handle));

            handleController.ReleaseHandle(Session.CreateScriptToken("Release Fixture Handle"), handle);
        }

        /// <summary>
        /// Should the SCansInLibrary menu toggle include DMX address (for patch) or not.
        /// </summary>
        public Boolean ShowDmxAddress
        {
            get { return showDmxAddress.Value; }
            set { showDmxAddress.Value = value; }
        }

        /// <summary>
        /// Backed by a value wrapper like the other settable properties here; the getter and setter
        /// only pass the value through.
        /// </summary>
        public HandleHaloView ShowHalo
        {
            get { return showHalo.Value; }
            set { showHalo.Value = value; }
        }
    }
}
