/*
 * Keeps a touch-screen patch grid in step with the fixture controller: each fixture handle is
 * expanded into handle/DMX-address rows, and the rows are filtered and sorted into
 * FilteredFixtures. Fixture change events and the parked-address switch queue
 * UpdateFixturesCallback on workQueue. UpdateFixtures runs on the dispatcher and rebuilds
 * PatchedFixtures first, because Filter, UpdateAvailableLines and UpdateFixtureTypes all read it.
 * List box selections are routed into the SelectedDmxLine and SelectedFixtureTypeId dependency
 * properties. Their change handlers update the shared filters dictionary and fire context events.
 * Grid edits are never committed by the DataGrid itself: CellEditEnding records the editing cell
 * and text box, and EndEdit later releases them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.IconLibrary;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.PatchDisplay;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper;
namespace Weltezo.Screens.Touch.Controls;
public partial class PatchView : SkinableScreenControl, IPatchViewFilter
{
    /// <summary>
    /// Moves the selection to the nearest column to the right, by display index, that is not
    /// read-only. Calls from other threads are re-posted to the dispatcher. Example: SelectedColumn
    /// 2, with display index 3 read-only and 4 editable, ends at 4. If no editable column lies to
    /// the right, SelectedColumn stays unchanged.
    /// </summary>
    [MenuAction("ColumnRight", typeof(VoidHandler), null, false, MenuAPIVisibility.Public)]
    public void ColumnRight()
    {
        if (!base.Dispatcher.CheckAccess())
        {
            base.Dispatcher.BeginInvoke(new VoidHandler(ColumnRight));
            return;
        }
        if (DataGrid == null)
        {
            return;
        }
        int newColumn = 0;
        newColumn = SelectedColumn + 1;
        // The bound is the column count, so display indices are taken to run from zero to Count -
        // 1; an index with no matching column is simply skipped.
        while (newColumn < DataGrid.Columns.Count)
        {
            DataGridColumn col2 = DataGrid.Columns.FirstOrDefault((DataGridColumn col) => col.DisplayIndex == newColumn);
            if (col2 != null && !col2.IsReadOnly)
            {
                SelectedColumn = newColumn;
                break;
            }
            newColumn++;
        }
    }

    /// <summary>
    /// Returns false when the grid has no current cell or no column sits at SelectedColumn. It also
    /// returns false for the user-number and DMX-address columns while any selected row is a cell,
    /// so those two values are not edited for cell rows.
    /// </summary>
    private bool IsEditValid()
    {
        if (DataGrid == null || !DataGrid.CurrentCell.IsValid)
        {
            return false;
        }
        DataGridColumn column = DataGrid.Columns.FirstOrDefault((DataGridColumn col) => col.DisplayIndex == SelectedColumn);
        if (column == null)
        {
            return false;
        }
        Columns displayColumn = GetDisplayColumn(column);
        if ((displayColumn == Columns.UserNumber || displayColumn == Columns.DmxAddress) && SelectedItems.Any((FixturePatchViewModel m) => m.IsCell))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// An edit goes ahead only when EditingEventArgs is null, which is the case when BeginEdit is
    /// called without an input event; any edit started directly by mouse or keyboard input is
    /// cancelled. Editable columns fire their column-specific event before the general BeginEdit
    /// event.
    /// </summary>
    private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
    {
        if (e.EditingEventArgs == null)
        {
            Columns columns = GetDisplayColumn(e.Column);
            if (IsColumnEditable(columns))
            {
                base.ContextExecutor.FireEvent(GetColumnEvent(columns));
                base.ContextExecutor.FireEvent("PatchViewControl.BeginEdit");
            }
            else
            {
                e.Cancel = true;
            }
        }
        else
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Cancels the grid's own edit and fires EndEdit unless another edit follows straight on. It
    /// then clears the cell and text box recorded by DataGrid_CellEditEnding, disposing the
    /// TextInputControl found in the text box template.
    /// </summary>
    private void EndEdit(bool continueEdit)
    {
        DataGrid.CancelEdit();
        if (!continueEdit)
        {
            base.ContextExecutor.FireEvent("PatchViewControl.EndEdit");
        }
        if (editingCell != null)
        {
            editingCell.IsEditing = false;
            editingCell = null;
        }
        if (editingTextBox != null)
        {
            if (editingTextBox.Template.FindName("textInput", editingTextBox) is TextInputControl textInput)
            {
                textInput.Dispose();
            }
            editingTextBox = null;
        }
    }

    /// <summary>
    /// Records the editing cell and text box so EndEdit can reset them. When the editor is a
    /// ContentPresenter, the TextBox is taken as its first visual child.
    /// </summary>
    private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        FrameworkElement editingElement = e.EditingElement;
        if (editingElement != null)
        {
            editingCell = editingElement.Parent as DataGridCell;
            editingTextBox = ((editingElement is ContentPresenter) ? (VisualTreeHelper.GetChild(editingElement, 0) as TextBox) : (editingElement as TextBox));
        }
        // Cancelling the commit keeps the value from being written through the grid's binding;
        // editing is finished through EndEdit, which calls CancelEdit.
        if (e.EditAction == DataGridEditAction.Commit)
        {
            e.Cancel = true;
        }
    }

    private void BuildLines()
    {
        AvailableDmxLines.Clear();
        if (Fixtures != null)
        {
            for (int i = -2; i <= Fixtures.Patch.MaxDmxUniverse; i++)
            {
                AvailableDmxLines.Add(new FixturesOnLineViewModel(i));
            }
        }
    }

    private void UpdateAvailableLines()
    {
        if (PatchedFixtures == null)
        {
            return;
        }
        // Rows with no address, a negative absolute address or a parked model are grouped under
        // -1, and the rest by universe. Each group stores a channel total capped at 512 and
        // whether any of its rows passes FixtureTypeFilter. Extra-dimmer rows count one channel
        // each. Example: three 200-channel fixtures on one universe give 600, stored as 512.
        Dictionary<int, KeyValuePair<int, bool>> lineDisplayValues = (from model in PatchedFixtures
            group model by (model.DmxAddress == null || model.DmxAddress.AbsoluteAddress() < 0 || model.ParkedModel) ? (-1) : model.DmxAddress.Universe).ToDictionary((IGrouping<int, FixturePatchViewModel> group) => group.Key, (IGrouping<int, FixturePatchViewModel> group) => new KeyValuePair<int, bool>(Math.Min(group.Sum((FixturePatchViewModel model) => (!model.IsExtraDimmer) ? model.Fixture.ChannelCount : 1), 512), group.Any((FixturePatchViewModel model) => PatchViewFilterExtensions.IsNotFiltered(FixtureTypeFilter, model))));
        // Entry -2 stands for all lines and is shown full and not empty whenever any row exists.
        if (PatchedFixtures.Count > 0)
        {
            lineDisplayValues[-2] = new KeyValuePair<int, bool>(512, value: true);
        }
        else
        {
            lineDisplayValues[-2] = new KeyValuePair<int, bool>(0, value: false);
        }
        // Lines absent from the grouping have no rows, so they show zero channels and are marked
        // empty.
        foreach (FixturesOnLineViewModel line in AvailableDmxLines)
        {
            if (lineDisplayValues.TryGetValue(line.DmxLine, out var res))
            {
                line.ChannelCount = res.Key;
                line.IsEmpty = !res.Value;
            }
            else
            {
                line.ChannelCount = 0;
                line.IsEmpty = true;
            }
        }
    }

    /// <summary>
    /// Ends any edit before acting on the selection, then dispatches on the item type. A fixture
    /// type with no Info selects id 0.
    /// </summary>
    private static void OnListBoxSelectionChanged(object sender, RoutedEventArgs e)
    {
        if (sender is PatchView patchView && e.OriginalSource is ListBox listBox)
        {
            object selected = listBox.SelectedItem;
            patchView.EndEdit(continueEdit: false);
            if (selected is FixturesOnLineViewModel)
            {
                patchView.SelectedDmxLine = ((FixturesOnLineViewModel)selected).DmxLine;
            }
            else if (selected is FixtureTypeViewModel)
            {
                AcwFixtureModelInformation info = ((FixtureTypeViewModel)selected).Info;
                patchView.SelectedFixtureTypeId = ((info != null) ? info.ModelId : 0);
            }
            else if (selected is ExchangeSourceViewModel)
            {
                patchView.OnSourceFixtureChanged(((ExchangeSourceViewModel)selected).Name);
            }
        }
    }

    public int SelectedDmxLine
    {
        get
        {
            return (int)GetValue(SelectedDmxLineProperty);
        }
        set
        {
            SetValue(SelectedDmxLineProperty, value);
        }
    }

    private static void OnSelectedDmxLineChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        ((PatchView)sender).OnSelectedDmxLineChanged(args);
    }

    /// <summary>
    /// Sets the line on UniverseFilter, then selects the matching list box entry using the +2
    /// offset from BuildLines. The range check skips the list box when the line has no entry. Line
    /// -2 removes the DMX line filter altogether; any other line installs UniverseFilter under the
    /// "DMXLine" key.
    /// </summary>
    private void OnSelectedDmxLineChanged(DependencyPropertyChangedEventArgs args)
    {
        try
        {
            int newValue = (int)args.NewValue;
            UniverseFilter.DmxLine = newValue;
            if (base.Template?.FindName("PART_DmxLineListBox", this) is ListBox listBox && listBox.Items.Count > newValue + 2 && newValue + 2 >= 0)
            {
                listBox.SelectedItem = listBox.Items[newValue + 2];
            }
            if (newValue == -2)
            {
                filters.Remove("DMXLine");
            }
            else
            {
                filters["DMXLine"] = UniverseFilter;
            }
            try
            {
                // lineUpdatedFromMenu is true only inside the UpdatedDmxLine setter, so a change
                // arriving in that window does not fire these events back.
                if (!lineUpdatedFromMenu)
                {
                    base.ContextExecutor.FireEvent("PatchViewControl.SetDmxLine", new ActionParameter("value", newValue + 1));
                    if (newValue > -2)
                    {
                        // Line -1 maps to the parked assignment; any other line maps to address 0
                        // on that line.
                        DmxAssignment address = ((newValue == -1) ? DmxAssignment.Parked : new DmxAssignment(newValue, 0));
                        base.ContextExecutor.FireEvent("PatchViewControl.DmxAddressSelected", new ActionParameter("address", address));
                        base.ContextExecutor.FireEvent("PatchViewControl.DmxLineUpdated");
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Warning);
            }
            // Filtering and usage refresh are deferred at Background priority, after the selection
            // change has been processed.
            base.Dispatcher.BeginInvoke(new VoidHandler(delegate
            {
                Filter();
                UpdateCurrentDmxLineUseage(newValue);
            }), DispatcherPriority.Background);
        }
        catch (Exception e2)
        {
            ExceptionManager.LogException(e2, TraceEventType.Error);
        }
    }

    /// <summary>
    /// Null values and values equal to the stored assignment are ignored.
    /// </summary>
    public ObservableDmxAssignment CurrentDmxAssignment
    {
        set
        {
            if (value != null && !currentDmxAssignment.Equals(value))
            {
                currentDmxAssignment = value;
            }
        }
    }

    /// <summary>
    /// The setter fires SetDmxLine with the same one-based value that OnSelectedDmxLineChanged
    /// uses.
    /// </summary>
    public int UpdatedDmxLine
    {
        get
        {
            return updatedDmxLine;
        }
        set
        {
            if (updatedDmxLine != value)
            {
                lineUpdatedFromMenu = true;
                base.ContextExecutor.FireEvent("PatchViewControl.SetDmxLine", new ActionParameter("value", value + 1));
                updatedDmxLine = value;
                lineUpdatedFromMenu = false;
            }
        }
    }

    private void workQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);
    }

    /// <summary>
    /// All five fixture handlers queue the same callback under the same key 1 through UniqueInvoke.
    /// </summary>
    private void fixtures_FixtureDeleted(object sender, System.EventArgs e)
    {
        workQueue.UniqueInvoke(1, UpdateFixturesCallback);
    }

    private void fixtures_FixturesPatched(object sender, System.EventArgs e)
    {
        workQueue.UniqueInvoke(1, UpdateFixturesCallback);
    }

    private void fixtures_FixtureRepatched(object sender, FixtureRepatchedEventArgs e)
    {
        workQueue.UniqueInvoke(1, UpdateFixturesCallback);
    }

    private void fixtures_FixtureExchanged(object sender, EventArgs<IEnumerable<int>> e)
    {
        workQueue.UniqueInvoke(1, UpdateFixturesCallback);
    }

    private void fixtures_FixtureContaminated(object sender, EventArgs<int> e)
    {
        workQueue.UniqueInvoke(1, UpdateFixturesCallback);
    }

    /// <summary>
    /// Expands a handle into grid rows. A patched dimmer gets no main row, only one row per dimmer
    /// address. Those rows are flagged as extra dimmers when a dimmer is pending or there is more
    /// than one address. Example: a patched dimmer with two addresses gives two flagged rows, and
    /// with one address gives a single unflagged row. If the address list is empty, the main row is
    /// returned alone. A handle missing its info yields no rows, and so does any exception, which
    /// is logged.
    /// </summary>
    private IEnumerable<HandleAddressPair> GetHandleAddressPairs(FixtureHandle handle)
    {
        try
        {
            if (handle != null && handle.Info != null)
            {
                FixtureStateInfo info = handle.Info;
                if (info != null && info.FixtureInfo != null && info.FixtureModelModeInfo != null)
                {
                    HandleAddressPair pair = new HandleAddressPair(handle, info.DmxAddress, extraDimmer: false);
                    int count = (info.IsDimmer && !info.DmxAddress.IsParked()) ? 0 : 1;
                    IEnumerable<HandleAddressPair> handlesAndAddresses = Enumerable.Repeat(pair, count);
                    if (info.HasPendingDimmer || (info.IsDimmer && !info.DmxAddress.IsParked()))
                    {
                        List<DmxAssignment> addresses = Fixtures.GetFixtureDimmerAddresses(handle);
                        if (addresses.Count == 0)
                        {
                            return new HandleAddressPair(handle, info.DmxAddress, extraDimmer: false).ToEnumerable();
                        }
                        return handlesAndAddresses.Concat(from address in addresses
                            select new HandleAddressPair(handle, address, info.HasPendingDimmer || addresses.Count > 1));
                    }
                    return handlesAndAddresses;
                }
            }
        }
        catch (Exception e)
        {
            ExceptionManager.LogException(e, TraceEventType.Error);
        }
        return Enumerable.Empty<HandleAddressPair>();
    }

    /// <summary>
    /// Off the UI thread, the work is invoked synchronously at ApplicationIdle priority, and then
    /// the calling thread sleeps for a second. On the UI thread, the models are synced before the
    /// filter, line, type and selection updates that read them.
    /// </summary>
    private void UpdateFixtures()
    {
        try
        {
            if (base.Dispatcher.CheckAccess())
            {
                if (Fixtures != null)
                {
                    PatchedFixtures.SyncModels(from handle in Fixtures.GetAllFixtureHandles(includeLayers: true).ToList()
                        from pair in GetHandleAddressPairs(handle)
                        select pair, UpdateFixtureCallback);
                    if (ViewMode == PatchViewMode.RdmGrid)
                    {
                        UpdateRdmFixtures();
                    }
                    Filter();
                    UpdateAvailableLines();
                    UpdateCurrentDmxLineUseage(SelectedDmxLine);
                    UpdateFixtureTypes();
                    RaiseFixtureSelectionEvents(false);
                }
            }
            else
            {
                base.Dispatcher.Invoke(UpdateFixturesCallback, DispatcherPriority.ApplicationIdle);
                Thread.Sleep(1000);
            }
        }
        catch (Exception e)
        {
            ExceptionManager.LogException(e, TraceEventType.Error);
        }
    }

    /// <summary>
    /// DimmerAddress is set only on extra-dimmer rows; other rows clear it.
    /// </summary>
    private void UpdateFixture(HandleAddressPair hap, FixturePatchViewModel viewModel)
    {
        viewModel.Controller = Handles;
        viewModel.IconController = Icons;
        viewModel.ShowHalo = HandleHaloView.Custom;
        viewModel.Handle = hap.Handle;
        viewModel.ShowingParkedAddress = ShowParkedAddress;
        if (hap.ExtraDimmer)
        {
            viewModel.DimmerAddress = hap.Address;
        }
        else
        {
            viewModel.DimmerAddress = null;
        }
    }

    /// <summary>
    /// Changing the value queues a full fixture update so every row picks up the new flag.
    /// </summary>
    public bool ShowParkedAddress
    {
        get
        {
            return showParked;
        }
        set
        {
            if (showParked != value)
            {
                showParked = value;
                workQueue.UniqueInvoke(1, UpdateFixturesCallback);
            }
        }
    }

    /// <summary>
    /// A model counts as filtered when any registered filter rejects it, and an empty dictionary
    /// filters nothing.
    /// </summary>
    public bool IsFiltered(HandleViewModel model)
    {
        return filters.Any((KeyValuePair<string, IPatchViewFilter> filter) => filter.Value.IsFiltered(model));
    }

    /// <summary>
    /// Sorts by the chosen column, then by absolute DMX address, then by user number. Sorting by
    /// user number uses the address as its only tie-break. The default case, which includes the DMX
    /// address column, orders by address and then by user number.
    /// </summary>
    private IEnumerable<FixturePatchViewModel> Sort(IEnumerable<FixturePatchViewModel> list)
    {
        IOrderedEnumerable<FixturePatchViewModel> ordered = null;
        switch (SortColumn)
        {
            case Columns.FixtureMode:
                ordered = list.OrderBy(delegate (FixturePatchViewModel item)
                {
                    return item.FixtureMode;
                });
                break;
            case Columns.FixtureName:
                ordered = list.OrderBy(delegate (FixturePatchViewModel item)
                {
                    return item.FixtureName;
                });
                break;
            case Columns.Frozen:
                ordered = list.OrderBy(delegate (FixturePatchViewModel item)
                {
                    return item.Frozen;
                });
                break;
            case Columns.Legend:
                ordered = list.OrderBy(delegate (FixturePatchViewModel item)
                {
                    return item.Legend;
                });
                break;
            case Columns.Location:
                ordered = list.OrderBy(delegate (FixturePatchViewModel item)
                {
                    return item.Location;
                });
                break;
            case Columns.PanInvert:
                ordered = list.OrderBy(delegate (FixturePatchViewModel item)
                {
                    return item.PanInvert;
                });
                break;
            case Columns.PanTiltSwapped:
                ordered = list.OrderBy(delegate (FixturePatchViewModel item)
                {
                    return item.PanTiltSwapped;
                });
                break;
            case Columns.TiltInvert:
                ordered = list.OrderBy(delegate (FixturePatchViewModel item)
                {
                    return item.TiltInvert;
                });
                break;
            case Columns.UserNumber:
                return list.OrderBy(delegate (FixturePatchViewModel item)
                {
                    return item.UserNumber;
                }).ThenBy((FixturePatchViewModel item) => item.DmxAddress.AbsoluteAddress());
            default:
                return list.OrderBy((FixturePatchViewModel item) => item.DmxAddress.AbsoluteAddress()).ThenBy(delegate (FixturePatchViewModel item)
                {
                    return item.UserNumber;
                });
        }
        return ordered.ThenBy((FixturePatchViewModel item) => item.DmxAddress.AbsoluteAddress()).ThenBy(delegate (FixturePatchViewModel item)
        {
            return item.UserNumber;
        });
    }

    /// <summary>
    /// Does nothing while disableFilter is set. Only rows with Info are filtered and sorted, and
    /// the result is a new collection assigned to FilteredFixtures rather than an in-place change.
    /// The grid then scrolls to ContextFixture.
    /// </summary>
    private void Filter()
    {
        if (!disableFilter && PatchedFixtures != null)
        {
            ObservableCollection<FixturePatchViewModel> list = new ObservableCollection<FixturePatchViewModel>();
            foreach (FixturePatchViewModel item in Sort(PatchViewFilterExtensions.Filter(this, PatchedFixtures.Where((FixturePatchViewModel model) => model.Info != null).Cast<HandleViewModel>()).Cast<FixturePatchViewModel>()))
            {
                list.Add(item);
            }
            FilteredFixtures = list;
            if (DataGrid != null)
            {
                DataGrid.ScrollToItem(ContextFixture, false, false);
            }
            if (ViewMode == PatchViewMode.RdmGrid)
            {
                UpdateRdmFilter();
            }
            UpdateCurvesGridColumns();
        }
    }

    public ObservableCollection<FixtureTypeViewModel> FixtureTypes
    {
        get
        {
            return (ObservableCollection<FixtureTypeViewModel>)GetValue(FixtureTypesProperty);
        }
        set
        {
            SetValue(FixtureTypesProperty, value);
        }
    }

    /// <summary>
    /// Fixture types are ordered by model name, with "Dimmer" given an empty key so it sorts first.
    /// The all-types entry is prepended in every mode except the exchange mapping grid. The RDM
    /// grid lists RDM models; the other modes list the patch's models.
    /// </summary>
    private void UpdateFixtureTypes()
    {
        try
        {
            switch (ViewMode)
            {
                case PatchViewMode.RdmGrid:
                    FixtureTypes.SyncModels(IEnumerableExtensions.Prepend(Rdm.FixtureModels.OrderBy((AcwFixtureModelInformation type) => (type.Model == "Dimmer") ? string.Empty : type.Model), FixtureTypeViewModel.AllTypesInfo), delegate (AcwFixtureModelInformation type, FixtureTypeViewModel model)
                    {
                        model.ColourProvider = Fixtures.Patch;
                        model.Info = type;
                    });
                    break;
                case PatchViewMode.ExchangeMappingGrid:
                    FixtureTypes.SyncModels(Fixtures.FixtureModels.Values.OrderBy((AcwFixtureModelInformation type) => (type.Model == "Dimmer") ? string.Empty : type.Model), delegate (AcwFixtureModelInformation type, FixtureTypeViewModel model)
                    {
                        model.ColourProvider = Fixtures.Patch;
                        model.Info = type;
                    });
                    break;
                default:
                    FixtureTypes.SyncModels(IEnumerableExtensions.Prepend(Fixtures.FixtureModels.Values.OrderBy((AcwFixtureModelInformation type) => (type.Model == "Dimmer") ? string.Empty : type.Model), FixtureTypeViewModel.AllTypesInfo), delegate (AcwFixtureModelInformation type, FixtureTypeViewModel model)
                    {
                        model.ColourProvider = Fixtures.Patch;
                        model.Info = type;
                    });
                    break;
            }
        }
        catch (Exception e)
        {
            ExceptionManager.LogException(e, TraceEventType.Error);
        }
    }

    public int SelectedFixtureTypeId
    {
        get
        {
            return (int)GetValue(SelectedFixtureTypeIdProperty);
        }
        set
        {
            SetValue(SelectedFixtureTypeIdProperty, value);
        }
    }

    private static void OnSelectedFixtureTypeIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        ((PatchView)sender).OnSelectedFixtureTypeIdChanged(args);
    }
}
