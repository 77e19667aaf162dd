/*
 * Holds the state and wiring of a WPF patch list control: the controllers and data grid it listens
 * to, the named filters kept in the filters dictionary, the selection and edit flags, and the
 * dependency properties the view binds to. The Handles, Fixtures and DataGrid setters remove their
 * handlers from the old object before adding them to the new one, so one instance is never
 * subscribed twice and a replaced instance stops calling back into this control. Controller events
 * do not rebuild the list directly; each one passes UpdateFixturesCallback to
 * workQueue.UniqueInvoke under the same key 1. Filter changes edit the filters dictionary and then
 * rerun Filter, either at once or as a background dispatcher call.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using Weltezo.Screens.Touch.Controls.PatchDisplay;
    using Weltezo.Acw.Titan;
    using Weltezo.Menus;
    using Weltezo.Screens.Layout;
    using Weltezo.Screens.Layout.Wpf;
    using Weltezo.Titan.Controllers;
    using Weltezo.Titan.Controllers.CustomHandles;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.Utilities;
    using Weltezo.Personality;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Data;

    [LayoutControl(ControlId)]
    [MenuProvider("PatchViewControl")]
    public partial class PatchView : SkinableScreenControl, IPatchViewFilter
    {
        #region Fields


        /// <summary>
        /// Both selection flags start off. Turning either one on through its property resets
        /// SelectedColumn to -1, while turning it off leaves SelectedColumn unchanged.
        /// </summary>
        private bool rowSelectionMode = false;
        private bool columnSelectionMode = false;
        /// <summary>
        /// Starts on DmxAddress. The SortColumn setter runs Filter only when the value actually
        /// changes.
        /// </summary>
        private Columns sortColumn = Columns.DmxAddress;

        /// <summary>
        /// Backing field for ContextFixture. Assigning it directly skips the UpdateCurrentCell call
        /// that the property setter makes.
        /// </summary>
        private FixturePatchViewModel contextFixture = null;

        // Make this an extension of IEnumerable<object> to work with the ListCollectionView
        // filter method and to stop the combo boxes refreshing the selection
        private IEnumerable<Handle> selectedFixtures = null;

        // Filters
        private PatchDisplay.FixtureTypeFilter FixtureTypeFilter;

        private bool updatingSelection = false;

        bool SelectionStarted = false;
        
        /// <summary>
        /// The same constant is passed to the LayoutControl attribute on the class, so the layout
        /// id and this value cannot drift apart.
        /// </summary>
        public const string ControlId = "patchViewControl";
        private FixtureController fixtures;
        private RdmController rdm;

        private HandleController handles;
        private IconController Icons;
        #endregion

        #region Properties

        /// <summary>
        /// Each setter runs only when a different instance is assigned. It removes the three
        /// handlers from the old controller before adding them to the new one, so assigning null
        /// simply detaches the control.
        /// </summary>
        public HandleController Handles
        {
            get { return handles; }
            set
            {
                if (handles != value)
                {
                    if (handles != null)
                    {
                        handles.HandleClaimed -= handles_HandleClaimed;
                        handles.HandlesReset -= OnHandlesReset;
                        handles.CurrentWorldChanged -= OnCurrentWorldChanged;
                    }

                    handles = value;

                    if (handles != null)
                    {
                        handles.HandleClaimed += handles_HandleClaimed;
                        handles.HandlesReset += OnHandlesReset;
                        handles.CurrentWorldChanged += OnCurrentWorldChanged;
                    }
                }
            }
        }

        /// <summary>
        /// A handle reset queues a full fixture refresh rather than updating rows one by one.
        /// </summary>
        void OnHandlesReset(object sender, EventArgs e)
        {
            workQueue.UniqueInvoke(1, UpdateFixturesCallback);
        }

        /// <summary>
        /// Only claims of RdmDeviceHandle instances queue a refresh. Claims of every other handle
        /// type are ignored here.
        /// </summary>
        void handles_HandleClaimed(object sender, HandleEventArgs e)
        {
            if (e.Handle is RdmDeviceHandle)
            {
                workQueue.UniqueInvoke(1, UpdateFixturesCallback);
            }
        }

        /// <summary>
        /// A world change is treated like a reset and queues the same refresh under the same key.
        /// </summary>
        private void OnCurrentWorldChanged(object sender, EventArgs e)
        {
            workQueue.UniqueInvoke(1, UpdateFixturesCallback);
        }

        /// <summary>
        /// The grid is not kept in a field of this control. It lives on the shared
        /// PatchViewGrids.Instance, so the getter returns whatever grid that instance currently
        /// holds.
        /// </summary>
        public QuickerDataGrid DataGrid
        {
            get
            {
                return PatchViewGrids.Instance.PatchedFixturesGrid;
            }

            set
            {
                if (value != PatchViewGrids.Instance.PatchedFixturesGrid)
                {
                    // The previous grid loses all four handlers before it is replaced, so edit and
                    // selection events from it no longer reach this control.
                    if (PatchViewGrids.Instance.PatchedFixturesGrid != null)
                    {
                        PatchViewGrids.Instance.PatchedFixturesGrid.BeginningEdit -= DataGrid_BeginningEdit;
                        PatchViewGrids.Instance.PatchedFixturesGrid.CellEditEnding -= DataGrid_CellEditEnding;

                        PatchViewGrids.Instance.PatchedFixturesGrid.SelectedCellsChanged -= DataGrid_SelectedCellsChanged;
                        PatchViewGrids.Instance.PatchedFixturesGrid.PreviewMouseUp -= DataGrid_PreviewMouseUp;
                    }

                    // The swap sits between the unsubscribe and subscribe blocks, so each grid
                    // only ever has this control's handlers attached once.
                    PatchViewGrids.Instance.PatchedFixturesGrid = value;

                    if (PatchViewGrids.Instance.PatchedFixturesGrid != null)
                    {
                        PatchViewGrids.Instance.PatchedFixturesGrid.BeginningEdit += DataGrid_BeginningEdit;
                        PatchViewGrids.Instance.PatchedFixturesGrid.CellEditEnding += DataGrid_CellEditEnding;

                        PatchViewGrids.Instance.PatchedFixturesGrid.SelectedCellsChanged += DataGrid_SelectedCellsChanged;
                        PatchViewGrids.Instance.PatchedFixturesGrid.PreviewMouseUp += DataGrid_PreviewMouseUp;
                    }
                }
            }
        }

        /// <summary>
        /// The setter is protected and runs only on a real change. Assigning null detaches the five
        /// handlers but leaves any earlier FixtureType entry in filters as it was.
        /// </summary>
        public FixtureController Fixtures
        {
            get
            {
                return fixtures;
            }

            protected set
            {
                if (fixtures != value)
                {
                    if (fixtures != null)
                    {
                        fixtures.FixturesPatched -= fixtures_FixturesPatched;
                        fixtures.FixtureDeleted -= fixtures_FixtureDeleted;
                        fixtures.FixtureRepatched -= fixtures_FixtureRepatched;
                        fixtures.FixtureExchanged -= fixtures_FixtureExchanged;
                        fixtures.FixtureContaminated -= fixtures_FixtureContaminated;
                    }

                    fixtures = value;

                    if (fixtures != null)
                    {
                        fixtures.FixturesPatched += fixtures_FixturesPatched;
                        fixtures.FixtureDeleted += fixtures_FixtureDeleted;
                        fixtures.FixtureRepatched += fixtures_FixtureRepatched;
                        fixtures.FixtureExchanged += fixtures_FixtureExchanged;
                        fixtures.FixtureContaminated += fixtures_FixtureContaminated;
                        // One new FixtureTypeFilter, built on the new controller, is stored both
                        // in the field and under the "FixtureType" key. The previous filter object
                        // is replaced, not reused.
                        filters["FixtureType"] = FixtureTypeFilter = new PatchDisplay.FixtureTypeFilter(fixtures);
                        // Lines are built before the refresh is queued, so they already exist when
                        // UpdateFixturesCallback later runs.
                        BuildLines();
                        workQueue.UniqueInvoke(1, UpdateFixturesCallback);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other controller setters, no events are subscribed here. A non-null
        /// controller only queues the shared fixture refresh.
        /// </summary>
        public RdmController Rdm
        {
            get
            {
                return rdm;
            }

            protected set
            {
                if (rdm != value)
                {
                    rdm = value;

                    if (rdm != null)
                    {
                        workQueue.UniqueInvoke(1, UpdateFixturesCallback);
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the control is in edit mode.
        /// </summary>
        private static readonly DependencyPropertyKey IsEditingPropertyKey;

        /// <summary>
        /// Public read-only registration. Writes go through IsEditingPropertyKey, which is why the
        /// IsEditing setter below is private.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty;

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            private set { SetValue(IsEditingPropertyKey, value); }
        }

        /// <summary>
        /// Static change callback that forwards to the instance overload. It uses a direct cast to
        /// PatchView, so it assumes the property is only set on that type.
        /// </summary>
        private static void OnIsEditingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((PatchView)sender).OnIsEditingChanged(args);
        }

        /// <summary>
        /// Nothing happens when no grid is attached. Turning editing on first moves the current
        /// cell, then checks IsEditValid. Because of the short-circuit, BeginEdit is not called on
        /// the grid when the check fails, and any failure ends the edit with false. Turning editing
        /// off always calls EndEdit(false).
        /// </summary>
        private void OnIsEditingChanged(DependencyPropertyChangedEventArgs args)
        {
            if (DataGrid != null && args.NewValue is bool)
            {
                if ((bool)args.NewValue)
                {
                    // This tells us where we will start editing.
                    this.UpdateCurrentCell();

                    // Could not 'begin edit' on the current cell - exit.
                    if (!this.IsEditValid() || !DataGrid.BeginEdit())
                    {
                        this.EndEdit(false);
                    }
                }
                else
                {
                    this.EndEdit(false);
                }
            }
        }

        /// <summary>
        /// Showing cells removes the "CellsFilter" entry. Hiding them installs a new
        /// PatchViewCellsFilter under that key. Setting the current value again does nothing.
        /// </summary>
        private bool ShowCells
        {
            get
            {
                return this.showCells;
            }

            set
            {
                if (value != this.showCells)
                {
                    this.showCells = value;
                    if (this.showCells)
                    {
                        this.filters.Remove("CellsFilter");
                    }
                    else
                    {
                        this.filters["CellsFilter"] = new PatchViewCellsFilter();
                    }

                    // Filter runs later at Background priority rather than inside the setter, so
                    // dispatcher work of higher priority that is already waiting runs first.
                    Dispatcher.BeginInvoke(new VoidHandler(this.Filter), System.Windows.Threading.DispatcherPriority.Background, null);
                }
            }
        }

        public static readonly DependencyProperty SelectedBehaviourFilterIdProperty;

        /// <summary>
        /// The value is the SelectedBehaviourFilter enum. Its change callback keeps the
        /// "FixtureBehaviour" entry in filters in step with it.
        /// </summary>
        public SelectedBehaviourFilter SelectedBehaviourFilter
        {
            get { return (SelectedBehaviourFilter)GetValue(SelectedBehaviourFilterIdProperty); }
            set { SetValue(SelectedBehaviourFilterIdProperty, value); }
        }

        /// <summary>
        /// Uses a type pattern, so a sender that is not a PatchView is ignored instead of throwing.
        /// </summary>
        private static void OnSelectedBehaviourFilterIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is PatchView patchView)
            {
                patchView.OnSelectedBehaviourFilterIdChanged(args);
            }
        }

        /// <summary>
        /// A null new value is ignored. Any exception while switching filters is logged as an error
        /// and not rethrown, so a bad value leaves the previous filter state in place.
        /// </summary>
        private void OnSelectedBehaviourFilterIdChanged(DependencyPropertyChangedEventArgs args)
        {
            try
            {
                if (args.NewValue != null)
                {
                    SelectedBehaviourFilter selectedFilter = (SelectedBehaviourFilter)args.NewValue;
                    // The shared fixtureBehaviourFilter receives the new choice before the
                    // dictionary is touched, so an entry that is already present sees the new
                    // value at once.
                    fixtureBehaviourFilter.FixtureBehaviourSelectedFilter = selectedFilter;

                    // All removes the entry, which means no behaviour test is applied. For
                    // example, choosing AnyAttributeBehaviourChanged puts fixtureBehaviourFilter
                    // back under "FixtureBehaviour".
                    if (selectedFilter == SelectedBehaviourFilter.All)
                    {
                        filters.Remove("FixtureBehaviour");
                    }
                    else
                    {
                        filters["FixtureBehaviour"] = fixtureBehaviourFilter;
                    }

                    // As with ShowCells, filtering is deferred to Background priority.
                    Dispatcher.BeginInvoke(new VoidHandler(() => { this.Filter(); }), System.Windows.Threading.DispatcherPriority.Background, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        #region PatchTabs

        public static readonly DependencyProperty FixtureBehaviourFilterButtonsProperty;

        /// <summary>
        /// Bound to SetSelectedBehaviourFilterExecuted in InitialiseFixtureBehaviourFilters. The
        /// command parameter must hold a SelectedBehaviourFilter value.
        /// </summary>
        public static RoutedUICommand SetSelectedBehaviourFilter;

        public ObservableCollection<FilterButtonViewModel> FixtureBehaviourFilterButtons
        {
            get { return (ObservableCollection<FilterButtonViewModel>)GetValue(FixtureBehaviourFilterButtonsProperty); }
            set { SetValue(FixtureBehaviourFilterButtonsProperty, value); }
        }

        /// <summary>
        /// A null event or parameter is ignored. The enum value is cast to int and used as an index
        /// into FixtureBehaviourFilterButtons, so button order must match enum order: All at 0 and
        /// AnyAttributeBehaviourChanged at 1.
        /// </summary>
        private void SetSelectedBehaviourFilterExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e != null && e.Parameter != null)
            {
                // Setting the property fires OnSelectedBehaviourFilterIdChanged, which updates the
                // filters before the buttons are highlighted.
                this.SelectedBehaviourFilter = (SelectedBehaviourFilter)e.Parameter;

                // Every button is cleared first, so exactly one button ends up selected.
                foreach (var button in this.FixtureBehaviourFilterButtons)
                {
                    button.IsSelected = false;
                }

                this.FixtureBehaviourFilterButtons[(int)this.SelectedBehaviourFilter].IsSelected = true;
            }
        }

        /// <summary>
        /// Builds the two tab buttons in enum order, highlights the first one (All), and adds the
        /// command binding that handles clicks on them.
        /// </summary>
        private void InitialiseFixtureBehaviourFilters()
        {
            this.FixtureBehaviourFilterButtons = new ObservableCollection<FilterButtonViewModel>()
            {
                new FilterButtonViewModel() { Id = "Show_All_Fixtures", Label = "All Fixtures", Tag = SelectedBehaviourFilter.All },
                new FilterButtonViewModel() { Id = "Fixtures_with_behaviour_changed", Label = "Modified Fixtures", Tag = SelectedBehaviourFilter.AnyAttributeBehaviourChanged },
            };

            this.FixtureBehaviourFilterButtons[0].IsSelected = true;
            this.CommandBindings.Add(new CommandBinding(SetSelectedBehaviourFilter, SetSelectedBehaviourFilterExecuted));
        }

        /// <summary>
        /// Only the highlight is reset to the first button. SelectedBehaviourFilter and the filters
        /// dictionary are not changed here.
        /// </summary>
        private void ResetFixtureBehaviourFilters()
        {
            foreach (var button in this.FixtureBehaviourFilterButtons)
            {
                button.IsSelected = false;
            }

            this.FixtureBehaviourFilterButtons[0].IsSelected = true;
        }

        #endregion

        public bool RowSelectionMode
        {
            get
            {
                return rowSelectionMode;
            }

            // The new value is stored before SelectedColumn is reset, so code that reacts to
            // SelectedColumn already sees the new mode.
            set
            {
                if (rowSelectionMode != value)
                {
                    rowSelectionMode = value;
                    if (rowSelectionMode)
                    {
                        SelectedColumn = -1;
                    }
                }
            }
        }

        public bool ColumnSelectionMode
        {
            get
            {
                return columnSelectionMode;
            }

            // Same rule as RowSelectionMode: turning the mode on resets SelectedColumn to -1.
            set
            {
                if (value != columnSelectionMode)
                {
                    columnSelectionMode = value;
                    if (columnSelectionMode)
                    {
                        SelectedColumn = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Used to determine how to filter the items.
        /// </summary>
        public Columns SortColumn
        {
            get
            {
                return sortColumn;
            }

            // Filter runs synchronously here, not through the dispatcher as in ShowCells.
            set
            {
                if (value != sortColumn)
                {
                    sortColumn = value;
                    Filter();
                }
            }
        }

        /// <summary>
        /// Currently selected rows as apposed to current view rows.
        /// </summary>
        private IEnumerable<Handle> SelectedFixtures
        {
            get
            {
                // Get the fixture objects for the current selection.
                return selectedFixtures;
            }

            // The same reference is ignored. Otherwise SetSelection runs with
            // SelectionSource.Handles only when the contents differ. Example: a new list holding
            // the same handles in the same order is skipped, while a change from null to an empty
            // list counts as a change.
            set
            {
                if (!ReferenceEquals(selectedFixtures, value))
                {
                    // Only set the value if it has changed.
                    if (selectedFixtures == null || value == null || !selectedFixtures.SequenceEqual(value))
                    {
                        // The field is stored before SetSelection, so that call reads the new
                        // selection.
                        selectedFixtures = value;
                        SetSelection(selectedFixtures, SelectionSource.Handles);
                    }
                }
            }
        }

        /// <summary>
        /// Holds the currently selected cell so we can push up changes for editing 
        /// etc.
        /// </summary>
        private FixturePatchViewModel ContextFixture
        {
            get
            {
                return contextFixture;
            }

            // Only a different instance triggers UpdateCurrentCell, which also runs when the value
            // becomes null.
            set
            {
                if (!ReferenceEquals(value, contextFixture))
                {
                    contextFixture = value;
                    this.UpdateCurrentCell();
                }
            }
        }

        #region dmx line properties

        /// <summary>
        /// The cell currently being edited and its text box.
        /// </summary>
        private DataGridCell editingCell = null;
        private TextBox editingTextBox = null;

        public static readonly DependencyProperty SelectedDmxLineProperty;

        private bool lineUpdatedFromMenu;

        #endregion

        /// <summary>
        /// Readonly delegates can only be assigned in a constructor. The same
        /// UpdateFixturesCallback instance is passed with key 1 from every event handler and
        /// controller setter above.
        /// </summary>
        private readonly VoidHandler UpdateFixturesCallback;
        /// <summary>
        /// Takes a handle/address pair together with the row view model it applies to.
        /// </summary>
        private readonly Action<HandleAddressPair, FixturePatchViewModel> UpdateFixtureCallback;

        #region Collection Source

        /// <summary>
        /// Determines if parked fixtures are visible in the patch list.
        /// </summary>
        private bool showParked;

        public static readonly DependencyProperty FixtureTypesProperty;

        public static readonly DependencyProperty SelectedFixtureTypeIdProperty;

        public static readonly DependencyProperty PatchedFixturesProperty;

        public static readonly DependencyProperty FilteredFixturesProperty;

        public static readonly DependencyProperty AvailableDmxLinesProperty;

        #endregion

        #region Selected Column

        public static readonly DependencyProperty DisplayColumnProperty;

        /// <summary>
        /// Both selection mode setters write -1 to this property when a mode is turned on.
        /// </summary>
        public static readonly DependencyProperty SelectedColumnProperty;
        #endregion

        public static readonly DependencyProperty EditErrorProperty;

        public static readonly DependencyProperty ViewModeProperty;

        /// <summary>
        /// Static command, declared without readonly like the other commands in this class.
        /// </summary>
        public static RoutedUICommand SelectTab;

        public static readonly DependencyProperty ContextDmxRangeProperty;

        public static readonly DependencyProperty CurrentDmxLineUseageProperty;

        public static readonly DependencyProperty FilterTextProperty;

        public static readonly DependencyProperty IsFilterEditingProperty;

        public static readonly DependencyProperty PersonalitiesLoadedProperty;

        /// <summary>
        /// Indicates that the rdm devices have been loaded so we can start to enable edit timers
        /// </summary>
        public static readonly DependencyProperty RdmLoadedProperty;
        /// <summary>
        /// array of make/model types of top level personalties types for fast lookup
        /// </summary>
        public static readonly DependencyProperty FixturePersonalityTypesProperty;

        /// <summary>
        /// true if we have to select the same fixture type, else the user will have to select from the drop downs
        /// </summary>
        public static readonly DependencyProperty FixedMakeProperty;

        /// <summary>
        /// true if we have to select the same fixture type, else the user will have to select from the drop downs
        /// </summary>
        public static readonly DependencyProperty FixedModelProperty;

        public static readonly DependencyProperty RdmFixturesProperty;

        public static readonly DependencyProperty FilteredRdmFixturesProperty;

        /// <summary>
        /// keep tracck of the edit column
        /// </summary>
        private Columns rdmEditMode = Columns.Required;

        #region Edit Mode

        /// <summary>
        /// Determines if the control is in edit mode.
        /// </summary>
        public static readonly DependencyProperty InEditModeProperty;

        /// <summary>
        /// Determines if edit changes have been made.
        /// </summary>
        public static readonly DependencyProperty UnsavedChangesProperty;

        /// <summary>
        /// Determines if the control is in range edit mode.
        /// </summary>
        public static readonly DependencyProperty InRangeEditModeProperty;

        #endregion

        #region exchange

        /// <summary>
        /// determines if the control is in exchange mode making exchanges
        /// </summary>
        public static readonly DependencyProperty ExchangeSortModeProperty;

        /// <summary>
        /// the set of dotted lines connecting items in the list box
        /// </summary>
        public static readonly DependencyProperty ConnectionLinesProperty;
        #endregion

        #region new exchange properties

        /// <summary>
        /// to keep track of the source fixture if selected by dblclick
        /// </summary>
        private int currentDestFixId;

        /// <summary>
        /// from here we exchange our fixtures (give me)
        /// </summary>
        public static readonly DependencyProperty SourceFixtureNameProperty;

        /// <summary>
        /// to here we exchange our fixtures (give to)
        /// </summary>
        public static readonly DependencyProperty DestinationFixtureNameProperty;

        /// <summary>
        /// provides an lists of collected fixtures that can act as both a source or destination of fixtures to be exchanges
        /// </summary>
        public static readonly DependencyProperty SourceFixturesProperty;

        /// <summary>
        /// fixture function parameters for a selected fixture in the source box, or we might want to select the destination function from these lists
        /// </summary>
        public static readonly DependencyProperty SourceFunctionsProperty;

        /// <summary>
        /// a pointer to the destination function name
        /// </summary>
        public static readonly DependencyProperty DestinationFunctionsProperty;


        /// <summary>
        /// fixture function parameters for a selected fixture in the source box
        /// </summary>
        public static readonly DependencyProperty SourceControlsProperty;

        /// <summary>
        /// a pointer to the destination function name
        /// </summary>
        public static readonly DependencyProperty DestinationControlsProperty;

        /// <summary>
        /// Exchange view parts kept as fields. Source and destination each have a fixture list box,
        /// a functions list box and a controls grid.
        /// </summary>
        private QuickerDataGrid sourceControlsGrid;

        private ListBox sourceFunctionsListBox;

        private QuickerDataGrid destinationControlsGrid;

        private ListBox destinationFunctionsListBox;

        private ListBox sourceFixtureListBox;

        private ListBox destinationFixtureListBox;

        /// <summary>
        /// the internal object that sets up the exchange operation from the source to the destination fixture
        /// </summary>
        private FixtureExchangeController exchangeController;

        #endregion

        #region command bindings

        /// <summary>
        /// Static commands for the edit workflow: cancel, apply, editing ranges and resetting to
        /// default.
        /// </summary>
        public static RoutedUICommand CancelEdit;
        public static RoutedUICommand ApplyEdit;
        public static RoutedUICommand EditRanges;
        public static RoutedUICommand ResetToDefault;

        #endregion

        #region fixture values branching

        public static readonly DependencyProperty SelectedCurvesColumnProperty;

        /// <summary>
        /// Presenter for the curves content, kept as a field so it can be reached later.
        /// </summary>
        private ContentPresenter curvesPresenter;
        #endregion
        /// <summary>
        /// Starts on Curve, so curve behaviour is the one shown first.
        /// </summary>
        private AttributeBehaviours visibleBehaviour = AttributeBehaviours.Curve;

        #endregion

    }
}
