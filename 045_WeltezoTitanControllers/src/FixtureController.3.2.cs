using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Files;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Utils;
using System.ServiceModel;
using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;
using System.Threading;
using Weltezo.Titan.Controllers.Exceptions;
using System.Diagnostics;
using System.ComponentModel;

namespace Weltezo.Titan.Controllers
{	
	[MenuProvider("Fixtures",
		DefaultHandle="fixtureHandle")]
    [CallbackBehavior(UseSynchronizationContext = false)]
    public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider, IActiveFixtureVideoSink, IDistributedMenuProperties
	{
        PatchController patchController;
        protected HandleController handleController;
        EventHandler<EventArgs<IEnumerable<int>>> FixtureExchanged;

        /// <summary>
        /// Gets the Patch Controller used by the application.
        /// </summary>
        /// <value>The PatchController.</value>
        public PatchController Patch
        {
            get { return patchController; }
        }

        /// <summary>
        /// Gets or sets the Programmers Controller used by the application
        /// </summary>
        public ProgrammerController Programmers { get; set; }
		
		/// <summary>
		/// Gets or sets a value indicating whether the Exchange operation is in progress 
		/// </summary>
		/// <value><c>true</c> if exchange in progress; otherwise, <c>false</c>.</value>
        public bool PatchOrExchangeInProgress { get; set; }

        public ITitanSession Session { get; set; }

        public virtual IFixtures TitanFixtures
        {
            get { return Weltezo.Titan.App.Instance.CurrentTitan.Fixtures; }
        }
		
		/// <summary>
		/// Exchanges a group of handles for other fixtures based on optional settings
		/// </summary>
		/// <param name='handleList'>
		/// A list of <see cref="HandleReference"/>s that are to be exchanged
		/// </param>
		/// <param name='fixtureManufacturer'>
		/// The new fixture's manufacturer
		/// </param>
		/// <param name='fixtureName'>
		/// The new fixture's name
		/// </param>
		/// <param name='fixtureMode'>
		/// The new fixture's mode
		/// </param>
		/// <param name='useExisistingAddress'>
		/// Indicates whether to use the existing address - if <c>true</c>, existing addresses will be used otherwise
		/// the patch controller's current address will be used
		/// </param>
		/// <param name='orderByAddress'>
		/// A boolean value that determins whether the exchange is carried out in address order (lowest first)
		/// </param>
		/// <param name='forcePark'>
		/// Indicates whether fixtures with conflicting addresses will be parked having param of true will not prompt for conflict then park.
        /// </param>
        /// <param name='isPersonalityUpdate'>
        /// A boolean value that determines whether the exchange is occuring because of a personality update, if it is true then the fixture
        /// number won't be incremented for the user.
        /// </param>
		[MenuAction("ExchangeFixtures", "Exchange Fixture")]
        public void ExchangeFixtures(List<HandleReference> handleList, String fixtureManufacturer, String fixtureName, String fixtureMode, Boolean useExisistingAddress, Boolean orderByAddress, Boolean forcePark, Boolean isPersonalityUpdate)
		{
			int fixtureId = 0;
			int count = 1;
			List<int> exchangedIds = new List<int>();

			// This query is lazy, so the Count, the address snapshot and the exchange loop each
			// run it again through the handle controller. References that don't resolve to a
			// FixtureHandle are dropped, and the total counts only the ones that do.
			IEnumerable<FixtureHandle> handles = handleList
				.SelectNotNull(item => (handleController.GetHandle(item) as FixtureHandle));

			if (orderByAddress)
			{
				// Sorts by DMX address using DmxAssignment.ParkedLastComparer, so the exchange and
				// the progress count follow address order instead of selection order.
				handles = handles.OrderBy(item => item.Info.FixtureInfo.DmxAddress, new DmxAssignment.ParkedLastComparer());
			}

			int total = handles.Count();

			Provider.SetProperty("Fixtures.PatchOrExchangeTotal", total);
			Provider.SetProperty("Fixtures.PatchOrExchangeCount", count);

			// The finally block clears this flag even when parking throws because of a conflict or
			// a universe boundary.
			PatchOrExchangeInProgress = true;
			try
			{	
				// if we're exchanging using an existing address, we only want to park
				// the current fixture, we dont want to park other fixtures that might
				// be in the way
				Dictionary<int, DmxAssignment> patchAddrs = new Dictionary<int, DmxAssignment>();
				foreach (FixtureHandle handle in handles)
				{
					// Addresses are captured before anything is parked or exchanged, because
					// parking changes them. Keying by fixture id means a handle listed twice
					// yields one entry.
					patchAddrs[handle.FixtureId] = handle.Info.FixtureInfo.DmxAddress;
				}

				// Parking and every exchange in this call share one transaction token.
				AcwTransactionToken token = Session.CreateScriptToken(null);
				List<int> parkedIds;
				if (useExisistingAddress)
				{
					parkedIds = ParkObstructingFixtures(token, patchAddrs.Values, forcePark, fixtureManufacturer, fixtureName, fixtureMode);
				}
				else
				{
					// otherwise we park everything in the way
					parkedIds = ParkObstructingFixtures(token, handles.Count(), forcePark, fixtureManufacturer, fixtureName, fixtureMode);
				}
				
				foreach (FixtureHandle fixtureHandle in handles)
				{			 
					try
					{
						// Fixtures are exchanged one at a time, so a not-found fault skips only
						// that fixture and the rest still go ahead.
						TitanFixtures.ExchangeFixtures(token, fixtureHandle.FixtureId.ToEnumerable(), fixtureManufacturer, fixtureName, fixtureMode, isPersonalityUpdate);
						fixtureId = fixtureHandle.FixtureId;
						DmxAssignment address = DmxAssignment.Zero;
						
						// If we have been supplied with the existing address then use it.
						// Otherwise use the currently selected address in the patch controller.
						if (useExisistingAddress)
						{
							address = patchAddrs[fixtureHandle.FixtureId];

							// check if existing address cross universe boundaries
							int channelCount = TitanFixtures.GetFixtureDmxChannelCount(fixtureManufacturer, fixtureName, fixtureMode);

							// A fixture whose new channel count would run past the universe end is
							// parked instead of failing the whole exchange.
							if (TitanFixtures.DoesDmxAddressRangeCrossUniverseBoundary(address, channelCount))
							{
								address = DmxAssignment.Parked;
							}
							else
							{
								// check if any other obstructing fixtures are present on existing address. We dont need to check if
								// the range crosses a boundary, since DmxChannelCount - 1 will always be less than the one that does
								DmxAssignment rangeEnd = new DmxAssignment(address.AbsoluteAddress() + channelCount - 1);
								// For example, an absolute address of 100 with 12 channels checks
								// 100 to 111. Anything still there after the earlier parking means
								// this fixture is parked instead.
								if (TitanFixtures.DmxRangeUsage(address, rangeEnd,false).Count > 0)
								{
									// if a fixture is now in the way, park the current one
									address = DmxAssignment.Parked;
								}						
							}
						}
						else
						{
							// Use current address from the patch controller. Need to make sure this is NOT in the park
							// Also make sure it's a valid selection.
							address = new DmxAssignment(patchController.CurrentDmxAssignment.Universe, patchController.CurrentDmxAssignment.Address);
							// A negative universe or address means there is no usable selection in
							// the patch controller, so the fixture is parked.
							if (address.Universe < 0 || address.Address < 0)
							{
								address = DmxAssignment.Parked;
							}
						}

						if (!address.IsParked())
						{
							TitanFixtures.SetFixtureDmxAddress(token, fixtureId, address);
							if (!useExisistingAddress)
							{
								// The next patch address only moves on when this exchange used it.
								// Reusing an existing address leaves it alone.
								patchController.RefreshNextPatchAddress(fixtureManufacturer, fixtureName, fixtureMode);
							}
						}
						else
						{
							// If fixture is parked then don't reserve the ID
							patchController.RefreshNextUserNumber();
						}

						exchangedIds.Add(fixtureId);
					}
					catch (FaultException<TitanFixtureNotFoundException> ex)
					{
						// A fixture the console can't find is logged as a warning and left out of
						// the exchanged ids. The progress count still moves on.
						ExceptionManager.LogException(ex, TraceEventType.Warning);
					}
				
					// The count starts at 1 and goes up after each fixture, so it ends at total +
					// 1.
					count++;
                    Provider.SetProperty("Fixtures.PatchOrExchangeCount", count);
				}

				// Post-processing is queued with BeginInvoke, so it runs after the in-progress
				// flag is cleared in the finally block. Parked fixtures are joined to the
				// exchanged ones, and Distinct stops a fixture that was both parked and exchanged
				// from being refreshed twice.
				BeginInvoke(new Action(() => PostFixtureExchange(exchangedIds.Concat(parkedIds).Distinct())));
			}
			finally
			{
				PatchOrExchangeInProgress = false;
			}
		}



		/// <summary>
		/// fixtureIds may be a lazy query. It is enumerated once for the refresh and again by each
		/// event consumer.
		/// </summary>
		private void PostFixtureExchange(IEnumerable<int> fixtureIds)
		{
            foreach (var id in fixtureIds)
            {
                UpdateInfoItem(id);
            }
			
            // Fire off the event
            Provider.FireEvent("Fixtures.ExchangeFixturesComplete", new ActionParameter("TitanFixtureIds", fixtureIds));
			
			// Need to clear the cache of models in local cache
			// so re-patch has correct parameters
			ClearFixtureModelsCache();
			
			// Subscribers get the same ids as the menu event, after the info items and the model
			// cache have been refreshed.
			if (FixtureExchanged != null)
			{
				FixtureExchanged(this, new EventArgs<IEnumerable<int>>(fixtureIds));
			}
		}
		
		/// <summary>
		/// Exchanges a group of handles for other fixtures based on the current fixture model and mode
		/// </summary>
		/// <param name='fixtureModelId'>
		/// The default fixture model ID
        /// </param>
        /// <param name='fixtureModeId'>
        /// The default fixture model mode Id
        /// </param>
        /// <param name='fixtureManufacturer'>
		/// The new fixture's manufacturer
		/// </param>
		/// <param name='fixtureModel'>
		/// The new fixture's name
		/// </param>
		/// <param name='fixtureMode'>
		/// The new fixture's mode
		/// </param>
		/// <param name='useExisistingAddress'>
		/// Indicates whether to use the existing address - if <c>true</c>, existing addresses will be used otherwise
		/// the patch controller's current address will be used
		/// </param>
		/// <param name='orderByAddress'>
		/// A boolean value that determins whether the exchange is carried out in address order (lowest first)
		/// </param>
		/// <param name='forcePark'>
		/// Indicates whether fixtures with conflicting addresses will be parked having param of true will not prompt for conflict then park.
        /// </param>
        /// <param name='isPersonalityUpdate'>
        /// A boolean value that determines whether the exchange is occuring because of a personality update, if it is true then the fixture
        /// number won't be incremented for the user.
        /// </param>
		[MenuAction("ExchangeFixturesByModel", "Exchange Fixtures")]
		public void ExchangeFixturesByModel(Int32 fixtureModelId, Int32 fixtureModeId, String fixtureManufacturer, String fixtureModel, String fixtureMode, Boolean useExisistingAddress, Boolean orderByAddress, Boolean forcePark, Boolean isPersonalityUpdate)
		{
			// ok we basically exchange one fixture type and mode for another
			IEnumerable<FixtureHandle> handles = GetAllFixtureHandles(false)
					.Where(fix => fix.Info.FixtureModelModeInfo != null && fix.Info.FixtureModelModeInfo.Info != null && fix.Info.FixtureModelModeInfo.Info.Id != null && fixtureModelId == fix.Info.FixtureModelModeInfo.Info.Id.ModelId);
			
			// Do we have a mode to worry about? If we do then leave out the fixtures in that mode, if not we exchange everything that matches
			// the default model, the optional mode param we pass in only gets used if there is no matching mode however.
			if (fixtureModeId != 0)
			{		
				// Fixtures already in the requested mode id are left out, so only the other modes
				// of this model are exchanged.
				handles = handles.Where(fix => fixtureModeId != fix.Info.FixtureModelModeInfo.Info.Id.ModelModeId);
				// If every matching fixture is already in that mode, nothing is exchanged.
				FixtureHandle item = handles.FirstOrDefault();
				if(item != null)
				{
					// use the requested mode, or the first fixture's own mode if none was passed.
					String mode = String.IsNullOrEmpty(fixtureMode) ? item.Info.FixtureModelModeInfo.Info.Mode : fixtureMode;
					ExchangeFixtures(this.handleController.ToHandleReferenceList(handles), fixtureManufacturer, fixtureModel, mode, useExisistingAddress, orderByAddress, forcePark, isPersonalityUpdate);
				}
			}
			else
			{
				// exchange ALL fixtures that match the current selection using their own mode
				foreach (var group in handles.GroupBy(fix => fix.Info.FixtureModelModeInfo.Info, new PredicateEqualityComparer<AcwFixtureModelModeInformation>((a, b) => a.Id == b.Id)))
				{					
					// Each group is exchanged separately, so without a mode name every fixture
					// keeps its own mode.
					String mode = String.IsNullOrEmpty(fixtureMode) ? group.Key.Mode : fixtureMode;
					ExchangeFixtures(this.handleController.ToHandleReferenceList(group), fixtureManufacturer, fixtureModel, mode, useExisistingAddress, orderByAddress, forcePark, isPersonalityUpdate);
				}
			}	
		}
		
		/// <summary>
		/// Parks everything in one block, from the patch controller's current address, long enough
		/// for fixtureCount fixtures of the new model. It throws before parking anything if the
		/// prompt setting is on and the block is in use.
		/// </summary>
		private List<int> ParkObstructingFixtures(AcwTransactionToken token, int fixtureCount, bool forcePark, string fixtureManufacturer, string fixtureName, string fixtureMode)
		{
			List<int> movedIds = new List<int>();
			
			int channelCount = TitanFixtures.GetFixtureDmxChannelCount(fixtureManufacturer, fixtureName, fixtureMode);
						
			DmxAssignment rangeStart = new DmxAssignment(patchController.CurrentDmxAssignment.AbsoluteAddress());
			
			// check if fixture exchange will span a universe bundary
			if (TitanFixtures.DoesDmxAddressRangeCrossUniverseBoundary(rangeStart, channelCount))
			{				
				// Address + 1 gives the address one-based for the message.
				throw new ObvolinMenuErrorReportException("Can't exchange at address " + (rangeStart.Address + 1) + " fixture would span a universe boundary");
			}
			
			// For example, 3 fixtures of 16 channels from absolute 200 clear 200 to 247.
			DmxAssignment rangeEnd = new DmxAssignment(rangeStart.AbsoluteAddress() + (channelCount * fixtureCount)  - 1);
			movedIds = TitanFixtures.DmxRangeUsage(rangeStart, rangeEnd, true);

            // Does the user want to be prompted before fixtures are parked?
            // Note - if forcePark is true we dont care about prompting as we just want to move the fixtures out the way.
            // This makes sure that AutoRename exchangeing of fixtures can continue without conflict.
            if (movedIds.Count > 0 && Provider.GetPropertyBoolean("UserSettings.PromptForPark") && !forcePark)
			{
                // The conflicting start address is stored on the patch controller before the
                // throw, so a later prompt can refer to it.
                Patch.ConflictingDmxAssignment = rangeStart;
				PatchOrExchangeInProgress = false;
				throw new ObvolinExchangeAddressInUseException();
			}
			
			// Parking is queued on the caller's token. The returned ids are then refreshed by the
			// exchange.
			TitanFixtures.ParkFixtures(token, movedIds);
			
			return movedIds;
		}
		
		
		/// <summary>
		/// Clears each fixture's own range in turn. A universe-boundary throw happens after earlier
		/// ranges were already parked on the token. Ids can repeat when ranges share fixtures.
		/// </summary>
		private List<int> ParkObstructingFixtures(AcwTransactionToken token, IEnumerable<DmxAssignment> patchAddresses, bool forcePark, string fixtureManufacturer, string fixtureName, string fixtureMode)
		{
			List<int> movedIds = new List<int>();

			int channelCount = TitanFixtures.GetFixtureDmxChannelCount(fixtureManufacturer, fixtureName, fixtureMode);
						
			List<int> idsToMove;
			foreach (DmxAssignment rangeStart in patchAddresses)
			{
				// check if fixture exchange will span a universe bundary
				if (TitanFixtures.DoesDmxAddressRangeCrossUniverseBoundary(rangeStart, channelCount))
				{				
					throw new ObvolinMenuErrorReportException("Can't exchange at address " + (rangeStart.Address + 1) + " fixture would span a universe boundary");
				}
				
				// For example, a start of 40 with 8 channels covers 40 to 47.
				DmxAssignment rangeEnd = new DmxAssignment(rangeStart.AbsoluteAddress() + channelCount - 1);
				
				idsToMove = TitanFixtures.DmxRangeUsage(rangeStart, rangeEnd, true);
				
				TitanFixtures.ParkFixtures(token, idsToMove);
                movedIds.AddRange(idsToMove);

			}
			
			return movedIds;
		}

		/// <summary>
		/// Returns true when a dimmer with a pending address is handled, even in test mode. Test
		/// mode only skips the changes.
		/// </summary>
		private bool TryPatchPendingDimmer(AcwTransactionToken token, HandleReference target, DmxAssignment address, string fixtureManufacturer, string fixtureName, string fixtureMode, bool test)
        {
            if (!AcwFixtureModelInformation.IsDimmerFixture(fixtureManufacturer, fixtureName))
            {
                return false;
            }

            FixtureHandle fixture = handleController.GetHandle(target) as FixtureHandle;
            if (fixture != null)
            {
                FixtureStateInfo fixtureInfo = GetFixtureInfo(fixture.FixtureId);
                if (fixtureInfo.HasPendingDimmer)
                {
                    // Check if there is a fixture using this space and show the 'Address in use' dialog.
                    var idsInRange = TitanFixtures.DmxRangeUsage(address, address, false);
                    // The range check covers one channel, and AddressRangeInUse is called without
                    // using its result.
                    if (idsInRange.Count > 0)
                    {
                        // dont care about response to this
                        AddressRangeInUse(token, address, 1);
                    }

                    // give someone a chance to validate this request before we modify something
                    if (!test)
                    {
                        TitanFixtures.AssignPendingDimmerAddress(token, fixture.FixtureId, address);
                        patchController.RefreshNextPatchAddress(fixtureManufacturer, fixtureName, fixtureMode);
                    }

                    return true;
                }
            }

            return false;
        }

        private bool TryPatchAppendDimmer(AcwTransactionToken token, HandleReference target, DmxAssignment address, string fixtureManufacturer, string fixtureName, string fixtureMode, bool test)
        {
            // This function is used when appending a dimmer control channel to an existing dimmer fixture.
            if (!AcwFixtureModelInformation.IsDimmerFixture(fixtureManufacturer, fixtureName))
            {
                return false;
            }

            FixtureHandle fixture = handleController.GetHandle(target) as FixtureHandle;
            if (fixture != null)
            {
                // The target's own model is checked, since the incoming model being a dimmer isn't
                // enough to append to it.
                AcwFixtureModelModeInformation overlayInfo = GetFixtureInfo(fixture.FixtureId).FixtureModelModeInfo.Info;

                // Need to check first that the target fixture is itself a dimmer
                if (!AcwFixtureModelInformation.IsDimmerFixture(overlayInfo.Manufacturer, overlayInfo.Model))
                {
                    // The target is not a dimmer so nothing is appended.
                    return false;
                }

                // Check if there is a fixture using this space and show the 'Address in use' dialog.
                var idsInRange = TitanFixtures.DmxRangeUsage(address, address, false);
                if (idsInRange.Count > 0)
                {
                    // dont care about response to this.
                    AddressRangeInUse(token, address, 1);
                }

                // give someone a chance to validate this request before we modify something
                if (!test)
                {
                    FixtureInformation info = GetFixtureInfo(fixture.FixtureId).FixtureInfo;
                    TitanFixtures.AddControlDmxChannel(token, info.Id, 16, address);

                    // should probably refresh the next patch address info.
                    patchController.RefreshNextPatchAddress(fixtureManufacturer, fixtureName, overlayInfo.Model);
                }

                return true;
            }

            return false;
        }

        [MenuAction("PatchActiveFixtureDevice", "Patch Active Fixture Device")]
        public void PatchActiveFixtureDevice(String @group, Int32 handleIndex, String activeFixtureDeviceId, Boolean useFixtureAddress)
        {
            if (IsAllowedGroup(null, group))
            {
                var token = this.Session.CreateScriptToken(null);
                var fixtureDevice = this.TitanFixtures.GetActiveFixtureDevice(activeFixtureDeviceId);
                List<KeyValuePair<HandleReference, ActiveFixtureInformation>> activeFixturesToPatch = new List<KeyValuePair<HandleReference, ActiveFixtureInformation>>();
                // Device fixtures go to consecutive handles in the group, starting at handleIndex.
                for (int i = 0; i < fixtureDevice.Fixtures.Count; i++)
                {
                    var handle = new HandleReference(handleController[group], (Int32)handleIndex);
                    activeFixturesToPatch.Add(new KeyValuePair<HandleReference, ActiveFixtureInformation>(handle, fixtureDevice.Fixtures[i]));
                    handleIndex++;
                }
                this.PatchActiveFixtures(activeFixturesToPatch, useFixtureAddress, token);
            }
            else
            {
                throw new ObvolinMenuErrorReportException("You can't patch a fixture there.");
            }
        }

        protected void PatchActiveFixtures(IEnumerable<KeyValuePair<HandleReference, ActiveFixtureInformation>> fixturesToPatch, Boolean useFixtureAddress, AcwTransactionToken token)
        {
            //First check if the handles are free 
            foreach (var deviceFixture in fixturesToPatch)
            {
                // Every target handle is checked before any is patched, so a busy handle stops the
                // whole device. The message names the occupant only when there is a single target.
                if (!handleController.Vacant(deviceFixture.Key))
                {
                    if (fixturesToPatch.Count() == 1)
                    {
                        throw new ObvolinMenuErrorReportException("Handle is is use for " + handleController.GetHandle(deviceFixture.Key).Description);
                    }
                    else
                    {
                        throw new ObvolinMenuErrorReportException("There are not enough free handles to patch the active fixture here");
                    }
                }
            }

            foreach (var deviceFixture in fixturesToPatch)
            {
                PatchActiveFixture(deviceFixture.Key, deviceFixture.Value.Id, useFixtureAddress, token);
                // Adds a 200 ms pause after each patch, so a device of n fixtures waits n × 200
                // ms.
                Thread.Sleep(200);
            }
        }

        [MenuAction("LinkOrPatchActiveFixtureDevice", "Link Or Patch Active Fixture Device")]
        public void LinkOrPatchActiveFixtureDevice(String @group, Int32 handleIndex, String activeFixtureDeviceId, Boolean useFixtureAddress)
        {
            if (IsAllowedGroup(null, group))
            {
                var fixtureDevice = this.TitanFixtures.GetActiveFixtureDevice(activeFixtureDeviceId);
                var token = this.Session.CreateScriptToken(null);
                List<KeyValuePair<FixtureHandle,ActiveFixtureInformation>> activeFixturesToLink = new List<KeyValuePair<FixtureHandle, ActiveFixtureInformation>>();
                List<KeyValuePair<HandleReference,ActiveFixtureInformation>> activeFixturesToPatch = new List<KeyValuePair<HandleReference, ActiveFixtureInformation>>();
                for (int i = 0; i < fixtureDevice.Fixtures.Count; i++)
                {
                    // Occupied fixture handles are linked and empty slots are patched. All links
                    // run before any patch.
                    FixtureHandle handle = handleController.GetHandle(@group, handleIndex) as FixtureHandle;
                    if (handle == null)
                    {
                        activeFixturesToPatch.Add(new KeyValuePair<HandleReference, ActiveFixtureInformation>(new HandleReference(handleController[@group], (Int32)handleIndex), fixtureDevice.Fixtures[i]));
                    }
                    else
                    {
                        activeFixturesToLink.Add(new KeyValuePair<FixtureHandle, ActiveFixtureInformation>(handle, fixtureDevice.Fixtures[i]));    
                    }
                    
                    handleIndex++;
                }

                this.LinkActiveFixtures(token, activeFixturesToLink, useFixtureAddress);
                this.PatchActiveFixtures(activeFixturesToPatch, useFixtureAddress, token);
            }
            else
            {
                throw new ObvolinMenuErrorReportException("You can't patch a fixture there."); 
            }
        }

        [MenuAction("LinkActiveFixtureDevice", "Link Active Fixture")]
        public void LinkActiveFixtureDevice(String @group, Int32 handleIndex, String activeFixtureDeviceId, Boolean useFixtureAddress)
        {
            // The token is made before the group check. A group that isn't allowed returns without
            // error or change.
            var token = this.Session.CreateScriptToken(null);
            if (IsAllowedGroup(null, group))
            {
                var fixtureDevice = this.TitanFixtures.GetActiveFixtureDevice(activeFixtureDeviceId);
                List<KeyValuePair<FixtureHandle,ActiveFixtureInformation>> activeFixturesToLink = new List<KeyValuePair<FixtureHandle,ActiveFixtureInformation>>();
                for (int i = 0; i < fixtureDevice.Fixtures.Count; i++)
                {
                    FixtureHandle handle = handleController.GetHandle(@group, handleIndex) as FixtureHandle;
                    if (handle == null)
                    {
                        // Every handle is checked before linking starts, so one non-fixture handle
                        // leaves all of them unlinked.
                        throw new ObvolinMenuErrorReportException("Unable to link active fixture as one of the handles in range is not a fixture.");                        
                    }
                    activeFixturesToLink.Add(new KeyValuePair<FixtureHandle, ActiveFixtureInformation>(handle, fixtureDevice.Fixtures[i]));
                    handleIndex++;
                }

                this.LinkActiveFixtures(token, activeFixturesToLink, useFixtureAddress);
            }
        }

        public void LinkActiveFixtures(AcwTransactionToken token, IEnumerable<KeyValuePair<FixtureHandle,ActiveFixtureInformation>> fixturesToLink, Boolean useFixtureAddress)
        {
            //First check that the device fixtures can be linked
            foreach (var linkFixture in fixturesToLink)
            {
                var activeFixture = linkFixture.Value;

                // An empty manufacturer on the device skips the name check, but the channel count
                // must always match exactly.
                if (!String.IsNullOrEmpty(activeFixture.Manufacturer) && activeFixture.Manufacturer != linkFixture.Key.Info.FixtureModelModeInfo.Info.Manufacturer)
                {
                    throw new ObvolinMenuErrorReportException("Unable to link active fixture as one of the manufacturer names does not match.");                        
                }

                if (activeFixture.DmxChannelCount != linkFixture.Key.Info.FixtureModelModeInfo.Info.ChannelCount)
                {
                    throw new ObvolinMenuErrorReportException("Unable to link active fixture due to a difference in DMX channels.");
                }
            }

            foreach (var linkFixture in fixturesToLink)
            {
                var activeFixture = linkFixture.Value;
                // All checks pass before any assignment, so a mismatch never leaves the set half
                // linked.
                this.TitanFixtures.AssignActiveFixture(token, linkFixture.Key.FixtureId, activeFixture.Id);
            }
        }

        private Int32 PatchActiveFixture(HandleReference target, String activeFixtureId, Boolean useFixtureAddress, AcwTransactionToken token)
        {
            if (!IsAllowedGroup(target, target.Group))
            {
                throw new ObvolinMenuErrorReportException("You can't patch a fixture there.");
            }

            if (handleController.Vacant(target))
            {
                ActiveFixtureInformation af = TitanFixtures.GetActiveFixture(activeFixtureId);
                DmxAssignment address;
                if (useFixtureAddress)
                {
                    address = af.DmxAddress;
                }
                else
                {
                    // Without useFixtureAddress, the device's own address is ignored in favour of
                    // the patch controller's selection.
                    address = new DmxAssignment(patchController.CurrentDmxAssignment.AbsoluteAddress());
                }

                // A parked address skips validation and the conflict check.
                if (!address.IsParked())
                {
                    String errorString;
                    if (!patchController.ValidatePatchAddress(address, af.DmxChannelCount, out errorString))
                    {
                        throw new ObvolinMenuErrorReportException(errorString);
                    }

                    // check if any fixtures are already patched to target address
                    DmxAssignment rangeEnd = new DmxAssignment(address.Universe, address.Address + (af.DmxChannelCount - 1));
                    List<Int32> ids = TitanFixtures.DmxRangeUsage(address, rangeEnd, false);

                    // if so, throw an exception - we cant patch to conflicting address in MtM - require ABO to be that
                    // bit more strict
                    if (ids.Count > 0)
                    {
                        throw new ObvolinMenuErrorReportException("Can't patch, DMX range is in use");
                    }
                }

                // now attempt the patch
                Int32 id;

                try
                {
                    id = TitanFixtures.PatchActiveFixture(token, activeFixtureId, address, patchController.CurrentUserNumber);
                    // The handle is claimed under the same token as the patch.
                    ClaimHandle(id, target, token);
                }
                catch (FaultException<TitanException> ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Information);
                    // Console faults are logged and reported as a menu error, so the patch address
                    // is not refreshed.
                    throw new ObvolinMenuErrorReportException("Unable to patch active fixture!");
                }

                // Refresh Patch Address
                patchController.RefreshNextPatchAddress(af.DmxChannelCount);
                
                return id;
            }
            else
            {			
                throw new ObvolinMenuErrorReportException("Handle is is use for " + handleController.GetHandle(target).Description);
            }
        }
        #region Level Methods

        /// <summary>
        /// Sets the level on a fixture preset
        /// </summary>
        /// <param name="group">The group name</param>
        /// <param name="index">The index in the group</param>
        /// <param name="value">New value of the fixture preset</param>
        /// <param name="oldValue">Old value of the fixture preset</param>
        [MenuAction("PresetLevel", typeof(GroupItemNewOldLevelHandler), null)]
        public void PresetLevel(String group, Int32 index, Single value, Single oldValue)
        {
            PresetLevel(handleController.GetHandle(group, index), value, oldValue);
        }

        /// <summary>
        /// Sets the level on a fixture preset
        /// </summary>
        /// <param name="handle">Handle to work with</param>
        /// <param name="value">New value of the fixture preset</param>
        /// <param name="oldValue">Old value of the fixture preset</param>
        [MenuAction("PresetLevelHandle", typeof(HandleLevelHandler), null)]
        public void PresetLevel(Handle handle, Single value, Single oldValue)
        {
            FixtureHandle fixtureHandle = handle as FixtureHandle;
            if (fixtureHandle != null)
            {
                SetLevelReturn response = TitanFixtures.SetLevelIfMatched(Programmers.CurrentProgrammerIds, fixtureHandle.FixtureId, oldValue, value, true, fixtureHandle.ZeroedSinceClear, Programmers.BlindActive, this.Session.ClientId);
                // If we have had a response from the (new) setLevel function, we will have a has zero flag.
                // otherwise just leave it alone.
                fixtureHandle.ZeroedSinceClear = response.HasBeenZeroed;    
            }            
        }

        #region SetPresetLevel
        [MenuAction("SetPresetLevel", typeof(ItemHandleFloatHandler), null)]
        public void SetPresetLevel(Handle handle, float level)
        {
            FixtureHandle fixtureHandle = handle as FixtureHandle;
            if (fixtureHandle != null)
            {
                TitanFixtures.SetPresetLevel(Programmers.CurrentProgrammerIds, new List<FixtureLevel> { new FixtureLevel(fixtureHandle.FixtureId, level) }, Session.ClientId);
            }
        }
        #endregion

        [MenuAction("FlashFixture", typeof(ItemHandleHandler), null)]
        public void FlashFixture(Handle handle)
        {
            FixtureHandle fixtureHandle = handle as FixtureHandle;
            if (fixtureHandle != null)
            {
                // Flashing holds the handle. ClearFlashFixture releases it and sends 0 and false.
                TitanFixtures.FlashFixture(new List<Int32> { fixtureHandle.FixtureId }, 1, true, Session.ClientId, Programmers.ABOutputStream);
                fixtureHandle.Flashed = true;
                handleController.HoldHandle(handle);
            }
        }

        [MenuAction("ClearFlashFixture", typeof(ItemHandleHandler), null)]
        public void ClearFlashFixture(Handle handle)
        {
            FixtureHandle fixtureHandle = handle as FixtureHandle;
            if (fixtureHandle != null)
            {
                TitanFixtures.FlashFixture(new List<Int32> { fixtureHandle.FixtureId }, 0, false, Session.ClientId, Programmers.ABOutputStream);
                fixtureHandle.Flashed = false;
                handleController.ReleaseHeldHandle(handle);
            }
        }

        [MenuAction("SwopFixture", typeof(ItemHandleHandler), null)]
        public void SwopFixture(Handle handle)
        {
            FixtureHandle fixtureHandle = handle as FixtureHandle;
            if (fixtureHandle != null)
            {
                TitanFixtures.SwopFixture(new List<Int32> { fixtureHandle.FixtureId }, true, Session.ClientId, Programmers.ABOutputStream);
                // The handle is held here and is not released by this method.
                handleController.HoldHandle(handle);
            }
        }
        #endregion

	}
}
