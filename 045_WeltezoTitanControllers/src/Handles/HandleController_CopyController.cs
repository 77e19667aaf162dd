/*
 * Turns a selection of source handles into copy, move, link, delete and release operations,
 * checking the destination before anything changes and reporting problems through ErrorMessage.
 * SourceHandles stores each selected handle's offset from the first selected slot, so a range
 * keeps its spacing when it is placed elsewhere. HandleOperation snapshots that selection together
 * with the destination. The same selection drives batch edits of legend, notes, icon, halo, lock
 * state and user numbers, each dispatched to the provider registered for the handle's type.
 * Context text for the menus, highlighting, page changes, and unfolding an item's handles onto
 * negative pages of one or more groups are handled here too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers.Handles
{
    partial class HandleController
    {
        /// <summary>
        /// A snapshot of one copy, move or link request: the operation, the selected handles with
        /// their offsets, and where to put them.
        /// </summary>
        public class HandleOperation
        {
            private Dictionary<Handle, int> sourceHandles;
            private readonly HandleOperations operation;
            private bool swapWhenMoving;
            private bool copyLegend;
            private int destinationPage;
            private int desstinationIndex;
            private string destinationGroup = string.Empty;

            public HandleOperation(HandleOperations operation, Dictionary<Handle, int> sourceHandles)
            {
                this.operation = operation;
                // Copied, so later selection changes do not reach the operation and Move can
                // remove handles as it places them; HandleObjectComparer decides which keys count
                // as the same handle.
                this.sourceHandles = new Dictionary<Handle, int>(sourceHandles, new HandleObjectComparer());
            }

            public HandleOperations Operation
            {
                get { return operation; }
            }

            public bool SwapWhenMoving
            {
                get { return swapWhenMoving; }
                set { swapWhenMoving = value; }
            }

            public bool CopyLegend
            {
                get { return copyLegend; }
                set { copyLegend = value; }
            }

            public IEnumerable<Handle> SourceHandles
            {
                get { return sourceHandles.Keys; }

            }

            /// <summary>
            /// Move calls this for each handle once it has been moved, which is what ends its loop.
            /// </summary>
            public void RemoveSourceHandle(Handle handle)
            {
                sourceHandles.Remove(handle);
            }

            public int Count
            {
                get { return sourceHandles.Count; }
            }

            /// <summary>
            /// Throws KeyNotFoundException for a handle not in the snapshot, including one already
            /// removed.
            /// </summary>
            public int GetOffset(Handle handle)
            {
                return sourceHandles[handle];
            }

            public int DestinationPage
            {
                get { return destinationPage; }
                set { destinationPage = value; }
            }

            public string DestinationGroup
            {
                get { return destinationGroup; }
                set { destinationGroup = value; }
            }

            public int DestinationIndex
            {
                get { return desstinationIndex; }
                set { desstinationIndex = value; }
            }

            /// <summary>
            /// The parameter order is page, group, index.
            /// </summary>
            public void SetDestination(int page, string group, int index)
            {
                DestinationPage = page;
                DestinationGroup = group;
                DestinationIndex = index;
            }
        }

        #region Source Handles

        public delegate void LockStateHandler(HandleGroup.LockStates state);

        private delegate void MoveHandleHandler(Dictionary<Handle, int> sourceHandles, string group, int index);

        private delegate void SetSourceHandleRangeFromHandlesHandler(IEnumerable<Handle> handles, bool retainPattern);

        public bool SourceHandleEmpty
        {
            get { return sourceHandleEmpty.Value; }
            // Setting true also sets ErrorMessage to "Handle is empty", and through it ErrorState;
            // setting false leaves any message in place.
            set
            {
                if (value)
                {
                    ErrorMessage = "Handle is empty";
                }
                sourceHandleEmpty.Value = value;
            }
        }

        public List<Handle> ContextHandles
        {
            get { return contextHandles.Value; }
            set { contextHandles.Value = value; }
        }

        public string ContextSensitiveInfo
        {
            get { return contextSensitiveInfo.Value; }
            set { contextSensitiveInfo.Value = value; }
        }

        public Handle SourceHandle
        {
            get { return sourceHandle.Value; }
            set { sourceHandle.Value = value; }
        }

        public HandleGroup.LockStates SourceHandleLockState
        {
            get { return sourceHandleLockState.Value; }
            set { sourceHandleLockState.Value = value; }
        }

        public bool SourceHandleCanBeReleased
        {
            get { return sourceHandleCanBeReleased.Value; }
            set { sourceHandleCanBeReleased.Value = value; }
        }

        public List<Handle> GetSourceHandles()
        {
            // A copy, so callers can keep it while the selection changes.
            return new List<Handle>(SourceHandles.Keys);
        }

        public Handle GetContextSourceHandle()
        {
            // The first key in the dictionary's enumeration order, or null for an empty selection.
            return SourceHandles.Keys.FirstOrDefault();
        }

        [MenuAction("SetSourceHandleFromHandle", typeof(ItemHandleHandler))]
        public void SetSourceHandle(Handle handle)
        {
            // Always starts from an empty selection with highlights removed. A rejected handle
            // leaves the selection empty, with ErrorMessage giving the reason, and leaves
            // SourceHandleEmpty as it was. A null handle sets SourceHandleEmpty, which also shows
            // "Handle is empty".
            Session.ClearPropertyEditScriptToken();
            foreach (Handle sourceItem in SourceHandles.Keys)
            {
                ClearHighlight(sourceItem);
            }
            SourceHandles.Clear();

            if (handle != null)
            {
                // Deleting a fixture needs AllowDeleteFixtures. Workspaces need
                // AllowEditWorkspaces in every mode, not only delete. Factory content can never be
                // deleted.
                if (HandleOperationMode == HandleOperations.delete && handle is FixtureHandle && !AllowDeleteFixtures)
                {
                    ErrorMessage = "Please enter patch to delete fixtures.";
                    return;
                }
                if (handle is WorkspaceHandle && !AllowEditWorkspaces)
                {
                    ErrorMessage = string.Format("Please enter view to {0} workspaces.", HandleOperationMode.ToString());
                    return;
                }
                if (HandleOperationMode == HandleOperations.delete && handle.Group == "FactoryContent")
                {
                    ErrorMessage = "Can't Delete factory content";
                    return;
                }

                // A single handle always has offset 0.
                SourceHandles.Add(handle, 0);
                HighlightHandle(handle);
                SetContextInfo(handle);
                OnValidSourceSelected();
                return;
            }

            SourceHandleEmpty = true;
        }

        [MenuAction("SetSourceHandle", typeof(GroupItemSelectHandler))]
        public void SetSourceHandle(string group, int index)
        {
            Session.ClearPropertyEditScriptToken();
            // Reads the group's current page; an empty slot gives null, which clears the selection
            // and sets SourceHandleEmpty.
            Handle handle = GetHandle(group, index);
            SetSourceHandle(handle);
        }

        [MenuAction("SetSourceHandleRange", typeof(MenuGroupMultiSelectHandler))]
        public void SetSourceHandleRange(string group, List<int> indexList)
        {
            Session.ClearPropertyEditScriptToken();
            // Old highlights go first. GetHandlesInRange then refills SourceHandles, and
            // ProcessSourceHandleRange highlights whatever passes validation.
            foreach (Handle handle in SourceHandles.Keys)
            {
                ClearHighlight(handle);
            }

            GetHandlesInRange(group, indexList, SourceHandles);
            ProcessSourceHandleRange();
        }

        [MenuAction("SetSourceHandleRangeFromHandles", typeof(SetSourceHandleRangeFromHandlesHandler))]
        public void SetSourceHandleRangeFromHandles(IEnumerable<Handle> handles, bool retainPattern)
        {
            Session.ClearPropertyEditScriptToken();
            // Only handles leaving the selection lose their highlight; Except uses default
            // equality. The new offsets use the retainPattern argument, not the RetainPattern
            // property.
            foreach (Handle handle in SourceHandles.Keys.Except(handles))
            {
                ClearHighlight(handle);
            }

            ProcessHandlesInRange(handles, SourceHandles, retainPattern);
            ProcessSourceHandleRange();
        }

        /// <summary>
        /// Validates the new selection in place. Each check removes the handles that fail it and
        /// sets ErrorMessage, a later message overwrites an earlier one, and the remaining handles
        /// stay selected. If any remain, OnValidSourceSelected clears the error state, so a message
        /// stays visible only when filtering emptied the selection.
        /// </summary>
        private void ProcessSourceHandleRange()
        {
            if (SourceHandles.Count == 0)
            {
                SourceHandleEmpty = true;
                return;
            }

            // Link mode needs at least one PlaybackHandle. With none, the whole selection is
            // cleared; a selection mixing playbacks with other handles is kept as it is.
            if (HandleOperationMode == HandleOperations.link)
            {
                bool containsPlayback = false;
                foreach (Handle handle in SourceHandles.Keys)
                {
                    if (handle is PlaybackHandle)
                    {
                        containsPlayback = true;
                        break;
                    }
                }

                if (!containsPlayback)
                {
                    SourceHandles.Clear();
                    ErrorMessage = "You can only link playbacks";
                    return;
                }
            }

            if (HandleOperationMode == HandleOperations.delete)
            {
                // CheckForInvalidHandles compares exact types, so subclasses of these types are
                // not removed by these checks.
                if (CheckForInvalidHandles(typeof(FixtureUnfoldHandle), SourceHandles))
                {
                    ErrorMessage = "Cannot delete cells of a fixture.";
                }
                if (CheckForInvalidHandles(typeof(ImportFixtureHandle), SourceHandles))
                {
                    ErrorMessage = "Cannot delete fixtures from an imported Show.";
                }
                if (CheckForInvalidHandles(typeof(ImportGroupHandle), SourceHandles))
                {
                    ErrorMessage = "Cannot delete groups from an imported Show.";
                }
                if (CheckForInvalidHandles(typeof(ImportPaletteHandle), SourceHandles))
                {
                    ErrorMessage = "Cannot delete palettes from an imported Show.";
                }
                if (CheckForInvalidHandles(typeof(ImportPlaybackHandle), SourceHandles))
                {
                    ErrorMessage = "Cannot delete playbacks from an imported Show.";
                }

                // Factory handles are removed one by one, and the rest of the selection is kept.
                List<Handle> factoryHandles = SourceHandles.Where(h => h.Key.Group == "FactoryContent").Select(kvp => kvp.Key).ToList();
                if (factoryHandles.Count > 0)
                {
                    ErrorMessage = "Cannot delete factory content";
                    foreach (Handle factoryHandle in factoryHandles)
                    {
                        SourceHandles.Remove(factoryHandle);
                    }
                }

                // Without AllowDeleteFixtures, plain FixtureHandle entries are removed unless at
                // least one of them has the virtual output; if one does, all of them stay.
                if (!AllowDeleteFixtures)
                {
                    var fixtureHandles = SourceHandles.Keys.Where(h => h.GetType() == typeof(FixtureHandle));
                    bool anyVirtualFixture = fixtureHandles.Any(h => ((FixtureHandle)h).Info.FixtureInfo.DmxAddress.Output == ControlOutputSink.Virtual);
                    if (!anyVirtualFixture && CheckForInvalidHandles(typeof(FixtureHandle), SourceHandles))
                    {
                        ErrorMessage = "Please enter patch to delete fixtures.";
                    }
                }

                // True when at least one remaining handle can be released.
                SourceHandleCanBeReleased = sourceHandles.Keys.Any(h => h.CanBeReleased);
            }

            // Applies in every mode, not only delete.
            if (!AllowEditWorkspaces && CheckForInvalidHandles(typeof(WorkspaceHandle), SourceHandles))
            {
                ErrorMessage = string.Format("Please enter view to {0} workspaces.", HandleOperationMode.ToString());
            }

            // Filtering may have emptied the selection; then the last error message stays and
            // nothing is highlighted.
            if (SourceHandles.Count == 0)
            {
                return;
            }

            foreach (Handle sourceItem in SourceHandles.Keys)
            {
                HighlightHandle(sourceItem);
            }

            SetContextInfo(SourceHandles.Keys);
            OnValidSourceSelected();
        }

        /// <summary>
        /// Matches handle.GetType() exactly. Handles that match are collected first and removed
        /// afterwards, because a Dictionary cannot change while its keys are being enumerated.
        /// </summary>
        private bool CheckForInvalidHandles(Type handleType, Dictionary<Handle, int> sourceHandles)
        {
            List<Handle> invalidHandles = new List<Handle>();
            foreach (Handle handle in sourceHandles.Keys)
            {
                if (handleType == handle.GetType())
                {
                    invalidHandles.Add(handle);
                }
            }

            foreach (Handle handle in invalidHandles)
            {
                sourceHandles.Remove(handle);
            }

            return invalidHandles.Count > 0;
        }

        private void GetHandlesInRange(string group, List<int> indexList, Dictionary<Handle, int> handleSet)
        {
            // Reads the group's current page. Vacant slots go in as null, and
            // ProcessHandlesInRange skips them.
            List<Handle> handles = new List<Handle>();
            foreach (int index in indexList)
            {
                if (Vacant(group, index))
                {
                    handles.Add(null);
                }
                else
                {
                    handles.Add(GetHandle(group, index));
                }
            }

            ProcessHandlesInRange(handles, handleSet, RetainPattern);
        }

        private void ProcessHandlesInRange(IEnumerable<Handle> handleList, Dictionary<Handle, int> handleSet, bool retainPattern)
        {
            // Rebuilds handleSet from scratch. firstIndex is the smallest Index among non-null
            // entries, HandleReference placeholders included, although placeholders are not added.
            // With retainPattern a regular handle gets Index - firstIndex; import handles,
            // unassigned handles, and every handle without retainPattern get their count among
            // handles added so far. Example: handles at indexes 3, 5 and 6 get offsets 0, 2 and 3
            // with retainPattern, and 0, 1 and 2 without it. An empty list makes Min throw
            // InvalidOperationException, and a duplicate handle makes Add throw ArgumentException.
            handleSet.Clear();
            int offset = 0;
            int firstIndex = handleList.Min(item => item == null ? int.MaxValue : item.Index);

            foreach (Handle handle in handleList)
            {
                if (handle != null && !(handle is HandleReference))
                {
                    if (retainPattern && !(handle is IImportHandle) && !UnassignedHandleGroup.IsAnyUnassignedGroup(handle.Group))
                    {
                        handleSet.Add(handle, handle.Index - firstIndex);
                    }
                    else
                    {
                        handleSet.Add(handle, offset);
                    }
                    offset++;
                }
            }
        }

        private void OnValidSourceSelected()
        {
            // The error state is cleared first, so a message left by ProcessSourceHandleRange's
            // filtering disappears once a valid selection remains.
            ClearErrorState();
            SourceHandleEmpty = false;
            Provider.FireEvent("Handles.ValidSourceSelected");

            Handle firstHandle = SourceHandles.Keys.FirstOrDefault();
            if (firstHandle != null)
            {
                // The user number comes from the first selected handle. If that handle has none
                // (0), the next free number from 0 for its type is proposed instead. Each write
                // revalidates through the CurrentUserNumber setter.
                CurrentUserNumber = GetUserNumber(firstHandle);
                if (CurrentUserNumber == (AcwUserNumber)0)
                {
                    CurrentUserNumber = GetNextFreeUserNumber(firstHandle, (AcwUserNumber)0);
                }

                // Only a single selection becomes SourceHandle and loads the pending legend,
                // notes, icon and lock state for editing; nulls from the providers become empty
                // strings. With several handles, SourceHandle keeps its previous value.
                if (SourceHandles.Count == 1)
                {
                    SourceHandle = firstHandle;
                    if (firstHandle is SteppedPlaybackHandle)
                    {
                        Provider.FireEvent("Handles.SingleSteppedPlaybackSelected");
                    }

                    PendingLegend = GetLegend(firstHandle);
                    if (PendingLegend == null)
                    {
                        PendingLegend = string.Empty;
                    }

                    PendingNotes = GetNotes(firstHandle);
                    if (PendingNotes == null)
                    {
                        PendingNotes = string.Empty;
                    }

                    if (IconController != null)
                    {
                        // Maps the provider's numeric icon id to the icon controller's id.
                        PendingIcon = IconController.GetIconIdFromTitanId(GetIconId(firstHandle));
                    }

                    SourceHandleLockState = GetLockState(firstHandle);
                    return;
                }

                // A multi-handle selection blanks the pending legend and icon but keeps the
                // pending notes.
                PendingLegend = "";
                PendingIcon = null;
            }
        }

        private void OnHandleOperationSucceeded()
        {
            ClearErrorState();
            Provider.FireEvent("Handles.OperationSucceeded");
        }

        [MenuAction("ConfirmDeleteRange", "Delete Handles", false)]
        public void ConfirmDelete(IEnumerable<Handle> handles)
        {
            // A two-step confirmation. If the handles give the same selection as the current one,
            // with the same offsets, they are deleted; otherwise they become the selection and a
            // second call is needed. The selection is not cleared after deleting.
            if (DoSelectionsMatch(handles))
            {
                ConfirmDelete(Session.CreateScriptToken());
                return;
            }

            ClearSelection();
            SetSourceHandleRangeFromHandles(handles, RetainPattern);
        }

        [MenuAction("ConfirmDelete", "Delete Handle", false)]
        public void ConfirmDelete()
        {
            ConfirmDelete(Session.CreateScriptToken());
        }

        private void ConfirmDelete(AcwTransactionToken token)
        {
            // One script token covers every deletion, and each handle is deleted by the provider
            // for its type.
            foreach (Handle handle in SourceHandles.Keys)
            {
                Delete(token, handle);
            }
            OnHandleOperationSucceeded();
        }

        public HandleOperations HandleOperationMode
        {
            get { return handleOperationMode.Value; }
            set { handleOperationMode.Value = value; }
        }

        public bool CanQuickAssign
        {
            get { return canQuickAssign.Value; }
            set { canQuickAssign.Value = value; }
        }

        public bool DoesSelectionMatch(IEnumerable<Handle> handles)
        {
            return DoSelectionsMatch(handles);
        }

        private bool DoSelectionsMatch(IEnumerable<Handle> handles)
        {
            // Offsets are recomputed with the current RetainPattern, so with the pattern retained,
            // two selections of the same handles with different spacing do not match.
            Dictionary<Handle, int> handleSet = new Dictionary<Handle, int>();
            ProcessHandlesInRange(handles, handleSet, RetainPattern);

            bool match = SourceHandles.Count == handleSet.Count;
            if (match)
            {
                foreach (Handle handle in SourceHandles.Keys)
                {
                    if (!handleSet.ContainsKey(handle) || handleSet[handle] != SourceHandles[handle])
                    {
                        return false;
                    }
                }
            }
            return match;
        }

        [MenuAction("ConfirmReleaseRange", "Handles Release", false)]
        public void ConfirmReleaseRange(IEnumerable<Handle> handles)
        {
            // The same two-step confirmation as ConfirmDelete(IEnumerable).
            if (DoSelectionsMatch(handles))
            {
                ConfirmRelease(Session.CreateScriptToken());
                return;
            }

            ClearSelection();
            SetSourceHandleRangeFromHandles(handles, RetainPattern);
        }

        [MenuAction("ConfirmRelease", "Release Handle", false)]
        public void ConfirmRelease()
        {
            ConfirmRelease(Session.CreateScriptToken());
        }

        private void ConfirmRelease(AcwTransactionToken token)
        {
            // Handles that cannot be released are deleted. The rest are moved through MoveHandle
            // to index 0 of Unassigned on its current page; MoveHandle does nothing when that slot
            // is already occupied.
            foreach (Handle handle in SourceHandles.Keys)
            {
                if (!handle.CanBeReleased)
                {
                    Delete(token, handle);
                }
                else
                {
                    MoveHandle(token, handle, "Unassigned", 0);
                }
            }
            OnHandleOperationSucceeded();
        }

        public bool SwapWhenMoving
        {
            get { return swapWhenMoving.Value; }
            set { swapWhenMoving.Value = value; }
        }

        public bool AllowDeleteFixtures
        {
            get { return allowDeleteFixtures.Value; }
            set { allowDeleteFixtures.Value = value; }
        }

        public bool AllowEditWorkspaces
        {
            get { return allowEditWorkspaces.Value; }
            set { allowEditWorkspaces.Value = value; }
        }

        [MenuAction("SetOperationMode", typeof(StringHandler))]
        public void SetCopyMode(string mode)
        {
            // Enum.Parse is case-sensitive and throws ArgumentException for an unknown name; valid
            // names are the enum members exactly as written, such as "copy" or "setLegend".
            HandleOperationMode = (HandleOperations)Enum.Parse(typeof(HandleOperations), mode);
        }

        public bool RetainPattern
        {
            get { return retainPattern.Value; }
            set { retainPattern.Value = value; }
        }

        public bool ErrorState
        {
            get { return errorState.Value; }
            set { errorState.Value = value; }
        }

        public string ErrorMessage
        {
            get { return errorMessage.Value; }
            set
            {
                // ErrorState follows the message: true for any non-empty text, false for null or
                // "".
                ErrorState = !string.IsNullOrEmpty(value);
                errorMessage.Value = value;
            }
        }

        [MenuAction("ClearErrorState", typeof(VoidHandler))]
        public void ClearErrorState()
        {
            // The empty string also sets ErrorState to false, through the ErrorMessage setter.
            ErrorMessage = "";
        }

        public bool CopyLegends
        {
            get { return copyLegends.Value; }
            set { copyLegends.Value = value; }
        }

        [MenuAction("HighlightSelection", typeof(VoidHandler))]
        public void HighlightSelection()
        {
            foreach (Handle handle in SourceHandles.Keys)
            {
                HighlightHandle(handle);
            }
        }

        [MenuAction("ClearSelectionHighlights", typeof(VoidHandler))]
        public void ClearSelectionHighlights()
        {
            foreach (Handle handle in SourceHandles.Keys)
            {
                ClearHighlight(handle);
            }
        }

        [MenuAction("CopyDestination", "Copy Or Move Handle", false)]
        public void CopyDestination(string group, int index)
        {
            CopyDestination(Session.CreateScriptToken(), group, index);
        }

        public void CopyDestination(AcwTransactionToken token, string group, int index)
        {
            // The operation snapshots the selection and the current mode. The destination page is
            // the destination group's current page, and the swap and legend flags come from the
            // menu properties.
            HandleOperation operation = new HandleOperation(HandleOperationMode, SourceHandles);
            operation.SetDestination(Group(group).Page, group, index);
            operation.SwapWhenMoving = SwapWhenMoving;
            operation.CopyLegend = CopyLegends;
            MoveCopyLinkHandle(token, operation);
        }

        [MenuAction("UpdateQuickAssign", typeof(VoidHandler))]
        public void UpdateQuickAssign()
        {
            // Quick assign is offered only in move mode, and only when some selected handle is in
            // Unassigned.
            if (HandleOperationMode == HandleOperations.move && SourceHandles.Any(h => h.Key.Group == "Unassigned"))
            {
                CanQuickAssign = true;
                return;
            }
            CanQuickAssign = false;
        }

        [MenuAction("QuickAssign", "Quick Assign", false)]
        public void QuickAssign(List<Handle> handles, bool unassigned)
        {
            // A null list does nothing and fires no success event.
            if (handles == null)
            {
                return;
            }

            // Handles are grouped by DefaultAssignGroup, and groups with an empty name are
            // skipped. When unassigned is true only handles currently in Unassigned are placed;
            // when false, every handle in the list is.
            var assignGroups = handles.GroupBy(n => n.DefaultAssignGroup).Select(h => new { groupName = h.Key, GroupHandles = h });

            foreach (var assignGroup in assignGroups)
            {
                if (assignGroup.groupName != string.Empty)
                {
                    List<Handle> handlesToAssign = new List<Handle>();
                    foreach (Handle handle in assignGroup.GroupHandles)
                    {
                        if (handle.Group == "Unassigned" || !unassigned)
                        {
                            handlesToAssign.Add(handle);
                        }
                    }
                    // Each assign group gets its own script token.
                    PerformQuickAssign(Session.CreateScriptToken(), handlesToAssign, assignGroup.groupName);
                }
            }

            OnHandleOperationSucceeded();
        }

        /// <summary>
        /// Walks the group's free slots and moves each handle into the next one. A handle is placed
        /// when the slot is inside VisibleWidth of a group without a page limit (MaxPages of 0 or
        /// less), or when the slot's page is below MaxPages and the handle's provider allows the
        /// group. Otherwise the handle is skipped.
        /// </summary>
        private void PerformQuickAssign(AcwTransactionToken token, IEnumerable<Handle> handles, string group)
        {
            HandleGroup handleGroup = Group(group);
            // For a VisibleWidth below 20000 the group is asked for its next free slot again after
            // every handle; otherwise the slot index is just advanced by one locally.
            bool limitedWidth = handleGroup.VisibleWidth < 20000;
            HandleReference nextFreeHandle = handleGroup.NextFreeHandle();

            foreach (Handle handle in handles)
            {
                if ((nextFreeHandle.Index < handleGroup.VisibleWidth && handleGroup.MaxPages <= 0) || (handleGroup.MaxPages > nextFreeHandle.Page && IsAllowedGroup(handle, group)))
                {
                    Move(token, handle, group, nextFreeHandle.Page, nextFreeHandle.Index, false);
                }

                if (limitedWidth)
                {
                    nextFreeHandle = handleGroup.NextFreeHandle();
                }
                else
                {
                    nextFreeHandle.Index += 1;
                }
            }
        }

        [MenuAction("Move", "Move Handle", false)]
        public void Move(Dictionary<Handle, int> sourceHandles, string group, int index)
        {
            // Always a move without swapping, under a fresh script token.
            HandleOperation operation = new HandleOperation(HandleOperations.move, sourceHandles);
            operation.SetDestination(Group(group).Page, group, index);
            operation.SwapWhenMoving = false;
            MoveCopyLinkHandle(Session.CreateScriptToken(), operation);
        }

        private void MoveCopyLinkHandle(AcwTransactionToken token, HandleOperation operation)
        {
            // The three checks run in this order and stop at the first failure, each setting its
            // own ErrorMessage; nothing changes unless all pass. Copy and link place each handle
            // at DestinationIndex plus its offset, so offsets 0 and 2 with destination 4 go to 4
            // and 6. Modes other than copy, move and link reach the default case and throw.
            if (CheckDestinationIsAllowedGroup(operation) && CheckDestinationHasSpace(operation) && CheckDestinationRangeClear(operation))
            {
                switch (operation.Operation)
                {
                    case HandleOperations.copy:
                        foreach (Handle handle in operation.SourceHandles)
                        {
                            // Uses the destination group's page at the time of the copy, not the
                            // DestinationPage stored in the operation.
                            Copy(token, handle, operation.DestinationGroup, Group(operation.DestinationGroup).Page, operation.DestinationIndex + operation.GetOffset(handle), operation.CopyLegend);
                        }
                        break;
                    case HandleOperations.move:
                        Move(token, operation);
                        break;
                    case HandleOperations.link:
                        foreach (Handle handle in operation.SourceHandles)
                        {
                            Link(token, handle, operation.DestinationGroup, Group(operation.DestinationGroup).Page, operation.DestinationIndex + operation.GetOffset(handle));
                        }
                        break;
                    default:
                        throw new ObvolinExpertPanelException("Unknown copy operation " + operation.Operation);
                }

                OnHandleOperationSucceeded();
            }
        }

        /// <summary>
        /// Moves in passes, so selected handles can follow each other within one group. Each pass
        /// takes the handles whose target slot is vacant, or all of them when swapping, moves them
        /// and removes them from the operation. Example: handles at indexes 0 and 1 moved to index
        /// 1 without swap. The first pass moves only the handle at 1 to 2, since slot 1 is still
        /// taken; the second moves the handle at 0 into the freed slot 1. A pass with nothing
        /// movable ends the loop and leaves the rest in place.
        /// </summary>
        private void Move(AcwTransactionToken token, HandleOperation operation)
        {
            HandleGroup destinationGroup = Group(operation.DestinationGroup);

            while (operation.Count > 0)
            {
                string sourceGroup = string.Empty;
                List<Handle> movableHandles = new List<Handle>(operation.Count);

                foreach (Handle handle in operation.SourceHandles)
                {
                    if (operation.SwapWhenMoving || destinationGroup.Vacant(operation.DestinationIndex + operation.GetOffset(handle), true, false))
                    {
                        movableHandles.Add(handle);
                    }
                    // The source group is taken from the last handle enumerated; the swap check
                    // below sends the displaced handles back there.
                    sourceGroup = handle.Group;
                }

                // When swapping, the handles now in the destination range, DestinationIndex to
                // DestinationIndex + Count - 1 without offsets, must be allowed in the source
                // group; otherwise the move stops, with ErrorMessage set by the check.
                if (operation.SwapWhenMoving)
                {
                    Dictionary<Handle, int> destinationHandles = new Dictionary<Handle, int>();
                    List<int> indexList = new List<int>();
                    for (int index = operation.DestinationIndex; index < operation.DestinationIndex + operation.Count; index++)
                    {
                        indexList.Add(index);
                    }

                    GetHandlesInRange(operation.DestinationGroup, indexList, destinationHandles);
                    HandleOperation swapOperation = new HandleOperation(HandleOperations.move, destinationHandles);
                    swapOperation.DestinationGroup = sourceGroup;
                    if (!CheckDestinationIsAllowedGroup(swapOperation))
                    {
                        return;
                    }
                }

                if (movableHandles.Count <= 0)
                {
                    break;
                }

                foreach (Handle handle in movableHandles)
                {
                    // Computed before RemoveSourceHandle, because GetOffset throws once the handle
                    // is gone from the operation.
                    int destinationIndex = operation.DestinationIndex + operation.GetOffset(handle);
                    operation.RemoveSourceHandle(handle);
                    Move(token, handle, operation.DestinationGroup, destinationGroup.Page, destinationIndex, operation.SwapWhenMoving);
                    // MoveHandleCommon puts back a highlight at the new slot, and it is cleared
                    // here.
                    ClearHighlight(handle);
                }
            }
        }

        private bool CheckDestinationHasSpace(HandleOperation operation)
        {
            // Both start at 0, so minOffset only goes below 0 for a negative offset, and maxOffset
            // is never below 0.
            int maxOffset = 0;
            int minOffset = 0;
            int count = 0;

            foreach (Handle handle in operation.SourceHandles)
            {
                int offset = operation.GetOffset(handle);
                if (offset > maxOffset)
                {
                    maxOffset = offset;
                }
                if (offset < minOffset)
                {
                    minOffset = offset;
                }
                count++;
            }

            HandleGroup destinationGroup = Group(operation.DestinationGroup);
            // Fails when the furthest handle would land at or beyond VisibleWidth; the message
            // says whether packing the handles would fit. Destination 14 with offsets 0 and 3 in a
            // group 16 wide needs slot 17, but two packed handles fit from 14, so the layout
            // message is used. In a group 15 wide even two handles do not fit, so the message says
            // there are not enough free handles.
            if (operation.DestinationIndex + maxOffset >= destinationGroup.VisibleWidth)
            {
                if (operation.DestinationIndex + count > destinationGroup.VisibleWidth)
                {
                    ErrorMessage = "Not enough free handles";
                }
                else
                {
                    ErrorMessage = "Not enough free handles to retain layout";
                }
                return false;
            }

            // Only the index is checked; pages play no part here.
            if (operation.DestinationIndex + minOffset < 0)
            {
                ErrorMessage = "Destination out of bounds!";
                return false;
            }

            return true;
        }

        private bool CheckDestinationIsAllowedGroup(HandleOperation operation)
        {
            // A single disallowed handle rejects the whole operation.
            foreach (Handle handle in operation.SourceHandles)
            {
                if (!IsAllowedGroup(handle, operation.DestinationGroup))
                {
                    ErrorMessage = "You can't put that there";
                    return false;
                }
            }
            return true;
        }

        private bool CheckDestinationRangeClear(HandleOperation operation)
        {
            // An occupied target slot is accepted only for a move, and then only when the occupant
            // is one of the handles being moved or swapping is on; copy and link never overwrite.
            HandleGroup destinationGroup = Group(operation.DestinationGroup);

            foreach (Handle handle in operation.SourceHandles)
            {
                int offset = operation.GetOffset(handle);
                if (!destinationGroup.Vacant(operation.DestinationIndex + offset, true, false))
                {
                    if (operation.Operation != HandleOperations.move || (!IsSourceHandle(operation.SourceHandles, operation.DestinationGroup, operation.DestinationIndex + offset) && !operation.SwapWhenMoving))
                    {
                        ErrorMessage = "Handle is in use!";
                        return false;
                    }
                }
            }
            return true;
        }

        private bool IsSourceHandle(IEnumerable<Handle> handles, string group, int index)
        {
            // Compares group and index only, not page.
            foreach (Handle handle in handles)
            {
                if (handle.Group == group && handle.Index == index)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region SelectHandles

        public string PendingNotes
        {
            get { return pendingNotes.Value; }
            set { pendingNotes.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        public string PendingLegend
        {
            get { return pendingLegend.Value; }
            set { pendingLegend.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        public string PendingIcon
        {
            get { return pendingIcon.Value; }
            set { pendingIcon.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        public AcwColour PendingHalo
        {
            get { return pendingHalo.Value; }
            set { pendingHalo.SetValue(value, MenuPropertyAuthorCredentials.Owner); }
        }

        [MenuAction("SetHaloToPickerColour", "Set Halo", false)]
        public void SetHaloToPickerColour()
        {
            // The halo is applied to the selection before the event fires.
            SetHalos();
            Provider.FireEvent("Handles.HaloSetByPicker");
        }

        [MenuAction("SetPendingHaloToSystemColour", "Set Halo", false)]
        public void SetPendingHaloToSystemColour(string id)
        {
            AcwColour outValue = AcwColour.Empty;
            // A name not in HaloSystemColours sets the pending halo to AcwColour.Empty, the same
            // value RemoveHalos writes, and it is applied to the selection straight away.
            if (HaloSystemColours.TryGetValue(id, out outValue))
            {
                PendingHalo = outValue;
            }
            else
            {
                PendingHalo = AcwColour.Empty;
            }
            Session.ClearPropertyEditScriptToken();
            SetHalos();
        }

        [MenuAction("SetColourPickerToCurrentHalo")]
        public void SetColourPickerToCurrentHalo()
        {
            // ContextHandles may be null, because SetContextInfo sets it to null. Only the first
            // context handle's Custom halo is read, and it is copied into the picker only when its
            // A component equals 1.0f; the write uses User credentials.
            Handle contextHandle = ContextHandles?.FirstOrDefault();
            if (contextHandle != null)
            {
                AcwColour currentContextHalo = GetHaloColour(contextHandle, HandleHaloView.Custom);
                if (currentContextHalo.A == 1.0f)
                {
                    pendingHalo.SetValue(currentContextHalo, MenuPropertyAuthorCredentials.User);
                }
            }
        }

        [MenuAction("HaloSystemColours", typeof(MenuItemsListHandler))]
        public List<string> GetHaloSystemColours()
        {
            // The names are sorted with the default string comparer, whatever their order in the
            // table.
            return HaloSystemColours.Keys.OrderBy(s=> s).ToList();
        }

        #endregion

        #region Select Handles

        [MenuAction("SetNotes", "Add Notes", false)]
        public void SetNotes()
        {
            // One script token covers all the notes.
            AcwTransactionToken token = Session.CreateScriptToken();

            foreach (Handle handle in SourceHandles.Keys)
            {
                SetNotes(token, handle, PendingNotes);
            }
        }

        [MenuAction("SetLegend", "Set Legend", false)]
        public void SetLegends()
        {
            // Handles that cannot show both an icon and a legend get their icon cleared to 0.
            // SetIcons clears the legend the same way, so for those handles the last edit wins.
            AcwTransactionToken token = CreatePropertyEditToken("Legend");

            foreach (Handle handle in SourceHandles.Keys)
            {
                SetLegend(token, handle, PendingLegend);

                if (!handle.CanHaveIconAndLegend)
                {
                    SetIconId(token, handle, 0);

                }
            }
        }

        private AcwTransactionToken CreatePropertyEditToken(string propertyId)
        {
            AcwTransactionToken token;
            // The first ITitanItemHandle in the selection keys the property-edit token; a
            // selection without one falls back to a plain script token.
            var handleForToken = SourceHandles.Keys.OfType<ITitanItemHandle>().FirstOrDefault();
            if (handleForToken != null)
            {
                token = Session.CreatePropertyEditToken(handleForToken.TitanId, propertyId);
            }
            else
            {
                token = Session.CreateScriptToken();
            }
            return token;
        }

        [MenuAction("SetIcon", "Set Icon", false)]
        public void SetIcons(int iconId)
        {
            AcwTransactionToken token = CreatePropertyEditToken("IconId");

            foreach (Handle handle in SourceHandles.Keys)
            {
                SetIconId(token, handle, iconId);

                if (!handle.CanHaveIconAndLegend)
                {
                    SetLegend(token, handle, string.Empty);
                }
            }
        }

        [MenuAction("SetHalo", "Set Halo", false)]
        public void SetHalos()
        {
            // Every selected handle gets the same PendingHalo under one property-edit token.
            AcwTransactionToken token = CreatePropertyEditToken("Halo");

            foreach (Handle handle in SourceHandles.Keys)
            {
                SetHalo(token, handle, PendingHalo);
            }
        }

        [MenuAction("RemoveHalo", "Remove Halo", false)]
        public void RemoveHalos()
        {
            // AcwColour.Empty is written to every selected handle under one script token.
            AcwTransactionToken token = Session.CreateScriptToken();

            foreach (Handle handle in SourceHandles.Keys)
            {
                SetHalo(token, handle, AcwColour.Empty);
            }
        }

        [MenuAction("SetLockState", "Set Lock State", false)]
        public void SetLockState(HandleGroup.LockStates state)
        {
            // Uses no token; each handle's group sets the lock state with author User.
            foreach (Handle handle in SourceHandles.Keys)
            {
                SetLockState(handle, state);
            }
        }

        [MenuAction("ClearSelection", typeof(VoidHandler))]
        public void ClearSelection()
        {
            // Highlights go first, while the handles are still known. SourceHandleEmpty and
            // SourceHandle are left as they are.
            ClearSelectionHighlights();
            SourceHandles.Clear();
        }

        [MenuAction("ChangeGroupPage", typeof(GroupItemSelectHandler))]
        public void ChangePage(string group, int index)
        {
            //Cannot change page of an unfolded group
            if (!Group(group).Unfolded)
            {
                // HandleNotifications_PageIndexChanged also uses this method to apply page changes
                // that come from the remote store.
                Group(group).Page = index;
            }
        }

        [MenuAction("ChangeRollerPage", typeof(GroupItemSelectHandler))]
        public void ChangeRollerPage(string group, int index)
        {

            //Cannot change page of an unfolded group
            if (this.Group(group) is RolleredHandleGroup)
            {
                // Only a RolleredHandleGroup has a roller page; any other group throws.
                if (!((RolleredHandleGroup)this.Group(group)).Unfolded)
                {
                    ((RolleredHandleGroup)this.Group(group)).RollerPage = index;
                }
            }
            else
            {
                throw new ObvolinExpertPanelException("Can't change roller page on " + group + " it isn't a rollered group");
            }
        }

        [MenuAction("ChangePlaybackPage", typeof(RollerPlaybackPageHandler))]
        public void ChangePlaybackPage(string group, float level)
        {
            //Cannot change page of an unfolded group

            if (this.Group(group) is RolleredHandleGroup)
            {
                // level is one-based and truncated toward zero: 3.0 selects playback page 2, and
                // 2.7 selects page 1.
                if (!((RolleredHandleGroup)this.Group(group)).Unfolded)
                {
                    ((RolleredHandleGroup)this.Group(group)).PlaybackPage = (int)(level - 1);
                }
            }
            else
            {
                throw new ObvolinExpertPanelException("Can't change playback page on " + group + " it isn't a rollered group");
            }
        }

        [MenuAction("SetGroupPage", typeof(GroupItemSelectHandler))]
        public void SetGroupPage(string groupName, int page)
        {
            HandleGroup thisGroup = Group(groupName);

            //Cannot change page of an unfolded group
            if (thisGroup != null && !thisGroup.Unfolded)
            {
                thisGroup.Page = page;
            }
        }

        [MenuAction("HighlightVacantHandles", typeof(GroupSelectHandler))]
        public void HighlightVacantHandles(string groupList)
        {
            // groupList is split into names by ActionParameter.SplitStringList; an unknown name
            // throws from Group.
            List<string> groups = ActionParameter.SplitStringList(groupList, true);
            foreach (string group in groups)
            {
                Group(group).HighlightVacantHandles();
            }
        }

        [MenuAction("StopHighlightingVacantHandles", typeof(GroupSelectHandler))]
        public void StopHighlightingVacantHandles(string groupList)
        {
            List<string> groups = ActionParameter.SplitStringList(groupList, true);
            foreach (string group in groups)
            {
                Group(group).StopHighlightingVacantHandles();
            }
        }

        public List<Handle> GetAllHandles(bool includeUnassigned)
        {
            List<Handle> result = new List<Handle>();
            // Used by Reset, SetEnabledHandles and RevalidateAllHandles. Interlaced groups are
            // skipped, unassigned groups are included only on request, and import handles are
            // always left out.
            foreach (HandleGroup handleGroup in Groups.Values)
            {
                //Only concerned with visible groups
                if (!(handleGroup is InterlacedHandleGroup))
                {
                    //Unnassigned group only if required
                    if (includeUnassigned || !(handleGroup is UnassignedHandleGroup))
                    {
                        foreach (Handle handle in handleGroup.AllHandles())
                        {
                            //Ignore Import handles
                            if (!(handle is IImportHandle))
                            {
                                result.Add(handle);
                            }
                        }
                    }
                }
            }
            return result;
        }

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            IHandleFunctionProvider functionProvider;
            IEnumerable<Handle> result = null;
            // Returns null, not an empty sequence, when no provider is registered for the type.
            if (handleTypeToFunctorMap.TryGetValue(handleType, out functionProvider))
            {
                result = functionProvider.GetAllHandles(handleType, includeUnassignedHandles);
            }
            return result;
        }

        /// <summary>
        /// Highlight a handle at the clients request
        /// </summary>
        /// <param name="group">The handle group</param>
        /// <param name="index">The handle index</param>
        [MenuAction("HighlightHandleItem", typeof(GroupItemSelectHandler))]
        public void HighlightHandle(string group, int index)
        {
            // Reads the group's current page; an empty slot gives null, which SetHandleHighlight
            // ignores.
            Handle item = Group(group).Item(index);
            HighlightHandle(item);
        }

        [MenuAction("HighlightHandle", typeof(ItemHandleHandler))]
        public void HighlightHandle(Handle item)
        {
            SetHandleHighlight(item, true);
        }

        [MenuAction("HighlightHandles", typeof(HandleRangeHandler))]
        public void HighlightHandles(IEnumerable<Handle> items)
        {
            if (items != null)
            {
                foreach (Handle item in items)
                {
                    HighlightHandle(item);
                }
            }
        }

        /// <summary>
        /// En-Disable highlight on a specific handle at the client's request4
        /// </summary>
        /// <param name="group">The handle group</param>
        /// <param name="index">The handle index</param>
        [MenuAction("ClearHighlightItem", typeof(GroupItemSelectHandler))]
        public void ClearHighlight(string group, int index)
        {
            Handle item = Group(group).Item(index);
            ClearHighlight(item);
        }

        [MenuAction("ClearHighlight", typeof(ItemHandleHandler))]
        public void ClearHighlight(Handle item)
        {
            SetHandleHighlight(item, false);
        }

        [MenuAction("ClearHighlights", typeof(HandleRangeHandler))]
        public void ClearHighlights(IEnumerable<Handle> items)
        {
            if (items != null)
            {
                foreach (Handle item in items)
                {
                    ClearHighlight(item);
                }
            }
        }

        public void SetHandleHighlight(Handle item, bool highlight)
        {
            // A null handle is ignored; otherwise the handle's group must exist.
            if (item != null)
            {
                if (highlight)
                {
                    //Force handle row to unfold
                    this.Group(item.Group).Highlight(item);
                }
                else
                {
                    this.Group(item.Group).RemoveHighlight(item);
                }
            }
        }

        [MenuAction("ClearAllHighlights", typeof(VoidHandler))]
        public void ClearAllHighlights()
        {
            foreach (HandleGroup group in Groups.Values)
            {
                group.ClearHighlights();
            }
        }

        #endregion

        #region User Numbers

        public AcwUserNumber CurrentUserNumber
        {
            get { return currentUserNumber.Value; }
            set
            {
                // Every write triggers revalidation, including the reset to 0 in
                // RefreshProperties.
                currentUserNumber.Value = value;
                ValidateCurrentUserNumber();
            }
        }

        /// <summary>
        /// Are the current Source Handles able to use the current user number in a batch operation
        /// </summary>
        public bool CurrentUserNumberValid
        {
            get { return currentUserNumberValid.Value; }
            set { currentUserNumberValid.Value = value; }
        }

        [MenuAction("ValidateCurrentUserNumber", typeof(VoidHandler))]
        public void ValidateCurrentUserNumber()
        {
            // Only handles whose provider reports CanSetUserNumber are checked; an unregistered
            // type throws KeyNotFoundException. With no such handles the number is valid.
            // Otherwise it must not be empty, and the consecutive numbers from CurrentUserNumber,
            // one per checked handle in selection order, must each be free for that handle or
            // already held by one of the checked handles, since those are renumbered too.
            bool lValid = true;

            List<Handle> userEditableHandles = SourceHandles.Keys.Where(h => handleTypeToFunctorMap[h.GetType()].CanSetUserNumber).ToList();

            if (userEditableHandles.Count > 0)
            {

                // cannot be zero
                lValid = !CurrentUserNumber.IsEmpty;
                if (lValid)
                {
                    Dictionary<AcwUserNumber, Handle> handleUserNumberDictionary = new Dictionary<AcwUserNumber, Handle>();
                    foreach (Handle handle in userEditableHandles)
                    {
                        AcwUserNumber handleUserNumber = GetUserNumber(handle);
                        if (!handleUserNumber.IsEmpty)
                        {
                            handleUserNumberDictionary[handleUserNumber] = handle;
                        }
                    }

                    AcwUserNumber userOffset = CurrentUserNumber;

                    foreach (Handle handle in userEditableHandles)
                    {
                        lValid &= IsUserNumberFree(handle, userOffset) || handleUserNumberDictionary.ContainsKey(userOffset);

                        // The next candidate is built from userOffset[0] + 1.
                        userOffset = (AcwUserNumber)(userOffset[0] + 1);
                    }
                }
            }

            CurrentUserNumberValid = lValid;
        }

        [MenuAction("CanSelectionSetUserNumber")]
        public bool CanSelectionSetUserNumber()
        {
            // Throws KeyNotFoundException if a selected handle's type has no registered provider.
            return SourceHandles.Keys.Any(h => handleTypeToFunctorMap[h.GetType()].CanSetUserNumber);
        }

        [MenuAction("SetUserNumber", "Set User Number", false)]
        public void SetUserNumber()
        {
            // With several handles, the eligible ones are split into runs of consecutive handles
            // sharing a provider class, and also collected per provider. Providers A, A, B, A give
            // runs [A, A], [B], [A], and per-provider lists of three A handles and one B handle.
            // Each run asks its provider for a sequential mapping from start, which the provider
            // advances by ref, and mappings of the same provider are merged. The original numbers
            // are captured before any write, so a failure part-way restores every provider's
            // numbers and is reported as a menu error.
            AcwTransactionToken token = CreatePropertyEditToken("UserNumber");

            if (SourceHandles.Count > 1)
            {
                // This local list hides the controller's groups field inside this method; it
                // starts with one empty run.
                List<List<Handle>> groups = new List<List<Handle>> { new List<Handle> { } };

                Dictionary<string, List<Handle>> functorHandles = new Dictionary<string, List<Handle>>();

                int count = 0;
                string lastFunctorName = string.Empty;

                foreach (Handle handle in SourceHandles.Keys.Where(h => handleTypeToFunctorMap[h.GetType()].CanSetUserNumber))
                {
                    string functorName = handleTypeToFunctorMap[handle.GetType()].GetType().Name;

                    if (lastFunctorName == functorName || string.IsNullOrEmpty(lastFunctorName))
                    {
                        groups[count].Add(handle);
                    }
                    else
                    {
                        groups.Add(new List<Handle> { handle });
                        count++;
                    }

                    if (!functorHandles.ContainsKey(functorName))
                    {
                        functorHandles[functorName] = new List<Handle> { handle };
                    }
                    else
                    {
                        functorHandles[functorName].Add(handle);
                    }
                    lastFunctorName = functorName;
                }

                Dictionary<string, Dictionary<int, AcwUserNumber>> groupUserNumberMappings = new Dictionary<string, Dictionary<int, AcwUserNumber>>();

                try
                {
                    bool first = true;
                    AcwUserNumber start = CurrentUserNumber;

                    foreach (List<Handle> group in groups)
                    {
                        Handle singleHandle = group.FirstOrDefault();
                        // A selection with no eligible handles leaves only the empty first run,
                        // which is skipped, so nothing is written.
                        if (singleHandle != null)
                        {
                            string functorName = handleTypeToFunctorMap[singleHandle.GetType()].GetType().Name;

                            // first stays true until the first run produces a mapping.
                            Dictionary<int, AcwUserNumber> groupUserNumberMapping = GetSequentialUserNumberMapping(group, functorHandles[functorName], ref start, first);
                            if (groupUserNumberMapping != null)
                            {
                                if (groupUserNumberMappings.ContainsKey(functorName))
                                {
                                    foreach (KeyValuePair<int, AcwUserNumber> pair in groupUserNumberMapping)
                                    {
                                        groupUserNumberMappings[functorName][pair.Key] = pair.Value;
                                    }
                                }
                                else
                                {
                                    groupUserNumberMappings[functorName] = groupUserNumberMapping;
                                }
                                first = false;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new ObvolinMenuErrorReportException(e.Message);
                }

                Dictionary<string, Dictionary<int, AcwUserNumber>> origionalGroupMappings = new Dictionary<string, Dictionary<int, AcwUserNumber>>();

                foreach (KeyValuePair<string, List<Handle>> keyValuePair in functorHandles)
                {
                    Dictionary<int, AcwUserNumber> originalMapping = GetUserNumberMapping(keyValuePair.Value);
                    if (originalMapping != null)
                    {
                        origionalGroupMappings[keyValuePair.Key] = originalMapping;
                    }
                }

                try
                {
                    foreach (KeyValuePair<string, Dictionary<int, AcwUserNumber>> allSourceHandles in groupUserNumberMappings)
                    {
                        SetUserNumbers(token, functorHandles[allSourceHandles.Key], allSourceHandles.Value);
                    }
                }
                catch (Exception e)
                {
                    foreach (KeyValuePair<string, Dictionary<int, AcwUserNumber>> allSourceHandles in origionalGroupMappings)
                    {
                        SetUserNumbers(token, functorHandles[allSourceHandles.Key], allSourceHandles.Value);
                    }

                    throw new ObvolinMenuErrorReportException(e.Message);
                }

                groups.Clear();
                functorHandles.Clear();
                origionalGroupMappings.Clear();
                groupUserNumberMappings.Clear();
            }
            else
            {
                // A single handle is set directly, without checking CanSetUserNumber. If that
                // fails, its previous number is written back and the user sees "User number
                // already in use".
                Handle handle = SourceHandles.Keys.FirstOrDefault();
                if (handle != null)
                {
                    AcwUserNumber oldUserNumber = GetUserNumber(handle);
                    try
                    {
                        this.SetUserNumber(token, handle, CurrentUserNumber);
                    }
                    catch (Exception)
                    {
                        this.SetUserNumber(token, handle, oldUserNumber);

                        throw new ObvolinMenuErrorReportException("User number already in use");
                    }
                }
            }
        }

        private IHandleFunctionProvider HandleProviderFromPath(string path)
        {
            Type pathType;
            IHandleFunctionProvider functionProvider;

            // Both steps must succeed, path to type and then type to provider; otherwise the
            // result is null.
            if (handlePathToTypeMap.TryGetValue(path, out pathType)
            && handleTypeToFunctorMap.TryGetValue(pathType, out functionProvider))
            {
                return functionProvider;
            }
            return null;
        }

        [MenuAction("SetPropertyFromUserNumber", typeof(StringStringHandler))]
        public void SetPropertyFromUserNumber(string propertyId, string userNumberValue)
        {
            AcwUserNumber acwUserNumber;
            // AcwUserNumber.TryParse is called with its last argument false, and the number it
            // gives is published under propertyId.
            AcwUserNumber.TryParse(userNumberValue, out acwUserNumber, false);
            Provider.SetProperty(propertyId, acwUserNumber);

        }

        [MenuAction("SetSourceFromUserNumber", typeof(StringUserNumberHandler))]
        public void SelectSourceFromUserNumber(string handlePath, AcwUserNumber userNumber)
        {
            IHandleFunctionProvider functionProvider = HandleProviderFromPath(handlePath);
            // An unknown path, a number not above 0, or no handle with that number clears the
            // selection, which also sets SourceHandleEmpty.
            if(functionProvider != null && userNumber > (AcwUserNumber)0)
            {
                Handle handle = functionProvider.GetHandleFromUserNumber(userNumber);
                if(handle != null)
                {
                    SetSourceHandle(handle);
                    return;
                }
            }
            SetSourceHandle((Handle)null);
        }
        #endregion

        #region Context Info

        protected delegate bool ItemHandleComparison(Handle a, Handle b);

        public bool ContextInfoVisible
        {
            get { return contextInfoVisibile.Value; }
            set { contextInfoVisibile.Value = value; }
        }

        [MenuAction("ShowHandleInfo", typeof(GroupItemSelectHandler))]
        public void ShowInfoPage(string group, int index)
        {
            SetContextInfo(group, index);
            // The info page becomes visible only when the info text is non-empty.
            ContextInfoVisible = !string.IsNullOrEmpty(ContextSensitiveInfo);
        }

        [MenuAction("SetContextInfo", typeof(GroupItemSelectHandler))]
        public void SetContextInfo(string group, int index)
        {
            SetContextInfo(GetHandle(group, index));
        }

        public void SetContextInfo(Handle itemHandle)
        {
            string info;
            // Null gives the text "Empty Handle"; anything else gets the long description from the
            // handle's provider.
            if (itemHandle == null)
            {
                info = "Empty Handle";
            }
            else
            {
                info = GetDescription(itemHandle, false);
            }
            ContextSensitiveInfo = info;
        }

        [MenuAction("SetContextInfoFromHandles", typeof(HandleRangeHandler))]
        public void SetContextInfo(IEnumerable<Handle> handles)
        {
            // Null also clears ContextHandles. Several handles give the fixed text "Group of
            // Handles"; one handle gets its own description, and an empty sequence ends up as
            // "Empty Handle".
            if (handles == null)
            {
                ContextSensitiveInfo = "Empty Handle";
                ContextHandles = null;
                return;
            }

            ContextHandles = handles.ToList();
            if (handles.Count() > 1)
            {
                ContextSensitiveInfo = "Group of Handles";
                return;
            }

            SetContextInfo(handles.FirstOrDefault());
        }

        [MenuAction("RemoveHandleInfo", typeof(VoidHandler))]
        public void RemoveContextInfo()
        {
            ContextInfoVisible = false;
        }

        [MenuAction("GetHandleDescription", typeof(ItemHandleStringHandler))]
        public void GetHandleDescription(Handle handle, string propertyId)
        {
            // A null handle leaves the property unchanged.
            if (handle != null)
            {
                Provider.SetProperty(propertyId, handle.Description);
            }
        }

        [MenuAction("FirstOrDefault", typeof(Func<IEnumerable<Handle>, Handle>))]
        public Handle FirstOrDefault(IEnumerable<Handle> handles)
        {
            if (handles == null)
            {
                return null;
            }
            return handles.FirstOrDefault();
        }

        [MenuAction("AreEqual", typeof(ItemHandleComparison))]
        public bool AreEqual(Handle a, Handle b)
        {
            // False when either handle is null, including when both are.
            return a != null && b != null && HandleComparer.HandlesAreEqual(a, b);
        }

        [MenuAction("AreAllEqual", typeof(Func<IEnumerable<Handle>, IEnumerable<Handle>, bool, bool>))]
        public bool AreAllEqual(IEnumerable<Handle> list1, IEnumerable<Handle> list2, bool compareByLocation)
        {
            // compareByLocation picks HandleComparer, otherwise HandleObjectComparer;
            // SequenceEqual also requires the same order and length.
            IEqualityComparer<Handle> comparer;
            if (!compareByLocation)
            {
                comparer = new HandleObjectComparer();
            }
            else
            {
                comparer = new HandleComparer();
            }
            return list1.SequenceEqual(list2, comparer);
        }

        #endregion

        #region Unfold

        public void Unfold(List<string> handleGroups, HandleGroupUnfoldItem item, AcwTransactionToken token = null)
        {
            // A first unfold, not a refresh, so none of the groups may already be unfolded.
            this.Unfold(token, handleGroups, item, false);
        }

        /// <summary>
        /// Lays the item's unfold handles out on negative pages of the given groups. Every group is
        /// validated before anything changes: a new unfold needs groups that are not unfolded, and
        /// a refresh needs each group unfolded with this same item. Handles claimed by an earlier
        /// layout are released before new ones are claimed.
        /// </summary>
        void Unfold(AcwTransactionToken token, List<string> handleGroups, HandleGroupUnfoldItem item, bool refresh)
        {
            // Check validity of content. 
            if (handleGroups.Count < 1)
            {
                throw new ArgumentException("The list of groups to unfold onto is empty. Please provide some handle groups to unfold onto.");
            }

            foreach (string handleGroupName in handleGroups)
            {
                HandleGroup handleGroup = Group(handleGroupName);

                if (handleGroup.Unfolded && !refresh)
                {
                    throw new InvalidOperationException("You have tried to unfold an item on a group that already contains an unfold item. Either exit unfold on this group or unfold to a different group.");
                }

                if (!handleGroup.Unfolded && refresh)
                {
                    throw new ArgumentException(
                        string.Format("You have tried to refresh the unfold on a group that is not unfolded. You must ensure the group {0} is unfolded before refreshing.",
                            handleGroupName));
                }

                if (handleGroup.UnfoldItem != item && refresh)
                {
                    throw new ArgumentException(
                        "The unfold refresh item must be the currently unfolded item in the group. You may have specified the wrong groups or something else is unfolded to this group.");
                }
            }

            // Assign data to unfold

            item.HandleGroups = handleGroups;

            if (item.ClaimedHandles != null)
            {
                foreach (var handle in item.ClaimedHandles)
                {
                    ReleaseHandle(token, handle);
                }
                item.ClaimedHandles = null;
            }

            int index = 0;
            int page = 0;

            bool groupUnfoldMatchesWidth = false;
            item.PageStride = 0;
            // Each pass fills one page, counting down from -1, and walks the groups in order,
            // putting items into columns 0 to VisibleWidth - 1. The page == 0 term ensures one
            // pass runs even with no items. A slot that is not vacant is skipped unless
            // HideHeldHandles is set, so the item waits for the next column. Example: 10 items on
            // one group 8 wide, with nothing held, fill page -1 with 8 and page -2 with 2, so
            // PageCount is 2.
            while (index < item.UnfoldItems.Count || page == 0)
            {
                page--;

                foreach (string handleGroupName in handleGroups)
                {
                    HandleGroup handleGroup = Group(handleGroupName);

                    // Each group needs at least four slots per page that are not held; otherwise
                    // the unfold is refused with a menu error.
                    if (handleGroup.PageWidth - handleGroup.HeldHandles.Count() < 4)
                    {
                        throw new ObvolinMenuErrorReportException("Not enough free handles to unfold! Requires 4 or more.");
                    }

                    int col;
                    for (col = 0; col < handleGroup.VisibleWidth && index < item.UnfoldItems.Count; col++)
                    {
                        Handle unfoldHandle = item.UnfoldItems[index];

                        if (!(unfoldHandle is IUnfoldHandle))
                        {
                            throw new ArgumentException("All unfold items must implement from IUnfoldHandle. You have tried to unfold and item that does not implement IUnfoldHandle.");
                        }

                        // The item's handle is moved to this slot before the vacancy test and the
                        // claim.
                        unfoldHandle.Group = handleGroup.Name;
                        unfoldHandle.Page = page;
                        unfoldHandle.Index = col;

                        if (item.HideHeldHandles || Vacant(unfoldHandle))
                        {
                            ClaimHandle(token, unfoldHandle);
                            index++;
                        }
                    }

                    // Records whether the last group's row was filled to its full width.
                    groupUnfoldMatchesWidth = (col == handleGroup.VisibleWidth);

                    // Only the first page adds to PageStride, so it ends up as the sum of the
                    // visible widths of all groups.
                    if (page == -1)
                    {
                        item.PageStride += handleGroup.VisibleWidth;
                    }

                    // Groups enter unfold during the first pass, after their first row has been
                    // laid out.
                    if (!handleGroup.Unfolded)
                    {
                        handleGroup.EnterUnfold(item);
                    }
                }
            }

            // If the last row ended exactly at the width, one more, empty page is counted: 16
            // items on one group 8 wide end with page -2 full, so PageCount becomes 3.
            if (groupUnfoldMatchesWidth)
            {
                page--;
            }

            item.PageCount = -page;
            // Kept so the next refresh can release exactly these handles.
            item.ClaimedHandles = new List<Handle>(item.UnfoldItems);

            UpdateUnfoldActive();
        }

        public void RefreshUnfold(HandleGroupUnfoldItem item, AcwTransactionToken token = null)
        {
            // Reuses the groups recorded at the last unfold.
            this.Unfold(token, item.HandleGroups, item, true);
        }

        [MenuAction("Unfold.Exit", "Exit Unfold", false)]
        public void ExitUnfold(string handleGroups)
        {
            // Splits the group list and exits under one new script token.
            ExitUnfold(ActionParameter.SplitStringList(handleGroups, true), Session.CreateScriptToken());
        }

        [MenuAction("Unfold.ExitAll", "Exit unfold for all groups", false)]
        public void ExitAll()
        {
            // One token covers every group's exit. The unfold flags are then cleared directly
            // instead of being recomputed.
            var token = Session.CreateScriptToken();

            foreach (var group in groups.Values)
            {
                if (group.Unfolded)
                {
                    ExitUnfold(token, group.UnfoldItem);
                }
            }

            IsFixtureGroupUnfoldedOnPresets = false;

            UnfoldActive = false;
        }

        public void ExitUnfold(List<string> handleGroups, AcwTransactionToken token = null)
        {
            foreach (string handleGroupName in handleGroups)
            {
                HandleGroup handleGroup = Group(handleGroupName);
                // Groups that are not unfolded are skipped without error.
                if (handleGroup.Unfolded)
                {
                    ExitUnfold(token, handleGroup.UnfoldItem);
                }
            }

            UpdateUnfoldActive();
        }

        private void ExitUnfold(AcwTransactionToken token, HandleGroupUnfoldItem item)
        {
            // The item is exited before its handles are released, and every handle in UnfoldItems
            // goes through ReleaseHandle; ClaimedHandles is left as it is.
            item.Exit();
            foreach (Handle unfoldHandle in item.UnfoldItems)
            {
                ReleaseHandle(token, unfoldHandle);
            }
        }

        private void UpdateUnfoldActive()
        {
            // True while any group is unfolded.
            UnfoldActive = Groups.Values.Any(group => group.Unfolded);

            // True only when a "Presets" group exists and its unfold item is a FixtureUnfoldItem.
            IsFixtureGroupUnfoldedOnPresets = groups.ContainsKey("Presets") && Group("Presets").UnfoldItem is FixtureUnfoldItem;
        }           
              
        [MenuAction("IsGroupUnfolded", typeof(TestStringHandler))]
        public bool IsGroupUnfolded(string group)
        {
            // A null or empty group name gives false; an unknown name throws from Group.
            return !string.IsNullOrEmpty(group) && this.Group(group).Unfolded;
        }

        [MenuAction("GetUnfoldedHandle", typeof(StringStringHandler))]
        public void GetUnfoldedHandle(string group, string propertyId)
        {
            if (!string.IsNullOrEmpty(group))
            {
                // Publishes the unfold item's source handle, or null when the group name is empty
                // or the group is not unfolded.
                HandleGroupUnfoldItem unfold = Group(group).UnfoldItem;
                if (unfold != null)
                {
                    Provider.SetProperty(propertyId, unfold.SourceHandle);
                    return;
                }
            }

            Provider.SetProperty(propertyId, null);
        }

        public bool UnfoldActive
        {
            get { return unfoldActive.Value; }
            set
            {
                unfoldActive.Value = value;
            }
        }

        private bool IsFixtureGroupUnfoldedOnPresets
        {
            get { return groupUnfoldedOnPresets.Value; }
            set
            {
                groupUnfoldedOnPresets.Value = value;
            }
        }

        #endregion
    }
}
