/*
 * Gives a menu item a set of named pages; the current page supplies extra events, child links and
 * the move after selection. The current page id comes from a page script when one is set,
 * otherwise from the stored id, and names without a match fall back to an Else page. A page can
 * also follow a bound property, changing with it between OnEnteringMenu and OnLeavingMenu.
 * Selecting the item can step that property through a bool, an enum or a listed set of values,
 * limited by an option filter. Page changes inside nested pages are raised again as this item's
 * PageChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;

namespace Weltezo.Menus
{
    /// <summary>
    /// Base class for all menu items that have options
    /// </summary>
    public abstract class PagedActionMenuBase : ActionMenuBase, IPersistMenu
    {
        /// <summary>
        /// Page id used when the XML names no page; the Page setter accepts it even when no such
        /// page exists.
        /// </summary>
        public const string DefaultPage = "default";
        /// <summary>
        /// Stored page id; the Page getter returns the id computed by DynamicGetCurrentPageId
        /// instead, which falls back to this value.
        /// </summary>
        private string currentPage;
        private Dictionary<string, ActionMenuItemPage> pages = new Dictionary<string, ActionMenuItemPage>();

        private MenuPropertyLink optionPropertyName;
        /// <summary>
        /// Empty means every option passes ParseOptionFilter.
        /// </summary>
        private string optionPropertyFilter = string.Empty;
        private bool pageBoundToProperty = false;
        private bool toggleProperty = false;
        private MenuPropertyLink contextPropertyLink;
        /// <summary>
        /// The last non-empty parameter set passed to DynamicGetCurrentPageId, reused when it is
        /// called with none.
        /// </summary>
        private ActionParameter[] cachedPageParameters = new ActionParameter[0];
        private MenuEvent pageScript;

        /// <summary>
        /// Kept so OnLeavingMenu can remove the same delegate that OnEnteringMenu added.
        /// </summary>
        protected EventHandler pagePropertyUpdater;
        private EventHandler<PageChangedEventArgs> childPageChangedCallback;



        public PagedActionMenuBase()
        {
            CreateHandlers();
        }

        internal PagedActionMenuBase(MenuLibrary library) : base(library)
        {
            CreateHandlers();
        }

        /// <summary>
        /// Create the event handlers for this class
        /// </summary>
        private void CreateHandlers()
        {
            // One delegate instance is shared by every child page, so a child's PageChanged is
            // raised again as this item's PageChanged.
            childPageChangedCallback = new EventHandler<PageChangedEventArgs>((_, eventArgs) =>
            {
                OnPageChanged(eventArgs);
            });
        }

        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            // True only for a Nullable whose underlying type is bool or an enum.
            bool isTypeNullableBoolOrEnum(Type t) {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) {
                    Type[] argTypes = t.GetGenericArguments();
                    if(argTypes != null && argTypes.Length==1) {
                        return argTypes[0].IsAssignableFrom(typeof(bool)) || argTypes[0].IsEnum;
                    }
                }
                return false;
            }
            if (node.Attributes.GetNamedItem("id") != null)
            {
                Id = node.Attributes.GetNamedItem("id").Value;
            }
            // Pages from an earlier load are dropped before the page children are read; a page
            // element without an id attribute is skipped.
            ClearAllPages();

            // Build up the page collection
            foreach (XmlNode page in node.SelectNodes("page"))
            {
                XmlNode pageIdNode = page.SelectSingleNode("@id");
                if (pageIdNode != null)
                {
                    LoadPage(pageIdNode.Value, page, language);
                }

            }

            // Check for the contextProperty attribute
            XmlNode contextPropertyNode = node.SelectSingleNode("@contextProperty");
            if (contextPropertyNode != null)
            {
                contextPropertyLink = new MenuPropertyLink(contextPropertyNode.Value);
                if (!PropertyExists(contextPropertyLink.PropertyId))
                {
                    throw new ObvolinMenuException($"Error in menu XML, optionProperty {contextPropertyLink?.ToString()} does not exist");
                }
            }

            // Toggling is tracked in this local value for the rest of the load and copied to
            // ToggleProperty once the binding is read.
            bool toggleProperty = false;
            // The union returns the first of the three attributes found, so only one binding kind
            // is used.
            XmlNode optionPropertyNode = node.SelectSingleNode("@optionProperty|@pageProperty|@toggleProperty");
            XmlNode optionFilterNode = node.SelectSingleNode("@optionFilter|@pageFilter|@toggleFilter");
            XmlNode optionListNode = node.SelectSingleNode("@optionList");
            PageBoundToProperty = false; 
            if (optionPropertyNode != null)
            {
                var property = new MenuPropertyLink(optionPropertyNode.Value);
                if (!PropertyExists(property.PropertyId))
                {
                    throw new ObvolinMenuException("Error in menu XML, optionProperty " + property + " does not exist");
                }

                // optionProperty both binds the page to the property and toggles it, pageProperty
                // only binds the page, and toggleProperty only toggles.
                if (optionPropertyNode.Name == "optionProperty")
                {
                    PageBoundToProperty = true;
                    toggleProperty = true;
                } else if (optionPropertyNode.Name == "pageProperty")
                {
                    PageBoundToProperty = true;
                } else if (optionPropertyNode.Name == "toggleProperty")
                {
                    toggleProperty = true;
                }

                // The value type stays null when the property has no ActionParameter, and the
                // bool-or-enum check below is then skipped. An optionList also lifts that check,
                // because values then come from the list.
                Type valueType = null;
                ActionParameter actionParameter = GetProperty(property);
                if (actionParameter != null)
                {
                    valueType = actionParameter.GetValueType();
                }
                
                // Check we are toggling a bool, Nullable bool or enum
                if (toggleProperty && valueType != null &&
                    !valueType.IsAssignableFrom(typeof(bool)) && !valueType.IsEnum && !isTypeNullableBoolOrEnum(valueType) && optionListNode == null)
                {
                    throw new ObvolinMenuException("Toggle property " + property + " is neither bool nor enum");
                }

                OptionBoundPropertyName = property;
                ToggleProperty = toggleProperty;
                if(optionFilterNode != null)
                {
                    OptionBoundPropertyFilter = optionFilterNode.Value;
                }
                if (optionListNode != null)
                {
                    OptionBoundValueListProperty = optionListNode.Value;
                }
                // Toggling holds the menu in place after selection and adds an OnSelect script.
                // The script calls TogglePageProperty with this item's Id when one is set, and
                // ToggleProperty otherwise.
                if (toggleProperty)
                {
                    MoveAfter = MenuMove.hold;
                    var toggleEvent = new MenuEvent(Library);
                    toggleEvent.EventTrigger = MenuEventTypes.OnSelect;
                    if (string.IsNullOrEmpty(Id))
                    {
                        toggleEvent.Script = $"Menu.OptionItem.ToggleProperty(SelectedMenuItem)";
                    }
                    else
                    {
                        toggleEvent.Script = $"Menu.OptionItem.TogglePageProperty(SelectedMenuItem,\"{Id}\")";
                    }
                    base.Events.Add(toggleEvent);
                }
                if (PageBoundToProperty)
                {
                    // Sets the starting page from the property's current value.
                    SetOptionPage();
                }
            }

            XmlNode pageActionNode = node.SelectSingleNode("@pageAction");
            if (pageActionNode != null)
            {
                // The script result becomes the page id in DynamicGetCurrentPageId.
                PageScript = new MenuEvent(Library);
                PageScript.Script = pageActionNode.Value;
            }

            if (!PageBoundToProperty)
            {
                // Without a property binding, the page comes from the page attribute, or
                // DefaultPage when it is absent.
                PageChangedEventArgs pageChangedArgs = new PageChangedEventArgs();
                pageChangedArgs.OldPage = CurrentPage;
                if (node.Attributes.GetNamedItem("page") != null)
                {
                    Page = node.Attributes.GetNamedItem("page").Value;
                } else
                {
                    Page = DefaultPage;
                }
                pageChangedArgs.NewPage = CurrentPage;
                // Compares page objects, not ids, and raises PageChanged when the resolved page is
                // unchanged; the Page setter raises it separately when the id changes.
                if(pageChangedArgs.NewPage == pageChangedArgs.OldPage)
                {
                    OnPageChanged(pageChangedArgs);
                }
            }
            if(!toggleProperty) // If the property binding has already set MoveAfter
            {
                MoveAfter = DefaultMenuMove();
            }
            // The base load runs last, after pages, bindings and the toggle event are in place.
            base.LoadXml(node, language);
        }

        /// <summary>
        /// Applies the toggle event and the page binding from the current ToggleProperty and
        /// PageBoundToProperty values, the same steps LoadXml takes after reading the attributes.
        /// </summary>
        public void Build()
        {
            if (ToggleProperty)
            {
                MoveAfter = MenuMove.hold;
                var toggleEvent = new MenuEvent(Library);
                toggleEvent.EventTrigger = MenuEventTypes.OnSelect;
                if (string.IsNullOrEmpty(Id))
                {
                    toggleEvent.Script = $"Menu.OptionItem.ToggleProperty(SelectedMenuItem)";
                }
                else
                {
                    toggleEvent.Script = $"Menu.OptionItem.TogglePageProperty(SelectedMenuItem,\"{Id}\")";
                }
                base.Events.Add(toggleEvent);
            }
            if (PageBoundToProperty)
            {
                SetOptionPage();
            }
        }

        /// <summary>
        /// Null leaves MoveAfter unset when LoadXml is not toggling; subclasses return their own
        /// default.
        /// </summary>
        protected virtual MenuMove? DefaultMenuMove()
        {
            return null;
        }


        protected virtual void LoadPage(string pageName, XmlNode node, MenuLanguage language)
        {
            // SetPage replaces any page already stored under this name.
            SetPage(pageName, new ActionMenuItemPage(node, Library));
        }
        public void LoadDefaultPage(XmlNode node, MenuLanguage language)
        {
            LoadPage(DefaultPage, node, language);
        }

        public virtual string Page {
            get {
                // Reading Page can run the page script and, through the setter, raise PageChanged.
                return DynamicGetCurrentPageId();
            }
            set 
            {
                // OldPage and NewPage are resolved with GetPage, so either can be the Else page or
                // null. The id is stored before the check, and the check lets DefaultPage and an
                // empty id through even when no page of that name exists.
                if (currentPage != value)
                {
                    PageChangedEventArgs args = new PageChangedEventArgs();
                    args.OldPage = GetPage(currentPage);
                    currentPage = value;
                    ActionMenuItemPage page = GetPage(currentPage);
                    if (page == null && value != DefaultPage && !string.IsNullOrEmpty(value))
                    {
                        throw new ObvolinMenuException($"The page {value} does not exist on menu item id={Id}. Failed to change the page.");
                    }
                    args.NewPage = page;
                    OnPageChanged(args);
                }
            }
        }

        public event EventHandler<PageChangedEventArgs> PageChanged;
        protected virtual void OnPageChanged(PageChangedEventArgs eventArgs)
        {
            PageChanged?.Invoke(this, eventArgs);
        }
        public ActionMenuItemPage CurrentPage
        {
            get 
            {
                ActionMenuItemPage localPage = DynamicGetCurrentPage();
                // When the local page has a valid current page of its own, the lookup descends
                // into it. This repeats through nested pages until one has no valid page.
                if (localPage == null || !localPage.CurrentPageIsValid)
                {
                    return localPage;
                }
                else
                {
                    return localPage.CurrentPage;
                }
            }
        }

        public ActionMenuItemPage LocalPage
        {
            get
            {
                return DynamicGetCurrentPage();
            }
        }

        public virtual ActionMenuItemPage GetPage(string pageName)
        {
            // A null or unknown name falls back to the page named Else, and to null when there is
            // none.
            if (pageName != null && pages.TryGetValue(pageName, out var page))
            {
                return page;
            } else
            {
                ActionMenuItemPage elsePage = null;
                pages.TryGetValue("Else", out elsePage);
                return elsePage;
            }
        }

        protected virtual void SetPage(string pageName, ActionMenuItemPage page)
        {
            pages[pageName] = page;
            page.PageChanged += childPageChangedCallback;
        }

        public virtual void AddPage(string pageName, ActionMenuItemPage page)
        {
            // Unlike SetPage, Dictionary.Add throws ArgumentException when the name is already
            // used.
            pages.Add(pageName, page);
            page.PageChanged += childPageChangedCallback;
        }

        private void ClearAllPages() 
        {
            pages.Clear();
        }

        public virtual bool PageExists(string pageName, bool exact = false)
        {
            // With exact false, the Else page counts as a match for any name.
            return pages.ContainsKey(pageName) || (!exact && pages.ContainsKey("Else"));
        }
        public virtual bool PageValid(string pageName)
        {
            return GetPage(pageName) != null;
        }
        public virtual bool CurrentPageIsValid {
            get {
                // Reads Page, so the page script may run.
                string page = Page;
                if (page != null && PageExists(page))
                {
                    return true;
                } else
                {
                    return false;
                }
            }
        }

        public ICollection<string> Pages
        {
            get { return pages.Keys; }
        }

        public IEnumerable<ActionMenuItemPage> AllContents
        {
            get { return pages.Values; }
        }

        public override List<MenuEvent> Events
        {
            get
            {
                // Copies the base events and appends the events the local page reports.
                List<MenuEvent> events = new List<MenuEvent>(base.Events);
                if (LocalPage != null)
                {
                    events.AddRange(LocalPage.Events);
                }
                return events;
            }
        }

        public override List<MenuLink> ChildMenuLinks
        {
            get
            {
                ActionMenuItemPage page = CurrentPage;
                // The current page's links replace the base links only when it has at least one.
                if (page != null && page.ChildMenuLinks.Count > 0)
                {
                    return CurrentPage.ChildMenuLinks;
                }
                return base.ChildMenuLinks;
            }
        }

        public override MenuMove? MoveAfter
        {
            get
            {
                ActionMenuItemPage page = CurrentPage;
                if (page != null)
                {
                    // A page that sets MoveAfter overrides the item's own value.
                    if (page.MoveAfter != null)
                    {
                        return CurrentPage.MoveAfter;
                    }
                }
                return base.MoveAfter;
            }
        }


        public MenuPropertyLink OptionBoundPropertyName
        {
            get { return optionPropertyName; }
            set { optionPropertyName = value; }
        }

        public bool PageBoundToProperty
        {
            get { return pageBoundToProperty; }
            set { pageBoundToProperty = value; }
        }

        public bool ToggleProperty
        {
            get { return toggleProperty; }
            set { toggleProperty = value; }
        }

        private string OptionBoundPropertyFilter
        {
            get { return optionPropertyFilter; }
            set { optionPropertyFilter = value; }
        }

        public string OptionBoundValueListProperty { get; set; } = null;

        public virtual ActionParameter ContextProperty
        {
            get {
                ActionParameter property;
                // contextProperty takes precedence over the option-bound property; the result is
                // null when neither resolves.
                MenuPropertyLink propertyLink = contextPropertyLink ?? OptionBoundPropertyName;
                if (propertyLink != null && TryGetProperty(propertyLink.PropertyId, out property)) {
                    return property;
                } 
                return null;
               
            }
        }

        public string ContextPropertyDisplayName
        {
            get
            {
                // Empty when the property is not a MenuProperty.
                return (ContextProperty as MenuProperty)?.DisplayName ?? string.Empty;
            }
        }

        public void ToggleBoundPropertyStatetoPage(string pageId)
        {
            // Maps the page id to a property value with GetSetValueForPage and writes it as a user
            // change.
            ActionParameter property = GetProperty(OptionBoundPropertyName);
            object value = property.Value;
            property.SetValue(GetSetValueForPage(value, pageId), MenuPropertyAuthorCredentials.User, property.ForceChange());
        }

        public object GetSetValueForPage(object currentValue, string pageId)
        {
            // A page id that Boolean.TryParse accepts, such as True or false, returns that bool
            // before any other rule.
            if (Boolean.TryParse(pageId, out var bValue))
            {
                return bValue;
            }
            // With an option list, the first value whose text equals the page id is returned; no
            // match keeps the current value.
            if (OptionBoundValueListProperty != null)
            {
                foreach (object optValue in (System.Collections.IEnumerable) GetPropertyValue(OptionBoundValueListProperty))
                {
                    if (optValue.ToString() == pageId) return optValue;                 
                }
                return currentValue;
            }

            Type currentType = GetProperty(OptionBoundPropertyName).GetValueType();
            Type valueType = null;

            if (currentType.IsGenericType && currentType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                Type[] argTypes = currentType.GetGenericArguments();
                if (argTypes != null && argTypes.Length == 1)
                {
                    /// Special case for nullable bools. If the value is an empty string set the value to null
                    if (pageId == string.Empty)
                    {
                        return null;
                    }
                    valueType = argTypes[0];

                }
            }
            // An enum property is matched by name; for a Nullable enum, the underlying type set
            // above is used. For example, page id Low on an enum with Low and High returns the Low
            // value.
            if (currentType.IsEnum) valueType = currentType;
       
            if (valueType != null)
            {
                foreach(object value in Enum.GetValues(valueType))
                {                
                    if (value.ToString() == pageId) return value;
                    
                }

            }
          
            // Any page id that matches nothing leaves the value unchanged.
            return currentValue;

        }

        public void ToggleBoundPropertyState()
        {
            ActionParameter property = GetProperty(OptionBoundPropertyName);
            object value = property.Value;
            
            // Steps forward until a value passes the filter or null is reached; if the filter
            // rejects every value, the walk stops when it meets a value again and the current
            // value is kept.
            var seen = new HashSet<object> { value };
            do
            {
                value = GetNextSetValue(value);
                if (value != null && !seen.Add(value))
                {
                    value = property.Value;
                    break;
                }
            } while (value != null && !ParseOptionFilter(value.ToString()));
            
            // The chosen value, or the original one when the walk found none, is written as a user
            // change.
            property.SetValue(value, MenuPropertyAuthorCredentials.User, property.ForceChange());
        }

     
        
        public object GetNextSetValue(object startValue)
        {
            // A bool value flips before the value list is consulted.
            if (startValue is bool)
            {
                return !(bool)startValue;
            }

            if (OptionBoundValueListProperty != null)
            {
                return GetNextValue(startValue, (System.Collections.IEnumerable)GetPropertyValue(OptionBoundValueListProperty));
            } else
            {
                // With a null start value, the type comes from the property and Nullable is
                // unwrapped, so a null nullable bool steps to false and then true.
                Type valueType = startValue?.GetType() ?? GetProperty(OptionBoundPropertyName).GetValueType();
                valueType = Nullable.GetUnderlyingType(valueType) ?? valueType;
                if (valueType == typeof(bool))
                {
                    return GetNextValue(startValue, new object[] { false, true });
                }
                Array values = Enum.GetValues(valueType);
                return GetNextValue(startValue, values);
            }
        }

        internal static object GetNextValue(object startValue, System.Collections.IEnumerable values)
        {
            object nextValue = null;
            object firstValue = null;

            var valueArray = values.GetEnumerator();

            while(valueArray.MoveNext())
            {
                // The first element is kept as the fallback for a start value that is not in the
                // list. For example, values A, B, C give B for A, wrap from C to A, and give A for
                // a missing or null start.
                if (firstValue == null) firstValue = valueArray.Current;
                if (valueArray.Current.Equals(startValue))
                {
                    if (!valueArray.MoveNext())
                    {
                        // If we are at the end of the list. Go back to the start
                        valueArray.Reset();
                        valueArray.MoveNext();
                    }
                    nextValue = valueArray.Current;
                    break;
                }
            }
            if (nextValue == null) nextValue = firstValue;
            return nextValue;
        }
        public bool ParseOptionFilter(string option)
        {
            if(OptionBoundPropertyFilter == string.Empty)
            {
                return true;
            }
            // A ! anywhere turns the list into a blacklist, and every ! is removed before
            // splitting. For example, filter !A,B rejects A and B and accepts C, while filter A,B
            // accepts only A and B.
            bool blackList = OptionBoundPropertyFilter.Contains("!");
            var filterParts = ActionParameter.SplitStringList(OptionBoundPropertyFilter.Replace("!", string.Empty), true);
            
            return filterParts.Contains(option) ^ blackList;
        }

        

        public void SetOptionPage()
        {
            if (PageBoundToProperty)
            {
                var value = GetPropertyValue(OptionBoundPropertyName);
                // A null property value selects the empty page id, which the Page setter accepts
                // without a page. A value that fails the filter leaves the page as it is.
                if (value == null)
                {
                    Page = string.Empty;
                    return;
                }
                var page = value.ToString();
                if (ParseOptionFilter(page))
                {
                    Page = page;
                }
            }
        }

        public MenuEvent PageScript
        {
            get { return pageScript; }
            set { pageScript = value; }
        }

        public ICollection<MenuEvent> GetActionsForDynamicPage(ActionParameter[] parameters)
        {
            List<MenuEvent> events = new List<MenuEvent>(base.Events);
            // The page is evaluated with the given parameters, which also become the cached set. A
            // nested PagedActionMenuItem page contributes its own dynamic events instead of its
            // static ones.
            ActionMenuItemPage dynamicPage = DynamicGetCurrentPage(parameters);
            if (dynamicPage != null)
            {
                if (dynamicPage is PagedActionMenuItem) {
                    events.AddRange(((PagedActionMenuItem)dynamicPage).GetActionsForDynamicPage(parameters));
                } else {
                    events.AddRange(dynamicPage.Events);
                }
            }
            return events;
        }
        public ActionMenuItemPage DynamicGetCurrentPage(params ActionParameter[] parameters)
        {
            string page = DynamicGetCurrentPageId(parameters);
            if (page == null)
            {
                return null;
            }
            return GetPage(page);
        }
        public string DynamicGetCurrentPageId(params ActionParameter[] parameters)
        {
            // An empty call reuses the last parameters, and a non-empty call replaces them.
            if (parameters.Length == 0)  
            {
                parameters = cachedPageParameters;
            } else {
                cachedPageParameters = parameters;
            }

            string page = null;

            // A missing or virtual page script keeps the stored page id.
            if (PageScript == null || PageScript.CompiledScript.IsVirtual(new ExecutionContext { ScriptExecutor = (ScriptExecutor)Providers.ProviderBase.Executor }))
            {
                page = currentPage;
            }
            else
            {
                try
                {
                    object result = Providers.ProviderBase.Executor.Run(PageScript, parameters);

                    // A non-string result is converted with ToString, so a bool or enum script
                    // result names a page by its text.
                    if (result == null || result is string)
                    {
                        page = result as string;
                    }
                    else
                    {
                        page = result.ToString();
                    }
                }
                catch (Exception e)
                {
                    // A failing script is logged, and the stored page id is used.
                    ExceptionManager.LogException(e, TraceEventType.Critical);
                    page = currentPage;
                }
            }
            // Stores the computed id through the setter. The setter raises PageChanged when the id
            // differs, and throws when GetPage finds nothing for an id other than DefaultPage or
            // empty.
            Page = page; // sets current page 
            return page;

        }

        public override void Dispose()
        {
            // The finally block disposes the base even when disposing a page throws.
            try
            {
                foreach (ActionMenuItemPage item in pages.Values)
                {
                    item.Dispose();
                }
            }
            finally
            {
                base.Dispose();
            }
        }

        public override void OnEnteringMenu()
        {
            base.OnEnteringMenu();
            if (PageBoundToProperty)
            {
                SetOptionPage();
                ActionParameter property = GetProperty(OptionBoundPropertyName);
                // Each entry replaces the stored delegate, so the page follows every later change
                // of the property until OnLeavingMenu removes it.
                pagePropertyUpdater = (_,__) => SetOptionPage();
                property.ValueChanged += pagePropertyUpdater;
            }
            foreach (ActionMenuItemPage item in pages.Values)
            {
                item.OnEnteringMenu();
            }
        }

        public override void OnLeavingMenu()
        {
            base.OnLeavingMenu();
            if (PageBoundToProperty)
            {
                ActionParameter property = GetProperty(OptionBoundPropertyName);
                // Removes the delegate stored on entry, so this relies on OnEnteringMenu having
                // run first.
                property.ValueChanged -= pagePropertyUpdater;
            }
            foreach (ActionMenuItemPage item in pages.Values)
            {
                item.OnLeavingMenu();
            }
        }

        public PagedActionMenuBase ToggleMenuItem
        {
            get
            {
                PagedActionMenuBase currentItem = this;

                // Find the first item that is toggling the state
                while(currentItem != null && !currentItem.ToggleProperty)
                {
                    currentItem = currentItem.LocalPage;
                }
                // With no toggling item in the local page chain, the item itself is returned.
                if (currentItem == null)
                {
                    currentItem = this;
                }
                return currentItem;
            }
        }

        public List<string> PageOrder
        {
            get
            {
                List<string> pageOrder = new List<string>();
                // A property-bound item lists the values of the toggling item's property: enum
                // names in declaration order after the filter, or False then True for a bool,
                // which skips the filter. Other value types give an empty list.
                if (PageBoundToProperty)
                {
                    PagedActionMenuBase toggleItem = ToggleMenuItem;
                    var value = toggleItem.GetProperty(toggleItem.OptionBoundPropertyName).Value;
                    if(value is Enum)
                    {
                        foreach (string item in Enum.GetNames(value.GetType()))
                        {
                            if (toggleItem.ParseOptionFilter(item))
                            {
                                pageOrder.Add(item);
                            }
                        }
                    }
                    if(value is bool)
                        {
                        pageOrder.Add("False");
                        pageOrder.Add("True");
                    }
                }
                else
                {
                    // Without a binding, the page names are listed in dictionary order after the
                    // filter.
                    foreach (string pageName in Pages)
                    {
                        if (ParseOptionFilter(pageName))
                        {
                            pageOrder.Add(pageName);
                        }
                    }
                }
                return pageOrder;
            }
        }

        internal override void SetStaticEventParameter(string parameterName, object value)
        {
            base.SetStaticEventParameter(parameterName, value);
            // Passes the value on to every page as well.
            foreach(string pageName in Pages)
            {
                GetPage(pageName).SetStaticEventParameter(parameterName, value);
            }
        }
    }

    /// <summary>
    /// Carries the page objects before and after a change; either may be null when neither the name
    /// nor an Else page exists.
    /// </summary>
    public class PageChangedEventArgs : EventArgs
    {
        private ActionMenuItemPage oldPage;
        private ActionMenuItemPage newPage;

        public ActionMenuItemPage OldPage
        {
            get { return oldPage; }
            set { oldPage = value; }
        }

        public ActionMenuItemPage NewPage
        {
            get { return newPage; }
            set { newPage = value; }
        }
    }
}
