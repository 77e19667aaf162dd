/*
 * Keeps the patch grid's cell selection, its SelectedItems view-model list and the published
 * fixture-handle selection in step, and turns touch, cursor and menu actions into selection
 * changes. Property notifications from the action framework are moved onto the UI thread and
 * copied into the control's own properties. Selection changes go through SetSelection, which can
 * switch the shown DMX line and retry later on the dispatcher before it updates the grid cells.
 * The shared updatingSelection flag stops the grid's own change events and echoed handle updates
 * from re-entering while a change is being applied. OnSelectionChange and
 * RaiseFixtureSelectionEvents then rebuild SelectedItems from the grid and fire the fixture and
 * dimmer selection events.
 */
using Weltezo.Acw;

using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;

using Weltezo.Menus;

using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;

using Weltezo.Personality;

using Weltezo.Screens.Touch.ViewModels;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel.DataAnnotations;
using System.Timers;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Touch.Controls
{
    public partial class PatchView
        : SkinableScreenControl, IPatchViewFilter
    {

#region Necessary overrides

        /// <summary>
        /// Handles notifications only on the UI thread. After the base handler runs, each known
        /// property id is copied into the matching local property. Unknown ids reach only the base
        /// handler.
        /// </summary>
        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                base.OnPropertyChanged(e);

                switch (e.PropertyId)
                {
                    case "CurrentDmxLine":
                        // The incoming line number is reduced by one before it is stored, so a
                        // CurrentDmxLine of 1 becomes SelectedDmxLine 0. A null or differently
                        // typed NewValue makes these direct casts throw.
                        SelectedDmxLine = (int)e.NewValue - 1;
                        break;

                    case "UpdatedDmxLine":
                        UpdatedDmxLine = (int)e.NewValue;
                        break;

                    case "CurrentDmxAssignment":
                        CurrentDmxAssignment = (ObservableDmxAssignment)e.NewValue;
                        break;

                    case "CurrentFixtureType":
                        SelectedFixtureTypeId = (int)e.NewValue;
                        break;

                    case "ShowCells":
                        ShowCells = (bool)e.NewValue;
                        break;

                    case "ShowParkedAddress":
                        ShowParkedAddress = (bool)e.NewValue;
                        break;

                    case "SelectedManufacturer":
                        FixedMake = (string)e.NewValue;
                        break;
                    case "SelectedModel":
                        FixedModel = (string)e.NewValue;
                        break;
                    case "PersonalityFilterString":
                        FilterText = (string)e.NewValue;
                        break;
                    case "PersonalityFilterEdit":
                        IsFilterEditing = (bool)e.NewValue;
                        break;
                    case "InEditMode":
                        InEditMode = (bool)e.NewValue;
                        break;
                    case "InRangeEditMode":
                        InRangeEditMode = (bool)e.NewValue;
                        break;
                    case "EditError":
                        EditError = (bool)e.NewValue;
                        break;
                    case "ExchangeSortMode":
                        ExchangeSortMode = (ExchangeDisplay.FixtureExchangeSortMode)e.NewValue;
                        break;
                    case "RowSelectionMode":
                        RowSelectionMode = (bool)e.NewValue;
                        break;
                    case "ColumnSelectionMode":
                        ColumnSelectionMode = (bool)e.NewValue;
                        break;
                    case "SortColumn":
                        SortColumn = (Columns)e.NewValue;
                        break;
                    case "PFVisibility":
                        PFVisibility = (int)e.NewValue;
                        break;
                    case "PLVisibility":
                        PLVisibility = (int)e.NewValue;
                        break;
                    case "RDMVisibility":
                        RDMVisibility = (int)e.NewValue;
                        break;
                    case "VisibleBehaviour":
                        VisibleBehaviour = (AttributeBehaviours)e.NewValue;
                        break;
                    case "IsEditing":
                        IsEditing = (bool)e.NewValue;
                        break;
                    case "SelectedFixtures":
                        // The as-cast turns any value that is not an IEnumerable<Handle> into null
                        // instead of throwing.
                        SelectedFixtures = e.NewValue as IEnumerable<Handle>;
                        break;
                }
            }
            else
            {
                // Re-posts the same event args asynchronously, so the caller returns before the
                // property is applied.
                Dispatcher.BeginInvoke(new Action(() => { OnPropertyChanged(e); }));
            }
        }

#endregion

#region Selection handling

        /// <summary>
        /// Turns a list of fixture handles into view models and replaces the grid selection with
        /// them. It does nothing while updatingSelection is set, so handle updates echoed back
        /// during a grid-driven change cannot start a second change.
        /// </summary>
        private void SetSelection(IEnumerable<Handle> newSelection, SelectionSource source)
        {
            if (!this.updatingSelection)
            {
                IEnumerable<FixturePatchViewModel> newSelectedItems = null;

                if (newSelection != null)
                {
                    // The first query finds, in PatchedFixtures, the models for handles that are
                    // not yet selected. The second joins in newSelection order over the current
                    // SelectedItems plus those new models, so models that are already selected are
                    // reused. For example, with newSelection [B, A] and A already selected, the
                    // result is B's model or models followed by A's.
                    newSelectedItems = (from model in PatchedFixtures
                                        join handle in (newSelection.Except(SelectedItems.Select(model => model.Handle)))
                                            on model.Handle equals handle
                                        select model);

                    newSelectedItems = (from handle in newSelection
                                        join model in SelectedItems.Union(newSelectedItems)
                                            on handle equals model.Handle                                            
                                        select model);
                }
                else
                {
                    // A null handle list clears the selection.
                    newSelectedItems = Enumerable.Empty<FixturePatchViewModel>();
                }

                SetSelection(newSelectedItems, true, source, true, false);
            }
        }

        /// <summary>
        /// Applies a selection to the grid. When clearFirst is set, ContextFixture becomes the
        /// first requested model even if the guard below then skips the rest. After the grid is
        /// updated, the change is published unless it came from Handles.
        /// </summary>
        private void SetSelection(IEnumerable<FixturePatchViewModel> addToSelection, bool clearFirst, SelectionSource source, bool changeUniverse, bool continueEdit)
        {
            if (clearFirst)
            {
                this.ContextFixture = addToSelection.FirstOrDefault();
            }

            if (!updatingSelection && this.DataGrid != null)
            {
                bool changeEventsRequired = false;

                try
                {
                    updatingSelection = true;

                    // Every cell is selected in the column whose DisplayIndex equals
                    // SelectedColumn. If no column matches, the first column is used.
                    var column = this.DataGrid.Columns.FirstOrDefault(col => col.DisplayIndex == this.SelectedColumn);

                    if (column == null)
                    {
                        column = this.DataGrid.Columns[0];
                    }

                    // Keeps only the requested models that appear in FilteredFixtures, so rows
                    // hidden by the current filter or line get no cell.
                    var newCells = from model1 in addToSelection
                                   join model2 in this.FilteredFixtures
                                    on model1 equals model2

                                   select new DataGridCellInfo(model1, column);


                    if (changeUniverse && newCells.Count() < addToSelection.Count())
                    {
                        var universes = from selected in addToSelection
                                        group selected by
                                             selected.FixtureInfo.FixtureInfo.DmxAddress.AbsoluteAddress() < 0 ? -1 :
                                                selected.FixtureInfo.FixtureInfo.DmxAddress.Universe into g
                                        select g.Key;

                        if (universes.Count() == 1)
                        {
                            // The guard is released before the line changes, so it is not held
                            // across that change.
                            updatingSelection = false;

                            this.SelectedDmxLine = universes.First();
                            
                            // The retry runs at Background priority with changeUniverse false, so
                            // it cannot switch lines again. ToList snapshots the requested models
                            // for that later call.
                            Dispatcher.BeginInvoke(new Action<IEnumerable<FixturePatchViewModel>, bool, SelectionSource, bool, bool>(SetSelection), DispatcherPriority.Background, addToSelection.ToList(), clearFirst, source, false, continueEdit);

                            // Returning inside the try still runs the finally block, so the guard
                            // is reset and SetCurvesSelection runs for this early exit too.
                            return;
                        }                       
                    }

                    // Compares the new cells with the grid's current cells, in order, using
                    // DataGridCellInfoComparer. If they already match, nothing is changed and no
                    // selection events fire.
                    changeEventsRequired = !newCells.SequenceEqual(this.DataGrid.SelectedCells, DataGridCellInfoComparer.Instance);

                    if (changeEventsRequired)
                    {
                        // update the dataGrid selection
                        if (clearFirst)
                        {
                            this.DataGrid.SelectedCells.Clear();
                        }

                        foreach (var newCell in newCells)
                        {
                            // When adding to the selection, cells that are already selected are
                            // skipped so they are not added twice.
                            if (clearFirst || !this.DataGrid.SelectedCells.Contains(newCell))
                            {
                                this.DataGrid.SelectedCells.Add(newCell);
                            }
                        }

                        // Update the selectedColumn so the proper column is selected
                        this.SelectedColumn = column.DisplayIndex;

                        // Touch, handle, cursor and recall selections scroll vertically to
                        // ContextFixture. ColumnChange also scrolls to the chosen column. Other
                        // sources do not scroll.
                        switch (source)
                        {
                            case SelectionSource.Touch:
                            case SelectionSource.Handles:
                            case SelectionSource.Cursor:
                            case SelectionSource.Recall:
                                this.DataGrid.ScrollToItem(this.ContextFixture, false, false);
                                break;
                            case SelectionSource.ColumnChange:
                                this.DataGrid.ScrollToItem(this.ContextFixture, this.DataGrid.Columns.IndexOf(column), false, false);
                                break;
                        }

                        // A Handles selection comes from outside, and its grid changes are ignored
                        // by OnSelectionChange while the guard is set. SelectedItems is therefore
                        // updated here directly, and no fixture events are raised for it.
                        if (source == SelectionSource.Handles)
                        {
                            if (!continueEdit)
                            {
                                this.EndEdit(false);
                            }

                            if (clearFirst)
                            {
                                this.SelectedItems.Clear();
                            }

                            this.SelectedItems.AddRange(addToSelection.Except(this.SelectedItems));
                        }
                    }
                }
                finally
                {
                    updatingSelection = false;

                    // Sits in the finally block so the curves view gets the same selection whether
                    // the grid update finished, returned early or threw.
                    this.SetCurvesSelection(addToSelection, clearFirst, source);
                }

                // Publishes only after the guard is released, and only when the grid's cells
                // actually changed.
                if (source != SelectionSource.Handles && changeEventsRequired)
                {
                    this.OnSelectionChange(false, continueEdit);
                }
            }
        }

        

        /// <summary>
        /// Fires preview selection events whenever the grid's cells change. Changes made from
        /// inside SetSelection fall under the guard and are ignored.
        /// </summary>
        private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            this.OnSelectionChange(true, false);
        }

        /// <summary>
        /// Rebuilds SelectedItems from the grid's selected cells. It drops models that are no
        /// longer selected, appends newly selected ones in grid order, makes the first item the
        /// context fixture, and then fires the selection events. SelectionStarted lets the next
        /// mouse-up send the final, non-preview events.
        /// </summary>
        private void OnSelectionChange(bool preview, bool continueEdit)
        {           
            if (!updatingSelection && this.DataGrid != null)
            {
                try
                {
                    updatingSelection = true;
                    this.SelectionStarted = true;

                    if (!continueEdit)
                    {
                        this.EndEdit(false);
                    }

                    // Update the SelectedItems collection in the view model to reflect the datagrid
                    // selection.
                    var newSelectedModels =
                        (this.DataGrid.SelectedCells
                            .SelectNotNull(cell => cell.Item as FixturePatchViewModel)
                            .Distinct());

                    // Except is lazy over SelectedItems, so ToArray takes the list of removals
                    // before the collection is changed.
                    var removeFromSelection = this.SelectedItems.Except(newSelectedModels);

                    foreach (var model in removeFromSelection.ToArray())
                    {
                        this.SelectedItems.Remove(model);
                    }

                    this.SelectedItems.AddRange(newSelectedModels.Except(this.SelectedItems));

                    this.ContextFixture = this.SelectedItems.FirstOrDefault();

                    // Update the current cell.
                    this.UpdateCurrentCell();

                    this.RaiseFixtureSelectionEvents(preview);

                    // The first selected cell's column becomes SelectedColumn. Cells with a null
                    // Column leave it unchanged.
                    if (this.DataGrid.SelectedCells.Count > 0)
                    {
                        if (this.DataGrid.SelectedCells[0].Column != null)
                        {
                            this.SelectedColumn = this.DataGrid.SelectedCells[0].Column.DisplayIndex;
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
        /// Fires a fixtures event only when the selected handles differ, in order, from
        /// SelectedFixtures or when SelectedFixtures is null. The dimmers event always fires.
        /// </summary>
        private void RaiseFixtureSelectionEvents(bool preview)
        {
            var selectedHandles = this.SelectedItems.Select(model => model.Handle).Distinct();

            if (this.SelectedFixtures == null || !this.SelectedFixtures.SequenceEqual(selectedHandles))
            {
                this.ContextExecutor.FireEvent(preview ? "PatchViewControl.PreviewFixturesSelected" : "PatchViewControl.FixturesSelected", new ActionParameter("handles", selectedHandles));
            }

            // Builds a dictionary from each handle to the DMX addresses of its selected rows that
            // are extra dimmers or dimmer fixtures. For example, two selected rows of fixture H at
            // addresses 1 and 2 give {H: [1, 2]}. Handles without such rows are left out.
            this.ContextExecutor.FireEvent(
                preview ? "PatchViewControl.PreviewDimmersSelected" : "PatchViewControl.DimmersSelected",
                new ActionParameter("dimmers",
                    (from model in this.SelectedItems
                     where model.IsExtraDimmer || model.FixtureInfo.IsDimmer
                     group model by model.Handle into g
                     select new { Fixture = g.Key, Dimmers = g.Select(model => model.DmxAddress) })
                     .ToDictionary(item => item.Fixture, item => item.Dimmers)
                )
            );
        }

        /// <summary>
        /// Moves the grid's current cell to the context fixture in the selected column, falling
        /// back to the first column. If ContextFixture is not in SelectedItems, the cell is built
        /// with a null item. A NullReferenceException here is logged as a warning instead of being
        /// thrown.
        /// </summary>
        private void UpdateCurrentCell()
        {
            try
            {
                if (this.DataGrid != null && this.ContextFixture != null)
                {
                    var column = this.DataGrid.Columns.FirstOrDefault(col => col.DisplayIndex == this.SelectedColumn);

                    if (column == null)
                    {
                        column = this.DataGrid.Columns.FirstOrDefault();
                    }

                    var model = this.SelectedItems.FirstOrDefault(m => m == this.ContextFixture);

                    this.DataGrid.CurrentCell = new DataGridCellInfo(model, column);
                }
            }
            catch(NullReferenceException e)
            {
                ExceptionManager.LogException(e, TraceEventType.Warning);
            }

        }

#endregion

#region UI Handling

        /// <summary>
        /// On button release, this first sends the final fixture events for a selection started by
        /// a drag or cell press. It then walks up the visual tree from the element that was hit to
        /// the nearest grid cell, header, row or the grid itself, and acts on that part.
        /// </summary>
        private void DataGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Fire the fixture Selected events if a mouse button has been released on the DataGrid
            // following a drag operation or cell select operation.
            if (SelectionStarted)
            {
                this.RaiseFixtureSelectionEvents(false);
            }

            SelectionStarted = false;

            if (DataGrid != null)
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // Workout what part of the DataGrid/screen has been pressed.
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader) && !(dep is DataGridRow) && !(dep is DataGridRowHeader) && !(dep is DataGrid))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }


                if (dep is DataGridColumnHeader)
                {
                    var header = (DataGridColumnHeader)dep;

                    // In column-selection mode, tapping a header only reports the column, and only
                    // when that column can be sorted.
                    if (this.ColumnSelectionMode && header.Column != null)
                    {
                        // Fire the columnSelected event so that we can update the position of the
                        // slider.
                        var column = GetDisplayColumn(header.Column);

                        if (this.IsColumnSortable(column))
                        {
                            this.ContextExecutor.FireEvent("PatchViewControl.ColumnSelected", new ActionParameter("column", column));
                        }
                    }
                    else if (!this.ColumnSelectionMode)
                    {
                        // Outside column-selection mode, tapping a header makes that column
                        // current and selects every filtered fixture in it.
                        this.SelectedColumn = header.DisplayIndex;

                        if (this.SelectedColumn == header.DisplayIndex || this.RowSelectionMode)
                        {
                            this.SetSelection(this.FilteredFixtures, true, SelectionSource.Touch, false, false);
                        }
                    }
                }
                else if (dep is DataGridCell)
                {
                    var cell = (DataGridCell)dep;
                    var column = GetDisplayColumn(cell.Column);

                    // In column-selection mode, tapping a cell also only reports sortable columns,
                    // and the row selection is left alone.
                    if (this.ColumnSelectionMode)
                    {
                        if (this.IsColumnSortable(column))
                        {
                            // Fire the columnSelected event so that we can update the position of the
                            // slider.
                            this.ContextExecutor.FireEvent("PatchViewControl.ColumnSelected", new ActionParameter("column", column));
                        }
                    }
                    else
                    {
                        // Tapping an editable cell asks for an edit. Tapping a button cell fires
                        // that column's event for the fixture in the cell's row.
                        if (IsColumnEditable(column))
                        {
                            this.ContextExecutor.FireEvent("PatchViewControl.BeginEdit");
                        }
                        else if (this.IsColumnButton(column))
                        {
                            // if we click on a button, find the row and call the button's function.
                            var row = cell.FindVisualParent<DataGridRow>();

                            if (row != null)
                            {
                                RaisePropertySelectedEvent(row.Item as FixturePatchViewModel, column);
                            }
                        }
                    }
                }

                else if (dep is DataGridRowHeader)
                {
                    var rowHeader = (DataGridRowHeader)dep;

                    // Tapping a row header selects only that row's fixture.
                    if (rowHeader.DataContext is FixturePatchViewModel)
                    {
                        this.SetSelection(((FixturePatchViewModel)rowHeader.DataContext).ToEnumerable(), true, SelectionSource.Touch, false, false);
                    }

                }
                else if ((dep is DataGridRow) || (e.OriginalSource is ScrollViewer))
                {
                    // Just clear the selection if the user has clicked on the border background.
                    this.SetSelection(Enumerable.Empty<FixturePatchViewModel>(), true, SelectionSource.Touch, false, false);
                }
            }
        }

        /// <summary>
        /// Fires the event tied to the column, passing the fixture's handle. A null model fires
        /// nothing.
        /// </summary>
        protected void RaisePropertySelectedEvent(FixturePatchViewModel model, PatchView.Columns column)
        {
            if (model != null)
            {
                this.ContextExecutor.FireEvent(GetColumnEvent(column), new ActionParameter("fixtureHandle", model.Handle));
            }
        }

#endregion

#region Menu handling

        /// <summary>
        /// Selects the row just above the last selected item in FilteredFixtures. With no
        /// selection, or when the last selected item is the top row or not shown, it wraps to the
        /// last row. For example, in [A, B, C] with C last selected it picks B, and with A last
        /// selected it picks C. Shift adds the row instead of replacing the selection.
        /// </summary>
        [MenuAction("RowUp", typeof(BooleanHandler))]
        public void RowUp(bool shift)
        {
            if (Dispatcher.CheckAccess())
            {
                FixturePatchViewModel toSelect = null;

                var lastSelected = this.SelectedItems.LastOrDefault();

                if (lastSelected != null)
                {
                    // The predicate matches the item whose next neighbour is the last selected
                    // model. It calls Count() and the indexer for every element.
                    toSelect = this.FilteredFixtures.Where((model, index) => index+1 < FilteredFixtures.Count() && FilteredFixtures[index + 1] == lastSelected).FirstOrDefault();
                }

                if (toSelect == null)
                {
                    toSelect = this.FilteredFixtures.LastOrDefault();
                }

                if (toSelect != null)
                {
                    this.SetSelection(toSelect.ToEnumerable(), !shift, SelectionSource.Cursor, false, false);
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new BooleanHandler(this.RowUp), shift);
            }
        }

        [MenuAction("RowDown", typeof(BooleanHandler))]
        public void RowDown(bool shift)
        {
            if (Dispatcher.CheckAccess())
            {
                RowDown(shift, false);
            }
            else
            {
                Dispatcher.BeginInvoke(new BooleanHandler(this.RowDown), shift);
            }
        }
        /// <summary>
        /// Mirrors RowUp: it picks the item whose previous neighbour is the last selected model and
        /// wraps to the first row. continueEdit is passed through so an edit in progress can be
        /// kept.
        /// </summary>
        private void RowDown(bool shift, bool continueEdit)
        {
            FixturePatchViewModel toSelect = null;

            var lastSelected = this.SelectedItems.LastOrDefault();

            if (lastSelected != null)
            {
                toSelect = this.FilteredFixtures.Where((model, index) => index > 0 && FilteredFixtures[index - 1] == lastSelected).FirstOrDefault();
            }

            if (toSelect == null)
            {
                toSelect = this.FilteredFixtures.FirstOrDefault();
            }

            if (toSelect != null)
            {
                this.SetSelection(toSelect.ToEnumerable(), !shift, SelectionSource.Cursor, false, continueEdit);
            }
        }

        /// <summary>
        /// Works only with exactly one row selected. It commits the current edit, moves down one
        /// row while keeping edit mode, makes the new row's cell current, starts editing there and
        /// fires ContinueEdit. From another thread it waits synchronously through Invoke, unlike
        /// the other actions.
        /// </summary>
        [MenuAction("EditCellDown", typeof(VoidHandler))]
        public void EditCellDown()
        {
            if (Dispatcher.CheckAccess())
            {
                if (this.SelectedItems.Count == 1)
                {
                    this.EndEdit(true);
                    this.RowDown(false, true);
                    this.UpdateCurrentCell();
                    this.DataGrid.BeginEdit();
                    Provider.FireEvent("PatchViewControl.ContinueEdit");
                }
            }
            else
            {
                Dispatcher.Invoke(new VoidHandler(this.EditCellDown));
            }
        }

        /// <summary>
        /// Steps down from the display index just left of SelectedColumn to 0 and stops at the
        /// first existing column that is not read-only. For example, with column 3 selected, column
        /// 2 read-only and column 1 editable, it selects 1. If no such column exists,
        /// SelectedColumn is unchanged.
        /// </summary>
        [MenuAction("ColumnLeft", typeof(VoidHandler))]
        public void ColumnLeft()
        {
            if (Dispatcher.CheckAccess())
            {

                if (this.DataGrid != null)
                {
                    int newColumn = 0;

                    newColumn = this.SelectedColumn - 1;

                    while (newColumn >= 0)
                    {
                        var column = this.DataGrid.Columns.FirstOrDefault(col => col.DisplayIndex == newColumn);

                        if (column != null && !column.IsReadOnly)
                        {
                            this.SelectedColumn = newColumn;
                            break;
                        }

                        newColumn--;
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(this.ColumnLeft));
            }

        }


#endregion
    }
}
