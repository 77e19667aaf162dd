/*
 * Exposes the workspaces held by a WorkspaceManager as handles that menus and the handle system
 * can record, recall, copy, rename and renumber. Each workspace id maps to a WorkspaceHandle
 * through a TitanToHandleMap, and a workspace with no mapped handle gets one on demand in the
 * "FactoryContent" group if it is a factory workspace or the "Unassigned" group otherwise. Manager
 * change events refresh the cached WorkspaceStateInfo for the changed id, and handle-world copies
 * carry the factory-assigned marker over to the new world. Loading reads a shutdown workspace id
 * and the manager state, then migrates old ids and restores that workspace. Synchronising creates
 * handles for every workspace and, guarded by a distributed lock and a per-world marker, copies
 * named factory workspaces onto real handles.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Xml;
    using System.Xml.XPath;

    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.DistributedProperties;
    using Weltezo.Acw.Titan.Show;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.Action;
    using Weltezo.Titan.Controllers.DistributedProperties;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Session;
    using Weltezo.Titan.Controllers.Workspace;

    [MenuProviderAttribute("Workspace")]
    public class VduController : InfoController<int>, IHandleFunctionProvider
    {
        /// <summary>
        /// Group used for factory workspaces that name no handle group of their own; they fill page
        /// 0 from index 0 upward.
        /// </summary>
        private const string WorkspaceHandleGroup = "Workspaces";

        /// <summary>
        /// Held by SynchroniseHandlesWithTitan and both Load overloads, so these manager sequences
        /// do not interleave with each other.
        /// </summary>
        protected object managerLock = new object();
        private HandleController handleController;
        private bool disposed;

        public HandleController HandleController
        {
            get
            {
                return this.handleController;
            }

            // Detaches the world-copied handler from the old controller before attaching it to the
            // new one. Assigning the same controller again therefore leaves a single subscription,
            // and assigning null just detaches.
            set
            {
                if (this.handleController != null)
                {
                    this.handleController.HandleWorldCopied -= this.handleController_HandleWorldCopied;
                }

                this.handleController = value;

                if (this.handleController != null)
                {
                    this.handleController.HandleWorldCopied += this.handleController_HandleWorldCopied;
                }
            }
        }

        private IconController Icons { get; set; }

        protected DistributedPropertiesController DistributedProperties { get; set; }

        /// <summary>
        /// Starts at -1 and only gets a real workspace id when SetCurrentView is given an existing
        /// workspace.
        /// </summary>
        [MenuPropertyAttribute("CurrentViewId", false)]
        private readonly MenuProperty<int> currentWorkspaceId = new MenuProperty<int>(-1);

        /// <summary>
        /// Starts at user number 1; Record and RecordReplaceByHandle search for the next free
        /// number from this value.
        /// </summary>
        [MenuPropertyAttribute("CurrentUserNumber", false)]
        private readonly MenuProperty<AcwUserNumber> currentUserNumber = new MenuProperty<AcwUserNumber>((AcwUserNumber)1);

        [MenuPropertyAttribute("CurrentViewName", false)]
        private readonly MenuProperty<string> currentViewName = new MenuProperty<string>(string.Empty);

        [MenuPropertyAttribute("CurrentViewExists", false)]
        private readonly MenuProperty<bool> currentViewExists = new MenuProperty<bool>(false);

        [MenuPropertyAttribute("CurrentViewHandle", false)]
        private readonly MenuProperty<WorkspaceHandle> currentViewHandle = new MenuProperty<WorkspaceHandle>(null);

        /// <summary>
        /// The order matters: the handle map and Manager must exist before Reset runs, because
        /// Reset clears the map and resets the manager. Registering as the actions controller for
        /// WorkspaceHandle routes handle operations on workspaces to this class.
        /// </summary>
        public VduController(HandleController controller, WorkspaceManager workspaceManager, IconController icons, DistributedPropertiesController distributedProperties)
            : base(true)
        {
            this.Icons = icons;
            this.DistributedProperties = distributedProperties;

            this.IdToHandleMap = new TitanToHandleMap<WorkspaceHandle>(controller);

            this.HandleController = controller;
            this.Manager = workspaceManager;
            controller.RegisterHandleActionsController(typeof(WorkspaceHandle), this);

            this.RegisterInterfaces();
            this.Reset();
        }

        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {
            // no-op
        }

        /// <summary>
        /// Brings the manager up to date with Titan and then makes sure every workspace and every
        /// factory workspace has a handle. Ordinary workspaces also get their state info refreshed
        /// in the background. The system token created here is the one the factory-assignment step
        /// uses for its copies and claims.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            lock (this.managerLock)
            {
                this.Manager.SyncroniseWithTitan();
                var token = this.Session.CreateScriptToken("Synchronise Workspaces");
                token.System = true;
                foreach (var spaceId in this.Manager.GetAllWorkspaces())
                {
                    this.GetCreateWorkspaceHandle(spaceId);
                    this.UpdateInfoItemAsync(spaceId);
                }

                foreach (var spaceInfo in this.Manager.GetFactoryWorkspaces())
                {
                    this.GetCreateWorkspaceHandle(spaceInfo.Id);
                }

                this.AssignFactoryWorkspacesToHandles(token);
            }
        }

        public override string XmlNodeName
        {
            get
            {
                return "vduController";
            }
        }

        /// <summary>
        /// Only the shutdown workspace id is written. UpdateShutdownWorkspace runs before the
        /// element opens, and the finally closes the element even if the attribute write throws.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            int shutdownSpaceId = this.Manager.UpdateShutdownWorkspace();

            writer.WriteStartElement(this.XmlNodeName);
            try
            {
                writer.WriteAttributeString("shutdownSpaceId", shutdownSpaceId.ToString());
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Resets the saved shutdown id to 0 first, so a missing or unparsable attribute leaves 0
        /// rather than a value from an earlier load. titanUpdated is true only when a
        /// workspaceManager child was loaded. Any failure, including one from migration, is
        /// rethrown wrapped in an ObvolinLoadShowException.
        /// </summary>
        public override void Load(XmlNode node, out bool titanUpdated)
        {
            lock (this.managerLock)
            {
                this.loadedShutdownWorkspaceId = 0;

                titanUpdated = false;

                try
                {
                    var token = this.Session.CreateScriptToken("Load Workspace");

                    var shutdownIdAttribute = node.SelectSingleNode("@shutdownSpaceId");

                    if (shutdownIdAttribute != null)
                    {
                        // A value that does not parse sets the field to 0, the same result as a
                        // missing attribute.
                        int.TryParse(shutdownIdAttribute.Value, out this.loadedShutdownWorkspaceId);
                    }

                    var managerNode = node.SelectSingleNode("workspaceManager");

                    if (managerNode != null)
                    {
                        this.Manager.Load(managerNode.CreateNavigator(), this.Provider);
                        // Migration must follow Manager.Load, because it checks which workspaces
                        // exist and uses the manager's migrated-id table.
                        this.MigrateFromOldShows(token);
                        titanUpdated = true;
                    }
                }
                catch (Exception e)
                {
                    ObvolinLoadShowException loadException = new ObvolinLoadShowException("Error loading VDU controller", e);
                    throw loadException;
                }
            }
        }

        private ITitanSession session;

        public ITitanSession Session
        {
            get
            {
                return this.session;
            }

            set
            {
                this.session = value;
            }
        }

        /// <summary>
        /// First pass: a handle whose TitanId is 65000 or more and has no matching workspace has a
        /// source id computed from it. If that source id is not a factory workspace, 1000 is added.
        /// Example: TitanId 65003 gives -3, which is not a factory id, so the code tries 997. If a
        /// factory workspace is found, it is copied and the handle is moved to the copy's id.
        /// Second pass: every old-to-new pair the manager reports as migrated is applied the same
        /// way.
        /// </summary>
        private void MigrateFromOldShows(AcwTransactionToken token)
        {
            // ToList snapshots the handles, because ChangeHandleId releases and claims handles
            // while the loop is still running.
            foreach (var space in this.IdToHandleMap.AllHandles.ToList())
            {
                if (space.TitanId >= 65000 && !this.Manager.WorkspaceExists(space.TitanId))
                {
                    // ensure the factory flag is on so that +1000 only handles factories
                    int sourceId = space.TitanId * -1 + 65000;
                    if (!this.Manager.IsFactoryWorkspace(sourceId))
                    {
                        sourceId += 1000;
                    }

                    if (this.Manager.IsFactoryWorkspace(sourceId))
                    {
                        var info = this.Manager.GetWorkspaceInformation(sourceId) as FactoryWorkspaceInformation;
                        if (info != null)
                        {
                            int newId = this.Manager.CopyWorkspace(info, token);
                            this.ChangeHandleId(space.TitanId, newId, token);
                        }
                    }
                }
            }

            // if there were migrated ids then go ahead and change them over
            foreach (var space in this.Manager.GetMigratedIds())
            {
                this.ChangeHandleId(space.Key, space.Value, token);
            }
        }

        /// <summary>
        /// A handle cannot change its id in place, so the old one is released and a new handle is
        /// claimed in the same group, page and index. Properties are copied before the claim, so
        /// the new handle starts with the old legend, icon and so on.
        /// </summary>
        private void ChangeHandleId(int oldId, int newId, AcwTransactionToken token)
        {
            WorkspaceHandle handle = null;

            if (this.IdToHandleMap.TryGetValue(oldId, out handle))
            {
                this.HandleController.ReleaseHandle(token, handle);

                var newHandle = new WorkspaceHandle(handle.Group, handle.Page, handle.Index, newId);
                newHandle.Controller = this.handleController;
                newHandle.CopyProperties(handle);
                this.HandleController.ClaimHandle(token, newHandle);
            }

            // no need to touch the handle if the handle doesn't exist
        }

        /// <summary>
        /// Carries the shutdown id read by Load(XmlNode, ...) over to Load(XmlDocument, ...), which
        /// restores it.
        /// </summary>
        private int loadedShutdownWorkspaceId;

        /// <summary>
        /// Runs only when the base load succeeds. An empty document means no file, and only a
        /// NewShow then applies the default workspace. A non-empty document restores the shutdown
        /// workspace id read earlier (0 if none was read).
        /// </summary>
        public override bool Load(XmlDocument doc, NewShowInformation info, out bool titanUpdated)
        {
            lock (this.managerLock)
            {
                bool success = base.Load(doc, info, out titanUpdated);

                if (success)
                {
                    if (doc.OuterXml.Length == 0)
                    {
                        // no file specified
                        if (info.NewShowType == AcwNewShowType.NewShow)
                        {
                            this.Manager.ApplyDefaultWorkspace();
                        }
                    }
                    else
                    {
                        this.Manager.RestoreShutdownSpace(this.loadedShutdownWorkspaceId);
                    }
                }

                return success;
            }
        }

        /// <summary>
        /// Clears the handle map before resetting the manager, so no handle keeps pointing at a
        /// workspace the reset removed.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.IdToHandleMap.Clear();
            this.Manager.Reset();
            this.RefreshProperties();
        }

        /// <summary>
        /// The map is refreshed before synchronising, so GetCreateWorkspaceHandle finds handles
        /// that already exist instead of creating duplicates in Unassigned or FactoryContent.
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();
            this.IdToHandleMap.Refresh();
            this.SynchroniseHandlesWithTitan(null);
        }

        /// <summary>
        /// Setting IdToHandleMap to null disposes the current map through the property setter. The
        /// disposed flag and the base call run in the finally, so they happen even if that disposal
        /// throws.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !this.disposed)
                {
                    // Dispose resources
                    this.IdToHandleMap = null;
                }
            }
            finally
            {
                this.disposed = true;
                base.Dispose(disposing);
            }
        }

        private WorkspaceManager manager;

        public WorkspaceManager Manager
        {
            get
            {
                return this.manager;
            }

            // The equality check skips the event swap when the same manager is assigned again,
            // which avoids a second subscription.
            set
            {
                if (this.manager != value)
                {
                    if (this.manager != null)
                    {
                        this.manager.WorkspaceChanged -= this.manager_WorkpaceChanged;
                    }

                    this.manager = value;

                    if (this.manager != null)
                    {
                        this.manager.WorkspaceChanged += this.manager_WorkpaceChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Each WorkspaceChanged event refreshes only the info item for the id it carries.
        /// </summary>
        private void manager_WorkpaceChanged(object sender, EventArgs<int> e)
        {
            this.UpdateInfoItemAsync(e.Data);
        }

        private TitanToHandleMap<WorkspaceHandle> idToHandleMap;

        private TitanToHandleMap<WorkspaceHandle> IdToHandleMap
        {
            get
            {
                return this.idToHandleMap;
            }

            // Replacing the map always disposes the previous one first, so setting null both
            // detaches and disposes it.
            set
            {
                if (this.idToHandleMap != null)
                {
                    this.idToHandleMap.Dispose();
                }

                this.idToHandleMap = value;
            }
        }

        /// <summary>
        /// Each stream is closed right after its load attempt, including when its root element is
        /// missing. A null entry is passed on and only logged.
        /// </summary>
        public void LoadFactoryWorkspaces(List<Stream> xmlWorkspaces)
        {
            var token = this.Session.CreateScriptToken("Load Workspaces");

            foreach (Stream workspaceXml in xmlWorkspaces)
            {
                this.LoadFactoryWorkspaces(workspaceXml, token);
                if (workspaceXml != null)
                {
                    workspaceXml.Close();
                }
            }
        }

        /// <summary>
        /// DTDs are ignored and no resolver is set, so the document reads without fetching external
        /// entities. After each successful stream the handles are re-synchronised, which runs
        /// factory assignment with that sync's own token.
        /// </summary>
        private void LoadFactoryWorkspaces(Stream workspaceXml, AcwTransactionToken token)
        {
            if (workspaceXml != null)
            {
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                XPathDocument doc;
                using (XmlReader reader = XmlReader.Create(workspaceXml, settings))
                {
                    doc = new XPathDocument(reader);
                }

                XPathNavigator root = doc.CreateNavigator().SelectSingleNode("/weltezo.workspaces");

                // A stream without a weltezo.workspaces root is skipped with a console note, and
                // the other streams still load.
                if (root == null)
                {
                    Console.WriteLine("Workspace root node not found in one of the streams.");
                    return;
                }

                this.Manager.LoadFactoryWorkspaces(root, this.Provider, token);
                this.SynchroniseHandlesWithTitan(null);
            }
            else
            {
                Console.WriteLine("For some reason one of the streams is null.");
            }
        }

        /// <summary>
        /// Does nothing unless the handle's group is one of the allowed workspace groups and the
        /// slot is vacant. The new workspace takes the next free user number searched from
        /// CurrentUserNumber, and a handle for it is claimed at the same group, page and index.
        /// </summary>
        [MenuActionAttribute("Record", "Record Workspace", false)]
        public void Record(Handle handle, string name, int icon, bool visibleOnly, bool removeOthers)
        {
            if (this.IsAllowedGroup(null, handle.Group) && this.HandleController.Vacant(handle))
            {
                AcwTransactionToken token = this.Session.CreateScriptToken(null);
                AcwUserNumber userNumber = this.GetNextFreeUserNumber(handle, this.CurrentUserNumber);
                int id = this.CreateWorkspace(userNumber, name, icon, visibleOnly, removeOthers);

                this.HandleController.ClaimHandle(token, new WorkspaceHandle(handle.Group, handle.Page, handle.Index, id));
            }
        }

        /// <summary>
        /// Needs exactly one user number component that is still free. Otherwise nothing is
        /// recorded. The handle then comes from GetCreateWorkspaceHandle, so it lands in Unassigned
        /// rather than on a page.
        /// </summary>
        [MenuActionAttribute("RecordByUserNumber", "Record Workspace", false)]
        public void RecordByUserNumber(AcwUserNumber userNumber, string name, bool visibleOnly, bool removeOthers)
        {
            // recording by user number only records to the null handle group
            if (userNumber.Length == 1 && this.Manager.IsUserNumberFree(userNumber[0]))
            {
                int id = this.CreateWorkspace(userNumber, name, 0, visibleOnly, removeOthers);
                this.GetCreateWorkspaceHandle(id);
            }
        }

        /// <summary>
        /// An empty user number is sent to the manager as 0. Name and icon are applied after the
        /// record call, once the id exists.
        /// </summary>
        public int CreateWorkspace(AcwUserNumber userNumber, string name, int icon, bool visibleOnly, bool removeOthers)
        {
            int id = this.Manager.RecordWorkspace(visibleOnly, removeOthers, userNumber.IsEmpty ? 0 : (int)userNumber);
            this.Manager.SetName(id, name);
            this.Manager.SetIcon(id, icon);
            return id;
        }

        /// <summary>
        /// Ids of zero or less are ignored. Deletion runs with no token, and the handle is left
        /// alone (compare Delete(token, handle)).
        /// </summary>
        public void DeleteWorkspace(int workspaceId)
        {
            if (workspaceId > 0)
            {
                this.Manager.Delete(workspaceId, null);
            }
        }

        /// <summary>
        /// A handle that is not a WorkspaceHandle reaches ReplaceHandle as null and nothing
        /// happens.
        /// </summary>
        [MenuActionAttribute("RecordReplaceByHandle", "Replace Workspace", false)]
        public void RecordReplaceByHandle(Handle handle, string name, bool visibleOnly, bool removeOthers)
        {
            AcwUserNumber userNumber = this.GetNextFreeUserNumber(handle, this.CurrentUserNumber);
            this.ReplaceHandle(this.Session.CreateScriptToken(null), handle as WorkspaceHandle, userNumber, name, visibleOnly, removeOthers);
        }

        /// <summary>
        /// Replaces the workspace already holding this user number. If none holds it, this falls
        /// back to a plain RecordByUserNumber with the same arguments.
        /// </summary>
        [MenuActionAttribute("RecordReplaceByUserNumber", "Replace Workspace", false)]
        public void RecordReplaceByUserNumber(AcwUserNumber userNumber, string name, bool visibleOnly, bool removeOthers)
        {
            var handle = (WorkspaceHandle)this.GetHandleFromUserNumber(userNumber);
            var token = this.Session.CreateScriptToken(null);
            if (handle != null)
            {
                this.ReplaceHandle(token, handle, userNumber, name, visibleOnly, removeOthers);
            }
            else
            {
                this.RecordByUserNumber(userNumber, name, visibleOnly, removeOthers);
            }
        }

        /// <summary>
        /// Captures the legend (used when no name is given), icon and custom halo before Delete,
        /// because the old workspace's info is gone afterwards. The new workspace gets them back.
        /// Outside the Unassigned group, the new workspace is looked up by its user number and
        /// claimed in the old handle's slot.
        /// </summary>
        private void ReplaceHandle(AcwTransactionToken token, WorkspaceHandle handle, AcwUserNumber userNumber, string name, bool visibleOnly, bool removeOthers)
        {
            if (handle == null)
            {
                return;
            }
            // take the name off the old handle if new name is empty
            if (string.IsNullOrEmpty(name))
            {
                name = handle.Legend;
            }

            int icon = handle.IconId;

            // Read with HandleHaloView.Custom, so the halo reapplied is the custom one kept for
            // the workspace.
            AcwColour halo = this.GetHaloColour(handle, HandleHaloView.Custom);
            this.Delete(token, handle);
            int id = this.CreateWorkspace(userNumber, name, icon, visibleOnly, removeOthers);
            this.Manager.SetHalo(id, halo);

            if (handle != null && handle.Group != "Unassigned")
            {
                WorkspaceInformation space;
                this.Manager.TryGetWorkspaceByUserNumber(userNumber, out space);
                this.HandleController.ClaimHandle(token, new WorkspaceHandle(handle.Group, handle.Page, handle.Index, space.Id));
            }
        }

        /// <summary>
        /// Writes the next free user number, searched from CurrentUserNumber, into the menu
        /// property named by propertyId.
        /// </summary>
        [MenuActionAttribute("Record.SetFreeUserNumber", typeof(StringHandler), null, false)]
        public void SetToFreeWorkspaceUserNumber(string propertyId)
        {
            this.Provider.SetProperty(propertyId, (AcwUserNumber)this.Manager.GetNextFreeUserNumber((int)this.CurrentUserNumber));
        }

        /// <summary>
        /// Recalls a workspace only when the handle is a WorkspaceHandle whose id still exists; any
        /// other handle is ignored.
        /// </summary>
        [MenuActionAttribute("Apply", "Recall Workspace", false)]
        public void Apply(Handle handle)
        {
            WorkspaceHandle workspaceHandle = handle as WorkspaceHandle;
            if (workspaceHandle != null && this.Manager.WorkspaceExists(workspaceHandle.Id))
            {
                this.Manager.ApplyWorkspace(workspaceHandle.Id);
            }
        }

        /// <summary>
        /// Unlike Apply, this passes the id straight to the manager with no existence check.
        /// </summary>
        [MenuActionAttribute("ApplyWorkspaceById", "Recall Workspace", true)]
        public void ApplyWorkspaceById(int id)
        {
            this.Manager.ApplyWorkspace(id);
        }

        /// <summary>
        /// Returns null for non-workspace handles and for ids the manager no longer has. The Set*
        /// methods rely on this null to become no-ops.
        /// </summary>
        private WorkspaceInformation GetWorkspace(Handle handle)
        {
            WorkspaceHandle workspaceHandle = handle as WorkspaceHandle;
            WorkspaceInformation space = null;
            if (workspaceHandle != null && this.Manager.WorkspaceExists(workspaceHandle.Id))
            {
                space = this.Manager.GetWorkspaceInformation(workspaceHandle.Id);
            }

            return space;
        }

        /// <summary>
        /// Reads from the cached info items, not the manager. The cast throws for a handle that is
        /// not a WorkspaceHandle.
        /// </summary>
        public StateInfo GetInfo(Handle handle)
        {
            return this.GetInfoItem(((WorkspaceHandle)handle).Id);
        }

        public void RegisterInfoClient(object client, Handle handle)
        {
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
        }

        /// <summary>
        /// Example with user number 5: with no name, both forms give "Workspace 5". Named "Stage",
        /// the short form gives "Stage" and the long form "Workspace 5 'Stage'". An unknown
        /// workspace gives "Workspace".
        /// </summary>
        public string GetDescription(Handle handle, bool shortLegend)
        {
            WorkspaceInformation space = this.GetWorkspace(handle);

            if (space != null)
            {
                if (shortLegend)
                {
                    return string.IsNullOrEmpty(space.Name)
                        ? string.Format("Workspace {0}", space.UserNumber)
                        : space.Name;
                }
                else
                {
                    return string.IsNullOrEmpty(space.Name)
                        ? string.Format("Workspace {0}", space.UserNumber)
                        : string.Format("Workspace {0} '{1}'", space.UserNumber, space.Name);
                }
            }

            return "Workspace";
        }

        /// <summary>
        /// The finally releases the handle even if the manager delete throws, and then asks for a
        /// handle for the same id again, which creates one only if the manager still reports that
        /// workspace.
        /// </summary>
        public void Delete(AcwTransactionToken token, Handle handle)
        {
            try
            {
                this.Manager.Delete(((WorkspaceHandle)handle).Id, token);
            }
            finally
            {
                this.HandleController.ReleaseHandle(token, handle);
                this.GetCreateWorkspaceHandle(((WorkspaceHandle)handle).Id);
            }
        }

        /// <summary>
        /// Copies the workspace and claims the copy at the destination. Titan faults come back as a
        /// menu error report, and handles of other types are ignored.
        /// </summary>
        public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
        {
            WorkspaceHandle handle = srcHandle as WorkspaceHandle;
            if (handle != null)
            {
                try
                {
                    int id = this.Manager.CopyWorkspace(handle.Id, token);
                    WorkspaceHandle newHandle = new WorkspaceHandle(destGroup, destPage, destIndex, id);
                    this.HandleController.ClaimHandle(token, newHandle);

                    // claim handle then copy properties (to prevent legend overwrite)
                    newHandle.CopyProperties(handle);
                }
                catch (FaultException<TitanException> fe)
                {
                    throw new ObvolinMenuErrorReportException("Unable to copy Workspace.", fe);
                }
            }
        }

        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            this.HandleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
        }

        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
        }

        /// <summary>
        /// Read on each call, so changes to the global property take effect at once.
        /// </summary>
        private string AllowedHandleGroups
        {
            get
            {
                return this.Provider.GetPropertyString("Global.WorkspaceHandleGroups");
            }
        }

        /// <summary>
        /// Null or empty group names are rejected here, before the list lookup runs.
        /// </summary>
        [MenuActionAttribute("IsAllowedGroup", typeof(TestStringHandler), null, false)]
        public bool IsAllowedGroup(string group)
        {
            if (string.IsNullOrEmpty(group))
            {
                return false;
            }

            return this.IsAllowedGroup(null, group);
        }

        /// <summary>
        /// Matches the whole group name against the split list of allowed groups. The handle
        /// argument plays no part.
        /// </summary>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            return ActionParameter.SplitStringList(this.AllowedHandleGroups, true).Contains(group);
        }

        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            WorkspaceInformation space = this.GetWorkspace(handle);
            if (space != null)
            {
                this.Manager.SetName(space.Id, newLegend);
            }
        }

        /// <summary>
        /// Returns an empty string when there is no info item, no workspace info or no name.
        /// </summary>
        public string GetLegend(Handle handle)
        {
            WorkspaceStateInfo info = (WorkspaceStateInfo)this.GetInfo(handle);

            return (info != null && info.Info != null && info.Info.Name != null) ? info.Info.Name : string.Empty;
        }

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            WorkspaceInformation space = this.GetWorkspace(handle);
            if (space != null)
            {
                this.Manager.SetIcon(space.Id, iconId);
            }
        }

        /// <summary>
        /// Falls back to icon 0 when no workspace info is cached.
        /// </summary>
        public int GetIconId(Handle handle)
        {
            WorkspaceStateInfo info = (WorkspaceStateInfo)this.GetInfo(handle);

            return info != null && info.Info != null
                ? info.Info.Icon
                : 0;
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            WorkspaceInformation space = this.GetWorkspace(handle);
            if (space != null)
            {
                this.Manager.SetHalo(space.Id, newHalo);
            }
        }

        /// <summary>
        /// Uses a safe cast, so a missing or mistyped info item yields AcwColour.Empty instead of
        /// throwing.
        /// </summary>
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            WorkspaceStateInfo info = this.GetInfo(handle) as WorkspaceStateInfo;

            return info != null && info.Info != null
                ? haloView.GetDisplayHalo(info.Info.Halo, AcwColour.Empty)
                : AcwColour.Empty;
        }

        /// <summary>
        /// Returns -1 as the user number when no workspace info is cached.
        /// </summary>
        public AcwUserNumber GetUserNumber(Handle handle)
        {
            WorkspaceStateInfo info = (WorkspaceStateInfo)this.GetInfo(handle);

            return info != null && info.Info != null
                ? (AcwUserNumber)info.Info.UserNumber
                : (AcwUserNumber)(-1);
        }

        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            return this.Manager.IsUserNumberFree((int)userNumber);
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return (AcwUserNumber)this.Manager.GetNextFreeUserNumber((int)start);
        }

        public bool CanSetUserNumber
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The handle must be a WorkspaceHandle. Other handle types fail on the id access.
        /// </summary>
        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            WorkspaceHandle wsHandle = handle as WorkspaceHandle;
            this.Manager.SetUserNumber(wsHandle.Id, (int)userNumber);
        }

        /// <summary>
        /// The whole id-to-number map goes to the manager in one call, and the handles argument is
        /// not consulted.
        /// </summary>
        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            this.Manager.SetUserNumbers(token, idToUserNumber);
        }

        /// <summary>
        /// Keys are workspace ids. Handles whose info is missing are skipped, and a repeated id
        /// keeps the last value.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            var mapping = new Dictionary<int, AcwUserNumber>();
            foreach (var info in handles.Select(h => (WorkspaceStateInfo)this.GetInfo(h)))
            {
                if (info != null && info.Info != null)
                {
                    mapping[info.Info.Id] = (AcwUserNumber)info.Info.UserNumber;
                }
            }

            return mapping;
        }

        /// <summary>
        /// Ignored handles are turned into an id set. start is passed by ref, so the manager's next
        /// starting number comes back to the caller.
        /// </summary>
        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles,
            IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            IEnumerable<int> ids = handles.Select(h => ((WorkspaceHandle)h).Id);
            HashSet<int> idsToIgnore = new HashSet<int>(handlesToIgnore.Select(h => ((WorkspaceHandle)h).Id));

            return this.Manager.GetSequentialUserNumberMapping(ids, idsToIgnore, ref start, first);
        }

        /// <summary>
        /// Null entries are dropped. Unassigned handles are returned only on request, while
        /// FactoryContent and page handles are always included.
        /// </summary>
        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            return this.IdToHandleMap.AllHandles.Where(handle =>
                handle != null && (handle.Group != "Unassigned" || includeUnassignedHandles == true));
        }

        /// <summary>
        /// Returns null when no workspace holds the user number. Otherwise it returns the mapped
        /// handle, or a new one created for that workspace.
        /// </summary>
        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            WorkspaceHandle handle = null;
            WorkspaceInformation space;

            if (this.Manager.TryGetWorkspaceByUserNumber(userNumber, out space))
            {
                handle = this.GetCreateWorkspaceHandle(space.Id);
            }

            return handle;
        }

        public Handle GetHandleFromId(int id)
        {
            return this.GetCreateWorkspaceHandle(id);
        }

        /// <summary>
        /// Lookup order: a handle already mapped to the id wins. If there is none, a handle is made
        /// only if the manager has the workspace: factory workspaces go to FactoryContent and the
        /// rest to Unassigned, both at page 0 index 0, and it is claimed as unassigned. Otherwise
        /// it returns null.
        /// </summary>
        private WorkspaceHandle GetCreateWorkspaceHandle(int id)
        {
            WorkspaceHandle handle = null;

            if (this.IdToHandleMap.TryGetValue(id, out handle))
            {
                return handle;
            }
            else if (this.Manager.WorkspaceExists(id))
            {
                if (this.Manager.IsFactoryWorkspace(id))
                {
                    handle = new WorkspaceHandle("FactoryContent", 0, 0, id);
                }
                else
                {
                    handle = new WorkspaceHandle("Unassigned", 0, 0, id);
                }

                this.handleController.ClaimUnassignedHandle(handle);
            }

            return handle;
        }

        /// <summary>
        /// The lock and the "Workspace.FactoryAssigned.&lt;world id&gt;" marker make sure the copy
        /// happens for a world only while no marker value is set. Each factory workspace whose name
        /// is not exactly empty is copied. A copy with a handle group goes to that group's page and
        /// index; one without goes to the Workspaces group, page 0, at indices 0, 1, 2 in turn. The
        /// marker is set to "Done" after the loop, even if some claims failed.
        /// </summary>
        private void AssignFactoryWorkspacesToHandles(AcwTransactionToken token)
        {
            // auto assign the factory workspaces to the handles but ensure it only happens once
            if (this.DistributedProperties.Session.IsConnected)
            {
                // Waits up to the given timeouts for the shared lock. If it is not obtained,
                // assignment is skipped for this sync.
                using (var asyncLock = this.DistributedProperties.TryGetLock(token, "Workspace.AssignFactoryLock", true, AcwLockState.Shared, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(15)))
                {
                    if (asyncLock.Succeeded)
                    {
                        string factoryValue;
                        if (!this.DistributedProperties.TryGetProperty(token, "Workspace.FactoryAssigned." + this.HandleController.CurrentWorldId, true, out factoryValue) ||
                            string.IsNullOrEmpty(factoryValue))
                        {
                            var unassignedIndex = 0;
                            foreach (FactoryWorkspaceInformation space in this.Manager.GetFactoryWorkspaces())
                            {
                                if (space.IsFactory && space.Name != string.Empty)
                                {
                                    // assign the factory workspaces to a normal handle
                                    int newId = this.Manager.CopyWorkspace(space, token);
                                    WorkspaceHandle newHandle;
                                    if (string.IsNullOrEmpty(space.HandleGroup))
                                    {
                                        newHandle = new WorkspaceHandle(WorkspaceHandleGroup, 0, unassignedIndex, newId);
                                        unassignedIndex++;
                                    }
                                    else
                                    {
                                        newHandle = new WorkspaceHandle(space.HandleGroup, space.HandlePage, space.HandleIndex, newId);
                                    }

                                    try
                                    {
                                        this.HandleController.ClaimHandle(token, newHandle);
                                    }
                                    catch (InvalidOperationException)
                                    {
                                        // this usually happens on a DEBUG build where the handle is deleted first (for a new build)
                                        this.Manager.Delete(newId, null);
                                        var handle = this.HandleController.GetHandle(WorkspaceHandleGroup, 0, unassignedIndex);
                                        
                                        if (handle != null)
                                        {
                                            handle.OnContentChange(true);                                            
                                        }
                                    }
                                }
                            }

                            this.DistributedProperties.SetProperty(token, "Workspace.FactoryAssigned." + this.HandleController.CurrentWorldId, true, "Done");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When a handle world is copied, a destination world gets the "Done" marker only if the
        /// source world has one. That stops factory workspaces from being copied again into the new
        /// world.
        /// </summary>
        private void handleController_HandleWorldCopied(object sender, HandleWorldCopiedEventArgs e)
        {
            // map source factory handles to destination factory handles
            if (this.DistributedProperties.Session.IsConnected)
            {
                AcwTransactionToken token = this.Session.CreateScriptToken(null);
                using (var asyncLock = this.DistributedProperties.TryGetLock(token, "Workspace.AssignFactoryLock", true, AcwLockState.Shared, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(15)))
                {
                    string oldValue;
                    if (asyncLock.Succeeded && this.DistributedProperties.TryGetProperty(token, "Workspace.FactoryAssigned." + e.SourceId, true, out oldValue))
                    {
                        this.DistributedProperties.SetProperty(token, "Workspace.FactoryAssigned." + e.DestinationId, true, "Done");
                    }
                }
            }
        }

        public int CurrentWorkspaceId
        {
            get
            {
                return this.currentWorkspaceId.Value;
            }

            set
            {
                this.currentWorkspaceId.Value = value;
            }
        }

        public AcwUserNumber CurrentUserNumber
        {
            get
            {
                return this.currentUserNumber.Value;
            }

            set
            {
                this.currentUserNumber.Value = value;
            }
        }

        public string CurrentViewName
        {
            get
            {
                return this.currentViewName.Value;
            }

            set
            {
                this.currentViewName.Value = value;
            }
        }

        public bool CurrentViewExists
        {
            get
            {
                return this.currentViewExists.Value;
            }

            set
            {
                this.currentViewExists.Value = value;
            }
        }

        public WorkspaceHandle CurrentViewHandle
        {
            get
            {
                return this.currentViewHandle.Value;
            }

            set
            {
                this.currentViewHandle.Value = value;
            }
        }

        /// <summary>
        /// When no workspace holds the number, workspace stays null and SetCurrentView only clears
        /// CurrentViewExists.
        /// </summary>
        [MenuActionAttribute("SetCurrentViewFromUserNumber", "Recall Workspace", false)]
        public void SetCurrentViewFromUserNumber(AcwUserNumber userNumber)
        {
            WorkspaceInformation workspace = null;
            this.Manager.TryGetWorkspaceByUserNumber(userNumber, out workspace);
            this.SetCurrentView(workspace);
        }

        [MenuActionAttribute("SetCurrentViewFromHandle", "Recall Workspace", false)]
        public void SetCurrentViewFromHandle(Handle handle)
        {
            this.SetCurrentView(this.GetWorkspace(handle));
        }

        /// <summary>
        /// With no workspace, only CurrentViewExists becomes false, and the id, number, name and
        /// handle keep their last values. With no name, the view name falls back to the user
        /// number, so user number 12 shows as "12".
        /// </summary>
        private void SetCurrentView(WorkspaceInformation space)
        {
            if (space != null)
            {
                this.CurrentWorkspaceId = space.Id;
                this.CurrentUserNumber = (AcwUserNumber)space.UserNumber;
                this.CurrentViewName = string.IsNullOrEmpty(space.Name) ? space.UserNumber.ToString() : space.Name;
                this.CurrentViewHandle = this.GetCreateWorkspaceHandle(space.Id);
                this.CurrentViewExists = true;
            }
            else
            {
                this.CurrentViewExists = false;
            }
        }

        protected override StateInfo CreateInfoItem()
        {
            return new WorkspaceStateInfo();
        }

        /// <summary>
        /// The catches run from most to least specific. A not-found fault logs at information level
        /// and removes the info item. A communication fault logs a warning and keeps the old info.
        /// Any other error logs as an error.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                WorkspaceStateInfo workspace = (WorkspaceStateInfo)info;
                workspace.Info = this.Manager.GetWorkspaceInformation(id);
                workspace.OnUpdated();
            }
            catch (FaultException<TitanNotFoundException> fe)
            {
                Weltezo.General.ExceptionHandling.ExceptionManager.LogException(fe, System.Diagnostics.TraceEventType.Information);
                this.InfoItemDeleted(id);
            }
            catch (CommunicationException ce)
            {
                ExceptionManager.LogException(ce, System.Diagnostics.TraceEventType.Warning);
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Workspace handles cannot be turned into another handle type, so this always throws.
        /// </summary>
        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotSupportedException();
        }
    }
}
