using System.Collections.Generic;

namespace Weltezo.Menus
{
	/// <summary>
	/// Indicates a flag being sent to or from Menu components in a boolean context.
	/// </summary>
	/// <param name="value">The boolean flag value.</param>
	public delegate void BooleanHandler(bool value);

    /// <summary>
    /// Arranges the button caption text contents in blocks.
    /// </summary>
    public enum CaptionContentAlignment { TopLeft = 0x001, TopCenter = 0x002, TopRight = 0x004, MiddleLeft = 0x010, MiddleCenter = 0x020, MiddleRight = 0x040, BottomLeft = 0x100, BottomCenter = 0x200, BottomRight = 0x400 }

    /// <summary>
    /// A flag to indicate clipping on a value-bar.
    /// </summary>
    public enum ClippingType { ClipNone, ClipMin, ClipMax, ClipBoth, NC }

    /// <summary>
    /// Button display formatting style.
    /// </summary>
    public enum DisplayStyles { Button = 1, ActionButton = 2, TextInput = 3, RadioGroup = 4, Vacant = 5, RoundedButton = 6, Box = 1, Search = 7, Navigation = 8, DefaultAction = 9, LooksLikeTextInput = 10,
                                /// <summary>
                                /// Box is declared with value 1, the same as Button, so the two
                                /// compare equal and converting 1 to a string gives only one of the
                                /// names. Values 11 to 15 are each distinct.
                                /// </summary>
                                OnOff = 11, Previous = 12, Next = 13, Alert = 14, Collapsed = 15, RadioButton = 16, RadioList = 17,
                                Toggle = 18, Tight = 19, IconOnly = 20, PagedActionMenu = 21, Bullet = 22, Gray = 23, Curve = 24, DataInfo = 25,
                                // The softkey styles of the remote's menus (001's SoftkeyMenuButton).
                                All = 26, AllNoWrap = 27, Wrap = 28, ButtonOnly = 29, NoButton = 30, NoButtonNoWrap = 31 };

    /// <summary>
    /// Indicates a flag being sent to or from Menu components in a IEnumerable(int> context.
    /// </summary>
    /// <param name="Ids">The Enumerable<int> list value.</param>
    public delegate void EnumerableIntHandler(IEnumerable<int> Ids);

    /// <summary>
    /// Indicates whether or not a mouse event has been handled.
    /// </summary>
    public enum EventPropergation
    {
        /// <summary>
        /// The event was not handled.
        /// </summary>
        UnHandled,

        /// <summary>
        /// The event was handled.
        /// </summary>
        Handled,
    }

    /// <summary>
    /// EventHandler containing no arguments returning an Event Propergation.
    /// </summary>
    public delegate EventPropergation EventPropergationVoidHandler();

    /// <summary>
	/// Passes a float value to or from the Menu system.
	/// </summary>
	/// <param name="value">The float value to pass.</param>
	public delegate void FloatHandler(float value);

    /// <summary>
    /// IMenuAction events definitions for an object.
    /// </summary>
    public interface IActionEvents
    {
        /// <summary>
        /// Get all events this instance is registered to fire.
        /// </summary>
        List<MenuEvent> Events { get; }

        /// <summary>
        /// Is this object disposed.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Attempt to get a list of IMenuActions registered to fire from this instance in response to a user event/s.
        /// </summary>
        /// <param name="eventId">The eventId to fire.</param>
        /// <param name="action">Output list of actions registered to the provided event (null if none).</param>
        /// <returns>True if item found, otherwise false.</returns>
        bool TryGetUserEvents(string eventId, out List<MenuEvent> action);

        /// <summary>
        /// This produces an executor for this instance's events, bound under the given parent
        /// ScriptExecutor.
        /// </summary>
        ContextExecutor GetContextExecutor(ScriptExecutor parent);
    }

    /// <summary>
    /// An interface for objects able to support bound icons.
    /// </summary>
    public interface ICaptionIconActionDriver
    {
        /// <summary>
        /// Add a listener for an icon object bound to a property.
        /// </summary>
        /// <param name="icon">The icon object to test if changes are required.</param>
        void AddIconPropertyChangeHandler(IconItemHelper icon);

        /// <summary>
        /// Tell the icon helper to test update the icon and test if something changed.
        /// </summary>
        void SetIconFromBoundProperty();
    }

    /// <summary>
    /// Defines a mechanism to notify objects of a value change.
    /// </summary>
    public interface IChangeNotify
    {
        /// <summary>
        /// Indication that the item has changed.
        /// </summary>
        event System.EventHandler ValueChanged;
    }

    /// <summary>
    /// A system Menu interface object.
    /// </summary>
    public interface IMenu : System.IDisposable
    {
        /// <summary>
        /// Get the id of the menu.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Get the name of the menu.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Get the menu type.
        /// </summary>
        string MenuType { get; }

        /// <summary>
        /// Get a reference to the prompt with the specified id.
        /// </summary>
        /// <param name="id">The id to search for.</param>
        /// <returns>The menu prompt if found, or null is no prompt found.</returns>
        MenuItem Prompt(string id);

        /// <summary>
        /// Try to find a prompt instance of a specifed type.
        /// </summary>
        /// <param name="id">The id of the prompt.</param>
        /// <param name="prompt">An output prompt if found else null is set.</param>
        /// <returns>True if the lookup succeeded else false if the prompt could not be found.</returns>
        bool LookupPrompt(string id, out MenuItem prompt);

        /// <summary>
        /// Call after the user has finished add items to the menu and the menu should be interpreted and become ready to be displayed to the user.
        /// </summary>
        /// <param name="language">Language information.</param>
        void Build(Language.MenuLanguage language);

        /// <summary>
        /// Get all items in the menu.
        /// </summary>
        List<MenuItem> Items { get; }

        /// <summary>
        /// Get all visible items in the menu after filtering.
        /// </summary>
        List<MenuItem> VisibleItems { get; }

        /// <summary>
        /// Indicates search should be enabled for this menu.
        /// </summary>
        bool LiveSearchEnabled { get; }

        /// <summary>
        /// Get or set a string to filter items on during a live search.
        /// </summary>
        string LiveSearchFilterString { get; set; }

        /// <summary>
        /// Indication that the visible items has changed and the user interface should refresh.
        /// </summary>
        event System.EventHandler VisibleItemsChanged;

        /// <summary>
        /// Clear the filter string and return all hidden items.
        /// </summary>
        void ClearFilterString();

        /// <summary>
        /// Get a list of inputs for this Menu object.
        /// </summary>
		List<MenuInput> Inputs { get; }

        /// <summary>
        /// Get a list of prompts for this menu object.
        /// </summary>
        List<MenuItem> Prompts { get; } 

        /// <summary>
        /// Event to fire when this menu has changed and should be refreshed to account for those changes.
        /// </summary>
        event System.EventHandler RefreshDisplay;

        /// <summary>
        /// Refresh this menu and remove / re-add all items.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Find all inputs of a specific type with a provided id.
        /// </summary>
        /// <param name="id">Id of the input to retrieve.</param>
        /// <param name="inputType">Type of the input to retrieve.</param>
        /// <returns>The input with the specified id and inputType if found, otherwise null.</returns>
        IEnumerable<MenuInput> LookupInputs(string id, string inputType);

		/// <summary>
        /// Lookup any item instance within this menu using a unique key.
        /// No checks are made to provide a reliable / valid cast, the calling function should handle exceptions
        /// raised where '(Expected_Type)' would be required.
        /// </summary>
        /// <param name="id">The unique id to match.</param>
        /// <param name="returnItem">Reference to an output object.</param>
        /// <returns>True if the item could be found else false is returned if the item is not found.</returns>
        bool LookupItem(string id, out MenuItem returnItem);

        /// <summary>
        /// Get or set the currently focused item in this menu.
        /// </summary>
        MenuItem FocusedItem { get; set; }

        /// <summary>
        /// Event to fire when the focused item has changed.
        /// </summary>
        event System.EventHandler FocusedItemChanged;

        /// <summary>
        /// Indicates that the user can pin this Menu.
        /// </summary>
        bool CanLatch { get; }

        /// <summary>
        /// Get or set whether or not this Menu is latched (pinned) for visibility on the Menu stack.
        /// </summary>
        bool Latched { get; set; }

        /// <summary>
        /// Even to fire when the Latch state has changed.
        /// </summary>
        event System.EventHandler LatchStateChanged;

        /// <summary>
        /// Get or set the last viewed page within a multi-page menu.
        /// </summary>
        int LastViewedMenuPage { get; set; }

		/// <summary>
        /// Get a list of Extensions registered to this Menu.
        /// </summary>
		Dictionary<System.Type, IMenuExtension> Extensions { get; }

        /// <summary>
        /// Get a collection of inherited menus.
        /// </summary>
        List<IMenu> InheritedMenus { get; }

        /// <summary>
        /// Reference to menu library where this menu is defined.
        /// </summary>
        MenuLibrary Library { get; }

        /// <summary>
        /// Get or set the owner of this item for namespace lookup.
        /// </summary>
        string Owner { get; set; }

        /// <summary>
        /// Build any additional menu templates requested by this menu or extensions.
        /// </summary>
        void BuildMenuTemplates(Language.LanguageLibrary languageLibrary);

		/// <summary>
        /// Get whether or not this menu is a touch menu.
        /// </summary>
		bool IsTouchMenu { get; }

        /// <summary>
        /// List of selectable groups defined in this menu.
        /// </summary>
        List<GroupMenuItem> Groups { get; }

        /// <summary>
        /// The group filter (or empty/null for all) group items are to apply too.
        /// </summary>
        string GroupFilterId { get; set; }

        /// <summary>
        /// Lookup a pop-up instance within this menu.
        /// </summary>
        /// <param name="id">The unique popup id to match.</param>
        /// <param name="popup">Reference to an output object.</param>
        bool LookupPopup(string id, out MenuPopup popup);
    }

    /// <summary>
    /// Action Script provider.
    /// </summary>
    public interface IMenuAction
    {
        /// <summary>
        /// Get the menu event trigger (if any).
        /// </summary>
        MenuEventTypes EventTrigger { get; }

        /// <summary>
        /// Get the action script to execute.
        /// </summary>
        string Script { get; }

        /// <summary>
        /// Get a string that can be used to lock this menu action to prevent duplicate execution when an event occurs.
        /// </summary>
        string EventLock { get; }

        /// <summary>
        /// Overload this method to capture runtime parameters.
        /// </summary>
        /// <param name="id">The .of the parameter to output.</param>
        /// <param name="value">The value of the parameter to output.</param>
        void SetParameter(string id, object value);
        /// <summary>
        /// This is the parsed expression tree for Script. Its Execute calls take an
        /// IExecutionContext, and ContextSource supplies the script text used in error messages.
        /// </summary>
        Weltezo.Menus.ActionScriptParser.Expression CompiledScript { get; }
    }

    /// <summary>
    /// An interface to provide stimulus support to a system Menu caption element.
    /// </summary>
    public interface IMenuCaptionPlugin : IMenuPlugin
    {
        /// <summary>
        /// Invoked when the button-element has been loaded successfully.
        /// </summary>
        /// <param name="menuCaption">The caption that has been loaded.</param>
        /// <param name="xml">The caption configuration node.</param>
        void OnMenuCaptionLoaded(MenuCaption menuCaption, System.Xml.XmlNode xml);

    }

    /// <summary>
    /// An interface to a method of extension to a system Menu object.
    /// </summary>
    public interface IMenuExtension : System.IDisposable
    {
        /// <summary>
        /// Parse the Xml node for this menu extension.
        /// </summary>
        /// <param name="node">The node describing your extension.</param>
        /// <param name="language">Language information.</param>
        void LoadXml(System.Xml.XmlNode node, Language.MenuLanguage language);

        /// <summary>
        /// Called after all extensions have loaded within the menu.
        /// </summary>
        /// <param name="node">The XML node containing the menu details.</param>
        void OnMenuLoaded(System.Xml.XmlNode node);

        /// <summary>
        /// Indication that this menu is being displayed to the user.
        /// </summary>
        void OnEnteringMenu();

        /// <summary>
        /// Indication that this menu is leaving the ownership of the user.
        /// </summary>
        void OnLeavingMenu();

        /// <summary>
        /// Event that the item page has changed.
        /// </summary>
        /// <param name="e">Event args class describing the current and previous page values.</param>
        void OnItemPageChange(PageChangedEventArgs e);

        /// <summary>
        /// Called when the menu is invoked to build all elements.
        /// </summary>
        /// <param name="language">Language information.</param>
        void OnBuild(Language.MenuLanguage language);
    }

    /// <summary>
    /// Provide a method of creating new system Menus from a plugin.
    /// </summary>
    public interface IMenuFactory
    {
        /// <summary>
        /// Create a new instance of a Menu.
        /// </summary>
        /// <param name="id">Id of the Menu to create.</param>
        /// <param name="parentLibrary">Menu library of this menu.</param>
        /// <param name="pluginManager">Plugin manager instance.</param>
        /// <returns>A Menu interface object with the specified Id, or null if the Id's cannot match.</returns>
        IMenu New(string id, MenuLibrary parentLibrary, PluginManager pluginManager);
    }

    /// <summary>
    /// An interface to provide interface support to the Menu system.
    /// </summary>
    public interface IMenuPlugin
    {
        /// <summary>
        /// Register this plugin with the menu manager object.
        /// </summary>
        /// <param name="menuManager">The parent system Menu manager object.</param>
        void OnRegister(MenuManager menuManager);

        /// <summary>
        /// An opportunity for Menu plugins to receive callbacks immediately after the menu file has been completely loaded.
        /// </summary>
        /// <param name="xmlDoc">The menu file to load.</param>
        void LoadXmlDocument(System.Xml.XmlDocument xmlDoc, Language.MenuLanguage language);

        /// <summary>
        /// Invoked when a Menu extension element is loaded from an external Xml menu description file as well as registering the element as a Plugin consumer.
        /// </summary>
        /// <param name="menu">The Menu creating a plugin for.</param>
        /// <param name="node">The XML node containing the description of the plugin.</param>
        /// <param name="language">Language information.</param>
        /// <returns>An IMenuExtension interface object.</returns>
        IMenuExtension LoadMenuXml(Menu menu, System.Xml.XmlNode node, Language.MenuLanguage language);

        /// <summary>
        /// Invoked when an Action extension element is loaded from an external Xml menu description file as well as registering the element as a Plugin consumer.
        /// </summary>
        /// <param name="action">The MenuAction creating a plugin for.</param>
        /// <param name="node">The XML node containing the description of the plugin.</param>
        /// <param name="language">Language information.</param>
        /// <returns>An IMenuExtension interface object or null of no plugin is required.</returns>
        IMenuExtension LoadActionXml(ActionEventsBase action, System.Xml.XmlNode node, Language.MenuLanguage language);

        /// <summary>
        /// Get the XmlSchema information of this plugin.
        /// </summary>
        /// <returns>An XmlSchema informational group.</returns>
        System.Xml.Schema.XmlSchema GetSchema();

        /// <summary>
        /// Indicates whether or not a stack can handle a particular menu id.
        /// </summary>
        /// <param name="stack">MenuStack for pushing the item onto.</param>
        /// <param name="menuId">The menu to create to be pushed onto the next available menu stack.</param>
        /// <returns>True if this plugin can handle the menu and wants it placed onto the stack, false if it is going to skip this step.</returns>
        bool CanPushMenu(MenuStack stack, string menuId);
    }

    /// <summary>
    /// Instructs a class to save itself to an Xml Writer object.
    /// </summary>
    public interface IPersistMenu
    {
        /// <summary>
        /// Save the contents of this class to an XmlWriter.
        /// </summary>
        /// <param name="writer">The XmlWriter object to save the class to.</param>
        void SaveXml(System.Xml.XmlWriter writer);

        /// <summary>
        /// Load the contents of this class from an Xml File.
        /// </summary>
        /// <param name="node">The Xml settings for this class.</param>
        /// <param name="language">Language information.</param>
        void LoadXml(System.Xml.XmlNode node, Weltezo.Menus.Language.MenuLanguage language);
    }

    /// <summary>
    /// Expression parser/evaluator.
    /// </summary>
    public interface IScriptExecutor : Weltezo.Menus.Property.IPropertyStore
    {
        /// <summary>
        /// Directly register a script without parsing.
        /// </summary>
        /// <param name="id">The script id.</param>
        /// <param name="callback">Code to execute.</param>
        /// <param name="description">Script description.</param>
        /// <returns>True if key is registered, or false if key is found and overwrite set to false.</returns>
        ActionScript RegisterAction(string id, System.Delegate callback, string description);

        /// <summary>
        /// Attempt to register an action.
        /// </summary>
        /// <param name="script">The action to register.</param>
        bool TryRegisterAction(ActionScript script);

        /// <summary>
        /// Attempt to register an action.
        /// </summary>
        /// <param name="id">The script id.</param>
        /// <param name="callback">Code to execute.</param>
        /// <param name="description">Script description.</param>
        bool TryRegisterAction(string id, System.Delegate callback, string description);

        /// <summary>
        /// Find all methods with attribution {[ActionScriptMethodAttribute]} in an object classifier and register them as scriptable methods.
        /// </summary>
        /// <param name="actionProvider">The item to read from.</param>
        /// <param name="rootNamespace">An additional namespace to split the id tokens on.</param>
        /// <returns>The namespaces registered.</returns>
        List<string> RegisterActions(object actionProvider, string rootNamespace);

        /// <summary>
        /// Try to remove a script from the system.
        /// </summary>
        /// <param name="id">The id to remove.</param>
        void DeRegisterAction(string id);

        /// <summary>
        /// Register an event of the specified name.
        /// </summary>
        /// <param name="name">The name of the event.</param>
        void RegisterEvent(string name);

        /// <summary>
        /// Attempt to register an event of the specified name.
        /// </summary>
        /// <param name="name">The name of the event.</param>
        bool TryRegisterEvent(string name);

        /// <summary>
        /// Blocking call that raises the named event with optional parameters.
        /// </summary>
        /// <param name="instance">The instance to fire the event on.</param>
        /// <param name="name">The name of the event to fire.</param>
        /// <param name="parameters">Optional parameters.</param>
        void FireEvent(IActionEvents instance, string name, params ActionParameter[] parameters);

        /// <summary>
        /// Blocking call that raises the named event with optional parameters.
        /// </summary>
        /// <param name="name">The name of the event to fire.</param>
        /// <param name="parameters">Optional parameters.</param>
        void FireEvent(string name, params ActionParameter[] parameters);

        /// <summary>
        /// Nonblocking call that raises the named event with optional parameters.
        /// </summary>
        /// <param name="name">The name of the event to fire.</param>
        /// <param name="parameters">Optional parameters.</param>
        void BeginFireEvent(string name, params ActionParameter[] parameters);

        /// <summary>
        /// Get an action script with the matching id.
        /// </summary>
        /// <param name="id">The id to match.</param>
        ActionScript GetScript(string id);
        
        /// <summary>
        /// Attempt to get a TokenAction reference by id.
        /// </summary>
        /// <param name="id">The id of the item to retrieve.</param>
        /// <param name="script">Output script.</param>
        /// <returns>True if script exists, otherwise false.</returns>
        bool TryGetAction(string id, out ActionScript script);

        /// <summary>
        /// Begin execution of an action.
        /// </summary>
        /// <param name="action">The menu action to execute.</param>
        /// <param name="parameters">Parameters to send to the compiler.</param>
        object Run(MenuAction action, params ActionParameter[] parameters);

        /// <summary>
        /// Begin execution of an action.
        /// </summary>
        /// <param name="action">The menu action to execute.</param>
        /// <param name="eventFilter">Optional filter to apply around executed events.</param>
        /// <param name="parameters">Parameters to send to the compiler.</param>
        object Run(MenuAction action, MenuEventTypes? eventFilter, bool strictMode, params ActionParameter[] parameters);

        /// <summary>
        /// Begin execution of a script to assign a value to a system or local property.
        /// </summary>
        /// <param name="id">Id of the property to assign.</param>
        /// <param name="value">The value to assign.</param>
        /// <param name="author">The menu property author credentials.</param>
        void BeginSetProperty(string id, object value, Weltezo.Menus.Property.MenuPropertyAuthorCredentials author);

        /// <summary>
        /// Get a list of all actions in the system.
        /// </summary>
        /// <returns>An IEnumerable of all actions in the system.</returns>
        IEnumerable<ActionScript> GetAllActions();

        /// <summary>
        /// Get a list of all properties in the system.
        /// </summary>
        /// <returns>An IEnumerable of all actions in the system.</returns>
        IEnumerable<ActionParameter> GetAllProperties();
    }

    /// <summary>
    /// An interface for notification from an object indicating that the text box should be cleared.
    /// </summary>
    public interface ITextInputControl
    {
        /// <summary>
        /// Event indicating that a user input field should be cleared.
        /// </summary>
        event System.EventHandler RequestClearInputField;
    }

    /// <summary>
    /// Passes a string Id plus a double value to or from the Menu system.
    /// </summary>
    /// <param name="id">The Id to match.</param>
    /// <param name="value">The value to pass.</param>
    public delegate void IdDoubleHandler(string id, double value);

    /// <summary>
    /// Passes a string Id plus a boolean values to or from the Menu system.
    /// </summary>
    /// <param name="id">The Id to match.</param>
    /// <param name="flag">The flag to pass.</param>
    public delegate void IdFlagHandler(string id, bool flag);

    /// <summary>
    /// Passes a string Id plus a float value to or from the Menu system.
    /// </summary>
    /// <param name="id">The Id to match.</param>
    /// <param name="value">The value to pass.</param>
    public delegate void IdFloatHandler(string id, float value);

    /// <summary>
    /// Passes a string Id plus an integer value to or from the Menu system.
    /// </summary>
    /// <param name="id">The Id to match.</param>
    /// <param name="value">The value to pass.</param>
    public delegate void IdIntegerHandler(string id, int value);

    /// <summary>
    /// Passes a string Id plus a string value to or from the Menu system.
    /// </summary>
    /// <param name="id">The Id to match.</param>
    /// <param name="value">The value to pass.</param>
    public delegate void IdObjectHandler(string id, object value);

    /// <summary>
    /// Indicates a flag being sent to or from Menu components in a string context.
    /// </summary>
    /// <param name="value">The string flag value.</param>
    public delegate void IdStringHandler(string id, string value);

    /// <summary>
    /// Integer index and float values to pass between rows in the Menu system.
    /// </summary>
    /// <param name="index">The information row.</param>
    /// <param name="value">The float flag value.</param>
    public delegate void IndexedFloatHandler(int index, float value);

    /// <summary>
    /// Integer index and integer values to pass between rows in the Menu system.
    /// </summary>
    /// <param name="index">The information row.</param>
    /// <param name="integer">The integer value.</param>
    public delegate void IndexedIntHandler(int index, int integer);

    /// <summary>
    /// Specifies the originating source of user actions from the connected hardware interface.
    /// </summary>
    public enum InputSources { None, Panel, Keyboard, Menu, Preview, Stimulus, PreviewRange }

    /// <summary>
    /// Integer index and boolean flag values.
    /// </summary>
    /// <param name="index">The information row.</param>
    /// <param name="value">The boolean flag value.</param>
    public delegate void IntBooleanHandler(int index, bool value);

    /// <summary>
    /// Integer index and two float values.
    /// </summary>
    /// <param name="vA">The integer index value.</param>
    /// <param name="vB">The first float value.</param>
    /// <param name="vC">The second float value.</param>
    public delegate void IntFloatFloatHandler(int vA, float vB, float vC);

    /// <summary>
    /// An integer value.
    /// </summary>
    /// <param name="index">The integer index value.</param>
    public delegate void IntHandler(int index);

    /// <summary>
    /// Integer index, two integers, a float and two more integers</param>
    /// <param name="valueA">First integer value.</param>
    /// <param name="valueB">Second integer value.</param>
    /// <param name="valueC">Float value.</param>
    /// <param name="valueD">Third integer value.</param>
    /// <param name="valueE">Fourth integer value.</param>
    /// <param name="valueF">Second float value.</param>
    public delegate void IntIntFloatIntIntFloatHandler(int valueA, int valueB, float valueC, int valueD, int valueE, float valueF);

    /// <summary>
    /// Integer index, integer, float and a string.
    /// </summary>
    /// <param name="vA">First integer value.</param>
    /// <param name="vB">Second integer value.</param>
    /// <param name="vC">Float value.</param>
    /// <param name="vD">String value.</param>
    public delegate void IntIntFloatStringHandler(int vA, int vB, float vC, string vD);

    /// <summary>
    /// Integer index, four integers.
    /// </summary>
    /// <param name="valueA">First integer value.</param>
    /// <param name="valueB">Second integer value.</param>
    /// <param name="valueC">Third integer value.</param>
    /// <param name="valueD">Fourth integer value.</param>
    public delegate void IntIntIntIntHandler(int valueA, int valueB, int valueC, int valueD);

    /// <summary>
    /// Supported Legacy Menu modes to be loaded by a menu library.
    /// </summary>
    [System.Flags]
    public enum LegacyMenuOptions
    {
        /// <summary>
        /// Raise exceptions if a {Group} definition should contain a 'namespace' property on the group_index, none allowed.
        /// </summary>
        IgnoreEmptyNamespace = 0x0,

        Never = 0x1,
    }

    /// <summary>
    /// Types of menu API visibility conditions.
    /// </summary>
    public enum MenuAPIVisibility
    {
        /// <summary>
        /// Automatically included.
        /// </summary>
        Included = 0,

        /// <summary>
        /// Automatically excluded.
        /// </summary>
        Excluded = 1,

        /// <summary>
        /// Locked in.
        /// </summary>
        Featured = 3,

        // The names the providers use for their own visibility conditions.
        None, Public, Hidden, Off, All, Private, PrivateAPI, Internal, none, External,
        UIDependent, Queryable, SurfaceAsync, Nothing, Both, Visible, ApplicationInternal, AfterCue
    }

    /// <summary>
    /// The type of event that should trigger an action script parser.
    /// </summary>
    public enum MenuEventTypes
    {
        /// <summary>
        /// Mouse down message for a menu caption.
        /// </summary>
        OnButtonDown = 0,

        /// <summary>
        /// Mouse up message for a menu caption.
        /// </summary>
        OnButtonUp = 1,

        /// <summary>
        /// Select message for a menu caption.
        /// </summary>
        OnSelect = 2,

        /// <summary>
        /// Alternative Select message for a menu caption.
        /// </summary>
        OnAlternateSelect = 3,

        /// <summary>
        /// Range Select message for a menu caption.
        /// Used as a 'press and hold' operation to reconfigure a button.
        /// </summary>
        OnRangeSelect = 4,

        /// <summary>
        /// Preview Range Select message for a menu caption.
        /// Passed as a preview' operation to test the output of a range selection action.
        /// </summary>
        OnPreviewRangeSelect = 5,

        /// <summary>
        /// Descend Into message for a menu caption.
        /// Used (and fired back from) to descend into a submenu actions.
        /// </summary>
        OnDescendInto = 6,

        /// <summary>
        /// Enter message for a menu.
        /// </summary>
        OnEnter = 7,

        /// <summary>
        /// Load message for a menu.
        /// </summary>
        OnLoad = 8,

        /// <summary>
        /// Loaded message for a menu.
        /// </summary>
        OnLoaded = 9,

        /// <summary>
        /// Exit message for a menu.
        /// </summary>
        OnExit = 10,

        /// <summary>
        /// Ascend Out message for a menu.
        /// </summary>
        OnAccendOut = 11,

        /// <summary>
        /// Enter View message for a menu caption.
        /// </summary>
        OnEnterView = 12,

        /// <summary>
        /// Leave View message for a menu caption.
        /// </summary>
        OnLeaveView = 13,

        /// <summary>
        /// Value has changed in a menu caption.
        /// </summary>
        OnValueChanged = 14,

        /// <summary>
        /// Value has changed in a menu caption.
        /// </summary>
        OnValueInitialise = 15,

        /// <summary>
        /// Mouse button was caught in a system Menu caption element.
        /// </summary>
        OnCaught = 16,

        /// <summary>
        /// Ask a region caption to pan to the next page of content.
        /// </summary>
        OnStepNext = 17,

        /// <summary>
        /// Ask a region caption to pan to the previous page of content.
        /// </summary>
        OnStepPrevious = 18,

        /// <summary>
        /// Property notification message for a menu caption.
        /// </summary>
        OnPropertyChanged = 19,

        /// <summary>
        /// A custom event message.
        /// </summary>
        User = 20,

        OnFaderChange = 21,

        /// <summary>
        /// A command from a screen control: the id names it (Activate, Close, Layout...), the group its target.
        /// </summary>
        Command = 22,
    }

    /// <summary>
    /// Indicates a selection from a Menu group has changed.
    /// </summary>
    /// <param name="menu">The Menu object instigating the call.</param>
    /// <param name="group">The source group identifier from the selection.</param>
    /// <param name="index">The button index raising the callback.</param>
    public delegate void MenuGroupItemSelectHandler(IMenu menu, string group, int index);

    /// <summary>
    /// Indicates a list of selections within a Menu group has eventually changed.
    /// </summary>
    /// <param name="group">The group identifier associated with the selection.</param>
    /// <param name="indexList">list of indexes (count 1 for a single selection, count>1 for a part/full range).</param>
    public delegate void MenuGroupMultiSelectHandler(string group, List<int> indexList);

    /// <summary>
    /// Indicates a partial/full range selection from a grouped set of buttons has changed.
    /// </summary>
    /// <param name="group">The group identifier associated with the selection.</param>
    /// <param name="startIndex">The first index selected.</param>
    /// <param name="endIndex">The second/final index selected.</param>
    public delegate void MenuGroupMultiSelectIndexHandler(string group, int startIndex, int endIndex);

    /// <summary>
    /// Passes a Menu object between components in the system.
    /// </summary>
    /// <param name="menu">The Menu interface object.</param>
    public delegate void MenuHandler(IMenu menu);

    /// <summary>
    /// Icon alignment options.
    /// </summary>
    public enum MenuIconHorizontalAlignment { Left, Right, Center }

    /// <summary>
    /// Passes a Menu object between components in the system.
    /// </summary>
    /// <param name="item">The Menu item object.</param>
    public delegate void MenuItemHandler(MenuItem item);

    /// <summary>
    /// Called in response to a page change in a Menu.
    /// </summary>
    /// <param name="menu">The IMenu object providing the call.</param>
    /// <param name="itemId">The item identifier.</param>
    /// <param name="page">The page caption is moving to.</param>
    public delegate void MenuItemIdInMenuPageHandler(IMenu menu, string itemId, string page);

    /// <summary>
    /// Indicates the page number a caption has moved to and if no further pages are available.
    /// </summary>
    /// <param name="menu">The IMenu object providing the call.</param>
    /// <param name="item">The MenuCaption source object.</param>
    /// <param name="itemPage">The item page number.</param>
    /// <param name="othersPage">The others page number.</param>
    public delegate void MenuItemIdInMenuToSoloPageHandler(IMenu menu, object itemId, string itemPage, string othersPage);

    /// <summary>
    /// Passes a Menu object between components in the system.
    /// </summary>
    /// <param name="menu">The IMenu object providing the call.</param>
    /// <param name="item">The Menu item object.</param>
    public delegate void MenuItemInMenuHandler(IMenu menu, MenuItem item);

    /// <summary>
    /// Indicates the page number a caption has moved to and if no further pages are available.
    /// </summary>
    /// <param name="menu">The IMenu object providing the call.</param>
    /// <param name="item">The MenuCaption source object.</param>
    /// <param name="itemPage">The item page number.</param>
    /// <param name="othersPage">The others page number.</param>
    public delegate void MenuItemInMenuToSoloPageHandler(IMenu menu, MenuItem item, string itemPage, string othersPage);

    /// <summary>
    /// Passes a Menu item object and a page indicator between components in the system.
    /// </summary>
    /// <param name="item">The Menu item object.</param>
    /// <param name="page">The Menu item page.</param>
    public delegate void MenuItemPageHandler(MenuItem item, string page);

    /// <summary>
    /// An event to collect a collection of MenuItem objects in a menu.
    /// </summary>
    /// <returns>A collection of MenuItem objects.</returns>
    public delegate List<MenuItem> MenuItemsHandler();

    /// <summary>
    /// An event to collect an unindexed list of strings.
    /// </summary>
    /// <returns>A collection of strings.</returns>
    public delegate List<string> MenuItemsListHandler();

    /// <summary>
    /// An event passing a string to get a collection of MenuItems.
    /// </summary>
    /// <param name="str">A string provided to the handler.</param>
    /// <returns>A collection of MenuItem objects.</returns>
    public delegate List<MenuItem> MenuItemsStringHandler(string str);

    /// <summary>
    /// An event to collect a collection of MenuItems.
    /// </summary>
    /// <param name="index">The index passed to the method.</param>
    /// <returns>A collection of MenuItem objects.</returns>
    public delegate List<MenuItem> MenuItemsSubHandler(int index);

    /// <summary>
    /// An event passing an index to get a collection of strings.
    /// </summary>
    /// <param name="index">The index passed to the menu.</param>
    /// <returns>A collection of strings.</returns>
    public delegate List<string> MenuItemsSubListHandler(int index);

    /// <summary>
    /// Indicates the behaviour of a menu link.
    /// </summary>
    public enum MenuLinkBehaviour
    {
        /// <summary>
        /// go to the next action replacing the current menu.
        /// </summary>
        Goto,

        /// <summary>
        /// go to the next action replacing the current menu and keeping it accessible in the 'stack'.
        /// </summary>
        Push,

        /// <summary>
        /// Searches the menu stack for an existing menu, or appends the specified menu onto the stack.
        /// </summary>
        PushOrRaise,

        /// <summary>
        /// Searches the menu stack for an existing menu, or appends the specified menu onto the top of the stack and then tells the target to accend to an option/* page if there is a condition defined. */
        /// </summary>
        PushOrAccendTo,

        /// <summary>
        /// Searches the menu stack for an existing menu, or appends the specified menu onto the top of the stack and then tells the target to accend to an option/* page if there is a condition defined. */.
        /// Also forces the target to reset and raise to the top of the stack if already present.
        /// </summary>
        PushRaiseOrReload,

        /// <summary>
        /// Same as goto except the new menu does not clear the menu stack, used for 'side ways' moves within an existing menu.
        /// </summary>
        Swap,

        /// <summary>
        /// Puts the menu at the bottom of the stack, under the menus already on it.
        /// </summary>
        InsertFirst,
    }

    /// <summary>
    /// Menu auto ascend type.
    /// </summary>
    public enum MenuMove
    {
        /// <summary>
        /// Continue in the current menu when going back.
        /// </summary>
        hold = 0,

        /// <summary>
        /// Replace the current menu when going back.
        /// </summary>
        upOne = 1,

        /// <summary>
        /// Replace current root menu with replacement if one exists else ascend as needed.
        /// </summary>
        replace = 1,

        /// <summary>
        /// Ascend to the top of the root menu (pop back) only.
        /// </summary>
        upRoot = 2,

        /// <summary>
        /// Ascend to first root menu (pop back) only, or a pinned menu is found when going back.
        /// </summary>
        upRootOrLatched = 3,

        /// <summary>
        /// Exit the menu system when asked to ascend root.
        /// </summary>
        exitRoot = 4,

        /// <summary>
        /// Exit the menu system when asked to ascend root or a menu with the latch set.
        /// </summary>
        exitRootOrLatched = 5,

        /// <summary>
        /// lift to the top menu on the stack.
        /// </summary>
        top = 6,

        /// <summary>
        /// Go on forward into the item's menu.
        /// </summary>
        GoForward = 7,

        /// <summary>
        /// Clear the menu stack.
        /// </summary>
        Clear = 8,
    }

    /// <summary>
    /// Passes a string group alias and a list of 'int' index values to and from the Menu system.
    /// </summary>
    /// <param name="group">The group alias.</param>
    /// <param name="indexList">A list of indexes.</param>
    public delegate void MenuMultiSelectHandler(string group, List<int> indexList);

    /// <summary>
    /// Called in response to a page change in a Menu.
    /// </summary>
    /// <param name="menu">The IMenu object providing the call.</param>
    /// <param name="page">The page caption is moving to.</param>
    public delegate void MenuPageIdInMenuHandler(IMenu menu, object page);

    /// <summary>
    /// Passes the page number a caption has moved to and if no further pages are available.
    /// </summary>
    /// <param name="menu">The IMenu object providing the call.</param>
    /// <param name="page">The page caption is moving to.</param>

    public delegate void MenuPageInMenuHandler(IMenu menu, string page);

    /// <summary>
    /// Indicates the page number a paged action has moved to.
    /// </summary>
    /// <param name="item">The PagedActionMenuItem object providing the call.</param>
    public delegate void MenuPagedItemHandler(PagedActionMenuItem item);

    /// <summary>
    /// Indicates the placement coordinates for a popup Menu instance.
    /// </summary>
    public enum MenuPopupPlacement
    {
        /// <summary>
        /// Align top-left against the caption control.
        /// </summary>
        TopLeft = 0,

        /// <summary>
        /// Align top-right against the caption control.
        /// </summary>
        TopRight = 1,

        /// <summary>
        /// Align bottom-right against the caption control.
        /// </summary>
        BottomRight = 2,

        /// <summary>
        /// Align bottom-left against the caption control.
        /// </summary>
        BottomLeft = 3,

    }

    /// <summary>
    /// To indicate an error parsing a Menu element or attribute.
    /// </summary>
    /// <param name="error">The Exception object with the error description.</param>
    public delegate void MenuSchemaErrorHandler(ObvolinMenuSchemaException error);

    /// <summary>
    /// Types of auto sorting to perform on a menu on build.
    /// </summary>
    public enum MenuSort { None, CaptionAscending, CaptionDescending, ContextPropertyAscending, ContextPropertyDescending };

    /// <summary>
    /// A signature for any method that enquires about the existence of a type with the specified name.
    /// </summary>
    /// <param name="typeName">The typr to look for.</param>
    /// <returns>The type specified else null if not found.</returns>
    public delegate System.Type MenuTypeChecker(string typeName);

    /// <summary>
    /// If attached to a caption, indicates that user input events with a matching style should be overridden by the system filter.
    /// </summary>
    public enum OverrideInput
    {
        /// <summary>
        /// Ignore overrides completely.
        /// </summary>
        None,

        /// <summary>
        /// Override local and inherited instances (first match returned).
        /// </summary>
        All,

        /// <summary>
        /// Override inherited instances only.
        /// </summary>
        Inherited
    }

    /// <summary>
    /// Indicates the selection of items from a range of table cells.
    /// </summary>
    /// <param name="group">The id of the group component raising the event.</param>
    /// <param name="indexes">The list of indexes specified in the range.</param>
    /// <param name="parameters">Optional action parameters.</param>
    public delegate void RangeSelectFilterHandler(string group, List<int> indexes, ActionParameterDictionary parameters);
    
    /// <summary>
    /// Passes a non-typed string value to or from the Menu system.
    /// </summary>
    /// <param name="index">The string value to pass.</param>
    public delegate void StringHandler(string index);

    /// <summary>
    /// Passes two strings and a float value to or from the Menu system.
    /// </summary>
    /// <param name="vA">The first string index.</param>
    /// <param name="vB">The second string index.</param>
    /// <param name="vC">The float value.</param>
    public delegate void StringStringFloatHandler(string vA, string vB, float vC);

    /// <summary>
    /// Passes two strings to or from the Menu system.
    /// </summary>
    /// <param name="index">The string value to identify.</param>
    /// <param name="name">The string value to pass.</param>
    public delegate void StringStringHandler(string index, string name);

    /// <summary>
    /// Passes two strings to or from the Menu system.
    /// </summary>
    /// <param name="group">The string group to identify.</param>
    /// <param name="name">The string value to pass.</param>
    /// <param name="id">An integer index per buttons name (if repeated).</param>
    public delegate void StringStringStringHandler(string group, string index, string name);

    /// <summary>
    /// A signature for a method to test a condition.
    /// </summary>
    /// <returns>True if the condition is met, else false.</returns>
    public delegate bool TestHandler();

    /// <summary>
    /// A signature for a method to test a pair of integer values.
    /// </summary>
    /// <returns>True if the condition is met, else false.</returns>
    public delegate bool TestIntIntHandler(int valueA, int valueB);

    /// <summary>
    /// A signature for a method to test  a list.
    /// </summary>
    /// <param name="value">The string value to check.</param>
    /// <returns>True if the string matches a value in the list, else false.</returns>
    public delegate bool TestStringHandler(string value);

    /// <summary>
    /// Passes two lists of integers between the menu system.
    /// </summary>
    /// <param name="src">Source list of integers.</param>
    /// <param name="dest">Destination list of integers (results)</param>
    public delegate void TwoListIntHandler(List<int> src, List<int> dest);

    /// <summary>
    /// Visibility modes for a <see cref="MenuItem"/> instance.
    /// </summary>
    public enum VisibilityMode
    {
        /// <summary>
        /// Visible mode.
        /// </summary>
        Visible = 0,

        /// <summary>
        /// Hidden, does not reserve space for the item when hidden.
        /// </summary>
        Hidden = 1,

        /// <summary>
        /// Just a test caption for the layout, users cannot scroll to it but it will appear.
        /// </summary>
        ViewOnly = 2,

        /// <summary>
        /// Disabled, visible to users at all steps.
        /// </summary>
        Disabled = 3,

        /// <summary>
        /// Visible only while connected to a console.
        /// </summary>
        ConnectedOnly = 4,

        /// <summary>
        /// Shown as when its value is the default (not every selected item has it).
        /// </summary>
        AsDefault = 5,

        /// <summary>
        /// Not usable, so left out of the lists built from the properties.
        /// </summary>
        Unusable = 6,

        /// <summary>
        /// Visible in this console's own screens only.
        /// </summary>
        Local = 7,
    }

    /// <summary>
    /// Request to clear a text input field.
    /// </summary>
    public delegate void VoidHandler();
}
