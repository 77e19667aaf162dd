/*
 * Layout control that lists fixtures and their controls from a FixtureDataSource. It is configured
 * from layout Properties in OnPropertiesChanged, which always runs on the UI thread. Releasing the
 * mouse over row headers selects a range of fixtures. Releasing it over cells toggles controls in
 * the context programmer selection and fires the events registered in the constructor.
 * Highlighting uses a static timer that clears each control view model's ControlChanged flag 500
 * ms after its last update. Data source events trigger a refill or a resync of the fixture type
 * filters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Touch.Controls.FixtureChannelGrid;
using Weltezo.Screens.Touch.Controls.PatchDisplay;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("ChannelGrid")]
    public class FixturesChannelGrid : ChannelGridBase
    {
        /// <summary>
        /// Shared by all instances, but each constructor replaces it with a timer on the newest
        /// instance's dispatcher; Dispose and RunTimer act on whichever one is current.
        /// </summary>
        static DispatcherTimer timer;

        static FixturesChannelGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FixturesChannelGrid),
                new FrameworkPropertyMetadata(typeof(FixturesChannelGrid)));
        }

        public FixturesChannelGrid()
        {
            // Created before the data source is attached, so SyncFixtureTypeFilters always has a
            // collection to fill.
            FixtureTypeFilters = new ObservableCollection<PatchDisplay.FixtureTypeViewModel>();
            timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
            // Ticks every 500 ms, the same age at which RunTimer clears a control's changed flag.
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += RunTimer;

            // Assigned through the property so that its update events get subscribed.
            this.FixtureDataSource = new FixtureDataSource();

            // The event names must be registered before any BeginFireEvent call uses them.
            this.RegisterInterfaces();

            CommandBindings.Add(new CommandBinding(GlobalUICommands.SetFixtureTypeFilter, SetFixtureTypeFilterExecuted));
            CommandBindings.Add(new CommandBinding(GlobalUICommands.SetAttributeFilter, SetAttributeFilterExecuted));
        }

        private void RegisterInterfaces()
        {
            this.Provider.TryRegisterEvent("FixtureChannelGrid.ControlTimeSelected");
            this.Provider.TryRegisterEvent("FixtureChannelGrid.ControlsSelected");
            this.Provider.TryRegisterEvent("FixtureChannelGrid.CellASelected");
            this.Provider.TryRegisterEvent("FixtureChannelGrid.CellBSelected");
            this.Provider.TryRegisterEvent("FixtureChannelGrid.SetContextFixture");
            this.Provider.TryRegisterEvent("FixtureChannelGrid.FixturesSelected");
            this.Provider.TryRegisterEvent("FixtureChannelGrid.ClearSelection");
        }

        protected override void OnPropertiesChanged()
        {
            // Properties can change on another thread; the call is re-queued on the dispatcher and
            // runs later, asynchronously.
            if (Dispatcher.CheckAccess())
            {
                base.OnPropertiesChanged();

                // Each key is optional; a missing key leaves the current value alone.
                if (this.Properties != null)
                {
                    if (Properties.ContainsKey("Editor"))
                    {
                        // The "as" casts give null for a value of the wrong type, while
                        // CurrentViewSource, SortMode, Highlight and ActiveTime use direct casts
                        // that throw.
                        this.Editor = this.Properties["Editor"].Value as EditorController;
                    }

                    if (Properties.ContainsKey("Handles"))
                    {
                        this.FixtureDataSource.Handles = this.Properties["Handles"].Value as HandleController;
                    }

                    if (this.Properties.ContainsKey("CurrentViewSource"))
                    {
                        this.CurrentViewSource = (DataSourceView)this.Properties["CurrentViewSource"].Value;
                    }

                    if (this.Properties.ContainsKey("SortMode"))
                    {
                        this.FixtureDataSource.SortMode = (ChannelGridSortMode)this.Properties["SortMode"].Value;
                    }
                    
                    if (this.Properties.ContainsKey("Highlight"))
                    {
                        // A change here runs HighlightsChanged, which can start the shared timer.
                        this.Highlight = (bool)(Properties["Highlight"].Value);
                    }

                    if (Properties.ContainsKey("ActiveTime"))
                    {
                        // DelayTimeActive is true only for ControlTimes.Delay; any other time
                        // clears it.
                        this.DelayTimeActive = (ControlTimes)(Properties["ActiveTime"].Value) == ControlTimes.Delay;
                    }

                    if (Properties.ContainsKey("CurrentViewPalettes"))
                    {
                        this.ViewPalettes = (bool)(Properties["CurrentViewPalettes"].Value);
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
            }
        }

        private DataSourceView currentViewSource;

        /// <summary>
        /// Assigning the same value does nothing; a new value recomputes CueId and passes the view
        /// on to the data source.
        /// </summary>
        public DataSourceView CurrentViewSource
        {
            get { return this.currentViewSource; }
            set
            {
                if (this.currentViewSource != value)
                {
                    this.currentViewSource = value;
                    this.CurrentViewSourceChanged();
                }
            }
        }

        /// <summary>
        /// Stored on the FixtureDataSource rather than on the grid, so both always share one
        /// editor.
        /// </summary>
        public Weltezo.Titan.Controllers.EditorController Editor
        {
            get
            {
                return this.FixtureDataSource.Editor;
            }

            set
            {
                this.FixtureDataSource.Editor = value;
            }
        }

        /// <summary>
        /// A new controller is also passed to the data source so that both stay in step; the same
        /// value is ignored.
        /// </summary>
        public override FixtureController Fixtures
        {
            get
            {
                return base.Fixtures;
            }

            set
            {
                if (base.Fixtures != value)
                {
                    base.Fixtures = value;
                    this.FixtureDataSource.Fixtures = value;
                }
            }
        }

        private void CurrentViewSourceChanged()
        {
            // CueId is the current programmer's cue only in Programmer view; every other view uses
            // 0.
            this.CueId = this.currentViewSource == DataSourceView.Programmer ? Playbacks.Programmers.CurrentProgrammerIds.CueId : 0;
            this.FixtureDataSource.CurrentViewSource = this.currentViewSource;
        }

        protected override void OnPreviewMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            // A release over a row header ends a header drag, but only if a start row was recorded
            // (index above -1). Otherwise any selected cells are processed.
            if (e.OriginalSource is UIElement)
            {
                DataGridRowHeader rowHeader = ((UIElement)e.OriginalSource).FindVisualParent<DataGridRowHeader>();
                if (rowHeader != null)
                {
                    DataGridRow row = rowHeader.TemplatedParent as DataGridRow;
                    if (row != null && this.selectionRowStartIndex > -1)
                    {
                        this.SelectFixtures(this.selectionRowStartIndex, row.GetIndex());
                        this.ClearPreviewSelection();
                        this.selectionRowStartIndex = -1;
                    }
                }
                // A cell may have been selected
                else if (Grid.SelectedCells.Count > 0)
                {
                    int fixtureId = 0;
                    AttributeBankNames attributeGroupId = 0;
                    // Loops over a snapshot of the selected cells, since the live collection is
                    // cleared afterwards.
                    foreach (var selectedCell in new List<DataGridCellInfo>(Grid.SelectedCells))
                    {
                        FixtureViewModel fixture = selectedCell.Item as FixtureViewModel;
                        ChannelGrid.ChannelGridControlColumn column = selectedCell.Column as ChannelGrid.ChannelGridControlColumn;
                        if (fixture != null && column != null)
                        {
                            ControlViewModel control = fixture.GetControl(column.ControlId) as ControlViewModel;
                            if (control != null && control.ControlHandle != null)
                            {
                                // Only a toggle that returns true records its fixture and group,
                                // so the last such cell wins. For example, with cells on fixtures
                                // 3 and 7 both toggling true, fixture 7 is brought to the wheels.
                                if (this.Editor.SelectionManager.ContextProgrammerSelection.ToggleControl(control.ControlHandle))
                                {
                                    fixtureId = control.ControlHandle.FixtureId;
                                    attributeGroupId = control.Group;
                                }
                            }
                            // Fired for every cell that has a fixture and a control column,
                            // whether or not its toggle succeeded.
                            this.ContextExecutor.BeginFireEvent("FixtureChannelGrid.SetContextFixture", new ActionParameter("fixtureHandle", fixture.Handle));
                        }
                    }
                    this.selectionRowStartIndex = -1;
                    // The grid's own cell selection is dropped; the selection is kept only in the
                    // programmer selection.
                    Grid.SelectedCells.Clear();

                    // Bring the selected attribute onto the wheels in levels or programmer times mode
                    if (fixtureId > 0)
                    {
                        if (DisplayOption == ControlDisplayStyles.Levels || DisplayOption == ControlDisplayStyles.ProgrammerTimes)
                        {
                            MoveWheelAttributeInView(fixtureId, attributeGroupId);
                        }
                    }
                }
            }

            // Runs on every left mouse release, even when nothing was selected.
            this.OnSelectionComplete();
        }

        /// <summary>
        /// Makes the fixture the context fixture and fills its attribute groups. It then calls
        /// SelectAttributeBank repeatedly until the context control's id is in the current wheel
        /// assignment.
        /// </summary>
        private void MoveWheelAttributeInView(int fixtureId, AttributeBankNames attributeGroupId)
        {
            FixtureHandle fixture = Fixtures.GetFixtureHandle(fixtureId);
            this.ContextExecutor.BeginFireEvent("FixtureChannelGrid.SetContextFixture", new ActionParameter("fixtureHandle", fixture));
            Editor.FixtureEditor.FillAttributeGroups(fixture);
            // Paging happens only when the stride, the allocation and a context control are all
            // set; otherwise only the context fixture and the groups are updated.
            if (WheelPageStride != null && WheelAllocation != null && Editor.SelectionManager.ContextProgrammerSelection.ContextControl != null)
            {
                string inview = Editor.SelectionManager.ContextProgrammerSelection.ContextControl.ControlId.ToString();
                Editor.FixtureEditor.AttributeBankStackPush();
                while (!Editor.FixtureEditor.WheelAttributes.IsAttributteInCurrentWheelAssignement(inview))
                {
                    Editor.FixtureEditor.SelectAttributeBank(attributeGroupId, WheelPageStride, WheelAllocation);
                }
                Editor.FixtureEditor.UpdateAttributeBank();
            }
        }

        protected override void SelectFixtures(int startRow, int endRow)
        {
            base.SelectFixtures(startRow, endRow);

            List<int> fixtureIds = new List<int>();
            // Rows between startRow and endRow are taken inclusively, in either order, and capped
            // at the view-model count. Example: rows 2 to 4, or 4 to 2, give three ids.
            int firstRow = Math.Min(startRow, endRow);
            int lastRow = Math.Max(startRow, endRow);
            for (int i = firstRow; i <= lastRow && i < FixtureViewModels.Count; i++)
            {
                // Ids are read from Grid.Items, while the bound is taken from
                // FixtureViewModels.Count.
                fixtureIds.Add(((FixtureViewModel)Grid.Items[i]).Id);
            }
            this.ContextExecutor.BeginFireEvent("FixtureChannelGrid.FixturesSelected", new ActionParameter("fixtures", fixtureIds));
        }

        /// <summary>
        /// Fires only if some controls are selected, picking the event by display mode; every other
        /// mode fires nothing.
        /// </summary>
        protected void OnSelectionComplete()
        {
            if (this.Editor.SelectionManager.ContextProgrammerSelection.SelectedControlsEmpty == false)
            {
                if (DisplayOption == ControlDisplayStyles.ProgrammerTimes)
                {
                    this.ContextExecutor.BeginFireEvent("FixtureChannelGrid.ControlTimeSelected");
                }
                else if (DisplayOption == ControlDisplayStyles.Levels)
                {
                    this.ContextExecutor.BeginFireEvent("FixtureChannelGrid.ControlsSelected");
                }
            }
        }

        protected override void OnCellSelection(DataGridRowHeader currentRowHeader, DataGridCell cell, int subCellIndex)
        {
            // Sub-cell 1 (B) clears the selection only while delay time is active. A cell outside
            // a row-header drag (A) clears it only while delay time is not active. Both clear only
            // outside the Selected view. For example, in Programmer view with delay active, B
            // clears and A does not.
            if (subCellIndex == 1)
            {
                if (this.CurrentViewSource != DataSourceView.Selected && DelayTimeActive)
                {
                    this.ContextExecutor.BeginFireEvent("FixtureChannelGrid.ClearSelection");
                }
                this.ContextExecutor.BeginFireEvent("FixtureChannelGrid.CellBSelected");
            }
            else if (currentRowHeader == null)
            {
                if (this.CurrentViewSource != DataSourceView.Selected && !DelayTimeActive)
                {
                    this.ContextExecutor.BeginFireEvent("FixtureChannelGrid.ClearSelection");
                }
                this.ContextExecutor.BeginFireEvent("FixtureChannelGrid.CellASelected");
            }
        }

        public override void Dispose()
        {
            // Stopping the static timer and resetting the static Allowed flag affects every
            // instance, not just this one.
            timer.Stop();
            timer.Tick -= RunTimer;
            ControlViewModelBase.Allowed = false;
            base.Dispose();

            if (this.FixtureDataSource != null)
            {
                this.FixtureDataSource.Dispose();
                // Setting the data source to null through the property also unsubscribes its event
                // handlers.
                this.FixtureDataSource = null;
            }
        }

        /// <summary>
        /// Turning highlight off only resets Allowed; the timer keeps ticking until RunTimer sees
        /// that flag and stops.
        /// </summary>
        private void HighlightsChanged()
        {
            if (Highlight)
            {
                ControlViewModelBase.Allowed = true;
                timer.Start();
            }
            else
            {
                ControlViewModelBase.Allowed = false;
            }
        }

        private bool highlight;
        public bool Highlight
        {
            get { return highlight; }
            set
            {
                if (highlight != value)
                {
                    highlight = value;
                    HighlightsChanged();
                }
            }
        }

        private static void RunTimer(object sender, EventArgs e)
        {
            // A snapshot of the keys is taken because entries are removed inside the loop. For
            // example, at tick count 1200, an entry stamped 600 is 600 ms old and is cleared,
            // while one stamped 900 is only 300 ms old and stays.
            foreach (ControlViewModelBase cvm in new List<ControlViewModelBase>(ControlViewModelBase.ControlUpdateTime.Keys))
            {
                if ((Environment.TickCount - ControlViewModelBase.ControlUpdateTime[cvm]) >= 500)
                {
                    cvm.ControlChanged = false;
                    ControlViewModelBase.ControlUpdateTime.Remove(cvm);
                }
            }

            // The check comes after the clearing pass, so the last flags are still cleared before
            // the timer stops.
            if (!ControlViewModelBase.Allowed)
            {
                timer.Stop();
            }
        }

        private FixtureDataSource fixtureDataSource;

        /// <summary>
        /// The setter moves both event subscriptions from the old source to the new one, so only
        /// the current source can trigger a refill or filter sync.
        /// </summary>
        private FixtureDataSource FixtureDataSource
        {
            get { return this.fixtureDataSource; }
            set
            {
                if (value != this.fixtureDataSource)
                {
                    if (this.fixtureDataSource != null)
                    {
                        this.fixtureDataSource.FixtureHandlesUpdated -= FixtureDataSource_FixtureHandlesUpdated;
                        this.fixtureDataSource.FixtureTypesUpdated -= FixtureDataSource_FixtureTypesUpdated;
                    }

                    this.fixtureDataSource = value;

                    if (this.fixtureDataSource != null)
                    {
                        this.fixtureDataSource.FixtureHandlesUpdated += FixtureDataSource_FixtureHandlesUpdated;
                        this.fixtureDataSource.FixtureTypesUpdated += FixtureDataSource_FixtureTypesUpdated;
                    }
                }
            }
        }

        private void FixtureDataSource_FixtureHandlesUpdated(object sender, EventArgs e)
        {
            this.FillAsync();
        }

        private void FixtureDataSource_FixtureTypesUpdated(object sender, EventArgs e)
        {
            // The models are copied with ToList and handed to the dispatcher, so the sync runs on
            // the UI thread against that snapshot.
            Dispatcher.BeginInvoke(new Action<List<AcwFixtureModelInformation>>(this.SyncFixtureTypeFilters), this.FixtureDataSource.FixtureModels.ToList());
        }

        protected override IEnumerable<IControlStateInfo> PrepareFixturesForDisplay()
        {
            // Effect controls are prepared only in Effects mode with pixel-map effects present.
            // Otherwise they are set to null, so SetFixtureViewModelData clears each model's
            // effect controls.
            if(this.DisplayOption == ControlDisplayStyles.Effects && this.PixelMapEffects != null)
            {
                IEnumerable<int> liveEffectIds = this.PixelMapEffects.GetLiveEffectIds();
                this.PrepareEffectFixtureControls(liveEffectIds);
            }
            else
            {
                this.PreparedEffectFixtureControls = null;
            }

            // Fixture ids are set on the view models before the unique controls of the same
            // handles are returned.
            this.FixtureViewModels.FixtureIds = this.FixtureDataSource.FixtureHandles.Select(h => h.FixtureId);

            return this.Fixtures.GetAllUniqueControls(this.FixtureDataSource.FixtureHandles).Cast<IControlStateInfo>();
        }

        public ObservableCollection<PatchDisplay.FixtureTypeViewModel> FixtureTypeFilters
        {
            get { return (ObservableCollection<PatchDisplay.FixtureTypeViewModel>)GetValue(FixtureTypeFiltersProperty); }
            set { SetValue(FixtureTypeFiltersProperty, value); }
        }

        public static readonly DependencyProperty FixtureTypeFiltersProperty = DependencyProperty.Register("FixtureTypeFilters", typeof(ObservableCollection<PatchDisplay.FixtureTypeViewModel>), typeof(FixturesChannelGrid), new PropertyMetadata(null));

        protected void SyncFixtureTypeFilters(List<AcwFixtureModelInformation> fixtureModels)
        {
            // Each synced model is given the patch as its colour provider and its model info.
            this.FixtureTypeFilters.SyncModels(fixtureModels, (info, model) =>
            {
                model.ColourProvider = this.Fixtures.Patch;
                model.Info = info;
            });
        }

        protected override FixtureViewModelBase CreateFixtureViewModel()
        {
            // Each new view model gets this grid's controllers and its current time code display
            // mode.
            return new FixtureViewModel()
            {
                FixtureController = this.Fixtures,
                IconController = this.IconController,
                ShapeController = this.Shapes,
                TimeCodeDisplayMode = this.TimeCodeDisplayMode
            };
        }

        protected override void SetFixtureViewModelData(FixtureViewModelBase model, FixtureHandle fixture)
        {
            // The effect controls are applied or cleared before the base class fills in the rest
            // of the model.
            if (fixture != null && this.PreparedEffectFixtureControls != null && this.PreparedEffectFixtureControls.TryGetValue(fixture.FixtureId, out HashSet<int> effectControls))
            {
                model.SetEffectControls(effectControls);
            }
            else
            {
                model.ClearEffectControls();
            }

            base.SetFixtureViewModelData(model, fixture);
        }

        protected override void OnSelectedFixtureTypeIdChanged(DependencyPropertyChangedEventArgs args)
        {
            // The choice is written back to the layout properties and passed to the data source,
            // which does the filtering.
            this.Properties["SelectedFixtureTypeFilter"].Value = this.SelectedFixtureTypeId;
            this.FixtureDataSource.SelectedFixtureTypeId = this.SelectedFixtureTypeId;
        }
    }
}
