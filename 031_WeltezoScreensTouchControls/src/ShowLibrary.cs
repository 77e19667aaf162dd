/*
 * Shows the handles of either the current show or an imported show on a touch screen, lets the
 * user pick them for import or selection, maps fixtures of an imported show onto patched fixtures,
 * and lists the users and key profiles of each show. Controllers and settings arrive through the
 * layout Properties in OnPropertiesChanged, and their setters swap event subscriptions and trigger
 * refreshes. FillHandlesAsync sends handle display through a work queue into FillHandles, which
 * filters the cached or imported handles and syncs them into Handles through SyncHandles and
 * GroupHandles. Grid and selection-area events collect picks into ImportController selections,
 * which are then published as named events through ContextExecutor. Most UI work is moved onto the
 * dispatcher thread before it touches collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Screens.Touch.Controls.ShowLibraryDisplay;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Layout;
using Weltezo.General.Utilities;
using System.Text.RegularExpressions;
using Weltezo.Titan.Controllers.Users;
using System.Collections.ObjectModel;
using Weltezo.Screens.Touch.Controls.PatchDisplay;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan.Show;
using Weltezo.Acw.Titan.Users;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw.Titan;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Acw.Titan.Entities;
using System.Windows;
using Weltezo.Acw;
using System.Windows.Threading;
using Weltezo.Screens.Layout.Gdi;
using System.Threading;
using Weltezo.General.IconLibrary;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Both registrations use the name "ShowLibrary", which is also the prefix RegisterInterfaces
    /// gives to this control's actions and events.
    /// </summary>
    [MenuProvider("ShowLibrary")]
    [LayoutControl("ShowLibrary")]
    public class ShowLibrary : SkinableScreenControl, IDisposable
    {
        /// <summary>
        /// Starts true, so Filter and FilterImported return at once. The first OnPropertiesChanged
        /// run clears it and runs both, so the fixture lists are only built after the controllers
        /// have been read from Properties.
        /// </summary>
        private bool disableFilter = true;
        /// <summary>
        /// Handle refills are queued under key 2 and fixture refreshes under key 1. Its delegates
        /// may run off the dispatcher, which is why InvokeFillHandles and UpdateFixtures check
        /// access and marshal back. workQueue_UnhandledException logs the exceptions it reports.
        /// </summary>
        private InvokeQueue workQueue = new InvokeQueue();

        /// <summary>
        /// Receives the menu actions and event names from RegisterInterfaces. Only the Provider
        /// setter replaces or disposes it.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();
        /// <summary>
        /// An empty value means no text search. The FilterText setter keeps filterRegex null in
        /// that case, and SearchFilter then passes every handle.
        /// </summary>
        private string filterText = string.Empty;

        #region PART FIELDS

        /// <summary>
        /// OnApplyTemplate looks these grids up by part name. They stay null before that, or when
        /// the template has no part of that name, and the selection handlers test them before use.
        /// </summary>
        private System.Windows.Controls.DataGrid grid;
        private System.Windows.Controls.DataGrid fixtureGrid;
        private System.Windows.Controls.DataGrid userGrid;

        /// <summary>
        /// The Fixtures setter rebuilds this for each new FixtureController. Its FixtureTypeId
        /// follows SelectedFixtureTypeId, and it decides which patched fixtures Filter keeps.
        /// </summary>
        private FixtureTypeFilter fixtureTypeFilter;
        /// <summary>
        /// The ImportController setter rebuilds this. Its FixtureTypeId follows
        /// SelectedImportFixtureTypeId, and it decides which import fixtures FilterImported keeps.
        /// </summary>
        private ImportFixtureTypeFilter importFixtureTypeFilter;

        /// <summary>
        /// Range selections raised by this container either toggle the fixture mapping selection
        /// or, in clear-mapping mode, clear mappings. See fixtureMapperContainer_RangeSelected.
        /// </summary>
        private PaneContainer fixtureMappingContainer;

        /// <summary>
        /// The FilterText setter builds this from the search text. It is null while the text is
        /// empty.
        /// </summary>
        Regex filterRegex;
        private bool showStartupPlaybacks;
        #endregion

        /// <summary>
        /// Part name passed to GetTemplateChild in OnApplyTemplate.
        /// </summary>
        private static readonly string fixtureMapperContainerReferenceName = "PART_MapFixtureButtons";
        /// <summary>
        /// One comparer shared by all instances. FillHandles uses it to sort allHandles when
        /// sortHandles is set.
        /// </summary>
        private static IComparer<Handle> sortComparer = new HandleLocationAndContentComparer();

        /// <summary>
        /// Cached handles of the current show: everything IsDisplayableHandle accepts under "All",
        /// minus plain FixtureHandle objects on a dimmer output. FillAllHandles builds it, and
        /// AddSingleHandle and RemoveSingleHandle update it on the dispatcher thread. It is null
        /// until a HandleController has been set and FillAllHandles has run.
        /// </summary>
        private List<Handle> allHandles;
        /// <summary>
        /// View models from PART_ShowLibrary already added to ImportController.ShowLibrarySelection
        /// during the current gesture. It stops the repeated SelectionChanged events of a drag from
        /// adding the same handle twice, and mouse-up clears it.
        /// </summary>
        private List<HandleViewModel> currentSelection = new List<HandleViewModel>();

        /// <summary>
        /// Signature used to post a single claimed or released handle to the dispatcher.
        /// </summary>
        private delegate void AddHandleHandler(Handle handle);

        #region DependencyProperties

        /// <summary>
        /// Holds the label of the chosen type button and starts at "All". A change resyncs the
        /// buttons, refills the handles and writes the value back to Properties["SelectedFilter"].
        /// </summary>
        public static readonly DependencyProperty SelectedFilterProperty =
            DependencyProperty.Register("SelectedFilter", typeof(string), typeof(ShowLibrary), new UIPropertyMetadata("All", OnSelectedFilterChanged));

        public string FilterText
        {
            get
            {
                return filterText;
            }
            set
            {
                // Setting the same text again does nothing, so no regex is rebuilt and no refill
                // is queued.
                if (filterText != value)
                {
                    filterText = value;
                    if (string.IsNullOrEmpty(value))
                    {
                        filterRegex = null;
                    }
                    else
                    {
                        // The escaped text must start at a word boundary or where a letter is
                        // followed by a digit, ignoring case. For a search of "12", "Spot 12"
                        // matches at the boundary before the 1 and "LED12" matches where E meets
                        // 1. "112" does not match, because there is no boundary between the two
                        // 1s. Escaping makes characters such as "." match literally.
                        filterRegex = new System.Text.RegularExpressions.Regex(@"(\b|((?<=[a-zA-Z])(?=[0-9])))" + System.Text.RegularExpressions.Regex.Escape(value), RegexOptions.Compiled | RegexOptions.IgnoreCase);
                    }

                    FillHandlesAsync();
                }
            }
        }

        /// <summary>
        /// A change refills the handles. When true, ShowStartupPlaybacksFilter keeps only playbacks
        /// marked as startup playbacks, while other handle types still pass.
        /// </summary>
        public bool ShowStartupPlaybacks
        {
            get
            {
                return showStartupPlaybacks;
            }
            set
            {
                if (showStartupPlaybacks != value)
                {
                    showStartupPlaybacks = value;
                    FillHandlesAsync();
                }
            }
        }


        /// <summary>
        /// Read straight from Properties on each call, and reported as All when the key is absent.
        /// ShowUnassignedFilter tests its bits, while IsDisplayedHandle compares it as a whole
        /// value.
        /// </summary>
        public HandleAssignmentStates DisplayMode
        {
            get
            {
                if (!Properties.ContainsKey("DisplayMode"))
                {
                    return HandleAssignmentStates.All;
                }
                return (HandleAssignmentStates)Properties["DisplayMode"].Value;
            }
        }

        public string SelectedFilter
        {
            get { return (string)GetValue(SelectedFilterProperty); }
            set { SetValue(SelectedFilterProperty, value); }
        }

        /// <summary>
        /// Forwards to the instance handler, then copies the new filter label into
        /// Properties["SelectedFilter"], so the stored setting follows a button tap as well as a
        /// property load.
        /// </summary>
        private static void OnSelectedFilterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((ShowLibrary)sender).OnSelectedFilterChanged(args);
            ((ShowLibrary)sender).Properties["SelectedFilter"].Value = ((ShowLibrary)sender).SelectedFilter;
        }

        /// <summary>
        /// SyncFilters updates which button shows as selected before the refill is queued.
        /// Exceptions from either step are logged rather than passed to WPF.
        /// </summary>
        private void OnSelectedFilterChanged(DependencyPropertyChangedEventArgs args)
        {
            try
            {
                SyncFilters();
                FillHandlesAsync();
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// A change refills both the handle list and the imported fixture list, because SyncHandles
        /// and FilterImported set ShowHalo from this value on every model they sync.
        /// </summary>
        bool displayHalo;
        public bool DisplayHalo
        {
            get { return displayHalo; }
            set
            {
                if (displayHalo != value)
                {
                    displayHalo = value;
                    FillHandlesAsync();
                    FilterImported();
                }
            }
        }

        /// <summary>
        /// When true, a tap on a mapped row of PART_FixtureGrid, or a range selection in the
        /// mapping container, clears mappings instead of creating them.
        /// </summary>
        bool clearMappingMode = false;

        /// <summary>
        /// Menu action that clears every fixture mapping of the selected show and redraws the
        /// mapping rows. When mapped fixtures are hidden it also refilters the import fixture list,
        /// so the fixtures just unmapped appear again. A call off the dispatcher is reposted there
        /// and returns at once.
        /// </summary>
        [MenuAction("ClearMapping", typeof(VoidHandler))]
        public void ClearMapping()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(ClearMapping));
                return;
            }


            ImportController.ClearFixtureMapping(SelectedShow.ShowId, true);
            UpdateMappings();
            if (HideMappedFixtures)
            {
                FilterImported();
            }
        }


        /// <summary>
        /// Entering clear mode empties FixtureMappingSelection, so import fixtures picked earlier
        /// cannot be mapped by a later tap. Leaving clear mode keeps the selection as it is.
        /// </summary>
        [MenuAction("SetClearMappingMode", typeof(BooleanHandler))]
        public void SetClearMappingMode(bool clearMode)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new BooleanHandler(SetClearMappingMode), clearMode);
                return;
            }
            clearMappingMode = clearMode;
            if (clearMappingMode)
            {
                ImportController.FixtureMappingSelection.Clear();
            }
        }



        /// <summary>
        /// Button models for the type filter, kept in step with handleTypeFilters by SyncFilters
        /// and bound by the template.
        /// </summary>
        public static readonly DependencyProperty HandleTypeFiltersProperty =
            DependencyProperty.Register("HandleTypeFilters", typeof(ObservableCollection<FilterButtonViewModel>), typeof(ShowLibrary), new PropertyMetadata(null));

        public ObservableCollection<FilterButtonViewModel> HandleTypeFilters
        {
            get { return (ObservableCollection<FilterButtonViewModel>)GetValue(HandleTypeFiltersProperty); }
            set { SetValue(HandleTypeFiltersProperty, value); }
        }

        /// <summary>
        /// Labels of the type buttons in display order. Each one must equal a filter string
        /// accepted by IsDisplayableHandle. That method also accepts "Timelines" and "Masters",
        /// which have no button here.
        /// </summary>
        private string[] handleTypeFilters = new[] { "All", "Fixtures", "Palettes", "Playbacks", "Groups", "Macros", "Workspaces" };

        /// <summary>
        /// Brings HandleTypeFilters into line with the labels. Each model gets its label as Id, and
        /// only the model whose label equals SelectedFilter is marked selected. Example: with
        /// SelectedFilter "Macros", only the sixth button is selected.
        /// </summary>
        protected void SyncFilters()
        {
            HandleTypeFilters.SyncModels<string, FilterButtonViewModel>(handleTypeFilters, (label, model) =>
            {
                model.Id = label;
                model.IsSelected = (label == SelectedFilter);
            });
        }

        /// <summary>
        /// Follows the import controller's delete flag. Clearing it rebuilds the imported show
        /// list, so each ImportedShowViewModel picks up the false value. While it is true, choosing
        /// a show fires ShowLibrary.ConfirmDeleteShow.
        /// </summary>
        bool deleteFlag;
        public bool DeleteFlag
        {
            get { return deleteFlag; }
            set
            {
                deleteFlag = value;
                if (!deleteFlag)
                {
                    UpdateImportedShows();
                }
            }
        }

        /// <summary>
        /// Every fixture handle of the current show, filled by UpdateFixtures. Filter reads it to
        /// build FilteredFixtures.
        /// </summary>
        List<FixtureHandle> patchedFixtures;
        public List<FixtureHandle> PatchedFixtures
        {
            get { return patchedFixtures; }
            set { patchedFixtures = value; }
        }

        /// <summary>
        /// Fixtures of the selected show, set by RefreshSelectShow from
        /// ImportController.GetShowFixtures. FilterImported reads it to build
        /// FilteredImportFixtures.
        /// </summary>
        List<ImportFixtureHandle> importFixtures;
        public List<ImportFixtureHandle> ImportFixtures
        {
            get { return importFixtures; }
            set { importFixtures = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// The collections are created before anything can bind to or fill them. FillDelegate and
        /// HandleTypeFilters are set before SyncFilters or any FillHandlesAsync call can use them.
        /// </summary>
        public ShowLibrary()
        {
            Handles = new ObservableCollection<HandleViewModel>();
            // Registered here so the actions and events exist before any layout or menu asks for
            // them.
            RegisterInterfaces();
            AvailableFilters = new ObservableCollection<FilterViewModel>();
            FilteredFixtures = new ObservableCollection<MappingFixtureViewModel>();
            FilteredImportFixtures = new ObservableCollection<ImportFixtureHandleViewModel>();
            ImportedShowList = new ObservableCollection<ImportedShowViewModel>();
            FixtureTypes = new ObservableCollection<FixtureTypeViewModel>();
            ImportFixtureTypes = new ObservableCollection<FixtureTypeViewModel>();
            ImportUsers = new ObservableCollection<UserHandleViewModel>();
            // Held in a readonly field so the same delegate instance goes to the work queue and to
            // Dispatcher.Invoke on each fixture refresh.
            UpdateFixturesCallback = new VoidHandler(UpdateFixtures);

            CommandBindings.Add(new CommandBinding(SelectTab, SelectTabExecuted));
            CommandBindings.Add(new CommandBinding(SelectImportedShow, SelectImportedShowExecuted));

            // Errors raised by queued fills and fixture refreshes are routed to the log through
            // this handler.
            workQueue.UnhandledException += workQueue_UnhandledException;

            // The standard New command starts a show import by firing ShowLibrary.ImportShow.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, AddCommandExecuted));

            CommandBindings.Add(new CommandBinding(SelectImportUser, SelectImportUser_Executed));
            CommandBindings.Add(new CommandBinding(SelectImportProfile, SelectImportProfile_Executed));
            CommandBindings.Add(new CommandBinding(SwitchAndEditUser, SwitchAndEditUserExecuted));
            CommandBindings.Add(new CommandBinding(AddUser, AddUserExecuted));
            CommandBindings.Add(new CommandBinding(SwitchUser, SwitchUserExecuted));
            CommandBindings.Add(new CommandBinding(GlobalUICommands.SelectUser, SelectUserExecuted));
            CommandBindings.Add(new CommandBinding(LegendUser, LegendUserExecuted));
            CommandBindings.Add(new CommandBinding(UserSettings, UserSettingsExecuted));

            // FillDelegate is InvokeFillHandles itself. When the queue runs it off the dispatcher,
            // it re-enters through Dispatcher.Invoke and then takes the direct FillHandles path.
            FillDelegate = InvokeFillHandles;
            HandleTypeFilters = new ObservableCollection<FilterButtonViewModel>();
            // SelectedFilter still holds its default "All" here, so the All button starts
            // selected.
            SyncFilters();

            // Must exist before OnPropertyChanged handles the key settings, which write into its
            // KeyTypeFilter and KeyTypeDisplayMap.
            SelectedImportProfileDisplay = new KeyProfileViewModel();
            ImportProfiles = new ObservableCollection<KeyProfileHandleViewModel>();
        }

        /// <summary>
        /// Queue errors are logged at Error level, with ExceptionObject cast to Exception.
        /// </summary>
        private void workQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);
        }
        #endregion

        #region Set Up
        /// <summary>
        /// Looks up the grids, rebuilds the handle cache and the imported show list, attaches to
        /// the mapping container and fills Handles at once through InvokeFillHandles. Exceptions
        /// are logged, so a template without these parts does not stop the control from loading.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                grid = Template.FindName("PART_ShowLibrary", this) as System.Windows.Controls.DataGrid;
                userGrid = Template.FindName("PART_UserList", this) as System.Windows.Controls.DataGrid;

                fixtureGrid = Template.FindName("PART_FixtureGrid", this) as System.Windows.Controls.DataGrid;

                // Needs HandleController to be set already. Without it allHandles keeps its old
                // value, and for the current show the later fill has no handles to show.
                FillAllHandles();

                UpdateImportedShows();

                // Marks the entry for the current show as selected when that is the selected show.
                // Entries are matched by reference to ShowImportController.CurrentShow.
                if (SelectedShow == Weltezo.Titan.Controllers.ShowImportController.CurrentShow)
                {
                    foreach (ImportedShowViewModel model in ImportedShowList)
                    {
                        if (model.Info == Weltezo.Titan.Controllers.ShowImportController.CurrentShow)
                        {
                            model.IsSelected = true;
                        }
                    }
                }


                // attach to PART_MapFixtureButtons (PaneContainer)
                fixtureMappingContainer = GetTemplateChild(fixtureMapperContainerReferenceName) as PaneContainer;
                // The container is optional; without it, range selections for fixture mapping are
                // not received.
                if (fixtureMappingContainer != null)
                {
                    fixtureMappingContainer.RangeSelected += fixtureMapperContainer_RangeSelected;
                }

                // Runs the first fill directly instead of queuing it, so Handles is populated as
                // soon as the template is applied on the dispatcher thread.
                InvokeFillHandles();
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Does nothing without a HandleController. It takes every handle the controller returns,
        /// keeps those IsDisplayableHandle accepts under "All", drops fixtures patched to the
        /// dimmer output, and flags the list for sorting on the next fill.
        /// </summary>
        private void FillAllHandles()
        {
            if (handleController != null)
            {
                var notGroupedFixtures = from handle in handleController.GetAllHandles(true)
                                         where IsDisplayableHandle(handle, "All")
                                         select handle;

                // The type test is exact, so only plain FixtureHandle objects are checked.
                // Subclasses of FixtureHandle and fixtures with no Info stay in the list.
                var dimmerHandles = from handle in notGroupedFixtures
                                    where handle.GetType() == typeof(FixtureHandle)
                                      && ((FixtureHandle)handle).Info != null
                                      && ((FixtureHandle)handle).Info.FixtureInfo.DmxAddress.Output == ControlOutputSink.Dimmer
                                    select handle;

                // Except also removes duplicate entries, because it returns distinct elements.
                allHandles = notGroupedFixtures.Except(dimmerHandles).ToList();

                // Sorting is deferred to FillHandles rather than done here.
                sortHandles = true;
            }
        }

        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // With no Properties dictionary there is nothing to read the changed key from.
            if (Properties == null)
            {
                return;
            }

            switch (e.PropertyId)
            {
                case "HandleController":
                    HandleController = Properties["HandleController"].Value as HandleController;
                    break;

                case "DisplayMode":
                    FillHandlesAsync();
                    break;

                case "FilterText":
                    FilterText = Properties["FilterText"].Value.ToString();
                    break;
                // A key type switched off is added to the profile display's KeyTypeFilter.
                // Switching it back on does not remove it here.
                case "BlackKeyEnabled":
                    if (!(bool)Properties["BlackKeyEnabled"].Value)
                    {
                        SelectedImportProfileDisplay.KeyTypeFilter.Add(KeyType.Black);
                    }
                    break;
                case "SwopKeyEnabled":
                    if (!(bool)Properties["SwopKeyEnabled"].Value)
                    {
                        SelectedImportProfileDisplay.KeyTypeFilter.Add(KeyType.Swop);
                    }
                    break;
                case "FlashKeyEnabled":
                    if (!(bool)Properties["FlashKeyEnabled"].Value)
                    {
                        SelectedImportProfileDisplay.KeyTypeFilter.Add(KeyType.Flash);
                    }
                    break;

                // Label and colour entries are created on first use, so either setting may arrive
                // first for a key type.
                case "BlackKeyLabel":
                    if (!SelectedImportProfileDisplay.KeyTypeDisplayMap.ContainsKey(KeyType.Black))
                    {
                        SelectedImportProfileDisplay.KeyTypeDisplayMap[KeyType.Black] = new KeyTypeDisplayInfo();
                    }
                    SelectedImportProfileDisplay.KeyTypeDisplayMap[KeyType.Black].Label = (string)Properties["BlackKeyLabel"].Value;
                    break;
                case "SwopKeyLabel":
                    if (!SelectedImportProfileDisplay.KeyTypeDisplayMap.ContainsKey(KeyType.Swop))
                    {
                        SelectedImportProfileDisplay.KeyTypeDisplayMap[KeyType.Swop] = new KeyTypeDisplayInfo();
                    }
                    SelectedImportProfileDisplay.KeyTypeDisplayMap[KeyType.Swop].Label = (string)Properties["SwopKeyLabel"].Value;
                    break;
                case "FlashKeyLabel":
                    if (!SelectedImportProfileDisplay.KeyTypeDisplayMap.ContainsKey(KeyType.Flash))
                    {
                        SelectedImportProfileDisplay.KeyTypeDisplayMap[KeyType.Flash] = new KeyTypeDisplayInfo();
                    }
                    SelectedImportProfileDisplay.KeyTypeDisplayMap[KeyType.Flash].Label = (string)Properties["FlashKeyLabel"].Value;
                    break;

                case "BlackKeyColour":
                    if (!SelectedImportProfileDisplay.KeyTypeDisplayMap.ContainsKey(KeyType.Black))
                    {
                        SelectedImportProfileDisplay.KeyTypeDisplayMap[KeyType.Black] = new KeyTypeDisplayInfo();
                    }
                    SelectedImportProfileDisplay.KeyTypeDisplayMap[KeyType.Black].Colour = (string)Properties["BlackKeyColour"].Value;
                    break;
                case "SwopKeyColour":
                    if (!SelectedImportProfileDisplay.KeyTypeDisplayMap.ContainsKey(KeyType.Swop))
                    {
                        SelectedImportProfileDisplay.KeyTypeDisplayMap[KeyType.Swop] = new KeyTypeDisplayInfo();
                    }
                    SelectedImportProfileDisplay.KeyTypeDisplayMap[KeyType.Swop].Colour = (string)Properties["SwopKeyColour"].Value;
                    break;
                case "FlashKeyColour":
                    if (!SelectedImportProfileDisplay.KeyTypeDisplayMap.ContainsKey(KeyType.Flash))
                    {
                        SelectedImportProfileDisplay.KeyTypeDisplayMap[KeyType.Flash] = new KeyTypeDisplayInfo();
                    }
                    SelectedImportProfileDisplay.KeyTypeDisplayMap[KeyType.Flash].Colour = (string)Properties["FlashKeyColour"].Value;
                    break;
            }
        }

        /// <summary>
        /// Registers this instance's menu actions under "ShowLibrary", plus the names of the events
        /// this control fires through ContextExecutor. TryRegisterEvent is used for each event
        /// name.
        /// </summary>
        private void RegisterInterfaces()
        {
            Provider.RegisterActions(this, "ShowLibrary");
            Provider.TryRegisterEvent("ShowLibrary.SelectionChanged");
            Provider.TryRegisterEvent("ShowLibrary.ImportSelectionChanged");
            Provider.TryRegisterEvent("ShowLibrary.ImportShow");
            Provider.TryRegisterEvent("ShowLibrary.ConfirmDeleteShow");
            Provider.TryRegisterEvent("ShowLibrary.ImportUser");
            Provider.TryRegisterEvent("ShowLibrary.ImportProfile");
            Provider.TryRegisterEvent("ShowLibrary.SwitchAndEditUser");
            Provider.TryRegisterEvent("ShowLibrary.AddUser");
            Provider.TryRegisterEvent("ShowLibrary.SwitchUser");
            Provider.TryRegisterEvent("ShowLibrary.LegendUser");
            Provider.TryRegisterEvent("ShowLibrary.LegendUserError");
            Provider.TryRegisterEvent("ShowLibrary.UserSettings");

            Provider.TryRegisterEvent("ShowLibrary.ImportControllerConnected");
        }

        /// <summary>
        /// Class handlers receive every matching routed event that reaches a ShowLibrary, including
        /// those from controls inside its template. This is how the grids and list boxes report
        /// selections without per-part subscriptions.
        /// </summary>
        static ShowLibrary()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShowLibrary), new FrameworkPropertyMetadata(typeof(ShowLibrary)));

            // SelectionChangedEvent gets two handlers, one for list boxes and selection areas and
            // one for data grids. Each checks the OriginalSource type and ignores the other kinds.
            EventManager.RegisterClassHandler(typeof(ShowLibrary), Selector.SelectionChangedEvent, new System.Windows.Controls.SelectionChangedEventHandler(OnListBoxSelectionChanged));
            EventManager.RegisterClassHandler(typeof(ShowLibrary), Selector.SelectionChangedEvent, new RoutedEventHandler(OnDataGridSelectionChanged));
            // Mouse-up ends a grid gesture: by then SelectionChanged has collected the rows, and
            // OnDataGridPreviewMouseUp publishes or latches them.
            EventManager.RegisterClassHandler(typeof(ShowLibrary), UIElement.PreviewMouseLeftButtonUpEvent, new RoutedEventHandler(OnDataGridPreviewMouseUp));
        }

        /// <summary>
        /// Fired asynchronously, so the import flow runs after the command returns.
        /// </summary>
        private void AddCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.BeginFireEvent("ShowLibrary.ImportShow");
        }
        #endregion

        #region IMENU
        /// <summary>
        /// Setting a new provider disposes the old one first. Dispose sets it to null, which
        /// disposes the current provider.
        /// </summary>
        protected ActionProvider Provider
        {
            get
            {
                return actionProvider;
            }
            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }

                actionProvider = value;
            }
        }
        #endregion

        #region Populate Handles

        /// <summary>
        /// Swaps the subscriptions to claimed, released and reset events, so only the current
        /// controller drives the handle cache. Setting null, as Dispose does, removes them.
        /// </summary>
        public Weltezo.Titan.Controllers.Handles.HandleController HandleController
        {
            get
            {
                return handleController;
            }

            set
            {
                if (handleController != value)
                {
                    if (handleController != null)
                    {
                        handleController.HandleClaimed -= handleController_HandleClaimed;
                        handleController.HandleReleased -= handleController_HandleReleased;
                        handleController.HandlesReset -= handleController_HandlesReset;
                    }

                    handleController = value;

                    if (handleController != null)
                    {
                        handleController.HandleClaimed += handleController_HandleClaimed;
                        handleController.HandleReleased += handleController_HandleReleased;
                        handleController.HandlesReset += handleController_HandlesReset;
                    }
                }
            }
        }

        /// <summary>
        /// The handle is posted to the dispatcher rather than removed from allHandles on the
        /// raising thread.
        /// </summary>
        private void handleController_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            Dispatcher.BeginInvoke(new AddHandleHandler(RemoveSingleHandle), e.Handle);
        }

        /// <summary>
        /// Uses Dispatcher.Invoke, so the raising thread waits while the cache is rebuilt and a
        /// refill is queued.
        /// </summary>
        private void handleController_HandlesReset(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                FillAllHandles();
                FillHandlesAsync();
            }));
        }

        /// <summary>
        /// Only a handle that was in the cache triggers a refill.
        /// </summary>
        private void RemoveSingleHandle(Handle handle)
        {
            if (allHandles != null && allHandles.Remove(handle))
            {
                FillHandlesAsync();
            }
        }

        private void handleController_HandleClaimed(object sender, HandleEventArgs e)
        {
            Dispatcher.BeginInvoke(new AddHandleHandler(AddSingleHandle), e.Handle);
        }

        /// <summary>
        /// Handles rejected under "All" are ignored. Import handles are not cached, because
        /// imported shows draw their handles from ImportController.ImportedShowHandles, but they
        /// still queue a refill. A new FixtureHandle also queues a fixture refresh, except while an
        /// import is in progress.
        /// </summary>
        private void AddSingleHandle(Handle handle)
        {
            if (IsDisplayableHandle(handle, "All"))
            {
                if (!(handle is IImportHandle))
                {
                    if (allHandles != null)
                    {
                        allHandles.Add(handle);
                        sortHandles = true;
                    }
                }

                FillHandlesAsync();

                if (handle is FixtureHandle && !ImportController.ImportInProgress)
                {
                    UpdateFixturesAsync();
                }
            }
        }

        /// <summary>
        /// Read from Properties["LatchMappingSelection"]. When true, the import fixture selection
        /// is kept and flagged StartNew after a mapping tap instead of being cleared.
        /// </summary>
        bool latchMappingSelection = false;

        private bool LatchMappingSelection
        {
            get
            {
                return latchMappingSelection;
            }
            set
            {
                latchMappingSelection = value;
            }
        }

        /// <summary>
        /// Publishes a finished selection in PART_ShowLibrary as one event and ends a mapping tap
        /// in PART_FixtureGrid. The sender is always a ShowLibrary, since the handler is registered
        /// for that class.
        /// </summary>
        private static void OnDataGridPreviewMouseUp(object sender, RoutedEventArgs e)
        {
            ShowLibrary showLibrary = sender as ShowLibrary;
            if (showLibrary.grid != null && showLibrary.grid.Name == "PART_ShowLibrary")
            {
                // SelectionChanged has already added the rows to ShowLibrarySelection. Here the
                // whole set is sent, then cleared from the grid, from currentSelection and from
                // the controller, so the next gesture starts empty.
                if (showLibrary.grid.SelectedItems.Count != 0)
                {


                    // The first handle decides the event, so a selection is reported as an import
                    // selection when its first item is an IImportHandle.
                    if (showLibrary.ImportController.ShowLibrarySelection.FirstOrDefault() is IImportHandle)
                    {
                        showLibrary.ContextExecutor.BeginFireEvent("ShowLibrary.ImportSelectionChanged", new ActionParameter("handles", showLibrary.ImportController.ShowLibrarySelection.ToList()));
                    }
                    else
                    {
                        showLibrary.ContextExecutor.BeginFireEvent("ShowLibrary.SelectionChanged", new ActionParameter("handles", showLibrary.ImportController.ShowLibrarySelection.ToList()));

                    }
                    showLibrary.grid.SelectedItems.Clear();
                    showLibrary.currentSelection.Clear();
                    showLibrary.ImportController.ShowLibrarySelection.Clear();
                }
            }

            // For the fixture grid the mapping itself was done in OnDataGridSelectionChanged; this
            // part only resets the selection state afterwards.
            if (showLibrary.fixtureGrid != null)
            {

                if (showLibrary.fixtureGrid.SelectedItems.Count != 0)
                {
                    // Latching keeps the picked import fixtures for another tap; otherwise they
                    // are dropped.
                    if (showLibrary.LatchMappingSelection)
                    {
                        showLibrary.ImportController.FixtureMappingSelection.StartNew = true;
                    }
                    else
                    {
                        showLibrary.ImportController.FixtureMappingSelection.Clear();

                    }
                    // Unselecting lets the same row be tapped again and raise SelectionChanged.
                    showLibrary.fixtureGrid.UnselectAll();
                    if (showLibrary.HideMappedFixtures)
                    {
                        showLibrary.FilterImported();
                    }

                }

            }
        }

        /// <summary>
        /// Handles selections in the two data grids. In PART_FixtureGrid a tap maps or clears
        /// fixture mappings; in PART_ShowLibrary the picked handles are accumulated.
        /// </summary>
        private static void OnDataGridSelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowLibrary showLibrary = sender as ShowLibrary;

            System.Windows.Controls.DataGrid dataGrid = e.OriginalSource as System.Windows.Controls.DataGrid;

            if (dataGrid != null)
            {

                if (dataGrid.Name == "PART_FixtureGrid")
                {

                    if (dataGrid.SelectedItem != null)
                    {
                        // In clear mode a tap removes the tapped row's mapping and updates the
                        // import fixture's mapped state.
                        if (showLibrary.clearMappingMode)
                        {
                            MappingFixtureViewModel fixtureModel = (MappingFixtureViewModel)dataGrid.Items.GetItemAt(dataGrid.SelectedIndex);
                            if (fixtureModel != null)
                            {
                                if (fixtureModel.MappedFixture != null)
                                {
                                    showLibrary.RemoveFixtureMappingFromSelectedShow(fixtureModel.MappedFixture.Id, fixtureModel.FixtureInfo.FixtureId, true);
                                }
                            }
                        }
                        else
                        {
                            // Maps each selected import fixture onto consecutive rows, starting at
                            // the tapped row. Example: with three import fixtures selected and row
                            // 5 tapped, rows 5, 6 and 7 are used. If the grid has only 7 rows, the
                            // third fixture is skipped because Items.Count is not greater than 5 +
                            // 2. updatedMapping gathers, for each import fixture Id, the list of
                            // current-show fixture Ids.
                            int i = 0;
                            Dictionary<int, IEnumerable<int>> updatedMapping = new Dictionary<int, IEnumerable<int>>();
                            if (showLibrary.ImportController.FixtureMappingSelection.Count > 1)
                            {
                                foreach (ImportFixtureHandle handle in showLibrary.ImportController.FixtureMappingSelection)
                                {
                                    // i only grows when a row was mapped, so once the rows run out
                                    // every remaining fixture is skipped.
                                    if (dataGrid.Items.Count > dataGrid.SelectedIndex + i)
                                    {
                                        MappingFixtureViewModel fixtureModel = (MappingFixtureViewModel)dataGrid.Items.GetItemAt(dataGrid.SelectedIndex + i);

                                        // A row that already shows a mapping loses it first.
                                        // Passing false skips the mapped-info update and refilter
                                        // in RemoveFixtureMappingFromSelectedShow.
                                        if (fixtureModel.MappedFixture != null)
                                        {
                                            showLibrary.RemoveFixtureMappingFromSelectedShow(fixtureModel.MappedFixture.Id, fixtureModel.FixtureInfo.FixtureId, false);
                                        }

                                        fixtureModel.SyncData(handle.Info.FixtureInfo, handle.Info.Model);
                                        // The stored list for that import fixture gets the row's
                                        // FixtureInfo.FixtureId appended, so one import fixture
                                        // can map to several patched fixtures. Example: an
                                        // existing list [3] becomes [3, 8] after a tap on the row
                                        // for fixture 8.
                                        var mapping = showLibrary.ImportController.GetFixtureMapping(showLibrary.SelectedShow.ShowId, fixtureModel.MappedFixture.Id);

                                        if (mapping == null)
                                        {
                                            mapping = new List<int>();
                                        }
                                        mapping.Add(fixtureModel.FixtureInfo.FixtureId);
                                        updatedMapping[fixtureModel.MappedFixture.Id] = mapping;

                                        ++i;
                                    }
                                }
                                // The multi-fixture path settles the selection here. The
                                // single-fixture path leaves that to OnDataGridPreviewMouseUp.
                                if (showLibrary.LatchMappingSelection)
                                {
                                    showLibrary.ImportController.FixtureMappingSelection.StartNew = true;
                                }
                                else
                                {
                                    showLibrary.ImportController.FixtureMappingSelection.Clear();

                                }

                                // Rows are unselected so the next tap raises SelectionChanged,
                                // even on the same row.
                                showLibrary.fixtureGrid.UnselectAll();

                                // Update the mapping array
                                showLibrary.ImportController.SetFixtureMapping(showLibrary.SelectedShow.ShowId, updatedMapping, true);
                                if (showLibrary.HideMappedFixtures)
                                {
                                    showLibrary.FilterImported();
                                }
                            }
                            else if (showLibrary.ImportController.FixtureMappingSelection.Count == 1)
                            {
                                // With one import fixture, the tapped row itself is mapped. An
                                // empty selection leaves the tap without effect.
                                var handle = (ImportFixtureHandle)showLibrary.ImportController.FixtureMappingSelection.First();
                                MappingFixtureViewModel fixtureModel = (MappingFixtureViewModel)dataGrid.SelectedItem;
                                if (fixtureModel.MappedFixture != null)
                                {
                                    showLibrary.RemoveFixtureMappingFromSelectedShow(fixtureModel.MappedFixture.Id, fixtureModel.FixtureInfo.FixtureId, false);
                                }

                                fixtureModel.SyncData(handle.Info.FixtureInfo, handle.Info.Model);

                                var mapping = showLibrary.ImportController.GetFixtureMapping(showLibrary.SelectedShow.ShowId, fixtureModel.MappedFixture.Id);
                                if (mapping == null)
                                {
                                    mapping = new List<int>();
                                }
                                mapping.Add(fixtureModel.FixtureInfo.FixtureId);


                                updatedMapping[fixtureModel.MappedFixture.Id] = mapping;
                                showLibrary.ImportController.SetFixtureMapping(showLibrary.SelectedShow.ShowId, updatedMapping, true);
                            }

                        }
                    }
                }
                else if (dataGrid.Name == "PART_ShowLibrary")
                {
                    // Adds each newly selected row's handle to ShowLibrarySelection. The check
                    // against currentSelection avoids duplicates when a drag raises
                    // SelectionChanged repeatedly. Nothing is published until mouse-up.
                    if (dataGrid.SelectedItems.Count != 0)
                    {
                        foreach (var item in dataGrid.SelectedItems)
                        {
                            HandleViewModel handle = item as HandleViewModel;

                            if (!showLibrary.currentSelection.Contains(handle))
                            {
                                showLibrary.ImportController.ShowLibrarySelection.Add(handle.Handle);
                                showLibrary.currentSelection.Add(handle);

                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Removes the mapping between one import fixture and one patched fixture, but only if a
        /// row of FilteredFixtures shows that pair. The first such row is cleared and the loop
        /// stops. With updateMappedInfo, the import fixture's mapped state is refreshed, and the
        /// import list is refiltered when mapped fixtures are hidden.
        /// </summary>
        private void RemoveFixtureMappingFromSelectedShow(int fixtureInImportShow, int fixtureInCurrentShow, bool updateMappedInfo)
        {
            foreach (var item in FilteredFixtures)
            {
                if (item.FixtureInfo != null && item.FixtureInfo.FixtureId == fixtureInCurrentShow
                    && item.MappedFixture != null && item.MappedFixture.Id == fixtureInImportShow)
                {
                    item.RemoveMappedFixture();
                    ImportController.ClearFixtureMapping(SelectedShow.ShowId, fixtureInImportShow, fixtureInCurrentShow, true);
                    if (updateMappedInfo)
                    {
                        ImportController.UpdateImportFixtureMappedInfo(SelectedShow.ShowId, fixtureInImportShow);
                        if (HideMappedFixtures)
                        {
                            FilterImported();
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Range selections in the show library add to ShowLibrarySelection and are published on
        /// the final event.
        /// </summary>
        private void showLibraryHandleContainer_RangeSelected(object sender, RangeSelectionEventArgs e)
        {
            SelectHandles(e, ImportController.ShowLibrarySelection, true);
        }

        /// <summary>
        /// Outside clear mode, picks toggle import fixtures in FixtureMappingSelection. In clear
        /// mode only the final, non-preview event acts: it clears the mapping of every listed
        /// fixture, or of the start handle when there is no list, then redraws the rows.
        /// </summary>
        private void fixtureMapperContainer_RangeSelected(object sender, RangeSelectionEventArgs e)
        {

            if (!clearMappingMode)
            {
                SelectHandles(e, ImportController.FixtureMappingSelection, false);
            }
            else
            {
                if (e.Preview == false)
                {
                    if (e.HandleList != null)
                    {
                        foreach (ImportFixtureHandle handle in e.HandleList)
                        {
                            ImportController.ClearFixtureMapping(SelectedShow.ShowId, handle.FixtureId, true);
                        }
                        UpdateMappings();
                    }
                    else if (e.StartHandle != null)
                    {
                        ImportFixtureHandle handle = (ImportFixtureHandle)e.StartHandle;
                        ImportController.ClearFixtureMapping(SelectedShow.ShowId, handle.FixtureId, true);
                        UpdateMappings();
                    }
                }
            }
        }

        /// <summary>
        /// Applies a range selection to a HandleSelection. With fireMoveEvent true, handles are
        /// added, and on the final event the selection is published and cleared. With false they
        /// are toggled and the selection is kept for the mapping grid. Preview events begin with
        /// PreviewBeginSelect.
        /// </summary>
        private void SelectHandles(RangeSelectionEventArgs e, HandleSelection<Handle> selection, bool fireMoveEvent)
        {
            if (e.Preview)
            {
                selection.PreviewBeginSelect();
            }

            try
            {
                // A list without a start handle, as an empty selection produces, adds nothing.
                if (e.HandleList != null && e.StartHandle != null)
                {
                    if (fireMoveEvent)
                    {
                        selection.Add(e.HandleList, false);
                    }
                    else
                    {
                        selection.Toggle(e.HandleList);
                    }
                }

                else if (e.StartHandle != null)
                {
                    if (fireMoveEvent)
                    {
                        selection.Add(e.StartHandle);
                    }
                    else
                    {
                        selection.Toggle(e.StartHandle);
                    }
                }

                // Only the final event of a gesture is published, and only when it has a start
                // handle. The first handle's type picks ImportSelectionChanged or
                // SelectionChanged.
                if (e.Preview == false)
                {
                    if (fireMoveEvent && e.StartHandle != null)
                    {
                        if (selection.FirstOrDefault() is IImportHandle)
                        {
                            ContextExecutor.BeginFireEvent("ShowLibrary.ImportSelectionChanged", new ActionParameter("handles", selection.ToList()));
                        }
                        else
                        {
                            ContextExecutor.BeginFireEvent("ShowLibrary.SelectionChanged", new ActionParameter("handles", selection.ToList()));
                        }

                        // Cleared after firing so the next gesture begins empty; the event carries
                        // the list made by ToList.
                        selection.Clear();
                    }
                }
            }
            finally
            {
                // Runs after every call, preview or not, and even when adding throws.
                selection.PreviewShow();
            }
        }

        /// <summary>
        /// Handles list-box picks of type buttons and fixture types, plus SelectionArea picks of
        /// handles. They are told apart by OriginalSource and by item type.
        /// </summary>
        private static void OnListBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ShowLibrary showLibrary = sender as ShowLibrary;

            System.Windows.Controls.ListBox listBox = e.OriginalSource as System.Windows.Controls.ListBox;

            if (showLibrary != null && listBox != null)
            {
                var item = listBox.SelectedItem;
                if (item is FilterButtonViewModel)
                {
                    showLibrary.SelectedFilter = ((FilterButtonViewModel)item).Id;
                    // The list-box selection is cleared so the same button can be tapped again;
                    // SelectedFilter keeps the choice.
                    listBox.SelectedItem = null;
                }
                else if (item is FixtureTypeViewModel)
                {
                    var selected = ((FixtureTypeViewModel)item).Info;
                    // The list box name decides whether the import type filter or the patched type
                    // filter changes. A model with no Info gives Id 0.
                    if (listBox.Name == "PART_ImportFixtureTypesListBox")
                    {
                        showLibrary.SelectedImportFixtureTypeId = selected != null ? selected.ModelId : 0;
                    }
                    else
                    {
                        showLibrary.SelectedFixtureTypeId = selected != null ? selected.ModelId : 0;
                    }
                }
            }

            var containerView = e.OriginalSource as SelectionArea;

            if (showLibrary != null && containerView != null)
            {
                // Selection changes raised while FillHandles rebuilds Handles are ignored, so a
                // refill does not count as a user pick.
                if (!showLibrary.IsFilling)
                {

                    // While the left button is still down, the event is a preview built from
                    // SelectedItems; after release, the ordered selection is used for the final
                    // event. Items that BreakingWrapPanel reports as breaks are dropped in both
                    // cases.
                    var previews = System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed;

                    List<Handle> handles = previews
    ? containerView.SelectedItems.Cast<HandleViewModel>().Where(h => !BreakingWrapPanel.IsBreak(h)).Select(h => h.Handle).ToList()
    : containerView.OrderedSelectedItems.Cast<HandleViewModel>().Where(h => !BreakingWrapPanel.IsBreak(h)).Select(h => h.Handle).ToList();

                    // The list's first and last handles become the range ends, so an empty list
                    // gives a null StartHandle and SelectHandles adds nothing.
                    showLibrary.showLibraryHandleContainer_RangeSelected(
                        e.OriginalSource,
                        new RangeSelectionEventArgs
                        {
                            HandleList = handles,
                            StartHandle = handles.FirstOrDefault(),
                            EndHandle = handles.LastOrDefault(),
                            Preview = previews
                        });
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the dispatcher. The grid's selection is cleared before the models
        /// are disposed and removed.
        /// </summary>
        private void ClearHandles()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new VoidHandler(ClearHandles));
                return;
            }
            if (grid != null)
            {
                grid.SelectedItems.Clear();
            }

            Handles.DisposeAndClear();
        }

        #region HandleFillMethods

        /// <summary>
        /// Entry point for every refill; many setters call it, passing key 2 to the queue each
        /// time.
        /// </summary>
        protected void FillHandlesAsync()
        {
            workQueue.UniqueInvoke(2, FillDelegate);
        }

        /// <summary>
        /// Set once in the constructor to InvokeFillHandles.
        /// </summary>
        readonly private VoidHandler FillDelegate;

        /// <summary>
        /// When the queue thread runs this, Dispatcher.Invoke blocks until the fill is done, and
        /// the thread then sleeps 200 ms before returning.
        /// </summary>
        private void InvokeFillHandles()
        {
            if (Dispatcher.CheckAccess())
            {
                FillHandles();
            }
            else
            {
                Dispatcher.Invoke(FillDelegate);
                Thread.Sleep(200);
            }
        }



        /// <summary>
        /// True only while FillHandles runs; OnListBoxSelectionChanged reads it.
        /// </summary>
        bool IsFilling = false;

        /// <summary>
        /// Rebuilds Handles from the selected show. It sorts the cache if flagged, filters the
        /// source handles, syncs the view models, then refreshes mapped-fixture counts. Errors are
        /// logged, and IsFilling is reset in finally.
        /// </summary>
        private void FillHandles()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(FillHandles));
                return;
            }
            try
            {
                IsFilling = true;

                // sortHandles is only set after allHandles has been assigned or extended.
                if (sortHandles)
                {
                    allHandles.Sort(sortComparer);
                    sortHandles = false;
                }


                // For the current show this is allHandles, which may still be null; in that case
                // the sync is skipped.
                var handlesAvailable = GetHandlesFromSelectedSource();
                if (handlesAvailable != null)
                {
                    // Models of the current show use the programmer selection and models of any
                    // imported show use the library selection. The shows are told apart by
                    // reference here.
                    string selectionId = SelectedShow != ShowImportController.CurrentShow ? ("ShowLibrarySelection") : ("ProgrammerSelection");
                    // ItemsViewMode decides whether GroupHandles adds header entries.
                    // SelectedShow.ShowId is used for the import palette and playback lookups.
                    SyncHandles(FilterShowHandles(handlesAvailable), Handles, DisplayHalo, selectionId, ItemsViewMode, IconController, HandleController, ImportController, SelectedShow.ShowId);
                }
                // Mapped counts are refreshed after every fill, because SyncHandles may have
                // created new import models.
                UpdateMappedFixtureDisplay();
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
            finally
            {
                IsFilling = false;
            }
        }

        bool sortHandles = false;

        /// <summary>
        /// Syncs viewModelHandles with the grouped handles, matching VirtualXmlNodeName against
        /// ReuseId. New models come from HandleGroupViewModel.CreateHandleViewModel. Each model
        /// receives the controllers, selection id, handle and halo. Import palette models also get
        /// their fixture count, mode and mask, import playback models their fixture count, and
        /// import fixture models a mapping refresh.
        /// </summary>
        public static void SyncHandles(IEnumerable<Handle> handlesAvailable, ObservableCollection<HandleViewModel> viewModelHandles, bool displayHalo, String selectionId,
            ShowLibraryItemsViewMode itemsViewMode, IconController iconController, HandleController handleController, ShowImportController importController, AcwShowId showId)
        {
            if (handlesAvailable != null)
            {
                viewModelHandles.SyncModels(GroupHandles(handlesAvailable, handleController, itemsViewMode), handle => handle.VirtualXmlNodeName, handleModel => handleModel.ReuseId, Weltezo.Screens.Touch.ViewModels.HandleGroupViewModel.CreateHandleViewModel, delegate(Handle handle, HandleViewModel model)
                {
                    model.IconController = iconController;
                    model.Controller = handleController;
                    model.SelectionId = selectionId;
                    model.Handle = handle;
                    model.ShowHalo = displayHalo ? HandleHaloView.Custom : HandleHaloView.None;
                    // The out values are read from ImportController for this show and the
                    // palette's TitanId, then copied onto the model.
                    if (model is ImportPaletteHandleViewModel)
                    {
                        Int32 totalFixtures = 0;
                        AcwPaletteMode mode = AcwPaletteMode.UnSpecified;
                        AcwRecordMask attributeMask = AcwRecordMask.None;
                        importController.GetShowPaletteFixtureInfo(showId, ((PaletteHandle)handle).TitanId, out totalFixtures, out mode, out attributeMask);
                        ((ImportPaletteHandleViewModel)model).TotalFixtures = totalFixtures;
                        ((ImportPaletteHandleViewModel)model).Mode = mode;
                        ((ImportPaletteHandleViewModel)model).AttributeMask = attributeMask;
                    }
                    if (model is ImportPlaybackHandleViewModel)
                    {
                        ((ImportPlaybackHandleViewModel)model).TotalFixtures = importController.GetShowPlaybackFixtureCount(showId, ((PlaybackHandle)handle).Info.PlaybackInfo.Id);
                    }
                    if (model is ImportFixtureHandleViewModel)
                    {
                        ((ImportFixtureHandleViewModel)model).OnImportMappingUpdated(null, null);
                    }
                });
            }
        }


        /// <summary>
        ///  Optionally add a header row above each row or handle group.
        /// </summary>
        public static IEnumerable<Handle> GroupHandles(
          IEnumerable<Handle> handleList,
          HandleController handleController,
          ShowLibraryItemsViewMode itemsViewMode)
        {
            // Construct a sort key so that groups are sorted by the page order in their parent group.
            var groupPages = handleList
              .GroupBy(handle => GetHandleGroupKey(handle))
              .OrderBy(g => GetHandleSortKey(g.FirstOrDefault(), handleController));

            // Within each group the header, if any, comes before the members, and the members keep
            // their input order.
            foreach (var groupPage in groupPages)
            {
                var handle = groupPage.FirstOrDefault();
                // Headers appear only in ItemsButtons mode; other modes list the handles alone.
                // The header takes the group, page and key of the group's first handle, plus its
                // GroupName.
                if (itemsViewMode == ShowLibraryItemsViewMode.ItemsButtons)
                {
                    yield return new HandleGroupPageHandle(handle.Group, handle.Page, groupPage.Key)
                {
                    GroupName = handle.GroupName
                };
                }

                foreach (var childHandle in groupPage)
                {
                    yield return childHandle;
                }
            }
        }

        /// <summary>
        /// Key for grouping by group and page. Example: group "P" on page 3 gives "P:3", so handles
        /// sharing both values land together.
        /// </summary>
        public static string GetHandleGroupKey(Handle handle)
        {
            return string.Format("{0}:{1}", handle.Group, handle.Page);
        }

        /// <summary>
        /// Sort key of a group: the group name, then the page index from the interlaced group
        /// parent, padded to four digits. The padding makes text order match number order up to
        /// 9999. Example: index 2 gives "Colour:0002", which sorts before "Colour:0010", whereas an
        /// unpadded "10" would sort before "2". A null handle gives the empty string, which sorts
        /// first.
        /// </summary>
        public static string GetHandleSortKey(Handle handle, HandleController handleController)
        {
            if (handle == null)
            {
                return string.Empty;
            }

            return string.Format("{0}:{1:0000}", handle.GroupName, handleController.GetInterlacedGroupParent(handle.Group).GetHandlePageIndex(handle));
        }

        /// <summary>
        /// Builds a lazy chain of filters: handle type, assignment state, fixture cells, text
        /// search, startup playbacks and the "SequenceControl" group. Nothing is evaluated until
        /// SyncHandles enumerates the result, and a handle must pass every filter. A null input is
        /// returned as it is.
        /// </summary>
        IEnumerable<Handle> FilterShowHandles(IEnumerable<Handle> handlesAvailable)
        {
            var query = handlesAvailable;

            if (handlesAvailable != null)
            {
                query = from h in handlesAvailable where SelectedHandleTypeFilter(h) select h;

                query = from h in query where ShowUnassignedFilter(h) select h;

                query = from h in query where HideFixtureCells(h) select h;

                query = from h in query where SearchFilter(h) select h;

                query = from h in query where ShowStartupPlaybacksFilter(h) select h;

                query = from h in query where h.Group != "SequenceControl" select h;
            }
            return query;
        }

        /// <summary>
        /// Uses the label of the selected type button.
        /// </summary>
        private bool SelectedHandleTypeFilter(Handle handle)
        {
            return IsDisplayableHandle(handle, SelectedFilter);
        }

        /// <summary>
        /// Decides by HandleName whether a handle belongs under a filter label. "All" accepts every
        /// name listed here, subject to the palette Id test, and unknown names are rejected under
        /// any label. Palettes need a TitanId of at least 1600, so one with 1599 is left out even
        /// under "Palettes". A palette-named handle that is not a PaletteHandle passes.
        /// </summary>
        private bool IsDisplayableHandle(Handle handle, string filter)
        {
            switch (handle.HandleName)
            {
                case "Fixture":
                case "UnfoldFixture":
                case "ImportFixture":
                    {
                        if ((filter == "Fixtures") || filter == "All")
                        {
                            return true;
                        }
                        return false;
                    }

                case "Palette":
                case "ImportPalette":
                    {
                        if ((filter == "Palettes") || filter == "All")
                        {
                            PaletteHandle palette = handle as PaletteHandle;
                            if (palette == null || palette.TitanId >= 1600)
                            {
                                return true;
                            }
                        }
                        return false;
                    }

                case "Group":
                case "ImportGroup":
                    {
                        if ((filter == "Groups") || filter == "All")
                        {
                            return true;
                        }
                        return false;
                    }

                case "MacroLibrary":
                case "Macro":
                    {
                        if ((filter == "Macros") || filter == "All")
                        {
                            return true;
                        }

                        return false;
                    }

                case "Cue":
                case "CueList":
                case "Chase":
                case "ImportPlayback":
                    {
                        if ((filter == "Playbacks") || filter == "All")
                        {
                            return true;
                        }

                        return false;
                    }

                case "Workspace":
                    {
                        if ((filter == "Workspaces") || filter == "All")
                        {
                            return true;
                        }

                        return false;
                    }

                case "Timeline":
                    {
                        if ((filter == "Timelines") || filter == "All")
                        {
                            return true;
                        }

                        return false;
                    }

                case "Master":
                case "ABMaster":
                case "Scaleable":
                    {
                        if ((filter == "Masters") || filter == "All")
                        {
                            return true;
                        }

                        return false;
                    }
            }

            return false;
        }

        /// <summary>
        /// Tests DisplayMode as flags. A handle in an unassigned group passes when the Unassigned
        /// bit is set, and any other handle passes when the Assigned bit is set. With both bits set
        /// every handle passes; with neither, none does.
        /// </summary>
        private bool ShowUnassignedFilter(Handle handle)
        {
            return ((DisplayMode & HandleAssignmentStates.Unassigned) == HandleAssignmentStates.Unassigned
      && UnassignedHandleGroup.IsAnyUnassignedGroup(handle.Group))
      || ((DisplayMode & HandleAssignmentStates.Assigned) == HandleAssignmentStates.Assigned
      && !UnassignedHandleGroup.IsAnyUnassignedGroup(handle.Group));
        }

        /// <summary>
        /// Hides fixtures whose SuperId is above zero. Fixtures without info, and all other handle
        /// types, pass.
        /// </summary>
        private bool HideFixtureCells(Handle handle)
        {
            if (handle is FixtureHandle)
            {
                FixtureStateInfo info = ((FixtureHandle)handle).Info;
                if (info == null || info.FixtureInfo == null)
                {
                    return true;
                }
                return ((FixtureHandle)handle).Info.FixtureInfo.SuperId <= 0;
            }
            else
            {
                return true;
            }
        }



        /// <summary>
        /// Returns an empty sequence when there is no show or no HandleController. The current
        /// show, matched by reference, uses allHandles. An imported show uses its entry in
        /// ImportedShowHandles, or an empty sequence when it has none.
        /// </summary>
        private IEnumerable<Handle> GetHandlesFromSelectedSource()
        {
            if (SelectedShow == null || handleController == null)
            {
                return Enumerable.Empty<Handle>();

            }
            else if (SelectedShow == Weltezo.Titan.Controllers.ShowImportController.CurrentShow)
            {
                return allHandles;
            }
            else
            {
                List<Handle> handles;
                if (ImportController.ImportedShowHandles.TryGetValue(SelectedShow.ShowId, out handles))
                {
                    return handles;
                }
            }
            return Enumerable.Empty<Handle>();
        }

        /// <summary>
        /// Compares DisplayMode as a whole value, so any value other than All, Unassigned or
        /// Assigned returns false. ShowUnassignedFilter tests bits instead.
        /// </summary>
        public bool IsDisplayedHandle(Handle item)
        {
            switch (DisplayMode)
            {
                case HandleAssignmentStates.All:
                    return true;

                case HandleAssignmentStates.Unassigned:
                    return UnassignedHandleGroup.IsAnyUnassignedGroup(item.Group);

                case HandleAssignmentStates.Assigned:
                    return !UnassignedHandleGroup.IsAnyUnassignedGroup(item.Group);
            }

            return false;
        }

        /// <summary>
        /// With empty text every handle passes. Otherwise filterRegex, built by the FilterText
        /// setter, must match the handle's description.
        /// </summary>
        private bool SearchFilter(Handle handle)
        {
            if (string.IsNullOrEmpty(FilterText))
            {
                return true;
            }

            if (filterRegex.Match(handle.GetDescription(true)).Success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A playback passes only when Info and PlaybackInfo are present and StartupPlayback is
        /// set. Non-playback handles pass.
        /// </summary>
        private bool ShowStartupPlaybacksFilter(Handle handle)
        {
            if (ShowStartupPlaybacks)
            {
                PlaybackHandle playback = handle as PlaybackHandle;
                return playback == null || playback.Info != null && playback.Info.PlaybackInfo != null && playback.Info.PlaybackInfo.StartupPlayback;
            }
            return true;
        }
        #endregion

        #endregion

        #region AVAILABLE FILTERS
        /// <summary>
        /// BuildFilters fills this with a single all-handles filter.
        /// </summary>
        public ObservableCollection<FilterViewModel> AvailableFilters
        {
            get { return (ObservableCollection<FilterViewModel>)GetValue(AvailableFiltersProperty); }
            set { SetValue(AvailableFiltersProperty, value); }
        }

        public static readonly DependencyProperty AvailableFiltersProperty =
            DependencyProperty.Register("AvailableFilters", typeof(ObservableCollection<FilterViewModel>), typeof(ShowLibrary), new UIPropertyMetadata(null));

        /// <summary>
        /// The models shown for the selected show. FillHandles keeps it in step, and ClearHandles
        /// disposes them.
        /// </summary>
        public ObservableCollection<HandleViewModel> Handles
        {
            get { return (ObservableCollection<HandleViewModel>)GetValue(HandlesProperty); }
            set { SetValue(HandlesProperty, value); }
        }

        public static readonly DependencyProperty HandlesProperty =
            DependencyProperty.Register("Handles", typeof(ObservableCollection<HandleViewModel>), typeof(ShowLibrary), new UIPropertyMetadata(null));

        /// <summary>
        /// Rows of patched fixtures for the mapping grid, rebuilt by Filter and given their
        /// mappings by UpdateMappings.
        /// </summary>
        public ObservableCollection<MappingFixtureViewModel> FilteredFixtures
        {
            get { return (ObservableCollection<MappingFixtureViewModel>)base.GetValue(FilteredFixturesProperty); }
            set { base.SetValue(FilteredFixturesProperty, value); }
        }

        public static readonly DependencyProperty FilteredFixturesProperty =
            DependencyProperty.Register("FilteredFixtures", typeof(ObservableCollection<MappingFixtureViewModel>), typeof(ShowLibrary), new UIPropertyMetadata(null));

        /// <summary>
        /// Import fixtures of the selected show that pass FilterImported and are offered for
        /// mapping.
        /// </summary>
        public ObservableCollection<ImportFixtureHandleViewModel> FilteredImportFixtures
        {
            get { return (ObservableCollection<ImportFixtureHandleViewModel>)GetValue(FilteredImportFixturesProperty); }
            set { SetValue(FilteredImportFixturesProperty, value); }
        }

        public static readonly DependencyProperty FilteredImportFixturesProperty =
            DependencyProperty.Register("FilteredImportFixtures", typeof(ObservableCollection<ImportFixtureHandleViewModel>), typeof(ShowLibrary), new UIPropertyMetadata(null));
        #endregion

        #region SELECT TAB
        public static RoutedUICommand SelectTab = new RoutedUICommand("Select View", "SelectTab", typeof(ShowLibrary));

        /// <summary>
        /// The parameter is cast directly, so it must be a ShowLibraryViewMode.
        /// </summary>
        private void SelectTabExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ViewMode = (ShowLibraryViewMode)e.Parameter;
        }
        #endregion

        #region IMPORTED SHOWS
        /// <summary>
        /// The current show comes first, then the imported shows in name order.
        /// </summary>
        public ObservableCollection<ImportedShowViewModel> ImportedShowList
        {
            get { return (ObservableCollection<ImportedShowViewModel>)GetValue(ImportedShowListProperty); }
            set { SetValue(ImportedShowListProperty, value); }
        }

        public static readonly DependencyProperty ImportedShowListProperty =
            DependencyProperty.Register("ImportedShowList", typeof(ObservableCollection<ImportedShowViewModel>), typeof(ShowLibrary), new UIPropertyMetadata(null));

        /// <summary>
        /// Rebuilds the list with the current show first and the imported shows after it, ordered
        /// by name. It copies DeleteFlag into each model and refreshes the highlight. Off the
        /// dispatcher it reposts itself asynchronously. Exceptions are logged.
        /// </summary>
        private void UpdateImportedShows()
        {
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    ImportedShowList.SyncModels(IEnumerableExtensions.Prepend(ImportController.ShowImportInfo.Values.OrderBy(info => info.ShowName), ShowImportController.CurrentShow), delegate (AcwShowImportInformation type, ImportedShowViewModel model)
                    {
                        model.Info = type;
                        model.DeleteFlag = DeleteFlag;
                    });

                    UpdateSelectedShowHighlight();
                }
                else
                {
                    Dispatcher.BeginInvoke(new VoidHandler(UpdateImportedShows));
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        public static RoutedUICommand SelectImportedShow = new RoutedUICommand("Select Imported Show", "SelectImportedShow", typeof(ShowLibrary));

        /// <summary>
        /// Selects the show in ImportController and here. The SelectedShow setter only refreshes on
        /// a change, while the explicit calls after it refresh the list and view even when the same
        /// show is picked again. While DeleteFlag is set, a pick also asks for delete confirmation.
        /// </summary>
        private void SelectImportedShowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ImportedShowViewModel model = (ImportedShowViewModel)e.Parameter;
            ImportController.SelectedShow = model.Info;
            SelectedShow = model.Info;
            UpdateImportedShows();
            RefreshSelectShow();

            if (DeleteFlag)
            {
                ContextExecutor.BeginFireEvent("ShowLibrary.ConfirmDeleteShow");
            }
        }

        /// <summary>
        /// Starts at the current show, so the control opens on it.
        /// </summary>
        private AcwShowImportInformation selectedShow = ShowImportController.CurrentShow;

        /// <summary>
        /// A change refreshes the view, the users and the profiles. Setting the same show again
        /// does nothing.
        /// </summary>
        public AcwShowImportInformation SelectedShow
        {
            get { return selectedShow; }
            set
            {
                if (selectedShow != value)
                {
                    selectedShow = value;
                    RefreshSelectShow();
                    UpdateImportUsers();
                    UpdateImportProfiles();

                }
            }
        }

        /// <summary>
        /// Recomputed by RefreshSelectShow. GetUsersFromSelectedSource and
        /// GetProfilesFromSelectedSource choose their source from it.
        /// </summary>
        public bool IsCurrentShowSelected
        {
            get { return (bool)GetValue(IsCurrentShowSelectedProperty); }
            set { SetValue(IsCurrentShowSelectedProperty, value); }
        }


        public static readonly DependencyProperty IsCurrentShowSelectedProperty =
            DependencyProperty.Register("IsCurrentShowSelected", typeof(bool), typeof(ShowLibrary), new PropertyMetadata(true));


        /// <summary>
        /// IsCurrentShowSelected is set first because later steps read it. ImportFixtures is loaded
        /// before FilterImported uses it. The mapping selection is cleared because fixtures picked
        /// in the previous show do not belong to this one. Highlights of import users and profiles
        /// are cleared last.
        /// </summary>
        private void RefreshSelectShow()
        {
            IsCurrentShowSelected = (SelectedShow == Weltezo.Titan.Controllers.ShowImportController.CurrentShow);
            var show = this.SelectedShow;
            UpdateSelectedShowHighlight();
            UpdateImportFixtureTypes();
            ImportFixtures = ImportController.GetShowFixtures(show.ShowId);
            FilterImported();
            UpdateMappings();
            ImportController.FixtureMappingSelection.Clear();
            FillHandlesAsync();
            ClearImportItemsHighlight();
        }

        private void UpdateSelectedShowHighlight()
        {
            foreach (ImportedShowViewModel model in ImportedShowList)
            {
                model.IsSelected = false;
                if (model.Info == SelectedShow)
                {
                    model.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Moves the call onto the dispatcher if needed. It is attached to the controller's
        /// OnNewShowImported event.
        /// </summary>
        public void showImportController_OnNewShowImported(object source, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(OnNewShowImported));
                return;
            }
            OnNewShowImported();
        }

        /// <summary>
        /// Switches to NewShowViewMode, refreshes the show list, then resets NewShowViewMode to
        /// MappingGrid. Example: if it is set to ShowLibraryGrid, one import opens the grid and the
        /// next opens the mapping grid, unless it is changed again.
        /// </summary>
        public void OnNewShowImported()
        {
            ViewMode = NewShowViewMode;

            UpdateImportedShows();
            NewShowViewMode = ShowLibraryViewMode.MappingGrid;
        }

        ShowLibraryViewMode newShowViewMode = ShowLibraryViewMode.MappingGrid;
        /// <summary>
        /// Each real change is written to Properties["NewShowViewMode"].
        /// </summary>
        public ShowLibraryViewMode NewShowViewMode
        {
            get
            {
                return newShowViewMode;
            }
            set
            {
                if (newShowViewMode != value)
                {
                    Properties["NewShowViewMode"].Value = value;
                    newShowViewMode = value;
                }
            }
        }

        #endregion

        #region Display modes
        /// <summary>
        /// The setter writes Properties first and then calls SetValue; the change callback writes
        /// the same value again through TryGetValue.
        /// </summary>
        public ShowLibraryViewMode ViewMode
        {
            get { return (ShowLibraryViewMode)GetValue(ViewModeProperty); }
            set
            {
                Properties["ViewMode"].Value = value;
                SetValue(ViewModeProperty, value);
            }
        }

        public static readonly DependencyProperty ViewModeProperty =
            DependencyProperty.Register("ViewMode", typeof(ShowLibraryViewMode), typeof(ShowLibrary), new UIPropertyMetadata(ShowLibraryViewMode.ShowLibraryGrid, OnViewModeChanged));

        private static void OnViewModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((ShowLibrary)sender).OnViewModeChanged(args);
        }

        /// <summary>
        /// Every view change clears the mapping selection and refreshes the fixture types, show
        /// list, import types, import fixtures, users and profiles. Mapped-fixture counts are
        /// refreshed only when switching to the library grid.
        /// </summary>
        private void OnViewModeChanged(DependencyPropertyChangedEventArgs args)
        {

            ActionParameter viewParam;
            if (Properties.TryGetValue("ViewMode", out viewParam))
            {
                viewParam.Value = ViewMode;
            }
            ImportController.FixtureMappingSelection.Clear();

            UpdateFixtureTypes();
            UpdateImportedShows();
            UpdateImportFixtureTypes();
            FilterImported();
            UpdateImportUsers();
            UpdateImportProfiles();
            if (ViewMode == ShowLibraryViewMode.ShowLibraryGrid)
            {
                UpdateMappedFixtureDisplay();
            }
        }

        /// <summary>
        /// Refreshes MappedFixtures on each import palette and import playback model from
        /// ImportController, for the selected show.
        /// </summary>
        private void UpdateMappedFixtureDisplay()
        {
            foreach (HandleViewModel handle in Handles)
            {
                if (handle is ImportPaletteHandleViewModel)
                {
                    ((ImportPaletteHandleViewModel)handle).MappedFixtures = ImportController.GetShowPlaybackFixtureMappedCount(SelectedShow.ShowId, ((PaletteHandle)((ImportPaletteHandleViewModel)handle).Handle).PaletteId);
                }
                else if (handle is ImportPlaybackHandleViewModel)
                {
                    ((ImportPlaybackHandleViewModel)handle).MappedFixtures = ImportController.GetShowPlaybackFixtureMappedCount(SelectedShow.ShowId, ((ImportPlaybackHandleViewModel)handle).Handle.PlaybackId);
                }
            }
        }

        /// <summary>
        /// A change refills the handles, because GroupHandles adds headers only in ItemsButtons
        /// mode.
        /// </summary>
        public ShowLibraryItemsViewMode ItemsViewMode
        {
            get { return (ShowLibraryItemsViewMode)GetValue(ItemsViewModeProperty); }
            set { SetValue(ItemsViewModeProperty, value); }
        }

        public static readonly DependencyProperty ItemsViewModeProperty =
            DependencyProperty.Register("ItemsViewMode", typeof(ShowLibraryItemsViewMode), typeof(ShowLibrary), new UIPropertyMetadata(ShowLibraryItemsViewMode.ItemsButtons, OnItemsViewModeChanged));


        private static void OnItemsViewModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((ShowLibrary)sender).OnItemsViewModeChanged(args);
        }

        private void OnItemsViewModeChanged(DependencyPropertyChangedEventArgs args)
        {
            ActionParameter viewParam;
            if (Properties.TryGetValue("ItemsViewMode", out viewParam))
            {
                viewParam.Value = ItemsViewMode;
            }

            FillHandlesAsync();
        }


        #region Library item selection from remote
        /// <summary>
        /// Menu action that moves the grid selection down one row. It needs an existing selection,
        /// stops at the last row, and scrolls the selection into view either way.
        /// </summary>
        [MenuAction("RowDown", typeof(VoidHandler))]
        public void MoveSelectionRowDown()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(MoveSelectionRowDown));
                return;
            }
            if (grid != null && grid.SelectedItem != null)
            {
                if (grid.SelectedIndex < grid.Items.Count - 1)
                {
                    grid.SelectedIndex++;
                }
                grid.ScrollIntoView(grid.SelectedItem);
            }
        }
        /// <summary>
        /// Menu action that moves the grid selection up one row, stopping at the first row and
        /// scrolling the selection into view.
        /// </summary>
        [MenuAction("RowUp", typeof(VoidHandler))]
        public void MoveSelectionRowUp()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(MoveSelectionRowUp));
                return;
            }
            if (grid != null && grid.SelectedItem != null)
            {
                if (grid.SelectedIndex > 0)
                {
                    grid.SelectedIndex--;
                }
                grid.ScrollIntoView(grid.SelectedItem);
            }
        }

        /// <summary>
        /// Returns the highest grid index among the selected rows, or -1 when nothing is selected.
        /// </summary>
        public int LargestSelectedIndex()
        {
            int maxValue = -1;
            if (grid.SelectedItems.Count > 0)
            {
                foreach (HandleViewModel selectedItem in grid.SelectedItems)
                {
                    maxValue = Math.Max(maxValue, grid.Items.IndexOf(selectedItem));
                }
            }
            return maxValue;
        }

        /// <summary>
        /// Extends the selection by the row after the highest selected one. Example: with rows 2
        /// and 4 selected, row 5 is added. With nothing selected, maxValue is 0 and nothing
        /// happens. With the last row selected, maxValue equals Items.Count and nothing happens.
        /// </summary>
        public void IncreaseSelectionWidth()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(IncreaseSelectionWidth));
                return;
            }
            int maxValue = LargestSelectedIndex() + 1;
            if (maxValue > 0 && maxValue < grid.Items.Count)
            {
                HandleViewModel row = grid.Items[maxValue] as HandleViewModel;
                grid.SelectedItems.Add(row);
                grid.ScrollIntoView(row);
            }
        }


        /// <summary>
        /// Drops the highest selected row while more than one row is selected, then scrolls to the
        /// row above it. Example: with rows 2, 3 and 4 selected, rows 2 and 3 remain and the grid
        /// scrolls to 3.
        /// </summary>
        public void DecreaseSelectionWidth()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(DecreaseSelectionWidth));
                return;
            }
            int maxValue = LargestSelectedIndex();
            if (maxValue > 0 && maxValue < grid.Items.Count && grid.SelectedItems.Count > 1)
            {
                grid.SelectedItems.Remove(grid.Items[maxValue]);
                grid.ScrollIntoView(grid.Items[maxValue - 1]);
            }
        }


        /// <summary>
        /// Only wheel 0 moves the selection; other wheels are ignored.
        /// </summary>
        [MenuAction("WheelPrevious", typeof(IntHandler))]
        public void WheelPrevious(int wheel)
        {
            if (wheel == 0)
            {
                MoveSelectionRowUp();
            }
        }
        [MenuAction("WheelNext", typeof(IntHandler))]
        public void WheelNext(int wheel)
        {
            if (wheel == 0)
            {
                MoveSelectionRowDown();
            }
        }

        /// <summary>
        /// Finds the model for the handle by reference and selects it in the grid. That raises
        /// SelectionChanged, which adds the handle to ShowLibrarySelection through
        /// OnDataGridSelectionChanged. Handles not found in Handles are ignored.
        /// </summary>
        [MenuAction("SelectHandle", typeof(ItemHandleHandler))]
        public void SelectByHandle(Handle handle)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new ItemHandleHandler(SelectByHandle), handle);
                return;
            }
            foreach (HandleViewModel h in Handles)
            {
                if (h.Handle == handle)
                {
                    grid.SelectedItem = h;
                    break;
                }
            }
        }

        [MenuAction("SelectAll", typeof(VoidHandler))]
        public void SelectAll()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(SelectAll));
                return;
            }
            grid.SelectAll();
        }
        /// <summary>
        /// Clears only the grid selection; ShowLibrarySelection and currentSelection are left as
        /// they are.
        /// </summary>
        [MenuAction("DeselectAll", typeof(VoidHandler))]
        public void DeselectAll()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(DeselectAll));
                return;
            }
            if (grid != null)
            {
                grid.SelectedItems.Clear();
            }

        }
        #endregion


        #endregion  //Display Modes

        /// <summary>
        /// Resets AvailableFilters to a single all-handles entry.
        /// </summary>
        private void BuildFilters()
        {
            AvailableFilters.Clear();
            AvailableFilters.Add(new FilterViewModel(ShowLibraryFilterType.AllHandles));
        }

        /// <summary>
        /// Clears the handle models and disposes the profile display. It then sets the controllers
        /// and the provider to null, and their setters remove the event subscriptions and dispose
        /// the provider.
        /// </summary>
        public override void Dispose()
        {
            ClearHandles();
            SelectedImportProfileDisplay.Dispose();
            HandleController = null;
            Provider = null;
            ImportController = null;
            base.Dispose();
        }

        #region Show Patching

        public ObservableCollection<FixtureTypeViewModel> FixtureTypes
        {
            get { return (ObservableCollection<FixtureTypeViewModel>)GetValue(FixtureTypesProperty); }
            set { SetValue(FixtureTypesProperty, value); }
        }

        public static readonly DependencyProperty FixtureTypesProperty =
           DependencyProperty.Register("FixtureTypes", typeof(ObservableCollection<FixtureTypeViewModel>), typeof(ShowLibrary), new UIPropertyMetadata(null));

        public ObservableCollection<FixtureTypeViewModel> ImportFixtureTypes
        {
            get { return (ObservableCollection<FixtureTypeViewModel>)GetValue(ImportFixtureTypesProperty); }
            set { SetValue(ImportFixtureTypesProperty, value); }
        }

        public static readonly DependencyProperty ImportFixtureTypesProperty =
            DependencyProperty.Register("ImportFixtureTypes", typeof(ObservableCollection<FixtureTypeViewModel>), typeof(ShowLibrary), new UIPropertyMetadata(null));

        /// <summary>
        /// Puts the "all types" entry first, then the patched models ordered by name. "Dimmer" is
        /// sorted first by giving it an empty key. Example: Wash, Dimmer and Spot become all types,
        /// Dimmer, Spot, Wash.
        /// </summary>
        private void UpdateFixtureTypes()
        {
            try
            {
                FixtureTypes.SyncModels(IEnumerableExtensions.Prepend(Fixtures.FixtureModels.Values.OrderBy(type => type.Model == "Dimmer" ? string.Empty : type.Model), FixtureTypeViewModel.AllTypesInfo), delegate (Weltezo.Acw.Titan.AcwFixtureModelInformation type, FixtureTypeViewModel model)
                {
                    model.ColourProvider = Fixtures.Patch;
                    model.Info = type;
                });
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Acts only for an imported show; for the current show ImportFixtureTypes is left as it
        /// is. Models are deduplicated by ModelId, kept only if some fixture of that show uses
        /// them, and ordered as in UpdateFixtureTypes.
        /// </summary>
        private void UpdateImportFixtureTypes()
        {
            try
            {
                if (SelectedShow != null)
                {
                    if (SelectedShow != ShowImportController.CurrentShow)
                    {
                        ImportFixtureTypes.SyncModels(IEnumerableExtensions.Prepend(SelectedShow.FixtureModels.Distinct(type => type.ModelId).Where(type => SelectedShow.Fixtures.Values.Any(fixture => fixture.FixtureModelModeId.ModelId == type.ModelId)).OrderBy(type => type.Model == "Dimmer" ? string.Empty : type.Model), FixtureTypeViewModel.AllTypesInfo), delegate (Weltezo.Acw.Titan.AcwFixtureModelInformation type, FixtureTypeViewModel model)
                        {
                            model.ColourProvider = Fixtures.Patch;
                            model.Info = type;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        public int SelectedFixtureTypeId
        {
            get { return (int)GetValue(SelectedFixtureTypeIdProperty); }
            set { SetValue(SelectedFixtureTypeIdProperty, value); }
        }

        public static readonly DependencyProperty SelectedFixtureTypeIdProperty =
        DependencyProperty.Register("SelectedFixtureTypeId", typeof(int), typeof(ShowLibrary), new UIPropertyMetadata(0, OnSelectedFixtureTypeIdChanged));

        private static void OnSelectedFixtureTypeIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((ShowLibrary)sender).OnSelectedFixtureTypeIdChanged(args);
        }

        /// <summary>
        /// The filter's type is updated at once. The refilter is posted at Render priority, so it
        /// runs after the current event.
        /// </summary>
        private void OnSelectedFixtureTypeIdChanged(DependencyPropertyChangedEventArgs args)
        {
            int id = (int)args.NewValue;
            if (fixtureTypeFilter != null)
            {
                fixtureTypeFilter.FixtureTypeId = id;
            }

            Dispatcher.BeginInvoke(new VoidHandler(() =>
            {
                Filter();
                UpdateMappings();
            }), DispatcherPriority.Render);
        }

        public int SelectedImportFixtureTypeId
        {
            get { return (int)GetValue(SelectedImportFixtureTypeIdProperty); }
            set { SetValue(SelectedImportFixtureTypeIdProperty, value); }
        }

        public static readonly DependencyProperty SelectedImportFixtureTypeIdProperty =
        DependencyProperty.Register("SelectedImportFixtureTypeId", typeof(int), typeof(ShowLibrary), new UIPropertyMetadata(0, OnSelectedImportFixtureTypeIdChanged));

        private static void OnSelectedImportFixtureTypeIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((ShowLibrary)sender).OnSelectedImportFixtureTypeIdChanged(args);
        }

        /// <summary>
        /// The import filter's type is updated at once, and the refilter of import fixtures is
        /// posted at Render priority.
        /// </summary>
        private void OnSelectedImportFixtureTypeIdChanged(DependencyPropertyChangedEventArgs args)
        {
            int id = (int)args.NewValue;
            if (importFixtureTypeFilter != null)
            {
                importFixtureTypeFilter.FixtureTypeId = id;
            }

            Dispatcher.BeginInvoke(new VoidHandler(() =>
            {
                FilterImported();
            }),
            DispatcherPriority.Render);
        }

        /// <summary>
        /// Orders by user number, then by absolute DMX address. Fixtures without info sort as
        /// address 0 within their user number.
        /// </summary>
        private IEnumerable<T> Sort<T>(IEnumerable<T> list) where T : FixtureHandle
        {
            return list
              .OrderBy(item => item.UserNumber)
              .ThenBy(item => item.Info != null && item.Info.FixtureInfo != null ? item.Info.FixtureInfo.DmxAddress.AbsoluteAddress() : 0);
        }

        /// <summary>
        /// Rebuilds FilteredFixtures; skipped without patched fixtures or while filtering is
        /// disabled. It keeps fixtures that have info, pass the type filter and have no SuperId
        /// above zero. Mappings are then reapplied, because the rows may be new models.
        /// </summary>
        private void Filter()
        {
            if (PatchedFixtures == null)
            {
                return;
            }

            if (disableFilter)
            {
                return;
            }

            List<FixtureHandle> fixtures = new List<FixtureHandle>();

            foreach (var fixture in Sort(from handle in PatchedFixtures where handle.Info != null select handle).
                Where(h => IsFixtureTypeFiltered(h) && !(h.Info.FixtureInfo.SuperId > 0)))
            {
                fixtures.Add(fixture);
            }

            FilteredFixtures.SyncModels(fixtures, delegate (FixtureHandle handle, MappingFixtureViewModel model)
            {
                model.Handle = handle;
            });

            UpdateMappings();
        }

        private bool IsFixtureTypeFiltered(FixtureHandle handle)
        {
            return !(fixtureTypeFilter.IsFiltered(handle));
        }

        /// <summary>
        /// For each row with a fixture, clears the shown mapping and scans
        /// SelectedShow.FixtureMappings. Each key there is an import fixture Id and each value the
        /// patched fixture Ids it maps to. Every key whose list holds the row's fixture is loaded
        /// into the row with that show's model name. If several keys match, the last one in the
        /// collection's order stays shown.
        /// </summary>
        private void UpdateMappings()
        {
            foreach (var fixtureModel in FilteredFixtures)
            {
                if (fixtureModel.Fixture != null)
                {
                    fixtureModel.RemoveMappedFixture();
                    if (SelectedShow.FixtureMappings != null)
                    {
                        foreach (var mapping in SelectedShow.FixtureMappings)
                        {
                            if (mapping.Value.Contains(fixtureModel.Fixture.FixtureId))
                            {
                                var mappedFixtureId = mapping.Key;
                                FixtureInformation mappedFixtureInfo = null;
                                SelectedShow.Fixtures.TryGetValue(mappedFixtureId, out mappedFixtureInfo);
                                fixtureModel.SyncData(mappedFixtureInfo, SelectedShow.FixtureModels.Where(modelInfo => modelInfo.ModelId == mappedFixtureInfo.FixtureModelModeId.ModelId).First().Model);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds FilteredImportFixtures from ImportFixtures; skipped while filtering is disabled
        /// or no show is selected. It keeps fixtures that have info, no SuperId above zero, pass
        /// the import type filter and are not hidden as mapped, sorted as in Filter. With no
        /// ImportFixtures, the list is synced empty.
        /// </summary>
        private void FilterImported()
        {
            if (disableFilter || SelectedShow == null)
            {
                return;
            }

            List<ImportFixtureHandle> fixtures = new List<ImportFixtureHandle>();
            if (ImportFixtures != null)
            {
                foreach (var fixture in Sort(from handle in ImportFixtures where handle.Info != null select handle).
                    Where(handle => handle.Info.FixtureInfo.SuperId <= 0).Where(h => IsImportFixtureTypeFiltered(h) && !IsImportFixtureHidden(h)))


                {
                    fixtures.Add(fixture);
                }
            }

            FilteredImportFixtures.SyncModels(fixtures, delegate (ImportFixtureHandle handle, ImportFixtureHandleViewModel model)
            {
                model.IconController = IconController;
                model.Handle = handle;
                model.ShowHalo = DisplayHalo ? HandleHaloView.Custom : HandleHaloView.None;
                model.SelectionId = "FixtureMappingSelection";
                // Each model is tagged with the "FixtureMappingSelection" selection id. The handle
                // then raises its mapping-changed event, so the model shows its current mapped
                // state.
                handle.RaiseImportMappingChanged();
            });
        }

        /// <summary>
        /// Read from Properties; a change refilters the import fixtures.
        /// </summary>
        private bool hideMappedFixtures = false;
        private bool HideMappedFixtures
        {
            get
            {
                return hideMappedFixtures;
            }
            set
            {
                if (hideMappedFixtures != value)
                {
                    hideMappedFixtures = value;
                    FilterImported();
                }
            }
        }

        /// <summary>
        /// A null handle counts as hidden. A mapped fixture is hidden only while HideMappedFixtures
        /// is set.
        /// </summary>
        private bool IsImportFixtureHidden(ImportFixtureHandle handle)
        {
            return handle == null || ((HideMappedFixtures) && handle.IsMapped);
        }

        private bool IsImportFixtureTypeFiltered(ImportFixtureHandle handle)
        {
            return !(importFixtureTypeFilter.IsFiltered(handle));
        }
        #endregion

        #region Update Import Fixtures
        /// <summary>
        /// On the dispatcher it reloads the patched fixtures, filters them and refreshes the type
        /// list; without a FixtureController it does nothing. From the queue thread it invokes
        /// itself at ApplicationIdle priority, waits until the dispatcher has run it, then sleeps
        /// 1000 ms. Errors are logged.
        /// </summary>
        private void UpdateFixtures()
        {
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    if (Fixtures != null)
                    {
                        PatchedFixtures = Fixtures.GetAllFixtureHandles(true).ToList();
                        Filter();
                        UpdateFixtureTypes();
                    }
                }
                else
                {
                    Dispatcher.Invoke(UpdateFixturesCallback, DispatcherPriority.ApplicationIdle);
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        readonly private VoidHandler UpdateFixturesCallback;
        #endregion

        #region Import Users
        /// <summary>
        /// Users of the selected show, filled by UpdateImportUsers.
        /// </summary>
        public ObservableCollection<UserHandleViewModel> ImportUsers
        {
            get { return (ObservableCollection<UserHandleViewModel>)GetValue(ImportUsersProperty); }
            set { SetValue(ImportUsersProperty, value); }
        }

        /// <summary>
        /// A reference-type default in metadata is one object shared by every instance without a
        /// local value. The constructor gives each instance its own collection.
        /// </summary>
        public static readonly DependencyProperty ImportUsersProperty =
            DependencyProperty.Register("ImportUsers", typeof(ObservableCollection<UserHandleViewModel>), typeof(ShowLibrary), new UIPropertyMetadata(new ObservableCollection<UserHandleViewModel>()));

        /// <summary>
        /// UpdateImportUsers sets this to the model of the logged-in user, and SelectUserExecuted
        /// sets it to a newly chosen one. LegendUserExecuted reads it.
        /// </summary>
        public UserHandleViewModel CurrentUser
        {
            get { return (UserHandleViewModel)GetValue(CurrentUserProperty); }
            set { SetValue(CurrentUserProperty, value); }
        }

        public static readonly DependencyProperty CurrentUserProperty =
            DependencyProperty.Register("CurrentUser", typeof(UserHandleViewModel), typeof(ShowLibrary), new PropertyMetadata(null));

        public static RoutedUICommand SelectImportUser = new RoutedUICommand("Select Import User", "SelectImportUser", typeof(ShowLibrary));

        /// <summary>
        /// The parameter is parsed with int.Parse from its string form; a null parameter is
        /// ignored.
        /// </summary>
        private void SelectImportUser_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null)
                return;

            var parameter = int.Parse(e.Parameter.ToString());

            SelectShowLibraryUserHandle(parameter);
        }

        /// <summary>
        /// Menu action that selects a user by TitanId; -1 is ignored. Existing highlights and the
        /// controller's selected item are cleared first. In an imported show, the user is
        /// highlighted and recorded as the selected import item before ShowLibrary.ImportUser
        /// fires. In the current show, a SelectionChanged event carries just that user's handle. An
        /// Id with no model changes nothing beyond the clearing.
        /// </summary>
        [MenuAction("SelectShowLibraryHandle", null, true, MenuAPIVisibility.All)]
        public void SelectShowLibraryUserHandle(int userId)
        {
            if (userId == -1)
                return;

            var userModel = ImportUsers.Where(u => u.TitanId == userId).FirstOrDefault();


            ClearImportItemsHighlight();

            if (userModel != null)
            {

                if (!IsCurrentShowSelected)
                {
                    ImportController.SelectedItemId = userModel.TitanId;
                    ImportController.SelectedItemLegend = userModel.Legend;

                    userModel.Highlighted = true;

                    var handle = userModel.Handle as ImportUserHandle;
                    ImportController.SelectedItemShowId = handle.ShowId;

                    ContextExecutor.BeginFireEvent("ShowLibrary.ImportUser");
                }
                else
                {
                    ImportController.SelectedItemShowId = ShowImportController.CurrentShow.ShowId;
                    ContextExecutor.BeginFireEvent("ShowLibrary.SelectionChanged", new ActionParameter("handles", Enumerable.Repeat(userModel.Handle, 1).ToList()));
                }
            }
        }

        public static RoutedUICommand SwitchAndEditUser = new RoutedUICommand("Switch And Edit User", "SwitchAndEditUser", typeof(ShowLibrary));

        /// <summary>
        /// Uses the first highlighted user; nothing fires when no user is highlighted.
        /// </summary>
        private void SwitchAndEditUserExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            UserHandleViewModel userModel = ImportUsers.Where(u => u.Highlighted).FirstOrDefault();

            if (userModel != null)
            {
                ContextExecutor.BeginFireEvent("ShowLibrary.SwitchAndEditUser", new ActionParameter("userId", userModel.TitanId));
            }
        }

        public static RoutedUICommand AddUser = new RoutedUICommand("Add User", "AddUser", typeof(ShowLibrary));

        /// <summary>
        /// RemoveMenus fires before the add-user event.
        /// </summary>
        private void AddUserExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.BeginFireEvent("ShowLibrary.RemoveMenus");
            ContextExecutor.BeginFireEvent("ShowLibrary.AddUser");
        }

        /// <summary>
        /// ClosePopUps clears this. The change callback fires ShowLibrary.RemoveMenus each time it
        /// turns false.
        /// </summary>
        public bool SwitchingUser
        {
            get { return (bool)GetValue(SwitchingUserProperty); }
            set { SetValue(SwitchingUserProperty, value); }
        }

        public static readonly DependencyProperty SwitchingUserProperty =
            DependencyProperty.Register("SwitchingUser", typeof(bool), typeof(ShowLibrary), new PropertyMetadata(false, OnSwitchingUserChanged));

        private static void OnSwitchingUserChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ShowLibrary showLibrary = sender as ShowLibrary;
            if (showLibrary != null && showLibrary.SwitchingUser == false)
            {
                showLibrary.ContextExecutor.BeginFireEvent("ShowLibrary.RemoveMenus");
            }
        }

        public static RoutedUICommand SwitchUser = new RoutedUICommand("Switch User", "SwitchUser", typeof(ShowLibrary));

        /// <summary>
        /// The parameter must be a UserHandleViewModel. Popups are closed and menus removed, the
        /// SetUser event carries the user's TitanId, and CurrentUser is updated locally without
        /// waiting for the switch.
        /// </summary>
        private void SelectUserExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is UserHandleViewModel switchUser)
            {
                ClosePopUps();

                ContextExecutor.BeginFireEvent("ShowLibrary.RemoveMenus");
                ContextExecutor.BeginFireEvent("ShowLibrary.SetUser", new ActionParameter("userId", switchUser.TitanId));
                CurrentUser = switchUser;
            }
        }

        /// <summary>
        /// Off the dispatcher the call is reposted asynchronously.
        /// </summary>
        private void ClosePopUps()
        {
            if (Dispatcher.CheckAccess())
            {
                SwitchingUser = false;
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(ClosePopUps));
            }
        }

        /// <summary>
        /// Acts only when the command reaches this control as sender. The FinishAction passed with
        /// the event lets the receiver close the popups when the switch ends.
        /// </summary>
        private void SwitchUserExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is ShowLibrary)
            {
                ContextExecutor.BeginFireEvent("ShowLibrary.RemoveMenus");
                ContextExecutor.BeginFireEvent("ShowLibrary.SwitchUser", new ActionParameter("FinishAction", (Action)(() =>
                  {
                      ClosePopUps();
                  })));
            }
        }

        public static RoutedUICommand LegendUser = new RoutedUICommand("Legend User", "LegendUser", typeof(ShowLibrary));

        /// <summary>
        /// Users whose PropertySectionId is "Weltezo.Expert.Panel" get LegendUserError instead of
        /// the legend event. Other users, and users without info, go to LegendUser with
        /// CurrentUser's handle.
        /// </summary>
        private void LegendUserExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.BeginFireEvent("ShowLibrary.RemoveMenus");
            if (CurrentUser.UserInfo != null)
            {
                AcwUserInformation user = CurrentUser.UserInfo.Info;
                if (user != null)
                {
                    if (user.PropertySectionId == "Weltezo.Expert.Panel")
                    {
                        ContextExecutor.BeginFireEvent("ShowLibrary.LegendUserError");
                        return;
                    }
                }
            }
            ContextExecutor.BeginFireEvent("ShowLibrary.LegendUser", new ActionParameter("handles", Enumerable.Repeat(CurrentUser.Handle, 1)));
        }

        public static RoutedUICommand UserSettings = new RoutedUICommand("User Settings", "UserSettings", typeof(ShowLibrary));

        private void UserSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.BeginFireEvent("ShowLibrary.RemoveMenus");
            ContextExecutor.BeginFireEvent("ShowLibrary.UserSettings");
        }

        /// <summary>
        /// Syncs ImportUsers with the selected show's users. A user is highlighted when both this
        /// show and its UserId match ImportController's selected item, so the highlight survives a
        /// refresh. CurrentUser becomes the model whose TitanId equals Users.CurrentUserId, or
        /// null.
        /// </summary>
        private void UpdateImportUsers()
        {
            ImportUsers.SyncModels(GetUsersFromSelectedSource(), delegate (UserHandle handle, UserHandleViewModel model)
            {
                model.Controller = HandleController;
                model.IconController = IconController;
                model.ShowHalo = DisplayHalo ? HandleHaloView.Custom : HandleHaloView.None;
                model.Highlighted = (SelectedShow.ShowId == ImportController.SelectedItemShowId) && (handle.UserId == ImportController.SelectedItemId);
                model.Handle = handle;
            });
            CurrentUser = ImportUsers.FirstOrDefault(model => model.TitanId == Users.CurrentUserId);
        }


        /// <summary>
        /// Menu action that clears the profile display, the user highlights and the profile states,
        /// and resets the controller's selected item to Id 0 and no show. Called off the
        /// dispatcher, it reposts itself asynchronously.
        /// </summary>
        [MenuAction("ClearImportItemsHighlight", typeof(VoidHandler))]
        public void ClearImportItemsHighlight()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(ClearImportItemsHighlight));
                return;
            }

            SelectedImportProfileDisplay.Info = null;

            foreach (UserHandleViewModel model in ImportUsers)
            {
                model.Highlighted = false;
            }

            foreach (KeyProfileHandleViewModel model in ImportProfiles)
            {
                model.Highlighted = false;
                model.Selected = false;
                model.SelectionState = HandleState.Normal;
            }

            ImportController.SelectedItemId = 0;
            ImportController.SelectedItemShowId = null;
        }

        /// <summary>
        /// Returns an empty sequence without a show, an import controller or a user controller. The
        /// current show lists all its user handles by user number. An imported show lists its entry
        /// in ImportedShowUsers, also by user number, or nothing when it has no entry.
        /// </summary>
        private IEnumerable<UserHandle> GetUsersFromSelectedSource()
        {
            if (SelectedShow == null || ImportController == null || Users == null)
            {
                return Enumerable.Empty<UserHandle>();
            }
            if (IsCurrentShowSelected)
            {
                if (Users != null)
                {
                    return (from u in Users.GetAllUserHandles() orderby u.UserNumber select u);
                }
            }
            else
            {
                List<ImportUserHandle> users;

                if (ImportController != null && SelectedShow != null && ImportController.ImportedShowUsers.TryGetValue(SelectedShow.ShowId, out users))
                {
                    return from user in users orderby user.UserNumber select user;
                }
            }
            return Enumerable.Empty<UserHandle>();
        }

        #endregion

        #region Import Profiles
        public ObservableCollection<KeyProfileHandleViewModel> ImportProfiles
        {
            get { return (ObservableCollection<KeyProfileHandleViewModel>)GetValue(ImportProfilesProperty); }
            set { SetValue(ImportProfilesProperty, value); }
        }

        public static readonly DependencyProperty ImportProfilesProperty =
        DependencyProperty.Register("ImportProfiles", typeof(ObservableCollection<KeyProfileHandleViewModel>), typeof(ShowLibrary), new UIPropertyMetadata(null));

        /// <summary>
        /// UpdateImportProfiles sets this after each sync.
        /// </summary>
        public bool ImportProfilesEmpty
        {
            get { return (bool)GetValue(ImportProfilesEmptyProperty); }
            set { SetValue(ImportProfilesEmptyProperty, value); }
        }

        public static readonly DependencyProperty ImportProfilesEmptyProperty =
            DependencyProperty.Register("ImportProfilesEmpty", typeof(bool), typeof(ShowLibrary), new UIPropertyMetadata(true));


        /// <summary>
        /// Created in the constructor and disposed in Dispose. The key settings in
        /// OnPropertyChanged and the profile selections write into it.
        /// </summary>
        public KeyProfileViewModel SelectedImportProfileDisplay
        {
            get { return (KeyProfileViewModel)GetValue(SelectedImportProfileDisplayProperty); }
            set { SetValue(SelectedImportProfileDisplayProperty, value); }
        }

        public static readonly DependencyProperty SelectedImportProfileDisplayProperty =
            DependencyProperty.Register("SelectedImportProfileDisplay", typeof(KeyProfileViewModel), typeof(ShowLibrary), new UIPropertyMetadata(null));

        public static RoutedUICommand SelectImportProfile = new RoutedUICommand("Select Import Profile", "SelectImportProfile", typeof(ShowLibrary));

        /// <summary>
        /// Works like user selection, but for key profiles. An imported profile is highlighted and
        /// fires ImportProfile; a current-show profile is marked selected and fires
        /// SelectionChanged. Either way the controller records the profile's Id and legend, and the
        /// display shows its info.
        /// </summary>
        private void SelectImportProfile_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            if (e.Parameter == null)
                return;

            var profileId = int.Parse(e.Parameter.ToString());

            var profileModel = ImportProfiles.Where(m => m.TitanId == profileId).FirstOrDefault();

            ClearImportItemsHighlight();


            if (profileModel != null)
            {
                ImportController.SelectedItemId = profileModel.TitanId;
                ImportController.SelectedItemLegend = profileModel.Legend;

                if (SelectedShow != ShowImportController.CurrentShow)
                {
                    profileModel.Highlighted = true;
                    profileModel.SelectionState = HandleState.Highlighted;
                    ImportController.SelectedItemShowId = ((ImportKeyProfileHandle)profileModel.ProfileHandle).ShowId;
                    ContextExecutor.BeginFireEvent("ShowLibrary.ImportProfile");
                }
                else
                {
                    profileModel.Selected = true;
                    profileModel.SelectionState = HandleState.Selected;
                    ImportController.SelectedItemShowId = ShowImportController.CurrentShow.ShowId;
                    ContextExecutor.BeginFireEvent("ShowLibrary.SelectionChanged", new ActionParameter("handles", Enumerable.Repeat(profileModel.Handle, 1).ToList()));
                }

                SelectedImportProfileDisplay.Info = profileModel.ProfileHandle.Info;
            }
        }

        /// <summary>
        /// Menu action that shows a profile of the current show. It switches to the current show,
        /// refreshes, then selects the profile the way SelectImportProfile_Executed does for the
        /// current show. Ids of 0 or below are ignored, and a call off the dispatcher is reposted
        /// with the Id captured.
        /// </summary>
        [MenuAction("DisplayImportedProfile")]
        public void DisplayImportedProfile(int profileId)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(() =>
                {
                    DisplayImportedProfile(profileId);
                }));
                return;
            }
            if (profileId > 0)
            {
                // Set on the controller as well as here, so both agree on the selected show before
                // the lists refresh.
                ImportController.SelectedShow = ShowImportController.CurrentShow;
                SelectedShow = ShowImportController.CurrentShow;
                UpdateImportedShows();
                RefreshSelectShow();
                UpdateImportProfiles();

                var profileModel = ImportProfiles.Where(m => m.TitanId == profileId).FirstOrDefault();

                ClearImportItemsHighlight();

                if (profileModel != null)
                {
                    ImportController.SelectedItemId = profileModel.TitanId;
                    ImportController.SelectedItemLegend = profileModel.Legend;

                    profileModel.Selected = true;
                    profileModel.SelectionState = HandleState.Selected;
                    ImportController.SelectedItemShowId = ShowImportController.CurrentShow.ShowId;

                    ContextExecutor.BeginFireEvent("ShowLibrary.SelectionChanged", new ActionParameter("handles", Enumerable.Repeat(profileModel.Handle, 1).ToList()));

                    SelectedImportProfileDisplay.Info = profileModel.ProfileHandle.Info;
                }
            }
        }

        /// <summary>
        /// Syncs ImportProfiles with the selected show's profiles, keeping highlights that match
        /// the controller's selected item, and then updates ImportProfilesEmpty.
        /// </summary>
        private void UpdateImportProfiles()
        {
            ImportProfiles.SyncModels(GetProfilesFromSelectedSource(), delegate (KeyProfileHandle handle, KeyProfileHandleViewModel model)
            {
                model.Controller = handleController;
                model.IconController = IconController;
                model.Handle = handle;
                model.ShowHalo = DisplayHalo ? HandleHaloView.Custom : HandleHaloView.None;
                model.Highlighted = (SelectedShow.ShowId == ImportController.SelectedItemShowId) && (handle.TitanId == ImportController.SelectedItemId);
            });

            ImportProfilesEmpty = ImportProfiles.Count == 0;

        }

        /// <summary>
        /// Returns an empty sequence without a show, an import controller or a profile controller.
        /// For the current show the list comes from ImportController.Profiles, while the Profiles
        /// property only gates the call. An imported show uses ImportedShowProfiles, or an empty
        /// sequence when it has no entry.
        /// </summary>
        private IEnumerable<KeyProfileHandle> GetProfilesFromSelectedSource()
        {
            if (SelectedShow == null || ImportController == null || Profiles == null)
            {
                return Enumerable.Empty<KeyProfileHandle>();

            }
            if (IsCurrentShowSelected)
            {
                return ImportController.Profiles.GetAllProfileHandles();
            }
            else
            {
                if (ImportController.ImportedShowProfiles.ContainsKey(SelectedShow.ShowId))
                {
                    return ImportController.ImportedShowProfiles[SelectedShow.ShowId];
                }
            }
            return Enumerable.Empty<KeyProfileHandle>();
        }



        #endregion

        //
        // Show library controls
        //
        #region ShowController

        private ShowController showController;
        /// <summary>
        /// Only stored; nothing here subscribes to it.
        /// </summary>
        public ShowController ShowController
        {
            get
            {
                return showController;
            }
            set
            {
                if (showController != value)
                {
                    showController = value;
                }
            }
        }
        #endregion

        #region ShowImportController

        private ShowImportController showImportController;
        /// <summary>
        /// Swaps the subscriptions to the new-show, delete-flag and show-deleted events, and
        /// rebuilds the import type filter for the new controller. A non-null controller fires
        /// ShowLibrary.ImportControllerConnected.
        /// </summary>
        public ShowImportController ImportController
        {
            get
            {
                return showImportController;
            }
            set
            {
                if (showImportController != value)
                {
                    if (showImportController != null)
                    {
                        showImportController.OnNewShowImported -= showImportController_OnNewShowImported;
                        showImportController.OnDeleteFlagChanged -= showImportController_OnDeleteFlagChanged;
                        showImportController.OnImportedShowDeleted -= showImportController_OnImportedShowDeleted;
                    }

                    showImportController = value;

                    importFixtureTypeFilter = new ImportFixtureTypeFilter(showImportController);

                    if (showImportController != null)
                    {
                        showImportController.OnNewShowImported += showImportController_OnNewShowImported;
                        showImportController.OnDeleteFlagChanged += showImportController_OnDeleteFlagChanged;
                        showImportController.OnImportedShowDeleted += showImportController_OnImportedShowDeleted;
                        ContextExecutor.BeginFireEvent("ShowLibrary.ImportControllerConnected");
                    }
                }
            }
        }

        /// <summary>
        /// Off the dispatcher, the handling is reposted asynchronously.
        /// </summary>
        private void showImportController_OnImportedShowDeleted(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(ImportedShowDeleted));
                return;
            }
            ImportedShowDeleted();
        }

        /// <summary>
        /// After a delete, takes the controller's selected show, then refreshes the list and the
        /// view.
        /// </summary>
        private void ImportedShowDeleted()
        {
            SelectedShow = ImportController.SelectedShow;
            UpdateImportedShows();
            RefreshSelectShow();
        }

        /// <summary>
        /// Passes the flag to DeleteFlag. Clearing it refreshes the show list, which marshals to
        /// the dispatcher by itself.
        /// </summary>
        private void showImportController_OnDeleteFlagChanged(object sender, Weltezo.Titan.Controllers.Handles.EventArgs<bool> e)
        {
            DeleteFlag = e.Data;
        }
        #endregion

        #region IconController
        /// <summary>
        /// Handed to every handle, user, profile and import fixture model when they are synced.
        /// </summary>
        Weltezo.Titan.Controllers.IconController IconController
        {
            get;
            set;
        }
        #endregion

        #region HandleController


        Weltezo.Titan.Controllers.Handles.HandleController handleController = null;
        #endregion

        #region FixtureController
        private FixtureController fixtures = null;
        public FixtureController Fixtures
        {
            get
            {
                return fixtures;
            }
            // A change queues a fixture refresh and builds a new type filter for the new
            // controller.
            protected set
            {
                if (fixtures != value)
                {
                    fixtures = value;
                    UpdateFixturesAsync();
                    fixtureTypeFilter = new FixtureTypeFilter(fixtures);
                }
            }
        }

        /// <summary>
        /// Menu action that queues UpdateFixtures under key 1 of the work queue.
        /// </summary>
        [MenuAction("UpdateFixturesAsync")]
        public void UpdateFixturesAsync()
        {
            workQueue.UniqueInvoke(1, UpdateFixturesCallback);
        }
        #endregion

        private UserController users = null;

        /// <summary>
        /// A change swaps the UsersChanged subscription and refreshes the users.
        /// </summary>
        public UserController Users
        {
            get
            {
                return users;
            }
            set
            {
                if (users != value)
                {
                    if (users != null)
                    {
                        users.UsersChanged -= users_UsersChanged;
                    }

                    users = value;

                    if (users != null)
                    {
                        users.UsersChanged += users_UsersChanged;
                    }

                    UpdateImportUsers();
                }
            }
        }

        /// <summary>
        /// The refresh is posted to the dispatcher asynchronously.
        /// </summary>
        private void users_UsersChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(UpdateImportUsers));
        }

        ProfileController profiles = null;

        /// <summary>
        /// Swaps the AnyProfileChanged subscription. A change of controller does not refresh the
        /// profiles here; only later AnyProfileChanged events do.
        /// </summary>
        public ProfileController Profiles
        {
            get
            {
                return profiles;
            }
            set
            {
                if (profiles != value)
                {
                    if (profiles != null)
                    {
                        profiles.AnyProfileChanged -= profiles_AnyProfileChanged;
                    }

                    profiles = value;

                    if (profiles != null)
                    {
                        profiles.AnyProfileChanged += profiles_AnyProfileChanged;
                    }
                }
            }
        }


        private void profiles_AnyProfileChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(UpdateImportProfiles));
        }

        #region ImportInProgress

        /// <summary>
        /// Applied from Properties only when the value changes.
        /// </summary>
        public bool ImportInProgress
        {
            get { return (bool)GetValue(ImportInProgressProperty); }
            set { SetValue(ImportInProgressProperty, value); }
        }

        public static readonly DependencyProperty ImportInProgressProperty =
            DependencyProperty.Register("ImportInProgress", typeof(bool), typeof(ShowLibrary), new UIPropertyMetadata(false));
        #endregion

        /// <summary>
        /// Reads every known key from Properties on the dispatcher and applies it through its
        /// setter. Controllers are set before SelectedShow, because that setter refreshes the view
        /// through ImportController, Users and the filters. The first run then enables filtering
        /// and builds both fixture lists. Errors are logged.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
                    return;
                }

                base.OnPropertiesChanged();

                if (Properties != null)
                {
                    if (Properties.ContainsKey("Fixtures"))
                    {
                        Fixtures = Properties["Fixtures"].Value as FixtureController;
                        UpdateFixtureTypes();
                    }
                    if (Properties.ContainsKey("ShowController"))
                    {
                        ShowController = Properties["ShowController"].Value as ShowController;
                    }
                    if (Properties.ContainsKey("ShowImportController"))
                    {
                        ImportController = Properties["ShowImportController"].Value as ShowImportController;
                    }
                    if (Properties.ContainsKey("IconController"))
                    {
                        IconController = Properties["IconController"].Value as IconController;
                    }
                    if (Properties.ContainsKey("UserController"))
                    {
                        Users = Properties["UserController"].Value as UserController;
                    }
                    if (Properties.ContainsKey("ProfileController"))
                    {
                        Profiles = Properties["ProfileController"].Value as ProfileController;
                    }
                    if (Properties.ContainsKey("DisplayLibraryMode"))
                    {
                        ItemsViewMode = (ShowLibraryItemsViewMode)Properties["DisplayLibraryMode"].Value;
                    }
                    if (Properties.ContainsKey("SelectedFilter"))
                    {
                        SelectedFilter = (string)Properties["SelectedFilter"].Value;
                    }
                    if (Properties.ContainsKey("ViewMode"))
                    {
                        ViewMode = (ShowLibraryViewMode)Properties["ViewMode"].Value;
                    }
                    if (Properties.ContainsKey("NewShowViewMode"))
                    {
                        NewShowViewMode = (ShowLibraryViewMode)Properties["NewShowViewMode"].Value;
                    }
                    // SelectedShow is set after the controllers because its setter reads
                    // ImportController and Users.
                    if (Properties.ContainsKey("SelectedShow"))
                    {
                        SelectedShow = (AcwShowImportInformation)Properties["SelectedShow"].Value;
                    }
                    // Only a change is applied, and the start of an import refreshes the show
                    // list.
                    if (Properties.ContainsKey("ImportInProgress") && ImportInProgress != (bool)Properties["ImportInProgress"].Value)
                    {
                        ImportInProgress = (bool)Properties["ImportInProgress"].Value;
                        if (ImportInProgress)
                        {
                            UpdateImportedShows();
                        }
                    }
                    if (Properties.ContainsKey("DisplayHalo"))
                    {
                        DisplayHalo = (bool)Properties["DisplayHalo"].Value;
                    }
                    if (Properties.ContainsKey("LatchMappingSelection"))
                    {
                        LatchMappingSelection = (bool)Properties["LatchMappingSelection"].Value;
                    }
                    if (Properties.ContainsKey("HideMappedFixtures"))
                    {
                        HideMappedFixtures = (bool)Properties["HideMappedFixtures"].Value;
                    }
                    if (Properties.ContainsKey("ShowStartupPlaybacks"))
                    {
                        ShowStartupPlaybacks = (bool)Properties["ShowStartupPlaybacks"].Value;
                    }
                }

                // A one-time switch: later calls leave filtering on and skip these rebuilds.
                if (disableFilter)
                {
                    disableFilter = false;
                    Filter();
                    FilterImported();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }
    }
}
