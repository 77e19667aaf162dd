/*
 * Implements the handle-provider interface by forwarding each call to the provider registered for
 * the handle's exact runtime type, so one controller serves every handle type. It also saves and
 * loads the controller's XML, builds the handle groups from their descriptions, resets all handle
 * state, and covers lock states and page legends. Load needs groups before handles: groups are
 * restored from their elements first, and only then are handles created for each element name
 * registered in HandleTypes and claimed into those groups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Info;
using System.Collections;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.MenuConverters;
using Weltezo.Acw.Titan.Handles.Direct;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers.Handles
{
    public partial class HandleController : IHandleFunctionProvider
    {
        #region IHandleFunctionProvider Interface

        /// <summary>
        /// Only Handle subclasses may be registered. Registering a type again replaces its
        /// provider, but a second type registering a path already held by another type throws. A
        /// type with an empty path gets a provider and no path entry, so path-based lookups cannot
        /// find it.
        /// </summary>
        public void RegisterHandleActionsController(Type handleType, IHandleFunctionProvider controller)
        {
            if (!typeof(Handle).IsAssignableFrom(handleType))
            {
                throw new ObvolinException("You have tried to register a handle type that is not derived from Handle.");
            }

            string path = Handle.GetHandlePath(handleType);
            if (!string.IsNullOrEmpty(path) && handlePathToTypeMap.ContainsKey(path) && handlePathToTypeMap[path] != handleType)
            {
                throw new ObvolinException(string.Format("Two handle types have been registered with the path \"{0}\".", path));
            }

            handleTypeToFunctorMap[handleType] = controller;

            if (!string.IsNullOrEmpty(path))
            {
                handlePathToTypeMap[path] = handleType;
            }
        }


        #region Property interface

        [MenuAction("GetHandleFromId")]
        public Handle GetHandleFromId(string handleXmlNodeName, int id)
        {
            // Both maps must know the name, element name to type and then type to provider;
            // otherwise the result is null.
            Type type;
            if (HandleTypes.TryGetValue(handleXmlNodeName, out type))
            {
                IHandleFunctionProvider functionProvider = null;
                if (handleTypeToFunctorMap.TryGetValue(type, out functionProvider))
                {
                    return functionProvider.GetHandleFromId(id);
                }
            }
            return null;
        }

        /// <summary>
        /// The same two-step lookup as GetHandleFromId, returning null on a miss at either step.
        /// </summary>
        public Handle GetHandleFromUserNumber(string handleXmlNodeName, AcwUserNumber userNumber)
        {
            Type type = null;

            if (HandleTypes.TryGetValue(handleXmlNodeName, out type))
            {
                IHandleFunctionProvider functionProvider = null;
                if (handleTypeToFunctorMap.TryGetValue(type, out functionProvider))
                {
                    return functionProvider.GetHandleFromUserNumber(userNumber);
                }
            }

            return null;
        }

        #endregion

        #region Info interface

        public StateInfo GetInfo(Handle handle)
        {
            IHandleFunctionProvider functionProvider = null;
            // Unlike most methods here, an unregistered type gives null instead of throwing.
            if (handleTypeToFunctorMap.TryGetValue(handle.GetType(), out functionProvider))
            {
                return functionProvider.GetInfo(handle);
            }
            return null;
        }

        public void RegisterInfoClient(object client, Handle handle)
        {
            // Throws KeyNotFoundException when the handle's type has no provider, as do the other
            // dispatch methods that index the map directly.
            handleTypeToFunctorMap[handle.GetType()].RegisterInfoClient(client, handle);
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
            handleTypeToFunctorMap[handle.GetType()].DeRegisterInfoClient(client, handle);
        }

        #endregion

        #region Description interface

        public string GetDescription(Handle obj, bool shortDescription)
        {
            // The shortDescription flag is passed on unchanged; SetContextInfo asks for the long
            // form.
            return handleTypeToFunctorMap[obj.GetType()].GetDescription(obj, shortDescription);
        }

        public string GetNotesDescription(Handle obj)
        {
            return handleTypeToFunctorMap[obj.GetType()].GetNotes(obj);
        }

        #endregion

        #region Actions interface
        public void Delete(AcwTransactionToken token, Handle obj)
        {
            // Dispatched on the handle's exact runtime type.
            handleTypeToFunctorMap[obj.GetType()].Delete(token, obj);
        }
        public void Copy(AcwTransactionToken token, Handle src, string destGroup, int destPage, int destIndex, bool copyLegends)
        {
            // The provider performs the copy; afterwards the handle found at the destination, if
            // any, receives the source's lock state.
            handleTypeToFunctorMap[src.GetType()].Copy(token, src, destGroup, destPage, destIndex, copyLegends);

            // Set lock state of moved handle. Typically this would be part of the handle copy implementation, but
            // as it's common to all types we can do it here instead.
            var destinationHandle = GetHandle(destGroup, destPage, destIndex);
            if (destinationHandle != null)
            {
                SetLockState(destinationHandle, GetLockState(src));
            }
        }
        public void Move(AcwTransactionToken token, Handle src, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            // Lock state is not copied here the way Copy copies it.
            handleTypeToFunctorMap[src.GetType()].Move(token, src, destGroup, destPage, destIndex, swapIfRequired);
        }
        public void Link(AcwTransactionToken token, Handle src, string destGroup, int destPage, int destIndex)
        {
            handleTypeToFunctorMap[src.GetType()].Link(token, src, destGroup, destPage, destIndex);
        }

        public bool IsAllowedGroup(Handle obj, string group)
        {
            // The source handle's provider decides; used by the destination checks and by quick
            // assign.
            return handleTypeToFunctorMap[obj.GetType()].IsAllowedGroup(obj, group);
        }

        public bool CheckHandleGroupRangeValid(string group, int handleIndex, int additionalHandles)
        {
            // Delegates to the group; Group throws for an unknown name.
            return this.Group(group).CheckHandleGroupInRange(handleIndex, additionalHandles);
        }

        public HandleReferenceList GetPagedHandleReferences(int firstIndex, int width, string group)
        {
            return this.Group(group).GetPagedHandleReferences(firstIndex, width);
        }

        #region Handle References

        public HandleReferenceList ConvertHandleReferences(string group, List<int> index)
        {
            return Group(group).ConvertHandleReferences(index);
        }

        public HandleReferenceList ConvertHandleReferences(IEnumerable<Handle> handles)
        {
            // Builds one HandleReference per handle, in input order.
            return new HandleReferenceList(from h in handles
                                          select new HandleReference(h));
        }

        [MenuAction("ToReferenceList")]
        public HandleReferenceList ToHandleReferenceList(IEnumerable handleList)
        {
            // Every element must be a Handle; otherwise Cast throws InvalidCastException during
            // enumeration.
            return ConvertHandleReferences(handleList.Cast<Handle>());
        }

        [MenuAction("HighlightHandleReferenceList", typeof(Action<HandleReferenceList>))]
        public void HighlightHandleReferenceList(HandleReferenceList handleList)
        {
            // References whose slot is now empty resolve to null and go through SelectNotNull
            // before highlighting.
            HighlightHandles( handleList.SelectNotNull(reference => GetHandle(reference) ));
        }

        #endregion
        #region Notes

        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
            handleTypeToFunctorMap[handle.GetType()].SetNotes(token, handle, newNotes);
        }

        public string GetNotes(Handle handle)
        {
            return handleTypeToFunctorMap[handle.GetType()].GetNotes(handle);
        }
        #endregion

        #region Legend

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            handleTypeToFunctorMap[handle.GetType()].SetLegend(token, handle, newLegend);
        }

        public string GetLegend(Handle handle)
        {
            return handleTypeToFunctorMap[handle.GetType()].GetLegend(handle);
        }

        #endregion

        #region Icon Id

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            handleTypeToFunctorMap[handle.GetType()].SetIconId(token, handle, iconId);
        }

        [MenuAction("GetIconId", typeof(ItemHandleToIntegerHandler))]
        public int GetIconId(Handle handle)
        {
            // Exposed to menus, and also used by OnValidSourceSelected to fill PendingIcon.
            return handleTypeToFunctorMap[handle.GetType()].GetIconId(handle);
        }
        #endregion

        #region Halo

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            // RemoveHalos passes AcwColour.Empty through here.
            handleTypeToFunctorMap[handle.GetType()].SetHalo(token, handle, newHalo);
        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            return handleTypeToFunctorMap[handle.GetType()].GetHaloColour(handle, haloView);
        }
        #endregion

        #region User Number

        public AcwUserNumber GetUserNumber(Handle handle)
        {
            IHandleFunctionProvider functionProvider;

            // An unregistered type gives 0 instead of an exception, which OnValidSourceSelected
            // treats as having no number.
            if (handleTypeToFunctorMap.TryGetValue(handle.GetType(), out functionProvider))
            {
                return functionProvider.GetUserNumber(handle);
            }
            return (AcwUserNumber)0;
        }

        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            // Throws KeyNotFoundException for an unregistered type, as GetNextFreeUserNumber below
            // does.
            return handleTypeToFunctorMap[handle.GetType()].IsUserNumberFree(handle, userNumber);
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return handleTypeToFunctorMap[handle.GetType()].GetNextFreeUserNumber(handle, start);
        }
               
        /// <summary>
        /// Determine if a single handle can be set to an arbitrary user number
        /// </summary>
        /// <remarks>Currently returns false in all cases as the setter functions
        /// both copy and set the handle.</remarks>
        public bool CanSetUserNumber
        {
            get
            {
                return false;
            }
        }


        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            // Used for the single-handle path of SetUserNumber, where a failure is undone by
            // writing the old number back.
            handleTypeToFunctorMap[handle.GetType()].SetUserNumber(token, handle, userNumber);
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            // The first handle's provider handles the whole list, so all handles must share one
            // provider; SetUserNumber passes lists built per provider. An empty list does nothing.
            Handle aHandle = handles.FirstOrDefault();
            if (aHandle != null)
            {
                handleTypeToFunctorMap[aHandle.GetType()].SetUserNumbers(token, handles, idToUserNumber);
            }
        }

        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            // Null for an empty list; SetUserNumber skips providers whose mapping is null.
            Handle aHandle = handles.FirstOrDefault();

            if (aHandle != null)
            {
                return handleTypeToFunctorMap[aHandle.GetType()].GetUserNumberMapping(handles);
            }
            return null;
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            Handle aHandle = handles.FirstOrDefault();

            if (aHandle != null)
            {
                // start is passed by reference, so the provider moves it past the numbers it used
                // and the next run continues from there.
                return handleTypeToFunctorMap[aHandle.GetType()].GetSequentialUserNumberMapping(handles, handlesToIgnore, ref start, first);
            }
            return null;
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            return null;
        }

        public Handle GetHandleFromId(int id)
        {
            return null;
        }
        #endregion

        #region Synchronise
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            // Throws KeyNotFoundException if the type has no provider.
            var functionProvider = handleTypeToFunctorMap[handleType];
            functionProvider.SynchroniseHandlesWithTitan(handleType);
        }

        #endregion

        #endregion

        #endregion

        #region Saving

        public override string XmlNodeName
        {
            get
            {
                // Also the element name that LoadOldUserSettings requires.
                return "handleController";
            }
        }

        public override void Save(XmlWriter writer)
        {
            // bool.ToString writes "True" or "False", which bool.TryParse in Load accepts.
            writer.WriteStartElement(XmlNodeName);
            writer.WriteAttributeString("worldPageSync", this.SyncPagesWithTitan.ToString());
            try
            {
                // Try to save the content to the node, trap errors so we don't abort the save
                foreach (var group in groups.Values)
                {
                    // A group that fails to save is logged with its name and type, and the other
                    // groups are still written.
                    try
                    {
                        group.Save(writer);
                    }
                    catch (Exception e)
                    {
                        ObvolinSaveShowException ex = new ObvolinSaveShowException("Error saving the show, failed to save a handle group, attempted to save the other groups", e);
                        ex.Data["GroupName"] = group.Name;
                        ex.Data["GroupType"] = group.GetType().ToString();

                        ExceptionManager.LogException(ex, TraceEventType.Error);
                    }
                }
            }
            finally
            {
                // The finally closes the element even if the loop throws, so the writer is
                // balanced before base.Save writes after it.
                writer.WriteEndElement();
            }

            base.Save(writer);
        }

        #endregion

        #region Loading


        public object SyncRoot
        {
            get { return criticalSyncObject; }
        }

        /// <summary>
        /// Holds SyncRoot for the whole load and starts with Reset, so the show is rebuilt from the
        /// XML alone. titanUpdated reports whether any page legend or page index was sent to the
        /// remote store. Errors in single groups or handles are logged and loading continues; one
        /// exception at the end reports that something failed.
        /// </summary>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;
            // The critical lock needs to be outside the Try catch Finally block
            lock (this.SyncRoot)
            {

                Reset();

                bool success = true;

                XmlNode syncPageNode = node.SelectSingleNode("@worldPageSync");
                bool syncPages;
                if ((syncPageNode != null) && bool.TryParse(syncPageNode.Value, out syncPages))
                {
                    this.SyncPagesWithTitan = syncPages;
                }

                // One script token covers the whole load; without a session it is null.
                var version2Token = Session != null ? Session.CreateScriptToken("Loading Handles") : null;

                foreach (XmlNode groupNode in node.SelectNodes("handleGroup"))
                {
                    try
                    {
                        XmlNode nodeName = groupNode.SelectSingleNode("@name");
                        // Group elements with no name or an unknown name are ignored.
                        if (nodeName != null && groups.ContainsKey(nodeName.Value))
                        {
                            var group = Group(nodeName.Value);
                            group.Load(groupNode);
                            // claim group titles
                            if (this.Session != null && TitanHandles != null)
                            {
                                // Every named page's legend is sent remotely, and a current page
                                // above 0 is sent as the page index.
                                foreach (var page in group.Pages)
                                {
                                    if (page != null && !string.IsNullOrEmpty(page.Name))
                                    {
                                        TitanHandles.SetPageLegend(version2Token, nodeName.Value, page.Index, page.Name, CurrentWorldId, Session.ClientId);
                                        titanUpdated = true;
                                    }
                                }
                                // claim group
                                if (group.Page > 0)
                                {
                                    TitanHandles.SetPageIndex(nodeName.Value, group.Page, CurrentWorldId, Session.ClientId, SyncPagesWithTitan);
                                    // to restore page setting  - sets all interlaced pages rather than an invidual one  ...however whole page is updated !
                                    titanUpdated = true;

                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ObvolinLoadShowException ex = new ObvolinLoadShowException("Error loading a handle group, attempted to continue loading", e);
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                        success = false;
                    }
                }

                // For each registered element name, every direct child element with that name is
                // loaded as the mapped type.
                foreach (var handlePair in this.HandleTypes)
                {
                    foreach (XmlNode handleNode in node.SelectNodes(handlePair.Key))
                    {
                        try
                        {
                            Handle handle = Handle.LoadHandle(handlePair.Value, this, handleNode);
                            // A handle whose group does not exist is created but not claimed.
                            // ClaimHandle also claims StoreOnTitan handles remotely, under the
                            // shared token.
                            if (groups.ContainsKey(handle.Group))
                            {
                                this.ClaimHandle(version2Token, handle);
                            }
                        }
                        catch (Exception e)
                        {
                            ObvolinLoadShowException ex = new ObvolinLoadShowException("Error loading a handle, attempted to continue loading", e);
                            ex.Data["XmlFragment"] = handleNode.OuterXml;
                            ex.Data["NodeName"] = handlePair.Key;
                            ExceptionManager.LogException(ex, TraceEventType.Error);
                            success = false;
                        }
                    }
                }

                // Thrown only after loading has gone as far as it could.
                if (!success)
                {
                    throw new ObvolinLoadShowException("There was an error loading handles, consult the error log for more information");
                }
            }
        }

        #endregion

        #region Initialisation

        public void Initialise(IEnumerable<HandleGroupDescription> handleGroups)
        {
            // New dictionaries replace the old ones.
            groups = new Dictionary<string, HandleGroup>();
            interlacedGroupParents = new Dictionary<string, HandleGroup>();

            // The "Unassigned" and "FactoryContent" groups always exist and are added first; other
            // code refers to them by these names.
            AddGroup(new UnassignedHandleGroup("Unassigned"));
            AddGroup(new FactoryHandleGroup("FactoryContent"));

            List<HandleGroupDescription> interlacedGroupDefinitions = new List<HandleGroupDescription>();

            foreach (var groupDefinition in handleGroups)
            {
                HandleGroup group = null;
                switch (groupDefinition.Type)
                {
                    case HandleGroupDescription.GroupTypes.Pages:
                        group = new HandleGroup(groupDefinition.Id, groupDefinition.Stride, groupDefinition.MaxPages);
                        group.DisplayName = groupDefinition.DisplayName;
                        break;
                    case HandleGroupDescription.GroupTypes.Rollered:
                        group = new RolleredHandleGroup(groupDefinition.Id, groupDefinition.Segments, groupDefinition.Stride, groupDefinition.MaxPages);
                        group.DisplayName = groupDefinition.DisplayName;
                        break;
                    // Interlaced groups are built in a second loop, after every other group
                    // exists, so their child groups can be found by name.
                    case HandleGroupDescription.GroupTypes.Interlaced:
                        interlacedGroupDefinitions.Add(groupDefinition);
                        break;
                    default:
                        throw new ObvolinExpertPanelException("Can't create handle group of unkown type " + groupDefinition.Type);
                }
                // Hold, zero-based page and in-system settings are copied here to page and
                // rollered groups; interlaced groups do not get them in this method.
                if (group != null)
                {
                    group.DefaultHoldEnabled = groupDefinition.HoldEnabled;
                    group.HoldOverride = this.HandlesHeldover;
                    group.ZeroBasedPages = groupDefinition.ZeroBasedPages;
                    group.AllowInSystem = groupDefinition.AllowInSystem;
                    this.AddGroup(group);
                }

            }

            foreach (var groupDefinition in interlacedGroupDefinitions)
            {

                List<HandleGroup> childGroups = new List<HandleGroup>();
                foreach (string groupNames in groupDefinition.ChildGroups)
                {
                    HandleGroup childGroup = null;
                    // Child names that match no existing group are skipped without error.
                    if (this.Groups.TryGetValue(groupNames, out childGroup))
                    {
                        childGroups.Add(childGroup);
                    }
                }
                Custom.InterlacedHandleGroup group = new Custom.InterlacedHandleGroup(groupDefinition.Id, groupDefinition.Stride, groupDefinition.MaxPages, childGroups.ToArray()) { Hidden = groupDefinition.Hidden };
                group.DisplayName = groupDefinition.DisplayName;
                this.AddGroup(group);

                // Children of a visible interlaced group point to it in interlacedGroupParents;
                // children of a hidden one keep pointing to themselves.
                if (!groupDefinition.Hidden)
                {
                    foreach (var childCroup in childGroups)
                    {
                        interlacedGroupParents[childCroup.Name] = group; // Fixture groups need to be overriden
                    }
                }
            }

            // The closing Reset leaves the new groups empty and the properties at their defaults.
            Reset();
        }
        #endregion

        #region Events
        public event EventHandler HandlesReset;
        #endregion

        #region Enums
        /// <summary>
        /// SetCopyMode parses these member names, so renaming a member changes the menu strings it
        /// accepts. copy is the default, and MoveCopyLinkHandle acts only on copy, move and link.
        /// </summary>
        public enum HandleOperations
        {
            copy,
            link,
            move,
            delete,
            setLegend
        }
        #endregion

        #region Reset

        public override void Reset()
        {
            // Every handle from GetAllHandles(true) is marked unclaimed before the groups reset,
            // so handle objects held elsewhere no longer report Claimed. The remote store is not
            // contacted.
            foreach (Handle handle in GetAllHandles(true))
            {
                handle.Claimed = false;
                handle.Controller = null;
            }

            foreach (var handleGroup in groups.Values)
            {
                handleGroup.Reset();
            }

            RefreshProperties();

            // HandlesReset fires after the properties are refreshed, so listeners see the cleared
            // state.
            OnReset();

            base.Reset();
        }

        public override void InitialiseShow()
        {
            // After the base initialisation, the current world is created remotely with its legend
            // if it does not exist yet, the controller subscribes to it, and local handles are
            // rebuilt from it. RevalidateAllHandles runs even without a client and logs its own
            // failure.
            base.InitialiseShow();

            if (TitanHandles != null)
            {
                if (!TitanHandles.DoesShowSectionExist(CurrentWorldId))
                {
                    AcwTransactionToken token = Session.CreateScriptToken();
                    TitanHandles.CreateShowSection(token, CurrentWorldId);
                    TitanHandles.SetHandleWorldLegend(token, CurrentWorldId, GetHandleWorldLegend(CurrentWorldId));
                }
                TitanHandles.SubscribeToShowSection(this.CurrentWorldId, Session.ClientId);               
            }

            this.RevalidateAllHandles();
        }

        private void OnReset()
        {
            if (this.HandlesReset != null)
                this.HandlesReset(this, EventArgs.Empty);
        }


        #endregion

        #region Lock States
        internal HandleGroup.LockStates GetLockState(Handle handle)
        {
            // The lock state is kept by the handle's group, not by the handle.
            return this.Group(handle.Group).GetLockState(handle);
        }

        internal void SetLockState(Handle handle, HandleGroup.LockStates value)
        {
            // The author defaults to User.
            this.Group(handle.Group).SetLockState(handle, value, false, MenuPropertyAuthorTypes.User);
        }

        internal void SetLockState(Handle handle, HandleGroup.LockStates value, MenuPropertyAuthorTypes author)
        {
            this.Group(handle.Group).SetLockState(handle, value, false, author);
        }

        #endregion

        #region Page Legend

        [MenuAction("GetGroupPageName", typeof(StringStringHandler))]
        public void GetGroupPageName(string group, string propertyId)
        {
            // Reads the name of the group's current page.
            Provider.SetProperty(propertyId, this.Group(group).CurrentPage.Name);
        }

        [MenuAction("SetGroupPageName", "Set Page Legend", true)]
        public void SetGroupPageName(string group, string name)
        {
            // The legend is set locally first, then sent under a property-edit token keyed by
            // "HandleGroupLegend:" plus the group name.
            var handleGroup = this.Group(group);

            handleGroup.SetPageName(name);
            if (this.Session != null && TitanHandles != null)
            {
                var token = this.Session.CreatePropertyEditToken(0, "HandleGroupLegend:" + handleGroup.Name);
                string nameString = group;
                int pageIndex = handleGroup.Page;

                HandleGroupPage page = handleGroup.GetHandlePage(pageIndex);

                InterlacedHandleGroup interlacedGroup = handleGroup as InterlacedHandleGroup;

                // For an interlaced group the page is mapped to the child group and page it comes
                // from, so the remote legend is stored under that child's name and page index.
                if (interlacedGroup != null)
                {
                    HandleGroup realGroup = null;

                    interlacedGroup.GetSourceGroupAndIndexForPage( pageIndex, out realGroup, out pageIndex);
                    nameString = realGroup.Name;
                    page = realGroup.GetHandlePage(pageIndex);
                }

                TitanHandles.SetPageLegend(token, nameString, pageIndex, page.Name, CurrentWorldId, Session.ClientId);
            }
        }
        #endregion
    }
}
