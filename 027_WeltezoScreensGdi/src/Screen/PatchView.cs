/*
 * Shows a grid of patch rows, one per fixture or per external dimmer address, built from the
 * fixture controller and optionally narrowed to a single fixture id or a given handle list, and
 * lets the user edit the handle, DMX address, user number, legend and frozen state in place.
 * RefreshView rebuilds every row, and each row's Tag holds a FixtureReference that subscribes to
 * its handle's update and move events and rewrites just that row through UpdateRow, so those
 * references must be disposed before rows are cleared. View state such as filter text, sort
 * column, edit mode, error text and last selection lives as named properties on the
 * ActionProvider, which also exposes the MenuAction methods. An edit travels from CellEndEdit
 * through ValidateAndCommitCellData to one per-column handler, which calls the controllers and
 * reports problems through ErrorText. Rows are ordered by this control itself, acting as the
 * IComparer for the grid sort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Titan.Controllers.Exceptions;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.General.Utilities;
using Weltezo.Screens.Framework;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;

namespace Weltezo.Screens.Gdi.Screen
{
    [LayoutControl("PatchView")]
    public partial class PatchView : ScreenControl, IComparer
    {
        private FixtureController fixtureController = null;
        public FixtureController Fixtures
        {
            get { return this.fixtureController; }
            // The refresh is posted with BeginInvoke rather than run inline, so it happens on the
            // UI thread after the current message; it is queued only when a different controller
            // is assigned.
            set { if (this.fixtureController != value) { this.fixtureController = value; BeginInvoke(new VoidHandler(RefreshView)); } }
        }

        private HandleController handles = null;
        public HandleController Handles
        {
            get { return this.handles; }
            set
            {
                if (this.handles != value)
                {
                    // The old controller is unsubscribed before the new one is stored, so a reset
                    // on a replaced controller no longer rebuilds this view, and assigning the
                    // same controller twice does not subscribe twice.
                    if (this.handles != null) { this.handles.HandlesReset -= new EventHandler(OnHandlesReset); }
                    this.handles = value;
                    if (this.handles != null) { this.handles.HandlesReset += new EventHandler(OnHandlesReset); }
                }
            }
        }

        /// <summary>
        /// A reset may be raised off the UI thread, so the rebuild is marshalled with BeginInvoke
        /// instead of touching the grid directly.
        /// </summary>
        private void OnHandlesReset(object sender, EventArgs e)
        {
            base.BeginInvoke(new Action(() =>
            {
                RefreshView();
            }));
        }

        private EditorController editor =null;
        public EditorController Editor
        {
            get { return editor; }
            set { editor = value; }
        }

        /// <summary>
        /// Used as the empty value for ErrorText and FilterText and as the "release handle" input
        /// in HandleCellEdited; every test against it is plain string equality.
        /// </summary>
        private const string EmptyErrorText = "";

        /// <summary>
        /// -1 means no single-fixture filter; RefreshView applies this filter only when the value
        /// is greater than zero, so 0 also shows everything.
        /// </summary>
        private int fixtureIdFilter = -1;
        public int FixtureIdFilter
        {
            get { return this.fixtureIdFilter; }
            set { if (this.fixtureIdFilter != value) { this.fixtureIdFilter = value; BeginInvoke(new VoidHandler(RefreshView)); } }
        }

        /// <summary>
        /// Null means every fixture handle; the list is consulted only when FixtureIdFilter is not
        /// positive.
        /// </summary>
        private IEnumerable<FixtureHandle> fixtureHandlesFilter = null;
        public IEnumerable<FixtureHandle> FixtureHandlesFilter
        {
            get { return this.fixtureHandlesFilter; }
            set { if (this.fixtureHandlesFilter != value) { this.fixtureHandlesFilter = value; BeginInvoke(new VoidHandler(RefreshView)); } }
        }

        private bool showSelection = true;
        public bool ShowSelection
        {
            get { return this.showSelection; }
            // Hiding the selection clears it at once; the queued refresh then also leaves no cell
            // selected, because RefreshView starts with haveSelection set whenever ShowSelection
            // is false.
            set { if (this.showSelection != value) { this.showSelection = value; if (!showSelection) { dataGrid.ClearSelection(); } BeginInvoke(new VoidHandler(RefreshView)); } }
        }

        /// <summary>
        /// Delegate shapes used when the MenuAction attributes register SetColumnVisibility and
        /// SetSortColumn.
        /// </summary>
        public delegate void ColumnFlagHandler(string columnName, bool flag);
        public delegate void ColumnNameHandler(PatchViewController.ColumnNames name);

        public PatchView()
        {
            InitializeComponent();

            // The window handle is created up front because the property setters and event
            // handlers call BeginInvoke, and WinForms rejects BeginInvoke on a control with no
            // handle yet.
            if (!IsHandleCreated) { this.CreateHandle(); }

            // Refreshing must be false before the grid handlers are attached, or
            // dataGrid_SelectionChanged would ignore every change.
            Refreshing = false;
            // Registration happens before RefreshProperties, which writes the initial values
            // through the same provider.
            RegisterInterfaces();
            dataGrid.Invalidated += new InvalidateEventHandler(dataGrid_Invalidated);
            dataGrid.SelectionChanged += new EventHandler(dataGrid_SelectionChanged);
            dataGrid.CellBeginEdit += new DataGridViewCellCancelEventHandler(dataGrid_CellBeginEdit);
            dataGrid.CellEndEdit += new DataGridViewCellEventHandler(dataGrid_CellEndEdit);
            RefreshProperties();
        }

        /// <summary>
        /// Each row's FixtureReference holds event subscriptions on its handle; disposing sets its
        /// SrcHandle to null, which removes them. Called before rows are cleared and from Dispose.
        /// </summary>
        private void DisposeFixtureReferences()
        {
            foreach (DataGridViewRow row in dataGrid.Rows)
            {
                FixtureReference fixtureRef = row.Tag as FixtureReference;
                if (fixtureRef != null) { fixtureRef.Dispose(); }
            }
        }

        /// <summary>
        /// The provider holds all of this view's named properties and registered menu actions.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();
        protected ActionProvider Provider
        {
            get { return this.actionProvider; }
            // Replacing the provider disposes the previous one, so assigning null in Dispose
            // releases the current provider.
            set { if (this.actionProvider != null) { this.actionProvider.Dispose(); } this.actionProvider = value; }
        }

        /// <summary>
        /// Registers this control's MenuAction methods and properties with the provider so actions
        /// named "PatchView.*" reach it.
        /// </summary>
        public void RegisterInterfaces()
        {
            Provider.RegisterActions(this);
            Provider.RegisterProperties(this, null);
        }

        /// <summary>
        /// Sets the startup state: empty filter, Search mode and no error, then publishes each
        /// column's visibility as "PatchView.Columns.&lt;column name&gt;".
        /// </summary>
        protected void RefreshProperties()
        {
            this.FilterText = EmptyErrorText;
            this.EditingMode = PatchViewController.EditMode.Search;
            this.ErrorText = EmptyErrorText;
            foreach (DataGridViewColumn col in dataGrid.Columns)
            {
                Provider.SetProperty("PatchView.Columns." + col.Name, col.Visible);
            }
            // startIndex is static, so every PatchView shares it; it is the page offset added when
            // handle text is shown and subtracted when handle text is typed.
            startIndex = Provider.GetPropertyInteger("Global.FixturePageStart");
        }

        public string FilterText
        {
            // Kept in the provider rather than a field, so any reader of "PatchView.FilterText"
            // through the provider sees the same value that UpdateFilter reads.
            get { return Provider.GetPropertyString("PatchView.FilterText"); }
            set { Provider.SetProperty("PatchView.FilterText", value); }
        }

        public PatchViewController.ColumnNames SortColumn
        {
            // The provider value is untyped and unboxed straight to the enum, so the property must
            // already hold a ColumnNames value.
            get { return (PatchViewController.ColumnNames)Provider.GetPropertyValue("PatchView.SortColumn"); }
            set { Provider.SetProperty("PatchView.SortColumn", value); }
        }

        public PatchViewController.EditMode EditingMode
        {
            get { return (PatchViewController.EditMode)Provider.GetPropertyValue("PatchView.EditMode"); }
            set { Provider.SetProperty("PatchView.EditMode", value); }
        }

        public string ErrorText
        {
            get { return Provider.GetPropertyString("PatchView.ErrorText"); }
            set { Provider.SetProperty("PatchView.ErrorText", value); }
        }

        /// <summary>
        /// Written on every selection change and read by RefreshView to reselect the same fixture
        /// after the rows are rebuilt.
        /// </summary>
        public int LastSelectedFixtureId
        {
            get { return Provider.GetPropertyInteger("PatchView.LastSelectedFixtureId"); }
            set { Provider.SetProperty("PatchView.LastSelectedFixtureId", value); }
        }

        /// <summary>
        /// Holds the dimmer address of the last selected row, which is null for a fixture row built
        /// without a dimmer address.
        /// </summary>
        public DmxAssignment LastDimmerAddressSelected
        {
            get { return (DmxAssignment)Provider.GetPropertyValue("PatchView.LastDimmerAddressSelected"); }
            set { Provider.SetProperty("PatchView.LastDimmerAddressSelected", value); }
        }

        /// <summary>
        /// Each key is optional and applied only if present. The Fixtures, FixtureIdFilter,
        /// FixtureHandlesFilter and ShowSelection setters each post a refresh rather than running
        /// one, so the queued rebuilds run after all keys in this pass are applied.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (Properties != null)
            {
                if (Properties.ContainsKey("Editor"))
                {
                    this.Editor = Properties["Editor"].Value as EditorController;
                }
                if (Properties.ContainsKey("Handles"))
                {
                    this.Handles = Properties["Handles"].Value as HandleController;
                }
                if (Properties.ContainsKey("Fixtures"))
                {
                    this.Fixtures = Properties["Fixtures"].Value as FixtureController;
                }
                if (Properties.ContainsKey("FixtureIdFilter"))
                {
                    // A direct unboxing cast, so the "FixtureIdFilter" value must be a boxed int.
                    this.FixtureIdFilter = (int)Properties["FixtureIdFilter"].Value;
                }
                if (Properties.ContainsKey("FixtureHandlesFilter"))
                {
                    this.FixtureHandlesFilter = Properties["FixtureHandlesFilter"].Value as IEnumerable<FixtureHandle>;
                }
                if (Properties.ContainsKey("Columns"))
                {
                    // Columns not named in the list are hidden, so this property replaces the
                    // whole visible set instead of adding to it.
                    SetColumnVisibility(Properties["Columns"].Value as string);
                }
                if (Properties.ContainsKey("RowSelect"))
                {
                    // True selects whole rows and false single cells; either way SelectedCell is
                    // what the selection handler reads.
                    dataGrid.SelectionMode = ((bool)Properties["RowSelect"].Value) ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect;
                }
                if (Properties.ContainsKey("ShowSelection"))
                {
                    ShowSelection = (bool)Properties["ShowSelection"].Value;
                }
            }
        }

        /// <summary>
        /// Forwards each grid invalidation to this control so its own painting is redone over the
        /// same rectangle.
        /// </summary>
        private void dataGrid_Invalidated(object sender, InvalidateEventArgs e)
        {
            Invalidate(e.InvalidRect);
        }

        /// <summary>
        /// True while RefreshView rebuilds rows; it makes dataGrid_SelectionChanged ignore the
        /// interim selections so they do not clear highlights or overwrite LastSelectedFixtureId.
        /// </summary>
        private bool Refreshing
        {
            get;
            set;
        }

        [MenuAction("PatchView.Refresh", typeof(VoidHandler))]
        public void RefreshView()
        {
            // When called off the UI thread the call is requeued through BeginInvoke and this call
            // returns without doing anything.
            if (this.InvokeRequired) { BeginInvoke(new VoidHandler(RefreshView)); return; }
            Refreshing = true;
            // References are disposed before the rows go, otherwise their subscriptions would keep
            // calling UpdateRow for rows no longer in the grid.
            DisposeFixtureReferences();
            dataGrid.Rows.Clear();
            // Read after the clear; the clear may raise SelectionChanged, but Refreshing stops the
            // handler from overwriting this id.
            int lastSelectedId = LastSelectedFixtureId;
            // When the selection is hidden this starts true, so no row in the loop is selected and
            // the fallback to row 0 is skipped.
            bool haveSelection = !ShowSelection;
            IEnumerable<FixtureHandle> enumToUse;
            // A positive fixture id takes precedence over the handle list; an id with no handle
            // gives an empty grid rather than falling back to all fixtures.
            if (FixtureIdFilter > 0)
            {
                var handle = Fixtures.GetFixtureHandle(FixtureIdFilter);
                if (handle != null) { enumToUse = Enumerable.Repeat(handle, 1); }
                else { enumToUse = new List<FixtureHandle>(); }
            }
            else
            {
                if (FixtureHandlesFilter != null) { enumToUse = FixtureHandlesFilter; }
                else { enumToUse = Fixtures.GetAllFixtureHandles(false); }
            }
            foreach (FixtureHandle fixHandle in enumToUse)
            {
                FixtureStateInfo info = fixHandle.Info;
                if (info != null)
                {
                    FixtureInformation fixture = info.FixtureInfo;
                    // In SuperFixtures mode, handles in the "Unassigned" group are skipped
                    // entirely, neither a fixture row nor dimmer rows.
                    if ((PatchViewController.SubFixtureMode)Provider.GetPropertyValue("PatchView.Controller.FixtureCells") == PatchViewController.SubFixtureMode.SuperFixtures && fixHandle.Group == "Unassigned")
                    {
                        continue;
                    }
                    // A plain fixture row is added for non-dimmers and for parked dimmers; a
                    // dimmer with a live address appears only through the per-address rows below.
                    if ((!info.IsDimmer || fixture.DmxAddress.IsParked()))
                    {
                        FixtureReference fixtureRef = new FixtureReference(fixHandle);
                        // An "Unassigned" handle is shown through its super fixture's handle when
                        // one exists; assigning SrcHandle moves the reference's subscriptions to
                        // that handle.
                        if (fixtureRef.SrcHandle.Group == "Unassigned")
                        {
                            var superHandle = Fixtures.GetFixtureHandle(fixture.SuperId);
                            if (superHandle != null)
                            {
                                fixtureRef.SrcHandle = superHandle;
                            }
                        }
                        DataGridViewRow row = AddRow(info, fixtureRef);
                        // Only the first row whose fixture matches the remembered id is selected;
                        // later matches are ignored once haveSelection is set.
                        if (fixture.Id == lastSelectedId && haveSelection == false)
                        {
                            dataGrid.SelectFirstVisibleCell(row);
                            haveSelection = true;
                        }
                    }
                    // One row per dimmer address is added for pending dimmers and for unparked
                    // dimmers. A non-dimmer with a pending dimmer therefore gets its fixture row
                    // plus one "Dim" row per address.
                    if (info.HasPendingDimmer || (info.IsDimmer && !fixture.DmxAddress.IsParked()))
                    {
                        foreach (var pendAssignment in Fixtures.GetFixtureDimmerAddresses(fixHandle))
                        {
                            FixtureReference fixtureRef = new FixtureReference(fixHandle, pendAssignment);
                            DataGridViewRow row = AddRow(info, fixtureRef);
                            // For dimmer-address rows the remembered selection is restored only
                            // when the fixture itself is a dimmer; a non-dimmer was already
                            // matched by its fixture row above.
                            if (info.IsDimmer && fixture.Id == lastSelectedId && haveSelection == false)
                            {
                                dataGrid.SelectFirstVisibleCell(row);
                                haveSelection = true;
                            }
                        }
                    }
                }
            }
            // Rows are added unsorted and sorted once here, with this control as comparer over the
            // current SortColumn.
            dataGrid.Sort(this);
            // With no restored selection the first row after sorting is chosen; when selection is
            // hidden any selection is cleared instead.
            if (!haveSelection && dataGrid.Rows.Count > 0)
            {
                dataGrid.SelectFirstVisibleCell(dataGrid.Rows[0]);
            }
            else if(ShowSelection == false)
            {
                dataGrid.ClearSelection();
            }

            // Filtering runs after the rows exist, hiding rows that do not match FilterText.
            UpdateFilter();
            Refreshing = false;
            // The handler ignored every change during the rebuild, so it is called once by hand to
            // highlight and record the final selection.
            dataGrid_SelectionChanged(this, null);
        }

        /// <summary>
        /// Cell values are passed positionally and must follow the grid's column order: handle,
        /// DMX, user number, legend, name, frozen.
        /// </summary>
        private DataGridViewRow AddRow(FixtureStateInfo stateInfo, FixtureReference fixtureRef)
        {
            FixtureInformation fixture = stateInfo.FixtureInfo;
            // The frozen cell reads "1" only when every control is frozen; a fixture with no
            // controls also reads "1", because All is true on an empty set.
            int pos = dataGrid.Rows.Add(
                        GetHandleDescriptionText(fixtureRef.SrcHandle),
                        GetAddressDescriptionText(fixtureRef),
                        GetUserNumberDescriptionText(fixture),
                        stateInfo.GetDisplayLegend(true).Trim(),
                        GetFixtureNameDescriptionText(fixtureRef, stateInfo),
                        GetFrozenDescriptionText(stateInfo.ControlMap.Values.All(c => c.ControlInfo.Frozen))
                        );
            DataGridViewRow row = dataGrid.Rows[pos];
            SetRowTag(row, fixtureRef);
            // The lambda captures this row; the reference raises it on info updates and handle
            // moves, and assigning it is what subscribes the reference to those sources.
            fixtureRef.UpdateEventHandler += (sender, args) =>
            {
                UpdateRow(row);
            };
            return row;
        }

        private void UpdateRow(DataGridViewRow row)
        {
            FixtureReference fixtureRef = row.Tag as FixtureReference;
            // A row removed from the grid has index -1, so late events for it are ignored.
            if (row.Index > -1 && fixtureRef != null)
            {
                // Handle and address text are rewritten even without state info; the remaining
                // cells are rewritten only when the handle has info.
                row.Cells[FixtureHandle.Name].Value = GetHandleDescriptionText(fixtureRef.SrcHandle);
                row.Cells[DMX.Name].Value = GetAddressDescriptionText(fixtureRef);
                FixtureStateInfo stateInfo = fixtureRef.SrcHandle.Info;
                if (stateInfo != null)
                {
                    FixtureInformation fixture = stateInfo.FixtureInfo;
                    row.Cells[UserNumber.Name].Value = GetUserNumberDescriptionText(fixture);
                    row.Cells[Legend.Name].Value = stateInfo.GetDisplayLegend(true).Trim();
                    row.Cells[FixtureName.Name].Value = GetFixtureNameDescriptionText(fixtureRef, stateInfo);
                    row.Cells[Frozen.Name].Value = GetFrozenDescriptionText(stateInfo.ControlMap.Values.All(c => c.ControlInfo.Frozen));
                }
            }
        }

        private static string GetFixtureNameDescriptionText(FixtureReference fixtureRef, FixtureStateInfo info)
        {
            // Adds a "Dim " prefix on external dimmer rows of non-dimmer fixtures, so a model
            // "Spot " shows as "Dim Spot" on those rows and "Spot" on the fixture row.
            return ((!info.IsDimmer && fixtureRef.ExternalDimmer) ? "Dim " : string.Empty) + info.Model.Trim();
        }

        private static string GetUserNumberDescriptionText(FixtureInformation info)
        {
            // Zero and negative user numbers display as "-", which CompareFloats later parses as
            // 0.
            return (info.UserNumber > (AcwUserNumber)0) ? info.UserNumber.ToString() : "-";
        }

        private static string GetFrozenDescriptionText(bool frozen)
        {
            // Written as "1" or "0", the same text FrozenEdited accepts as numeric input.
            return (!frozen) ? "0" : "1" ;
        }

        /// <summary>
        /// Addresses are stored zero-based and shown one-based as universe.address, so universe 0
        /// address 9 shows "1.10". Dimmer rows show their own dimmer address, or "Park" when
        /// ForceParked is set or the fixture is parked; without fixture info they still show the
        /// dimmer address. Fixture rows show the fixture address, "Park", or "-" without info.
        /// </summary>
        private static string GetAddressDescriptionText(FixtureReference reference)
        {
            if (reference.ExternalDimmer)
            {
                FixtureStateInfo info = reference.SrcHandle.Info;
                if (info != null && info.FixtureInfo != null)
                {
                    FixtureInformation fixture = info.FixtureInfo;
                    if (!reference.ForceParked && !fixture.DmxAddress.IsParked())
                    {
                        return (reference.DimmerAddress.Universe + 1).ToString() + "." + (reference.DimmerAddress.Address + 1).ToString();
                    }
                    else
                    {
                        return "Park";
                    }
                }
                else
                {
                    return (reference.DimmerAddress.Universe + 1).ToString() + "." + (reference.DimmerAddress.Address + 1).ToString();
                }
            }
            else
            {
                FixtureStateInfo info = reference.SrcHandle.Info;
                if (info != null && info.FixtureInfo != null)
                {
                    FixtureInformation fixture = info.FixtureInfo;
                    if (!fixture.DmxAddress.IsParked())
                    {
                        return (fixture.DmxAddress.Universe + 1).ToString() + "." + (fixture.DmxAddress.Address + 1).ToString();
                    }
                    else
                    {
                        return "Park";
                    }
                }
                else
                {
                    return "-";
                }
            }
        }

        private static string GetHandleDescriptionText(Handle handle)
        {
            // Shown as (page + startIndex).(index + 1); with startIndex 1, page 0 index 4 reads
            // "1.5". A null handle or one in the "Unassigned" group reads "-". HandleCellEdited
            // applies the inverse.
            return (handle != null && handle.Group != "Unassigned") ? (handle.Page + startIndex).ToString() + "." + (handle.Index + 1).ToString() : "-";
        }

        private static void SetRowTag(DataGridViewRow row, FixtureReference fixRef)
        {
            row.Tag = fixRef;
        }

        private void UpdateRowTag(DataGridViewRow editedRow, FixtureHandle newHandle)
        {
            FixtureReference editHandle = editedRow.Tag as FixtureReference;
            // Assigning SrcHandle moves the reference's subscriptions from the old handle to the
            // new one.
            editHandle.SrcHandle = newHandle;
        }
        //#################################################################################
        //
        // Navigation
        //
        //#################################################################################

        [MenuAction("PatchView.RowDown", typeof(VoidHandler))]
        public void MoveSelectionRowDown()
        {
            if (this.InvokeRequired) { BeginInvoke(new VoidHandler(MoveSelectionRowDown)); return; }
            // Navigation does nothing while the selection is hidden; each navigation method first
            // requeues itself on the UI thread if needed.
            if (ShowSelection) { dataGrid.MoveSelectionRowDown(); }
        }

        [MenuAction("PatchView.RowUp", typeof(VoidHandler))]
        public void MoveSelectionRowUp()
        {
            if (this.InvokeRequired) { BeginInvoke(new VoidHandler(MoveSelectionRowUp)); return; }
            if(ShowSelection) { dataGrid.MoveSelectionRowUp(); }
        }

        [MenuAction("PatchView.ColumnLeft", typeof(VoidHandler))]
        public void MoveSelectionColumnLeft()
        {
            if (this.InvokeRequired) { BeginInvoke(new VoidHandler(MoveSelectionColumnLeft)); return; }
            if (ShowSelection) { dataGrid.MoveSelectionColumnLeft(); }
        }

        [MenuAction("PatchView.ColumnRight", typeof(VoidHandler))]
        public void MoveSelectionColumnRight()
        {
            if (this.InvokeRequired) { BeginInvoke(new VoidHandler(MoveSelectionColumnRight)); return; }
            if (ShowSelection) { dataGrid.MoveSelectionColumnRight(); }
        }

        [MenuAction("PatchView.MoveSelectionNext", typeof(VoidHandler))]
        public void MoveSelectionNext()
        {
            if (this.InvokeRequired) { BeginInvoke(new VoidHandler(MoveSelectionNext)); return; }
            if (ShowSelection) { dataGrid.MoveSelectionNext(); }
        }

        [MenuAction("PatchView.IndexedWheelPrevious", typeof(IndexedIntHandler))]
        public void IndexedWheelPrevious(int wheelAllocation, int wheel)
        {
            // Wheel 0 moves rows and the last wheel of the allocation moves columns; others are
            // ignored. With an allocation of 3, wheel 1 does nothing; with an allocation of 1 the
            // row branch wins, so columns never move.
            if (wheel == 0) { MoveSelectionRowUp(); }
            else if (wheel == wheelAllocation - 1) { MoveSelectionColumnLeft(); }
        }

        [MenuAction("PatchView.IndexedWheelNext", typeof(IndexedIntHandler))]
        public void IndexedWheelNext(int wheelAllocation, int wheel)
        {
            if (wheel == 0) { MoveSelectionRowDown(); }
            else if (wheel == wheelAllocation - 1) { MoveSelectionColumnRight(); }
        }

        [MenuAction("PatchView.WheelPrevious", typeof(IntHandler))]
        public void WheelPrevious(int wheel)
        {
            // A fixed mapping: wheel 0 moves rows, wheel 1 moves columns, any other wheel is
            // ignored.
            switch (wheel)
            {
                case 0: MoveSelectionRowUp(); break;
                case 1: MoveSelectionColumnLeft(); break;
                default:
                    break;
            }
        }

        [MenuAction("PatchView.WheelNext", typeof(IntHandler))]
        public void WheelNext(int wheel)
        {
            switch (wheel)
            {
                case 0: MoveSelectionRowDown(); break;
                case 1: MoveSelectionColumnRight(); break;
                default:
                    break;
            }
        }

        [MenuAction("PatchView.SelectFixture", typeof(ItemHandleHandler))]
        public void SelectFixtureByHandle(Handle handle)
        {
            // Requeued on the UI thread with the handle passed as the invoke argument.
            if (this.InvokeRequired) { BeginInvoke(new ItemHandleHandler(SelectFixtureByHandle), handle); return; }
            foreach (DataGridViewRow row in dataGrid.Rows)
            {
                // Handles are compared by reference; the first row with a visible cell is
                // selected, and a matching row whose cells are all hidden is skipped so the search
                // goes on.
                if (GetFixtureReferenceFromRow(row).SrcHandle == handle)
                {
                    bool selected = false;
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        if (cell.Visible)
                        {
                            cell.Selected = true;
                            selected = true;
                            break;
                        }
                    }
                    if (selected) { break; }
                }
            }
        }

        private void dataGrid_SelectionChanged(object sender, EventArgs e)
        {
            // Skipped during a rebuild and while the selection is hidden; otherwise highlights are
            // cleared even when nothing ends up selected.
            if (!Refreshing && ShowSelection)
            {
                Handles.ClearAllHighlights();
                DataGridViewCell cell = dataGrid.SelectedCell();

                if (cell != null)
                {
                    DataGridViewRow row = cell.OwningRow;
                    FixtureReference fixtureRef = GetFixtureReferenceFromRow(row);
                    if (fixtureRef != null)
                    {
                        var fixtureHandle = fixtureRef.SrcHandle;
                        if (fixtureHandle != null)
                        {
                            // Only the selected row's handle stays highlighted, and its fixture id
                            // and dimmer address become the remembered selection for the next
                            // refresh.
                            Handles.HighlightHandle(fixtureHandle);
                            LastSelectedFixtureId = fixtureHandle.FixtureId;
                            LastDimmerAddressSelected = fixtureRef.DimmerAddress;
                        }
                    }
                }
            }
        }
        //#################################################################################
        //
        // Content Editing
        //
        //#################################################################################

        [MenuAction("PatchView.EnterSearchMode", typeof(VoidHandler))]
        public void EnterSearchMode()
        {
            if (this.InvokeRequired) { BeginInvoke(new VoidHandler(EnterSearchMode)); return; }
            // CancelEdit sets the mode to Edit, so Search has to be set after it.
            CancelEdit();
            EditingMode = PatchViewController.EditMode.Search;
        }

        [MenuAction("PatchView.EnterEditMode", typeof(VoidHandler))]
        public void EnterEditMode()
        {
            if (this.InvokeRequired) { BeginInvoke(new VoidHandler(EnterEditMode)); return; }
            EditingMode = PatchViewController.EditMode.Edit;
        }

        [MenuAction("PatchView.ToggleEditItem", typeof(BooleanHandler))]
        public void ToggleEditCurrentSelection(bool  moveDownOnEditComplete)
        {
            // Requeued on the UI thread with the flag passed as the invoke argument.
            if (this.InvokeRequired) { BeginInvoke(new BooleanHandler(ToggleEditCurrentSelection), moveDownOnEditComplete); return; }
            DataGridViewCell cell = dataGrid.SelectedCell();
            if (cell != null)
            {
                // An open cell is committed; with moveDownOnEditComplete the selection moves down
                // only when the commit left no error, and the recursive call then opens the cell
                // now selected, which is the next row or the same one after an error.
                if (cell.IsInEditMode)
                {
                    dataGrid.EndEdit();
                    if (moveDownOnEditComplete)
                    {
                        if (ErrorText == EmptyErrorText) { MoveSelectionRowDown(); }
                        ToggleEditCurrentSelection(moveDownOnEditComplete);
                        return;   
                    }
                }
                else if (cell.Visible && cell.OwningColumn != FixtureName)
                {
                    dataGrid.BeginEdit(true);
                }
            }           
        }

        [MenuAction("PatchView.CancelEdit", typeof(VoidHandler))]
        public void CancelEdit()
        {
            if (this.InvokeRequired) { BeginInvoke(new VoidHandler(CancelEdit)); return; }
            // CancelEdit discards the typed text and EndEdit with InitialValueRestoration closes
            // the editor on the original value; the view then stays in Edit mode, not Search.
            dataGrid.CancelEdit();
            dataGrid.EndEdit(DataGridViewDataErrorContexts.InitialValueRestoration);
            EditingMode = PatchViewController.EditMode.Edit;
        }

        private void dataGrid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Any edit that starts, however it was begun, switches the mode to Edit.
            EditingMode = PatchViewController.EditMode.Edit;
        }

        private void dataGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // The error is cleared before dispatch so ErrorText reports only this edit; the
                // finally block puts the mode back to Edit even if a handler throws.
                ErrorText = EmptyErrorText;
                DataGridViewColumn editedColumn = dataGrid.Columns[e.ColumnIndex];
                DataGridViewRow editedRow = dataGrid.Rows[e.RowIndex];
                DataGridViewCell editedCell = editedRow.Cells[e.ColumnIndex];
                // The cell value is cast to string; grid text cells hold strings here since every
                // cell is filled with text.
                string proposedValue = (string) editedCell.Value;
                ValidateAndCommitCellData(editedColumn, editedRow, editedCell, proposedValue);
            }
            finally
            {
                EditingMode = PatchViewController.EditMode.Edit;
                if(ErrorText == EmptyErrorText) { ErrorText = EmptyErrorText; }
            }
        }

        private void ValidateAndCommitCellData(DataGridViewColumn editedColumn, DataGridViewRow editedRow, DataGridViewCell editedCell, string proposedValue)
        {
            // Dispatch compares column objects; the model-name column has no handler, so an edit
            // there is not committed.
            if (editedColumn == Legend)
            {
                LegendCellEdited(editedRow, editedCell, proposedValue);
                return;
            }
            if (editedColumn == FixtureHandle)
            {
                HandleCellEdited(editedRow, editedCell, proposedValue);
                return;
            }
            if (editedColumn == DMX)
            {
                DmxCellEdited(editedRow, editedCell, proposedValue);
                return;
            }
            if (editedColumn == UserNumber)
            {
                UserNumberEdited(editedRow, editedCell, proposedValue);
                return;
            }
            if(editedColumn == Frozen)
            {
                FrozenEdited(editedRow, editedCell, proposedValue);
                return;
            }
        }

        private void LegendCellEdited(DataGridViewRow editedRow, DataGridViewCell editedCell, string proposedValue)
        {
            FixtureReference fixtureRef = GetFixtureReferenceFromRow(editedRow);
            // The legend is set through the handle controller under a named session token; the
            // cell itself is not rewritten here and keeps the typed text until UpdateRow or a
            // refresh writes it.
            Handles.SetLegend(this.Handles.Session.CreateToken("Set Fixture Legend"), fixtureRef.SrcHandle, proposedValue);
            ErrorText = EmptyErrorText;
        }

        private void FrozenEdited(DataGridViewRow editedRow, DataGridViewCell editedCell, string proposedValue)
        {
            bool shouldUpdate = true;
            FixtureReference fixtureRef = GetFixtureReferenceFromRow(editedRow);
            // Starts from the fixture's current state as 0 or 1, so if parsing fails the cell is
            // reset to the current state.
            int value = Convert.ToInt32(Fixtures.GetFixtureInfo(fixtureRef.SrcHandle.FixtureId).ControlMap.Values.All(c => c.ControlInfo.Frozen));
            try
            {
                // The words "Frozen" and "UnFrozen" are accepted besides numbers; for them the
                // cell is left showing the word instead of being rewritten to "1" or "0".
                if (proposedValue == "Frozen")
                {
                    shouldUpdate = false;
                    value = 1;
                }
                else if (proposedValue == "UnFrozen")
                {
                    shouldUpdate = false;
                    value = 0;
                }
                else
                    value = Convert.ToInt32(proposedValue);

                if (value > 1 || value < 0)
                {
                    ErrorText = "Frozen Should Be 1 or 0";
                }
                else
                {
                    List<int> fixids = new List<int>();
                    fixids.Add(fixtureRef.SrcHandle.FixtureId);
                    // Only this one fixture is frozen or unfrozen; any value other than 0 freezes.
                    Fixtures.TitanFixtures.FreezeFixtures(fixids, (value == 0) ? false : true);
                    ErrorText = EmptyErrorText;
                }
            }
            catch
            {
                ErrorText = "Frozen Should Be 1 Or 0";
            }
            if (shouldUpdate)
                editedCell.Value = GetFrozenDescriptionText((value == 0) ? false : true);
        }

        private void HandleCellEdited(DataGridViewRow editedRow, DataGridViewCell editedCell, string proposedValue)
        {
            // Empty input releases the handle; "page.index" or a bare "index" moves it; other text
            // sets an error. Either way the cell and row tag are rewritten from the controller
            // afterwards, so they show whatever handle the fixture now really has.
            FixtureReference fixtureRef = GetFixtureReferenceFromRow(editedRow);
            FixtureHandle fixtureHandle = fixtureRef.SrcHandle;
            int changedPageIndex = -1;
            int changedHandleIndex = -1;
            FixtureHandle newFixtureHandle;

            if (proposedValue == null || (proposedValue ==EmptyErrorText && fixtureHandle != null))
            {
                Fixtures.ReleaseFixtureHandle(fixtureHandle);
                ErrorText = EmptyErrorText;
            }
            else if (TryParseDotSeperated(proposedValue, out changedPageIndex, out changedHandleIndex))
            {
                // The fixture stays in its current group, but a fixture with no handle or an
                // "Unassigned" one goes to "Presets".
                string newGroup = fixtureHandle != null ? (fixtureHandle.Group != "Unassigned" ? fixtureHandle.Group : "Presets") : "Presets";
                // A bare index leaves the page at -1, so the group's current page is used; a typed
                // page has startIndex removed. With startIndex 1, "2.5" becomes page 1 and index
                // 4, and "5" becomes the current page with index 4.
                if (changedPageIndex < 0)
                {
                    changedPageIndex = Handles.Group(newGroup).Page;
                }
                else
                {
                    changedPageIndex -= startIndex;
                }
                changedHandleIndex--;
                MoveFixtureHandle(this.Handles.Session.CreateScriptToken("Move Fixture Handle"), fixtureHandle, newGroup, changedPageIndex, changedHandleIndex);
            }
            else
            {
                ErrorText = "Handle should be page.index";
            }
            newFixtureHandle = this.Fixtures.GetFixtureHandle(fixtureHandle.FixtureId);
            UpdateRowTag(editedRow, newFixtureHandle);
            editedCell.Value = GetHandleDescriptionText(newFixtureHandle);
        }

        /// <summary>
        /// Checks run in order: group allowed, then page not negative and index within the group's
        /// page width, then vacancy. A target already holding this same handle counts as success
        /// with no move; any other occupant's description is reported.
        /// </summary>
        private void MoveFixtureHandle(AcwTransactionToken token, FixtureHandle srcHandle, string newGroup, int newPage, int newIndex)
        {
            if (Handles.IsAllowedGroup(srcHandle, newGroup))
            {
                if (newPage >= 0 && newIndex >= 0 && newIndex < Handles.Group(newGroup).PageWidth)
                {
                    if (Handles.Vacant(newGroup, newPage, newIndex))
                    {
                        if (srcHandle != null)
                            Handles.Move(token, srcHandle, newGroup, newPage, newIndex, false);
                        else
                            throw new ObvolinExpertPanelException("Error reading src fixture handle");
                        ErrorText = EmptyErrorText;
                    }
                    else
                    {
                        Handle targetHandle = Handles.GetHandle(newGroup, newPage, newIndex);
                        if (targetHandle != srcHandle)
                        {
                            ErrorText = "Handle is in use for " + targetHandle.Description;
                        }
                        else
                        {
                            ErrorText = EmptyErrorText;
                        }
                    }
                }
                else
                {
                    ErrorText = "Handle number out of range";
                }
            }
            else
            {
                ErrorText = "Can't put fixtures there";
            }
        }

        private void DmxCellEdited(DataGridViewRow editedRow, DataGridViewCell editedCell, string proposedValue)
        {
            FixtureReference fixtureRef = GetFixtureReferenceFromRow(editedRow);
            FixtureHandle srcFixtureHandle = fixtureRef.SrcHandle;
            FixtureInformation fixtureInfo = Fixtures.GetFixtureInfo(srcFixtureHandle.FixtureId).FixtureInfo;
            bool shouldUpdate = true;
            int newUniverse = -1;
            int newAddress = -1;
            // Empty input removes this row's dimmer address and marks the row parked on dimmer
            // rows, or parks the whole fixture on fixture rows.
            if (string.IsNullOrEmpty(proposedValue))
            {
                if (fixtureRef.ExternalDimmer)
                {
                    Fixtures.Patch.RemoveFixtureDimmer(srcFixtureHandle.FixtureId, fixtureRef.DimmerAddress);
                    fixtureRef.ForceParked = true;
                }
                else
                {
                    Fixtures.Patch.ParkFixture(srcFixtureHandle.FixtureId);
                }
            }
            else if (TryParseDotSeperated(proposedValue, out newUniverse, out newAddress))
            {
                // Typed values are one-based; a bare address leaves the universe at -1, which
                // becomes -2 here and is then replaced by the fixture's current universe. "2.1"
                // gives universe 1 address 0, and "1" keeps the universe with address 0.
                newAddress--;
                newUniverse--;
                if (newUniverse < 0) { newUniverse = fixtureInfo.DmxAddress.Universe; }
                if (newUniverse >= 0 && newAddress >= 0)
                {
                    ErrorText = EmptyErrorText;
                    DmxAssignment newAssignment = new DmxAssignment(newUniverse, newAddress);
                    try
                    {
                        RepatchFixture(this.Fixtures.Session.CreateToken("Repatch Fixture"), fixtureRef, newAssignment, false);
                    }
                    catch (ObvolinRePatchAddressInUseException)
                    {
                        ErrorText = "Address in use";
                        pendingRepatchFixture = fixtureRef;
                        pendingRepatchAdress = newAssignment;
                        shouldUpdate = false;
                        Provider.FireEvent("PatchView.RepatchConflict");
                    }
                    catch (ObvolinMenuErrorReportException error)
                    {
                        ErrorText = error.Message;
                    }
                }
                else
                {
                    ErrorText = "Address out of range";
                }
            }
            else
            {
                ErrorText = "Address should be Universe.Address";
            }
            if (shouldUpdate)
            {
                editedCell.Value = GetAddressDescriptionText(fixtureRef);
            }
        }

        /// <summary>
        /// Holds one pending conflicted repatch at a time; set only by DmxCellEdited and cleared by
        /// CompleteRepatch, so a newer conflict replaces an older one.
        /// </summary>
        private FixtureReference pendingRepatchFixture = null;
        private DmxAssignment pendingRepatchAdress = null;

        [MenuAction("PatchView.CompleteRepatch", "Complete Repatch")]
        public void CompleteRepatch()
        {
            // Applies the remembered repatch with forcePark true; the pending fields are cleared
            // only after RepatchFixture returns, so if it throws they stay set.
            AcwTransactionToken token = this.Fixtures.Session.CreateScriptToken();
            if (pendingRepatchFixture != null && pendingRepatchAdress != null)
            {
                RepatchFixture(token, pendingRepatchFixture, pendingRepatchAdress, true);
                pendingRepatchFixture = null;
                pendingRepatchAdress = null;
            }
        }

        private void RepatchFixture(AcwTransactionToken token, FixtureReference fixtureRef, DmxAssignment newAssignment, bool forcePark)
        {
            // Dimmer rows move just this one dimmer address, then update the reference's own
            // address, drop ForceParked and raise OnUpdated so the row is rewritten with the new
            // text.
            if (fixtureRef.ExternalDimmer)
            {
                Fixtures.Patch.RepatchFixtureDimmer(token, fixtureRef.SrcHandle.FixtureId, fixtureRef.DimmerAddress, newAssignment, forcePark);
                fixtureRef.DimmerAddress = newAssignment;
                fixtureRef.ForceParked = false;
                fixtureRef.OnUpdated();
            }
            else
            {
                Fixtures.Patch.RepatchFixture(token, fixtureRef.SrcHandle.FixtureId, newAssignment, forcePark);
            }
        }

        private void UserNumberEdited(DataGridViewRow editedRow, DataGridViewCell editedCell, string proposedValue)
        {
            FixtureReference fixtureRef = GetFixtureReferenceFromRow(editedRow);
            FixtureHandle srcFixtureHandle = fixtureRef.SrcHandle;
            FixtureInformation fixtureInfo = Fixtures.GetFixtureInfo(srcFixtureHandle.FixtureId).FixtureInfo;
            int newUserNumber;
            // Only whole integers are accepted; the text is cast to AcwUserNumber, and controller
            // errors are shown through ErrorText.
            if (int.TryParse(proposedValue, out newUserNumber))
            {
                ErrorText = EmptyErrorText;
                try
                {
                    Fixtures.Patch.SetFixtureUserNumber(this.Fixtures.Session.CreateToken("Set Fixture Number"), srcFixtureHandle.FixtureId, (AcwUserNumber)newUserNumber);
                }
                catch (ObvolinMenuErrorReportException error)
                {
                    ErrorText = error.Message;
                }
            }
            else
            {
                ErrorText = "User number invalid";
            }
            // Fixture info is read again so the cell shows the stored number whether or not the
            // change succeeded; "abc" reports an error and restores the old value.
            fixtureInfo = Fixtures.GetFixtureInfo(srcFixtureHandle.FixtureId).FixtureInfo;
            editedCell.Value = GetUserNumberDescriptionText(fixtureInfo);
        }

        private static FixtureReference GetFixtureReferenceFromRow(DataGridViewRow editedRow)
        {
            // Returns null for a row whose Tag is not a FixtureReference.
            return editedRow.Tag as FixtureReference;
        }

        //#################################################################################
        //
        // Misc
        //
        //#################################################################################

        private static Regex splitSections = new Regex(@"^(\d+)(\.(\d+))?");

        /// <summary>
        /// The pattern is anchored at the start and ignores trailing text. "3.7" gives n 3 and m 7;
        /// "7" gives n -1 and m 7; "3.x" gives n -1 and m 3; text not starting with a digit, or a
        /// first number too big for int, returns false with both -1.
        /// </summary>
        private static bool TryParseDotSeperated(string text, out int n, out int m)
        {
            bool haveResult = false;
            n = -1;
            m = -1;
            if (text != null)
            {
                Match match = splitSections.Match(text);
                if (match.Success)
                {
                    int nMatch;
                    if (int.TryParse(match.Groups[1].Value, out nMatch))
                    {
                        haveResult = true;
                        // A failed TryParse sets m to 0, so the else branch overwrites it with the
                        // lone number; "5.99999999999" therefore gives n -1 and m 5.
                        if(int.TryParse(match.Groups[3].Value, out m)) { n = nMatch; }
                        else { m = nMatch; }                        
                    }
                }
            }
            return haveResult;
        }

        [MenuAction("PatchView.InsertHandleNumber", typeof(ItemHandleHandler))]
        public void InsertHandleNumber(Handle newHandle)
        {
            if (this.InvokeRequired) { BeginInvoke(new ItemHandleHandler(InsertHandleNumber), newHandle); return; }
            // Acts only while a handle cell is being edited; the handle's group, page and index
            // are used as given, with no startIndex adjustment.
            if (dataGrid.CurrentCell != null && dataGrid.CurrentCell.IsInEditMode && dataGrid.CurrentCell.OwningColumn == FixtureHandle)
            {
                FixtureReference fixtureRef = GetFixtureReferenceFromRow(dataGrid.Rows[dataGrid.CurrentCell.RowIndex]);
                MoveFixtureHandle(this.Handles.Session.CreateScriptToken("Insert Handle number"), fixtureRef.SrcHandle, newHandle.Group, newHandle.Page, newHandle.Index);
                // On success the typed text is dropped, the selection moves down and editing
                // resumes on the next row, so handles can be entered row after row.
                if (ErrorText == EmptyErrorText)
                {
                    dataGrid.CancelEdit();
                    MoveSelectionRowDown();
                    ToggleEditCurrentSelection(true);
                }
            }
        }

        [MenuAction("PatchView.UpdateFilter", typeof(VoidHandler))]
        public void UpdateFilter()
        {
            if (this.InvokeRequired) { BeginInvoke(new VoidHandler(UpdateFilter)); return; }
            // The escaped filter text must start at a word boundary or where a letter meets a
            // digit, ignoring case. Filter "5" matches "Spot5" and "1.5" but not "15"; "ot" does
            // not match "Spot".
            Regex filterRegex = new Regex(@"(\b|((?<=[a-zA-Z])(?=[0-9])))" + Regex.Escape(FilterText), RegexOptions.IgnoreCase);
            // An empty filter shows every row without running the regex.
            bool emptyFilter = (FilterText == EmptyErrorText);
            foreach (DataGridViewRow row in dataGrid.Rows)
            {
                bool show = false;
                if (!emptyFilter)
                {
                    // All cells are searched, including hidden columns, so text in the hidden
                    // model-name column still keeps a row visible.
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        show |= filterRegex.Match((string)cell.Value).Success;
                        if (show) { break; }
                    }
                }
                else { show = true; }
                row.Visible = show;
            }
            // Hiding rows may hide the selected one, so the selection is moved back into view.
            if(ShowSelection) { dataGrid.EnsureSelectionIsVisible(); }
        }

        [MenuAction("PatchView.SortBy", typeof(ColumnNameHandler))]
        public void SetSortColumn(PatchViewController.ColumnNames columnName)
        {
            if (this.InvokeRequired) { BeginInvoke(new ColumnNameHandler(SetSortColumn), columnName); return; }
            // Compare reads SortColumn on every call, so it must be stored before sorting.
            SortColumn = columnName;
            dataGrid.Sort(this);
            if (ShowSelection) { dataGrid.EnsureSelectionIsVisible(); }
        }

        [MenuAction("PatchView.SetColumnVisibility", typeof(ColumnFlagHandler))]
        public void SetColumnVisibility(string columnName, bool visible)
        {
            if (this.InvokeRequired) { BeginInvoke(new ColumnFlagHandler(SetColumnVisibility), columnName, visible); return; }
            DataGridViewColumn column = dataGrid.Columns[columnName];

            // Before a column is changed the selection is moved off it, right unless it is the
            // last column, then left; this also happens when there is no current cell and when the
            // column is being shown.
            if (dataGrid.CurrentCell == null || dataGrid.CurrentCell.ColumnIndex == column.Index)
            {
                if (column.Index + 1 < dataGrid.ColumnCount) { MoveSelectionColumnRight(); }
                else { MoveSelectionColumnLeft(); }
            }
            column.Visible = visible;
        }

        private void SetColumnVisibility(string columnNameList)
        {
            // Columns named in the list become visible and every other column is hidden; names
            // must equal column Name values exactly, as List.Contains is case-sensitive.
            List<string> allNames = ActionParameter.SplitStringList(columnNameList, true);
            foreach (DataGridViewColumn column in dataGrid.Columns)
            {
                column.Visible = allNames.Contains(column.Name);
            }
        }

        /// <summary>
        /// The sort column's enum name is used as a cell key, so every ColumnNames value used must
        /// equal a column Name. Text columns compare as strings, so "0" sorts before "1"; the other
        /// columns use numeric comparison, and each case adds its own tie-breakers.
        /// </summary>
        public int Compare(object x, object y)
        {
            DataGridViewRow rowA = (DataGridViewRow)x;
            DataGridViewRow rowB = (DataGridViewRow)y;
            DataGridViewCellCollection rowACells = rowA.Cells;
            DataGridViewCellCollection rowBCells = rowB.Cells;
            string aCellValue;
            string bCellValue;
            string aUserNumber;
            string bUserNumber;
            int result = 0;
            aCellValue = (string)rowACells[SortColumn.ToString()].Value;
            bCellValue = (string)rowBCells[SortColumn.ToString()].Value;
            aUserNumber = (string)rowA.Cells["UserNumber"].Value;
            bUserNumber = (string)rowB.Cells["UserNumber"].Value;

            result = 0;

            switch (SortColumn)
            {
                // Legend ties fall back to handle order, then user number.
                case (PatchViewController.ColumnNames.Legend):
                    result = aCellValue.CompareTo(bCellValue);
                    if (result == 0) { result = CompareHandles(rowA, rowB); }
                    if (result == 0) { result = CompareFloats(aUserNumber, bUserNumber); }
                    break;
                // Name ties fall back to handle order, then DMX address, then user number.
                case (PatchViewController.ColumnNames.FixtureName):
                    result = aCellValue.CompareTo(bCellValue);
                    if (result == 0) { result = CompareHandles(rowA, rowB); }
                    if (result == 0)
                    {
                        aCellValue = (string)rowA.Cells[DMX.Name].Value;
                        bCellValue = (string)rowB.Cells[DMX.Name].Value;
                        result = CompareDotSeperated(aCellValue, bCellValue);
                    }
                    if (result == 0) { result = CompareFloats(aUserNumber, bUserNumber); }
                    break;
                case (PatchViewController.ColumnNames.UserNumber):
                    // User numbers compare as numbers, and "-" parses as 0, so rows without a user
                    // number sort before numbered ones.
                    result = CompareFloats(aCellValue, bCellValue);
                    break;
                // Handle ties fall back to DMX address, then user number, which orders the "-"
                // rows of unassigned handles among themselves.
                case (PatchViewController.ColumnNames.FixtureHandle):
                    result = CompareDotSeperated(aCellValue, bCellValue);
                    if (result == 0)
                    {
                        aCellValue = (string)rowA.Cells[DMX.Name].Value;
                        bCellValue = (string)rowB.Cells[DMX.Name].Value;
                        result = CompareDotSeperated(aCellValue, bCellValue);
                    }
                    if (result == 0) { result = CompareFloats(aUserNumber, bUserNumber); }
                    break;
                // DMX ties, such as rows sharing "Park", fall back to handle order, then user
                // number.
                case (PatchViewController.ColumnNames.DMX):
                    result = CompareDotSeperated(aCellValue, bCellValue);
                    if (result == 0) { result = CompareHandles(rowA, rowB); }
                    if (result == 0) { result = CompareFloats(aUserNumber, bUserNumber); }
                    break;
                case (PatchViewController.ColumnNames.Frozen):
                    result = aCellValue.CompareTo(bCellValue);
                    break;
                default:
                    result = aCellValue.CompareTo(bCellValue);
                    break;
            }
            return result;
        }

        private static int CompareHandles(DataGridViewRow rowA, DataGridViewRow rowB)
        {
            // The rows' source handles are compared, not their shown text, so handle ties are
            // ordered by HandleComparer rather than by startIndex-adjusted strings.
            FixtureHandle srcFixtureHandle = GetFixtureReferenceFromRow(rowA).SrcHandle;
            Handle srcFixtureHandleB = GetFixtureReferenceFromRow(rowB).SrcHandle;
            return HandleComparer.Compare(srcFixtureHandle, srcFixtureHandleB);
        }

        private static int CompareIntegers(string cellAValue, string cellBValue)
        {
            int intA = 0;
            int intB = 0;
            // Unparsable or empty text counts as 0, so a missing second part such as "3" compares
            // like "3.0".
            int.TryParse(cellAValue, out intA);
            int.TryParse(cellBValue, out intB);
            return intA.CompareTo(intB);
        }

        private static int CompareFloats(string cellAValue, string cellBValue)
        {
            float floatA = 0;
            float floatB = 0;
            // Invariant culture with NumberStyles.Any; text that fails to parse, such as "-",
            // counts as 0.
            float.TryParse(cellAValue, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out floatA);
            float.TryParse(cellBValue, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out floatB);
            return floatA.CompareTo(floatB);
        }

        /// <summary>
        /// Text that does not begin with digits, such as "Park" or "-", sorts before any address,
        /// and two such values are equal. Parts compare as integers, so "1.9" sorts before "1.10",
        /// unlike string order.
        /// </summary>
        private static int CompareDotSeperated(string cellAValue, string cellBValue)
        {
            Match matchA = splitSections.Match(cellAValue);
            Match matchB = splitSections.Match(cellBValue);
            if (!matchA.Success && !matchB.Success) { return 0; }
            if (!matchA.Success) { return -1; }
            if (!matchB.Success) { return 1; }

            int result = CompareIntegers(matchA.Groups[1].Value, matchB.Groups[1].Value);
            if (result == 0) { result = CompareIntegers(matchA.Groups[3].Value, matchB.Groups[3].Value); }
            return result;
        }

        /// <summary>
        /// Ties a grid row to a fixture handle and, for dimmer rows, one dimmer address. It
        /// subscribes the update handler to both the handle's info and its HandleMoved event only
        /// once a handle and a handler are both set, whichever is assigned first; Dispose drops the
        /// handle and with it those subscriptions.
        /// </summary>
        internal class FixtureReference : IDisposable
        {
            private FixtureHandle srcHandle;
            private bool externalDimmer;
            /// <summary>
            /// Set when a row's dimmer address is removed, so the row shows "Park" until a repatch
            /// clears it.
            /// </summary>
            private bool parked;
            private DmxAssignment dimmerAddress;
            /// <summary>
            /// The info object captured when the handle was assigned, kept so Updated is
            /// unsubscribed from the same object it was added to.
            /// </summary>
            private FixtureStateInfo infoObject;
            private EventHandler updateEventHandler;

            public FixtureReference(FixtureHandle srcHandle)
            {
                SrcHandle = srcHandle;
            }

            public FixtureReference(FixtureHandle srcHandle, DmxAssignment dimmerAddress)
            {
                SrcHandle = srcHandle;
                ExternalDimmer = true;
                DimmerAddress = dimmerAddress;
            }

            public FixtureHandle SrcHandle
            {
                get { return this.srcHandle; }
                set
                {
                    if (this.srcHandle != value)
                    {
                        // Subscriptions on the old handle and its info are removed before
                        // switching, so a moved reference stops updating from the old handle.
                        if (this.srcHandle != null)
                        {
                            this.srcHandle.HandleMoved -= UpdateEventHandler;
                            this.srcHandle.DeRegisterInfoClient(this);
                            if (InfoObject != null && UpdateEventHandler != null)
                            {
                                InfoObject.Updated -= UpdateEventHandler;
                            }
                        }
                        this.srcHandle = value;
                        if (this.srcHandle != null)
                        {
                            // Info is captured on every assignment, but subscribing happens only
                            // when a handler already exists; otherwise the UpdateEventHandler
                            // setter subscribes later.
                            InfoObject = this.srcHandle.Info;
                            if (UpdateEventHandler != null)
                            {
                                InfoObject.Updated += UpdateEventHandler;
                                this.srcHandle.HandleMoved += UpdateEventHandler;
                                this.srcHandle.RegisterInfoClient(this);
                            }
                        }
                    }
                }
            }

            public bool ExternalDimmer
            {
                get { return this.externalDimmer; }
                set { this.externalDimmer = value; }
            }

            public bool ForceParked
            {
                get { return this.parked; }
                set { this.parked = value; }
            }

            public DmxAssignment DimmerAddress
            {
                get { return this.dimmerAddress; }
                set { this.dimmerAddress = value; }
            }

            protected FixtureStateInfo InfoObject
            {
                get { return this.infoObject; }
                set { this.infoObject = value; }
            }

            public EventHandler UpdateEventHandler
            {
                get { return this.updateEventHandler; }
                set
                {
                    // The old handler is removed from both sources before the new one is added, so
                    // a handler is never attached twice and RegisterInfoClient stays paired with
                    // DeRegisterInfoClient.
                    if (this.updateEventHandler != value)
                    {
                        if (this.updateEventHandler != null)
                        {
                            if (InfoObject != null) { InfoObject.Updated -= UpdateEventHandler; }
                            if (SrcHandle != null)
                            {
                                SrcHandle.HandleMoved -= UpdateEventHandler;
                                SrcHandle.DeRegisterInfoClient(this);
                            }
                        }
                        this.updateEventHandler = value;
                        if (this.updateEventHandler != null)
                        {
                            if (InfoObject != null) { InfoObject.Updated += UpdateEventHandler; }
                            if (SrcHandle != null)
                            {
                                SrcHandle.RegisterInfoClient(this);
                                SrcHandle.HandleMoved += UpdateEventHandler;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Raises the handler by hand for changes to this reference's own fields, such as the
            /// new dimmer address set in RepatchFixture.
            /// </summary>
            public void OnUpdated()
            {
                if (UpdateEventHandler != null) { UpdateEventHandler(this, EventArgs.Empty); }
            }

            public void Dispose()
            {
                // Clearing the handle removes every subscription through the SrcHandle setter.
                SrcHandle = null;
            }
        }
    }
}
