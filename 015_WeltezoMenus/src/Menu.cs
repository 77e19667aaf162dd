/*
 * Loads a menu definition from XML and merges it with inherited menus and templates into the item,
 * group and visible lists that the rest of the program reads. LoadXml and LoadBody fill the local
 * collections: items, groups, item-generating scripts, inputs, prompts, popups, inherit links and
 * template ids. BuildMenuTemplates reads the template ids that LoadXml collected and loads each
 * template body in template mode, so entries already present win. Build then builds every
 * inherited menu, overlays local items and groups, runs the scripts, sorts, and fills the visible
 * list. The visible list is recomputed from the live-search regex or the group filter, and
 * VisibleItemsChanged is raised. Item, prompt, popup and input lookups fall back to inherited
 * menus, which are resolved by id through Library.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus.Language;
using Weltezo.Menus.MenuItems;
using Weltezo.Menus.Providers;
using Weltezo.Menus.TextInput;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Weltezo.General.Utilities;
using Wintellect.PowerCollections;

namespace Weltezo.Menus {

    /// <summary>
    /// Events, Inputs and Prompts are each computed on first read and kept; nothing in this class
    /// resets those caches, so reading them before inherit links and templates are loaded keeps an
    /// incomplete result.
    /// </summary>
    public class Menu : ActionMenuBase, IMenu, IDisposable, IPersistMenu {
        /// <summary>
        /// Gets the menu at load time (LoadMenu, NotifyMenuLoaded) and at build time (BuildMenu),
        /// and is passed to every group and item created from XML.
        /// </summary>
        protected PluginManager pluginManager;

        public Menu(string id, MenuLibrary library, PluginManager pluginManager)
            : base(library) {
            this.Id = id;
            this.pluginManager = pluginManager;
            // The default binding is subscribed here; the LatchBinding setter moves this
            // subscription whenever a stored property replaces the binding.
            this.latchBinding.ValueChanged += latchBinding_ValueChanged;
        }

        public const string MenuTypeMenu = "menu";
        private string name = string.Empty;

        /// <summary>
        /// Scripts that genereate menuItems
        /// </summary>
        private List<MenuItemsScript> menuItemsScript;
        /// <summary>
        /// Pairs one generating script event with the events that Build attaches to every item the
        /// script returns.
        /// </summary>
        public class MenuItemsScript {
            public MenuItemsScript() {
                this.EventsForGeneratedItems = new List<MenuEvent>();
            }

            public MenuEvent ItemGeneratorScript { get; set; }
            public List<MenuEvent> EventsForGeneratedItems { get; set; }
        }

        protected List<MenuItemsScript> MenuItemsScripts {
            get { return this.menuItemsScript; }
            set { this.menuItemsScript = value; }
        }

        /// <summary>
        /// Holds only ungrouped items; AddMenuItem puts items that have a GroupId into their
        /// group's ChildMenuItems instead.
        /// </summary>
        protected List<MenuItem> localItems = new List<MenuItem>();

        protected List<GroupMenuItem> localGroups = new List<GroupMenuItem>();

        /// <summary>
        /// Keyed by input Id; a non-template AddInput uses Dictionary.Add, so a second input with
        /// the same id throws ArgumentException.
        /// </summary>
        protected Dictionary<string, MenuInput> inputs = new Dictionary<string, MenuInput>();

        /// <summary>
        /// Caches every FindInput result, including null for a miss, under the composite key;
        /// nothing in this class clears it.
        /// </summary>
        protected Dictionary<string, MenuInput> inputMatchCache = new Dictionary<string, MenuInput>();

        protected List<string> inherits = new List<string>();

        /// <summary>
        /// For each inherited menu id, whether LookupInputs still searches that menu after an
        /// earlier match has been found.
        /// </summary>
        protected Dictionary<string, bool> inheritMerge = new Dictionary<string, bool>();

        protected List<string> templates = new List<string>();

        protected Dictionary<string, MenuItem> prompts = new Dictionary<string, MenuItem>();

        protected Dictionary<string, MenuPopup> popups = new Dictionary<string, MenuPopup>();

        protected List<MenuEvent> builtEventList;

        public string MenuType {
            get { return this.type; }
            protected set { this.type = value; }
        }

        private string type = MenuTypeMenu;

        private List<MenuItem> currentMenuItems = new List<MenuItem>();
        private List<GroupMenuItem> currentGroups = new List<GroupMenuItem>();
        private bool liveSearchEnabled;
        private bool liveSearchClearIfNoResults = true;
        private MenuSort sort;
        /// <summary>
        /// One list instance that RefreshVisibleItems clears and refills, so a reference taken from
        /// VisibleItems sees each refresh.
        /// </summary>
        private readonly List<MenuItem> visibleItems = new List<MenuItem>();
        private string liveSearchFilterPropertyId;
        private string liveSearchFilterString = string.Empty;
        /// <summary>
        /// Replaced by a new Regex every time LiveSearchFilterString is set.
        /// </summary>
        private Regex liveSearchFilter = new Regex(@"\b");
        /// <summary>
        /// Last viewed page for each group filter id, written when GroupFilterId changes and read
        /// back in OnFilterChanged.
        /// </summary>
        Dictionary<string, int> groupPageDictionary = new Dictionary<string, int>();

        private string groupFilterId = string.Empty;
        private MenuItem focusedItem;
        /// <summary>
        /// Starts as a private false property, so Latched reads false until LoadXml binds a stored
        /// boolean property.
        /// </summary>
        private ActionParameter latchBinding = new MenuProperty<bool>(false);
        private Dictionary<Type, IMenuExtension> extensions = new Dictionary<Type, IMenuExtension>();
        private readonly InvokeQueue propertyVisibilityWorkQueue = new InvokeQueue();

        public override List<MenuEvent> Events {
            get {
                this.BuildEventList();
                return this.builtEventList;
            }
        }

        /// <summary>
        /// Collects this menu's own events first, then each inherited menu's events in inherit
        /// order, keeping the first event for each id. The result is cached in builtEventList on
        /// the first call.
        /// </summary>
        protected void BuildEventList() {
            if (this.builtEventList == null) {
                this.builtEventList = new List<MenuEvent>();
                var seenIds = new List<string>();
                foreach (var ev in base.Events) {
                    CollateEvent(this.builtEventList, seenIds, ev);
                }
                foreach (var inheritId in this.inherits) {
                    // An inherit id that Library cannot resolve is skipped here, while
                    // InheritedMenus throws for the same id.
                    Menu inherit = (Menu)Library.Items(inheritId);
                    if (inherit != null) {
                        foreach (MenuEvent ev in inherit.Events) {
                            CollateEvent(this.builtEventList, seenIds, ev);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Events without an id are always kept. Example: own events "open" and (no id), then an
        /// inherited "open", "close" and (no id), give own "open", own (no id), "close" and
        /// inherited (no id).
        /// </summary>
        private static void CollateEvent(List<MenuEvent> actions, List<string> seenIds, MenuEvent baseEvent) {
            if (!string.IsNullOrEmpty(baseEvent.Id)) {
                if (!seenIds.Contains(baseEvent.Id)) {
                    actions.Add(baseEvent);
                    seenIds.Add(baseEvent.Id);
                }
            }
            else {
                actions.Add(baseEvent);
            }
        }

        /// <summary>
        /// Builds a new list on every read and throws ObvolinMenuException at the first inherit id
        /// that Library cannot resolve, so every caller that uses it (Build, Inputs, Prompt,
        /// Prompts, LookupPopup, the enter and leave hooks) fails the same way.
        /// </summary>
        public List<IMenu> InheritedMenus {
            get {
                List<IMenu> iList = new List<IMenu>();
                foreach (string idOfMenuToInherit in this.inherits) {
                    IMenu inheritedMenu = (Menu)Library.Items(idOfMenuToInherit);
                    if (inheritedMenu != null) {
                        iList.Add(inheritedMenu);
                    }
                    else {
                        throw new ObvolinMenuException(string.Format("Unable to find menu '{0}' inherited from '{1}'.", idOfMenuToInherit, Id));
                    }
                }
                return iList;
            }
        }

        internal List<string> InheritedMenuIds {
            get { return this.inherits; }
        }

        internal List<string> TemplateMenuIds {
            get { return this.templates; }
        }

        /// <summary>
        /// Searches in this order: the built Items, then each inherited menu recursively in inherit
        /// order, then, only while the menu is not built, the ungrouped LocalItems. Before Build,
        /// Items is empty, so only inherited menus and local ungrouped items can match; a local
        /// item inside a group is not found until the menu is built.
        /// </summary>
        public bool LookupItem(string id, out MenuItem returnItem) {
            foreach (MenuItem menuItem in Items) {
                if (menuItem.Id == id) {
                    returnItem = menuItem;
                    return true;
                }
            }
            foreach (var inheritId in this.inherits) {
                Menu inherit = (Menu)Library.Items(inheritId);
                MenuItem inheritedItem;
                if (inherit != null && inherit.LookupItem(id, out inheritedItem)) {
                    returnItem = inheritedItem;
                    return true;
                }
            }
            if (!IsBuilt) {
                foreach (MenuItem menuItem in LocalItems) {
                    if (menuItem.Id == id) {
                        returnItem = menuItem;
                        return true;
                    }
                }
            }
            returnItem = null;
            return false;
        }

        public string Owner { get; set; }

        /// <summary>
        /// In template mode an existing input with the same id is kept, so the menu's own inputs
        /// beat template inputs.
        /// </summary>
        public void AddInput(MenuInput input, bool template) {
            if (!template) {
                this.inputs.Add(input.Id, input);
            }
            else {
                if (!this.inputs.ContainsKey(input.Id)) {
                    this.inputs.Add(input.Id, input);
                }
            }
        }

        #region IMenu Members

        string IMenu.Id {
            get { return this.Id; }
        }

        public string Name {
            get { return this.name; }
            set { this.name = value; }
        }

        public bool IsBuilt { get; set; }

        /// <summary>
        /// A grouped item goes into the group already in mergedGroups, or else into the group in
        /// groupsMap, which holds the local groups not yet merged. When neither has the id, a new
        /// group is created and put into groupsMap, so the final loop in Build adds it. An item
        /// whose id is already in the group is dropped; ungrouped items are appended without any id
        /// check.
        /// </summary>
        private void MergeMenuItems(Dictionary<string, GroupMenuItem> mergedGroups, Dictionary<string, GroupMenuItem> groupsMap, List<MenuItem> mergedMenuItems, MenuItem newItem) {
            if (!string.IsNullOrEmpty(newItem.GroupId)) {
                GroupMenuItem group;
                if (!mergedGroups.TryGetValue(newItem.GroupId, out group)) {
                    if (!groupsMap.TryGetValue(newItem.GroupId, out group)) {
                        group = new GroupMenuItem() {
                            Id = newItem.GroupId
                        };
                        groupsMap.Add(group.Id, group);
                    }
                }
                if (!group.ChildMenuItems.Any((item) => item.Id == newItem.Id)) {
                    group.ChildMenuItems.Add(newItem);
                }
            }
            else {
                mergedMenuItems.Add(newItem);
            }
        }

        /// <summary>
        /// Build merges inherited groups and items, overlays local ones, adds scripted items and
        /// the remaining local groups, then sorts, and finally refreshes the visible items before
        /// setting IsBuilt.
        /// </summary>
        public virtual void Build(MenuLanguage language) {
            // Plugins see the menu before any merging starts.
            pluginManager.BuildMenu(this, language);
            var mergedMenuItems = new List<MenuItem>();
            var mergedGroups = new Dictionary<string, GroupMenuItem>();

            // Local items with an id that an inherited item has not yet matched; a match removes
            // the entry, so the later loop over localItems skips that item.
            var localMappedItems = new Dictionary<String, MenuItem>();

            foreach (var item in localItems.ToArray()) {
                if (!String.IsNullOrEmpty(item.Id)) {
                    localMappedItems[item.Id] = item;
                }
            }

            // This local copy shadows the field, so removals during the merge do not change the
            // menu's own group list.
            var localGroups = this.localGroups.ToDictionary((item) => item.Id);

            foreach (Menu inheritedMenu in this.InheritedMenus) {
                // Every inherited menu is rebuilt as part of this build, recursively through its
                // own inherit links.
                inheritedMenu.Build(language);

                foreach (var inheritedGroup in inheritedMenu.Groups) {
                    GroupMenuItem localGroup;
                    // A local group keeps its own object, but a non-empty inherited caption
                    // replaces its caption and sort index.
                    if (!String.IsNullOrEmpty(inheritedGroup.Id) && localGroups.TryGetValue(inheritedGroup.Id, out localGroup)) {
                        if (inheritedGroup.Caption != null && !string.IsNullOrEmpty(inheritedGroup.Caption.Caption)) {
                            localGroup.Caption = inheritedGroup.Caption;
                            localGroup.SortIndex = inheritedGroup.SortIndex;
                        }
                        // Matched local groups are removed from this map, so the final loop only
                        // adds groups that no inherited menu mentioned. The same id seen in two
                        // inherited menus keeps the group merged first.
                        mergedGroups.Add(localGroup.Id, localGroup);
                        localGroups.Remove(inheritedGroup.Id);
                    } else if (!mergedGroups.ContainsKey(inheritedGroup.Id)) {
                        // This is the inherited menu's own group object, so items that
                        // MergeMenuItems adds to it are added to that menu's group too.
                        mergedGroups.Add(inheritedGroup.Id, inheritedGroup);
                    }
                }

                // An inherited menu's Items also holds its grouped children, which is why
                // MergeMenuItems skips ids already in the group.
                foreach (var inheritedItem in inheritedMenu.Items) {
                    MenuItem localItem;
                    // A local item with the same id replaces the inherited item in the merged
                    // list. Example: inherited "pay" plus local "pay" yields only the local "pay".
                    if (!String.IsNullOrEmpty(inheritedItem.Id) && localMappedItems.TryGetValue(inheritedItem.Id, out localItem)) {
                        MergeMenuItems(mergedGroups, localGroups, mergedMenuItems, localItem);
                        localMappedItems.Remove(inheritedItem.Id);
                    } else {
                        MergeMenuItems(mergedGroups, localGroups, mergedMenuItems, inheritedItem);
                    }
                }
            }

            // Adds the local items that no inherited item replaced, and every local item without
            // an id.
            foreach (var item in this.localItems) {
                if (String.IsNullOrEmpty(item.Id) || localMappedItems.ContainsKey(item.Id)) {
                    mergedMenuItems.Add(item);
                }
            }

            // A script result that is a list of MenuItems is used as it is; a list of strings
            // becomes one item per string, built with that string as every constructor text
            // argument. Each item receives the script's events, its sort index and any MoveAfter.
            // Other result types add nothing, and a failing script is logged so the remaining
            // scripts still run.
            if (this.MenuItemsScripts != null) {
                foreach (var script in this.MenuItemsScripts) {
                    try {
                        object ret = ProviderBase.Executor.Run(script.ItemGeneratorScript);
                        {
                            var holder = ret as IEnumerable<MenuItem>;
                            if (holder != null) {
                                foreach (var item in holder) {
                                    item.AddEvents(script.EventsForGeneratedItems);
                                    item.SortIndex = script.ItemGeneratorScript.SortIndex;
                                    if (script.ItemGeneratorScript.MoveAfter != null) {
                                        item.MoveAfter = script.ItemGeneratorScript.MoveAfter;
                                    }
                                    MergeMenuItems(mergedGroups, localGroups, mergedMenuItems, item);
                                }
                                // Skips the string check once the result has been handled as
                                // MenuItems.
                                continue;
                            }
                        };
                        {
                            var holder = ret as IEnumerable<string>;
                            if (holder != null) {
                                foreach (var name in holder) {
                                    MenuItem item = new MenuItem(Library, name, name, name);
                                    item.AddEvents(script.EventsForGeneratedItems);
                                    item.SortIndex = script.ItemGeneratorScript.SortIndex;
                                    if (script.ItemGeneratorScript.MoveAfter != null) {
                                        item.MoveAfter = script.ItemGeneratorScript.MoveAfter;
                                    }
                                    MergeMenuItems(mergedGroups, localGroups, mergedMenuItems, item);
                                }
                            }
                        }
                    } catch (Exception ex) {
                        ExceptionManager.LogException(new ObvolinMenuException(string.Format("Failed to build menu items from menu script {0} in {1}", script.ItemGeneratorScript.Script, Id), ex), TraceEventType.Error);
                    }
                }
            }

            // Adds the local groups that no inherited menu mentioned, together with groups created
            // by MergeMenuItems for unknown group ids.
            foreach (var group in localGroups.Values) {
                mergedGroups.Add(group.Id, group);
            }

            // With live search on, every page caption of the "main" prompt becomes a replacing
            // alphanumeric text input whose text feeds this menu's search.
            if (this.liveSearchEnabled) {
                MenuItem main = Prompt("main");
                if (main != null) {
                    foreach (MenuCaptionPage page in main.AllContents) {
                        page.PageCaption.TextInputType = "Alphanumeric";
                        page.PageCaption.TextInputInfo = new MenuSearchTextInputInfo(this);
                        page.PageCaption.TextInputReplaceExisting = true;
                        page.PageCaption.TextInputRevertToReplace = false;
                    }
                }
            }


            // Items ends up holding the sorted ungrouped items, followed by each group's children
            // sorted within that group.
            this.currentMenuItems.Clear();
            this.currentMenuItems.AddRange(Algorithms.StableSort(mergedMenuItems));

            foreach (var group in mergedGroups.Values) {
                this.currentMenuItems.AddRange(Algorithms.StableSort(group.ChildMenuItems));
            }

            this.currentGroups.Clear();
            this.currentGroups.AddRange(Algorithms.StableSort(mergedGroups.Values));

            // IsBuilt is set only after the lists are complete; from then on LookupItem stops
            // consulting LocalItems.
            this.RefreshVisibleItems();

            this.IsBuilt = true;
        }

        /// <summary>
        /// These are all the menu items defined no including any items that have been inherited from another menu
        /// </summary>
        public List<MenuItem> LocalItems {
            get { return this.localItems; }
        }

        /// <summary>
        /// These are all the menu items in this menu
        /// </summary>
        public List<MenuItem> Items {
            get {
                return this.currentMenuItems;
            }
        }

        public List<MenuItem> VisibleItems {
            get {
                return this.visibleItems;
            }
        }

        public bool LiveSearchEnabled {
            get { return this.liveSearchEnabled; }
            set { this.liveSearchEnabled = value; }
        }

        public bool LiveSearchClearIfNoResults {
            get { return this.liveSearchClearIfNoResults; }
            set { this.liveSearchClearIfNoResults = value; }
        }

        public MenuSort Sort {
            get { return this.sort; }
            set { this.sort = value; }
        }

        /// <summary>
        /// Without search text and without a group filter, the groups that have children and pass
        /// ShowMenuItem(false) come first, and their children are removed from the flat list. With
        /// a group filter, no groups are listed and only items of that group remain. With search
        /// text, every matching, shown item is listed and no groups are. Example: group "drinks"
        /// holding cola and tea, plus ungrouped "help", gives [drinks, help], or [cola, tea] with
        /// the filter "drinks".
        /// </summary>
        private void RefreshVisibleItems() {
            List<MenuItem> menuItemsUnderGroup = new List<MenuItem>();
            this.visibleItems.Clear();
            if (string.IsNullOrEmpty(this.LiveSearchFilterString)) {
                List<GroupMenuItem> visibleGroupsCurrentlyUnderGroup = new List<GroupMenuItem>();
                List<MenuItem> visibleMenuItemsUnderGroup = this.currentMenuItems.ToList();
                if (string.IsNullOrEmpty(this.GroupFilterId)) {
                    foreach (GroupMenuItem group in this.currentGroups) {
                        if (group.HasChildren && group.ShowMenuItem(false)) {
                            visibleGroupsCurrentlyUnderGroup.Add(group);
                            foreach (var child in group.ChildMenuItems) {
                                visibleMenuItemsUnderGroup.Remove(child);
                            }
                        }
                    }
                }
                foreach (MenuItem item in visibleMenuItemsUnderGroup) {
                    if (item.ShowMenuItem(this.IsTouchMenu)) {
                        if (string.IsNullOrEmpty(this.GroupFilterId) || item.GroupId == this.GroupFilterId) {
                            menuItemsUnderGroup.Add(item);
                        }
                    }
                }
                this.visibleItems.AddRange(Algorithms.StableSort(visibleGroupsCurrentlyUnderGroup));
            }
            else {
                foreach (MenuItem item in this.currentMenuItems) {
                    if (this.LiveSearchFilter.IsMatch(item.ToString())) {
                        if (item.ShowMenuItem(this.IsTouchMenu)) {
                            menuItemsUnderGroup.Add(item);
                        }
                    }
                }
            }
            // Items are ordered by the menu's Sort through MenuItemComparer and placed after any
            // groups.
            this.visibleItems.AddRange(Algorithms.StableSort(menuItemsUnderGroup, new MenuItemComparer(this.Sort)));
        }

        /// <summary>
        /// When a property id is configured, the property holds the text: get reads it, and set
        /// writes it before the regex is built from the getter's result.
        /// </summary>
        public string LiveSearchFilterString {
            get {
                if (!string.IsNullOrEmpty(this.liveSearchFilterPropertyId)) {
                    return GetPropertyString(this.liveSearchFilterPropertyId);
                }
                return this.liveSearchFilterString;
            }
            set {
                this.liveSearchFilterString = value;
                if (!string.IsNullOrEmpty(this.liveSearchFilterPropertyId)) {
                    SetProperty(liveSearchFilterPropertyId, value);
                }
                // Matches the escaped text, ignoring case, at a word boundary or between a letter
                // and a digit. Example: "5" matches "Tea 5" and "Cola5" but not "Cola25", because
                // there the 5 follows a digit.
                this.LiveSearchFilter = new Regex(@"(\b|((?<=[a-zA-Z])(?=[0-9])))" + Regex.Escape(this.LiveSearchFilterString), RegexOptions.IgnoreCase);
            }
        }

        public void ClearFilterString() {
            LiveSearchFilterString = string.Empty;
        }

        /// <summary>
        /// The check compares references, and each text assignment creates a new Regex, so every
        /// assignment triggers a refresh, even with the same text.
        /// </summary>
        private Regex LiveSearchFilter {
            get { return this.liveSearchFilter; }
            set {
                if ((this.liveSearchFilter != value)) {
                    this.liveSearchFilter = value;
                    this.OnFilterChanged();
                }
            }
        }

        /// <summary>
        /// Resets the page to 0 unless a page was saved for the current group filter id, then
        /// recomputes the visible items and notifies listeners.
        /// </summary>
        private void OnFilterChanged() {
            LastViewedMenuPage = 0;
            int lastPageInGroup;
            if (this.groupPageDictionary.TryGetValue(this.groupFilterId, out lastPageInGroup)) {
                LastViewedMenuPage = lastPageInGroup;
            }
            RefreshVisibleItems();
            this.RaiseVisibleItemsChanged();
        }

        public event EventHandler VisibleItemsChanged;
        private void RaiseVisibleItemsChanged() {
            if (this.VisibleItemsChanged != null) {
                this.VisibleItemsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// FocusedItemChanged fires only when a different item reference is assigned.
        /// </summary>
        public MenuItem FocusedItem {
            get { return this.focusedItem; }
            set {
                if ((this.focusedItem != value)) {
                    this.focusedItem = value;
                    this.OnFocusedItemChanged();
                }
            }
        }

        private void OnFocusedItemChanged() {
            if (this.FocusedItemChanged != null) {
                this.FocusedItemChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler FocusedItemChanged;

        #endregion IMenu Members

        #region IPersistMenu Members

        /// <summary>
        /// The element name is the MenuType read at load, so a menu loaded from another element
        /// name is written back under that name.
        /// </summary>
        public override void SaveXml(XmlWriter writer) {
            writer.WriteStartElement(this.MenuType);
            SaveInfo(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes only id, name and the ungrouped local items; groups, inputs, prompts, popups and
        /// inherit links are not written.
        /// </summary>
        protected void SaveInfo(XmlWriter writer) {
            writer.WriteAttributeString("id", Id);
            writer.WriteAttributeString("name", Name);

            // Children

            foreach (var item in this.localItems) {
                ((IPersistMenu)item).SaveXml(writer);
            }
        }

        /// <summary>
        /// Latch attributes are read only for the "menu" element type. The body is loaded in
        /// non-template mode, and its template ids are stored for BuildMenuTemplates.
        /// </summary>
        public override void LoadXml(XmlNode node, MenuLanguage language) {
            MenuType = node.Name;
            List<string> loadedTemplates;
            if (MenuType == MenuTypeMenu) {
                XmlNode latchableNode = node.SelectSingleNode("@latchable");

                if (latchableNode != null) {
                    // bool.TryParse sets canLatch to false when the text is not a boolean.
                    bool.TryParse(latchableNode.Value, out canLatch);
                }
                XmlNode latchNode = node.SelectSingleNode("@latch");
                if (latchNode != null) {
                    ActionParameter storedCanLatch;
                    // The latch attribute names a stored property; a boolean value makes it the
                    // binding and turns latching on whatever latchable said, while a missing or
                    // non-boolean property throws.
                    if (TryGetProperty(latchNode.Value, out storedCanLatch)) {
                        if (storedCanLatch.Value is bool) {
                            this.LatchBinding = storedCanLatch;
                            this.canLatch = true;
                        } else {
                            throw new ObvolinMenuException(string.Format("The latch binding '{0}' in menu '{1}' must be of boolean data type.", latchNode.Value, Id));
                        }
                    } else {
                        throw new ObvolinMenuException(string.Format("Unable to find latch binding '{0}' in menu '{1}'.", latchNode.Value, Id));
                    }
                }
            }
            LoadBody(Id, node, language, false, out loadedTemplates);
            this.templates.AddRange(loadedTemplates);
        }

        /// <summary>
        /// Shared by LoadXml (template false) and BuildMenuTemplates (template true). In template
        /// mode the inputs, prompts, popups and id'd items already present are kept; in normal mode
        /// prompts and popups overwrite and duplicate input ids throw.
        /// </summary>
        private void LoadBody(string menuId, XmlNode node, MenuLanguage language, bool template, out List<string> loadedTemplates) {
            GroupMenuItem newGroup;
            loadedTemplates = new List<string>();
            XmlNode lsEnabled = node.SelectSingleNode("@liveSearchEnabled");

            if (lsEnabled != null) {
                bool.TryParse(lsEnabled.Value, out liveSearchEnabled);
            }

            XmlNode lsFp = node.SelectSingleNode("@liveSearchPropertyId");

            if (lsFp != null) {
                this.liveSearchFilterPropertyId = lsFp.Value;
            }

            XmlNode lsClear = node.SelectSingleNode("@liveSearchClearIfNoResults");

            if (lsClear != null) {
                bool.TryParse(lsClear.Value, out liveSearchClearIfNoResults);
            }

            XmlNode sortNode = node.SelectSingleNode("@sort");

            if (sortNode != null) {
                // Enum.Parse throws for a name that MenuSort does not define.
                this.Sort = (MenuSort)Enum.Parse(typeof(MenuSort), sortNode.Value);
            }

            // The name may come from an attribute or from a child name element, and is translated
            // with the given language.
            XmlNode nameNode = node.SelectSingleNode("@name | name/text()");
            if (nameNode != null) {
                Name = MenuLanguage.Translate(nameNode.Value, language);
            }

            pluginManager.LoadMenu(this, node, language);

            XmlNode touchMenuNode = node.SelectSingleNode("@touchMenu");
            if (touchMenuNode != null) {
                bool.TryParse(touchMenuNode.Value, out this.touchMenu);
            }


            // Starts from the existing local groups, so a template load can extend the groups that
            // the menu's own definition created.
            var mergedGroupsList = this.localGroups.ToList();

            foreach (XmlNode groupNode in node.SelectNodes("group")) {
                if (groupNode.Attributes.GetNamedItem("id") != null) {
                    // A group element without an id attribute is skipped together with the items
                    // it contains.
                    newGroup = new GroupMenuItem(groupNode, language, Library, pluginManager);
                    var existingGroup = mergedGroupsList.FirstOrDefault((group) => group.Id == newGroup.Id);
                    if (existingGroup != null) {
                        // An existing group keeps its object and its children; only a non-empty
                        // caption from the new element replaces its caption and sort index.
                        if (newGroup.Caption != null && !string.IsNullOrEmpty(newGroup.Caption.Caption)) {
                            existingGroup.Caption = newGroup.Caption;
                            existingGroup.SortIndex = newGroup.SortIndex;
                        }
                    } else {
                        mergedGroupsList.Add(newGroup);
                    }
                    // Items are placed by group id, so they land in the existing group object when
                    // there is one.
                    LoadMenuItems(groupNode, language, newGroup.Id, mergedGroupsList, template);
                }
            }
            LoadMenuItems(node, language, String.Empty, mergedGroupsList, template);
            // AddGroupToLocal removes any entry with the same id and appends, so local group order
            // follows this list.
            foreach (var group in mergedGroupsList) {
                this.AddGroupToLocal(group);
            }

            LoadMenuItemsScript(node, language);
            LoadInputs(node, template);

            LoadPrompts(node, language, template);
            LoadMenuPopups(node, template);

            // Every inherit link gets an inheritMerge entry, defaulting to false, which the
            // indexer reads in LookupInputs.
            foreach (XmlNode inherits in node.SelectNodes("inherit/menuLink")) {
                XmlNode idOfMenuToInherit = inherits.SelectSingleNode("@id");
                if (idOfMenuToInherit != null) {
                    if (idOfMenuToInherit.Value == null) {
                        throw new ObvolinMenuException(string.Format("The id of an inherited menu for {0} was blank!", Name));
                    }
                    this.inherits.Add(idOfMenuToInherit.Value);
                    XmlNode mergeAttr = inherits.SelectSingleNode("@merge");
                    bool merge = false;
                    if (mergeAttr != null) {
                        bool.TryParse(mergeAttr.Value, out merge);
                    }
                    this.inheritMerge[idOfMenuToInherit.Value] = merge;
                }
            }

            // Template ids are returned through the out list for the caller to store or process.
            foreach (XmlNode templates in node.SelectNodes("inherit/template")) {
                XmlNode templateToInherit = templates.SelectSingleNode("@id");
                if (templateToInherit != null) {
                    if (templateToInherit.Value == null) {
                        throw new ObvolinMenuException(string.Format("The id of an inherited menu for {0} was blank!", Name));
                    }
                    loadedTemplates.Add(templateToInherit.Value);
                }
            }
            // Runs after the menu-specific parsing, and plugins are notified last, once the whole
            // body is loaded.
            base.LoadXml(node, language);
            pluginManager.NotifyMenuLoaded(this, node);
        }

        /// <summary>
        /// Prompts without an id attribute are ignored; each one is stored under its attribute id.
        /// </summary>
        private void LoadPrompts(XmlNode node, MenuLanguage language, bool template) {
            MenuItem prompt;
            {
                foreach (XmlNode promptNode in node.SelectNodes("prompts/prompt")) {
                    if (promptNode.Attributes.GetNamedItem("id") != null) {
                        prompt = new Prompt(Library, pluginManager);
                        ((IPersistMenu)prompt).LoadXml(promptNode, language);
                        String promptId = (promptNode.Attributes.GetNamedItem("id")).Value;
                        AddPrompt(promptId, prompt, template);
                    }
                }
            }
        }

        /// <summary>
        /// A composite input and all of its children are registered, each under its own id.
        /// </summary>
        private void LoadInputs(XmlNode node, bool template) {
            MenuInput newInput;
            {
                foreach (XmlNode inputNode in node.SelectNodes("input")) {
                    newInput = new MenuInput(Library, this);
                    ((IPersistMenu)newInput).LoadXml(inputNode, null);
                    var compositeChild = newInput.GetInputAndAllChildren();
                    foreach (var child in compositeChild) {
                        this.AddInput(child, template);
                    }
                }
            }
        }

        /// <summary>
        /// Plain menu items, direct or under menuItems, are added before popup items.
        /// </summary>
        private void LoadMenuItems(XmlNode node, MenuLanguage language, string groupId, List<GroupMenuItem> existingGroups, bool template) {
            MenuItem newItem;
            {
                foreach (XmlNode menuItemNode in node.SelectNodes("menuItem | menuItems/menuItem")) {
                    newItem = new MenuItem(menuItemNode, groupId, language, Library, pluginManager);
                    AddMenuItem(newItem, existingGroups, template);
                }
            }
            {
                foreach (XmlNode menuItemNode in node.SelectNodes("popUpMenuItem")) {
                    newItem = new PopUpMenuItem(menuItemNode, groupId, language, Library, pluginManager);
                    AddMenuItem(newItem, existingGroups, template);
                }
            }
        }

        /// <summary>
        /// Appends to any scripts loaded earlier, including those from a previous LoadBody call.
        /// MoveAfter and SortIndex are read from the first menuItems node for every script. When a
        /// script executor is present, the function must exist and return strings or MenuItems, or
        /// loading fails.
        /// </summary>
        private void LoadMenuItemsScript(XmlNode node, MenuLanguage language) {
            this.MenuItemsScripts = this.MenuItemsScripts ?? new List<MenuItemsScript>();
            foreach (XmlNode itemsNode in node.SelectNodes("menuItems")) {
                MenuItemsScript script = new MenuItemsScript();
                foreach (XmlNode scriptNode in itemsNode.SelectNodes("text()")) {
                    if (scriptNode != null) {
                        MenuEvent item = new MenuEvent();
                        try {
                            item.MoveAfter = LoadAfterAttribute(node.SelectSingleNode("menuItems"));
                            item.SortIndex = LoadSortIndexAttribute(node.SelectSingleNode("menuItems"));
                            item.Script = scriptNode.Value.Trim();
                            script.ItemGeneratorScript = item;
                            this.MenuItemsScripts.Add(script);

                            if (ProviderBase.Executor != null) {
                                var script1 = ProviderBase.Executor.GetScript(item.FunctionId);
                                if (script1 == null) {
                                    throw new ObvolinMenuException(string.Format("The menu function {0} does not exist. This is needed to generate the menu items!", item.FunctionId));
                                }
                                if (script1.Callback != null) {
                                    // The check uses assignability, so a callback that returns
                                    // List<string> or string[] passes, as does one that returns a
                                    // list of MenuItems.
                                    Type returnType = script1.Callback.Method.ReturnType;
                                    if (!typeof(IEnumerable<string>).IsAssignableFrom(returnType) &&
                                       !typeof(IEnumerable<MenuItem>).IsAssignableFrom(returnType)) {
                                        throw new ObvolinMenuException("The menu items function is the wrong type. It must be a delegate of type MenuItemsHandler or MenuItemsListHandler.");
                                    }
                                }
                            }
                            foreach (XmlNode eventNode in itemsNode.SelectNodes("events/event")) {
                                MenuEvent menuEvent = new MenuEvent();
                                menuEvent.LoadXml(eventNode, language);
                                script.EventsForGeneratedItems.Add(menuEvent);
                            }
                        }
                        catch {
                            // The event under construction is disposed, and the original exception
                            // is rethrown with its stack.
                            item.Dispose();
                            throw;
                        }
                    }
                }
            }
        }

        private void LoadMenuPopups(XmlNode node, bool template) {
            MenuPopup newPopup;
            {
                foreach (XmlNode popupNode in node.SelectNodes("menuPopup")) {
                    newPopup = new MenuPopup(popupNode);
                    AddPopup(newPopup, template);
                }
            }
        }

        /// <summary>
        /// In normal mode a popup with the same id is replaced; in template mode the existing one
        /// is kept.
        /// </summary>
        public void AddPopup(MenuPopup newPopup, bool template) {
            if (!template) {
                this.popups[newPopup.Id] = newPopup;
            }
            else {
                if (!this.popups.ContainsKey(newPopup.Id)) {
                    this.popups[newPopup.Id] = newPopup;
                }
            }
        }

        /// <summary>
        /// Saves the current page under the old group id before switching. Example: on page 3 with
        /// no filter, setting "drinks" stores 3 under the empty id and then restores the page saved
        /// for "drinks", or 0 if there is none.
        /// </summary>
        public string GroupFilterId {
            get { return this.groupFilterId; }
            set {
                if (this.groupFilterId != value) {
                    this.groupPageDictionary[this.GroupFilterId] = lastViewedPage;
                    this.groupFilterId = value;
                    this.OnFilterChanged();
                }
            }
        }

        /// <summary>
        /// These are all the groups defined in this menu, NOT including groups from inherited menus
        /// </summary>
        public List<GroupMenuItem> LocalGroups {
            get {
                return new List<GroupMenuItem>(this.localGroups);
            }
        }

        /// <summary>
        /// These are all the groups in the menu INCLUDING an inherited groups from other menus
        /// </summary>
        public List<GroupMenuItem> Groups {
            get {
                return this.currentGroups;
            }
        }

        /// <summary>
        /// Replacing by id keeps one local group per id, which the ToDictionary call in Build
        /// relies on.
        /// </summary>
        public void AddGroupToLocal(GroupMenuItem newGroup) {
            GroupMenuItem lastGroup = this.localGroups.FirstOrDefault(item => item.Id == newGroup.Id);
            if (lastGroup != null) {
                this.localGroups.Remove(lastGroup); 
            }
            this.localGroups.Add(newGroup);
        }

        /// <summary>
        /// Grouped items go into the group with that id in existingGroups, and a new group is
        /// appended to that list when none exists. These groups become local only when they are
        /// later passed to AddGroupToLocal, as LoadBody does. In template mode items whose id is
        /// already present are skipped; ungrouped items without an id are always added.
        /// </summary>
        public void AddMenuItem(MenuItem newItem, List<GroupMenuItem> existingGroups, bool template) {
            if (!string.IsNullOrEmpty(newItem.GroupId)) {
                GroupMenuItem group = existingGroups.FirstOrDefault((grp) => grp.Id == newItem.GroupId);
                if (group == null) {
                    group = new GroupMenuItem();
                    group.Id = newItem.GroupId;
                    existingGroups.Add(group);
                }
                if (!template) {
                    group.ChildMenuItems.Add(newItem);
                }
                else {
                    if (!group.ChildMenuItems.Any((item) => item.Id == newItem.Id)) {
                        group.ChildMenuItems.Add(newItem);
                    }
                }
            }
            else {
                if (!template) {
                    this.localItems.Add(newItem);
                }
                else {
                    if (string.IsNullOrEmpty(newItem.Id) || !this.localItems.Any((item) => item.Id == newItem.Id)) {
                        this.localItems.Add(newItem);
                    }
                }

            }
        }

        /// <summary>
        /// In normal mode a prompt with the same id is replaced; in template mode the existing one
        /// is kept.
        /// </summary>
        public void AddPrompt(string promptId, MenuItem newItem, bool template) {
            if (!template) {
                this.prompts[promptId] = newItem;
            }
            else {
                if (!this.prompts.ContainsKey(promptId)) {
                    this.prompts[promptId] = newItem;
                }
            }
        }

        /// <summary>
        /// Cache for Inputs, filled on the first read.
        /// </summary>
        List<MenuInput> allInputs;

        /// <summary>
        /// This is all the inputs from this menu, not including any inherited from other menus.
        /// </summary>
        internal List<MenuInput> LocalInputs {
            get { return new List<MenuInput>(this.inputs.Values); }
        }

        /// <summary>
        /// All the inputs inluding any inherided
        /// </summary>
        public List<MenuInput> Inputs {
            get {
                if (allInputs == null) {
                    allInputs = new List<MenuInput>(this.inputs.Values);
                    foreach (Menu menu in this.InheritedMenus) {
                        allInputs.AddRange(menu.Inputs);
                    }
                }
                return allInputs;
            }
        }

        /// <summary>
        /// Checks local prompts first, then each inherited menu depth-first in inherit order;
        /// returns null when none matches.
        /// </summary>
        public MenuItem Prompt(string id) {
            MenuItem prompt = null;
            if (this.prompts.ContainsKey(id)) {
                return this.prompts[id];
            }
            foreach (IMenu inheritedMenu in this.InheritedMenus) {
                prompt = ((Menu)inheritedMenu).Prompt(id);
                if (prompt != null) {
                    return prompt;
                }
            }
            return prompt;
        }

        public bool LookupPrompt(string id, out MenuItem prompt) {
            prompt = this.Prompt(id);
            return prompt != null;
        }

        Dictionary<String, MenuItem> mergedPrompts;

        /// <summary>
        /// Prompts are keyed by the prompt's own Id, and inherited prompts only fill ids not
        /// already present; each read returns a new list built from the cache.
        /// </summary>
        public List<MenuItem> Prompts {
            get {
                if (mergedPrompts == null) {
                    mergedPrompts = new Dictionary<String, MenuItem>();
                    foreach (MenuItem prompt in this.prompts.Values) {
                        mergedPrompts.Add(prompt.Id, prompt);
                    }
                    foreach (IMenu inheritedMenu in this.InheritedMenus) {
                        foreach (MenuItem prompt in ((Menu)inheritedMenu).Prompts) {
                            if (!mergedPrompts.ContainsKey(prompt.Id)) {
                                mergedPrompts.Add(prompt.Id, prompt);
                            }
                        }
                    }
                }
                return new List<MenuItem>(mergedPrompts.Values);
            }
        }

        /// <summary>
        /// Searches local popups, then inherited menus recursively; popup is left null when the
        /// lookup fails.
        /// </summary>
        public bool LookupPopup(string id, out MenuPopup popup) {
            if (this.popups.TryGetValue(id, out popup)) {
                return true;
            }
            foreach (IMenu menu in this.InheritedMenus) {
                if (((Menu)menu).LookupPopup(id, out popup)) {
                    return true;
                }
            }
            return false;
        }

        public event EventHandler RefreshDisplay;
        public void Refresh() {
            if (this.RefreshDisplay != null) {
                this.RefreshDisplay(this, EventArgs.Empty);
            }
        }
        #endregion IPersistMenu Members

        /// <summary>
        /// The queue lists matches nearest first: this menu's match, then matches from inherited
        /// menus in inherit order.
        /// </summary>
        public IEnumerable<MenuInput> LookupInputs(string id, string inputType) {
            Queue<MenuInput> inputList = new Queue<MenuInput>();
            this.LookupInputs(id, inputType, inputList);

            return inputList;
        }

        /// <summary>
        /// An All override stops at this menu's match. A None override lists the match but does not
        /// count it as found, so inherited menus are still searched. Otherwise, inherited menus are
        /// searched until one reports a match, except that merge-flagged menus are always searched.
        /// Example: a local match with Inherited, then A (no merge) and B (merge) gives the local
        /// match plus B's matches; A is skipped.
        /// </summary>
        private bool LookupInputs(string id, string inputType, Queue<MenuInput> inputList) {
            bool found = false;

            OverrideInput overrides = OverrideInput.Inherited;
            MenuInput match = FindInput(id, inputType);
            if (match != null) {
                inputList.Enqueue(match);
                overrides = match.Overrides;
                if (overrides != OverrideInput.None) {
                    found = true;
                }
            }
            if (overrides != OverrideInput.All) {
                foreach (var inheirtId in this.inherits) {
                    Menu inherit = (Menu)Library.Items(inheirtId);
                    if (inherit != null) {
                        if (inheritMerge[inheirtId] || !found) {
                            if (inheritMerge[inheirtId] && overrides == OverrideInput.None) {
                                inherit.LookupInputs(id, inputType, inputList);
                            }
                            else {
                                found = found | inherit.LookupInputs(id, inputType, inputList);
                            }
                        }
                    }
                }
            }
            return found;
        }


        /// <summary>
        /// Captures everything before the last dot. Example: "order.line.qty" gives "order.line";
        /// an id without a dot does not match.
        /// </summary>
        static readonly Regex inputIdRegex = new Regex(@"^(.+)\.[^\.]+$");

        /// <summary>
        /// A cached null means an earlier search found nothing, and it is returned without
        /// searching again.
        /// </summary>
        private MenuInput FindInput(string id, string type) {
            string key = MenuInput.JoinCompositeId(id, type);
            if (this.inputMatchCache.ContainsKey(key)) {
                return this.inputMatchCache[key];
            }
            MenuInput match = FindInputNotInCache(id, type);
            this.inputMatchCache[key] = match;
            return match;
        }

        /// <summary>
        /// Tries the composite id-and-type key first, then the bare id, then the parent id with its
        /// last dot segment removed, through the cache. Example: "order.line.qty" falls back to
        /// "order.line" and then "order", which ends the search with null.
        /// </summary>
        private MenuInput FindInputNotInCache(string inputId, string inputType) {
            string key = MenuInput.JoinCompositeId(inputId, inputType);
            if (this.inputs.ContainsKey(key)) {
                return this.inputs[key];
            }
            if (this.inputs.ContainsKey(inputId)) {
                return this.inputs[inputId];
            }
            Match match = inputIdRegex.Match(inputId);
            if (match.Success) {
                return FindInput(match.Groups[1].Value, inputType);
            }
            return null;
        }

        bool canLatch;

        public bool CanLatch {
            get {
                return this.canLatch;
            }
        }
        /// <summary>
        /// Moving the ValueChanged handler keeps LatchStateChanged tied only to the current
        /// binding.
        /// </summary>
        public ActionParameter LatchBinding {
            get { return this.latchBinding; }
            set {
                if (value == null) {
                    throw new ArgumentException("You can not set a latch binding to null!");
                }
                this.latchBinding.ValueChanged -= latchBinding_ValueChanged;
                this.latchBinding = value;
                this.latchBinding.ValueChanged += latchBinding_ValueChanged;
            }
        }
        void latchBinding_ValueChanged(object sender, EventArgs e) {
            if (LatchStateChanged != null) {
                this.LatchStateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The getter casts the binding value to bool; LoadXml accepts only a boolean property as
        /// the binding.
        /// </summary>
        public bool Latched {
            get {
                return (bool)this.latchBinding.Value;
            }
            set {
                // Writes only when latching is allowed and the value differs; listeners hear of it
                // through the binding's ValueChanged subscription.
                if (CanLatch && (bool)this.latchBinding.Value != value) {
                    this.latchBinding.Value = value;
                }
            }
        }

        public event EventHandler LatchStateChanged;

        public override string ToString() {
            return Id + " - " + Name;
        }

        int lastViewedPage;

        public int LastViewedMenuPage {
            get { return this.lastViewedPage; }
            set { this.lastViewedPage = value; }
        }

        /// <summary>
        /// Iterates by index because nested template ids are appended during the loop and must be
        /// processed too; loadedTemplates stops a repeated or cyclic id from loading twice. An id
        /// that resolves to something other than a TemplateMenu is skipped, while an unknown id
        /// throws.
        /// </summary>
        public void BuildMenuTemplates(LanguageLibrary languageLibrary) {
            List<string> loadedTemplates = new List<string>();

            for (var i = 0; i < this.templates.Count; ++i) {
                var templateId = this.templates[i];
                if (!loadedTemplates.Contains(templateId)) {
                    IMenu template;
                    if (Library.Templates.TryGetValue(templateId, out template)) {
                        TemplateMenu templateMenu = template as TemplateMenu;
                        if (templateMenu != null) {
                            string id = this.Id;
                            string name = this.Name;

                            // Each template body is translated with the language registered under
                            // the template's id.
                            MenuLanguage menuLanguage = languageLibrary.Lookup(templateId);

                            List<string> templates;
                            this.LoadBody(templateId, templateMenu.TemplateNode, menuLanguage, true, out templates);
                            loadedTemplates.Add(templateId);
                            if (templates.Count > 0) {
                                this.templates.AddRange(templates);
                            }
                            // Loading the template body can overwrite this menu's Name and passes
                            // the template node through base.LoadXml, so Id and Name are saved
                            // beforehand and restored here.
                            this.Id = id;
                            this.Name = name;
                        }
                    } else {
                        throw new ObvolinMenuException(string.Format("The referenced template {0} does not exists", templateId));
                    }
                }
            }
        }

        bool touchMenu;

        public bool IsTouchMenu {
            get { return this.touchMenu; }
        }

        public Dictionary<Type, IMenuExtension> Extensions {
            get { return extensions; }
            private set { extensions = value; }
        }

        /// <summary>
        /// When live search is on, set to clear on no results, and the current text shows nothing,
        /// entering the menu starts unfiltered. Then extensions and inherited menus are entered,
        /// and every current item's visibility events are subscribed.
        /// </summary>
        public override void OnEnteringMenu() {
            base.OnEnteringMenu();
            if (LiveSearchEnabled && LiveSearchClearIfNoResults && !string.IsNullOrEmpty(LiveSearchFilterString) && !VisibleItems.Any()) {
                ClearFilterString();
            }
            foreach (IMenuExtension extension in this.Extensions.Values) {
                extension.OnEnteringMenu();
            }
            foreach (IMenu menu in this.InheritedMenus) {
                ((Menu)menu).OnEnteringMenu();
            }
            foreach (var item in Items) {
                MenuProperty menuProperty = item.ContextProperty as MenuProperty;
                if (menuProperty != null) {
                    menuProperty.VisibilityChanged += ItemContextProperty_VisibilityChanged;
                }
                item.ItemVisibilityChanged += ItemVisibilityChanged;
            }
        }

        /// <summary>
        /// Mirrors OnEnteringMenu, unsubscribing the handlers from the items in Items at the time
        /// of leaving.
        /// </summary>
        public override void OnLeavingMenu() {
            base.OnLeavingMenu();
            foreach (IMenuExtension extension in this.Extensions.Values) {
                extension.OnLeavingMenu();
            }
            foreach (IMenu menu in this.InheritedMenus) {
                ((Menu)menu).OnLeavingMenu();
            }
            foreach (MenuItem item in Items) {
                MenuProperty menuProperty = item.ContextProperty as MenuProperty;
                if (menuProperty != null) {
                    menuProperty.VisibilityChanged -= ItemContextProperty_VisibilityChanged;
                }
                item.ItemVisibilityChanged -= ItemVisibilityChanged;
            }
        }

        private void ItemVisibilityChanged(object sender, EventArgs args) {
            QueueVisibleItemRefresh();
        }

        private void ItemContextProperty_VisibilityChanged(object sender, EventArgs args) {
            QueueVisibleItemRefresh();
        }

        /// <summary>
        /// Both visibility handlers hand the refresh and notification to the work queue under the
        /// key 1; the queued action pauses 20 milliseconds after raising VisibleItemsChanged.
        /// </summary>
        private void QueueVisibleItemRefresh() {
            this.propertyVisibilityWorkQueue.UniqueInvoke(1, new Action(() => {
                this.RefreshVisibleItems();
                this.RaiseVisibleItemsChanged();
                System.Threading.Thread.Sleep(20);
            }));
        }
    }
}
