/*
 * Drives the fixture exchange mapping screen and the curves grid of the patch view. A
 * FixtureExchangeController is attached through the ExchangeController setter, which subscribes to
 * its eight events. The handlers move work onto the UI thread with Dispatcher.BeginInvoke where
 * they check for it, re-sync the exchange collections, switch range editing on and off, and report
 * each step as a named event through ContextExecutor. The curves grid is kept in
 * PatchViewGrids.Instance, and its selected cells are kept in step with SelectedItems in both
 * directions. The updatingSelection flag stops each direction from re-entering the other, and a
 * mouse-up on the grid is traced up the visual tree to find which part of the grid was hit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.PatchDisplay;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Touch.Controls
{
    public partial class PatchView : SkinableScreenControl, IPatchViewFilter
    {

        /// <summary>
        /// Does anything only in the ExchangeMappingGrid view mode. The exchange context pairs the
        /// named source fixture with the model of the fixture type selected in this view. The
        /// selection is reset before the source is selected so that no earlier pick survives, and
        /// the three re-syncs run after the controller context is set so that the lists are rebuilt
        /// for the new pairing.
        /// </summary>
        private void OnSourceFixtureChanged(string srcName)
        {
            if (this.ViewMode == PatchViewMode.ExchangeMappingGrid)
            {
                AcwFixtureModelInformation destModel = this.Fixtures.GetFixtureModel(this.SelectedFixtureTypeId);
                this.ExchangeController.SetContextExchange(srcName, destModel.Model);

                ResetSelection();
                SelectSourceFixture(srcName);

                ReSyncFixtureNames();
                ReSyncControls();
                ReSyncFunctions();
            }
        }

        /// <summary>
        /// Can be reached from controller events on any thread. Off the UI thread it queues itself
        /// with BeginInvoke and returns at once, so the mode changes later and not before the
        /// caller continues.
        /// </summary>
        private void UpdateRangeEditMode(bool rangeEdit)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new BooleanHandler(this.UpdateRangeEditMode), rangeEdit);
                return;
            }
            this.InRangeEditMode = rangeEdit;
            // The function selection is cleared before the function list is re-synced, so that no
            // function stays selected across the switch between normal and range editing.
            this.ResetFunctionSelection();
            ReSyncFunctions();
            if (this.InRangeEditMode)
            {
                // The enter and exit events are fired after the flag and list are updated, so that
                // handlers of these events see the new mode.
                ContextExecutor.FireEvent("PatchViewControl.EnterEditRanges");
            }
            else
            {
                ContextExecutor.FireEvent("PatchViewControl.ExitEditRanges");
            }
        }

        /// <summary>
        /// Chooses what the wheels show for a destination function. A null model clears the wheels.
        /// An unmapped function, or one with an empty Ranges list, leaves them unchanged. Otherwise
        /// only the first range, Ranges[0], is sent on.
        /// </summary>
        private void UpdateWheels(ExchangeDestinationFunctionViewModel model)
        {
            if (model == null)
            {
                OnBeginRangeEdit(null);
                return;
            }
            if (model.Unmapped)
            {
                return;
            }

            // First the "Main" Range
            if (model.Ranges.Count == 0)
            {
                return;
            }

            ExchangeFunctionRangeViewModel range = model.Ranges[0];
            OnBeginRangeEdit(range);
        }

        /// <summary>
        /// Both branches fire PatchViewControl.UpdateWheels with a Name and a Function parameter.
        /// With a range, Name is the range's parent name and Function is its Info mapping. With
        /// null, Name is an empty string and Function is null, which is how UpdateWheels(null) asks
        /// for the wheels to be cleared.
        /// </summary>
        private void OnBeginRangeEdit(ExchangeFunctionRangeViewModel rangeModel)
        {
            AcwFunctionMappingBase func = null;
            if (rangeModel != null)
            {
                func = rangeModel.Info;
                ContextExecutor.FireEvent("PatchViewControl.UpdateWheels",
                    new ActionParameter("Name", rangeModel.Parent.Name),
                    new ActionParameter("Function", func)
                    );
            }
            else
            {
                ContextExecutor.FireEvent("PatchViewControl.UpdateWheels",
                    new ActionParameter("Name", String.Empty),
                    new ActionParameter("Function", func)
                    );
            }
        }

        /// <summary>
        /// The changed mapping is used only to pass through the dispatcher. On the UI thread the
        /// whole function list is re-synced rather than one entry.
        /// </summary>
        private void OnRangeValueChanged(AcwFunctionMappingBase value)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new FunctionMappingHandler(OnRangeValueChanged), value);
                return;
            }
            ReSyncFunctions();
        }

        /// <summary>
        /// The setter writes the dependency property and also mirrors the value into
        /// Properties["InEditMode"]. A change made straight through SetValue or a binding skips
        /// this setter, so it does not reach the mirror.
        /// </summary>
        public bool InEditMode
        {
            get { return (bool)GetValue(InEditModeProperty); }
            set { SetValue(InEditModeProperty, value); this.Properties["InEditMode"].Value = value; }
        }

        /// <summary>
        /// The dependency property is written only when the value really changes, so setting the
        /// same value twice does nothing.
        /// </summary>
        public bool UnsavedChanges
        {
            get
            {
                return (bool)GetValue(UnsavedChangesProperty);
            }
            set
            {
                if ((bool)GetValue(UnsavedChangesProperty) != value)
                {
                    SetValue(UnsavedChangesProperty, value);
                }
            }
        }

        /// <summary>
        /// Mirrors into Properties["InRangeEditMode"] the same way InEditMode does.
        /// UpdateRangeEditMode writes it through this setter.
        /// </summary>
        public bool InRangeEditMode
        {
            get { return (bool)GetValue(InRangeEditModeProperty); }
            set { SetValue(InRangeEditModeProperty, value); this.Properties["InRangeEditMode"].Value = value; }
        }

        /// <summary>
        /// OnSortModeChanged sets this to Attribute or Channel, following the controller's sort
        /// event.
        /// </summary>
        public ExchangeDisplay.FixtureExchangeSortMode ExchangeSortMode
        {
            get { return (ExchangeDisplay.FixtureExchangeSortMode)GetValue(ExchangeSortModeProperty); }
            set { SetValue(ExchangeSortModeProperty, value); }
        }

        public ObservableCollection<ExchangeConnectionViewModel> ConnectionLines
        {
            get { return (ObservableCollection<ExchangeConnectionViewModel>)GetValue(ConnectionLinesProperty); }
            set { SetValue(ConnectionLinesProperty, value); }
        }


        public string SourceFixtureName
        {
            get { return (string)GetValue(SourceFixtureNameProperty); }
            set { SetValue(SourceFixtureNameProperty, value); }
        }

        public string DestinationFixtureName
        {
            get { return (string)GetValue(DestinationFixtureNameProperty); }
            set { SetValue(DestinationFixtureNameProperty, value); }
        }

        public ObservableCollection<ExchangeSourceViewModel> SourceFixtures
        {
            get { return (ObservableCollection<ExchangeSourceViewModel>)GetValue(SourceFixturesProperty); }
            set { SetValue(SourceFixturesProperty, value); }
        }


        public ObservableCollection<ExchangeFunctionViewModel> SourceFunctions
        {
            get { return (ObservableCollection<ExchangeFunctionViewModel>)GetValue(SourceFunctionsProperty); }
            set { SetValue(SourceFunctionsProperty, value); }
        }

        public ObservableCollection<ExchangeDestinationFunctionViewModel> DestinationFunctions
        {
            get { return (ObservableCollection<ExchangeDestinationFunctionViewModel>)GetValue(DestinationFunctionsProperty); }
            set { SetValue(DestinationFunctionsProperty, value); }
        }

        public ObservableCollection<ExchangeControlViewModel> SourceControls
        {
            get { return (ObservableCollection<ExchangeControlViewModel>)GetValue(SourceControlsProperty); }
            set { SetValue(SourceControlsProperty, value); }
        }

        public ObservableCollection<ExchangeControlViewModel> DestinationControls
        {
            get { return (ObservableCollection<ExchangeControlViewModel>)GetValue(DestinationControlsProperty); }
            set { SetValue(DestinationControlsProperty, value); }
        }

        /// <summary>
        /// Each of these private grid and list box properties wraps its backing field. The
        /// inequality check only avoids assigning the same reference again, and none of these
        /// setters attaches handlers, unlike CurvesDataGrid.
        /// </summary>
        private QuickerDataGrid SourceControlsGrid
        {
            get
            {
                return sourceControlsGrid;
            }
            set
            {
                if (value != sourceControlsGrid)
                {
                    sourceControlsGrid = value;
                }
            }
        }

        private ListBox SourceFunctionsListBox
        {
            get
            {
                return sourceFunctionsListBox;
            }
            set
            {
                if (value != sourceFunctionsListBox)
                {
                    sourceFunctionsListBox = value;
                }
            }
        }

        private QuickerDataGrid DestinationControlsGrid
        {
            get
            {
                return destinationControlsGrid;
            }
            set
            {
                if (value != destinationControlsGrid)
                {
                    destinationControlsGrid = value;
                }
            }
        }

        private ListBox DestinationFunctionsListBox
        {
            get
            {
                return destinationFunctionsListBox;
            }
            set
            {
                if (this.destinationFunctionsListBox != value)
                {
                    this.destinationFunctionsListBox = value;
                }
            }
        }
        private ListBox SourceFixtureListBox
        {
            get
            {
                return sourceFixtureListBox;
            }
            set
            {
                if (this.sourceFixtureListBox != value)
                {
                    this.sourceFixtureListBox = value;
                }
            }
        }
        private ListBox DestinationFixtureListBox
        {
            get
            {
                return destinationFixtureListBox;
            }
            set
            {
                if (this.destinationFixtureListBox != value)
                {
                    this.destinationFixtureListBox = value;
                }
            }
        }

        /// <summary>
        /// Detaches all eight handlers from the old controller before storing the new one, so that
        /// an old controller can no longer drive this view. Assigning the same controller again
        /// unsubscribes and then resubscribes, so no handler is attached twice. Assigning null only
        /// detaches.
        /// </summary>
        public FixtureExchangeController ExchangeController
        {
            get { return this.exchangeController; }
            set
            {
                if (this.exchangeController != null)
                {
                    this.exchangeController.EditModeChanged -= this.exchangeController_EditModeChanged;
                    this.exchangeController.MappingsRefreshed -= this.exchangeController_MappingsRefreshed;
                    this.exchangeController.RangeChanged -= this.exchangeController_RangeChanged;
                    this.exchangeController.RangeEditModeChanged -= this.exchangeController_RangeEditModeChanged;
                    this.exchangeController.SelectionCleared -= this.exchangeController_SelectionCleared;
                    this.exchangeController.SortModeChanged -= this.exchangeController_SortModeChanged;
                    this.exchangeController.ApplyMappingsFailed -= this.exchangeController_ApplyMappingsFailed;
                    this.exchangeController.ApplyResetCancelSucceeded -= this.exchangeController_ApplyResetCancelSucceeded;
                }
                this.exchangeController = value;
                if (this.exchangeController != null)
                {
                    this.exchangeController.EditModeChanged += this.exchangeController_EditModeChanged;
                    this.exchangeController.MappingsRefreshed += this.exchangeController_MappingsRefreshed;
                    this.exchangeController.RangeChanged += this.exchangeController_RangeChanged;
                    this.exchangeController.RangeEditModeChanged += this.exchangeController_RangeEditModeChanged;
                    this.exchangeController.SelectionCleared += this.exchangeController_SelectionCleared;
                    this.exchangeController.SortModeChanged += this.exchangeController_SortModeChanged;
                    this.exchangeController.ApplyMappingsFailed += this.exchangeController_ApplyMappingsFailed;
                    this.exchangeController.ApplyResetCancelSucceeded += this.exchangeController_ApplyResetCancelSucceeded;
                }
            }
        }

        /// <summary>
        /// e.Data is true for attribute sort and false for channel sort. The handler marshals to
        /// the UI thread before the sort mode and controls are updated.
        /// </summary>
        private void exchangeController_SortModeChanged(object sender, EventArgs<bool> e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new BooleanHandler(this.OnSortModeChanged), e.Data);
                return;
            }
            this.OnSortModeChanged(e.Data);
        }

        private void OnSortModeChanged(bool attributeSort)
        {
            if (attributeSort)
            {
                this.ExchangeSortMode = ExchangeDisplay.FixtureExchangeSortMode.Attribute;
            }
            else
            {
                this.ExchangeSortMode = ExchangeDisplay.FixtureExchangeSortMode.Channel;
            }
            ReSyncControls();
        }

        /// <summary>
        /// Has no dispatcher check of its own and calls OnSelectionCleared on whatever thread
        /// raised the event.
        /// </summary>
        private void exchangeController_SelectionCleared(object sender, System.EventArgs e)
        {
            this.OnSelectionCleared();
        }

        private void exchangeController_RangeEditModeChanged(object sender, EventArgs<bool> e)
        {
            this.UpdateRangeEditMode(e.Data);
        }

        private void exchangeController_RangeChanged(object sender, EventArgs<AcwFunctionMappingBase> e)
        {
            this.OnRangeValueChanged(e.Data);
        }

        /// <summary>
        /// Mappings are refreshed first, then the edit flags are reset. ResetEditingFlags queues
        /// itself when off the UI thread, so in that case the flags clear after this handler
        /// returns.
        /// </summary>
        private void exchangeController_MappingsRefreshed(object sender, EventArgs<bool> e)
        {
            this.RefreshMappings(e.Data);
            this.ResetEditingFlags();
        }

        private void exchangeController_EditModeChanged(object sender, EventArgs<bool> e)
        {
            this.SetEditMode(e.Data);
        }

        /// <summary>
        /// Passes the list of user mappings that failed to apply on to OnApplyMappingsFailed on the
        /// UI thread.
        /// </summary>
        private void exchangeController_ApplyMappingsFailed(object sender, EventArgs<List<AcwUserMappingBase>> e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new UserMappingHandler(this.OnApplyMappingsFailed), e.Data);
                return;
            }
            this.OnApplyMappingsFailed(e.Data);
        }

        /// <summary>
        /// Fires the success event directly, on whatever thread raised it.
        /// </summary>
        private void exchangeController_ApplyResetCancelSucceeded(object sender, System.EventArgs e)
        {
            ContextExecutor.FireEvent("PatchViewControl.ApplyResetCancelSuccess");
        }

        /// <summary>
        /// Marshals to the UI thread, then clears allowMappingEdit and UnsavedChanges together once
        /// mappings have been refreshed.
        /// </summary>
        private void ResetEditingFlags()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(this.ResetEditingFlags));
                return;
            }
            this.allowMappingEdit = false;
            this.UnsavedChanges = false;
        }

        /// <summary>
        /// Cancel, Apply and Reset to Default only fire their events. Whatever handles those events
        /// does the actual work.
        /// </summary>
        private void CancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.FireEvent("PatchViewControl.CancelEditPressed");
        }

        private void ApplyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.FireEvent("PatchViewControl.ApplyEditPressed");
        }

        /// <summary>
        /// Asks the controller to flip range editing instead of setting InRangeEditMode here. The
        /// flag changes when the controller raises RangeEditModeChanged, which reaches
        /// UpdateRangeEditMode.
        /// </summary>
        private void EditRangesExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ExchangeController.SetRangeEditing(!this.InRangeEditMode);
        }

        private void ResetToDefaultExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.FireEvent("PatchViewControl.ResetToDefaultPressed");
        }


        /// <summary>
        /// The curves data grid.
        /// </summary>
        private QuickerDataGrid CurvesDataGrid
        {
            // The grid lives in PatchViewGrids.Instance rather than in a field of this control.
            // The setter moves the SelectedCellsChanged and PreviewMouseUp handlers from the old
            // grid to the new one.
            get { return PatchViewGrids.Instance.CurvesGrid; }
            set
            {
                if (value != PatchViewGrids.Instance.CurvesGrid)
                {
                    if (PatchViewGrids.Instance.CurvesGrid != null)
                    {
                        PatchViewGrids.Instance.CurvesGrid.SelectedCellsChanged -= CurvesDataGrid_SelectedCellsChanged;
                        PatchViewGrids.Instance.CurvesGrid.PreviewMouseUp -= CurvesDataGrid_PreviewMouseUp;
                    }
                    PatchViewGrids.Instance.CurvesGrid = value;
                    if (PatchViewGrids.Instance.CurvesGrid != null)
                    {
                        PatchViewGrids.Instance.CurvesGrid.SelectedCellsChanged += CurvesDataGrid_SelectedCellsChanged;
                        // The getter reads back the grid just stored, so this is the same instance
                        // as on the line above.
                        CurvesDataGrid.PreviewMouseUp += CurvesDataGrid_PreviewMouseUp;
                    }
                }
            }
        }


        /// <summary>
        /// Handles selection changes events from the Curves Data Grid.
        /// </summary>
        /// <param name="sender">the source</param>
        /// <param name="e">the arguments</param>
        private void CurvesDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // A cell selection made directly on the grid is treated as a preview, or in-progress,
            // selection. The final events follow from PreviewMouseUp.
            this.OnCurvesSelectionChange(true);
        }

        /// <summary>
        /// Seletion got changed
        /// </summary>
        /// <param name="preview">if true, the event is being updated as the selection changes</param>
        private void OnCurvesSelectionChange(bool preview)
        {
            // Skipped while updatingSelection is set, which SetCurvesSelection does while it edits
            // the cells itself, so its own edits are not echoed back. The finally block clears the
            // flag even if an exception is thrown.
            if (!updatingSelection && CurvesDataGrid != null)
            {
                try
                {
                    updatingSelection = true;
                    // Records that a selection gesture is under way. PreviewMouseUp uses this to
                    // decide whether to raise the final, non-preview selection events.
                    SelectionStarted = true;

                    // Keeps only cells whose column ControlId is among that row fixture's
                    // ControlIds, then takes each fixture once. For example, if row A has cells
                    // selected in two columns it owns and one it lacks, and row B has one cell in
                    // a column it owns, the result is A and B.
                    var fixtures =
                        CurvesDataGrid.SelectedCells.Where(cell => ((FixturePatchViewModel)cell.Item).FixtureInfo.ControlIds.ToList().Contains(((CurvesDataGridTextColumn)cell.Column).ControlId))
                        .ToList().SelectNotNull(cell => cell.Item as FixturePatchViewModel).Distinct();

                    // Iterates over a snapshot from ToArray, so removing from SelectedItems does
                    // not change the sequence being looped over.
                    foreach (var fix in SelectedItems.ToArray().Except(fixtures))
                    {
                        SelectedItems.Remove(fix);
                    }
                    
                    // Only fixtures not already selected are added, so the existing order of
                    // SelectedItems is kept and the context fixture becomes its first entry.
                    SelectedItems.AddRange(fixtures.Except(SelectedItems));
                    ContextFixture = SelectedItems.FirstOrDefault();
                    this.UpdateCurrentCurvesCell();

                    RaiseFixtureSelectionEvents(preview);

                    // Remembers the display index of the first selected cell's column, so that a
                    // later fixture selection reuses that column.
                    if (CurvesDataGrid.SelectedCells.Count > 0)
                    {
                        if (CurvesDataGrid.SelectedCells[0].Column != null)
                        {
                            SelectedCurvesColumn = CurvesDataGrid.SelectedCells[0].Column.DisplayIndex;
                        }
                    }
                }
                finally
                {
                    updatingSelection = false;
                }
            }
        }

        /// <summary>
        /// Puts the grid's current cell on the ContextFixture row, in the column at
        /// SelectedCurvesColumn. It falls back to the first column when no column has that display
        /// index, for example when the value is -1. A NullReferenceException is logged as a warning
        /// and swallowed, so the current cell is simply left unchanged.
        /// </summary>
        private void UpdateCurrentCurvesCell()
        {
            try
            {
                if (CurvesDataGrid != null && ContextFixture != null)
                {
                    var column = CurvesDataGrid.Columns.FirstOrDefault(col => col.DisplayIndex == SelectedCurvesColumn);
                    if (column == null)
                    {
                        column = CurvesDataGrid.Columns.FirstOrDefault();
                    }
                    // Finds ContextFixture by reference within SelectedItems. If it is not
                    // selected, the model is null and the cell has no row item.
                    var model = SelectedItems.FirstOrDefault(m => m == ContextFixture);
                    CurvesDataGrid.CurrentCell = new DataGridCellInfo(model, column);

                    ContextExecutor.FireEvent("PatchViewControl.Curves.SelectedCellChanged");
                }
            }
            catch (System.NullReferenceException unexpected)
            {
                ExceptionManager.LogException(unexpected, TraceEventType.Warning);
                return;
            }
        }

        /// <summary>
        /// The selected column. This is set so assigned on a selection change so the correct
        /// column will be selected when the user selects another fixture.
        /// </summary>
        public int SelectedCurvesColumn
        {
            get { return (int)GetValue(SelectedCurvesColumnProperty); }
            set { SetValue(SelectedCurvesColumnProperty, value); }
        }

        /// <summary>
        /// Reacts to a new SelectedCurvesColumn value. Null and -1 are ignored. In row or column
        /// selection mode the value is forced back to -1, which the first check ignores in turn. An
        /// editable target column reselects SelectedItems in that column. For a read-only target,
        /// the old index is restored if that column is editable; for example, moving from editable
        /// column 3 to read-only column 1 writes 3 back.
        /// </summary>
        private static void OnSelectedCurvesColumnChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null && (int)e.NewValue != -1)
            {
                var contrl = sender as PatchView;
                if (contrl != null && contrl.CurvesDataGrid != null)
                {
                    if (contrl.RowSelectionMode || contrl.ColumnSelectionMode)
                    {
                        contrl.SelectedCurvesColumn = -1;
                        return;
                    }
                    var column = contrl.CurvesDataGrid.Columns.FirstOrDefault(col => col.DisplayIndex == (int)e.NewValue);
                    if (column != null && !column.IsReadOnly)
                    {
                        contrl.SetCurvesSelection(contrl.SelectedItems, true, SelectionSource.ColumnChange);
                        contrl.UpdateCurrentCurvesCell();
                        return;
                    }
                    var oldcolumn = contrl.CurvesDataGrid.Columns.FirstOrDefault(col => col.DisplayIndex == (int)e.OldValue);
                    if (oldcolumn != null && !oldcolumn.IsReadOnly)
                    {
                        contrl.SelectedCurvesColumn = (int)e.OldValue;
                    }
                }
            }

        }

        /// <summary>
        /// Selects in the grid the fixtures of addToSelection that also appear in FilteredFixtures,
        /// all in one column. That column is the one at SelectedCurvesColumn, or Columns[0] when
        /// there is none, so the grid is expected to have at least one column. With clearFirst,
        /// ContextFixture becomes the first requested fixture even when the re-entry guard then
        /// skips the rest.
        /// </summary>
        private void SetCurvesSelection(IEnumerable<FixturePatchViewModel> addToSelection, bool clearFirst, SelectionSource source)
        {
            if (clearFirst)
            {
                ContextFixture = addToSelection.FirstOrDefault();
            }
            if (!updatingSelection && CurvesDataGrid != null)
            {
                bool selectionChanged = false;
                try
                {
                    updatingSelection = true;

                    var column = CurvesDataGrid.Columns.FirstOrDefault(col => col.DisplayIndex == SelectedCurvesColumn);
                    if (column == null)
                    {
                        column = CurvesDataGrid.Columns[0];
                    }
                    // Join keeps the order of addToSelection and drops fixtures that are filtered
                    // out. The query is deferred and is enumerated both in the comparison and in
                    // the add loop.
                    var selectedCells = addToSelection.Join(FilteredFixtures, model => model, model => model, (model1, model2) => new DataGridCellInfo(model1, column));
                    // The comparison is ordered and uses DataGridCellInfoComparer, so the same
                    // cells in a different order also count as a change. For example, an empty
                    // request with clearFirst on a grid with selected cells clears them all.
                    selectionChanged = !selectedCells.SequenceEqual(CurvesDataGrid.SelectedCells, DataGridCellInfoComparer.Instance);
                    // If the row selection has changed in any way then update
                    if (selectionChanged)
                    {
                        if (clearFirst)
                        {
                            CurvesDataGrid.SelectedCells.Clear();
                        }
                        foreach (var dataGridCellInfo in selectedCells)
                        {
                            // Without clearFirst, cells already selected are not added a second
                            // time.
                            if (clearFirst || !CurvesDataGrid.SelectedCells.Contains(dataGridCellInfo))
                            {
                                CurvesDataGrid.SelectedCells.Add(dataGridCellInfo);
                            }
                        }
                        SelectedCurvesColumn = column.DisplayIndex;

                        // Handles, Touch and FixtureChange scroll only to the row, ColumnChange
                        // also scrolls to the column, and any other source does not scroll.
                        switch (source)
                        {
                            case SelectionSource.Handles:
                            case SelectionSource.Touch:
                            case SelectionSource.FixtureChange:
                                CurvesDataGrid.ScrollToItem(ContextFixture, false, false);
                                break;
                            case SelectionSource.ColumnChange:
                                CurvesDataGrid.ScrollToItem(ContextFixture, CurvesDataGrid.Columns.IndexOf(column), false, false);
                                break;
                        }
                        // Changes from Handles update SelectedItems here and skip the call back
                        // into OnCurvesSelectionChange below. For every other source, that call
                        // runs after updatingSelection is cleared so that it is not blocked, and
                        // it raises final (non-preview) selection events.
                        if (source == SelectionSource.Handles)
                        {
                            if (clearFirst)
                            {
                                SelectedItems.Clear();
                            }
                            SelectedItems.AddRange(addToSelection.Except(SelectedItems));
                        }
                    }
                }
                finally
                {
                    updatingSelection = false;
                }
                if (source != SelectionSource.Handles && selectionChanged)
                {
                    OnCurvesSelectionChange(false);
                }
            }
        }

        /// <summary>
        /// The final selection events are raised only if a grid selection started since the last
        /// mouse-up, and the flag is then reset. The clicked element is then walked up the visual
        /// tree to the nearest cell, column header, row, row header or the grid itself.
        /// </summary>
        private void CurvesDataGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.SelectionStarted)
            {
                this.RaiseFixtureSelectionEvents(false);
            }
            this.SelectionStarted = false;
            if (this.CurvesDataGrid != null)
            {
                DependencyObject originalSource = e.OriginalSource as DependencyObject;
                while (originalSource != null && //walks up the tree until it finds the cell, header, row, etc
                    !(originalSource is DataGridCell) && !(originalSource is DataGridColumnHeader) && !(originalSource is DataGridRow) && !(originalSource is DataGridRowHeader) && !(originalSource is DataGrid))
                {
                    originalSource = VisualTreeHelper.GetParent(originalSource);
                }
                if (originalSource is DataGridColumnHeader)//header part, change selected attribute
                {
                    DataGridColumnHeader columnHeader = (DataGridColumnHeader)originalSource;
                    // The condition reads SelectedCurvesColumn back after assigning it, so it
                    // fails when the index did not stick, unless row selection mode is on. When it
                    // passes, every filtered fixture is selected in that column and the column
                    // event carries the column's control id.
                    SelectedCurvesColumn = columnHeader.DisplayIndex;
                    if (columnHeader.Column != null && (SelectedCurvesColumn == columnHeader.DisplayIndex || RowSelectionMode))
                    {
                        SetCurvesSelection(FilteredFixtures, true, SelectionSource.Touch);
                        int controlId = ((CurvesDataGridTextColumn)columnHeader.Column).ControlId;
                        var col = GetDisplayColumn(columnHeader.Column);
                        ContextExecutor.FireEvent(GetColumnEvent(col), new ActionParameter("controlId", controlId));                        
                    }
                }
                else if (originalSource is DataGridCell)
                {
                    Columns col = GetDisplayColumn(((DataGridCell)originalSource).Column);
                    // Only cells inside a row and beyond the first two display positions fire an
                    // attribute event.
                    if (originalSource.FindVisualParent<DataGridRow>() != null && ((DataGridCell)originalSource).Column.DisplayIndex > 1)
                    {
                        int controlId = ((CurvesDataGridTextColumn)((DataGridCell)originalSource).Column).ControlId;
                        RaiseAttributeSelectedEvent(col, controlId);
                    }
                }
                else if (originalSource is DataGridRowHeader)//clicked on a fixture name
                {
                    DataGridRowHeader rowHeader = (DataGridRowHeader)originalSource;
                    if (rowHeader.DataContext is FixturePatchViewModel)
                    {
                        SetCurvesSelection(((FixturePatchViewModel)rowHeader.DataContext).ToEnumerable(), true, SelectionSource.Touch);
                    }
                }
                else if (originalSource is DataGridRow || e.OriginalSource is ScrollViewer)//background, clear the selection
                {
                    SetCurvesSelection(Enumerable.Empty<FixturePatchViewModel>(), true, SelectionSource.Touch);
                }
            }
        }

        /// <summary>
        /// Fires the column's event only when at least one selected fixture has the given control
        /// id. Otherwise it reports PatchViewControl.Curves.InvalidAttribute, and with a null
        /// SelectedItems it fires nothing.
        /// </summary>
        protected void RaiseAttributeSelectedEvent(Columns column, int controlId)
        {
            if (this.SelectedItems != null)
            {
                if (this.SelectedItems.Any(fix => fix.FixtureInfo.ControlIds.Contains(controlId)))
                {
                    ContextExecutor.FireEvent(GetColumnEvent(column), new ActionParameter("controlId", controlId));
                }
                else
                {
                    ContextExecutor.FireEvent("PatchViewControl.Curves.InvalidAttribute");
                }
            }
        }

        /// <summary>
        /// The curves presenter.
        /// </summary>
        public ContentPresenter CurvesPresenter
        {
            // The setter moves the Loaded handler from the previous presenter to the new one, and
            // does nothing when the same presenter is assigned again.
            get
            {
                return curvesPresenter;
            }
            set
            {
                if (curvesPresenter != value)
                {
                    {
                        if (curvesPresenter != null)
                        {
                            curvesPresenter.Loaded -= curvesPresenter_Loaded;
                        }
                    }
                    curvesPresenter = value;
                    {
                        if (curvesPresenter != null)
                        {
                            curvesPresenter.Loaded += curvesPresenter_Loaded;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the visible behaviour of the fixtures, which is only for display purposes.
        /// </summary>
        public AttributeBehaviours VisibleBehaviour
        {
            // On a real change, the new behaviour is passed to the cell converter before the
            // behaviour cells are refreshed, so that the refresh uses it. The change event is then
            // fired. Setting the current value again does nothing.
            get
            {
                return visibleBehaviour;
            }
            set
            {
                if (this.visibleBehaviour != value)
                {
                    visibleBehaviour = value;
                    this.behaviourCellConverter.VisibleBehaviour = value;
                    this.RefreshBehaviourCells();
                    ContextExecutor.FireEvent("PatchViewControl.Curves.VisibleBehaviourChanged");
                }
            }
        }
    }
   }
