/*
 * Keeps the editor's fixture selection and the selections derived from it. FullSelection holds
 * every selected fixture handle and carries a chain of filters: direction, pattern, restricted
 * population and active. A control-handle selection is narrowed to the pattern-filtered fixtures,
 * and a separate selection holds the master fixture of every selected handle. Most editing methods
 * first take a restore point and then change FullSelection. Its Changed event runs
 * OnSelectionChanged, which updates Empty, keeps the masters in step, raises events and clears the
 * pattern. Preview methods wrap a change in PreviewBeginSelect and PreviewShow and take no restore
 * point.
 */
namespace Weltezo.Titan.Controllers
{
    using Acw;
    using Acw.Titan;
    using General.ExceptionHandling;
    using General.Utilities;
    using Handles;
    using Handles.Custom;
    using Info;
    using Menus;
    using PixelMapper.Info.Direction;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Titan.Controllers.Editor.Selection;
    using CommandParser;
    using HandleSelection;
    using Titan.Controllers.Undo;

    /// <summary>
    /// Acts as a selection-controller client, selection editor and undo controller. Undo data comes
    /// from SaveSelectionData and is applied back through SetSelection.
    /// </summary>
    public abstract class SelectionEditorBase : EditorItem, ISelectionControllerClient, ISelectionEditor, IUndoController
    {
        /// <summary>
        /// Handle controller from the constructor. SelectFixtures uses it to map group indices to
        /// handles, and SaveSelectionData uses it to build snapshot selections.
        /// </summary>
        private readonly HandleController handles;
        /// <summary>
        /// May be null. CreateRestorePoint then records nothing, and RequiresHistorySnapshots
        /// returns false.
        /// </summary>
        protected readonly HistoryController history;

        /// <summary>
        /// Set by FullSelection's StartNewClear event. OnSelectionChanged reads it once, rebuilds
        /// the masters from the whole selection and resets it to false.
        /// </summary>
        private bool clearSuperFixturesForStartNew;

        /// <summary>
        /// Filters selectedControls against PatternFilteredSelection. SelectedControls returns this
        /// filtered view, while FullSelectedControls returns the unfiltered source.
        /// </summary>
        private PatternFilteredControlHandleSelection patternSelectedControls;

        private bool disposed;

        /// <summary>
        /// Prefix for the provider registration and for the "&lt;root&gt;.FixtureSelectionChanged"
        /// event that OnSelectionChanged fires.
        /// </summary>
        private string rootNamespace = string.Empty;

        /// <summary>
        /// Menu-visible backing value for Empty. It starts true because a new editor has nothing
        /// selected.
        /// </summary>
        [MenuProperty("Empty")]
        protected readonly MenuProperty<bool> selectionEmpty = new MenuProperty<bool>(true);
        /// <summary>
        /// Menu-visible copy of FullSelection's context handle. OnContextFixtureChanged writes it
        /// with Owner credentials, and writes by other authors are pushed back into FullSelection
        /// by ContextFixtureHandle_ValueChanged.
        /// </summary>
        [MenuProperty("ContextFixtureHandle")]
        protected readonly MenuProperty<FixtureHandle> contextFixtureHandle = new MenuProperty<FixtureHandle>(null);
        /// <summary>
        /// Unfiltered control-handle selection. ControlSelection exposes it, and ToggleControl and
        /// SetSelectedControl change it.
        /// </summary>
        private HandleSelection<FixtureControlHandle> selectedControls = new HandleSelection<FixtureControlHandle>();
        /// <summary>
        /// Holds the master of each handle added to FullSelection, or the handle itself when it has
        /// no SuperId. OnSelectionChanged maintains it, and the cell-selection methods refill it
        /// after they remove masters from FullSelection.
        /// </summary>
        private TitanHandleSelection<FixtureHandle, int> superFixturesSelection = new TitanHandleSelection<FixtureHandle, int>();

        /// <summary>
        /// The pieces are wired in a fixed order. The filters are added to FullSelection as
        /// direction, pattern, available population and active. The pattern selection is built
        /// before the control filter that reads from it. The event handlers are attached before
        /// Reset runs, so change events raised by its clears reach OnSelectionChanged.
        /// </summary>
        public SelectionEditorBase(string rootNamespace, HandleController handles, FixtureController fixtures, HistoryController history)
            : base(fixtures)
        {
            this.rootNamespace = rootNamespace;
            this.handles = handles;
            this.history = history;

            // The full selection is built over the shared handle controller, and every filter
            // below is attached to it.
            this.FullSelection = new PanelHandleSelection<FixtureHandle>(handles);
            this.DirectionFilteredSelection = new DirectionSelectionFilter<FixtureHandle>();
            this.FullSelection.Filters.Add(DirectionFilteredSelection);

            // The pattern selection reads FullSelection as its source, gets the history controller
            // and is also registered as one of FullSelection's filters.
            this.PatternFilteredSelection = new PatternFilteredHandleSelection<FixtureHandle>
                {
                    Source = this.FullSelection,
                    History = history
                };

            this.FullSelection.Filters.Add(this.PatternFilteredSelection);

            // Menu interface that drives PatternFilteredSelection. RegisterInterfaces registers
            // it, and Dispose disposes it.
            this.PatternSelectInterface = new PatternSelectMenuInterface<FixtureHandle>()
            {
                PatternSelection = this.PatternFilteredSelection
            };

            // Ties control selection to the pattern-filtered fixtures. This is why
            // SetSelectionPattern must call RefreshPatternSelect after it changes the pattern.
            this.patternSelectedControls = new PatternFilteredControlHandleSelection()
            {
                Source = this.selectedControls,
                Fixtures = this.PatternFilteredSelection,
            };

            this.selectedControls.Filters.Add(this.patternSelectedControls);
            // Population filter over FullSelection. SetRestrictedSelection fills its Population,
            // and ClearRestrictedSelection sets it to null.
            this.AvailableFixturesFilter = new RestrictedPopulationFilter<FixtureHandle>()
            {
                Source = this.FullSelection,
            };

            this.FullSelection.Filters.Add(this.AvailableFixturesFilter);

            // Starts inactive. The Active property switches it.
            this.ActiveFilter = new ActiveSelectionFilter<FixtureHandle>()
            {
                Active = false,
                Source = this.FullSelection,
            };

            this.FullSelection.Filters.Add(this.ActiveFilter);


            // The context handle feeds OnContextFixtureChanged. Changed feeds OnSelectionChanged,
            // and StartNewClear raises the flag that makes the next change rebuild the masters.
            this.FullSelection.ContextHandleChanged += this.FullSelection_ContextHandleChanged;
            this.FullSelection.Changed += this.FullSelection_Changed;
            FullSelection.StartNewClear += FullSelection_StartNewClear;

            // A deleted fixture is removed from FullSelection here. Masters are removed only
            // through the removal handling in OnSelectionChanged.
            this.Fixtures.FixtureDeleted += this.Fixtures_FixtureDeleted;

            // Super fixture selection can be active, but isn't by default..'
            var superFixtureFilter = new ActiveSelectionFilter<FixtureHandle>()
            {
                Active = false,
                Source = this.superFixturesSelection,
            };

            this.superFixturesSelection.Filters.Add(superFixtureFilter);


            // Registration runs before Reset so the provider and event name exist before any
            // change event is fired.
            RegisterInterfaces();
            Reset();
        }

        /// <summary>
        /// Only records the request. The clear itself happens in the next OnSelectionChanged call.
        /// </summary>
        private void FullSelection_StartNewClear(object sender, EventArgs e)
        {
            clearSuperFixturesForStartNew = true;
        }

        /// <summary>
        /// Registers this editor and the pattern interface under rootNamespace, and declares the
        /// event name that OnSelectionChanged fires.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this, rootNamespace);
            this.PatternSelectInterface.RegisterInterfaces(rootNamespace);

            Provider.RegisterEvent(rootNamespace + ".FixtureSelectionChanged");
        }

        /// <summary>
        /// Intentionally empty hook. Reset calls it after clearing the selection.
        /// </summary>
        protected override void RefreshProperties()
        {

        }

        public string GetRootNamespace()
        {
            return rootNamespace;
        }

        /// <summary>
        /// Gets the whole selection
        /// </summary>
        public PanelHandleSelection<FixtureHandle> FullSelection { get; protected set; }

        public DirectionSelectionFilter<FixtureHandle> DirectionFilteredSelection { get; protected set; }

        /// <summary>
        /// Gets the filtered selection
        /// </summary>
        public PatternFilteredHandleSelection<FixtureHandle> PatternFilteredSelection { get; protected set; }

        /// <summary>
        /// Gets the pattern select interface
        /// </summary>
        protected PatternSelectMenuInterface<FixtureHandle> PatternSelectInterface { get; set; }

        /// <summary>
        /// Gets the active filter
        /// </summary>
        protected ActiveSelectionFilter<FixtureHandle> ActiveFilter { get; set; }

        /// <summary>
        /// Gets the restircted selection filter.
        /// </summary>
        protected RestrictedPopulationFilter<FixtureHandle> AvailableFixturesFilter { get; set; }

        /// <summary>
        /// Gets all the selected fixtures.
        /// </summary>
        public List<FixtureHandle> AllSelectedFixtures
        {
            get
            {
                // Returns a new list of every fixture in FullSelection, ignoring the pattern.
                // Callers can change the list without touching the selection.
                return new List<FixtureHandle>(this.FullSelection);
            }
        }

        /// <summary>
        /// Select a Fixture.
        /// </summary>
        public void AddSelectFixture(FixtureHandle fixtureHandle)
        {
            // The one-argument form always takes a restore point first.
            this.AddSelectFixture(fixtureHandle, true);
        }

        /// <summary>
        /// Select a Fixture.
        /// </summary>
        /// <param name="fixtureHandle">
        /// The fixture Handle.
        /// </param>
        public void AddSelectFixture(FixtureHandle fixtureHandle, bool createRestore)
        {
            // ToggleControl passes false because it has already taken its own restore point.
            if (createRestore)
            {
                this.CreateRestorePoint();
            }

            // Adds the handle rather than toggling it.
            this.FullSelection.Add(fixtureHandle);
        }

        /// <summary>
        /// Sets the selection to a new set of fixture handles.
        /// </summary>
        /// <param name="newSelection">
        /// The new selection.
        /// </param>
        [MenuAction("SetNewSelection", typeof(FixtureHandleRangeHandler))]
        public void SetNewSelection(IEnumerable<FixtureHandle> newSelection)
        {
            // Replaces the selection without a restore point. Callers that need undo must take one
            // first.
            this.FullSelection.Set(newSelection);
        }

        [MenuAction("SetNewHandleSelection", typeof(HandleRangeHandler))]
        public void SetNewSelection(IEnumerable<Handle> newSelection)
        {
            // Cast is enumerated inside Set. A handle that is not a FixtureHandle throws
            // InvalidCastException at that point.
            this.SetNewSelection(newSelection.Cast<FixtureHandle>());
        }

        /// <summary>
        /// Preview variant: the selection is replaced between PreviewBeginSelect and PreviewShow,
        /// and no restore point is taken.
        /// </summary>
        [MenuAction("PreviewSetNewHandleSelection", typeof(HandleRangeHandler))]
        public void PreviewSetNewSelection(IEnumerable<Handle> newSelection)
        {
            PreviewBeginSelect();
            this.FullSelection.Set(newSelection.Cast<FixtureHandle>());
            PreviewShow();
        }

        /// <summary>
        /// Throws an error if no fixtures are selected
        /// </summary>
        [MenuAction("ValidateFixturesSelected", typeof(VoidHandler))]
        public void ValidateFixturesSelected()
        {
            // Checks FullSelection, so fixtures hidden by the pattern still count as selected.
            if (this.FullSelection.Count == 0)
            {
                throw new ObvolinMenuErrorReportException("No fixtures have been selected. Please select some fixtures.");
            }
        }

        /// <summary>
        /// Select a Group of Fixtures.
        /// </summary>
        [MenuAction("SelectFixtures", typeof(MenuMultiSelectHandler))]
        public virtual void SelectFixtures(
                    string group, 
                    List<int> handleIndexList)
        {
            // Forwards with a null transaction token, so the history's restore point is not tied
            // to a transaction.
            SelectFixtures(group, handleIndexList, null);
        }

        /// <summary>
        /// Each index is resolved on the group's current page, and anything that is not a
        /// FixtureHandle is dropped. If nothing resolves, the method returns before any restore
        /// point or toggle. Toggle still receives the raw group and index list, so for indices [3,
        /// 5] where only 3 resolves, both 3 and 5 are passed on.
        /// </summary>
        public void SelectFixtures(string group, List<int> handleIndexList, AcwTransactionToken token)
        {
            IEnumerable<FixtureHandle> handlesToSelect =
                from i in handleIndexList select this.Handles.GetHandle(@group, this.Handles[@group].Page, i) as FixtureHandle into p where p != null select p;
            if (!handlesToSelect.Any())
            {
                return;
            }

            this.CreateRestorePoint(token);

            this.FullSelection.Toggle(group, handleIndexList);

            // A committed selection ends any preview state in both the full and master selections.
            this.PreviewClear();
        }

        [MenuAction("PreviewSelectFixtures", typeof(MenuMultiSelectHandler))]
        public void PreviewSelectFixtures(string group, List<int> handleIndexList)
        {
            // The finally block makes sure PreviewShow runs even when Toggle throws, so both
            // selections leave preview mode.
            PreviewBeginSelect();

            try
            {
                this.FullSelection.Toggle(group, handleIndexList);
            }
            finally
            {
                PreviewShow();
            }
        }

        public void SelectFixtures(IEnumerable<FixtureHandle> handleList)
        {
            this.CreateRestorePoint();
            // A handle that implements IUnfoldHandle is replaced by its SourceHandle, so toggling
            // an unfolded view toggles the underlying fixture.
            this.FullSelection.Toggle(from handle in handleList select handle is IUnfoldHandle ? (FixtureHandle)((IUnfoldHandle)handle).SourceHandle : handle);

            PreviewClear();
        }

        public void PreviewSelectFixtures(IEnumerable<FixtureHandle> handleList)
        {
            PreviewBeginSelect();
            try
            {
                // Same unfold mapping as SelectFixtures. It runs inside preview brackets, and
                // PreviewShow is kept in finally.
                this.FullSelection.Toggle(from handle in handleList select handle is IUnfoldHandle ? (FixtureHandle) ((IUnfoldHandle) handle).SourceHandle : handle);
            } finally
            {
                PreviewShow();
            }
        }

        /// <summary>
        /// Method called from the interface to select Fixtures by Id
        /// </summary>
        /// <param name="titanIds">
        /// List of id's to select.
        /// </param>
        [MenuAction("SelectFixturesWithTitanIds", "Select Fixtures")]
        public void SelectFixturesWithTitanIds(IEnumerable<int> titanIds)
        {
            this.CreateRestorePoint();
            this.FullSelection.Toggle(this.Fixtures.GetFixtureHandles(titanIds));
        }

        /// <summary>
        /// Method called from the interface to select Fixtures by Id
        /// </summary>
        /// <param name="titanIds">
        /// List of id's to select.
        /// </param>
        /// <param name="pattern">
        /// The pattern.
        /// </param>
        public void SelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern, bool createRestorePoint = true)
        {
            if (createRestorePoint)
            {
            this.CreateRestorePoint();
            }

            this.FullSelection.Toggle(pattern.GetFilteredEnumerable(this.Fixtures.GetFixtureHandles(titanIds), null));
        }

        /// <summary>
        /// Each location is paired with its handle and takes its X and Y as order values. Locations
        /// whose id has no handle are dropped. The pairs are ordered by X before the pattern
        /// filters them, so for X values 5, 1, 3 the toggle sees the handles in the order 1, 3, 5.
        /// </summary>
        public void SelectFixturesWithTitanIds(IEnumerable<AcwFixtureLocation> fixtures, SelectionPattern pattern)
        {
            CreateRestorePoint();

            this.FullSelection.Toggle(
                pattern.GetFilteredEnumerable(
                    fixtures.Select(f => new HandleOrderPair<FixtureHandle>(this.Fixtures.GetFixtureHandle(f.Id))
                                               {
                                                  OrderX = f.XPosition,
                                                  OrderY = f.YPosition
                                               })
                            .Where(op => op.Handle != null)
                            .OrderBy(op => op.OrderX),
                    null)
                );
        }

        /// <summary>
        /// Adds rather than toggles, passing false as Add's second argument like the other id-based
        /// adds.
        /// </summary>
        public void AddSelectFixturesWithTitanIds(IEnumerable<int> titanIds)
        {
            CreateRestorePoint();
            this.FullSelection.Add(this.Fixtures.GetFixtureHandles(titanIds), false);
        }

        public void AddSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern)
        {
            AddSelectFixturesWithTitanIds(titanIds, pattern, true);
        }

        /// <summary>
        /// Pattern-filtered add. The restore point can be skipped when the caller has already taken
        /// one.
        /// </summary>
        public void AddSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern, bool createRestorePoint)
        {
            if (createRestorePoint)
            {
            this.CreateRestorePoint();
            }
            this.FullSelection.Add(pattern.GetFilteredEnumerable(this.Fixtures.GetFixtureHandles(titanIds), null), false);
        }

        /// <summary>
        /// Locations are sorted with YXComparer before they are paired. Each pair also carries the
        /// cell scale and angle. Unlike the other adds, true is passed as Add's second argument.
        /// </summary>
        public void AddSelectFixturesWithTitanIds(IEnumerable<AcwFixtureLocation> fixtures, SelectionPattern pattern)
        {
            this.CreateRestorePoint();
            this.FullSelection.Add(
                pattern.GetFilteredEnumerable(
                    fixtures
                    .OrderBy(op => op, AcwFixtureLocation.YXComparer.Instance)
                    .Select(f =>
                            new HandleOrderPair<FixtureHandle>(this.Fixtures.GetFixtureHandle(f.Id))
                            {
                                OrderX = f.XPosition,
                                OrderY = f.YPosition,
                                Scale = f.SubLocationScale,
                                Angle = f.Angle
                            })
                            .Where(op => op.Handle != null),
                    null),
                    true);
            
        }

        /// <summary>
        /// Removes the resolved handles. Ids that are not selected are simply passed to Remove.
        /// </summary>
        public void DeSelectFixturesWithTitanIds(IEnumerable<int> titanIds)
        {
            this.CreateRestorePoint();
            this.FullSelection.Remove(this.Fixtures.GetFixtureHandles(titanIds));
        }

        /// <summary>
        /// Only the handles the pattern lets through are removed, and the rest stay selected.
        /// </summary>
        public void DeSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern)
        {

            this.CreateRestorePoint();
            this.FullSelection.Remove(pattern.GetFilteredEnumerable(this.Fixtures.GetFixtureHandles(titanIds), null));

        }

        /// <summary>
        /// Gets a list of all selected controls
        /// </summary>
        public IEnumerable<FixtureControlHandle> SelectedControls 
        {
            get
            {
                return this.patternSelectedControls;
            }
        }

        /// <summary>
        /// Unfiltered control selection, including controls of fixtures that the pattern hides.
        /// </summary>
        public IEnumerable<FixtureControlHandle> FullSelectedControls
        {
            get
            {
                return this.selectedControls;
            }
        }

        /// <summary>
        /// Gets the current control
        /// </summary>
        protected int SelectedControl { get; set; }

        /// <summary>
        /// Gets the control Group for a multi fixture
        /// </summary>
        protected AcwRecordMask SelectedGroup { get; set; }

        /// <summary>
        /// Gets a value indicating whether no controls are currently selected
        /// </summary>
        public bool SelectedControlsEmpty
        {
            // Counts the unfiltered control selection, so controls hidden by the pattern still
            // make it non-empty.
            get { return this.ControlSelection.Count == 0; }
        }

        /// <summary>
        /// Gets the current selected control.
        /// </summary>
        public FixtureControlHandle ContextControl
        {
            get { return this.ControlSelection.ContextHandle; }
        }

        protected HandleSelection<FixtureControlHandle> ControlSelection => selectedControls;

        /// <summary>
        /// Subscriptions are passed straight to the control selection's ContextHandleChanged, so no
        /// handler list is kept here.
        /// </summary>
        public event EventHandler ContextControlChanged
        {
            add { this.ControlSelection.ContextHandleChanged += value; }
            remove { this.ControlSelection.ContextHandleChanged -= value; }
        }

        /// <summary>
        /// Handles the addition / subtraction and preview pressed states of a control handle.
        /// </summary>
        /// <param name="controlHandle">
        /// The context control.
        /// </param>
        public virtual bool ToggleControl(FixtureControlHandle controlHandle)
        {
            return ToggleControl(controlHandle, true);
        }

        /// <summary>
        /// Takes an optional restore point. It forgets SelectedControl when a different control is
        /// toggled and resets the group. When StartNewSelection is set it clears the controls, and
        /// Clear(false) also clears the fixtures, the masters and the pattern. The owning fixture
        /// is then added without a second restore point, and the result of toggling the control is
        /// returned. The fixture is added whether the control ends up on or off.
        /// </summary>
        public virtual bool ToggleControl(FixtureControlHandle controlHandle, bool createRestore)
        {
            if (createRestore)
            {
                this.CreateRestorePoint();
            }

            if (controlHandle.ControlId != this.SelectedControl)
            {
                this.SelectedControl = -1;
            }

            this.SelectedGroup = 0;

            if (this.StartNewSelection)
            {
                this.ControlSelection.Clear();

                this.Clear(false);
            }

            this.AddSelectFixture(this.Fixtures.GetFixtureHandle(controlHandle.FixtureId), false);

            return this.ControlSelection.Toggle(controlHandle);
        }

        /// <summary>
        /// Virtual lookup that may return null. SetSelectedControl skips null results.
        /// </summary>
        protected virtual FixtureControlHandle GetControlHandle(int fixtureId, int controlId)
        {
            return this.Fixtures.Controls.GetHandle(fixtureId, controlId);
        }

        /// <summary>
        /// True only while SetSelectedControl runs. The finally block resets it even when that
        /// method throws.
        /// </summary>
        protected bool SettingControlFilter { get; set; }

        /// <summary>
        /// Unlike ToggleControl, the default here takes no restore point.
        /// </summary>
        public virtual void SetSelectedControl(int controlId)
        {
            SetSelectedControl(controlId, false);
        }

        /// <summary>
        /// Sets the current control according to the controlId
        /// </summary>
        public virtual void SetSelectedControl(int controlId, bool createRestore)
        {
            if (createRestore)
            {
                this.CreateRestorePoint();
            }

            try
            {
                this.SettingControlFilter = true;
                this.SelectedGroup = 0;
                this.SelectedControl = controlId;

                IEnumerable<FixtureHandle> handleToUse = null;
                var setNewSelection = false;
                if (this.FullSelection.Count > 0)
                {
                    handleToUse = new List<FixtureHandle>(this.FullSelection);
                }
                else
                {
                    setNewSelection = true;
                    // Null when no restriction is set. An empty but non-null population still
                    // reaches the branch below and sets both selections to empty.
                    handleToUse = RestrictedSelection;
                }

                if (handleToUse != null)
                {
                    var controlHandles = new UniqueList<FixtureControlHandle>();
                    foreach (var fixtureHandle in handleToUse)
                    {
                        var controlHandle = GetControlHandle(fixtureHandle.FixtureId, controlId);
                        if (controlHandle != null)
                        {
                            controlHandles.Add(controlHandle);
                        }
                    }

                    if (setNewSelection)
                    {
                        // This runs before ControlSelection.Set, so the owning fixtures are
                        // selected by the time the controls are.
                        SetNewSelection(handleToUse);
                    }
                    ControlSelection.Set(controlHandles);
                }
                else
                {
                    // With nothing selected and no restriction, both the fixture and control
                    // selections are emptied.
                    this.FullSelection.Clear();
                    this.ControlSelection.Clear();
                }
            }
            finally
            {
                SettingControlFilter = false;
            }
        }

        /// <summary>
        /// Forwards subscriptions to the master selection's context-handle event.
        /// </summary>
        public event EventHandler ContextMasterFixtureChanged
        {
            add
            {
                superFixturesSelection.ContextHandleChanged += value;
            }
            remove
            {
                superFixturesSelection.ContextHandleChanged -= value;
            }
        }

        public void SelectMasters()
        {
            // ToList takes a fixed copy of the masters before SetNewSelection triggers
            // OnSelectionChanged, which adds to and removes from superFixturesSelection.
            SetNewSelection(superFixturesSelection.ToList());
        }

        public IEnumerable<FixtureHandle> SuperFixtureHandles => superFixturesSelection;

        /// <summary>
        /// Select Cell down an entire Multi Part Fixture
        /// </summary>
        /// <param name="cellUserNumbers">
        /// The cell to select
        /// </param>
        public void SelectMultipleCells(IEnumerable<int> cellUserNumbers)
        {
            this.CreateRestorePoint();

            List<FixtureHandle> cachedSuperFixtures = SuperFixtureHandles.ToList();
            List<FixtureHandle> cachedFilteredSuperFixtures = (from handle in SuperFixtureHandles
                                                               where PatternFilteredSelection.Contains(handle) ||
                                                                        handle.Info.FixtureInfo.Cells.Keys.Any(cell => PatternFilteredSelection.Contains(Fixtures.GetFixtureHandle(cell)))
                                                               select handle
                                                              ).ToList();

            this.FullSelection.Remove(this.superFixturesSelection);

            // false is the flag that SelectAllCells passes as retainNoCellMasters.
            this.FullSelection.Toggle(this.Fixtures.GetFixtureHandles(this.Fixtures.GetFixtureSubfixtures(cachedFilteredSuperFixtures, new HashSet<int>(cellUserNumbers), false)));
            this.superFixturesSelection.Add(cachedSuperFixtures, false);
        }

        /// <summary>
        /// Wraps the single number in a one-element range.
        /// </summary>
        public void SelectCells(int cellUserNumber)
        {
            var cells = FixtureRange.Single(cellUserNumber);
            SelectCells(cells);
        }

        /// <summary>
        /// Unlike SelectMultipleCells, this uses every cached master without pattern filtering.
        /// </summary>
        private void SelectCells(FixtureRange<int> cellRange)
        {
            this.CreateRestorePoint();

            List<FixtureHandle> cachedSuperFixtures = this.SuperFixtureHandles.ToList();

            this.FullSelection.Remove(this.superFixturesSelection);

            this.FullSelection.Toggle(this.Fixtures.GetFixtureHandles(this.Fixtures.GetFixtureSubfixtures(cachedSuperFixtures, cellRange, false)));
            this.superFixturesSelection.Add(cachedSuperFixtures, false);
        }

        /// <summary>
        /// Adds every cell of the relevant masters, each ordered by its cell position. It adds
        /// rather than toggles and passes retainNoCellMasters through to the sub-fixture lookup.
        /// </summary>
        public void SelectAllCells(bool retainNoCellMasters)
        {
            // Set to true to always sum fixture offsets, invert to retain original position
            var sumCellPositionWithFixture = true;

            this.CreateRestorePoint();

            List<FixtureHandle> cachedSuperFixtures = this.SuperFixtureHandles.ToList();
            
            List<FixtureHandle> cachedFilteredSuperFixtures = (from handle in SuperFixtureHandles
                                                                where PatternFilteredSelection.Contains(handle) ||
                                                                         handle.Info.FixtureInfo.Cells.Keys.Any(cell => PatternFilteredSelection.Contains(Fixtures.GetFixtureHandle(cell)))
                                                               select handle
                                                              ).ToList();

            var newSelection = new List<HandleOrderPair<FixtureHandle>>();

            // The cells are grouped by SuperId, so each group's key is the FixtureId of one cached
            // master.
            foreach (IGrouping<int, FixtureHandle> cellGrouping in this.Fixtures.GetFixtureHandles(this.Fixtures.GetFixtureSubfixtures(cachedFilteredSuperFixtures, FixtureRange.All<int>(), retainNoCellMasters)).GroupBy(item => item.Info.SuperId))
            {
                // First requires the group's master to be among cachedFilteredSuperFixtures.
                var superFixture = cachedFilteredSuperFixtures.Where(item => item.FixtureId == cellGrouping.Key).First();
                foreach (var handle in cellGrouping)
                {
                    AcwFixtureLocation cellLocation;
                   
                    // A handle with no entry in its master's Cells dictionary is skipped and not
                    // added.
                    if (superFixture.Info.FixtureInfo.Cells.TryGetValue(handle.FixtureId, out cellLocation))
                    {
                        var orderPair = new HandleOrderPair<FixtureHandle>(handle)
                            {
                                OrderX = cellLocation.XPosition,
                                OrderY = cellLocation.YPosition
                            };
                        // A positive master order value is added to the cell's position. For a
                        // master at (10, 0) and a cell at (2, 3), the result is (12, 3), because Y
                        // is not offset when the master's Y is 0.
                        if (sumCellPositionWithFixture)
                        {
                            // This reads the master's order pair while the master is still in
                            // FullSelection. The masters are removed only after the loop.
                            var superFixtureOrderPair = this.FullSelection.GetHandleOrderPair(superFixture);
                            if (superFixtureOrderPair.OrderX > 0)
                            {
                                orderPair.OrderX += superFixtureOrderPair.OrderX;
                            }

                            if (superFixtureOrderPair.OrderY > 0)
                            {
                                orderPair.OrderY += superFixtureOrderPair.OrderY;
                            }
                        }

                        newSelection.Add(orderPair);
                    }
                }
            }

            this.FullSelection.Remove(this.superFixturesSelection);
            
            // The cells are added only after the masters have been removed, and the masters'
            // selection is restored afterwards.
            this.FullSelection.Add(newSelection, false);

            this.superFixturesSelection.Add(cachedSuperFixtures, false);
        }

        /// <summary>
        /// Empties the master selection. Reset and the start-new handling in OnSelectionChanged
        /// call it.
        /// </summary>
        private void ClearSuperFixtureSelection()
        {
            
            this.superFixturesSelection.Clear();
        }

        /// <summary>
        /// Chooses how CreateRestorePoint records undo: by a custom action when true, or by a
        /// history snapshot when false. RequiresHistorySnapshots reports the same choice.
        /// </summary>
        public bool DoUndoWithActions
        {
            get;
            set;
        }

        /// <summary>
        /// Records nothing while the selection sends commands to preview, or when there is no
        /// history. In action mode the current selection is captured now and restored later through
        /// Undo. Otherwise a fixture-selection restore point is requested from the history with the
        /// optional token.
        /// </summary>
        private void CreateRestorePoint(AcwTransactionToken token = null)
        {
            if (!FullSelection.SendSelectionCommandsToPreview && history != null)
            {
                if (DoUndoWithActions)
                {
                    var oldSelection = this.SaveSelectionData();
                    history.AddCustomUndoAction(() => this.Undo(oldSelection));
                }
                else
                {
                    this.history.CreateRestorePoint(AcwRestoreType.RestoreTypeFixtureSelection, token);
                }
            }
        }

        // Called when the full selection changes
        private void FullSelection_Changed(object sender, HandleSelectionChangedEventArgs<FixtureHandle> e)
        {
            this.OnSelectionChanged(
                e.AddedItems, 
                e.RemovedItems, 
                e.FilteredAddedItems, 
                e.FilteredRemovedItems,
                e.UpdateEditOrder);

            if (e.UpdateEditOrder)
            {
                this.UpdateEditFixturesOrder();
            }
        }

        /// <summary>
        /// Empty hook for editors that keep their own edit order. It is called only when the change
        /// event marks the edit order as changed.
        /// </summary>
        protected virtual void UpdateEditFixturesOrder()
        {
        }

        public event EventHandler<FixtureSelectionChangedEventArgs> SelectionChanged;

        // Called when the fixture selection changes
        protected virtual void OnSelectionChanged(
            ICollection<HandleOrderPair<FixtureHandle>> addedFixtures,
            ICollection<HandleOrderPair<FixtureHandle>> removedFixtures,
            ICollection<HandleOrderPair<FixtureHandle>> patternAddedFixtures,
            ICollection<HandleOrderPair<FixtureHandle>> patternRemovedFixtures,
            bool updateEditOrder)
        {
            this.Empty = this.FullSelection.Count == 0;
            var e = new FixtureSelectionChangedEventArgs();
            e.FullSelectionAddedFixtures = addedFixtures;
            e.FullSelectionRemovedFixtures = removedFixtures;
            e.PatternAddedFixtures = patternAddedFixtures;
            e.PatternRemovedFixtures = patternRemovedFixtures;
            e.EditOrderChanged = updateEditOrder;

            IEnumerable<FixtureHandle> addedHandles = addedFixtures.Select(p => p.Handle);

            // After a start-new clear, the masters are rebuilt from the whole current selection
            // plus the added handles. ToList fixes the added set before the union.
            if (clearSuperFixturesForStartNew)
            {
                ClearSuperFixtureSelection();

                addedHandles = FullSelection.Union(addedHandles.ToList());
                clearSuperFixturesForStartNew = false;
            }

            // Evaluated lazily inside Add. OrderCheck can return null for a missing master, and
            // those nulls are filtered out here.
            IEnumerable<FixtureHandle> superSelection = (from handle in (from handle in addedHandles select OrderCheck(handle))
                                          where handle != null
                                          select handle);
            
            this.superFixturesSelection.Add(superSelection, false);

            
            foreach (var op in removedFixtures)
            {
                var info = op.Handle.Info;
                if (info != null && info.FixtureInfo != null)
                {
                    FixtureHandle super;
                    FixtureStateInfo superInfo = null;
                    

                    // A handle with SuperId 0 is treated as its own master.
                    if (info.FixtureInfo.SuperId == 0)
                    {
                        super = op.Handle;
                        superInfo = info;
                    }
                    else
                    {
                        super = Fixtures.GetFixtureHandle(info.FixtureInfo.SuperId);
                        if (super != null)
                        {
                            superInfo = super.Info;
                        }
                    }

                    

                    // For a master 100 with cells 101 and 102 both selected, removing 101 keeps
                    // 100 because 102 is still selected. Removing 102 afterwards drops 100.
                    if (super != null && superInfo != null 
                        && !this.FullSelection.Contains(super)
                        && !superInfo.FixtureInfo.Cells.Keys.Any(cellId => this.FullSelection.Contains(this.Fixtures.GetFixtureHandle(cellId))))
                    {
                        this.superFixturesSelection.Remove(super);
                    }
                }
            }

            // Exceptions from SelectionChanged subscribers are not caught here, unlike in
            // OnContextFixtureChanged.
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, e);
            }

            // The menu-side event carries the same four collections as the args object, but not
            // the edit-order flag.
            Provider.FireEvent(rootNamespace + ".FixtureSelectionChanged",
                new ActionParameter("addedFixtures", addedFixtures),
                new ActionParameter("removedFixtures", removedFixtures),
                new ActionParameter("patternAddedFixtures", patternAddedFixtures),
                new ActionParameter("patternRemovedFixtures", patternRemovedFixtures));

            // Clear selection pattern (user must start new otherwise) if we've modified the selection
            if (addedFixtures.Count > 0 || removedFixtures.Count > 0)
            {
                // A change made only through the pattern leaves the pattern in place.
                this.PatternFilteredSelection.ClearPattern();
            }
        }

        /// <summary>
        /// True if no fixtures are selected
        /// </summary>
        public bool Empty
        {
            get
            {
                return this.selectionEmpty.Value;
            }

            protected set
            {
                this.selectionEmpty.Value = value;
            }
        }

        /// <summary>
        /// Gets the current selected fixture.
        /// </summary>
        public FixtureHandle ContextFixtureHandle
        {
            get { return this.contextFixtureHandle.Value; }
            set
            {
                this.FullSelection.SetContextHandle(value);
            }
        }

        /// <summary>
        /// Only writes by authors other than Owner are pushed into FullSelection. Owner writes come
        /// from OnContextFixtureChanged, and they are ignored so the update does not loop back.
        /// </summary>
        [MenuPropertyChanged("ContextFixtureHandle")]
        protected void ContextFixtureHandle_ValueChanged(object sender, EventArgs args)
        {
            var pargs = args as ActionParameterChangedEventArgs;
            if (pargs != null && pargs.Author != Menus.Property.MenuPropertyAuthorCredentials.Owner)
            {
                this.ContextFixtureHandle = pargs.NewValue as FixtureHandle;
            }
        }

        private void FullSelection_ContextHandleChanged(object sender, EventArgs e)
        {
            OnContextFixtureChanged();
        }

        public event EventHandler ContextFixtureChanged;

        /// <summary>
        /// Prefers the master selection's context handle and falls back to the fixture context when
        /// that is null.
        /// </summary>
        public FixtureHandle ContextMasterFixtureHandle
        {
            get
            {
                if (this.superFixturesSelection.ContextHandle != null)
                {
                    return this.superFixturesSelection.ContextHandle;
                }

                return this.ContextFixtureHandle;
            }
        }

        /// <summary>
        /// The property is written as Owner so ContextFixtureHandle_ValueChanged ignores the write.
        /// Subscriber exceptions are logged and swallowed, so they do not reach the caller that
        /// changed the context.
        /// </summary>
        protected virtual void OnContextFixtureChanged()
        {
            this.contextFixtureHandle.SetValue(this.FullSelection.ContextHandle, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner);
            try
            {
                if (this.ContextFixtureChanged != null)
                {
                    this.ContextFixtureChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Returns 0 when there is no context fixture.
        /// </summary>
        public int ContextFixtureId
        {
            get
            {
                if (this.ContextFixtureHandle != null)
                {
                    return this.ContextFixtureHandle.FixtureId;
                }

                return 0;
            }
        }

        /// <summary>
        /// Null means no restriction. SetSelectedControl uses this population when nothing is
        /// selected.
        /// </summary>
        public ICollection<FixtureHandle> RestrictedSelection
        {
            get
            {
                return this.AvailableFixturesFilter.Population;
            }
        }

        /// <summary>
        /// Setting Population to null lifts the restriction.
        /// </summary>
        [MenuAction("AllowAllFixtures")]
        public void ClearRestrictedSelection()
        {
            this.AvailableFixturesFilter.Population = null;
        }

        /// <summary>
        /// Ids are resolved through the fixture controller before the population is set.
        /// </summary>
        public void SetRestrictedSelection(IEnumerable<int> population)
        {
            this.AvailableFixturesFilter.Population = new UniqueList<FixtureHandle>(this.Fixtures.GetFixtureHandles(population));
        }

        public void SetRestrictedSelection(IEnumerable<FixtureHandle> population)
        {
            this.AvailableFixturesFilter.Population = new UniqueList<FixtureHandle>(population);
        }

        /// <summary>
        /// Cast throws InvalidCastException for any handle that is not a FixtureHandle.
        /// </summary>
        public void SetRestrictedSelection(IEnumerable<Handle> population)
        {
            this.AvailableFixturesFilter.Population = new UniqueList<FixtureHandle>(population.Cast<FixtureHandle>());
        }

        /// <summary>
        /// Method called from the interface to Higlight the selected Fixtures
        /// </summary>
        [MenuAction("HighlightSelectedHandles")]
        public void HighlightSelectedHandles()
        {
            foreach(FixtureHandle fixtureHandle in this.FullSelection)
            {
                if (fixtureHandle.Controller != null)
                {
                    fixtureHandle.Controller.HighlightHandle(fixtureHandle);
                }
            }
        }

        /// <summary>
        /// Method to get a list of all fixtures selected
        /// </summary>
        public List<int> GetAllSelectedFixtureIds()
        {
            return new List<int>(this.FullSelection.Select(item => item.FixtureId));
        }

        /// <summary>
        /// Method to get a list of all fixtures selected
        /// </summary>
        public List<int> GetSelectedFixtureIds()
        {
            return new List<int>(this.PatternFilteredSelection.Select(item => item.FixtureId));
        }

        /// <summary>
        /// Writes the pattern-filtered fixtures into the named menu property. An unknown property
        /// name does nothing.
        /// </summary>
        [MenuAction("GetSelectedFixtures", typeof(StringHandler))]
        public void GetSelectedFixtures(string menuProperty)
        {
            ActionParameter actionParameter = null;
            if (this.Provider.TryGetProperty(menuProperty, out actionParameter))
            {
                actionParameter.Value = this.PatternFilteredSelection.ToList();
            }
        }

        /// <summary>
        /// Same as GetSelectedFixtures, but the list is typed as base Handle.
        /// </summary>
        [MenuAction("GetSelectedHandles", typeof(StringHandler))]
        public void GetSelectedHandles(string menuProperty)
        {
            ActionParameter actionParameter = null;
            if (this.Provider.TryGetProperty(menuProperty, out actionParameter))
            {
                actionParameter.Value = this.PatternFilteredSelection.Cast<Handle>().ToList();
            }
        }

        /// <summary>
        /// Method to get a list of all fixtures selected
        /// </summary>
        public List<FixtureHandle> SelectedFixtures
        {
            get
            {
                return new List<FixtureHandle>(this.PatternFilteredSelection);
            }
        }

        /// <summary>
        /// Gets a reference to the handles.
        /// </summary>
        protected HandleController Handles
        {
            get
            {
                return this.handles;
            }
        }

        /// <summary>
        /// Method called from the interface to Toggle selection of an Item.
        /// </summary>
        /// <param name="handle">
        /// Hanle of item to Toggle.
        /// </param>
        [MenuAction("SelectFixture", typeof(ItemHandleHandler))]
        public void SelectFixture(Handle handle)
        {
            this.CreateRestorePoint();
            var fixtureHandle = handle as FixtureHandle;
            if (fixtureHandle != null)
            {
                this.FullSelection.Toggle(fixtureHandle);
            }
        }

        /// <summary>
        /// Method called from the interface to set Start New Selection.
        /// </summary>
        [MenuAction("StartNewSelection")]
        public void SetStartNewSelection()
        {
            this.StartNewSelection = true;
        }

        /// <summary>
        /// Backed by FullSelection.StartNew. Raising it, through StartNewClear, leads the next
        /// OnSelectionChanged to rebuild the masters.
        /// </summary>
        public virtual bool StartNewSelection
        {
            get
            {
                return this.FullSelection.StartNew;
            }

            set
            {
                this.FullSelection.StartNew = value;
            }
        }

        /// <summary>
        /// Checks whether the specified fixture id is currently selected
        /// </summary>
        /// <param name="id">Id of fixture to test</param>
        public bool Contains(int id)
        {
            return Contains(Fixtures.GetFixtureHandle(id));
        }

        /// <summary>
        /// Checks the full selection, not the pattern-filtered one.
        /// </summary>
        public bool Contains(FixtureHandle fixtureHandle)
        {
            return FullSelection.Contains(fixtureHandle);
        }

        /// <summary>
        /// Called from the Menu System to clear all fixture selections
        /// </summary>
        [MenuAction("Clear", "Clear")]
        public void ClearWithRestorePoint()
        {
            this.CreateRestorePoint();
            this.Clear(true, false);
        }

        /// <summary>
        /// Every public Clear overload ends in Clear(true, ...), so the pattern is always cleared.
        /// </summary>
        public virtual void Clear(bool clearAllProgrammers)
        {
            this.Clear(true, clearAllProgrammers);
        }

        /// <summary>
        /// The mask, presets, selected flag and fade time are not used by this editor.
        /// </summary>
        public override void Clear(
            AcwRecordMask mask,
            bool presets,
            bool selected,
            bool clearAllProgrammers,
            float fadeTime)
        {
            this.Clear(true, clearAllProgrammers);
        }

        /// <summary>
        /// Both arguments are ignored, and the whole selection is cleared.
        /// </summary>
        public override void Clear(int controlId, bool selected)
        {
            this.Clear(0, false, selected, false, 0);
        }

        /// <summary>
        /// The masters are cleared before FullSelection. clearSolo false would keep the pattern,
        /// but only subclasses can pass it.
        /// </summary>
        protected virtual void Clear(bool clearSolo, bool clearAllProgrammers)
        {
            this.superFixturesSelection.Clear();
            this.FullSelection.Clear();
            if (clearSolo)
            {
                ClearSelectionPattern();
            }
        }

        /// <summary>
        /// Clear specified fixtures from fixture editor
        /// </summary>
        /// <param name="fixtureIds">
        /// List of fixture ids to clear.
        /// </param>
        /// <param name="fadeTime">
        /// Fade Time - not used by a select editor.
        /// </param>
        public override void ClearFixtures(List<FixtureHandle> fixtureIds, float fadeTime)
        {

            foreach (var f in fixtureIds)
            {
                this.superFixturesSelection.Remove(f);
                this.FullSelection.Remove(f);
            }
        }

        /// <summary>
        /// Deleted handles are removed from FullSelection only. Masters follow through the removal
        /// handling in OnSelectionChanged.
        /// </summary>
        private void Fixtures_FixtureDeleted(object sender, FixtureHandlesDeletedEventArgs e)
        {
            foreach (FixtureHandle fixture in e.Handles)
            {
                this.FullSelection.Remove(fixture);
            }
        }

        /// <summary>
        /// Performs a Reset operation on the selection. Clears all selections
        /// </summary>
        public override void Reset()
        {
            ClearSuperFixtureSelection();
            this.FullSelection.Clear();
            this.RefreshProperties();
            this.PatternFilteredSelection.ClearPattern();
            this.Clear(AcwRecordMask.All, false, false, false, 0);
            base.Reset();
        }

        /// <summary>
        /// Initialise to a new show.
        /// </summary>
        public override void InitialiseShow()
        {
            base.InitialiseShow();
        }

        /// <summary>
        /// Switches only the full selection's active filter. The master selection's own filter is
        /// not changed.
        /// </summary>
        public virtual bool Active 
        {
            get
            { 
                return this.ActiveFilter.Active;
            }

            set
            {
                this.ActiveFilter.Active = value;
            }
        }

        public void ClearSelectionPattern()
        {
            this.PatternFilteredSelection.ClearPattern();
        }

        /// <summary>
        /// The control filter depends on the pattern selection, so it is refreshed after the
        /// pattern is set.
        /// </summary>
        public void SetSelectionPattern(SelectionPattern pattern)
        {
            this.PatternFilteredSelection.Pattern = pattern;
            this.patternSelectedControls.RefreshPatternSelect();
        }

        /// <summary>
        /// Sets the direction on the first filter attached to FullSelection.
        /// </summary>
        public void SetSelectionDirection(Direction direction)
        {
            this.DirectionFilteredSelection.Direction = direction;
        }

        public Direction GetSelectionDirection()
        {
            return this.DirectionFilteredSelection.Direction;
        }

        public SelectionPattern GetSelectionPattern()
        {
            return this.PatternFilteredSelection.Pattern;
        }

        /// <summary>
        /// Takes a restore point and then reorders FullSelection by the grouped handles.
        /// </summary>
        public void SetFixtureOrder(
            bool consecutive, 
            IEnumerable<IEnumerable<FixtureHandle>> groupedSelection)
        {
            this.CreateRestorePoint();
            this.FullSelection.SetHandleOrder(consecutive, groupedSelection);
        }

        /// <summary>
        /// Takes a restore point and then applies the explicit order pairs.
        /// </summary>
        public void SetFixtureOrder(IEnumerable<HandleOrderPair<FixtureHandle>> newOrder)
        {
            this.CreateRestorePoint();
            this.FullSelection.SetHandleOrder(newOrder);
        }

        /// <summary>
        /// StartNew is set before the shuffle, so a following ToggleControl clears the selection
        /// first.
        /// </summary>
        public void SetRandomFixtureOrder()
        {
            this.CreateRestorePoint();
            this.StartNewSelection = true;
            this.FullSelection.RandomiseSelectionOrder();
        }
          
        /// <summary>
        /// Works only when disposing and not already disposed. base.Dispose runs in finally even if
        /// the pattern interface throws, but disposed is set only after that interface has been
        /// disposed.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (!this.disposed && disposing)
            {
                try
                {
                    this.PatternSelectInterface.Dispose();
                    this.disposed = true;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Both selections enter preview together. PreviewShow and PreviewClear must follow in the
        /// same pairing.
        /// </summary>
        public void PreviewBeginSelect()
        {
            this.FullSelection.PreviewBeginSelect();
            this.superFixturesSelection.PreviewBeginSelect();
        }

        public void PreviewShow()
        {
            this.FullSelection.PreviewShow();
            this.superFixturesSelection.PreviewShow();
        }

        [MenuAction("PreviewClear")]
        public void PreviewClear()
        {
            this.FullSelection.PreviewClear();
            this.superFixturesSelection.PreviewClear();
        }

        /// <summary>
        /// The restore type is ignored, and every call returns a fresh snapshot.
        /// </summary>
        public IUndoData CreateRestorePoint(AcwRestoreType type)
        {
            return this.SaveSelectionData();
        }

        /// <summary>
        /// Copies FullSelection into a new PanelHandleSelection. The pattern is stored only when
        /// the pattern selection is enabled, and null tells SetSelection to clear it.
        /// </summary>
        public virtual SelectionEditorBaseSelectionData SaveSelectionData()
        {
            var data = new SelectionEditorBaseSelectionData();
            data.SelectedFixtures = new PanelHandleSelection<FixtureHandle>(this.handles, this.FullSelection);

            if (this.PatternFilteredSelection.Enabled)
            {
                data.Pattern = new SelectionPattern(this.PatternFilteredSelection.Pattern);
            }
            else
            {
                data.Pattern = null;
            }

            return data;
        }

        /// <summary>
        /// Null data is ignored. A null fixture set clears the selection, and a stored pattern is
        /// applied through SetSelectionPattern so the control filter is refreshed too.
        /// </summary>
        public virtual void SetSelection(SelectionEditorBaseSelectionData data)
        {
            if (data != null)
            {
                if (data.SelectedFixtures != null)
                {
                    this.FullSelection.Set(data.SelectedFixtures);
                }
                else
                {
                    this.FullSelection.Clear();
                }

                if (data.Pattern != null)
                {
                    this.SetSelectionPattern(new SelectionPattern(data.Pattern));
                }
                else
                {
                    this.ClearSelectionPattern();
                }
            }
        }

        /// <summary>
        /// Returns true when any filter on FullSelection is a FixtureOrderSelectionEditor, and Undo
        /// then leaves the selection alone.
        /// </summary>
        private bool SkipUndo()
        {
            foreach (var filter in this.FullSelection.Filters)
            {
                if (filter is FixtureOrderSelectionEditor)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Data of another type becomes null through "as", and SetSelection ignores null.
        /// </summary>
        public  void Undo(IUndoData restorePointData)
        {

            var data = restorePointData as SelectionEditorBaseSelectionData;
            if (!SkipUndo())
            {
                this.SetSelection(data);
            }
            
        }

        /// <summary>
        /// Same as Undo, because the data already holds the selection to restore.
        /// </summary>
        public void Redo(IUndoData restorePointData)
        {
            Undo(restorePointData);
        }

        /// <summary>
        /// True only when history exists and action-based undo is off, matching the branch in
        /// CreateRestorePoint.
        /// </summary>
        public bool RequiresHistorySnapshots => this.history != null && !this.DoUndoWithActions;

        /// <summary>
        /// Returns a handle's master when it has a SuperId, and the handle unchanged otherwise,
        /// including null or handles without info. The master lookup may return null.
        /// </summary>
        private FixtureHandle OrderCheck(FixtureHandle handle)
        {
            if (handle?.Info?.FixtureInfo != null)
            {
                if (handle.Info.FixtureInfo.SuperId != 0)
                {
                    return this.Fixtures.GetFixtureHandle(handle.Info.FixtureInfo.SuperId);
                }
            }

            return handle;
        }

        /// <summary>
        /// Snapshot passed between SaveSelectionData, the history and SetSelection.
        /// </summary>
        public class SelectionEditorBaseSelectionData : IUndoData
        {
            public TitanHandleSelection<FixtureHandle, int> SelectedFixtures { get; set; }
            public SelectionPattern Pattern { get; set; }
            public List<int> UserSelectedGroups { get;  set; }
            public HandleSelection<FixtureControlHandle> SelectedControls { get; set; }
        }
    }
}
