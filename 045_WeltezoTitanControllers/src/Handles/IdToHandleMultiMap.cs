/*
 * Keeps a lookup from a Titan id to the handles of type THandle that carry it, updated by the
 * controller's claim, release and reset events. When a handle with a non-default id is claimed,
 * any handles with that id in the Unassigned group are dropped and then the new one is added.
 * Released handles are removed, and an id whose list becomes empty is taken out of the dictionary.
 * Map access happens under the controller's SyncRoot lock, and HandleMapChanged follows changes.
 * PermitMultipleHandleMappings lets subclasses forbid more than one handle per id. Dispose unhooks
 * the three controller handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Titan.Controllers.Handles
{
    public class IdToHandleMultiMap<TId,THandle> : IDisposable where THandle : Handle, ITitanItemHandle<TId>
    {
        /// <summary>
        /// This map stores all handles mapped to a specific fixture Titan id as reported by the most recent handle message
        /// </summary>
        private Dictionary<TId, List<THandle>> titanIdToHandleListMap;
        /// <summary>
        /// Gets a value indicating whether this instance permits multiple handle mappings.
        /// TitanToHandleMap returns <c>false</c> in order to ensure 1:1 mapping. TitanToHandleMultiMap returns <c>true</c>
        /// </summary>
        public virtual bool PermitMultipleHandleMappings { get { return true; } }
        /// <summary>
        /// Supplies both the events this map follows and the SyncRoot lock held around its
        /// dictionary access.
        /// </summary>
        HandleController controller;

        /// <summary>
        /// The map will by default add all subclasses of the handletype this map is for.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [add sub class handles]; otherwise, <c>false</c>.
        /// </value>
        public bool AddSubClassHandles { get; set; }

        /// <summary>
        /// Subscriptions begin here, so the map starts empty and only sees later claims until
        /// Refresh fills it from the controller.
        /// </summary>
        public IdToHandleMultiMap(HandleController controller)
        {
            this.titanIdToHandleListMap = new Dictionary<TId, List<THandle>>();
            this.AddSubClassHandles = true;
            this.controller = controller;
            controller.HandleClaimed += new EventHandler<HandleEventArgs>(controller_HandleClaimed);
            controller.HandleReleased += new EventHandler<HandleReleasedEventArgs>(controller_HandleReleased);
            controller.HandlesReset += new EventHandler(controller_HandlesReset);
        }

        void controller_HandlesReset(object sender, EventArgs e)
        {
            lock (controller.SyncRoot)
            {
                // Unlike Clear, a reset raises no HandleMapChanged.
                this.titanIdToHandleListMap.Clear();
            }
        }

        void controller_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            // GetTypedHandle yields null for handles of other types, and RemoveHandle ignores
            // null.
            RemoveHandle(GetTypedHandle(e.Handle));
        }

        protected virtual void RemoveHandle(THandle h)
        {
            // Unfold handles are skipped here, just as claims never add them.
            if (h != null && !(h is IUnfoldHandle))
            {
                bool removedHandle = false;
                lock (controller.SyncRoot)
                {
                    removedHandle = RemoveMapHandle(h);
                }
                // The event is raised outside the lock, and only when the handle was actually
                // found and removed.
                if (removedHandle)
                {
                    OnHandleMapChanged();
                }
            }
        }

        private THandle GetTypedHandle(Handle handle)
        {
            THandle tHandle = handle as THandle;
            if (tHandle != null)
            {
                // With AddSubClassHandles false only instances of exactly THandle pass; an
                // instance of a subclass becomes null.
                if (!AddSubClassHandles && tHandle.GetType() != typeof(THandle))
                {
                    tHandle = default(THandle);
                }
            }
            return tHandle;
        }

        void controller_HandleClaimed(object sender, HandleEventArgs e)
        {
            var f = GetTypedHandle(e.Handle);
            if (f != null)
            {
                TId titanId = f.TitanId;
                // A handle whose id equals the default (0 for int ids) is not mapped.
                if (titanId.Equals(default(TId)) == false)
                {
                    // Unfold and import handles are left out of the map.
                    if (!(f is IUnfoldHandle) && !(f is IImportHandle))
                    {
                        lock (controller.SyncRoot)
                        {
                            //remove entries of previous handles with the same type and index in "Unassigned"
                            RemoveMapHandlesInGroup(f.TitanId, UnassignedHandleGroup.GroupName);
                            //add actual entry:
                            AddMapHandle(f);
                        }
                        // If AddMapHandle throws a conflict exception, it leaves this handler and
                        // no change event is raised.
                        OnHandleMapChanged();
                    }
                }
            }
        }

        private void RemoveMapHandlesInGroup(TId titanId, string handleGroup)
        {
            List<THandle> existingHandles;
            if (this.titanIdToHandleListMap.TryGetValue(titanId, out existingHandles))
            {
                // Example: id 5 maps to one handle in Unassigned and one in another group;
                // claiming a new id-5 handle drops only the Unassigned one. In a one-to-one map
                // the remaining entry then makes AddMapHandle throw.
                RemoveMapHandlesForId(titanId, existingHandles.Where(h => h.Group == handleGroup));
            }
        }

        private void AddMapHandle(THandle handle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException("handle");
            }
            List<THandle> existingHandles;
            if (this.titanIdToHandleListMap.TryGetValue(handle.TitanId, out existingHandles))
            {
                // In a one-to-one map any existing entry for the id is a conflict, even when it is
                // the same handle.
                if (!PermitMultipleHandleMappings)
                {
                    throw new HandleMapConflictException<TId>("id", handle.TitanId);
                }
                // Adding the same handle twice under one id is also rejected.
                if (existingHandles.Contains(handle))
                {
                    throw new HandleMapConflictException<TId>("handle", handle.TitanId);
                }
                existingHandles.Add(handle);
            }
            else
            {
                titanIdToHandleListMap[handle.TitanId] = new List<THandle>() { handle };
            }
        }

        private bool RemoveMapHandle(THandle handle)
        {
            List<THandle> existingHandles;
            // The entry is looked up under the handle's current TitanId; if that id differs from
            // the one used when it was added, nothing is found and false is returned.
            if (titanIdToHandleListMap.TryGetValue(handle.TitanId, out existingHandles))
            {
                bool result = false;
                if (existingHandles != null && existingHandles.Any())
                {
                    result = existingHandles.Remove(handle);
                }
                // An id whose list ends up empty is removed, so ContainsKey and TryGetValue do not
                // report ids that have no handles.
                if (existingHandles == null || !existingHandles.Any())
                {
                    titanIdToHandleListMap.Remove(handle.TitanId);
                }
                return result;
            }
            else
            {
                return false;
            }
        }


        private int RemoveMapHandlesForId(TId titanId, IEnumerable<THandle> handles)
        {
            // An empty selection returns 0 without touching the map.
            if(handles==null || !handles.Any())return 0;

            List<THandle> existingHandles;
            if (titanIdToHandleListMap.TryGetValue(titanId, out existingHandles) && existingHandles!=null &&existingHandles.Any())
            {
                // The handles to drop go into a HashSet so each entry is tested in constant time;
                // the return value is the number of entries removed.
                var existingHandlesSet = new HashSet<THandle>(handles);
                int removedHandles = existingHandles.RemoveAll(existingHandlesSet.Contains);
                if (!existingHandles.Any())
                {
                    titanIdToHandleListMap.Remove(titanId);
                }
                return removedHandles;
            }
            else
            {
                return 0;
            }
        }


        public event EventHandler HandleMapChanged;
        
        /// <summary>
        /// Called whenever the map has been changed. Invokes the HandleMapChanged event.
        /// </summary>
        private void OnHandleMapChanged()
        {
            if(HandleMapChanged != null)
            {
                HandleMapChanged(this, EventArgs.Empty);
            }
        }
        public void Clear()
        {
            lock(controller.SyncRoot)
            {
                this.titanIdToHandleListMap.Clear();
            }
            // The change event is raised after the lock is released.
            OnHandleMapChanged();
        }
        /// <summary>
        /// Rebuilds the map from the handles the controller returns, applying the same type and id
        /// checks as a claim, but without the unfold and import exclusion. Here the change event is
        /// raised while the lock is still held.
        /// </summary>
        public void Refresh()
        {
            lock (controller.SyncRoot)
            {
                this.titanIdToHandleListMap.Clear();

                foreach (Handle h in controller.GetAllHandles(true))
                {
                    var f = GetTypedHandle(h);
                    if (f != null)
                    {
                        TId titanId = f.TitanId;
                        if (titanId.Equals(default(TId)) == false)
                        {
                            RemoveMapHandlesInGroup(f.TitanId, UnassignedHandleGroup.GroupName);
                            AddMapHandle(f);
                        }
                    }
                }

                OnHandleMapChanged();
            }
        }


        public THandle this[TId titanId]
        {
            get
            {
                lock (controller.SyncRoot)
                {
                    // The dictionary indexer throws KeyNotFoundException for an unmapped id;
                    // otherwise the first handle listed for the id is returned.
                    var handles = this.titanIdToHandleListMap[titanId];
                    return handles == null ? default(THandle) : handles.FirstOrDefault();
                }
            }
        }


        public bool TryGetValue(TId titanId, out THandle value, Func<THandle, bool> filter = null)
        {
            lock (controller.SyncRoot)
            {
                List<THandle> handles;
                if (this.titanIdToHandleListMap.TryGetValue(titanId, out handles))
                {
                    // With a filter, the first matching handle is returned. The result is true
                    // only if a handle was found, so an id whose handles all fail the filter gives
                    // false.
                    value = filter != null ? (handles == null ? default(THandle) : handles.FirstOrDefault(h => filter(h))) : (handles == null ? default(THandle) : handles.FirstOrDefault());
                }
                else
                {
                    value = null;
                }
                return value != null;
            }
        }

        public IReadOnlyList<THandle> GetAllHandles(TId titanId)
        {
            lock (controller.SyncRoot)
            {
                List<THandle> handles;
                if (this.titanIdToHandleListMap.TryGetValue(titanId, out handles))
                {
                    // Returns a copy, so callers can iterate it while the map keeps changing.
                    return new List<THandle>(handles);
                }
                else
                {
                    return new List<THandle>(0);
                }
            }
        }


        public IEnumerable<THandle> AllHandles
        {
            get
            {
                lock (controller.SyncRoot)
                {
                    // ToList runs inside the lock, so the returned sequence is a snapshot rather
                    // than a live view.
                    return this.titanIdToHandleListMap.Values.SelectMany(x => x).ToList();
                }
            }
        }

        internal bool ContainsKey(TId id)
        {
            lock (controller.SyncRoot)
            {
                return this.titanIdToHandleListMap.ContainsKey(id);
            }
        }

        public void Dispose()
        {
            // New delegates for the same methods and target detach the handlers added in the
            // constructor.
            controller.HandleClaimed -= new EventHandler<HandleEventArgs>(controller_HandleClaimed);
            controller.HandleReleased -= new EventHandler<HandleReleasedEventArgs>(controller_HandleReleased);
            controller.HandlesReset -= new EventHandler(controller_HandlesReset);
        }
    }
}
