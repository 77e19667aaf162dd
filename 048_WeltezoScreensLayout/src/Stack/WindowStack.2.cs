/*
 * Manages a menu stack whose entries are LayoutWindow objects placed in display regions. Script
 * actions that take a stack id resolve the target stack through GetWindowStack and call the
 * matching instance method on it. Changes to size, position, region, maximised state or registered
 * displays rerun UpdateVisibility, which copies the stack under menuStackLock, moves each window
 * into a visible region and hands each region's windows to a VisibilityGrid. UpdateCurrentMenu
 * unloads removed menus, loads added ones, makes the top of the stack current, and marks that
 * window Active with scroll focus. Three layout flags choose the decorations drawn on each window.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using System.Threading;
using Weltezo.Menus.Debugger.CustomDebuggers;
using Weltezo.Screens.Layout.Scrolling;
#endregion

namespace Weltezo.Screens.Layout.Stack
{
	[MenuLegacyOptions]
	[MenuProviderAttribute("")]
	public class WindowStack : MenuStack
	{
		/// <summary>
		/// Receives SetFocus for the current window each time UpdateCurrentMenu runs.
		/// </summary>
		private ScrollManager scrollManager = new ScrollManager();

		#region Windows
		/// <summary>
		/// RegisteredDisplays starts empty, so until RegisterDisplay runs no region counts as
		/// visible and MoveWindowInView sends every non-fixed window to "primary".
		/// </summary>
		public WindowStack(string id, MenuManager menuManager)
			: base(id, menuManager)
		{
			RegisteredDisplays = new List<string>();
			this.MinimumStackLevel = 0;
		}

		/// <summary>
		/// Resolves a stack id through MenuSystem.Stacks, so the public actions below can target
		/// any window stack, not only this one; a stack of another type raises ObvolinMenuException
		/// naming its actual type.
		/// </summary>
		private WindowStack GetWindowStack(string stackId)
		{
			this.ValidateStackId(stackId);

			WindowStack ws = this.MenuSystem.Stacks[stackId] as WindowStack;
			if (ws == null)
			{
				throw new ObvolinMenuException(String.Format("Attempt to get a non window stack when a window stack was expected - {0} is a {1}", stackId, this.MenuSystem.Stacks[stackId].GetType().ToString()));
			}

			return ws;
		}

		[MenuAction("Windows.Stack.GetCurrentWindowId", true, null, true)]
		public string GetCurrentWindowId(string id)
		{
			WindowStack ws = this.GetWindowStack(id);
			return ws.CurrentMenuId;
		}

		[MenuAction("Windows.Stack.MinMaxWindow")]
		public void MinMaxWindow(string id)
		{
			WindowStack ws = this.GetWindowStack(id);
			ws.MinMaxWindow();
		}

		/// <summary>
		/// Toggles Maximised on the current menu; nothing happens when there is no current menu id,
		/// the id is not in Library or the menu is not a LayoutWindow.
		/// </summary>
		public void MinMaxWindow()
		{
			IMenu menu = null;
			if (this.CurrentMenuId != null)
			{
				if (this.Library.TryGetValue(this.CurrentMenuId, out menu))
				{
					LayoutWindow menuAsWindow = menu as LayoutWindow;
					if (menuAsWindow != null)
					{
						menuAsWindow.Maximised = !menuAsWindow.Maximised;
						UpdateVisibility();
					}
				}
			}
		}

		[MenuAction("Windows.Stack.MaximiseWindow", true, null, true)]
		public void MaximiseWindow(string id)
		{
			WindowStack ws = this.GetWindowStack(id);
			ws.MaximiseWindow();
		}

		/// <summary>
		/// Unlike MinMaxWindow this only ever sets Maximised to true, and skips UpdateVisibility
		/// when the window is already maximised.
		/// </summary>
		public void MaximiseWindow()
		{
			IMenu menu = null;
			if (this.CurrentMenuId != null)
			{
				if (this.Library.TryGetValue(this.CurrentMenuId, out menu))
				{
					LayoutWindow menuAsWindow = menu as LayoutWindow;
					if (menuAsWindow != null && menuAsWindow.Maximised == false)
					{
						menuAsWindow.Maximised = true;
						UpdateVisibility();
					}
				}
			}
		}


		[MenuDebug(typeof(CallMenuStackScriptDebugger))]
		[MenuAction("Windows.Stack.SizePositionWindow")]
		public void SizePositionWindow(string stackId, bool reverse)
		{
			WindowStack ws = this.GetWindowStack(stackId);
			ws.SizePositionWindow(reverse);
		}

		/// <summary>
		/// A maximised window is only restored by this call and keeps its layout index; otherwise
		/// the index steps through LayoutWindow.AvailableLayouts with wrap-around at both ends.
		/// </summary>
		public void SizePositionWindow(bool reverse)
		{
			IMenu menu = null;
			if (this.CurrentMenuId != null)
			{
				if (this.Library.TryGetValue(this.CurrentMenuId, out menu))
				{
					LayoutWindow menuAsWindow = menu as LayoutWindow;
					if (menuAsWindow != null)
					{
						if (menuAsWindow.Maximised)
						{
							menuAsWindow.Maximised = false;
						}
						else if (reverse)
						{
							// Example with four layouts: reverse from index 0 wraps to 3, and
							// forward from index 3 wraps to 0.
							if (menuAsWindow.CurrentLayoutIndex == 0)
							{
								menuAsWindow.SetLayout(LayoutWindow.AvailableLayouts.Count - 1);
							}
							else
							{
								menuAsWindow.SetLayout(menuAsWindow.CurrentLayoutIndex - 1);
							}
						}
						else
						{
							if (menuAsWindow.CurrentLayoutIndex == LayoutWindow.AvailableLayouts.Count - 1)
							{
								menuAsWindow.SetLayout(0);
							}
							else
							{
								menuAsWindow.SetLayout(menuAsWindow.CurrentLayoutIndex + 1);
							}
						}
						UpdateVisibility();
					}
				}
			}
		}

		#endregion

		#region Window Rendering/Display

		/// <summary>
		/// Rebuilds the region placement and visibility of every window on the stack.
		/// </summary>
		protected virtual void UpdateVisibility()
		{
			Dictionary<string, List<LayoutWindow>> visibleList = new Dictionary<string, List<LayoutWindow>>();

			List<string> updatePositions = new List<string>();
			// The stack is copied under menuStackLock so the loop below, which builds windows and
			// reads Library, runs without holding the lock.
			lock (menuStackLock)
			{
				updatePositions = new List<string>(base.Stack);
			}

			//Update view based on all windows on stack
			foreach (string sId in updatePositions)
			{
				// Each stack entry must be a LayoutWindow; any other menu type throws
				// InvalidCastException here.
				LayoutWindow menu = (LayoutWindow)Library[sId];
				// Placement runs before grouping, so windows are grouped by their corrected
				// DisplayRegionId.
				MoveWindowInView(menu);

				List<LayoutWindow> wins;
				if (visibleList.TryGetValue(menu.DisplayRegionId, out wins))
				{
					wins.Add(menu);
				}
				else
				{
					wins = new List<LayoutWindow>();
					wins.Add(menu);
					visibleList[menu.DisplayRegionId] = wins;
				}
			}


			// Each region's windows go to their own VisibilityGrid together with the current
			// layout mode.
			foreach (List<LayoutWindow> window in visibleList.Values)
			{
				VisibilityGrid bruteForce = new VisibilityGrid(window);
				bruteForce.SetVisibilities(this.layoutMode);
			}
		}

		/// <summary>
		/// Sets DisplayRegionId from RegionId and the registered displays. A window already shown
		/// in its own visible region is left alone; otherwise it goes back to RegionId, and a fixed
		/// window stays there even if that region is not registered. A non-fixed window whose
		/// RegionId is not registered takes the first registered entry of SubstituteRegionIds, or
		/// "primary" if none is registered; "primary" itself is not checked.
		/// </summary>
		public void MoveWindowInView(LayoutWindow window)
		{
			//Window build is required to ensure the right settings are adhered to
			window.Build(this.MenuSystem.LanguageLibrary.Lookup(window.Id));

			//check the current window position - if it not visible
			//default it back in its original it positon or move it to the primary
			if (!IsVisibleRegion(window.DisplayRegionId) || (window.DisplayRegionId != window.RegionId))
			{
				window.DisplayRegionId = window.RegionId;
				if (!window.IsRegionFixed && !IsVisibleRegion(window.DisplayRegionId))
				{
					window.DisplayRegionId = "primary";
					// Example: RegionId "b" not registered, SubstituteRegionIds ["c", "d"],
					// RegisteredDisplays ["d"]; the loop skips "c" and the result is "d".
					foreach (string preferredRegion in window.SubstituteRegionIds)
					{
						if (IsVisibleRegion(preferredRegion))
						{
							window.DisplayRegionId = preferredRegion;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Placement is refreshed before changeMenuLock is taken; the lock is then tried for
		/// lockTimeout and a TimeoutException is thrown if another thread still holds it.
		/// </summary>
		protected override void UpdateCurrentMenu(bool forceUpdate, bool updateItemsOnly)
		{
			UpdateVisibility();

			if (!Monitor.TryEnter(changeMenuLock, lockTimeout))
			{
				throw new System.TimeoutException("While waiting update a menu a timeout ocurred. Only one thread may update a menu at a time and it was already in use.");
			}
			this.LockMenuChanges();
			try
			{
				bool menuChanged = false;

				// Removed menus are unloaded before added ones are loaded, so an id found in both
				// queues ends up loaded.
				while (this.Stack.RemovedItems.Count > 0)
				{
					//There are menus that need unloading

					IMenu menu = this.Library[this.Stack.RemovedItems.Dequeue()];

					this.UnLoadMenu(menu);

					menuChanged = true;
				}

				while (this.Stack.AddedItems.Count > 0)
				{
					//There are menus added to the stack that need loading since last time we did this
					IMenu menu = this.Library[this.Stack.AddedItems.Dequeue()];

					this.LoadMenu(menu);

					menuChanged = true;
				}

				string topOfStack = null;
				IMenu visibleMenu = null;
				// Only the peek is taken under menuStackLock; an empty stack or an id missing from
				// Library leaves visibleMenu null, and that null is passed on to SetCurrentMenu.
				lock (menuStackLock)
				{
					if (this.Stack.Count > 0)
					{
						topOfStack = this.Stack.Peek();
						if (topOfStack != null)
						{
							this.Library.TryGetValue(topOfStack, out visibleMenu);
						}
					}
				}
				// True only when something was loaded or unloaded (or forceUpdate is set) and the
				// current menu is already the top of the stack.
				bool menusChanged = (forceUpdate || menuChanged) && CurrentMenu == visibleMenu;

				this.SetCurrentMenu(visibleMenu, updateItemsOnly, menusChanged);

				// Only the current window is marked Active and given scroll focus; every other
				// window on the stack has Active cleared.
				foreach (string sId in this.Stack)
				{
					var window = (LayoutWindow)this.Library[sId];
					window.Active = sId == this.CurrentMenuId; // set visual indicator 

					if (sId == this.CurrentMenuId)
					{
						scrollManager.SetFocus(window);
					}
				}
			}
			finally
			{
				// Runs on every exit path, including exceptions from loading or SetCurrentMenu, so
				// the next caller can take changeMenuLock.
				Monitor.Exit(changeMenuLock);
				this.UnlockMenuChanges();
			}
		}

		/// <summary>
		/// Clears Active on a leaving LayoutWindow; other menu types are ignored.
		/// </summary>
		protected override void OnMenuExited(IMenu leavingMenu)
		{
			if (leavingMenu is LayoutWindow)
			{
				((LayoutWindow)leavingMenu).Active = false;
			}
		}
		/// <summary>
		/// overridden to ensure <see cref="CurrentMenu" /> is correct in events
		/// </summary>
		protected override void OnEnterMenu(IMenu newMenu)
		{
			// Both action parameters carry newMenu, so OnEntered actions get the entering menu
			// under either name.
			this.RunLoadActions(MenuEventTypes.OnEntered, newMenu, new ActionParameter("NewMenu", newMenu), new ActionParameter("CurrentMenu", newMenu));
		}

		#endregion

		#region PUBLIC Setting various display parameters

		/// <summary>
		/// Each of the four property setters validates the id, casts the Library entry to
		/// LayoutWindow and reruns UpdateVisibility so the visibility grid uses the new value.
		/// </summary>
		[MenuAction("Windows.SetWindowProperty.Width")]
		[MenuDebug(typeof(CallMenuScriptDebugger))]
		public void SetWindowPropertyWidth(string windowId, float width)
		{
			this.ValidateMenu(windowId);
			((LayoutWindow)Library[windowId]).DisplayWidth = width;
			UpdateVisibility();
		}

		[MenuAction("Windows.SetWindowProperty.Height")]
		[MenuDebug(typeof(CallMenuScriptDebugger))]
		public void SetWindowPropertyHeight(string windowId, float height)
		{
			this.ValidateMenu(windowId);
			((LayoutWindow)Library[windowId]).DisplayHeight = height;
			UpdateVisibility();
		}

		[MenuAction("Windows.SetWindowProperty.X")]
		[MenuDebug(typeof(CallMenuScriptDebugger))]
		public void SetWindowPropertyX(string windowId, float x)
		{
			this.ValidateMenu(windowId);
			((LayoutWindow)Library[windowId]).DisplayX = x;
			UpdateVisibility();
		}

		[MenuAction("Windows.SetWindowProperty.Y")]
		[MenuDebug(typeof(CallMenuScriptDebugger))]
		public void SetWindowPropertyY(string windowId, float y)
		{
			this.ValidateMenu(windowId);
			((LayoutWindow)Library[windowId]).DisplayY = y;
			UpdateVisibility();
		}



		/// <summary>
		/// Applies a whole rectangle through SetLayout, then reruns UpdateVisibility once.
		/// </summary>
		internal void SetWindowLayout(string windowId, System.Drawing.RectangleF sizePosition)
		{
			this.ValidateMenu(windowId);
			((LayoutWindow)Library[windowId]).SetLayout(sizePosition);
			UpdateVisibility();
		}
		
		#endregion

		#region REGION Display

		/// <summary>
		/// Region ids currently counted as visible; their order sets the cycle used by
		/// CycleWindowRegion, and duplicates are kept.
		/// </summary>
		public List<string> RegisteredDisplays { get; set; }

		public event EventHandler RegisteredDisplaysChanged;

		/// <summary>
		/// Placement is recomputed first, then OnMenuChanged(false) runs, then
		/// RegisteredDisplaysChanged is raised. Registering an id twice stores it twice.
		/// </summary>
		internal void RegisterDisplay(string regionId)
		{
			RegisteredDisplays.Add(regionId);

			this.UpdateVisibility();
			this.OnMenuChanged(false);

			if (RegisteredDisplaysChanged != null)
			{
				RegisteredDisplaysChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// List.Remove drops only the first occurrence, so a region registered twice stays visible
		/// until deregistered twice; an unknown id changes nothing but still triggers the update
		/// and the event.
		/// </summary>
		internal void DeRegisterDisplay(string regionId)
		{
			RegisteredDisplays.Remove(regionId);

			this.UpdateVisibility();
			this.OnMenuChanged(false);

			if (RegisteredDisplaysChanged != null)
			{
				RegisteredDisplaysChanged(this, EventArgs.Empty);
			}
		}

		protected bool IsVisibleRegion(string regionId)
		{
			return RegisteredDisplays.Contains(regionId);
		}

		/// <summary>
		/// Moves a non-fixed window's RegionId to the next registered display, wrapping at the end.
		/// Example with displays [a, b, c]: RegionId c (index 2) gives (2 + 1) % 3 = 0, so a; an
		/// unregistered RegionId gives IndexOf -1 and so the first display. With no registered
		/// displays the modulo divides by zero and throws.
		/// </summary>
		[MenuDebug(typeof(CallMenuScriptDebugger))]
		[MenuAction("Windows.CycleWindowRegion", typeof(StringHandler))]
		public void CycleWindowRegion(string windowId)
		{
			this.ValidateMenu(windowId);

			LayoutWindow menu = (LayoutWindow)this.Library[windowId];

			if (menu.IsRegionFixed)
				return;

			var menuIndex = RegisteredDisplays.IndexOf(menu.RegionId);
			var newWindowId = RegisteredDisplays[(menuIndex + 1) % RegisteredDisplays.Count];

			// With a single registered display equal to RegionId nothing changes and no update
			// runs.
			if (menu.RegionId != newWindowId)
			{
				menu.RegionId = newWindowId;

				this.UpdateVisibility();
				this.OnMenuChanged(false);
			}

		}

		[MenuAction("Windows.Stack.CycleActiveWindowRegion")]
		[MenuDebug(typeof(CallMenuStackScriptDebugger))]
		public void CycleActiveWindowRegion(string stackId)
		{
			// Cycles the current window of the named stack, not of this one.
			WindowStack ws = this.GetWindowStack(stackId);
			ws.CycleWindowRegion(ws.CurrentMenuId);
		}

		/// <summary>
		/// The script entry point always requires the region to be registered.
		/// </summary>
		[MenuDebug(typeof(CallMenuScriptDebugger))]
		[MenuAction("Windows.SetWindowRegion", typeof(IdStringHandler))]
		public void SetWindowRegion(string windowId, string regionId)
		{
			this.SetWindowRegion(windowId, regionId, true);
		}

		/// <summary>
		/// Returns silently for a fixed window, an unchanged region or, when checkRegionExists is
		/// set, an unregistered region. With the check off a window can be given an unregistered
		/// RegionId; MoveWindowInView then shows it elsewhere while RegionId keeps the requested
		/// value.
		/// </summary>
		public void SetWindowRegion(string windowId, string regionId, bool checkRegionExists)
		{
			this.ValidateMenu(windowId);

			LayoutWindow menu = (LayoutWindow)this.Library[windowId];
			if (menu.IsRegionFixed || menu.RegionId == regionId)
				return;

			if (checkRegionExists && !RegisteredDisplays.Contains(regionId))
				return;

			menu.RegionId = regionId;

			this.UpdateVisibility();
			this.OnMenuChanged(false);

		}
		#endregion

		#region Stack Mutating 

		/// <summary>
		/// Pops every window of the named stack through ExitRootOrLatched.
		/// </summary>
		[MenuDebug(typeof(CallMenuStackScriptDebugger))]
		[MenuAction("Windows.Stack.CloseAll", true, null, true)]
		public void CloseAll(string stackId)
		{
			WindowStack ws = this.GetWindowStack(stackId);
			ws.ExitRootOrLatched();
		}

		[MenuDebug(typeof(CallMenuStackScriptDebugger))]
		[MenuAction("Windows.Stack.CloseById")]
		public void CloseById(string stackId, string windowId)
		{
			WindowStack ws = this.GetWindowStack(stackId);
			// An id that is not on the stack is ignored rather than passed to Remove.
			if (ws.Stack.Contains(windowId))
			{
				ws.Remove(windowId);
			}
		}

		/// <summary>
		/// Lists the named stack's windows in stack enumeration order, reading names from
		/// MenuSystem.Library and using each name for both text arguments of the item.
		/// </summary>
		[MenuAction("Windows.Stack.WindowList")]
		public List<MenuItem> WindowList(string stackId)
		{
			List<MenuItem> ret = new List<MenuItem>();
			WindowStack ws = this.GetWindowStack(stackId);
			foreach (string windowId in ws.Stack)
			{
				IMenu menu = this.MenuSystem.Library[windowId];
				ret.Add(new MenuItem(windowId, menu.Name, menu.Name));
			}
			return ret;
		}

        #endregion

        #region REGION Layout Management

        [MenuAction("Windows.Stack.SetLayoutMode")]
        public void SetLayoutMode(string stackId, bool value)
        {
            WindowStack ws = this.GetWindowStack(stackId);
            ws.LayoutMode = value;
        }

        private bool layoutMode = false;

        /// <summary>
        /// Changing the mode refreshes decorations, then placement, since VisibilityGrid takes the
        /// mode, then raises LayoutPropertiesChanged; setting the same value does nothing.
        /// </summary>
        public bool LayoutMode
        {
            get { return layoutMode; }
            set
            {
                if (layoutMode != value)
                {
                    layoutMode = value;
                    UpdateDecorations();
                    this.UpdateVisibility();
                    OnLayoutModePropertyChanged();
                }
            }
        }


        /// <summary>
        /// Mode off gives every window Off. Mode on: adjust only gives all windows Adjusters
        /// (Border and ResizeHandles); quick draw only gives the Active window All and the rest
        /// Border; both give the Active window All and the rest Adjusters; neither leaves each
        /// window's setting as it was. With the default flags (quick draw on, adjust off) entering
        /// layout mode gives All and Border.
        /// </summary>
        private void UpdateDecorations()
        {
            // Reads window.Active as last set by UpdateCurrentMenu; in this class the method runs
            // only from the three flag setters, not when the active window changes.
            foreach (LayoutWindow window in this.Stack.Select(id => (LayoutWindow)Library[id]))
            {
                if (this.layoutMode)
                {
                    if (this.LayoutAdjustEnabled && !this.QuickDrawEnabled)
                    {
                        window.LayoutMode = LayoutDecorations.Adjusters;
                    }
                    else if (!this.LayoutAdjustEnabled && this.QuickDrawEnabled)
                    {
                        window.LayoutMode = window.Active ? LayoutDecorations.All : LayoutDecorations.Border;
                    }
                    else if (this.LayoutAdjustEnabled && this.QuickDrawEnabled)
                    {
                        window.LayoutMode = window.Active ? LayoutDecorations.All : LayoutDecorations.Adjusters;
                    }
                }
                else
                {
                    window.LayoutMode = LayoutDecorations.Off;
                }
            }
        }

        private void OnLayoutModePropertyChanged()
        {
            if (this.LayoutPropertiesChanged != null)
            {
                this.LayoutPropertiesChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler LayoutPropertiesChanged;

        [MenuAction("Windows.Stack.SetLayoutQuickDraw")]
        public void SetLayoutQuickDraw(string stackId, bool value)
        {
            WindowStack ws = this.GetWindowStack(stackId);
            ws.QuickDrawEnabled = value;
        }

        private bool quickDrawEnabled = true;

        /// <summary>
        /// Unlike LayoutMode, this flag and LayoutAdjustEnabled only refresh decorations and raise
        /// the event, without rerunning UpdateVisibility.
        /// </summary>
        public bool QuickDrawEnabled
        {
            get { return quickDrawEnabled; }
            set
            {
                if (quickDrawEnabled != value)
                {
                    quickDrawEnabled = value;
                    UpdateDecorations();
                    OnLayoutModePropertyChanged();
                }
            }
        }

        [MenuAction("Windows.Stack.SetLayoutAdjust")]
        public void SetLayoutAdjust(string stackId, bool value)
        {
            WindowStack ws = this.GetWindowStack(stackId);
            ws.LayoutAdjustEnabled = value;
        }

        private bool layoutAdjustEnabled = false;

        public bool LayoutAdjustEnabled
        {
            get { return layoutAdjustEnabled; }
            set
            {
                if (layoutAdjustEnabled != value)
                {
                    layoutAdjustEnabled = value;
                    UpdateDecorations();
                    OnLayoutModePropertyChanged();
                }
            }
        }



        [MenuAction("Windows.Stack.SetStickyWindows")]
        public void SetStickyWindows(string stackId, bool value)
        {
            WindowStack ws = this.GetWindowStack(stackId);
            ws.StickyWindowLayout = value;
        }

        private bool stickyWindowLayout = true;

        public bool StickyWindowLayout
        {
            get { return stickyWindowLayout; }
            set
            {
                if (stickyWindowLayout != value)
                {
                    stickyWindowLayout = value;
                }
            }
        }

        #endregion

        #region LEGACY

        /// <summary>
        /// This override and ExitRootOrLatched both pop as many levels as the stack holds while
        /// holding menuStackLock; an empty stack is left untouched.
        /// </summary>
        public override void ReturnToRootOrLatched()
        {
            lock (menuStackLock)
            {
                if (this.Stack.Count > 0)
                {
                    this.MoveUpLevels(this.Stack.Count);
                }
            }
        }

        public override void ExitRootOrLatched()
        {
            lock (menuStackLock)
            {
                if (this.Stack.Count > 0)
                {
                    this.MoveUpLevels(this.Stack.Count);
                }
            }
        }

        /// <summary>
        /// Unlike the other window actions there is no ValidateMenu call: an unknown id or a
        /// non-window menu is silently ignored.
        /// </summary>
        [MenuAction("Windows.CloseDropDownMenu")]
        public void CloseDropDownMenu(string windowId)
        {
            IMenu menu = null;
            if (this.Library.TryGetValue(windowId, out menu))
            {
                LayoutWindow menuAsWindow = menu as LayoutWindow;
                if (menuAsWindow != null)
                {
                    menuAsWindow.RaiseCloseDropDownMenu();
                }
            }
        }

        #endregion
    }

}
