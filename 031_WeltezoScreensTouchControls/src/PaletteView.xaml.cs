/*
 * A touch grid for one palette: it lists the fixtures recorded in the palette's cue, with only the
 * controls that cue uses, and turns taps on the grid into selection events. Layout properties,
 * always read on the UI thread, supply the selected palette, the palette editor, the palette view
 * flag and the cell display mode. A new palette or cell mode clears the rows and refills them
 * through FillAsync, which calls PrepareFixturesForDisplay and then SetFixtureViewModelData for
 * each row. A mouse-up after a row-header drag fires FixturesSelected with the fixture ids. A
 * mouse-up on cells toggles their controls in the editor's CueFixtureSelection and then fires
 * ControlsSelected or TimesSelected.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Touch.Controls.ChannelGrid;
using Weltezo.Screens.Touch.Controls.PatchDisplay;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("PaletteView")]
    public class PaletteView : ChannelGridBase
    {
        /// <summary>
        /// Set only from the "PaletteEditor" layout property and used by the selection handlers
        /// without a null check, so that property must arrive before the first tap.
        /// </summary>
        private PaletteEditorController paletteEditor;

        /// <summary>
        /// Registered in the static constructor with a null default; each instance then assigns its
        /// own empty collection.
        /// </summary>
        public static readonly DependencyProperty FixtureTypeFiltersProperty;

        /// <summary>
        /// IfUsed is the start value; Always adds the cells of listed fixtures, and Never hides
        /// fixtures that have a SuperId above zero.
        /// </summary>
        private FixtureCellDisplay fixtureCellDisplay = FixtureCellDisplay.IfUsed;
        private PaletteHandle selectedPalette;
        private PaletteStateInfo selectedPaletteInfo;

        static PaletteView()
        {
            FixtureTypeFiltersProperty = DependencyProperty.Register("FixtureTypeFilters", typeof(ObservableCollection<FixtureTypeViewModel>), typeof(PaletteView), new PropertyMetadata(null));
            // Points the default style key at this type, so the control takes the theme style
            // keyed by PaletteView rather than the base grid's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PaletteView), new FrameworkPropertyMetadata(typeof(PaletteView)));
        }

        public PaletteView()
        {
            // Registers the five event names that the selection handlers below fire through
            // ContextExecutor.
            RegisterInterfaces();

            FixtureTypeFilters = new ObservableCollection<FixtureTypeViewModel>();
            CommandBindings.Add(new CommandBinding(GlobalUICommands.SetFixtureTypeFilter, SetFixtureTypeFilterExecuted));
            CommandBindings.Add(new CommandBinding(GlobalUICommands.SetAttributeFilter, SetAttributeFilterExecuted));
        }

        private void RegisterInterfaces()
        {
            Provider.TryRegisterEvent("Touch.PaletteView.FixturesSelected");
            Provider.TryRegisterEvent("Touch.PaletteView.ControlsSelected");
            Provider.TryRegisterEvent("Touch.PaletteView.TimesSelected");
            Provider.TryRegisterEvent("Touch.PaletteView.CellASelected");
            Provider.TryRegisterEvent("Touch.PaletteView.CellBSelected");
        }

        protected override void OnPropertiesChanged()
        {
            // When called from another thread, the method queues itself on the dispatcher and
            // returns, so properties and grid state are only touched on the UI thread.
            if (Dispatcher.CheckAccess())
            {
                base.OnPropertiesChanged();

                if (Properties != null)
                {
                    if (Properties.ContainsKey("SelectedPalette"))
                    {
                        // Direct cast: a value of another type throws here, while a null value
                        // clears the selection through the setter.
                        SelectedPalette = (PaletteHandle)Properties["SelectedPalette"].Value;
                    }

                    if (Properties.ContainsKey("PaletteEditor"))
                    {
                        // Cast with as, so a value of the wrong type leaves the editor null.
                        paletteEditor = Properties["PaletteEditor"].Value as PaletteEditorController;
                    }

                    if (Properties.ContainsKey("CurrentViewPalettes"))
                    {
                        ViewPalettes = (bool)Properties["CurrentViewPalettes"].Value;
                    }

                    if (Properties.ContainsKey("FixtureCellDisplay"))
                    {
                        // Goes through the private setter, which refills only when the mode really
                        // changes.
                        FixtureCellDisplay = (FixtureCellDisplay)Properties["FixtureCellDisplay"].Value;
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
            }
        }

        public ObservableCollection<FixtureTypeViewModel> FixtureTypeFilters
        {
            get
            {
                return (ObservableCollection<FixtureTypeViewModel>)GetValue(FixtureTypeFiltersProperty);
            }
            set
            {
                SetValue(FixtureTypeFiltersProperty, value);
            }
        }

        /// <summary>
        /// Model id 0 stands for the all-types entry and always leads the list, and the selected
        /// type is kept even when no listed fixture has it. Example: fixtures of models 7, 3, 7 and
        /// 0 with selected type 5 give 0, 7, 3, then 5 is added, and the sorted list 0, 3, 5, 7 is
        /// synced.
        /// </summary>
        protected void SyncFixtureTypeFilters(IEnumerable<int> fixtureIds)
        {
            if (SelectedPalette != null && SelectedPalette.Info.Cue != null)
            {
                List<int> modelIds = new List<int>() { 0 };
                modelIds.AddRange(Fixtures.GetFixtureHandles(fixtureIds).GroupBy(h => h.Info.ModelId).Select(group => group.First()).Select(h => h.Info.ModelId).Where(id => id != 0).ToList());

                if (!modelIds.Contains(SelectedFixtureTypeId))
                {
                    modelIds.Add(SelectedFixtureTypeId);
                }

                // SyncModels is handed the sorted ids and a callback that fills each filter model;
                // id 0 gets AllTypesInfo instead of a looked-up model.
                FixtureTypeFilters.SyncModels(modelIds.OrderBy(i => i), (modelId, model) =>
                {
                    model.ColourProvider = Fixtures.Patch;

                    model.Info = modelId == 0 ? FixtureTypeViewModel.AllTypesInfo : Fixtures.GetFixtureModel(modelId);
                });
            }
            else
            {
                // With no palette or no cue, the fixture rows are disposed; the filter collection
                // is not touched on this path.
                FixtureViewModels.DisposeAndClear();
            }
        }

        private FixtureCellDisplay FixtureCellDisplay
        {
            get
            {
                return fixtureCellDisplay;
            }
            set
            {
                if (value != fixtureCellDisplay)
                {
                    fixtureCellDisplay = value;
                    FillAsync();
                }
            }
        }

        public PaletteHandle SelectedPalette
        {
            get
            {
                return selectedPalette;
            }
            set
            {
                // Compared by reference, so assigning the same handle again does nothing.
                if (selectedPalette != value)
                {
                    selectedPalette = value;

                    if (selectedPalette != null)
                    {
                        // CueId becomes 0 when the palette has no info or no cue.
                        CueId = selectedPalette.Info != null && selectedPalette.Info.Cue != null ? selectedPalette.Info.Cue.Id : 0;
                        SelectedPaletteInfo = selectedPalette.Info;
                    }
                    else
                    {
                        SelectedPaletteInfo = null;
                    }
                }
            }
        }

        protected PaletteStateInfo SelectedPaletteInfo
        {
            get
            {
                return selectedPaletteInfo;
            }
            set
            {
                // Every change of info drops the current rows; a refill only follows when the new
                // info is not null.
                if (selectedPaletteInfo != value)
                {
                    selectedPaletteInfo = value;

                    if(FixtureViewModels != null)
                    {
                        FixtureViewModels.DisposeAndClear();
                    }
                    
                    if (selectedPaletteInfo != null)
                    {
                        FillAsync();
                    }
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            if (e.OriginalSource is UIElement element)
            {
                DataGridRowHeader rowHeader = element.FindVisualParent<DataGridRowHeader>();
                if (rowHeader != null)
                {
                    DataGridRow row = rowHeader.TemplatedParent as DataGridRow;
                    // selectionRowStartIndex is -1 when no row-header drag started, and then the
                    // release does nothing here.
                    if (row != null && selectionRowStartIndex > -1)
                    {
                        SelectFixtures(selectionRowStartIndex, row.GetIndex());
                        ClearPreviewSelection();
                    }
                }
                else if (Grid.SelectedCells.Count > 0)
                {
                    // Row not hit, select cells instead.
                    List<DataGridCellInfo> cells = new List<DataGridCellInfo>(Grid.SelectedCells);

                    // Only cells whose row is a CueFixtureViewModel and whose column is a control
                    // column count, and only when that row has a cue control for the column.
                    foreach (DataGridCellInfo cell in cells)
                    {
                        if (cell.Item is CueFixtureViewModel model && cell.Column is ChannelGridControlColumn control)
                        {
                            CueControlViewModel controlModel = model.GetControl(control.ControlId) as CueControlViewModel;
                            if(controlModel != null)
                            {
                                FixtureHandle handle = model.Handle;
                                // The context fixture is set before each toggle so the editor
                                // links the control to this row's fixture.
                                paletteEditor.CueFixtureSelection.ContextFixtureHandle = handle;
                                if(controlModel.ControlHandle != null)
                                {
                                    // A toggle, so a second tap on the same control removes it
                                    // from the selection.
                                    paletteEditor.CueFixtureSelection.ToggleControl(controlModel.ControlHandle);
                                }
                            }
                        }
                    }

                    selectionRowStartIndex = -1;

                    // Clearing the grid's own cell selection leaves the editor's control selection
                    // as the only record of it.
                    Grid.SelectedCells.Clear();
                }
            }

            // Runs on every release, whichever path above was taken.
            OnSelectionComplete();
        }

        protected override void OnCellSelection(DataGridRowHeader currentRowHeader, DataGridCell cell, int subCellIndex)
        {
            // Sub-cell 1 clears the editor selection only while delay time is active; the other
            // sub-cells clear it only while it is not.
            if(subCellIndex == 1)
            {
                if(DelayTimeActive)
                {
                    paletteEditor.CueFixtureSelection.Clear(false);
                }

                ContextExecutor.FireEvent("Touch.PaletteView.CellBSelected");

                return;
            }

            // Taps inside a row header fire nothing here; row selection is finished on mouse-up.
            if (currentRowHeader == null)
            {
                if (!DelayTimeActive)
                {
                    paletteEditor.CueFixtureSelection.Clear(false);
                }

                ContextExecutor.FireEvent("Touch.PaletteView.CellASelected");
            }
        }

        public void OnSelectionComplete()
        {
            // Nothing fires while the editor has no selected controls.
            if (!paletteEditor.CueFixtureSelection.SelectedControlsEmpty)
            {
                // In the in-time and out-time display styles the selection means times, so a
                // different event is fired.
                if (DisplayOption == ControlDisplayStyles.InTimes || DisplayOption == ControlDisplayStyles.OutTimes)
                {
                    ContextExecutor.FireEvent("Touch.PaletteView.TimesSelected");
                }
                else
                {
                    ContextExecutor.FireEvent("Touch.PaletteView.ControlsSelected");
                }
            }
        }

        protected override void SelectFixtures(int startRow, int endRow)
        {
            base.SelectFixtures(startRow, endRow);

            List<int> fixtures = new List<int>();
            // The rows are taken in either order and the end row is clipped to the loaded rows.
            // For example, rows 2 to 4, or 4 to 2, give three fixture ids.
            for (int i = Math.Min(startRow, endRow); i <= Math.Max(startRow, endRow) && i < FixtureViewModels.Count; i++)
            {
                // Grid.Items is read by the index bounded by FixtureViewModels.Count, so the two
                // lists are expected to have the same order and length.
                fixtures.Add(((CueFixtureViewModel)Grid.Items[i]).Id);
            }

            ContextExecutor.FireEvent("Touch.PaletteView.FixturesSelected", new ActionParameter("fixtures", fixtures));
        }

        public override void Dispose()
        {
            base.Dispose();

            // Clearing SelectedPalette already sets SelectedPaletteInfo to null, which disposes
            // the rows without a refill; the next line then finds nothing changed.
            paletteEditor = null;
            SelectedPalette = null;
            SelectedPaletteInfo = null;
        }

        protected override IEnumerable<IControlStateInfo> PrepareFixturesForDisplay()
        {
            // All four must be present; otherwise the fallback at the end clears the rows and
            // returns no controls.
            if (Fixtures != null && Palettes != null && SelectedPalette != null && SelectedPalette.Info.Cue != null)
            {
                // A deferred query, enumerated both by the filter sync and by the handle lookup
                // below.
                var fixIds = Palettes.GetPaletteFixtures(SelectedPalette, AcwPaletteMode.DestroyRecord).Select(item => item.Id);
                SyncFixtureTypeFilters(fixIds);

                // A fixture stays if the all-types filter is chosen, its model matches, or it has
                // no model; in Never mode, fixtures with a SuperId above zero are dropped.
                List<FixtureHandle> preparedFixtures = Fixtures.GetFixtureHandles(fixIds).OrderBy(h => Fixtures.GetUserNumber(h))
                   .Where(fix => (SelectedFixtureTypeId == 0 || fix.Info.ModelId == SelectedFixtureTypeId || fix.Info.ModelId == 0)
                                       && ((FixtureCellDisplay != FixtureCellDisplay.Never) || fix.Info.FixtureInfo.SuperId <= 0))
                   .ToList();

                // Example in Always mode: listed fixture 100 with cells 101 and 102, where 101 is
                // already listed, adds 102, and the list is sorted by user number again.
                if (FixtureCellDisplay == FixtureCellDisplay.Always)
                {
                    List<FixtureHandle> additionalFixturesHandles = new List<FixtureHandle>();
                    foreach (FixtureHandle fixture in preparedFixtures.Where(h => h.Info.FixtureInfo.Cells.Count > 0))
                    {
                        var cellFixIds = fixture.Info.FixtureInfo.Cells.Values.Select(loc => loc.Id).Where(id => preparedFixtures.Contains(Fixtures.GetFixtureHandle(id)) == false);

                        additionalFixturesHandles.AddRange(Fixtures.GetFixtureHandles(cellFixIds));
                    }
                    preparedFixtures.AddRange(additionalFixturesHandles);
                    preparedFixtures = preparedFixtures.OrderBy(h => Fixtures.GetUserNumber(h)).ToList();
                }

                // The kept fixture ids set which rows FixtureViewModels holds.
                FixtureViewModels.FixtureIds = preparedFixtures.Select(h => h.FixtureId);

                HashSet<int> controlIds = Playbacks.CueController.GetCueControlIds(SelectedPalette.Info.CueInfo);
                // Of all controls on the kept fixtures, only those the cue records are returned
                // for display.
                return Fixtures.GetAllUniqueControls(preparedFixtures).Where(info => { return controlIds.Contains(info.ControlId); }).Cast<IControlStateInfo>();
            }

            SyncFixtureTypeFilters(Enumerable.Empty<int>());
            FixtureViewModels.DisposeAndClear();
            return Enumerable.Empty<IControlStateInfo>();
        }

        protected override FixtureViewModelBase CreateFixtureViewModel()
        {
            CueFixtureViewModel model = new CueFixtureViewModel()
            {
                CueFixtureController = Playbacks.CueController.CueFixtureController,
                IconController = IconController,
                ShapeController = Shapes,
                TimeCodeDisplayMode = TimeCodeDisplayMode
            };

            // A row whose controls change triggers a full refill; RemoveFixtureViewModel detaches
            // this handler.
            model.ControlsChanged += model_ControlsChanged;
            return model;
        }

        protected override void RemoveFixtureViewModel(int index)
        {
            try
            {
                ((CueFixtureViewModel)FixtureViewModels[index]).ControlsChanged -= model_ControlsChanged;
            }
            finally
            {
                // In finally so the row is removed from the base even if detaching the handler
                // throws.
                base.RemoveFixtureViewModel(index);
            }
        }

        void model_ControlsChanged(object sender, EventArgs<bool> e)
        {
            FillAsync();
        }

        protected override void SetFixtureViewModelData(FixtureViewModelBase model, FixtureHandle fixture)
        {
            CueFixtureViewModel cueModel = (CueFixtureViewModel)model;
            if(fixture != null)
            {
                // The cue data is set before the base call, so the base sees the row's fixture
                // info.
                cueModel.PlaybackFixtureInfo = SelectedPalette.Info.CueInfo.GetFixtureInfo(fixture.FixtureId);
                cueModel.PlaybackCueInfo = SelectedPaletteInfo.CueInfo;
            }
            else
            {
                cueModel.PlaybackFixtureInfo = null;
                cueModel.PlaybackCueInfo = null;
            }

            base.SetFixtureViewModelData(model, fixture);

            // In Always mode, a cell fixture the cue does not record falls back to its parent's
            // cue entry. Example: cell 101 of fixture 100, with only 100 in the cue, shows the
            // information recorded for 100.
            if (fixture != null && cueModel.PlaybackFixtureInfo == null && FixtureCellDisplay == FixtureCellDisplay.Always && fixture.Info.FixtureInfo.SuperId > 0 && SelectedPaletteInfo.CueInfo.Fixtures.Keys.Contains(fixture.Info.FixtureId) == false && SelectedPaletteInfo.CueInfo.Fixtures.Keys.Contains(fixture.Info.FixtureInfo.SuperId))
            {
                cueModel.PlaybackFixtureInfo = SelectedPaletteInfo.CueInfo.Fixtures[fixture.Info.FixtureInfo.SuperId].Info;
            }
        }

        protected override ChannelGridDisplayOptions GetDisplayOptions()
        {
            // Tracking is always off in this view; the other options are copied from the grid's
            // current settings.
            return new CueViewDisplayOption()
            {
                DelayTimeActive = DelayTimeActive,
                Style = DisplayOption,
                ViewPalettes = ViewPalettes,
                ViewTracking = false,
                NumberStyle = NumberStyle,
                TimeCodeDisplayMode = TimeCodeDisplayMode
            };
        }
    }
}
