/*
 * Sets up a touch-screen patch view control and connects it to its controllers. The static
 * constructor registers the dependency properties, routed commands, default style key and a
 * class-wide selection handler. The instance constructor registers the action-provider events,
 * adds the DMX-line filter, creates every bound collection and wires the routed handlers and
 * command bindings. OnApplyTemplate resolves the named template parts, and OnPropertiesChanged
 * reads the controllers from Properties on the dispatcher thread and runs the first Filter pass.
 * Dispose tears down the same collections and references.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Menus;
using Weltezo.Shell;
using Weltezo.Acw.Titan;
using Weltezo.Acw;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Menus.Triggers;
using Weltezo.Titan.Controllers;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Touch.Controls.PatchDisplay;
using System.Windows.Threading;
using Weltezo.Personality;
using System.Collections.ObjectModel;
using Weltezo.Screens.Touch.Controls.ExchangeDisplay;
using System.Text.RegularExpressions;

namespace Weltezo.Screens.Touch.Controls
{
	public partial class PatchView : SkinableScreenControl, IPatchViewFilter
	{
		private bool showCells = true;

		private List<FixturePatchViewModel> SelectedItems = new List<FixturePatchViewModel>();

		/// <summary>
		/// Starts true so that the first OnPropertiesChanged with a non-null Properties calls
		/// Filter exactly once and clears the flag. Later property updates do not refilter through
		/// that path.
		/// </summary>
		private bool disableFilter = true;

		/// <summary>
		/// Named filter set. The constructor stores the UniverseFilter instance below under the key
		/// "DMXLine", so that entry and this field refer to one object.
		/// </summary>
		private Dictionary<string, IPatchViewFilter> filters = new Dictionary<string, IPatchViewFilter>();

		private UniverseFilter UniverseFilter = new UniverseFilter();

		private FixtureBehaviourFilter fixtureBehaviourFilter = new FixtureBehaviourFilter();

		/// <summary>
		/// The constructor subscribes to this queue's UnhandledException event through a cast to
		/// WorkQueue&lt;InvokeQueueItem&lt;int&gt;&gt;. An exception thrown by queued work is
		/// reported to workQueue_UnhandledException rather than escaping.
		/// </summary>
		private InvokeQueue workQueue = new InvokeQueue();

		/// <summary>
		/// Created at field initialisation because the instance constructor calls
		/// RegisterInterfaces, which uses Provider before any other setup runs. It is the backing
		/// store for Provider.
		/// </summary>
		protected ActionProvider actionProvider = new ActionProvider();

		private DmxAssignment currentDmxAssignment = new DmxAssignment(0, 0);

		private int updatedDmxLine = -2;

		private List<Regex> LiveSearchFilters = new List<Regex>();

		private IComparer<AcwExchangeControlInformation> controlCompare = new ControlDmxOffsetComparer();

		/// <summary>
		/// Orders controls by Name using string.CompareTo, which is a culture-sensitive comparison.
		/// The left item's Name must be non-null or the comparison throws NullReferenceException.
		/// </summary>
		private IComparer<AcwExchangeControlInformation> controlNameComparer = Comparer<AcwExchangeControlInformation>.Create((AcwExchangeControlInformation left, AcwExchangeControlInformation right) => left.Name.CompareTo(right.Name));

		/// <summary>
		/// Fixed palette of ten colours. Any code indexing it must keep the index within 0–9, for
		/// example by taking a type number modulo 10, or it throws IndexOutOfRangeException.
		/// </summary>
		private AcwColour[] TypeColours = new AcwColour[]
		{
			new AcwColour(255, 225, 15, 0),
			new AcwColour(255, 234, 80, 0),
			new AcwColour(255, 197, 127, 0),
			new AcwColour(255, 185, 178, 0),
			new AcwColour(255, 91, 172, 18),
			new AcwColour(255, 16, 193, 74),
			new AcwColour(255, 16, 193, 158),
			new AcwColour(255, 30, 99, 179),
			new AcwColour(255, 136, 54, 249),
			new AcwColour(255, 177, 0, 154)
		};

		private bool allowMappingEdit = true;

		private KeyValuePair<int, bool> lastSelectedControl = new KeyValuePair<int, bool>(0, true);

		private KeyValuePair<int, int> lastSelectedFunction = new KeyValuePair<int, int>(-1, -1);

		private AttributeBehaviourCellConverter behaviourCellConverter = new AttributeBehaviourCellConverter();

		private List<DataGridTextColumn> attributeColumns = new List<DataGridTextColumn>();

		static PatchView()
		{
			IsEditingPropertyKey = DependencyProperty.RegisterReadOnly("IsEditing", typeof(bool), typeof(PatchView), new UIPropertyMetadata(false, OnIsEditingChanged));
			IsEditingProperty = PatchView.IsEditingPropertyKey.DependencyProperty;
			SelectedBehaviourFilterIdProperty = DependencyProperty.Register("SelectedBehaviourFilterId", typeof(SelectedBehaviourFilter), typeof(PatchView), new UIPropertyMetadata(SelectedBehaviourFilter.All, OnSelectedBehaviourFilterIdChanged));
			FixtureBehaviourFilterButtonsProperty = DependencyProperty.Register("FixtureBehaviourFilterButtons", typeof(ObservableCollection<FilterButtonViewModel>), typeof(PatchView), new PropertyMetadata(null));
			SetSelectedBehaviourFilter = new RoutedUICommand("Set Selected Behaviour Filter", "SetSelectedBehaviourFilter", typeof(PatchView));
			SelectedDmxLineProperty = DependencyProperty.Register("SelectedDmxLine", typeof(int), typeof(PatchView), new UIPropertyMetadata(0, OnSelectedDmxLineChanged));
			FixtureTypesProperty = DependencyProperty.Register("FixtureTypes", typeof(ObservableCollection<FixtureTypeViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			SelectedFixtureTypeIdProperty = DependencyProperty.Register("SelectedFixtureTypeId", typeof(int), typeof(PatchView), new UIPropertyMetadata(0, OnSelectedFixtureTypeIdChanged));
			PatchedFixturesProperty = DependencyProperty.Register("PatchedFixtures", typeof(ObservableCollection<FixturePatchViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			FilteredFixturesProperty = DependencyProperty.Register("FilteredFixtures", typeof(ObservableCollection<FixturePatchViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			AvailableDmxLinesProperty = DependencyProperty.Register("AvailableDmxLines", typeof(ObservableCollection<FixturesOnLineViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			// DisplayColumn is registered as an attached property, so other elements such as grid
			// columns can carry a Columns value that this control reads. Its default is
			// Columns.None.
			DisplayColumnProperty = DependencyProperty.RegisterAttached("DisplayColumn", typeof(Columns), typeof(PatchView), new UIPropertyMetadata(Columns.None));
			SelectedColumnProperty = DependencyProperty.Register("SelectedColumn", typeof(int), typeof(PatchView), new UIPropertyMetadata(0, OnSelectedColumnChanged));
			EditErrorProperty = DependencyProperty.Register("EditError", typeof(bool), typeof(PatchView), new UIPropertyMetadata(false));
			ViewModeProperty = DependencyProperty.Register("ViewMode", typeof(PatchViewMode), typeof(PatchView), new UIPropertyMetadata(PatchViewMode.PatchedFixturesGrid, OnViewModeChanged));
			SelectTab = new RoutedUICommand("Select View", "SelectTab", typeof(PatchView));
			ContextDmxRangeProperty = DependencyProperty.Register("ContextDmxRange", typeof(DmxRangeViewModel), typeof(PatchView), new UIPropertyMetadata(null));
			CurrentDmxLineUseageProperty = DependencyProperty.Register("CurrentDmxLineUseage", typeof(ObservableCollection<DmxRangeViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			// FilterText, FixedMake and FixedModel all share the FilterChanged callback, so
			// changing any one of the three runs the same filtering path.
			FilterTextProperty = DependencyProperty.Register("FilterText", typeof(string), typeof(PatchView), new UIPropertyMetadata(string.Empty, FilterChanged));
			IsFilterEditingProperty = DependencyProperty.Register("IsFilterEditing", typeof(bool), typeof(PatchView), new UIPropertyMetadata(false));
			PersonalitiesLoadedProperty = DependencyProperty.Register("PersonalitiesLoaded", typeof(bool), typeof(PatchView), new UIPropertyMetadata(false));
			RdmLoadedProperty = DependencyProperty.Register("RdmLoaded", typeof(bool), typeof(PatchView), new UIPropertyMetadata(false));
			FixturePersonalityTypesProperty = DependencyProperty.Register("FixturePersonalityTypes", typeof(ObservableCollection<FixturePersonalityTypeViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			FixedMakeProperty = DependencyProperty.Register("FixedMake", typeof(string), typeof(PatchView), new UIPropertyMetadata(string.Empty, FilterChanged));
			FixedModelProperty = DependencyProperty.Register("FixedModel", typeof(string), typeof(PatchView), new UIPropertyMetadata(string.Empty, FilterChanged));
			RdmFixturesProperty = DependencyProperty.Register("RdmFixtures", typeof(ObservableCollection<RdmFixtureViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			FilteredRdmFixturesProperty = DependencyProperty.Register("FilteredRdmFixtures", typeof(ObservableCollection<RdmFixtureViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			InEditModeProperty = DependencyProperty.Register("InEditMode", typeof(bool), typeof(PatchView), new UIPropertyMetadata(false));
			UnsavedChangesProperty = DependencyProperty.Register("UnsavedChanges", typeof(bool), typeof(PatchView), new UIPropertyMetadata(false));
			InRangeEditModeProperty = DependencyProperty.Register("InRangeEditMode", typeof(bool), typeof(PatchView), new UIPropertyMetadata(false));
			ExchangeSortModeProperty = DependencyProperty.Register("ExchangeSortMode", typeof(FixtureExchangeSortMode), typeof(PatchView), new UIPropertyMetadata(FixtureExchangeSortMode.Channel));
			ConnectionLinesProperty = DependencyProperty.Register("ConnectionLines", typeof(ObservableCollection<ExchangeConnectionViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			SourceFixtureNameProperty = DependencyProperty.Register("SourceFixtureName", typeof(string), typeof(PatchView), new UIPropertyMetadata(string.Empty));
			DestinationFixtureNameProperty = DependencyProperty.Register("DestinationFixtureName", typeof(string), typeof(PatchView), new UIPropertyMetadata(string.Empty));
			SourceFixturesProperty = DependencyProperty.Register("SourceFixtures", typeof(ObservableCollection<ExchangeSourceViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			SourceFunctionsProperty = DependencyProperty.Register("SourceFunctions", typeof(ObservableCollection<ExchangeFunctionViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			DestinationFunctionsProperty = DependencyProperty.Register("DestinationFunctions", typeof(ObservableCollection<ExchangeDestinationFunctionViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			SourceControlsProperty = DependencyProperty.Register("SourceControls", typeof(ObservableCollection<ExchangeControlViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			DestinationControlsProperty = DependencyProperty.Register("DestinationControls", typeof(ObservableCollection<ExchangeControlViewModel>), typeof(PatchView), new UIPropertyMetadata(null));
			CancelEdit = new RoutedUICommand("Cancel", "CancelEdit", typeof(PatchView));
			ApplyEdit = new RoutedUICommand("Apply", "ApplyEdit", typeof(PatchView));
			EditRanges = new RoutedUICommand("EditRanges", "EditRanges", typeof(PatchView));
			ResetToDefault = new RoutedUICommand("ResetToDefault", "ResetToDefault", typeof(PatchView));
			SelectedCurvesColumnProperty = DependencyProperty.Register("SelectedCurvesColumn", typeof(int), typeof(PatchView), new UIPropertyMetadata(0, OnSelectedCurvesColumnChanged));
			// Overrides the default style key so WPF looks up this control's template by the
			// PatchView type. OnApplyTemplate depends on that template supplying the named parts.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PatchView), new FrameworkPropertyMetadata(typeof(PatchView)));
			// The class handler runs for every PatchView before instance handlers. With the
			// instance SelectionChanged handler added in the constructor, a single selection
			// change reaches both OnListBoxSelectionChanged and OnDataGridSelectionChanged.
			EventManager.RegisterClassHandler(typeof(PatchView), Selector.SelectionChangedEvent, new RoutedEventHandler(OnListBoxSelectionChanged));
		}

		public PatchView()
		{
			// Must run first, because it registers the actions and event names that later handlers
			// raise through Provider.
			RegisterInterfaces();
			filters["DMXLine"] = UniverseFilter;
			InitialiseFixtureBehaviourFilters();
			// Sets local values equal to the registered defaults, so both flags start explicitly
			// false on every instance.
			PersonalitiesLoaded = false;
			RdmLoaded = false;
			// Update callbacks point at this instance's UpdateFixtures and UpdateFixture methods.
			UpdateFixturesCallback = UpdateFixtures;
			UpdateFixtureCallback = UpdateFixture;
			// Every bound collection gets an empty instance up front. This gives bindings a
			// non-null source before any controller data arrives, and lets Dispose call
			// DisposeAndClear on the collections without null checks.
			CurrentDmxLineUseage = new ObservableCollection<DmxRangeViewModel>();
			FixturePersonalityTypes = new ObservableCollection<FixturePersonalityTypeViewModel>();
			RdmFixtures = new ObservableCollection<RdmFixtureViewModel>();
			FixtureTypes = new ObservableCollection<FixtureTypeViewModel>();
			PatchedFixtures = new ObservableCollection<FixturePatchViewModel>();
			AvailableDmxLines = new ObservableCollection<FixturesOnLineViewModel>();
			ConnectionLines = new ObservableCollection<ExchangeConnectionViewModel>();
			SourceFixtures = new ObservableCollection<ExchangeSourceViewModel>();
			SourceFunctions = new ObservableCollection<ExchangeFunctionViewModel>();
			DestinationFunctions = new ObservableCollection<ExchangeDestinationFunctionViewModel>();
			SourceControls = new ObservableCollection<ExchangeControlViewModel>();
			DestinationControls = new ObservableCollection<ExchangeControlViewModel>();
			AddHandler(Weltezo.General.WpfControlLibrary.ZoomBar.ZoomBarButton.ClickEvent, new RoutedEventHandler(OnDmxBarButtonPress));
			// Registered as an instance handler in addition to the class handler from the static
			// constructor, so both run on each SelectionChanged that bubbles up to this control.
			AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnDataGridSelectionChanged));
			AddHandler(UIElement.MouseLeftButtonUpEvent, new RoutedEventHandler(OnDataGridMouseLeftButtonUp));
			AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
			// handledEventsToo is true for mouse down and mouse up. OnButtonDown and OnButtonUp
			// therefore still receive presses that a child control, such as a button, has already
			// marked as handled.
			AddHandler(UIElement.MouseDownEvent, new RoutedEventHandler(OnButtonDown), true);
			AddHandler(UIElement.MouseUpEvent, new RoutedEventHandler(OnButtonUp), true);
			CommandBindings.Add(new CommandBinding(PatchView.SelectTab, SelectTabExecuted));
			((WorkQueue<InvokeQueueItem<int>>)workQueue).UnhandledException += new UnhandledExceptionEventHandler(workQueue_UnhandledException);
			// Each routed command declared in the static constructor is bound here to its Executed
			// handler. None of these bindings has a CanExecute handler, so the commands are always
			// executable.
			CommandBindings.Add(new CommandBinding(PatchView.CancelEdit, CancelExecuted));
			CommandBindings.Add(new CommandBinding(PatchView.ApplyEdit, ApplyExecuted));
			CommandBindings.Add(new CommandBinding(PatchView.EditRanges, EditRangesExecuted));
			CommandBindings.Add(new CommandBinding(PatchView.ResetToDefault, ResetToDefaultExecuted));
		}

		public override void OnApplyTemplate()
		{
			try
			{
				base.OnApplyTemplate();
				// FindName with "as" leaves a field null when a part is missing or has another
				// type. Later code using these parts must tolerate null.
				DataGrid = (base.Template.FindName("FixtureGrid", this) as QuickerDataGrid);
				RdmGrid = (base.Template.FindName("RdmGrid", this) as QuickerDataGrid);
				DmxRangeInfoPopUp = (base.Template.FindName("PART_InfoPopUp", this) as Popup);
				PersonalitiesGrid = (base.Template.FindName("PART_PersonalityGrid", this) as QuickerDataGrid);
				SourceControlsGrid = (base.Template.FindName("PART_SourceControlsGrid", this) as QuickerDataGrid);
				SourceFunctionsListBox = (base.Template.FindName("PART_SourceFunctionsListBox", this) as ListBox);
				DestinationControlsGrid = (base.Template.FindName("PART_DestinationControlsGrid", this) as QuickerDataGrid);
				DestinationFunctionsListBox = (base.Template.FindName("PART_DestinationFunctionsListBox", this) as ListBox);
				SourceFixtureListBox = (base.Template.FindName("PART_SourceFixtureTypesListBox", this) as ListBox);
				DestinationFixtureListBox = (base.Template.FindName("PART_FixtureTypesListBox", this) as ListBox);
				// Shared singleton that is initialised again each time the template is applied,
				// for example on a skin change.
				PatchViewGrids.Instance.InitGrids();
				// This part uses a direct cast, so a "curvesPresenter" element of another type
				// throws InvalidCastException, which the catch logs. Any exception earlier in the
				// block also leaves CurvesPresenter unset.
				CurvesPresenter = (System.Windows.Controls.ContentPresenter)base.Template.FindName("curvesPresenter", this);
			}
			catch (Exception exception)
			{
				// Exceptions are logged rather than rethrown, so a broken template leaves the
				// control partly wired instead of failing to load.
				ExceptionManager.LogException(exception, TraceEventType.Error);
			}
		}

		private void curvesPresenter_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Rebuilds the curves grid columns once the presenter has loaded, when its content is
			// available.
			UpdateCurvesGridColumns();
		}

		/// <summary>
		/// Collections are emptied with DisposeAndClear while they are still referenced, so each
		/// view model is disposed before the property is set to null. base.Dispose runs last, after
		/// all of this class's state has been released.
		/// </summary>
		public override void Dispose()
		{
			Handles = null;
			RdmGrid = null;
			((ICollection<ExchangeFunctionViewModel>)SourceFunctions).DisposeAndClear();
			((ICollection<ExchangeControlViewModel>)SourceControls).DisposeAndClear();
			((ICollection<ExchangeDestinationFunctionViewModel>)DestinationFunctions).DisposeAndClear();
			((ICollection<ExchangeControlViewModel>)DestinationControls).DisposeAndClear();
			((ICollection<ExchangeConnectionViewModel>)ConnectionLines).DisposeAndClear();
			((ICollection<ExchangeSourceViewModel>)SourceFixtures).DisposeAndClear();
			((ICollection<FixturePersonalityTypeViewModel>)FixturePersonalityTypes).DisposeAndClear();
			// Goes through the Provider setter, which disposes the current ActionProvider before
			// storing null.
			Provider = null;
			Fixtures = null;
			DataGrid = null;
			CurvesDataGrid = null;
			SourceControlsGrid = null;
			SourceFunctionsListBox = null;
			SourceFixtureListBox = null;
			DestinationFixtureListBox = null;
			CurvesPresenter = null;
			CurvesDataGrid = null;
			ExchangeController = null;
			DestinationControlsGrid = null;
			DestinationFunctionsListBox = null;
			((ICollection<FixturePatchViewModel>)PatchedFixtures).DisposeAndClear();
			FilteredFixtures = null;
			PatchedFixtures = null;
			FixturePersonalityTypes = null;
			base.Dispose();
		}

		/// <summary>
		/// The setter disposes the previous provider before replacing it. Assigning the same
		/// instance again would dispose the provider that stays stored, and after null is assigned
		/// any Provider call throws.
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

		private string GetColumnEvent(Columns column)
		{
			// Builds the event name from the column kind. A button column named X gives
			// "PatchViewControl.Select.X" and an editable column gives "PatchViewControl.Edit.X",
			// with the enum value formatted through ToString.
			return string.Format("PatchViewControl.{0}.{1}", IsColumnButton(column) ? "Select" : "Edit", column);
		}

		public void RegisterInterfaces()
		{
			// Registers this control's actions under the "PatchViewControl" prefix, which every
			// event name below also uses.
			Provider.RegisterActions(this, "PatchViewControl");
			Provider.TryRegisterEvent("PatchViewControl.SetDmxLine");
			Provider.TryRegisterEvent("PatchViewControl.SetFixtureType");
			Provider.TryRegisterEvent("PatchViewControl.FixturesSelected");
			Provider.TryRegisterEvent("PatchViewControl.DimmersSelected");
			Provider.TryRegisterEvent("PatchViewControl.PreviewFixturesSelected");
			Provider.TryRegisterEvent("PatchViewControl.PreviewDimmersSelected");
			Provider.TryRegisterEvent("PatchViewControl.DmxAddressSelected");
			Provider.TryRegisterEvent("PatchViewControl.DmxLineUpdated");
			Provider.TryRegisterEvent("PatchViewControl.PersonalitySelected");
			// Walks every Columns value and registers events only for editable or button columns.
			// The names come from GetColumnEvent, so they match the ones raised for those columns
			// elsewhere.
			foreach (Columns value in Enum.GetValues(typeof(Columns)))
			{
				if (IsColumnEditable(value) || IsColumnButton(value))
				{
					Provider.TryRegisterEvent(GetColumnEvent(value));
				}
			}
			Provider.TryRegisterEvent("PatchViewControl.RdmIdentifySelected");
			Provider.TryRegisterEvent("PatchViewControl.ColumnSelected");
			Provider.TryRegisterEvent("PatchViewControl.FilterSelected");
			Provider.TryRegisterEvent("PatchViewControl.RdmEdit.DmxAddress");
			Provider.TryRegisterEvent("PatchViewControl.RdmEdit.DmxMode");
			Provider.TryRegisterEvent("PatchViewControl.RdmEdit.Legend");
			Provider.TryRegisterEvent("PatchViewControl.RdmEdit.None");
			// Each visibility property is registered together with a matching "...Changed" event,
			// presumably so that changes can be announced to listeners.
			Provider.RegisterProperty("PatchView.PFVisibility");
			Provider.TryRegisterEvent("PatchViewControl.PFVisibilityChanged");
			Provider.RegisterProperty("PatchView.PLVisibility");
			Provider.TryRegisterEvent("PatchViewControl.PLVisibilityChanged");
			Provider.RegisterProperty("PatchView.RDMVisibility");
			Provider.TryRegisterEvent("PatchViewControl.RDMVisibilityChanged");
			Provider.TryRegisterEvent("PatchViewControl.UpdateWheels");
			Provider.TryRegisterEvent("PatchViewControl.MappingSelected");
			Provider.TryRegisterEvent("PatchViewControl.RemoveMappingMenus");
			Provider.TryRegisterEvent("PatchViewControl.CancelEditPressed");
			Provider.TryRegisterEvent("PatchViewControl.ApplyEditPressed");
			Provider.TryRegisterEvent("PatchViewControl.ResetToDefaultPressed");
			Provider.TryRegisterEvent("PatchViewControl.UndoEditPressed");
			Provider.TryRegisterEvent("PatchViewControl.EnterEditRanges");
			Provider.TryRegisterEvent("PatchViewControl.ExitEditRanges");
			Provider.TryRegisterEvent("PatchViewControl.ApplyResetCancelSuccess");
			Provider.TryRegisterEvent("PatchViewControl.Curves.InvalidAttribute");
			Provider.TryRegisterEvent("PatchViewControl.Curves.SelectedCellChanged");
			Provider.TryRegisterEvent("PatchViewControl.Curves.VisibleBehaviourChanged");
		}

		protected override void OnPropertiesChanged()
		{
			try
			{
				// Work must run on the dispatcher thread. A call from another thread re-posts this
				// method with BeginInvoke and returns at once, so the controllers are assigned
				// later and asynchronously.
				if (base.Dispatcher.CheckAccess())
				{
					base.OnPropertiesChanged();
					// Every key is optional, and a key that is absent leaves its current
					// controller unchanged. The "as" casts store null when a value has the wrong
					// type.
					if (Properties != null)
					{
						if (Properties.ContainsKey("Handles"))
						{
							Handles = (Properties["Handles"].Value as HandleController);
						}
						if (Properties.ContainsKey("Icons"))
						{
							Icons = (Properties["Icons"].Value as IconController);
						}
						if (Properties.ContainsKey("Fixtures"))
						{
							Fixtures = (Properties["Fixtures"].Value as FixtureController);
						}
						if (Properties.ContainsKey("ExchangeController"))
						{
							ExchangeController = (Properties["ExchangeController"].Value as FixtureExchangeController);
						}
						if (Properties.ContainsKey("Rdm"))
						{
							Rdm = (Properties["Rdm"].Value as RdmController);
						}
						if (Properties.ContainsKey("ViewMode"))
						{
							// This is a direct unbox, so a null or non-PatchViewMode value throws.
							// That exception is caught below and logged, and it also skips the
							// first Filter call on this pass.
							ViewMode = (PatchViewMode)Properties["ViewMode"].Value;
						}
						if (disableFilter)
						{
							disableFilter = false;
							Filter();
						}
					}
				}
				else
				{
					base.Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
				}
			}
			catch (Exception exception)
			{
				// Covers both the direct call and the dispatcher-posted call, since each run
				// executes inside its own try block.
				ExceptionManager.LogException(exception, TraceEventType.Error);
			}
		}
	}
}
