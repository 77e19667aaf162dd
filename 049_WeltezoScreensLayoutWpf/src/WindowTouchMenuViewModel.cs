/*
 * Shows every non-group item of its own menu stack as one list of touch view models, with no fixed
 * set of buttons. The stack comes only through CreateStack or SetMenuStacks, and the touch stack
 * kept alongside it is passed to each view model it syncs. After each sync it raises ItemsUpdated,
 * and it also closes other open pop-ups when one is opened.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace Weltezo.Screens.Layout.Wpf
{
    public class WindowTouchMenuViewModel : WindowMenuViewModel
    {
        private bool concentratedMode;
        private bool isVisible = true;

        #region Constructor

        public WindowTouchMenuViewModel() : base()
        {
            // Sets a large button count so menus rarely exceed it and get previous/next paging.
            NumberOfItems = 99;
        }

        #endregion

        #region Properties

        public bool ConcentratedMode
        {
            get
            {
                return concentratedMode;
            }
            set
            {
                if (concentratedMode != value)
                {
                    concentratedMode = value;
                    OnPropertyChanged("ConcentratedMode");
                }
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                if (isVisible != value)
                {
                    isVisible = value;

                    // Pushed to existing view models only; this property raises no change
                    // notification itself.
                    foreach (var item in this.Items)
                    {
                        item.IsParentTouchMenuVisible = value;
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the manager's stack with this id when one exists, otherwise creates it, enables
        /// it and finishes loading it before attaching.
        /// </summary>
        public void CreateStack(Weltezo.Menus.MenuManager menuManager, string menuStackId)
        {
            MenuStack menuStack;
            if (!menuManager.Stacks.TryGetValue(menuStackId, out menuStack) || menuStack == null)
            {
                menuStack = menuManager.CreateStack(menuStackId);
                menuStack.Enabled = true;
                menuStack.FinalLoad();
            }
            SetMenuStacks(menuStack, menuManager.TouchStack); 
        }

        private TouchStack TouchStack { get; set; }

        public override void SetMenuStacks(MenuStack menuStack, TouchStack touchMenuStack)
        {
            // Goes through the base setter directly, bypassing this class's Stack override, which
            // would throw.
            base.Stack = menuStack;
            this.TouchStack = touchMenuStack;
        }

        public override MenuStack Stack 
        {
            get
            {
                return base.Stack;
            }
            protected set
            {
                // Outside of disposal, any assignment throws, so stacks can only be attached
                // through SetMenuStacks.
                if (disposing == true)
                {
                    base.Stack = value;
                }
                else
                {
                    throw new Exception("You can not assign a menustack directly on a Windows touch control, please use the CreateStack function.");
                }
            }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Every non-group item is put at index 0, so the base SelectItem, which needs exactly one
        /// match, only acts when the menu has a single such item.
        /// </summary>
        public override void UpdateCurrentMenuItems()
        {
            if (CurrentMenu != null)
            {
                var items = CurrentMenu.VisibleItems.ToList();
                lock (currentMenuItemsLock)
                {
                    CurrentMenuItems.Clear();
                    foreach (var item in items.Where(item => !(item is GroupMenuItem)))
                    {
                        CurrentMenuItems.Add(new Tuple<int, MenuItem>(0, item));
                    }
                }
            }
        }

        /// <summary>
        /// Syncs all slots without the ShowMenuItem filter the base applies. It passes the touch
        /// stack into each view model and raises ItemsUpdated whether or not a menu is set.
        /// </summary>
        protected override void UpdateMenu()
        {
            if (CurrentMenu != null)
            {
                this.CurrentMenuName = CurrentMenu.Name;
                this.Page = GetPageContainingFocusedItem();
                this.IsLatched = CurrentMenu.Latched;

                Tuple<int, MenuItem>[] currentMenuItems;
                lock (this.currentMenuItemsLock)
                {
                    // Doing an bulk update, no subscription 
                    currentMenuItems = this.CurrentMenuItems.ToArray();
                }

                var stackId = this.Stack != null ? this.Stack.Id : string.Empty;
                this.Items.SyncModels(currentMenuItems,
                    item => GetViewModelTypeName(item.Item2, stackId),
                    model => ((IMenuItemViewModel)model).GetTypeId(),
                    typeId => this.CreateViewModel(typeId, stackId, null),
                    (info, model) => model.SyncData(this, this.TouchStack, info.Item2, info.Item1));
            }
            else
            {
                if (this.Items != null)
                {
                    this.Items.DisposeAndClear();
                    this.IsLatched = false;
                }
            }

            RaiseItemsUpdated();
        }

        public event EventHandler ItemsUpdated;

        private void RaiseItemsUpdated()
        {
            var handler = ItemsUpdated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Menu-link items get a view model that is bound to the touch stack; every other type is
        /// built by the base class.
        /// </summary>
        public override MenuItemViewModel CreateViewModel(string typeId, string stackId, MenuItemViewModel parent)
        {
            if (typeId == "MenuItemMenuLinkViewModel")
            {
                return new MenuItemMenuLinkViewModel(stackId, this.TouchStack);
            }
            else
            {
                return base.CreateViewModel(typeId, stackId, parent);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// When the item to keep is an option inside a pop-up, its parent is kept open instead, so
        /// choosing an option does not close its own pop-up.
        /// </summary>
        public void CloseAllOtherPopUps(MenuItemViewModel keepOpen)
        {
            var popUpMenuItem = keepOpen as MenuItemMenuLinkOptionViewModel;
            if (popUpMenuItem != null)
            {
                keepOpen = popUpMenuItem.Parent;
            }

            // Close the pop-ups of any other top level items when a popup is opened
            foreach (var item in this.Items)
            {
                var linkItem = item as MenuItemMenuLinkViewModel;
                if (linkItem != null && linkItem != keepOpen)
                {
                    linkItem.PopUpOpen = false;
                }

                var toggleItem = item as MenuItemToggleViewModel;
                if (toggleItem != null && toggleItem != keepOpen)
                { 
                    toggleItem.PopUpOpen = false;
                }
            }
        }

        protected override void OnDispose()
        {
            try
            {
                // Runs before base disposal, which clears Stack, so both stacks are still attached
                // when they are told to exit.
                this.Stack.ExitRootOrLatched();
                this.TouchStack.ExitRootOrLatched();
            }
            finally
            {
                base.OnDispose();
            }
        }

        #endregion
    }
}
