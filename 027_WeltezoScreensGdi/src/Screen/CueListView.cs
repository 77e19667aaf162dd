/*
 * Shows the cues of a connected stepped playback as rows in a grid, with one row per cue ID, and
 * offers menu actions that edit cells. Settings arrive as named properties through
 * OnPropertiesChanged, which stores the controllers and the connected playback and then applies
 * the column list and selection. Setting ConnectedPlayback runs RefreshView, which compares the
 * grid against the playback's cue list and subscribes to its Updated event so later changes redraw
 * the grid. cueIdToRowMap links cue IDs to grid rows, and the selection, scrolling and edit code
 * looks rows up through it. The selection comes either from an external cue selection editor or
 * from SelectedCueId together with SelectionWidth or select-all. Methods that touch the grid
 * re-post themselves to the UI thread before doing any work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Screens.Framework;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;

namespace Weltezo.Screens.Gdi.Screen
{
    [LayoutControl("CueListView")]
    public class CueListView : ScreenControl
    {
        /// <summary>
        /// Runs once per type. It registers the shared edit flag with a default of false so the
        /// bool cast in the EditMode getter has a value before any instance writes it, and it
        /// registers the two edit events that the grid handlers below fire.
        /// </summary>
        static CueListView()
        {
            ((IPropertyStore)ProviderBase.Executor).RegisterProperty("CueListView.Edit.Enabled", false);
            ProviderBase.Executor.RegisterEvent("CueListView.Edit.Ended");
            ProviderBase.Executor.RegisterEvent("CueListView.Edit.ValueChanged");
        }
        #region Fields
        private SteppedPlaybackHandle connectedPlaybackHandle;
        /// <summary>
        /// Starts at 0. GetCueIdFromNumber yields -1 for a cue number that is not in the list, and
        /// RefreshSelected then finds no row for it.
        /// </summary>
        private int selectedCueId = 0;
        private PlaybackController playbacks;
        private TimecodeController timecodeController;
        private PlaybackCueSelectionEditor cueSelection;
        private SteppedPlaybackStateInfo listInfo;
        private TimerStateInfo timecodeSourceInfo;
        protected ActionProvider actionProvider = new ActionProvider();
        /// <summary>
        /// A value of -1 means no cue is asked to stay in view, because PutViewCueInView only acts
        /// on values of 0 or more.
        /// </summary>
        private float inViewCueNumber = -1;
        /// <summary>
        /// Maps each cue ID to its grid row. RefreshView keeps it in step with the grid's rows. Row
        /// indices change after every sort, so callers read row.Index fresh instead of storing it.
        /// </summary>
        private Dictionary<int, DataGridViewRow> cueIdToRowMap = new Dictionary<int, DataGridViewRow>();
        /// <summary>
        /// The number of rows highlighted from the selected cue downward in multi-select mode. A
        /// value of 1 highlights only the selected row.
        /// </summary>
        private int selectionWidth = 1;
        private bool selectAllActive = false;
        private System.ComponentModel.IContainer components;
        private Weltezo.Screens.Framework.ExtendedDataGridView dataGrid;
        private Weltezo.Screens.Gdi.Screen.TimecodeColumn timecodeColumn1;
        private Weltezo.Screens.Framework.HungryTextBoxColumn Cue;
        private Weltezo.Screens.Framework.HungryTextBoxColumn Legend;
        private Weltezo.Screens.Framework.HungryTextBoxColumn DelayIn;
        private Weltezo.Screens.Framework.HungryTextBoxColumn FadeIn;
        private Weltezo.Screens.Framework.HungryTextBoxColumn DelayOut;
        private Weltezo.Screens.Framework.HungryTextBoxColumn FadeOut;
        private Weltezo.Screens.Framework.HungryTextBoxColumn LinkOffset;
        private Weltezo.Screens.Framework.HungryTextBoxColumn FixtureOverlap;
        private Weltezo.Screens.Framework.HungryTextBoxColumn Link;
        private Weltezo.Screens.Framework.HungryTextBoxColumn Preload;
        private Weltezo.Screens.Framework.HungryTextBoxColumn Curve;
        private Weltezo.Screens.Framework.HungryTextBoxColumn Tracking;
        private Weltezo.Screens.Framework.HungryTextBoxColumn Autoload;
        private Weltezo.Screens.Gdi.Screen.TimecodeColumn Timecode;
        private Weltezo.Screens.Framework.HungryTextBoxColumn Notes;
        #endregion

        /// <summary>
        /// Builds the grid, registers the actions, wires the edit handlers and resets the edit
        /// flag.
        /// </summary>
        public CueListView()
        {
            InitializeComponent();
            // Creating the handle up front lets InvokeRequired and BeginInvoke marshal calls from
            // other threads before the control is first shown, because BeginInvoke needs a window
            // handle.
            if (!IsHandleCreated)
            {
                CreateHandle();
            }

            RegisterInterfaces();
            // The grid starts in single-row mode. The MultiSelect property or an attached cue
            // selection editor can switch it to multi-select later.
            this.dataGrid.MultiSelect = false;
            // Forwards the grid's invalidated area so this host control repaints the same region.
            this.dataGrid.Invalidated += new InvalidateEventHandler(dataGrid_Invalidated);
            this.dataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            this.dataGrid.CellBeginEdit += new DataGridViewCellCancelEventHandler(dataGrid_CellBeginEdit);
            this.dataGrid.CellEndEdit += new DataGridViewCellEventHandler(dataGrid_CellEndEdit);

            // Resets the shared edit flag to false for this instance.
            RefreshProperties();
        }

        /// <summary>
        /// Raises the shared edit flag whenever the grid opens a cell editor, including edits
        /// started by ToggleEdit and StartEdit.
        /// </summary>
        private void dataGrid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            EditMode = true;
        }

        /// <summary>
        /// Reads the grid's current cell rather than the event arguments. It then fires the Ended
        /// event with the column Name, the cue ID taken from the row Tag, and the committed value.
        /// Every row that RefreshView adds has an int Tag, so the cast holds for those rows.
        /// </summary>
        private void dataGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewCell cell = dataGrid.CurrentCell;
            this.Provider.FireEvent("CueListView.Edit.Ended", new ActionParameter("columnName", this.dataGrid.Columns[cell.ColumnIndex].Name), new ActionParameter("cueId", (int) this.dataGrid.Rows[cell.RowIndex].Tag), new ActionParameter("value", cell.Value));
            EditMode = false;
        }

        /// <summary>
        /// Turns a clicked row into its cue number and writes it into the "SelectedCueNumber"
        /// parameter. It only does so when that parameter already exists in Properties. A row index
        /// of -1 is the header row and is ignored.
        /// </summary>
        private void dataGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex > -1)
            {
                DataGridViewRow row = dataGrid.Rows[e.RowIndex];
                if ((row != null) && ((row.Tag is Int32)))
                {
                    int cueId = (int)row.Tag;
                    if (CurrentListInfo != null)
                    {
                        Dictionary<int, PlaybackCueInformation> map = CurrentListInfo.CueIdMap;
                        // Both the list and its ID map can be missing, so each is checked before
                        // the lookup.
                        if ((map != null) && map.TryGetValue(cueId, out PlaybackCueInformation cueInfo))
                        {
                            float cueNumber = cueInfo.CueNumber;
                            ActionParameter param;
                            if (Properties.TryGetValue("SelectedCueNumber", out param))
                            {
                                param.Value = cueNumber;
                            }
                        }
                    }
                }
            }
        }

        #region Action Provider

        /// <summary>
        /// Assigning a new provider disposes the previous one first. Dispose assigns null to
        /// release the current provider.
        /// </summary>
        protected ActionProvider Provider
        {
            get { return this.actionProvider; }
            set
            {
                if (this.actionProvider != null)
                    this.actionProvider.Dispose();

                this.actionProvider = value;
            }
        }

        public void RegisterInterfaces()
        {
            // Called from the constructor after the handle exists, and before the edit flag is
            // first written in RefreshProperties.
            this.Provider.RegisterActions(this, null);
        }

        #endregion

        protected void RefreshProperties()
        {
            EditMode = false;
        }

        private void dataGrid_Invalidated(object sender, InvalidateEventArgs e)
        {
            Invalidate(e.InvalidRect); 
        }

        /// <summary>
        /// Applies every known property key on the UI thread, re-posting itself when it is called
        /// from another thread. The order matters. The controllers are set before
        /// ConnectedPlaybackHandle, because its setter runs RefreshView, which formats curves and
        /// autoloads through Playbacks and looks up timers through TimecodeController. The playback
        /// is set before the cue-number keys, because GetCueIdFromNumber reads the list that
        /// RefreshView has just loaded.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
                return;
            }

            base.OnPropertiesChanged();
            if (this.Properties!=null)
            {
                ActionParameter parameter;
                if (this.Properties.TryGetValue("PlaybackController", out parameter))
                {
                    this.Playbacks = parameter.Value as PlaybackController;
                }
                if (this.Properties.TryGetValue("TimecodeController", out parameter))
                {
                    this.TimecodeController = parameter.Value as TimecodeController;
                }
                if (this.Properties.TryGetValue("Columns", out parameter))
                {
                    SetColumnVisibility(parameter.Value as string);
                }
                if (this.Properties.TryGetValue("InViewCueNumber", out parameter))
                {
                    // The unboxing casts here and below need the stored value to be exactly a
                    // boxed float, int or bool. A boxed value of any other type throws
                    // InvalidCastException.
                    InViewCueNumber = (float) parameter.Value;
                }
                if (this.Properties.TryGetValue("ConnectedPlaybackHandle", out parameter))
                {
                    this.ConnectedPlayback = parameter.Value as SteppedPlaybackHandle;
                }
                if (this.Properties.TryGetValue("SelectedCueId", out parameter))
                {
                    this.SelectedCueId = (int) parameter.Value;
                }
                // When both SelectedCueId and SelectedCueNumber are present, this key is applied
                // second and wins.
                if (this.Properties.TryGetValue("SelectedCueNumber", out parameter))
                {
                    this.SelectedCueId = GetCueIdFromNumber((float) parameter.Value);
                }
                // Runs after the start cue is set, because the width is measured from
                // SelectedCueId. A SelectionWidth key that is also present then overrides the
                // result.
                if (this.Properties.TryGetValue("SelectionEndCueNumber", out parameter))
                {
                    this.SetSelectionWidthFromCueId(GetCueIdFromNumber((float)parameter.Value));
                }
                if (this.Properties.TryGetValue("SelectionWidth", out parameter))
                {
                    this.SelectionWidth = (int)parameter.Value;
                }
                if (this.Properties.TryGetValue("MultiSelect", out parameter))
                {
                    bool multiSelect = (bool)parameter.Value;
                    // The selection is only re-applied when the mode actually changes.
                    if (multiSelect != dataGrid.MultiSelect)
                    {
                        dataGrid.MultiSelect = multiSelect;
                        RefreshSelected();
                    }
                }
                if (this.Properties.TryGetValue("CueSelectionEditor", out parameter))
                {
					this.CueSelection = parameter.Value as PlaybackCueSelectionEditor;
                }
            }
        }

        /// <summary>
        /// The lookup matches the float key exactly, so a cue number must equal the stored number
        /// to be found. It returns -1 when there is no list, no map or no match.
        /// </summary>
        private int GetCueIdFromNumber(float cueNumber)
        {
            if ((CurrentListInfo != null) && (CurrentListInfo.CueNumberMap != null) && (CurrentListInfo.CueNumberMap.TryGetValue(cueNumber, out PlaybackCueInformation ci)))
            {
                return ci.Id;
            }
            return -1;
        }

        /// <summary>
        /// Each column is shown only if its Name, such as "FadeIn" rather than the header text
        /// "FIn", is in the list. A null list hides every column.
        /// </summary>
        private void SetColumnVisibility(string columnNameList)
        {
            List<string> namesToShow = (columnNameList != null) ? ActionParameter.SplitStringList(columnNameList, true) : new List<string>();
            foreach (DataGridViewColumn column in this.dataGrid.Columns)
            {
                column.Visible = namesToShow.Contains(column.Name);
            }
        }

        /// <summary>
        /// RefreshView runs only when the handle actually changes. Assigning null removes all rows,
        /// because the cue list becomes null and every known cue ID is treated as old.
        /// </summary>
        public SteppedPlaybackHandle ConnectedPlayback
        {
            get { return this.connectedPlaybackHandle; }
            set
            {
                if (this.connectedPlaybackHandle!=value)
                {
                    this.connectedPlaybackHandle = value;
                    RefreshView();
                }
            }
        }

        /// <summary>
        /// Changing the selected cue turns select-all off and re-applies the highlight.
        /// </summary>
        public int SelectedCueId
        {
			get { return this.selectedCueId; }
			set
			{
                if (this.selectedCueId != value)
                {
                    this.selectedCueId = value;
                    this.SelectAllActive = false;
                    RefreshSelected();
                }
			}
        }

        /// <summary>
        /// Expand selection to the specified cue ID. Cue will be included.
        /// </summary>
        /// <param name="cueId"></param>
        public void SetSelectionWidthFromCueId(int cueId)
        {
            // The width counts rows in their current sorted order, including both ends. For
            // example, a start row at index 3 and an end row at index 6 give 6 - 3 + 1 = 4. An end
            // row above the start row is clamped to 1. Nothing changes if either ID has no row.
            if ((cueIdToRowMap.TryGetValue(SelectedCueId, out DataGridViewRow startRow)) && 
                cueIdToRowMap.TryGetValue(cueId, out DataGridViewRow endRow))
            {
                SelectionWidth = Math.Max(1, endRow.Index - startRow.Index + 1);
            }
        }

        /// <summary>
        /// The setter only stores the number. Scrolling happens later in PutViewCueInView, which
        /// RefreshSelected calls when the selected cue has no row.
        /// </summary>
        public float InViewCueNumber
        {
			get { return this.inViewCueNumber; }
			set
			{
                if (this.inViewCueNumber != value)
                {
                    this.inViewCueNumber = value;
                }
			}
        }

        /// <summary>
        /// Scrolls the grid so the in-view cue becomes the top row, but only when that row exists,
        /// is visible and is not already displayed.
        /// </summary>
        private void PutViewCueInView()
        {
            if ((InViewCueNumber >= 0) && (CurrentListInfo != null))
            {
                Dictionary<float, PlaybackCueInformation> map = CurrentListInfo.CueNumberMap;
                if (map != null)
                {
                    if (map.TryGetValue(InViewCueNumber, out PlaybackCueInformation cueInfo))
                    {
                        if ((cueIdToRowMap.TryGetValue(cueInfo.Id, out DataGridViewRow cueRow)) && (!cueRow.Displayed) && (cueRow.Visible))
                        {
                            dataGrid.FirstDisplayedScrollingRowIndex = cueRow.Index;
                            Invalidate();
                        }
                    }
                    else
                    {
                        // When the stored number is not in the list, it asks the playback
                        // controller for another cue number relative to it, stores that number and
                        // tries again.
                        float newCueToBeInView = PlaybackController.FindNextCueNumber(ConnectedPlayback, InViewCueNumber, true);
                        InViewCueNumber = newCueToBeInView;
                        PutViewCueInView();
                    }
                }
            }
        }

        /// <summary>
        /// Used by FormatCurve and FormatAutoload. While it is null, those columns format as empty
        /// strings.
        /// </summary>
        public PlaybackController Playbacks
        {
            get { return this.playbacks; }
            set
            {
                if (this.playbacks != value)
                {
                    this.playbacks = value;
                }
            }
        }

        /// <summary>
        /// Used by FillTimecodeSourceInfo to find the timer behind the list's timecode ID.
        /// </summary>
        public TimecodeController TimecodeController
        {
            get { return this.timecodeController; }
            set
            {
                if (this.timecodeController != value)
                {
                    this.timecodeController = value;
                }
            }
        }

        /// <summary>
        /// Moves the Changed subscription from the old editor to the new one. A non-null editor
        /// forces the grid into multi-select and immediately shows its selection. Setting null
        /// unsubscribes but leaves MultiSelect as it is.
        /// </summary>
        public PlaybackCueSelectionEditor CueSelection
        {
            get { return cueSelection; }

            protected set
            {
                if (cueSelection != value)
                {
                    if (cueSelection != null)
                    {
                        cueSelection.CueSelection.Changed -= CueSelection_Changed;
                    }
                    cueSelection = value;
                    if (cueSelection != null)
                    {
                        this.dataGrid.MultiSelect = true;
                        RefreshSelected();
                        cueSelection.CueSelection.Changed += CueSelection_Changed;
                    }
                }
            }
        }

        private void CueSelection_Changed(object sender, EventArgs e)
        {
            RefreshSelected();
        }

        /// <summary>
        /// Moves the Updated subscription to the new list. It then re-resolves the timecode timer,
        /// because that timer depends on the list's playback info.
        /// </summary>
        private SteppedPlaybackStateInfo CurrentListInfo
        {
            get { return listInfo; }
            set
            {
                if (listInfo != value)
                {
                    if (listInfo != null)
                    {
                        listInfo.Updated -= listInfo_Updated;
                    }
                    listInfo = value;
                    if (listInfo != null)
                    {
                        listInfo.Updated += listInfo_Updated;
                    }

                    FillTimecodeSourceInfo();
                }
            }
        }

        /// <summary>
        /// The timer's Updated event is wired to the same handler as the list, so timer changes
        /// also run RefreshView and rebuild the timecode cells with the current frame rate.
        /// </summary>
        private TimerStateInfo TimecodeSourceInfo
        {
            get { return timecodeSourceInfo; }
            set
            {
                if (timecodeSourceInfo != value)
                {
                    if (timecodeSourceInfo != null)
                    {
                        timecodeSourceInfo.Updated -= listInfo_Updated;
                    }
                    timecodeSourceInfo = value;
                    if (timecodeSourceInfo != null)
                    {
                        timecodeSourceInfo.Updated += listInfo_Updated;
                    }
                }
            }
        }

        private void FillTimecodeSourceInfo()
        {
            // If the list or its playback info is null, the comparison is against null and
            // evaluates to false, so the timer is cleared. A timecode ID of 0 or less also clears
            // it.
            if (CurrentListInfo?.PlaybackInfo?.TimecodeId>0)
            {
                TimecodeSourceInfo = TimecodeController.GetTimerInfo(CurrentListInfo.PlaybackInfo.TimecodeId);
            }
            else
            {
                TimecodeSourceInfo = null;
            }
        }

        private AcwFrameRate TimecodeFrameRate
        {
            // Falls back to 30 fps when there is no timer or the timer has no info.
            get { return TimecodeSourceInfo?.Info?.FrameRate ?? AcwFrameRate.Fps30; }

        }

        /// <summary>
        /// Reconciles the grid with the cue list instead of rebuilding it. Unknown IDs get new
        /// rows, known IDs get their cells rewritten, and IDs no longer in the list lose their
        /// rows. It sorts and re-applies the selection only when a row was added or removed or a
        /// cue number changed.
        /// </summary>
        private void RefreshView()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new VoidHandler(RefreshView));
                return;
            }

            bool needsRefresh = false;
            // This is a copy because the loop removes from it and the map is changed further down.
            // Whatever remains after the loop is the set of IDs to delete.
            List<int> oldCues = new List<int>(cueIdToRowMap.Keys);

            if (this.ConnectedPlayback != null)
            {
                CurrentListInfo = this.ConnectedPlayback.Info;
                if (CurrentListInfo != null)
                {
                    foreach (PlaybackCueInformation cueInfo in CurrentListInfo.Cues)
                    {
                        oldCues.Remove(cueInfo.Id);
                        if (!cueIdToRowMap.ContainsKey(cueInfo.Id))
                        {
                            // The values must follow the order of Columns.AddRange in
                            // InitializeComponent, from Cue through Notes. The tenth value fills
                            // the Preload column with an empty string.
                            int i = dataGrid.Rows.Add(new object[] { 
                                cueInfo.CueNumber,
                                cueInfo.GetDescription().Trim(),
                                FormatInTime(cueInfo.Delay.Value),
                                FormatInTime(cueInfo.Fade.Value),
                                FormatOutTime(cueInfo.DelayOut.Value),
                                FormatOutTime(cueInfo.FadeOut.Value),
                                FormatLinkOffset(cueInfo.LinkOffset),
                                FormatOverlap(cueInfo.FixtureOverlap.Value),
                                FormatLink(cueInfo.Link),
                                string.Empty,
                                FormatCurve(cueInfo.Curve),
                                cueInfo.Tracking.ToString(), 
                                FormatAutoload(cueInfo.Autoloads),
                                new TimecodeTime(cueInfo.TimecodeTime,TimecodeFrameRate){ Disabled=cueInfo.TimecodeDisabled },
                                cueInfo.Notes.Trim()
                            });
                            DataGridViewRow row = dataGrid.Rows[i];
                            // The cue ID in the Tag is what the edit events and the click handler
                            // report and look up.
                            row.Tag = cueInfo.Id;
                            cueIdToRowMap[cueInfo.Id] = row;
                            needsRefresh = true;
                        }
                        else
                        {
                            DataGridViewRow row = cueIdToRowMap[cueInfo.Id];
                            // The OR keeps needsRefresh true once any row reports a changed cue
                            // number.
                            needsRefresh |= UpdateRowData(row, cueInfo);
                        }
                    }
                }
            }
            else
            {
                CurrentListInfo = null;
            }
            foreach (int cueId in oldCues)
            {
                dataGrid.Rows.Remove(cueIdToRowMap[cueId]);
                cueIdToRowMap.Remove(cueId);
                needsRefresh = true;
            }
            if (needsRefresh)
            {
                // Sorts ascending on the Cue column so that row order follows cue order.
                // SelectionWidth, the width highlight and the scrolling logic all depend on this
                // order.
                dataGrid.Sort(dataGrid.Columns[0], ListSortDirection.Ascending);
                RefreshSelected();
            }
        }

        private void listInfo_Updated(object sender, EventArgs e)
        {
            RefreshView();
        }

        /// <summary>
        /// Rewrites every displayed cell except Preload on each update. It returns true only when
        /// the cue number changed, because that is the one value here that can change row order.
        /// </summary>
        private bool UpdateRowData(DataGridViewRow row, PlaybackCueInformation info)
        {
            row.Cells[Legend.Name].Value = info.GetDescription().Trim();
            row.Cells[DelayIn.Name].Value = FormatInTime(info.Delay.Value);
            row.Cells[FadeIn.Name].Value = FormatInTime(info.Fade.Value);
            row.Cells[DelayOut.Name].Value = FormatOutTime(info.DelayOut.Value);
            row.Cells[FadeOut.Name].Value = FormatOutTime(info.FadeOut.Value);
            row.Cells[LinkOffset.Name].Value = FormatLinkOffset(info.LinkOffset);
            row.Cells[FixtureOverlap.Name].Value = FormatOverlap(info.FixtureOverlap.Value);
            row.Cells[Link.Name].Value = FormatLink(info.Link);
            row.Cells[Curve.Name].Value = FormatCurve(info.Curve);
            row.Cells[Tracking.Name].Value = info.Tracking.ToString();
            row.Cells[Autoload.Name].Value = FormatAutoload(info.Autoloads);
            row.Cells[Timecode.Name].Value = new TimecodeTime(info.TimecodeTime,TimecodeFrameRate) { Disabled=info.TimecodeDisabled };
            row.Cells[Notes.Name].Value = info.Notes.Trim();

            // The cast relies on the Cue cell always holding a float, which RefreshView stores
            // when it adds the row.
            if (info.CueNumber != (float)row.Cells[ Cue.Name].Value)
            {
                row.Cells[ Cue.Name].Value = info.CueNumber;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the grid selection and rebuilds it from one of three sources. An attached cue
        /// selection editor comes first. Otherwise select-all is used in multi-select mode.
        /// Otherwise the rows from SelectedCueId downward, SelectionWidth long, are highlighted.
        /// </summary>
        private void RefreshSelected()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new VoidHandler(RefreshSelected));
                return;
            }

            dataGrid.ClearSelection();

            if (CueSelection != null)
            {
                // Iterates over a copy of the editor's selection so that a change to it during the
                // loop does not break the enumeration.
                foreach (PlaybackCueHandle cue in new List<PlaybackCueHandle>(CueSelection.CueSelection))
                {
                    if (cueIdToRowMap.TryGetValue(cue.CueId, out DataGridViewRow row))
                    {
                        row.Selected = true;
                    }
                }
                // Scroll to context handle
                if (CueSelection.CueSelection.ContextHandle != null)
                {
                    if (cueIdToRowMap.TryGetValue(CueSelection.CueSelection.ContextHandle.CueId, out DataGridViewRow row))
                    {
                        // A row above the view becomes the top row. For a row below the view: with
                        // row 10 shown first, 8 whole rows displayed and a context row at index
                        // 20, the first shown row becomes 20 - 8 = 12.
                        if (row.Index < dataGrid.FirstDisplayedScrollingRowIndex)
                        {
                            dataGrid.FirstDisplayedScrollingRowIndex = row.Index;
                        }
                        else if (row.Index > dataGrid.FirstDisplayedScrollingRowIndex + dataGrid.DisplayedRowCount(false))
                        {
                            dataGrid.FirstDisplayedScrollingRowIndex = row.Index - dataGrid.DisplayedRowCount(false);
                        }
                    }
                }
            }
            else
            {
                // Select-all only takes effect in multi-select mode. In single-select mode the
                // flag is ignored here.
                if ((SelectAllActive) && (dataGrid.MultiSelect == true))
                {
                    dataGrid.SelectAll();
                }
                else
                {
                    if (cueIdToRowMap.TryGetValue(SelectedCueId, out DataGridViewRow row))
                    {
                        if (dataGrid.MultiSelect == true)
                        {
                            // Set width highlight
                            for (int i = row.Index; (i < row.Index + SelectionWidth) && (i < dataGrid.Rows.Count); ++i)
                            {
                                dataGrid.Rows[i].Selected = true;
                            }
                        }
                        else
                        {
                            row.Selected = true;
                        }

                        dataGrid.PutSelectedCellInView();
                    }
                    else
                    {
                        // When the selected cue has no row, the grid instead scrolls to
                        // InViewCueNumber.
                        PutViewCueInView();
                    }
                }
            }
        }

        /// <summary>
        /// No value gives an empty cell. An explicit time is formatted. Any other time usage shows
        /// "=Glob".
        /// </summary>
        private string FormatInTime(AcwTimeSpan? time)
        {
            if (!time.HasValue)
            {
                return string.Empty;
            }
            if (time.Value.TimeType == AcwTimeUsage.Value)
            {
                return time.Value.ToString(true, string.Empty);
            }
            return "=Glob";
        }

        /// <summary>
        /// Works the same way as FormatInTime, except that a time that is not an explicit value
        /// shows "=In".
        /// </summary>
        private string FormatOutTime(AcwTimeSpan? time)
        {
            if (!time.HasValue)
            {
                return string.Empty;
            }
            if (time.Value.TimeType == AcwTimeUsage.Value)
            {
                return time.Value.ToString(true, string.Empty);
            }
            return "=In";
        }

        /// <summary>
        /// The value is truncated to an int for the sentinel check: -2 shows "=Glob" and -1 shows
        /// "100%". Other values are rounded to whole percents. For example, 37.6 truncates to 37,
        /// matches no sentinel, and is formatted as "38%".
        /// </summary>
        private string FormatOverlap(float? overlap)
        {
            if (!overlap.HasValue)
            {
                return string.Empty;
            }
            switch ((int)overlap.Value)
            {
                case -2:
                    return "=Glob";
                case -1:
                    return "100%";
                default:
                    return string.Format("{0:0}%", overlap);
            }
        }

        /// <summary>
        /// Maps true to "On" and false to "Off".
        /// </summary>
        private string FormatBoolean(bool value)
        {
            return value ? "On" : "Off";
        }

        private string FormatCurve(int curve)
        {
            if (Playbacks != null)
            {
                // Spaces become non-breaking spaces so that the grid's wrapping row style does not
                // split a curve name across lines.
                return Playbacks.GetCurveInfo(curve).Name.Replace(" ", "\u00A0");
            }
            return "";
        }

        private string FormatAutoload(Dictionary<int, AutoloadInformation> autoloads)
        {
            string autoloadsString = string.Empty;

            if (Playbacks != null)
            {
                foreach (AutoloadInformation autoload in autoloads.Values)
                {
                    PlaybackHandle playback = Playbacks.GetPlaybackHandle(autoload.TargetPlaybackId, true, true);
                    if (playback != null)
                    {
                        autoloadsString += playback.Legend.Replace(" ", "\u00A0") + ";\u00A0";
                    }
                }
            }

            return autoloadsString.Trim(";\u00A0".ToCharArray());
        }

        /// <summary>
        /// Only three link types have a label. Any other value throws, and the exception leaves
        /// RefreshView or UpdateRowData in the middle of their work.
        /// </summary>
        private string FormatLink(AcwLinkType link)
        {
            switch (link)
            {
                case AcwLinkType.AcwLinkType_WithLinkFrom:
                    return "Go";
                case AcwLinkType.AcwLinkType_WithLinkTo:
                    return "With";
                case AcwLinkType.AcwLinkType_AfterLinkFrom:
                    return "After";
                default:
                    throw new ObvolinExpertPanelException("Unknown link type " + link.ToString());
            }
        }

        /// <summary>
        /// A disabled link shows "-". Offsets that truncate to -2 or -1 show the global or not-set
        /// markers. Other offsets show one decimal place with "%" or "s" depending on the value
        /// type, so 1.5 seconds shows "1.5s" and 40 percent shows "40.0%".
        /// </summary>
        private string FormatLinkOffset(LinkValue linkOffset)
        {
            if (linkOffset.Disabled)
            {
                return "-";
            }

            switch ((int)linkOffset.Offset)
            {
                case -2:
                    return "=Glob";
                case -1:
                    return "=Not Set";
                default:
                    if (linkOffset.ValueType == AcwLinkOffsetType.Percentage)
                    {
                        return string.Format("{0:0.0}%", linkOffset.Offset);
                    }
                    return string.Format("{0:0.0}s", linkOffset.Offset);
            }
        }

        /// <summary>
        /// Width of highlight when not specifying a cue range.
        /// </summary>
        public int SelectionWidth
        {
			get { return this.selectionWidth; }
			set
			{
                // Changing the width turns select-all off and re-applies the highlight at once.
                if (this.selectionWidth != value)
                {
                    this.selectionWidth = value;
                    this.SelectAllActive = false;
                    RefreshSelected();
                }
			}
        }

        #region Edit mode
        /// <summary>
        /// Stored in the provider's shared property rather than a field, so anything reading
        /// "CueListView.Edit.Enabled" sees the same value. The static constructor registers it, so
        /// the cast in the getter has a value to read.
        /// </summary>
        public bool EditMode
        {
            get { return (bool)Provider.GetPropertyValue("CueListView.Edit.Enabled"); }
            set { Provider.SetProperty("CueListView.Edit.Enabled", value); }
        }

        public delegate void StartEditHandler(float cueNumber, string columnId);

        /// <summary>
        /// Acts on the row of SelectedCueId, and columnId selects the cell by column Name. A hidden
        /// cell is neither focused nor edited. An open editor is committed; otherwise editing
        /// starts, which the grid allows only through BeginEdit because it is set to
        /// EditProgrammatically. RefreshSelected runs afterward because moving the current cell can
        /// change the row selection.
        /// </summary>
        [MenuAction(@"CueListView.Edit.Toggle", typeof(StartEditHandler), null, false, MenuAPIVisibility.Public)]
        public void ToggleEdit(float cueNumber, string columnId)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new StartEditHandler(ToggleEdit), cueNumber, columnId);
                return;
            }
            if (cueIdToRowMap.TryGetValue(this.SelectedCueId, out DataGridViewRow row))
            {
                DataGridViewCell cell = row.Cells[columnId];
                if (cell.Visible) dataGrid.CurrentCell = cell;
                if (cell.IsInEditMode)
                {
                    dataGrid.EndEdit();
                }
                else if (cell.Visible)
                {
                    dataGrid.BeginEdit(true);
                }
            }
            RefreshSelected();
        }

        /// <summary>
        /// Works like ToggleEdit, but it only opens an editor and never commits one.
        /// </summary>
        [MenuAction(@"CueListView.Edit.Start", typeof(StartEditHandler), null, false, MenuAPIVisibility.Public)]
        public void StartEdit(float cueNumber, string columnId)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new StartEditHandler(StartEdit), cueNumber, columnId);
                return;
            }
            if (cueIdToRowMap.TryGetValue(this.SelectedCueId, out DataGridViewRow row))
            {
                DataGridViewCell cell = row.Cells[columnId];
                if (cell.Visible) dataGrid.CurrentCell = cell;
                if ((!cell.IsInEditMode) && (cell.Visible))
                {
                    dataGrid.BeginEdit(true);
                }
            }
            RefreshSelected();
        }

        /// <summary>
        /// Commits any open edit, which raises CellEndEdit and its Ended event. It then clears the
        /// edit flag even when no edit was open.
        /// </summary>
        [MenuAction(@"CueListView.Edit.Finish", typeof(VoidHandler), null, false, MenuAPIVisibility.Public)]
        public void FinishEdit()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new VoidHandler(FinishEdit));
                return;
            }
            dataGrid.EndEdit();
            EditMode = false;
        }

        /// <summary>
        /// Discards the editor's pending value and ends the edit in the initial-value-restoration
        /// context before clearing the edit flag.
        /// </summary>
        [MenuAction(@"CueListView.Edit.Cancel", typeof(VoidHandler), null, false, MenuAPIVisibility.Public)]
        public void CancelEdit()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new VoidHandler(CancelEdit));
                return;
            }
            dataGrid.CancelEdit();
            this.dataGrid.EndEdit(DataGridViewDataErrorContexts.InitialValueRestoration);
            EditMode = false;
        }

        /// <summary>
        /// Add the specified value to all selected cells of the specified type. The column identifier
        /// must identify a column containing NumericCells
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="value"></param>
        [MenuAction(@"CueListView.Edit.Add", typeof(IdObjectHandler), null, false, MenuAPIVisibility.Public)]
        public void EditAdd(string columnName, object value)
        {
            // Uses the synchronous Invoke instead of BeginInvoke, so the caller waits until the
            // cells have changed. An exception thrown in the marshalled call surfaces on the
            // calling thread.
            if (InvokeRequired)
            {
                Invoke(new IdObjectHandler(EditAdd), columnName, value);
                return;
            }
            int columnIndex = dataGrid.Columns[columnName].Index;

            // In full-row selection, SelectedCells holds every cell of every selected row, so the
            // cells are filtered down to the requested column. Cells changed before a non-numeric
            // cell is found stay changed when the exception is thrown.
            foreach (DataGridViewCell cell in dataGrid.SelectedCells)
            {
                if (cell.ColumnIndex == columnIndex)
                {
                    if (!(cell is NumericCell nc))
                    {
                        throw new ArgumentException("One of the selected cells in the specified column is not of type NumericCell. Please ensure you have specified the correct column.");
                    }

                    nc.Add(value);
                    // Fires one ValueChanged event per changed cell.
                    this.OnValueChanged(cell);
                }
            }
        }
		
        /// <summary>
        /// Subtract the specified value from all selected cells of the specified type. The column identifier
        /// must identify a column containing NumericCells
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="value"></param>
        [MenuAction(@"CueListView.Edit.Subtract", typeof(IdObjectHandler), null, false, MenuAPIVisibility.Public)]
        public void EditSubtract(string columnName, object value)
        {
            if (InvokeRequired)
            {
                Invoke(new IdObjectHandler(EditSubtract), columnName, value);
                return;
            }
            // Mirrors EditAdd, calling Subtract on each selected numeric cell in the column.
            int columnIndex = dataGrid.Columns[columnName].Index;

            foreach (DataGridViewCell cell in dataGrid.SelectedCells)
            {
                if (cell.ColumnIndex == columnIndex)
                {
                    if (!(cell is NumericCell nc))
                    {
                        throw new ArgumentException("One of the selected cells in the specified column is not of type NumericCell. Please ensure you have specified the correct column.");
                    }

                    nc.Subtract(value);
                    this.OnValueChanged(cell);
                }
            }
        }
        #endregion

        /// <summary>
        /// A plain flag with no side effects. SelectAll toggles it, and changing SelectedCueId or
        /// SelectionWidth turns it off.
        /// </summary>
        public bool SelectAllActive
        {
			get { return this.selectAllActive; }
			set { this.selectAllActive = value; }
        }

        /// <summary>
        /// Each call flips select-all, so a second call returns to the single-cue or width
        /// highlight.
        /// </summary>
        [MenuAction(@"CueListView.Edit.SelectAll", typeof(VoidHandler), null, false, MenuAPIVisibility.Public)]
        public void SelectAll()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new VoidHandler(SelectAll));
                return;
            }
            this.SelectAllActive = !this.SelectAllActive;
            RefreshSelected();
        }

        /// <summary>
        /// Generates a ValueChanged event
        /// </summary>
        /// <param name="cell"></param>
        private void OnValueChanged(DataGridViewCell cell)
        {
            // Carries the same payload as the Ended event: the column Name, the cue ID from the
            // row Tag, and the cell's new value.
            this.Provider.FireEvent("CueListView.Edit.ValueChanged", new ActionParameter("columnName", this.dataGrid.Columns[cell.ColumnIndex].Name), new ActionParameter("cueId", (int)this.dataGrid.Rows[cell.RowIndex].Tag), new ActionParameter("value", cell.Value));
        }

        #region Dispose Code
        /// <summary>
        /// Assigning null to the selection editor and the playback unsubscribes from the editor's
        /// Changed event. Through RefreshView, it also clears the list and timer subscriptions and
        /// removes the rows. Assigning null to Provider disposes the action provider.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.CueSelection = null;
            this.ConnectedPlayback = null;
            this.Provider = null;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Sets up the grid layout. The order in Columns.AddRange fixes the column indices 0 to 14
        /// that RefreshView's row array follows, and Cue at index 0 is the sort column. With
        /// ScrollBars set to None, the grid scrolls only when code sets
        /// FirstDisplayedScrollingRowIndex.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dataGrid = new Weltezo.Screens.Framework.ExtendedDataGridView();
            this.timecodeColumn1 = new Weltezo.Screens.Gdi.Screen.TimecodeColumn();
            this.Cue = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.Legend = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.DelayIn = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.FadeIn = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.DelayOut = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.FadeOut = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.LinkOffset = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.FixtureOverlap = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.Link = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.Preload = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.Curve = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.Tracking = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.Autoload = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            this.Timecode = new Weltezo.Screens.Gdi.Screen.TimecodeColumn();
            this.Notes = new Weltezo.Screens.Framework.HungryTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGrid
            // 
            this.dataGrid.AllowUserToAddRows = false;
            this.dataGrid.AllowUserToDeleteRows = false;
            this.dataGrid.AllowUserToResizeColumns = false;
            this.dataGrid.AllowUserToResizeRows = false;
            this.dataGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.dataGrid.BackgroundColor = System.Drawing.Color.White;
            this.dataGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGrid.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Cue,
            this.Legend,
            this.DelayIn,
            this.FadeIn,
            this.DelayOut,
            this.FadeOut,
            this.LinkOffset,
            this.FixtureOverlap,
            this.Link,
            this.Preload,
            this.Curve,
            this.Tracking,
            this.Autoload,
            this.Timecode,
            this.Notes});
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGrid.DefaultCellStyle = dataGridViewCellStyle3;
            this.dataGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGrid.EnableHeadersVisualStyles = false;
            this.dataGrid.GridColor = System.Drawing.Color.White;
            this.dataGrid.Location = new System.Drawing.Point(0, 1);
            this.dataGrid.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.dataGrid.Name = "dataGrid";
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGrid.RowHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.dataGrid.RowHeadersVisible = false;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle5.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGrid.RowsDefaultCellStyle = dataGridViewCellStyle5;
            this.dataGrid.RowTemplate.Height = 16;
            this.dataGrid.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGrid.Size = new System.Drawing.Size(62, 44);
            this.dataGrid.TabIndex = 1;
            // 
            // timecodeColumn1
            // 
            this.timecodeColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.timecodeColumn1.HeaderText = "Timecode";
            this.timecodeColumn1.Name = "timecodeColumn1";
            this.timecodeColumn1.Visible = false;
            this.timecodeColumn1.Width = 60;
            // 
            // Cue
            // 
            this.Cue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Cue.HeaderText = "Cue";
            this.Cue.Name = "Cue";
            this.Cue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.Cue.Width = 28;
            // 
            // Legend
            // 
            this.Legend.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Legend.HeaderText = "Legend";
            this.Legend.Name = "Legend";
            // 
            // DelayIn
            // 
            this.DelayIn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.DelayIn.HeaderText = "DIn";
            this.DelayIn.Name = "DelayIn";
            this.DelayIn.Visible = false;
            this.DelayIn.Width = 30;
            // 
            // FadeIn
            // 
            this.FadeIn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.FadeIn.HeaderText = "FIn";
            this.FadeIn.Name = "FadeIn";
            this.FadeIn.Width = 26;
            // 
            // DelayOut
            // 
            this.DelayOut.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.DelayOut.HeaderText = "DOut";
            this.DelayOut.Name = "DelayOut";
            this.DelayOut.Visible = false;
            this.DelayOut.Width = 30;
            // 
            // FadeOut
            // 
            this.FadeOut.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.FadeOut.HeaderText = "FOut";
            this.FadeOut.Name = "FadeOut";
            this.FadeOut.Width = 26;
            // 
            // LinkOffset
            // 
            this.LinkOffset.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.LinkOffset.HeaderText = "LOff";
            this.LinkOffset.Name = "LinkOffset";
            this.LinkOffset.Visible = false;
            this.LinkOffset.Width = 30;
            // 
            // FixtureOverlap
            // 
            this.FixtureOverlap.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.FixtureOverlap.HeaderText = "FOvlp";
            this.FixtureOverlap.Name = "FixtureOverlap";
            this.FixtureOverlap.Visible = false;
            this.FixtureOverlap.Width = 30;
            // 
            // Link
            // 
            this.Link.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Link.HeaderText = "Link";
            this.Link.Name = "Link";
            this.Link.Visible = false;
            this.Link.Width = 30;
            // 
            // Curve
            // 
            this.Curve.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Curve.HeaderText = "Curve";
            this.Curve.Name = "Curve";
            this.Curve.Visible = false;
            this.Curve.Width = 60;
            // 
            // Tracking
            // 
            this.Tracking.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Tracking.HeaderText = "Track";
            this.Tracking.Name = "Tracking";
            this.Tracking.Visible = false;
            this.Tracking.Width = 30;
            // 
            // Autoload
            // 
            this.Autoload.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Autoload.HeaderText = "Autoload";
            this.Autoload.Name = "Autoload";
            this.Autoload.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Autoload.Visible = false;
            this.Autoload.Width = 60;
            // 
            // Timecode
            // 
            this.Timecode.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Timecode.HeaderText = "Timecode";
            this.Timecode.Name = "Timecode";
            this.Timecode.Visible = false;
            this.Timecode.Width = 60;
            // 
            // Notes
            // 
            this.Notes.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Notes.HeaderText = "Notes";
            this.Notes.Name = "Notes";
            this.Notes.Visible = false;
            this.Notes.Width = 60;
            // 
            // CueListView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.dataGrid);
            this.Name = "CueListView";
            this.Size = new System.Drawing.Size(62, 45);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            this.ResumeLayout(false);

        }
   }
}
