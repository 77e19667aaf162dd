using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
// ReSharper disable CheckNamespace
namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Provides Fixture related methods and exposes the first general <see cref="StateInfo"/> object, <see cref="Info.FixtureStateInfo"/>
    /// </summary>
    /// <remarks>
    /// Because this controller has to retrieve a lot of information from the Titan Engine this is done <b>asynchronosuly</b>. This means that
    /// every property returns the last known value until this value is updated. As a consequence of this you should register for events that
    /// notify the user of changes to a property value e.g. <see cref="Weltezo.Titan.Controllers.Info.FixtureControlStateInfo.ControlInfoChanged"/> if you want to
    /// update your UI. 
    /// </remarks>
    public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider, IActiveFixtureVideoSink, IDistributedMenuProperties
    {
        #region Events and Callbacks

        #region From Titan Controls Events and Callbacks

        /// <summary>
        /// Applies fresh fixture information to the cached state item. When callTitan is true it
        /// also fetches control data from the engine. Nothing happens if the item is not cached or
        /// the fixtures client is gone.
        /// </summary>
        private void UpdateInfoItem(int id, FixtureInformation newFixtureInfo, bool callTitan)
        {
            StateInfo stateInfo;
            if (TryGetInfoItem(id, out stateInfo) && TitanFixtures != null)
            {
                try
                {
                    var fixtureInfo = stateInfo as FixtureStateInfo;

                    var addedProgrammerIds = new List<int>();
                    var removedProgrammerIds = new List<int>();
                    // Works out whether the fixture is in one of the current user's programmers.
                    // This must be computed before the cached info is replaced, because the editor
                    // state handler compares it with the old state to fill the added and removed
                    // lists.
                    bool isInContextProgrammer = newFixtureInfo.Programmers != null && newFixtureInfo.Programmers.Contains(Programmers.CurrentProgrammerIds);
                    OnFixtureEditorStateChanged(id, fixtureInfo, isInContextProgrammer, newFixtureInfo.Programmers, addedProgrammerIds, removedProgrammerIds);

                    // Check whether the new DMX address is different from that in the cached fixture info.
                    var dmxAddressChanged = fixtureInfo.FixtureInfo != null && fixtureInfo.FixtureInfo.DmxAddress != newFixtureInfo.DmxAddress;

                    // The repatch check above reads the old address, so it must run before this
                    // replacement.
                    fixtureInfo.FixtureInfo = newFixtureInfo;
                    // Set after the assignment, because the new object from the engine carries no
                    // context flag of its own.
                    fixtureInfo.FixtureInfo.IsInContextProgrammer = isInContextProgrammer;
                    FixtureTypeModes.FillFixtureTypeModeInfo(id);

                    if (callTitan)
                    {
                        //We have to refetch that controls if the fixture type changed or if we put it in template mode or disable template.
                        if (fixtureInfo.ControlsInvalidated)
                        {
                            // The refill clears the flag only when it completes. If the refill
                            // hits a communication error, the flag stays set and the next update
                            // retries.
                            FillControlsInformation(id);
                        }
                        else if (fixtureInfo.Stale)
                        {
                            // A stale fixture keeps its control structure and only has its control
                            // values and programmer state refreshed.
                            var fetchedControls = TitanFixtures.GetFixtureControls(id, AcwRecordMask.ALL);

                            //Need to update set of fixture controls.
                            foreach (var fetchedControl in fetchedControls)
                            {
                                FixtureControlStateInfo infoControl;
                                if (fixtureInfo.ControlMap.TryGetValue(fetchedControl.Id, out infoControl))
                                {
                                    // The mask update compares against the old ControlInfo, so it
                                    // must run before ControlInfo is replaced on the next line.
                                    UpdateFixtureProgrammerAttributeGroups(fixtureInfo, infoControl, fetchedControl.Levels.Any(v => v.IsInProgrammer()));
                                    infoControl.ControlInfo = fetchedControl;
                                }
                                else
                                {
                                    // An id from the engine that is not in the map means the
                                    // cached structure is out of date. The cache is rebuilt
                                    // instead of partly patching it.
                                    ExceptionManager.LogException(new ObvolinExpertPanelException(String.Format("Had to recover from corrupted control list for fixture {0}.", id)), TraceEventType.Information);
                                    ClearControlInfoCache();
                                    FillControlsInformation(id);
                                    break; // Exit the foreach and let the new control information handle everything.  When the new information finishes this function will run again
                                }
                            }
                        }
                    }

                    // The repatched event is raised only after the cache holds the new address, so
                    // listeners see the updated info.
                    if (dmxAddressChanged)
                        OnFixtureRepatched(id);

                    //We call this regardless of any updates as we want to make sure we have an update so we can update user menus even if there were not new updates received from the engine.
                    stateInfo.OnUpdated();

                    // Programmer membership changes are reported last, after the item has raised
                    // its own update.
                    OnProgrammerFixturesChanged(addedProgrammerIds, removedProgrammerIds);

                }
                catch (FaultException<TitanFixtureNotFoundException> ex)
                {
                    //This can happen if we apply something stateful to a non-existing fixture. To recover we 'delete' it in the cache.
                    ex.Data["RequestedId"] = id;
                    // Records both the requested id and the id in the fault detail, since they may
                    // differ.
                    ex.Data["FaultedId"] = ex.Detail.FixtureId;
                    ExceptionManager.LogException(ex, TraceEventType.Warning);
                    // The missing fixture is removed from the cache as if the engine had deleted
                    // it.
                    InfoItemDeleted(id);
                }
                catch (CommunicationException communicationException)
                {
                    ExceptionManager.LogException(communicationException, TraceEventType.Warning);
                }
                catch (ObjectDisposedException unusedException)
                {
                    ExceptionManager.LogException(unusedException, TraceEventType.Information);
                }
            }
        }

        /// <summary>
        /// Controls are cached per fixture type and control id, so fixtures of the same type share
        /// one entry. The key is the type string with the control id appended, so a type string
        /// ending in a digit can collide with another type: "A1" with control 23 and "A12" with
        /// control 3 both give "A123".
        /// </summary>
        private bool TryGetControlInfoCache(int fixtureId, string fixtureType, int controlId, out FixtureControlCachedValues cachedValues)
        {
            lock (controlInfoCacheLock)
            {
                var valuesKey = fixtureType + controlId.ToString();
                if (!controlInfoCache.TryGetValue(valuesKey, out cachedValues))
                {
                    // On a miss, the functions and default values for every control of this
                    // fixture are fetched in one pass. The other controls of the same type then
                    // hit the cache instead of calling the engine again. The lock is held across
                    // these engine calls, so any other cache lookup waits for them to finish.
                    var attributesFunctions = TitanFixtures.GetFixtureControlFunctionsAll(fixtureId, false);
                    if (attributesFunctions == null)
                    {
                        return false;
                    }
                    foreach (var attributeFunctions in attributesFunctions)
                    {
                        cachedValues = new FixtureControlCachedValues();
                        cachedValues.DefaultValues = TitanFixtures.GetFixtureControlDefaultValues(fixtureId, attributeFunctions.ControlId);
                        cachedValues.FunctionInformation = attributeFunctions.Functions;
                        controlInfoCache[fixtureType + attributeFunctions.ControlId.ToString()] = cachedValues;
                    }
                    // The result still comes from a lookup after filling. It is false when the
                    // engine reported no functions for this control, and the caller then skips
                    // that control.
                    return controlInfoCache.TryGetValue(valuesKey, out cachedValues);
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Called when a control id from the engine is missing from the cached map. The per-type
        /// values may no longer match the fixture's controls, so the whole cache is dropped and
        /// rebuilt on the next lookup.
        /// </summary>
        private void ClearControlInfoCache()
        { 
            lock (controlInfoCacheLock)
                controlInfoCache.Clear();

        }

        /// <summary>
        /// Rebuilds a fixture's control map from the engine. Existing FixtureControlStateInfo
        /// objects are reused by id, so subscribers keep their references. Controls with no cached
        /// functions are left out of the new map.
        /// </summary>
        public void FillControlsInformation(int id)
        {

            StateInfo stateInfo;
            if (TryGetInfoItem(id, out stateInfo) && TitanFixtures != null)
            {
                try
                {
                    var fixtureInfo = stateInfo as FixtureStateInfo;
                    var fixtureControls = TitanFixtures.GetFixtureControls(id, AcwRecordMask.ALL);
                    var newControlMap = new Dictionary<int, FixtureControlStateInfo>();

                    // The attribute group lists are cleared first, because every control is added
                    // back to them below.
                    fixtureInfo.ResetControlGroupMapping();

                    string fixtureType;
                    FixtureControlCachedValues cachedValues;
                    foreach (var fixtureControlInformation in fixtureControls)
                    {
                        // The type-mode string sets the cache key, so fixtures that share a type
                        // and mode share cached values.
                        fixtureType = fixtureInfo.GetFixtureTypeModeString;
                        if (!TryGetControlInfoCache(id, fixtureType, fixtureControlInformation.Id, out cachedValues))
                            continue;

                        //Attach the control information to the read existing or a new info state
                        FixtureControlStateInfo infoControl;
                        if (fixtureInfo.ControlMap == null || !fixtureInfo.ControlMap.TryGetValue(fixtureControlInformation.Id, out infoControl))
                            infoControl = new FixtureControlStateInfo();

                        infoControl.FixtureId = fixtureInfo.FixtureId;
                        infoControl.ControlId = fixtureControlInformation.Id;

                        // Only the first level carries over the previously known programmer id.
                        // Every other value comes fresh from the engine.
                        ControlValue controlValue = fixtureControlInformation.Levels[0];
                        if (controlValue != null)
                            controlValue.ProgrammerId = infoControl.ControlInfo != null ? infoControl.ControlInfo.Levels[0].ProgrammerId : 0;

                        infoControl.DefaultValues = cachedValues.DefaultValues;
                        infoControl.Functions.Clear();
                        foreach (var f in cachedValues.FunctionInformation)
                        {
                            infoControl.Functions.Add(f.Id, f);
                        }

                        // Connect them right away so we can get event notifications when records are being deleted.
                        infoControl.ControlInfo = fixtureControlInformation;

                        // Controls can have control time, palettes, effect and presets in the programmer regardless of their programmer state at this stage
                        // We overwrite the programmer state on GetFixture...() or GetInfoItem() at a later stage with the correct programmer state.
                        // Add the fixture control to the tree explicitly. At a later stage further information data will be filled such as
                        // function information, default values etc. but the structure is already present so even empty info items are found in update loops

                        fixtureInfo.ControlsPerAttributeGroup[fixtureControlInformation.Group].Add(infoControl);

                        // Map the fixture control to the Id to allow fast lookup for controls
                        newControlMap.Add(fixtureControlInformation.Id, infoControl);

                        // Add or update the fixture control on information items
                        Controls.AddOrUpdateInfoItem(fixtureInfo.FixtureId, fixtureControlInformation.Id, infoControl);
                    }

                    // The map is swapped in one assignment, so readers see either the whole old
                    // map or the whole new one. If an exception is thrown partway through, the old
                    // map is kept, but the group lists have already been reset.
                    fixtureInfo.ControlMap = newControlMap;
                    fixtureInfo.ControlsInvalidated = false;
                }
                catch (CommunicationException communicationException)
                {
                    ExceptionManager.LogException(communicationException, TraceEventType.Warning);
                }
                catch (ObjectDisposedException unusedException)
                {
                    ExceptionManager.LogException(unusedException, TraceEventType.Information);
                }
            }
        }

        #endregion
        #region IActiveFixtureVideoSink Members

        /// <summary>
        /// Video events are accepted and ignored.
        /// </summary>
        public void OnEvent(FixtureEvents id, AcwEventData eventData)
        {
        }

        #endregion
        #region IControlChangedSink Members
        /// <summary>
        /// Queue an action to process the change in an asynchronous background. (for small MIO)
        /// </summary>
        public void OnControlChanged(object sender, ControlChangedEventArgs e)
        {
            // Work is moved off the caller's thread. The captured arguments are processed later,
            // in queue order.
            BeginInvoke(new Action(() => ProcessControlChanged(e)));
        }

        /// <summary>
        /// There is no per-control detail for live effect changes, so every control of each listed
        /// fixture raises an update.
        /// </summary>
        public void LiveEffectChanged(IEnumerable<int> FixtureIds)
        {
            foreach (int FixtureId in FixtureIds)
            {
                StateInfo stateStateInfo;
                if (TryGetInfoItem(FixtureId, out stateStateInfo) && stateStateInfo is FixtureStateInfo)
                    foreach (var ctrl in ((FixtureStateInfo)stateStateInfo).ControlMap.Values)
                    {    // Better would be to only set this for those controls that actually have changed - however we don't have this information available
                        ctrl.OnUpdated();
                    }
            }
        }

        /// <summary>
        /// Handle the receiving of control changed events and process the information. (for small MIO)
        /// </summary>
        /// <param name="e"></param>
        public void ProcessControlChanged(ControlChangedEventArgs e)
        {
            // Applies a batch of control value changes to the cached controls and updates the
            // programmer group mask. Any exception stops the rest of the batch and is only logged.
            var controlStates = e.FixtureControls;
            if (controlStates != null && controlStates.Items != null)
            {
                try
                {
                    foreach (var keyValuePair in controlStates.Items)
                    {
                        var fixtureControlChangedData = keyValuePair.Value;

                        StateInfo stateStateInfo = null;
                        if (TryGetInfoItem(fixtureControlChangedData.FixtureId, out stateStateInfo))
                        {
                            var fixtureInfo = stateStateInfo as FixtureStateInfo;

                            //Put the intensity off the state info onto the FixtureInformation.Intensity property.
                            if (fixtureInfo.FixtureInfo != null && fixtureControlChangedData.ControlId == 16)
                            {
                                fixtureInfo.FixtureInfo.Intensity = fixtureControlChangedData.Value;
                                fixtureInfo.OnUpdated();
                            }

                            FixtureControlStateInfo controlStateInfo = null;
                            if (fixtureInfo.ControlMap.TryGetValue(fixtureControlChangedData.ControlId, out controlStateInfo))
                            {
                                bool newProgrammerState = false;
                                // Only levels 0 to 2 are checked, so the Levels array must hold at
                                // least three entries. The first level found in the programmer
                                // decides the state. For example, if levels 0 and 1 are both in
                                // the programmer, only level 0 is looked at.
                                for (int i = 0; i < 3; i++)
                                {
                                    newProgrammerState = fixtureControlChangedData.Levels[i].IsInProgrammer();
                                    if (newProgrammerState)
                                    {
                                        if (!fixtureControlChangedData.Levels[i].PaletteIds.IsEmpty)
                                        {
                                            // The last edited control is recorded only when the
                                            // programmer level uses palettes.
                                            fixtureInfo.LastEditedFixtureControlId = fixtureControlChangedData.ControlId;
                                        }
                                        break; // We only want to check one level one to prevent reporting two values as being in fixture programmers e.g. 'Pan' and 'Pan life'
                                    }
                                }
                                // The mask is updated before the control data is replaced, because
                                // it compares against the current ProgrammerLevel.
                                UpdateFixtureProgrammerAttributeGroups(fixtureInfo, controlStateInfo, newProgrammerState);
                                Controls.UpdateFixtureControlData(controlStateInfo, fixtureControlChangedData);
                            }
                        }
                    }
                }
                catch (Exception unusedException)
                {
                    ExceptionManager.LogException(unusedException, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Add or remove the attributegroup of a control from the AttributeGroupInProgrammer mask
        /// </summary>
        /// <param name="fixtureInfo">The FixtureInfo</param>
        /// <param name="infoControl">The FixtureControlStateInfo with the control information</param>
        /// <param name="newProgrammerState">The new programmer state - true is in programmer, false is not in programmer</param>
        private void UpdateFixtureProgrammerAttributeGroups(FixtureStateInfo fixtureInfo, FixtureControlStateInfo infoControl, bool newProgrammerState)
        {
            // Nothing changes unless the programmer state actually flips. The group bit is set
            // when any control of the group enters the programmer. It is cleared only when no
            // other control of that group remains in the programmer.
            if (infoControl.ControlInfo.ProgrammerLevel.IsInProgrammer() != newProgrammerState)
            {
                if (newProgrammerState)
                {
                    fixtureInfo.AttributeGroupInProgrammer |= infoControl.ControlInfo.Group;
                }
                else
                {
                    // Get the list of control in that attibutegroup and search for another control in the programmer
                    var controlsInGroup = fixtureInfo.ControlsPerAttributeGroup[infoControl.ControlInfo.Group];
                    // The control is removed from its group list before the check, so its own old
                    // state does not keep the bit set. The control is added back after the
                    // check.
                    controlsInGroup.RemoveAll(info => info.ControlId == infoControl.ControlId);
                    bool inProgrammer = controlsInGroup.Any(controlInGroup => controlInGroup.ControlInfo.ProgrammerLevel.IsInProgrammer());
                    controlsInGroup.Add(infoControl);
                    if (!inProgrammer)
                    {
                        fixtureInfo.AttributeGroupInProgrammer &= ~infoControl.ControlInfo.Group;
                    }
                }
            }
        }

        #endregion
        #region IControlTimesChangedSink Members
        /// <summary>
        /// Queue an action to process the change in an asynchronous background. (for small MIO)
        /// </summary>
        public void OnControlTimesChanged(object sender, ControlTimesChangedEventArgs e)
        {
            BeginInvoke(new Action(() => ProcessControlTimesChanged(e)));
        }

        /// <summary>
        /// Handle the receiving of control changed events and process the information. (for small MIO)
        /// </summary>
        /// <param name="e"></param>
        public void ProcessControlTimesChanged(ControlTimesChangedEventArgs e)
        {
            var controlStates = e.FixtureControls;
            if (controlStates != null && controlStates.Items != null)
            {
                try
                {
                    foreach (var keyValuePair in controlStates.Items)
                    {
                        var fixtureControlTimesChangedData = keyValuePair.Value;

                        StateInfo stateStateInfo = null;
                        if (TryGetInfoItem(fixtureControlTimesChangedData.FixtureId, out stateStateInfo))
                        {
                            var fixtureInfo = stateStateInfo as FixtureStateInfo;
                            FixtureControlStateInfo controlStateInfo = null;
                            if (fixtureInfo.ControlMap.TryGetValue(fixtureControlTimesChangedData.ControlId, out controlStateInfo))
                            {
                                bool newProgrammerState = fixtureControlTimesChangedData.Times.InProgrammer;
                                UpdateFixtureProgrammerAttributeGroupsTimes(fixtureInfo, controlStateInfo, newProgrammerState);
                                Controls.UpdateFixtureControlTimes(controlStateInfo, fixtureControlTimesChangedData);
                            }
                        }
                    }
                }
                catch (Exception unusedException)
                {
                    ExceptionManager.LogException(unusedException, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Set and unset AttributeGroupInProgrammer times bit
        /// </summary>
        /// <param name="fixtureInfo">The FixtureInfo</param>
        /// <param name="infoControl">The FixtureControlStateInfo with the control information</param>
        /// <param name="newProgrammerState">The new programmer state - true is in programmer, false is not in programmer</param>
        private void UpdateFixtureProgrammerAttributeGroupsTimes(FixtureStateInfo fixtureInfo, FixtureControlStateInfo infoControl, bool newProgrammerState)
        {
            // Here the old state is taken as "has fade or delay time". When times enter the
            // programmer, both the control's group bit and the category bit are set.
            if ((infoControl.ControlInfo.Times.HasFadeTime || infoControl.ControlInfo.Times.HasDelayTime) != newProgrammerState)
            {
                if (newProgrammerState)
                {
                    fixtureInfo.AttributeGroupInProgrammer |= infoControl.ControlInfo.Group;
                    fixtureInfo.AttributeGroupInProgrammer |= AcwRecordMask.FIXTURE_ATTRIBUTE_CATEGORY;
                }
                else
                {
                    // Get the list of control in that attibutegroup and search for another control with times in the programmer
                    var controlsInGroup = fixtureInfo.ControlsPerAttributeGroup[infoControl.ControlInfo.Group];

                    // Unlike the level update, this group check runs before the control is removed
                    // from the list, so the control's own programmer level counts.
                    bool inProgrammerGroup = controlsInGroup.Any(controlInGroup => controlInGroup.ControlInfo.ProgrammerLevel.IsInProgrammer());
                    if (!inProgrammerGroup)
                    {
                        fixtureInfo.AttributeGroupInProgrammer &= ~infoControl.ControlInfo.Group;
                    }

                    // The category bit is cleared only when no other control left in this group
                    // has times in the programmer.
                    controlsInGroup.RemoveAll(info => info.ControlId == infoControl.ControlId);
                    bool inProgrammerType = controlsInGroup.Any(controlInGroup => controlInGroup.ControlInfo.Times.InProgrammer);
                    if (!inProgrammerType)
                    {
                        fixtureInfo.AttributeGroupInProgrammer &= ~AcwRecordMask.FIXTURE_ATTRIBUTE_CATEGORY;
                    }
                }
            }
        }

        #endregion
        #region IControlFunctionsChangedSink Members
        /// <summary>
        /// Queue an action to process the change in an asynchronous background. (for small MIO)
        /// </summary>
        public void OnControlFunctionsChanged(object sender, ControlFunctionsChangedEventArgs e)
        {
            BeginInvoke(new Action(() => ProcessControlFunctionsChanged(e)));
        }

        /// <summary>
        /// Handle the receiving of control changed events and process the information. (for small MIO)
        /// </summary>
        /// <param name="e"></param>
        public void ProcessControlFunctionsChanged(ControlFunctionsChangedEventArgs e)
        {
            var controlStates = e.FixtureControls;
            if (controlStates != null && controlStates.Items != null)
            {
                try
                {
                    StateInfo stateStateInfo = null;

                    // Only controls already in the map are notified. The visible functions are
                    // passed on without changing the cached function list.
                    foreach (var fixtureControlDefaultValueChangedData in controlStates.Items.Values)
                    {
                        if (TryGetInfoItem(fixtureControlDefaultValueChangedData.FixtureId, out stateStateInfo))
                        {
                            FixtureStateInfo fixtureInfo = stateStateInfo as FixtureStateInfo;
                            if (fixtureInfo != null)
                            {
                                FixtureControlStateInfo controlInfo;
                                if (fixtureInfo.ControlMap.TryGetValue(fixtureControlDefaultValueChangedData.ControlId, out controlInfo))
                                {
                                    controlInfo.RaiseControlFunctionsChanged(fixtureControlDefaultValueChangedData.VisibleFunctions);
                                }
                            }
                        }
                    }
                }
                catch (Exception unusedException)
                {
                    ExceptionManager.LogException(unusedException, TraceEventType.Error);
                }
            }
        }

        #endregion

        #region IEditorStateChangedSink Members

        /// <summary>
        /// Update the fixture IsInProgrammer properties, MIO enabled items.
        /// </summary>
        public void OnEditorStateChanged(object sender, EditorStateChangedEventArgs e)
        {
            // Runs on the caller's thread, not through BeginInvoke. FixtureStates is not checked
            // for null here, so a missing payload ends up in the catch and is logged.
            var fixtureStates = e.FixtureStates;

            try
            {
                StateInfo stateTypeInfo = null;
                //Set up some lists to note the ids of any fixtures added or removed from the current user programmer.
                List<int> addedProgrammerIds = new List<int>();
                List<int> removedProgrammerIds = new List<int>();

                foreach (var fixtureData in fixtureStates.Items.Values)
                {
                    if (TryGetInfoItem(fixtureData.FixtureId, out stateTypeInfo))
                    {
                        // A null programmer list is passed here. Only the InProgrammer flag from
                        // the event is known.
                        OnFixtureEditorStateChanged(fixtureData.FixtureId,
                            (FixtureStateInfo)stateTypeInfo,
                            fixtureData.InProgrammer, null,
                            addedProgrammerIds, removedProgrammerIds);
                        stateTypeInfo.OnUpdated();
                    }
                }
                // The added and removed ids from the whole batch are reported together in one
                // event.
                OnProgrammerFixturesChanged(addedProgrammerIds, removedProgrammerIds);
            }
            catch (Exception unusedException)
            {
                ExceptionManager.LogException(unusedException, TraceEventType.Error);
            }
        }
        #endregion

        #region IFixturesSink Members
        private void OnFixtureChanged(object sender, FixtureChangedEventArgs e)
        {
            BeginInvoke(new Action(() => ProcessFixtureChanged(e)));
        }

        /// <summary>
        /// Dispatches each fixture change by type. The first exception stops the remaining changes
        /// in the batch.
        /// </summary>
        private void ProcessFixtureChanged(FixtureChangedEventArgs e)
        {
            var changedState = e.FixtureStates;
            StateInfo stateInfo;

            if (changedState != null && changedState.Items != null)
            {
                try
                {
                    foreach (var fixtureData in e.FixtureStates.Items.Values)
                    {
                        switch (fixtureData.ChangeType)
                        {
                            case AcwFixtureChangeType.Patched:
                                OnFixturePatched(fixtureData.FixtureId, fixtureData.ClientId);
                                break;
                            case AcwFixtureChangeType.Deleted:
                                // Removal and the deleted notification happen under the item map
                                // lock, so no lookup sees the item between the two steps. The
                                // general deleted event is raised outside the lock.
                                lock (itemMapLock)
                                {
                                    RemoveInfoItem(fixtureData.FixtureId);

                                    //this call informs our users of where the item was removed.
                                    InfoItemDeleted(fixtureData.FixtureId);
                                }
                                OnFixtureDeleted(EventArgs.Empty);
                                break;
                            case AcwFixtureChangeType.Updated:
                                UpdateInfoItemAsync(fixtureData.FixtureId);
                                break;
                            case AcwFixtureChangeType.TypeChanged:
                                // A type change invalidates the controls, so the async update
                                // refetches them instead of only refreshing values.
                                if (TryGetInfoItem(fixtureData.FixtureId, out stateInfo))
                                    ((FixtureStateInfo)stateInfo).ControlsInvalidated = true;

                                UpdateInfoItemAsync(fixtureData.FixtureId);
                                break;
                        }
                    }
                }
                catch (Exception unusedException)
                {
                    ExceptionManager.LogException(unusedException, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Handles are created before the patched event is raised, so listeners can resolve them
        /// right away. GetInfoItem skips the forced async update to read the current cached state.
        /// </summary>
        private void OnFixturePatched(int fixtureId, AcwClientId clientId)
        {
            try
            {
                //Automatically create the fixture handles now so that listeners to the fixture patched event have an immediate patch to assign e.g. menu providers.
                GetFixtureHandle(fixtureId);
                var fixtureInfo = GetInfoItem(fixtureId, GetInfoOptions.IgnoreForceAsyncUpdate) as FixtureStateInfo;
                if (fixtureInfo != null)
                {
                    if (fixtureInfo.FixtureInfo != null)
                    {
                        //This will automatically set up the fixture handles for all the cells so that listeners to the fixture repatched event have a shot at correctly assigning cell menu providers
                        foreach (var cellId in fixtureInfo.FixtureInfo.Cells.Keys)
                        {
                            // Cells get their own handles too, keyed by cell id.
                            GetFixtureHandle(cellId);
                        }
                    }
                }

                // Cached fixture models depend on the patch, so they are cleared before listeners
                // are told.
                ClearFixtureModelsCache();
                RaiseFixturesPatchedEvent(clientId);
            }
            catch (Exception unusedException)
            {
                ExceptionManager.LogException(unusedException, TraceEventType.Error);
            }
        }

        private void OnFixtureDeleted(EventArgs args)
        {
            try
            {
                if (ald != null)
                    ald(this, args);
            }
            catch (Exception unusedException)
            {
                ExceptionManager.LogException(unusedException, TraceEventType.Error);
            }
        }

        private void OnFixtureRepatched(int fixtureId)
        {
            try
            {
                // The handle is created only when someone is subscribed.
                if (alb != null)
                {
                    var handle = GetFixtureHandle(fixtureId);
                    alb(this, new FixtureHandleEventArgs(handle));
                }
            }
            catch (Exception unusedException)
            {
                ExceptionManager.LogException(unusedException, TraceEventType.Error);
            }
        }

        #endregion

        #region IGroupsSink Members
        /// <summary>
        /// Raised when there is a Titan Group State changed event.
        /// </summary>
        public event EventHandler<EventArgs<GroupInformation>> GroupChanged
        {
            // Lock-free subscribe: the delegate is combined and swapped in with CompareExchange.
            // If another thread changed the field in the meantime, the loop retries.
            add
            {
                EventHandler<EventArgs<GroupInformation>> current = ali;
                EventHandler<EventArgs<GroupInformation>> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<EventArgs<GroupInformation>>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref ali, combined, previous);
                } while (current != previous);
            }
            // Lock-free unsubscribe, using the same retry-on-conflict loop.
            remove
            {
                EventHandler<EventArgs<GroupInformation>> current = ali;
                EventHandler<EventArgs<GroupInformation>> previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<EventArgs<GroupInformation>>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref ali, reduced, previous);
                } while (current != previous);
            }
        }

        private void OnGroupChanged(object sender, GroupChangedEventArgs e)
        {
            var groupStates = e.GroupStates;
            try
            {
                // A new GroupInformation holding only the id is built and raised for each changed
                // group. The field is read again for each call, so a concurrent unsubscribe to
                // null could throw; that exception is caught and logged.
                if (ali != null)
                {
                    foreach (var group in groupStates.Items.Values)
                    {
                        var info = new GroupInformation { Id = group.GroupId };
                        ali(this, new EventArgs<GroupInformation>(info));
                    }
                }
            }
            catch (Exception unusedException)
            {
                ExceptionManager.LogException(unusedException, TraceEventType.Error);
            }
        }
        #endregion

        #region ISwatchsSink Members
        /// <summary>
        /// Raised when there is a Titan SwatchChanged event.
        /// </summary>
        public event EventHandler<EventArgs<int>> SwatchChanged
        {
            // Same lock-free combine-and-retry pattern as GroupChanged.
            add
            {
                EventHandler<EventArgs<int>> current = alj;
                EventHandler<EventArgs<int>> previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler<EventArgs<int>>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref alj, combined, previous);
                } while (current != previous);
            }
            remove
            {
                EventHandler<EventArgs<int>> current = alj;
                EventHandler<EventArgs<int>> previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler<EventArgs<int>>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref alj, reduced, previous);
                } while (current != previous);
            }
        }

        private void OnSwatchChanged(object sender, SwatchChangedEventArgs e)
        {
            var swatchParameters = e.SwatchParameters;
            try
            {
                // One event is raised per changed swatch id.
                if (alj != null)
                {
                    foreach (var swatch in swatchParameters.Items.Values)
                    {
                        alj(this, new EventArgs<int>(swatch.SwatchId));
                    }
                }
            }
            catch (Exception unusedException)
            {
                ExceptionManager.LogException(unusedException, TraceEventType.Error);
            }
        }
        #endregion

        #endregion
    }
}
