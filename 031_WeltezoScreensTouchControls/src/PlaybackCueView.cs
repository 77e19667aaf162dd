/*
 * A WPF channel-grid control that shows the fixtures and controls of one selected playback cue,
 * extending ChannelGridBase. Layout properties such as PlaybackEditor, SelectedCue, the tracking
 * and palette flags and the superfixture cell display arrive through OnPropertiesChanged on the UI
 * thread. Changing the cue, the tracking flag or the cell display setting calls FillAsync. The
 * overrides Fill, PrepareFixturesForDisplay, CreateFixtureViewModel and SetFixtureViewModelData
 * supply cue-specific data to the base grid: the cue name, the fixtures in the cue, the fixture
 * type filters and the controls used by the cue's entries. Mouse-up on the grid turns selected
 * cells or row headers into PlaybackEditor.CueFixtureSelection changes and fires the
 * "Touch.CueView.*" events registered in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.IconLibrary;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Touch.Controls.ChannelGrid;
using Weltezo.Screens.Touch.Controls.PatchDisplay;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Registers the control for layouts under the name "PlaybackCueView".
    /// </summary>
    [LayoutControl("PlaybackCueView")]
    public class PlaybackCueView : ChannelGridBase
    {
        /// <summary>
        /// List of fixture type filters to display (determined by our selection).
        /// </summary>
        public ObservableCollection<FixtureTypeViewModel> FixtureTypeFilters
        {
            get { return (ObservableCollection<FixtureTypeViewModel>)GetValue(FixtureTypeFiltersProperty); }
            set { SetValue(FixtureTypeFiltersProperty, value); }
        }

        /// <summary>
        /// The registered default is null, so the constructor assigns each instance its own
        /// collection before SyncFixtureTypeFilters can use it.
        /// </summary>
        public static readonly DependencyProperty FixtureTypeFiltersProperty =
           DependencyProperty.Register(
              "FixtureTypeFilters",
              typeof(ObservableCollection<FixtureTypeViewModel>),
              typeof(PlaybackCueView),
              new PropertyMetadata(null));

        /// <summary>
        /// Sync up fixture type filters with the given list of fixture IDs (only for that cue's fixtures).
        /// </summary>
        protected void SyncFixtureTypeFilters(IEnumerable<int> fixtureIds)
        {
            // With no cue or no fixture IDs, the filter list is disposed and emptied rather than
            // synced.
            if (SelectedCueInfo != null && fixtureIds != null) {
                // Gather model IDs for the fixtures.
                var typeIds = new List<int> { 0 };
                // Type ID 0 is always first and stands for the "all types" entry, mapped to
                // AllTypesInfo below. Grouping by ModelId yields each model once: fixtures of
                // models 7, 7 and 12 give [0, 7, 12].
                typeIds.AddRange(Fixtures.GetFixtureHandles(fixtureIds).GroupBy(h => h.Info.ModelId).Select(g => g.First().Info.ModelId).ToList());
                // The current filter is kept even if no fixture in this cue uses it, provided the
                // model still exists. Example: selected 9 with an existing model 9 gives [0, 7,
                // 12, 9], which the OrderBy turns into [0, 7, 9, 12]. If model 9 does not exist,
                // the filter falls back to 0.
                if (!typeIds.Contains(SelectedFixtureTypeId)) {
                    // The model might not be associated with any fixture, check that it's a valid model ID
                    if (Fixtures.GetFixtureModel(SelectedFixtureTypeId) != null) {
                        typeIds.Add(SelectedFixtureTypeId);
                    } else {
                        SelectedFixtureTypeId = 0;
                    }
                }
                // Gather view models for the types.
                FixtureTypeFilters.SyncModels(typeIds.OrderBy(i => i), (typeId, model) => {
                    // Runs for each synced type ID and refreshes the colour source and model info
                    // of its view model.
                    model.ColourProvider = Fixtures.Patch;
                    model.Info = typeId == 0 ? FixtureTypeViewModel.AllTypesInfo : Fixtures.GetFixtureModel(typeId);
                });
            } else {
                FixtureTypeFilters.DisposeAndClear();
            }
        }

        /// <summary>
        /// The default IfUsed hides cells of superfixtures (SuperId &gt; 0) in
        /// PrepareFixturesForDisplay.
        /// </summary>
        FixtureCellDisplay fixtureCellDisplay = FixtureCellDisplay.IfUsed;
        /// <summary>
        /// Which fixtures to display in terms of superfixtures. Defaults to "If used".
        /// </summary>
        private FixtureCellDisplay FixtureCellDisplay
        {
            get { return fixtureCellDisplay; }
            // A refill happens only when the value actually changes.
            set { if (value != fixtureCellDisplay) { fixtureCellDisplay = value; FillAsync(); } }
        }

        static PlaybackCueView()
        {
            // Makes WPF look up the default style keyed to this type instead of the base grid's
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlaybackCueView), new FrameworkPropertyMetadata(typeof(PlaybackCueView)));
        }

        public PlaybackCueView()
        {
            // Registers the event names that the selection code later raises through
            // ContextExecutor.FireEvent.
            RegisterInterfaces();

            FixtureTypeFilters = new ObservableCollection<FixtureTypeViewModel>();
            this.CommandBindings.Add(new CommandBinding(GlobalUICommands.SetFixtureTypeFilter, SetFixtureTypeFilterExecuted));
            this.CommandBindings.Add(new CommandBinding(GlobalUICommands.SetAttributeFilter, SetAttributeFilterExecuted));
        }

        private void RegisterInterfaces()
        {
            Provider.TryRegisterEvent("Touch.CueView.FixturesSelected");
            Provider.TryRegisterEvent("Touch.CueView.ControlsSelected");
            Provider.TryRegisterEvent("Touch.CueView.TimesSelected");
            Provider.TryRegisterEvent("Touch.CueView.CellASelected");
            Provider.TryRegisterEvent("Touch.CueView.CellBSelected");
            Provider.TryRegisterEvent("Touch.CueView.RowHeader");
            Provider.TryRegisterEvent("Touch.CueView.ClearRowHeaders");
        }

        /// <summary>
        /// Layout properties can be set from any thread. Off the UI thread, the call re-queues
        /// itself on the Dispatcher (the else branch), so every property read and grid change
        /// happens on the UI thread.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            if (Dispatcher.CheckAccess()) {
                // BeginFillCache is paired with EndFillCache in the finally block, so EndFillCache
                // runs even if a cast below throws.
                BeginFillCache();
                try {
                    base.OnPropertiesChanged();
                    if (Properties !=null) {
                        if (Properties.ContainsKey("PlaybackEditor")) {
                            // A direct cast throws if the stored value has another type.
                            // CueEditor, by contrast, uses "as" and becomes null instead.
                            PlaybackEditor = (PlaybackEditorController)Properties["PlaybackEditor"].Value;
                        }

                        if (Properties.ContainsKey("SelectedCue")) {
                            SelectedCue = (PlaybackCueHandle)Properties["SelectedCue"].Value;
                        }

                        if (Properties.ContainsKey("CueEditor")) {
                            CueEditor = Properties["CueEditor"].Value as CueEditor;
                        }

                        if (Properties.ContainsKey("CurrentViewTracking")) {
                            // Unboxing to bool requires a non-null boolean value.
                            ViewTracking = (bool)Properties["CurrentViewTracking"].Value;
                        }

                        if (Properties.ContainsKey("CurrentViewPalettes")) {
                            ViewPalettes = (bool)Properties["CurrentViewPalettes"].Value;
                        }

                        if (Properties.ContainsKey("FixtureCellDisplay")) {
                            // Goes through the private setter, which refills only when the display
                            // mode changes.
                            FixtureCellDisplay = (FixtureCellDisplay)Properties["FixtureCellDisplay"].Value;
                        }
                    }
                } finally {
                    EndFillCache();
                }
            } else {
                Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
            }
        }

        bool viewTracking;
        /// <summary>
        /// Indicates whether the tracking tab is selected (and we should show the extra column).
        /// </summary>
        public bool ViewTracking
        {
            get { return viewTracking; }
            set
            {
                if (viewTracking != value) {
                    viewTracking = value;
                    // The column layout is refreshed first; FillColumns shows or hides the
                    // tracking column from this flag.
                    OnControlsViewChanged();
                    FillAsync();
                }
            }
        }

        CueEditor cueEditor;
        public CueEditor CueEditor
        {
            get { return cueEditor; }
            set
            {
                if (cueEditor != value) {
                    cueEditor = value;
                }
            }
        }

        PlaybackEditorController playbackEditor;
        public PlaybackEditorController PlaybackEditor
        {
            get { return playbackEditor; }
            set
            {
                if (playbackEditor != value) {
                    playbackEditor = value;
                }
            }
        }

        PlaybackCueHandle selectedCue;
        /// <summary>
        /// Handle for the cue to display.
        /// </summary>
        public PlaybackCueHandle SelectedCue
        {
            get { return selectedCue; }
            set
            {
                // CueId is updated only for a non-null cue. Setting null clears SelectedCueInfo
                // but leaves CueId at its last value.
                if (selectedCue != value) {
                    selectedCue = value;
                    if (selectedCue != null) {
                        CueId = selectedCue.CueId;
                        SelectedCueInfo = selectedCue.Info;
                    } else {
                        SelectedCueInfo = null;
                    }
                }
            }
        }

        PlaybackCueStateInfo selectedCueInfo;
        /// <summary>
        /// Info for the cue to display.
        /// </summary>
        private PlaybackCueStateInfo SelectedCueInfo
        {
            get { return selectedCueInfo; }
            set
            {
                // The handler moves from the old info to the new one, so updates to a previously
                // shown cue no longer refill this view.
                if (selectedCueInfo != value) {
                    if (selectedCueInfo != null) {
                        selectedCueInfo.SelfUpdated -= selectedCueForView_Updated;
                    }
                    selectedCueInfo = value;
                    if (selectedCueInfo != null) {
                        selectedCueInfo.SelfUpdated += selectedCueForView_Updated;
                    }

                    // Rows built for the previous cue are disposed before the refill for the new
                    // one.
                    FixtureViewModels.DisposeAndClear();

                    FillAsync();
                }
            }
        }

        void selectedCueForView_Updated(object sender, EventArgs e)
        {
            // Any self-update of the displayed cue rebuilds the grid.
            FillAsync();
        }

#region Selection

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            bool selectFixtureOnly = false;
            // The cue fixture selection is activated on every left-button release, before the
            // click target is examined.
            PlaybackEditor.CueFixtureSelection.Active = true;

            if (e.OriginalSource is UIElement element) {
                // A release inside a row header means the whole fixture row is selected
                // (fixture-only mode). Anywhere else means individual control cells.
                DataGridRowHeader header = element.FindVisualParent<DataGridRowHeader>();

                if (header != null) {
                    selectFixtureOnly = true;
                    DataGridRow row = header.TemplatedParent as DataGridRow;
                    PlaybackEditor.CueFixtureSelection.SetFixtureOnlyMode(selectFixtureOnly);

                    // A range is applied only when a start row has been recorded; -1 means none.
                    // Example: start row 2, released on row 5, selects rows 2 to 5, after which
                    // the start is reset.
                    if (row != null && selectionRowStartIndex > -1) {
                        SelectFixtures(selectionRowStartIndex, row.GetIndex());
                        ClearPreviewSelection();
                        // Reset selection start.
                        selectionRowStartIndex = -1;
                    }
                } else {
                    PlaybackEditor.CueFixtureSelection.SetFixtureOnlyMode(selectFixtureOnly);

                    if (Grid.SelectedCells.Count > 0) {
                        // Walks a copy of SelectedCells, because the grid selection is cleared
                        // after the loop.
                        foreach (var cell in new List<DataGridCellInfo>(Grid.SelectedCells)) {
                            var model = cell.Item as CueFixtureViewModel;

                            if (cell.Column is ChannelGridControlColumn ctrlCol && model != null) {
                                var momCtrlModel = model.GetControl(ctrlCol.ControlId) as CueControlViewModel;
                                if (momCtrlModel?.ControlHandle != null) {
                                    var stateInfo = momCtrlModel.ControlHandle.Info;

                                    // A control is toggled only if it has a live level whose
                                    // Source does not include the PixelMap flag. Pixel-mapped
                                    // values are left out of the selection.
                                    if (stateInfo != null && stateInfo.ControlInfo != null && stateInfo.ControlInfo.LiveLevel != null
                                        && ((stateInfo.ControlInfo.LiveLevel.Source & ControlValueSource.PixelMap) != ControlValueSource.PixelMap)) {
                                        PlaybackEditor.CueFixtureSelection.ToggleControl(momCtrlModel.ControlHandle);
                                    }
                                }

                                // Set for each control-column cell, so the context fixture ends up
                                // as the fixture of the last such cell in the loop.
                                PlaybackEditor.CueFixtureSelection.ContextFixtureHandle = model.Handle;
                            }
                        }
                        // Reset selection start.
                        selectionRowStartIndex = -1;
                        // Deselect all so we aren't left with selected cells but unselected controls.
                        Grid.SelectedCells.Clear();
                    }
                }
            }

            // Runs for every release, including clicks on neither header nor cell, so events
            // reflect the selection as it stands now.
            OnSelectionComplete(selectFixtureOnly);
        }

        /// <summary>
        /// Sub-cell index 1 is the delay column. There, controls are deselected only while delay
        /// time is active, and CellBSelected is raised. Other sub-cells act only outside row
        /// headers, clearing controls while delay time is inactive and raising CellASelected.
        /// </summary>
        protected override void OnCellSelection(DataGridRowHeader currentRowHeader, DataGridCell cell, int subCellIndex)
        {
            // If it's the delay column, don't clear the fixture selection out, raise event
            if (subCellIndex == 1) {
                // Don't clear, but do deselect controls.
                if (DelayTimeActive) {
                    PlaybackEditor.CueFixtureSelection.Clear(false);
                }
                ContextExecutor.FireEvent("Touch.CueView.CellBSelected");
            } else {
                if (currentRowHeader == null) {
                    if (!DelayTimeActive) {
                        // If it's one of the times, don't clear the selection.
                        PlaybackEditor.CueFixtureSelection.Clear(false);
                    }
                    ContextExecutor.FireEvent("Touch.CueView.CellASelected");
                }
            }
        }

        private void OnSelectionComplete(bool selectFixtureOnly)
        {
            // Events depend on the display style. Time styles raise TimesSelected if any selected
            // control has a live level. Levels raises ControlsSelected only for a non-pixel-mapped
            // live level. Other styles raise nothing. In fixture-only mode, RowHeader or
            // ClearRowHeaders is raised depending on whether any fixture is selected.
            if (!PlaybackEditor.CueFixtureSelection.SelectedControlsEmpty && !selectFixtureOnly) {
                var allControls = PlaybackEditor.CueFixtureSelection.SelectedControls.Select(con => con.Info);

                if (DisplayOption == ControlDisplayStyles.InTimes || DisplayOption == ControlDisplayStyles.OutTimes) {
                    if (allControls.Any(con => con.ControlInfo != null && con.ControlInfo.LiveLevel != null)) {
                        ContextExecutor.FireEvent("Touch.CueView.TimesSelected");
                    }
                } else if (DisplayOption == ControlDisplayStyles.Levels) {
                    if (allControls.Any(con => con.ControlInfo != null && con.ControlInfo.LiveLevel != null
                                    && ((con.ControlInfo.LiveLevel.Source & ControlValueSource.PixelMap) != ControlValueSource.PixelMap))) {
                        ContextExecutor.FireEvent("Touch.CueView.ControlsSelected");
                    }
                }
            } else if (selectFixtureOnly) {
                if (PlaybackEditor.CueFixtureSelection.SelectedFixtures.Count > 0) {
                    ContextExecutor.FireEvent("Touch.CueView.RowHeader");
                } else {
                    ContextExecutor.FireEvent("Touch.CueView.ClearRowHeaders");
                }
            }
        }

        protected override void SelectFixtures(int startRow, int endRow)
        {
            base.SelectFixtures(startRow, endRow);

            List<int> fixtures = new List<int>();

            // The range is normalised so a drag upwards works too: (5, 2) becomes rows 2 to 5.
            if (endRow < startRow) {
                var temp = endRow;
                endRow = startRow;
                startRow = temp;
            }
            // The loop stops at the number of fixture view models, so a range past the end is
            // truncated. Grid.Items is indexed in display order.
            for (int i = startRow; i <= endRow && i < FixtureViewModels.Count; ++i) {
                fixtures.Add(((CueFixtureViewModel)Grid.Items[i]).Handle.FixtureId);
            }

            // The fixture IDs of the range go out with the event as the "fixtures" parameter.
            ContextExecutor.FireEvent("Touch.CueView.FixturesSelected", new ActionParameter("fixtures", fixtures));
        }

#endregion Selection

        public override void Dispose()
        {
            try {
                PlaybackEditor = null;
                // Clearing through the setter also unsubscribes SelfUpdated and disposes the row
                // models. base.Dispose runs in finally regardless.
                SelectedCueInfo = null;
            } finally {
                base.Dispose();
            }
        }

        protected override void FillColumns()
        {
            base.FillColumns();

            if (Grid != null) {
                // Column 2 is the tracking column. Hidden keeps its layout space, unlike
                // Collapsed.
                Grid.Columns[2].Visibility = ViewTracking ? Visibility.Visible : Visibility.Hidden;
            }
        }

        protected override IEnumerable<IControlStateInfo> PrepareFixturesForDisplay()
        {
            // Without fixtures, a cue info or its cue, the else branch empties filters and rows
            // and returns no controls.
            if (Fixtures != null && SelectedCueInfo != null && SelectedCueInfo.Cue != null ) {
                var fixtureIds = SelectedCueInfo.Cue.FixturesInThisCue.Select(loc => loc.Id);
                // Sync fixture type filters (only for the fixtures in this cue).
                SyncFixtureTypeFilters(fixtureIds);

                // Get fixture handles in this cue.
                var preparedFixtures = Fixtures.GetFixtureHandles(fixtureIds).OrderBy(h => Fixtures.GetUserNumber(h)).Where(
                        h => (SelectedFixtureTypeId == 0 || h.Info.ModelId == SelectedFixtureTypeId) &&
                             (FixtureCellDisplay != FixtureCellDisplay.IfUsed || h.Info.FixtureInfo.SuperId <= 0)).ToList();

                // The handles above are sorted by user number and filtered by type (0 means all).
                // In IfUsed mode, cells of superfixtures are dropped. In Always mode, each
                // master's cells not already present are added and the list is re-sorted. Example:
                // master 10 with cells 11 and 12, where 11 is already in the cue, adds only 12.
                // The added cells skip the type filter.
                if (FixtureCellDisplay == FixtureCellDisplay.Always) {
                    List<FixtureHandle> relatedFixtures = new List<FixtureHandle>();
                    foreach (FixtureHandle masterFixture in preparedFixtures.Where(h => h.Info.FixtureInfo.Cells.Count > 0)) {
                        var cellIds = from loc in masterFixture.Info.FixtureInfo.Cells.Values
                                      select loc.Id;
                        // Filter out included cells so we don't add them twice.
                        cellIds = cellIds.Where(id => preparedFixtures.Contains(Fixtures.GetFixtureHandle(id)) == false);
                        relatedFixtures.AddRange(Fixtures.GetFixtureHandles(cellIds));
                    }
                    preparedFixtures.AddRange(relatedFixtures);

                    preparedFixtures = preparedFixtures.OrderBy(h => Fixtures.GetUserNumber(h)).ToList();
                }

                // Effect controls are prepared only for the Effects style with pixel-map effects
                // available. Otherwise the previous preparation is dropped so
                // SetFixtureViewModelData clears them.
                if (DisplayOption == ControlDisplayStyles.Effects && PixelMapEffects != null) {
                    PrepareEffectFixtureControls(SelectedCueInfo.Cue.CueEffects);
                } else {
                    PreparedEffectFixtureControls = null;
                }

                // The order of these IDs matches the sorted handles and sets the row order. The
                // returned controls are limited to IDs the cue controller reports for this cue.
                FixtureViewModels.FixtureIds = preparedFixtures.Select(h => 
                                                                       h.FixtureId);
                // Get cue control IDs.
                HashSet<int> controlIds = Playbacks.CueController.GetCueControlIds(SelectedCueInfo);

                // Only include controls associated with the cue entries.
                return Fixtures.GetAllUniqueControls(preparedFixtures).Where(info => controlIds.Contains(info.ControlId)).Cast<IControlStateInfo>();
            } else {
                SyncFixtureTypeFilters(null);
                FixtureViewModels.DisposeAndClear();
                return Enumerable.Empty<IControlStateInfo>();
            }
        }

        protected override FixtureViewModelBase CreateFixtureViewModel()
        {
            // With no selected cue, tracking defaults to TrackingOn. SetFixtureViewModelData
            // overwrites it from the cue when a fixture is assigned.
            var model = new CueFixtureViewModel {
                CueFixtureController = Playbacks.CueController.CueFixtureController,
                IconController = IconController,
                ShapeController = Shapes,
                CueTracking = SelectedCue != null ? SelectedCue.Info.Cue.Tracking : AcwTrackingType.TrackingOn
            };
            model.TimeCodeDisplayMode = TimeCodeDisplayMode;
            // Subscribed here and removed in RemoveFixtureViewModel, so a removed row stops
            // triggering refills.
            model.ControlsChanged += model_ControlsChanged;

            return model;
        }

        protected override void RemoveFixtureViewModel(int index)
        {
            // The base removal runs in finally, so the row is removed even if the cast or
            // unsubscribe fails.
            try {
                ((CueFixtureViewModel)FixtureViewModels[index]).ControlsChanged -= model_ControlsChanged;
            } finally {
                base.RemoveFixtureViewModel(index);
            }
        }

        void model_ControlsChanged(object sender, Titan.Controllers.Handles.EventArgs<bool> e)
        {
            // A change to any row's controls rebuilds the whole grid.
            FillAsync();
        }


        protected override void SetFixtureViewModelData(FixtureViewModelBase model, FixtureHandle fixture)
        {
            var cueModel = (CueFixtureViewModel)model;

            if (fixture != null) {
                // Reads the cue's data for this fixture; a fixture without an entry in the cue
                // gets null.
                cueModel.PlaybackFixtureInfo = SelectedCueInfo.GetFixtureInfo(fixture.FixtureId);
                cueModel.PlaybackCueInfo = SelectedCueInfo;
                cueModel.CueTracking = SelectedCueInfo.Cue.Tracking;
            } else {
                cueModel.PlaybackFixtureInfo = null;
                cueModel.PlaybackCueInfo = null;
            }

            // Effect controls are set only for fixtures present in the prepared effect map; all
            // others are cleared.
            if (fixture != null && PreparedEffectFixtureControls != null && PreparedEffectFixtureControls.TryGetValue(fixture.FixtureId, out var effectControlIds)) {
                model.SetEffectControls(effectControlIds);
            } else {
                model.ClearEffectControls();
            }
            // Sets the position for the pixel and if tracking is on checks for a previous cue and adds this info to the model.
            base.SetFixtureViewModelData(model, fixture);

            // If's there's no cue data for this fixture, but its super does, then use the superfixture's data.
            if (fixture != null && cueModel.PlaybackFixtureInfo == null && FixtureCellDisplay == FixtureCellDisplay.Always
                && fixture.Info.FixtureInfo.SuperId > 0
                && !SelectedCueInfo.Fixtures.Keys.Contains(fixture.Info.FixtureId)
                && SelectedCueInfo.Fixtures.Keys.Contains(fixture.Info.FixtureInfo.SuperId)) {
                // Applies only in Always mode to a cell with no entry of its own whose
                // superfixture has one. Example: cell 12 of master 10, where only 10 is in the
                // cue, shows fixture 10's data.
                cueModel.PlaybackFixtureInfo = SelectedCueInfo.Fixtures[fixture.Info.FixtureInfo.SuperId].Info;
            }
        }

        protected override void Fill()
        {
            // Without a Provider, nothing is published and the base fill is skipped entirely.
            if (Provider != null) {
                if ( selectedCueInfo != null) {
                    // If the hosted Group is actually a playback, check the type, if it's not an ordinary playback,
                    // keep View Tracking believably off.
                    PlaybackHandle localHandle = Playbacks.GetPlaybackHandle(SelectedCue.PlaybackId, true, true);

                    // Tracking view is offered only for Ordinary playbacks. Any other type, or an
                    // unresolved handle, disables it and also switches the current tracking view
                    // off.
                    if (localHandle != null && localHandle.Info.PlaybackInfo.Type == AcwPlaybackType.Ordinary) {
                        Provider.SetProperty("Windows.CueView.ViewTrackingAvailable", true);
                    } else {
                        Provider.SetProperty("Windows.CueView.ViewTrackingAvailable", false);
                        Provider.SetProperty("Windows.CueView.CurrentViewTracking", false);
                    }

                    if (localHandle != null && localHandle.Info.PlaybackInfo.Type == AcwPlaybackType.PixelMap) {
                        // Pixel-map playbacks are titled with the playback's description; all
                        // others use the cue's description.
                        Provider.SetProperty("Windows.CueView.SelectedPlaybackCueName", localHandle.GetDescription(true));
                    } else {
                        Provider.SetProperty("Windows.CueView.SelectedPlaybackCueName", selectedCueInfo.Cue.GetDescription());
                    }
                } else {
                    // With no cue shown, the title is published as an empty string.
                    Provider.SetProperty("Windows.CueView.SelectedPlaybackCueName", String.Empty);
                }

                base.Fill();
            }
        }

        protected override ChannelGridDisplayOptions GetDisplayOptions()
        {
            // Bundles the current display state into one CueViewDisplayOption for the base grid.
            return new CueViewDisplayOption {
                DelayTimeActive = DelayTimeActive,
                Style = DisplayOption,
                ViewTracking = ViewTracking,
                ViewPalettes = ViewPalettes,
                NumberStyle = NumberStyle,
                TimeCodeDisplayMode = TimeCodeDisplayMode
            };
        }

        protected override void Grid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            base.Grid_Sorting(sender, e);
            Sort(e.Column);
        }

        private void Sort(DataGridColumn column)
        {
            // The direction flips on each sort: none becomes Ascending and then flips to
            // Descending, so the first click sorts descending; after that, Ascending and
            // Descending alternate.
            ListSortDirection? sortDirection = column.SortDirection;
            if (sortDirection == null) {
                column.SortDirection = ListSortDirection.Ascending;
            }
            sortDirection = column.SortDirection;
            ListSortDirection sortValue = sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            column.SortDirection = sortValue;
            // The cast requires the default view of the items source to be a ListCollectionView.
            ListCollectionView sorted = (ListCollectionView)CollectionViewSource.GetDefaultView(Grid.ItemsSource);
            // The custom comparer gets the new direction, the column and the first cue row as a
            // reference model.
            SortMethod method = new SortMethod(sortValue, column, Grid.Items.OfType<CueFixtureViewModel>().FirstOrDefault());
            sorted.CustomSort = method;
        }
    }
}
