using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Weltezo.Menus;
using Weltezo.Screens.Framework;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using CustomControl.OrientAbleTextControls;
using MenuItem = Weltezo.Menus.MenuItem;
using SizeType = System.Windows.Forms.SizeType;

namespace Weltezo.Screens.Gdi
{
    [LayoutControlAttribute("MenuDisplay")]
    public class MenuDisplay : ScreenControl
    {
        /// <summary>
        /// This captures the synchronization context that is current at construction. Every Post
        /// below marshals work from timer or menu-event threads back to it, so the control has to
        /// be constructed on its UI thread.
        /// </summary>
        private AsyncOperation uiContext;
        int animationStep = 20;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so any handler that touches
        /// controls must go through uiContext.
        /// </summary>
        System.Timers.Timer animationTimer = new System.Timers.Timer();
        System.Timers.Timer keyLockTimer = new System.Timers.Timer();
        System.Timers.Timer hideTimer = new System.Timers.Timer();
        private MenuStack menuStack;
        List<EntryLabel> menuItemBoxes = new List<EntryLabel>();
        private bool keyLockEnabled = true;
        private EventHandler menuLatchChangedHandler;
        private EventHandler menuVisibleItemsChangedHandler;
        private EventHandler focusedItemChangedHandler;

        public MenuDisplay()
        {
            uiContext = AsyncOperationManager.CreateOperation(null);

            InitializeComponent();

            menuItemBoxes.Add(item1Txt);
            menuItemBoxes.Add(item2Txt);
            menuItemBoxes.Add(item3Txt);
            menuItemBoxes.Add(item4Txt);
            menuItemBoxes.Add(item5Txt);
            menuItemBoxes.Add(item6Txt);
            menuItemBoxes.Add(item7Txt);

            this.Load += MenuDisplay_Load;
            animationTimer.Elapsed += new System.Timers.ElapsedEventHandler(animationTimer_Elapsed);
            animationTimer.Interval = 40;

            // Inactivity lock: the display locks 30 s after construction, or 30 s after the last
            // unlock or SelectItem.
            keyLockTimer.Interval = 30000;
            keyLockTimer.Elapsed += new System.Timers.ElapsedEventHandler(keyLockTimer_Elapsed);
            keyLockTimer.Start();

            // Auto-hide delay of 10 s. It runs only while AutoExpandEnabled is set and the panel
            // is expanded.
            hideTimer.Interval = 10000;
            hideTimer.Elapsed += new System.Timers.ElapsedEventHandler(hideTimer_Elapsed);

            foreach (EntryLabel item in menuItemBoxes)
            {
                item.Invalidated += MenuDisplay_Invalidated;
            }

            menuLatchChangedHandler = new EventHandler(menu_LatchStateChanged);
            menuVisibleItemsChangedHandler = new EventHandler(menu_VisibleItemsChangedHandler);
            focusedItemChangedHandler = new EventHandler(menu_ScrollFocusedItemIntoViewOnFocusedItemChanged);
        }

        private void MenuDisplay_Invalidated(object sender, InvalidateEventArgs e)
        {
            // Forwarding lets the display repaint whenever one of its item boxes is invalidated.
            this.Invalidate(e.InvalidRect);
        }

        public bool KeyLockEnabled
        {
            get { return keyLockEnabled; }
            set
            {
                keyLockEnabled = value;
                // Disabling also unlocks. KeyLock's setter will not restart the timer because
                // keyLockEnabled is already false at that point. Enabling does not start the
                // timer; it next starts on an unlock or a SelectItem.
                if (!value)
                {
                    keyLockTimer.Stop();
                    KeyLock = false;
				}
            }
        }

        [MenuAction("SelectItem", typeof(Weltezo.Menus.IntHandler))]
        public void ItemPress(int index)
        {
            // While locked, any press only unlocks and collapses. The press is consumed and never
            // reaches SelectItem.
            if (KeyLock)
            {
                Expanded = false;
                KeyLock = false;
                this.Invalidate(this.Bounds);
                return;
            }

            SelectItem(index);

        }

        void hideTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Expanded = false;
        }

        private int page = 0;

        public MenuStack MenuStack
        {
            get { return menuStack; }
            set
            {
                if (menuStack != value)
                {
                    if (menuStack != null)
                    {
                        // Unsubscribing with new delegate instances works because delegate
                        // equality compares target and method. This must run before menuStack is
                        // replaced, since it uses the old stack's Id.
                        menuStack.MenuChanged -= new EventHandler<MenuChangedEventArgs>(menu_MenuChanged);
                        menuStack.ReturnedToRoot -= new EventHandler(menu_ReturnedToRoot);
                        menuStack.Executor.DeRegisterAction(String.Format("Menu.{0}.CurrentMenu.SelectItem", menuStack.Id));

                    }

                    menuStack = value;

                    if (menuStack != null)
                    {
                        menuStack.MenuChanged += new EventHandler<MenuChangedEventArgs>(menu_MenuChanged);
                        menuStack.ReturnedToRoot += new EventHandler(menu_ReturnedToRoot);
                        // This prefix plus the "SelectItem" name on ItemPress's MenuAction
                        // attribute gives the action name deregistered above.
                        menuStack.Executor.RegisterActions(this, String.Format("Menu.{0}.CurrentMenu", menuStack.Id));
                    }
                }
            }
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                // MenuStack is applied first so that unlocking through KeyLockEnabled redraws the
                // new stack's menu. The other two values must be bools, or the cast throws.
                if (this.Properties.ContainsKey("MenuStack"))
                {
                    this.MenuStack = this.Properties["MenuStack"].Value as MenuStack;
                }

                if (this.Properties.ContainsKey("KeyLockEnabled"))
                {
                    this.KeyLockEnabled = (bool)this.Properties["KeyLockEnabled"].Value;
                }

                if (this.Properties.ContainsKey("Expanded"))
                {
                    this.Expanded = (bool)this.Properties["Expanded"].Value;
                }
            }
        }

        /// <summary>
        /// Returns the number of pages available to display are in the current menu.
        /// </summary>
        public int PageCount
        {
            get
            {
                if (this.MenuStack == null)
                {
                    return 0;
                }

                if (this.MenuStack.CurrentMenu == null)
                {
                    return 0;
                }

                if (this.MenuStack.CurrentMenu.VisibleItems.Count <= menuItemBoxes.Count)
                {
                    return 1;
                }

                return (int)Math.Ceiling((double)this.MenuStack.CurrentMenu.VisibleItems.Count / (double)Stride);
            }
        }

        /// <summary>
        /// Get/Set the currently displayed page. Setting the page will reload the menu contents.
        /// </summary>
        public int Page
        {
            get
            {
                return page;
            }
            set
            {
                // Clamps to 0..PageCount-1. The page is recorded on the menu so menu_MenuChanged
                // can restore it when that menu is shown again.
                if (value < 0)
                {
                    page = 0;
                }
                else if (value >= PageCount)
                {
                    page = PageCount - 1;
                }
                else
                {
                    page = value;
                }

                if (this.MenuStack != null && this.MenuStack.CurrentMenu != null)
                {
                    this.MenuStack.CurrentMenu.LastViewedMenuPage = page;
                }

                this.UpdateMenu();
            }
        }

        /// <summary>
        /// Returns An offset to the items to be displayed relative to the page number that is being displayed.
        /// </summary>
        public int PageOffset
        {
            get
            {
                return this.Page * (this.Stride);
            }
        }

        /// <summary>
        /// How many items are displayed on a page.
        /// </summary>
        private int Stride
        {
            get
            {
                // With up to seven visible items every box shows an item. With more, boxes 5 and 6
                // become Previous and Next, leaving five items per page. For 12 items: Stride 5,
                // PageCount 3, and page 2 starts at PageOffset 10.
                if (this.MenuStack.CurrentMenu.VisibleItems.Count <= menuItemBoxes.Count)
                {
                    return menuItemBoxes.Count;
                }

                return menuItemBoxes.Count - 2;

            }
        }

        /// <summary>
        /// Index number of the "Previous Page" button.
        /// </summary>
        private int PreviousButtonIndex
        {
            get
            {
                // When everything fits, Stride is 7, so this index is 7 and the Next index is 8.
                // Neither matches a box index 0 to 6, so paging cannot be reached from SelectItem
                // or LoadMenu in that case.
                return this.Stride;
            }
        }

        /// <summary>
        /// Index number of the "Next Page" button.
        /// </summary>
        private int NextButtonIndex
        {
            get
            {
                return this.Stride + 1;
            }
        }

        /// <summary>
        /// Sets the next page to load. If we are already on the last page, loop back to the first page.
        /// </summary>
        public void NextPage()
        {
            if (this.Page == PageCount - 1)
            {
                this.Page = 0;
            }
            else
            {
                this.Page++;
            }
        }

        /// <summary>
        /// Sets the previous page to load. If we are already on the first page, loop around to the last page.
        /// </summary>
        public void PreviousPage()
        {
            if (this.Page == 0)
            {
                this.Page = this.PageCount - 1;
            }
            else
            {
                this.Page--;
            }
        }

        /// <summary>
        /// Returning to the root collapses the panel only when auto-expand is on.
        /// </summary>
        void menu_ReturnedToRoot(object sender, EventArgs e)
        {
            if (this.AutoExpandEnabled)
            {
                this.Expanded = false;
            }
        }

        void menu_MenuChanged(object sender, EventArgs e)
        {
            // Menu events can arrive on any thread, so the page change is posted. A focused item
            // takes precedence over the remembered page.
            uiContext.Post(delegate(object state)
            {
                // The posted callback may run after Dispose.
                if (!this.IsDisposed && this.MenuStack != null && this.MenuStack.CurrentMenu != null)
                {
                    // If we have a focused item then we scroll to that item.
                    if (this.MenuStack.CurrentMenu.FocusedItem != null)
                    {
                        this.Page = this.GetPageContainingFocusedItem();
                    }
                    else
                    {
                        this.Page = this.MenuStack.CurrentMenu.LastViewedMenuPage;
                    }
                }
            }, null);
        }

        private void UpdateMenu()
        {
            uiContext.Post(delegate(object state)
            {
                if (this.MenuStack != null)
                {
                    // While locked, only the title and the first three boxes are rewritten with
                    // the unlock prompt, and the panel collapses.
                    if (this.KeyLock)
                    {
                        this.menuName.Text = "Press A";
                        this.item1Txt.Text = "HOLD";
                        this.item2Txt.Text = String.Empty;
                        this.item3Txt.Text = "Unlock";
                        this.Expanded = false;
                    }
                    else if (this.MenuStack.CurrentMenu != null)
                    {
                        this.LoadMenu(this.MenuStack.CurrentMenu);
                    }
                    else
                    {
                        this.ClearMenu();
                    }

                    this.Invalidate(this.Bounds);
                }
            }, null);
        }

        private void ClearMenu()
        {
            this.menuName.Text = "Menu";
            ClearWatchers();
            for (int i = 0; i < menuItemBoxes.Count; i++)
            {
                this.SetMenuItemText(i, String.Empty);
            }
        }

        private Dictionary<MenuItem, ItemEventHandlers> itemWatchers = new Dictionary<MenuItem, ItemEventHandlers>();

        class ItemEventHandlers
        {
            private EventHandler itemRePaintHandler;

            public bool Empty { get { return this.ItemRePaintHandler == null; } }
            public EventHandler ItemRePaintHandler
            {
                get { return this.itemRePaintHandler; }
                set { this.itemRePaintHandler = value; }
            }
        }

        /// <summary>
        /// Remove all the event handlers that where added to the Menu Items.
        /// </summary>
        private void ClearWatchers()
        {
            // Handlers are removed by their stored instance, because the anonymous delegates built
            // in AddMenuItemRePaintWatcher could not be matched any other way.
            foreach (var item in this.itemWatchers.Keys)
            {
                if (itemWatchers[item].ItemRePaintHandler != null)
                {
                    item.ItemRePaint -= itemWatchers[item].ItemRePaintHandler;
                }
            }
            this.itemWatchers.Clear();

            // Clear the last loaded menu's watchers

            if (this.lastLoadedMenu != null)
            {
                // The menu-level handlers are created once in the constructor, so these same
                // instances detach what LoadMenu attached.
                if (this.menuLatchChangedHandler != null)
                {
                    this.lastLoadedMenu.LatchStateChanged -= this.menuLatchChangedHandler;
                }
                if (this.menuVisibleItemsChangedHandler != null)
                {
                    this.lastLoadedMenu.VisibleItemsChanged -= this.menuVisibleItemsChangedHandler;
                }
                if (this.focusedItemChangedHandler != null)
                {
                    this.lastLoadedMenu.FocusedItemChanged -= this.focusedItemChangedHandler;
                }
            }
        }

        /// <summary>
        /// Event handler for the Menu Item. Will repaint the menu item box given the menu box index.
        /// </summary>
        /// <param name="boxNumber"></param>
        /// <param name="label"></param>
        private void RepaintMenuItem(int boxNumber, EntryLabel label)
        {
            // The item is looked up from the current page at repaint time, so a repaint arriving
            // after a page change draws whatever item now occupies that box. Paging boxes (index
            // >= Stride) are left alone.
            if (this.MenuStack.CurrentMenu != null && boxNumber < this.Stride)
            {
                int itemNumber = this.PageOffset + boxNumber;
                if (this.MenuStack.CurrentMenu.VisibleItems.Count > itemNumber)
                {
                    SetMenuItemText(boxNumber, label, this.MenuStack.CurrentMenu.VisibleItems[itemNumber], true);
                }
            }
        }

        /// <summary>
        /// Add an item repaint event to the watchers dictionary.
        /// </summary>
        /// <param name="boxNumber"></param>
        /// <param name="item"></param>
        /// <param name="label"></param>
        private void AddMenuItemRePaintWatcher(int boxNumber, MenuItem item, EntryLabel label)
        {
            // Already watching that item - remove the current watcher.
            if (itemWatchers.ContainsKey(item) && itemWatchers[item].ItemRePaintHandler != null)
            {
                // Only one repaint handler per item is kept, so loading the same item again
                // replaces its handler instead of stacking another.
                item.ItemRePaint -= itemWatchers[item].ItemRePaintHandler;
                itemWatchers[item].ItemRePaintHandler = null;
                if (itemWatchers[item].Empty)
                {
                    itemWatchers.Remove(item);
                }
            }

            // The closure captures the box number and label. It runs on whatever thread raises
            // ItemRePaint and posts the repaint to the UI context.
            EventHandler temp = new EventHandler(
                delegate(object sender, EventArgs e)
                {
                    uiContext.Post(delegate(object state)
                    {
                        this.RepaintMenuItem(boxNumber, label);
                        this.Invalidate(label.Bounds);
                    }, null);
                });

            item.ItemRePaint += temp;
            if (itemWatchers.ContainsKey(item))
            {
                itemWatchers[item].ItemRePaintHandler = temp;
            }
            else
            {
                ItemEventHandlers handlers = new ItemEventHandlers();
                handlers.ItemRePaintHandler = temp;

                this.itemWatchers.Add(item, handlers);
            }

        }
        private IMenu lastLoadedMenu = null;

        private void LoadMenu(IMenu menu)
        {
            int itemNumber = this.PageOffset;

            // Detach from the previous menu before lastLoadedMenu is overwritten. Reversing these
            // two steps would leave the old menu's handlers attached. Reloading the same menu ends
            // with exactly one subscription.
            ClearWatchers();

            this.lastLoadedMenu = menu;

            menu.LatchStateChanged += this.menuLatchChangedHandler;
            menu.VisibleItemsChanged += this.menuVisibleItemsChangedHandler;
            menu.FocusedItemChanged += this.focusedItemChangedHandler;

            this.RefreshMenuBar(menu);

            for (int i = 0; i < menuItemBoxes.Count; i++)
            {
                if (i == this.PreviousButtonIndex)
                {
                    // Previous Page.
                    this.SetMenuItemText(i, "Previous", DisplayStyles.Previous, "LeftArrowIcon", HorizontalAlignment.Left);
                }
                else if (i == this.NextButtonIndex)
                {
                    // Next Page.
                    this.SetMenuItemText(i, "Next", DisplayStyles.Next, "RightArrowIcon", HorizontalAlignment.Right);
                }
                else if (i < this.Stride)
                {
                    if (itemNumber < menu.VisibleItems.Count)
                    {
                        this.SetMenuItemText(i, menu.VisibleItems[itemNumber]);
                    }
                    else
                    {
                        // Hide unused menu item boxes.
                        this.SetMenuItemTextEmpty(i);
                    }
                }
                else
                {
                    // Hide unused menu item boxes.
                    this.SetMenuItemTextEmpty(i);
                }

                // This advances on every box, but it is only read for i < Stride, where it equals
                // PageOffset + i.
                itemNumber++;
            }
        }

        void menu_LatchStateChanged(object sender, EventArgs e)
        {
            uiContext.Post(delegate(object state)
            {
                RefreshMenuBar((IMenu)sender);
                this.Invalidate(this.menuName.Bounds);
            }, null);
        }

        void menu_VisibleItemsChangedHandler(object sender, EventArgs e)
        {
            // A change in visible items can change Stride and PageCount, so the page is recomputed
            // as for a newly shown menu.
            menu_MenuChanged(sender, e);
        }

        /// <summary>
        /// Get the page number which contains the focused item in the current menu. 
        /// Returns the first page if there is not focused item.
        /// </summary>
        /// <returns></returns>
        private int GetPageContainingFocusedItem()
        {
            // Only a paged menu can be on a page other than 0. If the focused item is not among
            // VisibleItems, the count runs to Count and the result may reach PageCount, which the
            // Page setter clamps. Example: Stride 5, focused item at index 7, page 1.
            if (this.MenuStack != null && this.MenuStack.CurrentMenu != null && this.MenuStack.CurrentMenu.FocusedItem != null && this.MenuStack.CurrentMenu.VisibleItems.Count > this.Stride)
            {
                int focusedItemNumber = 0;
                foreach (var item in this.MenuStack.CurrentMenu.VisibleItems)
                {
                    if (item == this.MenuStack.CurrentMenu.FocusedItem) { break; }
                    focusedItemNumber++;
                }
                return focusedItemNumber / this.Stride;
            }
            return 0;
        }

        void menu_ScrollFocusedItemIntoViewOnFocusedItemChanged(object sender, EventArgs e)
        {
            this.Page = this.GetPageContainingFocusedItem();
        }

        private void RefreshMenuBar(IMenu menu)
        {
            // An empty name falls back to "Menu". A latched menu is shown with inverted colours
            // and a suffix.
            if (menu.Name != String.Empty)
            {
                this.menuName.Text = menu.Name;
            }
            else
            {
                this.menuName.Text = "Menu";
            }

            if (menu.Latched)
            {
                this.menuName.BackColor = Color.White;
                this.menuName.ForeColor = Color.Black;

                this.menuName.Text += " -Latched-";
            }
            else
            {
                this.menuName.BackColor = Color.Black;
                this.menuName.ForeColor = Color.White;
            }
        }

        private void SetMenuItemText(int boxNumber, String newText)
        {
            this.SetMenuItemText(boxNumber, newText, DisplayStyles.Button);
        }

        private void SetMenuItemTextEmpty(int boxNumber)
        {
            // Empty boxes are drawn sunken and lose their highlight, so a previous item's
            // highlight does not carry over.
            this.SetMenuItemText(boxNumber, String.Empty, DisplayStyles.Vacant);
            this.menuItemBoxes[boxNumber].Highlight = false;
        }

        private void SetMenuItemText(int boxNumber, String newText, DisplayStyles style)
        {
            this.SetMenuItemText(boxNumber, newText, style, null, HorizontalAlignment.Left);
        }

        private void SetMenuItemText(int boxNumber, String newText, DisplayStyles style, string icon, HorizontalAlignment align)
        {
            this.menuItemBoxes[boxNumber].Text = newText;
            this.menuItemBoxes[boxNumber].DisplayStyle = style;
            this.menuItemBoxes[boxNumber].Icon = icon;
            this.menuItemBoxes[boxNumber].IconAlignment = align;
        }

        private void SetMenuItemText(int boxNumber, MenuItem newItem)
        {
            this.SetMenuItemText(boxNumber, this.menuItemBoxes[boxNumber], newItem, false);
        }

        private void SetMenuItemText(int boxNumber, EntryLabel label, MenuItem newItem, bool refreshing)
        {
            label.Text = newItem.ToString();
            this.AddMenuItemRePaintWatcher(boxNumber, newItem, label);
            label.Icon = newItem.Icon.Key;
            label.IconAlignment = (HorizontalAlignment)newItem.Icon.Alignment;
            label.Highlight = newItem.Highlight;
            if (newItem.Caption.TextInputEnabled)
            {
                label.TextBox.TextInputInfo = newItem.Caption.TextInputInfo;
            }
            else
            {
                label.TextBox.TextInputInfo = null;
            }

            label.DisplayStyle = newItem.DisplayStyle;
        }

        public bool KeyLock
        {
            get { return keyLock; }
            set
            {
                // The timer is stopped first and restarted only on unlock while the lock is
                // enabled. A lock therefore fires once, and the 30 s count restarts from each
                // unlock.
                keyLockTimer.Stop();
                keyLock = value;
                UpdateMenu();
                if (!keyLock && KeyLockEnabled) keyLockTimer.Start();
            }
        }

        void keyLockTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // This runs on a thread-pool thread. KeyLock's display changes reach the UI through
            // UpdateMenu's post.
            KeyLock = true;
        }

        void animationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Animate();
        }

        private void MenuDisplay_Load(object sender, System.EventArgs e)
        {
            // The display starts collapsed, showing only the title strip's width.
            this.Width = menuName.Width;
        }

        private void animationTimer_Tick(object sender, System.EventArgs e)
        {
            Animate();
        }

        private bool autoExpandEnabled = false;

        public bool AutoExpandEnabled
        {
            get { return autoExpandEnabled; }
            set
            {
                autoExpandEnabled = value;
                // The hide timer restarts on the next expand or SelectItem.
                this.hideTimer.Stop();
            }
        }

        private bool keyLock = false;



        private bool expanded = false;

        public bool Expanded
        {
            get { return expanded; }
            set
            {
                // Only a real change starts or stops the hide timer. Setting Expanded to true
                // again does not extend the 10 s.
                if (expanded != value)
                {
                    expanded = value;
                    StartAnimation();
                    if (this.AutoExpandEnabled)
                    {
                        if (expanded == true)
                        {
                            hideTimer.Start();
                        }
                        else
                        {
                            hideTimer.Stop();
                        }
                    }
                }
            }
        }

        private int expandedWidth = 50;
        public int ExpandedWidth
        {
            get { return expandedWidth; }
            set { expandedWidth = value; }
        }

        private void Animate()
        {
            uiContext.Post(delegate(object state) { ProcessAnimate(); }, null);
        }

        private void ProcessAnimate()
        {
            if (this.Expanded)
            {
                if (this.Width < expandedWidth)
                {
                    // With the defaults and a title strip 14 px wide, expanding goes 34, then 54
                    // clamped to 50. Collapsing goes 30, then 10 clamped to 14.
                    this.Width = this.Width + animationStep;
                    if (this.Width >= this.expandedWidth)
                    {
                        this.Width = this.expandedWidth;
                    }
                }
                else
                {
                    this.StopAnimation();
                }
            }
            else
            {
                if (this.Width > menuName.Width)
                {
                    this.Width = this.Width - animationStep;
                    if (this.Width < menuName.Width)
                    {
                        this.Width = menuName.Width;
                    }
                }
                else
                {
                    this.StopAnimation();
                }
            }
            this.Invalidate();
        }

        private void StopAnimation()
        {
            animationTimer.Enabled = false;
        }

        private void StartAnimation()
        {
        }

        public void SelectItem(int index)
        {
            // Any press counts as activity: it restarts the lock countdown and the hide delay.
            if (KeyLockEnabled)
            {
                keyLockTimer.Stop();
                keyLockTimer.Start();
            }

            this.ResetHide();
            // While collapsed, a press only expands the panel; no item is selected.
            if (Expanded && this.MenuStack != null && this.MenuStack.CurrentMenu != null)
            {
                if (index == this.PreviousButtonIndex)
                {
                    this.PreviousPage();
                }
                else if (index == this.NextButtonIndex)
                {
                    this.NextPage();
                }
                else
                {
                    // The index is bounds-checked against the visible items, so presses on empty
                    // boxes do nothing.
                    if (this.MenuStack.CurrentMenu != null && index + PageOffset < this.MenuStack.CurrentMenu.VisibleItems.Count)
                    {
                        MenuItem item = this.MenuStack.CurrentMenu.VisibleItems[index + PageOffset];

                        GroupMenuItem groupItem = item as GroupMenuItem;

                        // Group items set the stack's group filter instead of being selected.
                        if (groupItem != null)
                        {
                            SetStackGroupFilter(groupItem.Id);
                        }
                        else
                        {
                            item.SelectItem(this.MenuStack.Id);
                        }
                    }
                }
            }
            else
            {
                this.Expanded = true;
            }
        }

        private void ResetHide()
        {
            hideTimer.Stop();
            if (this.AutoExpandEnabled) hideTimer.Start();
        }

        public override System.Drawing.Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                // The title strip keeps its own font; only the item boxes follow this setter.
                base.Font = value;
                foreach (EntryLabel item in this.menuItemBoxes)
                {
                    item.Font = value;
                }
            }
        }

        public void SetStackGroupFilter(string groupId)
        {
            if (this.MenuStack != null)
            {
                this.MenuStack.GroupFilterId = groupId;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches from menus, items and the stack. Setting MenuStack to null also deregisters
            // the actions, so the stack no longer holds or calls into this control.
            this.ClearWatchers();

            this.animationTimer.Elapsed -= this.animationTimer_Elapsed;
            this.animationTimer.Dispose();
            this.MenuStack = null;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components = null;
        private OrientedTextLabel menuName;
        private EntryLabel item1Txt;
        private EntryLabel item2Txt;
        private EntryLabel item3Txt;
        private TableLayoutPanel tableLayoutPanel1;
        private EntryLabel item7Txt;
        private EntryLabel item6Txt;
        private EntryLabel item5Txt;
        private EntryLabel item4Txt;

        private void InitializeComponent()
        {
            this.item2Txt = new EntryLabel();
            this.item3Txt = new EntryLabel();
            this.item1Txt = new EntryLabel();
            this.menuName = new OrientedTextLabel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.item7Txt = new EntryLabel();
            this.item6Txt = new EntryLabel();
            this.item5Txt = new EntryLabel();
            this.item4Txt = new EntryLabel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();

            this.item2Txt.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.item2Txt.Dock = DockStyle.Fill;
            this.item2Txt.Font = this.Font;
            this.item2Txt.Location = new Point(0, 42);
            this.item2Txt.Margin = new Padding(0, 1, 0, 0);
            this.item2Txt.Name = "item2Txt";
            this.item2Txt.Size = new Size(335, 42);
            this.item2Txt.TabIndex = 3;

            this.item3Txt.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.item3Txt.Dock = DockStyle.Fill;
            this.item3Txt.Font = this.Font;
            this.item3Txt.Location = new Point(0, 84);
            this.item3Txt.Margin = new Padding(0, 1, 0, 0);
            this.item3Txt.Name = "item3Txt";
            this.item3Txt.Size = new Size(335, 42);
            this.item3Txt.TabIndex = 4;

            this.item1Txt.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.item1Txt.Dock = DockStyle.Fill;
            this.item1Txt.Font = this.Font;
            this.item1Txt.Location = new Point(0, 0);
            this.item1Txt.Margin = new Padding(0, 1, 0, 0);
            this.item1Txt.Name = "item1Txt";
            this.item1Txt.Size = new Size(335, 42);
            this.item1Txt.TabIndex = 2;

            this.menuName.BackColor = Color.Black;
            this.menuName.BorderStyle = BorderStyle.FixedSingle;
            this.menuName.Dock = DockStyle.Left;
            this.menuName.Font = new System.Drawing.Font(this.Font.Name, 7.5f);
            this.menuName.ForeColor = Color.White;
            this.menuName.Location = new Point(0, 0);
            this.menuName.Name = "menuName";
            this.menuName.RotationAngle = 270d;
            this.menuName.Size = new Size(14, 301);
            this.menuName.TabIndex = 1;
            this.menuName.Text = "Menu";
            this.menuName.TextDirection = CustomControl.OrientAbleTextControls.Direction.Clockwise;
            this.menuName.TextOrientation = CustomControl.OrientAbleTextControls.Orientation.Rotate;
            this.menuName.DrawBorder = true;

            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel1.Controls.Add(this.item7Txt, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.item6Txt, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.item5Txt, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.item4Txt, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.item1Txt, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.item3Txt, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.item2Txt, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(14, 0);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Padding = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 14f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 14f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 15f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 15f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 15f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 14f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 13f));
            this.tableLayoutPanel1.Size = new Size(335, 301);
            this.tableLayoutPanel1.TabIndex = 5;

            this.item7Txt.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.item7Txt.Dock = DockStyle.Fill;
            this.item7Txt.Font = this.Font;
            this.item7Txt.Location = new Point(0, 258);
            this.item7Txt.Margin = new Padding(0, 1, 0, 1);
            this.item7Txt.Name = "item7Txt";
            this.item7Txt.Size = new Size(335, 43);
            this.item7Txt.TabIndex = 8;

            this.item6Txt.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.item6Txt.Dock = DockStyle.Fill;
            this.item6Txt.Font = this.Font;
            this.item6Txt.Location = new Point(0, 216);
            this.item6Txt.Margin = new Padding(0, 1, 0, 0);
            this.item6Txt.Name = "item6Txt";
            this.item6Txt.Size = new Size(335, 42);
            this.item6Txt.TabIndex = 7;

            this.item5Txt.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.item5Txt.Dock = DockStyle.Fill;
            this.item5Txt.Font = this.Font;
            this.item5Txt.Location = new Point(0, 174);
            this.item5Txt.Margin = new Padding(0, 1, 0, 0);
            this.item5Txt.Name = "item5Txt";
            this.item5Txt.Size = new Size(335, 42);
            this.item5Txt.TabIndex = 6;

            this.item4Txt.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.item4Txt.Dock = DockStyle.Fill;
            this.item4Txt.Font = this.Font;
            this.item4Txt.Location = new Point(0, 126);
            this.item4Txt.Margin = new Padding(0, 1, 0, 0);
            this.item4Txt.Name = "item4Txt";
            this.item4Txt.Size = new Size(335, 48);
            this.item4Txt.TabIndex = 5;

            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.menuName);
            this.ForeColor = Color.Black;
            this.Margin = new Padding(0);
            this.Name = "MenuDisplay";
            this.Size = new Size(349, 301);
            this.Font = new System.Drawing.Font("Arial", 6.75f);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
