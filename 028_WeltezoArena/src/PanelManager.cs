using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

using Weltezo.Console;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Console.PanelHardware;
using Weltezo.Menus;
using Weltezo.Menus.Keyboard;
using Weltezo.Menus.Help;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Screens.Touch.Helper;
using Weltezo.Screens.Gdi;
using System.Windows.Media.Imaging;
using Weltezo.Arena.Properties;
namespace Weltezo.Arena
{
    /// <summary>
    /// PanelManager controller class, inherits from the generic ConsolePanelManager and configures it
    /// specifically for this console type.
    /// </summary>
    [MenuProviderAttribute("PanelManager")]
    public partial class PanelManager : Weltezo.Console.ConsolePanelManager
    {
        #region Private Fields

        /// <summary>
        /// Created and loaded in Start before the WPF screen manager is built.
        /// </summary>
        private SkinManager skinManager;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised only when Start finishes without an exception.
        /// </summary>
        public event EventHandler Started;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the panel manager. The controllers are set up when <see cref="Start"/> is called.
        /// </summary>
        public PanelManager() : base()
        {
        }
    
        #endregion

        #region Private Methods

        /// <summary>
        /// Marks the "tertiary" region as present on this console. The base map must already hold
        /// that key, or the indexer throws KeyNotFoundException.
        /// </summary>
        protected override Dictionary<String, WorkspaceManager.WorkspaceStackRegionDescriptor> BuildRegionMap()
        {
            Dictionary<String, WorkspaceManager.WorkspaceStackRegionDescriptor> result = base.BuildRegionMap();
            result["tertiary"].ConsoleHasRegion = true;
            return result;
        }

        /// <summary>
        /// After properties have been set, initialise the controllers
        /// </summary>
        public override bool Start()
        {
            // Checked outside the try block, so the caller gets this exception instead of a logged
            // failure and a false result.
            if (UIThreadInvokeDelegate == null)
            {
                throw new ApplicationException("You must set the UIThreadInvokeDelegate before calling start.");
            }

            try
            {
                // These variables specify the assemblies that will be loaded later by the menu system.

                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                Assembly consoleAssembly = Assembly.GetAssembly(typeof(Weltezo.Console.ConsolePanelManager));
                Assembly controllerAssembly = Assembly.GetAssembly(typeof(Weltezo.Titan.Controllers.TitanEngineController));

                // A list of the above assemblies, passed later to various functions which will later inspect all the assemblies for
                // their menus, widgets, methods etc.
                List<Assembly> allAssemblies = new List<Assembly>();
                allAssemblies.Add(currentAssembly);
                allAssemblies.Add(consoleAssembly);
                allAssemblies.Add(controllerAssembly);
                
                // Load the panel decoder
                PanelController = new PanelItemDecoder();
                PanelController.PublishLedLevelsToMenu = true;
                PanelController.PublishFaderLevelsToMenu = true;
                PanelController.LoadItemMappingXml(currentAssembly, null);
                // The filter returns false for names ending in TigerTouchWingA.pmx or
                // SharedPanel.pmx, which keeps those two console mappings out.
                PanelController.LoadItemMappingXml(consoleAssembly, (item) => (!item.EndsWith("TigerTouchWingA.pmx")) && (!item.EndsWith("SharedPanel.pmx")));
                // Runs only after both mapping sets are loaded.
                PanelController.ConnectToAcw();

                // Now we can establish the Multi Pane Layout Manager
                Workspaces = new WorkspaceManager(consoleStackRegionMap);
                Workspaces.MenuSystem = MenuSystem;

                // Create the keyboard input plugin
                KeyboardPlugin = new KeyboardInputPlugin();

                // Load the panel initialisation script and then initialise the controllers.
                InitialiseSession();
                InitialiseControllers();

                // Create the keyboard controller, which needs to know about the controllers to initialise, hence why it is created now.
                CreateKeyboardController();

                // Registered only after CreateKeyboardController has run on the new plugin.
                this.MenuSystem.PluginManager.RegisterPlugin(this.KeyboardPlugin);
                this.MenuSystem.PluginManager.RegisterPlugin(new HelpMenuPlugin());

                this.MenuSystem.Executor.RegisterProperty("ChannelGrid.WheelsAssignToScroll", 0);

                // Softkeys use the primary stack. The active menu stack starts empty, and the cast
                // gives that null its MenuStack type.
                this.MenuSystem.Executor.RegisterProperty("Panel.SoftkeysStack", this.MenuSystem.PrimaryStack);
                this.MenuSystem.Executor.RegisterProperty("Panel.ActiveMenuStack", (MenuStack) null);

                // Both need Handles and the decoder built above, so they cannot be created
                // earlier.
                Faders = new FaderController(Handles, PanelController);
                MenuSystem.PluginManager.RegisterPlugin(Faders);
                Leds = new LedController(Handles, PanelController);
                MenuSystem.PluginManager.RegisterPlugin(Leds);

                // Initialise the executor screen system (GDI)
                gdiScreens = new GdiScreenManager();
                // Control factories must be added before ShowAll creates the screens.
                gdiScreens.AddControl<MainPrompt>(new ScreenControlFactory<MainPrompt>());
                gdiScreens.AddControl<Weltezo.Screens.Gdi.Screen.WingHandleView.WingHandleView>(new ScreenControlFactory<Weltezo.Screens.Gdi.Screen.WingHandleView.WingHandleView>());
                gdiScreens.AddControl<ImageView>(new ScreenControlFactory<ImageView>());

                gdiScreens.MenuSystem = MenuSystem;

                // Creates a WPF Application if none exists, so the skin can merge into
                // Application.Current before any WPF screen is built.
                skinManager = new SkinManager();
                skinManager.LoadSkin();

                // Do WPF
                wpfScreens = new Weltezo.Screens.Layout.Wpf.WpfScreenManager();
                // Converts the Drawing icon resource into a WPF image source.
                MemoryStream ms = new MemoryStream();
                Weltezo.Arena.Properties.Resources.ArenaIcon.Save(ms);
                ms.Position = 0;
                wpfScreens.Icon = BitmapFrame.Create(ms);
                RegisterWpfScreenControls();
                wpfScreens.MenuSystem = MenuSystem;

                // In PC editor mode no screen is full screen, and closing any screen exits.
                foreach (ScreenPanelItem screenPanel in PanelController.WpfScreens)
                {
                    wpfScreens.AddScreen(screenPanel.PanelId, screenPanel.Group, screenPanel.Index, screenPanel.Caption,
                        screenPanel.Width, screenPanel.Height, screenPanel.FullScreen && !PCEditorMode, screenPanel.ExitOnClose || PCEditorMode);
                }

                // The order that these plugins are loaded control how the menus with the same name are used
                // If a menu name appears twice then the latter one set overrides any settings made in the first menu.
                MenuSystem.LoadLanguageFromAssembly(currentAssembly, allAssemblies);
                MenuSystem.LoadLanguageFromAssembly(consoleAssembly, allAssemblies);


                // Menus load in the opposite order to languages: console first, so this assembly's
                // menus win over console menus of the same name.
                MenuSystem.LoadMenusFromAssembly(consoleAssembly, allAssemblies);
                MenuSystem.LoadMenusFromAssembly(currentAssembly, allAssemblies);

                // Widgets load after the menus and before FinishLoad.
                WidgetsController.LoadUserWidgets(MenuSystem, allAssemblies);

                // This will trigger the language substitution of the plugins - this needs to be done last once all languages are loaded.
                // This will trigger the creation of the plugin and then the language substitutions from the selected language.
                MenuSystem.FinishLoad();

                // Set after FinishLoad so the touch helpers use the fully loaded language library.
                Weltezo.Screens.Touch.Helper.Translate.Library = MenuSystem.LanguageLibrary;
                ExportLanguagePack();

                // Load all the workspaces from the console assembly
                LoadWorkspacesFromAssembly( consoleAssembly );

                // display all screens
                gdiScreens.ShowAll();
                wpfScreens.ShowAll();

                // Events are attached only after every screen is shown.
                AttachEvents();

                Titan.Connect();
            }
            catch (Exception exception)
            {
                // Any setup failure is logged as critical and Start returns false. Parts already
                // created stay in place, and Started is not raised.
                Weltezo.General.ExceptionHandling.ExceptionManager.LogException( exception, System.Diagnostics.TraceEventType.Critical );
                return false;
            }

            // Raised outside the try block, so an exception in a handler reaches the caller.
            if (Started != null)
            {
                Started(this, EventArgs.Empty);
            }

            return true;
        }

        /// <summary>
        /// Stops the base screens first, then disposes the GDI screens. A dispose error is logged,
        /// and the field is cleared either way, so a second call does nothing more.
        /// </summary>
        protected override void StopScreens()
        {
            base.StopScreens();
            if (gdiScreens != null) 
            {
                try
                {
                    gdiScreens.Dispose();
                }
                catch (Exception exception)
                {
                    Weltezo.General.ExceptionHandling.ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Critical);
                }
                gdiScreens = null;
            }
        }
        #endregion
    }
}
