/*
 * Keeps the console's user macros and the menu system's library macros on handles and answers the
 * handle controller's per-handle requests for both. While a session is connected, store
 * notifications for the macro entity type keep two things current: an info item per TitanId, and a
 * cached UserMacro that UpdateInfoItemMarshalled builds from the stored macro xml. Recall, copy
 * and the legend, notes, icon, halo and user-number accessors write to the store for a MacroHandle
 * and fall back to the menu system's macros for a MacroLibraryHandle. Every store call needs a
 * connected session, because Store is null otherwise. The userMacros cache is shared between
 * notification handling and recall, so each access locks it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Macros;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// User macros and the macro library. A user macro is an item of the console's entity store
    /// whose "MacroData" property holds the macro xml (read by MacroStateInfo); it sits on a
    /// MacroHandle keyed by its TitanId. A library macro is one of the menu system's macros and
    /// sits on a MacroLibraryHandle keyed by its macro id; it has no info.
    /// </summary>
    public class UserMacroController : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider
    {
        // The entity store type of user macros, named as their handle.
        public const string EntityId = "Macro";
        /// <summary>
        /// Entity property that GetNotes reads and SetNotes writes on the store item.
        /// </summary>
        public const string NotesPropertyId = "Notes";

        private readonly MenuManager menus;
        private readonly HandleController handleController;
        /// <summary>
        /// Maps TitanIds to the MacroHandles claimed through the handle controller. GetHandleFromId
        /// locks it while it looks up and claims, and GetAllHandles lists its contents.
        /// </summary>
        private readonly TitanToHandleMap<MacroHandle> handleMap;
        /// <summary>
        /// Built macros keyed by TitanId. UpdateInfoItemMarshalled fills it, item deletion removes
        /// from it, and recall reads it; every access locks the dictionary itself.
        /// </summary>
        private readonly Dictionary<int, UserMacro> userMacros = new Dictionary<int, UserMacro>();
        private ITitanSession session;
        /// <summary>
        /// Set only between the session's Connected and Disconnected events; Store is derived from
        /// it.
        /// </summary>
        private TitanClientAdaptor<IGenericEntityStore, IGenericEntityNotificationsEvents> entityStoreClient;

        public UserMacroController(MenuManager menus, HandleController handles, IconController icons, ShowController show)
            : base(true)
        {
            this.menus = menus;
            this.handleController = handles;
            handleMap = new TitanToHandleMap<MacroHandle>(handles);
            // Registering both handle types routes the provider calls for user macros and for
            // library macros to this one controller.
            handles.RegisterHandleActionsController(typeof(MacroHandle), this);
            handles.RegisterHandleActionsController(typeof(MacroLibraryHandle), this);

            // Exposes the controller under "UserMacros.Controller" as soon as it is constructed.
            RegisterInterfaces();
        }

        public override void RegisterInterfaces()
        {
            // Named after PanelManagerBase.UserMacros, as the other controllers' "<Area>.Controller".
            Provider.RegisterProperty("UserMacros.Controller", this);
        }

        public override string XmlNodeName
        {
            get { return "userMacroController"; }
        }

        public ITitanSession Session
        {
            get { return session; }
            set
            {
                // Unhooks the previous session before hooking the new one, so a replaced session
                // stops driving connect and disconnect here; assigning null, as Dispose does, only
                // unhooks.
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
        /// Null while the session is not connected.
        /// </summary>
        protected IGenericEntityStore Store
        {
            get { return entityStoreClient != null ? entityStoreClient.Client : null; }
        }

        private void OnSessionConnected(object sender, EventArgs e)
        {
            // The two lambdas subscribe to and unsubscribe from events for the macro entity type,
            // both under the session's client id, so only macro notifications arrive.
            entityStoreClient = Session.GetClient<IGenericEntityStore, IGenericEntityNotificationsEvents>(c => c.SubscribeToEvents(EntityId, Session.ClientId), c => c.UnSubscribeFromEvents(EntityId, Session.ClientId));
            entityStoreClient.CallbackEvents.ItemCreated += CallbackEvents_ItemCreated;
            entityStoreClient.CallbackEvents.ItemDeleted += CallbackEvents_ItemDeleted;
            entityStoreClient.CallbackEvents.ItemPropertyChanged += CallbackEvents_ItemPropertyChanged;
        }

        private void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Null when no connection was made, so a disconnect then only leaves everything as it
            // is.
            if (entityStoreClient != null)
            {
                entityStoreClient.CallbackEvents.ItemCreated -= CallbackEvents_ItemCreated;
                entityStoreClient.CallbackEvents.ItemDeleted -= CallbackEvents_ItemDeleted;
                entityStoreClient.CallbackEvents.ItemPropertyChanged -= CallbackEvents_ItemPropertyChanged;
                // Clearing the client makes Store null, which the store-dependent members treat as
                // disconnected.
                entityStoreClient = null;
            }
        }

        private void CallbackEvents_ItemCreated(object sender, ItemCreatedEventArgs e)
        {
            // Notifications for other entity types are ignored here.
            if (e.Type == EntityId)
            {
                EnsureItemExists(e.ItemId, GetInfoOptions.ForceAsyncUpdate);
            }
        }

        private void CallbackEvents_ItemDeleted(object sender, ItemDeletedEventArgs e)
        {
            if (e.Type == EntityId)
            {
                // The cached macro is removed before the info deletion is signalled, so code
                // reacting to the deletion no longer finds the macro to recall.
                lock (userMacros)
                {
                    userMacros.Remove(e.ItemId);
                }
                InfoItemDeleted(e.ItemId);
            }
        }

        private void CallbackEvents_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
        {
            if (e.Type == EntityId)
            {
                // EnsureItemExists comes first so that a changed macro this client had not yet
                // seen has an info item for UpdateInfoItem to refresh.
                EnsureItemExists(e.ItemId, GetInfoOptions.ForceAsyncUpdate);
                UpdateInfoItem(e.ItemId);
            }
        }

        protected override StateInfo CreateInfoItem()
        {
            return new MacroStateInfo();
        }

        /// <summary>
        /// Reads the item from the store and builds its macro from the macro xml.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                var macroInfo = (MacroStateInfo)info;
                // The fresh entity is kept on the info; GetEntity reads it, which feeds the
                // legend, notes, icon, halo and user-number getters.
                macroInfo.EntityInfo = Store.GetItemInformation(EntityId, id);

                // A null XmlResolver stops the stored xml from pulling in external DTDs or
                // entities while it loads.
                var doc = new XmlDocument { XmlResolver = null };
                // MacroData must hold a string; its root element is what Macro.LoadXml reads,
                // matching the "macro" wrapper that CopyMacroLibrary writes.
                doc.LoadXml((string)macroInfo.EntityInfo.Properties["MacroData"]);
                var macro = new Macro { PluginManager = menus.PluginManager };
                macro.LoadXml(doc.DocumentElement, MenuLanguage.Empty);
                lock (userMacros)
                {
                    // The indexer replaces any earlier build for the same TitanId, so each update
                    // rebuilds the macro from scratch.
                    userMacros[id] = new UserMacro(macro, macroInfo);
                }

                // Raised only after the cache holds the new macro, so listeners see a consistent
                // state.
                macroInfo.OnUpdated();
            }
            catch (CommunicationException exception)
            {
                // Only communication failures are caught and logged, which leaves the cache and
                // info unchanged; xml or cast failures propagate.
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        #region Macros

        /// <summary>
        /// A user macro with the id is preferred to the library macro of the same id; null when
        /// neither exists.
        /// </summary>
        public Handle GetMacroHandleFromId(string macroId)
        {
            UserMacro userMacro;
            lock (userMacros)
            {
                // A linear scan by MacroId; if two user macros share an id, whichever the
                // dictionary enumerates first is used.
                userMacro = userMacros.Values.FirstOrDefault(m => m.MacroId == macroId);
            }
            if (userMacro != null)
            {
                // Going through GetHandleFromId gives a macro without a handle an unassigned one.
                return GetHandleFromId(userMacro.Info.TitanId);
            }
            if (menus.Macros != null && menus.Macros.Macros.ContainsKey(macroId))
            {
                // Searching every handle, unassigned ones included, reuses an existing library
                // handle rather than claiming a second one for the same macro id.
                var handle = handleController.GetAllHandles(true).OfType<MacroLibraryHandle>().FirstOrDefault(h => h.MacroId == macroId);
                if (handle == null)
                {
                    // Group "Unassigned" at page 0, index 0 is the same placeholder that
                    // GetHandleFromId creates and that GetAllHandles filters out by group name.
                    handle = new MacroLibraryHandle("Unassigned", 0, 0, macroId);
                    handleController.ClaimUnassignedHandle(handle);
                }
                return handle;
            }
            return null;
        }

        public void RecallMacro(Handle handle)
        {
            var macroHandle = handle as MacroHandle;
            if (macroHandle != null)
            {
                UserMacro userMacro;
                lock (userMacros)
                {
                    userMacros.TryGetValue(macroHandle.TitanId, out userMacro);
                }
                // The cache may lack the macro when its update has not completed or failed with a
                // communication error; recall then throws a menu error that reports the TitanId.
                if (userMacro == null)
                {
                    throw new ObvolinMenuErrorReportException(string.Format("The macro {0} could not be found.", macroHandle.TitanId));
                }
                // Runs the Sequence section without parameters; handles of any other type are
                // ignored by this overload.
                userMacro.Item.BeginRun(MacroSection.Sequence);
            }
            else if (handle is MacroLibraryHandle)
            {
                menus.Macros.BeginRunMacro(((MacroLibraryHandle)handle).MacroId);
            }
        }

        /// <summary>
        /// Runs the user macro with the id, else the library macro with the id.
        /// </summary>
        public void RecallMacro(string macroId, params ActionParameter[] parameters)
        {
            UserMacro userMacro;
            lock (userMacros)
            {
                userMacro = userMacros.Values.FirstOrDefault(m => m.MacroId == macroId);
            }
            if (userMacro != null)
            {
                userMacro.Item.BeginRun(MacroSection.Sequence, parameters);
            }
            else
            {
                // Falls back to the library without checking that it knows the id.
                menus.Macros.BeginRunMacro(macroId, MacroSection.Sequence, parameters);
            }
        }

        /// <summary>
        /// Adds the library macro to the store as a user macro and puts it on a new handle.
        /// </summary>
        public void CopyMacroLibrary(AcwTransactionToken token, Handle handle, string group, int page, int index, bool copyLegend, out int newMacroId)
        {
            // The handle must be a MacroLibraryHandle; any other type throws InvalidCastException
            // at this cast.
            string macroId = ((MacroLibraryHandle)handle).MacroId;
            Macro macro;
            if (!menus.Macros.Macros.TryGetValue(macroId, out macro))
            {
                throw new ObvolinMenuErrorReportException(string.Format("A macro with the id '{0}' could not be found.", macroId));
            }

            var xml = new StringWriter();
            // The macro is written inside a "macro" element with no xml declaration, giving the
            // string that UpdateInfoItemMarshalled later loads and reads through its
            // DocumentElement.
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("macro");
                macro.SaveXml(writer);
                writer.WriteEndElement();
            }

            // With copyLegend false the legend is empty, so GetDescription shows the handle name
            // for the copy.
            var entity = new AcwGenericEntity { EntityType = EntityId, Legend = copyLegend ? handle.Legend : string.Empty };
            entity.Properties["MacroData"] = xml.ToString();
            // The returned TitanId becomes both the out value and the key of the new handle.
            newMacroId = Store.AddEntity(token, EntityId, entity, true);

            // The handle is claimed under the same token as the AddEntity call.
            handleController.ClaimHandle(token, new MacroHandle(group, page, index, newMacroId));
        }

        #endregion

        #region IHandleFunctionProvider Members

        public StateInfo GetInfo(Handle handle)
        {
            var macroHandle = handle as MacroHandle;
            // Library handles have no info, so the getters built on GetEntity fall through to
            // their defaults.
            return macroHandle != null ? GetInfoItem(macroHandle.TitanId) : null;
        }

        private AcwGenericEntity GetEntity(Handle handle)
        {
            var info = GetInfo(handle) as MacroStateInfo;
            return info != null ? info.EntityInfo : null;
        }

        public void RegisterInfoClient(object client, Handle handle)
        {
        }

        public void DeRegisterInfoClient(object client, Handle handle)
        {
        }

        public string GetDescription(Handle handle, bool shortDescription)
        {
            string legend = GetLegend(handle);
            // A null or empty legend falls back to the handle's name.
            return string.IsNullOrEmpty(legend) ? handle.HandleName : legend;
        }

        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            // ToList takes a snapshot, so releasing handles cannot change the sequence being
            // iterated.
            foreach (Handle handle in handles.ToList())
            {
                var macroHandle = handle as MacroHandle;
                if (macroHandle != null)
                {
                    // Only user macros are deleted from the store; every handle, library ones
                    // included, is released.
                    Store.DeleteEntity(token, EntityId, macroHandle.TitanId);
                }
                handleController.ReleaseHandle(token, handle);
            }
        }

        /// <summary>
        /// A user macro is copied on the server; a library macro is added as a new user macro.
        /// </summary>
        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            foreach (HandleAndDestinationIndex src in srcHandles)
            {
                var macroHandle = src.Handle as MacroHandle;
                try
                {
                    if (macroHandle != null)
                    {
                        // The server copies the entity and returns the new TitanId, which is
                        // claimed at the source's destination index.
                        int newTitanId = Store.CopyEntity(token, EntityId, macroHandle.TitanId);
                        handleController.ClaimHandle(token, new MacroHandle(destGroup, destPage, src.DestinationIndex, newTitanId));
                    }
                    else if (src.Handle is MacroLibraryHandle)
                    {
                        int newTitanId;
                        CopyMacroLibrary(token, src.Handle, destGroup, destPage, src.DestinationIndex, copyLegend, out newTitanId);
                    }
                }
                catch (FaultException<TitanException> e)
                {
                    throw new ObvolinMenuErrorReportException("Unable to copy macro.", e);
                }
            }
        }

        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            handleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
        }

        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            throw new NotSupportedException();
        }

        public bool IsAllowedGroup(Handle handle, string group)
        {
            // Returns false for every group.
            return false;
        }

        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
            var macroHandle = handle as MacroHandle;
            if (macroHandle != null)
            {
                Store.SetProperty(token, EntityId, macroHandle.TitanId, NotesPropertyId, newNotes);
            }
        }

        public string GetNotes(Handle handle)
        {
            AcwGenericEntity entity = GetEntity(handle);
            object notes;
            // Gives an empty string when there is no entity or no Notes property, and null when
            // the stored value is not a string.
            return entity != null && entity.Properties.TryGetValue(NotesPropertyId, out notes) ? notes as string : string.Empty;
        }

        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            var macroHandle = handle as MacroHandle;
            if (macroHandle != null)
            {
                Store.SetLegend(token, EntityId, macroHandle.TitanId, newLegend);
            }
        }

        /// <summary>
        /// A library macro's legend is its name.
        /// </summary>
        public string GetLegend(Handle handle)
        {
            // A user macro's stored legend comes first; a library macro's name is used after that,
            // and an empty string when neither applies.
            AcwGenericEntity entity = GetEntity(handle);
            if (entity != null)
            {
                return entity.Legend;
            }
            Macro macro;
            var libraryHandle = handle as MacroLibraryHandle;
            if (libraryHandle != null && menus.Macros != null && menus.Macros.Macros.TryGetValue(libraryHandle.MacroId, out macro))
            {
                return macro.Name;
            }
            return string.Empty;
        }

        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            var macroHandle = handle as MacroHandle;
            if (macroHandle != null)
            {
                Store.SetIconId(token, EntityId, macroHandle.TitanId, iconId);
            }
        }

        public int GetIconId(Handle handle)
        {
            AcwGenericEntity entity = GetEntity(handle);
            // 0 when the handle has no entity, for example a library handle.
            return entity != null ? entity.IconId : 0;
        }

        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            var macroHandle = handle as MacroHandle;
            // Only positive TitanIds are written, unlike the other setters, which take any
            // MacroHandle.
            if (macroHandle != null && macroHandle.TitanId > 0)
            {
                Store.SetHalo(token, EntityId, macroHandle.TitanId, newHalo);
            }
        }

        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            AcwGenericEntity entity = GetEntity(handle);
            // The entity's halo goes through GetDisplayHalo for the requested view with
            // AcwColour.Empty as the other colour; with no entity the result is Empty.
            return entity != null ? HandleHaloExtensionMethods.GetDisplayHalo(haloView, entity.Halo, AcwColour.Empty) : AcwColour.Empty;
        }

        public AcwUserNumber GetUserNumber(Handle handle)
        {
            AcwGenericEntity entity = GetEntity(handle);
            // -1 when the handle has no entity.
            return entity != null ? entity.UserNumber : (AcwUserNumber)(-1);
        }

        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            try
            {
                // A number counts as taken when the lookup succeeds; a
                // FaultException<TitanException> from the lookup is read as free, and any other
                // exception propagates.
                Store.GetTitanIdFromUserNumber(EntityId, userNumber);
                return false;
            }
            catch (FaultException<TitanException>)
            { }

            return true;
        }

        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return Store.GetNextFreeUserNumber(EntityId, start, false);
        }

        public bool CanSetUserNumber
        {
            get { return true; }
        }

        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            var macroHandle = handle as MacroHandle;
            if (macroHandle != null)
            {
                Store.SetUserNumber(token, EntityId, macroHandle.TitanId, userNumber);
            }
        }

        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
        }

        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            return null;
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            return null;
        }

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            // handleType is not consulted; only user macro handles from the map are listed, and
            // includeUnassignedHandles false drops those in the "Unassigned" group.
            return from h in handleMap.AllHandles
                   where includeUnassignedHandles || h.GroupName != "Unassigned"
                   select h;
        }

        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            int titanId = Store.GetTitanIdFromUserNumber(EntityId, userNumber);
            // A TitanId of 0 is read as no macro.
            return titanId == 0 ? null : GetHandleFromId(titanId);
        }

        /// <summary>
        /// A macro with no handle yet gets an unassigned one; null when the store has no such item.
        /// </summary>
        public Handle GetHandleFromId(int titanId)
        {
            lock (handleMap)
            {
                MacroHandle handle;
                // The store is only asked when the id is not already mapped; negative ids and a
                // disconnected store give no new handle. The lock covers the lookup and the claim
                // together.
                if (!handleMap.TryGetValue(titanId, out handle) && titanId >= 0 && Store != null && Store.DoesItemExist(EntityId, titanId))
                {
                    handle = new MacroHandle("Unassigned", 0, 0, titanId);
                    handleController.ClaimUnassignedHandle(handle);
                }
                // Null when the id is neither mapped nor present in the store.
                return handle;
            }
        }

        /// <summary>
        /// Every user macro in the store gets a handle and its info.
        /// </summary>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
            // A null handleType means that all handle types are being synchronised.
            if (Store != null && (handleType == null || handleType == typeof(MacroHandle)))
            {
                foreach (AcwGenericEntity info in Store.GetItemsInformation(EntityId))
                {
                    // The handle is ensured first, then the info update is requested, for each
                    // store item of the macro type.
                    GetHandleFromId(info.Id);
                    EnsureItemExists(info.Id, GetInfoOptions.ForceAsyncUpdate);
                }
            }
        }

        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            return Enumerable.Empty<Handle>();
        }

        #endregion

        public override void Reset()
        {
            // Clears the handle map and the macro cache after the base reset; the session
            // subscription is not changed.
            base.Reset();
            handleMap.Clear();
            lock (userMacros)
            {
                userMacros.Clear();
            }
        }

        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Assigning null unhooks the session events before the handle map is disposed.
                Session = null;
                handleMap.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
