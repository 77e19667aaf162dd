/*
 * Keeps a map from store ids to typed handles for one entity store, named by EntityId, and passes
 * handle edits such as delete, copy, legend, icon, halo and user number on to that store. The
 * store client comes from the session: setting Session hooks Connected and Disconnected, and
 * connecting fetches a client subscribed to notifications for EntityId. Setting EntityStoreClient
 * moves the three callback handlers onto the new client, so Store is null before a session
 * connects and after it disconnects. Notifications for this EntityId go through an InvokeQueue and
 * run in arrival order, creating, dropping or patching cached info items. Dispose detaches the
 * session, the client, the map and the queue.
 */
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ServiceModel;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Info items are keyed by the int store id; TIdType is the wrapper type taken by
    /// AddToStoreEntity, and TIdHandleType is the handle type built by CreateHandle and registered
    /// with the handle controller.
    /// </summary>
    public abstract class HandleEntityStoreController<TIdType, TIdHandleType> : InfoController<int>, ITitanController, IHandleFunctionProvider
        where TIdType : IAcwGenericEntityWrapper
        where TIdHandleType : GenericEntityHandle
    {
        /// <summary>
        /// Shared with the handle map; used here to claim, release and move handles.
        /// </summary>
        protected HandleController handleController;
        /// <summary>
        /// Keyed by store id; GetHandle locks on this object while it looks up and claims.
        /// </summary>
        private TitanToHandleMap<TIdHandleType> handleMap;
        private ITitanSession session;
        /// <summary>
        /// Replaced only through the EntityStoreClient property, whose setter keeps the
        /// notification handlers attached to the current client.
        /// </summary>
        private TitanClientAdaptor<IGenericEntityStore, IGenericEntityNotificationsEvents> titanEntityStoreClient;
        /// <summary>
        /// Set in Dispose's finally block so a second Dispose skips the teardown.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Builds a handle for an id with no placement; ClaimHandle uses it for ids found in the
        /// store.
        /// </summary>
        protected abstract TIdHandleType CreateHandle(int titanId);
        /// <summary>
        /// Builds a handle placed at a group, page and index; Copy uses it for the new copy's
        /// destination.
        /// </summary>
        protected abstract TIdHandleType CreateHandle(int titanId, String group, int page, int index);

        /// <summary>
        /// The entityId will be used to identify the pool or entity store that is used for persistent storage
        /// of the entity data.
        /// </summary>
        private string EntityId = String.Empty;

        /// <summary>
        /// The queue used to ensure notification events are processed in the order they are received
        /// because they may be processed on multiple threads.
        /// </summary>
        private InvokeQueue notificationQueue = new InvokeQueue();

        /// <summary>
        /// Create the handle to entity mapping and register with the HandleController so only one instance
        /// of any one entity is displayed in a single view.
        /// </summary>
        public HandleEntityStoreController(string entityId, HandleController handleController)
            : base(true)
        {
            EntityId = entityId;
            this.handleController = handleController;

            // The map gets the handle controller before this controller registers itself for
            // TIdHandleType, so handle requests for that type are routed here.
            HandleMap = new TitanToHandleMap<TIdHandleType>(handleController);
            HandleMap.HandleMapChanged += new EventHandler(HandleMap_HandleMapChanged);
            handleController.RegisterHandleActionsController(typeof(TIdHandleType), this);
            // Exceptions escaping a queued notification handler arrive here instead of being lost
            // on the queue's thread.
            notificationQueue.UnhandledException += new UnhandledExceptionEventHandler(notificationQueue_UnhandledException);
        }

        /// <summary>
        /// Raised when the handle map changes; empty here so subclasses can react.
        /// </summary>
        protected virtual void HandleMap_HandleMapChanged(object sender, EventArgs e)
        {
            
        }

        void notificationQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logged as Critical, while failures to queue a notification are logged as Error.
            ExceptionManager.LogException((Exception)e.ExceptionObject, System.Diagnostics.TraceEventType.Critical);
        }

        public override void Reset()
        {
            base.Reset();
            // Clears the handle map after the base state, so the next GetHandle or
            // SynchroniseHandlesWithTitan call claims handles again.
            HandleMap.Clear();
        }

        /// <summary>
        /// Acts only when handleType is null and a store is connected; it claims a handle for each
        /// store item whose id is not yet in the map, and leaves existing handles alone.
        /// </summary>
        public virtual void SynchroniseHandlesWithTitan(Type handleType)
        {
            if (handleType == null && Store != null)
            {
                List<AcwGenericEntity> itemInformation = Store.GetItemsInformation(EntityId);
                foreach (AcwGenericEntity entity in itemInformation)
                {
                    if (!HandleMap.ContainsKey(entity.Id))
                    {
                        ClaimHandle(entity.Id);
                    }
                }
            }
        }        
    
        private TitanToHandleMap<TIdHandleType> HandleMap
        {
            get { return handleMap; }
            set { handleMap = value; }
        }

        /// <summary>
        /// On a map miss the id is checked against the store and a handle is claimed; if the check
        /// fails the default null is returned, for example id -1 fails the negative test and gives
        /// null.
        /// </summary>
        public GenericEntityHandle GetHandle(int titanId)
        {
            TIdHandleType handle;
            // The lookup and any claim run under the map's lock, so GetHandle calls are serialised
            // with each other.
            lock (HandleMap)
            {
                if (!HandleMap.TryGetValue(titanId, out handle) && IsEntityIdValid(titanId))
                {
                    handle = ClaimHandle(titanId);
                }

                return handle;
            }
        }

        private bool IsEntityIdValid(int titanId)
        {
            // The id is checked for a negative value before the store is called, so a negative id
            // never costs a round trip. With no store client the id is treated as not valid.
            return titanId >= 0 && Store != null && Store.DoesItemExist(EntityId, titanId);
        }

        /// <summary>
        /// Called from SynchroniseHandlesWithTitan, GetHandle and AddToStoreEntity; it hands the
        /// new handle to ClaimUnassignedHandle and does not touch HandleMap itself.
        /// </summary>
        private TIdHandleType ClaimHandle(int titanId)
        {
            TIdHandleType handle = CreateHandle(titanId);
            handleController.ClaimUnassignedHandle(handle);
            return handle;
        }

        public virtual StateInfo GetInfo(Handle handle)
        {
            // A handle of another type throws InvalidCastException here.
            TIdHandleType typedHandle = (TIdHandleType)handle;
            return GetInfoItem(typedHandle.TitanId);
        }

        public GenericEntityStateInfo GetEntityInfo(Handle handle)
        {
            TIdHandleType typedHandle = (TIdHandleType)handle;
            // Gives null when the info item is not a GenericEntityStateInfo; every caller below
            // checks for that.
            return GetInfoItem(typedHandle.TitanId) as GenericEntityStateInfo;
        }

        /// <summary>
        /// Register the setup or info screen with the controller using the Titan ID as the key.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="handle"></param>
        public virtual void RegisterInfoClient(object client, Handle handle)
        {
            // The key is the id held by the loaded info, not the handle's id, so nothing is
            // registered until the info exists.
            GenericEntityStateInfo handleInfo = GetEntityInfo(handle);
            if (handleInfo != null)
            {
                IAcwGenericEntityWrapper info = handleInfo.Info;
                if (info != null)
                {
                    base.RegisterInfoClient(client, info.TitanId);
                }
            }
        }

        public virtual void DeRegisterInfoClient(object client, Handle handle)
        {
            GenericEntityStateInfo handleInfo = GetEntityInfo(handle);
            if (handleInfo != null)
            {
                IAcwGenericEntityWrapper info = handleInfo.Info;
                if (info != null)
                {
                    base.DeRegisterInfoClient(client, info.TitanId);
                }
            }
        }

        /// <summary>
        /// The legend is preferred; without one the handle's name is used, and with no info at all
        /// the result is empty.
        /// </summary>
        public virtual string GetDescription(Handle handle, bool shortDescription)
        {
            StateInfo info = GetInfo(handle);
            if (info != null)
            {
                GenericEntityStateInfo generic = info as GenericEntityStateInfo;
                if (generic != null && generic.Info != null && !string.IsNullOrEmpty(generic.Info.Legend))
                {
                    return generic.Info.Legend;
                }
                return handle.HandleName;
            }
            return String.Empty;
        }

        /// <summary>
        /// The entity is deleted from the store first and its cached info dropped, then the handle
        /// is released under the same token.
        /// </summary>
        public virtual void Delete(AcwTransactionToken token, Handle handle)
        {
            GenericEntityHandle genericHandle = handle as GenericEntityHandle;
            if (genericHandle != null)
            {
                Store.DeleteEntity(token, EntityId, genericHandle.TitanId);
                InfoItemDeleted(genericHandle.TitanId);
            }
            handleController.ReleaseHandle(token, genericHandle);
        }
        
        /// <summary>
        /// The store returns the new id; a handle for it is placed at the destination, claimed in
        /// the same transaction, and then takes the source handle's properties. Store faults are
        /// rethrown as a menu error report.
        /// </summary>
        public virtual void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
        {
            GenericEntityHandle genericHandle = srcHandle as GenericEntityHandle;
            if (genericHandle != null)
            {
                try
                {
                    int copiedId = Store.CopyEntity(token, EntityId, genericHandle.TitanId);
                    TIdHandleType copiedHandle = CreateHandle(copiedId, destGroup, destPage, destIndex);
                    handleController.ClaimHandle(token, copiedHandle);
                    copiedHandle.CopyProperties(srcHandle);
                }
                catch (FaultException<TitanException> fault)
                {
                    throw new ObvolinMenuErrorReportException("Unable to copy generic entity.", fault);
                }
            }
        }

        public virtual void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            // Only the handle's placement changes; the store is not called.
            handleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
        }

        public virtual void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            throw new NotImplementedException();
        }

        public virtual bool IsAllowedGroup(Handle handle, string group)
        {
            // Returns false for every handle and group.
            return false;
        }
        
        public virtual void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
            throw new NotImplementedException();
        }

        public virtual string GetNotes(Handle handle)
        {
            // Notes are not kept for these entities, so this is always empty.
            return string.Empty;
        }

        /// <summary>
        /// Only the store is changed here; the cached info is updated in OnItemPropertyChanged from
        /// store notifications.
        /// </summary>
        public virtual void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            GenericEntityHandle eh = handle as GenericEntityHandle;
            if (eh != null)
            {
                Store.SetLegend(token, EntityId, eh.TitanId, newLegend);
            }
        }

        /// <summary>
        /// Reads cached info, not the store; empty when no info or entity is loaded.
        /// </summary>
        public virtual string GetLegend(Handle handle)
        {
            GenericEntityStateInfo info = GetEntityInfo(handle);
            if (info != null)
            {
                IAcwGenericEntityWrapper genericInfo = info.Info;
                if (genericInfo != null)
                {
                    return genericInfo.Legend;
                }
            }
            return string.Empty;
        }

        public virtual void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            GenericEntityHandle eh = handle as GenericEntityHandle;
            if (eh != null)
            {
                Store.SetIconId(token, EntityId, eh.TitanId, iconId);
            }
        }

        /// <summary>
        /// Gives 0 when no info or entity is loaded.
        /// </summary>
        public virtual int GetIconId(Handle handle)
        {
            GenericEntityStateInfo info = GetEntityInfo(handle);
            if (info != null)
            {
                IAcwGenericEntityWrapper genericInfo = info.Info;
                if (genericInfo != null)
                {
                    return genericInfo.IconId;
                }
            }
            return 0;
        }

        public virtual void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            GenericEntityHandle eh = handle as GenericEntityHandle;
            if (eh != null)
            {
                Store.SetHalo(token, EntityId, eh.TitanId, newHalo);
            }
        }

        public virtual AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            GenericEntityStateInfo info = GetEntityInfo(handle);
            if (info != null && info.Info != null)
            {
                // The halo view chooses the shown colour from the entity's halo, with Empty as the
                // fallback argument.
                return haloView.GetDisplayHalo(info.Info.Halo, AcwColour.Empty);
            }
            return AcwColour.Empty;
        }

        public virtual AcwUserNumber GetUserNumber(Handle handle)
        {
            GenericEntityStateInfo info = GetEntityInfo(handle);
            if (info != null)
            {
                IAcwGenericEntityWrapper genericInfo = info.Info;
                if (genericInfo != null)
                {
                    return genericInfo.UserNumber;
                }
            }
            // -1 stands for no user number when no info or entity is loaded.
            return (AcwUserNumber)(-1);
        }

        /// <summary>
        /// The lookup serves as an existence test: a normal return means the number is held, and a
        /// TitanException fault means it is free. The handle is not used, and other exceptions
        /// propagate.
        /// </summary>
        public virtual bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            try
            {
                Store.GetTitanIdFromUserNumber(EntityId, userNumber);
                return false;
            }
            catch (FaultException<TitanException>)
            {
                return true;
            }
        }

        public virtual AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            // The handle is not used; the search runs over the whole store for EntityId.
            return Store.GetNextFreeUserNumber(EntityId, start, false);
        }

        public bool CanSetUserNumber { get { return true; } }

        /// <summary>
        /// As with the other setters, the cached user number changes only when the notification is
        /// handled.
        /// </summary>
        public virtual void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            GenericEntityHandle eh = handle as GenericEntityHandle;
            if (eh != null)
            {
                Store.SetUserNumber(token, EntityId, eh.TitanId, userNumber);
            }
        }

        public virtual void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
        }

        public virtual Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            return null;
        }

        public virtual Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            IEnumerable<int> entities = from h in handles select ((GenericEntityHandle)h).TitanId;
            return null;
        }

        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            // handleType is not used; handles in the "Unassigned" group are left out unless
            // includeUnassignedHandles is set.
            return HandleMap.AllHandles.Where(h => includeUnassignedHandles || h.GroupName != "Unassigned").Cast<Handle>();
        }

        public virtual Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            // A store id of 0 is read as no match and gives null; any other id goes through
            // GetHandle, which may claim a handle.
            int titanId = Store.GetTitanIdFromUserNumber(EntityId, userNumber);
            if (titanId == 0)
            {
                return null;
            }
            return GetHandleFromId(titanId);
        }

        public int GetAllHandlesCount()
        {
            // Counts only non-null entries in the map.
            return HandleMap.AllHandles.Count(h => h != null);
        }        

        public Handle GetHandleFromId(int titanId)
        {
            return GetHandle(titanId);
        }

        /// <summary>
        /// Gives -1 with no store; otherwise a handle is claimed for the new id right away, while
        /// the ItemCreated notification path only makes sure an info item exists.
        /// </summary>
        public int AddToStoreEntity(AcwTransactionToken token, TIdType entity)
        {
            int id = -1;
            if (Store != null)
            {
                id = Store.AddEntity(token, EntityId, entity.Data, false);
                ClaimHandle(id);
            }
            return id;
        }

        public ITitanSession Session
        {
            get { return session; }
            // Handlers are removed from the old session before the new one is hooked, so assigning
            // null just detaches them.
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
        
        protected TitanClientAdaptor<IGenericEntityStore, IGenericEntityNotificationsEvents> EntityStoreClient
        {
            get { return titanEntityStoreClient; }
            set
            {
                // Assigning the same client again does nothing, so the handlers are never attached
                // twice.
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

        public virtual IGenericEntityStore Store
        {
            get
            {
                // Null whenever no client is connected, which callers such as AddToStoreEntity and
                // GetHandle test for.
                return EntityStoreClient == null ? null : EntityStoreClient.Client;
            }
        }
        
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The new client subscribes to events for EntityId with this session's client id, and
            // is given the matching unsubscribe call for teardown.
            EntityStoreClient = Session.GetClient<IGenericEntityStore, IGenericEntityNotificationsEvents>(c => c.SubscribeToEvents(EntityId, Session.ClientId), c => c.UnSubscribeFromEvents(EntityId, Session.ClientId));
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Assigning null unhooks the callback handlers from the old client.
            EntityStoreClient = null;
        }

        private void CallbackEvents_ItemCreated(object sender, ItemCreatedEventArgs e)
        {
            try
            {
                // Notifications of other types are ignored; matching ones are queued instead of
                // handled on the callback thread, so they run in arrival order.
                if (e.Type == EntityId)
                {
                    notificationQueue.Invoke(new Action<ItemCreatedEventArgs>(OnItemCreated), e);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        protected virtual void OnItemCreated(ItemCreatedEventArgs args)
        {
            // Only an info item is made sure of here; no handle is claimed.
            EnsureItemExists(args.ItemId, GetInfoOptions.ForceAsyncUpdate);
        }

        private void CallbackEvents_ItemDeleted(object sender, ItemDeletedEventArgs e)
        {
            try
            {
                if (e.Type == EntityId)
                {
                    notificationQueue.Invoke(new Action<ItemDeletedEventArgs>(OnItemDeleted), e);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        protected virtual void OnItemDeleted(ItemDeletedEventArgs args)
        {
            // Drops the cached info; the handle is not released here.
            InfoItemDeleted(args.ItemId);
        }

        private void CallbackEvents_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
        {
            try
            {
                if (e.Type == EntityId)
                {
                    notificationQueue.Invoke(new Action<ItemPropertyChangedEventArgs>(OnItemPropertyChanged), e);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        protected virtual void OnItemPropertyChanged(ItemPropertyChangedEventArgs args)
        {
            StateInfo stateInfo;
            // With no cached info there is nothing to patch, so the item is loaded instead.
            if (!TryGetInfoItem(args.ItemId, out stateInfo))
            {
                EnsureItemExists(args.ItemId, GetInfoOptions.ForceAsyncUpdate);
                return;
            }

            GenericEntityStateInfo handleInfo = stateInfo as GenericEntityStateInfo;
            if (handleInfo != null)
            {
                IAcwGenericEntityWrapper entity = handleInfo.Info;
                if (entity != null)
                {
                    // Known property names are written to the wrapper's own members, and any other
                    // name goes to LoadProperty.
                    switch (args.PropertyId)
                    {
                        case "Legend":
                            entity.Legend = (string)args.NewValue;
                            break;
                        case "IconId":
                            entity.IconId = (int)args.NewValue;
                            break;
                        case "Halo":
                            // The halo arrives as an int and is wrapped in a colour.
                            entity.Halo = new AcwColour((int)args.NewValue);
                            break;
                        case "UserNumber":
                            // The new value is read as indexable with a Length; its first element
                            // becomes the user number, and an empty value gives 0.
                            entity.UserNumber = ((AcwUserNumber)args.NewValue).Length > 0 ? (AcwUserNumber)((AcwUserNumber)args.NewValue)[0] : (AcwUserNumber)0;
                            break;
                        default:
                            entity.LoadProperty(args.PropertyId, args.NewValue);
                            break;
                    }
                    // Raised after every case, including the LoadProperty one, so listeners see
                    // the change.
                    handleInfo.OnUpdated();
                }
            }            
        }

        public AcwGenericEntity GetEntityInformationFromStore(int titanId)
        {
            try
            {
                // Reads the store directly, bypassing the cache; store faults are rethrown as a
                // menu error report.
                return Store.GetItemInformation(EntityId, titanId);
            }
            catch (FaultException<TitanException> fault)
            {
                throw new ObvolinMenuErrorReportException("Unable to get generic entity.", fault);
            }
        }

        public void SetProperty(int titanId, string propertyId, object propertyValue)
        {
            // Ids without cached info are skipped; each call creates a fresh token from the
            // session.
            if (InfoItemExists(titanId))
            {
                Store.SetProperty(Session.CreateToken(), EntityId, titanId, propertyId, propertyValue);
            }
        }

        public override void Dispose(bool disposing)
        {
            try
            {
                // The finally block still marks the controller disposed and disposes the base,
                // even if the teardown throws.
                if (!disposed)
                {
                    if (disposing)
                    {
                        // Assigning null to both properties runs their setters, which remove the
                        // session and callback handlers.
                        Session = null;
                        EntityStoreClient = null;
                        if (handleMap != null)
                        {
                            handleMap.HandleMapChanged -= HandleMap_HandleMapChanged;
                            handleMap.Dispose();
                        }
                        // Removing with a new delegate instance works because delegates with the
                        // same target and method compare equal.
                        notificationQueue.UnhandledException -= new UnhandledExceptionEventHandler(notificationQueue_UnhandledException);
                        notificationQueue.Dispose();
                    }
                }
            }
            finally
            {
                disposed = true;
                base.Dispose(disposing);
            }
        }

        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotImplementedException();
        }
    }
}
