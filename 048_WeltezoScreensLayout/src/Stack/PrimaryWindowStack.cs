/*
 * Exposes window-stack operations as menu actions that scripts call by string name, such as
 * sizing, moving, closing, listing and re-regioning windows. Most actions take a stack or window
 * id and find the target through GetWindowStack or Library, then delegate to it instead of acting
 * on this instance. The size and position setters cast the library entry to LayoutWindow and then
 * call UpdateVisibility. Overlay modes are pushed to every stack in SharedWindowStack.SharedStacks
 * at once. One CurrentPopupWindow is tracked, so opening a popup first closes the previous one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

using Weltezo.Menus;
using Weltezo.General.Utilities;
using Weltezo.Menus.Language;
using Weltezo.Menus.Debugger;
using Weltezo.Menus.Debugger.CustomDebuggers;
using Weltezo.Screens.Layout.Scrolling;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Screens.Layout.Stack
{
    [MenuProvider("")]
    [MenuLegacyOptions(LegacyMenuOptions.Never)]
    public class PrimaryWindowStack : WindowStack
    {
        #region vars

        /// <summary>
        /// OnMenuChanged passes the new CurrentMenu to this manager whenever the menu changes.
        /// </summary>
        ScrollManager scrollManager = new ScrollManager();

        #endregion vars

        #region construction

        public PrimaryWindowStack(string id, MenuManager menuManager) : base(id, menuManager)
        {
        }

        #endregion construction

        #region over-ridden

        protected override void OnMenuChanged(bool updateItemsOnly)
        {
            base.OnMenuChanged(updateItemsOnly);

            // The as-cast gives null when the current menu does not implement IScrollable, so the
            // scroll manager receives null instead of a menu it cannot scroll.
            scrollManager.SetFocus(this.CurrentMenu as IScrollable);
        }

        #endregion

        #region List Of Methods

        [MenuAction("Windows.Stack.GetCurrentWindowId", true, null, true)]
        public string GetCurrentWindowId(string id)
        {
            return GetWindowStack(id).CurrentMenuId;
        }

        [MenuAction("Windows.Stack.MinMaxWindow", true, null, false)]
        public void MinMaxWindow(string id)
        {
            GetWindowStack(id).MinMaxWindow();
        }

        [MenuAction("Windows.Stack.MaximiseWindow", true, null, true)]
        public void MaximiseWindow(string id)
        {
            GetWindowStack(id).MaximiseWindow();
        }

        [MenuAction("Windows.Stack.SizePositionWindow", true, null, false)]
        [MenuDebug(typeof(CallMenuStackScriptDebugger))]
        public void SizePositionWindow(string stackId, bool reverse)
        {
            GetWindowStack(stackId).SizePositionWindow(reverse);
        }

        [MenuAction("Windows.SetWindowProperty.Width", true, null, false)]
        [MenuDebug(typeof(CallMenuScriptDebugger))]
        public void SetWindowPropertyWidth(string windowId, float width)
        {
            // ValidateMenu checks the id before the library entry is cast to LayoutWindow; an
            // entry of any other type fails at the cast.
            ValidateMenu(windowId);
            ((LayoutWindow)Library[windowId]).DisplayWidth = width;
            // Visibility is recomputed after every size or position change, because the new
            // rectangle may cover or uncover other windows.
            UpdateVisibility();
        }

        [MenuAction("Windows.SetWindowProperty.Height", true, null, false)]
        [MenuDebug(typeof(CallMenuScriptDebugger))]
        public void SetWindowPropertyHeight(string windowId, float height)
        {
            ValidateMenu(windowId);
            ((LayoutWindow)Library[windowId]).DisplayHeight = height;
            UpdateVisibility();
        }

        [MenuAction("Windows.SetWindowProperty.X", true, null, false)]
        [MenuDebug(typeof(CallMenuScriptDebugger))]
        public void SetWindowPropertyX(string windowId, float x)
        {
            ValidateMenu(windowId);
            ((LayoutWindow)Library[windowId]).DisplayX = x;
            UpdateVisibility();
        }

        [MenuAction("Windows.SetWindowProperty.Y", true, null, false)]
        [MenuDebug(typeof(CallMenuScriptDebugger))]
        public void SetWindowPropertyY(string windowId, float y)
        {
            ValidateMenu(windowId);
            ((LayoutWindow)Library[windowId]).DisplayY = y;
            UpdateVisibility();
        }

        [MenuAction("Windows.GetAllRegisteredDisplayNames", true, null, false)]
        public List<LoadedStackRegion> GetAllRegisteredDisplayNames()
        {
            // Merges the registered displays of every shared stack into one list, in dictionary
            // enumeration order; with no stacks registered the list is empty.
            return SharedWindowStack.SharedStacks.SelectMany(kvp => kvp.Value.GetRegisteredDisplayNames()).ToList();
        }

        [MenuAction("Windows.CycleWindowRegion", true, null, false)]
        [MenuDebug(typeof(CallMenuScriptDebugger))]
        public void CycleWindowRegion(string windowId)
        {
            ValidateMenu(windowId);
            LayoutWindow window = (LayoutWindow)Library[windowId];
            if (!window.IsRegionFixed)
            {
                // FindIndex returns -1 when the window's region is not in RegisteredDisplays, and
                // Math.Max clamps that to 0. With regions [A, B, C], a window in C has index 2 and
                // moves to (2+1)%3 = 0, which is A. A window in an unlisted region counts as index
                // 0 and moves to B.
                int regionIndex = Math.Max(RegisteredDisplays.FindIndex(d => d.Id == window.RegionId), 0);
                string newRegion = RegisteredDisplays[(regionIndex + 1) % RegisteredDisplays.Count].Id;
                // When the computed region equals the current one, such as a window already in the
                // only registered region, nothing is updated or raised.
                if (window.RegionId != newRegion)
                {
                    window.RegionId = newRegion;
                    UpdateVisibility();
                    // OnMenuChanged(false) refreshes the whole menu rather than only its items,
                    // and through the override above it also moves scroll focus.
                    OnMenuChanged(false);
                }
            }
        }

        [MenuAction("Windows.Stack.CycleActiveWindowRegion", true, null, false)]
        [MenuDebug(typeof(CallMenuStackScriptDebugger))]
        public void CycleActiveWindowRegion(string stackId)
        {
            WindowStack stack = GetWindowStack(stackId);
            // Only PrimaryWindowStack supports region cycling, so for any other stack type this
            // call does nothing.
            PrimaryWindowStack psc = stack as PrimaryWindowStack;
            if (psc != null)
                psc.CycleWindowRegion(stack.CurrentMenuId);
        }


        [MenuAction("Windows.GetWindowRegion", true, null, false)]
        [MenuDebug(typeof(CallMenuScriptDebugger))]
        public string GetWindowRegion(string windowId, bool requested)
        {
            LayoutWindow lw;
            // When the lookup fails the method returns null rather than a region id.
            if (!Library.TryGetValueAs(windowId, out lw))
                return null;

            // With requested true it returns RegionId, the value CycleWindowRegion assigns; with
            // false it returns DisplayRegionId.
            if (!requested)
                return lw.DisplayRegionId;
            else
                return lw.RegionId;
        }

        [MenuAction("Windows.SetWindowRegion", true, null, false)]
        [MenuDebug(typeof(CallMenuScriptDebugger))]
        public void SetWindowRegion(string windowId, string regionId)
        {
            // Delegates to the three-argument overload, passing true as the last argument.
            SetWindowRegion(windowId, regionId, true);
        }

        [MenuAction("Windows.Stack.CloseAll", true, null, true)]
        [MenuDebug(typeof(CallMenuStackScriptDebugger))]
        public void CloseAll(string stackId)
        {
            GetWindowStack(stackId).ExitRootOrLatched();
        }
        [MenuAction("Windows.Stack.CloseById", true, null, false)]
        [MenuDebug(typeof(CallMenuStackScriptDebugger))]
        public void CloseById(string stackId, string windowId)
        {
            WindowStack stack = GetWindowStack(stackId);
            // Removal happens only when the window is in that stack's list, so closing an absent
            // id does nothing. The removal is recorded as a close-button removal.
            if (stack.Stack.Contains(windowId))
            {
                stack.Remove(windowId, MenuStack.RemovalReason.CloseButton);
            }
        }

        [MenuAction("Windows.Stack.WindowList", true, null, false)]
        public List<MenuItem> WindowList(string stackId)
        {
            List<MenuItem> items = new List<MenuItem> ();
            // Items follow the stack's own order; each one uses the window id as its identifier
            // and the menu's Name for both text fields.
            foreach(string stackItem in GetWindowStack(stackId).Stack)
            {
                IMenu menu = MenuSystem.Library[stackItem];
                items.Add(new MenuItem(stackItem, menu.Name, menu.Name));
            }
            return items;
        }

        [MenuAction("Windows.Stack.SetLayoutMode", true, null, false)]
        public void SetLayoutMode(string stackId)
        {
            // Unlike SetOverlayMode, this changes the overlay mode of the named stack only.
            GetWindowStack(stackId).OverlayMode = OverlayModes.LayoutOverlayMode;
        }

        [MenuAction("Windows.Stack.SetLayoutQuickDraw", true, null, false)]
        public void SetLayoutQuickDraw(string stackId, bool value)
        {
            GetWindowStack(stackId).QuickDrawEnabled = value;
        }
        [MenuAction("Windows.Stack.SetLayoutAdjust", true, null, false)]
        public void SetLayoutAdjust(string stackId, bool value)
        {
            GetWindowStack(stackId).LayoutAdjustEnabled = value;
        }
        [MenuAction("Windows.Stack.SetStickyWindows", true, null, false)]
        public void SetStickyWindows(string stackId, bool value)
        {
            GetWindowStack(stackId).StickyWindowLayout = value;
        }

        [MenuAction("Windows.CloseDropDownMenu", true, null, false)]
        public void CloseDropDownMenu(string windowId)
        {
            IMenu menu = null;
            // A missing id, or a menu that is not a LayoutWindow, is ignored without error.
            if (Library.TryGetValue(windowId, out menu))
            {
                LayoutWindow lw = menu as LayoutWindow;
                if (lw != null)
                {
                    lw.RaiseCloseDropDownMenu();
                }
            }
        }

        [MenuAction("Windows.OpenMenuPopup", true, null, false)]
        public void OpenMenuPopup(string popupId, double incrementalOffset)
        {
            MenuPopup popup;
            // The popup is looked up in the primary stack's current menu, not in this instance's.
            // If none is found, nothing changes and any open popup stays open.
            MenuSystem.PrimaryStack.CurrentMenu.LookupPopup(popupId, out popup);
            if (popup != null)
            {
                // Close any existing one first
                CloseMenuPopup();
                // The as-cast leaves CurrentPopupWindow null if the popup's window is not a
                // LayoutWindow, but the change event is still raised.
                CurrentPopupWindow = Library[popup.WindowId] as LayoutWindow;

                RaisePopupWindowChanged(popup.ToInformationObject(incrementalOffset));
            }
            
        }

        [MenuAction("Windows.CloseMenuPopup", true, null, false)]
        public void CloseMenuPopup()
        {
            // The outgoing popup gets OnLeavingMenu before the reference is cleared. The null
            // change event is raised even when no popup was open.
            if (this.CurrentPopupWindow != null) CurrentPopupWindow.OnLeavingMenu();
            CurrentPopupWindow = null;
            RaisePopupWindowChanged(null);
        }

        #endregion List Of Methods

        #region Overlay Modes

        [MenuAction("Windows.Stack.OpenOverlayMode", true, null, false)]
        public void SetOpenOverlayMode()
        {
            SetOverlayMode(OverlayModes.OpenOverlayMode);
        }
        [MenuAction("Windows.Stack.ContextOverlayMode", true, null, false)]
        public void ContextOverlayMode()
        {
            SetOverlayMode(OverlayModes.ContextOverlayMode);
        }
        [MenuAction("Windows.Stack.AppearanceOverlayMode", true, null, false)]
        public void AppearanceOverlayMode()
        {
            SetOverlayMode(OverlayModes.AppearanceOverlayMode);
        }

        [MenuAction("Windows.Stack.ModalWarningOverlayMode", true, null, false)]
        public void ModalWarningOverlayMode(string modalMenuId)
        {
            // The modal menu is pushed onto, or raised within, the stack registered as
            // "ModalWarningStack" before every shared stack switches to the modal overlay.
            MenuSystem.Stacks["ModalWarningStack"].PushOrRaise(modalMenuId);
            SetOverlayMode(OverlayModes.ModalWarningMode);
        }

        [MenuAction("Windows.Stack.CloseOverlay", true, null, false)]
        public void CloseOverlay()
        {
            SetOverlayMode(OverlayModes.None);
        }

        /// <summary>
        /// Static, so it sets every stack in SharedWindowStack.SharedStacks, and this instance only
        /// if it is registered there; an empty registry makes it a no-op.
        /// </summary>
        public static void SetOverlayMode(OverlayModes overlayMode)
        {
            foreach (KeyValuePair<string, WindowStack> kvp in SharedWindowStack.SharedStacks)
            {
                kvp.Value.OverlayMode = overlayMode;
            }
        }
        #endregion
    }
}
