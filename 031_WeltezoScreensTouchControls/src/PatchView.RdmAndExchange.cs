/*
 * Handles the patch view's personality grid, RDM device list and fixture-exchange editing.
 * Selection changes from named template parts arrive in OnDataGridSelectionChanged, which sends
 * each one to a personality event or to a source/destination control or function handler. Those
 * exchange handlers choose, from InEditMode, InRangeEditMode and allowMappingEdit, whether to
 * select, map or unmap through ExchangeController, then resync the view models. Grid references
 * and the int visibility values live on PatchViewGrids.Instance, so every reader of that object
 * sees the same grids and values. RDM rows are rebuilt on the dispatcher and filtered through this
 * control's IPatchViewFilter implementation.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Screens.Gdi;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.PatchDisplay;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.CustomHandles;
using Weltezo.Titan.Controllers.Handles;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Weltezo.Titan.Controllers.Console;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Represents the patch view touch control.
    /// </summary>
    public partial class PatchView : SkinableScreenControl, IPatchViewFilter
    {
        #region Events

        /// <summary>
        /// Called when the selection in the data grid changed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The event arguments.</param>
        protected void OnDataGridSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // One handler serves several template parts, so each branch tests the OriginalSource
            // type and Name. The personality grid is matched here first, and the later
            // QuickerDataGrid branch covers only the exchange control grids.
            if (args.OriginalSource is QuickerDataGrid && ((QuickerDataGrid)args.OriginalSource).Name == "PART_PersonalityGrid")
            {
                // Only the first newly added item is used. A change that only removes items leaves
                // AddedItems empty, so selectedType is null and no event is fired.
                FixturePersonalityTypeViewModel selectedType = args.AddedItems.OfType<FixturePersonalityTypeViewModel>().FirstOrDefault();

                if (selectedType != null)
                {
                    // Passes the chosen personality's make, model, mode and channel count as named
                    // parameters, so menu actions listening for this event can read them by name.
                    ContextExecutor.FireEvent("PatchViewControl.PersonalitySelected",
                        new ActionParameter("make", selectedType.Manufacturer),
                        new ActionParameter("model", selectedType.Model),
                        new ActionParameter("mode", selectedType.Mode),
                        new ActionParameter("channelCount", selectedType.ChannelCount)
                    );
                }
            }
            else if (args.OriginalSource is ListBox)
            {
                // The three exchange list boxes are told apart only by their template part names;
                // a ListBox with any other name is ignored.
                if (((ListBox)args.OriginalSource).Name == "PART_SourceFunctionsListBox")
                {
                    ExchangeFunctionViewModel selectedItem = args.AddedItems.OfType<ExchangeFunctionViewModel>().FirstOrDefault();

                    if (selectedItem != null)
                    {
                        // Function rows include header entries, and the handler returns early for
                        // those.
                        OnSourceFixtureControlFunctionChanged(selectedItem);
                    }
                }
                else if (((ListBox)args.OriginalSource).Name == "PART_DestinationFunctionsListBox")
                {
                    ExchangeDestinationFunctionViewModel selectedItem = args.AddedItems.OfType<ExchangeDestinationFunctionViewModel>().FirstOrDefault();

                    if (selectedItem != null)
                    {
                        OnDestinationFixtureControlFunctionChanged(selectedItem);
                    }
                }
                else if (((ListBox)args.OriginalSource).Name == "PART_SourceFixtureTypesListBox")
                {
                    ExchangeSourceViewModel selectedItem = args.AddedItems.OfType<ExchangeSourceViewModel>().FirstOrDefault();

                    if (selectedItem != null)
                    {
                        // Only the source fixture type's name is passed on, not the view model
                        // itself.
                        OnSourceFixtureChanged(selectedItem.Name);
                    }
                }
            }
            else if (args.OriginalSource is QuickerDataGrid)
            {
                // Control grids send the first added row to the source or destination control
                // handler; selections in other QuickerDataGrids fall through and do nothing.
                if (((QuickerDataGrid)args.OriginalSource).Name == "PART_SourceControlsGrid")
                {
                    ExchangeControlViewModel selectedItem = args.AddedItems.OfType<ExchangeControlViewModel>().FirstOrDefault();

                    if (selectedItem != null)
                    {
                        OnSourceFixtureControlChanged(selectedItem);
                    }
                }
                else if (((QuickerDataGrid)args.OriginalSource).Name == "PART_DestinationControlsGrid")
                {
                    ExchangeControlViewModel selectedItem = args.AddedItems.OfType<ExchangeControlViewModel>().FirstOrDefault();

                    if (selectedItem != null)
                    {
                        OnDestinationFixtureControlChanged(selectedItem);
                    }
                }
            }
        }

        #endregion

        #region DependencyProperties

        /// <summary>
        /// Gets or sets the source fixture make.
        /// </summary>
        /// <value>
        /// The source fixture make.
        /// </value>
        public string FixedMake
        {
            // WPF bindings and styles call GetValue/SetValue directly, so logic added to these
            // wrappers would not run for bound values.
            get { return (string)GetValue(FixedMakeProperty); }
            set { SetValue(FixedMakeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the source fixture model.
        /// </summary>
        /// <value>
        /// The source fixture model.
        /// </value>
        public string FixedModel
        {
            get { return (string)GetValue(FixedModelProperty); }
            set { SetValue(FixedModelProperty, value); }
        }

        #endregion

        #region Personality grid

        /// <summary>
        /// Gets or sets the Personalities data grid.
        /// </summary>
        /// <value>
        /// The Personalities data grid.
        /// </value>
        protected QuickerDataGrid PersonalitiesGrid
        {
            // The grid is stored on the shared PatchViewGrids object rather than on this control,
            // so whichever view last assigned it owns the reference.
            get { return PatchViewGrids.Instance.PersonalityGrid; }
            set {
                // Writes only when the reference differs, so assigning the same grid again leaves
                // the shared object untouched.
                if(PatchViewGrids.Instance.PersonalityGrid != value)
                {
                    PatchViewGrids.Instance.PersonalityGrid = value;
                }
            }
        }
        #endregion

        /// <doc api="Shell.PersonalityData" proxy="Weltezo.Screens.Touch.Controls.PatchView">
        /// <Section>Details</Section>
        /// <Description>Clears the selection in the loaded personality data grid.</Description>
        /// </doc>
        [MenuAction("ClearPersonalitySelection")]
        public void ClearPersonalitySelection()
        {
            // Can be called as a menu action from a non-UI thread; in that case the call is queued
            // to the dispatcher, which runs this method again on the UI thread, and returns at
            // once.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new VoidHandler(ClearPersonalitySelection));
                return;
            }

            // The grid may not be assigned yet, for example before the template supplies it, so a
            // null grid makes this a no-op.
            if (PersonalitiesGrid != null)
            {
                PersonalitiesGrid.SelectedItem = null;
                // After the selection is cleared the list is scrolled back to its first row.
                PersonalitiesGrid.ScrollToRow(0);
            }
        }
        #region GUI view level properties

        /// <doc api="Shell.PatchedFixtures.Properties">
        /// <Section>Details</Section>
        /// <Description>Visibility state of the Patched Fixtures list.</Description>
        /// </doc>
        public int PFVisibility
        {
            // The value is kept on the shared PatchViewGrids object, so any view that reads it
            // sees the same number.
            get { return PatchViewGrids.Instance.PatchedFixturesValue; }
            set {
                // The comparison skips writes that would not change the stored value.
                if (PatchViewGrids.Instance.PatchedFixturesValue != value)
                {
                    PatchViewGrids.Instance.PatchedFixturesValue = value;
                }
            }
        }

        /// <doc api="Shell.PackageLibrary.Properties">
        /// <Section>Details</Section>
        /// <Description>The visibility state of the package library.</Description>
        /// </doc>
        public int PLVisibility
        {
            // Backed by PersonalityValue on the shared object, although the property is documented
            // as the package library's visibility.
            get { return PatchViewGrids.Instance.PersonalityValue; }
            set {
                if (PatchViewGrids.Instance.PersonalityValue  != value)
                {
                    PatchViewGrids.Instance.PersonalityValue = value;
                }
            }
        }

        /// <doc api="Shell.RDMDeviceList.Properties">
        /// <Section>Details</Section>
        /// <Description>The visibility state of the RDM device list.</Description>
        /// </doc>
        public int RDMVisibility
        {
            // Backed by RDMValue on the shared object, with the same compare-then-write pattern as
            // the other two.
            get { return PatchViewGrids.Instance.RDMValue; }
            set {
                if (PatchViewGrids.Instance.RDMValue != value)
                {
                    PatchViewGrids.Instance.RDMValue= value;
                }
            }
        }

        #endregion

        #region Set dependency property 

        /// <doc api="Shell.PatchEdit.Actions">
        /// <Section>Effect</Section>
        /// <Description>Sets the selected property on the loaded grids back to default.</Description>
        /// </doc>
        [MenuAction("SetPropertyValue")]
        public void SetPropertyValue(string gridId)
        {
            // gridId chooses which of the three shared visibility values is pushed into this
            // control's Properties entry. An unknown id falls to the default branch and changes
            // nothing.
            switch(gridId)
            {
                case "PatchedFixtures" :
                    // The setter reads and writes the same shared value, so the step that has an
                    // effect is copying it into Properties["PFVisibility"].
                    PFVisibility = PatchViewGrids.Instance.PatchedFixturesValue;
                    this.Properties["PFVisibility"].Value = PFVisibility;
                    break;
                case "Personality" :
                    // Same pattern for the personality list: the shared value is read back and
                    // stored under the PLVisibility key.
                    PLVisibility = PatchViewGrids.Instance.PersonalityValue;
                    this.Properties["PLVisibility"].Value = PLVisibility;
                    break;
                case "RDM":
                    // Same pattern for the RDM list, stored under the RDMVisibility key.
                    RDMVisibility = PatchViewGrids.Instance.RDMValue;
                    this.Properties["RDMVisibility"].Value = RDMVisibility;
                    break;
                default:
                    break;
            }
        }


        #endregion

        #region RDM list

        /// <summary>
        /// Gets or sets the RDM fixture list.
        /// </summary>
        /// <value>
        /// The RDM fixture list.
        /// </value>
        public ObservableCollection<RdmFixtureViewModel> RdmFixtures
        {
            // Holds every synced RDM device view model, including those with no Info. The grid
            // shows FilteredRdmFixtures instead.
            get { return (ObservableCollection<RdmFixtureViewModel>)GetValue(RdmFixturesProperty); }
            set { SetValue(RdmFixturesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the filtered RDM fixture list.
        /// </summary>
        /// <value>
        /// The filtered RDM fixture list.
        /// </value>
        public ObservableCollection<RdmFixtureViewModel> FilteredRdmFixtures
        {
            get { return (ObservableCollection<RdmFixtureViewModel>)GetValue(FilteredRdmFixturesProperty); }
            set { SetValue(FilteredRdmFixturesProperty, value); }
        }

        /// <summary>
        /// Rebuilds the RDM model list on the UI thread, refreshes the filtered list, and then
        /// marks the RDM data as loaded.
        /// </summary>
        private void UpdateRdmFixtures()
        {
            // BeginInvoke only queues the delegate, so this catch covers the scheduling call; the
            // delegate's own body runs later on the dispatcher thread.
            try
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Device handles are ordered by Legend before syncing. The callback gives each
                    // model its controller and its handle.
                    RdmFixtures.SyncModels(
                        Rdm.GetAllHandles(typeof(RdmDeviceHandle), true).OrderBy(handle => handle.Legend),
                        (handle, model) =>
                        {
                            model.Controller = Handles;
                            model.Handle = handle;
                        });

                    // The filter has to run after the sync so that it sees the updated models.
                    UpdateRdmFilter();

                    RdmLoaded = true;
                }));
            }
            catch (System.Exception ex)
            {
                ExceptionManager.LogException(ex);
            }
        }

        /// <summary>
        /// Builds a new collection and assigns it, instead of changing the old one in place, so
        /// bindings on FilteredRdmFixtures see a new reference.
        /// </summary>
        private void UpdateRdmFilter()
        {
            ObservableCollection<RdmFixtureViewModel> filteredList = new ObservableCollection<RdmFixtureViewModel>();

            // Models whose Info is null never reach the filter. The rest are cast to
            // HandleViewModel for the shared filter and cast back as they are added.
            foreach (RdmFixtureViewModel model in PatchViewFilterExtensions.Filter(this, RdmFixtures.Where(model => model.Info != null).Cast<HandleViewModel>()))
            {
                filteredList.Add(model);
            }

            FilteredRdmFixtures = filteredList;
        }

        /// <summary>
        /// Keeps the RDM grid on the shared PatchViewGrids object and moves this control's event
        /// handlers along with it.
        /// </summary>
        private QuickerDataGrid RdmGrid
        {
            get { return PatchViewGrids.Instance.RDMGrid; }
            set
            {
                if (value != PatchViewGrids.Instance.RDMGrid)
                {
                    // Detaching from the old grid first means that swapping grids never leaves two
                    // subscriptions, which would run each handler twice per event.
                    if (PatchViewGrids.Instance.RDMGrid != null)
                    {
                        PatchViewGrids.Instance.RDMGrid.SelectedCellsChanged -= RdmGrid_SelectedCellsChanged;
                        PatchViewGrids.Instance.RDMGrid.PreviewMouseUp -= RdmGrid_PreviewMouseUp;
                    }

                    PatchViewGrids.Instance.RDMGrid = value;

                    // A null assignment just detaches, and no handlers are attached.
                    if (PatchViewGrids.Instance.RDMGrid != null)
                    {
                        PatchViewGrids.Instance.RDMGrid.SelectedCellsChanged += RdmGrid_SelectedCellsChanged;
                        PatchViewGrids.Instance.RDMGrid.PreviewMouseUp += RdmGrid_PreviewMouseUp;
                    }
                }
            }
        }

        /// <summary>
        /// The column whose cells currently make up the RDM selection, with None when nothing is
        /// selected.
        /// </summary>
        public PatchView.Columns RdmEditMode
        {
            get { return rdmEditMode; }
            set { rdmEditMode = value; }
        }

        /// <summary>
        /// Keeps the RDM grid selection to editable cells of one column and mirrors the selected
        /// rows into Rdm.Selection.
        /// </summary>
        private void RdmGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Removing cells from SelectedCells below raises this event again. The flag makes
            // those nested calls return at once, and the finally block resets it even if a step
            // throws.
            if (!updatingSelection)
            {
                try
                {
                    updatingSelection = true;

                    if (e.AddedCells.Count > 0)
                    {
                        DataGridCellInfo cell = e.AddedCells[0];
                        // The column of the first added cell sets the edit mode; a cell with no
                        // column counts as None.
                        Columns editMode = cell.Column == null ? Columns.None : GetDisplayColumn(cell.Column);

                        // Moving to a different column sets StartNew on Rdm.Selection before the
                        // new cells are added.
                        if (editMode != RdmEditMode)
                        {
                            Rdm.Selection.StartNew = true;
                        }
                     
                        RdmEditMode = editMode;
                    }

                    // Rows whose cells left the selection are removed from Rdm.Selection, skipping
                    // cells whose item is not an RDM model.
                    Rdm.Selection.Remove(e.RemovedCells
                        .SelectNotNull(cell => cell.Item as RdmFixtureViewModel)
                        .Select(model => (RdmDeviceHandle)model.Handle));

                    // Cells in read-only columns are not added to the device selection.
                    IEnumerable<RdmDeviceHandle> added = e.AddedCells.Where(cell => !cell.Column.IsReadOnly)
                        .SelectNotNull(cell => cell.Item as RdmFixtureViewModel)
                        .Select(model => (RdmDeviceHandle)model.Handle);

                        Rdm.Selection.Add(added, false);

                        // Once the device selection is empty the mode goes back to None, so the
                        // next added cell sets the column again.
                        if (Rdm.Selection.Count == 0)
                        {
                            RdmEditMode = PatchView.Columns.None;
                        }

                    // The list is materialised with ToList before cells are removed, because
                    // SelectedCells changes during the loop. For example, if column A is active
                    // and a cell in column B is added, the mode becomes B and every A cell is
                    // dropped here.
                    foreach (DataGridCellInfo cell in RdmGrid.SelectedCells.Where(cell => cell.Column.IsReadOnly || GetDisplayColumn(cell.Column) != RdmEditMode).ToList())
                    {
                        RdmGrid.SelectedCells.Remove(cell);
                    }
                }
                finally
                {
                    updatingSelection = false;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest grid part to find out
        /// what was clicked.
        /// </summary>
        private void RdmGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while ((dep != null) &&
                !(dep is DataGridCell) &&
                !(dep is DataGridColumnHeader) &&
                !(dep is DataGridRow) &&
                !(dep is DataGridRowHeader) &&
                !(dep is DataGrid))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            // A release on the grid's empty area or on a row outside any cell clears the cell
            // selection. Clicks on cells or headers keep it.
            if (dep is DataGrid || dep is DataGridRow)
            {
                RdmGrid.SelectedCells.Clear();
            }

            // Fires every time, with the mode name in the event name, for example
            // PatchViewControl.RdmEdit.None when nothing is selected.
            ContextExecutor.FireEvent(string.Format("PatchViewControl.RdmEdit.{0}", RdmEditMode.ToString()));
        }

        #endregion

        #region Fixture exchange

        /// <summary>
        /// Sets the default source and destination fixture labels.
        /// </summary>
        private void InitialiseFixtureNames()
        {
            SourceFixtureName = "Source Fixture:";
            DestinationFixtureName = "Destination Fixture:";
        }

        /// <summary>
        /// Handles a click on a source fixture control. In edit mode it chooses between reselecting
        /// and unmapping; outside edit mode it only shows the control's mappings.
        /// </summary>
        private void OnSourceFixtureControlChanged(ExchangeControlViewModel fixtureControl)
        {
            // The true value marks the recorded control id as belonging to the source side.
            lastSelectedControl = new KeyValuePair<int, bool>(fixtureControl.Id, true);

            if (InEditMode)
            {
                // The function handlers below only edit while this flag is true, so a control
                // click blocks function edits until the flag is set again.
                allowMappingEdit = false;

                if (InRangeEditMode)
                {
                    // Sends an empty function mapping so the wheels are cleared before the
                    // selection changes.
                    ContextExecutor.FireEvent("PatchViewControl.UpdateWheels",
                        new ActionParameter("Function", new AcwFunctionMappingBase()));

                    ResetSelection();

                    ResetFunctionSelection();

                    SelectControlsFromSource(fixtureControl);
                }
                else if (!fixtureControl.Selected || fixtureControl.Unmapped)
                {
                    ResetSelection();

                    SelectControlsFromSource(fixtureControl);
                }
                else
                {
                    // A selected, mapped source is unmapped from every destination control
                    // currently selected.
                    BreakControlMappingFromSource(fixtureControl);
                }
            }
            else if (!InEditMode)
            {
                ResetSelection();

                SelectControlsFromSource(fixtureControl);

                ContextExecutor.FireEvent("PatchViewControl.MappingSelected");
            }

            // Every path ends here, so any click on a control resets the apply status.
            ExchangeController.ResetApplyStatus();
        }

        /// <summary>
        /// Handles a click on a destination control. In edit mode it either toggles a mapping
        /// against the selected source controls or just selects.
        /// </summary>
        private void OnDestinationFixtureControlChanged(ExchangeControlViewModel fixtureControl)
        {
            lastSelectedControl = new KeyValuePair<int, bool>(fixtureControl.Id, true);

            if (InEditMode)
            {
                allowMappingEdit = false;

                if (InRangeEditMode)
                {
                    ContextExecutor.FireEvent("PatchViewControl.UpdateWheels",
                        new ActionParameter("Function", new AcwFunctionMappingBase()));

                    ResetFunctionSelection();

                    ResetSelection();

                    SelectControlsFromDestination(fixtureControl);
                }
                else if (SourceControls.Where(c => c.Selected).FirstOrDefault() == null)
                {
                    ResetSelection();

                    SelectControlsFromDestination(fixtureControl);
                }
                else
                {
                    // With sources selected, the click toggles: a selected destination is unmapped
                    // from them, and an unselected one is mapped to them.
                    if (fixtureControl.Selected)
                    {
                        BreakControlMappingFromDestination(fixtureControl);
                    }
                    else
                    {
                        MakeControlMapping(fixtureControl);
                    }
                }
            }
            else if (!InEditMode)
            {
                ResetSelection();

                SelectControlsFromDestination(fixtureControl);

                ContextExecutor.FireEvent("PatchViewControl.MappingSelected");
            }

            ExchangeController.ResetApplyStatus();
        }

        /// <summary>
        /// Handles a click on a source function row. Header rows are ignored, and edits happen only
        /// while allowMappingEdit is true, which this method clears.
        /// </summary>
        public void OnSourceFixtureControlFunctionChanged(ExchangeFunctionViewModel model)
        {
            if (model.IsHeader) return;

            // Records the pair (control id, function id) of the last clicked source function.
            lastSelectedFunction = new KeyValuePair<int, int>(model.ControlId, model.Id);

            if (InEditMode && allowMappingEdit)
            {
                allowMappingEdit = false;

                if (model.Unmapped)
                {
                    // In range edit mode an unmapped source starts a range edit with no target
                    // mapping. Otherwise the single function is selected, ready to be mapped.
                    if (InRangeEditMode)
                    {
                        ResetFunctionSelection();
                        OnBeginRangeEdit(null);
                    }
                    else
                    {
                        SelectSingleFunction(model);
                    }
                }
                else if (InRangeEditMode)
                {
                    // A range edit opens on a concrete mapping only when there is exactly one.
                    // With two or more, for example, it opens with null.
                    if (model.MappedTo.Count == 1)
                    {
                        OnBeginRangeEdit(model.MappedTo[0]);
                    }
                    else
                    {
                        OnBeginRangeEdit(null);
                    }

                    ResetFunctionSelection();
                }
                else if (model.Selected)
                {
                    // The second argument is true here and false in the destination handler,
                    // marking which side the unmap came from.
                    BreakFunctionMapping(model, true);
                }
                else
                {
                    SelectMappedFunction(model);
                }
            }
            else if (!InEditMode)
            {
                SelectMappedFunction(model);

                ContextExecutor.FireEvent("PatchViewControl.MappingSelected");
            }

            ExchangeController.ResetApplyStatus();
        }

        /// <summary>
        /// Handles a click on a destination function row. In edit mode the result depends on
        /// whether the row is mapped, whether range edit is on, and whether a source function is
        /// selected.
        /// </summary>
        public void OnDestinationFixtureControlFunctionChanged(ExchangeDestinationFunctionViewModel model)
        {
            if (model.IsHeader) return;

            if (InEditMode && allowMappingEdit)
            {
                allowMappingEdit = false;

                if (model.Unmapped)
                {
                    if (InRangeEditMode)
                    {
                        ContextExecutor.FireEvent("PatchViewControl.UpdateWheels",
                            new ActionParameter("Function", new AcwFunctionMappingBase()));

                        ResetFunctionSelection();
                    }
                    else
                    {
                        // An unmapped destination is mapped at once if any source function is
                        // selected; otherwise it is only selected.
                        if (SourceFunctions.Any(func => func.Selected))
                        {
                            MakeFunctionMapping(model);
                        }
                        else
                        {
                            SelectSingleFunction(model);
                        }
                    }
                }
                else if (InRangeEditMode)
                {
                    // Destinations without a range cannot be range-edited, so the wheels are
                    // cleared instead.
                    if (!model.HasRange)
                    {
                        ContextExecutor.FireEvent("PatchViewControl.UpdateWheels",
                            new ActionParameter("Function", new AcwFunctionMappingBase()));

                        ResetFunctionSelection();
                    }
                    else
                    {
                        // The function is selected before UpdateWheels, so the wheels show the
                        // function being edited.
                        SelectSingleFunction(model);

                        UpdateWheels(model);
                    }
                }
                else if (model.Selected)
                {
                    BreakFunctionMapping(model, false);
                }
                else
                {
                    // An unselected, mapped destination takes a new mapping when a source function
                    // is selected; otherwise its existing mappings are shown.
                    if (SourceFunctions.Any(func => func.Selected))
                    {
                        MakeFunctionMapping(model);
                    }
                    else
                    {
                        SelectMappedFunction(model);
                    }
                }
            }
            else if (!InEditMode)
            {
                SelectMappedFunction(model);

                ContextExecutor.FireEvent("PatchViewControl.MappingSelected");
            }

            ExchangeController.ResetApplyStatus();
        }

        /// <summary>
        /// Goes through failed mappings and reports multi-source destinations to the controller.
        /// Only control edits are looked at; other edit types are skipped.
        /// </summary>
        private void OnApplyMappingsFailed(List<AcwUserMappingBase> mappings)
        {
            foreach (AcwUserMappingBase mapping in mappings)
            {
                if (mapping.EditType == AcwUserMappingEditType.EditControl)
                {
                    AcwUserMappingControlEdit edit = mapping as AcwUserMappingControlEdit;
                    // Only the first control mapped to the failed destination is examined.
                    AcwExchangeMappedControlBase result = ExchangeController.GetMappedControl(edit.DestinationControl, false).FirstOrDefault();

                    if (result is AcwExchangeSingleControl)
                    {
                        // A single-source result that still has the edit's source is skipped. A
                        // single-source result with a different source ends the whole loop, and
                        // later mappings are not checked.
                        if ((result as AcwExchangeSingleControl).Source.Id == edit.SourceControl)
                        {
                            continue;
                        }

                        return;
                    }
                    else if (result is AcwExchangeMultiSourceControl)
                    {
                        // For a multi-source result, the destination entry with the edit's id
                        // gives the name reported next to the fixed "CMY/RGB" label.
                        string name = (result as AcwExchangeMultiSourceControl).Destinations.Where(c => c.Id == edit.DestinationControl).FirstOrDefault().Name;
                        ExchangeController.SetApplyFailedValues("CMY/RGB", name);
                    }
                }
            }
        }

        /// <summary>
        /// Maps every selected source control to destControl. Both callers reach this only after
        /// finding a selected source control, which the First() call at the end requires.
        /// </summary>
        private void MakeControlMapping(ExchangeControlViewModel destControl)
        {
            List<ExchangeControlViewModel> sourceControls = SourceControls.Where(c => c.Selected).ToList();

            destControl.Selected = true;
            destControl.Unmapped = false;

            // allRgb stays true only when every selected source is named CMY or RGB and the
            // destination has no existing single-source mapping.
            int totalControls = sourceControls.Count;
            bool allCmy = true;
            bool allRgb = true;
            foreach (ExchangeControlViewModel sourceControl in sourceControls)
            {
                if (sourceControl.ControlName != "CMY" && sourceControl.ControlName != "RGB")
                {
                    allRgb = false;
                }

                // allCmy needs every selected source, and every existing single mapping's source,
                // to be CMY or RGB according to the controller.
                if (!ExchangeController.IsCMY(sourceControl.Id) && !ExchangeController.IsRGB(sourceControl.Id))
                {
                    allCmy = false;
                }
            }

            List<AcwExchangeMappedControlBase> mappedControls = ExchangeController.GetMappedControl(destControl.Id, false);

            foreach (AcwExchangeMappedControlBase mappedControl in mappedControls)
            {
                if (mappedControl is AcwExchangeSingleControl)
                {
                    allRgb = false;

                    AcwExchangeSingleControl single = mappedControl as AcwExchangeSingleControl;

                    if (!ExchangeController.IsCMY(single.Source.Id) && !ExchangeController.IsRGB(single.Source.Id))
                    {
                        allCmy = false;
                    }
                }
            }

            // Existing mappings of any kind count toward the total, but only single-source ones
            // can clear the flags.
            totalControls += mappedControls.Count;

            // allCmy needs exactly three controls. For example, two existing single CMY/RGB
            // mappings plus one newly selected source gives 3 and keeps it true, while one plus
            // one gives 2 and clears it.
            if (totalControls != 3)
            {
                allCmy = false;
            }

            string cmyName = string.Empty;

            foreach (ExchangeControlViewModel sourceControl in sourceControls)
            {
                if (cmyName == string.Empty)
                {
                    cmyName = sourceControl.ControlName;
                }

                // Source/destination pairs that are already mapped are skipped, so no pair is
                // added twice; each new pair carries the same two flags.
                if (ExchangeController.GetMappedControl(sourceControl.Id, destControl.Id).Count == 0)
                {
                    sourceControl.Unmapped = false;
                    ExchangeController.SetControlMapped(sourceControl.Id, destControl.Id, allRgb, allCmy);
                }
            }

            // Resyncs the view models from the controller, then reselects from the first source so
            // the new mapping shows.
            ReSyncControls();

            SelectControlsFromSource(sourceControls.First());
        }

        /// <summary>
        /// The selected source function is read before ResetFunctionSelection clears selection
        /// flags; reversed, the lookup would find none.
        /// </summary>
        private void MakeFunctionMapping(ExchangeFunctionViewModel destFunction)
        {
            ExchangeFunctionViewModel sourceFunction = SourceFunctions.FirstOrDefault(func => func.Selected);
            ResetFunctionSelection();

            // With no selected source function the only effect is the cleared selection.
            if (sourceFunction == null) return;

            destFunction.Unmapped = false;
            destFunction.Selected = true;

            // Sources with fixed-point info are mapped by their source values; others by the
            // source's control and function ids.
            if (sourceFunction.SourceFixedPointInfo != null)
            {
                ExchangeController.SetFunctionMapped(sourceFunction.SourceFixedPointInfo.SourceValues, destFunction.ControlId, destFunction.Id);
            }
            else
            {
                ExchangeController.SetFunctionMapped(sourceFunction.ControlId, destFunction.ControlId, sourceFunction.Id, destFunction.Id);
            }

            // The selected source controls are captured before ReSyncControls so they can be
            // reselected after it.
            List<ExchangeControlViewModel> selectedControls = SourceControls.Where(c => c.Selected).ToList();

            ReSyncControls();

            foreach (ExchangeControlViewModel c in selectedControls)
            {
                SelectControlsFromSource(c);
            }

            // Functions and connection lines are resynced last, after controls are resynced and
            // reselected.
            ReSyncFunctions();

            ReSyncConnectionLines();
        }

        /// <summary>
        /// Removes the mapping between srcControl and each selected destination, then reselects
        /// from the source to refresh the view.
        /// </summary>
        private void BreakControlMappingFromSource(ExchangeControlViewModel srcControl)
        {
            List<ExchangeControlViewModel> controls = DestinationControls.Where(c => c.Selected).ToList();

            ExchangeController.SetControlsUnmapped(controls.Select(d => new Tuple<int, int>(srcControl.Id, d.Id)));

            ReSyncControls();

            SelectControlsFromSource(srcControl);
        }

        /// <summary>
        /// Removes the mapping between each selected source and destControl. The only caller checks
        /// first that a source is selected, which the First() call below needs.
        /// </summary>
        private void BreakControlMappingFromDestination(ExchangeControlViewModel destControl)
        {
            List<ExchangeControlViewModel> controls = SourceControls.Where(c => c.Selected).ToList();

            ExchangeController.SetControlsUnmapped(controls.Select(s => new Tuple<int, int>(s.Id, destControl.Id)));

            ReSyncControls();

            SelectControlsFromSource(controls.First());
        }

        #endregion
    }
}
