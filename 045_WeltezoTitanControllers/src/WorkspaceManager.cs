/*
 * Keeps a console's workspace library. User workspaces are stored as generic entities in the Titan
 * entity store under the "Workspace" type and cached in Library. Factory workspaces are loaded
 * from XML and kept only in memory. GetWorkspace resolves an id from the user cache first, then
 * the factory cache, then the store, loading store entities into the cache on demand. Store
 * notifications from the client that Session creates when it connects are passed through
 * notificationQueue to update the cache and raise WorkspaceChanged. Most members call Store, which
 * is null until Session is set and has connected.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Stack;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Session;

#endregion

namespace Weltezo.Titan.Controllers
{
    public class WorkspaceManager
    {
        /// <summary>
        /// Describes where a named stack region sits on the console; ConsoleStackRegionMap links
        /// each region name to one of these so regions can be ordered by screen.
        /// </summary>
        public class WorkspaceStackRegionDescriptor
        {
            public int ScreenNumber { get; set; }
            public bool IsMainScreen { get; set; }
            public bool ConsoleHasRegion { get; set; }

            public WorkspaceStackRegionDescriptor(int screenNumber, bool mainScreen, bool consoleHasRegion)
            {
                ScreenNumber = screenNumber;
                IsMainScreen = mainScreen;
                ConsoleHasRegion = consoleHasRegion;
            }

            /// <summary>
            /// Lets a (screen number, main screen, console has region) tuple be written wherever a
            /// descriptor is expected, for example when building ConsoleStackRegionMap.
            /// </summary>
            public static implicit operator WorkspaceStackRegionDescriptor((int ScreenNumber, bool IsMainScreen, bool ConsoleHasRegion) tuple) =>
                new WorkspaceStackRegionDescriptor(tuple.ScreenNumber, tuple.IsMainScreen, tuple.ConsoleHasRegion);
        }

        /// <summary>
        /// Entity type name used for every store call, and the type that store notifications are
        /// matched against before they are handled.
        /// </summary>
        public const string WorkspaceEntityId = "Workspace";
        public const string XmlNodeName = "workspaceManager";

        private ITitanSession session;
        private TitanClientAdaptor<IGenericEntityStore, IGenericEntityNotificationsEvents> titanEntityStoreClient;
        /// <summary>
        /// Maps ids read from legacy XML by LoadOldWorkspaces to the ids the store assigned when
        /// they were re-added; GetMigratedIds exposes it and Reset clears it.
        /// </summary>
        private readonly Dictionary<int, int> oldSpaceIdToNewId = new Dictionary<int, int>();

        /// <summary>
        /// Store callbacks pass their work through this queue rather than touching Library directly
        /// in the event handler.
        /// </summary>
        private readonly InvokeQueue notificationQueue = new InvokeQueue();

        public WorkspaceManager(IReadOnlyDictionary<string, WorkspaceStackRegionDescriptor> consoleStackRegionMap)
        {
            Library = new Dictionary<int, Workspace>();
            FactoryWorkspaceLibrary = new Dictionary<int, FactoryWorkspace>();
            ConsoleStackRegionMap = consoleStackRegionMap;
        }

        /// <summary>
        /// Region name to screen placement; GetWorkspaceFirstNRegions and
        /// GetWorkspaceFilterScreenNumbers index it directly, so a region missing from it throws
        /// KeyNotFoundException there, while BuildRegionFilterPriorityMap tolerates missing
        /// regions.
        /// </summary>
        private IReadOnlyDictionary<string, WorkspaceStackRegionDescriptor> ConsoleStackRegionMap { get; set; }
        private Dictionary<int, Workspace> Library { get; set; }

        private Dictionary<int, FactoryWorkspace> FactoryWorkspaceLibrary { get; set; }

        public FactoryWorkspace DefaultWorkspace { get; set; }
        public MenuManager MenuSystem { get; set; }

        /// <summary>
        /// Returns screen numbers only for recall filter regions the console actually has; the
        /// query is lazy, so an unknown region only throws when the result is enumerated.
        /// </summary>
        public IEnumerable<int> GetWorkspaceFilterScreenNumbers(int id)
        {
            return GetWorkspace(id).RecallFilter.Where(regionId => ConsoleStackRegionMap[regionId].ConsoleHasRegion)
                .Select(regionId => ConsoleStackRegionMap[regionId].ScreenNumber);
        }

        /// <summary>
        /// Uses the recall filter when it has entries, otherwise the distinct non-empty regions of
        /// the workspace's windows. Regions are ordered by screen number, with non-main screens
        /// shifted by 131072: main screen 5 sorts as 5 and non-main screen 1 as 131073, so every
        /// main screen region comes first as long as screen numbers stay below that offset. The
        /// first number regions are then taken.
        /// </summary>
        public IEnumerable<string> GetWorkspaceFirstNRegions(Workspace workspace, int number)
        {
            return (workspace.RecallFilter?.Any() == true
                    ? workspace.RecallFilter
                    : workspace.Windows.Select(window => window.Region).Where(r => !string.IsNullOrEmpty(r)).ToHashSet())
                .OrderBy(region => ConsoleStackRegionMap[region].ScreenNumber
                                   + (ConsoleStackRegionMap[region].IsMainScreen ? 0 : 131072))
                .Take(number);
        }

        /// <summary>
        /// Overload for workspaces with no user number; passing 0 makes AddWorkspace ask the store
        /// to allocate one.
        /// </summary>
        public int RecordWorkspace(bool visibleWindowsOnly, bool removeOthers, string recallFilter = "",
                                   RecallPosition recallPostion = RecallPosition.WhereSelected)
        {
            return RecordWorkspace(visibleWindowsOnly, removeOthers, 0, recallFilter, recallPostion);
        }

        public int RecordWorkspace(bool visibleWindowsOnly, bool removeOthers, int userNumber, string recallFilter = "",
                                   RecallPosition recallPosition = RecallPosition.WhereSelected)
        {
            return RecordWorkspace(visibleWindowsOnly, removeOthers, userNumber, WorkspaceOrigin.User, recallFilter, recallPosition);
        }

        /// <summary>
        /// An empty or null recallFilter gives a null filter, so the recording is not limited by
        /// region; otherwise the string is split into a set, which drops duplicate names. The new
        /// workspace gets its store id from AddWorkspace, and that id is returned. A user number of
        /// 0 asks the store to allocate one, while other values, including the -1 used for shutdown
        /// workspaces, do not.
        /// </summary>
        private int RecordWorkspace(bool visibleWindowsOnly, bool removeOthers, int userNumber, WorkspaceOrigin mode, string recallFilter = "",
                                    RecallPosition recallPosition = RecallPosition.WhereSelected)
        {
            HashSet<string> filter = string.IsNullOrEmpty(recallFilter) ? null
                                         : new HashSet<string>(ActionParameter.SplitStringList(recallFilter, true));
            Workspace workspace = Workspace.Record(MenuSystem, visibleWindowsOnly, mode, filter, recallPosition);
            workspace.UserNumber = userNumber;
            workspace.RemoveOpenWindows = removeOthers;
            AddWorkspace(workspace, userNumber == 0, Session.CreateToken());
            return workspace.Id;
        }

        /// <summary>
        /// Writes the workspace as an XML fragment with no declaration, the form that
        /// LoadOrUpdateWorkspace later parses back from the WorkspaceData property. The writer is
        /// disposed before the builder is read so all output is flushed into it.
        /// </summary>
        private string Serialise(Workspace space)
        {
            StringBuilder builder = new StringBuilder();
            using (XmlWriter entityWriter = XmlWriter.Create(builder,
                                                             new XmlWriterSettings
                                                             {
                                                                 OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment,
                                                                 Encoding = new UTF8Encoding(false)
                                                             }))
            {
                space.Save(entityWriter);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Factory ids are copied in memory into a new user workspace; other ids are copied inside
        /// the store, and GetWorkspace then loads the copy from the store into Library if it is not
        /// cached yet.
        /// </summary>
        public int CopyWorkspace(int id, AcwTransactionToken token)
        {
            if (IsFactoryWorkspace(id))
            {
                return CopyFactoryWorkspace(FactoryWorkspaceLibrary[id], token);
            }

            int newSpaceId = Store.CopyEntity(token, WorkspaceEntityId, id);
            Workspace space = GetWorkspace(newSpaceId);
            return space.Id;
        }

        /// <summary>
        /// Turns a missing factory id into an ArgumentException so callers see a bad argument
        /// rather than a dictionary lookup failure.
        /// </summary>
        internal int CopyWorkspace(FactoryWorkspaceInformation factorySpace, AcwTransactionToken token)
        {
            FactoryWorkspace sourceWorkspace;

            try
            {
                sourceWorkspace = FactoryWorkspaceLibrary[factorySpace.Id];
            }
            catch (KeyNotFoundException notFound)
            {
                throw new ArgumentException("Couldn't find factory workspace to copy", notFound);
            }

            return CopyFactoryWorkspace(sourceWorkspace, token);
        }

        /// <summary>
        /// Builds a user workspace from the factory one, stores it with an allocated user number,
        /// and then records the factory id on the new entity with the same token. FactorySourceId
        /// is written only to the store, not to the in-memory workspace.
        /// </summary>
        private int CopyFactoryWorkspace(FactoryWorkspace source, AcwTransactionToken token)
        {
            Workspace space = new Workspace(source);
            space.Origin = WorkspaceOrigin.User;
            AddWorkspace(space, true, token);
            Store.SetProperty(token, WorkspaceEntityId, space.Id, "FactorySourceId", source.Id);
            return space.Id;
        }

        /// <summary>
        /// Factory workspaces are only added to FactoryWorkspaceLibrary, where Add throws on a
        /// duplicate id, and a factory workspace with Default origin replaces DefaultWorkspace, so
        /// the last one loaded wins. Other workspaces are serialised into a new store entity. The
        /// store assigns the id and may allocate a user number, so both are read back before the
        /// workspace is cached under its new id.
        /// </summary>
        private void AddWorkspace(Workspace space, bool allocateUserNumber, AcwTransactionToken token)
        {
            if (space is FactoryWorkspace)
            {
                FactoryWorkspace factoryWs = space as FactoryWorkspace;
                FactoryWorkspaceLibrary.Add(factoryWs.Id, factoryWs);
                if (factoryWs.Origin == WorkspaceOrigin.Default)
                {
                    DefaultWorkspace = factoryWs;
                }
            }
            else
            {
                // The lock is held across the store calls, so the new id is in Library before a
                // queued ItemCreated notification for it can look it up.
                lock (Library)
                {
                    AcwGenericEntity entity = new AcwGenericEntity();
                    entity.Properties["WorkspaceData"] = Serialise(space);
                    entity.Properties["CreatedBy"] = Session.ClientId.ToString();
                    entity.Legend = space.Name;
                    entity.IconId = space.Icon;

                    // Zero or negative user numbers are not sent; whether one is then allocated
                    // depends only on allocateUserNumber.
                    if (space.UserNumber > 0)
                    {
                        entity.UserNumber = new AcwUserNumber(space.UserNumber);
                    }

                    int id = Store.AddEntity(token, WorkspaceEntityId, entity, allocateUserNumber);
                    space.Id = id;
                    AcwUserNumber userNumber = Store.GetUserNumber(WorkspaceEntityId, id);
                    // Only the first element of the stored user number is kept; an empty value
                    // becomes 0.
                    space.UserNumber = userNumber.Length > 0 ? userNumber[0] : 0;
                    Library.Add(space.Id, space);
                }
            }
        }

        /// <summary>
        /// When targetRegions has entries, the priority map is built from the workspace's first N
        /// regions, N being the number of targets. A null or empty targetRegions gives a null or
        /// zero count, and the comparison is then false, so the recall filter is used as it stands.
        /// </summary>
        public void ApplyWorkspace(int id, bool forceRemoveOpenWindows = false, IEnumerable<string> targetRegions = null)
        {
            Workspace workspace = GetWorkspace(id);
            int? targetRegionsCount = targetRegions?.Count();
            IEnumerable<string> prioritisedRegions;
            if (targetRegionsCount > 0)
            {
                prioritisedRegions = GetWorkspaceFirstNRegions(workspace, targetRegionsCount.Value);
            }
            else
            {
                IEnumerable<string> regions = workspace.RecallFilter;
                prioritisedRegions = regions;
            }

            workspace.Apply(MenuSystem, forceRemoveOpenWindows, BuildRegionFilterPriorityMap(prioritisedRegions), targetRegions);
        }

        /// <summary>
        /// Gives each region a rank from 0 in screen order. Main screen regions sort by their
        /// screen number, non-main ones by screen number plus 131072, and regions missing from
        /// ConsoleStackRegionMap get int.MaxValue and come last. For example A on main screen 2, B
        /// on non-main screen 1 and an unknown C give keys 2, 131073 and MaxValue, so A=0, B=1,
        /// C=2. idx is incremented while ToDictionary walks the sorted sequence, and a region
        /// listed twice makes ToDictionary throw.
        /// </summary>
        private Dictionary<string, int> BuildRegionFilterPriorityMap(IEnumerable<string> regions)
        {
            var idx = 0;
            return regions.Select(region => (
                                           region,
                                           priority: !ConsoleStackRegionMap.TryGetValue(region, out WorkspaceStackRegionDescriptor descriptor)
                                               ? int.MaxValue
                                               : descriptor.ScreenNumber + (descriptor.IsMainScreen ? 0 : 131072)))
                          .OrderBy(item => item.priority).ToDictionary(item => item.region, item => idx++);
        }

        /// <summary>
        /// Returns null when the store has the entity but it has no WorkspaceData, because
        /// LoadOrUpdateWorkspace then caches nothing; ids found nowhere throw.
        /// </summary>
        private Workspace GetWorkspace(int id)
        {
            if (Library.TryGetValue(id, out Workspace space))
            {
                return space;
            }

            if (FactoryWorkspaceLibrary.TryGetValue(id, out FactoryWorkspace factoryWorkspace))
            {
                return factoryWorkspace;
            }

            if (Store.DoesItemExist(WorkspaceEntityId, id))
            {
                AcwGenericEntity spaceInfo = Store.GetItemInformation(WorkspaceEntityId, id);
                LoadOrUpdateWorkspace(spaceInfo);
                if (Library.TryGetValue(id, out space))
                {
                    return space;
                }

                return null;
            }

            throw new ObvolinExpertPanelException("Unknown workspace id " + id);
        }

        /// <summary>
        /// Creates a cache entry for an entity that is new to this client, or calls Initialise on
        /// the existing entry before reloading it from the entity's XML. Store fields are applied
        /// after Load, so the legend, icon, user number and halo from the store override whatever
        /// the XML held. Entities that are null or have no WorkspaceData are ignored.
        /// </summary>
        private void LoadOrUpdateWorkspace(AcwGenericEntity workspaceInfo)
        {
            lock (Library)
            {
                if (workspaceInfo == null || !workspaceInfo.Properties.ContainsKey("WorkspaceData"))
                {
                    return;
                }

                if (!Library.TryGetValue(workspaceInfo.Id, out Workspace workspace))
                {
                    workspace = new Workspace
                                {
                                    Id = workspaceInfo.Id
                                };
                    Library[workspace.Id] = workspace;
                }
                else
                {
                    workspace.Initialise();
                }

                // The entry was looked up by the entity id, so the ids differ only when a cached
                // workspace's own Id disagrees with the key it is stored under; the entry is
                // re-keyed to the entity id and the mismatch is logged.
                if (workspace.Id != workspaceInfo.Id)
                {
                    int oldId = workspace.Id;
                    int newId = workspaceInfo.Id;
                    Library.Remove(workspace.Id);
                    workspace.Id = workspaceInfo.Id;
                    Library[workspace.Id] = workspace;
                    ExceptionManager.LogException(new ApplicationException($"Had to recover from corrupt workspace id map {oldId} reassigned to {newId}"),
                                                  TraceEventType.Error);
                }

                if (workspaceInfo.Properties.TryGetValue("WorkspaceData", out object data) && data is string)
                {
                    XPathDocument document = new XPathDocument(new StringReader((string)data));
                    XPathNavigator node = document.CreateNavigator();
                    // Moves from the document root onto the fragment's top element, which is what
                    // Workspace.Load reads from.
                    node.MoveToFirstChild();
                    workspace.Load(node, new ActionProvider());
                }

                workspace.Name = workspaceInfo.Legend;
                workspace.Icon = workspaceInfo.IconId;
                workspace.UserNumber = workspaceInfo.UserNumber.Length > 0 ? workspaceInfo.UserNumber[0] : 0;
                workspace.Halo = workspaceInfo.Halo.GetArgbValue();
                // CreatedBy holds the store client id of the recorder; the shutdown workspace
                // methods compare it with this session's client id.
                if (workspaceInfo.Properties.TryGetValue("CreatedBy", out object createdBy) && createdBy is string)
                {
                    workspace.MetaData["CreatedBy"] = (string)createdBy;
                }
            }
        }

        /// <summary>
        /// Returns the factory-specific information type for factory workspaces so callers can tell
        /// the two kinds apart.
        /// </summary>
        public WorkspaceInformation GetWorkspaceInformation(int id)
        {
            Workspace space = GetWorkspace(id);

            if (space is FactoryWorkspace)
            {
                return new FactoryWorkspaceInformation((FactoryWorkspace)space);
            }

            return new WorkspaceInformation(space);
        }

        internal IEnumerable<FactoryWorkspaceInformation> GetFactoryWorkspaces()
        {
            // ToList takes a snapshot, so later changes to the factory library do not affect the
            // result.
            return FactoryWorkspaceLibrary.Select(w => new FactoryWorkspaceInformation(w.Value)).ToList();
        }

        public void Delete(int id, AcwTransactionToken token = null)
        {
            Workspace space = GetWorkspace(id);
            Delete(space, token);
        }

        /// <summary>
        /// Factory workspaces are silently kept, because they are never in the store. Without a
        /// token, a new one is created for the delete.
        /// </summary>
        private void Delete(Workspace space, AcwTransactionToken token = null)
        {
            if (!space.IsFactory)
            {
                Store.DeleteEntity(token == null ? Session.CreateToken() : token, WorkspaceEntityId, space.Id);
                Library.Remove(space.Id);
            }
        }

        /// <summary>
        /// GetWorkspace runs first, so an unknown id throws even if the number is free; a number
        /// that is already taken is ignored without error.
        /// </summary>
        public void SetUserNumber(int id, int userNumber)
        {
            Workspace space = GetWorkspace(id);
            if (IsUserNumberFree(userNumber))
            {
                Store.SetUserNumber(Session.CreateToken(), WorkspaceEntityId, id, new AcwUserNumber(userNumber));
                space.UserNumber = userNumber;
            }
        }

        /// <summary>
        /// Updates only the store; cached workspaces pick up the new numbers only through
        /// UserNumber property changes handled in CallbackEvents_ItemPropertyChanged.
        /// </summary>
        public void SetUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            Store.SetUserNumbers(token, WorkspaceEntityId, idToUserNumber);
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> workspaceIds, HashSet<int> idsToIgnore,
                                                                             ref AcwUserNumber start, bool first)
        {
            return Store.GetSequentialUserNumberMapping(WorkspaceEntityId, workspaceIds, idsToIgnore, ref start, first);
        }

        private void ValidateId(int id)
        {
            lock (Library)
            {
                if (!Library.ContainsKey(id))
                {
                    throw new ObvolinExpertPanelException("Unknown workspace id " + id);
                }
            }
        }

        public bool IsUserNumberFree(int userNumber)
        {
            return !Store.DoesUserNumberExist(WorkspaceEntityId, new AcwUserNumber(userNumber));
        }

        public int GetNextFreeUserNumber(int start)
        {
            // Only the first element of the returned user number is used.
            return Store.GetNextFreeUserNumber(WorkspaceEntityId, new AcwUserNumber(start), true)[0];
        }

        /// <summary>
        /// Returns false when the number is unused, when the entity has no workspace data, or when
        /// the service raises a FaultException, which is logged. Other exceptions, such as an
        /// unknown id from GetWorkspace, propagate to the caller.
        /// </summary>
        public bool TryGetWorkspaceByUserNumber(AcwUserNumber userNumber, out WorkspaceInformation spaceInfo)
        {
            try
            {
                if (!Store.DoesUserNumberExist(WorkspaceEntityId, userNumber))
                {
                    spaceInfo = null;
                    return false;
                }

                int id = Store.GetTitanIdFromUserNumber(WorkspaceEntityId, userNumber);
                Workspace space = GetWorkspace(id);
                if (space != null)
                {
                    spaceInfo = new WorkspaceInformation(space);
                    return true;
                }
            }
            catch (System.ServiceModel.FaultException error)
            {
                ExceptionManager.LogException(error, TraceEventType.Error);
            }

            spaceInfo = null;
            return false;
        }

        /// <summary>
        /// Syncs with the store before checking the node name, so the cache is refreshed even when
        /// the node is rejected, and store workspaces are cached before the legacy ones are
        /// migrated.
        /// </summary>
        public void Load(XPathNavigator node, ActionProvider provider)
        {
            SyncroniseWithTitan();
            if (node.Name != XmlNodeName)
            {
                throw new ObvolinExpertPanelException("Couldn't load workspace manager from " + XmlNodeName + " node");
            }

            LoadOldWorkspaces(node, provider);
        }

        /// <summary>
        /// Does nothing while disconnected, since Store is null; otherwise every stored workspace
        /// entity is loaded or refreshed in Library.
        /// </summary>
        public void SyncroniseWithTitan()
        {
            if (Store != null)
            {
                List<AcwGenericEntity> infos = Store.GetItemsInformation(WorkspaceEntityId);
                foreach (AcwGenericEntity info in infos)
                {
                    LoadOrUpdateWorkspace(info);
                }
            }
        }

        /// <summary>
        /// Each workspace child is loaded on its own, and a failure is logged with the node's XML
        /// and skipped, so one bad node does not stop the rest. No user numbers are allocated for
        /// factory workspaces.
        /// </summary>
        public void LoadFactoryWorkspaces(XPathNavigator node, ActionProvider provider, AcwTransactionToken token)
        {
            foreach (XPathNavigator child in node.Select("workspace"))
            {
                try
                {
                    Workspace workspace = new FactoryWorkspace();
                    workspace.Load(child, provider);
                    AddWorkspace(workspace, false, token);
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(new ObvolinExpertPanelException("Failed to load workspace node", e)
                                                  {
                                                      Data = { ["xmlFragement"] = child.OuterXml }
                                                  },
                                                  TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Migrates workspaces from legacy XML into the store under one script token. Every origin
        /// except Shutdown becomes User, and a user number already held in the store is reset to 0
        /// so it is not duplicated. The id from the XML is mapped to the id the store assigned.
        /// Failing nodes are logged with their XML and skipped.
        /// </summary>
        public void LoadOldWorkspaces(XPathNavigator node, ActionProvider provider)
        {
            AcwTransactionToken token = Session.CreateScriptToken(null, false);
            foreach (XPathNavigator child in node.Select("workspace"))
            {
                try
                {
                    Workspace space = new Workspace();
                    space.Load(child, provider);
                    if (space.Origin != WorkspaceOrigin.Shutdown)
                    {
                        space.Origin = WorkspaceOrigin.User;
                    }

                    if (Store.DoesUserNumberExist(WorkspaceEntityId, (AcwUserNumber)space.UserNumber))
                    {
                        space.UserNumber = 0;
                    }

                    int oldId = space.Id;
                    AddWorkspace(space, false, token);
                    oldSpaceIdToNewId[oldId] = space.Id;
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(new ObvolinExpertPanelException("Failed to load workspace node", e)
                                                  {
                                                      Data = { ["xmlFragement"] = child.OuterXml }
                                                  },
                                                  TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Returns the live map itself, so it reflects later loads and is emptied by Reset.
        /// </summary>
        public IEnumerable<KeyValuePair<int, int>> GetMigratedIds()
        {
            return oldSpaceIdToNewId;
        }

        /// <summary>
        /// Clears only the user workspace cache and the migration map; factory workspaces and
        /// DefaultWorkspace stay.
        /// </summary>
        public void Reset()
        {
            lock (Library)
            {
                Library.Clear();
                oldSpaceIdToNewId.Clear();
            }
        }

        /// <summary>
        /// Changes only the store; the cached name follows when the Legend change notification is
        /// handled. Factory workspaces are ignored.
        /// </summary>
        public void SetName(int workspaceId, string name)
        {
            if (!IsFactoryWorkspace(workspaceId))
            {
                Store.SetLegend(Session.CreateToken(), WorkspaceEntityId, workspaceId, name);
            }
        }

        /// <summary>
        /// Like SetName, this only updates the store, and the cached icon follows the IconId
        /// notification.
        /// </summary>
        public void SetIcon(int workspaceId, int iconId)
        {
            if (!IsFactoryWorkspace(workspaceId))
            {
                Store.SetIconId(Session.CreateToken(), WorkspaceEntityId, workspaceId, iconId);
            }
        }

        /// <summary>
        /// Like SetName, the cached halo follows the Halo notification.
        /// </summary>
        public void SetHalo(int workspaceId, AcwColour halo)
        {
            if (!IsFactoryWorkspace(workspaceId))
            {
                Store.SetHalo(Session.CreateToken(), WorkspaceEntityId, workspaceId, halo);
            }
        }

        /// <summary>
        /// Checks only the two in-memory libraries, unlike GetWorkspace, which also asks the store.
        /// </summary>
        public bool WorkspaceExists(int id)
        {
            return Library.ContainsKey(id) || FactoryWorkspaceLibrary.ContainsKey(id);
        }

        /// <summary>
        /// Lists cached user workspaces only, leaving out factory workspaces and shutdown
        /// snapshots.
        /// </summary>
        public IEnumerable<int> GetAllWorkspaces()
        {
            List<int> ids = new List<int>();
            foreach (Workspace space in Library.Values.Where(space => space.Origin != WorkspaceOrigin.Shutdown))
            {
                ids.Add(space.Id);
            }

            return ids;
        }

        /// <summary>
        /// Deletes the shutdown snapshots this client recorded, or that have no recorder, and keeps
        /// other clients' ones. It then records all windows, not only visible ones, as a new
        /// shutdown workspace that removes other windows on recall. ToArray is needed because
        /// Delete removes entries from Library during the loop. The -1 user number means no user
        /// number is allocated.
        /// </summary>
        public int UpdateShutdownWorkspace()
        {
            foreach (Workspace dead in Library.Values.Where(s =>
                                                              s.Origin == WorkspaceOrigin.Shutdown &&
                                                              (!s.MetaData.TryGetValue("CreatedBy", out string id) || string.IsNullOrEmpty(id) ||
                                                               id == Session.ClientId.ClientId)).ToArray())
            {
                Delete(dead);
            }

            return RecordWorkspace(false, true, -1, WorkspaceOrigin.Shutdown);
        }

        /// <summary>
        /// A positive id that is in memory is applied and then deleted. Otherwise a shutdown
        /// snapshot recorded by this client is applied, then any shutdown snapshot, and both are
        /// kept; with none, the default workspace is applied and false is returned. Each recall
        /// forces other open windows to close.
        /// </summary>
        public bool RestoreShutdownSpace(int shutdownId)
        {
            if (shutdownId > 0 && WorkspaceExists(shutdownId))
            {
                ApplyWorkspace(shutdownId, true);
                Delete(shutdownId);
                return true;
            }

            foreach (Workspace dead in Library.Values.Where(s => s.Origin == WorkspaceOrigin.Shutdown))
            {
                if (dead.MetaData.TryGetValue("CreatedBy", out string id))
                {
                    if (id == Session.ClientId.ClientId)
                    {
                        ApplyWorkspace(dead.Id, true);
                        return true;
                    }
                }
            }

            // The loop returns on its first item, so this applies only the first shutdown
            // workspace of the reversed enumeration of Library.
            foreach (Workspace dead in Library.Values.Where(s => s.Origin == WorkspaceOrigin.Shutdown).Reverse())
            {
                ApplyWorkspace(dead.Id, true);
                return true;
            }

            ApplyDefaultWorkspace();

            return false;
        }

        /// <summary>
        /// Local settings are reset before the default is applied, with forced window removal and
        /// no region priorities or targets; a missing default only logs a warning.
        /// </summary>
        public void ApplyDefaultWorkspace()
        {
            if (DefaultWorkspace != null)
            {
                DefaultWorkspace.ResetLocalSettings(MenuSystem);
                DefaultWorkspace.Apply(MenuSystem, true, null, null);
                return;
            }

            ExceptionManager.LogException(new Exception("Default factory workspace not found."), TraceEventType.Warning);
        }

        /// <summary>
        /// Indexes Library directly, so a factory or unknown id throws KeyNotFoundException.
        /// </summary>
        private void ResetWorkspaceLocalSettings(int id)
        {
            Library[id].ResetLocalSettings(MenuSystem);
        }

        #region User Session Bridge Code

        /// <summary>
        /// Event handlers are moved from the old session to the new one, so replacing the session
        /// never leaves handlers attached twice or on a stale session.
        /// </summary>
        public ITitanSession Session
        {
            get => session;
            set
            {
                if (session != null)
                {
                    session.Connected -= OnSessionConnected;
                    session.Disconnected -= OnSessionDisconnected;
                }

                session = value;

                if (session != null)
                {
                    session.Connected += OnSessionConnected;
                    session.Disconnected += OnSessionDisconnected;
                }
            }
        }

        /// <summary>
        /// Assigning the same client again is a no-op, which stops its callback handlers being
        /// attached twice; otherwise handlers are moved from the old client to the new one.
        /// </summary>
        protected TitanClientAdaptor<IGenericEntityStore, IGenericEntityNotificationsEvents> EntityStoreClient
        {
            get => titanEntityStoreClient;
            set
            {
                if (titanEntityStoreClient != value)
                {
                    if (titanEntityStoreClient != null)
                    {
                        titanEntityStoreClient.CallbackEvents.ItemCreated -= CallbackEvents_ItemCreated;
                        titanEntityStoreClient.CallbackEvents.ItemDeleted -= CallbackEvents_ItemDeleted;
                        titanEntityStoreClient.CallbackEvents.ItemPropertyChanged -= CallbackEvents_ItemPropertyChanged;
                    }

                    titanEntityStoreClient = value;

                    if (titanEntityStoreClient != null)
                    {
                        titanEntityStoreClient.CallbackEvents.ItemCreated += CallbackEvents_ItemCreated;
                        titanEntityStoreClient.CallbackEvents.ItemDeleted += CallbackEvents_ItemDeleted;
                        titanEntityStoreClient.CallbackEvents.ItemPropertyChanged += CallbackEvents_ItemPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Null while there is no entity store client, i.e. before the session connects or after it
        /// disconnects.
        /// </summary>
        public virtual IGenericEntityStore Store => EntityStoreClient != null ? EntityStoreClient.Client : null;


        /// <summary>
        /// Creates the store client with callbacks that subscribe to and unsubscribe from workspace
        /// entity notifications for this session's client id; assigning it attaches the item
        /// handlers.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            EntityStoreClient = Session.GetClient<IGenericEntityStore, IGenericEntityNotificationsEvents>(c => c.SubscribeToEvents(WorkspaceEntityId, Session.ClientId),
                                                                                                  c => c.UnSubscribeFromEvents(WorkspaceEntityId,
                                                                                                                               Session.ClientId));
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            EntityStoreClient = null;
        }

        /// <summary>
        /// The property is applied to the cached workspace according to its id, casting NewValue to
        /// the type each property carries. A WorkspaceData change reloads the whole entity from the
        /// store. WorkspaceChanged is raised for every workspace notification, including
        /// unrecognised property ids.
        /// </summary>
        private void CallbackEvents_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
        {
            try
            {
                if (e.Type == WorkspaceEntityId)
                {
                    notificationQueue.Invoke(() =>
                                             {
                                                 Workspace tSpace = GetWorkspace(e.ItemId);
                                                 switch (e.PropertyId)
                                                 {
                                                     case "Legend":
                                                         tSpace.Name = (string)e.NewValue;
                                                         break;
                                                     case "IconId":
                                                         tSpace.Icon = (int)e.NewValue;
                                                         break;
                                                     case "UserNumber":
                                                         tSpace.UserNumber = ((AcwUserNumber)e.NewValue).Length > 0 ? ((AcwUserNumber)e.NewValue)[0] : 0;
                                                         break;
                                                     case ("Halo"):
                                                         tSpace.Halo = (int)e.NewValue;
                                                         break;
                                                     case "WorkspaceData":
                                                         LoadOrUpdateWorkspace(Store.GetItemInformation(WorkspaceEntityId, e.ItemId));
                                                         break;
                                                 }

                                                 // It may not have changed anything but we still need to run the update procedures
                                                 OnWorkspaceUpdated(e.ItemId);
                                             });
                }
            }
            catch (Exception error)
            {
                ExceptionManager.LogException(error, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Raised with the store id of the workspace after a property change notification has been
        /// applied.
        /// </summary>
        public event EventHandler<EventArgs<int>> WorkspaceChanged;

        private void OnWorkspaceUpdated(int titanId)
        {
            if (WorkspaceChanged != null)
            {
                WorkspaceChanged(this, new EventArgs<int>(titanId));
            }
        }

        /// <summary>
        /// Drops the deleted workspace from the cache under the same lock as the other cache
        /// writers; WorkspaceChanged is not raised.
        /// </summary>
        private void CallbackEvents_ItemDeleted(object sender, ItemDeletedEventArgs e)
        {
            try
            {
                if (e.Type == WorkspaceEntityId)
                {
                    notificationQueue.Invoke(() =>
                                             {
                                                 lock (Library)
                                                 {
                                                     Library.Remove(e.ItemId);
                                                 }
                                             });
                }
            }
            catch (Exception error)
            {
                ExceptionManager.LogException(error, TraceEventType.Error);
            }
        }

        /// <summary>
        /// GetWorkspace loads the new entity from the store into Library unless it is already
        /// cached, for example because this client created it.
        /// </summary>
        private void CallbackEvents_ItemCreated(object sender, ItemCreatedEventArgs e)
        {
            try
            {
                if (e.Type == WorkspaceEntityId)
                {
                    notificationQueue.Invoke(() => { GetWorkspace(e.ItemId); });
                }
            }
            catch (Exception error)
            {
                ExceptionManager.LogException(error, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Factory workspaces live only in memory, so this lookup decides whether store calls are
        /// skipped.
        /// </summary>
        internal bool IsFactoryWorkspace(int id)
        {
            return FactoryWorkspaceLibrary.ContainsKey(id);
        }

        #endregion

    }
}
