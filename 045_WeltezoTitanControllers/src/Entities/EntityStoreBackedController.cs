using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Entities;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System.Diagnostics;
using System.ServiceModel;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Entities
{
    /// <summary>
    /// The EntityStoreBackedController class is an extendable class which provides standard functions to controllers stored in the Entity Store
    /// </summary>
    public abstract class EntityStoreBackedController<TLocalEntity, TIdHandleType, TStateInfo> : HandleEntityStoreController<TIdHandleType> where TLocalEntity : class, IAcwGenericEntityWrapper where TIdHandleType : GenericEntityHandle where TStateInfo : GenericEntityStateInfo, new()
    {
        /// <summary>
        /// Keyed by the Titan id. Every read and write of this map happens under entitylock.
        /// </summary>
        private Dictionary<int, TLocalEntity> entities;

        /// <summary>
        /// Titan internal Ids linked to local cached copy of the entity object
        /// </summary>
        protected Dictionary<int, TLocalEntity> Entities { get => entities; private set => entities = value; }

        protected object    entitylock  = new object();

        public EntityStoreBackedController(string entityName, HandleController handles) : base(entityName, handles)
        {
            Entities            = new Dictionary<int, TLocalEntity>();
        }

        /// <summary>
        /// Base function called after the show controller has liked to Titan to initialise all the link controllers, Populate
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // With no store, nothing is loaded, but handles are still synchronised with an empty
            // cache.
            if (Store != null)
            {
                foreach (AcwGenericEntity information in Store.GetItemsInformation(EntityId))
                {
                    LoadOrUpdateItem(information);
                }
            }

            // Runs after the cache is filled, so handles are synchronised against the loaded
            // entities.
            SynchroniseHandlesWithTitan(typeof(TIdHandleType));
        }

        /// <summary>
        /// Clears the local cache
        /// </summary>
        public override void Reset()
        {
            lock (entitylock)
            {
                Entities.Clear();
            }

            base.Reset();
        }

        /// <summary>
        /// Creates a new entity in Titan with the specified data. Only creates the entity, not creates a representation of the information contents
        /// and as such if you want to create a profile with information use this function then load value then use UpdateEntityData. You can also use the 
        /// cor.CreateItem(transaction weirdly named function which combines this functionality</summary>
        /// <param name="token">The transaction token to execute with</param>
        /// <param name="entity">The new entity object</param>
        /// <returns>Returns the new Titan internal id for the profile</returns>
        protected int AddItemToTitanEntityStore(AcwTransactionToken token, TLocalEntity entity)
        {
            lock (entitylock)
            {
                // The store insert and the cache insert happen under one lock, so no other locked
                // caller can see the new id missing from the cache. Add throws if the id is
                // already cached.
                int iTitanId    = base.AddItemToTitanEntityStore(token, entity);

                Entities.Add(iTitanId, entity);

                return iTitanId;
            }
        }

        /// <summary>
        /// Gets a local copy of the specified object, or if it does not exist it gets the entity information and 
        /// creates a synchronised local copy. Does not create a handle to the (use GetHandle for this function)
        /// </summary>
        /// <param name="titanId">The titan internal id for the profile</param>
        /// <returns>Returns a synchronised copy of the current profile</returns>
        protected TLocalEntity GetItem(int titanId)
        {
            lock (entitylock)
            {
                // A cached copy is returned without asking the store. A miss falls through to a
                // store lookup.
                if (Entities.TryGetValue(titanId, out TLocalEntity value))
                {
                    return value;
                }
                else if (Store != null && Store.DoesItemExist(EntityId, titanId))
                {
                    AcwGenericEntity    information     = Store.GetItemInformation(EntityId, titanId);

                    // The nested lock on entitylock is re-entrant for the same thread, so this
                    // call does not deadlock.
                    LoadOrUpdateItem(information);

                    return Entities[titanId];
                }
            }

            // Reached when the item is neither cached nor present in the store. This is null,
            // because TLocalEntity is a class.
            return default;
        }

        /// <summary>
        /// Loads or updates the specified entity
        /// </summary>
        protected void LoadOrUpdateItem(AcwGenericEntity info)
        {
            lock (entitylock)
            {
                // A null entity info is ignored and leaves the cache unchanged.
                if (info == null)
                {
                    return;
                }

                if (Entities.TryGetValue(info.Id, out TLocalEntity entity) == false)
                {
                    entity  = CreateLocalEntity(info);

                    entity.TitanId              = info.Id;
                    Entities[entity.TitanId]    = entity;
                }

                // This branch only runs when a cached entity's TitanId no longer matches the key
                // it was found under. The entity is re-keyed to the store's id and the mismatch is
                // logged as an error.
                if (entity.TitanId != info.Id)
                {
                    int iOldId  = entity.TitanId;
                    int iNewId  = info.Id;

                    Entities.Remove(entity.TitanId);

                    entity.TitanId              = info.Id;
                    Entities[entity.TitanId]    = entity;

                    ExceptionManager.LogException(new ApplicationException($"Had to recover from corrupt key profile id map {iOldId} reassigned to {iNewId}"), TraceEventType.Error); //Create an exception because we really shouldn't get into this state ever I don't think
                }

                // Both new and existing entries are refreshed, so an existing local copy is
                // updated in place.
                FillData(entity, info);
            }
        }

        /// <summary>
        /// Gets a bool indicating whether the specified handle exists in the local cache (worth checking as it is more efficient than asking Titan, though I am not convinced how much it matters)
        /// </summary>
        protected bool EntityExistsLocally(int titanId)
        {
            lock (entitylock)
            {
                return Entities.ContainsKey(titanId);
            }
        }

        /// <summary>
        /// Deletes the specified item from the titan entity store, and removes it from the local cache
        /// </summary>
        /// <param name="token">The transaction token to execute with</param>
        /// <param name="titanId">The titan internal Id of the object to delete</param>
        protected override void DeleteItem(AcwTransactionToken token, int titanId)
        {
            lock (entitylock)
            {
                base.DeleteItem(token, titanId);

                // The cache entry is removed only after the store delete returns. If the store
                // call throws, the entry stays cached.
                Entities.Remove(titanId);
            }
        }

        protected override StateInfo CreateInfoItem()
        {
            return new TStateInfo();
        }

        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                TStateInfo info1    = (TStateInfo)(object)info;

                LinkInfoItemWithEntity(info1, id);

                info1.OnUpdated();
            }
            catch (FaultException<TitanNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Information);
                InfoItemDeleted(id);
            }
            catch (CommunicationException ex)
            {
                // Other communication failures are only logged. The info item keeps its previous
                // state.
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }

        }

        protected virtual void LinkInfoItemWithEntity(TStateInfo profileStateInfo, int titanId)
        {
            LinkInfoItemWithEntity(profileStateInfo, GetItem(titanId));
        }

        protected override void OnItemCreated(ItemCreatedEventArgs args)
        {
            lock (entitylock)
            {
                GetItem(args.ItemId);   //Ensure we are syncronised with the local cache
                GetHandle(args.ItemId); //We need to actively create the handle because it may not have the some parameters as it would if created at a higher priority state (profile then values for example)
            }

            base.OnItemCreated(args);
        }

        protected override void OnItemDeleted(ItemDeletedEventArgs args)
        {
            lock (entitylock)
            {
                Entities.Remove(args.ItemId);//Recreating from no information will actually be faster than the sync check so don't bother

                GenericEntityHandle h = GetHandle(args.ItemId);

                if (h != null)
                {
                    handleController.ReleaseHandle(null, h);//Purely used to trigger an update with the new info for selection purposes and force update on your handle if you have one
                }
            }

            base.OnItemDeleted(args);
        }

        protected abstract TLocalEntity CreateLocalEntity(AcwGenericEntity info);

        protected abstract void FillData(TLocalEntity entity, AcwGenericEntity info);

        protected abstract void LinkInfoItemWithEntity(TStateInfo profileStateInfo, TLocalEntity localEntity);
    }
}
