/*
 * Menu actions for fixtures: exchanging patched fixtures of one model for another, patching and
 * appending dimmers at a DMX address, patching and linking active fixture devices onto handles,
 * and setting, flashing, swopping and latching fixture levels. Handle lookups go through
 * handleController, patch-address state goes through patchController, and the fixture changes
 * themselves go through TitanFixtures. The patch and link actions build lists of handle and active
 * fixture pairs, check every pair before changing anything, and then apply the changes under one
 * script token. Problems found while patching are collected in a PatchActiveFixtureStatus flag
 * set, which is either stored in a provider property or reported by throwing an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Screens.Layout;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Ai;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Exceptions;

namespace Weltezo.Titan.Controllers
{
    public partial class FixtureController : InfoController<int>, ITitanController, IDisposable, Handles.IHandleFunctionProvider, IActiveFixtureVideoSink, IDistributedMenuProperties
    {
        #region Menu Actions

        /// <summary>
        /// Returns the number of fixtures handed to ExchangeFixtures and also stores that number in
        /// a provider property. Only fixtures whose model id matches fixtureModelId are included;
        /// fixtureModeId narrows them to one mode, and zero means every mode of that model.
        /// </summary>
        [MenuAction("ExchangeFixturesByModel", "Exchange Fixtures")]
        public int ExchangeFixturesByModel(
            int fixtureModelId,
            int fixtureModeId,
            string fixtureManufacturer,
            string fixtureModel,
            string fixtureMode,
            bool useExisistingAddress,
            bool orderByAddress,
            bool forcePark,
            bool isPersonalityUpdate)
        {
            int exchangedCount = 0;
            IEnumerable<FixtureHandle> fixtureHandles = GetAllFixtureHandles();
            // Fixtures with no model-mode info or no Id are dropped here, so the later lambdas can
            // dereference Info.Id without null checks.
            fixtureHandles = fixtureHandles.Where(fix => fix.Info.FixtureModelModeInfo != null && fix.Info.FixtureModelModeInfo.Info != null && fix.Info.FixtureModelModeInfo.Info.Id != null && fixtureModelId == fix.Info.FixtureModelModeInfo.Info.Id.ModelId);

            if (fixtureModeId != 0)
            {
                // A non-zero mode id gives one exchange call covering every fixture of that model
                // and mode.
                fixtureHandles = fixtureHandles.Where(fix => fixtureModeId == fix.Info.FixtureModelModeInfo.Info.Id.ModelModeId);

                // This fixture is used only to supply the mode name when fixtureMode is empty. If
                // no fixture matches, no exchange happens and the count stays 0.
                var fixtureToExchange = fixtureHandles.FirstOrDefault();

                if (fixtureToExchange != null)
                {
                    var localFixtureMode = string.IsNullOrEmpty(fixtureMode) ? fixtureToExchange.Info.FixtureModelModeInfo.Info.Mode : fixtureMode;
                    // fixtureHandles is a deferred LINQ query, and this call enumerates it into a
                    // handle list. The list's Count is the value that gets returned.
                    var fixtureToExchangeHandles = handleController.ToHandleReferenceList(fixtureHandles);
                    exchangedCount = fixtureToExchangeHandles.Count;

                    ExchangeFixtures(fixtureToExchangeHandles,
                        fixtureManufacturer,
                        fixtureModel,
                        localFixtureMode,
                        useExisistingAddress,
                        orderByAddress,
                        forcePark,
                        isPersonalityUpdate);
                }
            }
            else
            {
                // With mode id 0, fixtures are grouped by model-mode Id, so each mode gets its own
                // ExchangeFixtures call with its own fallback mode name. For example, 3 fixtures
                // in mode A and 2 in mode B give two calls and a total of 5.
                foreach (var fixtures in fixtureHandles.GroupBy(
                    fix => fix.Info.FixtureModelModeInfo.Info,
                    new PredicateEqualityComparer<AcwFixtureModelModeInformation>((a, b) => a.Id == b.Id)))
                {
                    // An explicit fixtureMode overrides the group's own mode for every group.
                    // Otherwise each group keeps its current mode name.
                    var localFixtureMode = string.IsNullOrEmpty(fixtureMode) ? fixtures.Key.Mode : fixtureMode;
                    var fixtureHndler = handleController.ToHandleReferenceList(fixtures);
                    exchangedCount += fixtureHndler.Count;

                    ExchangeFixtures(fixtureHndler,
                        fixtureManufacturer,
                        fixtureModel,
                        localFixtureMode,
                        useExisistingAddress,
                        orderByAddress,
                        forcePark,
                        isPersonalityUpdate);
                }
            }

            // The total is published even when it is 0, so the menu always sees the result of the
            // latest exchange.
            this.Provider.SetProperty("Fixtures.PatchOrExchangeTotal", exchangedCount);

            return exchangedCount;
        }

        /// <summary>
        /// Returns true only when the requested model is a dimmer and the targeted fixture has a
        /// pending dimmer. In that case the address is checked for conflicts and, unless test is
        /// set, assigned to the pending dimmer. In every other case it returns false without
        /// touching anything, so the caller can fall back to another way of patching.
        /// </summary>
        private bool TryPatchPendingDimmer(AcwTransactionToken token,
            HandleReference target,
            DmxAssignment address,
            string fixtureManufacturer,
            string fixtureName,
            string fixtureMode,
            bool test)
        {
            // Checks the requested manufacturer and name, not the target's own model. A non-dimmer
            // request never reaches the handle lookup.
            if (!AcwFixtureModelInformation.IsDimmerFixture(fixtureManufacturer, fixtureName))
            {
                return false;
            }

            var fixtHandle = handleController.GetHandle(target) as FixtureHandle;

            if (fixtHandle != null)
            {
                var fixtInfo = this.GetFixtureInfo(fixtHandle.FixtureId);

                if (fixtInfo != null)
                {
                    if (fixtInfo.HasPendingDimmer)
                    {
                        // The range runs from address to address, so only the one channel a dimmer
                        // needs is checked for conflicts.
                        var conflictingFixtures = this.TitanFixtures.DmxRangeUsage(address, address, false);

                        // May throw ObvolinPatchAddressRangeInUseException. That stops the method
                        // before any assignment, and in test mode it is the only way the check can
                        // fail.
                        this.ProcessAddressRangeInUse(token, address, conflictingFixtures);

                        // In test mode the conflict check still runs but nothing is assigned, and
                        // the method still returns true.
                        if (!test)
                        {
                            this.TitanFixtures.AssignPendingDimmerAddress(token, fixtHandle.FixtureId, address);

                            // Moves the patch controller's next address on, using the requested
                            // manufacturer, name and mode.
                            patchController.RefreshNextPatchAddress(fixtureManufacturer, fixtureName, fixtureMode);
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Append the dimmers channel to the explictly targeted fixture
        /// </summary>
        private bool TryPatchAppendDimmer(AcwTransactionToken token,
            HandleReference target,
            DmxAssignment address,
            string fixtureManufacturer,
            string fixtureName,
            string fixtureMode,
            bool test)
        {
            // The first check is on the requested model. The check at the next step is on the
            // targeted fixture's own model. Both must be dimmers before a channel is appended.
            if (!AcwFixtureModelInformation.IsDimmerFixture(fixtureManufacturer, fixtureName))
            {
                return false;
            }

            var fixtureHandle = handleController.GetHandle(target) as FixtureHandle;

            if (fixtureHandle != null)
            {
                var fixtureInfo = this.GetFixtureInfo(fixtureHandle.FixtureId);

                var fixtureModel = fixtureInfo.FixtureModelModeInfo.Info;

                if (AcwFixtureModelInformation.IsDimmerFixture(fixtureModel.Manufacturer, fixtureModel.Model))
                {
                    // Conflict checking is the same as for a pending dimmer: one channel at
                    // address, passed to ProcessAddressRangeInUse, which may throw before anything
                    // changes.
                    var conflictingFixtures = this.TitanFixtures.DmxRangeUsage(address, address, false);

                    this.ProcessAddressRangeInUse(token, address, conflictingFixtures);

                    if (!test)
                    {
                        var fInfo = this.GetFixtureInfo(fixtureHandle.FixtureId).FixtureInfo;
                        
                        // Adds a control channel with the Dimmer control id at the given address
                        // to the existing fixture, instead of patching a new fixture.
                        this.TitanFixtures.AddControlDmxChannel(token, fInfo.Id, (int)FixtureControlId.Dimmer, address);

                        patchController.RefreshNextPatchAddress(fixtureManufacturer, fixtureName, fixtureModel.Model);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// When fixtures already use the address, AddressRangeInUse is only asked to resolve it if
        /// the address differs from the Patch's stored ConflictingDmxAssignment. When the address
        /// matches, the method goes on as if there were no conflict. On
        /// ObvolinPatchAddressRangeInUseException, ConflictingHandles is filled with the conflicting
        /// fixtures before a new exception is thrown, so the menu system can show them.
        /// </summary>
        private void ProcessAddressRangeInUse(AcwTransactionToken token, DmxAssignment address, List<int> fixturesInRange)
        {
            // An empty conflict list skips the resolution step and just clears ConflictingHandles
            // below.
            if (fixturesInRange.Count > 0)
            {
                try
                {
                    if (this.Patch.ConflictingDmxAssignment != address)
                    {
                        this.AddressRangeInUse(token, address, 1);
                    }
                }
                catch (ObvolinPatchAddressRangeInUseException)
                {
                    // Only the fixtures that DmxRangeUsage reported are turned into handles. This
                    // is the set the menu shows as conflicting.
                    var conflictingFixtures = this.GetAllFixtureHandles().Where(fix => fixturesInRange.Contains(fix.FixtureId));
                    
                    var rangeInUseHandles = handleController.ToHandleReferenceList(conflictingFixtures);

                    this.ConflictingHandles = rangeInUseHandles;

                    //Exception needed to say to menu system that the address range is already in use
                    throw new ObvolinPatchAddressRangeInUseException();
                }
            }
            // Reached when there was no conflict, when the address matched the stored conflict, or
            // when AddressRangeInUse returned without throwing. In all these cases any earlier
            // conflict list is cleared.
            this.ConflictingHandles = new HandleReferenceList();
        }

        /// <summary>
        /// Patches every not-yet-patched fixture of an active fixture device onto consecutive
        /// handles of a group, starting at handleIndex. A negative handleIndex starts at the
        /// group's next free handle. The handles used are written to the patchedHandles property.
        /// The status goes to the patchStatus property when one is named; otherwise it is reported
        /// straight away.
        /// </summary>
        [MenuAction("PatchActiveFixtureDevice", "Patch Active Fixture Device")]
        public void PatchActiveFixtureDevice(string group, int handleIndex, string activeFixtureDeviceId, bool useFixtureAddress, 
            string patchedHandles, string patchStatus)
        {
            if (this.handleController.IsAllowedGroup<FixtureHandle>(group))
            {
                var token = this.Session.CreateScriptToken();

                var activeFixtureDevice = this.TitanFixtures.GetActiveFixtureDevice(activeFixtureDeviceId);

                var fixturesToPatch = new List<KeyValuePair<HandleReference, ActiveFixtureInformation>>();

                // Targets are consecutive from here. For example, a start index of 4 with three
                // fixtures to patch gives handles 4, 5 and 6, whether or not those handles are
                // free. Vacancy is checked later in PatchActiveFixtures.
                HandleReference target = handleIndex < 0 ? this.handleController[group].NextFreeHandle() : new HandleReference(this.handleController[group], handleIndex);

                // User numbers are assigned only when the patch controller has no current user
                // number and the device supports them.
                var patchUserNumber = this.patchController.CurrentUserNumber.IsEmpty && activeFixtureDevice.SupportsUserNumbers;
                var currUserNumber = AcwUserNumber.Empty;

                if (patchUserNumber)
                {
                    // Numbering starts past the highest number already in the device and is then
                    // moved to the next number TitanFixtures reports as available, so new numbers
                    // follow on from the device's existing ones.
                    var latestUserNumber =
                        activeFixtureDevice.Fixtures.Select(f => f.UserNumber).Max().IncrementToNextParentNumber();
                    currUserNumber = this.TitanFixtures.GetNextAvailableFixtureNumber(latestUserNumber);
                }

                // Only fixtures whose DeskId is zero or negative are patched. The others are
                // skipped and use no handle.
                foreach (var fixture in activeFixtureDevice.Fixtures.Where(item => item.DeskId <= 0))
                {
                    if (patchUserNumber)
                    {
                        // Fixtures that already have a primary number of 1 or more keep it. Only
                        // empty or lower numbers get the running number, which then moves on.
                        if (fixture.UserNumber.IsEmpty || fixture.UserNumber.Primary < 1)
                        {
                            fixture.UserNumber = currUserNumber;
                            currUserNumber = currUserNumber.IncrementToNextParentNumber();
                        }
                    }
                    fixturesToPatch.Add(new KeyValuePair<HandleReference, ActiveFixtureInformation>(target, fixture));
                    target = new HandleReference(this.handleController[group], target.Index + 1);
                };

                // Starts as OK. PatchActiveFixture ORs in flags for each fixture that gets parked
                // or fails.
                PatchActiveFixtureStatus status = PatchActiveFixtureStatus.OK;

                this.PatchActiveFixtures(fixturesToPatch, useFixtureAddress, token, ref status);

                // Records every targeted handle, including handles where the patch failed and no
                // fixture was claimed.
                this.Provider.SetProperty(patchedHandles, new HandleReferenceList(fixturesToPatch.Select(item => item.Key)));

                if (!string.IsNullOrEmpty(patchStatus))
                {
                    this.Provider.SetProperty(patchStatus, status);
                }
                else
                {
                    // With no property name to store the status in, a non-OK status is turned into
                    // an exception so the user sees it.
                    this.ReportPatchActiveFixtureStatus(status);
                }
            }
            else
            {
                throw new ObvolinMenuErrorReportException("You can\'t patch a fixture there.");
            }
        }

        /// <summary>
        /// Throws for only the first flag found, checked in the order address conflict, user number
        /// change, failure to patch. A status with several flags set therefore shows one message.
        /// An OK status returns without throwing.
        /// </summary>
        private void ReportPatchActiveFixtureStatus(PatchActiveFixtureStatus status)
        {
            if (status.HasFlag(PatchActiveFixtureStatus.ConflictingAddress))
            {
                throw new EventLogReportException("Some fixtures where parked to avoid conflicting DMX address.");
            }

            if (status.HasFlag(PatchActiveFixtureStatus.ConflictingUserNumber))
            {
                throw new EventLogReportException("Some fixtures user numbers where changed to avoid conflicts.");
            }

            if (status.HasFlag(PatchActiveFixtureStatus.UnableToPatch))
            {
                throw new EventLogReportException("Unable to patch all active fixtures, see the event log for more information.");
            }
        }

        /// <summary>
        /// Lets a menu report a status stored earlier in a property. It accepts the enum itself or
        /// its name, parsed without regard to case, so a comma-separated list of names gives the
        /// combined flags. Any other type, including null, is ignored.
        /// </summary>
        [MenuAction("ReportPatchActiveFixtureStatus")]
        public void ReportPatchActiveFixtureStatus(object status)
        {
            if (status is PatchActiveFixtureStatus)
            {
                this.ReportPatchActiveFixtureStatus((PatchActiveFixtureStatus)status);
            }
            else if (status is string)
            {
                this.ReportPatchActiveFixtureStatus((PatchActiveFixtureStatus)Enum.Parse(typeof(PatchActiveFixtureStatus), (string)status, true));
            }
        }

        /// <summary>
        /// Works in two passes. The first pass checks that every target handle is vacant and throws
        /// before any fixture is patched, so a failure leaves nothing partly patched. The second
        /// pass patches each fixture in order and adds to status.
        /// </summary>
        protected void PatchActiveFixtures(IEnumerable<KeyValuePair<HandleReference, ActiveFixtureInformation>> fixturesToPatch, bool useFixtureAddress, AcwTransactionToken token, ref PatchActiveFixtureStatus status)
        {
            //Lets see if we are allowed to overwrite these handles before we consume a token!
            foreach (var fixture in fixturesToPatch)
            {
                if (!this.handleController.Vacant(fixture.Key))
                {
                    // A single target gets a message naming what holds the handle. More than one
                    // target gets a general message about free handles.
                    if (fixturesToPatch.Count() == 1)
                    {
                        throw new ObvolinMenuErrorReportException("Handle is in use for " + this.handleController.GetHandle(fixture.Key).Description);
                    }
                    else
                    {
                        throw new ObvolinMenuErrorReportException("There are not enough free handles to patch the active fixture here");
                    }
                }
            }

            foreach (var fixture in fixturesToPatch)
            {
                this.PatchActiveFixture(fixture.Key, fixture.Value, useFixtureAddress, token, ref status);
            }
        }

        /// <summary>
        /// Walks the device's fixtures over consecutive handles from handleIndex. Where a handle
        /// already holds a fixture, the active fixture is linked to it; otherwise it is patched
        /// onto that handle. All links are made before any patching. Only the patching adds to the
        /// reported status.
        /// </summary>
        [MenuAction("LinkOrPatchActiveFixtureDevice", "Link Or Patch Active Fixture Device")]
        public void LinkOrPatchActiveFixtureDevice(string group, int handleIndex, string activeFixtureDeviceId, bool useFixtureAddress, string patchStatus)
        {
            if (this.handleController.IsAllowedGroup<FixtureHandle>(group))
            {
                var device = this.TitanFixtures.GetActiveFixtureDevice(activeFixtureDeviceId);

                var token = this.Session.CreateScriptToken();

                var fixturesToLink = new List<KeyValuePair<FixtureHandle, ActiveFixtureInformation>>();
                var fixturesToPatch = new List<KeyValuePair<HandleReference, ActiveFixtureInformation>>();

                for (int i = 0; i < device.Fixtures.Count; i++)
                {
                    // The same handleIndex advances for both branches, so device fixture i always
                    // maps to handle handleIndex + i.
                    var fixtureHandle = this.handleController.GetHandle(group, handleIndex) as FixtureHandle;
                    if (fixtureHandle != null)
                    {
                        fixturesToLink.Add(new KeyValuePair<FixtureHandle, ActiveFixtureInformation>(fixtureHandle, device.Fixtures[i]));
                    }
                    else
                    {
                        fixturesToPatch.Add(new KeyValuePair<HandleReference, ActiveFixtureInformation>(new HandleReference(this.handleController[group], handleIndex), device.Fixtures[i]));
                    }

                    handleIndex++;
                }

                PatchActiveFixtureStatus status = PatchActiveFixtureStatus.OK;

                // Linking throws on a manufacturer or channel-count mismatch. That happens before
                // PatchActiveFixtures runs, so a mismatch stops the whole action.
                this.LinkActiveFixtures(token, fixturesToLink, useFixtureAddress);

                this.PatchActiveFixtures(fixturesToPatch, useFixtureAddress, token, ref status);

                if (!string.IsNullOrEmpty(patchStatus))
                {
                    this.Provider.SetProperty(patchStatus, status);
                }
                else
                {
                    this.ReportPatchActiveFixtureStatus(status);
                }
            }
            else
            {
                throw new ObvolinMenuErrorReportException("You can\'t patch a fixture there.");
            }
        }

        /// <summary>
        /// Every handle in the range, one per device fixture, must already hold a fixture. The
        /// first handle that does not causes a throw before any link is made.
        /// </summary>
        [MenuAction("LinkActiveFixtureDevice", "Link Active Fixture")]
        public void LinkActiveFixtureDevice(string group, int handleIndex, string activeFixtureDeviceId, bool useFixtureAddress)
        {
            var token = this.Session.CreateScriptToken();

            if (this.handleController.IsAllowedGroup<FixtureHandle>(group))
            {
                var device = this.TitanFixtures.GetActiveFixtureDevice(activeFixtureDeviceId);

                var fixturesToLink = new List<KeyValuePair<FixtureHandle, ActiveFixtureInformation>>();

                for (int i = 0; i < device.Fixtures.Count; i++)
                {
                    var fixtureHandle = this.handleController.GetHandle(group, handleIndex) as FixtureHandle;
                    if (fixtureHandle != null)
                    {
                        fixturesToLink.Add(new KeyValuePair<FixtureHandle, ActiveFixtureInformation>(fixtureHandle, device.Fixtures[i]));
                    }
                    else
                    {
                        throw new ObvolinMenuErrorReportException("Unable to link active fixture as one of the handles in range is not a fixture.");
                    }

                    handleIndex++;
                }

                this.LinkActiveFixtures(token, fixturesToLink, useFixtureAddress);
            }
        }

        /// <summary>
        /// Validates every pair first and assigns afterwards, so a mismatch anywhere leaves no
        /// fixture linked by this call.
        /// </summary>
        public void LinkActiveFixtures(AcwTransactionToken token, IEnumerable<KeyValuePair<FixtureHandle, ActiveFixtureInformation>> fixturesToLink, bool useFixtureAddress)
        {
            foreach (var fixtureLink in fixturesToLink)
            {
                var activeFixtureInfo = fixtureLink.Value;

                // An empty manufacturer on the active fixture skips the manufacturer check. The
                // channel-count check below is always applied.
                if (!string.IsNullOrEmpty(activeFixtureInfo.Manufacturer) && activeFixtureInfo.Manufacturer != fixtureLink.Key.Info.FixtureModelModeInfo.Info.Manufacturer)
                {
                    throw new ObvolinMenuErrorReportException("Unable to link active fixture as one of the manufacturer names does not match.");
                }

                if (activeFixtureInfo.DmxChannelCount != fixtureLink.Key.Info.FixtureModelModeInfo.Info.ChannelCount)
                {
                    throw new ObvolinMenuErrorReportException("Unable to link active fixture due to a difference in DMX channels.");
                }
            }

            foreach (var fixtureLink in fixturesToLink)
            {
                var activeFixtureInfo = fixtureLink.Value;
                this.TitanFixtures.AssignActiveFixture(token, fixtureLink.Key.FixtureId, activeFixtureInfo.Id);
            }
        }

        /// <summary>
        /// Returns the id of the newly patched fixture, or 0 when TitanFixtures rejected the patch.
        /// Address conflicts and rejections are recorded in status instead of being thrown. A
        /// non-vacant handle or a disallowed group throws.
        /// </summary>
        private int PatchActiveFixture(HandleReference target, ActiveFixtureInformation activeFixture,
            bool useFixtureAddress, AcwTransactionToken token, ref PatchActiveFixtureStatus status)
        {
            if (!handleController.IsAllowedGroup<FixtureHandle>(target.Group))
            {
                throw new ObvolinMenuErrorReportException("You can\'t patch a fixture there.");
            }

            int newFixtureId;

            if (this.handleController.Vacant(target))
            {
                DmxAssignment address;

                // The address is either the device's own reported address or the patch
                // controller's current address, turned into an absolute DmxAssignment.
                if (useFixtureAddress)
                {
                    address = activeFixture.DmxAddress;
                }
                else
                {
                    address = new DmxAssignment(this.patchController.CurrentDmxAssignment.AbsoluteAddress());
                }

                // A parked address skips validation and the conflict check.
                if (!address.IsParked())
                {
                    // Validation failure, such as an address range the patch controller refuses,
                    // aborts with its reason. This is unlike a conflict, which parks the fixture.
                    string reason;
                    if (!this.patchController.ValidatePatchAddress(address, activeFixture.DmxChannelCount, out reason))
                    {
                        throw new ObvolinMenuErrorReportException(reason);
                    }

                    // The last channel the fixture would occupy. For example, address 10 with 16
                    // channels gives a range from 10 to 25 in the same universe.
                    var lastAddress = new DmxAssignment(address.Universe, address.Address + (activeFixture.DmxChannelCount - 1));
                    if (this.TitanFixtures.DmxRangeUsage(address, lastAddress, false).Count > 0)
                    {
                        ExceptionManager.LogException(new ObvolinException(string.Format("Parked active fixture '{0} {1}' ({2}) to avoid address conflict on address {3}",
                            activeFixture.Manufacturer, activeFixture.Name, activeFixture.Legend, address.ToString())), System.Diagnostics.TraceEventType.Information);

                        status |= PatchActiveFixtureStatus.ConflictingAddress;
                        // On a conflict the fixture is still patched, but parked, and the
                        // ConflictingAddress flag tells the caller that happened.
                        address = DmxAssignment.Parked;
                    }
                }

                try
                {
                    // The patch controller's current user number wins. The active fixture's own
                    // number is used only when the controller has none. If both are empty, an
                    // empty number is passed on.
                    var userNumber = this.patchController.CurrentUserNumber;
                    if (userNumber.IsEmpty)
                    {
                        if (!activeFixture.UserNumber.IsEmpty)
                        {
                            userNumber = activeFixture.UserNumber;
                        }
                    }
                    
                    newFixtureId = this.TitanFixtures.PatchActiveFixture(token, activeFixture.Id, address, userNumber, activeFixture.Legend);
                    // The handle is claimed only after TitanFixtures returns a fixture id, so a
                    // rejected patch leaves the handle vacant.
                    this.ClaimHandle(newFixtureId, target, token);
                }
                catch (FaultException<TitanException> ex)
                {
                    ExceptionManager.LogException(new ObvolinException(string.Format("Unable to patch active fixture '{0} {1}' with legend '{2}'! ",
                        activeFixture.Manufacturer, activeFixture.Name, activeFixture.Legend), ex), System.Diagnostics.TraceEventType.Information);

                    status |= PatchActiveFixtureStatus.UnableToPatch;

                    // A rejected patch is logged at Information level, flagged as UnableToPatch
                    // and returns 0. The caller's loop then goes on to the next fixture.
                    newFixtureId = 0;
                }

                // The next patch address moves on by the fixture's channel count even when the
                // patch failed or was parked.
                patchController.RefreshNextPatchAddress(activeFixture.DmxChannelCount);
            }
            else
            {
                throw new ObvolinMenuErrorReportException("Handle is in use for " + this.handleController.GetHandle(target).Description);
            }
            return newFixtureId;
        }

        #endregion

        [MenuAction("PresetLevel")]
        public void PresetLevel(string group, int index, LevelAdjust value)
        {
            // Resolves the handle by group and index, then uses the Handle overload. Handles that
            // are not fixtures are ignored there.
            this.PresetLevel(handleController.GetHandle(group, index), value);
        }

        [MenuAction("PresetLevelHandle")]
        public void PresetLevel(Handle handle, LevelAdjust value)
        {
            var fixtureHandle = handle as FixtureHandle;

            if (fixtureHandle != null)
            {
                // An And adjustment goes through SetLevelIfMatched and writes back whether the
                // level has been zeroed. That flag is passed in as ZeroedSinceClear the next time
                // this runs for the same handle.
                if (value.Adjustment == AdjustmentType.And)
                {
                    var result = this.TitanFixtures.SetLevelIfMatched(this.Programmers.CurrentProgrammerIds, fixtureHandle.FixtureId, value,
                        true, fixtureHandle.ZeroedSinceClear, this.Programmers.BlindActive, this.Session.ClientId);
                    fixtureHandle.ZeroedSinceClear = result.HasBeenZeroed;
                }
                else
                {
                    // Any other adjustment sets one FixtureLevel marked Programmer on the current
                    // programmers.
                    this.TitanFixtures.SetPresetLevel(this.Programmers.CurrentProgrammerIds, Enumerable.Repeat(new FixtureLevel(fixtureHandle.FixtureId,
                    value) { Programmer = true }, 1).ToList(), this.Session.ClientId);
                }
            }

        }

        [MenuAction("SetPresetLevel", typeof(ItemHandleFloatHandler))]
        public void SetPresetLevel(Handle handle, float level)
        {
            // Wraps the float as an absolute level, so it follows the non-And path of PresetLevel.
            this.PresetLevel(handle, LevelAdjust.Absolute(level));
        }

        [MenuAction("FlashFixture", typeof(ItemHandleHandler))]
        public void FlashFixture(Handle handle)
        {
            var fixtureHandle = handle as FixtureHandle;
            if (fixtureHandle != null)
            {
                // Flashes only this fixture, on the AB output stream. The handle is held until
                // ClearFlashFixture releases it, and Flashed records the state on the handle.
                this.TitanFixtures.FlashFixture(
                    new List<int>() { fixtureHandle.FixtureId },
                    1,
                    true,
                    false,
                    this.Session.ClientId, this.Programmers.ABOutputStream);
                fixtureHandle.Flashed = true;
                this.handleController.HoldHandle(handle);
            }
        }

        [MenuAction("ClearFlashFixture", typeof(ItemHandleHandler))]
        public void ClearFlashFixture(Handle handle)
        {
            var fixtureHandle = handle as FixtureHandle;
            if (fixtureHandle != null)
            {
                // The reverse of FlashFixture: level 0 with the flag off, then the handle is
                // released. Handles that are not fixtures are ignored in both methods.
                TitanFixtures.FlashFixture(
                    new List<int>() { fixtureHandle.FixtureId },
                    0,
                    false,
                    false,
                    this.Session.ClientId, this.Programmers.ABOutputStream);
                fixtureHandle.Flashed = false;
                this.handleController.ReleaseHeldHandle(handle);
            }
        }

        [MenuAction("SwopFixture", typeof(ItemHandleHandler))]
        public void SwopFixture(Handle handle)
        {
            var fixtureHandle = handle as FixtureHandle;
            if (fixtureHandle != null)
            {
                // Swops only this fixture and holds its handle. ClearSwopFixture reverses both
                // steps.
                TitanFixtures.SwopFixture(new List<int>() { fixtureHandle.FixtureId }, true, this.Session.ClientId, this.Programmers.ABOutputStream);
                this.handleController.HoldHandle(handle);
            }
        }

        [MenuAction("ClearSwopFixture", typeof(ItemHandleHandler))]
        public void ClearSwopFixture(Handle handle)
        {
            var fixtureHandle = handle as FixtureHandle;
            if (fixtureHandle != null)
            {
                this.TitanFixtures.SwopFixture(new List<int>() { fixtureHandle.FixtureId }, false, this.Session.ClientId, this.Programmers.ABOutputStream);
                this.handleController.ReleaseHeldHandle(handle);
            }
        }

        [MenuAction("LatchLevel", typeof(ItemHandleHandler))]
        public void LatchLevel(Handle handle)
        {
            var fixtureHandle = handle as FixtureHandle;
            if (fixtureHandle != null)
            {
                // Toggles between full and zero based on the fixture's current intensity. For
                // example, an intensity of 0.4 latches to 0, and an intensity of 0 latches to 1.
                // The level is not marked Programmer, unlike the PresetLevel path.
                var level = new FixtureLevel(fixtureHandle.FixtureId, LevelAdjust.Absolute(1));
                if (fixtureHandle.Info.FixtureInfo.Intensity > 0f)
                {
                    level.Level = LevelAdjust.Absolute(0);
                }
                level.Programmer = false;
                this.TitanFixtures.SetPresetLevel(this.Programmers.CurrentProgrammerIds, new List<FixtureLevel>() { level }, this.Session.ClientId);
            }
        }

        /// <summary>
        /// Raised by SetLimit with the new limit. The controller does nothing else with the value.
        /// </summary>
        public event EventHandler<EventArgs<float>> LimitChanged;

        [MenuAction("SetLimit", typeof(FloatHandler))]
        public void SetLimit(float limit)
        {
            // With no subscribers, SetLimit does nothing.
            if (this.LimitChanged != null)
            {
                this.LimitChanged(this, new EventArgs<float>(limit));
            }
        }
    }
}
