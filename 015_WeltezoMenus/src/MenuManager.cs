/*
 * Loads XML menu definitions, language packs and error handlers into a shared MenuLibrary, then
 * routes injected inputs and script actions to named MenuStacks. Each definition comes from a
 * folder, an embedded resource or a command-line include, and is parsed, checked against a schema
 * built lazily from the core XSD plus plugin schemas, and turned into menus by factories keyed on
 * element name. FinishLoad must follow the loads: it builds templates from the gathered languages,
 * then final-loads every stack. Each injected input locks every stack, sets Menu.LastInputType and
 * goes to each enabled, input-enabled stack, and the stacks are unlocked afterwards even when an
 * exception is thrown. All stacks share one ScriptExecutor created in the constructor, and in
 * debug mode each stack's executor is also recorded in the static Executors map that GetScript and
 * ScriptExists search.
 */
using Weltezo.General.ExceptionHandling;

using Weltezo.General.Utilities;

using Weltezo.Menus.Debugger.Issues;

using Weltezo.Menus.Language;

using Weltezo.Menus.Macros;

using Weltezo.Menus.MutuallyExclusiveGroups;

using Weltezo.Menus.Providers;

using Weltezo.Menus.Variables;

using Weltezo.Menus.Property;



using System;

using System.Collections.Generic;

using System.Diagnostics;

using System.IO;

using System.Linq;

using System.Reflection;

using System.Configuration;


using System.Xml;

using System.Xml.Schema;



using System.Globalization;



namespace Weltezo.Menus

{
    [MenuProvider("Menu")]

    public class MenuManager : IDisposable

    {

        /// <summary>
        /// Public static and not readonly, so a value assigned before a MenuManager is constructed
        /// becomes the id of the primary stack that the constructor creates.
        /// </summary>
        public static string PrimaryStackId = "Primary";

        /// <summary>
        /// Stack id constant kept alongside PrimaryStackId; the TouchStack built in the constructor
        /// registers under its own Id, which is not set here.
        /// </summary>
        public static string TouchStackId = "Touch";



        #region Script parameters

        /// <summary>
        /// Backing field for Executor. The constructor assigns it once and also copies it into
        /// ProviderBase.Executor, so providers and this manager run scripts through the same
        /// instance.
        /// </summary>
        private ScriptExecutor actionScript = null;

        /// <summary>
        /// Get or set the Executor.
        /// </summary>
        public ScriptExecutor Executor

        {
            get { return actionScript; }
            set
            {
                // Assigning the same executor again does nothing; otherwise the handler is moved
                // from the old instance to the new one, so only the current executor forwards
                // property changes and none is subscribed twice.
                if (actionScript != value)
                {
                    if (actionScript != null) actionScript.PropertyChanged -= OnActionScriptPropertyChanged;
                    actionScript = value;
                    if (actionScript != null) actionScript.PropertyChanged += OnActionScriptPropertyChanged;
                }
            }
        }


        /// <summary>
        /// Static, so it is shared by every MenuManager in the process. RegisterExecutor fills it
        /// only for stacks registered while DebugMode is true, keyed by stack id; the first
        /// executor stored under an id stays.
        /// </summary>
        private static Dictionary<string, ScriptExecutor> executors = new Dictionary<string, ScriptExecutor>();
        public static Dictionary<string, ScriptExecutor> Executors
        {
            get { return executors; }
            // Replacing the dictionary affects every instance; GetScript and ScriptExists then
            // search only the new map.
            set { executors = value; }
        }

        // Fired when a property has been set.

        // Usually used to notify other MenuManager instances of the change.

        public event EventHandler<ActionParameterChangedEventArgs> MenuPropertyChanged;



        /// <summary>
        /// Re-raises property changes from the current Executor with this manager as the sender, so
        /// listeners can tell which manager the change came from.
        /// </summary>
        private void OnActionScriptPropertyChanged(object sender, ActionParameterChangedEventArgs e)

        {

            if (MenuPropertyChanged != null)

                MenuPropertyChanged(this, e);

        }

        #endregion



        #region Loading Errors
        /// <summary>
        /// Receives an ObvolinMenuSchemaException for each schema or document validation event
        /// reported through MenuSchemaValidation. Entries accumulate across every load, because
        /// nothing in this class clears the list.
        /// </summary>
        List<ObvolinMenuSchemaException> menuLoadErrors = new List<ObvolinMenuSchemaException>();

        public List<ObvolinMenuSchemaException> MenuLoadErrors
        {
            get { return menuLoadErrors; }
        }

        /// <summary>
        /// Exposed for menu debug messages; nothing in this class adds to it.
        /// </summary>
        List<MenuDebugMessage> menuLoadMessages = new List<MenuDebugMessage>();
        public List<MenuDebugMessage> MenuLoadMessages
        {
            get { return menuLoadMessages; }
        }


        /// <summary>
        /// Raised at the end of FinalLoad, after every stack has completed its own FinalLoad.
        /// </summary>
        public event EventHandler FinishedLoading;


        /// <summary>
        /// Single library holding every loaded menu and template; OpenMenu looks menus up here by
        /// id, so an id defined in several files refers to one shared menu object.
        /// </summary>
        MenuLibrary library = new MenuLibrary();
        /// <summary>
        /// Gets the menu Library.
        /// </summary>
        public MenuLibrary Library
        {
            get { return library; }
        }

        /// <summary>
        /// Work queue used by the BeginInjectInput overloads; exceptions thrown by queued work
        /// arrive on its UnhandledException event, which the constructor routes to
        /// ExceptionManager.
        /// </summary>
        InvokeQueue injectInputWorker = new InvokeQueue();

        /// <summary>
        /// Filled by LoadMenus from each document's /weltezo.menus/errorHandler/exception nodes,
        /// one MenuErrorHandler per node.
        /// </summary>
        MenuErrorHandlerLibrary errorHandlerLibrary = new MenuErrorHandlerLibrary();

        internal MenuErrorHandlerLibrary ErrorHandlerLibrary
        {

            get { return errorHandlerLibrary; }

        }

        #endregion



        #region Construction



        /// <summary>
        /// Receives this manager in RegisterActions.
        /// </summary>
        ActionProvider Provider = new ActionProvider();


        /// <summary>
        /// Factories keyed by XML element name; OpenMenu uses the node name (for example
        /// "rootMenu") to pick one, so every element listed in the LoadMenus XPath needs a factory
        /// here.
        /// </summary>
        Dictionary<String, IMenuFactory> menuConstructors = new Dictionary<string, IMenuFactory>();

        /// <summary>
        /// Owns every registered plugin; its plugin list supplies the extra schemas in MenuSchema,
        /// and LoadMenus hands each parsed document to it.
        /// </summary>
        PluginManager pluginManager = new PluginManager();


        /// <summary>
        /// Non-debug construction: exception records from ExceptionManager are routed to the
        /// primary stack, and stack executors are not added to the static Executors map.
        /// </summary>
        public MenuManager() : this(false) {
        }

        /// <summary>
        /// Backing delegate for MenuSchemaError, invoked by MenuSchemaValidation after the error
        /// has been added to MenuLoadErrors.
        /// </summary>
        MenuSchemaErrorHandler menuSchemaError;
        public event MenuSchemaErrorHandler MenuSchemaError
        {
            add
            {
                menuSchemaError += value;
            }
            remove
            {
                menuSchemaError -= value;
            }
        }


        /// <summary>
        /// The order matters. The executor must exist before RegisterActions registers names on it,
        /// and PluginManager.MenuManager is set before any plugin is registered. The language is
        /// chosen before any stack is created, and the primary stack must exist before MacroPlugin,
        /// which takes its executor. Passing true keeps ExceptionManager records away from the
        /// primary stack and records each stack's executor in Executors.
        /// </summary>
        public MenuManager(bool debug)

        {

            // Set first because RegisterStack reads DebugMode when the stacks are created later in
            // this constructor.
            DebugMode = debug;

            Executor = new ScriptExecutor();
            ProviderBase.Executor = Executor;

            // Six built-in element types. RegisterMenuType throws on a repeated id, so a plugin
            // cannot register another factory for any of these names.
            RegisterMenuType("menu", new MenuFactory());
            RegisterMenuType("abstractMenu", new AbstractMenuFactory());
            RegisterMenuType("rootMenu", new RootMenuFactory());
            RegisterMenuType("templateMenu", new TemplateMenuFactory());
            RegisterMenuType("shutdownMenu", new ShutdownMenuFactory());
            RegisterMenuType("mainMenu", new MainMenuFactory());

            PluginManager.MenuManager = this;

            RegisterActions();


            // Exception records are turned into menu errors only outside debug mode and only when
            // a global ExceptionManager already exists at construction time.
            if (!debug && ExceptionManager.Manager != null)
            {
                ExceptionManager.Manager.ExceptionRecorded += Manager_ExceptionRecorded;
            }

            // Stores this instance under the Menu.MenuManager property registered just above in
            // RegisterActions.
            Executor.SetProperty("Menu.MenuManager", this);

            injectInputWorker.UnhandledException += injectInputWorker_UnhandledException;

            // Plugins are registered before any menu is loaded, so their schemas are present when
            // MenuSchema is first built during the first LoadMenus call.
            PluginManager.RegisterPlugin(new VariablesMenuPlugin());
            PluginManager.RegisterPlugin(new ListSelectPlugin());
            PluginManager.RegisterPlugin(new MathsMenuPlugin());
            PluginManager.RegisterPlugin(new ActionScriptPlugin());
            PluginManager.RegisterPlugin(new MenuPropertyAuthorCredentialsPlugin());
            PluginManager.RegisterPlugin(new MutexMenuGroupPlugin());


            // Load language encoding

            if (System.Configuration.ConfigurationManager.AppSettings["MenuLanguage"] != null)
            {
                // A MenuLanguage app setting sets the language first; CultureInfo throws for a
                // name it does not recognise, and that aborts construction.
                LanguageLibrary.Language = new CultureInfo(System.Configuration.ConfigurationManager.AppSettings["MenuLanguage"]);
            }



            // Check for command line override

            foreach (string arg in Environment.GetCommandLineArgs())
            {

                // The match is a substring test, so the prefix can appear anywhere in an argument;
                // removing it leaves the culture name, as in "/menuLanguage:fr-FR" giving "fr-FR".
                // Because this runs after the app setting, the command line wins, and with several
                // such arguments the last one applies.
                if (arg.Contains("/menuLanguage:"))
                {

                    string argLanguage = arg.Replace("/menuLanguage:", "");

                    LanguageLibrary.Language = new CultureInfo(argLanguage);

                }

            }



            // Create primary stack

            PrimaryStack = CreateStack(PrimaryStackId);
            // Only the primary stack is switched on for input here; ProcessInjectInput skips any
            // stack whose EnabledForInput is false.
            PrimaryStack.EnabledForInput = true;

            // Create touch stack

            TouchStack = new TouchStack(this);
            // TouchStack goes through RegisterStack like any other stack, so it also gets the
            // Disposed handler and, in debug mode, an Executors entry. The MacroPlugin registered
            // next takes PrimaryStack.Executor, so it has to come after the stack is created.
            RegisterStack(TouchStack);

            // Register workers

            PluginManager.RegisterPlugin(new MacroPlugin(PrimaryStack.Executor, PluginManager));

        }

        #endregion



        /// <summary>
        /// Subscribed only when not in debug mode. Matching exceptions go to the primary stack and
        /// no other stack.
        /// </summary>
        void Manager_ExceptionRecorded(object sender, ExceptionRecordedArgs e)
        {
            // IsSubclassOf does not match ObvolinMenuErrorBaseException itself, only derived types.
            // Exceptions raised through reflection are unwrapped one level.
            if (e.Exception.GetType().IsSubclassOf(typeof(ObvolinMenuErrorBaseException)))
            {
                PrimaryStack.HandleMenuException((ObvolinMenuErrorBaseException)e.Exception);
            }
            else if (e.Exception is TargetInvocationException && e.Exception.InnerException != null &&
                e.Exception.InnerException.GetType().IsSubclassOf(typeof(ObvolinMenuErrorBaseException)))
            {
                PrimaryStack.HandleMenuException((ObvolinMenuErrorBaseException)e.Exception.InnerException);
            }
        }



        /// <summary>
        /// Logs exceptions thrown by work queued through BeginInjectInput, so a failing injection
        /// does not end the queue's caller silently.
        /// </summary>
        void injectInputWorker_UnhandledException(object sender, UnhandledExceptionEventArgs e)

        {

            ExceptionManager.LogException(e.ExceptionObject as Exception, TraceEventType.Error);

        }



        /// <summary>
        /// Registers the one event and the three properties this manager uses on Executor.
        /// Menu.ErrorMessage is set by ErrorReport, Menu.MenuManager by the constructor and
        /// Menu.LastInputType by each ProcessInjectInput call.
        /// </summary>
        void RegisterActions()

        {

            Provider.RegisterProvider(this);
            Executor.RegisterEvent("Menu.Move.UpRootOrLatched");
            Executor.RegisterProperty("Menu.ErrorMessage");
            Executor.RegisterProperty("Menu.MenuManager");

            Executor.RegisterProperty("Menu.LastInputType");
        }



        /// <summary>
        /// Backing field for PrimaryStack. The constructor fills it from CreateStack, and
        /// ErrorReport, Manager_ExceptionRecorded and the ItemSelected forwarding all use it.
        /// </summary>
        MenuStack softkeyMenuStack;
        public MenuStack PrimaryStack
        {
            get { return softkeyMenuStack; }
            set { softkeyMenuStack = value; }
        }

        public TouchStack TouchStack { get; set; }


        bool debugMode = false;

        public bool DebugMode
        {
            get { return debugMode; }
            // Protected setter; in this class DebugMode is assigned only in the constructor,
            // before any stack is registered.
            protected set { debugMode = value; }
        }



        /// <summary>
        /// Shared store of MenuLanguage entries. Translation nodes from every loaded document are
        /// added here, and OpenMenu and FinishLoad read it.
        /// </summary>
        LanguageLibrary languages = new LanguageLibrary();

        public LanguageLibrary LanguageLibrary
        {
            get { return languages; }
        }


        #region Menu Loading

        /// <summary>
        /// Loads every *.xml file in the top level of the folder, then calls FinishLoad, so this
        /// overload completes loading by itself. An exception from any file stops the loop before
        /// FinishLoad runs.
        /// </summary>
        public void LoadMenuFolder(DirectoryInfo folder, MenuTypeChecker typeValidator)
        {
            foreach (FileInfo file in folder.GetFiles("*.xml"))
            {
                this.LoadMenuFile(file, typeValidator);
            }
            FinishLoad();
        }

        /// <summary>
        /// Loads *.amx files, searching subfolders when recursive is true. Types are resolved only
        /// from libraryAssemblies, in order, and the first match is used. This overload does not
        /// call FinishLoad, so templates are built and stacks final-loaded only when FinishLoad is
        /// called afterwards.
        /// </summary>
        public void LoadMenuFolder(String path, bool recursive, IEnumerable<Assembly> libraryAssemblies)
        {
            MenuTypeChecker TypeChecker = (string typeName) =>
            {
                Type menuType = null;
                foreach (var assembly in libraryAssemblies)
                {
                    menuType = assembly.GetType(typeName);
                    if (menuType != null)
                    {
                        return menuType;
                    }
                }
                return null;
            };

            foreach (var file in Directory.GetFiles(path, "*.amx", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                this.LoadMenuFile(new FileInfo(file), TypeChecker);
            }
        }

        /// <summary>
        /// Opens the file read-only and closes it once LoadMenus returns or throws. The file name,
        /// not the full path, labels any schema errors. The result holds only the top-level menus
        /// of that file.
        /// </summary>
        public List<IMenu> LoadMenuFile(FileInfo item, MenuTypeChecker typeValidator)
        {
            using (Stream stream = new FileStream(item.FullName, FileMode.Open, FileAccess.Read))
            {
                return LoadMenus(item.Name, stream, typeValidator);
            }
        }

        /// <summary>
        /// Loads every embedded resource whose name ends in .amx; like the folder overload that
        /// takes a path, it leaves FinishLoad to the caller.
        /// </summary>
        public void LoadMenusFromAssembly(Assembly targetAssembly, IEnumerable<Assembly> libraryAssemblies)
        {
            LoadFromAssembly(targetAssembly, ".amx", libraryAssemblies);
        }


        /// <summary>
        /// The resource suffix comes from the current culture name with dashes turned into
        /// underscores: "en-GB" gives ".en_GB.aml". Only ObvolinMenuSchemaException is caught. It
        /// is logged and the language falls back to en-GB, but nothing is loaded again for that
        /// culture.
        /// </summary>
        public void LoadLanguageFromAssembly(Assembly targetAssembly, IEnumerable<Assembly> libraryAssemblies)
        {
            try
            {
                string fileExtension = "." + LanguageLibrary.Language.ToString().Replace("-", "_") + ".aml";
                LoadFromAssembly(targetAssembly, fileExtension, libraryAssemblies);
            }
            catch (ObvolinMenuSchemaException e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
                // Revert to base language
                LanguageLibrary.Language = new CultureInfo("en-GB");
            }
        }

        /// <summary>
        /// Loads every .aml resource whatever its culture, so all language packs go into one
        /// LanguageLibrary. Allowed only in debug mode; otherwise it throws NotSupportedException
        /// before anything is read.
        /// </summary>
        public void LoadAllLanguagesFromAssembly(Assembly targetAssembly, IEnumerable<Assembly> libraryAssemblies)
        {
            if (DebugMode == false)
                throw new NotSupportedException("Used to test language packs from the menu debugger," +
                    " use LoadLanguageFromAssembly to load language normally.");

            LoadFromAssembly(targetAssembly, ".aml", libraryAssemblies);

        }

        /// <summary>
        /// Opens a stream for every resource whose name ends with resourceExtension before any
        /// parsing begins; AddMenus closes each one after loading it. The type checker tries
        /// targetAssembly first and then each library assembly in order, and returns null when none
        /// of them defines the type.
        /// </summary>
        protected void LoadFromAssembly(Assembly targetAssembly, string resourceExtension, IEnumerable<Assembly> libraryAssemblies)
        {
            Dictionary<string, Stream> menus = new Dictionary<string, Stream>();

            foreach (var resourceName in targetAssembly.GetManifestResourceNames())
            {
                if (resourceName.EndsWith(resourceExtension))
                {
                    menus.Add(resourceName, targetAssembly.GetManifestResourceStream(resourceName));
                }
            }

            MenuTypeChecker TypeChecker = (string typeName) =>
            {
                Type menuType = null;
                menuType = targetAssembly.GetType(typeName);
                if (menuType != null)
                {
                    return menuType;
                }

                foreach (var assembly in libraryAssemblies)
                {
                    menuType = assembly.GetType(typeName);
                    if (menuType != null)
                    {
                        return menuType;
                    }
                }

                return null;
            };

            AddMenus(menus, TypeChecker);
        }

        /// <summary>
        /// Loads each stream in dictionary enumeration order and closes it in finally, whether
        /// loading succeeds or throws. An XmlException from a menu is rethrown as
        /// ObvolinMenuException naming the resource key; other exceptions pass through unchanged
        /// and stop the remaining loads.
        /// </summary>
        public void AddMenus(Dictionary<string, Stream> xmlMenus, MenuTypeChecker typeValidator)
        {
            foreach (KeyValuePair<string, Stream> item in xmlMenus)
            {
                try
                {
                    LoadMenus(item.Key, item.Value, typeValidator);
                }
                catch (XmlException e)
                {
                    throw new ObvolinMenuException(String.Format("Error loading menu '{0}'. Please see inner exception for more details.", item.Key), e);
                }
                finally
                {
                    item.Value.Close();
                }
            }

        }


        /// <summary>
        /// Must run after all menu files are loaded. Templates are built from every language
        /// gathered so far, then each stack's FinalLoad runs and FinishedLoading is raised.
        /// </summary>
        public void FinishLoad()
        {
            Library.BuildMenuTemplates(languages);
            FinalLoad();
        }



        public event EventHandler ShuttingDown;

        /// <summary>
        /// ShuttingDown is raised with null event args before any stack is closed, so handlers
        /// still see open stacks. Stacks stay registered after Close; removal happens only through
        /// Dispose.
        /// </summary>
        public void Close()
        {
            if(ShuttingDown != null)
            {
                ShuttingDown(this, null);
            }
            // close all stacks
            foreach (var stack in Stacks.Values)
            {
                // Enumerates Stacks directly, so this relies on stack.Close not adding or removing
                // stacks.
                stack.Close();
            }
        }

        private void FinalLoad()
        {
            // clone to a list as can be modified as loads happen
            foreach (var stack in Stacks.Values.ToList())
            {
                // Each stack's FinalLoad runs over a snapshot of the stacks that existed when the
                // loop started; stacks created during it are not final-loaded by this loop.
                stack.FinalLoad();
            }

            if (FinishedLoading != null)
                FinishedLoading(this, EventArgs.Empty);
        }

        #endregion




        #region Xml validation.



        /// <summary>
        /// Parsing, validation and construction happen in a fixed order. The schema set is
        /// attached, then the document is parsed, and a parse failure becomes
        /// ObvolinMenuSchemaException. Validation follows, then translations, plugin data, menus
        /// and error handlers are loaded. A null stream throws ArgumentException. The returned list
        /// holds only top-level menus; nested menus are added to Library but not returned.
        /// </summary>
        protected List<IMenu> LoadMenus(string menuFile, Stream xmlMenuFile, MenuTypeChecker typeValidator)
        {
            List<IMenu> menus = null;

            if (xmlMenuFile != null)
            {

                XmlDocument doc = new XmlDocument();

                // First access to MenuSchema builds and compiles the shared schema set, so the
                // plugins registered at that moment decide which plugin schemas are included.
                doc.Schemas.Add(MenuSchema);

                try
                {
                    doc.Load(xmlMenuFile);
                }
                catch (XmlException e)
                {
                    throw new ObvolinMenuSchemaException(menuFile, e);
                }

                ValidationEventHandler eventHandler = (object sender, ValidationEventArgs args) =>
                {
                    MenuSchemaValidation(menuFile, args);
                };

                try
                {
                    // Because a handler is supplied, validation problems are reported to
                    // MenuSchemaValidation and recorded rather than thrown, and loading continues
                    // with the document as parsed. An XmlSchemaException that still escapes is
                    // wrapped with the file name.
                    doc.Validate(eventHandler);
                }
                catch (XmlSchemaException e)
                {
                    throw new ObvolinMenuSchemaException(menuFile, e);
                }

                // Load Language Tags

                foreach (XmlNode translationNode in doc.SelectNodes("/weltezo.menus/language/translation"))
                {
                    // Translations are added before the menus of the same document are opened, so
                    // OpenMenu can find a MenuLanguage by menu id. Each entry is built for the
                    // current LanguageLibrary.Language.
                    MenuLanguage language = new MenuLanguage(translationNode, LanguageLibrary.Language);
                    languages.Add(language);
                }


                // Load up each plugin

                pluginManager.LoadDocument(doc, languages.Lookup("Menu.Plugins"));



                // Plugins receive the whole document together with the "Menu.Plugins" language
                // entry before the menus are opened. Menus are then opened from direct children of
                // the root with an empty stack id, so no MainMenu gets a StackId from this path.
                XmlNode menuRoot = doc.SelectSingleNode("/weltezo.menus");

                menus = LoadMenus(menuRoot, String.Empty);

                // Each exception node becomes a handler added to the shared ErrorHandlerLibrary.
                // Types named in it are resolved through typeValidator, and Library is passed so
                // the handler can reach menus.
                foreach (XmlNode exceptionNode in doc.SelectNodes("/weltezo.menus/errorHandler/exception"))
                {
                    MenuErrorHandler errHandler = new MenuErrorHandler();
                    errHandler.LoadXml(exceptionNode, typeValidator, Library);
                    ErrorHandlerLibrary.Add(errHandler);
                }

            }
            else
            {
                throw new ArgumentException("Unable to load menu from null stream.", "xmlMenuFile");
            }

            return menus;

        }



        /// <summary>
        /// Built once by MenuSchema and reused for every document loaded afterwards.
        /// </summary>
        XmlSchemaSet menuSchema;


        public XmlSchemaSet MenuSchema
        {

            // Lazily builds the schema set on first access and returns the same instance
            // afterwards. Errors in the schemas themselves are recorded under the name "schema"
            // through MenuSchemaValidation rather than thrown.
            get
            {
                if (menuSchema == null)
                {

                    ValidationEventHandler schemaValidation = (object sender, ValidationEventArgs args) =>
                    {
                        MenuSchemaValidation("schema", args);
                    };


                    // Load default menu schema

                    var currentAssembly = Assembly.GetExecutingAssembly();
                    // The core XSD is read from an embedded resource of this assembly;
                    // LoadMenuSchema logs read errors rather than throwing them.
                    var defaultMenuSchema = LoadMenuSchema(currentAssembly, "Weltezo.Menus.Schemas.Weltezo.Menus.xsd");

                    menuSchema = new XmlSchemaSet();
                    menuSchema.ValidationEventHandler += schemaValidation;
                    // The resolver is built over the same assembly and resource prefix, so schema
                    // references are looked up under Weltezo.Menus.Schemas.
                    menuSchema.XmlResolver = new MenuSchemaResolver(currentAssembly, "Weltezo.Menus.Schemas");
                    menuSchema.Add(defaultMenuSchema);

                    // Load all the plugin Schemas

                    foreach (IMenuPlugin plug in pluginManager.Plugins.Values)
                    {
                        // A plugin that returns null from GetSchema adds nothing; every non-null
                        // schema joins the set.
                        XmlSchema plugSchema = plug.GetSchema();
                        if (plugSchema != null)
                            menuSchema.Add(plugSchema);
                    }



                    // Compiling here makes schema errors appear when the set is built, through the
                    // handler above, rather than during document validation.
                    menuSchema.Compile();
                }
                return menuSchema;
            }
        }

        /// <summary>
        /// Static, and it reports schema read errors only to ExceptionManager, not to
        /// MenuLoadErrors or MenuSchemaError.
        /// </summary>
        public static XmlSchema LoadMenuSchema(Assembly currentAssembly, string resourcePath)
        {
            ValidationEventHandler schemaValidation = (object sender, ValidationEventArgs args) =>
            {
                ExceptionManager.LogException(args.Exception, TraceEventType.Error);
            };
            return XmlSchema.Read(currentAssembly.GetManifestResourceStream(resourcePath),
                new ValidationEventHandler(schemaValidation));
        }


        /// <summary>
        /// Every validation event, whatever its Severity, becomes an ObvolinMenuSchemaException. It
        /// is appended to MenuLoadErrors and then passed to MenuSchemaError handlers, if any are
        /// attached.
        /// </summary>
        private void MenuSchemaValidation(string menuName, ValidationEventArgs error)
        {
            var schemaException = new ObvolinMenuSchemaException(menuName, error.Exception);

            menuLoadErrors.Add(schemaException);

            if (menuSchemaError != null)
            {
                menuSchemaError(schemaException);
            }
        }

        #endregion



        /// <summary>
        /// Selects only the direct children of rootNode with one of the six registered menu element
        /// names and opens each one in document order. A null root returns an empty list. stackId
        /// is passed on as the prefix that OpenMenu applies to MainMenu.
        /// </summary>
        internal List<IMenu> LoadMenus(XmlNode rootNode, string stackId)
        {

            List<IMenu> menus = new List<IMenu>();

            if (rootNode != null)
            {

                foreach (XmlNode menuNode in rootNode.SelectNodes("menu | rootMenu | shutdownMenu | mainMenu | abstractMenu | templateMenu"))
                {

                    menus.Add(OpenMenu(menuNode, stackId));
                }
            }
            return menus;

        }



		#region menu Constructors

		/// <summary>
		/// Used by plugins to create instances of new menu types.
		/// </summary>
		protected Dictionary<String, IMenuFactory> MenuFactories
		{
			get { return menuConstructors; }
			set { menuConstructors = value; }
		}

		/// <summary>
		/// Each element name can have one factory; registering a name a second time throws
		/// ObvolinMenuException, so plugins must use new element names.
		/// </summary>
		public void RegisterMenuType(String typeId, IMenuFactory factory)
		{
			if (MenuFactories.ContainsKey(typeId))
			{
				throw new ObvolinMenuException("A factory has already been registered for the menu type " + typeId);
			}
			MenuFactories.Add(typeId, factory);
		}

        #endregion



        /// <summary>
        /// Opens or references an already open root.  If the root has children they are used to configure the menu, otherwise the root is
        /// assumes to be a link to a previously configured or to be configured root.
        /// '/weltezo.menus/menu' is used to specify generic menus
        /// '/weltezo.menus/rootMenu' is used to specify root menus
        /// </summary>		
        public IMenu OpenMenu(XmlNode menuNode)
        {
            return OpenMenu(menuNode, string.Empty);
        }

        /// <summary>
        /// A node creates a menu when its id is unknown or held by an AbstractMenu placeholder;
        /// otherwise it reconfigures the existing menu. A missing id throws. An empty node throws
        /// when no real menu exists yet. A non-abstract element whose name differs from the
        /// existing menu's MenuType throws ApplicationException. After that, nested menus under
        /// menuItem and input are opened recursively with the same prefix.
        /// </summary>
        public IMenu OpenMenu(XmlNode menuNode, string prefix)
        {
            IMenu menu;
            string menuId;

            XmlNode idAttribute = menuNode.SelectSingleNode("@id");
            if (idAttribute != null)
                menuId = idAttribute.Value;
            else
                throw new ObvolinMenuException("Menu XML error - menu defined or referenced with no id: \n" + menuNode.OuterXml);

            // The language entry is looked up by menu id and passed to LoadXml in both the create
            // path and the reconfigure path.
            MenuLanguage language = languages.Lookup(menuId);


            menu = Library.Items(menuId);


            // if no existing menu or existing menu is template menu
            if (menu == null || menu is AbstractMenu)
            {
                // A node needs child nodes to define a menu. A childless node cannot create a new
                // menu, and it cannot replace a placeholder either.
                if (menuNode.ChildNodes.Count > 0)
                {
                    // menu exists but is a template menu - replace with real menu
                    if (menu is AbstractMenu)
                        Library.Remove(menuId);

                    // Check for the node name in the List of implemented types
                    IMenuFactory constructor;
                    // The element name picks the factory, so for example a rootMenu element is
                    // built by the factory registered under "rootMenu"; a name with no factory
                    // throws.
                    if (!MenuFactories.TryGetValue(menuNode.Name, out constructor))
                    {
                        throw new ObvolinMenuException("Couldn't created menu with unregistered type");
                    }

                    // Make a new menu with the id and type from the XML node
                    menu = constructor.New(menuId, Library, PluginManager);

                    // If it is a persistent menu, then let it read it's own node
                    if (menu is IPersistMenu)
                        ((IPersistMenu)menu).LoadXml(menuNode, language);


                    // Only a MainMenu takes the prefix, as its StackId; an empty or null prefix
                    // leaves StackId unchanged.
                    if (menu is MainMenu && String.IsNullOrEmpty(prefix) == false)
                    {
                        ((MainMenu)menu).StackId = prefix;
                    }


                    // Add to the Menu Library
                    if (menu is TemplateMenu)
                    {
                        // Templates are stored apart from ordinary menus; FinishLoad later builds
                        // them through Library.BuildMenuTemplates.
                        Library.AddTemplate(menu);
                    }
                    else
                    {
                        Library.Add(menu);
                    }

                }
                else
                {
                    // A childless element is rejected here instead of being treated as a reference
                    // to a menu that does not yet exist.
                    throw new ObvolinMenuException("Couldn't create menu without content.  Blank menus may be treated as an old style menuLink - if the menu is supposed to be blank include some redundant text such as a description.");
                }
            }

            // if existing menu is not a template
            else
            {
                // An abstractMenu element naming an existing real menu changes nothing, so
                // abstract declarations can appear in any file without overwriting the definition.
                if (menuNode.Name != "abstractMenu")
                {
                    // For example, a menu first built from a rootMenu element and later met as a
                    // menu element throws here, and its XML is not loaded again.
                    if (menuNode.Name != menu.MenuType)
                    {
                        throw new ApplicationException(
                            String.Format("Two menus with the ID '{0}' have been found with incompatible types. " +
                            "You have one menu defined as '{1}' and the other as '{2}'. " +
                            "You may have forgotten to use the correct type on one of the calling tags.",
                            menu.Id,
                            menuNode.Name, menu.MenuType));
                    }

                    // If it is a persistent menu, then let it read it's own node
                    if (menu is IPersistMenu)
                        ((IPersistMenu)menu).LoadXml(menuNode, language);
                }
            }


            // load up sub menus for child menu items and inputs

            foreach (XmlNode subMenuNode in menuNode.SelectNodes("menuItem/menu | input/menu"))
            {
                // The returned menus are discarded; each nested menu is added to Library by the
                // recursive call.
                OpenMenu(subMenuNode, prefix);
            }

            return menu;
        }




        #region External Trigger


        /// <summary>
        /// Signature for the string-based InjectInput and InjectPanelInput actions.
        /// </summary>
        public delegate void InjectInputHandler(String type, String id, String group, int index);

        [MenuActionAttribute("InjectInput", null, true, MenuAPIVisibility.Included )]
        public void InjectInput(String type, String id, String group, int index)

        {

            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a MenuEventTypes member. The input is tagged as coming from the Menu source.
            MenuEventTypes eventType = (MenuEventTypes)Enum.Parse(typeof(MenuEventTypes), type);

            ProcessInjectInput(InputSources.Menu, eventType, id, group, index, null, null);

        }



        [MenuActionAttribute("InjectPanelInput", typeof(InjectInputHandler), null, true, MenuAPIVisibility.Included )]
        public void InjectPanelInput(String type, String id, String group, int index)

        {

            // Same as InjectInput except that the input is tagged with the Panel source.
            MenuEventTypes eventType = (MenuEventTypes)Enum.Parse(typeof(MenuEventTypes), type);

            ProcessInjectInput(InputSources.Panel, eventType, id, group, index, null, null);

        }



        public delegate void InjectValueChangeInputHandler(String id, String group, int index, float value, float oldValue);


        [MenuActionAttribute("InjectValueChangeInput", typeof(InjectValueChangeInputHandler), null, false, MenuAPIVisibility.Included )]
        public void InjectValueChangeInput(String id, String group, int index, float value, float oldValue)
        {
            // Sources are combined with a bitwise OR, so one fader change is tagged as both Panel
            // and Menu input.
            InputSources sources = InputSources.Panel | InputSources.Menu;
            MenuEventTypes eventType = MenuEventTypes.OnFaderChange;
            // An oldValue of -1 is passed to LevelMatch as null; the raw value and oldValue go
            // along unchanged as parameters, so scripts see -1 as given.
            ActionParameter[] values = new ActionParameter[] { 
                new ActionParameter("level", Maths.LevelAdjust.LevelMatch(oldValue == -1 ? (float?)null : (float?)oldValue, value)),
                new ActionParameter("value", value),
                new ActionParameter("oldValue", oldValue)};

            ProcessInjectInput(sources, eventType, id, group, index, null, null, values);

        }


        public delegate void InjectRangeInputHandler(String type, String id, String group, List<int> indexList);


        [MenuActionAttribute("InjectRangeInput", typeof(InjectRangeInputHandler), null, false, MenuAPIVisibility.Included, TestVisible = true)]
        public void InjectInput(String eventType, String id, String group, List<int> indexList)
        {

            // Parses the event name the same way as InjectInput and then takes the range overload,
            // so the source becomes PreviewRange for OnPreviewRangeSelect and Panel for every
            // other event.
            MenuEventTypes event_type = (MenuEventTypes)Enum.Parse(typeof(MenuEventTypes), eventType);

            InjectInput(event_type, id, group, indexList);

        }
        #endregion





        #region New Trigger Interface



        /// <summary>
        /// Captures the arguments and queues the single-index injection on injectInputWorker.
        /// Exceptions from the queued work surface through the worker's UnhandledException event,
        /// not to this caller.
        /// </summary>
        public void BeginInjectInput(MenuEventTypes eventType, string id, string group, int index, params ActionParameter[] parameters)
        {

            injectInputWorker.Invoke(new VoidHandler(delegate ()
            {
                InjectInput(eventType, id, group, index, parameters);
            }));

        }

        /// <summary>
        /// Used to inject an input into all running menus.
        /// </summary>

        public void InjectInput(MenuEventTypes eventType, string id, string group, int index, params ActionParameter[] parameters)
        {
            // Single-index inputs with no explicit source are tagged as Panel input.
            InjectInput(InputSources.Panel, eventType, id, group, index, parameters);
        }

        /// <summary>
        /// Used to inject an input that has no index, such as a command, into all running menus.
        /// </summary>
        public void InjectInput(MenuEventTypes eventType, string id, string group)
        {
            // Inputs without an index are sent with index 0.
            InjectInput(eventType, id, group, 0);
        }

        /// <summary>
        /// Used to inject an input into all running menus.
        /// </summary>
        public void InjectInput(InputSources inputSource, MenuEventTypes eventType, string id, string group, int index, params ActionParameter[] parameters)
        {
            ProcessInjectInput(inputSource, eventType, id, group, index, null, null, parameters);
        }


        public void InjectInput(MenuEventTypes eventType, string id, string group, int index, string rootKeyClass, RangeSelectFilterHandler rangeSelectFilter, params ActionParameter[] parameters)
        {

            // Lets the caller pass rootKeyClass and a range-select filter that the other
            // single-index overloads pass as null; the source is fixed to Panel.
            ProcessInjectInput(InputSources.Panel, eventType, id, group, index, rootKeyClass, rangeSelectFilter, parameters);

        }


        #endregion





        #region New Trigger Interface - Ranges



        /// <summary>
        /// Range version of BeginInjectInput; indexList is captured by reference, so changes made
        /// to it before the queued work runs are seen by that work.
        /// </summary>
        public void BeginInjectInput(MenuEventTypes eventType, string id, string group, List<int> indexList)
        {

            injectInputWorker.Invoke(new VoidHandler(delegate ()
            {
                InjectInput(eventType, id, group, indexList);
            }));

        }



        public void InjectInput(MenuEventTypes eventType, string id, string group, List<int> indexList)
        {
            InjectInput(eventType, id, group, indexList, null, null);
        }

        public void InjectInput(MenuEventTypes eventType, string id, string group, List<int> indexList, String rootKeyClass, RangeSelectFilterHandler rangeSelectFilter, params ActionParameter[] parameters)
        {

            // OnPreviewRangeSelect is the only event tagged as PreviewRange input; every other
            // range event is tagged as Panel.
            ProcessInjectInput(eventType == MenuEventTypes.OnPreviewRangeSelect ? InputSources.PreviewRange : InputSources.Panel, eventType, id, group, indexList, rootKeyClass, rangeSelectFilter, parameters);

        }


        #endregion


        /// <summary>
        /// Raised before stacks are locked for each injection. EndInput is raised from finally, so
        /// it also follows an injection that threw.
        /// </summary>
        public event EventHandler<InjectInputArgs> StartInput;

        public event EventHandler<InjectInputArgs> EndInput;


        /// <summary>
        /// Forwards the primary stack's ItemSelected only while RegisterForItemSelectedEvent is in
        /// effect.
        /// </summary>
        public event EventHandler<MenuItemSelectedEventArgs> ItemSelected;


        /// <summary>
        /// StartInput runs inside the try, so even if a StartInput handler throws, the finally
        /// block still unlocks every stack and raises EndInput.
        /// </summary>
        private void ProcessInjectInput(InputSources source, MenuEventTypes eventType, string id, string group, int index,
            string rootKeyClass, RangeSelectFilterHandler rangeSelectFilter, params ActionParameter[] parameters)
        {
            try
            {
                if (StartInput != null)
                {
                    StartInput(this, new InjectInputArgs(source, eventType, id, group, index));
                }

                // Every stack is locked, including stacks that do not take this input, so that no
                // stack's menus change while the input is being handled.
                LockAllMenuChanges();


                // The input id, not the event type, is stored as Menu.LastInputType, and it is set
                // before any stack sees the input.
                Executor.SetProperty("Menu.LastInputType", id);

                // Pass the input to all enabled stacks.

                foreach (var stack in stacks.Values)
                {
                    // Stacks whose Enabled or EnabledForInput is false are skipped; the loop
                    // enumerates stacks directly, so a stack handler must not add or remove
                    // stacks.
                    if (stack.Enabled && stack.EnabledForInput)
                        stack.InjectInput(source, eventType, id, group, index, rootKeyClass, rangeSelectFilter, parameters);
                }

            }
            finally
            {
                // UnlockAllMenuChanges logs each stack's unlock failure instead of throwing, so
                // EndInput is still raised.
                UnlockAllMenuChanges();

                if (EndInput != null)
                {
                    EndInput(this, new InjectInputArgs(source, eventType, id, group, index));
                }
            }

        }

        /// <summary>
        /// Range counterpart of the method above. Here Menu.LastInputType is set before the stacks
        /// are locked, and both StartInput and EndInput are given InputSources.Panel whatever
        /// source is passed to the stacks.
        /// </summary>
        private void ProcessInjectInput(InputSources source, MenuEventTypes eventType, string id, string group, List<int> indexList, String rootKeyClass, RangeSelectFilterHandler rangeSelectFilter, params ActionParameter[] parameters)
        {
            try
            {
                if (StartInput != null)
                {
                    StartInput(this, new InjectInputArgs(InputSources.Panel, eventType, id, group, indexList));
                }

                Executor.SetProperty("Menu.LastInputType", id);


                LockAllMenuChanges();

                // Pass the input to all enabled stacks.

                foreach (var stack in stacks.Values)
                {
                    if (stack.Enabled && stack.EnabledForInput)
                        stack.InjectInput(source, eventType, id, group, indexList, rootKeyClass, rangeSelectFilter, parameters);
                }

            }
            finally
            {
                UnlockAllMenuChanges();

                if (EndInput != null)
                {
                    EndInput(this, new InjectInputArgs(InputSources.Panel, eventType, id, group, indexList));
                }
            }

        }


        /// <summary>
        /// Acts only on items with exactly two pages, switching to the one that is not current.
        /// With pages "A" and "B" and the item on "A", it moves to "B"; items with one page or
        /// three pages are left alone.
        /// </summary>
        [MenuActionAttribute("SwapPage")]
        public void SwapMenuItemPage(MenuItem item)
        {
            var pageList = item.Pages;
            if (pageList.Count != 2)
                return;

            foreach (var page in pageList)
            {
                if (page != item.Page)
                {
                    item.Page = page;
                    break;
                }
            }
        }

        /// <summary>
        /// The id is looked up among items first and then among prompts; if neither holds it,
        /// nothing happens. The change is not recursive.
        /// </summary>
        [MenuActionAttribute("SetIdItemToPage")]
        public void SetMenuItemPage(IMenu menu, string itemId, string page)
        {
            MenuItem item;
            if (menu.LookupItem(itemId, out item) || menu.LookupPrompt(itemId, out item))
                SetMenuItemPage(item, page);
        }

        /// <summary>
        /// Same lookup as SetIdItemToPage, but the page is also applied down through each item's
        /// local page chain.
        /// </summary>
        [MenuActionAttribute("SetIdItemToPageRecursive", typeof(MenuItemIdInMenuPageHandler))]
        public void SetMenuItemPageRecursive(IMenu menu, string itemId, string page)
        {
            MenuItem item;
            if (menu.LookupItem(itemId, out item) || menu.LookupPrompt(itemId, out item))
                ChangePage(item, page, true);
        }

        public void SetMenuItemPage(MenuItem item, string page)
        {
            ChangePage(item, page, false);
        }

        /// <summary>
        /// Applies the page recursively to every item, but only where the page name matches
        /// exactly.
        /// </summary>
        [MenuActionAttribute("SetAllItemsToPage")]
        public void SetMenuItemsPage(IMenu menu, string page)
        {
            foreach (MenuItem item in menu.Items)
            {
                ChangePage(item, page, true, true);
            }
        }

        [MenuActionAttribute("Stack.SetCurrentMenuItemsPage", typeof(Action<string, string>))]
        public void SetStackCurrentMenuItemsPage(string stackId, string page)
        {
            // Throws ObvolinMenuException for an empty or unknown stack id before the dictionary
            // is indexed. A stack with no current menu is left unchanged.
            ValidateStackId(stackId);
            var stack = Stacks[stackId];

            var menu = stack.CurrentMenu;

            if (menu != null)
            {
                foreach (MenuItem item in menu.Items)
                {
                    ChangePage(item, page, false);
                }
            }
        }

        [MenuActionAttribute("Stack.RefreshMenuItems", typeof(Action<string>))]
        public void RefreshStackMenu(string stackId)
        {
            // Validates the id and then asks the stack to refresh the items of its current menu.
            ValidateStackId(stackId);
            var stack = Stacks[stackId];
            stack.RefreshCurrentMenuItems();
        }

        [MenuActionAttribute("ToggleIdItemPageAndSetOthers")]
        [MenuDebug(typeof(Debugger.CustomDebuggers.MenuOperationDebugger))]
        public void ToggleItemPageAndSetOthers(IMenu menu, object selectedItemId, string itemPage, string othersPage)
        {
            MenuItem selectedItem;
            // The id is matched through its ToString form, and the result of the lookup is not
            // checked before the toggle runs.
            menu.LookupItem(selectedItemId.ToString(), out selectedItem);

            this.ToggleItemPageAndSetOthers(menu, selectedItem, itemPage, othersPage);
        }

        [MenuActionAttribute("ToggleItemPageAndSetOthers")]
        public void ToggleItemPageAndSetOthers(IMenu menu, MenuItem selectedItem, string itemPage, string othersPage)
        {
            foreach (MenuItem item in menu.Items)
            {
                if (item != selectedItem)
                {
                    ChangePage(item, othersPage, true, true);
                }
                else
                {
                    TogglePage(item, itemPage, othersPage, true, true);
                }
            }
        }

        [MenuActionAttribute("SetItemPageAndClearOthers", typeof(MenuItemIdInMenuToSoloPageHandler))]
        [MenuDebug(typeof(Debugger.CustomDebuggers.MenuOperationDebugger))]
        public void SetItemPageAndClearOthers(IMenu menu, object selectedItemIdentifier, string itemPage, string clearPage)
        {
            // Items are compared by Id against the identifier's ToString, so an integer 3 matches
            // an item whose Id is "3"; the match gets itemPage and every other item gets
            // clearPage.
            string selectedItemId = selectedItemIdentifier.ToString();

            foreach (MenuItem item in menu.Items)
            {
                ChangePage(item, item.Id == selectedItemId ? itemPage : clearPage, true, true);
            }
        }

        /// <summary>
        /// Items are searched before prompts, and an unknown id leaves the focused item unchanged.
        /// </summary>
        [MenuActionAttribute("SetFocusedMenuItem", typeof(MenuPageIdInMenuHandler))]
        [MenuDebug(typeof(Debugger.CustomDebuggers.MenuOperationDebugger))]
        public void SetFocusedMenuItem(IMenu menu, object itemId)
        {
            MenuItem item = null;
            if (menu.LookupItem(itemId.ToString(), out item) || menu.LookupPrompt(itemId.ToString(), out item))
            {
                menu.FocusedItem = item;
            }
        }

        /// <summary>
        /// For a GroupMenuItem the page is applied to each child rather than to the group itself.
        /// Any item is switched only when PageExists accepts the name, and missing pages are
        /// skipped. With recursive set, the change continues into LocalPage while CurrentPage is
        /// non-null. Recursive calls pass only three arguments, so exact returns to its default
        /// below the first level.
        /// </summary>
        public void ChangePage(PagedActionMenuBase item, string page, bool recursive, bool exact = false)

        {
            // hide all child items if this is a group
            if (item is GroupMenuItem)
            {
                var options = ((GroupMenuItem)item).ChildMenuItems;
                foreach (var option in options)
                {
                    if (option.PageExists(page, exact))
                        option.Page = page;

                    // Set all child items
                    if (option.CurrentPage != null & recursive)
                    {
                        ChangePage(option.LocalPage, page, true);
                    }

                }
            }
            else
            {
                //only try to set the page to one that exists.
                if (item.PageExists(page, exact))
                    item.Page = page;


                // Set all child items
                if (item.CurrentPage != null & recursive)
                {
                    ChangePage(item.LocalPage, page, true);
                }
            }

        }

        /// <summary>
        /// Flips between two pages: an item on othersPage moves to itemPage, and an item on any
        /// other page moves to othersPage. For example, with "On" and "Off", an item on "Off"
        /// becomes "On" and an item on "On" or "Idle" becomes "Off". Each move happens only if the
        /// target page exists, and the flip repeats down the LocalPage chain.
        /// </summary>
        private void TogglePage(PagedActionMenuBase item, string itemPage, string othersPage, bool recursive, bool exact = false)

        {
            if (item.Page == othersPage)
            {

                if (item.PageExists(itemPage, exact))
                    item.Page = itemPage;

            }
            else
            {

                if (item.PageExists(othersPage, exact))
                    item.Page = othersPage;

            }

            if (item.CurrentPage != null & recursive)
            {
                TogglePage(item.LocalPage, itemPage, othersPage, true, exact);
            }
        }



        [MenuActionAttribute("MenuLatchToggle", null, false, MenuAPIVisibility.Included )]
        public void ToggleMenuLatched(IMenu menu)

        {

            // Flips the latch of the given menu, which must be non-null.
            menu.Latched = !menu.Latched;

        }



        [MenuActionAttribute("SetMenuLatch", null, false, MenuAPIVisibility.Included )]
        public void SetMenuLatch(IMenu menu, bool value)

        {

            menu.Latched = value;

        }



        [MenuActionAttribute("HighlightToggleIdItem", null, false, MenuAPIVisibility.Included )]
        public void ToggleHighlight(IMenu menu, string itemId)
        {
            MenuItem item;
            // Only items are searched here, not prompts, so a prompt id does nothing.
            if (menu.LookupItem(itemId, out item))
                ToggleHighlight(item);
        }

        [MenuActionAttribute("HighlightToggle", null, false, MenuAPIVisibility.Included )]
        public void ToggleHighlight(MenuItem item)
        {
            item.Highlight = !item.Highlight;
        }

        [MenuActionAttribute("HighlightItem", null, false, MenuAPIVisibility.Included )]
        public void HighlightItem(MenuItem item, bool highlight)

        {

            item.Highlight = highlight;

        }



        /// <summary>
        /// Returns the tag assigned to an item.
        /// </summary>

        [MenuActionAttribute("GetItemTag", typeof(Func<MenuItem, object>), null, false, MenuAPIVisibility.Included )]
        public object GetItemTag(MenuItem item)
        {
            // Returns the item's Tag unchanged, which is null when no tag was set.
            return item.Tag;
        }


        [MenuActionAttribute("OptionItem.ToggleProperty", null, false, MenuAPIVisibility.Included )]
        public void ToggleOptionItemPropertyState(MenuItem item)
        {
            item.ToggleBoundPropertyState();
        }

        [MenuActionAttribute("OptionItem.TogglePageProperty", null, false, MenuAPIVisibility.Included )]
        public void ToggleOptionItemPagePropertyState(MenuItem item, string page)
        {
            // When page equals the item's own Id the item's own bound property is toggled;
            // otherwise the named child page is used, and an unknown page name does nothing.
            PagedActionMenuBase pageItem;

            //If the item is a pagemenuitem, the item's page itself can be toggled + otherwise, toggle the item's child page
            if (item.Id == page)
            {
                pageItem = item;
            }
            else
            {
                pageItem = item.GetPage(page);
            }

            if (pageItem != null)
            {
                pageItem.ToggleBoundPropertyState();
            }

        }

        [MenuActionAttribute("OptionItem.SetPage", null, false, MenuAPIVisibility.Included )]
        public void OptionItemSetPage(PagedActionMenuItem item)
        {
            item.SetOptionPage();
        }

        [MenuActionAttribute("Icon.SetIconFromProperty", null, false, MenuAPIVisibility.Included )]
        public void IconItemSetPage(IMenu menu, string itemId)
        {
            // Items are searched first; if the id names no item, the prompt with that id is used,
            // and if neither exists nothing happens.
            MenuItem item;
            if (menu.LookupItem(itemId, out item))
            {
                item.SetIconFromBoundProperty();
            }
            else
            {
                if (menu.Prompt(itemId) != null)
                {
                    menu.Prompt(itemId).SetIconFromBoundProperty();
                }
            }
        }

        [MenuActionAttribute("Textbox.SelectAll", null, false, MenuAPIVisibility.Included )]
        [MenuDebug(typeof(Debugger.CustomDebuggers.MenuOperationDebugger))]
        public void SelectAllText(IMenu menu, object itemId)
        {
            // Items are searched before prompts; the id is matched in its ToString form.
            MenuItem item = null;
            if (menu.LookupItem(itemId.ToString(), out item) || menu.LookupPrompt(itemId.ToString(), out item))
            {
                item.Caption.SelectAllText();
            }
        }

        [MenuActionAttribute("DoesMenuHaveMenuItemWithId", null, false, MenuAPIVisibility.Included )]
        [MenuDebug(typeof(Debugger.CustomDebuggers.MenuOperationDebugger))]
        public bool DoesMenuHaveMenuItemWithId(IMenu menu, object itemId)
        {
            // A null menu returns false instead of throwing; a null itemId still throws when
            // ToString is called.
            if (menu == null)
                return false;

            MenuItem item = null;
            return (menu.LookupItem(itemId.ToString(), out item) || menu.LookupPrompt(itemId.ToString(), out item));
        }


        /// <summary>
        /// The setter is private; the constructor's plugins and MenuSchema both use the instance
        /// created with the field.
        /// </summary>
        public PluginManager PluginManager
        {
            get { return pluginManager; }
            private set { pluginManager = value; }
        }

        public MacroPlugin Macros
        {
            // Returns null when no MacroPlugin is registered; the constructor registers one, so
            // after construction it is found.
            get { return PluginManager.GetPlugin(typeof(MacroPlugin)) as MacroPlugin; }
        }

        [MenuActionAttribute("SuppressEvent", typeof(EventPropergationVoidHandler))]
        public EventPropergation SwallowEvent()
        {
            // Returns Handled without any other effect, so an action bound to it stops the event
            // from going further.
            return EventPropergation.Handled;
        }

        [MenuActionAttribute("NotImplemented", typeof(VoidHandler))]
        public void NotImplemented()
        {
            throw new NotImplementedException();
        }

        [MenuActionAttribute("SelectDefaultAction", typeof(MenuHandler))]
        public void SelectDefaultAction(IMenu menu)
        {

            // Two passes over VisibleItems: the first visible item styled DefaultAction is
            // selected; if there is none, the first visible item is selected. A menu with no
            // visible items is left unchanged.
            foreach (MenuItem item in menu.VisibleItems)
            {

                if (item.DisplayStyle == DisplayStyles.DefaultAction)
                {

                    item.SelectItem(null);
                    return;
                }

            }

            // if no default selected default to first option

            foreach (MenuItem item in menu.VisibleItems)
            {

                item.SelectItem(null);
                return;

            }

        }


        [MenuActionAttribute("SelectMenuItemById", null, false, MenuAPIVisibility.Included, TestVisible = true)]
        public void SelectMenuItemById(string stackId, string itemId)
        {
            ValidateStackId(stackId);
            // First throws InvalidOperationException when no visible item in the current menu has
            // that id. The stack id is passed to SelectItem.
            Stacks[stackId].CurrentMenu.VisibleItems.First(i => i.Id == itemId).SelectItem(stackId);
        }

        [MenuActionAttribute("SelectMenuItemByIndex", null, false, MenuAPIVisibility.Included )]
        public void SelectMenuItemByIndex(string stackId, int index)
        {
            ValidateStackId(stackId);
            // ElementAtOrDefault gives null for an index outside the visible items, so an
            // out-of-range index does nothing.
            var item = Stacks[stackId].CurrentMenu.VisibleItems.ElementAtOrDefault(index);
            if (item != null)
                item.SelectItem(stackId);
        }

        [MenuActionAttribute("Stack.PushMenu", typeof(StringStringHandler))]
        [MenuDebug(typeof(Debugger.CustomDebuggers.CallMenuStackScriptDebugger))]
        public void PushMenu(String stackId, string menuId)
        {
            // Every Stack.* action validates the id first, so an empty or unknown stack id throws
            // ObvolinMenuException instead of KeyNotFoundException.
            ValidateStackId(stackId);
            Stacks[stackId].PushMenu(menuId);
        }

        [MenuActionAttribute("Stack.PushOrReloadMenu", typeof(StringStringHandler))]
        [MenuDebug(typeof(Debugger.CustomDebuggers.CallMenuStackScriptDebugger))]
        public void PushOrReloadMenu(String stackId, string menuId)
        {
            ValidateStackId(stackId);
            Stacks[stackId].PushOrReloadMenu(menuId);
        }



        [MenuActionAttribute("Stack.UpOneLevel", typeof(StringHandler))]
        [MenuDebug(typeof(Debugger.CustomDebuggers.CallMenuStackScriptDebugger))]
        public void UpOneLevel(String stackId)
        {
            ValidateStackId(stackId);
            Stacks[stackId].UpOneLevel();
        }



        [MenuActionAttribute("ErrorReport", typeof(StringStringHandler))]
        [MenuDebug(typeof(Debugger.CustomDebuggers.CallMenuScriptDebugger))]
        public void ErrorReport(string menuId, string message)
        {
            // The message is stored before the menu is pushed, so the error menu can read
            // Menu.ErrorMessage when it is shown on the primary stack.
            Executor.SetProperty("Menu.ErrorMessage", message);
            PushOrReloadMenu(PrimaryStack.Id, menuId);
        }



        /// <summary>
        /// An unknown stack id is ignored without error, and a null or empty filter is stored as
        /// String.Empty.
        /// </summary>
        [MenuActionAttribute("Stack.SetGroupFilter", null, true)]
        public void SetGroupFilter(String stackId, string groupFilterId)
        {
            MenuStack stack;

            if (Stacks.TryGetValue(stackId, out stack))
            {
                if (!String.IsNullOrEmpty(groupFilterId))
                {
                    stack.GroupFilterId = groupFilterId;
                }
                else
                {
                    stack.GroupFilterId = String.Empty;
                }
            }
        }



        /// <summary>
        /// Each call does one step: a set group filter is cleared first, and only when no filter is
        /// set does the stack exit its root or latched menu. An unknown stack id does nothing.
        /// </summary>
        [MenuActionAttribute("Stack.ClearGroupingOrExitRootOrLatched", typeof(Action<string>))]
        [MenuDebug(typeof(Debugger.CustomDebuggers.CallMenuStackScriptDebugger))]
        public void ClearGroupingOrExitRootOrLatched(String stackId)
        {
            MenuStack stack;

            if (Stacks.TryGetValue(stackId, out stack))
            {

                if (!String.IsNullOrEmpty(stack.GroupFilterId))
                {
                    stack.GroupFilterId = String.Empty;
                }
                else
                {
                    stack.ExitRootOrLatched();

                }
            }
        }


        [MenuActionAttribute("Stack.MenuCurrentlyDisplayed", null, true)]
        public String MenuCurrentlyDisplayed(String stack)
        {
            MenuStack targetStack;
            // An unknown stack name returns String.Empty instead of throwing.
            if (Stacks.TryGetValue(stack, out targetStack))
            {
                return targetStack.CurrentMenuId;
            }
            return String.Empty;
        }

        public void RegisterForItemSelectedEvent()
        {
            // Each call adds another subscription, so calling it twice forwards every selection
            // twice; calls should be paired with UnRegisterForItemSelectedEvent.
            PrimaryStack.ItemSelected += new EventHandler<MenuItemSelectedEventArgs>(Stack_ItemSelected);
        }

        public void UnRegisterForItemSelectedEvent()
        {
            // A new delegate over the same method and target compares equal, so this removes one
            // subscription added by RegisterForItemSelectedEvent.
            PrimaryStack.ItemSelected -= new EventHandler<MenuItemSelectedEventArgs>(Stack_ItemSelected);
        }

        void Stack_ItemSelected(object sender, MenuItemSelectedEventArgs e)
        {
            // The original sender, the stack, is passed through rather than this manager.
            if (ItemSelected != null)
                ItemSelected(sender, e);
        }

        /// <summary>
        /// Stacks keyed by Id. RegisterStack adds entries and stack_Disposed removes them, so
        /// disposing a stack anywhere also removes it here.
        /// </summary>
        Dictionary<string, MenuStack> stacks = new Dictionary<string, MenuStack>();
        public Dictionary<string, MenuStack> Stacks
        {
            get { return stacks; }
            protected set { stacks = value; }
        }


        #region IDisposable

        public void Dispose()
        {
            // A copy is enumerated because each stack.Dispose raises Disposed, and stack_Disposed
            // then removes the stack from Stacks; enumerating the dictionary itself while it
            // changes would throw.
            foreach (var stack in new List<MenuStack>(Stacks.Values))
            {
                stack.Dispose();
            }

            // Plugins are disposed last, after every stack is gone.
            PluginManager.Dispose();
        }

        #endregion


        internal void LockAllMenuChanges()
        {
            foreach (var stack in Stacks.Values)
            {
                // Stacks are locked in dictionary order, and the first exception stops the loop,
                // leaving the remaining stacks unlocked.
                stack.LockMenuChanges();
            }
        }

        internal void UnlockAllMenuChanges()
        {
            foreach (var stack in Stacks.Values)
            {
                // Each unlock is tried separately; a failure is logged with the stack's id in Data
                // and the loop goes on, so one failing stack does not keep the others locked.
                try
                {
                    stack.UnlockMenuChanges();
                }
                catch (Exception e)
                {
                    var ex = new ObvolinMenuException("Error unlocking stack: " + e.Message, e);
                    ex.Data["stackId"] = stack.Id;
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Null, empty and unknown ids are told apart in the message; callers rely on this before
        /// indexing Stacks.
        /// </summary>
        internal void ValidateStackId(String stackId)
        {
            if (String.IsNullOrEmpty(stackId))
            {
                throw new ObvolinMenuException("Request for stack with no id");
            }
            if (!Stacks.ContainsKey(stackId))
            {
                throw new ObvolinMenuException(String.Format("Request for unknown menu stack '{0}'", stackId));
            }
        }

        /// <summary>
        /// Creates a stack owned by this manager and registers it; an id already in use makes
        /// RegisterStack throw before the new stack is returned.
        /// </summary>
        public MenuStack CreateStack(string id)
        {
            var stack = new MenuStack(id, this);

            // Register the item
            RegisterStack(stack);

            return stack;
        }

        public void RegisterStack(MenuStack stack)
        {
            // The Disposed handler is attached before the stack is added, so any stack that is
            // registered is also removed again when it is disposed.
            stack.Disposed += new EventHandler(stack_Disposed);

            // Dictionary.Add throws ArgumentException for a duplicate id.
            Stacks.Add(stack.Id, stack);

            if (DebugMode)
            {
                // Only in debug mode does the stack's executor join the static Executors map
                // searched by GetScript and ScriptExists.
                RegisterExecutor(stack.Id, stack.Executor);
            }
        }


        /// <summary>
        /// Searches the static Executors in dictionary enumeration order and returns the first
        /// script found. Only executors registered in debug mode are searched, so outside debug
        /// mode this throws for every id.
        /// </summary>
        public ActionScript GetScript(string functionId)
        {
            ActionScript result;
            foreach (var exec in Executors.Values)
            {
                result = exec.TryGetScript(functionId);
                if (result != null)
                    return result;
            }

            throw new ObvolinActionScriptException(
                    String.Format("A script with this id ({0}) does not exist! Did you forget to register the script or is the id incorrect?", functionId));
        }

        /// <summary>
        /// Returns true as soon as any registered executor reports the id, and false when none does
        /// or the map is empty.
        /// </summary>
        public bool ScriptExists(string id)
        {
            var result = false;
            foreach (var exec in Executors.Values)
            {
                result = exec.ScriptExists(id);
                if (result)
                    return result;
            }
            return result;
        }

        private static void RegisterExecutor(string stackId, ScriptExecutor executor)
        {
            // An executor already stored under this stack id is kept, so re-registering a stack id
            // does not replace it.
            if (!Executors.ContainsKey(stackId))
                Executors.Add(stackId, executor);
        }

        private static void DeregisterExecutor(string stackId)
        {
            Executors.Remove(stackId);
        }

        // Removes and destroys the stacks.
        public void DisposeStack(string id)
        {
            // An unknown id throws; for a known id only Dispose is called here, and the removal
            // from Stacks happens in stack_Disposed.
            MenuStack stack;
            if (!Stacks.TryGetValue(id, out stack))
            {
                throw new ObvolinMenuException(String.Format("Unable to Destroy unknown stack {0}", id));
            }

            // Destroying and removing the stack is handled when a stack is disposed.
            // This is so stacks that removed directly (externally to the menu manager) are still cleaned up correctly.

            // dispose the stack
            stack.Dispose();
        }

        /// <summary>
        /// Casting with "as" ignores senders that are not MenuStacks. The handler detaches itself
        /// before the stack is removed, so a second Disposed event from the same stack does nothing
        /// here.
        /// </summary>
        void stack_Disposed(object sender, EventArgs e)
        {
            var stack = sender as MenuStack;
            if (stack != null)
            {
                // remove the disposed event to avoid a duplicate call
                stack.Disposed -= new EventHandler(stack_Disposed);
                Stacks.Remove(stack.Id);
            }
        }

        /// <summary>
        /// Static and shared by all instances; while any handler is attached, LogException sends
        /// exceptions here instead of to ExceptionManager.
        /// </summary>
        public static event UnhandledExceptionEventHandler UnhandledException;

        /// <summary>
        /// With subscribers, the exception is raised with a null sender and IsTerminating false,
        /// and the TraceEventType is not passed on; without subscribers it is logged at the given
        /// level.
        /// </summary>
        internal static void LogException(Exception e, TraceEventType type)
        {
            if (UnhandledException != null)
            {
                UnhandledException(null, new UnhandledExceptionEventArgs(e, false));
            }
            else
            {
                ExceptionManager.LogException(e, type);
            }
        }



        /// <summary>
        /// Checks the command line for any include's and loads any valid menus.  This is useful for testing menus after the assembly has been compiled.
        /// </summary>
        /// <returns></returns>
        public bool ProcessCommandLineIncludes(Assembly targetAssembly)
        {
            // Becomes true once any include file has been loaded.
            bool menusLoaded = false;
            // Check for command line overrides

            foreach (string arg in Environment.GetCommandLineArgs())
            {

                // The prefix match is a substring test, like the language override in the
                // constructor, so the prefix may appear anywhere in the argument.
                if (arg.Contains("/menuInclude:"))
                {
                    // Double quotes are stripped after the prefix is removed, so a quoted path
                    // such as "/menuInclude:\"C:\\menus\\a.amx\"" becomes a plain path.
                    var path = arg.Replace("/menuInclude:", String.Empty).Replace("\"", String.Empty);
                    // Paths that do not exist are skipped silently and do not change the return
                    // value.
                    if (File.Exists(path))
                    {
                        using (Stream includeStream = File.OpenRead(path))
                        {
                            // Types are resolved only from targetAssembly. Schema and parse errors
                            // surface as in any other load, and FinishLoad is not called here.
                            LoadMenus(
                                Path.GetFileName(path), includeStream,
                                (string typeName) => { return targetAssembly.GetType(typeName); });
                        }
                        // Set after the stream is closed and only if LoadMenus returned without
                        // throwing.
                        menusLoaded = true;
                    }
                }
            }

            return menusLoaded;
        }


        [MenuActionAttribute("WaitForMenuExecutor", null, true, MenuAPIVisibility.Included)]
        public bool WaitForMenuExecutor(int timeout)
        {
            // The timeout is in milliseconds, so 500 means half a second; the result is whatever
            // FlushWorkQueue reports for that wait.
            TimeSpan timeoutTimespan = TimeSpan.FromMilliseconds(timeout);
            return Executor.FlushWorkQueue(timeoutTimespan);
        }

    }

}
