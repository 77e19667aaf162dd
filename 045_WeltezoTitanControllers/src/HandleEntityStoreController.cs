/*
 * Keeps a map from entity-store ids to UI handles for one entity type, and answers handle
 * operations (description, legend, notes, icon, halo, user number, copy, move, delete) by reading
 * cached state info or by calling the store. When a session connects, the controller gets a store
 * client subscribed to notifications for EntityId, and when it disconnects the client is dropped,
 * so Store is null while disconnected. Creation, deletion and property-change notifications for
 * this EntityId are passed through an InvokeQueue and applied to the cached info items. Handles
 * come from the abstract CreateHandle overloads and are handed to the HandleController, which
 * claims, moves and releases them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.General.Utilities;
using System.ServiceModel;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Base for controllers of one generic entity type: subclasses only supply CreateHandle. The
    /// int key of the inherited info cache is the store id, so GetInfoItem(handle.TitanId) finds
    /// the cached state for a handle.
    /// </summary>
    public abstract class HandleEntityStoreController<TIdHandleType> : InfoController<int>, ITitanController, IDisposable, IHandleFunctionProvider
        where TIdHandleType : GenericEntityHandle
    {
        /// <summary>
        /// Owns handle lifetimes: handles are claimed, moved and released through this controller
        /// rather than being held only by this class.
        /// </summary>
        protected HandleController handleController;

        /// <summary>
        /// Map from store id to handle, built over handleController; GetHandle locks on it while it
        /// checks and claims.
        /// </summary>
        private TitanToHandleMap<TIdHandleType> handleMap;

        /// <summary>
        /// One key is used both for writing notes (Store.SetProperty) and for reading them
        /// (TryGetProperty), so the two stay in step.
        /// </summary>
        public const string NotesPropertyId = "Notes";

        private ITitanSession session;
        private TitanClientAdaptor<IGenericEntityStore, IGenericEntityNotificationsEvents> titanEntityStoreClient;
        private bool disposed;
        /// <summary>
        /// Store callbacks are queued here rather than handled inline; any exception thrown by
        /// queued work is logged as Critical by notificationQueue_UnhandledException.
        /// </summary>
        private InvokeQueue notificationQueue = new InvokeQueue();

        /// <summary>
        /// Entity type name passed on every store call and compared with each notification's Type,
        /// so events for other entity types are ignored.
        /// </summary>
        protected string EntityId = string.Empty;

        /// <summary>
        /// Builds a handle with no placement; ClaimHandle passes it to ClaimUnassignedHandle.
        /// </summary>
        protected abstract TIdHandleType CreateHandle(int titanId);
        /// <summary>
        /// Builds a handle placed at a group, page and index; Copy uses this overload for the new
        /// entity.
        /// </summary>
        protected abstract TIdHandleType CreateHandle(int titanId, string group, int page, int index);


        /// <summary>
        /// Registers this instance as the handle actions controller for TIdHandleType, so the
        /// handle controller routes handle operations of that type here.
        /// </summary>
        public HandleEntityStoreController(string entityId, HandleController handleController)
            : base(true)
        {
            EntityId = entityId;

            this.handleController = handleController;

            HandleMap = new TitanToHandleMap<TIdHandleType>(handleController);
            // The hook is virtual and empty here, so subclasses can react when the map changes.
            HandleMap.HandleMapChanged += HandleMap_HandleMapChanged;

            handleController.RegisterHandleActionsController(typeof(TIdHandleType), this);
            notificationQueue.UnhandledException += notificationQueue_UnhandledException;
        }

        protected virtual void HandleMap_HandleMapChanged(object sender, EventArgs e)
        {
        }

        private void notificationQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Critical);
        }

        /// <summary>
        /// Clears the base info cache first and then the handle map, so neither keeps ids from
        /// before the reset.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            HandleMap.Clear();
        }

        /// <summary>
        /// Acts only when handleType is null and a store is connected. It claims a handle for every
        /// store item of EntityId that has no entry in the map. Example: store ids 1, 2 and 3 with
        /// only 2 mapped claims handles for 1 and 3.
        /// </summary>
        public virtual void SynchroniseHandlesWithTitan(Type handleType)
        {
            if (handleType == null)
            {
                if (Store != null)
                {
                    IEnumerable<AcwGenericEntity> infoList = Store.GetItemsInformation(EntityId);

                    foreach (AcwGenericEntity info in infoList)
                    {
                        if (!HandleMap.ContainsKey(info.Id))
                        {
                            // Claim a new handle...
                            ClaimHandle(info.Id);
                        }
                    }
                }
            }
        }

        #region Titan Collection mapping
        private TitanToHandleMap<TIdHandleType> HandleMap
        {
            get
            {
                return handleMap;
            }
            set
            {
                handleMap = value;
            }
        }

        /// <summary>
        /// Returns the mapped handle. When the id is unmapped, a new unassigned handle is claimed
        /// only if the store confirms the item exists, so an unknown id leads to no claim. The lock
        /// keeps two callers from claiming the same id together.
        /// </summary>
        public GenericEntityHandle GetHandle(int titanId)
        {
            lock (HandleMap)
            {
                TIdHandleType handle;

                if (!HandleMap.TryGetValue(titanId, out handle))
                {
                    // No so check with the store to see if it exists...
                    if (IsEntityIdValid(titanId))
                    {
                        handle = ClaimHandle(titanId);
                    }
                }

                return handle;
            }
        }

        private bool IsEntityIdValid(int titanId)
        {
            // Negative ids and a disconnected store both fail without any remote call; only then
            // is the store asked whether the item exists.
            return titanId >= 0 && Store != null && Store.DoesItemExist(EntityId, titanId);
        }

        /// <summary>
        /// Claims without a transaction token, unlike Copy, which claims under the caller's token.
        /// </summary>
        private TIdHandleType ClaimHandle(int titanId)
        {
            TIdHandleType handle = CreateHandle(titanId);
            handleController.ClaimUnassignedHandle(handle);
            return handle;
        }

        #endregion

        #region IHandleFunctionProvider Members

        /// <summary>
        /// The cast means a handle of another type throws InvalidCastException instead of returning
        /// null.
        /// </summary>
        public virtual StateInfo GetInfo(Handle handle)
        {
            return GetInfoItem(((TIdHandleType)handle).TitanId);
        }

        public GenericEntityStateInfo GetEntityInfo(Handle handle)
        {
            return GetInfoItem(((TIdHandleType)handle).TitanId) as GenericEntityStateInfo;
        }


        public virtual void RegisterInfoClient(object client, Handle handle)
        {

        }

        public virtual void DeRegisterInfoClient(object client, Handle handle)
        {

        }

        /// <summary>
        /// Prefers a non-empty legend from the cached info and falls back to the handle's name.
        /// When no info is cached, the result is an empty string.
        /// </summary>
        public virtual string GetDescription(Handle handle, bool shortDescription)
        {
            StateInfo info = GetInfo(handle);

            if (info != null)
            {
                GenericEntityStateInfo entityInfo = info as GenericEntityStateInfo;

                if (entityInfo != null && entityInfo.Info != null && !string.IsNullOrEmpty(entityInfo.Info.Legend))
                {
                    return entityInfo.Info.Legend;
                }

                return handle.HandleName;
            }

            return string.Empty;
        }

        /// <summary>
        /// For each handle, the store entity and its cached info item are removed, and then the
        /// handle is released under the same token.
        /// </summary>
        public virtual void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            foreach (Handle handle in handles)
            {
                GenericEntityHandle entityHandle = handle as GenericEntityHandle;

                if (entityHandle != null)
                {
                    DeleteItem(token, entityHandle.TitanId);
                }

                handleController.ReleaseHandle(token, entityHandle);
            }
        }

        /// <summary>
        /// The store delete runs before the cache update, so an exception from the store leaves the
        /// cached item in place.
        /// </summary>
        protected virtual void DeleteItem(AcwTransactionToken token, int titanId)
        {
            Store.DeleteEntity(token, EntityId, titanId);

            InfoItemDeleted(titanId);
        }

        /// <summary>
        /// For each source, the store copies the entity and returns a new id. A new handle is
        /// placed at destGroup and destPage, at that source's DestinationIndex, and claimed under
        /// the token. Then the source handle's properties are copied onto it. A store fault stops
        /// the loop, and copies already made stay made.
        /// </summary>
        public virtual void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            foreach (HandleAndDestinationIndex srcHandleIndex in srcHandles)
            {
                GenericEntityHandle srcHandle = srcHandleIndex.Handle as GenericEntityHandle;

                if (srcHandle != null)
                {
                    try
                    {
                        int newTitanId = Store.CopyEntity(token, EntityId, srcHandle.TitanId);

                        TIdHandleType dstHandle = CreateHandle(newTitanId, destGroup, destPage, srcHandleIndex.DestinationIndex);

                        handleController.ClaimHandle(token, dstHandle);
                        dstHandle.CopyProperties(srcHandle);
                    }
                    catch (FaultException<TitanException> e)
                    {
                        // Store faults are rewrapped so the menu layer reports a copy error.
                        throw new ObvolinMenuErrorReportException("Unable to copy generic entity.", e);
                    }
                }
            }
        }

        /// <summary>
        /// Moving changes only the handle's placement through the handle controller; the store
        /// entity is not touched.
        /// </summary>
        public virtual void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            handleController.MoveHandle(token, srcHandle, destGroup, destPage, destIndex, swapIfRequired);
        }

        public virtual void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            throw new NotSupportedException();
        }

        public virtual bool IsAllowedGroup(Handle handle, string group)
        {
            return false;
        }

        /// <summary>
        /// Writes only to the store; the cached info changes when the matching property-changed
        /// notification reaches OnItemPropertyChanged, where "Notes" falls to the LoadProperty
        /// branch.
        /// </summary>
        public virtual void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
            GenericEntityHandle entityHandle = handle as GenericEntityHandle;

            if (entityHandle != null)
            {
                Store.SetProperty(token, EntityId, entityHandle.TitanId, NotesPropertyId, newNotes);
            }
        }

        /// <summary>
        /// Returns an empty string when there is no cached info or no notes property, and null when
        /// the stored value is not a string.
        /// </summary>
        public virtual string GetNotes(Handle handle)
        {
            GenericEntityStateInfo info = GetEntityInfo(handle);

            if (info != null)
            {
                IAcwGenericEntityInfo entityInfo = info.Info;

                if (entityInfo != null)
                {
                    object notes;

                    if (entityInfo.TryGetProperty(NotesPropertyId, out notes))
                    {
                        return notes as string;
                    }

                    return string.Empty;
                }
            }

            return string.Empty;
        }

        public virtual void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            GenericEntityHandle entityHandle = handle as GenericEntityHandle;

            if (entityHandle != null)
            {
                int titanId = entityHandle.TitanId;

                SetLegend(token, titanId, newLegend);
            }
        }

        /// <summary>
        /// Lets subclasses set a legend by store id when they have no handle.
        /// </summary>
        protected void SetLegend(AcwTransactionToken token, int titanId, string newLegend)
        {
            Store.SetLegend(token, EntityId, titanId, newLegend);
        }

        public virtual string GetLegend(Handle handle)
        {
            GenericEntityStateInfo info = GetEntityInfo(handle);

            if (info != null)
            {
                IAcwGenericEntityInfo entityInfo = info.Info;

                if (entityInfo != null)
                {
                    return entityInfo.Legend;
                }
            }

            return string.Empty;
        }

        public virtual void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            GenericEntityHandle entityHandle = handle as GenericEntityHandle;

            if (entityHandle != null)
            {
                Store.SetIconId(token, EntityId, entityHandle.TitanId, iconId);
            }
        }

        public virtual int GetIconId(Handle handle)
        {
            GenericEntityStateInfo info = GetEntityInfo(handle);

            if (info != null)
            {
                IAcwGenericEntityInfo entityInfo = info.Info;

                if (entityInfo != null)
                {
                    return entityInfo.IconId;
                }
            }

            return 0;
        }

        public virtual void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            GenericEntityHandle entityHandle = handle as GenericEntityHandle;

            if (entityHandle != null)
            {
                // Only positive ids are written; a handle with id 0 or below is skipped.
                if (entityHandle.TitanId > 0)
                {
                    Store.SetHalo(token, EntityId, entityHandle.TitanId, newHalo);
                }
            }
        }

        public virtual AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            GenericEntityStateInfo info = GetEntityInfo(handle);

            if (info != null && info.Info != null)
            {
                // The cached halo is passed with Empty as the fallback, and GetDisplayHalo decides
                // per haloView which colour to show.
                return HandleHaloExtensionMethods.GetDisplayHalo(haloView, info.Info.Halo, AcwColour.Empty);
            }

            return AcwColour.Empty;
        }

        public virtual AcwUserNumber GetUserNumber(Handle handle)
        {
            GenericEntityStateInfo info = GetEntityInfo(handle);

            if (info != null)
            {
                IAcwGenericEntityInfo entityInfo = info.Info;

                if (entityInfo != null)
                {
                    return entityInfo.UserNumber;
                }
            }

            // Returned when no info is cached for the handle.
            return (AcwUserNumber)(-1);
        }

        /// <summary>
        /// A number counts as free only when the lookup throws
        /// FaultException&lt;TitanException&gt;; a successful lookup means it is taken. Any other
        /// exception propagates to the caller.
        /// </summary>
        public virtual bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            try
            {
                Store.GetTitanIdFromUserNumber(EntityId, userNumber);
                return false;
            }
            catch (FaultException<TitanException>)
            { }

            return true;
        }

        public virtual AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            return Store.GetNextFreeUserNumber(EntityId, start, false);
        }

        public bool CanSetUserNumber
        {
            get
            {
                return true;
            }
        }

        public virtual void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            GenericEntityHandle entityHandle = handle as GenericEntityHandle;

            if (entityHandle != null)
            {
                Store.SetUserNumber(token, EntityId, entityHandle.TitanId, userNumber);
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
            return null;
        }

        /// <summary>
        /// Unassigned handles, those whose group name is "Unassigned", are left out unless
        /// includeUnassignedHandles is true.
        /// </summary>
        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            return from h in HandleMap.AllHandles
                   where includeUnassignedHandles || h.GroupName != "Unassigned"
                   select h;
        }

        /// <summary>
        /// The store's 0 is treated as no entity. Any other id goes through GetHandle, which may
        /// claim a new handle for it.
        /// </summary>
        public virtual Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            int titanId = Store.GetTitanIdFromUserNumber(EntityId, userNumber);

            if (titanId == 0)
            {
                return null;
            }

            return GetHandleFromId(titanId);
        }

        /// <summary>
        /// Null entries in the map are not counted.
        /// </summary>
        public int GetAllHandlesCount()
        {
            return HandleMap.AllHandles.Count(h => h != null);
        }

        public Handle GetHandleFromId(int titanId)
        {
            return GetHandle(titanId);
        }

        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            return Enumerable.Empty<Handle>();
        }

        #endregion

        /// <summary>
        /// Returns -1 without adding when no store is connected. Otherwise the new id is written to
        /// both the wrapper and its Data before a handle is claimed for it.
        /// </summary>
        protected virtual int AddItemToTitanEntityStore(AcwTransactionToken token, IAcwGenericEntityWrapper entity)
        {
            int titanId = -1;

            if (Store != null)
            {
                titanId = Store.AddEntity(token, EntityId, entity.CreateAcwEntityDescription(), true);

                entity.TitanId = titanId;

                entity.Data.Id = titanId;

                ClaimHandle(titanId);
            }

            return titanId;
        }

        /// <summary>
        /// Moves the Connected and Disconnected subscriptions from the old session to the new one,
        /// so only the current session drives the store client. Dispose sets this to null to
        /// detach.
        /// </summary>
        public ITitanSession Session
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

        /// <summary>
        /// Assigning the current client again does nothing, which avoids subscribing the callback
        /// handlers twice. Otherwise the handlers move from the old client to the new one.
        /// </summary>
        protected TitanClientAdaptor<IGenericEntityStore, IGenericEntityNotificationsEvents> EntityStoreClient
        {
            get
            {
                return titanEntityStoreClient;
            }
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
        /// Null while no client is set, which is the case after a disconnect and before the first
        /// connect.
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

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The subscribe and unsubscribe delegates both pass EntityId and this session's
            // ClientId, so notifications are requested only for this entity type.
            EntityStoreClient = Session.GetClient<IGenericEntityStore, IGenericEntityNotificationsEvents>(c => c.SubscribeToEvents(EntityId, Session.ClientId), c => c.UnSubscribeFromEvents(EntityId, Session.ClientId));
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            EntityStoreClient = null;
        }

        /// <summary>
        /// Exceptions raised while queuing are logged here at Error level, while failures inside
        /// OnItemCreated surface through the queue's UnhandledException handler.
        /// </summary>
        void CallbackEvents_ItemCreated(object sender, ItemCreatedEventArgs e)
        {
            try
            {
                if (e.Type == EntityId)
                {
                    notificationQueue.Invoke(new Action<ItemCreatedEventArgs>(OnItemCreated), e);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        protected virtual void OnItemCreated(ItemCreatedEventArgs args)
        {
            // Asks the info cache to load the new item, using ForceAsyncUpdate.
            EnsureItemExists(args.ItemId, GetInfoOptions.ForceAsyncUpdate);
        }

        void CallbackEvents_ItemDeleted(object sender, ItemDeletedEventArgs e)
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
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Removes only the cached info item; the handle map is not changed here.
        /// </summary>
        protected virtual void OnItemDeleted(ItemDeletedEventArgs args)
        {
            InfoItemDeleted(args.ItemId);
        }

        void CallbackEvents_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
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
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// An item that is not yet cached is loaded whole instead of patched. Known properties are
        /// set on the wrapper's typed members, and any other property goes through LoadProperty.
        /// OnUpdated then signals the change, but only when the cached info wraps an
        /// IAcwGenericEntityWrapper.
        /// </summary>
        protected virtual void OnItemPropertyChanged(ItemPropertyChangedEventArgs args)
        {
            StateInfo info;

            if (!TryGetInfoItem(args.ItemId, out info))
            {
                EnsureItemExists(args.ItemId, GetInfoOptions.ForceAsyncUpdate);
                return;
            }

            GenericEntityStateInfo entityInfo = info as GenericEntityStateInfo;

            if (entityInfo != null)
            {
                IAcwGenericEntityWrapper wrapper = entityInfo.Info as IAcwGenericEntityWrapper;

                if (wrapper != null)
                {
                    switch (args.PropertyId)
                    {
                        case "Legend":
                            wrapper.Legend = (string)args.NewValue;
                            break;
                        case "IconId":
                            wrapper.IconId = (int)args.NewValue;
                            break;
                        case "Halo":
                            // The halo arrives as an int and is turned into an AcwColour.
                            wrapper.Halo = new AcwColour((int)args.NewValue);
                            break;
                        case "UserNumber":
                            // The new value is cast to AcwUserNumber and indexed, and only its
                            // first element is kept. For example, a value with Length 0 yields 0.
                            wrapper.UserNumber = (AcwUserNumber)(((AcwUserNumber)args.NewValue).Length > 0 ? ((AcwUserNumber)args.NewValue)[0] : 0);
                            break;
                        default:
                            wrapper.LoadProperty(args.PropertyId, args.NewValue);
                            break;
                    }

                    entityInfo.OnUpdated();
                }
            }
        }

        /// <summary>
        /// Store faults are rewrapped into a menu error report. A null Store is not checked here.
        /// </summary>
        public AcwGenericEntity GetEntityInformationFromStore(int titanId)
        {
            try
            {
                return Store.GetItemInformation(EntityId, titanId);
            }
            catch (FaultException<TitanException> e)
            {
                throw new ObvolinMenuErrorReportException("Unable to get generic entity.", e);
            }
        }

        /// <summary>
        /// Only items already in the info cache are written, each under a fresh token from
        /// Session.CreateToken(null).
        /// </summary>
        public void SetProperty(int titanId, string propertyId, object propertyValue)
        {
            if (InfoItemExists(titanId))
            {
                AcwTransactionToken token = Session.CreateToken(null);

                Store.SetProperty(token, EntityId, titanId, propertyId, propertyValue);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Detaching the session and the client removes all event subscriptions before the map and
        /// the queue are disposed. The finally block marks the object disposed and calls base even
        /// if cleanup throws, and a second call skips the cleanup.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (!disposed && disposing)
                {
                    Session = null;
                    EntityStoreClient = null;
                    if (handleMap != null)
                    {
                        handleMap.HandleMapChanged -= HandleMap_HandleMapChanged;
                        handleMap.Dispose();
                    }
                    notificationQueue.Dispose();
                }
            }
            finally
            {
                disposed = true;
                base.Dispose(disposing);
            }
        }
        #endregion

        /// <summary>
        /// Changing a handle's type is not supported by this controller and always throws.
        /// </summary>
        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotSupportedException();
        }
    }
}
