/*
 * Keeps a local cache of workspaces in step with a remote generic entity store, plus an in-memory
 * set of factory workspaces that are never written to the store. User workspaces are recorded from
 * the current menu state, serialised to XML and added to the store under the "Workspace" entity
 * type, then cached under the id the store assigns. Reads go through GetWorkspace, which checks
 * both caches before fetching and deserialising from the store. Store callbacks for create, delete
 * and property change pass their work through a notification queue and update the cache; property
 * changes also raise WorkspaceChanged. The store client only exists after the session raises
 * Connected, and the class also migrates workspaces from older XML and keeps one shutdown
 * workspace per client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Xml;
using System.Xml.XPath;

using Weltezo.General.ExceptionHandling;
using Weltezo.General.Interfaces;

using Weltezo.General.Utilities;

using Weltezo.Menus.XSLT;
using Weltezo.Menus;

using Weltezo.Personality;

using Weltezo.Acw;
using Weltezo.Acw.Titan;

using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.ResourceRequestProtocol;

using Weltezo.Screens.Layout.Stack;

using Weltezo.Titan.Controllers.Protocols;
using Weltezo.Titan.Controllers.Proxies;
using Weltezo.Titan.Controllers.Workspaces;

namespace Weltezo.Titan.Controllers
{
	public class WorkspaceManager
	{
		public WorkspaceManager()
		{
			this.Library = new Dictionary<Int32, Workspace>();
			this.FactoryWorkspaceLibrary = new Dictionary<int, FactoryWorkspace>();
		}
        /// <summary>
        /// Maps the id each legacy XML workspace carried to the id the store assigned when it was
        /// re-added; filled by LoadOldWorkspaces, exposed by GetMigratedIds and emptied by Reset.
        /// </summary>
        private Dictionary<int, int> oldSpaceIdToNewId = new Dictionary<int, int>();
        /// <summary>
        /// The three store callback handlers hand their cache updates to this queue rather than
        /// changing the cache on the callback itself.
        /// </summary>
        private InvokeQueue notificationQueue = new InvokeQueue();
        
        /// <summary>
        /// User workspaces keyed by store id. The dictionary doubles as the lock object for adding,
        /// loading, validating, resetting and callback deletion, though several readers enumerate
        /// it without taking the lock.
        /// </summary>
        private Dictionary<Int32, Workspace> Library
        {
            get;
            set;
        }
        /// <summary>
        /// Factory workspaces keyed by the id read from factory XML; they exist only in memory and
        /// no store call ever touches them.
        /// </summary>
        private Dictionary<Int32, FactoryWorkspace> FactoryWorkspaceLibrary
        {
            get;
            set;
        }

        /// <summary>
        /// Set by AddWorkspace whenever a factory workspace with Origin DEFAULT is added, so if
        /// several are loaded the last one wins.
        /// </summary>
        public FactoryWorkspace DefaultWorkspace
        {
            get;
            set;
        }

        public MenuManager MenuSystem
        {
            get;
            set;
        }

        #region Workspace Members

        /// <summary>
        /// User number 0 makes AddWorkspace ask the store to allocate a number.
        /// </summary>
        public int RecordWorkspace(bool visibleWindowsOnly, bool removeOthers)
        {
            return RecordWorkspace(visibleWindowsOnly, removeOthers, 0);
        }

        public int RecordWorkspace(bool visibleWindowsOnly, bool removeOthers, int userNumber)
        {
            return RecordWorkspace(visibleWindowsOnly, removeOthers, userNumber, WorkspaceOrigin.USER);
        }
	    
        /// <summary>
        /// Captures the current menu state, then stores it with a fresh session token and returns
        /// the store id. Allocation only happens for userNumber 0; a negative number such as the
        /// shutdown path's -1 neither allocates nor sends a number, because AddWorkspace only sends
        /// numbers above zero.
        /// </summary>
        private int RecordWorkspace(bool visibleWindowsOnly, bool removeOthers, int userNumber, WorkspaceOrigin mode)
        {
            Workspace space = Workspace.Record(MenuSystem, visibleWindowsOnly, mode);
            space.UserNumber = userNumber;
            space.RemoveOpenWindows = removeOthers;

            AddWorkspace(space, userNumber == 0, Session.CreateToken());

            return space.Id;
        }

        /// <summary>
        /// Produces the string kept under the entity's WorkspaceData property, which
        /// LoadOrUpdateWorkspace parses back; it is written as a fragment with no XML declaration.
        /// </summary>
        private string Serialise(Workspace space)
        {
            StringBuilder stringBuilder = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = System.Xml.ConformanceLevel.Fragment, Encoding = new UTF8Encoding(false)}))
            {
                space.Save(w);
            }
            return stringBuilder.ToString(); 
        }


        /// <summary>
        /// Factory ids are copied locally into a new stored user workspace. Other ids are copied by
        /// the store itself, and the following GetWorkspace call fetches and caches the copy
        /// straight away, because it is not yet in Library, so its id is available before this
        /// returns.
        /// </summary>
        public int CopyWorkspace(int id, AcwTransactionToken token)
        {
            if (IsFactoryWorkspace(id))
            {
                return CopyFactoryWorkspace(FactoryWorkspaceLibrary[id], token);
            }
            
            int newId = Store.CopyEntity(token, WorkspaceEntityId, id);
            
            // This needs to be like this. DO NOT USE THE EVENT!!
            Workspace space = GetWorkspace(newId);
            return space.Id;
        }

        /// <summary>
        /// A factory id missing from the library is reported as an ArgumentException that carries
        /// the lookup failure as its inner exception.
        /// </summary>
        internal int CopyWorkspace(FactoryWorkspaceInformation factorySpace, AcwTransactionToken token)
        {
            FactoryWorkspace source;
            
            try
            {
                source = FactoryWorkspaceLibrary[factorySpace.Id];
            }
            catch (KeyNotFoundException kne)
            {
                throw new ArgumentException("Couldn't find factory workspace to copy", kne);
            }

            return CopyFactoryWorkspace(source, token);
        }
        
        /// <summary>
        /// The copy becomes a plain user workspace: origin reset to USER, a user number allocated
        /// by the store, and the factory id recorded on the stored entity as FactorySourceId, all
        /// under the caller's token.
        /// </summary>
        private int CopyFactoryWorkspace(FactoryWorkspace source, AcwTransactionToken token)
        {
            Workspace targetSpace = new Workspace(source);

            //clean up workspace origin for copy
            targetSpace.Origin = WorkspaceOrigin.USER;

            AddWorkspace(targetSpace, true, token);
            Store.SetProperty(token, WorkspaceEntityId, targetSpace.Id, "FactorySourceId", source.Id);
            return targetSpace.Id;
        }

        /// <summary>
        /// Factory workspaces go only to the in-memory library and return early, so the token and
        /// allocateUserNumber are ignored for them. User workspaces are serialised into a new
        /// entity, the store assigns the id, and the user number is read back because the store may
        /// have allocated one; for example, number 0 with allocation might come back as 5, which
        /// becomes space.UserNumber.
        /// </summary>
        private void AddWorkspace(Workspace space, bool allocateUserNumber, AcwTransactionToken token)
        {
            if (space is FactoryWorkspace)
            {
                FactoryWorkspace fw = space as FactoryWorkspace;

                this.FactoryWorkspaceLibrary.Add(fw.Id, fw);

                if (fw.Origin == WorkspaceOrigin.DEFAULT)
                {
                    this.DefaultWorkspace = fw;
                }

                return;
            }

            // The add and the cache insert happen under the Library lock, so a concurrent
            // LoadOrUpdateWorkspace for the same entity cannot interleave with them.
            lock (Library)
            {
                AcwGenericEntity information = new AcwGenericEntity();

                information.Properties["WorkspaceData"] = Serialise(space);

                information.Properties["CreatedBy"] = this.Session.ClientId.ToString();

                information.Legend = space.Name;
                information.IconId = space.Icon;

                // Only positive numbers are sent, so 0 and -1 leave the choice to the store or
                // store none.
                if (space.UserNumber > 0)
                {
                    information.UserNumber = new AcwUserNumber(space.UserNumber);
                }

                int id = Store.AddEntity(token, WorkspaceEntityId, information, allocateUserNumber);

                space.Id = id;

                AcwUserNumber number = Store.GetUserNumber(WorkspaceEntityId, id);

                // An empty stored number is represented locally as 0.
                space.UserNumber = number.Length > 0 ? number[0] : 0;

                Library.Add(space.Id, space);
            }
        }

        /// <summary>
        /// Applies without forcing open windows closed; the workspace's own RemoveOpenWindows
        /// setting is passed through Apply.
        /// </summary>
        public void ApplyWorkspace(int id)
        {
            ApplyWorkspace(id, false);
        }

        /// <summary>
        /// Restoring a shutdown workspace or the default passes true here so existing windows are
        /// removed regardless of the workspace's setting.
        /// </summary>
        private void ApplyWorkspace(int id, bool forceRemoveOpenWindows)
        {
            Workspace space = GetWorkspace(id);
            space.Apply(this.MenuSystem, forceRemoveOpenWindows);
			
        }

        /// <summary>
        /// Gets a workspace object for given id
        /// Note: This is the only route to the storage library. GetWorkspace provides uptodate workspace information from Titan, and is shared among clients
        /// 
        /// </summary>
        /// <param name="id">if of workspace to return</param>
        /// <returns>the desired workspace object</returns>
        private Workspace GetWorkspace(int id)
        {
            // Lookup order is the user cache, then the factory cache, then the store.
            Workspace space;

            if (Library.TryGetValue(id, out space))
            {
                return space;
            }

            FactoryWorkspace fw;

            if(FactoryWorkspaceLibrary.TryGetValue(id, out fw))
            {
                return fw;
            }
            
            // When the stored entity has no WorkspaceData, LoadOrUpdateWorkspace caches nothing
            // and this path returns null instead of throwing.
            if (Store.DoesItemExist(WorkspaceEntityId, id))
            {
                AcwGenericEntity workspaceInfo = Store.GetItemInformation(WorkspaceEntityId, id);

                LoadOrUpdateWorkspace(workspaceInfo);

                if (Library.TryGetValue(id, out space))
                {
                    return space;
                }
                
                return null;
            }

            // Only an id absent from both caches and from the store reaches this exception.
            throw new ObvolinExpertPanelException("Unknown workspace id " + id);
        }

        /// <summary>
        /// Builds or refreshes the cached workspace for one store entity. An already cached object
        /// is re-initialised and reloaded in place, so references held elsewhere stay valid. A null
        /// entity, or one without WorkspaceData, is ignored completely.
        /// </summary>
        private void LoadOrUpdateWorkspace(AcwGenericEntity workspaceInfo)
        {
            lock (Library)
            {
                if (workspaceInfo == null || !workspaceInfo.Properties.ContainsKey("WorkspaceData"))
                {
                    return;
                }

                Workspace space;

                if (!Library.TryGetValue(workspaceInfo.Id, out space))
                {
                    space = new Workspace { Id = workspaceInfo.Id };
                    Library[space.Id] = space;
                }
                else
                {
                    space.Initialise();
                }

                // Recovery case in which the object cached under this key carries a different Id;
                // it is re-keyed to the store id and the mismatch is logged as an error.
                if(space.Id != workspaceInfo.Id)
                {
                    int mapId = space.Id;
                    int titanId = workspaceInfo.Id;
                    
                    Library.Remove(space.Id);
                    space.Id = workspaceInfo.Id;
                    Library[space.Id] = space;
                    
                    ExceptionManager.LogException(new ApplicationException(string.Format("Had to recover from corrupt workspace id map {0} reassigned to {1}", mapId, titanId)), System.Diagnostics.TraceEventType.Error);
                }

                object workspaceData;

                if (workspaceInfo.Properties.TryGetValue("WorkspaceData", out workspaceData) && workspaceData is string)
                {
                    string xml = (string)workspaceData;
                    // DTDs are ignored and no resolver is set, so the stored XML cannot pull in
                    // external content while being parsed.
                    XPathDocument doc = new XPathDocument(XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));

                    XPathNavigator node = doc.CreateNavigator();
                    // Moves from the document root onto its first child, the element Save wrote,
                    // before handing it to Load.
                    node.MoveToFirstChild();
                    
                    space.Load(node, new Weltezo.Menus.Providers.ActionProvider());
                }

                // Name, icon, user number and halo come from the entity's own fields after the XML
                // load, so the store's values override anything in the serialised data.
                space.Name = workspaceInfo.Legend;
                space.Icon = workspaceInfo.IconId;
                
                space.UserNumber = workspaceInfo.UserNumber.Length > 0 ? workspaceInfo.UserNumber[0] : 0;

                space.Halo = workspaceInfo.Halo.GetArgbValue();

                object value;

                // CreatedBy is copied into metadata because the shutdown workspace logic matches
                // on it to find this client's spaces.
                if (workspaceInfo.Properties.TryGetValue("CreatedBy", out value) && value is string)
                {
                    space.MetaData["CreatedBy"] = (string)value;
                }
            }
        }

        /// <summary>
        /// Factory ids return the factory-specific information type; an unknown id throws from
        /// GetWorkspace.
        /// </summary>
        public WorkspaceInformation GetWorkspaceInformation(int id)
        {
            Workspace space = GetWorkspace(id);

            if(space is FactoryWorkspace)
            {
                return new FactoryWorkspaceInformation((FactoryWorkspace)space);
            }

            return new WorkspaceInformation(space);
        }

	    /// <summary>
	    /// Materialised into a list, so later changes to the factory library do not affect the
	    /// returned sequence.
	    /// </summary>
	    internal IEnumerable<FactoryWorkspaceInformation> GetFactoryWorkspaces()
	    {
            return this.FactoryWorkspaceLibrary.Select(w => new FactoryWorkspaceInformation(w.Value)).ToList();
	    }
        
        /// <summary>
        /// An id that cannot be resolved throws from GetWorkspace before any deletion happens.
        /// </summary>
        public void Delete(int id, AcwTransactionToken token = null)
        {
            Workspace space = GetWorkspace(id);
            Delete(space, token);
        }

	    /// <summary>
	    /// Factory workspaces are ignored without error. Without a token a fresh one is created.
	    /// The cache entry is removed here and again when the store's ItemDeleted callback arrives,
	    /// which is harmless since removing a missing key does nothing.
	    /// </summary>
	    private void Delete(Workspace space, AcwTransactionToken token = null)
        {
            if(!space.IsFactory)
            {
                Store.DeleteEntity(token == null ? Session.CreateToken() : token, WorkspaceEntityId, space.Id);
                Library.Remove(space.Id);
			}
        }

        /// <summary>
        /// A number that is already taken is dropped without error. The cache is updated
        /// immediately instead of waiting for the UserNumber property callback.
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
        /// Updates only the store; the cache catches up through the UserNumber property change
        /// callbacks.
        /// </summary>
        public void SetUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            Store.SetUserNumbers(token, WorkspaceEntityId, idToUserNumber);
        }

        /// <summary>
        ///Computes mapping of mutiple workspaces referred by id to a singel contigous block of user numbers. This will repatriate and reserve a space of user numbers
        /// </summary>
        /// <param name="workspaceIds">workspaces whose user numbers need to be adjusted</param>
        /// <param name="idsToIgnore">Ids in this list will be ignored when assigning free user numbers</param>
        /// <param name="start">start number of user number block. This will be updated with original start, if first is true</param>
        /// <param name="first">start with user number {start}, default : false</param>
        /// <returns>Mapping which can be fed into SetUserNumbers to adjust user numbers of supplied workspaces</returns>
        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> workspaceIds, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first)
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

        /// <summary>
        /// Asks only the store, so numbers held by in-memory factory workspaces are not counted as
        /// taken.
        /// </summary>
        public bool IsUserNumberFree(int userNumber)
        {
            return Store.DoesUserNumberExist(WorkspaceEntityId, new AcwUserNumber(userNumber)) == false;
        }

        public int GetNextFreeUserNumber(int start)
        {
            // Only the first element of the returned number is used.
            return Store.GetNextFreeUserNumber(WorkspaceEntityId, new AcwUserNumber(start), true)[0];
        }

        /// <summary>
        /// Needs two store calls: an existence check, then a lookup of the store id behind the
        /// number. Service faults are logged and reported as not found, but any other exception,
        /// including GetWorkspace's unknown-id exception, propagates.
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
                int titanId = Store.GetTitanIdFromUserNumber(WorkspaceEntityId, userNumber);
                var ws = GetWorkspace(titanId);
                if (ws != null)
                {
                    spaceInfo = new WorkspaceInformation(ws);
                    return true;
                }
            }
            catch (FaultException e)
            {
                ExceptionManager.LogException(e);
            }
            spaceInfo = null;
            return false;
        }
        #endregion
        #region Persistence

        /// <summary>
        /// Synchronising runs before the node check, so the cache is filled from the store even
        /// when the XML turns out to have the wrong root and the method throws.
        /// </summary>
        public void Load(XPathNavigator node, Weltezo.Menus.Providers.ActionProvider provider)
        {
            //Load Workspaces from Titan
            SyncroniseWithTitan();

            // Load old workspaces
            if (node.Name != WorkspaceManager.XmlNodeName)
            {
                throw new ObvolinExpertPanelException("Couldn't load workspace manager from workspaceManager node");
            }

            LoadOldWorkspaces(node, provider);
        }
        
        /// <summary>
        /// Does nothing while disconnected. Every stored workspace entity is loaded or refreshed in
        /// place, but cached workspaces the store no longer holds are not removed here.
        /// </summary>
        public void SyncroniseWithTitan()
        {
            if(Store != null)
            {
                List<AcwGenericEntity> workspaces = Store.GetItemsInformation(WorkspaceEntityId);
                
                foreach (AcwGenericEntity workspace in workspaces)
                {
                    LoadOrUpdateWorkspace(workspace);
                }
            }
        }

        /// <summary>
        /// Each workspace element becomes a factory workspace held only in memory; the token passes
        /// through to AddWorkspace, which never uses it for factory spaces. A failing element is
        /// logged with its XML and skipped, so one bad entry does not stop the rest.
        /// </summary>
        public void LoadFactoryWorkspaces(XPathNavigator node, Weltezo.Menus.Providers.ActionProvider provider, AcwTransactionToken token)
        {
            foreach (XPathNavigator workspaceNode in node.Select("workspace"))
            {
                try
                {
                    Workspace space = new FactoryWorkspace();
                    space.Load(workspaceNode, provider);

                    AddWorkspace(space, false, token);
                }
                catch (Exception ex)
                {
                    Exception e = new ObvolinExpertPanelException("Failed to load workspace node", ex);
                    e.Data["xmlFragement"] = workspaceNode.OuterXml;
                    ExceptionManager.LogException(e);
                }
            }
        }

        /// <summary>
        /// All legacy workspaces are added under a single script token. Shutdown spaces keep their
        /// origin and every other origin becomes USER. A number already used in the store is
        /// cleared to 0, and because the add does not allocate, such a space stays without a
        /// number.
        /// </summary>
        public void LoadOldWorkspaces(XPathNavigator node, Weltezo.Menus.Providers.ActionProvider provider)
        {
            AcwTransactionToken token = this.Session.CreateScriptToken();
                
            foreach (XPathNavigator workspaceNode in node.Select("workspace"))
            {
                try
                {
                    Workspace space = new Workspace();
                    space.Load(workspaceNode, provider);


                    // Keep shutdown spaces, mark all other spaces deserialised from XML as user spaces
                    if (space.Origin != WorkspaceOrigin.SHUTDOWN)
                    {
                        space.Origin = WorkspaceOrigin.USER;
                    }

                    // If we are loading a persisted workspace with a user number that is currently in use by titan, then strip it off.
                    if (Store.DoesUserNumberExist(WorkspaceEntityId, new AcwUserNumber(space.UserNumber)))
                    {
                        space.UserNumber = 0;
                    }

                    // The id from the XML is captured before AddWorkspace overwrites it with the
                    // store id; for example, XML id 3 stored as 41 records 3→41.
                    int oldId = space.Id;
                    AddWorkspace(space, false, token);

                    oldSpaceIdToNewId[oldId] = space.Id;
                }
                catch (Exception ex)
                {
                    Exception e = new ObvolinExpertPanelException("Failed to load workspace node", ex);
                    e.Data["xmlFragement"] = workspaceNode.OuterXml;
                    ExceptionManager.LogException(e);
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, so its contents change with later loads and Reset.
        /// </summary>
        public IEnumerable<KeyValuePair<int, int>> GetMigratedIds()
        {
            return oldSpaceIdToNewId;
        }
        
        /// <summary>
        /// Clears only user workspaces and the migration map; factory workspaces and
        /// DefaultWorkspace survive a reset.
        /// </summary>
        public void Reset()
        {
            lock(Library)
            {
                Library.Clear();
                oldSpaceIdToNewId.Clear();
            }
        }


        /// <summary>
        /// Factory ids are skipped. Only the store is changed here, and the cached name follows
        /// when the Legend property callback arrives.
        /// </summary>
        public void SetName(int workspaceId, string name)
        {
            if(!IsFactoryWorkspace(workspaceId))
            {
                Store.SetLegend(Session.CreateToken(), WorkspaceEntityId, workspaceId, name);
            }
        }

        /// <summary>
        /// As with SetName, the cached icon follows via the IconId callback.
        /// </summary>
        public void SetIcon(int workspaceId, int iconId)
		{
            if(!IsFactoryWorkspace(workspaceId))
            {
                Store.SetIconId(Session.CreateToken(), WorkspaceEntityId, workspaceId, iconId);
			}
        }

        /// <summary>
        /// As with SetName, the cached halo follows via the Halo callback.
        /// </summary>
        public void SetHalo(int workspaceId, AcwColour halo)
		{
            if(!IsFactoryWorkspace(workspaceId))
            {
                Store.SetHalo(Session.CreateToken(), WorkspaceEntityId, workspaceId, halo);
            }
        }

        /// <summary>
        /// Checks only the two caches, so a workspace that exists in the store but has not been
        /// loaded yet reports false.
        /// </summary>
        public bool WorkspaceExists(int id)
        {
			return Library.ContainsKey(id) || FactoryWorkspaceLibrary.ContainsKey(id);
        }

        #endregion
        /// <summary>
        /// Returns all the workspaces
        /// </summary>
        /// <returns>IEnumerable of all the workspace ids</returns>
        public IEnumerable<int> GetAllWorkspaces()
        {
            List<int> ids = new List<int>();
            foreach (var space in this.Library.Values.Where(space => space.Origin != WorkspaceOrigin.SHUTDOWN))
            {
                ids.Add(space.Id);
            }
            return ids;
        }

        /// <summary>
        /// Deletes shutdown workspaces created by this client or with no recorded creator, leaving
        /// other clients' ones, then records a new one from all windows with removeOthers set and
        /// no user number. ToArray takes the snapshot first because Delete removes entries from
        /// Library.
        /// </summary>
        public int UpdateShutdownWorkspace()
        {
            var existingShutdownSpaces = this.Library.Values.Where(s => 
			    {
			        if(s.Origin == WorkspaceOrigin.SHUTDOWN)
			        {
			            string client;
			            if(!s.MetaData.TryGetValue("CreatedBy", out client) || string.IsNullOrEmpty(client))
			            {
			                // No client defined -> delete anyway
			                return true;
			            }
			            
			            // Delete only if client is this client
                        return client == Session.ClientId.ClientId;
			        }
			        return false;
			    }
			).ToArray();
			    
            foreach(var space in existingShutdownSpaces)
            {
			    Delete(space);
            }
            
            return RecordWorkspace(false, true, -1, WorkspaceOrigin.SHUTDOWN);
		}

        /// <summary>
        /// Restore order: an explicit positive id that exists is applied with forced window removal
        /// and then deleted; otherwise the first shutdown space created by this client is applied
        /// and kept; otherwise the last one in the cache's enumeration order; otherwise the default
        /// workspace, and only that final case returns false.
        /// </summary>
        public bool RestoreShutdownSpace(int shutdownId)
        {
            if (shutdownId > 0 && this.WorkspaceExists(shutdownId))
            {
                ApplyWorkspace(shutdownId, true);
                Delete(shutdownId);
                
                return true;
            }
            
            string client;
            
            foreach (var space in this.Library.Values.Where(s => s.Origin == WorkspaceOrigin.SHUTDOWN))
            {
                if(space.MetaData.TryGetValue("CreatedBy", out client))
                {
                    if (client == Session.ClientId.ClientId)
                    {
                        ApplyWorkspace(space.Id, true);
                        return true;
                    }
                }
            }

            // The loop body returns on its first pass, so this applies at most one workspace, the
            // last in enumeration order.
            foreach (var space in this.Library.Values.Where(s => s.Origin == WorkspaceOrigin.SHUTDOWN).Reverse())
            {
                ApplyWorkspace(space.Id, true);
                return true;
            }

            ApplyDefaultWorkspace();
            return false;
        }

        /// <summary>
        /// Local settings are reset before the default is applied with forced window removal. A
        /// missing default is logged as a warning rather than thrown.
        /// </summary>
        public void ApplyDefaultWorkspace()
        {
            if (this.DefaultWorkspace != null)
            {
                DefaultWorkspace.ResetLocalSettings(MenuSystem);

                DefaultWorkspace.Apply(this.MenuSystem, true);
            }
            else
            {
                ExceptionManager.LogException(new Exception("Default factory workspace not found."), System.Diagnostics.TraceEventType.Warning);
            }
        }

        private void ResetWorkspaceLocalSettings(int id)
        {
            // The indexer throws for ids not in the user cache, so factory ids and unloaded store
            // items fail here.
            Workspace space = this.Library[id];
            space.ResetLocalSettings(MenuSystem);
        }

	    /// <summary>
	    /// Entity type name used for every store call and for filtering store callbacks down to
	    /// workspaces.
	    /// </summary>
	    public const string WorkspaceEntityId = "Workspace";
	    /// <summary>
	    /// Root element name Load requires before migrating legacy workspaces.
	    /// </summary>
	    public const string XmlNodeName = "workspaceManager";
        private Weltezo.Titan.Controllers.Session.ITitanSession session;

        #region ITitanController

        /// <summary>
        /// Moves the Connected and Disconnected handlers from the old session to the new one.
        /// Within this class the store client is only created by the Connected event, so assigning
        /// a session that is already connected leaves Store null until it connects again.
        /// </summary>
        public Titan.Controllers.Session.ITitanSession Session
		{
			get
			{
				return session;
			}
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

        private Titan.Controllers.Session.TitanClientAdaptor<IGenericEntityStore, IGenericEntityNotificationsEvents> titanEntityStoreClient;
		/// <summary>
		/// The reference check keeps the same client from being subscribed twice. Changing the
		/// client moves the three callback handlers from the old one to the new one.
		/// </summary>
		protected Titan.Controllers.Session.TitanClientAdaptor<IGenericEntityStore, IGenericEntityNotificationsEvents> EntityStoreClient
		{
			get
			{
				return titanEntityStoreClient;
			}
			set
			{
				if (!object.ReferenceEquals(titanEntityStoreClient, value))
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
		/// Null while disconnected. SyncroniseWithTitan is the only member that checks for this;
		/// every other store call here needs a connected session.
		/// </summary>
		public virtual IGenericEntityStore Store
		{
			get
			{
				if (EntityStoreClient != null)
				{
					return EntityStoreClient.Client;
				}

				return null;
			}
		}

		/// <summary>
		/// The adaptor is given actions that subscribe and unsubscribe this client to notifications
		/// for the workspace entity type only.
		/// </summary>
		protected virtual void OnSessionConnected(object sender, EventArgs e)
		{
			EntityStoreClient = Session.GetClient<IGenericEntityStore, IGenericEntityNotificationsEvents>(
				c => { c.SubscribeToEvents(WorkspaceEntityId, Session.ClientId); },
				c => { c.UnSubscribeFromEvents(WorkspaceEntityId, Session.ClientId); }
			);
		}

		protected virtual void OnSessionDisconnected(object sender, EventArgs e)
		{
			// Going through the setter also unhooks the store callbacks.
			EntityStoreClient = null;
		}

		#endregion
		#region Handling Store Events

	    /// <summary>
	    /// Ignores other entity types and queues the cache update. Legend, IconId, UserNumber and
	    /// Halo are patched directly, while WorkspaceData triggers a full refetch and reload. Every
	    /// change, including unrecognised property ids, raises WorkspaceChanged. The catch covers
	    /// only the filtering and enqueuing.
	    /// </summary>
	    private void CallbackEvents_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
        {
            try
            {
                if (e.Type != WorkspaceEntityId)
                    return;

                notificationQueue.Invoke(() =>
                    {
                        Workspace space = GetWorkspace(e.ItemId);

                        switch (e.PropertyId)
                        {
                            case "Legend":

                                space.Name = (string)e.NewValue;
                                break;

                            case "IconId":

                                space.Icon = (int)e.NewValue;
                                break;

                            case "UserNumber":

                                // Same rule as loading: the first element of the number, or 0 when
                                // empty.
                                space.UserNumber = ((AcwUserNumber)e.NewValue).Length > 0 ? ((AcwUserNumber)e.NewValue)[0] : 0;
                                break;

                            case "Halo":

                                space.Halo = (int)e.NewValue;
                                break;

                            case "WorkspaceData":

                                LoadOrUpdateWorkspace(Store.GetItemInformation(WorkspaceEntityId, e.ItemId));
                                break;
                        }
                    
                        OnWorkspaceUpdated(e.ItemId);
                    });
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
            }
        }
        
		public event EventHandler<Controllers.Handles.EventArgs<int>> WorkspaceChanged;

        /// <summary>
        /// Raised with the store id of the changed workspace, and only from the property change
        /// path.
        /// </summary>
        private void OnWorkspaceUpdated(int titanId)
        {
            if (this.WorkspaceChanged != null)
            {
                this.WorkspaceChanged(this, new Handles.EventArgs<int>(titanId));
            }
        }

        /// <summary>
        /// Removes only from the user cache and under the Library lock; factory workspaces cannot
        /// be affected.
        /// </summary>
        private void CallbackEvents_ItemDeleted(object sender, ItemDeletedEventArgs e)
        {
            try
            {
                if (e.Type != WorkspaceEntityId)
                    return;

                notificationQueue.Invoke(() =>
                    {
                        lock (Library)
                        {
                            Library.Remove(e.ItemId);
                        }
                    });
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
            }
        }

	    /// <summary>
	    /// GetWorkspace fetches and caches the new entity, and its result is discarded. No
	    /// WorkspaceChanged is raised for creations.
	    /// </summary>
	    private void CallbackEvents_ItemCreated(object sender, ItemCreatedEventArgs e)
        {
            try
            {
                if (e.Type != WorkspaceEntityId)
                    return;

                notificationQueue.Invoke(() => GetWorkspace(e.ItemId));
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
            }
        }

        #endregion
        
        /// <summary>
        /// Decided purely by membership in the in-memory factory library.
        /// </summary>
        internal bool IsFactoryWorkspace(int id)
        {
            return FactoryWorkspaceLibrary.ContainsKey(id);
        }
	}
}
