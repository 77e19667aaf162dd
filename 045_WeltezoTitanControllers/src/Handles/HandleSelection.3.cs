namespace Weltezo.Titan.Controllers.Handles
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	using Weltezo.Acw.Titan;
	using Weltezo.General.Utilities;
	using Weltezo.Titan.Controllers.HandleSelection;

	using Wintellect.PowerCollections;

    /// <summary>
    /// Ordered, duplicate-free selection of handles with first, last and context tracking; while
    /// SendSelectionCommandsToPreview is set, public mutators forward to PreviewSelection instead
    /// of changing this instance.
    /// </summary>
    public class HandleSelection<THandle> : ICollection<THandle>, ICollection
        where THandle : Handle
	{
        protected UniqueList<HandleOrderPair<THandle>> Selection { get { return selection; } set { selection = value; } }
		private UniqueList<HandleOrderPair<THandle>> selection = new UniqueList<HandleOrderPair<THandle>>();
		/// <summary>
		/// Pending per-item adds and removes since the last OnChanged; an add cancels a pending
		/// remove of the same pair and the reverse.
		/// </summary>
		private List<HandleOrderPair<THandle>> itemsAdded = new List<HandleOrderPair<THandle>>();
		private List<HandleOrderPair<THandle>> itemsRemoved = new List<HandleOrderPair<THandle>>();

		private THandle lastContextHandle = null;

		/// <summary>
		/// Pending changes to the handles' selected flag under SelectionId, filled by
		/// SetItemSelected and drained by OnChanged.
		/// </summary>
		private List<HandleOrderPair<THandle>> selectionAdded = new List<HandleOrderPair<THandle>>();
		private List<HandleOrderPair<THandle>> selectionRemoved = new List<HandleOrderPair<THandle>>();

		private Random random = new Random();

		private THandle lastSelected = null;
		public THandle LastSelected
		{
			get { return lastSelected; }
			private set
			{
				if (lastSelected != value)
				{
					// The first non-null handle assigned after a reset also becomes FirstSelected,
					// so FirstSelected is only reset by clearing it explicitly.
					if (lastSelected == null)
					{
						FirstSelected = value;
					}
					lastSelected = value;
					if (LastSelectedChanged != null)
					{
						LastSelectedChanged(this, EventArgs.Empty);
					}
					if (lastSelected != null)
					{
						// Show the most recently selected handle at least
						ContextHandle = lastSelected;
						// ContextHandle is set before the timestamp, so a non-null LastSelected
						// always moves the context to it.
						lastSelected.LastSelectedTime = DateTime.Now;
					}
				}
			}
		}

		private THandle firstSelected = null;
		public THandle FirstSelected
		{
			get { return firstSelected; }
            private set
			{
				if (firstSelected != value)
				{
					firstSelected = value;
					if (FirstSelectedChanged != null)
					{
						FirstSelectedChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		// Used for example to know what to show in the Control screen 
		// This may not only be a fixture but possibly a group, group master or group template
		private THandle contextHandle = null;


		private readonly object syncRoot = new object();

		public HandleSelection()
		{
			Filters = new List<ISelectionFilter<THandle>>();

			SelectionId = "ProgrammerSelection";
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="source"></param>
		internal HandleSelection(HandleSelection<THandle> source)
		{
			// The copy shares the handle pairs only as far as Clone shares them, and it gets no
			// PreviewSelection of its own.
			Selection = source.Selection.Clone();

			firstSelected = source.FirstSelected;
			lastSelected = source.LastSelected;
			contextHandle = source.ContextHandle;
			// The field is written directly because the StartNew setter would forward to a preview
			// selection.
			startNew = source.StartNew;

			Filters = new List<ISelectionFilter<THandle>>(source.Filters);

			SelectionId = source.SelectionId;
		}

        #region Selection methods

        #region Toggle methods

        /// <summary>
        /// Toggle items in the selection.
        /// To make the programmer acts like other popular consoles (like GrandMA), if an item exists
        /// in the current selection, this method removes it. 
        /// A side effect of this is that sending all handles from the showfile to this
        /// method, will remove all handles.
        /// </summary>
        /// <param name="handles">IEumerable sequence of handles to toggle.</param>
        public virtual void Toggle(IEnumerable<THandle> handles)
        {
            // this code allows other types of sequences to use this method
            Toggle(handles.Select(handle => GetHandleOrderPair(handle)));
        }

        /// <summary>
        /// Toggle items in the selection.
        /// To make the programmer acts like other popular consoles (like GrandMA), if an item exists
        /// in the current selection, this method removes it. 
        /// A side effect of this is that sending all handles from the showfile to this
        /// method, will remove all handles.
        /// </summary>
        /// <param name="handles">IEumerable sequence of HandlePairs to toggle.</param>
        public virtual void Toggle(IEnumerable<HandleOrderPair<THandle>> handles)
        {
            // In preview mode the whole sequence goes to the preview selection and no Changed
            // event is raised here.
            if (SendSelectionCommandsToPreview)
            {
                PreviewSelection.Toggle(handles);
                return;
            }
            // Each toggle suppresses its own Changed so the batch raises a single event.
            foreach (var handle in handles)
            {
                Toggle(handle, true);
            }
            OnChanged();
        }

        /// <summary>
        /// Toggle a single handle item in the selection.
        /// To make the programmer acts like other popular consoles (like GrandMA), if an item exists
        /// in the current selection, this method removes it.
        /// </summary>
        /// <param name="handle"><THandle>Handle></param>
        /// <returns><bool>true</bool> if the item is added to the selection, <bool>false</bool> if the item is removed.</returns>
        public virtual bool Toggle(THandle handle)
        {
            return Toggle(GetHandleOrderPair(handle));
        }

        /// <summary>
        /// Toggle a single handle item in the selection.
        /// To make the programmer acts like other popular consoles (like GrandMA), if an item exists
        /// in the current selection, this method removes it.
        /// </summary>
        /// <param name="handle">HandlePair<THandle> handle with Order details.</param>
        /// <returns><bool>true</bool> if the item is added to the selection, <bool>false</bool> if the item is removed.</returns>
        public virtual bool Toggle(HandleOrderPair<THandle> handle)
        {
            if (SendSelectionCommandsToPreview)
            {
                return PreviewSelection.Toggle(handle);
            }
            return Toggle(handle, false);
        }

        /// <summary>
        /// Toggle a single handle item in the selection.
        /// To make the programmer acts like other popular consoles (like GrandMA), if an item exists
        /// in the current selection, this method removes it.
        /// </summary>
        /// <param name="handle">ExtendedHandle<THandle> handle with Order details.</param>
        /// <param name="inhibitChanged"></param>
        /// <returns><bool>true</bool> if the item is added to the selection, <bool>false</bool> if the item is removed.</returns>
        protected virtual bool Toggle(HandleOrderPair<THandle> handle, bool inhibitChanged)
        {
            // If any filter refuses, nothing changes and false is returned, the same result as a
            // removal.
            if (!Filters.All(p => p.CanToggle(handle)))
            {
                return false;
            }
            // With StartNew set, toggling an existing item adds it, and the add clears the
            // selection first, so it ends up the only item.
            if (!StartNew && Selection.Contains(handle))
            {
                Remove(handle, inhibitChanged);
                return false;
            }
            // Zero offsets keep the pair's own order; an OrderX of -1 is placed after the current
            // maximum.
            return Add(handle, 0, 0, inhibitChanged);
        }

        #endregion

        #region Add methods

        public HandleOrderPair<THandle> GetHandleOrderPair(THandle handle)
        {
            HandleOrderPair<THandle> handleOrderPair = new HandleOrderPair<THandle>(handle);
            // Lookup uses the pair's equality, so a new pair finds the stored one for the same
            // handle.
            int idx = Selection.IndexOf(handleOrderPair);
            // A found pair is returned so toggling or removing keeps its stored OrderX and OrderY.
            if (idx < 0 || idx >= Selection.Count)
            {
                // if the handle is not found in our order list, return a default order handle pair
                return handleOrderPair;
            }
            return Selection[idx];
        }

		/// <summary>
        /// Add a single item to the selection. If 'StartNew' is true, the current selection will be cleared first.
		/// </summary>
		/// <param name="item">THandle</param>
        public void Add(THandle item)
        {
            Add((HandleOrderPair<THandle>)item);
        }

		/// <summary>
        /// Add a single item to the selection. If 'StartNew' is true, the current selection will be cleared first.
		/// </summary>
		/// <param name="item">HandlePair<THandle></param>
        public void Add(HandleOrderPair<THandle> item)
        {
            if (SendSelectionCommandsToPreview)
            {
                PreviewSelection.Add(item);
                return;
            }
            Add(item, 0, 0, false);
        }

		/// <summary>
        /// Add a collection of handles to the selection. If 'StartNew' is true, the current selection will be cleared first.
		/// </summary>
		/// <param name="items">IEnumerable<THandle> - Sequence of handles to add.</param>
        public virtual void Add(IEnumerable<THandle> items)
        {
            // Each handle is converted to a pair with the type's explicit conversion before being
            // added.
            Add(items.Select(item => (HandleOrderPair<THandle>)item));
        }

		/// <summary>
        /// Add a collection of handles to the selection. If 'StartNew' is true, the current selection will be cleared first.
		/// </summary>
		/// <param name="items">IEnumerable<HandlePair<THandle>> - Sequence of ExtendedHandles to add.</param>
        public virtual void Add(IEnumerable<HandleOrderPair<THandle>> items)
        {
            Add(items, false);
        }

		/// <summary>
        /// Add a collection of handles to the selection. If 'StartNew' is true, the current selection will be cleared first.
		/// </summary>
		/// <param name="items">IEnumerable<HandlePair<THandle>> - Sequence of ExtendedHandles to add.</param>
		/// <param name="followOnOrder"></param>
        public virtual void Add(IEnumerable<HandleOrderPair<THandle>> items, bool followOnOrder)
        {
            if (SendSelectionCommandsToPreview)
            {
                PreviewSelection.Add(items, followOnOrder);
                return;
            }
            bool changed = false;
            // Computed once before the loop, so every item in the batch gets the same base offset.
            // For example with a maximum of 3 the offset is 4 and an item with OrderX 1 lands at
            // 5.
            float currentMaxOrder = GetMaxOrder() + 1;
            foreach (var item in items)
            {
                // A fresh pair is built from handle and coordinates only, dropping any other data
                // on the incoming pair.
                changed |= Add(
                    new HandleOrderPair<THandle>(item.Handle)
                    {
                        OrderX = item.OrderX,
                        OrderY = item.OrderY
                    },
                    (int)currentMaxOrder, 0, true);
            }
            // Changed is raised even when nothing was added; the accumulated flag is not used.
            OnChanged();
        }

		/// <summary>
		/// Returns the maximum X order value to use when looking for a free position
		/// to place handles.
		/// </summary>
		/// <returns></returns>
		protected virtual float GetMaxOrder()
		{
            // A drag mode delegate can place new items relative to something other than the
            // current selection.
            if (OrderDelegate != null)
            {
                return OrderDelegate.GetMaxOrder();
            }

		    return GetSelectionMaxOrder();
		}

        public float GetSelectionMaxOrder()
        {
            // -1 on an empty selection, so GetMaxOrder() + 1 starts placement at 0.
            float maxOrder = -1;
            if (Selection.Count > 0)
            {
                maxOrder = Selection.Select(i => i.OrderX).Max();
            }

            return maxOrder;
        }

        /// <summary>
        /// Delegate determines where the selected handles should be added to selection.
        /// Clients using different drag modes implement this. 
        /// </summary>
        public IOrderDelegate OrderDelegate { get; set; }

        /// <summary>
        /// Add a handle if the filters allow it.
        /// If we are adding a group spread, we need to indicate that with
        /// offset values so each handle in the group spread will get the order equal to 
        /// last added handle plus the offset.
        /// method.
        /// </summary>
        /// <param name="item">THandle to add</param>
        /// <param name="xOffset">Offset in X order to use when adding the item</param>
        /// <param name="yOffset">Offset in Y order to use when adding the item</param>
        /// <param name="inhibitChanged"></param>
        /// <returns></returns>
        protected bool Add(HandleOrderPair<THandle> item, int xOffset, int yOffset, bool inhibitChanged)
        {
            // Null pairs and pairs without a handle are ignored and report false.
            if (item != null && item.Handle != null && Filters.All(p => p.CanAdd(item)))
            {
                // Since the item can be added, all filters can handle this operation, 
                // we clear the selection here, if needed.
                ClearForStartNew();

                // Make a copy of the pair so we can safely change the data
                item = new HandleOrderPair<THandle>(item);
                // -1 marks an unplaced pair; the offsets do not apply to it in X, but yOffset
                // still does.
                if (item.OrderX == -1)
                {
                    item.OrderX = (int)GetMaxOrder() + 1;
                }
                else
                {
                    item.OrderX += xOffset;
                }
                item.OrderY += yOffset;
                // Returns false for an item already present, yet LastSelected still moves to it
                // below.
                bool added = Selection.Add(item);
                LastSelected = item.Handle;
                if (added)
                {
                	OnItemAdded(item);
					if (!inhibitChanged)
					{
						OnChanged();
					}
                }

                return added;
            }
            return false;
        }

        public event EventHandler StartNewClear;
		private void ClearForStartNew()
		{
			// The clear sets StartNew back to false, so only the first add after StartNew clears.
			if (StartNew)
			{
				if (StartNewClear != null)
				{
					StartNewClear(this, EventArgs.Empty);
				}
                // Changed is suppressed because the add that triggered the clear will report the
                // result.
                Clear(true);
			}
		}

        public event EventHandler<HandleEventArgs> ItemAdded;
		protected virtual void OnItemAdded(HandleOrderPair<THandle> item)
		{
            TrackItemAdded(item, itemsAdded, itemsRemoved);
            if (ItemAdded != null)
            {
            	ItemAdded(this, new HandleEventArgs(item.Handle));
            }
        }

        internal static void TrackItemAdded(HandleOrderPair<THandle> item, ICollection<HandleOrderPair<THandle>> addList, ICollection<HandleOrderPair<THandle>> removeList)
        {
            // Re-adding an item removed since the last notification cancels the removal rather
            // than listing it twice.
            if (!removeList.Remove(item))
            {
                addList.Add(item);
            }
        }

        public event EventHandler<HandleEventArgs> ItemRemoved;
		protected virtual void OnItemOut(HandleOrderPair<THandle> handle)
		{
            TrackItemOut(handle, itemsAdded, itemsRemoved);

            if (ItemRemoved != null)
            {
				ItemRemoved(this, new HandleEventArgs(handle.Handle));
            }
		}

        internal static void TrackItemOut(HandleOrderPair<THandle> handle, ICollection<HandleOrderPair<THandle>> addList, ICollection<HandleOrderPair<THandle>> removeList)
        {
            // The remove is always recorded, even when the item was also a pending add.
            removeList.Add(handle);
            addList.Remove(handle);
        }

		public event EventHandler<HandleSelectionChangedEventArgs<THandle>> Changed;
		protected virtual void OnChanged()
        {
            // ContextHandle changes are only announced from here, so setting ContextHandle alone
            // raises no event until OnChanged runs.
            if (lastContextHandle != ContextHandle)
            {
                lastContextHandle = ContextHandle;
                OnContextHandleChanged();
            }

            // UpdateEditOrderOnChange forces an event even with no pending changes.
            if (   itemsAdded.Count > 0 || itemsRemoved.Count > 0
                || selectionAdded.Count > 0 || selectionRemoved.Count > 0 || UpdateEditOrderOnChange)
			{
                var e = new HandleSelectionChangedEventArgs<THandle>
			        {
			            AddedItems = new List<HandleOrderPair<THandle>>(itemsAdded),
			            RemovedItems = new List<HandleOrderPair<THandle>>(itemsRemoved)
			        };
				// The pending lists are copied and cleared before filters run, so changes made by
				// the filters accumulate for the next notification.
				itemsAdded.Clear();
				itemsRemoved.Clear();

                // Tell all the filters to adjust the selection state.
                // We only do this for items that are in the primary selection.
                foreach (var item in e.AddedItems)
			    {
                    // A null index selects the filter overload without a position.
                    SetItemSelected(item, null, true);
			    }
                foreach (var item in e.RemovedItems)
                {
                    SetItemSelected(item, null, false);
                }

                // Update general properties
                e.FilteredAddedItems = new List<HandleOrderPair<THandle>>(selectionAdded);
				e.FilteredRemovedItems = new List<HandleOrderPair<THandle>>(selectionRemoved);
				selectionAdded.Clear();
				selectionRemoved.Clear();
			    e.UpdateEditOrder = UpdateEditOrderOnChange;
			    // The flag is one-shot: it applies to this event only.
			    UpdateEditOrderOnChange = false;

                if (Changed != null)
				{
					Changed(this, e);
				}
			}			
		}

		private bool startNew = false;
		public bool StartNew
		{
			get { return startNew; }
			set
			{
	            // Keeps the preview selection's StartNew in step while preview is active; the
	            // local value is set as well.
	            if (SendSelectionCommandsToPreview)
	            {
	                PreviewSelection.StartNew = value;
	            }
				startNew = value;
			}
		}

		private bool updateEditOrderOnChange = false;
		public bool UpdateEditOrderOnChange
		{
			get { return updateEditOrderOnChange; }
			set
			{
                if (SendSelectionCommandsToPreview)
                {
                    // The field is written directly so the preview's own setter does not forward
                    // again.
                    PreviewSelection.updateEditOrderOnChange = value;
                }
                updateEditOrderOnChange = value;
            }
		}

		public IList<ISelectionFilter<THandle>> Filters { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="item"></param>
        /// <param name="index"></param>
        /// <param name="selected"></param>
        protected virtual void SetItemSelected(HandleOrderPair<THandle> item, int? index, bool selected)
		{
			bool returnNow = false;
            // Filters run in list order and may flip the selected value; the first one that sets
            // returnNow stops processing, leaving the handle untouched.
            foreach (var filter in Filters)
			{
				if (index != null)
				{
				    filter.Filter(item, (int)index, ref selected, out returnNow);
				}
				else
				{
					filter.Filter(item, ref selected, out returnNow);
				}
				if (returnNow)
				{
					return;
				}
			}

            THandle handle = item.Handle;
			// The handle flag and the pending lists are only updated when the state really
			// changes.
			if (handle.GetSelected(SelectionId) != selected)
			{
				if (selected)
				{
					// We track the add even for an already selected handle to make sure we have the right editor order
                    TrackItemAdded(item, selectionAdded, selectionRemoved);
				}
				else
				{
                    TrackItemOut(item, selectionAdded, selectionRemoved);
				}
                THandle h = item.Handle;
				h.SetSelected(SelectionId, selected);
			}
		}

        /// <summary>
        /// Used for example to select handles in the Output group of the Programmer. 
        /// </summary>
        public string SelectionId { get; set; }

    	public void Clear()
    	{
            if (SendSelectionCommandsToPreview)
            {
                PreviewSelection.Clear();
                return;
		    }
            Clear(false);
        }

	    protected void Clear(bool inhibitChanged)
	    {
            // If any filter refuses, nothing is cleared, not even StartNew.
            if (Filters.All(p => p.CanClear()))
	        {
	            // Reset first so the clear is not repeated by a nested StartNew check.
	            StartNew = false;
	            // Removal events fire for every item before the list is emptied, so listeners
	            // still see the item in the selection.
	            foreach (var handle in Selection)
	            {
	                OnItemOut(handle);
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

		public bool Contains(THandle item)
		{
		    // Relies on the conversion from THandle to a pair for the lookup.
		    return item != null && Selection.Contains(item);
		}

		public void CopyTo(THandle[] array, int arrayIndex)
		{
            Selection.Select(i => i.Handle).ToList().CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return Selection.Count; }
		}

        /// <summary>
        /// Sets the order for each handle in the selection based on the group the 
        /// criteria group the handle is in.
        /// If there can be gaps between handle range of the criteria, set consecutive to false, 
        /// if there is to be no gaps between the range of criteria and a handle doesnt satisfy a criteria
        /// then set the consecutive value to true.
        /// </summary>
        /// <param name="consecutive"></param>
        /// <param name="groupedHandleSelection"></param>
        public void SetHandleOrder(bool consecutive, IEnumerable<IEnumerable<THandle>> groupedHandleSelection)
        {
            // Since we need to preserve the same index in the list of the selection
            // we order the items below based on tthe current list order. 

            bool noCriteriaGroups = groupedHandleSelection == null;
            // With consecutive false and no groups, index stays 0 and every item gets OrderX 0.
            int index = 0;
            var selectionTable = new Dictionary<THandle, HandleOrderPair<THandle>>();
            
            // If there are no criteria groups, then the order just follows the selection order
            // So if the selection order gets changed, it is re-ordered here!
            foreach (var item in Selection)
            {
                if (noCriteriaGroups)
                {
                    item.OrderX = index;
                    if (consecutive)
                    {
                        index++;
                    }
                }
                // Throws if two pairs share a handle.
                selectionTable.Add(item.Handle, item);
            }

            if (groupedHandleSelection == null)
            {
                return;
            }

            // Consecutive: the order restarts at 0 in each group and counts every listed handle,
            // including ones not selected, so positions keep gaps. For example a group A,B,C with
            // only C selected gives C OrderX 2.
            if (consecutive)
            {
                foreach (var group in groupedHandleSelection)
                {
                    int ordX = 0;
                    foreach (var handle in group)
                    {
                        HandleOrderPair<THandle> handleOrderPair = null;
                        selectionTable.TryGetValue(handle, out handleOrderPair);
                        if(handleOrderPair != null)
                            handleOrderPair.OrderX = ordX;
                        ordX++;
                    }
                }
            }
            else
            {
                // Not consecutive: all handles in a group share the group's index. For example the
                // third group gives its members OrderX 2.
                int ordX = 0;
                foreach (var group in groupedHandleSelection)
                {
                    foreach (var handle in group)
                    {
                        HandleOrderPair<THandle> handleOrderPair = null;
                        selectionTable.TryGetValue(handle, out handleOrderPair);
                        if (handleOrderPair != null)
                            handleOrderPair.OrderX = ordX;
                    }
                    ordX++;
                }
            }
        }

        public void SetHandleOrder(IEnumerable<HandleOrderPair<THandle>> newOrder)
    	{
            // Throws on duplicate handles in newOrder; selected handles absent from it keep their
            // order.
            var newOrderDictionary = newOrder.ToDictionary(p => p.Handle, p => p);
            foreach (var item in Selection)
            {
                HandleOrderPair<THandle> handleOrderPair = null;
                if (newOrderDictionary.TryGetValue(item.Handle, out handleOrderPair))
                {
                    item.OrderX = handleOrderPair.OrderX;
                    item.OrderY = handleOrderPair.OrderY;
                }
            }
        }

        public virtual void RandomiseSelectionOrder()
        {
            // first tempoarily hold the locations of the fixtures
            List<Pair<float, float>> lOrders = new List<Pair<float, float>>(Selection.Select(item => new Pair<float, float>(item.OrderX, item.OrderY)));

			// Here we need to create a copy of the selection, remove the order, then shuffle and re add.
			var current = new List<HandleOrderPair<THandle>>(GetHandleOrder());
            // Clear raises Changed and removal events before the re-adds; if filters refuse the
            // clear, the items are added again on top of the existing selection.
            Clear(false);
            int count = current.Count;
			for (int i = 0; i < count; i++)
			{
				// Picks from what is left each round, giving a uniform shuffle. The i-th drawn
				// handle takes the i-th stored position.
				int index = random.Next(current.Count);
				HandleOrderPair<THandle> handlePair = current[index];
                current.RemoveAt(index);
				// A handle refused by a filter is dropped from the selection and its position
				// stays unused.
				if (Filters.All(p => p.CanRandomize(handlePair, new FixtureLocation { XPosition = lOrders[i].First, YPosition = lOrders[i].Second})))
				{
				    handlePair.OrderX = lOrders[i].First;
				    handlePair.OrderY = lOrders[i].Second;

                    // Since the pair keeps its coordinates it is never treated as unplaced unless
                    // a stored OrderX was -1.
                    Add(handlePair, 0, 0, true);
				}
			}
            UpdateEditOrderOnChange = true;
            RefreshSelected();
        }

	    public IEnumerable<HandleOrderPair<THandle>> GetHandleOrder()
	    {
	        // The live list is returned; callers that change the selection while iterating must
	        // copy it first.
	        return Selection;
	    }

		public bool IsReadOnly
		{
			get { return false; }
		}

        /// <summary>
        /// Remove a handle from the selection.
        /// </summary>
        /// <param name="item">THandle item to remove.</param>
        /// <returns><bool>true</bool> if the item was removed.</returns>
        public bool Remove(THandle item)
        {
            return Remove(GetHandleOrderPair(item));
        }

        /// <summary>
        /// Remove a handle from the selection.
        /// </summary>
        /// <param name="item">HandlePair<THandle> handle with Order details.</param>
        /// <returns><bool>true</bool> if the item was removed.</returns>
        public bool Remove(HandleOrderPair<THandle> item)
        {
            if (SendSelectionCommandsToPreview)
            {
                return PreviewSelection.Remove(item);
		    }
            return Remove(item, false);
        }

        /// <summary>
        /// Remove a collection from the selection.
        /// </summary>
        /// <param name="items">IEnumerable<THandle> - Handles</param>
        public virtual void Remove(IEnumerable<THandle> items)
        {
            Remove(items.Select(item => GetHandleOrderPair(item)));
        }

        /// <summary>
        /// Remove a collection from the selection.
        /// </summary>
        /// <param name="items">IEnumerable<HandlePair<THandle>> - Handles with Order details</param>
        public virtual void Remove(IEnumerable<HandleOrderPair<THandle>> items)
        {
            if (SendSelectionCommandsToPreview)
            {
                PreviewSelection.Remove(items);
                return;
            }
            bool changed = false;
            foreach (var handle in items)
            {
                // Each removal suppresses its own event; one Changed follows only if something was
                // removed.
                changed |= Remove(handle, true);
            }
            if (changed)
            {
                OnChanged();
            }
        }

        protected bool Remove(HandleOrderPair<THandle> item, bool inhibitChanged)
		{
			bool removed = false;
            if (Filters.All(p => p.CanRemove(item)))
            {
                // A filter refusal leaves the item in place and returns false with no event.
                removed = Selection.Remove(item);
            }

			if (removed)
			{
				OnItemOut(item);
                if (LastSelected == item.Handle)
				{
					LastSelected = null;
				}
                if (FirstSelected == item.Handle)
                {
                    FirstSelected = null;
                }
                if (ContextHandle == item.Handle)
                {
                    if (Count > 0)
                    {
                        // The context falls back to the last remaining item in list order, not to
                        // LastSelected.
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

			return removed;
		}

		public event EventHandler LastSelectedChanged;
		public event EventHandler FirstSelectedChanged;

		public void SetContextHandle(THandle handle)
		{
            // StartNew is turned off so selecting the context handle adds to the selection instead
            // of replacing it, and restored even if the add throws.
            bool startNew = StartNew;
            StartNew = false;
            try
            {
                Add(GetHandleOrderPair(handle), 0, 0, true);
            }
            finally
            {
                StartNew = startNew;
            }

            // Set after the add, because the add moves the context to the added handle via
            // LastSelected.
            ContextHandle = handle;

			OnChanged();
		}

		public event EventHandler ContextHandleChanged;
		public THandle ContextHandle
		{
			get { return contextHandle; }
			protected set
			{
				// Only stores the value; the event is raised later by OnChanged.
				if (contextHandle != value)
				{
					contextHandle = value;
				}
			}
		}
		protected virtual void OnContextHandleChanged()
		{
			if (ContextHandleChanged != null)
			{
				ContextHandleChanged(this, EventArgs.Empty);
			}
		}

		public IEnumerator<THandle> GetEnumerator()
		{
            return Selection.Select(i => i.Handle).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
            return Selection.Select(i => i.Handle).GetEnumerator();
		}

		public int IndexOf(THandle item)
		{
		    // Uses the conversion from THandle to a pair, so it matches by handle.
		    var index = Selection.IndexOf(item);
			return index;
		}

		/// <summary>
		/// Set the selection to the new selection.
		/// Form Preselect, we need to send the new handles in specific order
		/// and not All in selection
		/// </summary>
		/// <param name="newSelection">handlePair<THandle></param>
		public void Set(IEnumerable<THandle> newSelection)
		{
            if (SendSelectionCommandsToPreview)
            {
                PreviewSelection.Set(newSelection);
                return;
            }
            Set(newSelection.Select(item => (HandleOrderPair<THandle>)item));
		}

        /// <summary>
        /// Set the selection to the new selection.
        /// </summary>
        /// <param name="newSelection">HandlePair<THandle></param>
        public void Set(IEnumerable<HandleOrderPair<THandle>> newSelection)
        {
            if (SendSelectionCommandsToPreview)
            {
                PreviewSelection.Set(newSelection);
                return;
            }
            foreach (var item in newSelection)
            {
                // New items are added first, then items not in the new set are removed, so shared
                // items are never removed and re-added.
                Add(item, 0, 0, true);
            }
            // Items in the new set that a filter refused stay out, and stale items a filter
            // protects stay in.
            foreach (var item in Selection.SetDifference(newSelection))
            {
                Remove(item, true);
            }
            // newSelection is enumerated several times, so it must give the same items each time.
            THandle first = newSelection.FirstOrDefault() == null ? null : newSelection.FirstOrDefault().Handle;
            FirstSelected = first;

            THandle last = newSelection.LastOrDefault() == null ? null : newSelection.LastOrDefault().Handle;
            // LastSelected changes only if the value differs; setting it also moves the context to
            // that handle.
            LastSelected = last; 
            OnChanged();
        }

        /// <summary>
        /// Set the selection to the new selection.
        /// </summary>
        /// <param name="selection">HandleSelection<THandle></param>
        public void Set(HandleSelection<THandle> selection)
        {
            if (SendSelectionCommandsToPreview)
            {
                PreviewSelection.Set(selection);
                return;
            }
            foreach (var item in selection.Selection)
            {
                Add(item, 0, 0, true);
            }
            foreach (var item in Selection.SetDifference(selection.Selection))
            {
                Remove(item, true);
            }
            THandle first = selection.Selection.FirstOrDefault() == null ? null : selection.Selection.FirstOrDefault().Handle;
            FirstSelected = first;

            THandle last = selection.Selection.LastOrDefault() == null ? null : selection.Selection.LastOrDefault().Handle;
            LastSelected = last; 
            // StartNew is copied after the adds so it does not clear the selection midway.
            StartNew = selection.StartNew;
            if (selection.ContextHandle == null)
            {
                OnChanged();
            }
            else
            {
                // SetContextHandle raises Changed itself, so only one event is raised on either
                // path.
                SetContextHandle(selection.ContextHandle);
            }
        }

        void ICollection.CopyTo(Array array, int index)
		{
            ((ICollection)Selection).CopyTo(array, index);
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this.syncRoot; }
		}

        /// <summary>
        /// Used to refresh all the items as selected after the filter may have changed.
        /// </summary>
        public void RefreshSelected()
        {
            int index = 0;
            foreach (var item in Selection)
            {
                SetItemSelected(item, index++, true);
            }
            OnChanged();
        }

        /// <summary>
        /// Used in preselect to select the handles without effecting fixtures that are live.
        /// </summary>
        public HandleSelection<THandle> PreviewSelection { get; protected set; }

        private PreviewFilter<THandle> PreviewFilter { get; set; }

        public bool SendSelectionCommandsToPreview { get; protected set; }

        /// <summary>
        /// Begin the preview of instead of the selection.
        /// </summary>
        public void PreviewBeginSelect()
        {
            // The preview starts as a copy of the live selection with the same id and its own
            // filter list.
            PreviewSelection = new HandleSelection<THandle>(this) { SelectionId = SelectionId };
            PreviewSelection.Filters = new List<ISelectionFilter<THandle>>(Filters);
            PreviewFilter = new PreviewFilter<THandle> { SelectionId = this.SelectionId };
            // The preview filter is added last, after the copied filters.
            PreviewSelection.Filters.Add(PreviewFilter);
            SendSelectionCommandsToPreview = true;
        }

		/// <summary>
        /// Clear the preview selection.
		/// </summary>
        public void PreviewClear()
        {
            if (PreviewFilter != null)
            {
                // Every handle marked during preview goes back to Inactive before preview mode
                // ends.
                foreach (var handle in AllPreviewTouched)
                {
                    handle.Handle.SetPreviewSelected(SelectionId, PreviewState.Inactive);
                }
                AllPreviewTouched.Clear();
                PreviewFilter.Clear();
                SendSelectionCommandsToPreview = false;
            }
        }

		/// <summary>
        /// Begin a showing the selection in preview using a Blocking selection. This will not effect live fixtures.
		/// </summary>
        public void PreviewShow()
		{
            // Leaves preview mode first so later commands go to the live selection again.
            SendSelectionCommandsToPreview = false;
            if (PreviewFilter != null)
            {
                PreviewFilter.Show();

                // Handles still in the current preview result keep their state; only those no
                // longer touched are reset.
                AllPreviewTouched.RemoveMany(PreviewFilter.AddedItems);
                AllPreviewTouched.RemoveMany(PreviewFilter.RemovedItems);
                foreach (var handle in AllPreviewTouched)
                {
                    handle.Handle.SetPreviewSelected(SelectionId, PreviewState.Inactive);
                }
                AllPreviewTouched.Clear();

                // now add any fixtures in the filter
                AllPreviewTouched.AddMany(PreviewFilter.AddedItems);
                AllPreviewTouched.AddMany(PreviewFilter.RemovedItems);
                PreviewFilter.Clear();
            }
		}
        #endregion
        #endregion

        #region Order method
        private Set<HandleOrderPair<THandle>> AllPreviewTouched = new Set<HandleOrderPair<THandle>>();

		/// <summary>
        /// Makes sure the selection has the first handle based at coordinate 0,0
        /// This allows each selection to be managed separate to it's position in the fixture 
        /// stage.
		/// </summary>
        public void ShiftSelectionToBaseCoordinates()
        {
            // -1 means unset; a real coordinate of -1 is treated the same, so the minimum can skip
            // it.
            float minX = -1, minY = -1;
            foreach (var item in Selection)
            {
                if (minX > item.OrderX || minX == -1)
                {
                    minX = item.OrderX;
                }
                if (minY > item.OrderY || minY == -1)
                {
                    minY = item.OrderY;
                }
            }
            foreach (var item in Selection)
            {
                // For example minimum (2, 3) shifts (5, 4) to (3, 1).
                item.OrderX -= minX;
                item.OrderY -= minY;
            }
        }

        public List<FixtureLocation> GetSelectedItemsLocations()
        {
            var locationList = new List<FixtureLocation>();
            foreach (var handleOrderPair in Selection)
            {
                // The cast throws if a handle does not implement ITitanItemHandle.
                FixtureLocation location = new FixtureLocation(((ITitanItemHandle)handleOrderPair.Handle).TitanId, handleOrderPair.OrderX, handleOrderPair.OrderY);
                locationList.Add(location);
            }

            return locationList;
        }
        #endregion
    }
}
