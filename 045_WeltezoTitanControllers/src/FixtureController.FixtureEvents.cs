/*
 * Keeps the controller's cached fixture state in step with change events from the Titan fixture
 * service, then passes those changes on to local listeners. Per-fixture updates go through
 * UpdateInfoItem, which replaces a fixture's FixtureInformation. It then refreshes or rebuilds
 * that fixture's per-control state, using a control cache keyed by fixture type mode string and
 * control id. Value and time updates for controls are queued through
 * controlChangedWorker.UniqueInvoke, while fixture and function changes are posted with
 * BeginInvoke. Each fixture keeps an AttributeGroupInProgrammer bit mask, recomputed as control
 * levels and times enter or leave the programmer. Shared state includes the info item map under
 * itemMapLock, controlInfoCache under controlInfoCacheLock, and exchangedFixtureIds under its own
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Fixtures;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.Utilities.Threading;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan.Clients;
using System.ServiceModel;
namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Main Entry point for performing fixture based actions.
	/// </summary>
    public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, Handles.IHandleFunctionProvider, Acw.Titan.IActiveFixtureVideoSink, IDistributedMenuProperties
    {
		/// <summary>
		/// Fetches every requested id in one GetFixtures call and pushes each result through
		/// UpdateInfoItem with callTitan set, so control data is refreshed as well. Requested ids
		/// that the service does not return are dropped from the cache. When TitanFixtures is null,
		/// nothing is fetched and nothing is removed.
		/// </summary>
		protected override void UpdateInfoItemMarshalledInBulk(IEnumerable<int> ids)
        {
			// Retrieve "bulk" information
			List<FixtureInformation> newFixtureInfos = new List<FixtureInformation>();

			try
			{
				// The try block covers the whole batch, so a communication fault stops all later
				// items in the batch. It is logged at Information or Warning level and is not
				// rethrown.
				if (TitanFixtures != null)
				{
				newFixtureInfos = TitanFixtures.GetFixtures(ids).ToList();

				foreach (FixtureInformation fixtureInfo in newFixtureInfos)
				{
					// Per-item updates run before the missing-id sweep, so returned fixtures are
					// already refreshed when deletions are raised.
					UpdateInfoItem(fixtureInfo.Id, fixtureInfo, true);
				}

					// Now, calculate which items were NOT returned and clean those up
					foreach ( int failRecoveryFixtureId in ids.Where( id => !newFixtureInfos.Any( info => info.Id == id ) ).ToList() )
					{
						// Example: ids {1, 2, 3} with fixtures 1 and 3 returned; fixture 2 is
						// logged, removed from the map and reported deleted. Removal and the
						// deleted notification share itemMapLock so no other map user sees one
						// without the other.
						ExceptionManager.LogException(new Exception("Fixture not found in show: " + failRecoveryFixtureId), TraceEventType.Warning);
						lock (itemMapLock)
						{
							RemoveInfoItem(failRecoveryFixtureId);
							InfoItemDeleted(failRecoveryFixtureId);
						}
					}
				}
			}
			catch (FaultException<TitanFixtureNotAvailableException> faultEx)
			{
				ExceptionManager.LogException(faultEx, TraceEventType.Information);
			}
			catch (CommunicationException commEx)
			{
				ExceptionManager.LogException(commEx, TraceEventType.Warning);
			}
			catch (ObjectDisposedException objDisposedEx)
			{
				ExceptionManager.LogException(objDisposedEx, TraceEventType.Information);
			}
        }

        /// <summary>
        /// Applies a freshly fetched FixtureInformation to an already cached fixture; ids not in
        /// the cache are ignored. With callTitan false, only the fixture record, programmer flags
        /// and type mode info change, and no control data is requested. The stored StateInfo is
        /// assumed to be a FixtureStateInfo.
        /// </summary>
        private void UpdateInfoItem(int id, FixtureInformation newFixtureInfo, bool callTitan)
        {
            StateInfo stateInfo;
            if (TryGetInfoItem(id, out stateInfo))
            {
				if (TitanFixtures != null)
				{

					try
					{
					// Fixture-level selection changes are collected in these two lists and raised
					// together through OnProgrammerFixturesChanged at the end, after OnUpdated.
					FixtureStateInfo fixtureInfo = stateInfo as FixtureStateInfo;

					List<int> addedFixtures = new List<int>();
					List<int> removedFixtures = new List<int>();

					// Update 'In context' flag, returning list of fixtures that need to be flagged
					bool newInProgrammer = (newFixtureInfo.Programmers != null && newFixtureInfo.Programmers.Contains(Programmers.CurrentProgrammerIds));
					// This must run before FixtureInfo is replaced below:
					// OnFixtureEditorStateChanged compares against the old record's
					// IsInContextProgrammer to decide whether the id is added or removed.
					OnFixtureEditorStateChanged(id, fixtureInfo, newInProgrammer, newFixtureInfo.Programmers, addedFixtures, removedFixtures);
					
					// On the first load there is no previous FixtureInfo, so no repatch is
					// reported. The old address is captured here because the assignment below
					// overwrites the record that holds it.
					bool repatched = (fixtureInfo.FixtureInfo != null) ? fixtureInfo.FixtureInfo.DmxAddress != newFixtureInfo.DmxAddress : false;
					DmxAssignment oldDmxAddress = null;

					if (repatched)
					{
						oldDmxAddress = fixtureInfo.FixtureInfo.DmxAddress;
					}
					fixtureInfo.FixtureInfo = newFixtureInfo;
					// The flag is set again on the new record, because OnFixtureEditorStateChanged
					// only updated the old one.
					fixtureInfo.FixtureInfo.IsInContextProgrammer = newInProgrammer;


					FixtureTypeModes.FillFixtureTypeModeInfo(id);

					
					if (callTitan)
					{
						// ControlsInvalidated (set by an AvailableControls change) forces a full
						// rebuild of the control map. Stale only refreshes the values of controls
						// already in the map.
						if (fixtureInfo.ControlsInvalidated)
						{
							FillControlsInformation(id);
							fixtureInfo.ControlsInvalidated = false;
						}
						else if(fixtureInfo.Stale)
						{
							// Each returned control replaces its ControlInfo only after the
							// attribute group mask has been updated. That update compares the
							// previous ControlInfo's programmer level with the new one.
							List<FixtureControlInformation> fixtureControlInfos = TitanFixtures.GetFixtureControls(id, AcwRecordMask.All);
							foreach (FixtureControlInformation fixtureControlInfo in fixtureControlInfos)
							{
								FixtureControlStateInfo fixtureControlStateInfo;
								if(fixtureInfo.ControlMap.TryGetValue(fixtureControlInfo.Id, out fixtureControlStateInfo))
								{
									//calculate programmer state of the attribute group
									UpdateFixtureProgrammerAttributeGroups(fixtureInfo, fixtureControlStateInfo, fixtureControlInfo.Levels.Any(v => v.IsInProgrammer()));

									fixtureControlStateInfo.ControlInfo = fixtureControlInfo;
								}
								else
								{
									// A control id absent from ControlMap means the map no longer
									// matches the service's list. The whole control cache is
									// cleared and the map rebuilt, and the loop stops because the
									// rebuild already holds every control.
									ExceptionManager.LogException(new ObvolinExpertPanelException(String.Format("Had to recover from corrupted control list for fixture {0}.", id)), TraceEventType.Warning);

									ClearControlInfoCache();									
									FillControlsInformation(id);
									
									break;
								}
							}
						}
					}
					// The repatch event is raised after the new record and controls are in place,
					// so handlers see the updated fixture.
					if (repatched)
					{
						OnFixtureRepatched(id, oldDmxAddress, fixtureInfo.FixtureInfo.DmxAddress);
					}

					// Contaminated fixtures are batched: each id is added to exchangedFixtureIds
					// and a deferred run is scheduled 200 ms out. Both steps happen under the
					// list's lock, so the deferred run sees every id added before it.
					if (fixtureInfo.Contaminated)
					{
						lock (exchangedFixtureIds)
						{
							exchangedFixtureIds.Add(id);
							RaiseFixtureExchangeDeferred.RunDefered(TimeSpan.FromMilliseconds(200));
						}
						fixtureInfo.Contaminated = false;
					}

					// Notify of state change -
					stateInfo.OnUpdated();

					// notify 'in context' lists (for on-air, intensity, strobe) on full fixture select change
					OnProgrammerFixturesChanged(addedFixtures, removedFixtures);
					}
					catch (FaultException<TitanFixtureNotFoundException> faultEx)
					{
						// The requested and faulted ids are attached to the exception data before
						// logging. The fixture is then reported deleted through InfoItemDeleted,
						// without a call to RemoveInfoItem here.
						faultEx.Data["RequestedId"] = id;
						faultEx.Data["FaultedId"] = faultEx.Detail.FixtureId;
						ExceptionManager.LogException(faultEx, TraceEventType.Warning);
						InfoItemDeleted(id);
					}
					catch (CommunicationException commEx)
					{
						ExceptionManager.LogException(commEx, TraceEventType.Warning);
					}
					catch (ObjectDisposedException objDisposedEx)
					{
						ExceptionManager.LogException(objDisposedEx, TraceEventType.Information);
					}
				}
            }
        }

        /// <summary>
        /// Reacts to a single property assignment on a cached fixture that already has a
        /// FixtureInformation. Only "DmxAddress" is handled in place; any other property id
        /// triggers a full asynchronous refresh of the fixture.
        /// </summary>
        private void UpdateFixtureProperty(int fixtureId, string propertyId)
        {
            FixtureStateInfo info;
            if (TryGetFixtureInfo(fixtureId, out info))
            {
				if (info.FixtureInfo != null && TitanFixtures != null)
				{

					try
					{
						switch (propertyId)
						{
							case "DmxAddress":
								DmxAssignment newDmxAssignment = TitanFixtures.GetFixtureDmxAddress(fixtureId);
								DmxAssignment oldDmxAssignment = info.FixtureInfo.DmxAddress;
								// When the address differs, the previous value is kept in
								// BackupDmxAddress before the new one is stored. The repatch event
								// is then raised, followed by OnUpdated. When the address is
								// equal, nothing is raised.
								if (newDmxAssignment != info.FixtureInfo.DmxAddress)
								{
									info.FixtureInfo.BackupDmxAddress = info.FixtureInfo.DmxAddress;
									info.FixtureInfo.DmxAddress = newDmxAssignment;
									OnFixtureRepatched(fixtureId, oldDmxAssignment, newDmxAssignment);
									info.OnUpdated();
								}
								break;
							default:
								UpdateInfoItemAsync(fixtureId);
								break;
						}
					}
					catch (CommunicationException commEx)
					{
						ExceptionManager.LogException(commEx, TraceEventType.Warning);
					}
					catch (ObjectDisposedException objDisposedEx)
					{
						ExceptionManager.LogException(objDisposedEx, TraceEventType.Information);
					}
				}
            }
        }

        #region fixture control
        /// <summary>
        /// Looks up cached default values and function lists for one control, keyed by fixture type
        /// mode string plus control id. Fixtures sharing a type mode share entries. The lock is
        /// held across the service calls, so concurrent misses are filled by one caller at a time.
        /// </summary>
        private bool TryGetControlInfoCache(int fixtureId, string fixtureType, int controlId, out FixtureControlCachedValues cachedValues)
        {
            lock (controlInfoCacheLock)
            {
                // Example: type mode string "A" with control id 12 gives the key "A12". The same
                // concatenation is used when the entries are stored below.
                string cacheFixtureTypeControlId = fixtureType + controlId;
                if (!controlInfoCache.TryGetValue(cacheFixtureTypeControlId, out cachedValues))
                {
                    // On a miss, the functions for every control of this fixture are fetched, and
                    // one default-values call is made per control. The cache is then filled for
                    // the whole type mode, not just the requested control.
                    List<FixtureControlFunctionsList> functionsList = TitanFixtures.GetFixtureControlFunctionsAll(fixtureId, false);
                    if (functionsList != null)
                    {
                        foreach (FixtureControlFunctionsList functions in functionsList)
                        {
                            cachedValues = new FixtureControlCachedValues();
                            cachedValues.DefaultValues = TitanFixtures.GetFixtureControlDefaultValues(fixtureId, functions.ControlId);
                            cachedValues.FunctionInformation = functions.Functions;
                            controlInfoCache[fixtureType + functions.ControlId] = cachedValues;
                        }
                        // After filling, the result is true only if the service returned the
                        // requested control. Otherwise it is false, and so is a null function
                        // list.
                        return controlInfoCache.TryGetValue(cacheFixtureTypeControlId, out cachedValues);
                    }
                    return false;
                }
                return true;
            }
        }

        private void ClearControlInfoCache()
        {
            lock (controlInfoCacheLock)
            {
                controlInfoCache.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds ControlMap and the per-attribute-group lists for a cached fixture from the
        /// service's control list. Existing FixtureControlStateInfo objects are reused, so anything
        /// holding a reference keeps receiving updates. Controls without cached function data are
        /// left out of the new map.
        /// </summary>
        public void FillControlsInformation(int id)
        {
            StateInfo stateInfo;
            if (TryGetInfoItem(id, out stateInfo))
            {
				if (TitanFixtures != null)
				{
					try
					{
						FixtureStateInfo fixtureStateInfo = stateInfo as FixtureStateInfo;

						List<FixtureControlInformation> fixtureControlInfos = TitanFixtures.GetFixtureControls(id, AcwRecordMask.All);

						// A new dictionary is built and swapped in only at the end, so readers of
						// ControlMap never see a partly filled map.
						Dictionary<int, FixtureControlStateInfo> controlMap = new Dictionary<int, FixtureControlStateInfo>();

						// Reset group mapping
						fixtureStateInfo.ResetControlGroupMapping();

						if (fixtureControlInfos != null)
						{
							foreach (FixtureControlInformation fixtureControlInfo in fixtureControlInfos)
							{
								// The type mode string is read for each control; it keys the
								// function/default cache, so controls of fixtures sharing a mode
								// hit the same entries.
								string fixtureType = fixtureStateInfo.GetFixtureTypeModeString;
								FixtureControlCachedValues cachedValues;
								if (TryGetControlInfoCache(id, fixtureType, fixtureControlInfo.Id, out cachedValues))
								{
									FixtureControlStateInfo targetInfo;
									if (fixtureStateInfo.ControlMap == null || !fixtureStateInfo.ControlMap.TryGetValue(fixtureControlInfo.Id, out targetInfo))
									{
										targetInfo = new FixtureControlStateInfo();
									}

									targetInfo.FixtureId = fixtureStateInfo.FixtureId;
									targetInfo.ControlId = fixtureControlInfo.Id;
									// The ProgrammerId of the first level is carried over from the
									// previous ControlInfo, or set to 0 for a new control, because
									// the fresh record replaces the old one below.
									ControlValue level4Override = fixtureControlInfo.Levels[0];
									if (level4Override != null)
									{
										level4Override.ProgrammerId = (targetInfo.ControlInfo != null) ? targetInfo.ControlInfo.Levels[0].ProgrammerId : 0;
									}
									targetInfo.DefaultValues = cachedValues.DefaultValues;
									// Functions are cleared and refilled from the cache, keyed by
									// function id. A duplicate function id in the cached list
									// would make Add throw, which aborts the rebuild.
									targetInfo.Functions.Clear();
									foreach (FixtureControlFunctionInformation function in cachedValues.FunctionInformation)
									{
										targetInfo.Functions.Add(function.Id, function);
									}
									targetInfo.ControlInfo = fixtureControlInfo;

									// After ResetControlGroupMapping above, each kept control is
									// appended to the list for its attribute group.
									// UpdateFixtureProgrammerAttributeGroups later reads that
									// list.
									fixtureStateInfo.ControlsPerAttributeGroup[fixtureControlInfo.Group].Add(targetInfo);

									// The control is also registered with the Controls collection
									// under the fixture and control ids. Add here throws if the
									// service lists the same control id twice.
									controlMap.Add(fixtureControlInfo.Id, targetInfo);
									Controls.AddOrUpdateInfoItem(fixtureStateInfo.FixtureId, fixtureControlInfo.Id, targetInfo);
								}
							}
							// If the service returned no list, the previous ControlMap stays, even
							// though the group mapping has already been reset.
							fixtureStateInfo.ControlMap = controlMap;
						}
						
					}
					catch (CommunicationException commEx)
					{
						ExceptionManager.LogException(commEx, TraceEventType.Warning);
					}
					catch (ObjectDisposedException objDisposedEx)
					{
						ExceptionManager.LogException(objDisposedEx, TraceEventType.Information);
					}
				}
            }
        }
        
        public void OnEvent(FixtureEvents id, AcwEventData eventData)
        { 
            
        }

		/// <summary>
		/// Each changed control is queued on controlChangedWorker under its own key, so processing
		/// happens off the event thread through ProcessControlChanged.
		/// </summary>
		public void OnControlChanged( object sender, ControlChangedEventArgs e)
		{
            AcwEventDataCollection<FixtureControlData> data = e.FixtureControls;
      			if (data != null && data.Items != null)
      			{
                foreach (FixtureControlData fcd in data.Items)
				{
                    controlChangedWorker.UniqueInvoke(fcd.Key, new Action(() => ProcessControlChanged( fcd )));
                }
            }
      }

		/// <summary>
		/// Forces a refresh notification for every control of each cached fixture. No data is
		/// fetched; listeners are only told to re-read.
		/// </summary>
		public void LiveEffectChanged( IEnumerable<int> FixtureIds )
		{
			foreach( int fixtureId in FixtureIds )
			{
				StateInfo stateInfo;
				if( TryGetInfoItem( fixtureId, out stateInfo ) && stateInfo is FixtureStateInfo)
				{
					foreach ( FixtureControlStateInfo cs in ( ( FixtureStateInfo )stateInfo ).ControlMap.Values )
					{
						cs.OnUpdated();
					}
				}
			}
		}

        /// <summary>
        /// Applies one control value update to a cached fixture. Errors of any kind are logged at
        /// Error level and not rethrown. The stored StateInfo is assumed to be a FixtureStateInfo.
        /// </summary>
        public void ProcessControlChanged(FixtureControlData data)
        {
            try
            {
                FixtureControlData data2 = data;

                StateInfo stateInfo = null;
                if (TryGetInfoItem(data2.FixtureId, out stateInfo))
                {
                    FixtureStateInfo fixtureInfo = (stateInfo as FixtureStateInfo);
                    // Control id 16 is copied straight into FixtureInfo.Intensity and raises a
                    // fixture-level OnUpdated, in addition to the control handling below.
                    if (fixtureInfo.FixtureInfo != null)
                    {
                        // Slightly random path for handling intensity controls.
                        if (data2.ControlId == 16)
                        {
                            fixtureInfo.FixtureInfo.Intensity = data2.Value;
                            fixtureInfo.OnUpdated();
                        }
                    }

                    // All other fixture controls always have an information object.
                    FixtureControlStateInfo infoControl = null;
                    if (fixtureInfo.ControlMap.TryGetValue(data2.ControlId, out infoControl))
                    {
                        //calculate programmer state of the attribute group
                        bool newProgrammerState = false;
                        // The first three levels are scanned in order, stopping at the first that
                        // is in the programmer. Example: level 0 out, level 1 in with non-empty
                        // PaletteIds gives true and records this control as last edited. If none
                        // is in, the result is the value of level 2, which is false.
                        for (int i = 0; i < 3; i++)
                        {
                            // Only in programmer if not from a group.
                            newProgrammerState = data2.Levels[i].IsInProgrammer();
                            if (newProgrammerState)
                            {
                                if (data2.Levels[i].PaletteIds.IsEmpty)
                                    break;

                                // Palettes will correctly set control to edited
                                fixtureInfo.LastEditedFixtureControlId = data2.ControlId;
                                break;
                            }
                        }
                        // The group mask update must come before UpdateFixtureControlData, because
                        // it compares against the control's current ControlInfo programmer level.
                        UpdateFixtureProgrammerAttributeGroups(fixtureInfo, infoControl, newProgrammerState);

                        Controls.UpdateFixtureControlData(infoControl, data2);
                    }
  
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void UpdateFixtureProgrammerAttributeGroups(FixtureStateInfo fixtureInfo, FixtureControlStateInfo infoControl, bool newProgrammerState)
        {
            // Nothing changes unless the level's programmer state actually flips.
            // AttributeGroupInProgrammer is a bit mask. Example: with the mask at 0b0110, clearing
            // group 0b0100 leaves 0b0010. A control taken out of ControlsPerAttributeGroup for the
            // check is added back after it.
            if (infoControl.ControlInfo.ProgrammerLevel.IsInProgrammer() != newProgrammerState)
            {
                // Setting is a plain OR. Example: mask 0b0010 with group 0b0100 becomes 0b0110.
                if (newProgrammerState)
                {
                    //this control level value is now in programmer so the attribute group needs to also be marked as being in the programmer
                    fixtureInfo.AttributeGroupInProgrammer |= infoControl.ControlInfo.Group;
                }
                else
                {
                    //need to remove control from list of controls per group and recalculate group programmer state
                    List<FixtureControlStateInfo> controlsInGroup = fixtureInfo.ControlsPerAttributeGroup[infoControl.ControlInfo.Group];
                    controlsInGroup.RemoveAll(info => { return info.ControlId == infoControl.ControlId; });

                    //only reset the attribute group if there are no controls in that attribute group.
                    if (!controlsInGroup.Any(controlInGroup => controlInGroup.ControlInfo.ProgrammerLevel.IsInProgrammer()))
                    {
                        //reset group in programmer bit
                        fixtureInfo.AttributeGroupInProgrammer &= ~infoControl.ControlInfo.Group;
                    }
                    controlsInGroup.Add(infoControl);
                }
            }
        }

        /// <summary>
        /// Time updates are queued with a key that pairs the item key with true, so they are
        /// deduplicated separately from value updates for the same control.
        /// </summary>
        public void OnControlTimesChanged(object sender, ControlTimesChangedEventArgs e)
        {
            AcwEventDataCollection<FixtureControlTimes> times = e.FixtureControls;
            if (times != null && times.Items != null)
            {
                foreach (FixtureControlTimes fixtureControlTimes in times.Items)
                {
                    controlChangedWorker.UniqueInvoke(Tuple.Create<object, bool>(fixtureControlTimes.Key, true), new Action(() => ProcessControlTimesChanged(fixtureControlTimes)));
                }
            }
        }
        
        /// <summary>
        /// Applies a fade/delay time update to a cached control; it mirrors ProcessControlChanged
        /// but uses Times.InProgrammer as the new programmer state.
        /// </summary>
        public void ProcessControlTimesChanged(FixtureControlTimes data)
        {
            try
            {
                FixtureControlTimes data2 = data;

                StateInfo stateInfo = null;
                if (TryGetInfoItem(data2.FixtureId, out stateInfo))
                {
                    FixtureStateInfo fixtureInfo = (stateInfo as FixtureStateInfo);
                    FixtureControlStateInfo infoControl = null;

                    if (fixtureInfo.ControlMap.TryGetValue(data2.ControlId, out infoControl))
                    {
                        //calculate programmer state of the attribute group
                        bool newProgrammerState = data2.Times.InProgrammer;

                        // As with levels, the mask is updated before UpdateFixtureControlTimes
                        // replaces the stored times, because the comparison reads the current
                        // times.
                        UpdateFixtureProgrammerAttributeGroupsTimes(fixtureInfo, infoControl, newProgrammerState);

                        Controls.UpdateFixtureControlTimes(infoControl, data2);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        #region Wysiwyg controls helpers

        private void UpdateFixtureProgrammerAttributeGroupsTimes(FixtureStateInfo fixtureInfo, FixtureControlStateInfo infoControl, bool newProgrammerState)
        {
            // The current state counts as in programmer when the stored times have a fade or a
            // delay time; nothing changes unless that differs from the new flag.
            if ((infoControl.ControlInfo.Times.HasFadeTime || infoControl.ControlInfo.Times.HasDelayTime) != newProgrammerState)
            {
                if (newProgrammerState)
                {
                    //this control times value is now in programmer so the attribute group needs to also be marked as being in the programmer
                    fixtureInfo.AttributeGroupInProgrammer |= infoControl.ControlInfo.Group;
                    // Times entering the programmer set both the control's group bit and the
                    // shared Time bit.
                    fixtureInfo.AttributeGroupInProgrammer |= AcwRecordMask.Time;
                }
                else
                {
                    //need to remove control from list of controls per group and recalculate group programmer state
                    List<FixtureControlStateInfo> controlsInGroup = fixtureInfo.ControlsPerAttributeGroup[infoControl.ControlInfo.Group];



                    //only reset the attribute group latch if there are no controls in that attribute group OR times that have fade times or delay times.
                    if (!controlsInGroup.Any(controlInGroup => controlInGroup.ControlInfo.ProgrammerLevel.IsInProgrammer()))
                    {
                        //reset group in programmer bit
                        fixtureInfo.AttributeGroupInProgrammer &= ~infoControl.ControlInfo.Group;
                    }
                    // Removal comes after the group check above, so this control's own level state
                    // still counts there. The Time bit check below sees only the remaining
                    // controls.
                    controlsInGroup.RemoveAll(info => { return info.ControlId == infoControl.ControlId; });

                    // The Time bit is cleared only when no remaining control in this group still
                    // has times in the programmer.
                    if (!controlsInGroup.Any(controlInGroup => controlInGroup.ControlInfo.Times.InProgrammer))
                    {
                        fixtureInfo.AttributeGroupInProgrammer &= ~AcwRecordMask.Time;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The event is posted with BeginInvoke, so ProcessControlFunctionsChanged runs later
        /// rather than on the raising thread.
        /// </summary>
        public void OnControlFunctionsChanged( object sender, ControlFunctionsChangedEventArgs e )
		{
			BeginInvoke( new Action( ()=>ProcessControlFunctionsChanged( e ) ) );
		}

		/// <summary>
		/// Only fixtures and controls already in the cache are touched. A failure on one item is
		/// logged and skips every remaining item.
		/// </summary>
		public void ProcessControlFunctionsChanged( ControlFunctionsChangedEventArgs e )
		{
			AcwEventDataCollection<FixtureControlFunctionChangedData> data = e.FixtureControls;
			
			if (data != null && data.Items != null)
			{
				try
				{
                    StateInfo stateInfo = null;
					foreach (FixtureControlFunctionChangedData fd in data.Items)
					{

						//only care if the fixture is cached
                        if (TryGetInfoItem(fd.FixtureId, out stateInfo))
						{
							//check to see if any functions applicable to any controls is cached. 
                            FixtureStateInfo fixtureInfo = (stateInfo as FixtureStateInfo);
                            FixtureControlStateInfo infoControl = null;

                            if (fixtureInfo != null && fixtureInfo.ControlMap.TryGetValue(fd.ControlId, out infoControl))
							{
								// Controls with a function legend lookup also get an asynchronous
								// control info reload; every matched control raises its
								// functions-changed event with the visible functions.
								if ( infoControl.ControlInfo.FunctionLegendLookup != null )
								{
                                    Controls.UpdateControlInfoAsync( fd.FixtureId, fd.ControlId );
								}
								infoControl.RaiseControlFunctionsChanged( fd.VisibleFunctions );
							}
						}
					}
				}
				catch (Exception ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

        /// <summary>
        /// Runs on the raising thread. Unlike UpdateInfoItem, only the in-programmer flag is
        /// applied here, not a new fixture record.
        /// </summary>
        public void OnEditorStateChanged(object sender, EditorStateChangedEventArgs e)
        {
			AcwEventDataCollection<FixtureEditorStateData> data = e.FixtureStates;
			try
			{
				StateInfo stateInfo;

				List<int> addedFixtures = new List<int>();
				List<int> removedFixtures = new List<int>();

				// Set In-context flag, collecting list of added and removed
				// fixtures for selection changed event
				foreach (FixtureEditorStateData state in data.Items)
				{
					// Don't update the state if the fixture is not cached.
					if (TryGetInfoItem(state.FixtureId, out stateInfo))
					{
						// A null programmer list is passed so the fixture keeps its previously
						// recorded programmers.
						OnFixtureEditorStateChanged(state.FixtureId, (FixtureStateInfo)stateInfo, state.InProgrammer, null, addedFixtures, removedFixtures);
						stateInfo.OnUpdated();
					}
				};

				// Added and removed ids are raised once, after all items, so listeners get a
				// single batched change.
				OnProgrammerFixturesChanged(addedFixtures, removedFixtures);
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
        }
                
		private void OnFixtureChanged(object sender, FixtureChangedEventArgs e)
		{
			BeginInvoke( new Action( ()=>ProcessFixtureChanged( e ) ) );
		}

		/// <summary>
		/// Dispatches each fixture change by type. Change types not listed in the switch are
		/// ignored.
		/// </summary>
		private void ProcessFixtureChanged( FixtureChangedEventArgs e )
		{
			AcwEventDataCollection<FixtureChangedData> data = e.FixtureStates;
			if (data != null && data.Items != null)
			{
				try
				{
					foreach ( FixtureChangedData state in e.FixtureStates.Items )
					{
						switch ( state.ChangeType )
						{
							case AcwFixtureChangeType.Patched:
								OnFixturePatched( state.FixtureId, state.ClientId );
								break;

							// Removal and the deleted notification run together under itemMapLock.
							// The controller-level TitanFixtureDeleted event is raised outside the
							// lock.
							case AcwFixtureChangeType.Deleted:
								lock (itemMapLock)
								{
									RemoveInfoItem(state.FixtureId);
									InfoItemDeleted(state.FixtureId);
								}
								OnFixtureDeleted( EventArgs.Empty );
								break;

							// The model cache is cleared before the contamination handler runs.
							case AcwFixtureChangeType.Contamination:
								ClearFixtureModelsCache();
								OnFixtureContamination( state.FixtureId );
								break;

							// Property changes are posted again through
							// UpdateFixturePropertyDelegate with the fixture id and property id as
							// the two arguments.
							case AcwFixtureChangeType.PropertyAssignment:
								BeginInvoke(UpdateFixturePropertyDelegate, new object[2] { state.FixtureId, state.PropertyId });
								break;

							// Setting ControlsInvalidated before the async refresh makes
							// UpdateInfoItem rebuild the whole control map rather than only
							// refreshing values.
							case AcwFixtureChangeType.AvailableControls:
								StateInfo stateInfo;
								if (TryGetInfoItem(state.FixtureId, out stateInfo))
								{
									((FixtureStateInfo)stateInfo).ControlsInvalidated = true;
								}
								UpdateInfoItemAsync(state.FixtureId);
								break;

						}
					}
				}
				catch (Exception ex)
				{
					ExceptionManager.LogException(ex, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// The order matters: the handle is created first, then a refresh is queued, then handles
		/// for cells are created. Only after that are the model cache cleared and listeners told.
		/// Cells are only visible if the fixture's info is already loaded when GetInfoItem runs.
		/// </summary>
		private void OnFixturePatched(int fixtureId, AcwClientId clientId)
        {
            try
            {
                // Ensure the new fixture is loaded in the fixture handle collection
                GetFixtureHandle(fixtureId);

                // Update the info for the new fixture (this will take care of any other children
                // that may have been patched too)
                UpdateInfoItemAsync(fixtureId);

                // Ensure any children are loaded as well
                FixtureStateInfo fixtureInfo = GetInfoItem(fixtureId, GetInfoOptions.IgnoreForceAsyncUpdate) as FixtureStateInfo;
                if (fixtureInfo != null && fixtureInfo.FixtureInfo != null)
                {
                    foreach (int cellId in fixtureInfo.FixtureInfo.Cells.Keys)
                    {
                        GetFixtureHandle(cellId);
                    }
                }

                // clear model cache for all windows models should update 
                ClearFixtureModelsCache();
				// raise event
				// Tell the UI the show has been updated
				RaiseFixturesPatchedEvent(clientId);

            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

		/// <summary>
		/// Raises TitanFixtureDeleted with the given args; any handler exception is logged at Error
		/// level and not rethrown.
		/// </summary>
		private void OnFixtureDeleted(EventArgs args)
		{
			try
			{
				if ( TitanFixtureDeleted != null )
				{
					TitanFixtureDeleted( this, args );
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}
		
		/// <summary>
		/// The fixture handle is looked up only when there are subscribers, so a repatch with no
		/// listeners does no handle work.
		/// </summary>
		private void OnFixtureRepatched(int fixtureId, DmxAssignment oldDmxAddress, DmxAssignment newDmxAddress)
		{
			try
			{
				if (FixtureRepatched != null)
				{
					FixtureHandle fixture = GetFixtureHandle( fixtureId );
					FixtureRepatched( this, new FixtureRepatchedEventArgs( fixture, oldDmxAddress, newDmxAddress ));
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		public event EventHandler<Handles.EventArgs<GroupInformation>> GroupChanged;

		/// <summary>
		/// For each changed group, a GroupInformation carrying only the group id is raised.
		/// Listeners must fetch any other details themselves.
		/// </summary>
		private void OnGroupChanged(object sender, GroupChangedEventArgs e)
		{
			AcwEventDataCollection<GroupChangedData> data = e.GroupStates;
			
			try
			{
				if ( GroupChanged != null )
				{
					foreach ( GroupChangedData g in data.Items )
					{
						GroupInformation groupInformation = new GroupInformation();
						groupInformation.Id = g.GroupId;

						GroupChanged( this, new Handles.EventArgs<GroupInformation>( groupInformation ) );
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}
		

		public event EventHandler<Handles.EventArgs<int>> SwatchChanged;

		/// <summary>
		/// Raises SwatchChanged once per changed swatch id, and only when there is a subscriber.
		/// </summary>
		private void OnSwatchChanged(object sender, SwatchChangedEventArgs e)
		{
			AcwEventDataCollection<SwatchChangedData> data = e.SwatchParameters;
			
			try
			{
				if (SwatchChanged != null)
				{
					foreach (SwatchChangedData swatchParameters in data.Items)
					{
						SwatchChanged(this, new Handles.EventArgs<int>(swatchParameters.SwatchId));
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		/// <summary>
		/// Marshalled event raised when the fixtures in selection changed.
		/// Note that this event is only for interface filtering purposes based on which fixtures
		/// have visually changed programmer state so we can reduce the impact on the expert
		/// panel of running a full fixture row refresh.
		/// </summary>
		public event EventHandler<FixtureSelectionChangedEventArgs> ProgrammerFixturesChanged;
		
		/// <summary>
		/// Work that doesn't need access to the fixture classes workings to determine if the update is 'newsworthy' 
		/// but does need to be done on an informative needs to go in here so the Fixture Info classes can be reused
		/// for other items such as groups.
		/// </summary>
		private static void OnFixtureEditorStateChanged(int fixtureId, FixtureStateInfo info, bool inProgrammer, 
			List<AcwProgrammerIdPair> Programmers, ICollection<int> addedFixtures, ICollection<int> removedFixtures)
		{
			// Locks on the state object itself while comparing and changing flags. Example: a
			// fixture whose IsInContextProgrammer is true receiving false is added to
			// removedFixtures; false receiving true goes to addedFixtures; an unchanged flag adds
			// nothing. With no FixtureInformation, nothing happens.
			lock (info)
			{
				FixtureInformation fixture = info.FixtureInfo;
				
				if (fixture != null)
				{
					// Set 'In Context' flag
					if (fixture.IsInContextProgrammer != inProgrammer)
					{
						if ( fixture.IsInContextProgrammer )
						{
							removedFixtures.Add( fixtureId );
						}
						else
						{
							addedFixtures.Add( fixtureId );
						}
						fixture.IsInContextProgrammer = inProgrammer;
					}

					// Record list of active programmers
					if (Programmers != null)
					{
						fixture.Programmers = Programmers;
					}
				}
			}
		}
    }
}
