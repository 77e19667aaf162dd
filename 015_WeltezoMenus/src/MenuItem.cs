using System;
using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Menus
{
    /// <summary>
    /// Menu entry whose appearance comes from its current caption page; any change to caption,
    /// page, icon or highlight ends in OnChanged, which raises ItemRePaint.
    /// </summary>
    public class MenuItem : PagedActionMenuItem, ICaptionIconActionDriver
    {
        /// <summary>
        /// Fires when a menuitem is Selected.
        /// </summary>
        public event EventHandler<MenuItemSelectedEventArgs> Selected;

        protected PluginManager pluginManager;

        #region Name and description properties
        string name = string.Empty;
        /// <summary>
        /// Name
        /// This is only used in the Menu editor.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        EventHandler captionWatcher;
        /// <summary>
        /// Created once and cached so the same delegate instance is added and removed on page
        /// captions; a fresh delegate each time would never unsubscribe.
        /// </summary>
        private EventHandler CaptionWatcher
        {
            get
            {
                if (captionWatcher == null)
                {
                    captionWatcher = new EventHandler(caption_CaptionChanged);
                }
                return captionWatcher;
            }
        }

        /// <summary>
        /// The current page of this menu item as a caption page.
        /// </summary>
        public MenuCaptionPage CurrentCaptionPage => CurrentPage as MenuCaptionPage;

        /// <summary>
        /// Caption of this menu item
        /// This appears dependent on the value of DisplayStyle. As a button, on a header etc.
        /// </summary>
        public MenuCaption Caption
        {
            // Returns null when the current page is not valid, so callers must check for null
            // before using the caption.
            get
            {
                // This conditional resolves a conflict with the Menu Editor.
                // In the Menu Editors original items, Page is never set to something other than DefaultPage
                // So when DefaultPage does not exist, there is no CurrentPage.
                if (CurrentPageIsValid)
                {

                    return CurrentCaptionPage.PageCaption;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                SetCaption(Page, value);
            }
        }

        /// <summary>
        /// A null page name does nothing. The old caption's handler is removed before the swap, and
        /// only the current page's caption is watched, so edits to other pages do not raise a
        /// repaint.
        /// </summary>
        private void SetCaption(string page, MenuCaption caption)
        {
            if (page != null)
            {
                if (GetPage(page) == null)
                {
                    SetPage(page, new MenuCaptionPage(caption, this.Id));
                    return;
                }
                if (PageValid(page))
                {
                    GetPage(page).PageCaption.CaptionChanged -= captionWatcher;
                }
                GetPage(page).PageCaption = caption;
                if (page == Page)
                {
                    // Uses the captionWatcher field, which stays null until CaptionWatcher has
                    // been read once; before that, this subscription adds nothing.
                    GetPage(page).PageCaption.CaptionChanged += captionWatcher;
                }
                OnChanged();
            }
        }

        /// <summary>
        ///  Sets the page and update display
        /// </summary>
        /// <param name="page">Name of the page</param>
        /// <param name="captionPage">New page</param>
        protected void SetPage(string page, MenuCaptionPage captionPage)
        {
            // Same order as SetCaption: remove the handler from the old caption, store the page,
            // then watch the new caption only if it is the current page.
            if (page != null)
            {
                if (PageValid(page))
                {
                    GetPage(page).PageCaption.CaptionChanged -= captionWatcher;
                }
                base.SetPage(page, captionPage);
                if (page == Page)
                {
                    captionPage.PageCaption.CaptionChanged += captionWatcher;
                }
                OnChanged();
            }
        }

        /// <summary>
        /// Wired to the CaptionChanged event of the current caption
        /// </summary>
        void caption_CaptionChanged(object sender, EventArgs e)
        {
            OnChanged();
        }


        string description = string.Empty;
        /// <summary>
        /// Description tool tip to show when the mouse hovers.
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
        #endregion


        #region Tag
        object tag;
        /// <summary>
        /// Allows any user specified additional data to be associated with the MenuItem.
        /// </summary>
        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }
        #endregion



        #region Highlights
        bool highlight;
        /// <summary>
        /// A highlight value set on the current caption takes precedence over the item's own flag,
        /// so the setter can appear to have no effect.
        /// </summary>
        public virtual bool Highlight
        {
            get
            {
                if (Caption != null)
                {
                    if (Caption.Highlight != null)
                    {
                        return Caption.Highlight.Value;
                    }
                }

                return highlight;
            }
            set
            {
                // Repaints only on an actual change.
                if (highlight != value)
                {
                    highlight = value;
                    OnChanged();
                }
            }
        }
        #endregion


        #region Constructors
        public MenuItem()
        {
            // Binding to a property happens later, on entering a menu, not during construction.
            this.HighlightBoundToProperty = false;
            iconInfo = new IconItemHelper(this);

            // Yeah, yeah, I know handling delegates in core objects is bad form. I did it for backwards compatibility with legacy code
            iconInfo.IconChanged += iconInfo_IconChanged;

            // Every item starts with a default page holding an empty caption, so Caption is
            // non-null right after construction.
            this.AddPage(DefaultPage, new MenuCaptionPage(new MenuCaption(string.Empty), this.Id));
            this.Page = DefaultPage;
        }

        public MenuItem(MenuLibrary library, PluginManager pluginManager)
            : base(library)
        {
            this.HighlightBoundToProperty = false;
            this.pluginManager = pluginManager;
            this.AddPage(DefaultPage, new MenuCaptionPage(new MenuCaption(string.Empty), this.Id));
            this.Page = DefaultPage;

            iconInfo = new IconItemHelper(this);

            // Yeah, yeah, I know handling delegates in core objects is bad form. I did it for backwards compatibility with legacy code
            iconInfo.IconChanged += iconInfo_IconChanged;
        }

        public MenuItem(XmlNode node, String groupId, MenuLanguage language, MenuLibrary library, PluginManager pluginManager)
            : base(library)
        {
            HighlightBoundToProperty = false;
            iconInfo = new IconItemHelper(this);

            // Yeah, yeah, I know handling delegates in core objects is bad form. I did it for backwards compatibility with legacy code
            iconInfo.IconChanged += iconInfo_IconChanged;
            this.pluginManager = pluginManager;
            // LoadXml may set GroupId from the node; the passed groupId is only a fallback.
            LoadXml(node, language);

            // In Weltezo' implementation, you either defined your menu item in the assignable menu, or in the MenuItemAssignments node of the browser.xml file
            //  The propertyMenuGuid contained within this node serves no purpose for items defined in a Group node,
            //  so the check below means that we can use it when defining custom external menu items, and also to solve a bug where
            //  stacks weren't appropriately pushed, as no menuGroupId was stored at this time.
            if (String.IsNullOrEmpty(this.GroupId))
            {
                this.GroupId = groupId;
            }


        }

        public MenuItem(MenuLibrary library, string Id, string name, string caption)
            : base(library)
        {
            HighlightBoundToProperty = false;
            this.Id = Id;
            this.Name = name;
            this.AddPage(DefaultPage, new MenuCaptionPage(new MenuCaption(caption), this.Id));
            this.Page = DefaultPage;

            iconInfo = new IconItemHelper(this);

            // Yeah, yeah, I know handling delegates in core objects is bad form. I did it for backwards compatibility with legacy code
            iconInfo.IconChanged += iconInfo_IconChanged;
        }

        public MenuItem(string Id, string name, string caption)
        {
            HighlightBoundToProperty = false;

            this.Id = Id;
            this.Name = name;

            this.AddPage(DefaultPage, new MenuCaptionPage(new MenuCaption(caption), this.Id));
            this.Page = DefaultPage;

            iconInfo = new IconItemHelper(this);

            // Yeah, yeah, I know handling delegates in core objects is bad form. I did it for backwards compatibility with legacy code
            iconInfo.IconChanged += iconInfo_IconChanged;
        }
        #endregion


        /// <summary>
        /// Validates the highlight link once, when it is first bound: the property must exist and
        /// hold a bool or null, otherwise loading fails with ObvolinMenuException.
        /// </summary>
        void BindHighlightToMenuProperty()
        {
            if (HighlightProperty != null)
            {
                if (HighlightBoundToProperty == false)
                {
                    if (!PropertyExists(HighlightProperty.PropertyId))
                    {
                        throw new ObvolinMenuException("Error in menu XML, highlightProperty " + HighlightProperty + " does not exist.");
                    }
                    object value = GetPropertyValue(HighlightProperty);
                    if (value != null)
                    {
                        if (!(value is bool))
                        {
                            throw new ObvolinMenuException("Highlight property " + HighlightProperty + " is not bool.");
                        }
                    }
                    this.HighlightBoundToProperty = true;
                }
            }
        }

        /// <summary>
        /// Flag indicating whether the Highlight property is bound to an actionparameter or not.
        /// </summary>
        private bool HighlightBoundToProperty { get; set; }

        private MenuPropertyLink HighlightProperty { get; set; }

        /// <summary>
        /// A null or non-bool value counts as not highlighted. OnChanged is called even when
        /// Highlight did not change.
        /// </summary>
        void SetHighlightPage()
        {
            if (HighlightBoundToProperty)
            {
                // Are we mixed?
                object value = GetPropertyValue(HighlightProperty);
                if (value == null || !(value is bool))
                {
                    Highlight = false;
                }
                else
                {
                    Highlight = (bool)value;
                }
                OnChanged();
            }
        }

        /// <summary>
        /// Order matters: the base must enter first so the property lookup works, then the binding
        /// is validated, then the value is pushed once so the highlight is correct before any
        /// change event arrives.
        /// </summary>
        public override void OnEnteringMenu()
        {
            base.OnEnteringMenu();
            BindHighlightToMenuProperty();
            if (this.HighlightBoundToProperty)
            {
                ActionParameter p = GetProperty(HighlightProperty);
                if ((p != null))
                {
                    // The delegate is kept in a field so OnLeavingMenu and Dispose can detach the
                    // same instance.
                    highlightPropertyUpdate = new EventHandler(delegate { SetHighlightPage(); });
                    p.ValueChanged += highlightPropertyUpdate;
                    SetHighlightPage();
                }
            }

            if (ContextProperty as MenuProperty != null)
            {
                (ContextProperty as MenuProperty).MixedValuesChanged += ContextProperty_MixedValuesChanged;
            }
        }

        void ContextProperty_MixedValuesChanged(object sender, bool mixedValues)
        {
            OnChanged();
        }

        /// <summary>
        /// Detaches what OnEnteringMenu attached. The stored delegate is kept, so entering again
        /// replaces it.
        /// </summary>
        public override void OnLeavingMenu()
        {
            base.OnLeavingMenu();

            if (highlightPropertyUpdate != null)
            {
                ActionParameter p = GetProperty(HighlightProperty);
                if ((p != null))
                {
                    p.ValueChanged -= highlightPropertyUpdate;
                }
            }

            if (ContextProperty as MenuProperty != null)
            {
                (ContextProperty as MenuProperty).MixedValuesChanged -= ContextProperty_MixedValuesChanged;
            }
        }

        public override void Dispose()
        {
            if (highlightPropertyUpdate != null)
            {
                ActionParameter p = GetProperty(HighlightProperty);
                if ((p != null))
                {
                    p.ValueChanged -= highlightPropertyUpdate;
                }
            }
            base.Dispose();
        }

        #region xml helper functions
        public override void SaveXml(XmlWriter writer)
        {
            throw new ObvolinMenuException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Attributes are read before base.LoadXml, and the caption is read after it, because the
        /// caption step looks at pages that the base load may already have created.
        /// </summary>
        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            if (node.Attributes.GetNamedItem("name") != null)
            {
                this.Name = node.Attributes.GetNamedItem("name").Value;
            }

            XmlNode descNode = node.SelectSingleNode("description/text() | @description");
            if (descNode != null)
            {
                Description = language.Translate(descNode.Value).Trim();
                // Description is translated and trimmed, then any remaining translation markers
                // are replaced with newlines.
                Description = MenuLanguage.TranslationMatch.Replace(Description, "\n");
            }

            XmlNode highlightBind = node.Attributes.GetNamedItem("highlight");
            if (highlightBind != null)
            {
                bool highlightResult;
                // The highlight attribute is either a literal true or false, or else the id of a
                // property to bind to when the item enters a menu.
                if (bool.TryParse(highlightBind.Value, out highlightResult))
                {
                    this.Highlight = highlightResult;
                }
                else
                {
                    MenuPropertyLink app = new MenuPropertyLink(highlightBind.Value);
                    HighlightProperty = app;
                }
            }

            XmlNode styleNode = node.SelectSingleNode("@style");
            if (styleNode != null)
            {
                // An unknown style name makes the load fail rather than fall back to Button.
                if (Enum.IsDefined(typeof(DisplayStyles), styleNode.Value))
                {
                    DisplayStyle = (DisplayStyles)Enum.Parse(typeof(DisplayStyles), styleNode.Value);
                }
                else
                {
                    throw new ObvolinMenuException("Error loading menu, unkown display style " + styleNode.Value);
                }

            }

            base.LoadXml(node, language);


            XmlNode captionNode = node.SelectSingleNode("caption | @caption");
            if (captionNode != null)
            {
                MenuCaptionPage tmp = new MenuCaptionPage(node, language, this.Library, this.Id, pluginManager);
                // Pages loaded by the base get the default caption's text as their parent caption.
                if (Pages.Count > 0)
                {
                    foreach (ActionMenuItemPage p in this.AllContents)
                    {
                        (p as MenuCaptionPage).PageCaption.ParentCaption = tmp.PageCaption.Caption;
                    }
                }
                // The page's events are cleared before it is installed, so handlers set up while
                // constructing it are not kept.
                tmp.ClearEvents();
                SetPage(DefaultPage, tmp);
                // Page changed handling is raised by hand so the new default caption gets watched
                // and the item repaints.
                if (Page == null || Page == DefaultPage)
                {
                    PageChangedEventArgs args = new PageChangedEventArgs();
                    args.OldPage = CurrentPage;
                    Page = DefaultPage; // Set to default page. (ensures that the current page is set //
                    args.NewPage = CurrentPage;
                    OnPageChanged(args);
                }
            }

            /*
             * The standard implementation in previous versions of a radio group was to named paged in the browser, 
             * and select a button from the options in the second parameter.
             * This implementation alters that behaviour. An options parameter in the xml will immediately force it to become a radiogroup style.
             * **/
            XmlNode optionsNode = node.SelectSingleNode("@optionProperty");
            // An optionProperty turns the item into a radio style unless it is an ActionButton. A
            // bool property gives RadioButton, another non-null value gives RadioList, and
            // anything else, or no executor, gives RadioGroup.
            if (optionsNode != null && optionsNode.Value != null)
            {
                if (DisplayStyle != DisplayStyles.ActionButton)
                {
                    if (DisplayStyle != DisplayStyles.RadioGroup)
                    {

                        if (Providers.ProviderBase.Executor != null && TryGetProperty(optionsNode.Value, out var param) && param != null && param.Value != null)
                        {
                            DisplayStyle = param.Value is Boolean ? DisplayStyles.RadioButton : DisplayStyles.RadioList;
                        }
                        else
                        {
                            DisplayStyle = DisplayStyles.RadioGroup;
                        }
                    }
                    else
                    {
                        DisplayStyle = DisplayStyles.RadioGroup;
                    }
                }
            }
            
            
            // Icon settings load last, so they come from the same node after the style has been
            // decided.
            iconInfo.LoadXml(node, null);
        }

        protected override void LoadPage(string pageName, XmlNode node, MenuLanguage language)
        {
            SetPage(pageName, new MenuCaptionPage(node, language, this.Library, this.Id, pluginManager));
        }
        #endregion

        EventHandler highlightPropertyUpdate;

        public void SelectItem(string stackId)
        {
            if (Selected != null)
            {
                Selected(this, new MenuItemSelectedEventArgs(stackId));
            }
        }

        public override string ToString()
        {
            if (Caption != null)
            {
                return Caption.CaptionText; ;
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Fires when the drawn item changes appearance
        /// </summary>
        public event EventHandler ItemRePaint;

        MenuCaptionPage watchedPage;

        /// <summary>
        /// Acts only when the watched caption page really changes: it moves the caption and text
        /// input wiring from the old page to the new one, then repaints.
        /// </summary>
        protected override void OnPageChanged(PageChangedEventArgs eventArgs)
        {
            var previousPage = watchedPage;
            var captionPage = CurrentCaptionPage;
            if (watchedPage != captionPage)
            {
                watchedPage = captionPage;
                if (previousPage != null && previousPage.PageCaption != null)
                {
                    if (previousPage.PageCaption.TextInputInfo != null)
                    {
                        previousPage.PageCaption.TextInputInfo.UnWireEvents();
                    }
                    previousPage.PageCaption.CaptionChanged -= CaptionWatcher;
                }
                if (captionPage != null && captionPage.PageCaption != null)
                {
                    captionPage.PageCaption.CaptionChanged += CaptionWatcher;
                    if (captionPage.PageCaption.TextInputInfo != null)
                    {
                        captionPage.PageCaption.TextInputInfo.WireUpEvents();
                    }
                }

                base.OnPageChanged(eventArgs);

                OnChanged();
                // if one of them is collapsed, the item's visibility would have changed
                if ((previousPage?.PageCaption?.DisplayStyle != captionPage?.PageCaption?.DisplayStyle
                        && captionPage?.PageCaption?.DisplayStyle == DisplayStyles.Collapsed)
                    || previousPage?.PageCaption?.DisplayStyle == DisplayStyles.Collapsed)
                {
                    ItemVisibilityChanged?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Fires only when the drawn item becomes visible or invisible, used for ListBoxes
        /// </summary>
        public event EventHandler ItemVisibilityChanged;
        protected virtual void OnChanged()
        {
            if (ItemRePaint != null)
                ItemRePaint(this, new EventArgs());
        }

        IconItemHelper iconInfo;
        /// <summary>
        /// If a right-hand side icon is allowed, this allows you to determine what it does.
        /// If icons are available from somewhere, they will become the top choice (lowest Z order) if the selected item in the menu.
        /// </summary>
        private void iconInfo_IconChanged(object sender, EventArgs e)
        {
            OnChanged();
        }

        public new MenuCaptionPage GetPage(string pageName)
        {
            return base.GetPage(pageName) as MenuCaptionPage;
        }

        #region Display styles

        DisplayStyles displayStyle = DisplayStyles.Button;
        /// <summary>
        /// This property remains as something to be set in the menu editor.
        /// </summary>
        public DisplayStyles DisplayStyle
        {
            get
            {
                // As with Highlight, a style on the current caption overrides the stored style, so
                // what the setter stores can be hidden.
                if (Caption != null)
                {
                    if (Caption.DisplayStyle != null)
                    {
                        return Caption.DisplayStyle.Value;
                    }
                }

                return displayStyle;

            }
            set
            {
                displayStyle = value;
            }
        }
        #endregion

        #region Icons
        
        /// <summary>
        /// Redirect the icon method calls to the helper object.
        /// </summary>
        public MenuCaptionIcon Icon
        {
            get
            {
                // Throws if Caption is null, that is, when there is no valid current page.
                if (Caption.IconsDefined)
                    return Caption.Icon;
                else
                    return iconInfo.Icon;
            }
        }

        #endregion

        /// <summary>
        /// Collapsed items are never shown. Items with a context property are hidden when it is
        /// Hidden, and also when it is Disabled unless showDisabledItems is true.
        /// </summary>
        public virtual bool ShowMenuItem(bool showDisabledItems = false)
        {
            if (DisplayStyle == DisplayStyles.Collapsed)
                return false;

            if (ContextProperty as MenuProperty == null)
                return true;

            return ((ContextProperty as MenuProperty).Visible != VisibilityMode.Hidden
                        && (showDisabledItems || (ContextProperty as MenuProperty).Visible != VisibilityMode.Disabled));
        }

        public void AddIconPropertyChangeHandler(IconItemHelper icon)
        {
            events.Add(icon.GetPropertyFollowingMenuAction(Id));
            SetIconFromBoundProperty();
        }

        public void SetIconFromBoundProperty()
        {
            if (Caption != null && Caption.IconsDefined)
            {
                this.CurrentCaptionPage.SetIconFromBoundProperty();
            }
            else if (iconInfo != null)
            {
                if (iconInfo.BoundPropertyName != null)
                {
                    // A null property value becomes an empty icon id.
                    this.iconInfo.IconId = (GetPropertyValue(iconInfo.BoundPropertyName) ?? string.Empty).ToString();
                }
            }
        }
    }
}
