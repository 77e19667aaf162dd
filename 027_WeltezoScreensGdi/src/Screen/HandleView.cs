/*
 * Shows the handles of a HandleController as rows in a grid and lets the user select them by
 * keyboard, wheel or mouse. A handle's page.index location or its legend can be edited in place.
 * RefreshView rebuilds the rows from the enabled handle types, sorts them with this control as the
 * comparer, filters them by FilterText, and then reapplies the selection and mirrors it into
 * highlights in the controller. View state such as the sort column, edit mode, error text and
 * selected handles lives in properties registered on the shared property store, read and written
 * through the ActionProvider. Most public action methods move themselves onto the UI thread with
 * BeginInvoke before they touch the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Screens.Framework;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Menus.Property;

using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;

namespace Weltezo.Screens.Gdi.Screen
{
    /// <summary>
    /// Provides a view of all the handles defined for the current session
    /// 
    /// </summary>
    [LayoutControl("HandleView")]
    public class HandleView : ScreenControl, IComparer
    {
        #region private data

        /// <summary>
        /// Supplies the handles that fill the grid. It is set through Handles, and while it is null
        /// LoadHandleType adds no rows.
        /// </summary>
        private HandleController handleController = null;
        /// <summary>
        /// Decides which handles LoadHandleType adds. Changing it through DisplayMode rebuilds the
        /// grid.
        /// </summary>
        private HandleDisplayMode displayMode = HandleDisplayMode.All;

        /// <summary>
        /// Start of the multi-select range. It is counted among visible rows only, the same way
        /// RefreshSelection and dataGrid_MouseUp count.
        /// </summary>
        private int selectedRowIndex = 0;
        /// <summary>
        /// When ErrorText equals this value after a commit, ToggleEditCurrentSelection treats the
        /// edit as accepted and moves down.
        /// </summary>
        private const string EmptyErrorText = "";
        #endregion

        #region static data

        /// <summary>
        /// Matches a leading page number and an optional ".index" part. Group 1 holds the first
        /// number, group 3 the second, and text after the match is ignored. For "3.5x" the groups
        /// are "3" and "5". For "3." the dotted part needs a digit, so only "3" matches and group 3
        /// is empty.
        /// </summary>
        private static readonly Regex splitSections = new Regex(@"^(\d+)(\.(\d+))?");

        #endregion

        /// <summary>
        /// Holds Handle of model being displayed.
        /// </summary>

        public HandleController Handles
        {
            get
            {
                return handleController;
            }
            set
            {
                // Only a different controller triggers a rebuild, so assigning the same instance
                // again does no work.
                if (handleController != value)
                {
                    handleController = value;
                    RefreshView();
                }
            }
        }

        #region User Actions

        /// <summary>
        /// Registers default values for the view's shared properties once per type, before any
        /// instance reads them through the ActionProvider. Sorting starts on the legend column and
        /// editing starts in search mode.
        /// </summary>
        static HandleView()
        {
            ((IPropertyStore)ProviderBase.Executor).RegisterProperty("HandleView.SortColumn", ColumnNames.Legend);
            ((IPropertyStore)ProviderBase.Executor).RegisterProperty("HandleView.EditMode", EditMode.Search);
            ((IPropertyStore)ProviderBase.Executor).RegisterProperty("HandleView.ErrorText", string.Empty);
            ((IPropertyStore)ProviderBase.Executor).RegisterProperty("HandleView.SelectedHandles", new Dictionary<Handle, int>());

            ((IPropertyStore)ProviderBase.Executor).RegisterProperty("HandleView.Columns.Handle", string.Empty);

            ((IPropertyStore)ProviderBase.Executor).RegisterProperty("HandleView.Columns.HandleType", string.Empty);

            ((IPropertyStore)ProviderBase.Executor).RegisterProperty("HandleView.Columns.Legend", string.Empty);
        }

        /// <summary>
        /// Signatures named by the MenuAction attributes on SetColumnVisibility and SetSortColumn,
        /// so the action system can call those methods with their arguments.
        /// </summary>
        public delegate void ColumnFlagHandler(string columnName, bool flag);
        public delegate void ColumnNameHandler(ColumnNames name);

        #endregion

        #region Properties

        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// Assigning a new provider disposes the previous one first. Dispose assigns null here, so
        /// the current provider is disposed along with the control.
        /// </summary>
        protected ActionProvider Provider
        {
            get { return actionProvider; }
            set 
            {
                if (actionProvider != null)
                    actionProvider.Dispose();
                actionProvider = value;
            }
        }


        public HandleView()
        {
            InitializeComponent();
            // Forces creation of the window handle so that InvokeRequired and BeginInvoke can move
            // calls from other threads onto the UI thread, even before the control is shown.
            if (!IsHandleCreated)
            {
                this.CreateHandle();
            }

            RegisterInterfaces();

            // Forwards grid repaints so the hosting control is invalidated over the same region.
            this.dataGrid.Invalidated += new InvalidateEventHandler(this.dataGrid_Invalidated);
            
            this.dataGrid.SelectionChanged += new EventHandler(dataGrid_SelectionChanged);

            this.dataGrid.CellBeginEdit += new DataGridViewCellCancelEventHandler(dataGrid_CellBeginEdit);
            this.dataGrid.CellEndEdit += new DataGridViewCellEventHandler(dataGrid_CellEndEdit);
            this.dataGrid.MouseUp += new MouseEventHandler(dataGrid_MouseUp);
            // Runs after InitializeComponent has created the columns and the grid events are
            // hooked, so each column's visibility can be published.
            RefreshProperties();
        }

        public void RegisterInterfaces()
        {
            Provider.RegisterActions(this, null);
        }


        /// <summary>
        /// Resets editing to search mode with no error. It then publishes each column's Visible
        /// flag under "HandleView.Columns." plus the column Name, such as
        /// "HandleView.Columns.Legend".
        /// </summary>
        protected void RefreshProperties()
        {
            this.EditingMode = EditMode.Search;
            this.ErrorText = HandleView.EmptyErrorText;

            foreach (DataGridViewColumn column in dataGrid.Columns)
            {
                Provider.SetProperty(
                    "HandleView.Columns." + column.Name, column.Visible);
            }
        }
        
        /// <summary>
        /// Layout properties come from the Properties dictionary. A missing dictionary or key
        /// yields an empty string here rather than throwing, so an empty filter shows every row.
        /// </summary>
        public string FilterText
        {
            get
            {
                if (Properties == null || !Properties.ContainsKey("FilterText"))
                    return string.Empty;
                return (string)Properties["FilterText"].Value;
            }
        }

        /// <summary>
        /// Backed by the shared property store rather than a field. Compare reads it on every
        /// comparison, so changing it without a re-sort leaves the old order on screen.
        /// </summary>
        public ColumnNames SortColumn
        {
            get
            {
                return (ColumnNames)Provider.GetPropertyValue("HandleView.SortColumn");
            }
            set
            {
                Provider.SetProperty("HandleView.SortColumn", value);
            }
        }

        public EditMode EditingMode
        {
            get
            {
                return (EditMode)Provider.GetPropertyValue("HandleView.EditMode");
            }
            set
            {
                Provider.SetProperty("HandleView.EditMode", value);
            }
        }

        public string ErrorText
        {
            get
            {
                return Provider.GetPropertyString("HandleView.ErrorText");
            }
            set
            {
                Provider.SetProperty("HandleView.ErrorText", value);
            }
        }

        /// <summary>
        /// Maps each selected handle to its position within the selection, starting at 0.
        /// RefreshSelection and dataGrid_SelectionChanged clear and refill this dictionary in place
        /// rather than replacing it.
        /// </summary>
        public Dictionary<Handle, int> SelectedHandles
        {
            get
            {
                return (Dictionary<Handle, int>)Provider.GetProperty("HandleView.SelectedHandles").Value;
            }
            set
            {
                Provider.SetProperty("HandleView.SelectedHandles", value);
            }
        }

        public HandleDisplayMode DisplayMode
        {
            get
            {
                return this.displayMode;
            }
            set
            {
                // The grid is rebuilt only when the mode actually changes.
                if (value != displayMode)
                {
                    displayMode = value;
                    this.RefreshView();
                }
            }
        }

        /// <summary>
        /// Uses the same fallback as FilterText: a missing key reads as false. The same holds for
        /// each *Visible flag below, so a view shows no handle type until its layout enables it.
        /// </summary>
        public bool MultiSelect
        {
            get
            {
                if (Properties == null || !Properties.ContainsKey("MultiSelect"))
                    return false;
                return (bool)Properties["MultiSelect"].Value;
            }
        }

        public bool FixturesVisible
        {
            get
            {
                if (Properties == null || !Properties.ContainsKey("FixturesVisible"))
                    return false;
                return (bool)Properties["FixturesVisible"].Value;
            }
        }

        public bool CuesVisible
        {
            get
            {
                if (Properties == null || !Properties.ContainsKey("CuesVisible"))
                    return false;
                return (bool)Properties["CuesVisible"].Value;
            }
        }

        public bool CueListsVisible
        {
            get
            {
                if (Properties == null || !Properties.ContainsKey("CueListsVisible"))
                    return false;
                return (bool)Properties["CueListsVisible"].Value;
            }
        }

        public bool ChasesVisible
        {
            get
            {
                if (Properties == null || !Properties.ContainsKey("ChasesVisible"))
                    return false;
                return (bool)Properties["ChasesVisible"].Value;
            }
        }

        public bool PalettesVisible
        {
            get
            {
                if (Properties == null || !Properties.ContainsKey("PalettesVisible"))
                    return false;
                return (bool)Properties["PalettesVisible"].Value;
            }
        }
        
        public bool GroupsVisible
        {
            get
            {
                if (Properties == null || !Properties.ContainsKey("GroupsVisible"))
                    return false;
                return (bool)Properties["GroupsVisible"].Value;
            }
        }

        public bool MacrosVisible
        {
            get
            {
                if (Properties == null || !Properties.ContainsKey("MacrosVisible"))
                    return false;
                return (bool)Properties["MacrosVisible"].Value;
            }
        }

        public bool WorkspacesVisible
        {
            get
            {
                if (Properties == null || !Properties.ContainsKey("WorkspacesVisible"))
                    return false;
                return (bool)Properties["WorkspacesVisible"].Value;
            }
        }

        #endregion

        #region Overrides/event delegates


        protected override void OnPropertyChanged(string propertyId)
        {
            if (Properties != null)
            {
                switch (propertyId)
                {
                    // Multi-select switches the grid to full-row selection so a range of rows can
                    // be selected, and single-select switches it back to single cells. The
                    // selection is then reapplied for the new mode.
                    case "MultiSelect":
                        if (MultiSelect)
                        {
                            dataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                            dataGrid.MultiSelect = true;
                        }
                        else
                        {
                            dataGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
                            dataGrid.MultiSelect = false;
                        }
                        RefreshSelection();
                        break;

                    case "Handles":
                        // Goes through the Handles setter, which rebuilds only for a different
                        // controller. A value that is not a HandleController becomes null.
                        Handles = Properties["Handles"].Value as HandleController;
                        break;

                    case "FilterText":
                        // Filtering changes which rows are visible, and the multi-select range
                        // counts visible rows, so the selection is reapplied afterwards.
                        UpdateFilter();
                        RefreshSelection();
                        break;
                    case "HandleDisplayMode":
                        // Accepts either the enum value itself or any value whose text names a
                        // member, such as the string "Assigned". Enum.Parse throws for text that
                        // names no member, and null leaves the mode unchanged.
                        object val = Properties["HandleDisplayMode"].Value;

                        if (val is HandleDisplayMode)
                        {
                            this.DisplayMode = (HandleDisplayMode)val;
                        }
                        else if (val != null)
                        {
                            this.DisplayMode = (HandleDisplayMode)Enum.Parse(typeof(HandleDisplayMode), val.ToString());
                        }
                        break;
                            
                    default:
                        // Any other property, including each *Visible flag, rebuilds the whole
                        // grid.
                        this.RefreshView();
                        break;
                }               
            }
        }

        private void dataGrid_Invalidated(object sender, InvalidateEventArgs e)
        {
            this.Invalidate(e.InvalidRect);
        }


        #endregion

        #region row grid load/selection management

        [MenuAction("HandleView.Refresh", typeof(VoidHandler))]
        public void RefreshView()
        {
            // When called from another thread, it posts itself to the UI thread and returns at
            // once, so the rebuild happens later on that thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VoidHandler(RefreshView));
                return;
            }

            // Rows are collected before Clear because the collection is empty afterwards.
            // Disposing each HandleRow detaches its HandleMoved handler, so removed rows stop
            // reacting to handle events.
            List<DataGridViewRow> oldRows = new List<DataGridViewRow>();
            foreach (DataGridViewRow oldRow in dataGrid.Rows)
            {
                oldRows.Add(oldRow);
            }

            this.dataGrid.Rows.Clear();

            foreach (DataGridViewRow oldRow in oldRows)
            {
                oldRow.Dispose();
            }

            if (FixturesVisible)
            {
                LoadHandleType(typeof(FixtureHandle));
            }

            if (CuesVisible)
            {
                LoadHandleType(typeof(MemoryHandle));
            }

            if (CueListsVisible)
            {
                LoadHandleType(typeof(CueListHandle));
            }

            if (ChasesVisible)
            {
                LoadHandleType(typeof(ChaseHandle));
            }

            if (PalettesVisible)
            {
                LoadHandleType(typeof(PaletteHandle));
            }

            if (GroupsVisible)
            {
                LoadHandleType(typeof(GroupHandle));
            }

            if (MacrosVisible)
            {
                LoadHandleType(typeof(MacroHandle));
            }

            if (WorkspacesVisible)
            {
                LoadHandleType(typeof(WorkspaceHandle));
            }

            // Order matters here. Sorting comes first, then filtering sets row visibility, and
            // last the selection is reapplied by counting the rows that are now visible.
            dataGrid.Sort(this);

            UpdateFilter();

            RefreshSelection();
        }

        /// <summary>
        /// The second argument to GetAllHandles is true in every mode except Assigned. In
        /// Unassigned mode only handles whose Group is "Unassigned" are added; in the other modes
        /// every returned handle is added.
        /// </summary>
        private void LoadHandleType(Type handleType)
        {
            if (handleController != null)
            {
                IEnumerable<Handle> handles = 
                    handleController.GetAllHandles(handleType, DisplayMode != HandleDisplayMode.Assigned);
                if (handles != null)
                {
                    foreach (Handle handle in handles)
                    {
                        if (handle.Group == "Unassigned" ||
                            DisplayMode != HandleDisplayMode.Unassigned )
                        {
                            AddRow(handle);
                        }
                    }
                }
            }
        }

        private DataGridViewRow AddRow(Handle rowItem)
        {
            HandleRow row = new HandleRow(rowItem);
            // Rows.Add returns the new row's index, which is used to fetch the row as the grid
            // holds it.
            int id = dataGrid.Rows.Add(row);
            return dataGrid.Rows[id];
        }


        public int SelectedRowIndex
        {
            get
            {
                return this.selectedRowIndex;
            }
            set
            {
                // Values outside 0 to Rows.Count - 1 are ignored, so moving up from 0 does
                // nothing. This bound counts hidden rows as well, while RefreshSelection counts
                // only visible ones.
                if (value >= 0 && value < dataGrid.Rows.Count)
                {
                    selectedRowIndex = value;
                    RefreshSelection();
                }
            }
        }

        private int selectionWidth = 1;
        public int SelectionWidth
        {
            get
            {
                return this.selectionWidth;
            }
            set
            {
                // Accepts a width only if it is positive and the range starting at
                // SelectedRowIndex still fits within Rows.Count. With 10 rows and index 8, widths
                // 1 and 2 are accepted and 3 is ignored. A width below 1 is never accepted, so
                // narrowing stops at one row.
                if (value > 0 && SelectedRowIndex + value <= dataGrid.Rows.Count)
                {
                    this.selectionWidth = value;
                    RefreshSelection();
                }
            }
        }

        private void RefreshSelection()
        {
            // Acts only in multi-select mode; in single-select mode, highlighting comes from
            // dataGrid_SelectionChanged. It clears the controller highlights, SelectedHandles and
            // the grid selection, then selects the rows whose visible position falls inside the
            // range.
            if (this.dataGrid.MultiSelect)
            {
                Handles.ClearAllHighlights();
                SelectedHandles.Clear();
                this.dataGrid.ClearSelection();
                
                // n counts the visible rows seen so far and m numbers the selected rows. Example:
                // index 2, width 3, rows A, B (hidden), C, D, E, F. The visible positions are A=0,
                // C=1, D=2, E=3, F=4, so D, E and F are selected with m equal to 0, 1 and 2. A
                // hidden row inside the range is marked Selected but is neither added nor
                // highlighted.
                int n = 0, m=0;
                DataGridViewRow first = null;
                foreach (HandleRow row in dataGrid.Rows)
                {
                    row.Selected = 
                        (n >= SelectedRowIndex && n < SelectedRowIndex + SelectionWidth);
                    if (row.Visible)
                    {
                        n++;
                        if (row.Selected)
                        {
                            SelectedHandles.Add(row.BoundHandle, m);
                            Handles.HighlightHandle(row.BoundHandle);
                            if (first == null)
                                first = row;
                            m++;
                        }
                    }
                }
                this.dataGrid.EnsureSelectionIsVisible();
            }
        }

        [MenuAction("HandleView.RowDown", typeof(VoidHandler))]
        public void MoveSelectionRowDown()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VoidHandler(MoveSelectionRowDown));
                return;
            }

            // In multi-select mode the range start moves by one visible position through the
            // bounds-checked SelectedRowIndex. Otherwise the grid moves its own current cell.
            if (MultiSelect)
            {
                SelectedRowIndex++;
            }
            else
            {
                dataGrid.MoveSelectionRowDown();
            }
        }

        [MenuAction("HandleView.RowUp", typeof(VoidHandler))]
        public void MoveSelectionRowUp()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VoidHandler(MoveSelectionRowUp));
                return;
            }

            if (MultiSelect)
            {
                SelectedRowIndex--;
            }
            else
            {
                dataGrid.MoveSelectionRowUp();
            }
        }


        public void IncreaseSelectionWidth()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VoidHandler(IncreaseSelectionWidth));
                return;
            }

            // Widens the multi-select range by one row through the SelectionWidth setter, which
            // rejects widths that would run past the last row.
            this.SelectionWidth++;
        }


        public void DecreaseSelectionWidth()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VoidHandler(DecreaseSelectionWidth));
                return;
            }

            // Narrows the range by one row. The setter rejects 0, so the range never drops below a
            // single row.
            this.SelectionWidth--;
        }


        [MenuAction("HandleView.ColumnLeft", typeof(VoidHandler))]
        public void MoveSelectionColumnLeft()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VoidHandler(MoveSelectionColumnLeft));
                return;
            }

            dataGrid.MoveSelectionColumnLeft();
        }

        [MenuAction("HandleView.ColumnRight", typeof(VoidHandler))]
        public void MoveSelectionColumnRight()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VoidHandler(MoveSelectionColumnRight));
                return;
            }

            dataGrid.MoveSelectionColumnRight();
        }

        [MenuAction("HandleView.MoveSelectionNext", typeof(VoidHandler))]
        public void MoveSelectionNext()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VoidHandler(MoveSelectionNext));
                return;
            }

            dataGrid.MoveSelectionNext();
        }


        [MenuAction("HandleView.WheelPrevious", typeof(IntHandler))]
        public void WheelPrevious(int wheel)
        {
            // Wheel 0 moves the row up. Wheel 1 narrows the range in multi-select mode, or moves
            // one column left otherwise. Other wheel numbers are ignored. This method does not
            // re-post itself because every method it calls does.
            switch (wheel)
            {
                case 0: // inner row wheel
                    MoveSelectionRowUp();
                    break;
                case 1: // outer col wheel
                    if (MultiSelect)
                    {
                        this.DecreaseSelectionWidth();
                    }
                    else
                    {
                        MoveSelectionColumnLeft();
                    }
                    break;
            }
        }

        [MenuAction("HandleView.WheelNext", typeof(IntHandler))]
        public void WheelNext(int wheel)
        {
            // Mirrors WheelPrevious: wheel 0 moves down, and wheel 1 widens the range or moves one
            // column right.
            switch (wheel)
            {
                case 0: // inner row wheel
                    MoveSelectionRowDown();
                    break;
                case 1: // outer col wheel
                    if (MultiSelect)
                    {
                        this.IncreaseSelectionWidth();
                    }
                    else
                    {
                        MoveSelectionColumnRight();
                    }
                    break;
            }
        }



        [MenuAction("HandleView.SelectHandle", typeof(ItemHandleHandler))]
        public void SelectByHandle(Handle handle)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ItemHandleHandler(SelectByHandle), handle);
                return;
            }

            // Compares handles by reference against each row's Tag and selects the first visible
            // cell of a matching row. If a matching row has no visible cell, the search continues
            // with later rows.
            foreach (DataGridViewRow row in dataGrid.Rows)
            {
                if (GetHandleFromRow(row) == handle)
                {
                    // Found a row containing the specified handle

                    // Find first visible row in this row to focus on.
                    bool targetRowFocussed = false;

                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        if (cell.Visible)
                        {
                            cell.Selected = true;
                            targetRowFocussed = true;
                            break;
                        }
                    }

                    // Successfully found a visible entry and focussed on it.
                    if (targetRowFocussed) return;
                }


            }

        }

        #endregion


        private void dataGrid_SelectionChanged(object sender, EventArgs e)
        {
            // In single-select mode, the controller highlight and SelectedHandles follow the
            // grid's selected cell. Both are cleared, and that cell's row handle, if there is one,
            // is added at position 0 and highlighted. Multi-select mode skips this because
            // RefreshSelection maintains both.
            if (!MultiSelect)
            {
                Handles.ClearAllHighlights();
                SelectedHandles.Clear();
                DataGridViewCell cell = dataGrid.SelectedCell();
                if (cell != null)
                {
                    Handle handle = GetHandleFromRow(cell.OwningRow);
                    if (handle != null)
                    {
                        SelectedHandles.Add(handle, 0);
                        Handles.HighlightHandle(handle);
                    }
                }
            }
        }

        private void dataGrid_MouseUp(object sender, MouseEventArgs e)
        {
            // After a left click, this syncs the multi-select range with what the user selected.
            // The field is set directly to the visible position of the first selected row, which
            // skips RefreshSelection. The width setter then reapplies the selection if the
            // selected-row count passes its checks. With no row selected, the index is left as it
            // was and a count of 0 is rejected.
            if (e.Button == MouseButtons.Left)
            {
                int n = 0;
                foreach (DataGridViewRow row in dataGrid.Rows)
                {
                    if (row.Selected)
                    {
                        selectedRowIndex = n;
                        break;
                    }
                    if (row.Visible)
                        n++;
                }
                SelectionWidth = dataGrid.SelectedRows.Count;
            }
        }

        #region Cell editting


        [MenuAction("HandleView.EnterSearchMode", typeof(VoidHandler))]
        public void EnterSearchMode()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VoidHandler(EnterSearchMode));
                return;
            }

            // CancelEdit leaves the mode at Edit, so Search has to be set after it.
            this.CancelEdit();
            this.EditingMode = EditMode.Search;
        }

        [MenuAction("HandleView.EnterEditMode", typeof(VoidHandler))]
        public void EnterEditMode()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VoidHandler(EnterEditMode));
                return;
            }

            this.EditingMode = EditMode.Edit;
        }


        [MenuAction("HandleView.ToggleEditItem", typeof(BooleanHandler))]
        public void ToggleEditCurrentSelection(bool moveDownOnEditComplete)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new BooleanHandler(ToggleEditCurrentSelection), moveDownOnEditComplete);
                return;
            }

            // Starts editing the selected visible cell, or commits the cell already being edited.
            // With moveDownOnEditComplete set, the selection moves down only if the commit left
            // ErrorText empty. The recursive call then finds no cell in edit mode and begins
            // editing whichever cell is selected at that point.
            DataGridViewCell cell = dataGrid.SelectedCell();
            if (cell != null)
            {
                if (cell.IsInEditMode)
                {
                    dataGrid.EndEdit();
                    if (moveDownOnEditComplete)
                    {
                        if (ErrorText == HandleView.EmptyErrorText)
                        {
                            MoveSelectionRowDown();
                        }
                        ToggleEditCurrentSelection(moveDownOnEditComplete);
                    }
                }
                else
                {
                    if (cell.Visible)
                    {
                        // Passing true selects the cell's whole text when the editor opens.
                        dataGrid.BeginEdit(true);
                    }
                }
            }
        }

        [MenuAction("HandleView.CancelEdit", typeof(VoidHandler))]
        public void CancelEdit()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VoidHandler(CancelEdit));
                return;
            }

            // Discards the pending value and ends the edit, restoring the initial value. The mode
            // then returns to Edit rather than EditActive.
            dataGrid.CancelEdit();
            dataGrid.EndEdit(DataGridViewDataErrorContexts.InitialValueRestoration);
            EditingMode = EditMode.Edit;
        }

        void dataGrid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // The mode stays EditActive while a cell editor is open; CellEndEdit returns it to
            // Edit.
            EditingMode = EditMode.EditActive;
        }

        void dataGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            try 
            {
                // Clears the previous error before validating. The cell value is cast to string
                // because every cell HandleRow creates holds text.
                ErrorText = HandleView.EmptyErrorText;
                DataGridViewColumn editedColumn = dataGrid.Columns[e.ColumnIndex];
                DataGridViewRow editedRow = dataGrid.Rows[e.RowIndex];
                DataGridViewCell editedCell = editedRow.Cells[e.ColumnIndex];
                string newval = (string)editedCell.Value;

                ValidateAndCommitCellData(editedColumn, editedRow, editedCell, newval);
            }
            finally
            {
                // Runs even when validation throws, so the mode never stays at EditActive after an
                // edit ends.
                EditingMode = HandleView.EditMode.Edit;

                if (ErrorText == HandleView.EmptyErrorText)
                {
                    ErrorText = HandleView.EmptyErrorText;
                }
            }

        }

        #endregion

        #region handle control


        private void ValidateAndCommitCellData(
                DataGridViewColumn editedColumn,
                DataGridViewRow editedRow,
                DataGridViewCell editedCell,
                string proposedValue
            )
        {
            // Dispatches by column instance. Legend edits update the legend and Handle edits
            // relocate or release the handle. Edits in the type column are not committed.
            if (editedColumn == LegendColumn)
            {
                LegendCellEdited(editedRow, editedCell, proposedValue);
            }
            else if (editedColumn == HandleColumn)
            {
                HandleCellEdited((HandleRow)editedRow, editedCell, proposedValue);
            }
        }

        private void LegendCellEdited(
                DataGridViewRow editedRow,
                DataGridViewCell editedCell,
                string proposedValue
            )
        {
            // Passes the text unchanged to SetLegend with a token from the session. No rebuild
            // follows, so the cell keeps the typed text until the row is next updated.
            Handles.SetLegend(Handles.Session.CreateToken(null), GetHandleFromRow(editedRow), proposedValue);
            ErrorText = HandleView.EmptyErrorText;
        }

        private void HandleCellEdited(
                HandleRow editedRow,
                DataGridViewCell editedCell,
                string proposedValue
            )
        {
            // Reads the text as page.index with a one-based index, or as a bare index on the
            // group's current page, and moves the handle there. Empty text releases the handle.
            // Every path ends in RefreshView, so the row text is rebuilt from the controller
            // whether or not the edit was accepted.
            Handle handle = GetHandleFromRow(editedRow);
            int page = -1, index = -1;

            // Clear handle
            if (proposedValue == null || (proposedValue == String.Empty && handle != null))
            {
                handleController.ReleaseHandle(
                        Handles.Session.CreateToken("Unassign Handle"),
                        handle
                    );
                ErrorText = "";
            }
            // Move to other location
            else if (TryParseDotSeperated(proposedValue, out page, out index))
            {
                // Group targeted
                string groupName;
                // Handles in the "Unassigned" group, and rows without a handle, are placed into
                // "Presets". Any other handle stays within its own group.
                if( handle != null )
                {
                    if( handle.Group == "Unassigned" )
                        groupName = "Presets";
                    else
                        groupName = handle.Group;
                }
                else
                {
                    groupName = "Presets";
                }
                
                // Allow target over page boundaries whilst keeping index within boundary.
                if (page < 0)
                    page = Handles.Group(groupName).Page;
                // A bare number such as "7" leaves page at -1, so the group's current page was
                // used just above. The index is one-based in the text and decremented to a
                // zero-based slot: "2.5" targets page 2, slot 4, matching the Index + 1 shown in
                // the row.
                index --;

                // The slot must lie between 0 and PageWidth - 1, so "2.0" gives slot -1 and is
                // reported as out of range.
                if (page >= 0 && index >= 0 && index < Handles.Group(groupName).PageWidth)
                {
                    // No fixture, create and move
                    if (Handles.Vacant(groupName, page, index))
                    {                    
                        if (handle != null)
                        {
                            Handles.Move(Handles.Session.CreateScriptToken("Move Handle", false), handle, groupName, page, index, false);
                            ErrorText = "";
                        }
                        else
                        {
                            // Should never get here
                            throw new ObvolinExpertPanelException("Error reading src fixture handle");
                        }
                    }
                    else
                    {
                        // Error, handle is in use
                        Handle existing = Handles.GetHandle(groupName, page, index);
                        // An occupied slot that already holds this same handle is not an error, so
                        // entering the handle's current location succeeds without a move.
                        if (existing != handle)
                        {
                            ErrorText = "Handle is in use for " + existing.Description;
                        }
                        else
                        {
                            ErrorText = "";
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
                // Reached when the text has no leading digits or its first number does not fit an
                // int.
                ErrorText = "Handle should be page.index";
            }

            RefreshView();
        }

        private void UserNumberEdited(
                DataGridViewRow editedRow,
                DataGridViewCell editedCell,
                string proposedValue
            )
        {
            Handle handle = GetHandleFromRow(editedRow);

            int userNum;
            // Parses the text as a decimal integer and passes it to SetUserNumber. Text that is
            // not an integer gives a fixed error, and a menu error report from the controller
            // becomes ErrorText. No view refresh follows.
            if (Int32.TryParse(proposedValue, out userNum))
            {
                ErrorText = HandleView.EmptyErrorText;

                try
                {
                    handleController.SetUserNumber(
                        handleController.Session.CreateToken("Set User Number"), 
                        handle,
                        (AcwUserNumber)userNum
                        );
                }
                catch (ObvolinMenuErrorReportException reportError)
                {
                    ErrorText = reportError.Message;
                }
            }
            else
            {
                ErrorText = "User number invalid";
            }
        }
        #endregion

        private static Handle GetHandleFromRow(DataGridViewRow editedRow)
        {
            // Returns the handle stored in Tag by HandleRow.BoundHandle. A row whose Tag was never
            // set yields null.
            return (Handle)editedRow.Tag;
        }

        private static bool TryParseDotSeperated(string text, out int n, out int m)
        {
            // Returns true when the text begins with digits that fit an int. With two numbers, n
            // is the page and m the index, so "3.5" gives 3 and 5. With one number only m is set
            // and n stays -1, so "7" gives -1 and 7. null, or text without leading digits, returns
            // false with both values at -1.
            bool valid = false;
            n = m = -1;
            Match match;

            if (text != null)
            {
                if ((match = splitSections.Match(text)).Success)
                {
                    int ival;

                    if (Int32.TryParse(match.Groups[1].Value, out ival))
                    {
                        valid = true;
                        // If the second number is missing or does not parse, m is overwritten with
                        // the first number, which then counts as an index with no page.
                        if (Int32.TryParse(match.Groups[3].Value, out m))
                        {
                            n = ival;
                        }
                        else
                        {
                            m = ival;
                        }
                    }
                }
            }
            return valid;
        }

        #region Filtering/Sorting

        private void UpdateFilter()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new VoidHandler(UpdateFilter));
                return;
            }

            // The filter text, escaped as a literal, must start at a word boundary or exactly
            // where a letter is followed by a digit, ignoring case. For the filter "12", both
            // "Wash 12" and "Cue12" match but "112" does not.
            Regex regex = new Regex("(\\b|((?<=[a-zA-Z])(?=[0-9])))" + Regex.Escape(this.FilterText), RegexOptions.IgnoreCase);
            // An empty filter shows every row without running the regex.
            bool showAll = FilterText == "";

            foreach (DataGridViewRow row in dataGrid.Rows)
            {
                bool match = false;
                if (!showAll)
                {
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        // A row stays visible when any one of its cells matches, so scanning stops
                        // at the first hit.
                        match |= regex.Match((string)cell.Value).Success;
                        if (match)
                            break;
                    }
                }
                else
                {
                    match = true;
                }

                row.Visible = match;
            }
            dataGrid.EnsureSelectionIsVisible();
        }

        /// <summary>
        /// Member names must equal the grid column Name values set in InitializeComponent, because
        /// Compare looks up cells by SortColumn.ToString().
        /// </summary>
        public enum ColumnNames
        {
            Handle,
            HandleType,
            Legend
        }

        /// <summary>
        /// Search is set at start and by EnterSearchMode. Edit is set after an edit ends or is
        /// cancelled, and EditActive is set while a cell editor is open.
        /// </summary>
        public enum EditMode
        {
            Search,
            Edit,
            EditActive
        }

        /// <summary>
        /// All and Unassigned ask the controller for every handle, and Unassigned then keeps only
        /// the "Unassigned" group. Assigned passes false to GetAllHandles.
        /// </summary>
        public enum HandleDisplayMode
        {
            All,
            Assigned,
            Unassigned,
        }


        [MenuAction("HandleView.SortBy", typeof(ColumnNameHandler))]
        public void SetSortColumn(ColumnNames columnName)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ColumnNameHandler(SetSortColumn), columnName);
                return;
            }

            // Compare reads SortColumn on every call, so the column is stored before the grid is
            // sorted again with this control as the comparer.
            SortColumn = columnName;

            // Data in each line changes, so sorting has to be refreshed.
            dataGrid.Sort(this);
            dataGrid.EnsureSelectionIsVisible();
        }

        [MenuAction("HandleView.SetColumnVisibility", typeof(ColumnFlagHandler))]
        public void SetColumnVisibility(string columnName, bool visible)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ColumnFlagHandler(SetColumnVisibility), columnName, visible);
                return;
            }

            // Looked up by column Name, for example "Legend". If there is no current cell, or it
            // sits in this column, the selection first moves one column right when one exists, or
            // left otherwise. This happens whether the column is being hidden or shown.
            DataGridViewColumn col = dataGrid.Columns[columnName];

            // Ensure first non hidden column is always focussed.
            if (dataGrid.CurrentCell == null || dataGrid.CurrentCell.ColumnIndex == col.Index)
            {
                if (col.Index + 1 < dataGrid.ColumnCount)
                {
                    this.MoveSelectionColumnRight();
                }
                else
                {
                    MoveSelectionColumnLeft();
                }
            }

            col.Visible = visible;
        }
        #endregion

        #region IComparer Members

        public int Compare(object x, object y)
        {
            // Row comparer for dataGrid.Sort that reads both rows' cells in the sort column as
            // strings. Handle sorts numerically by page and then index. Legend uses string
            // CompareTo with HandleComparer breaking ties. HandleType uses plain string CompareTo.
            DataGridViewRow a = (DataGridViewRow)x;
            DataGridViewRow b = (DataGridViewRow)y;

            string cellAValue = (string)a.Cells[SortColumn.ToString()].Value;
            string cellBValue = (string)b.Cells[SortColumn.ToString()].Value;

            int result = 0;

            switch (SortColumn)
            {
                case ColumnNames.Handle:
                    result = CompareDotSeperated(cellAValue, cellBValue);
                    break;

                case ColumnNames.Legend:
                    result = cellAValue.CompareTo(cellBValue);
                    if (result == 0)
                    {
                        // If legends are identical, sort by ascending handle
                        result = CompareHandles(a, b);
                    }
                    break;

                default:
                    result = cellAValue.CompareTo(cellBValue);
                    break;
            }
            
            return result;
        }

        private static int CompareHandles(DataGridViewRow rowA, DataGridViewRow rowB)
        {
            // Orders the two rows by their bound handles through HandleComparer.
            Handle handleA = GetHandleFromRow(rowA);
            Handle handleB = GetHandleFromRow(rowB);

            return HandleComparer.Compare(handleA, handleB);        
        }

        private static int CompareIntegers(string cellAValue, string cellBValue)
        {
            // Text that does not parse counts as 0, so a missing index sorts like index 0, and "2"
            // equals "2.0".
            int int_a = 0, int_b = 0;

            Int32.TryParse(cellAValue, out int_a);
            Int32.TryParse(cellBValue, out int_b);

            return int_a.CompareTo(int_b);
        }

        private static int CompareDotSeperated(string cellAValue, string cellBValue)
        {
            // Extract component parts and compare on int value rather than string value
            Match matchA = splitSections.Match(cellAValue);
            // Compares the page first and then the index, both as numbers, so "2.5" comes before
            // "2.10" even though string order would put it after. Cells that do not start with
            // digits, such as the "-" of unassigned handles, sort before every numbered cell and
            // equal to each other.
            Match matchB = splitSections.Match(cellBValue);

            // Entries that cannot be split into numbers are placed first.

            if (!matchA.Success && !matchB.Success)
                return 0;
            if (!matchA.Success)
                return -1;
            if (!matchB.Success)
                return 1;

            // Sort by page
            int resPage = CompareIntegers(matchA.Groups[1].Value, matchB.Groups[1].Value);
            if (resPage == 0)
            {
                // If page is the same, sort by index
                resPage = CompareIntegers(matchA.Groups[3].Value, matchB.Groups[3].Value);
            }
            return resPage;

        }

        #endregion

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private ExtendedDataGridView dataGrid;
        private HungryTextBoxColumn HandleColumn;
        private HungryTextBoxColumn LegendColumn;
        private HungryTextBoxColumn HandleTypeColumn;

        /// <summary>
        /// Grid row bound to one handle. Cells 0, 1 and 2 hold the location text, type letter and
        /// legend, in the same order as the Handle, HandleType and Legend columns added in
        /// InitializeComponent. The row refreshes its own cells when the handle raises HandleMoved.
        /// </summary>
        private class HandleRow : DataGridViewRow
        {
            /// <summary>
            /// Caches the method to be used when the handle moves.
            /// </summary>
            private EventHandler HandleMovedCallback;

            /// <summary>
            /// Kept equal to Tag by the BoundHandle setter, since GetHandleFromRow reads Tag.
            /// </summary>
            private Handle boundHandle;


            /// <summary>
            /// Leaves the row with no cells and no bound handle, so GetHandleFromRow returns null
            /// for it and Update does nothing.
            /// </summary>
            public HandleRow()
                : base()
            {
            }

            /// <summary>
            /// Create an entry in the according datagrid.
            /// </summary>
            /// <param name="handle">handle to map entry to.</param>
            public HandleRow(Handle handle)
                : base()
            {
                // Every cell is filled before the row joins the grid. The handle must not be null,
                // because the legend lookup and the event subscription both dereference it.
                HungryTextBoxCell cell1 = new HungryTextBoxCell();
                cell1.Value = HandleRow.GetHandleDescriptionText(handle);

                this.Cells.Add(cell1);

                HungryTextBoxCell cell2 = new HungryTextBoxCell();
                cell2.Value = HandleRow.GetHandleTypeLetter(handle);

                this.Cells.Add(cell2);

                HungryTextBoxCell cell3 = new HungryTextBoxCell();
                cell3.Value = HandleRow.GetHandleLegend(handle);

                this.Cells.Add(cell3);

                BoundHandle = handle;

                // Update cells via row itself to force the row to refresh - updating the cells and calling Refresh 
                // on the grid will not do this on many grid custom implementations.
                this.HandleMovedCallback = new EventHandler(BoundHandle_HandleMoved);

                // The delegate is kept in a field so that Dispose can unsubscribe the same
                // instance.
                handle.HandleMoved += HandleMovedCallback;
            }

            /// <summary>
            /// Delegated for handle move.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void BoundHandle_HandleMoved(object sender, EventArgs e)
            {
                // Recomputes all three cells from the bound handle, so a moved handle shows its
                // new location without a grid rebuild.
                this.Update();
            }

            /// <summary>
            /// targeted handle. 
            /// </summary>
            public Handle BoundHandle
            {
                get 
                {
                    return this.boundHandle;
                }
                set 
                {
                    this.boundHandle = value;
                    // Tag is what GetHandleFromRow reads, so it is set together with the field.
                    this.Tag = value;
                }
            }

            private static string GetHandleDescriptionText(Handle handle)
            {
                // Shows the page and a one-based index, so Page 2 with Index 4 reads "2.5". A null
                // handle, or one in the "Unassigned" group, reads "-".
                if (handle == null || handle.Group == "Unassigned")
                    return "-";
                return handle.Page.ToString() + "." + (handle.Index + 1).ToString();
            }

            private static string GetHandleLegend(Handle handle)
            {
                // Falls back to Description when Legend is null or empty.
                if (! String.IsNullOrEmpty( handle.Legend ) )
                    return handle.Legend;
                return handle.Description;
            }

            private static string GetHandleTypeLetter(Handle handle)
            {
                // The first matching test wins, so a handle matching several tests gets the
                // earliest letter. A handle matching none gets "-".
                if (handle is FixtureHandle)
                    return "F";
                if (handle is PlaybackHandle)
                    return "C";
                if (handle is GroupHandle)
                    return "G";
                if (handle is PaletteHandle)
                    return "P";
                if (handle is MacroHandle)
                    return "M";
                if (handle is WorkspaceHandle)
                    return "W";

                return "-";
            }


            private void Update()
            {
                // Writes cells by position, so it depends on the order in which the constructor
                // added them.
                if (BoundHandle != null)
                {
                    Cells[0].Value = GetHandleDescriptionText(BoundHandle);
                    Cells[1].Value = GetHandleTypeLetter(BoundHandle);
                    Cells[2].Value = GetHandleLegend(BoundHandle);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (this.BoundHandle != null)
                {
                    // Unsubscribes before base disposal. RefreshView disposes every row it
                    // removes, so no removed row stays attached to a handle.
                    this.BoundHandle.HandleMoved -= HandleMovedCallback;
                }
                
                base.Dispose(disposing);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Assigning null through Provider disposes the current ActionProvider.
            Provider = null;

            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the grid with fixed 16-pixel rows and no scroll bars or row headers, and turns
        /// off adding, deleting and resizing rows. The Handle and type columns have fixed widths of
        /// 25 and 15, and the legend column fills the remaining width.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dataGrid = new ExtendedDataGridView();
            this.HandleColumn = new HungryTextBoxColumn();
            this.LegendColumn = new HungryTextBoxColumn();
            this.HandleTypeColumn = new HungryTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGrid
            // 
            this.dataGrid.AllowUserToAddRows = false;
            this.dataGrid.AllowUserToDeleteRows = false;
            this.dataGrid.AllowUserToResizeColumns = false;
            this.dataGrid.AllowUserToResizeRows = false;
            this.dataGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGrid.BackgroundColor = System.Drawing.Color.White;
            this.dataGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            this.dataGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGrid.Columns.AddRange(new DataGridViewColumn[] {
            this.HandleColumn,
            this.HandleTypeColumn,
            this.LegendColumn});
            this.dataGrid.EnableHeadersVisualStyles = false;
            this.dataGrid.Location = new System.Drawing.Point(0, 1);
            this.dataGrid.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.dataGrid.MultiSelect = false;
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.RowHeadersVisible = false;
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            this.dataGrid.RowsDefaultCellStyle = dataGridViewCellStyle2;
            this.dataGrid.RowTemplate.Height = 16;
            this.dataGrid.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGrid.Size = new System.Drawing.Size(130, 243);
            this.dataGrid.TabIndex = 0;
            // 
            // HandleColumn
            // 
            this.HandleColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
            this.HandleColumn.DefaultCellStyle = dataGridViewCellStyle3;
            this.HandleColumn.HeaderText = "Hndl";
            this.HandleColumn.Name = "Handle";
            this.HandleColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.HandleColumn.SortMode = DataGridViewColumnSortMode.Automatic;
            this.HandleColumn.Width = 25;
            // 
            // LegendColumn
            // 
            this.LegendColumn.DefaultCellStyle = dataGridViewCellStyle3;
            this.LegendColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.LegendColumn.HeaderText = "Legend";
            this.LegendColumn.Name = "Legend";
            this.LegendColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.LegendColumn.SortMode = DataGridViewColumnSortMode.Automatic;
            // 
            // HandleTypeColumn
            // 
            this.HandleTypeColumn.DefaultCellStyle = dataGridViewCellStyle3;
            this.HandleTypeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.HandleTypeColumn.HeaderText = "T";
            this.HandleTypeColumn.Name = "HandleType";
            this.HandleTypeColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.HandleTypeColumn.SortMode = DataGridViewColumnSortMode.Automatic;
            this.HandleTypeColumn.Width = 15;
            // 
            // PatchView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGrid);
            this.Name = "PatchView";
            this.Size = new System.Drawing.Size(130, 243);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
