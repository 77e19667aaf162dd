using System.Collections.Generic;
using Weltezo.Menus.Debugger.Issues;
using System;
using Weltezo.Menus.Providers;
using System.Threading;

namespace Weltezo.Menus.Debugger
{
    /// <summary>
    /// Class responsible for performing debugging on an menu library
    /// </summary>
    public class MenuDebugger {
        
        /// <summary>
        /// Gets or sets a value indicating whether an exception should be thrown when an error is found.
        /// </summary>
        /// <value>
        ///   true if [throw exception on error]; otherwise, false.
        /// </value>
        public static bool ThrowExceptionOnError
        {
            get { return throwExceptionOnError; }
            set { throwExceptionOnError = value; }
        }
        private static bool throwExceptionOnError = false;

        private MenuManager menuManager;

        /// <summary>
        /// Gets or sets a value indicating whether to treat unreferenced menus as errors rather than warnings.
        /// </summary>
        /// <value>
        ///   true if [treat unreferenced menus as errors]; otherwise, false.
        /// </value>
        public bool TreatUnreferencedMenusAsErrors { get; set; }
        
        /// <summary>
        /// Perform debug tasks on the menu manager
        /// </summary>
        /// <param name="menuManager"></param>
        public void Run(MenuManager menuManager)
        {
            // Setting MenuSystem moves the ShuttingDown handler to this manager, so a shutdown
            // clears the stack trace.
            MenuSystem = menuManager;
            
            // Empty the current list of messages
            Messages.Clear();

            // Raise debug started event
            if (DebugStarted != null)
            {
                DebugStarted(this, EventArgs.Empty);
            }

            // Schema errors found at load time are reported before any container runs, and with
            // ThrowExceptionOnError set the first of them ends the run.
            foreach (ObvolinMenuSchemaException exception in menuManager.MenuLoadErrors)
            {
                ReportError(new MenuDebugError(new MenuDebugMessage(exception.MenuFile,exception.LineNumber),exception.Message));
            }

            // The containers must all be built before any is passed, because each constructor
            // registers its menu as unreferenced and the later checks resolve references against
            // that set.
            LoadDebugContainers(menuManager);

            PassContainers();
            
            // Pass unreferenced menus
            MenuClassDebugContainer.PassUnreferencedMenus(TreatUnreferencedMenusAsErrors);

            

            // Check for multiple main menus
            if (MenuDebugContainer.MainMenus.Count > 1)
            {
                ReportError(new MenuDebugError(MenuDebugMessage.Root,
                    string.Format("The following menus have been defined as main menus '{0}'. Only one main menu may exist, please remove the mainMenu tag from one of the menus.", string.Join("; ",MenuDebugContainer.MainMenus.ToArray()))));
            }

            // A snapshot of the stack ids taken when the run ends; it does not follow later
            // changes to the manager.
            MenuStacks = new List<string>(menuManager.Stacks.Keys);

            // Report any errors on load
            foreach (MenuDebugMessage message in menuManager.MenuLoadMessages)
            {
                ReportMessage(message);
            }
        }

        /// <summary>
        /// Reset clears the shared static state of the containers before new ones register, so
        /// results from an earlier run are not mixed in.
        /// </summary>
        protected void LoadDebugContainers(MenuManager menuManager)
        {
            debugContainers.Clear();
            MenuClassDebugContainer.Reset();

            // Create containers
            foreach (IMenu menu in menuManager.Library.Values)
            {
                debugContainers.Add(new MenuDebugContainer(menuManager,menu));
            }

            // Templates
            foreach (IMenu menu in menuManager.Library.Templates.Values)
            {
                debugContainers.Add(new TemplateDebugContainer(menuManager,menu));
            }

            // Error handlers
            foreach (MenuErrorHandler menu in menuManager.ErrorHandlerLibrary.AllItems)
            {
                debugContainers.Add(new MenuErrorHandlerDebugContainer(menuManager,menu));
            }
        }

        protected void PassContainers()
        {
            foreach (IDebugContainer container in debugContainers)
            {
                container.Pass();
            }
        }

        private static List<MenuDebugMessage> messages = new List<MenuDebugMessage>();

        /// <summary>
        /// Gets the messages.
        /// </summary>
        /// <value>The messages.</value>
        public static List<MenuDebugMessage> Messages
        {
            get { return messages; }
            set { messages = value; }
        }

        /// <summary>
        /// Gets a value indicating whether there are any errors.
        /// </summary>
        /// <value>
        /// <c>true</c> if errors; otherwise, <c>false</c>.
        /// </value>
        public bool Errors
        {
            get
            {
                // This is true for any message at all, including warnings and information, not
                // only for errors.
                return Messages.Count>0;
            }
        }

        /// <summary>
        /// The events are static, so listeners receive messages from every debugger instance in the
        /// process.
        /// </summary>
        internal static event EventHandler DebugStarted;
        internal static event EventHandler<MenuDebugMessageArgs> NewDebugMessage;

        /// <summary>
        /// Report a new build/debug error.
        /// </summary>
        /// <param name="error">The error.</param>
        public static void ReportError(MenuDebugError error)
        {
            Messages.Add(error);

            // Raise event
            if (NewDebugMessage!= null)
            {
                NewDebugMessage(null,new MenuDebugMessageArgs(error));
            }


            // Throw exception if required
            if (ThrowExceptionOnError)
            {
                // The error object itself is thrown, since MenuDebugMessage derives from
                // ApplicationException; this stops the run at the first error.
                throw error;
            }
        }

        /// <summary>
        /// Reports a new build/debug warning.
        /// </summary>
        /// <param name="warning">The warning.</param>
        public static void ReportWarning(MenuDebugWarning warning)
        {
            Messages.Add(warning);

            // Raise event
            if (NewDebugMessage != null)
            {
                NewDebugMessage(null, new MenuDebugMessageArgs(warning));
            }
        }

        /// <summary>
        /// Reports information in the error list.
        /// </summary>
        /// <param name="info">The info.</param>
        public static void ReportInformation(MenuDebugInformation info)
        {
            Messages.Add(info);
            // Raise event
            if (NewDebugMessage != null)
            {
                NewDebugMessage(null, new MenuDebugMessageArgs(info));
            }
        }

        /// <summary>
        /// Reports the message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void ReportMessage(MenuDebugMessage message)
        {
            Messages.Add(message);

            if (NewDebugMessage != null)
            {
                NewDebugMessage(null, new MenuDebugMessageArgs(message));
            }
        }

        private List<string> menuStacks;

        public List<string> MenuStacks
        {
            get { return menuStacks; }
            protected set { menuStacks = value; }
        }


        /// <summary>
        /// Gets or sets the treat missing ids as errors.
        /// </summary>
        /// <value>The treat missing ids as errors.</value>
        public bool TreatMissingIdsAsErrors { get; set; }

        /// <summary>
        /// Gets or sets the menu system.
        /// </summary>
        /// <value>The menu system.</value>
        public MenuManager MenuSystem
        {
            get { return menuManager; }
            set
            {
                if (menuManager != value)
                {

                    if (menuManager != null)
                    {
                        menuManager.ShuttingDown -= menuManager_ShuttingDown;
                    }

                    menuManager = value;

                    if (menuManager != null)
                    {
                        menuManager.ShuttingDown += menuManager_ShuttingDown;
                    }
                }
            }
        }

        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// Occurs when [stack trace changed].
        /// </summary>
        internal event EventHandler StackTraceChanged;

        private MenuStack stackTraceMenu;

        /// <summary>
        /// Gets or sets the stack trace stack.
        /// </summary>
        /// <value>The stack trace stack.</value>
        public MenuStack StackTraceStack
        {
            get { return stackTraceMenu; }
            set
            {
                // Assigning the same stack again neither re-subscribes nor raises
                // StackTraceChanged.
                if (stackTraceMenu != value)
                {
                    if (stackTraceMenu != null)
                    {
                        stackTraceMenu.MenuChanged -= stackTraceMenu_MenuChanged;
                        
                    }

                    stackTraceMenu = value;

                    if (stackTraceMenu != null)
                    {
                        stackTraceMenu.MenuChanged += stackTraceMenu_MenuChanged;
                    }

                    OnStackTraceChanged();
                }
            }
        }

        /// <summary>
        /// Starts a stack trace.
        /// </summary>
        /// <param name="stack">The stack memu.</param>
        public void StartStackTrace(MenuStack stack)
        {
            StackTraceStack = stack;
        }

        /// <summary>
        /// Starts a stack trace.
        /// </summary>
        /// <param name="stackId">The stack id.</param>
        public void StartStackTrace(string stackId)
        {
            MenuStack stack =null;

            if (!string.IsNullOrEmpty(stackId))
            {
                MenuSystem.Stacks.TryGetValue(stackId, out stack);
            }

            StackTraceStack = stack;
        }

        private void menuManager_ShuttingDown(object sender, EventArgs e)
        {
            StackTraceStack = null;
        }

        private void stackTraceMenu_MenuChanged(object sender, MenuChangedEventArgs e)
        {
            OnStackTraceChanged();
        }

        private void OnStackTraceChanged()
        {
            if (StackTraceChanged!=null)
            {
                StackTraceChanged(this, EventArgs.Empty);
            }
        }

        private List<IDebugContainer> debugContainers = new List<IDebugContainer>();

        /// <summary>
        /// Gets the stack trace.
        /// </summary>
        /// <value>The stack trace.</value>
        public List<StackTraceInfo> StackTrace
        {
            get
            {
                List<StackTraceInfo> stack = new List<StackTraceInfo>();

                // Lock the menu
                if (StackTraceStack != null)
                {
                    // TryEnter does not wait: if another thread holds the stack lock, an empty
                    // list is returned rather than blocking the caller.
                    if (Monitor.TryEnter(StackTraceStack.menuStackLock))
                    {
                        try
                        {
                            foreach (string id in StackTraceStack.Stack)
                            {
                                // The indexer throws if a stacked id is missing from the library;
                                // the finally block still releases the lock.
                                IMenu menu = StackTraceStack.Library[id];
                                stack.Add(new StackTraceInfo(menu));
                            }
                        }
                        finally
                        {
                            Monitor.Exit(StackTraceStack.menuStackLock);
                        }
                    }

                }
                return stack;
            }
        }

        /// <summary>
        /// Validates the id of the property.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="propertyId">The property id.</param>
        /// <param name="strict">if set to <c>true</c> requires validation of property.</param>
        public static void ValidatePropertyId(MenuDebugMessage message,string propertyId,bool strict)
        {
            if (string.IsNullOrEmpty(propertyId))
            {
                // There is no mention of a property - This may be ok...
                if (strict)
                {
                    // This case occurs when a property is assumed to exist. i.e. list.myProp.
                    ReportError(new MenuDebugError(message,string.Format("An empty property reference was found. Please specify a property on this item.")));
                }
            }
            else
            {
                // Check id is valid id format.
                if (propertyId.Contains(".") && !propertyId.Contains("\""))
                {
                    ReportError(new MenuDebugError(message, string.Format("The property '{0}' does not exist. Check the property name is correct and that the property has been registered.", propertyId)));
                }
                else
                {
                    if (strict)
                        ReportError(new MenuDebugError(message, string.Format("Invalid property id was found. The property id {0} is incorrectly formed.", propertyId)));
                }

            }
        }
    }
}
