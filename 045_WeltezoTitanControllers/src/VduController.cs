/*
 * Bridges the workspaces held by a WorkspaceManager to handle slots in a HandleController and to
 * menu actions, so workspaces can be recorded, replaced, recalled, copied, moved and deleted
 * through handles. An id-to-handle map ties each workspace id to its WorkspaceHandle;
 * GetCreateWorkspaceHandle fills it lazily, and the handle queries for legend, icon, halo and user
 * number read cached WorkspaceStateInfo items that are refreshed through UpdateInfoItemAsync
 * whenever the manager raises WorkspaceChanged. Saving writes a shutdown workspace id; loading
 * migrates old handle ids and then either restores that shutdown workspace or applies the default
 * one. Factory workspaces are copied onto handles once per world, guarded by a distributed lock
 * and a per-world marker property. A semicolon-separated screen filter string and a remembered
 * last-selected handle slot feed the filter menus and the where-selected recall behaviour, and
 * Session must be set before any method that creates a transaction token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.IO;

using Weltezo.Menus;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Show;
using Weltezo.Titan.Controllers.DistributedProperties;
using Weltezo.Acw.Titan.DistributedProperties;
using Weltezo.Screens.Layout.Stack;
using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Derives from InfoController keyed by the int workspace id and implements
    /// IHandleFunctionProvider; the constructor registers it with the HandleController for the
    /// WorkspaceHandle type, so handle actions on workspace handles (delete, copy, move, legend,
    /// icon, halo, user number) are routed to the matching methods below.
    /// </summary>
    [MenuProvider("Workspace")]
    public class VduController : InfoController<int>, IHandleFunctionProvider
    {
        /// <summary>
        /// Group that receives factory workspace copies whose factory entry names no HandleGroup of
        /// its own, and the group searched for the old handle when claiming such a copy fails.
        /// </summary>
        private const string WorkspaceHandleGroup = "Workspaces";

        /// <summary>
        /// Backing field for HandleController; assign through the property so the HandleWorldCopied
        /// subscription follows the current controller. ChangeHandleId, GetCreateWorkspaceHandle
        /// and QuickAssignHandlesFromTitanIds use the field directly.
        /// </summary>
        HandleController handleController;
        /// <summary>
        /// Filled from the shutdownSpaceId attribute by Load(XmlNode) and read by
        /// Load(XmlDocument); 0 means no shutdown workspace, which is also the value left when the
        /// attribute is missing or does not parse.
        /// </summary>
        int loadedShutdownWorkspaceId;
        /// <summary>
        /// Taken by SynchroniseHandlesWithTitan and by both Load overloads; other Manager calls in
        /// this class run without it. A C# lock is re-entrant on the same thread, so nesting these
        /// calls does not deadlock.
        /// </summary>
        protected object managerLock = new object();

        /// <summary>
        /// Default recall position exposed through the RecallPosition property; starts as
        /// WhereSelected.
        /// </summary>
        [MenuProperty("RecallPosition", false, MenuAPIVisibility.None)]
        readonly MenuProperty<RecallPosition> recallPosition = new MenuProperty<RecallPosition>(RecallPosition.WhereSelected);

        /// <summary>
        /// Holds the screen filter as screen ids joined with ';'; an empty string means no filter.
        /// Written only in that form by the CurrentScreenFilterList setter or directly through
        /// CurrentScreenFilter.
        /// </summary>
        [MenuProperty("CurrentScreenFilter", false, MenuAPIVisibility.None)]
        readonly MenuProperty<string> currentScreenFilter = new MenuProperty<string>(string.Empty);
        /// <summary>
        /// Replaced as a whole by SetAvailableScreensForFilter; supplies the display names and
        /// total count in CurrentScreenFilterDisplayString, the items of GetScreenFilterMenu and
        /// the full set used when ToggleScreenMask completes the filter.
        /// </summary>
        List<LoadedStackRegion> availableScreens = new List<LoadedStackRegion>();

        /// <summary>
        /// Stays -1 until SetCurrentView receives an existing workspace.
        /// </summary>
        [MenuProperty("CurrentViewId", false, MenuAPIVisibility.None)]
        readonly MenuProperty<int> currentWorkspaceId = new MenuProperty<int>(-1);

        /// <summary>
        /// Starting point for the user number search in Record and RecordReplaceByHandle and for
        /// SetToFreeWorkspaceUserNumber; begins at 1.
        /// </summary>
        [MenuProperty("CurrentUserNumber", false, MenuAPIVisibility.None)]
        readonly MenuProperty<AcwUserNumber> currentUserNumber = new MenuProperty<AcwUserNumber>(new AcwUserNumber(1));

        [MenuProperty("CurrentViewName", false, MenuAPIVisibility.None)]
        readonly MenuProperty<string> currentViewName = new MenuProperty<string>(string.Empty);

        /// <summary>
        /// SetCurrentView sets this false when no workspace was found, but leaves the other
        /// current-view properties holding the previous workspace's values.
        /// </summary>
        [MenuProperty("CurrentViewExists", false, MenuAPIVisibility.None)]
        readonly MenuProperty<bool> currentViewExists = new MenuProperty<bool>(false);

        [MenuProperty("CurrentViewHandle", false, MenuAPIVisibility.None)]
        readonly MenuProperty<WorkspaceHandle> currentViewHandle = new MenuProperty<WorkspaceHandle>(null);


        /// <summary>
        /// Order matters: the map is built before the HandleController and Manager setters run, and
        /// Reset at the end clears both the map and the manager, so all three must already be
        /// assigned.
        /// </summary>
        public VduController(HandleController controller, WorkspaceManager workspaceManager, IconController icons, DistributedPropertiesController distributedProperties)
            : base(true)
        {
            this.Icons = icons;
            this.DistributedProperties = distributedProperties;

            IdToHandleMap = new TitanToHandleMap<WorkspaceHandle>(controller);

            // Assigning through the property, not the field, subscribes to HandleWorldCopied so
            // factory markers follow world copies.
            HandleController = controller;
            Manager = workspaceManager;
            controller.RegisterHandleActionsController(typeof(WorkspaceHandle), this);

            this.RegisterInterfaces();
            Reset();
        }

        /// <summary>
        /// The <see cref="HandleController"/> instance for this Session.
        /// </summary>
        public HandleController HandleController
        {
            get { return handleController; }
            // Unsubscribes from the previous controller before replacing it, so a swapped-out
            // controller can no longer call back into this instance; assigning null only
            // unsubscribes.
            set
            {
                if (handleController != null)
                {
                    handleController.HandleWorldCopied -= handleController_HandleWorldCopied;
                }
                handleController = value;
                if (handleController != null)
                {
                    handleController.HandleWorldCopied += handleController_HandleWorldCopied;
                }
            }
        }

        private IconController Icons { get; set; }

        protected DistributedPropertiesController DistributedProperties { get; set; }

        /// <summary>
        /// Registers this instance with its Provider so the MenuProperty and MenuAction members
        /// become reachable from menus.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {


        }

        /// <summary>
        /// Updates Handle Controller contents with new workspaces from <see cref="Manager"/>.
        /// </summary>
        /// <param name="handleType">The type of handle to synchronise</param>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            // Runs the whole sequence under managerLock so a concurrent Load cannot change the
            // manager's workspace set while handles are being matched to it.
            lock (managerLock)
            {
                // The manager syncs first so the workspace and factory lists below reflect its
                // latest state.
                Manager.SyncroniseWithTitan();

                // One system script token is shared by the factory assignment at the end of this
                // sequence.
                AcwTransactionToken token = Session.CreateScriptToken("Synchronise Workspaces"); token.System = true;

                // Get handles for existing workspaces
                foreach (int id in Manager.GetAllWorkspaces())
                {
                    // Makes sure every workspace has a handle, creating an Unassigned or
                    // FactoryContent one if the map has none, and queues a refresh of its cached
                    // state info.
                    GetCreateWorkspaceHandle(id);
                    UpdateInfoItemAsync(id);
                }

                // Factory workspaces get handles too, but their info items are not refreshed here.
                foreach (FactoryWorkspaceInformation workspace in Manager.GetFactoryWorkspaces())
                {
                    GetCreateWorkspaceHandle(workspace.Id);
                }

                // Runs after all handles exist so copies of factory workspaces can be claimed into
                // their target slots.
                AssignFactoryWorkspacesToHandles(token);
            }
        }

        #region Save and Load commands

        /// <summary>
        /// Gets the XML node name for Save and Load operations for lcObj selection.
        /// </summary>
        public override string XmlNodeName { get { return "vduController"; } }


        /// <summary>
        /// Saves the VDU's shutdown workspace id into the specified XML writer.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            // The manager computes and returns the shutdown workspace id; only this id is written,
            // as the shutdownSpaceId attribute of a single vduController element.
            int shutdownWorkspaceId = Manager.UpdateShutdownWorkspace();

            writer.WriteStartElement(this.XmlNodeName);
            // The finally keeps WriteStartElement and WriteEndElement paired even if writing the
            // attribute throws.
            try
            {
                writer.WriteAttributeString("shutdownSpaceId", shutdownWorkspaceId.ToString());
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Loads the VDU's handles and presets from the specified XML navigator.
        /// </summary>
        /// <param name="node">The XML Node to load the VDU's handles and presets from.</param>
        /// <param name="titanUpdated">Set to <see langword="true" /> if the entity Id's were changed in Titan as part of the operation.</param>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            lock (managerLock)
            {
                // Cleared first so a node without the attribute leaves 0, which Load(XmlDocument)
                // reads as nothing to restore.
                loadedShutdownWorkspaceId = 0;

                titanUpdated = false;

                try
                {
                    AcwTransactionToken token = Session.CreateScriptToken("Load Workspace"); 

                    XmlNode sidAttribute = node.SelectSingleNode("@shutdownSpaceId");

                    if (sidAttribute != null)
                    {
                        // int.TryParse sets the out value to 0 on failure, so unparseable text
                        // also means no shutdown workspace.
                        int.TryParse(sidAttribute.Value, out loadedShutdownWorkspaceId);
                    }

                    XmlNode workspaceManagerNode = node.SelectSingleNode("workspaceManager");

                    if (workspaceManagerNode != null)
                    {
                        // The manager loads its workspaces from the child node before migration
                        // runs, because MigrateFromOldShows tests ids against that loaded set;
                        // titanUpdated becomes true only when this branch completes.
                        Manager.Load(workspaceManagerNode.CreateNavigator(), this.Provider);

                        MigrateFromOldShows(token);

                        titanUpdated = true;
                    }
                }
                catch (Exception error)
                {
                    // Every failure, including ones from migration, is rethrown wrapped with the
                    // original as inner exception.
                    throw new ObvolinLoadShowException("Error loading VDU controller", error);
                }
            }
        }

        private ITitanSession session;
        /// <summary>
        /// Not set by the constructor; must be assigned before Load, SynchroniseHandlesWithTitan,
        /// LoadFactoryWorkspaces or any Record or Replace action, since all of them create tokens
        /// from it.
        /// </summary>
        public ITitanSession Session
        {
            get { return session; }
            set { session = value; }
        }

        /// <summary>
        /// Rebinds handles whose TitanId is at least 65000 and has no workspace: the id is turned
        /// into a factory id, the factory workspace is copied, and the handle is moved to the
        /// copy's new id. Afterwards every pair from Manager.GetMigratedIds is applied the same
        /// way.
        /// </summary>
        private void MigrateFromOldShows(AcwTransactionToken token)
        {
            // ToList takes a snapshot because ChangeHandleId releases and claims handles while the
            // loop is running.
            foreach (var handle in IdToHandleMap.AllHandles.ToList())
            {
                if (handle.TitanId >= 65000 && Manager.WorkspaceExists(handle.TitanId) == false)
                {
                    // Example: TitanId 65003 gives srcId -3; if -3 is not a factory workspace the
                    // code tries 997 instead, and only if that one is a factory workspace is a
                    // copy made.
                    int srcId = -(handle.TitanId - 65000);
                    if (Manager.IsFactoryWorkspace(srcId) == false)
                    {
                        srcId += 1000;
                    }
                    if (Manager.IsFactoryWorkspace(srcId))
                    {
                        FactoryWorkspaceInformation source = Manager.GetWorkspaceInformation(srcId) as FactoryWorkspaceInformation;
                        if (source != null)
                        {
                            int newId = Manager.CopyWorkspace(source, token);
                            ChangeHandleId(handle.TitanId, newId, token);
                        }
                    }
                }
            }
            foreach (var mapping in Manager.GetMigratedIds())
            {
                ChangeHandleId(mapping.Key, mapping.Value, token);
            }
        }

        /// <summary>
        /// Does nothing when the map has no handle for oldId. Otherwise the old handle is released
        /// first so its group, page and index are free, then a new handle in the same slot pointing
        /// at newId takes over the old handle's properties and is claimed with the same token.
        /// </summary>
        private void ChangeHandleId(int oldId, int newId, AcwTransactionToken token)
        {
            WorkspaceHandle workspaceHandle = null;
            if (IdToHandleMap.TryGetValue(oldId, out workspaceHandle))
            {
                HandleController.ReleaseHandle(token, workspaceHandle);
                WorkspaceHandle newHandle = new WorkspaceHandle(workspaceHandle.Group, workspaceHandle.Page, workspaceHandle.Index, newId);
                newHandle.Controller = handleController;
                newHandle.CopyProperties(workspaceHandle);
                HandleController.ClaimHandle(token, newHandle);
            }
        }

        /// <summary>
        /// Loads the settings and objects into the controller.
        /// </summary>
        /// <param name="doc">The XML Document</param>
        /// <param name="info">The information about the new show issued</param>
        /// <param name="titanUpdated">Set to <see langword="true" /> if the entity Id's were changed in Titan as part of the operation.</param>
        public override bool Load(XmlDocument doc, NewShowInformation info, out bool titanUpdated)
        {
            // The base load runs first; only when it reports success is the shutdown or default
            // workspace applied, all under managerLock.
            lock (managerLock)
            {
                bool result = base.Load(doc, info, out titanUpdated);

                if (result)
                {
                    AcwNewShowType newShowType = info.NewShowType;

                    // Example: loadedShutdownWorkspaceId 12 with a non-empty document gives
                    // RestoreShutdown; an id of 0 or an empty document gives New.
                    if (newShowType == AcwNewShowType.NoNewShowType)
                    {
                        // 'None' indicates that the user simply issued an "Open Show" command the Titan started automatically.
                        // We need to figure out which internal command has just been called for us.

                        // We need to find out if we should be restoring to shutdown state or to a fresh state.
                        newShowType = ((loadedShutdownWorkspaceId != 0) && (doc.OuterXml.Length > 0))
                            ? AcwNewShowType.RestoreShutdown
                            : AcwNewShowType.New;
                    }

                    // Any other show type leaves the workspace state as the base load left it.
                    switch (newShowType)
                    {
                        case AcwNewShowType.RestoreShutdown:
                            Manager.RestoreShutdownSpace(loadedShutdownWorkspaceId);
                            break;

                        case AcwNewShowType.New:
                        case AcwNewShowType.NewUsingStartupItems:
                            Manager.ApplyDefaultWorkspace();
                            break;
                    }
                }

                return result;
            }
        }

        #endregion //Save and Load commands

        /// <summary>
        /// Resets the VDU controller.
        /// </summary>
        public override void Reset()
        {
            // Clears the handle map before resetting the manager so no handle refers to a
            // workspace the reset removes; RefreshProperties runs last.
            base.Reset();
            IdToHandleMap.Clear();
            Manager.Reset();

            RefreshProperties();
        }

        /// <summary>
        /// Initialise a new show.
        /// </summary>
        public override void InitialiseShow()
        {
            // The map is refreshed before synchronising so GetCreateWorkspaceHandle finds handles
            // that already exist instead of creating duplicates.
            base.InitialiseShow();
            IdToHandleMap.Refresh();
            SynchroniseHandlesWithTitan(null);
        }

        # region Map Connection

        private TitanToHandleMap<WorkspaceHandle> idToHandleMap;

        /// <summary>
        /// Map of handle ids and workspace ids.
        /// </summary>
        private TitanToHandleMap<WorkspaceHandle> IdToHandleMap
        {
            get { return idToHandleMap; }
            // Assigning a new map, or null, disposes the previous one; Dispose uses null to
            // release the current map.
            set
            {
                if (idToHandleMap != null)
                {
                    idToHandleMap.Dispose();
                }
                idToHandleMap = value;
            }
        }

        #endregion

        #region IDisposable Members

        private bool disposed;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public override void Dispose(bool disposing)
        {
            // Only the first disposing call releases the map; the finally still marks the instance
            // disposed and calls the base even if disposing the map throws.
            try
            {
                if (disposing && !disposed)
                {
                    IdToHandleMap = null;
                }
            }
            finally
            {
                this.disposed = true;
                base.Dispose(disposing);
            }
        }

        #endregion

        private WorkspaceManager manager;
        public WorkspaceManager Manager
        {
            get
            {
                return manager;
            }
            // Reassigning the same manager is ignored so WorkspaceChanged is never subscribed
            // twice; otherwise the old manager is unsubscribed before the new one is subscribed.
            set
            {
                if (manager != value)
                {
                    if (manager != null)
                    {
                        manager.WorkspaceChanged -= manager_WorkpaceChanged;
                    }
                    manager = value;
                    if (manager != null)
                    {
                        manager.WorkspaceChanged += manager_WorkpaceChanged;
                    }
                }
            }
        }

        /// <summary>
        /// The event data is the id of the changed workspace, whose cached state info is then
        /// refreshed.
        /// </summary>
        void manager_WorkpaceChanged(object sender, Titan.Controllers.Handles.EventArgs<int> e)
        {
            UpdateInfoItemAsync(e.Data);
        }

        /// <summary>
        /// Load Workspaces from XML
        /// </summary>
        public void LoadFactoryWorkspaces(List<Stream> xmlWorkspaces)
        {
            // One token covers all streams; each non-null stream is closed after it has been
            // loaded, and null entries are skipped inside the private overload.
            AcwTransactionToken token = Session.CreateScriptToken("Load Workspaces");

            foreach (Stream workspaceXml in xmlWorkspaces)
            {
                LoadFactoryWorkspaces(workspaceXml, token);
                if (workspaceXml != null)
                {
                    workspaceXml.Close();
                }
            }
        }

        private void LoadFactoryWorkspaces(Stream workspaceXml, AcwTransactionToken token)
        {
            // Each non-null stream is read as XML and must have a weltezo.workspaces root element;
            // a null stream or a missing root only writes a console message and loads nothing from
            // that stream.
            if (workspaceXml != null)
            {
                XPathDocument xmlDoc = new XPathDocument(XmlReader.Create(workspaceXml, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }));
                XPathNavigator navigator = xmlDoc.CreateNavigator();

                XPathNavigator rootNode = navigator.SelectSingleNode("/weltezo.workspaces");

                if (rootNode == null)
                {
                    System.Console.WriteLine("Workspace root node not found in one of the streams.");
                    return;
                }

                // SynchroniseHandlesWithTitan follows every successfully loaded stream, so with
                // several streams the manager sync and factory assignment run once per stream.
                Manager.LoadFactoryWorkspaces(rootNode, this.Provider, token);

                SynchroniseHandlesWithTitan(null);
            }
            else
            {
                System.Console.WriteLine("For some reason one of the streams is null.");
            }
        }

        [ConvertedMenuProperty("CurrentScreenFilter.DisplayString", "CurrentScreenFilter")]
        protected string CurrentScreenFilterDisplayString(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return "No Filter";
            }

            IList<string> filterList = ActionParameter.SplitStringList(filter);

            if (filterList.Count == 1)
            {
                // Return the name of the single screen in the filter
                string singleScreen = filterList.FirstOrDefault();
                if (singleScreen != null)
                {
                    return availableScreens.Where(s => s.Id == singleScreen).Select(s => s.DisplayName).FirstOrDefault() ?? singleScreen;
                }
            }

            return string.Format("{0} / {1}", filterList.Count, availableScreens.Count);
        }

        /// <summary>
        /// Apply a recordedRecallBehaviour to a workspace.
        /// </summary>
        [MenuAction("ApplyRecordedRecallBehaviour")]
        public void ApplyRecordedRecallBehaviour(Handle handle)
        {
            // Non-workspace handles and ids with no workspace are ignored. For WhereSelected
            // workspaces the target regions recorded by SetLastSelectedWorkspaceHandle are used
            // only when this handle's group and index match the last selected slot, otherwise an
            // empty sequence is passed; other recall positions pass null.
            WorkspaceHandle workspaceHandle = handle as WorkspaceHandle;
            if (workspaceHandle != null)
            {
                if (Manager.WorkspaceExists(workspaceHandle.Id))
                {
                    if (Manager.GetWorkspaceInformation(workspaceHandle.Id).RecallPosition == RecallPosition.WhereSelected)
                    {
                        IEnumerable<string> targetRegionIds = Enumerable.Empty<string>();

                        if (handle.Index == lastSelectedHandleIndex && handle.Group == lastSelectedHandleGroup)
                        {
                            targetRegionIds = LastSelectedHandleTargetStackRegions;
                        }

                        Manager.ApplyWorkspace(workspaceHandle.Id, false, targetRegionIds);
                    }
                    else
                    {
                        Manager.ApplyWorkspace(workspaceHandle.Id, false, null);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the workspace information for the given handle.
        /// </summary>
        /// <param name="handle">The handle of the workspace.</param>
        /// <returns>Information about the workspace.</returns>
        private WorkspaceInformation GetWorkspace(Handle handle)
        {
            // Returns null for handles that are not WorkspaceHandles or whose workspace no longer
            // exists, which lets the Set methods below quietly do nothing.
            WorkspaceHandle workspaceHandle = handle as WorkspaceHandle;
            if (workspaceHandle != null && Manager.WorkspaceExists(workspaceHandle.Id))
            {
                return Manager.GetWorkspaceInformation(workspaceHandle.Id);
            }
            return null;
        }

        /// <summary>
        /// Gets the info for the given handle.
        /// </summary>
        public StateInfo GetInfo(Handle handle)
        {
            // Expects a WorkspaceHandle: the direct cast throws for other handle types. The result
            // is the cached item created by CreateInfoItem, so callers cast it to
            // WorkspaceStateInfo.
            return GetInfoItem(((WorkspaceHandle)handle).Id);
        }

        /// <summary>
        /// Registers for updates on the given handle.
        /// </summary>
        public void RegisterInfoClient(object client, Handle handle)
        {
        }

        /// <summary>
        /// Deregisters for updates on the given handle.
        /// </summary>
        public void DeRegisterInfoClient(object client, Handle handle)
        {
        }

        /// <summary>
        /// Gets the description of this handle's content.
        /// </summary>
        public string GetDescription(Handle handle, bool shortLegend)
        {
            // Examples for a workspace named "Stage" with user number 5: short gives "Stage", long
            // gives "Workspace 5 'Stage'". Without a name both give "Workspace 5"; with no
            // workspace the result is "Workspace".
            WorkspaceInformation workspace = GetWorkspace(handle);
            if (workspace != null)
            {
                if (shortLegend)
                {
                    return !string.IsNullOrEmpty(workspace.Name) ? workspace.Name : string.Format("Workspace {0}", workspace.UserNumber);
                }
                else
                {
                    return !string.IsNullOrEmpty(workspace.Name) ? string.Format("Workspace {0} '{1}'", workspace.UserNumber, workspace.Name) : string.Format("Workspace {0}", workspace.UserNumber);
                }
            }
            return "Workspace";
        }

        /// <summary>
        /// Deletes the specified handle.
        /// </summary>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            // Each handle is cast to WorkspaceHandle by the foreach. The finally releases the
            // handle even when the manager's delete throws, then calls GetCreateWorkspaceHandle,
            // which gives a workspace that still exists a new Unassigned or FactoryContent handle
            // when the map no longer holds its id.
            foreach (WorkspaceHandle handle in handles)
            {
                try
                {
                    Manager.Delete(handle.Id, token);
                }
                finally
                {
                    HandleController.ReleaseHandle(token, handle);
                    GetCreateWorkspaceHandle(handle.Id);
                }
            }
        }

        /// <summary>
        /// Copies the specified source handle to the destination handle.
        /// </summary>
        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            // Non-workspace handles are skipped. Each copy gets a new id and a new handle at the
            // destination group and page with that entry's destination index; the handle is
            // claimed before the source properties are copied onto it.
            foreach (HandleAndDestinationIndex handle in srcHandles)
            {
                WorkspaceHandle srcWorkspaceHandle = handle.Handle as WorkspaceHandle;
                if (srcWorkspaceHandle != null)
                {
                    try
                    {
                        int newId = Manager.CopyWorkspace(srcWorkspaceHandle.Id, token);

                        WorkspaceHandle destWorkspaceHandle = new WorkspaceHandle(destGroup, destPage, handle.DestinationIndex, newId);

                        HandleController.ClaimHandle(token, destWorkspaceHandle);
                        destWorkspaceHandle.CopyProperties(srcWorkspaceHandle);
                    }
                    catch (System.ServiceModel.FaultException<Acw.Titan.TitanException> exception)
                    {
                        // A Titan fault stops the loop and is rethrown as a menu error; copies
                        // made for earlier handles remain.
                        throw new ObvolinMenuErrorReportException("Unable to copy Workspace.", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the specified source handle to the destination handle.
        /// </summary>
        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            // Moving changes only the handle's slot, not the workspace, so it is passed straight
            // to the HandleController.
            HandleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
        }

        /// <summary>
        /// Links the specified source handle to the destination handle.
        /// </summary>
        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
        }

        private string AllowedHandleGroups
        {
            // Read fresh from the Global.WorkspaceHandleGroups menu property on every access and
            // split into a list by the overload below.
            get { return Provider.GetPropertyString("Global.WorkspaceHandleGroups"); }
        }

        [MenuAction("IsAllowedGroup", typeof(TestStringHandler))]
        public bool IsAllowedGroup(string group)
        {
            // The menu action asks the HandleController, while the two-argument overload checks
            // membership in the Global.WorkspaceHandleGroups list.
            return HandleController.IsAllowedGroup<WorkspaceHandle>(group);
        }

        public bool IsAllowedGroup(Handle handle, string group)
        {
            return ActionParameter.SplitStringList(AllowedHandleGroups).Contains(group);
        }

        /// <summary>
        /// Sets the notes of the specified handle to the specified value.
        /// </summary>
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        /// <summary>
        /// Gets the notes of the specified handle.
        /// </summary>
        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        /// <summary>
        /// Sets the legend of the specified handle to the specified value.
        /// </summary>
        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            // The legend is stored as the workspace name; handles without a workspace are ignored.
            WorkspaceInformation workspace = GetWorkspace(handle);
            if (workspace != null)
            {
                Manager.SetName(workspace.Id, newLegend);
            }
        }

        /// <summary>
        /// Gets the legend of the specified handle.
        /// </summary>
        public string GetLegend(Handle handle)
        {
            // Reads the cached info item, so the result can lag behind a SetLegend until the info
            // refresh completes; empty when no info or name exists.
            WorkspaceStateInfo info = (WorkspaceStateInfo)GetInfo(handle);
            if (info != null && info.Info != null && info.Info.Name != null)
            {
                return info.Info.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Icons are stored on the workspace by id; handles without a workspace are ignored.
        /// </summary>
        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            WorkspaceInformation workspace = GetWorkspace(handle);
            if (workspace != null)
            {
                Manager.SetIcon(workspace.Id, iconId);
            }
        }

        /// <summary>
        /// Returns 0 when the cached info has no workspace information.
        /// </summary>
        public int GetIconId(Handle handle)
        {
            WorkspaceStateInfo info = (WorkspaceStateInfo)GetInfo(handle);
            if (info != null && info.Info != null)
            {
                return info.Info.Icon;
            }
            return 0;
        }

        /// <summary>
        /// Sets the halo colour of the specified handle to the specified value.
        /// </summary>
        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            // Halo changes go to the manager; handles without a workspace are ignored.
            WorkspaceInformation workspace = GetWorkspace(handle);
            if (workspace != null)
            {
                Manager.SetHalo(workspace.Id, newHalo);
            }
        }

        /// <summary>
        /// Gets the halo colour of the specified handle.
        /// </summary>
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            // The halo view chooses what to display from the stored halo, with AcwColour.Empty as
            // the fallback; Empty is also returned when no workspace information is cached.
            WorkspaceStateInfo info = GetInfo(handle) as WorkspaceStateInfo;
            if (info != null && info.Info != null)
            {
                return haloView.GetDisplayHalo(info.Info.Halo, AcwColour.Empty);
            }
            return AcwColour.Empty;
        }

        /// <summary>
        /// Gets the user number of the handle's target.
        /// </summary>
        public AcwUserNumber GetUserNumber(Handle handle)
        {
            // Returns user number -1 when the cached info has no workspace information.
            WorkspaceStateInfo info = (WorkspaceStateInfo)GetInfo(handle);
            if (info != null && info.Info != null)
            {
                return (AcwUserNumber)info.Info.UserNumber;
            }
            return (AcwUserNumber)(-1);
        }

        /// <summary>
        /// Determines whether the specified user number is free. (Titan 12)
        /// </summary>
        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            // The handle is not consulted; the number is checked against all workspaces through
            // the manager.
            return Manager.IsUserNumberFree((int)userNumber);
        }

        /// <summary>
        /// Gets the next free user number. (Titan 12)
        /// </summary>
        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            // Example: an empty start searches from user number 1, any other start searches from
            // itself.
            AcwUserNumber currentStart = start.IsEmpty ? new AcwUserNumber(1) : start;
            return (AcwUserNumber)Manager.GetNextFreeUserNumber((int)currentStart);
        }

        public bool CanSetUserNumber
        {
            // User numbers of workspace handles can always be edited.
            get { return true; }
        }

        /// <summary>
        /// Sets the user number of the handle's target.
        /// </summary>
        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            // Only the handle's workspace id is used; the token is not passed on.
            WorkspaceHandle workspaceHandle = handle as WorkspaceHandle;
            Manager.SetUserNumber(workspaceHandle.Id, (int)userNumber);
        }

        /// <summary>
        /// Sets the user numbers of the specified handles.
        /// </summary>
        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            // The manager applies the id-to-number pairs directly; the handle list is not
            // consulted.
            Manager.SetUserNumbers(token, idToUserNumber);
        }

        /// <summary>
        /// Gets the user numbers of the specified handles.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            // Keyed by workspace id; a workspace reached through two handles appears once, the
            // indexer keeping the later value, and handles without cached information are left
            // out.
            Dictionary<int, AcwUserNumber> result = new Dictionary<int, AcwUserNumber>();
            foreach (WorkspaceStateInfo item in handles.Select(h => (WorkspaceStateInfo)GetInfo(h)))
            {
                if (item != null && item.Info != null)
                {
                    result[item.Info.Id] = (AcwUserNumber)item.Info.UserNumber;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the sequential user numbers of the specified handles.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            // Both handle lists are cast to WorkspaceHandle to get ids; the manager computes the
            // mapping and may advance start through the ref argument.
            IEnumerable<int> ids = handles.Select(h => ((WorkspaceHandle)h).Id);
            HashSet<int> idsToIgnore = new HashSet<int>(handlesToIgnore.Select(h => ((WorkspaceHandle)h).Id));

            return Manager.GetSequentialUserNumberMapping(ids, idsToIgnore, ref start, first);
        }

        /// <summary>
        /// Gets all the available handles.
        /// </summary>
        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            // Null entries are dropped, and handles in the Unassigned group only appear when
            // includeUnassignedHandles is true; FactoryContent handles are always included.
            return IdToHandleMap.AllHandles.Where(handle => handle != null && (handle.Group != "Unassigned" || includeUnassignedHandles));
        }

        /// <summary>
        /// Gets the handle from a user number.
        /// </summary>
        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            // Returns null when no workspace has this user number; otherwise the handle may be
            // created on the spot.
            WorkspaceHandle result = null;
            WorkspaceInformation workspace;
            if (Manager.TryGetWorkspaceByUserNumber(userNumber, out workspace))
            {
                result = GetCreateWorkspaceHandle(workspace.Id);
            }
            return result;
        }

        /// <summary>
        /// Gets the handle from an Id.
        /// </summary>
        public Handle GetHandleFromId(int id)
        {
            return GetCreateWorkspaceHandle(id);
        }

        /// <summary>
        /// Gets the handle from an Id, if a handle to this Id doesn't exist
        /// it will be created.
        /// </summary>
        private WorkspaceHandle GetCreateWorkspaceHandle(int Id)
        {
            // A map hit is returned as is. Otherwise, if the workspace exists, a new handle is
            // made in FactoryContent for factory workspaces or Unassigned for all others, at page
            // 0 index 0, and handed to ClaimUnassignedHandle; a missing workspace gives null.
            WorkspaceHandle workspace = null;
            if (IdToHandleMap.TryGetValue(Id, out workspace))
            {
                return workspace;
            }

            if (Manager.WorkspaceExists(Id))
            {
                if (Manager.IsFactoryWorkspace(Id))
                {
                    workspace = new WorkspaceHandle("FactoryContent", 0, 0, Id);
                }
                else
                {
                    workspace = new WorkspaceHandle("Unassigned", 0, 0, Id);
                }
                handleController.ClaimUnassignedHandle(workspace);
            }
            return workspace;
        }

        /// <summary>
        /// Set only by SetLastSelectedWorkspaceHandle; the group and index (page is not stored) are
        /// compared against handles in ApplyRecordedRecallBehaviour and HandleIsTheLastSelected.
        /// </summary>
        private string lastSelectedHandleGroup;
        private int lastSelectedHandleIndex;
        public IEnumerable<string> LastSelectedHandleTargetStackRegions { get; private set; }

        /// <summary>
        /// Clone a real recall workspace from a factory workspace.
        /// </summary>
        private void AssignFactoryWorkspacesToHandles(AcwTransactionToken token)
        {
            // Runs only with a connected distributed session and when the distributed lock is
            // obtained within the given time spans. The per-world property
            // Workspace.FactoryAssigned.<world id> records that the work is done, so each world
            // receives factory copies once.
            if (DistributedProperties.Session.IsConnected)
            {
                using (AutoDistributedLock lck = DistributedProperties.TryGetLock(token, "Workspace.AssignFactoryLock", true, AcwLockState.ExclusiveReadWrite, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(15)))
                {
                    if (lck.Succeeded)
                    {
                        string factoryAssigned;
                        if (!DistributedProperties.TryGetProperty(token, "Workspace.FactoryAssigned." + HandleController.CurrentWorldId, true, out factoryAssigned) || string.IsNullOrEmpty(factoryAssigned))
                        {
                            // counter advances only for factory entries without their own
                            // HandleGroup. Example: two such entries go to Workspaces page 0 index
                            // 0 and 1, while an entry naming group X page 2 index 4 goes there and
                            // leaves counter unchanged.
                            int counter = 0;
                            foreach (FactoryWorkspaceInformation workspace in Manager.GetFactoryWorkspaces())
                            {
                                // Unnamed entries (empty name) are not copied; each other entry
                                // produces a real workspace copy whose new id is placed on the
                                // tracking handle.
                                if (workspace.IsFactory && workspace.Name != "")
                                {
                                    int id = Manager.CopyWorkspace(workspace, token);

                                    WorkspaceHandle trackingHandle;
                                    if (string.IsNullOrEmpty(workspace.HandleGroup))
                                    {
                                        trackingHandle = new WorkspaceHandle(WorkspaceHandleGroup, 0, counter, id);
                                        counter++;
                                    }
                                    else
                                    {
                                        trackingHandle = new WorkspaceHandle(workspace.HandleGroup, workspace.HandlePage, workspace.HandleIndex, id);
                                    }

                                    try
                                    {
                                        HandleController.ClaimHandle(token, trackingHandle);
                                    }
                                    catch (InvalidOperationException)
                                    {
                                        // There is no handle at this location
                                        // We would get switching between world routines that break factory workspaces
                                        Manager.Delete(id, null);

                                        Handle oldHandle = HandleController.GetHandle(WorkspaceHandleGroup, 0, counter);
                                        if (oldHandle != null)
                                        {
                                            oldHandle.OnContentChange(AcwClientId.Empty);
                                        }
                                    }
                                }
                            }
                            // The marker is written after the loop whether or not every claim
                            // succeeded.
                            DistributedProperties.SetProperty(token, "Workspace.FactoryAssigned." + HandleController.CurrentWorldId, true, "Done");
                        }
                    }
                }
            }
        }

        void handleController_HandleWorldCopied(object sender, HandleWorldCopiedEventArgs e)
        {
            // When a world is copied, the source world's FactoryAssigned marker is copied to the
            // destination world, so the copy does not receive factory workspace copies a second
            // time; nothing is written without the lock or without a source marker.
            if (DistributedProperties.Session.IsConnected)
            {
                AcwTransactionToken token = Session.CreateScriptToken();
                using (AutoDistributedLock lck = DistributedProperties.TryGetLock(token, "Workspace.AssignFactoryLock", true, AcwLockState.ExclusiveReadWrite, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(15)))
                {
                    string factoryAssigned;
                    if (lck.Succeeded && DistributedProperties.TryGetProperty(token, "Workspace.FactoryAssigned." + e.SourceId, true, out factoryAssigned))
                    {
                        DistributedProperties.SetProperty(token, "Workspace.FactoryAssigned." + e.DestinationId, true, "Done");
                    }
                }
            }
        }

        /// <summary>
        /// Assigns some of the handles to the first free slots of the pool while keeping the order the same.
        /// </summary>
        /// <param name="titanIds">The ids of the workspaces whose handles to assign.</param>
        /// <param name="unassigned">Whether to use the unassigned handles or from group handles</param>
        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            // Null or empty input returns an empty list. Ids with no workspace are dropped, and
            // the rest are sorted by user number before QuickAssign, so the returned order follows
            // user numbers, not input order; for example ids [7, 3] with user numbers 20 and 10
            // come back as 3's handle then 7's.
            List<Handle> handles = new List<Handle>();
            if (titanIds == null || !titanIds.Any())
            {
                return handles;
            }
            foreach (int id in titanIds)
            {
                Handle tempHandle = GetHandleFromId(id);
                if (tempHandle != null)
                {
                    handles.Add(tempHandle);
                }
            }

            if (handles.Any())
            {
                handles = handles.OrderBy(x => x.UserNumber).ToList();
                handleController.QuickAssign(handles, unassigned);
            }

            return handles;
        }

        /// <summary>
        /// These properties wrap the current-view menu properties, so assigning through them
        /// updates the values shown in menus.
        /// </summary>
        public int CurrentWorkspaceId
        {
            get { return currentWorkspaceId.Value; }
            set { currentWorkspaceId.Value = value; }
        }

        public AcwUserNumber CurrentUserNumber
        {
            get { return currentUserNumber.Value; }
            set { currentUserNumber.Value = value; }
        }

        public string CurrentViewName
        {
            get { return currentViewName.Value; }
            set { currentViewName.Value = value; }
        }

        public bool CurrentViewExists
        {
            get { return currentViewExists.Value; }
            set { currentViewExists.Value = value; }
        }

        public WorkspaceHandle CurrentViewHandle
        {
            get { return currentViewHandle.Value; }
            set { currentViewHandle.Value = value; }
        }

        /// <summary>
        /// Sets the current view byt finding a workspace at the given user number.
        /// </summary>
        [MenuAction("SetCurrentViewFromUserNumber", "Recall Workspace")]
        public void SetCurrentViewFromUserNumber(AcwUserNumber userNumber)
        {
            // The search result, null when none was found, goes to SetCurrentView, which then
            // clears only CurrentViewExists.
            WorkspaceInformation space = null;
            Manager.TryGetWorkspaceByUserNumber(userNumber, out space);
            SetCurrentView(space);
        }

        /// <summary>
        /// Sets the current view from a workspace handle.
        /// </summary>
        [MenuAction("SetCurrentViewFromHandle", "Recall Workspace")]
        public void SetCurrentViewFromHandle(Handle handle)
        {
            SetCurrentView(GetWorkspace(handle));
        }

        /// <summary>
        /// For a found workspace all current-view properties are set together, with
        /// CurrentViewExists last. Example: user number 12 with no name sets CurrentViewName to
        /// "12".
        /// </summary>
        private void SetCurrentView(WorkspaceInformation space)
        {
            if (space != null)
            {
                CurrentWorkspaceId = space.Id;
                CurrentUserNumber = (AcwUserNumber)space.UserNumber;
                CurrentViewName = string.IsNullOrEmpty(space.Name) ? space.UserNumber.ToString() : space.Name;
                CurrentViewHandle = GetCreateWorkspaceHandle(space.Id);
                CurrentViewExists = true;
            }
            else
            {
                CurrentViewExists = false;
            }
        }

        /// <summary>
        /// Every cached item is a WorkspaceStateInfo, which is why the handle queries above cast
        /// GetInfo results to that type.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            return new WorkspaceStateInfo();
        }

        /// <summary>
        /// Fills the cached item with the workspace information and its filter screen numbers, then
        /// raises its update notification. A FaultException carrying TitanNotFoundException derives
        /// from CommunicationException, so its catch must come first: a missing workspace deletes
        /// the info item, while other communication errors only log a warning and leave the old
        /// values.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                WorkspaceStateInfo workspaceInfo = (WorkspaceStateInfo)info;
                workspaceInfo.Info = Manager.GetWorkspaceInformation(id);
                workspaceInfo.WorkspaceFilterScreenNumbers = Manager.GetWorkspaceFilterScreenNumbers(id);
                workspaceInfo.OnUpdated();
            }
            catch (System.ServiceModel.FaultException<TitanNotFoundException> notFound)
            {
                ExceptionManager.LogException(notFound, TraceEventType.Information);
                InfoItemDeleted(id);
            }
            catch (System.ServiceModel.CommunicationException communicationError)
            {
                ExceptionManager.LogException(communicationError, TraceEventType.Warning);
            }
            catch (Exception error)
            {
                ExceptionManager.LogException(error, TraceEventType.Error);
            }
        }

        #region Handle the filter.

        /// <summary>
        /// Sets the screens that are available for the screen filter.
        /// </summary>
        [MenuAction("SetAvailableScreensForFilter")]
        public void SetAvailableScreensForFilter(List<LoadedStackRegion> availableScreens)
        {
            // Set available screens
            this.availableScreens = availableScreens;
        }

        [MenuAction("GetScreenFilterMenuUpdatingAvailable")]
        public List<MenuItem> GetScreenFilterMenuUpdatingAvailable(List<LoadedStackRegion> availableScreens, bool hilightCurrentScreenFilterItems = true, bool includeNoFilterOption = true)
        {
            // Stores the new screen list first so the menu built next reflects it.
            SetAvailableScreensForFilter(availableScreens);
            return GetScreenFilterMenu(hilightCurrentScreenFilterItems, includeNoFilterOption);
        }

        [MenuAction("GetScreenFilterMenu")]
        public List<MenuItem> GetScreenFilterMenu(bool hilightCurrentScreenFilterItems = true, bool includeNoFilterOption = true)
        {
            // Get list of screens - no filter is an option
            IEnumerable<MenuItem> screenMenuItems = availableScreens.Select(sr => new MenuItem(sr.Id, sr.DisplayName, sr.DisplayName));

            if (includeNoFilterOption)
            {
                screenMenuItems = new MenuItem(string.Empty, "No Filter", "No Filter\n(All Screens)").ToEnumerable().Concat(screenMenuItems);
            }

            // Highlight the screen menu items in the current filter
            if (hilightCurrentScreenFilterItems)
            {
                // The Select runs lazily and sets Highlight on each item when ToList enumerates
                // it, so highlighting reflects the filter at that moment; the empty-id item is
                // highlighted when no filter is set.
                screenMenuItems = screenMenuItems.Select(mi =>
                                {
                                    mi.Highlight = FilterContainsScreen(mi.Id);
                                    return mi;
                                });
            }

            return screenMenuItems.ToList();
        }

        private bool FilterContainsScreen(string screenId)
        {
            // An empty id stands for the "No Filter" entry, which counts as contained when the
            // filter string is empty.
            if (string.IsNullOrEmpty(screenId))
            {
                return !CurrentScreenFilter.Any();
            }

            return CurrentScreenFilterList.Any(s => s == screenId);
        }

        // -- Filter handling
        [MenuAction("ToggleScreenMask")]
        public bool ToggleScreenMask(string screenId)
        {
            if (string.IsNullOrEmpty(screenId))
            {
                // Toggling 'No filter', which clears / completes the filter list
                if (CurrentScreenFilterList.Any())
                {
                    // There is a filter, clear it
                    CurrentScreenFilterList = Enumerable.Empty<string>();
                    
                    return true;
                }

                // There is no filter, complete
                CurrentScreenFilterList = availableScreens.Select(s => s.Id);

                return false;
            }

            if (FilterContainsScreen(screenId))
            {
                // The lazy Where over the old list is enumerated inside the setter before
                // CurrentScreenFilter changes, so it reads the previous value.
                CurrentScreenFilterList = CurrentScreenFilterList.Where(s => s != screenId);

                return false;
            }

            CurrentScreenFilterList = CurrentScreenFilterList.Concat(screenId.ToEnumerable());
            
            return true;
        }

        public RecallPosition RecallPosition
        {
            get
            {
                return recallPosition.Value;
            }
            set
            {
                recallPosition.Value = value;
            }
        }

        public string CurrentScreenFilter
        {
            get
            {
                return currentScreenFilter.Value;
            }
            set
            {
                currentScreenFilter.Value = value;
            }
        }

        /// <summary>
        /// The getter splits the stored string and returns an empty sequence for no filter; the
        /// setter trims entries and drops empty ones before joining. Example: [" A", "", "B"] is
        /// stored as "A;B".
        /// </summary>
        protected IEnumerable<string> CurrentScreenFilterList
        {
            get
            {
                if (string.IsNullOrEmpty(CurrentScreenFilter))
                {
                    return Enumerable.Empty<string>();
                }
                return ActionParameter.SplitStringList(CurrentScreenFilter);
            }
            set
            {
                CurrentScreenFilter = string.Join(";", value.Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)));
            }
        }

        [MenuAction("GetLastSelectedTargetStackRegions")]
        public string GetLastSelectedTargetStackRegions()
        {
            // Returns an empty string when no selection has been recorded yet.
            return string.Join(";", LastSelectedHandleTargetStackRegions ?? Enumerable.Empty<string>());
        }

        [MenuAction("WorkspaceHasSingleScreenFilter")]
        public bool WorkspaceHasSingleScreenFilter(Handle handle)
        {
            // True only when the workspace's recall filter has exactly one entry.
            WorkspaceInformation workspaceInformation = Manager.GetWorkspaceInformation((handle as WorkspaceHandle).Id);

            if (workspaceInformation.RecallFilter.Count == 1)
            {
                return true;
            }

            return false;
        }

        [MenuAction("CurrentScreenFilterHasSingleScreenSelected")]
        public bool CurrentScreenFilterHasSingleScreenSelected()
        {
            // True only when the current filter lists exactly one screen id.
            if (CurrentScreenFilterList.Count() == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Use to check if the handle was the last as the engine is not yet capable of informing us about the last selected
        /// </summary>
        [MenuAction("HandleIsTheLastSelected")]
        public bool HandleIsTheLastSelected(Handle handle)
        {
            // Matches on group and index only; the page is not stored or compared.
            if (handle.Group == lastSelectedHandleGroup && handle.Index == lastSelectedHandleIndex)
            {
                return true;
            }

            return false;
        }

        [MenuAction("SetLastSelectedWorkspaceHandle")]
        public void SetLastSelectedWorkspaceHandle(string group, int index, IEnumerable<string> targetStackRegions)
        {
            // A null region list is stored as an empty sequence, so readers never see null after
            // this call.
            lastSelectedHandleGroup = group;
            lastSelectedHandleIndex = index;
            LastSelectedHandleTargetStackRegions = targetStackRegions ?? Enumerable.Empty<string>();
        }

        #endregion

        #region Record Workspace Commands (MA-Dependent)

        [MenuAction("Record", "Record Workspace")]
        public void Record(Handle handle, string name, int icon, bool visibleOnly, bool removeOthers, string recallFilter, RecallPosition recallPosition)
        {
            // Starts the user number search from CurrentUserNumber.
            Record(handle, CurrentUserNumber, name, icon, visibleOnly, removeOthers, recallFilter, recallPosition);
        }

        [MenuAction("RecordHandleWithUserNumber", "Record Workspace")]
        public void Record(Handle handle, AcwUserNumber userNumber, string name, int icon, bool visibleOnly, bool removeOthers, string recallFilter, RecallPosition recallPosition)
        {
            // Silently does nothing when the handle's group does not accept workspace handles or
            // the slot is occupied.
            if (!HandleController.IsAllowedGroup<WorkspaceHandle>(handle.Group))
            {
                return;
            }

            if (!HandleController.Vacant(handle))
            {
                return;
            }

            // The requested number is replaced by whatever the manager returns as the next free
            // number from it, so recording never fails on a taken user number.
            AcwUserNumber usableUserNumber = GetNextFreeUserNumber(handle, userNumber);

            AcwTransactionToken token = this.Session.CreateScriptToken();
            int Id = CreateWorkspace(usableUserNumber, name, icon, visibleOnly, removeOthers, recallFilter, recallPosition);

            // The new workspace is claimed into the same group, page and index as the target
            // handle.
            HandleController.ClaimHandle(token, new WorkspaceHandle(handle.Group, handle.Page, handle.Index, Id));
        }

        [MenuAction("RecordByUserNumber", "Record Workspace")]
        public void RecordByUserNumber(AcwUserNumber userNumber, string name, bool visibleOnly, bool removeOthers, string recallFilter, RecallPosition recallPosition)
        {
            // Only a single-part user number that is still free is recorded; anything else does
            // nothing. The new workspace gets icon 0 and an Unassigned handle.
            if (userNumber.Length == 1 && Manager.IsUserNumberFree(userNumber[0]))
            {
                int workspaceId = CreateWorkspace(userNumber, name, icon: 0, visibleOnly: visibleOnly, removeOthers: removeOthers, recallFilter: recallFilter, recallPosition: recallPosition);
                GetCreateWorkspaceHandle(workspaceId);
            }
        }

        /// <summary>
        /// Creates a workspace and returns its id.
        /// </summary>
        public int CreateWorkspace(AcwUserNumber userNumber, string name, int icon, bool visibleOnly, bool removeOthers, string recallFilter = "", RecallPosition recallPosition = RecallPosition.WhereSelected)
        {
            // An empty user number is passed to the manager as 0; the name and icon are set after
            // the workspace has been recorded.
            int Id = Manager.RecordWorkspace(visibleOnly, removeOthers, userNumber.IsEmpty ? 0 : (int)userNumber, recallFilter, recallPosition);
            Manager.SetName(Id, name);
            Manager.SetIcon(Id, icon);

            return Id;
        }

        public void DeleteWorkspace(int workspaceId)
        {
            // Ids of 0 or below are ignored, and the delete runs without a token.
            if (workspaceId > 0)
            {
                Manager.Delete(workspaceId, null);
            }
        }

        [MenuAction("RecordReplaceByHandle", "Replace Workspace")]
        public void RecordReplaceByHandle(Handle handle, string name, bool visibleOnly, bool removeOthers, string recallFilter, RecallPosition recallPosition)
        {
            // A new user number is searched from CurrentUserNumber; a non-workspace handle becomes
            // null and ReplaceHandle then does nothing.
            AcwUserNumber userNumber = GetNextFreeUserNumber(handle, CurrentUserNumber);

            ReplaceHandle(this.Session.CreateScriptToken(), handle as WorkspaceHandle, userNumber, name, visibleOnly, removeOthers, recallFilter, recallPosition);
        }

        [MenuAction("RecordReplaceByUserNumber", "Replace Workspace")]
        public void RecordReplaceByUserNumber(AcwUserNumber userNumber, string name, bool visibleOnly, bool removeOthers, string recallFilter, RecallPosition recallPosition)
        {
            // Replaces the workspace holding this user number when one exists; otherwise records a
            // new one, which still requires a free single-part number.
            WorkspaceHandle Handle = (WorkspaceHandle)GetHandleFromUserNumber(userNumber);
            AcwTransactionToken token = Session.CreateScriptToken();
            if (Handle != null)
            {
                ReplaceHandle(token, Handle, userNumber, name, visibleOnly, removeOthers, recallFilter, recallPosition);
            }
            else
            {
                RecordByUserNumber(userNumber, name, visibleOnly, removeOthers, recallFilter, recallPosition);
            }
        }

        /// <summary>
        /// Legend, icon and custom halo are read before Delete, since deleting removes the
        /// workspace they come from, and are applied to the new workspace. The new workspace is
        /// claimed back into the old slot unless the old handle was Unassigned, looking it up by
        /// the user number just recorded.
        /// </summary>
        private void ReplaceHandle(AcwTransactionToken token, WorkspaceHandle handle, AcwUserNumber userNumber, string name, bool visibleOnly, bool removeOthers, string recallFilter, RecallPosition recallPosition)
        {
            if (handle == null)
            {
                return;
            }
            // If the name is not set we use the previous legend value
            if (string.IsNullOrEmpty(name))
            {
                name = handle.Legend;
            }

            // Find the old icon and clone it
            int icon = handle.IconId;

            // Find the old halo and clone it
            AcwColour halo = GetHaloColour(handle, HandleHaloView.Custom);

            // Delete the old handle
            Delete(token, handle.ToEnumerable());

            int workspaceId = CreateWorkspace(userNumber, name, icon, visibleOnly, removeOthers, recallFilter, recallPosition);
            Manager.SetHalo(workspaceId, halo);
            if (handle != null && handle.Group != "Unassigned")
            {
                WorkspaceInformation info;
                Manager.TryGetWorkspaceByUserNumber(userNumber, out info);
                HandleController.ClaimHandle(token, new WorkspaceHandle(handle.Group, handle.Page, handle.Index, info.Id));
            }
        }

        [MenuAction("Record.SetFreeUserNumber", typeof(StringHandler))]
        public void SetToFreeWorkspaceUserNumber(string propertyId)
        {
            // Writes the next free user number, searched from CurrentUserNumber, into the given
            // menu property.
            Provider.SetProperty(propertyId, (AcwUserNumber)Manager.GetNextFreeUserNumber((int)CurrentUserNumber));
        }

        #endregion

        #region Recall commands

        [MenuAction("Apply", "Recall Workspace")]
        public void Apply(Handle handle)
        {
            // Does nothing for non-workspace handles or ids without a workspace; null regions
            // leave the choice of screens to the manager.
            WorkspaceHandle workspaceHandle = handle as WorkspaceHandle;
            if (workspaceHandle != null && Manager.WorkspaceExists(workspaceHandle.Id))
            {
                Manager.ApplyWorkspace(workspaceHandle.Id, false, null);
            }
        }

        [MenuAction("ApplyAtScreen")]
        public void ApplyAtScreen(Handle handle, string regionId)
        {
            // Same as Apply but restricted to the one given stack region id.
            WorkspaceHandle workspaceHandle = handle as WorkspaceHandle;
            if (workspaceHandle != null && Manager.WorkspaceExists(workspaceHandle.Id))
            {
                Manager.ApplyWorkspace(workspaceHandle.Id, false, regionId.ToEnumerable());
            }
        }

        [MenuAction("ApplyWorkspaceById", "Recall Workspace", true)]
        public void ApplyWorkspaceById(int id)
        {
            // Passes the id straight to the manager without checking that the workspace exists.
            Manager.ApplyWorkspace(id, false, null);
        }

        #endregion

        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            // Workspace handles cannot be turned into another handle type; every call throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
