/*
 * Maps titan ids to handles of type THandle and keeps that map in step with a HandleController by
 * subscribing to its claim, release and reset events; Dispose removes those subscriptions. Every
 * dictionary access locks controller.SyncRoot. Claimed handles pass through GetTypedHandle and are
 * skipped when they have a default id or are unfold or import handles. A second handle with an id
 * already in the map may replace only an unassigned-group handle; otherwise a
 * HandleMapIdConflictException is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Titan.CrossPlatform;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Interfaces.CrossPlatform;
using Weltezo.Titan.Interfaces.Titan;

namespace Weltezo.Titan.Controllers.Handles
{
    public class IdToHandleMap<TId, THandle> : IDisposable
        where THandle : Handle, ITitanItemHandle<TId>
    {
        /// <summary>
        /// Holds at most one handle per titan id.
        /// </summary>
        private Dictionary<TId, THandle> titanIdToHandleMap;

        /// Convenient object to serialise map updates to
        private HandleController controller;

        /// <summary>
        /// Set to true in the constructor; when false, GetTypedHandle rejects any handle whose
        /// runtime type is a subclass of THandle.
        /// </summary>
        public bool AddSubClassHandles { get; set; }

        public IdToHandleMap(HandleController controller)
        {
            titanIdToHandleMap = new Dictionary<TId, THandle>();
            AddSubClassHandles = true;

            this.controller = controller;
            controller.HandleClaimed += new EventHandler<HandleEventArgs>(controller_HandleClaimed);
            controller.HandleReleased += new EventHandler<HandleReleasedEventArgs>(controller_HandleReleased);
            controller.HandlesReset += new EventHandler(controller_HandlesReset);
        }

        private void controller_HandlesReset(object sender, EventArgs e)
        {
            lock (controller.SyncRoot)
            {
                titanIdToHandleMap.Clear();
            }
        }

        private void controller_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            var handle = GetTypedHandle(e.Handle);
            // Unfold and import handles are never added on claim, so they are also skipped on release.
            if (handle != null && !(handle is IUnfoldHandle) && !(handle is IImportHandle))
            {
                lock (controller.SyncRoot)
                {
                    THandle mapped;
                    // Removes the entry only when it is this very instance, so releasing an older
                    // handle whose id has since passed to another handle leaves the newer mapping
                    // intact.
                    if (titanIdToHandleMap.TryGetValue(handle.TitanId, out mapped) && ReferenceEquals(mapped, handle))
                    {
                        titanIdToHandleMap.Remove(handle.TitanId);
                    }
                }

                // Raised outside the lock, and even when nothing was removed.
                OnHandleMapChanged();

            }
        }

        private THandle GetTypedHandle(Handle handle)
        {
            var writableHandle = handle as THandle;
            // Example: with a subclass instance passed in, the cast succeeds, but with
            // AddSubClassHandles false the exact type check fails and null is returned.
            if (writableHandle != null && !AddSubClassHandles && writableHandle.GetType() != typeof(THandle))
            {
                writableHandle = null;
            }

            return writableHandle;
        }

        void controller_HandleClaimed(object sender, HandleEventArgs e)
        {
            var handle = GetTypedHandle(e.Handle);

            if (handle != null)
            {
                // A default id, such as 0 when TId is int, means the handle has no titan id yet,
                // so it cannot be used as a key.
                if (handle.TitanId.Equals(default(TId)) || handle is IUnfoldHandle || handle is IImportHandle)
                {
                    // no titan info, can't update the index map.
                    return;
                }

				try
				{
                    bool mapChanged = false;
                    lock (controller.SyncRoot)
                    {
                        THandle existingTyped;
                        if (titanIdToHandleMap.TryGetValue(handle.TitanId, out existingTyped))
                        {
                            // An entry that is null or belongs to the unassigned group is
                            // overwritten in place by the new handle.
                            if (existingTyped == null || existingTyped.Group == UnassignedHandleGroup.GroupName)
                            {
                                titanIdToHandleMap[handle.TitanId] = handle;
                            }
                            else
                            {
                                // The id already belongs to an assigned handle, so this Add throws
                                // ArgumentException, which the catch below rethrows as
                                // HandleMapIdConflictException naming the handle and id.
                                titanIdToHandleMap.Add(handle.TitanId, handle);
                                mapChanged = true;
                            }
                        }
                        else
                        {
                            titanIdToHandleMap.Add(handle.TitanId, handle);
                            mapChanged = true;
                        }
                    }

                    if (mapChanged)
                    {
                        OnHandleMapChanged();
                    }
                }
                catch (ArgumentException e2)
                {
                    throw new HandleMapIdConflictException(
                        string.Format("Couldn't respond to claim handle {0} with id {1} - id already in titan map",
                                      handle, handle.TitanId),
                        e2);
                }
            }
        }

        public event EventHandler HandleMapChanged;

        private void OnHandleMapChanged()
        {
            if (HandleMapChanged != null)
                HandleMapChanged(this, EventArgs.Empty);
        }

        public void Clear()
        {
            lock (controller.SyncRoot)
            {
                titanIdToHandleMap.Clear();
            }

            OnHandleMapChanged();
        }

        public void Refresh()
        {
            THandle typedHandle;
            lock (controller.SyncRoot)
            {
                titanIdToHandleMap.Clear();
                foreach (var handle in controller.GetAllHandles(true))
                {
                    typedHandle = GetTypedHandle(handle);
                    if (typedHandle != null)
                    {
                        if (!typedHandle.TitanId.Equals(default(TId)))
                        {
                            THandle existing;
                            // An id held by an unassigned-group handle has that handle released
                            // through the controller first; if the id is still present, the Add
                            // below throws ArgumentException.
                            if (titanIdToHandleMap.TryGetValue(typedHandle.TitanId, out existing) && existing.Group == UnassignedHandleGroup.GroupName)
                            {
                                controller.ReleaseHandle(null, existing);
                            }

                            titanIdToHandleMap.Add(typedHandle.TitanId, typedHandle);

                        }
                    }
                }

                // Raised while SyncRoot is still held, unlike the other change notifications, so
                // listeners run inside the lock.
                OnHandleMapChanged();

            }
        }

        public THandle this[TId titanId]
        {
            get
            {
                lock (controller.SyncRoot)
                {
                    // Throws KeyNotFoundException when the id is not mapped; TryGetValue probes
                    // without throwing.
                    return titanIdToHandleMap[titanId];
                }

            }
        }

        public bool TryGetValue(TId titanId, out THandle value)
        {
            lock (controller.SyncRoot)
            {
                return titanIdToHandleMap.TryGetValue(titanId, out value);
            }
        }

        public ICollection<THandle> AllHandles
        {
            get
            {
                lock (controller.SyncRoot)
                {
                    // Returns a copy of the values, so the caller's list does not change as
                    // handles are claimed or released.
                    return titanIdToHandleMap.Values.ToList();
                }
            }
        }

        public void Dispose()
        {
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method.
            controller.HandleClaimed -= new EventHandler<HandleEventArgs>(controller_HandleClaimed);
            controller.HandleReleased -= new EventHandler<HandleReleasedEventArgs>(controller_HandleReleased);
            controller.HandlesReset -= new EventHandler(controller_HandlesReset);
        }

        internal bool ContainsKey(TId id)
        {
            lock (controller.SyncRoot)
            {
                return titanIdToHandleMap.ContainsKey(id);
            }
        }
    }

    public class HandleMapIdConflictException : ArgumentException
    {
        public HandleMapIdConflictException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
