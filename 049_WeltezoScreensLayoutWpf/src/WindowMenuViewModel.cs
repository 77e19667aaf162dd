/*
 * Drives a fixed row of menu buttons from the current menu of a MenuStack. When a menu has more
 * visible items than there are buttons, it pages through them and gives the last two buttons to
 * previous and next. Setting Stack subscribes to MenuChanged, and every change ends in the
 * CurrentMenu setter. That setter rebuilds the locked CurrentMenuItems slot list on the calling
 * thread. It then queues UpdateMenu on the captured dispatcher, which syncs the Items view models
 * from a copy of those slots. SelectItem and GetMenuItemAtIndex read the same slot list by button
 * index.
 */
using Weltezo.Menus;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus.Providers;
using System.Windows.Threading;

namespace Weltezo.Screens.Layout.Wpf
{
    public class WindowMenuViewModel: ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Captured from the constructing thread; UpdateMenu is always queued here, so Items is
        /// only changed on that thread while slot lists may be rebuilt elsewhere.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        private MenuStack stack;

        /// <summary>
        /// Created once and matched by reference in SelectItem, so a slot holding one of these
        /// turns the page instead of selecting a menu item.
        /// </summary>
        private MenuItem previousMenuItem;
        private MenuItem nextMenuItem;

        private ObservableCollection<MenuItemViewModel> items;
        /// <summary>
        /// Number of button slots; paging and the previous/next positions are all derived from it.
        /// </summary>
        private int numberOfItems;
        private bool unlimitedItems;
        private bool isLatched;
        private string currentMenuName = string.Empty;
        private bool areMenuButtonsLabelled;
        private int menuButtonHeight = 62;
        private int page;
        private IMenu currentMenu;

        /// <summary>
        /// Guards only the swap of the latch subscription in the CurrentMenu setter.
        /// </summary>
        private object currentMenuUpdateLock = new object();
        /// <summary>
        /// Guards CurrentMenuItems, which is rebuilt on the caller's thread but read by the
        /// dispatcher and by button presses.
        /// </summary>
        protected object currentMenuItemsLock = new object();

        // Used by the touch buttons (window and Gma) to indicate which buttons should be enabled
        protected List<Tuple<int, MenuItem>> CurrentMenuItems = new List<Tuple<int, MenuItem>>();

        #endregion

        #region Constructor

        /// <summary>
        /// The dispatcher is taken from whichever thread runs the constructor, so the view model
        /// should be built on the UI thread that binds Items.
        /// </summary>
        public WindowMenuViewModel()
        {
            this.items = new ObservableCollection<MenuItemViewModel>();

            this.CreatePreviousAndNextMenuItems();

            this.Dispatcher = Dispatcher.CurrentDispatcher;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Swapping the stack moves the MenuChanged subscription from the old stack to the new one,
        /// then refreshes the current menu; setting null detaches and clears the menu.
        /// </summary>
        public virtual MenuStack Stack
        {
            get
            {
                return this.stack;
            }
            protected set
            {
                if (this.stack != value)
                {
                    if (this.stack != null)
                    {
                        this.stack.MenuChanged -= this.stack_MenuChanged;
                    }

                    this.stack = value;

                    if (this.stack != null)
                    {
                        this.stack.MenuChanged += this.stack_MenuChanged;
                    }

                    this.SetCurrentMenu();
                }
            }
        }

        /// <summary>
        /// The touch stack argument is ignored here and is only kept by the touch subclass.
        /// </summary>
        public virtual void SetMenuStacks(MenuStack menuStack, TouchStack touchMenuStack)
        {
            this.Stack = menuStack;
        }

        /// <summary>
        /// Any menu change re-reads the stack's current menu; if it is the same menu, the
        /// CurrentMenu setter forces a full rebuild of Items.
        /// </summary>
        private void stack_MenuChanged(object sender, MenuChangedEventArgs e)
        {
            this.SetCurrentMenu();
        }

        private void CreatePreviousAndNextMenuItems()
        {
            this.previousMenuItem = new MenuItem() { DisplayStyle = DisplayStyles.Previous };
            this.nextMenuItem = new MenuItem() { DisplayStyle = DisplayStyles.Next };
        }

        public ObservableCollection<MenuItemViewModel> Items
        {
            get
            {
                return this.items;
            }
            set
            {
                if (this.items != value)
                {
                    this.items = value;
                    OnPropertyChanged("Items");
                }
            }
        }

        public int NumberOfItems
        {
            get
            {
                return this.numberOfItems;
            }
            set
            {
                if (this.numberOfItems != value)
                {
                    this.numberOfItems = value;
                    OnPropertyChanged("NumberOfItems");
                }
            }
        }

        public bool UnlimitedItems
        {
            get
            {
                return unlimitedItems;
            }
            set
            {
                if (unlimitedItems != value)
                {
                    unlimitedItems = value;
                    OnPropertyChanged("UnlimitedItems");
                }
            }
        }

        public bool IsLatched
        {
            get
            {
                return this.isLatched;
            }
            set
            {
                if (this.isLatched != value)
                {
                    this.isLatched = value;
                    OnPropertyChanged("IsLatched");
                }
            }
        }

        public string CurrentMenuName
        {
            get
            {
                return this.currentMenuName;
            }
            set
            {
                if (this.currentMenuName != value)
                {
                    this.currentMenuName = value;
                    OnPropertyChanged("CurrentMenuName");
                }
            }
        }

        public bool AreMenuButtonsLabelled
        {
            get
            {
                return this.areMenuButtonsLabelled;
            }
            set
            {
                if (this.areMenuButtonsLabelled != value)
                {
                    this.areMenuButtonsLabelled = value;
                    OnPropertyChanged("AreMenuButtonsLabelled");
                    // Pushed to existing view models because view models created later get their
                    // label state elsewhere.
                    UpdateButtonLabelVisibility();
                }
            }
        }

        private void UpdateButtonLabelVisibility()
        {
            foreach (MenuItemViewModel item in Items)
            {
                item.IsLabelled = AreMenuButtonsLabelled;
            }
        }

        public int MenuButtonHeight
        {
            get
            {
                return this.menuButtonHeight;
            }
            set
            {
                if (value != this.menuButtonHeight)
                {
                    this.menuButtonHeight = value;
                    OnPropertyChanged("MenuButtonHeight");
                    UpdateButtonHeight();
                }
            }
        }

        private void UpdateButtonHeight()
        {
            foreach (MenuItemViewModel item in Items)
            {
                item.Height = MenuButtonHeight;
            }
        }

        /// <summary>
        /// Number of menu items per page: all buttons when the menu fits, otherwise two fewer to
        /// leave room for previous and next. Example: 8 buttons and 20 visible items give 6; 8
        /// buttons and 5 items give 8. With no stack it also returns two fewer.
        /// </summary>
        protected int Stride
        {
            get
            {
                if (this.Stack != null)
                {
                    if (this.Stack.CurrentMenu == null || this.Stack.CurrentMenu.VisibleItems.Count <= NumberOfItems)
                    {
                        return this.NumberOfItems;
                    }
                }
                return this.NumberOfItems - 2;
            }
        }

        /// <summary>
        /// Pages needed for the current menu, rounded up. Example: 20 visible items with a stride
        /// of 6 give ceil(20/6) = 4 pages. A menu that fits, or unlimited mode, is one page.
        /// </summary>
        public int PageCount
        {
            get
            {
                if (this.Stack == null)
                {
                    return 0;
                }
                else if (this.Stack.CurrentMenu == null)
                {
                    return 0;
                }
                else if (this.UnlimitedItems)
                {
                    return 1;
                }
                else if (this.Stack.CurrentMenu.VisibleItems.Count <= this.NumberOfItems)
                {
                    return 1;
                }
                else
                {
                    return (int)Math.Ceiling((double)this.Stack.CurrentMenu.VisibleItems.Count / (double)Stride);
                }
            }
        }

        /// <summary>
        /// Out-of-range values are clamped to the first or last page. The page is stored on the
        /// menu, and its focused item is cleared. Because of this, the queued UpdateMenu reads back
        /// this same page from GetPageContainingFocusedItem instead of jumping to the old focus.
        /// </summary>
        public int Page
        {
            get
            {
                return this.page;
            }
            set
            {
                if (this.page != value)
                {
                    if (value < 0)
                    {
                        this.page = 0;
                    }
                    else if (value >= this.PageCount)
                    {
                        this.page = this.PageCount - 1;
                    }
                    else
                    {
                        this.page = value;
                    }
                    if (this.Stack != null && this.Stack.CurrentMenu != null)
                    {
                        this.Stack.CurrentMenu.LastViewedMenuPage = this.page;
                        this.Stack.CurrentMenu.FocusedItem = null;
                    }

                    UpdateCurrentMenuItems();
                    Dispatcher.BeginInvoke(new VoidHandler(UpdateMenu));
                }
            }
        }

        /// <summary>
        /// Picks the page to show: 0 in unlimited mode, the menu's last viewed page when nothing is
        /// focused, otherwise the focused item's index divided by the stride. Example: with a
        /// stride of 6, focus at index 13 gives page 2. An item that is not found counts as index
        /// Count, and the Page setter clamps it.
        /// </summary>
        protected int GetPageContainingFocusedItem()
        {
            if (this.Stack != null && this.Stack.CurrentMenu != null)
            {
                if (UnlimitedItems)
                {
                    return 0;
                }

                MenuItem focusedItem = this.Stack.CurrentMenu.FocusedItem;
                if (focusedItem == null)
                {
                    return this.Stack.CurrentMenu.LastViewedMenuPage;
                }
                else if ((this.Stack.CurrentMenu.VisibleItems != null) && (this.Stack.CurrentMenu.VisibleItems.Count > this.NumberOfItems))
                {
                    int itemIndex = 0;
                    foreach (MenuItem item in this.Stack.CurrentMenu.VisibleItems)
                    {
                        if (item == focusedItem)
                        {
                            break;
                        }
                        itemIndex++;
                    }
                    return itemIndex / Stride;
                }
            }

            return 0;
        }

        /// <summary>
        /// Index of the first menu item on the current page. Example: page 3 with a stride of 6
        /// starts at item 18.
        /// </summary>
        public int PageOffset
        {
            get
            {
                return this.Page * this.Stride;
            }
        }

        /// <summary>
        /// Slot just after the last item slot, so previous and next take the last two buttons when
        /// paging. Below 3 buttons there is no room, and -1 matches no slot.
        /// </summary>
        private int PreviousButtonIndex
        {
            get
            {
                if (this.NumberOfItems < 3)
                {
                    return -1;
                }
                return this.Stride;
            }
        }

        protected virtual int NextButtonIndex
        {
            get
            {
                if (this.NumberOfItems < 3)
                {
                    return -1;
                }

                return this.Stride + 1;
            }
        }

        /// <summary>
        /// Wraps from the last page back to the first; PreviousPage wraps the other way.
        /// </summary>
        public void NextPage()
        {
            if (this.Page == this.PageCount -1){
                this.Page = 0;
            }else
            {
                this.Page += 1;
            }
        }

        public void PreviousPage()
        {
            if (this.Page == 0)
            {
                this.Page = this.PageCount - 1;
            }
            else
            {
                this.Page -= 1;
            }
        }

        /// <summary>
        /// A different menu gets a fresh latch subscription. Reassigning the same menu sets
        /// updateExisting, so the queued UpdateMenu(true) clears Items before syncing. In both
        /// cases the slots are rebuilt first, so the dispatcher sees the new layout.
        /// </summary>
        protected IMenu CurrentMenu 
        {
            get { return this.currentMenu; }
            set 
            {
                var updateExisting = false;

                if (this.currentMenu != value)
                {
                    lock (currentMenuUpdateLock)
                    {
                        // Unsubscribe from existing menu
                        if (this.currentMenu != null)
                        {
                            this.currentMenu.LatchStateChanged -= this.currentMenu_LatchStateChanged;
                        }
                        this.currentMenu = value;

                        // Subscribe to new menu
                        if (this.currentMenu != null)
                        {
                            this.currentMenu.LatchStateChanged += this.currentMenu_LatchStateChanged;
                        }
                    }
                }
                else
                {
                    updateExisting = true;
                }

                UpdateCurrentMenuItems();
                // Queued rather than run, so callers on other threads never touch the bound
                // collection.
                Dispatcher.BeginInvoke(new BooleanHandler(UpdateMenu), updateExisting);
            }
        }

        /// <summary>
        /// Mirrors the menu's latch state into IsLatched whenever the menu reports a change.
        /// </summary>
        private void currentMenu_LatchStateChanged(object sender, EventArgs e)
        {
            this.IsLatched = this.CurrentMenu.Latched;
        }

        protected void SetCurrentMenu()
        {
            if (this.Stack != null)
            {
                this.CurrentMenu = this.Stack.CurrentMenu;
            }
            else
            {
                this.CurrentMenu = null;
            }
        }

        /// <summary>
        /// Returns the first slot at that button index whose item is not null, or null when the
        /// index has no slot.
        /// </summary>
        public MenuItem GetMenuItemAtIndex(int index)
        {
           Tuple<int, MenuItem> thisMenuItem = null;

            lock (currentMenuItemsLock)
            {
                thisMenuItem = CurrentMenuItems.FirstOrDefault(p => p.Item1 == index && p.Item2 != null);
                if (thisMenuItem != null)
                {
                    return thisMenuItem.Item2;
                }
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the slot list that maps each button index to a menu item, a placeholder, or a
        /// page button. In unlimited mode every visible item gets its own index. Otherwise exactly
        /// NumberOfItems slots are made for the current page.
        /// </summary>
        public virtual void UpdateCurrentMenuItems()
        {
            // Used by the MenuTouch buttons (window and GMA2) to indicate
            // which buttons should be enabled
            if (this.CurrentMenu != null)
            {
                var items = CurrentMenu.VisibleItems.ToList();
                // Placeholder buttons are counted when deciding whether paging is needed, as in
                // Stride and PageCount. The value -1 is never read in unlimited mode.
                int count = UnlimitedItems ? -1 : items.Count;

                lock (currentMenuItemsLock)
                {
                    CurrentMenuItems.Clear();

                    if (UnlimitedItems)
                    {
                        for (int i = 0; i < items.Count; i++)
                        {
                            CurrentMenuItems.Add(new Tuple<int, MenuItem>(i, items[i]));
                        }
                    }
                    else
                    {
                        // Example with 8 buttons, 20 items and page 3: slots 0–5 take items 18 and
                        // 19 followed by four vacant placeholders, slot 6 is previous and slot 7
                        // is next.
                        for (int i = 0, offset = PageOffset; i < this.NumberOfItems; i++, offset++)
                        {
                            // If there are more menu items than buttons:
                            // Put previous and next buttons in as required (depending on where the page offset is)

                            if (i == PreviousButtonIndex)
                            {
                                // Add the previous button when paging is needed
                                if (count > NumberOfItems || PageOffset > 0)
                                {
                                    CurrentMenuItems.Add(new Tuple<int, MenuItem>(i, this.previousMenuItem));
                                    continue;
                                }
                            }
                            
                            if (i == NextButtonIndex)
                            {
                                // Add the next button when paging is needed
                                if (count > NumberOfItems || PageOffset > 0)
                                {
                                    CurrentMenuItems.Add(new Tuple<int, MenuItem>(i, this.nextMenuItem));
                                    continue;
                                }
                            }

                            if (i > PreviousButtonIndex && i < NextButtonIndex)
                            {
                                // I am a button between the previous and Next button indices
                                // An empty button
                                CurrentMenuItems.Add(new Tuple<int, MenuItem>(i, new MenuItem() { DisplayStyle = DisplayStyles.Vacant }));
                            }
                            else if (offset < items.Count)
                            {
                                // put the real button in
                                CurrentMenuItems.Add(new Tuple<int, MenuItem>(i, items[offset]));
                            }
                            else
                            {
                                // Add an empty button
                                CurrentMenuItems.Add(new Tuple<int, MenuItem>(i, new MenuItem() { DisplayStyle = DisplayStyles.Vacant }));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A true argument empties Items first, so every view model is created again rather than
        /// reused.
        /// </summary>
        public virtual void UpdateMenu(bool forceRefresh)
        {
            if (forceRefresh)
            {
                this.Items.Clear();
            }
            UpdateMenu();
        }

        /// <summary>
        /// Refreshes the name, page and latch state, then syncs Items with the slots that are
        /// visible. With no menu, the old view models are disposed and the latch is reset.
        /// </summary>
        protected virtual void UpdateMenu()
        {
            if (this.CurrentMenu != null)
            {
                this.CurrentMenuName = this.CurrentMenu.Name;
                // Can set a new page, which rebuilds the slots and queues another update; when the
                // page is unchanged, nothing further is queued.
                this.Page = GetPageContainingFocusedItem();
                this.IsLatched = this.CurrentMenu.Latched;

                Tuple<int, MenuItem>[] currentMenuItems;
                // Copies the slots under the lock so the sync does not hold it while view models
                // are created.
                lock (this.currentMenuItemsLock)
                {
                    // Doing an bulk update, no subscription 
                    currentMenuItems = this.CurrentMenuItems.Where(i => i.Item2.ShowMenuItem(false)).ToArray();
                }

                var stackId = this.Stack != null ? this.Stack.Id : string.Empty;
                // Each slot is keyed by its view model type name and each existing view model by
                // its type id. New view models come from CreateViewModel, and each view model gets
                // its slot's item and button index.
                this.Items.SyncModels(currentMenuItems,
                    item => GetViewModelTypeName(item.Item2, stackId),
                    model => ((IMenuItemViewModel)model).GetTypeId(),
                    typeId => this.CreateViewModel(typeId, stackId, null),
                    (info, model) => model.SyncData(this, null, info.Item2, info.Item1));
                return;
            }

            if (this.Items != null)
            {
                this.Items.DisposeAndClear();
                this.IsLatched = false;
            }
        }

        /// <summary>
        /// Acts on a button press by index. It does nothing unless exactly one slot has that index.
        /// Vacant slots are ignored, page buttons turn the page, group items set the stack's group
        /// filter, and anything else is selected on this stack.
        /// </summary>
        public void SelectItem(int index)
        {
            // Cant use a dictionary - as the page count changes.
            List<Tuple<int, MenuItem>> findButton;

            lock (currentMenuItemsLock)
            {
                findButton = this.CurrentMenuItems.FindAll(pair => pair.Item1 == index);
            }


            // If two buttons have the same id, that means something went wrong.
            if (findButton.Count == 1)
            {
                MenuItem item = findButton[0].Item2;
                if (item.DisplayStyle == DisplayStyles.Vacant)
                {
                    return;
                }

                if (item == this.previousMenuItem)
                {
                    this.PreviousPage();
                    return;
                }

                if (item == this.nextMenuItem)
                {
                    this.NextPage();
                    return;
                }

                // Group items filter the stack instead of being selected themselves.
                if (item is GroupMenuItem)
                {
                    this.SetStackGroupFilter(item.Id);
                    return;
                }

                // Assumes a stack is set, since selection is reported with its id.
                item.SelectItem(this.Stack.Id);
            }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Chooses the view model type name for an item. Group and pop-up items are checked first;
        /// button-style items are then judged by their child menu links and pages, and other styles
        /// by DisplayStyle. Anything unmatched falls back to the plain menu item view model.
        /// </summary>
        public static string GetViewModelTypeName(MenuItem item, string thisStackId)
        {
            if (item is GroupMenuItem)
            {
                return "MenuItemGroupViewModel";
            }
            else if (item is PopUpMenuItem)
            {
                return "MenuItemMenuLinkViewModel";
            }
            else if (item.DisplayStyle == DisplayStyles.Button)
            {
                // For button items the checks go in this order: a child touch menu, then any text
                // input page, then any child menu, then a bool-bound toggle, then a toggle.
                var hasMenuItem = false;
                var hasMenuToggle = false;
                var isOnOffValue = false;

                var childmenus = new List<string>();
                foreach (var childMenu in item.ChildMenuLinks)
                {
                    // A link counts when it names this stack, or names no stack while this is the
                    // primary stack.
                    if (childMenu.StackId == thisStackId || (childMenu.StackId == null && thisStackId == MenuManager.PrimaryStackId))
                    {
                        childmenus.Add(childMenu.MenuId);
                    }   
                }

                foreach (var subKey in item.Pages)
                {
                    var subItem = item.GetPage(subKey);
                    if (subItem != null)
                    {
                        foreach (var childMenu in subItem.ChildMenuLinks)
                        {
                            if (childMenu.StackId == thisStackId || (childMenu.StackId == null && thisStackId == MenuManager.PrimaryStackId))
                            {
                                childmenus.Add(childMenu.MenuId);
                            }
                        }

                        // Only the page that is currently selected on the item can mark it as a
                        // toggle, and it becomes on/off only when the bound property currently
                        // holds a bool.
                        if (subItem.PageBoundToProperty && subItem.Id == item.Page && subItem.ToggleProperty)
                        {
                            hasMenuToggle = true;
                            ActionParameter parameter;
                            if (item.TryGetProperty(subItem.OptionBoundPropertyName.PropertyId, out parameter) && parameter != null && parameter.Value != null)
                            {
                                isOnOffValue = parameter.Value is bool;
                            }
                        }
                    }
                }

                // Any matching child menu makes this a link; it becomes a menu-link instead when
                // that menu is found in the library and is a touch menu.
                foreach (var child in childmenus)
                {
                    hasMenuItem = true;
                    IMenu childMenu;
                    if (item.Library.TryGetValue(child, out childMenu) && childMenu.IsTouchMenu)
                    {
                        return "MenuItemMenuLinkViewModel";
                    }
                }

                foreach (var subKey in item.Pages)
                {
                    var subItem = item.GetPage(subKey);
                    if (subItem != null && subItem.PageCaption != null && subItem.PageCaption.TextInputInfo != null)
                    {
                        return "MenuItemTextViewModel";
                    }
                }

                if (hasMenuItem)
                {
                    return "MenuItemLinkViewModel";
                }
                else if (isOnOffValue)
                {
                    return "MenuItemOnOffViewModel";
                }
                else if(hasMenuToggle)
                {
                    return "MenuItemToggleViewModel";
                }
            }
            else
            {
                // Previous and next page buttons from UpdateCurrentMenuItems resolve here to the
                // change-page view model.
                switch (item.DisplayStyle)
                {
                    case DisplayStyles.Next:
                    case DisplayStyles.Previous:
                        return "MenuItemChangePageViewModel";

                    case DisplayStyles.TextInput:
                        if ((item.Caption != null) && ( item.Caption.TextInputType == "Picture"))
                        {
                            return "MenuItemPictureTextViewModel";
                        }
                        return "MenuItemTextViewModel";

                    case DisplayStyles.Navigation:
                        return "MenuItemLinkViewModel";

                    case DisplayStyles.LooksLikeTextInput:
                        return "MenuItemTextViewModel";

                    case DisplayStyles.OnOff:
                        return "MenuItemOnOffViewModel";

                    case DisplayStyles.RadioButton:
                        return "MenuItemToggleViewModel";
                }
            }
            return "MenuItemViewModel";
        }

        /// <summary>
        /// Builds a view model for a type name from GetViewModelTypeName, using this stack's id.
        /// Unlisted names, including the menu-link name, give a plain MenuItemViewModel here.
        /// </summary>
        public virtual MenuItemViewModel CreateViewModel(string typeId, string stackId, MenuItemViewModel parent)
        {
            switch(typeId)
            {
                case "MenuItemToggleViewModel": return new MenuItemToggleViewModel(stackId);
                case "MenuItemTextViewModel": return new MenuItemTextViewModel(stackId);
                case "MenuItemPictureTextViewModel": return new MenuItemPictureTextViewModel(stackId);
                // Given a parent, a link is built as an option inside that parent's view model
                // instead of a top-level link.
                case "MenuItemLinkViewModel":
                    {
                        if (parent != null)
                        {
                            return new MenuItemMenuLinkOptionViewModel(parent, stackId);
                        }
                        return new MenuItemLinkViewModel(stackId);
                    }
                case "MenuItemOnOffViewModel": return new MenuItemOnOffViewModel(stackId);
                case "MenuItemChangePageViewModel": return new MenuItemChangePageViewModel(stackId);
                case "MenuItemGroupViewModel": return new MenuItemGroupViewModel(stackId);
                default: return new MenuItemViewModel(stackId);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Has no effect when no stack is set.
        /// </summary>
        public void SetStackGroupFilter(string groupId)
        {
            if (this.Stack != null)
            {
                this.Stack.GroupFilterId = groupId;
            }
        }

        #endregion

        /// <summary>
        /// Set at the start of disposal so subclasses can allow the Stack reset that disposal
        /// performs.
        /// </summary>
        protected bool disposing;

        protected override void OnDispose()
        {
            try
            {
                // Set before Stack is cleared because the touch subclass only accepts a Stack
                // assignment while this is true. Clearing Stack also unsubscribes MenuChanged.
                this.disposing = true;
                this.Stack = null;
                this.Items.DisposeAndClear();
            }
            finally
            {
                base.OnDispose();
            }
        }
    }
}
