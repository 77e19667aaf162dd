namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Xml;
    using Weltezo.Acw.Titan.Clients;
    using Weltezo.Acw.Titan.Show;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.Menus;
    using Weltezo.Screens.Layout;
    using Weltezo.Titan.Controllers.Editor.Selection;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Session;
    using Weltezo.Titan.Controllers.Shapes;
    using Weltezo.Titan.Controllers.Users;
    using Weltezo.Menus.Providers;

    /// <summary>
    /// Base class for a panel manager. Creates and manages the controllers
    /// needed to control the Titan engine and render the panel.
    /// </summary>
    [MenuProvider("PanelManager")]
    public abstract class PanelManagerBase
    {
        /// <summary>
        /// The delegate for invoking methods on the UI thread.
        /// </summary>
        /// <param name="method">Delegate containing the method to invoke.</param>
        /// <param name="args">Arguments to pass on to the invoked method.</param>
        public delegate object BeginInvokeDelegate(Delegate method, params object[] args);

        /// <summary>
        /// Delegate for parameterless void state return methods.
        /// </summary>
        /// <param name="startupState">The startup state to pass to the called method.</param>
        public delegate void StartupStatesHandler(TitanEngineController.StartupStates startupState);

        /// <summary>
        /// The delegate that invokes the UI thread.
        /// </summary>
        public BeginInvokeDelegate UIThreadInvokeDelegate { get; set; }

        /// <summary>
        /// The root menu manager.
        /// </summary>
        private MenuManager menu = new MenuManager();

        /// <summary>
        /// The action provider.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// The internal session interface.
        /// </summary>
        private ITitanSession session;

        /// <summary>
        /// Initialises the menu executor and registers the panel manager as a menu provider.
        /// </summary>
        public PanelManagerBase()
        {
            // Executor is assigned through the type, so it is shared by every provider. The last
            // panel manager constructed decides which menu system executes actions. Replacing
            // MenuSystem later does not update it.
            ProviderBase.Executor = this.MenuSystem.Executor;
            this.menu.MenuSchemaError += this.menu_MenuSchemaError;
            // The provider field is initialised inline, so it is non-null at this point in the
            // constructor.
            this.Provider.RegisterProvider(this);
        }

        /// <summary>
        /// Logs errors found in the menu schema.
        /// </summary>
        /// <param name="error">The schema error.</param>
        private void menu_MenuSchemaError(ObvolinMenuSchemaException error)
        {
            // Schema errors are only logged; the menu manager carries on.
            ExceptionManager.LogException(error);
        }

        /// <summary>
        /// Gets/sets the root menu manager.
        /// </summary>
        public MenuManager MenuSystem
        {
            get
            {
                return this.menu;
            }

            set
            {
                // Only the reference changes. The schema-error handler and the shared executor
                // stay with the previous menu manager.
                this.menu = value;
            }
        }

        /// <summary>
        /// Action provider.
        /// Cleans up previous provider.
        /// </summary>
        protected ActionProvider Provider
        {
            get
            {
                return this.actionProvider;
            }

            set
            {
                // There is no identity check. Assigning the current provider again disposes it and
                // then keeps the disposed instance.
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }

                this.actionProvider = value;
            }
        }

        /// <summary>
        /// The internal session interface.
        /// If it already existed the previous instance will be
        /// removed from holding the session's connection.
        /// </summary>
        protected ITitanSession Session
        {
            get
            {
                return this.session;
            }

            set
            {
                // The old session is unhooked first, so a replaced session can no longer trigger
                // OnSessionConnected.
                if (this.session != null)
                {
                    this.session.Connected -= this.session_NewSessionStarted;
                }

                this.session = value;

                // Setting the same session unhooks and rehooks it, so the handler stays attached
                // exactly once.
                if (this.session != null)
                {
                    this.session.Connected += this.session_NewSessionStarted;
                }
            }
        }

        /// <summary>
        /// An interface for the retrieval and setting of a settings model.
        /// </summary>
        public abstract IConsoleSettingsProvider SettingsProvider { get; set; }

        /// <summary>
        /// Gets the workspace manager.
        /// </summary>
        public WorkspaceManager Workspaces { get; protected set; }

        /// <summary>
        /// Whether the next connection to the Titan engine is the first one.
        /// </summary>
        protected bool firstConnect = true;

        /// <summary>
        /// Gets or sets whether the panel runs in PC editor mode.
        /// </summary>
        public bool PCEditorMode { get; set; }

        /// <summary>
        /// Gets or sets whether the offline default is used.
        /// </summary>
        public bool OfflineDefault { get; set; }

        /// <summary>
        /// Raised when the panel has connected to the titan engine.
        /// </summary>
        public event EventHandler Connected;
 
        /// <summary>
        /// The controller that manages the high-level show functionality and decentralises the management of the show.
        /// The entity managing this controller should dispose it if it is replaced.
        /// </summary>
        protected ShowController show;

        /// <summary>
        /// The setlist controller.
        /// </summary>
        private SetListController setlist;

        /// <summary>
        /// Gets or sets the setlist.
        /// The GetControllerInLoadOrder() method MUST be updated if a new controller is added,
        /// to maintain order.
        /// Cleans up previous setlist.
        /// </summary>
        protected SetListController SetList
        {
            get
            {
                return this.setlist;
            }

            set
            {
                if (this.setlist != null)
                {
                    // Unregistered before disposal so the show stops passing load, save and reset
                    // to it. The new value is registered below so the show reaches it instead.
                    // This setter has no Show check: with Show null, a non-null value throws at
                    // registration.
                    this.Show.RemoveLoadSaveReset(this.setlist);

                    try
                    {
                        this.setlist.Dispose();
                    }
                    catch (Exception e)
                    {
                        // Dispose failures are logged and swallowed so that the replacement is
                        // always stored. Every controller setter below follows the same rule.
                        ExceptionManager.LogException(e);
                    }
                }

                this.setlist = value;

                if (this.setlist != null)
                {
                    this.Show.RegisterToLoadSaveReset(this.setlist);
                }
            }
        }

        /// <summary>
        /// The show import controller.
        /// </summary>
        private ShowImportController showImport;

        /// <summary>
        /// Gets or sets the ShowImport.
        /// The GetControllerInLoadOrder() method MUST be updated if a new controller is added,
        /// to maintain order.
        /// Cleans up previous show import.
        /// </summary>
        protected ShowImportController ShowImport
        {
            get
            {
                return this.showImport;
            }

            set
            {
                if (this.showImport != null)
                {
                    this.Show.RemoveLoadSaveReset(this.showImport);

                    try
                    {
                        this.showImport.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                this.showImport = value;

                if (this.showImport != null)
                {
                    this.Show.RegisterToLoadSaveReset(this.showImport);
                }
            }
        }

        /// <summary>
        /// The controller managing the delegation of responsibilities of show related functionality and management.
        /// The entity managing this controller should dispose of it if it is swapped.
        /// </summary>
        protected ShowController Show
        {
            get
            {
                return this.show;
            }

            set
            {
                if (this.show != null)
                {
                    // Handlers come off before disposal, so the old show controller keeps no
                    // reference back to this manager. If Dispose fails it is logged, and the new
                    // controller is still installed.
                    this.show.BeforeNewShowEvent -= this.show_BeforeNewShowEvent;
                    this.show.LoadingShow -= this.show_LoadingShow;
                    this.show.LoadShowFinished -= this.show_LoadShowFinished;

                    try
                    {
                        this.show.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                // Controllers registered with the old show are not moved over. They stay
                // registered there until each of their own setters runs.
                this.show = value;

                if (this.show != null)
                {
                    this.show.BeforeNewShowEvent += this.show_BeforeNewShowEvent;
                    this.show.LoadingShow += this.show_LoadingShow;
                    this.show.LoadShowFinished += this.show_LoadShowFinished;
                }
            }
        }

        /// <summary>
        /// The titan engine controller.
        /// </summary>
        private TitanEngineController titan;

        /// <summary>
        /// Gets or sets the titan engine controller/manager/orchestrator.
        /// Cleans up the previous titan instance.
        /// </summary>
        protected TitanEngineController Titan
        {
            get
            {
                return this.titan;
            }

            set
            {
                if (this.titan != null)
                {
                    this.titan.Connected -= this.titan_Connected;

                    try
                    {
                        this.titan.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                this.titan = value;

                if (this.titan != null)
                {
                    this.titan.Connected += this.titan_Connected;
                }
            }
        }

        /// <summary>
        /// Handles the connection to the titan engine. Calls various Connect() methods on the controllers when the titan engine
        /// first connects.
        /// </summary>
        /// <param name="sender"> The titan engine controller like instantiation. </param>
        /// <param name="e"> The alert that the titan engine has established a connection. </param>
        protected abstract void titan_Connected(object sender, Weltezo.Titan.Controllers.Handles.EventArgs<TitanEngineController.StartupStates> e);

        /// <summary>
        /// The handle controller.  Disposes the existing controller if it is redefined.
        /// </summary>
        private HandleController handles;

        /// <summary>
        /// Gets or sets the Handle controller.
        /// The GetControllerInLoadOrder() method MUST be updated if a new controller is added,
        /// to maintain order.
        /// Cleans up previous handle controller.
        /// </summary>
        protected HandleController Handles
        {
            get
            {
                return this.handles;
            }

            set
            {
                // A non-null handle controller requires Show. Null is always accepted here, but
                // clearing an existing controller with Show null still fails at
                // RemoveLoadSaveReset.
                if (Show == null && value != null)
                {
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before Handle Controller");
                }

                if (handles != null)
                {
                    // Removed from the show before disposal, mirroring the registration below.
                    Show.RemoveLoadSaveReset(handles);
                    try
                    {
                        handles.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                handles = value;
                if (handles != null)
                {
                    Show.RegisterToLoadSaveReset(handles);
                }
            }
        }

        /// <summary>
        /// The playback controller.
        /// </summary>
        private PlaybackController playbacks;

        /// <summary>
        /// Gets or sets the playback controller.
        /// Cleans up previous playback controller.
        /// </summary>
        protected PlaybackController Playbacks
        {
            get
            {
                return playbacks;
            }
            set
            {
                if (Show == null && value != null)
                {
                    // Same ordering rule as Handles, though this one throws a plain Exception
                    // rather than ObvolinExpertPanelException.
                    throw new Exception("Initialisation out of order: Create Show Controller before Playback Controller");
                }

                if (playbacks != null)
                {
                    Show.RemoveLoadSaveReset(playbacks);

                    try
                    {
                        playbacks.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                playbacks = value;

                if (playbacks != null)
                {
                    Show.RegisterToLoadSaveReset(playbacks);
                }
            }
        }

        /// <summary>
        /// The fixture controller.
        /// </summary>
        private FixtureController fixtures;

        /// <summary>
        /// Gets or sets the fixture controller.
        /// Cleans up previous fixture controller.
        /// </summary>
        protected FixtureController Fixtures
        {
            get
            {
                return fixtures;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new Exception("Initialisation out of order: Create Show Controller before Fixture Controller");
                }

                if (fixtures != null)
                {
                    Show.RemoveLoadSaveReset(fixtures);

                    try
                    {
                        fixtures.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                fixtures = value;

                if (fixtures != null)
                {
                    Show.RegisterToLoadSaveReset(fixtures);
                }
            }
        }

        /// <summary>
        /// The fixture exchange controller.
        /// </summary>
        private FixtureExchangeController exchangeController;

        /// <summary>
        /// Gets or sets the fixture exchange controller.
        /// Cleans up previous fixture exchange controller.
        /// </summary>
        protected FixtureExchangeController ExchangeController
        {
            get
            {
                return exchangeController;
            }
            set
            {
                // This checks Fixtures rather than Show. Fixtures can only be set while Show
                // exists, so the check also implies Show at that time.
                if (Fixtures == null && value != null)
                {
                    throw new Exception("Initialisation out of order: Create Fixture Controller before Fixture Exchange Controller");
                }

                if (exchangeController != null)
                {
                    // Clearing this controller after Fixtures is cleared still needs Show, not
                    // Fixtures.
                    Show.RemoveLoadSaveReset(exchangeController);

                    try
                    {
                        exchangeController.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                exchangeController = value;

                if (exchangeController != null)
                {
                    Show.RegisterToLoadSaveReset(exchangeController);
                }
            }
        }

        /// <summary>
        /// The editor controller.
        /// </summary>
        private EditorController editor;

        /// <summary>
        /// Gets or sets the editor controller.
        /// Cleans up previous editor controller.
        /// </summary>
        protected EditorController Editor
        {
            get
            {
                return editor;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new Exception("Initialisation out of order: Create Show Controller before Editor Controller");
                }

                if (editor != null)
                {
                    Show.RemoveLoadSaveReset(editor);

                    try
                    {
                        editor.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                editor = value;

                if (editor != null)
                {
                    Show.RegisterToLoadSaveReset(editor);
                }
            }
        }

        /// <summary>
        /// The playback editor controller.
        /// </summary>
        private PlaybackEditorController playbackEditor;

        /// <summary>
        /// Gets or sets the playback editor controller.
        /// Cleans up previous playback editor controller.
        /// </summary>
        protected PlaybackEditorController PlaybackEditor
        {
            get
            {
                return playbackEditor;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new Exception("Initialisation out of order: Create Show Controller before Playback Editor Controller");
                }

                if (playbackEditor != null)
                {
                    Show.RemoveLoadSaveReset(playbackEditor);

                    try
                    {
                        playbackEditor.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                playbackEditor = value;

                if (playbackEditor != null)
                {
                    Show.RegisterToLoadSaveReset(playbackEditor);
                }
            }
        }

        /// <summary>
        /// The palette editor controller.
        /// </summary>
        private PaletteEditorController paletteEditor;

        /// <summary>
        /// Gets or sets the palette editor controller.
        /// Cleans up previous palette editor controller.
        /// </summary>
        protected PaletteEditorController PaletteEditor
        {
            get
            {
                return paletteEditor;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new Exception("Initialisation out of order: Create Show Controller before Palette Editor Controller");
                }

                if (paletteEditor != null)
                {
                    Show.RemoveLoadSaveReset(paletteEditor);

                    try
                    {
                        paletteEditor.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                paletteEditor = value;

                if (paletteEditor != null)
                {
                    Show.RegisterToLoadSaveReset(paletteEditor);
                }
            }
        }

        /// <summary>
        /// The group controller.
        /// </summary>
        private GroupController groups;

        /// <summary>
        /// Gets or sets the group controller.
        /// Cleans up previous group controller.
        /// </summary>
        protected GroupController Groups
        {
            get
            {
                return groups;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new Exception("Initialisation out of order: Create Show Controller before Group Controller");
                }

                if (groups != null)
                {
                    Show.RemoveLoadSaveReset(groups);

                    try
                    {
                        groups.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                groups = value;

                if (groups != null)
                {
                    Show.RegisterToLoadSaveReset(groups);
                }
            }
        }

        /// <summary>
        /// The settings controller.
        /// </summary>
        private SettingsController settings;

        /// <summary>
        /// Gets or sets the settings controller.
        /// Cleans up previous settings controller.
        /// </summary>
        protected SettingsController Settings
        {
            get
            {
                return settings;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before Settings Controller");
                }

                if (settings != null)
                {
                    Show.RemoveLoadSaveReset(settings);

                    try
                    {
                        settings.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                settings = value;

                if (settings != null)
                {
                    Show.RegisterToLoadSaveReset(settings);
                }
            }
        }

        /// <summary>
        /// The patch view controller.
        /// </summary>
        private PatchViewController patchViews;

        /// <summary>
        /// Gets or sets the patch view controller.
        /// Cleans up previous patch view controller.
        /// </summary>
        protected PatchViewController PatchViews
        {
            get
            {
                return patchViews;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before Patch View Controller");
                }

                if (patchViews != null)
                {
                    Show.RemoveLoadSaveReset(patchViews);

                    try
                    {
                        patchViews.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                patchViews = value;

                if (patchViews != null)
                {
                    Show.RegisterToLoadSaveReset(patchViews);
                }
            }
        }

        /// <summary>
        /// The command controller.
        /// </summary>
        private CommandController commandController;

        /// <summary>
        /// Gets or sets the command controller.
        /// Cleans up previous command controller.
        /// </summary>
        protected CommandController Commands
        {
            get
            {
                return commandController;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before Command Controller");
                }

                if (commandController != null)
                {
                    Show.RemoveLoadSaveReset(commandController);

                    try
                    {
                        commandController.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                commandController = value;

                if (commandController != null)
                {
                    Show.RegisterToLoadSaveReset(commandController);
                }
            }
        }

        /// <summary>
        /// The timecode controller.
        /// </summary>
        private TimecodeController timecodeController;

        /// <summary>
        /// Gets or sets the timecode controller.
        /// Cleans up previous timecode controller.
        /// </summary>
        protected TimecodeController Timecode
        {
            get
            {
                return timecodeController;
            }
            set
            {
                // No ordering check here; Show must still exist for registration, or a
                // NullReferenceException results.
                if (timecodeController != null)
                {
                    Show.RemoveLoadSaveReset(timecodeController);

                    try
                    {
                        timecodeController.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                timecodeController = value;

                if (timecodeController != null)
                {
                    Show.RegisterToLoadSaveReset(timecodeController);
                }
            }
        }

        /// <summary>
        /// The mask controller.
        /// </summary>
        private MaskController masks;

        /// <summary>
        /// Gets or sets the mask controller.
        /// Cleans up previous mask controller.
        /// </summary>
        protected MaskController Masks
        {
            get
            {
                return masks;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before Mask Controller");
                }

                if (masks != null)
                {
                    Show.RemoveLoadSaveReset(masks);

                    try
                    {
                        masks.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                masks = value;

                if (masks != null)
                {
                    Show.RegisterToLoadSaveReset(masks);
                }
            }
        }

        /// <summary>
        /// The fixture selection controller.
        /// </summary>
        private FixtureSelectionController selection;

        /// <summary>
        /// Gets or sets the fixture selection controller.
        /// Cleans up previous selection controller.
        /// </summary>
        protected FixtureSelectionController Selection
        {
            get
            {
                return selection;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before Selection Controller");
                }

                if (selection != null)
                {
                    Show.RemoveLoadSaveReset(selection);

                    try
                    {
                        selection.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                selection = value;

                if (selection != null)
                {
                    Show.RegisterToLoadSaveReset(selection);
                }
            }
        }

        /// <summary>
        /// The wheel controller.
        /// </summary>
        private WheelController wheels;

        /// <summary>
        /// Gets or sets the wheel controller.
        /// Cleans up previous wheel controller.
        /// </summary>
        protected WheelController WheelController
        {
            get
            {
                return wheels;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before Wheel Controller");
                }

                if (wheels != null)
                {
                    Show.RemoveLoadSaveReset(wheels);

                    try
                    {
                        wheels.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                wheels = value;

                if (wheels != null)
                {
                    Show.RegisterToLoadSaveReset(wheels);
                }
            }
        }

        /// <summary>
        /// The icon controller.
        /// </summary>
        private IconController icons;

        /// <summary>
        /// Gets or sets the icon controller.
        /// Cleans up previous icon controller.
        /// </summary>
        protected IconController Icons
        {
            get
            {
                return icons;
            }
            set
            {
                if (icons != null)
                {
                    // This uses the show field directly. It behaves as Show does, with the same
                    // null requirement.
                    show.RemoveLoadSaveReset(icons);

                    try
                    {
                        icons.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                icons = value;

                if (icons != null)
                {
                    show.RegisterToLoadSaveReset(icons);
                }
            }
        }

        /// <summary>
        /// The keyboard controller.
        /// </summary>
        private AbstractKeyboardController keyboard;

        /// <summary>
        /// Gets or sets the keyboard controller.
        /// Cleans up previous keyboard controller.
        /// </summary>
        protected AbstractKeyboardController Keyboard
        {
            get
            {
                return keyboard;
            }
            set
            {
                // The keyboard controller is disposed only. It is never registered with the show
                // for load, save or reset.
                if (keyboard != null)
                {
                    try
                    {
                        keyboard.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                keyboard = value;
            }
        }

        /// <summary>
        /// The history controller.
        /// </summary>
        private HistoryController history;

        /// <summary>
        /// Gets or sets the history controller.
        /// Cleans up previous history controller.
        /// </summary>
        protected HistoryController History
        {
            get
            {
                return history;
            }
            set
            {
                if (history != null)
                {
                    try
                    {
                        // Unregistering sits inside the try. If it throws, Dispose is skipped, the
                        // exception is logged and the new value is still stored.
                        show.RemoveLoadSaveReset(history);
                        history.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                history = value;
                if (history != null)
                {
                    show.RegisterToLoadSaveReset(history);
                }
            }
        }

        /// <summary>
        /// Cleans up and disposes of the titan and related controller references.
        /// </summary>
        public virtual void Stop()
        {
            MenuSystem.Close();

            try
            {
                // Runs while every controller is still attached. A failure is logged so that
                // shutdown carries on.
                if (Show != null)
                {
                    Show.UpdateShowSection();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
            }

            // Must run before Show is cleared. Each controller setter calls
            // Show.RemoveLoadSaveReset on its old value and would throw a NullReferenceException
            // with no Show.
            StopControllers();

            // The Show setter unhooks its event handlers before disposing, so no show event
            // reaches this manager after this point.
            Show = null;
            
            // Screens stop only after controllers and Show are gone; StopPanel follows, and the
            // menu manager is disposed last.
            StopScreens();
            StopPanel();
            MenuSystem.Dispose();
        }

        /// <summary>
        /// Sets all the controllers to null.
        /// </summary>
        protected virtual void StopControllers()
        {
            // Titan goes first, which removes the titan_Connected handler and disposes the engine
            // before the controllers it reconnects are cleared.
            this.Titan = null;
            Handles = null;
            Settings = null;
            // Clearing never runs the ordering checks, since they only reject non-null values. The
            // order here is therefore about disposal order, not about those checks.
            Fixtures = null;
            this.Playbacks = null;
            PlaybackEditor = null;
            PaletteEditor = null;
            this.Editor = null;
            Masters = null;
            Groups = null;
            Unfold = null;
            Vdu = null;
            Network = null;
            Profiles = null;
            PhysicalInformation = null;
            PatchViews = null;
            Commands = null;
            Timecode = null;
            UserMacros = null;
            Masks = null;
            Selection = null;
            WheelController = null;
            Icons = null;
            Keyboard = null;
            Dmx = null;
            History = null;
            PixelMapper = null;
            Shapes = null;          
            Rdm = null;
            SetList = null;
            ShowImport = null;
            EventLog = null;
            ExchangeController = null;
            KeyFrameShapes = null;
        }

        /// <summary>
        /// Presents Notification that the Panel Manager is ready.
        /// </summary>
        protected void OnConnected()
        {
            // Raised only from ConnectToTitan after a panel load has begun.
            if (this.Connected != null)
            {
                this.Connected(this, EventArgs.Empty);
            }
        }
       
        /// <summary>
        ///  Connects all the controllers to the Titan engine
        /// </summary>
        protected virtual void ConnectToTitan(TitanEngineController.StartupStates startupState)
        {
            try
            {
                // Throws when Titan.Session is null; the catch below only logs it. In that case
                // firstConnect stays true and Connected is not raised.
                this.ReconnectControllers();

                // On a reconnect in BackupMode no panel load starts. The first connection always
                // starts a load with true, whatever the startup state.
                if (!firstConnect)
                {
                    if (startupState != TitanEngineController.StartupStates.BackupMode)
                        this.Show.BeginPanelLoad(false);
                }
                else
                {
                    this.Show.BeginPanelLoad(true);

                }

                // Cleared only after a load has started without throwing. A failed first attempt
                // is treated as the first one again next time.
                firstConnect = false;
                // Subscribers are told only after the panel load has begun, not once it finishes.
                this.OnConnected();
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
            }
        }


        /// <summary>
        /// Calls the abstract to connect the controllers to the new session.
        /// </summary>
        protected virtual void ReconnectControllers()
        {
            // Titan itself must already exist, or this line throws before the session check.
            if (this.Titan.Session != null)
            {
                this.Titan.ReconnectControllers();
            }
            else
            {
                throw new NullReferenceException("Titan SessionClients wrapper was null when during attempt to call ReconnectControllers()");
            }
        }

        /// <summary>
        /// Initialises the controllers with the root menu manager and any other components.
        /// </summary>
        protected abstract void InitialiseControllers();

        /// <summary>
        /// Gets a unique hardware identifier of the device running the software if possible.
        /// Otherwise returns an empty string.
        /// </summary>
        protected abstract string GetHardwareIdentifier();

        /// <summary>
        /// The network controller. Cleans up an existing network controller if the variable is reassigned.
        /// </summary>
        private NetworkController network;

        /// <summary>
        /// Gets or sets the Network controller.
        /// Cleans up previous network controller.
        /// </summary>
        protected NetworkController Network
        {
            get
            {
                return network;
            }
            set
            {
                // The only setter that compares first. Reassigning the current instance is a no-op
                // instead of a dispose.
                if (value != network)
                {
                    // The network controller is never registered with the show. It still appears
                    // in the load order list, so it is loaded through there.
                    if (network != null)
                    {
                        try
                        {
                            network.Dispose();
                        }
                        catch (Exception e)
                        {
                            ExceptionManager.LogException(e);
                        }
                    }
                    network = value;
                }
            }
        }

        /// <summary>
        /// Initialises the network controller.
        /// </summary>
        protected virtual void CreateNetworkController()
        {
            this.Network = new NetworkController();
        }

        /// <summary>
        /// The VDU controller.
        /// </summary>
        private VduController vdu;

        /// <summary>
        /// Disposes of an existing VDU Controller when it's assigned a new value.
        /// 
        /// Gets or sets the Vdu controller.
        /// The GetControllerInLoadOrder() method MUST be updated if a new controller is added,
        /// to maintain order.
        /// Cleans up previous VDU controller.
        /// </summary>
        protected VduController Vdu
        {
            get
            {
                return vdu;
            }
            set
            {
                // The VDU controller is created with Handles, Icons and DistributedProperties, so
                // those must be created first as well as Show.
                if (Show == null && value != null)
                {
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before Vdu Controller");
                }

                if (vdu != null)
                {
                    Show.RemoveLoadSaveReset(vdu);

                    try
                    {
                        vdu.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                vdu = value;
                
                if (vdu != null)
                {
                    Show.RegisterToLoadSaveReset(vdu);
                }
            }
        }

        /// <summary>
        /// Initialises the visualiser controller.
        /// </summary>
        protected virtual void CreateVisualiserController()
        {
        }

        /// <summary>
        /// Creates an instantiation of the VDU controller.
        /// </summary>
        protected virtual void CreateVduController()
        {
            // Requires Handles, Icons, DistributedProperties and Show to exist already.
            this.Vdu = new VduController(this.Handles, Workspaces, Icons, this.DistributedProperties);
        }

        /// <summary>
        /// The DMX controller.
        /// </summary>
        private DmxController dmx;

        /// <summary>
        /// Disposes of an existing DMX controller if the variable is assigned a new value.
        /// Gets or sets the DMX controller. 
        /// Cleans up previous DMX Controller.
        /// </summary>
        protected DmxController Dmx
        {
            get
            {
                return dmx;
            }
            set
            {
                // Disposal only. The DMX controller is not registered with the show and is not in
                // the load order list.
                if (dmx != null)
                {
                    try
                    {
                        dmx.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                dmx = value;
            }
        }

        /// <summary>
        /// Initialises the DMX controller.
        /// </summary>
        protected virtual void CreateDmxController()
        {
            this.Dmx = new DmxController();
            // Requires Titan, so InitialiseSession must have run.
            this.Dmx.Session = this.Titan.Session;
        }

        /// <summary>
        /// The unfold controller.
        /// </summary>
        private UnfoldController unfold;

        /// <summary>
        /// Gets or sets the unfold controller.
        /// The GetControllerInLoadOrder() method MUST be updated if a new controller is added,
        /// to maintain order.
        /// Cleans up previous unfold controller.
        /// </summary>
        protected UnfoldController Unfold
        {
            get
            {
                return unfold;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new Exception("Initialisation out of order: Create Show Controller before Unfold Controller");
                }

                if (unfold != null)
                {
                    Show.RemoveLoadSaveReset(unfold);

                    try
                    {
                        unfold.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                unfold = value;

                if (unfold != null)
                {
                    Show.RegisterToLoadSaveReset(unfold);
                }
            }
        }

        /// <summary>
        /// Creates the unfold controller.
        /// </summary>
        protected virtual void CreateUnfoldController()
        {
            // Requires Handles, Playbacks and Fixtures to be created first.
            this.Unfold = new UnfoldController(this.Handles, this.Playbacks, Fixtures);
        }

        /// <summary>
        /// The masters controller.
        /// </summary>
        private MastersController masters;

        /// <summary>
        /// Gets or sets the masters controller.
        /// The GetControllerInLoadOrder() method MUST be updated if a new controller is added,
        /// to maintain order.
        /// Cleans up previous masters controller.
        /// </summary>
        protected MastersController Masters
        {
            get
            {
                return this.masters;
            }

            set
            {
                // No ordering check, but Show must be non-null whenever a controller is stored or
                // cleared.
                if (masters != null)
                {
                    this.Show.RemoveLoadSaveReset(masters);

                    try
                    {
                        masters.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }

                masters = value;

                if (masters != null)
                {
                    this.Show.RegisterToLoadSaveReset(masters);
                }
            }
        }

        /// <summary>
        /// Creates the master controller.
        /// </summary>
        protected virtual void CreateMastersController()
        {
            this.Masters = new MastersController(this.Handles, this.Fixtures, this.DistributedProperties, this.Groups);
            // Dereferences Playbacks, so the playback controller must exist before this call.
            this.Playbacks.Masters = Masters;
        }

        /// <summary>
        /// Shape controller.
        /// </summary>
        private ShapeController shapes;

        /// <summary>
        /// Gets or sets the shape controller.
        /// Cleans up previous shape controller.
        /// </summary>
        protected ShapeController Shapes
        {
            get
            {
                return this.shapes;
            }

            set
            {
                if (shapes != null)
                {
                    try
                    {
                        // Unregistering and disposal share one try. A failed unregister skips
                        // Dispose.
                        show.RemoveLoadSaveReset(shapes);
                        shapes.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                this.shapes = value;
                if (this.shapes != null)
                {
                    show.RegisterToLoadSaveReset(shapes);
                }
            }
        }

        /// <summary>
        /// Initialises the shape controller.
        /// </summary>
        protected virtual void CreateShapeController()
        {
            // Requires Selection and Fixtures as well as Handles, and Titan for the session.
            this.Shapes = new ShapeController(this.Handles, this.Selection, this.Fixtures, this.DistributedProperties);
            this.Shapes.Session = this.Titan.Session;
        }

        /// <summary>
        /// Key frame controller.
        /// </summary>
        private KeyFrameShapeController keyFrameShapes;

        /// <summary>
        /// Gets or sets the key frame controller.
        /// Cleans up previous keyframe controller.
        /// </summary>
        protected KeyFrameShapeController KeyFrameShapes
        {
            get
            {
                return this.keyFrameShapes;
            }

            set
            {
                if (keyFrameShapes != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(keyFrameShapes);
                        keyFrameShapes.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                this.keyFrameShapes = value;
                if (this.keyFrameShapes != null)
                {
                    show.RegisterToLoadSaveReset(keyFrameShapes);
                }
            }
        }

        /// <summary>
        /// Initialises the key frame shape controller.
        /// </summary>
        protected virtual void CreateKeyFrameShapeController()
        {
            // Reads Playbacks.Programmers, so the playback controller must exist first.
            this.KeyFrameShapes = new KeyFrameShapeController(this.Playbacks.Programmers, this.Handles, DistributedProperties, this.Playbacks, this.Groups);
            this.KeyFrameShapes.Session = this.Titan.Session;
        }

        /// <summary>
        /// UserMacro Controller.
        /// </summary>
        private UserMacroController userMacrosController;

        /// <summary>
        /// Gets or sets the user macro controller.
        /// The GetControllerInLoadOrder() method MUST be updated if a new controller is added,
        /// to maintain order.
        /// Cleans up previous user macros controller.
        /// </summary>
        protected UserMacroController UserMacros
        {
            get
            {
                return userMacrosController;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before User Macro Controller");
                }

                if (userMacrosController != null)
                {
                    Show.RemoveLoadSaveReset(userMacrosController);
                    
                    try
                    {
                        userMacrosController.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                userMacrosController = value;
                if (userMacrosController != null)
                {
                    Show.RegisterToLoadSaveReset(userMacrosController);
                }
            }
        }

        /// <summary>
        /// Initialises the user macro controller.
        /// </summary>
        protected virtual void CreateUserMacroController()
        {
            // Requires Icons and Handles; Titan must exist for the session line below.
            this.UserMacros = new UserMacroController(MenuSystem, this.Handles, Icons);
            this.UserMacros.Session = this.Titan.Session;
        }

        /// <summary>
        /// Profile controller.
        /// </summary>
        private Controller profiles;

        /// <summary>
        /// Gets or sets the profile controller.
        /// Cleans up previous profile controller.
        /// </summary>
        protected Controller Profiles
        {
            get
            {
                return profiles;
            }
            set
            {
                if (Show == null && value != null)
                {
                    throw new ObvolinExpertPanelException("Initialisation out of order: Create Show Controller before Profile Controller");
                }

                if (profiles != null)
                {
                    Show.RemoveLoadSaveReset(profiles);
                    
                    try
                    {
                        profiles.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                profiles = value;
                if (profiles != null)
                {
                    Show.RegisterToLoadSaveReset(profiles);
                }
            }
        }

        /// <summary>
        /// Creates the profile controller.
        /// </summary>
        protected virtual void CreateProfileController()
        {
            // Profiles is typed as Controller, so the session is set through an ITitanController
            // cast on the next line.
            Profiles = new ProfileController(DistributedProperties, Handles);
            ((ITitanController)Profiles).Session = this.Titan.Session;
        }

        /// <summary>
        /// The rdm controller.
        /// </summary>
        private RdmController rdm;

        /// <summary>
        /// Gets or sets the rdm controller.
        /// Cleans up previous rdm controller.
        /// </summary>
        private RdmController Rdm
        {
            get
            {
                return this.rdm;
            }

            set
            {
                // This property is private, so derived classes can create the controller only
                // through CreateRdmController.
                if (this.rdm != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(rdm);
                        rdm.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                this.rdm = value;
                if (this.rdm != null)
                {
                    show.RegisterToLoadSaveReset(this.rdm);
                }
            }
        }

        /// <summary>
        /// Create Rdm
        /// </summary>
        protected virtual void CreateRdmController()
        {
            // The session is passed to the constructor here instead of being assigned afterwards.
            this.Rdm = new RdmController(this.Titan.Session, this.Handles, this.Fixtures);
        }

        /// <summary>
        /// PixelMapper controller.
        /// </summary>
        private PixelMapController pixelMapController;

        /// <summary>
        /// Gets or sets the Pixel map controller.
        /// Cleans up previous pixel controller.
        /// </summary>
        protected PixelMapController PixelMapper
        {
            get
            {
                return this.pixelMapController;
            }

            set
            {
                if (this.pixelMapController != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(pixelMapController);
                        pixelMapController.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                this.pixelMapController = value;
                if (this.pixelMapController != null)
                {
                    show.RegisterToLoadSaveReset(pixelMapController);
                }
            }
        }

        /// <summary>
        /// Create pixel mapper controller.
        /// </summary>
        protected virtual void CreatePixelMapController()
        {
            // Requires Handles and Fixtures, and Titan for the session below.
            this.PixelMapper = new PixelMapController(this.Handles, this.Fixtures);
            this.PixelMapper.Session = this.Titan.Session;
        }

        /// <summary>
        /// Event logging controller.
        /// </summary>
        private EventLogController eventLogging;

        /// <summary>
        /// Gets or sets the event log.
        /// Cleans up previous event log.
        /// </summary>
        protected EventLogController EventLog
        {
            get
            {
                return this.eventLogging;
            }

            set
            {
                if (this.eventLogging != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(eventLogging);
                        eventLogging.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                this.eventLogging = value;
                if (this.eventLogging != null)
                {
                    show.RegisterToLoadSaveReset(eventLogging);
                }
            }
        }

        /// <summary>
        /// The distributed properties controller.
        /// </summary>
        private DistributedPropertiesController distributedPropertiesController;

        /// <summary>
        /// Gets or sets the distributed properties controller. 
        /// Disposes of any existing  assigned a new instance.
        /// Cleans up previous distributed properties controller.
        /// </summary>
        protected DistributedPropertiesController DistributedProperties
        {
            get
            {
                return this.distributedPropertiesController;
            }
            set
            {
                if (this.distributedPropertiesController != null)
                {
                    try
                    {
                        // Removing this from the show happens before Dispose. Many controllers are
                        // constructed with this instance and keep the old reference after a swap.
                        show.RemoveLoadSaveReset(distributedPropertiesController);
                        distributedPropertiesController.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                this.distributedPropertiesController = value;
                if (this.distributedPropertiesController != null)
                {
                    show.RegisterToLoadSaveReset(distributedPropertiesController);
                }
            }
        }

        /// <summary>
        /// The user controller.
        /// </summary>
        private UserController userController;

        /// <summary>
        /// Gets or sets the user controller.
        /// Cleans up previous user controller.
        /// </summary>
        protected UserController Users
        {
            get
            {
                return this.userController;
            }
            set
            {
                if (this.userController != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(userController);
                        userController.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                this.userController = value;
                if (this.userController != null)
                {
                    show.RegisterToLoadSaveReset(userController);
                }
            }
        }

        /// <summary>
        /// The PhysicalInformation controller.
        /// </summary>
        private PhysicalInformationController physicalInformation;

        /// <summary>
        /// Gets or sets the PhysicalInformation controller.
        /// Cleans up previous physical information controller.
        /// </summary>
        protected PhysicalInformationController PhysicalInformation
        {
            get
            {
                return this.physicalInformation;
            }
            set
            {
                if (this.physicalInformation != null)
                {
                    try
                    {
                        show.RemoveLoadSaveReset(physicalInformation);
                        physicalInformation.Dispose();
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.LogException(e);
                    }
                }
                this.physicalInformation = value;
                if (this.physicalInformation != null)
                {
                    show.RegisterToLoadSaveReset(physicalInformation);
                }
            }
        }

        /// <summary>
        /// Create Physical Information controller
        /// </summary>
        protected virtual void CreatePhysicalInformationController()
        {
            // Titan must exist for the session assignment that follows.
            this.PhysicalInformation = new PhysicalInformationController();
            this.PhysicalInformation.Session = this.Titan.Session;
        }

        /// <summary>
        /// Initialise the Titan Session Client.
        /// </summary>
        protected virtual void InitialiseSession()
        {
            // Assigning Titan disposes any previous engine controller. The session below is
            // rehooked to the new engine's session.
            this.Titan = new TitanEngineController();
            this.Session = this.Titan.Session;
            // Workspaces only receive the session if they already exist. A workspace manager
            // created later needs the session set separately.
            if (this.Workspaces != null)
            {
                this.Workspaces.Session = this.Session;
            }
        }

        /// <summary>
        /// Create Handle controller
        /// </summary>
        protected virtual void CreateHandleController()
        {
            // Icons and DistributedProperties are passed in, so they are created before the handle
            // controller.
            this.Handles = new HandleController(this.MenuSystem, this.Icons, this.DistributedProperties);
            this.Handles.Session = this.Titan.Session;
        }

        /// <summary>
        /// Create Fixture selection controller
        /// </summary>
        protected virtual void CreateFixtureSelection()
        {
            // Requires History and Handles to be created first.
            this.Selection = new FixtureSelectionController(History, Handles);
        }


        /// <summary>
        /// Create History controller
        /// </summary>
        /// <param name="distributedProperties">The distributed properties controller.</param>
        protected virtual void CreateHistoryController(DistributedPropertiesController distributedProperties)
        {
            // Takes the distributed properties as an argument rather than reading the property.
            this.History = new HistoryController(distributedProperties);
            this.History.Session = this.Titan.Session;
        }

        /// <summary>
        /// Create Playback controller
        /// </summary>
        protected virtual void CreatePlaybackController()
        {
            // Every controller passed in must already exist. Fixtures, History, Handles and
            // PixelMapper are also dereferenced below.
            this.Playbacks = new PlaybackController(this.Handles, this.Fixtures, this.Groups, this.UserMacros, this.Settings, History, this.Icons, this.Profiles,this.DistributedProperties);
            this.Fixtures.Playbacks = this.Playbacks;
            // Each controller gets the same programmers instance that the playback controller
            // owns.
            this.Fixtures.Programmers = Playbacks.Programmers;
            History.Programmers = Playbacks.Programmers;
            Handles.Programmers = Playbacks.Programmers;
            PixelMapper.Programmer = Playbacks.Programmers;
        }
        
        /// <summary>
        /// Event triggered just before a new show has started. Used for prepping the panel ready for its start.
        /// </summary>
        /// <param name="sender"> The show controller. </param>
        /// <param name="args"> Empty args. </param>
        private void show_BeforeNewShowEvent(object sender, EventArgs args)
        {
            try
            {
                // Runs in the same order as the show load. Null entries are skipped.
                List<Controller> controllersInLoadOrder = GetControllersInLoadOrder();
                foreach (var controller in controllersInLoadOrder)
                {
                    if (controller != null)
                    {
                        controller.BeforeNewShow();
                    }
                }
            }
            catch (Exception ex)
            {
                // The try wraps the whole loop, so one throwing controller stops BeforeNewShow for
                // all later ones.
                var loadShowException = new ObvolinLoadShowException("A Controller did not handle an exception and may have prevented the proper initialisation of other controllers.", ex);
                ExceptionManager.LogException(loadShowException);
            }
        }


        /// <summary>
        /// Loads the show from the xml document supplied by the show controller.
        /// </summary>
        /// <param name="sender"> The show controller. </param>
        /// <param name="e"> The show document and its information. </param>
        private void show_LoadingShow(object sender, LoadingShowArgs e)
        {
            this.LoadShowFromXml(e.XmlDoc, e.NewShowInformation);
        }

        /// <summary>
        /// Displays and updates the progress bar in the VDU for the load show routine.
        /// </summary>
        /// <param name="info"> The description of the progress step. </param>
        /// <param name="value"> The completion of the entire progress. One represents the end. </param>
        protected void UpdateLoadProgressBar(LoadShowProgressInformation info, float value)
        {
            // This does nothing while no show controller exists.
            if (this.show != null)
            {
                // Only the step type is copied. The caller's value argument replaces info.Value,
                // which is expected to lie between 0 and 1.
                var loadShowInformationNotification = new LoadShowProgressInformation { InfoType = info.InfoType, Value = value };
                this.show.OnLoadSaveShowProgress(this, new LoadShowProgressEventArgs { Info = loadShowInformationNotification });
            }
        }

        /// <summary>
        /// Loads values from the xml document into the corresponding controller.
        /// </summary>
        /// <param name="doc"> The xml document to load from. </param>
        /// <param name="newShowInfo"> Information about the new show. </param>
        protected virtual void LoadShowFromXml(XmlDocument doc, NewShowInformation newShowInfo)
        {
            // This call sits outside the try. An exception here skips the whole load, including
            // OnLoadFinished.
            this.OnPreviewLoad();

            var result = true;

            try
            {
                var loadShowInformationNotification = new LoadShowProgressInformation { InfoType = AcwLoadShowProgressType.LoadingShowInfo, Value = 0.0f };
                float progress = 0;

                // The bar is only driven when the document has a root element. Controllers are
                // still loaded for a document without one; they just report no progress.
                if (doc.DocumentElement != null)
                {
                    UpdateLoadProgressBar(loadShowInformationNotification, 0);
                }

                var controllers = this.GetControllersInLoadOrder();

                // Only non-null controllers count toward the total, matching the increments below.
                // The total is zero only when every entry is null, and then the loop never reaches
                // the division. With 30 non-null controllers, the bar reads 3 / 30 = 0.1 after the
                // third. Because progress is a float, that division is not integer division.
                var total = controllers.Where(c => c != null).Count();

                var uiSynced = false;

                foreach (var controller in controllers)
                {
                    if (controller != null)
                    {
                        bool syncUI;
                        // The non-short-circuit &= still calls Load on every later controller
                        // after one returns false. The whole load is then reported as failed once,
                        // at the end.
                        result &= controller.Load(doc, newShowInfo, out syncUI);
                        // Any controller asking for a UI sync is enough. The sync itself runs once
                        // after all controllers have loaded rather than once per controller.
                        uiSynced |= syncUI;
                        if (doc.DocumentElement != null)
                        {
                            ++progress;
                            UpdateLoadProgressBar(loadShowInformationNotification, progress / total);
                        }
                    }
                }

                if (doc.DocumentElement != null)
                {
                    UpdateLoadProgressBar(loadShowInformationNotification, 1.0f);
                }

                // UI sync is done at the end since we want to refresh the handle view and the settings with one effort instead of multiple efforts. If a controller is added make sure to update this block
                if (uiSynced)
                {
                    this.Show.UpdateShowSection();
                }
            }
            catch (Exception ex)
            {
                // An exception from one controller stops the loop. Later controllers are not
                // loaded and the bar stops where it was. The failure is still reported below and
                // OnLoadFinished still runs.
                var loadShowException = new ObvolinLoadShowException("A Controller did not handle an exception and may have prevented the proper initialisation of other controllers.", ex);
                ExceptionManager.LogException(loadShowException);
                result = false;
            }

            if (!result)
            {
                // Reported at Information level, separately from any exception already logged
                // above.
                ExceptionManager.LogException(new ObvolinMenuUpRootReportException("There was an error loading the show"), TraceEventType.Information);
            }
            // Runs after both a successful and a failed load, because the catch does not rethrow.
            this.OnLoadFinished();
        }

        /// <summary>
        /// Called just before the console starts to load a show out of an xml file.
        /// </summary>
        protected virtual void OnPreviewLoad()
        {
        }

        /// <summary>
        /// Called after a new show has completely loaded. Released all show classification and indicates the show is now loaded properly and a new one can be selected.
        /// </summary>
        protected virtual void OnLoadFinished()
        {
        }

        /// <summary>
        /// Gets a list of all controllers in their designated order.
        /// Must be kept in the same order as the individual controllers in the ControllerOrder class.
        /// </summary>
        protected virtual List<Controller> GetControllersInLoadOrder()
        {
            // Earlier entries load before later ones. Entries may be null and callers skip them.
            // Show is in the list too, so it loads as part of this sequence.
            return new List<Controller>
                       {
                           this.DistributedProperties, this.Show, this.Settings,
                           this.Icons, this.Handles, this.Profiles,
                           this.PhysicalInformation, this.Fixtures, this.Playbacks,
                           this.Editor, this.Masters, this.Groups, this.Unfold,
                           this.Vdu, this.Network, this.PatchViews, this.Commands,
                           this.Timecode, this.UserMacros, this.Masks, this.Selection,
                           this.WheelController, this.Keyboard, this.PlaybackEditor,
                           this.PaletteEditor, this.History, this.PixelMapper, this.Shapes, this.Rdm,
                           this.ShowImport, this.EventLog, this.ExchangeController, this.Users, this.SetList, this.KeyFrameShapes
                       };
        }

        /// <summary>
        /// Invoked when a new show is loaded.
        /// </summary>
        /// <param name="sender"> The show controller. </param>
        /// <param name="e"> Empty args. </param>
        protected virtual void show_LoadShowFinished(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Invokes when a New session is created. Connects the titan to the controllers.
        /// </summary>
        /// <param name="sender"> The session. </param>
        /// <param name="e"> empty arguments. </param>
        private void session_NewSessionStarted(object sender, EventArgs e)
        {
            // This comes from the session's Connected event. The startup state arrives separately
            // through titan_Connected.
            this.OnSessionConnected();
        }

        /// <summary>
        /// Overrided to peform response tasks when a new titan engine session is made and the controllers are ready for connection.
        /// </summary>
        protected virtual void OnSessionConnected()
        {

        }

        /// <summary>
        /// Start the Panel Manager, and all connected Titan controllers.
        /// </summary>
        /// <returns>True if Panel Manager was Started.</returns>
        public abstract bool Start();

        /// <summary>
        /// Perform the screen closing actions.
        /// </summary>
        protected abstract void StopScreens();

        /// <summary>
        /// Performed after the controllers and screens have been stopped.
        /// </summary>
        protected virtual void StopPanel()
        {

        }

        /// <summary>
        /// Creates the icon controller.
        /// </summary>
        protected abstract void CreateIconController();

        /// <summary>
        /// Determines whether the Titan shell is running.
        /// </summary>
        /// <returns>True if the external titan is running; False if it is not</returns>
        public bool IsTitanShellRunning()
        {
            // Opens or creates the named mutex "Titan Shell" without asking for initial ownership.
            using (var running = new Mutex(false, "Titan Shell"))
            {
                // If the wait succeeds within 1 ms, the shell is taken as not running and false is
                // returned. A timeout means another holder keeps the mutex. An abandoned mutex makes
                // WaitOne throw instead.
                if (running.WaitOne(1, false))
                {
                    running.ReleaseMutex();
                    return false;
                }
                return true;
            }
        }
         
        /// <summary>
        /// Sets the link state on the specified screen.
        /// </summary>
        /// <param name="group">Screen group name.</param>
        /// <param name="index">Screen index.</param>
        /// <param name="enable">True to enable, false to disable.</param>
        [MenuAction("SetScreenState", typeof(SetScreenStateHandler))]
        public void SetScreenStateMenu(string group, int index, bool enable)
        {
            // UIThreadInvokeDelegate must be set before any menu action arrives, or this throws a
            // NullReferenceException. The arguments are passed in handler order: group, index,
            // enable.
            this.UIThreadInvokeDelegate(new SetScreenStateHandler(SetScreenState), group, index, enable);
        }

        /// <summary>
        /// Delegate that takes the name of the screen, the state it should return, and whether to link or unlink it.
        /// </summary>
        /// <param name="group">Screen group name.</param>
        /// <param name="index">Screen index.</param>
        /// <param name="enable">True to enable, false to disable.</param>
        private delegate void SetScreenStateHandler(string group, int index, bool enable);

        /// <summary>
        /// Sets the state of the screen in the Landscape layout for the Menus provider.
        /// </summary>
        /// <param name="group">Screen group name.</param>
        /// <param name="index">Screen index.</param>
        /// <param name="enable">True to enable, false to disable.</param>
        protected virtual void SetScreenState(string group, int index, bool enable)
        {
        }
    }
}
