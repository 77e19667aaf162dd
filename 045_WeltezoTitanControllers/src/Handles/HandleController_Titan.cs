/*
 * Keeps the local handle groups consistent with the remote handle store behind TitanHandles.
 * RevalidateAllHandles compares each local handle with the remote ones for the current world,
 * releases local handles the store does not confirm, builds and claims remote handles missing
 * locally, and restores page indexes and legends. The notification handlers apply claims,
 * releases, moves and resets made by other clients, queue the work through BeginInvoke, and skip
 * events from this client. When applying a notification fails, they fall back to
 * RevalidateAllHandles. MoveHandleCommon is the local move shared by these handlers and
 * MoveHandle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Acw.Titan.Handles.Direct;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.IO.ShowValidation;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers.Handles
{
    partial class HandleController : ITitanController
    {
        #region Private methods

        private void RevalidateAllHandles()
        {
            try
            {
                // Remote handles keyed by location; the entries still here after the first loop
                // are the ones to build locally.
                Dictionary<AcwHandleLocation, AcwHandle> handles = TitanHandles.GetShowSectionHandles(CurrentWorldId).ToDictionary(h => h.HandleLocation);
                AcwTransactionToken emptyToken = Session.CreateScriptToken("Remove Invalid Handle");

                // Unassigned handles are left out, so they are never compared or released here.
                foreach (var clientHandle in this.GetAllHandles(false))
                {
                    AcwHandleLocation clientHandleLocation = GetHandleLocation(clientHandle);
                    AcwHandle remoteHandle;
                    if (handles.TryGetValue(clientHandleLocation, out remoteHandle))
                    {
                        if (clientHandle.StoreOnTitan)
                        {
                            // A StoreOnTitan handle that matches the remote record in location,
                            // type and TitanId is kept, and its entry removed. A mismatch releases
                            // the local handle and leaves the remote entry to be rebuilt below.
                            if (clientHandle.Page == remoteHandle.HandleLocation.Page && clientHandle.Index == remoteHandle.HandleLocation.Index &&
                                clientHandle.Group == remoteHandle.HandleLocation.Group && 
                                clientHandle.VirtualXmlNodeName == remoteHandle.Type && ((ITitanItemHandle)clientHandle).TitanId == remoteHandle.TitanId)
                            {
                                handles.Remove(clientHandleLocation);
                                continue;
                            }

                            OnHandleReleased(clientHandle, false);
                        }
                        else
                        {
                            // A local-only handle in a slot where the store has a record is logged
                            // and released locally, and the remote record is dropped from the
                            // rebuild list.
                            ExceptionManager.LogException(new NotSupportedException("A handle has been found in Titan that is either a workspace or does not implement ITitanItemHandle."), TraceEventType.Error);
                            this.ReleaseHandle(emptyToken, clientHandle);
                            handles.Remove(clientHandleLocation);
                        }
                    }
                    else if (clientHandle.StoreOnTitan)
                    {
                        // A StoreOnTitan handle with no remote record is released locally.
                        OnHandleReleased(clientHandle, false);
                    }
                }

                foreach (AcwHandleLocation location in handles.Keys)
                {
                    AcwHandle acwHandle = handles[location];
                    Type handleType;
                    // Remote records whose type string has no HandleTypes entry are skipped.
                    if (HandleTypes.TryGetValue(acwHandle.Type, out handleType))
                    {
                        Handle localHandle = Handle.LoadHandle(handleType, acwHandle, this);

                        try
                        {
                            // Claimed locally only, since the record already exists remotely.
                            this.ClaimHandleCommon(localHandle);
                        }
                        catch (HandleMapIdConflictException)
                        {
                            // This means that the ID has already been assigned to another handle.
                            this.ReleaseHandleCommon(localHandle);
                            // On an id conflict the local claim is undone, and for a StoreOnTitan
                            // handle the remote record is released with the last argument true.
                            if (localHandle.StoreOnTitan)
                            {
                                TitanHandles.TryReleaseHandle(emptyToken, location, CurrentWorldId, Session.ClientId, true);
                            }
                        }
                        catch (ArgumentException)
                        {
                            // An ArgumentException from the claim retries it with the handle
                            // placed in Unassigned.
                            localHandle.Group = "Unassigned";
                            this.ClaimHandleCommon(localHandle);
                        }
                    }
                }

                CurrentWorldName = GetHandleWorldLegend(CurrentWorldId);

                List<string> refreshedGroups = new List<string>();
                List<AcwHandleGroupInformation> handleGroupInformations = TitanHandles.GetGroupInformation(CurrentWorldId, Session.ClientId, SyncPagesWithTitan);
                foreach (var handleGroupInformation in handleGroupInformations)
                {
                    var localHandleGroup = Group(handleGroupInformation.Id);
                    // A negative remote page becomes 0.
                    localHandleGroup.Page = handleGroupInformation.CurrentPage < 0 ? 0 : handleGroupInformation.CurrentPage;
                    foreach (KeyValuePair<int, string> pageLegendInformation in handleGroupInformation.PageLegend)
                    {
                        localHandleGroup.SetPageName(pageLegendInformation.Key, pageLegendInformation.Value);
                    }
                    refreshedGroups.Add(handleGroupInformation.Id);
                }

                foreach (var keyValuePair in groups)
                {
                    // Groups the store reported nothing for go back to page 0.
                    if (!refreshedGroups.Contains(keyValuePair.Key))
                    {
                        keyValuePair.Value.Page = 0;
                        refreshedGroups.Add(keyValuePair.Key);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure stops the rebuild at that point and is logged as Critical; whatever
                // was already applied stays.
                ApplicationException ex = new ApplicationException("Unable to revalidate handles in HandleController!", e);
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

        private void HandleNotifications_HandlesReset(object sender, EventArgs e)
        {
            // Any client's reset, this one's included, clears all local handles;
            // RevalidateAllHandles runs only if Reset throws.
            BeginInvoke(new Action(() => 
                {
                    try
                    {
                        this.Reset();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                        this.RevalidateAllHandles();
                    }
                }));
        }

        private void HandleNotifications_HandleMoved(object sender, HandlesMovedEventArgs e)
        {

            BeginInvoke(new Action(() =>
            {
                try
                {
                    // Moves made by this client were already applied by MoveHandle, so they are
                    // skipped.
                    if (e.ClientId != Session.ClientId)
                    {
                        if (!e.IsSwap)
                        {
                            // The notification's swap flag decides whether the handle at the
                            // destination moves back to the source slot.
                            this.MoveHandleCommon(GetHandle(e.Source), e.Destination, false);
                        }
                        else
                        {
                            this.MoveHandleCommon(GetHandle(e.Source), e.Destination, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                    this.RevalidateAllHandles();
                }
            }));
        }

        private void MoveHandleCommon(Handle srcHandle, AcwHandleLocation destinationLocation, bool isSwap)
        {
            // Highlight, hold and lock state are read through the source slot before the release,
            // and applied again after the claim at the new slot.
            var sourceWasHighlighted = srcHandle.Highlighted;
            var sourceHandleGroup = this.Group(srcHandle.Group);
            
            var sourceWasHeld = sourceHandleGroup.IsHeld(srcHandle.Index);

            var sourceHandleLockSate = this.GetLockState(srcHandle);
            AcwHandleLocation sourceHandleLocation = Weltezo.Titan.Controllers.Handles.HandleController.GetHandleLocation(srcHandle);

            // Released with move true, which lets HandleReleased listeners tell a move from a
            // plain release.
            this.OnHandleReleased(srcHandle, true);
            // A moved level-match handle always becomes unmatched.
            if (srcHandle is ILevelMatchHandle) { ((ILevelMatchHandle)srcHandle).IsMatched = false; }

            srcHandle.Group = destinationLocation.Group;
            srcHandle.Page = destinationLocation.Page;
            srcHandle.Index = destinationLocation.Index;

            // The source has already left its group, so this finds only a handle that was sitting
            // at the destination.
            Handle oldDestinationHandle = this.GetHandle(destinationLocation);

            if (isSwap)
            {
                // With a swap, that occupant is moved into the source's old slot, without
                // swapping, before the source is claimed. Swapping A at (G,0,1) with B at (G,0,4)
                // sets A to index 4, moves B to (G,0,1), then claims A at 4.
                if (oldDestinationHandle != null)
                {
                    this.MoveHandleCommon(this.GetHandle(destinationLocation), sourceHandleLocation, false);
                }
            }

            // Releases any pending placeholder before the claim.
            this.PendingHandle = null;
            ClaimHandleCommon(srcHandle);
            if (sourceWasHighlighted)
            {
                this.HighlightHandle(srcHandle);
            }

            // A handle held at its old slot is held again, unless the new slot is already held.
            if (sourceWasHeld && !this.Group(srcHandle.Group).IsHeld(srcHandle.Index))
            {
                HoldHandle(srcHandle);
            }

            this.SetLockState(srcHandle, sourceHandleLockSate);

            // The handle is told last, once its location, highlight, hold and lock state are
            // final.
            srcHandle.OnHandleMoved();
        }

        private void HandleNotifications_HandleReleased(object sender, Weltezo.Acw.Titan.Clients.HandleReleasedEventArgs e)
        {
            BeginInvoke(new Action(() =>
            {
                try
                {
                    // Releases made by this client are skipped.
                    if (e.ClientId != Session.ClientId)
                    {
                        var handle = this.GetHandle(e.Handle.HandleLocation);
                        // A deletion releases the local handle; any other release moves it to
                        // Unassigned, page 0, index 0. If no local handle exists at that location,
                        // the call throws and the catch runs RevalidateAllHandles.
                        if (e.Deleted)
                        {
                            this.OnHandleReleased(handle, false);
                        }
                        else
                        {
                            this.MoveHandleCommon(handle, new AcwHandleLocation("Unassigned", 0, 0), false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                    this.RevalidateAllHandles();
                }
            }));
        }

        private void HandleNotifications_HandleClaimed(object sender, HandleClaimedEventArgs e)
        {
            BeginInvoke(new Action(() =>
            {
                try
                {
                    // Claims from this client and unknown type strings are ignored. The handle is
                    // built from the remote record and claimed locally only.
                    if (e.ClientId != Session.ClientId && HandleTypes.ContainsKey(e.Handle.Type))
                    {
                        Type type = HandleTypes[e.Handle.Type];
                        var handle = Handle.LoadHandle(type, e.Handle, this);
                        ClaimHandleCommon(handle);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                    this.RevalidateAllHandles();
                }
            }));
        }

        #endregion
    }
}
