#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.AttributeEditor;
using Weltezo.Screens.Touch.Controls.AttributeEditor.BlankControl;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

#endregion

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    ///     Attribute Window Control
    /// </summary>
    [LayoutControl("AttributeControl")]
    [TemplatePart(Name = "PART_PageSelectionList", Type = typeof(ListBox))]
    public class AttributeWindow : SkinableScreenControl, IControlManipulation
    {
        #region Constants

        /// <summary>
        ///     The normal width of a column, used to decide how many columns to use in the UI
        /// </summary>
        protected const double NormalColumnWidth = 115;

        #endregion

        /// <summary>
        ///     The MaximizeCommand is used to make a given control maximized
        /// </summary>
        private static RoutedUICommand maximizeCommand;

        /// <summary>
        ///     The AttributeControlProperty DependencyProperty
        /// </summary>
        public static readonly DependencyProperty AttributeControlsProperty;

        /// <summary>
        ///     The PagesProperty DependencyProperty
        /// </summary>
        public static readonly DependencyProperty PagesProperty;

        /// <summary>
        ///     Number of columns available for display
        /// </summary>
        private int columns;

        /// <summary>
        ///     The Editor
        /// </summary>
        private EditorController editor;

        private bool wheelUpdateInProgress = false;

        private bool userHasChangedPage = false;

        /// <summary>
        ///     The current fixtures
        /// </summary>
        private FixtureHandle contextFixture;

        /// <summary>
        ///     The ghost fixtures
        /// </summary>
        private IEnumerable<FixtureHandle> ghostFixtures;

        /// <summary>
        ///     The current master
        /// </summary>
        private FixtureHandle contextMasterFixture;

        /// <summary>
        ///     The SubFixtures DependencyProperty
        /// </summary>
        public static readonly DependencyProperty FixtureCellsProperty;

        /// <summary>
        ///     The CellColumns DependencyProperty
        /// </summary>
        public static readonly DependencyProperty CellColumnsProperty;

        /// <summary>
        ///     The CellRows DependencyProperty
        /// </summary>
        public static readonly DependencyProperty CellRowsProperty;

        /// <summary>
        ///     The ShowCells DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ShowCellsProperty;

        /// <summary>
        ///     The PaneContainer for the SubFixtures
        /// </summary>
        private PaneContainer fixtureCellContainer;

        #region Constructors

        static AttributeWindow()
        {
            // Lets the theme style for this type supply the template with its PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AttributeWindow), new FrameworkPropertyMetadata(typeof(AttributeWindow)));
            maximizeCommand = new RoutedUICommand("Maximize", "MaximizeCommand", typeof(AttributeWindow));
            AttributeControlsProperty = DependencyProperty.Register(
                "AttributeControls",
                typeof(ObservableCollection<AttributeControlViewModel>),
                typeof(AttributeWindow),
                new UIPropertyMetadata(null));
            PagesProperty = DependencyProperty.Register(
                "Pages",
                typeof(ObservableCollection<AttributeEditorPageViewModel>),
                typeof(AttributeWindow),
                new UIPropertyMetadata(null));

            FixtureCellsProperty = DependencyProperty.Register(
                nameof(FixtureCells),
                typeof(ObservableCollection<SubFixtureViewModel>),
                typeof(AttributeWindow),
                new UIPropertyMetadata(null));
            CellColumnsProperty = DependencyProperty.Register(nameof(CellColumns), typeof(int), typeof(AttributeWindow), new UIPropertyMetadata(0));
            CellRowsProperty = DependencyProperty.Register(nameof(CellRows), typeof(int), typeof(AttributeWindow), new UIPropertyMetadata(0));
            ShowCellsProperty = DependencyProperty.Register(nameof(ShowCells), typeof(bool), typeof(AttributeWindow), new UIPropertyMetadata(true));
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="AttributeWindow" /> class.
        /// </summary>
        public AttributeWindow()
        {
            // Each instance gets its own collections. The registered defaults are null, so no
            // collection is shared through property metadata.
            AttributeControls = new ObservableCollection<AttributeControlViewModel>();
            Pages = new ObservableCollection<AttributeEditorPageViewModel>();
            FixtureCells = new ObservableCollection<SubFixtureViewModel>();
            // BankList is still null, so the SyncPageList this triggers returns at once.
            Columns = 3;

            Classifier = ControlClassifier.Classifier;

            // Registered on the control itself, so it receives SelectionChanged bubbling from any
            // selector in the template. Page_SelectionChanged filters on the source and the item
            // type.
            AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler(Page_SelectionChanged));

            CommandBindings.Add(new CommandBinding(MaximizeCommand, MaximizeExecuted));

            RegisterInterfaces();
        }

        #endregion

        /// <summary>
        ///     Gets the Command used to Maximize options
        /// </summary>
        /// <value>
        ///     The Maximize command.
        /// </value>
        public static RoutedUICommand MaximizeCommand
        {
            get { return maximizeCommand; }
        }

        /// <summary>
        ///     Gets or sets the list box.
        /// </summary>
        /// <value>
        ///     The list box.
        /// </value>
        protected ListBox PagesList { get; set; }

        /// <summary>
        ///     When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding
        ///     layout pass) call
        ///     <see cref="M:System.Windows.Controls.Control.ApplyTemplate">ApplyTemplate</see>
        ///     . In simplest terms,
        ///     this means the method is called just before a UI element displays in an application.
        ///     For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();

                PagesList = Template.FindName("PART_PageSelectionList", this) as ListBox;
                // Needs PagesList, so it runs after the list is found. If Editor was set before
                // the template, this is the first point where the page can follow the wheel.
                UpdateCurrentBank();

                fixtureCellContainer = GetTemplateChild("PART_FixtureCells") as PaneContainer;

                if (fixtureCellContainer != null)
                {
                    fixtureCellContainer.RangeSelected += fixtureCellContainer_RangeSelected;
                }
            }
            catch (Exception exception)
            {
                // Template failures are logged and not rethrown, which can leave PagesList or the
                // cell container null.
                ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        /// <summary>
        ///     Called when one of the following actions occurs.
        ///     <see
        ///         cref="E:System.Windows.UIElement.RenderSize">
        ///         <see cref="P:System.Windows.FrameworkElement.ActualWidth" />
        ///     </see>
        ///     and/or
        ///     <see cref="P:System.Windows.FrameworkElement.ActualHeight" />
        ///     changes, which can occur
        ///     because of these events
        ///     When overriding this method, you must call the base class implementation.
        /// </summary>
        /// <param name="sizeInfo">Details of the old and new size involved in the change.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // After the base call, the column count comes from the width: 600 px gives round(600 /
            // 115) - 1 = 4 columns, and any change rebuilds the pages. Below about 58 px the count
            // is zero or less, which puts every option on its own page.
            base.OnRenderSizeChanged(sizeInfo);

            // Devise number of columns to use
            Columns = (int)Math.Round(sizeInfo.NewSize.Width / NormalColumnWidth) - 1;
        }

        /// <summary>
        ///     Maximize executed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs" /> instance containing the event data.</param>
        private void MaximizeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles the maximised state and remembers the option, so SyncPageList reselects the
            // page that now holds it, since a maximised option gets a page to itself.
            if (e.Parameter is IAttributeEditorOption option)
            {
                Classifier
                    .GetModule(option.ModuleId)
                    .SetMaximized(option, !option.Maximised);

                // Remember the selected option
                LastSelectedOption = option;

                // Resync the page list
                SyncPageList();
            }
        }

        /// <summary>
        ///     Shortcut for FireEvent
        /// </summary>
        /// <value>The fire event shortcut.</value>
        protected ActionProvider Provider
        {
            get { return actionProvider; }

            set
            {
                // The replaced provider is disposed here, and Dispose disposes the current one.
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }

                actionProvider = value;
            }
        }

        /// <summary>
        ///     The action provider
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        ///     to track previous control ID when updating attribute editor list
        /// </summary>
        private int previousControlId = -1;
        
        /// <summary>
        ///     Registers the interfaces.
        /// </summary>
        protected void RegisterInterfaces()
        {
            // These names match the strings passed to FireEvent in this class.
            Provider.TryRegisterEvent("AttributeWindow.ControlValueChanged");
            Provider.TryRegisterEvent("AttributeWindow.ControlValueByIdChanged");
            Provider.TryRegisterEvent("AttributeWindow.FanControlValueByIdChanged");
            Provider.TryRegisterEvent("AttributeWindow.ControlProgrammerChanged");
            Provider.TryRegisterEvent("AttributeWindow.ControlOffChanged");
            Provider.TryRegisterEvent("AttributeWindow.LocateControls");
            Provider.TryRegisterEvent("AttributeWindow.AlignControls");
            Provider.TryRegisterEvent("AttributeWindow.FlipPanTilt");
            Provider.TryRegisterEvent("AttributeWindow.AttributeSelection");
            Provider.TryRegisterEvent("AttributeWindow.RemoveAttributeSelection");


            Provider.TryRegisterEvent("AttributeWindow.MasterSelected");
            Provider.TryRegisterEvent("AttributeWindow.CellSelected");
            Provider.TryRegisterEvent("AttributeWindow.CellsSelected");

            Provider.TryRegisterEvent("AttributeWindow.StartEditAttribute");
        }

        /// <summary>
        ///     Gets or sets the attribute controls.
        /// </summary>
        /// <value>The attribute controls.</value>
        public ObservableCollection<AttributeControlViewModel> AttributeControls
        {
            get { return (ObservableCollection<AttributeControlViewModel>)GetValue(AttributeControlsProperty); }
            set { SetValue(AttributeControlsProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the pages.
        /// </summary>
        /// <value>The pages.</value>
        public ObservableCollection<AttributeEditorPageViewModel> Pages
        {
            get { return (ObservableCollection<AttributeEditorPageViewModel>)GetValue(PagesProperty); }
            set { SetValue(PagesProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the options list
        /// </summary>
        /// <value>
        ///     The options.
        /// </value>
        private List<AttributeEditorBank> BankList { get; set; }

        /// <summary>
        ///     Gets or sets the Number of columns to group the Editor options into
        ///     when there are more than 2 options
        /// </summary>
        /// <value>
        ///     The columns.
        /// </value>
        public int Columns
        {
            get { return columns; }

            set
            {
                if (columns != value)
                {
                    columns = value;
                    SyncPageList();
                }
            }
        }

        /// <summary>
        ///     Gets or sets the option list.
        /// </summary>
        /// <param name="controls">The controls.</param>
        /// <param name="ghostControls">The control ids.</param>
        private void OnControlsChanged(ICollection<FixtureControlStateInfo> controls, IEnumerable<FixtureControlStateInfo> ghostControls)
        {
            // Ghost controls are classified together with the context fixture's own controls.
            BankList = Classifier.ClassifyControls(controls, ghostControls);

            SyncPageList();
        }

        /// <summary>
        ///     Syncs the page list.
        /// </summary>
        private void SyncPageList()
        {
            // Clear out current options
            ClearPages();

            // Exit if no options
            if (BankList == null)
            {
                return;
            }

            AttributeEditorPageViewModel selectedPage = null;

            // Add each new option
            foreach (AttributeEditorBank bank in BankList)
            {
                // One page is shared across the groups of a bank, so a page can mix groups, and
                // each bank starts on a new page.
                int columnCount = 0;
                AttributeEditorPageViewModel page = null;

                foreach (AttributeEditorOptionGroup group in bank)
                {
                    foreach (IAttributeEditorOption option in group.Options)
                    {
                        // Have to get the last control on the current page?
                        if (option.Wide || option.Maximised)
                        {
                            // A wide or maximised option closes any open page first, and the check
                            // below closes its own page after it, so it always sits on a page by
                            // itself.
                            if (page != null)
                            {
                                columnCount = 0;
                                page.UpdateLabel();
                                page = null;
                            }
                        }

                        // Add a new page?
                        if (page == null)
                        {
                            page = new AttributeEditorPageViewModel();
                            Pages.Add(page);
                        }

                        // Add the control to the page
                        page.Controls.Add(option);

                        // The group's covered ids are added for each option placed, so a group
                        // split over two pages can be found from either page.
                        foreach (var control in group.CoveredControls)
                        {
                            page.CoveredControlIds.Add(control.ControlInfo.Id);
                        }

                        // Remember the last selected option
                        if (LastSelectedOption != null
                            && option.Label == LastSelectedOption.Label
                            && option.ModuleId == LastSelectedOption.ModuleId
                            && option.OptionId == LastSelectedOption.OptionId)
                        {
                            // Matched by label, module and option id rather than by reference, so
                            // a different instance with the same values still matches. The last
                            // match wins.
                            selectedPage = page;
                        }

                        // Close the current page
                        columnCount++;
                        // Example: with Columns at 3, five narrow options give pages of 3 and 2.
                        // With Columns at zero or below, every option gets its own page.
                        if (columnCount >= Columns || option.Wide || option.Maximised)
                        {
                            columnCount = 0;
                            page.UpdateLabel();
                            page = null;
                        }
                    }
                    // A page still open after a group is labelled now, because the next group may
                    // add to it and label it again.
                    if (page != null)
                    {
                        page.UpdateLabel();
                    }
                }
                // Reselect the last selected page, if it exists
                if (PagesList != null && selectedPage != null)
                {
                    // Runs after each bank, so with several banks the selection can be set more
                    // than once, and the last matched page stays selected.
                    PagesList.SelectedItem = selectedPage;
                }
            }
        }

        #region Private functions

        /// <summary>
        ///     Gets or sets the editor.
        /// </summary>
        /// <value>The editor.</value>
        public EditorController Editor
        {
            get { return editor; }

            set
            {
                if (editor != value)
                {
                    // Handlers are removed from the old editor before the swap so it can no longer
                    // post updates to this window.
                    if (editor != null)
                    {
                        editor.SelectionManager.ContextProgrammerSelection.ContextFixtureChanged -= Selection_ContextFixtureChanged;
                        editor.SelectionManager.ContextProgrammerSelection.ContextMasterFixtureChanged -= ContextProgrammerSelection_ContextMasterFixtureChanged;
                        editor.FixtureEditor.WheelAttributes.WheelAssignmentChanged -= FixtureEditor_WheelAssignmentChanged;
                    }

                    editor = value;

                    if (editor != null)
                    {
                        editor.SelectionManager.ContextProgrammerSelection.ContextFixtureChanged += Selection_ContextFixtureChanged;
                        editor.SelectionManager.ContextProgrammerSelection.ContextMasterFixtureChanged += ContextProgrammerSelection_ContextMasterFixtureChanged;
                        editor.FixtureEditor.WheelAttributes.WheelAssignmentChanged += FixtureEditor_WheelAssignmentChanged;
                    }

                    // Runs at once, unlike the event handlers, which post through the dispatcher.
                    // With a null editor both calls do nothing, so Dispose clears the fixtures
                    // itself.
                    UpdateContextFixture();
                    UpdateCurrentBank();
                }
            }
        }

        /// <summary> 
        /// Gets or sets the Wheel Page Stride
        /// Determines whether each step on the wheel changes the attribute by the current allocation or to page changes in increments of this 
        /// number of steps on the attribute wheel, 
        /// </summary>
        public string WheelPageStride { get; set; }

        /// <summary>
        /// Gets or sets the Wheel Allocation
        /// Assigns attribute groups to the wheel 
        /// wheel for all values. Controls within that page can then be changed from 0% to 100% by moving the wheel
        /// </summary>
        public string WheelAllocation { get; set; }
        
        /// <summary>
        ///     Called when [context fixture changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void Selection_ContextFixtureChanged(object sender, EventArgs e)
        {
            // Dispatch on context thread
            Dispatcher.BeginInvoke(new VoidHandler(UpdateContextFixture));
        }

        /// <summary>
        ///     Called when [context master changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void ContextProgrammerSelection_ContextMasterFixtureChanged(object sender, EventArgs e)
        {
            // Posted rather than run directly, the same as the context fixture change.
            Dispatcher.BeginInvoke(new VoidHandler(UpdateContextFixture));
        }

        private void FixtureEditor_WheelAssignmentChanged(Object sender, EventArgs e)
        {
            if (!userHasChangedPage)//on assignment of new wheal, reset to first page as dispatch async function not waiting until page refresh completes
                Dispatcher.BeginInvoke(new VoidHandler(UpdateCurrentBank));
            else
            {
                // While the user's own page change is being sent to the editor, the page is not
                // moved. Only the control id is stored, so the next UpdateCurrentBank treats that
                // control as already shown.
                var selectedWheelAttribute = Editor.FixtureEditor.WheelAttributes.SelectedWheelAttribute(0) as IFixtureAttribute;
                if (selectedWheelAttribute != null) previousControlId = selectedWheelAttribute.ControlId;
            }
        }

        private void UpdateCurrentBank()
        {
            // Marks a wheel-driven page change so Page_SelectionChanged does not send the new page
            // back to the editor as a user choice, which would reassign the wheel again.
            wheelUpdateInProgress = true;
            // Null editor checks
            if (Editor != null)
            {
                GhostFixtures = Editor.SelectionManager.ContextProgrammerSelection.AllSelectedFixtures;
                ContextFixture = Editor.SelectionManager.ContextProgrammerSelection.ContextFixtureHandle;

                // Get the currently selected attribute
                var selectedWheelAttribute = Editor.FixtureEditor.WheelAttributes.SelectedWheelAttribute(0) as IFixtureAttribute;
                if (selectedWheelAttribute != null && PagesList != null)
                {
                    int controlId = selectedWheelAttribute.ControlId;
                    // The page moves only when the wheel's first attribute is a different control
                    // from last time, so a reassignment that keeps the same control leaves the
                    // user's page in place. previousControlId starts at -1, so the first control
                    // reported normally moves the page.
                    if (previousControlId != controlId)
                    {
                        foreach (AttributeEditorPageViewModel page in PagesList.Items)
                        {
                            // Look for the page that has the current selected control
                            if (page.CoveredControlIds.Contains(controlId))
                            {
                                // Select that page
                                PagesList.SelectedItem = page;
                                PagesList.ScrollIntoView(page);
                                break;
                            }
                        }
                    }
                    // Updated only when PagesList exists; without it the next call compares
                    // against the older id.
                    previousControlId = controlId;
                }
                
            }
            wheelUpdateInProgress = false;
        }

        /// <summary> Gets or sets the Context Fixture </summary>
        /// <returns> The Context Fixture </returns>
        protected FixtureHandle ContextFixture
        {
            get { return contextFixture; }

            set
            {
                if (contextFixture != value)
                {
                    // Each handle is registered as an info client while it is the context fixture
                    // and deregistered when it is replaced, so the pairing holds only while every
                    // change goes through this setter.
                    if (contextFixture != null)
                    {
                        contextFixture.DeRegisterInfoClient(this);
                    }

                    contextFixture = value;

                    if (contextFixture != null)
                    {
                        contextFixture.RegisterInfoClient(this);

                        // Reads GhostFixtures without a null check, so callers set GhostFixtures
                        // before ContextFixture, and UpdateCurrentBank and UpdateContextFixture
                        // both keep that order. The controls are classified again only when the
                        // fixture reference changes, so new ghosts alone do not rebuild the pages.
                        OnControlsChanged(
                            ContextFixture.Info.ControlMap.Values,
                            GhostFixtures.SelectMany(item => item.Info.ControlMap.Values));
                    }
                    else
                    {
                        ClearPages();
                        ClearAttributes();
                    }
                }
            }
        }

        /// <summary> Gets or sets ghost fixtures </summary>
        /// <returns> The ghost fixtures </returns>
        protected IEnumerable<FixtureHandle> GhostFixtures
        {
            get { return ghostFixtures; }

            set
            {
                // The set is compared by reference, not by content, so an equal but new collection
                // still deregisters and re-registers every handle.
                if (ghostFixtures != value)
                {
                    if (ghostFixtures != null)
                    {
                        foreach (FixtureHandle item in ghostFixtures)
                        {
                            item.DeRegisterInfoClient(this);
                        }
                    }

                    ghostFixtures = value;

                    if (ghostFixtures != null)
                    {
                        foreach (FixtureHandle item in ghostFixtures)
                        {
                            item.RegisterInfoClient(this);
                        }
                    }
                }
            }
        }

        /// <summary> Gets or sets the Context Master Fixture </summary>
        /// <returns> The Context Master Fixture </returns>
        public FixtureHandle ContextMasterFixture
        {
            get { return contextMasterFixture; }

            set
            {
                if (contextMasterFixture != value)
                {
                    contextMasterFixture = value;

                    OnContextMasterChanged();
                }
            }
        }

        /// <summary> Gets or sets the fixture cells </summary>
        /// <returns> The fixture cells </returns>
        public ObservableCollection<SubFixtureViewModel> FixtureCells
        {
            get { return (ObservableCollection<SubFixtureViewModel>)GetValue(FixtureCellsProperty); }
            set { SetValue(FixtureCellsProperty, value); }
        }

        /// <summary> Context Master changed </summary>
        private void OnContextMasterChanged()
        {
            // With ShowCells false the grid is left as it is, and it is rebuilt when ShowCells is
            // set back to true.
            if (ShowCells)
            {
                if (ContextMasterFixture == null)
                {
                    // Clear the sub fixtures
                    FixtureCells.DisposeAndClear();
                    CellColumns = 0;
                    CellRows = 0;
                    return;
                }

                var info = ContextMasterFixture.Info;
                // A master with no cell data gets a 0 by 0 grid, the same as having no master.
                if (info == null || info.FixtureInfo == null || info.FixtureInfo.Cells.Count == 0)
                {
                    // Clear the sub fixtures
                    FixtureCells.DisposeAndClear();
                    CellColumns = 0;
                    CellRows = 0;
                    return;
                }

                // Column 0 of the grid is kept for the master, so every cell's X is shifted by
                // one. Example: cells at X 0..3 and Y 0..1 give maxX 4 and maxY 1, so 5 columns by
                // 2 rows, and the cell at (2,1) lands at index 5 × 1 + 3 = 8. Index 0 holds the
                // master, and index 5, the start of row 1, stays empty.
                var maxX = 0;
                var maxY = 0;

                // Convert into array of fixtures onto positions
                foreach (var cell in info.FixtureInfo.Cells.Values)
                {
                    // Positions are cut to whole numbers and must not be negative, since they
                    // become list indexes. When two cells share a position, only the later one
                    // stays in the grid.
                    var x = (int)cell.XPosition + 1;
                    var y = (int)cell.YPosition;

                    if (maxX < x)
                    {
                        maxX = x;
                    }

                    if (maxY < y)
                    {
                        maxY = y;
                    }
                }

                var forceDisplayOneRow = false;

                // A fixture whose cells all sit at X 0 but span several rows is laid out as one
                // row. Example: four cells at Y 0..3 give maxY 3, so 5 columns by 1 row, with the
                // master at index 0 and the cell at Y = n at index n + 1.
                if (maxY > 0 && maxX == 1)
                {
                    CellColumns = maxY + 2;
                    CellRows = 1;
                    forceDisplayOneRow = true;
                }
                else
                {
                    CellColumns = maxX + 1;
                    CellRows = maxY + 1;
                }

                var cellArray = Enumerable.Repeat(default(FixtureHandle), CellColumns * CellRows).ToList();

                // Convert into array of fixtures onto positions
                foreach (var cell in info.FixtureInfo.Cells.Values)
                {
                    var x = (int)cell.XPosition + 1;
                    var y = (int)cell.YPosition;
                    var arrayPos = 0;

                    if (forceDisplayOneRow)
                    {
                        x = y + 1;
                        y = 0;
                        arrayPos = x;
                    }
                    else
                    {
                        arrayPos = CellColumns * y + x;
                    }

                    // Fixtures must already be set here, which is why OnPropertiesChanged reads
                    // FixtureController before Editor.
                    cellArray[arrayPos] = Fixtures.GetFixtureHandle(cell.Id);
                }

                // First 'SubFixture' is the master
                cellArray[0] = ContextMasterFixture;

                // Sync the Cell collection
                var index = 0;
                // Column and row come from the running index, so they hold only if the callback
                // runs once per entry in list order. Null entries become empty placeholders.
                FixtureCells.SyncModels(cellArray, (handle, model) =>
                {
                    if (forceDisplayOneRow)
                    {
                        model.CellColumn = index;
                        model.CellRow = 0;
                    }
                    else
                    {
                        model.CellColumn = index % CellColumns;
                        model.CellRow = index / CellColumns;
                    }

                    model.IsEmpty = handle == null;
                    model.Handle = handle;
                    index++;
                });
            }
        }

        /// <summary>
        ///     Gets or sets the cell columns.
        /// </summary>
        /// <value>
        ///     The cell columns.
        /// </value>
        public int CellColumns
        {
            get { return (int)GetValue(CellColumnsProperty); }
            set { SetValue(CellColumnsProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the cell rows.
        /// </summary>
        /// <value>
        ///     The cell rows.
        /// </value>
        public int CellRows
        {
            get { return (int)GetValue(CellRowsProperty); }
            set { SetValue(CellRowsProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the cell visibility.
        /// </summary>
        /// <value>
        ///     The cell visibility.
        /// </value>
        public bool ShowCells
        {
            get { return (bool)GetValue(ShowCellsProperty); }
            set
            {
                // The refresh runs only through this CLR setter, so a binding or style that sets
                // ShowCellsProperty directly skips it.
                SetValue(ShowCellsProperty, value);

                // Refresh the cells if shown
                if (value)
                {
                    OnContextMasterChanged();
                }
            }
        }

        /// <summary>
        /// Fixtures the cell container range selected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RangeSelectionEventArgs" /> instance containing the event data.</param>
        private void fixtureCellContainer_RangeSelected(object sender, RangeSelectionEventArgs e)
        {
            // Ignore previews
            if (e.Preview)
            {
                return;
            }

            // The cell number is the last part of the handle's user number, so {12, 3} gives 3. A
            // handle with no user number gives null.
            Func<Handle, int?> mapToCellNo = (h => h.UserNumber.Length > 0 ? h.UserNumber[h.UserNumber.Length - 1] : (int?)null);

            if (e.HandleList == null)
            {
                // Select the master or the cell number
                if (e.StartHandle != null)
                {
                    // Check if is master
                    if (((FixtureHandle)e.StartHandle).Info.FixtureInfo.SuperId == 0)
                    {
                        ContextExecutor.FireEvent("AttributeWindow.MasterSelected");
                        return;
                    }

                    // Get cell number
                    var cellNo = mapToCellNo(e.StartHandle);
                    // A single cell without a user number sends nothing.
                    if (cellNo.HasValue)
                    {
                        ContextExecutor.FireEvent("AttributeWindow.CellSelected", new ActionParameter("cellNumber", cellNo.Value));
                        return;
                    }
                }
            }
            else
            {
                // Check for master
                if (e.HandleList.Any(h => ((FixtureHandle)h).Info.FixtureInfo.SuperId == 0))
                {
                    ContextExecutor.FireEvent("AttributeWindow.MasterSelected");
                    return;
                }

                if (e.HandleList.Count > 0)
                {
                    // Handles without a user number are dropped from the list, and an empty
                    // HandleList sends nothing.
                    ContextExecutor.FireEvent("AttributeWindow.CellsSelected", new ActionParameter("cellNumbers", e.HandleList.SelectNotNull(mapToCellNo)));
                    return;
                }
            }
        }

        /// <summary>
        ///     Updates the context fixture.
        /// </summary>
        private void UpdateContextFixture()
        {
            if (Editor != null)
            {
                // ToList builds a new list on every call, so the GhostFixtures setter always sees
                // a change and re-registers every ghost handle.
                var ghosts = Editor.SelectionManager.ContextProgrammerSelection.SuperFixtureHandles.ToList();
                var fixture = Editor.SelectionManager.ContextProgrammerSelection.ContextFixtureHandle;
                var master = Editor.SelectionManager.ContextProgrammerSelection.ContextMasterFixtureHandle;

                if (fixture != null && master != null)
                {
                    var info = fixture.Info;
                    if (info != null)
                    {
                        var fixInfo = info.FixtureInfo;
                        if (fixInfo != null)
                        {
                            var editTitanId = Editor.SelectionManager.ContextProgrammerSelection.ContextMasterFixtureHandle.TitanId;
                            // When the context fixture is a cell (SuperId above zero) of a fixture
                            // other than the current master, its own master is looked up among the
                            // selected super fixtures so the cell grid shows that cell's parent.
                            // If none matches, the selection's master is used below.
                            if (fixInfo.SuperId > 0 && editTitanId != fixInfo.SuperId)
                            {
                                var targetMaster = ghosts.FirstOrDefault(x => x.TitanId == fixInfo.SuperId);
                                if (targetMaster != null)
                                {
                                    // Ghosts come first because the ContextFixture setter reads
                                    // them, and the master is set before the fixture, the same
                                    // order as the fallback below.
                                    GhostFixtures = ghosts;
                                    ContextMasterFixture = targetMaster; 
                                    ContextFixture = fixture;
                                    return;
                                }
                            }
                        }
                    }
                }

                GhostFixtures = ghosts;
                ContextMasterFixture = Editor.SelectionManager.ContextProgrammerSelection.ContextMasterFixtureHandle;
                ContextFixture = fixture;
            }
        }

        /// <summary>
        ///     Called when Properties change.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (Properties != null)
            {
                // Off the UI thread the whole method is posted back to the dispatcher, since the
                // setters below touch dependency properties and the template.
                if (Dispatcher.CheckAccess())
                {
                    // Look for a editors
                    ActionParameter value;

                    // FixtureController is read before Editor because setting Editor can rebuild
                    // the cell grid, which looks up cell handles through Fixtures.
                    if (Properties.TryGetValue("FixtureController", out value))
                    {
                        Fixtures = (FixtureController)value.Value;
                    }

                    if (Properties.ContainsKey("Editor"))
                    {
                        Editor = (EditorController)Properties["Editor"].Value;
                    }

                    if (Properties.ContainsKey("WheelPageStride"))
                    {
                        WheelPageStride = (string)Properties["WheelPageStride"].Value;
                    }

                    if (Properties.ContainsKey("WheelAllocation"))
                    {
                        WheelAllocation = (string)Properties["WheelAllocation"].Value;
                    }

                    // Read after Editor so that turning cells on builds them for the current
                    // master.
                    if (Properties.ContainsKey("ShowCells"))
                    {
                        ShowCells = (bool)Properties["ShowCells"].Value;
                    }

                    // Update module controls
                    foreach (var control in AttributeControls)
                    {
                        control.OnPropertiesChanged();
                    }
                }
                else
                {
                    Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
                }
            }
        }

        bool IControlManipulation.TryGetModuleProperty(string moduleId, string propertyId, out ActionParameter value)
        {
            // Module properties are stored under "module.property", so module "A" and property "B"
            // give the key "A.B".
            return Properties.TryGetValue(moduleId + "." + propertyId, out value);
        }

        /// <summary>
        ///     Gets or sets the last selected option.
        /// </summary>
        /// <value>
        ///     The last selected option.
        /// </value>
        public IAttributeEditorOption LastSelectedOption { get; set; }

        /// <summary>
        ///     Handles the SelectionChanged event of the Page control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        public void Page_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is ListBox listBox)
            {
                if (listBox.SelectedItem is AttributeEditorPageViewModel page)
                {
                    // Remember the last selected option
                    if (page.Controls.Count > 0)
                    {
                        // Stored so SyncPageList can reselect this page after a rebuild.
                        LastSelectedOption = page.Controls[0];
                    }

                    // Get the Options to display
                    OnAttributesChanged(page.Controls);

                    // Select the Atttribute group
                    if (!wheelUpdateInProgress && Editor != null && page.CoveredControlIds.Count > 0)
                    {
                        // Select the attribute they are changing 
                        try
                        {
                            // Set around the editor call so a WheelAssignmentChanged raised during
                            // it stores the control instead of posting a page move. The finally
                            // clears the flag even if the call throws.
                            userHasChangedPage = true;
                            // The page's first covered control chooses the attribute group, and
                            // pages with no covered ids never reach this call.
                            Editor.FixtureEditor.SelectAttributeGroupByControl(page.CoveredControlIds[0], WheelPageStride, WheelAllocation);
                        }
                        finally
                        {
                            userHasChangedPage = false;
                        }
                    }
                }
                else
                {
                    // Clear the attributes out
                    ClearAttributes();
                }
            }
        }

        /// <summary>
        ///     Called when [editor options changed].
        /// </summary>
        private void OnAttributesChanged(ICollection<IAttributeEditorOption> newControls)
        {
            // Clear out current attribute controls
            ClearAttributes();

            // Add each new attribute
            var allNarrow = true;

            foreach (var option in newControls)
            {
                if (Classifier
                    .GetModule(option.ModuleId) is IWpfAttributeModule module)
                {
                    var attributeControlViewModel = module.CreateViewModel(option, this, ContextExecutor);
                    attributeControlViewModel.Attach(option);
                    AttributeControls.Add(attributeControlViewModel);
                }

                // Blanks are added only when every option is narrow. Example: with Columns at 4,
                // one narrow option gets three blanks, so the row keeps Columns slots.
                allNarrow &= !option.Wide && !option.Maximised;
            }

            // Are all controls narrow? 
            if (allNarrow)
            {
                // Fill it up with blanks
                for (int i = newControls.Count; i < Columns; i++)
                {
                    AttributeControls.Add(new BlankAttributeControlViewModel());
                }
            }
        }

        /// <summary>
        ///     When overridden in a derived class, removes all attached event handlers, to allow the object to be collected by the
        ///     garbage collector.
        /// </summary>
        public override void Dispose()
        {
            // Editor is cleared first so no further context or wheel events reach this window
            // during teardown. Clearing ContextFixture also clears pages and attributes, and
            // clearing the master clears the cell grid when cells are shown.
            Editor = null;
            GhostFixtures = null;
            ContextFixture = null;
            ContextMasterFixture = null;

            ClearAttributes();
            ClearPages();

            Provider.Dispose();

            base.Dispose();
        }

        /// <summary>
        ///     Clears the controls.
        /// </summary>
        private void ClearAttributes()
        {
            foreach (var control in AttributeControls)
            {
                control.Dispose();
            }

            // Each view model is disposed before the list is cleared.
            AttributeControls.Clear();
        }

        /// <summary>
        ///     Clears the pages.
        /// </summary>
        private void ClearPages()
        {
            foreach (var page in Pages)
            {
                page.Dispose();
            }

            Pages.Clear();
        }

        #endregion

        /// <summary>
        ///     Gets or sets the classifier.
        /// </summary>
        /// <value>
        ///     The classifier.
        /// </value>
        private ControlClassifier Classifier { get; set; }

        /// <summary>
        ///     The worker
        /// </summary>
        private InvokeQueue controlUpdateWorker = new InvokeQueue();

        /// <summary>
        ///     Sets the value of a control
        /// </summary>
        /// <param name="control">The control</param>
        /// <param name="functionId">The function identifier to use</param>
        /// <param name="value">The value.</param>
        public void SetControlValue(IFixtureAttribute control, int functionId, float value)
        {
            // Do we need to create a restore point
            var createRestorePoint = ShouldRestorePointBeCreated(control);

            // The restore decision is made on the calling thread at call time, before the event is
            // queued with the control id as key.
            controlUpdateWorker.UniqueInvoke(
                control.ControlId,
                (Action)(() =>
                {
                    // Process on the correct thread, of this controller instance, to stop us cross threading
                    ContextExecutor.FireEvent(
                        "AttributeWindow.ControlValueChanged",
                        new ActionParameter("control", control),
                        new ActionParameter("functionId", functionId),
                        new ActionParameter("value", value),
                        new ActionParameter("createRestorePoint", createRestorePoint));
                }));
        }

        /// <summary>
        ///     Keeps record of the how long ago we have updated a property
        /// </summary>
        private Dictionary<int, TimeSpan> propertiesTimeKeeper = new Dictionary<int, TimeSpan>();

        /// <summary>
        ///     Checks if should create restore point
        /// </summary>
        /// <param name="control">The control.</param>
        /// <returns></returns>
        private bool ShouldRestorePointBeCreated(IFixtureAttribute control)
        {
            return ShouldRestorePointBeCreated(control.ControlId);
        }

        /// <summary>
        ///     Checks if should create restore point
        /// </summary>
        /// <param name="controlId">The control ID.</param>
        /// <returns></returns>
        private bool ShouldRestorePointBeCreated(int controlId)
        {
            // Create a restore point if this property hasn't been been updated, or has not been updated for a significant amount of time
            TimeSpan timeKept;
            bool shouldRestorePointBeCreated = false;

            // The first change to a control always makes a restore point. Later changes make one
            // only after more than 2 s without a change to that control. Example: changes at 0 s,
            // 1.5 s and 4 s give restore points at 0 s and 4 s, because the gap is measured from
            // the last change, not from the last restore point.
            if (!propertiesTimeKeeper.TryGetValue(controlId, out timeKept))
            {
                shouldRestorePointBeCreated = true;
            }
            else
            {
                // Check if last recorded update for this property was significantly long time ago
                TimeSpan time = DateTime.Now.TimeOfDay - timeKept;

                // The time is recorded even when no restore point is made, so a steady stream of
                // changes keeps extending the window.
                if (time.TotalSeconds > 2)
                {
                    shouldRestorePointBeCreated = true;
                }
            }

            // Record the time this property has been updated last
            UpdatePropertiesLastUpdateTime(controlId);

            return shouldRestorePointBeCreated;
        }

        /// <summary>
        ///     Updates the properties last update time.
        ///     PAN AND TILT IMPLEMENTATION: For fixtures that have moving head we want to coordinate the Pan and Tilt actions so
        ///     they only record one restore point.
        /// </summary>
        /// <param name="controlId"></param>
        private void UpdatePropertiesLastUpdateTime(Int32 controlId)
        {
            switch ((FixtureControlId)controlId)
            {
                // Update both 2D and 3D properties at the same time. So the timer will be updated for both and not trigger any restorens point on next change
                case FixtureControlId.Pan:
                case FixtureControlId.Tilt:
                case FixtureControlId.Fan2Pan:
                case FixtureControlId.Fan2Tilt:
                case FixtureControlId.BallTrackballPan:
                case FixtureControlId.BallTrackballTilt:
                    // Use this time for all
                    var time = DateTime.Now.TimeOfDay;
                    // A change to any one of the six pan and tilt controls stamps all six, so
                    // moving pan and then tilt within 2 s gives one restore point for the pair.
                    propertiesTimeKeeper[(int)FixtureControlId.Fan2Pan] = time;
                    propertiesTimeKeeper[(int)FixtureControlId.Fan2Tilt] = time;
                    propertiesTimeKeeper[(int)FixtureControlId.BallTrackballPan] = time;
                    propertiesTimeKeeper[(int)FixtureControlId.BallTrackballTilt] = time;
                    propertiesTimeKeeper[(int)FixtureControlId.Pan] = time;
                    propertiesTimeKeeper[(int)FixtureControlId.Tilt] = time;
                    break;
                default:
                    propertiesTimeKeeper[controlId] = DateTime.Now.TimeOfDay;
                    break;
            }
        }

        /// <summary>
        ///     Sets the control value by ID
        /// </summary>
        /// <param name="controlId">The ID of the control</param>
        /// <param name="functionId">The function identifier to use</param>
        /// <param name="value">The value.</param>
        public void SetControlValueById(int controlId, int functionId, float value)
        {
            // Do we need to create a restore point
            var createRestorePoint = ShouldRestorePointBeCreated(controlId);

            controlUpdateWorker.UniqueInvoke(
                controlId,
                (Action)(() =>
                {
                    // Process on the correct thread, of this controller instance, to stop us cross threading
                    ContextExecutor.FireEvent(
                        "AttributeWindow.ControlValueByIdChanged",
                        new ActionParameter("controlId", controlId),
                        new ActionParameter("functionId", functionId),
                        new ActionParameter("value", value),
                        new ActionParameter("createRestorePoint", createRestorePoint));
                }));
        }

        /// <summary>
        ///     Fans the control value by ID
        /// </summary>
        /// <param name="controlId">The ID of the control</param>
        /// <param name="functionId">The function identifier to use</param>
        /// <param name="value">The value.</param>
        public void FanControlValueById(int controlId, int functionId, LevelAdjust value)
        {
            // Do we need to create a restore point
            var createRestorePoint = ShouldRestorePointBeCreated(controlId);

            // Unlike the two set methods, this one passes no control id key to the queue.
            controlUpdateWorker.Invoke(() =>
            {
                // Process on the correct thread, of this controller instance, to stop us cross threading
                ContextExecutor.FireEvent(
                    "AttributeWindow.FanControlValueByIdChanged",
                    new ActionParameter("controlId", controlId),
                    new ActionParameter("functionId", functionId),
                    new ActionParameter("value", value),
                    new ActionParameter("createRestorePoint", createRestorePoint));
            });
        }

        /// <summary>
        ///     Sets the control programmer.
        /// </summary>
        /// <param name="controlId">The control id</param>
        /// <param name="programmer">if set to <c>true</c> control goes programmer.</param>
        public void SetControlProgrammer(int controlId, bool programmer)
        {
            ContextExecutor.FireEvent("AttributeWindow.ControlProgrammerChanged", new ActionParameter("controlId", controlId), new ActionParameter("value", programmer));
        }

        /// <summary>
        ///     Sets the control off.
        /// </summary>
        /// <param name="controlId">The control id.</param>
        public void SetControlOff(int controlId)
        {
            ContextExecutor.FireEvent("AttributeWindow.ControlOffChanged", new ActionParameter("controlId", controlId));
        }

        /// <summary>
        ///     Gets the fixture attribute.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <returns></returns>
        public FixtureAttribute GetFixtureAttribute(FixtureControlStateInfo info)
        {
            if (Editor != null && ContextFixture != null && info != null)
            {
                return Editor.FixtureEditor.GetFilledFixtureAttribute(ContextFixture, info);
            }

            // Null unless an editor, a context fixture and the info are all present.
            return null;

        }

        /// <summary>
        ///     Locates the controls.
        /// </summary>
        /// <param name="controlIds">The control ids.</param>
        public void LocateControls(IEnumerable<int> controlIds)
        {
            ContextExecutor.FireEvent("AttributeWindow.LocateControls", new ActionParameter("controlList", controlIds));
        }

        /// <summary>
        ///     Aligns the controls.
        /// </summary>
        /// <param name="controlIds">The control ids.</param>
        public void AlignControls(IEnumerable<int> controlIds)
        {
            ContextExecutor.FireEvent("AttributeWindow.AlignControls", new ActionParameter("controlList", controlIds));
        }

        public void FlipPanTilt()
        {
            ContextExecutor.FireEvent("AttributeWindow.FlipPanTilt");
        }

        /// <summary>
        ///     Fire attributes selection event
        /// </summary>
        /// <param name="attributes">List of attributes</param>
        public void SelectControls(List<IFixtureAttribute> attributes)
        {
            ContextExecutor.FireEvent("AttributeWindow.AttributeSelection", new ActionParameter("attributeList", attributes));
        }

        /// <summary>
        ///     Fire attribute deselection event
        /// </summary>
        /// <param name="attributes">List of attributes</param>
        public void DeSelectControls(List<IFixtureAttribute> attributes)
        {
            ContextExecutor.FireEvent("AttributeWindow.RemoveAttributeSelection", new ActionParameter("attributeList", attributes));
        }

        /// <summary>
        ///     Gets or sets the fixtures.
        /// </summary>
        /// <value>The fixtures.</value>
        public FixtureController Fixtures { get; set; }
    }
}
