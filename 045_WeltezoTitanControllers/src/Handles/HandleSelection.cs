/*
 * Keeps an ordered, duplicate-free list of handle/order pairs and marks the handles selected or
 * highlighted under a selection id. A list of filters can refuse any add, remove, toggle or clear,
 * reshapes the visible view, and can take over how each handle's state is written. Changes made by
 * adds and removes collect in pending lists. OnChanged turns them into one Changed event, and it
 * also raises ContextHandleChanged when the context handle differs from the last one it reported.
 * After PreviewBeginSelect, the public commands go to a copied selection until PreviewShow or
 * PreviewClear. When a filter raises Invalidated, RefreshSelected reapplies the state of every
 * handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Weltezo.General.Utilities;
using Weltezo.Acw;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers.Handles
{
    public class HandleSelection<THandle> : ICollection<THandle>, System.Collections.ICollection
        where THandle : Weltezo.Titan.Controllers.Handles.Handle
    {
        /// <summary>
        /// Holds whatever the filter chain returned for Selection. Null means it must be rebuilt;
        /// OnChanged sets it back to null after every change.
        /// </summary>
        private IEnumerable<HandleOrderPair<THandle>> selectionFilteredCache = null;
        
        /// <summary>
        /// Filters come from an ObservableCollection, so adding or removing a filter attaches or
        /// detaches its Invalidated handler. SelectionId starts as "ProgrammerSelection".
        /// </summary>
        public HandleSelection()
        {
            ObservableCollection<ISelectionFilter<THandle>> filters = new ObservableCollection<ISelectionFilter<THandle>>();
            filters.CollectionChanged += new NotifyCollectionChangedEventHandler(filterList_CollectionChanged);

            Filters = filters;

            SelectionId = "ProgrammerSelection";
        }

        /// <summary>
        /// Keeps the Invalidated subscriptions in step with the filter list, so an invalidated
        /// filter triggers RefreshSelected. Unsubscribing with a new delegate works because
        /// delegates compare equal by target and method. The plain lists assigned in the copy
        /// constructor and in PreviewBeginSelect raise no such notifications.
        /// </summary>
        void filterList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object o in e.NewItems)
                {
                    ((ISelectionFilter<THandle>)o).Invalidated += new EventHandler(filter_Invalidated);
                }
            }

            if (e.OldItems != null)
            {
                foreach (object o in e.OldItems)
                {
                    ((ISelectionFilter<THandle>)o).Invalidated -= new EventHandler(filter_Invalidated);
                }
            }
        }

        private void filter_Invalidated(object sender, EventArgs e)
        {
            this.RefreshSelected();
        }

        /// <summary>
        /// Writes the backing fields directly, so none of the setters run: no events fire, and
        /// StartNew is not passed on to any preview. The filter list is a new list, so adding to it
        /// leaves the source's list alone. SelectionState, UpdateEditOrderOnChange and
        /// OrderDelegate keep their defaults: Selected, false and null.
        /// </summary>
        internal HandleSelection(HandleSelection<THandle> source)
        {
            Selection = source.Selection.Clone();
            this.firstSelected = source.FirstSelected;
            this.lastSelected = source.LastSelected;
            this.contextHandle = source.ContextHandle;
            this.startNew = source.StartNew;
            this.Filters = new List<ISelectionFilter<THandle>>(source.Filters);
            this.SelectionId = source.SelectionId;
        }

        protected UniqueList<HandleOrderPair<THandle>> Selection
        {
            get
            {
                return this.selection;
            }
            set
            {
                this.selection = value;
            }
        }


        /// <summary>
        /// Filters run in list order. With filters A then B, the cached view is
        /// B.Filter(A.Filter(Selection)).
        /// </summary>
        protected IEnumerable<HandleOrderPair<THandle>> SelectionFiltered
        {
            get
            {
                if (selectionFilteredCache == null)
                {
                    IEnumerable<HandleOrderPair<THandle>> cacheValue = Selection;
                    foreach (ISelectionFilter<THandle> filter in Filters)
                    {
                        cacheValue = filter.Filter(cacheValue);
                    }
                    selectionFilteredCache = cacheValue;
                }

                return selectionFilteredCache;
            }
        }

        /// <summary>
        /// While this is true, the next add clears the selection first, and Toggle always adds
        /// instead of removing. A successful Clear sets it back to false, so only the first add of
        /// a batch clears. In preview mode the value is also passed to the preview.
        /// </summary>
        public bool StartNew
        {
            get
            {
                return this.startNew;
            }
            set
            {
                if (this.SendSelectionCommandsToPreview)
                {
                    this.PreviewSelection.StartNew = value;
                }
                this.startNew = value;
            }
        }

        public SelectionState SelectionState
        {
            get
            {
                return selectionState;
            }
            set
            {
                selectionState = value;
            }
        }

        /// <summary>
        /// When true, OnChanged raises Changed even if nothing is pending and passes the flag to
        /// handlers, then sets it back to false. The setter writes the preview's field directly.
        /// </summary>
        public bool UpdateEditOrderOnChange
        {
            get
            {
                return updateEditOrderOnChange;
            }
            set
            {
                if (this.SendSelectionCommandsToPreview)
                {
                    this.PreviewSelection.updateEditOrderOnChange = value;
                }
                updateEditOrderOnChange = value;
            }
        }

        #region Add and Remove


        /// <summary>
        /// Maps each handle to its stored pair when there is one, so the order values already held
        /// are reused.
        /// </summary>
        public virtual void Toggle(IEnumerable<THandle> handles)
        {
            Toggle(from handle in handles
                   select this.GetHandleOrderPair(handle));
        }

        /// <summary>
        /// Each toggle holds back its own Changed event. OnChanged then runs once at the end and
        /// raises the event only if something was recorded.
        /// </summary>
        public virtual void Toggle(IEnumerable<HandleOrderPair<THandle>> handles)
        {
            if (this.SendSelectionCommandsToPreview)
            {
                this.PreviewSelection.Toggle(handles);
                return;
            }

            foreach (HandleOrderPair<THandle> handle in handles)
            {
                Toggle(handle, true);
            }
            OnChanged();            
        }

        public virtual bool Toggle(THandle handle)
        {
            return this.Toggle(this.GetHandleOrderPair(handle));
        }

        public virtual bool Toggle(HandleOrderPair<THandle> handle)
        {
            if (SendSelectionCommandsToPreview)
            {
                return PreviewSelection.Toggle(handle);
            }
            return this.Toggle(handle, false);
        }

        /// <summary>
        /// If any filter refuses, nothing changes and the result is false. A handle that is present
        /// is removed, which also returns false, unless StartNew is set. In that case Add clears
        /// everything first, and the handle is left as the only item. True means the handle was
        /// inserted.
        /// </summary>
        protected virtual bool Toggle(HandleOrderPair<THandle> handle, bool inhibitChanged)
        {
            if (!this.Filters.All(p => p.CanToggle(handle)))
            {
                return false;
            }

            if (!this.StartNew && Selection.Contains(handle))
            {
                this.Remove(handle, inhibitChanged);
                return false;
            }
            else
            {
                return this.Add(handle, 0, 0, inhibitChanged, true);
            }
        }

        /// <summary>
        /// IndexOf finds the stored pair equal to a new pair wrapping the handle. That stored pair
        /// carries the current order values; when no pair matches, the new pair with its default
        /// values is returned.
        /// </summary>
        public HandleOrderPair<THandle> GetHandleOrderPair(THandle handle)
        {
            HandleOrderPair<THandle> foundItem = new HandleOrderPair<THandle>(handle);
            int index = Selection.IndexOf(foundItem);
            if (index >= 0 && index < Selection.Count)
            {
                return Selection[index];
            }
            return foundItem;
        }


        #region ICollection Implementation
        /// <summary>
        /// The cast turns the handle into a pair. maintainExistingOrder is true, so the
        /// OrderDelegate's recorded order wins when there is one.
        /// </summary>
        public void Add(THandle item)
        {
            this.Add((HandleOrderPair<THandle>)item);
        }

        public void Add(HandleOrderPair<THandle> item)
        {
            if (this.SendSelectionCommandsToPreview)
            {
                this.PreviewSelection.Add(item);
                return;
            }
            this.Add(item, 0, 0, false, true);
        }


        public virtual void Add(IEnumerable<THandle> items, bool followOnOrder = false)
        {
            this.Add(from item in items
                     select (HandleOrderPair<THandle>)item, followOnOrder);
        }

        /// <summary>
        /// Each item becomes a new pair that keeps its X/Y order, scale and angle. With
        /// followOnOrder and StartNew false, X is offset by the current maximum plus one. For
        /// example, with a maximum OrderX of 4, incoming X values of 0 and 1 become 5 and 6. The
        /// float is truncated, so a maximum of 4.7 gives an offset of 5. An empty selection without
        /// a delegate has a maximum of -1, which gives an offset of 0.
        /// </summary>
        public virtual void Add(IEnumerable<HandleOrderPair<THandle>> items, bool followOnOrder = false)
        {
            if (this.SendSelectionCommandsToPreview)
            {
                this.PreviewSelection.Add(items, followOnOrder);
                return;
            }
            bool result = false;

            float maxX = 0;
            if (!this.StartNew)
            {
                maxX = followOnOrder ? GetMaxOrder() + 1 : 0;
            }

            foreach (HandleOrderPair<THandle> item in items)
            {
                // Adds with inhibitChanged true so the whole batch raises Changed once, at the
                // OnChanged call after the loop.
                result |= (Add(new HandleOrderPair<THandle>(item.Handle) { OrderX = item.OrderX, OrderY = item.OrderY, Scale = item.Scale, Angle = item.Angle }, (int)maxX, 0, true, true));
            }
            OnChanged();
        }


        /// <summary>
        /// An OrderDelegate takes precedence over the maximum found in this selection's own pairs.
        /// </summary>
        protected virtual float GetMaxOrder()
        {
            if (this.OrderDelegate != null)
            {
                return this.OrderDelegate.GetMaxOrder();
            }
            return this.GetSelectionMaxOrder();
        }


        /// <summary>
        /// Returns -1 when the selection is empty, so "maximum plus one" gives 0 for the first
        /// item.
        /// </summary>
        public float GetSelectionMaxOrder()
        {
            float result = -1;
            if (Selection.Count > 0)
            {
                result = (from i in Selection
                          select i.OrderX).Max();
            }
            return result;
        }


        public Weltezo.Titan.Controllers.HandleSelection.IOrderDelegate OrderDelegate { get; set; }


        /// <summary>
        /// Refuses a null pair or a pair without a handle, and any pair a filter rejects.
        /// ClearForStartNew runs before the order is worked out, so without a delegate GetMaxOrder
        /// sees the emptied list and an appended item starts at 0.
        /// </summary>
        protected bool Add(HandleOrderPair<THandle> item, int xOffset, int yOffset, bool inhibitChanged, bool maintainExistingOrder)
        {
            if (item != null && item.Handle != null)
            {
                if (this.Filters.All(p => p.CanAdd(item)))
                {
                    ClearForStartNew();
                    item = UpdateItemOrderForSelection(item, xOffset, yOffset, maintainExistingOrder);
                    bool retVal = Selection.Add(item);
                    // Runs even when the pair was already present, so adding an existing handle
                    // still makes it LastSelected and the context handle. Only a real insert
                    // records the item and raises ItemAdded.
                    LastSelected = item.Handle;

                    if (retVal)
                    {
                        OnItemAdded(item);
                        if (!inhibitChanged)
                        {
                            OnChanged();
                        }
                    }
                    return retVal;
                }
            }
            return false;
        }

        /// <summary>
        /// Works on a copy, so the caller's pair is never changed. A delegate's recorded order
        /// replaces X and Y and skips both offsets. Otherwise an X of -1 means "append": with a
        /// maximum of 3.5 it becomes (int)3.5 + 1 = 4. Any other X gets xOffset added. Y always
        /// gets yOffset.
        /// </summary>
        private HandleOrderPair<THandle> UpdateItemOrderForSelection(HandleOrderPair<THandle> item, int xOffset, int yOffset, bool maintainExistingOrder)
        {
            item = new HandleOrderPair<THandle>(item);
            float existingX;
            float existingY;
            if (this.OrderDelegate != null && maintainExistingOrder)
            {
                if (this.OrderDelegate.GetExistingOrderForHandle(item.Handle, out existingX, out existingY))
                {
                    item.OrderX = existingX;
                    item.OrderY = existingY;
                    return item;
                }
            }
            if (item.OrderX == -1)
            {
                item.OrderX = (int)GetMaxOrder() + 1;
            }
            else
            {
                item.OrderX += xOffset;
            }
            item.OrderY += yOffset;
            return item;
        }


        public event EventHandler StartNewClear;

        /// <summary>
        /// Raises StartNewClear before clearing. It clears with inhibitChanged set, so the Changed
        /// event is left to the add that called it. If a filter refuses the clear, StartNew stays
        /// true and each later add tries again.
        /// </summary>
        private void ClearForStartNew()
        {
            if (StartNew)
            {
                if (this.StartNewClear != null)
                {
                    this.StartNewClear(this, EventArgs.Empty);
                }
                this.Clear(true);
            }
        }


        public event EventHandler<HandleEventArgs> ItemAdded;

        /// <summary>
        /// Records the add in the pending membership lists before raising ItemAdded, so OnChanged
        /// sees it.
        /// </summary>
        protected virtual void OnItemAdded(HandleOrderPair<THandle> item)
        {
            TrackItemAdded(item, this.itemsAdded, this.itemsRemoved);
            if (ItemAdded != null)
            {
                ItemAdded(this, new HandleEventArgs(item.Handle));
            }
        }

        /// <summary>
        /// Cancels out against an earlier removal of an equal pair. For example, removing X and
        /// then adding X in the same batch leaves X in neither list, so Changed does not report it.
        /// </summary>
        internal static void TrackItemAdded(HandleOrderPair<THandle> item, ICollection<HandleOrderPair<THandle>> addList, ICollection<HandleOrderPair<THandle>> removeList)
        {
            if (!removeList.Remove(item))
            {
                addList.Add(item);
            }
        }

        public event EventHandler<HandleEventArgs> ItemRemoved;

        protected virtual void OnItemOut(HandleOrderPair<THandle> handle)
        {
            TrackItemOut(handle, this.itemsAdded, this.itemsRemoved);
            if (ItemRemoved != null)
            {
                ItemRemoved(this, new HandleEventArgs(handle.Handle));
            }
        }

        /// <summary>
        /// Always records the removal and drops any pending add. So adding X and then removing X in
        /// one batch reports X as removed only.
        /// </summary>
        internal static void TrackItemOut(HandleOrderPair<THandle> handle, ICollection<HandleOrderPair<THandle>> addList, ICollection<HandleOrderPair<THandle>> removeList)
        {
            removeList.Add(handle);
            addList.Remove(handle);
        }

        public event EventHandler<HandleSelectionChangedEventArgs<THandle>> Changed;

        /// <summary>
        /// Membership changes since the last OnChanged: pairs put into or taken out of Selection.
        /// </summary>
        private readonly List<HandleOrderPair<THandle>> itemsAdded = new List<HandleOrderPair<THandle>>();
        private readonly List<HandleOrderPair<THandle>> itemsRemoved = new List<HandleOrderPair<THandle>>();
        /// <summary>
        /// Pairs whose selected or highlighted state SetItemSelected recorded since the last
        /// OnChanged. These become FilteredAddedItems and FilteredRemovedItems.
        /// </summary>
        private readonly List<HandleOrderPair<THandle>> selectionAdded = new List<HandleOrderPair<THandle>>();
        private readonly List<HandleOrderPair<THandle>> selectionRemoved = new List<HandleOrderPair<THandle>>();

        /// <summary>
        /// Drops the filtered cache first, so handlers and later readers see the new view.
        /// ContextHandleChanged fires here and not in the ContextHandle setter, so several context
        /// changes within one batch give at most one event.
        /// </summary>
        protected virtual void OnChanged()
        {
            this.selectionFilteredCache = null;

            if (this.lastContextHandle != this.ContextHandle)
            {
                this.lastContextHandle = this.ContextHandle;
                this.OnContextHandleChanged();
            }

            if (this.itemsAdded.Count > 0 || this.itemsRemoved.Count > 0 || this.selectionAdded.Count > 0 || this.selectionRemoved.Count > 0 || this.UpdateEditOrderOnChange)
            {
                // Snapshots the pending lists and clears them before any handle state is written
                // or any handler runs. A handler that changes the selection therefore starts with
                // empty lists.
                HandleSelectionChangedEventArgs<THandle> changedEventArgs = new HandleSelectionChangedEventArgs<THandle>()
                {
                    AddedItems = new List<HandleOrderPair<THandle>>(itemsAdded),
                    RemovedItems = new List<HandleOrderPair<THandle>>(itemsRemoved)
                };

                itemsAdded.Clear();
                itemsRemoved.Clear();

                // Added pairs go through the filter chain before being marked selected. Removed
                // pairs are marked unselected without filtering.
                IEnumerable<HandleOrderPair<THandle>> filteredAddedItems = changedEventArgs.AddedItems;
                foreach (ISelectionFilter<THandle> filter in this.Filters)
                {
                    filteredAddedItems = filter.Filter(filteredAddedItems);
                }
                foreach (HandleOrderPair<THandle> item in filteredAddedItems)
                {
                    SetItemSelected(item, true);
                }

                filteredAddedItems = changedEventArgs.AddedItems;
                foreach (ISelectionFilter<THandle> filter in this.Filters)
                {
                    filteredAddedItems = filter.Filter(filteredAddedItems);
                }
                foreach (HandleOrderPair<THandle> item in changedEventArgs.RemovedItems)
                {
                    SetItemSelected(item, false);
                }
                // Built from the state changes SetItemSelected recorded, which include those made
                // by RefreshSelected as well as by this call.
                changedEventArgs.FilteredAddedItems = new List<HandleOrderPair<THandle>>(this.selectionAdded);
                changedEventArgs.FilteredRemovedItems = new List<HandleOrderPair<THandle>>(this.selectionRemoved);
                selectionAdded.Clear();
                selectionRemoved.Clear();

                changedEventArgs.UpdateEditOrder = this.UpdateEditOrderOnChange;
                this.UpdateEditOrderOnChange = false;

                if (this.Changed != null)
                {
                    this.Changed(this, changedEventArgs);
                }
            }
        }

        #endregion

        #endregion
        #region Filtering

        /// <summary>
        /// Order matters: the chains apply filters in list order, and in SetItemSelected the first
        /// filter that handles an item stops the rest.
        /// </summary>
        public IList<ISelectionFilter<THandle>> Filters { get; protected set; }

        /// <summary>
        /// Each filter may rewrite `selected` and may claim the item. A claimed item is neither
        /// recorded nor written. The overload that takes an index is used only when RefreshSelected
        /// passes a pattern position.
        /// </summary>
        protected virtual void SetItemSelected(HandleOrderPair<THandle> item, bool selected, int? index = null)
        {
            bool isHandled = false;
            foreach (ISelectionFilter<THandle> filter in this.Filters)
            {
                if (index.HasValue)
                {
                    filter.Filter(item, index.Value, ref selected, out isHandled);
                }
                else
                {
                    filter.Filter(item, ref selected, out isHandled);
                }
                if (isHandled)
                {
                    return;
                }
            }
            // With SelectionState None, every call is recorded but no handle state is written.
            // With Selected or Highlight, the call counts only when the handle's current state
            // differs. For example, a handle already selected under SelectionId and asked to be
            // selected again is skipped, so a repeated refresh records nothing new.
            if (this.SelectionState == SelectionState.None
                || (this.SelectionState == Handles.SelectionState.Selected && item.Handle.GetSelected(this.SelectionId) != selected)
                || (this.SelectionState == Handles.SelectionState.Highlight && item.Handle.Highlighted != selected))
            {
                if (selected)
                {
                    TrackItemAdded(item, this.selectionAdded, this.selectionRemoved);
                }
                else
                {
                    TrackItemOut(item, this.selectionAdded, this.selectionRemoved);
                }
                switch (this.SelectionState)
                {
                    case Handles.SelectionState.Selected:
                        item.Handle.SetSelected(this.SelectionId, selected);
                        break;
                    case Handles.SelectionState.Highlight:
                        item.Handle.Highlighted = selected;
                        break;
                }
            }
        }

        public string SelectionId { get; set; }
        #endregion


        public void Clear()
        {
            if (this.SendSelectionCommandsToPreview)
            {
                this.PreviewSelection.Clear();
                return;
            }
            Clear(false);
        }

        /// <summary>
        /// Does nothing, not even reset StartNew, unless every filter allows a clear. Every pair is
        /// recorded as removed before the list is emptied. Setting ContextHandle to null makes the
        /// next OnChanged raise ContextHandleChanged.
        /// </summary>
        protected void Clear(bool inhibitChanged)
        {
            if (this.Filters.All(p => p.CanClear()))
            {
                StartNew = false;
                foreach (HandleOrderPair<THandle> item in Selection)
                {
                    OnItemOut(item);
                }
                Selection.Clear();
                LastSelected = null;
                FirstSelected = null;
                ContextHandle = null;
                if (!inhibitChanged)
                {
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Contains, Count and IndexOf use the full stored list, while enumeration yields only the
        /// filtered view. A count can therefore differ from the number of handles enumerated.
        /// </summary>
        public bool Contains(THandle item)
        {
            return item != null && Selection.Contains((HandleOrderPair<THandle>)item);
        }

        /// <summary>
        /// Copies every stored handle, in stored order, with filtering ignored.
        /// </summary>
        public void CopyTo(THandle[] array, int arrayIndex)
        {
            Selection.Select(i => i.Handle).ToList().CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return Selection.Count;
            }
        }

        /// <summary>
        /// A null grouping numbers the pairs by stored position, 0, 1, 2 with consecutive, or all 0
        /// without it. Given groups, only the named handles change and handles outside the
        /// selection are skipped. No Changed event is raised and the filtered cache is kept.
        /// </summary>
        public void SetHandleOrder(bool consecutive, IEnumerable<IEnumerable<THandle>> groupedHandleSelection)
        {
            bool autoOrder = groupedHandleSelection == null;
            int index = 0;
            Dictionary<THandle, HandleOrderPair<THandle>> handleOrderLookup = new Dictionary<THandle, HandleOrderPair<THandle>>();

            foreach (HandleOrderPair<THandle> handle in Selection)
            {
                if (autoOrder)
                {
                    handle.OrderX = index;
                    if (consecutive)
                    {
                        index++;
                    }
                }
                handleOrderLookup.Add(handle.Handle, handle);
            }

            if (groupedHandleSelection == null)
            {
                return;
            }

            if (consecutive)
            {
                // In the consecutive branch each group is numbered from 0.
                foreach (IEnumerable<THandle> group in groupedHandleSelection)
                {
                    int groupIndex = 0;
                    foreach (THandle handle in group)
                    {
                        HandleOrderPair<THandle> foundItem = null;
                        handleOrderLookup.TryGetValue(handle, out foundItem);
                        if (foundItem != null)
                        {
                            foundItem.OrderX = groupIndex;
                        }
                        groupIndex++;
                    }
                }
            }
            else
            {

                // Every member of a group gets that group's number. For example, groups [a,b] and
                // [c] give a=0, b=0, c=1. Consecutive mode gives a=0, b=1, c=0.
                int groupIndex = 0;
                foreach (IEnumerable<THandle> group in groupedHandleSelection)
                {
                    foreach (THandle handle in group)
                    {
                        HandleOrderPair<THandle> foundItem = null;
                        handleOrderLookup.TryGetValue(handle, out foundItem);
                        if (foundItem != null)
                        {
                            foundItem.OrderX = groupIndex;
                        }
                    }
                    groupIndex++;
                }
            }
        }

        /// <summary>
        /// Copies X and Y onto the stored pairs that match by handle. Stored pairs not named keep
        /// their order, and entries not in the selection are ignored. ToDictionary throws
        /// ArgumentException if newOrder names a handle twice. No Changed event is raised.
        /// </summary>
        public void SetHandleOrder(IEnumerable<HandleOrderPair<THandle>> newOrder)
        {

            Dictionary<THandle, HandleOrderPair<THandle>> newSelection = newOrder.ToDictionary(p => p.Handle, p => p);
            foreach (HandleOrderPair<THandle> handle in Selection)
            {
                HandleOrderPair<THandle> foundHandle = null;
                if (newSelection.TryGetValue(handle.Handle, out foundHandle))
                {
                    handle.OrderX = foundHandle.OrderX;
                    handle.OrderY = foundHandle.OrderY;
                }
            }
        }

        public virtual void RandomiseSelectionOrder()
        {
            // This reads the whole Selection, which Clear empties, so items hidden by filters are
            // restored too.
            List<HandleOrderPair<THandle>> currentSelection = new List<HandleOrderPair<THandle>>(GetHandleOrder(true));
            // Records each pair's original X/Y slot in stored order before the clear. Slot i is
            // then given to a randomly chosen remaining pair.
            List<Pair<float, float>> lOrders = new List<Pair<float, float>>(currentSelection.Select(item => new Pair<float, float>(item.OrderX, item.OrderY)));
            Clear(false);
            int itemCount = currentSelection.Count;
            for (int i = 0; i < itemCount; i++)
            {
                // For example, pairs A(0,0), B(1,0) and C(2,0): if C is drawn first, it takes slot
                // (0,0). If any filter refuses a slot, that pair is not re-added and drops out of
                // the selection.
                int selectedIndex = this.random.Next(currentSelection.Count);
                HandleOrderPair<THandle> handlePair = currentSelection[selectedIndex];
                currentSelection.RemoveAt(selectedIndex);
                //Test to see if can add to current random order pool
                if (this.Filters.All(p => p.CanRandomize(handlePair, new AcwFixtureLocation() {XPosition = lOrders[i].First, YPosition = lOrders[i].Second})))
                {
                    handlePair.OrderX = lOrders[i].First;
                    handlePair.OrderY = lOrders[i].Second;
                    // maintainExistingOrder is false, so an OrderDelegate cannot restore the old
                    // order. Each add holds back its event; RefreshSelected raises a single
                    // Changed with the edit order flag set.
                    this.Add(handlePair, 0, 0, true, false);
                }
            }
            UpdateEditOrderOnChange = true; //Forces an edit order update on selection
            RefreshSelected();
        }

        /// <summary>
        /// With preFilter true this returns the live stored list itself, so changes to the
        /// selection show through it. Otherwise it returns the cached filtered view.
        /// </summary>
        public IEnumerable<HandleOrderPair<THandle>> GetHandleOrder(bool preFilter = false)
        {
            if (preFilter)
            {
                return Selection;
            }
            else
            {
                return this.SelectionFiltered;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(THandle item)
        {
            return Remove(GetHandleOrderPair(item));
        }

        public bool Remove(HandleOrderPair<THandle> item)
        {
            if (this.SendSelectionCommandsToPreview)
            {
                return this.PreviewSelection.Remove(item);
            }
            return Remove(item, false);
        }

        public virtual void Remove(IEnumerable<THandle> items)
        {
            Remove(from item in items
                   select this.GetHandleOrderPair(item));
        }
        /// <summary>
        /// Unlike the batch Add, this raises Changed only if at least one pair was actually
        /// removed.
        /// </summary>
        public virtual void Remove(IEnumerable<HandleOrderPair<THandle>> items)
        {
            if (this.SendSelectionCommandsToPreview)
            {
                this.PreviewSelection.Remove(items);
                return;
            }
            bool changed = false;
            foreach (HandleOrderPair<THandle> item in items)
            {
                changed |= Remove(item, true);
            }
            if (changed)
            {
                OnChanged();
            }
        }
        /// <summary>
        /// Returns false when a filter refuses or the pair is absent. On removal, FirstSelected and
        /// LastSelected are cleared if they pointed at this handle. The context handle moves to the
        /// last stored pair. For example, with A, B, C and context B, removing B moves the context
        /// to C; the last removal sets it to null.
        /// </summary>
        protected bool Remove(HandleOrderPair<THandle> item, bool inhibitChanged)
        {
            bool retVal = false;
            if (this.Filters.All(p => p.CanRemove(item)))
            {
                retVal = this.Selection.Remove(item);
            }
            if (retVal)
            {
                OnItemOut(item);
                if (this.LastSelected == item.Handle)
                {
                    LastSelected = null;
                }
                if (this.FirstSelected == item.Handle)
                {
                    FirstSelected = null;
                }
                if (this.ContextHandle == item.Handle)
                {
                    if (Count > 0)
                    {
                        ContextHandle = Selection[Count - 1].Handle;
                    }
                    else
                    {
                        ContextHandle = null;
                    }
                }
                if (!inhibitChanged)
                {
                    OnChanged();
                }
            }
            return retVal;
        }

        public event EventHandler LastSelectedChanged;

        public event EventHandler FirstSelectedChanged;

        /// <summary>
        /// Acts only on a change of value. When the previous value was null, the new one also
        /// becomes FirstSelected. A non-null value becomes the context handle and gets its
        /// LastSelectedTime stamped. For example, adding A and then B to an empty selection leaves
        /// First=A, Last=B and context=B.
        /// </summary>
        public THandle LastSelected
        {
            get
            {
                return lastSelected;
            }
            private set
            {
                if (lastSelected != value)
                {
                    if (lastSelected == null)
                    {
                        FirstSelected = value;
                    }
                    lastSelected = value;
                    if (this.LastSelectedChanged != null)
                    {
                        this.LastSelectedChanged(this, EventArgs.Empty);
                    }
                    if (lastSelected != null)
                    {
                        ContextHandle = lastSelected;
                        lastSelected.LastSelectedTime = DateTime.Now;
                    }
                }
            }
        }

        public THandle FirstSelected
        {
            get
            {
                return firstSelected;
            }
            private set
            {
                if (firstSelected != value)
                {
                    firstSelected = value;
                    if (this.FirstSelectedChanged != null)
                    {
                        this.FirstSelectedChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Turns StartNew off so the handle is added without clearing the rest. The finally block
        /// restores StartNew even if Add throws. The context is assigned even when a filter refused
        /// the add, so it can name a handle that is not in the selection.
        /// </summary>
        public void SetContextHandle(THandle handle)
        {
            bool oldStartNew = this.StartNew;
            this.StartNew = false;
            try
            {
                Add(GetHandleOrderPair(handle), 0, 0, true, true);
            }
            finally
            {
                this.StartNew = oldStartNew;
            }
            this.ContextHandle = handle;
            OnChanged();
        }

        public event EventHandler ContextHandleChanged;

        /// <summary>
        /// Raises nothing itself. OnChanged compares the value with lastContextHandle and raises
        /// ContextHandleChanged at most once per batch.
        /// </summary>
        public THandle ContextHandle
        {
            get
            {
                return contextHandle;
            }
            protected set
            {
                if (contextHandle != value)
                {
                    contextHandle = value;
                }
            }
        }

        protected virtual void OnContextHandleChanged()
        {
            if (this.ContextHandleChanged != null)
            {
                this.ContextHandleChanged(this, EventArgs.Empty);
            }
        }

        public IEnumerator<THandle> GetEnumerator()
        {
            return (from i in SelectionFiltered
                    select i.Handle).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (from i in SelectionFiltered
                    select i.Handle).GetEnumerator();
        }

        /// <summary>
        /// Position in the full stored list, not in the filtered view.
        /// </summary>
        public int IndexOf(THandle item)
        {
            return this.Selection.IndexOf((HandleOrderPair<THandle>)item);
        }

        public void Set(IEnumerable<THandle> newSelection)
        {
            if (this.SendSelectionCommandsToPreview)
            {
                this.PreviewSelection.Set(newSelection);
                return;
            }
            Set(from item in newSelection
                select (HandleOrderPair<THandle>)item);
        }

        /// <summary>
        /// Adds every new pair first and then removes the stored pairs missing from newSelection,
        /// all with events held back. If StartNew is set, the first add clears everything.
        /// FirstSelected and LastSelected then follow newSelection's order, or become null when it
        /// is empty, and one Changed event follows.
        /// </summary>
        public void Set(IEnumerable<HandleOrderPair<THandle>> newSelection)
        {
            if (this.SendSelectionCommandsToPreview)
            {
                this.PreviewSelection.Set(newSelection);
                return;
            }
            foreach (HandleOrderPair<THandle> handle in newSelection)
            {
                Add(handle, 0, 0, true, true);
            }

            foreach (HandleOrderPair<THandle> handle in Algorithms.SetDifference(Selection,newSelection))
            {
                Remove(handle, true);
            }

            FirstSelected = newSelection.FirstOrDefault() != null ? newSelection.FirstOrDefault().Handle : null;
            LastSelected = newSelection.LastOrDefault() != null ? newSelection.LastOrDefault().Handle : null;
            
            OnChanged();
        }

        /// <summary>
        /// Copies the other selection's full stored list, ignoring its filters, and then its first,
        /// last and StartNew values. When the source has a context handle, SetContextHandle sets it
        /// and raises Changed. Otherwise OnChanged does.
        /// </summary>
        public void Set(HandleSelection<THandle> selection)
        {
            if (this.SendSelectionCommandsToPreview)
            {
                this.PreviewSelection.Set(selection);
                return;
            }
            foreach (HandleOrderPair<THandle> handle in selection.Selection)
            {
                Add(handle, 0, 0, true, true);
            }

            foreach (HandleOrderPair<THandle> handle in Algorithms.SetDifference(Selection, selection.Selection))
            {
                Remove(handle, true);
            }

            FirstSelected = selection.Selection.FirstOrDefault() != null ? selection.Selection.FirstOrDefault().Handle : null;
            LastSelected = selection.Selection.LastOrDefault() != null ? selection.Selection.LastOrDefault().Handle : null;
            StartNew = selection.StartNew;

            if (selection.ContextHandle == null)
            {
                OnChanged();
            }
            else
            {
                SetContextHandle(selection.ContextHandle);
            }
        }

        /// <summary>
        /// Copies the stored pairs rather than the handles, unlike the generic CopyTo.
        /// </summary>
        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)Selection).CopyTo(array, index);
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        private readonly object syncRoot = new object();
        private UniqueList<HandleOrderPair<THandle>> selection = new UniqueList<HandleOrderPair<THandle>>();
        private bool startNew;
        private SelectionState selectionState = SelectionState.Selected;
        private bool updateEditOrderOnChange = false;
        /// <summary>
        /// The context handle OnChanged last reported, compared to decide whether
        /// ContextHandleChanged is due.
        /// </summary>
        private THandle lastContextHandle;
        private THandle lastSelected;
        private THandle firstSelected;
        private THandle contextHandle;

        public object SyncRoot
        {
            get
            {
                return this.syncRoot;
            }
        }

        /// <summary>
        /// Pattern positions are worked out over the full stored list. Each pair in the filtered
        /// view is then marked selected with its position, so filters can act on it. With an empty
        /// list only OnChanged runs and MaxIndex keeps its old value. Filters trigger this through
        /// Invalidated.
        /// </summary>
        public void RefreshSelected()
        {
            UniqueList<HandleOrderPair<THandle>> filteredSelection = Selection;
            if (filteredSelection.Any())
            {
                int maxIndex;
                var patternPosition = GetPatternPosition(filteredSelection, out maxIndex);
                MaxIndex = maxIndex;
                foreach (HandleOrderPair<THandle> handle in this.SelectionFiltered)
                {
                    SetItemSelected(handle, true, patternPosition[handle]);
                }
            }
            OnChanged();
        }

        private readonly Random random = new Random();

        public int MaxIndex { get; set; }

        /// <summary>
        /// Receives redirected commands while SendSelectionCommandsToPreview is true. It stays
        /// assigned after the preview ends.
        /// </summary>
        public HandleSelection<THandle> PreviewSelection { get; protected set; }
        private PreviewFilter<THandle> PreviewFilter { get; set; }

        /// <summary>
        /// Pairs whose preview state the last PreviewShow left set. The next show or clear resets
        /// them to Inactive.
        /// </summary>
        private Set<HandleOrderPair<THandle>> AllPreviewTouched = new Set<HandleOrderPair<THandle>>();
        public bool SendSelectionCommandsToPreview { get; protected set; }
        /// <summary>
        /// The copy gets its own list of this selection's filters with PreviewFilter appended last,
        /// so it sees the other filters' output. This selection's Filters stay as they were. From
        /// now on, public Add, Remove, Toggle, Set and Clear go to the preview.
        /// </summary>
        public void PreviewBeginSelect()
        {
            this.PreviewSelection = new HandleSelection<THandle>(this)
            {
                SelectionId = this.SelectionId
            };
            this.PreviewSelection.Filters = new List<ISelectionFilter<THandle>>(this.Filters);

            PreviewFilter = new PreviewFilter<THandle>()
            {
                SelectionId = this.SelectionId
            };
            this.PreviewSelection.Filters.Add(PreviewFilter);
            this.SendSelectionCommandsToPreview = true;
        }
        /// <summary>
        /// Does nothing before PreviewBeginSelect. Afterwards it resets the pairs touched by the
        /// last show, empties PreviewFilter and stops redirecting commands.
        /// </summary>
        public void PreviewClear()
        {
            if (this.PreviewFilter != null)
            {
                foreach (HandleOrderPair<THandle> touchedItem in this.AllPreviewTouched)
                {
                    touchedItem.Handle.SetPreviewSelected(this.SelectionId, PreviewState.Inactive);
                }
                this.AllPreviewTouched.Clear();
                PreviewFilter.Clear();
                this.SendSelectionCommandsToPreview = false;
            }
        }
        /// <summary>
        /// Stops redirecting before anything else, even if no preview was started. Pairs touched
        /// last time but not in this show's added or removed items go back to Inactive. For
        /// example, last show {A,B} and now added B, removed C: A is reset and the touched set
        /// becomes {B,C}.
        /// </summary>
        public void PreviewShow()
        {
            this.SendSelectionCommandsToPreview = false;
            if (this.PreviewFilter != null)
            {
                PreviewFilter.Show();
                this.AllPreviewTouched.RemoveMany(PreviewFilter.AddedItems);
                this.AllPreviewTouched.RemoveMany(PreviewFilter.RemovedItems);
                foreach (HandleOrderPair<THandle> touchedItem in this.AllPreviewTouched)
                {
                    touchedItem.Handle.SetPreviewSelected(this.SelectionId, PreviewState.Inactive);
                }
                this.AllPreviewTouched.Clear();
                this.AllPreviewTouched.AddMany(PreviewFilter.AddedItems);
                this.AllPreviewTouched.AddMany(PreviewFilter.RemovedItems);
                PreviewFilter.Clear();
            }
        }

        /// <summary>
        /// -1 marks "not yet set" for the minimums. For example, X values 3, 5, 7 and Y values 2,
        /// 2, 4 shift by (3, 2) to 0, 2, 4 and 0, 0, 2. The stored pairs are changed in place and
        /// no Changed event is raised.
        /// </summary>
        public void ShiftSelectionToBaseCoordinates()
        {
            float lowestX = -1;
            float lowestY = -1;
            foreach (HandleOrderPair<THandle> handle in Selection)
            {
                if (lowestX > handle.OrderX || lowestX == -1)
                    lowestX = handle.OrderX;
                if (lowestY > handle.OrderY || lowestY == -1)
                    lowestY = handle.OrderY;
            }
            foreach (HandleOrderPair<THandle> handle in Selection)
            {
                handle.OrderX -= lowestX;
                handle.OrderY -= lowestY;
            }
        }

        /// <summary>
        /// Uses the full stored list. A handle that does not implement ITitanItemHandle throws
        /// InvalidCastException at the cast.
        /// </summary>
        public List<AcwFixtureLocation> GetSelectedItemsLocations()
        {
            List<AcwFixtureLocation> locations = new List<AcwFixtureLocation>();
            foreach (HandleOrderPair<THandle> handle in Selection)
            {
                AcwFixtureLocation loc = new AcwFixtureLocation(((ITitanItemHandle)handle.Handle).TitanId, handle.OrderX, handle.OrderY);
                locations.Add(loc);
            }

            return locations;
        }


        /// <summary>
        /// Lazy: the filters run each time the result is enumerated. Each index starts as the
        /// item's position in `handles`, and each FilterIndex call may change it, using the X/Y
        /// maximums of the whole selection rather than of `handles`. With an empty selection the
        /// plain positions are returned.
        /// </summary>
        public IEnumerable<int> GetPatternPosition(IEnumerable<HandleOrderPair<THandle>> handles)
        {
            if (this.Selection.Any())
            {
                float maxX;
                float maxY;
                Selection.Max(out maxX, out maxY);
                return handles.Select((item, index) =>
                {
                    foreach (ISelectionFilter<THandle> filter in this.Filters)
                    {
                        filter.FilterIndex(item, maxX, maxY, ref index);
                    }
                    return index;
                });
            }
            return handles.Select((i, index) => index);
        }
        /// <summary>
        /// Eager version used by RefreshSelected. The maximums come from `handles` itself, and the
        /// result is keyed by pair. For example, three pairs that no filter adjusts give 0, 1, 2
        /// and maxIndex 2. maxIndex starts at 0, so negative indexes never lower it, and a pair
        /// that appears twice keeps its later index.
        /// </summary>
        private Dictionary<HandleOrderPair<THandle>, int> GetPatternPosition(IEnumerable<HandleOrderPair<THandle>> handles, out int maxIndex)
        {
            maxIndex = 0;
            float largestX, largestY;
            handles.Max(out largestX, out largestY);
            int position = 0;
            Dictionary<HandleOrderPair<THandle>, int> indexes = new Dictionary<HandleOrderPair<THandle>, int>();
            foreach (HandleOrderPair<THandle> handle in handles)
            {
                int index = position;
                foreach (ISelectionFilter<THandle> filter in this.Filters)
                {
                    filter.FilterIndex(handle, largestX, largestY, ref index);
                }
                indexes[handle] = index;
                if (index > maxIndex)
                {
                    maxIndex = index;
                }
                position++;
            }
            return indexes;
        }
    }
}
