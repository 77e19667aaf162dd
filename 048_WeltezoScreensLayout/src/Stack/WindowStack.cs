/*
 * Keeps a menu stack whose entries are LayoutWindow objects placed on registered display regions.
 * Changes to window size, region, registered displays or overlay mode all end in UpdateVisibility.
 * UpdateVisibility snapshots the stack, resolves each window's display region through
 * MoveWindowInView, groups the windows by that region and has a VisibilityGrid set visibilities
 * per group. UpdateCurrentMenu unloads queued removals before loading queued additions, taking an
 * added window out of any other shared stack first, then picks the top entry as current and marks
 * only it Active. The decoration flags recompute each stacked window's LayoutMode and raise
 * OverlayModeChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

using Weltezo.Menus;

namespace Weltezo.Screens.Layout.Stack
{
    /// <summary>
    /// Contains window LCD screen menus in a virtual stack.
    /// </summary>
    [MenuProvider("")]
    [MenuLegacyOptions(LegacyMenuOptions.IgnoreEmptyNamespace)]
    public class WindowStack : MenuStack
    {
        #region private data

        /// <summary>
        /// Combined with quickDrawEnabled in UpdateDecorations to pick the decoration style.
        /// </summary>
        bool layoutAdjustEnabled;
        OverlayModes overlayModes;
        /// <summary>
        /// Defaults to true, so in LayoutOverlayMode with adjusting off, inactive windows start
        /// with Quick decorations.
        /// </summary>
        bool quickDrawEnabled = true;
        /// <summary>
        /// Only stored and exposed through StickyWindowLayout here.
        /// </summary>
        bool stickyWindowLayout = true;
        /// <summary>
        /// Protected so derived stacks can assign it directly; neither path raises
        /// CurrentPopupWindowChanged.
        /// </summary>
        protected LayoutWindow currentPopupWindow;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// RegisteredDisplays starts empty, so IsVisibleRegion is false for every region until
        /// RegisterDisplay runs.
        /// </summary>
        public WindowStack(string id, MenuManager menuManager)
            : base(id, menuManager)
        {
            RegisteredDisplays = new List<LoadedStackRegion>();
            MinimumStackLevel = 0;
        }

        #endregion Construction and Destruction

        #region Load/Unload

        /// <summary>
        /// Overrides the base final-load step with no action.
        /// </summary>
        public override void FinalLoad()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Throws ObvolinMenuException, naming the actual stack type, when the id belongs to a
        /// stack that is not a WindowStack.
        /// </summary>
        protected WindowStack GetWindowStack(string stackId)
        {
            ValidateStackId(stackId);
            if (!(MenuSystem.Stacks[stackId] is WindowStack wStack))
                throw new ObvolinMenuException($"Attempt to get a non window stack when a window stack was expected - {stackId} is a {MenuSystem.Stacks[stackId].GetType().ToString()}");

            return wStack;
        }

        /// <summary>
        /// Toggles the current window between maximised and restored.
        /// </summary>
        public void MinMaxWindow()
        {
            // Does nothing when there is no current menu, it is not in Library, or it is not a
            // LayoutWindow.
            IMenu menu = null;
            if (CurrentMenuId != null && Library.TryGetValue(CurrentMenuId, out menu))
            {
                LayoutWindow layoutWindow = menu as LayoutWindow;
                if (layoutWindow != null)
                {
                    layoutWindow.Maximised = !layoutWindow.Maximised;
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// Maximises the current window. If the window was already maximised, nothing happens.
        /// </summary>
        public void MaximiseWindow()
        {
            IMenu menu = null;
            if (CurrentMenuId != null && Library.TryGetValue(CurrentMenuId, out menu))
            {
                LayoutWindow layoutWindow = menu as LayoutWindow;
                // The Maximised check skips the visibility pass when nothing would change.
                if (layoutWindow != null && !layoutWindow.Maximised)
                {
                    layoutWindow.Maximised = true;
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// Cycles the size/position of the current window.
        /// </summary>
        /// <param name="reverse"></param>
        public void SizePositionWindow(bool reverse)
        {
            IMenu menu = null;
            if (CurrentMenuId != null && Library.TryGetValue(CurrentMenuId, out menu))
            {
                LayoutWindow layoutWindow = menu as LayoutWindow;
                if (layoutWindow != null)
                {
                    // Leaving the maximised state only restores the window and keeps
                    // CurrentLayoutIndex; the next call starts cycling.
                    if (layoutWindow.Maximised)
                        layoutWindow.Maximised = false;
                    else
                    {
                        if (reverse)  // Cycle Reverse.
                        {
                            // Wraps around both ways: with 4 layouts, reverse from index 0 goes to
                            // 3, and forward from 3 goes to 0.
                            if (layoutWindow.CurrentLayoutIndex == 0)
                                layoutWindow.SetLayout(LayoutWindow.AvailableLayouts.Count - 1);
                            else
                                layoutWindow.SetLayout(layoutWindow.CurrentLayoutIndex - 1);
                        }
                        else // Cycle Forwards.
                        {
                            if (layoutWindow.CurrentLayoutIndex == LayoutWindow.AvailableLayouts.Count - 1)
                                layoutWindow.SetLayout(0);
                            else
                                layoutWindow.SetLayout(layoutWindow.CurrentLayoutIndex + 1);
                        }
                    }

                    // Runs after either a restore or a layout change.
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// Unclosable windows are ignored for every removal reason; other menus go to the base
        /// removal.
        /// </summary>
        public override void Remove(string menuId, RemovalReason reason)
        {
            IMenu menu;
            if (Library.TryGetValue(menuId, out menu) && menu is LayoutWindow && (menu as LayoutWindow).Unclosable)
                return;
            base.Remove(menuId, reason);
        }

        #endregion

        #region Visibility Functions

        protected virtual void UpdateVisibility()
        {
            var regionGroups = new Dictionary<string, List<LayoutWindow>>();
            List<string> stack = new List<string>();
            lock (menuStackLock)
            {
                // Copied under menuStackLock so the loop below, which rebuilds windows, runs
                // without holding the lock.
                stack = new List<string>(Stack);
            }

            // create stacks per region group (windows in each region group are aware of eachother & can be visible in combo so layout within the stacking)
            foreach (var id in stack)
            {
                // Every stack entry is cast to LayoutWindow, so a different menu type here throws
                // InvalidCastException.
                LayoutWindow window = (LayoutWindow)Library[id];

                // The region is resolved before grouping so the window lands in the group of its
                // final display region.
                MoveWindowInView(window);

                List<LayoutWindow> theStack;
                if (!regionGroups.TryGetValue(window.DisplayRegionId, out theStack))
                {
                    theStack = new List<LayoutWindow>();
                    regionGroups[window.DisplayRegionId] = theStack;
                }
                theStack.Add(window);
            }

            // Render each of the Window Stacks after calculating visibility via a visibility grid
            foreach (var theStack in regionGroups.Values)
            {
                // Each region gets its own grid, so windows on different regions never affect each
                // other's visibility.
                VisibilityGrid grid = new VisibilityGrid(theStack);
                grid.SetVisibilities(OverlayMode);
            }
        }

        public void MoveWindowInView(LayoutWindow window)
        {
            // Update language before determining substitute positions (incase 1st substitute is a virtual window of which the language setup will be done via the visibility grid)
            window.Build(MenuSystem.LanguageLibrary.Lookup(window.Id));

            // Resets DisplayRegionId to RegionId when the shown region is unregistered or differs
            // from the requested one; windows with IsRegionFixed keep RegionId even when it is not
            // registered.
            if (!IsVisibleRegion(window.DisplayRegionId) || window.DisplayRegionId != window.RegionId)
            {
                window.DisplayRegionId = window.RegionId;
                if (!window.IsRegionFixed && !IsVisibleRegion(window.DisplayRegionId))
                {
                    // Example: RegionId "left" unregistered and substitutes ["right"] registered
                    // gives "right", because a non-empty RegionId always tries substitutes; an
                    // empty RegionId with "primary" registered stays on "primary".
                    window.DisplayRegionId = "primary";
                    if (!string.IsNullOrEmpty(window.RegionId) || !IsVisibleRegion(window.DisplayRegionId))
                    {
                        // The first registered substitute wins; if none is registered,
                        // DisplayRegionId stays "primary".
                        foreach (var substituteRegion in window.SubstituteRegionIds)
                        {
                            if (IsVisibleRegion(substituteRegion))
                            {
                                window.DisplayRegionId = substituteRegion;
                                break;
                            }
                        }
                    }
                }
            }
        }

        protected override void UpdateCurrentMenu(bool forceUpdate, bool updateItemsOnly)
        {
            // Runs before changeMenuLock is taken, so visibility is recomputed even when the lock
            // then times out.
            UpdateVisibility();

            // On timeout the exception carries the current change description for diagnosis.
            if (!Monitor.TryEnter(changeMenuLock, lockTimeout))
            {
                var ex = new TimeoutException("While waiting update a menu a timeout occurred. Only one thread may update a menu at a time and it was already in use.");
                IncludeChangeMenuDescription(ex);
                throw ex;
            }

            LockMenuChanges();    // Lock this first to avoid a caller deadlock on callbacks which also use this lock. Which can happen on a pop.
            try
            {
                lock (menuStackLock)
                    SetChangeMenuDescription(
                        $"UpdateCurrentMenu\nForceUpdate: {forceUpdate}\nUpdateItemsOnly: {updateItemsOnly}" +
                        $"\nCurrentMenu: {( CurrentMenu != null ? CurrentMenu.Id : string.Empty )}" +
                        $"\nStack: {string.Join("\n\t", Stack.ToList())}");

                var treeChanged = false;

                while (Stack.RemovedItems.Count > 0)
                {
                    var removedItem = Stack.RemovedItems.Dequeue();
                    var reason = removedItem.Item1;
                    var menuId = removedItem.Item2;
                    // OverlayMoved removals skip unloading because the window is being loaded into
                    // another stack, as done below for added items.
                    if (reason != RemovalReason.OverlayMoved)
                    {
                        IMenu menu = Library[menuId];
                        UnLoadMenu(menu);
                    }

                    // Any dequeued removal, including OverlayMoved, counts as a tree change.
                    treeChanged = true;
                }

                //It is possible to have both added and removed items in the same queue.
                //Stack Additions must be processed after removals to avoid double loading in this case.
                while (Stack.AddedItems.Count > 0)
                {
                    IMenu menu = Library[Stack.AddedItems.Dequeue()];

                    // Check for other windows in shared stacks, before the window load actions run in LoadMenu
                    foreach (var stackEntry in SharedWindowStack.SharedStacks)
                    {
                        // Don't remove actual window because this will be added again next - Causes messed up frames.
                        if (stackEntry.Key != Id && StackContainsMenu(stackEntry.Key, menu.Id))
                            GetStack(stackEntry.Key).Remove(menu.Id, RemovalReason.OverlayMoved);
                    }

                    // Runs after the window has left the other shared stacks, so its load actions
                    // see it in this stack only.
                    LoadMenu(menu);
                    treeChanged = true;
                }

                // This needs to occur even if we have an equal item in the stack since the contents of the XML may have changed and this update
                // may have been triggered by a XML reload. Eventually we might move to a finer grain reporting technique if we need the performance
                // but lets do it this was for now.
                string id = null;
                IMenu newMenu = null;

                lock (menuStackLock)
                {
                    if (Stack.Count > 0)
                    {
                        id = Stack.Peek();
                        if (id != null)
                            Library.TryGetValue(id, out newMenu);
                    }
                }

                // Forcing survives only when the top entry is already current. Example: force
                // false, treeChanged true, same top gives true; a different top gives false.
                forceUpdate = (forceUpdate || treeChanged) && CurrentMenu == newMenu;
                SetCurrentMenu(newMenu, updateItemsOnly, forceUpdate);
                // Exactly the current top entry ends up Active; all other stacked windows are
                // deactivated.
                foreach (var stackId in Stack)
                {
                    ((LayoutWindow) Library[stackId]).Active = stackId == CurrentMenuId;
                }
            }
            finally
            {
                // Runs even when an exception escapes, so the description, changeMenuLock and the
                // menu-change lock are always released.
                SetChangeMenuDescription(null);
                Monitor.Exit(changeMenuLock);
                UnlockMenuChanges();
            }
        }

        protected override void OnMenuExited(IMenu leavingMenu)
        {
            // Only LayoutWindows have an Active flag to clear; other menus are left alone.
            if (leavingMenu is LayoutWindow)
                (leavingMenu as LayoutWindow).Active = false;
        }

        protected override void OnEnterMenu(IMenu newMenu)
        {
            // The entered menu must be an ActionMenuBase, and it is passed as both NewMenu and
            // CurrentMenu.
            RunLoadActions(MenuEventTypes.OnEnter, (ActionMenuBase)newMenu, 
                new ActionParameter("NewMenu", newMenu),
                new ActionParameter("CurrentMenu", newMenu));
        }

        #endregion

        #region WindowLayout

        /// <summary>
        /// Applies an explicit rectangle rather than an index into AvailableLayouts, then
        /// recomputes visibility.
        /// </summary>
        internal void SetWindowLayout(string windowId, RectangleF sizePosition)
        {
            ValidateMenu(windowId);

            LayoutWindow window = (LayoutWindow)Library[windowId];
            window.SetLayout(sizePosition);

            UpdateVisibility();
        }

        #endregion

        #region Registered Displays

        /// <summary>
        /// Order matters: a descriptor without a Position is placed after the last entry.
        /// </summary>
        protected List<LoadedStackRegion> RegisteredDisplays { get; set; }

        public virtual List<LoadedStackRegion> GetRegisteredDisplayNames()
        {
            // Returns the same list that RegisterDisplay and DeRegisterDisplay modify.
            return RegisteredDisplays;
        }

        public event EventHandler RegisteredDisplaysChanged;

        internal void RegisterDisplay(LoadedStackRegion descriptor)
        {
            // With no displays yet, LastOrDefault passes null as the previous region.
            if (descriptor.Position == null)
                descriptor.SetPositionAfterPrevious(RegisteredDisplays.LastOrDefault());

            // Ids are not checked, so registering the same id twice adds two entries.
            RegisteredDisplays.Add(descriptor);
            UpdateVisibility();
            OnMenuChanged(false);
            if (RegisteredDisplaysChanged != null)
                RegisteredDisplaysChanged(this, EventArgs.Empty);
        }

        internal void DeRegisterDisplay(string regionId)
        {
            // Removes every entry with that id; windows shown there are moved by the following
            // visibility pass.
            RegisteredDisplays.RemoveAll(r => r.Id == regionId);
            UpdateVisibility();
            OnMenuChanged(false);
            if (RegisteredDisplaysChanged != null)
                RegisteredDisplaysChanged(this, EventArgs.Empty);
        }

        protected bool IsVisibleRegion(string regionId)
        {
            // A region counts as visible only when some registered descriptor has exactly that Id.
            return RegisteredDisplays.Any(r => r.Id == regionId);
        }

        #endregion

        #region Region manipulation

        public void SetWindowRegion(string windowId, string regionId, bool checkRegionExists = true)
        {
            ValidateMenu(windowId);

            LayoutWindow window = (LayoutWindow)Library[windowId];
            // Ignored for fixed windows and when the region is unchanged.
            if (!window.IsRegionFixed && window.RegionId != regionId)
            {
                // With checkRegionExists false an unregistered region is accepted;
                // MoveWindowInView then falls back to "primary" or a substitute.
                if (!checkRegionExists || IsVisibleRegion(regionId))
                {
                    window.RegionId = regionId;
                    UpdateVisibility();
                    OnMenuChanged(false);
                }
            }
        }

        #endregion

        #region Decorations / Decoration modes

        private void UpdateDecorations()
        {
            // In LayoutOverlayMode: adjust only gives Adjusters; quick only gives AdjustWithTitle
            // for the active window and Quick for others; both give AdjustWithTitle and Adjust;
            // neither leaves LayoutMode unchanged. Any other mode turns decorations Off.
            foreach (var window in Stack.Select(id => ((LayoutWindow)Library[id])))
            {
                if (OverlayMode == OverlayModes.LayoutOverlayMode)
                {
                    // Update decorations for Adjustments
                    if (LayoutAdjustEnabled && !QuickDrawEnabled)  
                        window.LayoutMode = LayoutDecorations.Adjusters;
                    else if (!LayoutAdjustEnabled && QuickDrawEnabled)
                        window.LayoutMode = window.Active ? LayoutDecorations.AdjustWithTitle : LayoutDecorations.Quick;
                    else if (LayoutAdjustEnabled && QuickDrawEnabled)
                        window.LayoutMode = window.Active ? LayoutDecorations.AdjustWithTitle : LayoutDecorations.Adjust;
                }
                else
                    window.LayoutMode = LayoutDecorations.Off;
            }
        }

        void OnOverlayModePropertyChanged()
        {
            // Raised by the QuickDrawEnabled, LayoutAdjustEnabled and OverlayMode setters after
            // decorations are updated.
            if (OverlayModeChanged != null)
                OverlayModeChanged(this, EventArgs.Empty);
        }
        public event EventHandler OverlayModeChanged;

        public bool QuickDrawEnabled
        {
            get { return quickDrawEnabled; }
            set
            {
                if (quickDrawEnabled != value)
                {
                    quickDrawEnabled = value;
                    UpdateDecorations();
                    OnOverlayModePropertyChanged();
                }
            }
        }

        public bool LayoutAdjustEnabled
        {
            get { return layoutAdjustEnabled; }
            set
            {
                if (layoutAdjustEnabled != value)
                {
                    layoutAdjustEnabled = value;
                    UpdateDecorations();
                    OnOverlayModePropertyChanged();
                }
            }
        }

        public bool StickyWindowLayout
        {
            get { return stickyWindowLayout; }
            set
            {
                if (stickyWindowLayout != value)
                {
                    // Unlike the other flags this neither updates decorations nor raises
                    // OverlayModeChanged.
                    stickyWindowLayout = value;
                }
            }
        }


        #endregion

        #region Jump to level 0

        public override void ReturnToRootOrLatched()
        {
            lock (menuStackLock)
            {
                // Moves up by the full stack depth; ExitRootOrLatched below does exactly the same.
                if (Stack.Count > 0)
                    MoveUpLevels(Stack.Count);
            }
        }

        public override void ExitRootOrLatched()
        {
            lock (menuStackLock)
            {
                if (Stack.Count > 0)
                    MoveUpLevels(Stack.Count);
            }
        }
        #endregion

        #region OverlayMode m Modes

        public OverlayModes OverlayMode
        {
            get { return overlayModes; }
            set
            {
                if (overlayModes != value)
                {
                    overlayModes = value;
                    UpdateDecorations();
                    // Also recomputes visibility, since each VisibilityGrid receives OverlayMode.
                    UpdateVisibility();
                    OnOverlayModePropertyChanged();
                }
            }
        }

        #endregion

        #region Popup Menus

        protected void RaisePopupWindowChanged(MenuPopupInfo info)
        {
            // Derived stacks call this; the CurrentPopupWindow setter does not.
            CurrentPopupWindowChanged?.Invoke(this, info);
        }

        public event EventHandler<MenuPopupInfo> CurrentPopupWindowChanged;

        public LayoutWindow CurrentPopupWindow
        {
            get { return currentPopupWindow; }
            set
            {
                // Only stores the window; no visibility pass and no event follow.
                if (currentPopupWindow != value)
                {
                    currentPopupWindow = value;
                }
            }
        }

        #endregion

    }
}
