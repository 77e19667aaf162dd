/*
 * Keeps a fixture selection for an editor, along with the master fixtures of those fixtures and a
 * matching selection of fixture controls. FullSelection holds the fixtures and has filters for the
 * selection pattern, an allowed population and an active flag; the control selection is filtered
 * by the same pattern. Most methods that change the selection first call CreateRestorePoint and
 * then change FullSelection. FullSelection's Changed event runs OnSelectionChanged, which updates
 * Empty and the master set, raises the change events and clears the pattern. Preview methods wrap
 * changes in PreviewBeginSelect and PreviewShow on both selections, and Undo and Redo both restore
 * a snapshot made by SaveSelectionData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Interfaces;
using Weltezo.General.Utilities.Extensions;
using Weltezo.Menus;
using Weltezo.Menus.Action;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.CommandParser;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Handles.Tracking;
using Weltezo.Titan.Controllers.Info;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Undo;

namespace Weltezo.Titan.Controllers
{
	public abstract class SelectionEditorBase : EditorItem, ISelectionControllerClient, ISelectionEditor, IUndoController
	{
		/// <summary>
		/// Undo snapshot; the SaveSelectionData in this class fills only SelectedFixtures and
		/// Pattern.
		/// </summary>
		public class SelectionEditorBaseSelectionData : IUndoData
		{
			public SelectionEditorBaseSelectionData()
			{
			}

			public TitanHandleSelection<FixtureHandle, int> SelectedFixtures { get; set; }
			public SelectionPattern Pattern { get; set; }
			public List<int> UserSelectedGroups { get; set; }
			public HandleSelection<FixtureControlHandle> SelectedControls { get; set; }
		}

		#region Private Shared Fields
		private readonly HandleController handles;
		private string rootNamespace = String.Empty;
		/// <summary>
		/// Set by FullSelection's StartNewClear event and read and reset by the next
		/// OnSelectionChanged, which then rebuilds the master set from the whole current selection.
		/// </summary>
		private bool clearSuperFixturesForStartNew;
		/// <summary>
		/// Master fixtures of every selected fixture or cell, kept in step by OnSelectionChanged;
		/// the cell-selection methods take them out of FullSelection and then add them back here.
		/// </summary>
		private TitanHandleSelection<FixtureHandle, int> superFixturesSelection = new TitanHandleSelection<FixtureHandle, int>();
		#endregion

		#region Constructor
		public SelectionEditorBase(string rootNamespace, HandleController handles, FixtureController fixtures, HistoryController history)
			: base(fixtures)
		{
			this.rootNamespace = rootNamespace;
			this.handles = handles;
			this.history = history;

			// Initialise collections
			FullSelection = new PanelHandleSelection<FixtureHandle>(handles);

			// The pattern filter reads from FullSelection, and SelectedFixtures and
			// GetSelectedFixtureIds return its filtered view.
			PatternFilteredSelection = new PatternFilteredHandleSelection<FixtureHandle> {Source = FullSelection, History = history};
			FullSelection.Filters.Add(PatternFilteredSelection);

			PatternSelectInterface = new PatternSelectMenuInterface<FixtureHandle> {PatternSelection = PatternFilteredSelection};
		
			// selectedControls is created by a field initializer, so it already exists here; the
			// control filter is given the fixture pattern filter so the selected controls follow
			// the fixture pattern.
			patternSelectedControls = new PatternFilteredControlHandleSelection
			                          	{
			                          		Source = selectedControls,
			                          		Fixtures = PatternFilteredSelection
			                          	};
			selectedControls.Filters.Add(patternSelectedControls);

			AvailableFixturesFilter = new RestrictedPopulationFilter<FixtureHandle> {Source = FullSelection};
			FullSelection.Filters.Add(AvailableFixturesFilter);

			// Starts inactive; the Active property switches it.
			ActiveFilter = new ActiveSelectionFilter<FixtureHandle> {Source = FullSelection, Active = false};
			FullSelection.Filters.Add(ActiveFilter);

			FullSelection.ContextHandleChanged += FullSelection_ContextHandleChanged;
			FullSelection.Changed += FullSelection_Changed;
			FullSelection.StartNewClear += FullSelection_StartNewClear;

            Fixtures.FixtureDeleted += Fixtures_FixtureDeleted;

			// This filter is not kept in a field, so nothing in this class changes its Active flag
			// later.
			var superSelectionActiveFilter = new ActiveSelectionFilter<FixtureHandle>() { Source = superFixturesSelection, Active = false };
			superFixturesSelection.Filters.Add(superSelectionActiveFilter);

			// Reset runs after every event handler is subscribed, so the clears it does go through
			// OnSelectionChanged.
			RegisterInterfaces();
			Reset();
		}

		/// <summary>
		/// Only sets a flag; the masters are cleared later in OnSelectionChanged, so the set is
		/// rebuilt from the new selection instead of being left empty.
		/// </summary>
		void FullSelection_StartNewClear(object sender, EventArgs e)
		{
			clearSuperFixturesForStartNew = true;
		}
		#endregion
		
		/// <summary>
		/// The event name must match the one fired in OnSelectionChanged.
		/// </summary>
		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider(this, rootNamespace);
			PatternSelectInterface.RegisterInterfaces(rootNamespace);

			Provider.RegisterEvent(rootNamespace + ".FixtureSelectionChanged");
		}

		protected override void RefreshProperties()
		{

		}

		public string GetRootNamespace()
		{
			return rootNamespace;
		}


		#region Selection

		public PanelHandleSelection<FixtureHandle> FullSelection { get; protected set; }
		public PatternFilteredHandleSelection<FixtureHandle> PatternFilteredSelection { get; protected set; }

		protected PatternSelectMenuInterface<FixtureHandle> PatternSelectInterface { get; set; }
		protected ActiveSelectionFilter<FixtureHandle> ActiveFilter { get; set; }
		protected RestrictedPopulationFilter<FixtureHandle> AvailableFixturesFilter { get; set; }

		/// <summary>
		/// A copy of the full selection that ignores the pattern; changing the list does not change
		/// FullSelection.
		/// </summary>
		public List<FixtureHandle> AllSelectedFixtures
		{
			get { return new List<FixtureHandle>(FullSelection); }
		}

		public void AddSelectFixture(FixtureHandle fixtureHandle)
		{
			AddSelectFixture(fixtureHandle, true);
		}

		/// <summary>
		/// ToggleControl passes false because it has already made its own restore point.
		/// </summary>
		public void AddSelectFixture(FixtureHandle fixtureHandle, bool createRestore)
		{
			if(createRestore)
				CreateRestorePoint();
			FullSelection.Add(fixtureHandle);
		}

		/// <summary>
		/// Replaces the whole selection without making a restore point.
		/// </summary>
		[MenuAction("SetNewSelection", typeof(FixtureHandleRangeHandler), null, false)]
		public void SetNewSelection(IEnumerable<FixtureHandle> newSelection)
		{
			FullSelection.Set(newSelection);
		}

		[MenuAction("SetNewHandleSelection", typeof(HandleRangeHandler), null, false)]
		public void SetNewSelection(IEnumerable<Handle> newSelection)
		{
			SetNewSelection(newSelection.Cast<FixtureHandle>());			
		}

		[MenuAction("PreviewSetNewHandleSelection", typeof(HandleRangeHandler), null, false)]
		public void PreviewSetNewSelection(IEnumerable<Handle> newSelection)
		{
			PreviewBeginSelect();
			FullSelection.Set(newSelection.Cast<FixtureHandle>());
			PreviewShow();
		}

		/// <summary>
		/// Used as a guard by menus: throws with a user message when nothing is selected.
		/// </summary>
		[MenuAction("ValidateFixturesSelected", typeof(VoidHandler), null, false)]
		public void ValidateFixturesSelected()
		{
			if (FullSelection.Count == 0)
			{
				throw new ObvolinMenuErrorReportException("No fixtures have been selected. Please select some fixtures.");
			}
		}

		[MenuAction("SelectFixtures", typeof(MenuMultiSelectHandler), null, false)]
		public virtual void SelectFixtures(string group, List<int> handleIndexList)
		{
			SelectFixtures(group, handleIndexList, null);
		}


		/// <summary>
		/// The token is passed to CreateRestorePoint so the undo step joins that transaction; null
		/// makes a plain restore point.
		/// </summary>
		public void SelectFixtures(string group, List<int> handleIndexList, AcwTransactionToken token)
		{
			// ignore the request if no index represents a fixture.
			if (!handleIndexList.Select(i => Handles.GetHandle(group, Handles[group].Page, i) as FixtureHandle).Where(p => p != null).Any())
			{
				return;				
			}

			// Reached only when at least one index resolves to a fixture on the group's current
			// page; for indices [3, 4] where neither is a fixture, neither a restore point nor a
			// toggle happens.
			CreateRestorePoint(token);
			FullSelection.Toggle(group, handleIndexList);
			// Throws away any preview left by PreviewSelectFixtures before the committed toggle
			// shows.
			PreviewClear();
		}

		[MenuAction("PreviewSelectFixtures", typeof(MenuMultiSelectHandler), null, false)]
		public void PreviewSelectFixtures(string group, List<int> handleIndexList)
		{
			// The finally makes sure PreviewShow runs even if Toggle throws, so the preview
			// bracket is always closed.
			PreviewBeginSelect();
			try
			{
				FullSelection.Toggle(group, handleIndexList);
			}
			finally
			{
				PreviewShow();
			}
		}

		public void SelectFixtures(IEnumerable<FixtureHandle> handleList)
		{
			CreateRestorePoint();
			// Unfold handles are replaced by their source handle, so the toggle acts on the
			// underlying fixture.
			FullSelection.Toggle(handleList.Select(handle => (handle as IUnfoldHandle != null) ? (FixtureHandle)((IUnfoldHandle)handle).SourceHandle : handle));
			PreviewClear();
		}

		public void PreviewSelectFixtures(IEnumerable<FixtureHandle> handleList)
		{
			PreviewBeginSelect();
			try
			{
				FullSelection.Toggle(handleList.Select(handle => (handle as IUnfoldHandle) != null ? 
			                                                 	(FixtureHandle) ((IUnfoldHandle) handle).SourceHandle : handle));
			}
			finally
			{
				PreviewShow();
			}
		}


		[MenuAction("SelectFixturesWithTitanIds", "Select Fixtures")]
		public void SelectFixturesWithTitanIds(IEnumerable<int> titanIds)
		{
			CreateRestorePoint();
			FullSelection.Toggle(Fixtures.GetFixtureHandles(titanIds));
		}

		public void SelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern, bool createRestorePoint = true)
		{
			if (createRestorePoint) CreateRestorePoint();
			FullSelection.Toggle(pattern.GetFilteredEnumerable(Fixtures.GetFixtureHandles(titanIds)));
		}

		/// <summary>
		/// Pairs each location with its position, drops ids that have no handle and sorts by X, so
		/// the pattern is applied in left-to-right order.
		/// </summary>
		public void SelectFixturesWithTitanIds(IEnumerable<FixtureLocation> fixtures, SelectionPattern pattern)
		{
			CreateRestorePoint();
			FullSelection.Toggle(pattern.GetFilteredEnumerable(fixtures.Select(f => new HandleOrderPair<FixtureHandle>(Fixtures.GetFixtureHandle(f.Id)){OrderX = f.XPosition, OrderY = f.YPosition}).Where(op => op.Handle != null).OrderBy(op => op.OrderX)));
		}

		public void AddSelectFixturesWithTitanIds(IEnumerable<int> titanIds)
		{
			CreateRestorePoint();
			FullSelection.Add(Fixtures.GetFixtureHandles(titanIds));
		}

		public void AddSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern)
		{
			AddSelectFixturesWithTitanIds(titanIds, pattern, true);
		}

		public void AddSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern, bool createRestorePoint)
		{
			if (createRestorePoint) CreateRestorePoint();
			FullSelection.Add(pattern.GetFilteredEnumerable(Fixtures.GetFixtureHandles(titanIds)));
		}


		public void AddSelectFixturesWithTitanIds(IEnumerable<FixtureLocation> fixtures, SelectionPattern pattern)
		{
			CreateRestorePoint();
			// Unlike the toggle overload above, locations are sorted with the Y-then-X comparer
			// before the handles are looked up.
			FullSelection.Add(pattern.GetFilteredEnumerable(fixtures.OrderBy(op => op, FixtureLocation.YXComparer.Instance)
			                                                	.Select(f => new HandleOrderPair<FixtureHandle>(Fixtures.GetFixtureHandle(f.Id)){OrderX = f.XPosition, OrderY = f.YPosition})
			                                                	.Where(op => op.Handle != null)), true);
		}

		public void DeSelectFixturesWithTitanIds(IEnumerable<int> titanIds)
		{
			CreateRestorePoint();
			FullSelection.Remove(Fixtures.GetFixtureHandles(titanIds));
		}

		public void DeSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern)
		{
			CreateRestorePoint();
			FullSelection.Remove(pattern.GetFilteredEnumerable(Fixtures.GetFixtureHandles(titanIds)));
		}

		#endregion

		#region Controls	
		/// <summary>
		/// The pattern-filtered view; FullSelectedControls below ignores the pattern.
		/// </summary>
		public IEnumerable<FixtureControlHandle> SelectedControls { get { return patternSelectedControls; } }
		public IEnumerable<FixtureControlHandle> FullSelectedControls { get { return selectedControls; } }

		/// <summary>
		/// -1 means no single control is chosen; ToggleControl sets it when a different control is
		/// toggled.
		/// </summary>
		protected int SelectedControl { get; set; }
		protected AcwRecordMask SelectedGroup { get; set; }

		private readonly HandleSelection<FixtureControlHandle> selectedControls
			= new HandleSelection<FixtureControlHandle>();

		private PatternFilteredControlHandleSelection patternSelectedControls;

		public bool SelectedControlsEmpty
		{
			get { return ControlSelection.Count == 0; }
		}

		public FixtureControlHandle ContextControl
		{
			get { return ControlSelection.ContextHandle; }
		}

		protected HandleSelection<FixtureControlHandle> ControlSelection
		{
			get { return selectedControls; }
		}

		public event EventHandler ContextControlChanged
		{
			add { ControlSelection.ContextHandleChanged += value; }
			remove { ControlSelection.ContextHandleChanged -= value; }
		}

		public virtual bool ToggleControl(FixtureControlHandle controlHandle)
		{
			return ToggleControl(controlHandle, true);
		}

		/// <summary>
		/// Choosing a different control drops the single-control id. A start-new state clears both
		/// the control and fixture selections, and Clear also empties the masters and the pattern.
		/// The owning fixture is then added without a second restore point, and the result is
		/// whether the control ended up selected.
		/// </summary>
		public virtual bool ToggleControl(FixtureControlHandle controlHandle, bool createRestore)
		{
			if(createRestore)	CreateRestorePoint();

			if(controlHandle.ControlId != SelectedControl)
			{
				SelectedControl = -1;
			}

			SelectedGroup = 0;
			if (StartNewSelection)
			{
				ControlSelection.Clear();
				Clear();
			}
				
			AddSelectFixture(Fixtures.GetFixtureHandle(controlHandle.FixtureId), false);
			return ControlSelection.Toggle(controlHandle);
		}

		protected virtual FixtureControlHandle GetControlHandle(int fixtureId, int controlId)
		{
			return Fixtures.Controls.GetHandle(fixtureId, controlId);
		}

		//we use this to indicate that we are currently setting the control filter. This avoids recursion
		//due to property changes etc. 
		protected bool SettingControlFilter { get; set; }

		public virtual void SetSelectedControl(int controlId)
		{
			// Unlike ToggleControl, the short overload makes no restore point.
			SetSelectedControl(controlId, false);
		}

		/// <summary>
		/// Selects control controlId on each selected fixture. If no fixture is selected, the
		/// restricted population is used and becomes the new fixture selection. Example: three
		/// selected fixtures, two of them with control 7, gives a control selection of those two
		/// handles and leaves the fixtures unchanged. The finally resets SettingControlFilter even
		/// if something throws.
		/// </summary>
		public virtual void SetSelectedControl(int controlId, bool createRestore)
		{
			if(createRestore)	CreateRestorePoint();

			try
			{
				SettingControlFilter = true;
				SelectedGroup = 0;
				SelectedControl = controlId;

				IEnumerable<FixtureHandle> selectedFixtures = null;
				bool newSelection = false;
				if (FullSelection.Count > 0)
				{
					// The selection is copied into a list so it can be enumerated while it
					// changes.
					selectedFixtures = new List<FixtureHandle>(FullSelection);

				}
				else
				{
					newSelection = true;
					selectedFixtures = RestrictedSelection;
				}

				if (selectedFixtures != null)
				{
					// UniqueList keeps a control handle from being added twice.
					var controlHandles = new UniqueList<FixtureControlHandle>();

					foreach (FixtureHandle fixture in selectedFixtures)
					{
						FixtureControlHandle controlHandle = GetControlHandle(fixture.FixtureId, controlId);
						if (controlHandle != null)
						{
							controlHandles.Add(controlHandle);
						}
					}
					if (newSelection)
					{
						SetNewSelection(selectedFixtures);
					}

					ControlSelection.Set(controlHandles);
				}
				else
				{
					// Reached when nothing is selected and RestrictedSelection is null, so there
					// is no source of fixtures.
					FullSelection.Clear();
					ControlSelection.Clear();
				}
			}
			finally
			{
				SettingControlFilter = false;
			}
		}
		#endregion
		public event EventHandler ContextMasterFixtureChanged
		{
			add { superFixturesSelection.ContextHandleChanged += value; }
			remove { superFixturesSelection.ContextHandleChanged -= value; }
		}

		public void SelectMasters()
		{
			// ToList takes a snapshot because SetNewSelection raises OnSelectionChanged, which
			// changes superFixturesSelection.
			SetNewSelection(superFixturesSelection.ToList());
		}

		public IEnumerable<FixtureHandle> SuperFixtureHandles
		{
			get { return superFixturesSelection; }
		}

		/// <summary>
		/// Only masters that are in the pattern-filtered selection, or that have a cell in it, take
		/// part. The masters are taken out of FullSelection and their matching cells are toggled.
		/// The original masters are then added back, because OnSelectionChanged may have dropped
		/// them when they were removed.
		/// </summary>
		public void SelectMultipleCells(IEnumerable<int> cellUserNumbers)
		{
			CreateRestorePoint();

			List<FixtureHandle> originalSupers = superFixturesSelection.ToList();
			List<FixtureHandle> previousSelection = SuperFixtureHandles.Where(handle => PatternFilteredSelection.Contains(handle) || handle.Info.FixtureInfo.Cells.Keys.Any(cell => PatternFilteredSelection.Contains(Fixtures.GetFixtureHandle(cell)))).ToList();

			FullSelection.Remove((IEnumerable<FixtureHandle>)superFixturesSelection);

			FullSelection.Toggle(Fixtures.GetFixtureHandles(Fixtures.GetFixtureSubfixtures(previousSelection, new HashSet<int>(cellUserNumbers), false)));
			superFixturesSelection.Add(originalSupers);
		}


		public void SelectCells(int cellUserNumber)
		{
			FixtureRange<int> cellRange = FixtureRange.Single(cellUserNumber);

			SelectCells(cellRange);
		}

		/// <summary>
		/// Unlike SelectMultipleCells, every current master is used, not only those in the
		/// pattern-filtered selection.
		/// </summary>
		private void SelectCells(FixtureRange<int> cellRange)
		{
			CreateRestorePoint();

			List<FixtureHandle> originalSupers = superFixturesSelection.ToList();

			FullSelection.Remove((IEnumerable<FixtureHandle>)superFixturesSelection);

			FullSelection.Toggle(Fixtures.GetFixtureHandles(Fixtures.GetFixtureSubfixtures(originalSupers, cellRange, false)));
			superFixturesSelection.Add(originalSupers);
		}

		/// <summary>
		/// Adds all cells instead of toggling them; retainNoCellMasters is passed on to
		/// GetFixtureSubfixtures.
		/// </summary>
		public void SelectAllCells(bool retainNoCellMasters)
		{
			CreateRestorePoint();

			List<FixtureHandle> originalSupers = superFixturesSelection.ToList();
			List<FixtureHandle> previousSelection = SuperFixtureHandles.Where(handle => PatternFilteredSelection.Contains(handle) || handle.Info.FixtureInfo.Cells.Keys.Any(cell => PatternFilteredSelection.Contains(Fixtures.GetFixtureHandle(cell)))).ToList();

			FullSelection.Remove((IEnumerable<FixtureHandle>)superFixturesSelection);

			FullSelection.Add(Fixtures.GetFixtureHandles(Fixtures.GetFixtureSubfixtures(previousSelection, FixtureRange.All<int>(), retainNoCellMasters)));
			superFixturesSelection.Add(originalSupers);
		}

		private void ClearSuperFixtureSelection()
		{
			superFixturesSelection.Clear();
		}

		#region Properties
		/// <summary>
		/// Menu-visible property that backs Empty; it starts true to match an empty selection.
		/// </summary>
		[MenuProperty("Empty", false)]
		protected readonly MenuProperty<bool> selectionEmpty = new MenuProperty<bool>(true);
		[MenuProperty("ContextFixtureHandle", false)]
		protected readonly MenuProperty<FixtureHandle> contextFixtureHandle = new MenuProperty<FixtureHandle>(null);

		
		#endregion
		#region History
		/// <summary>
		/// Does nothing while selection commands go to preview or when there is no history. With
		/// DoUndoWithActions, the snapshot is taken now and the undo action restores it. Otherwise
		/// the history is asked for a Selection restore point; the token groups it into a
		/// transaction and may be null.
		/// </summary>
		private void CreateRestorePoint(AcwTransactionToken token=null)
		{
			if (! FullSelection.SendSelectionCommandsToPreview && history != null)
			{
				if (DoUndoWithActions)
				{
					var oldSelection = SaveSelectionData();

					history.AddCustomUndoAction(() => Undo(oldSelection));
				}
				else
				{
					history.CreateRestorePoint(AcwRestoreType.Selection, token);
				}

			}
		}

		/// <summary>
		/// Also decides RequiresHistorySnapshots.
		/// </summary>
		public bool DoUndoWithActions { get; set; }
		#endregion

		#region Callbacks

		private void FullSelection_Changed(object sender, HandleSelectionChangedEventArgs<FixtureHandle> e)
		{
			// Subscribers are notified before the edit-order hook runs.
			OnSelectionChanged(e.AddedItems, e.RemovedItems, e.FilteredAddedItems, e.FilteredRemovedItems, e.UpdateEditOrder);

			if(e.UpdateEditOrder)
			{
				UpdateEditFixturesOrder();
			}
		}

		protected virtual void UpdateEditFixturesOrder()
		{

		}

		protected readonly HistoryController history;
		public event EventHandler<FixtureSelectionChangedEventArgs> SelectionChanged;
		protected virtual void OnSelectionChanged(ICollection<HandleOrderPair<FixtureHandle>> addedFixtures, ICollection<HandleOrderPair<FixtureHandle>> removedFixtures, ICollection<HandleOrderPair<FixtureHandle>> patternAddedFixtures, ICollection<HandleOrderPair<FixtureHandle>> patternRemovedFixtures, bool updateEditOrder)
		{
			// Set first, so handlers of the events below see the current state.
			Empty = FullSelection.Count == 0;

			var args = new FixtureSelectionChangedEventArgs
				{
					FullSelectionAddedFixtures = addedFixtures,
					FullSelectionRemovedFixtures = removedFixtures,
					PatternAddedFixtures = patternAddedFixtures,
					PatternRemovedFixtures = patternRemovedFixtures,
					EditOrderChanged = updateEditOrder
				};

			IEnumerable<FixtureHandle> added = addedFixtures.Select(p => p.Handle);

			// After a start-new clear, masters are rebuilt from the whole selection joined with
			// the added items; the union drops handles that appear in both.
			if (clearSuperFixturesForStartNew)
			{
				ClearSuperFixtureSelection();
				added = FullSelection.Union(added.ToList());

				clearSuperFixturesForStartNew = false;
			}

			// An added fixture with SuperId 0 counts as its own master; otherwise its master is
			// looked up. A cell with SuperId 12 adds the handle of fixture 12, if it exists.
			foreach (FixtureHandle fixtureHandle in added)
			{
				var info = fixtureHandle.Info;
				if (info != null && info.FixtureInfo != null)
				{
					if (info.FixtureInfo.SuperId == 0)
					{
						superFixturesSelection.Add(fixtureHandle);
					}
					else
					{
						var master = Fixtures.GetFixtureHandle(info.FixtureInfo.SuperId);

						if (master != null)
						{
							superFixturesSelection.Add(master);
						}
					}
				}
			}

			// A master is dropped only when neither it nor any of its cells is still in
			// FullSelection.
			foreach (var removedFixture in removedFixtures)
			{
				var info = removedFixture.Handle.Info;
				if (info != null && info.FixtureInfo != null)
				{
					FixtureStateInfo masterInfo = null;
					FixtureHandle superFixtureHandle;
					if (info.FixtureInfo.SuperId == 0)
					{
						superFixtureHandle = removedFixture.Handle;
						masterInfo = info;
					}
					else
					{
						superFixtureHandle = Fixtures.GetFixtureHandle(info.FixtureInfo.SuperId);
						if (superFixtureHandle != null)
						{
							masterInfo = superFixtureHandle.Info;							
						}
					}

					if (superFixtureHandle != null && masterInfo != null)
					{
						//we need to ensure we don't remove any supers that have subfixtures in the selection
						if (!FullSelection.Contains(superFixtureHandle))
						{
							if (!masterInfo.FixtureInfo.Cells.Keys.Any(cellId => FullSelection.Contains(Fixtures.GetFixtureHandle(cellId))))
							{
								superFixturesSelection.Remove(superFixtureHandle);
							}
						}
					}
				}
			}

			if (SelectionChanged != null)
				SelectionChanged(this, args);

			// Menu listeners get the same four collections as the SelectionChanged event.
			Provider.FireEvent(rootNamespace + ".FixtureSelectionChanged",
			                   new ActionParameter("addedFixtures", addedFixtures),
			                   new ActionParameter("removedFixtures", removedFixtures),
			                   new ActionParameter("patternAddedFixtures", patternAddedFixtures),
			                   new ActionParameter("patternRemovedFixtures", patternRemovedFixtures)
			                   );

			//if we have added or removed - then clear the selection pattern
			if(addedFixtures.Count > 0 || removedFixtures.Count > 0)
			{
				// A change that only reorders the selection adds and removes nothing, so the
				// pattern is kept.
				PatternFilteredSelection.ClearPattern();
			}
		}

		public bool Empty 
		{ 
			get { return selectionEmpty.Value;  } 
			protected set { selectionEmpty.Value = value;  } 
		}

		/// <summary>
		/// The setter goes through FullSelection; the getter reads the menu property, which
		/// OnContextFixtureChanged updates when the context changes.
		/// </summary>
		public FixtureHandle ContextFixtureHandle
		{
			get { return contextFixtureHandle.Value; }
			set { FullSelection.SetContextHandle(value); }
		}

		/// <summary>
		/// Only writes from the menu side are passed to FullSelection; the owner's own writes from
		/// OnContextFixtureChanged are ignored, so the update does not loop.
		/// </summary>
		[MenuPropertyChanged("ContextFixtureHandle")]
		protected void ContextFixtureHandle_ValueChanged(object sender, EventArgs args)
		{
			var argsChanged = args as ActionParameterChangedEventArgs;
			if (argsChanged != null && argsChanged.Author != MenuPropertyAuthorCredentials.Owner)
			{
				ContextFixtureHandle = argsChanged.NewValue as FixtureHandle;
			}
		}

		private void FullSelection_ContextHandleChanged(object sender, EventArgs e)
		{
			OnContextFixtureChanged();
		}

		public event EventHandler ContextFixtureChanged;
		/// <summary>
		/// Prefers the master selection's context handle and falls back to the fixture context.
		/// </summary>
		public FixtureHandle ContextMasterFixtureHandle
		{
			get
			{
				if (superFixturesSelection.ContextHandle != null)
				{
					return superFixturesSelection.ContextHandle;
				}

				return ContextFixtureHandle;
			}
		}
		/// <summary>
		/// An exception from a subscriber is logged, not thrown, so the code that raised
		/// FullSelection's event carries on.
		/// </summary>
		protected virtual void OnContextFixtureChanged()
		{
			contextFixtureHandle.SetValue(FullSelection.ContextHandle, MenuPropertyAuthorCredentials.Owner);

			try
			{
				if (ContextFixtureChanged != null)
					ContextFixtureChanged(this, EventArgs.Empty);
			}
			catch (Exception newException)
			{
				ExceptionManager.LogException(newException, TraceEventType.Error);
			}
		}

		/// <summary>
		/// Gives 0 when there is no context fixture.
		/// </summary>
		public int ContextFixtureId
		{
			get
			{
				if (ContextFixtureHandle != null)
				{
					return ContextFixtureHandle.FixtureId;
				}

				return 0;
			}
		}


		/// <summary>
		/// ClearRestrictedSelection assigns null, and SetSelectedControl treats null as having no
		/// population to fall back on.
		/// </summary>
		public ICollection<FixtureHandle> RestrictedSelection { get { return AvailableFixturesFilter.Population; } }

		[MenuAction("AllowAllFixtures", typeof(VoidHandler), null, false)]
		public void ClearRestrictedSelection()
		{
			AvailableFixturesFilter.Population = null;
		}
		
		public void SetRestrictedSelection(IEnumerable<int> population)
		{
			// UniqueList drops handles that appear more than once.
			AvailableFixturesFilter.Population = new UniqueList<FixtureHandle>(Fixtures.GetFixtureHandles(population));
		}

		public void SetRestrictedSelection(IEnumerable<FixtureHandle> population)
		{
			AvailableFixturesFilter.Population = new UniqueList<FixtureHandle>(population);
		}

		public void SetRestrictedSelection(IEnumerable<Handle> population)
		{
			AvailableFixturesFilter.Population = new UniqueList<FixtureHandle>(population.Cast<FixtureHandle>());
		}

		[MenuAction("HighlightSelectedHandles", typeof(VoidHandler), null, false)]
		public void HighlightSelectedHandles()
		{
			// Items without a controller are skipped.
			foreach (var item in FullSelection)
			{
				if (item.Controller != null) item.Controller.HighlightHandle(item);
			}
		}

		/// <summary>
		/// Uses the full selection; GetSelectedFixtureIds below uses the pattern-filtered one.
		/// </summary>
		public List<int> GetAllSelectedFixtureIds()
		{
			return new List<int>(FullSelection.Select(item => item.FixtureId));
		}

		public List<int> GetSelectedFixtureIds()
		{
			return new List<int>(PatternFilteredSelection.Select(item => item.FixtureId));
		}

		[MenuAction("GetSelectedFixtures", typeof(StringHandler), null, false)]
		public void GetSelectedFixtures(string menuProperty)
		{
			// An unknown property name is silently ignored.
			ActionParameter actionParameter;
			if (Provider.TryGetProperty(menuProperty, out actionParameter))
			{
				actionParameter.Value = new List<FixtureHandle>(PatternFilteredSelection);
			}
		}

		[MenuAction("GetSelectedHandles", typeof(StringHandler), null, false)]
		public void GetSelectedHandles(string menuProperty)
		{
			ActionParameter actionParameter;
			if (Provider.TryGetProperty(menuProperty, out actionParameter))
			{
				actionParameter.Value = new List<Handle>(PatternFilteredSelection.Cast<Handle>());
			}
		}

		public List<FixtureHandle> SelectedFixtures
		{
			get { return new List<FixtureHandle>(PatternFilteredSelection); }
		}

		protected HandleController Handles
		{
			get { return handles; }
		}
		[MenuAction("SelectFixture", typeof(ItemHandleHandler), null, false)]
		public void SelectFixture(Handle handle)
		{
			// The restore point is made even when the handle is not a FixtureHandle and nothing is
			// toggled.
			CreateRestorePoint();
			var fixtureHandle = handle as FixtureHandle;
			if (fixtureHandle != null)
			{
				FullSelection.Toggle(fixtureHandle);	
			}
		}

		[MenuAction("StartNewSelection", typeof(VoidHandler), null, false)]
		public void SetStartNewSelection()
		{
			StartNewSelection = true;
		}

		/// <summary>
		/// ToggleControl reads this to clear before adding; SetRandomFixtureOrder sets it before
		/// reordering.
		/// </summary>
		public virtual bool StartNewSelection
		{
			get { return FullSelection.StartNew; }
			set
			{
				FullSelection.StartNew = value;
			}
		}
		#endregion

		public bool Contains(int id)
		{
			return Contains(Fixtures.GetFixtureHandle(id));
		}

		public bool Contains(FixtureHandle fixtureHandle)
		{
			return FullSelection.Contains(fixtureHandle);
		}

		/// <summary>
		/// The public overloads all lead to Clear(true) and ignore their arguments.
		/// </summary>
		[MenuAction("Clear", "Clear")]	
		public virtual void Clear()
		{
			Clear(true);
		}

		public override void Clear(AcwRecordMask mask, bool presets, bool selected, bool clearAllProgrammers, float fadeTime)
		{
			Clear(true);
		}

		public override void Clear(int controlId, bool selected)
		{
			Clear(0, false, selected, false, 0);
		}

		/// <summary>
		/// Masters are cleared before FullSelection; clearSolo also clears the pattern.
		/// </summary>
		protected virtual void Clear(bool clearSolo)
		{
			superFixturesSelection.Clear();
			FullSelection.Clear();
			if (clearSolo)
			{
				ClearSelectionPattern();
			}
		}

		/// <summary>
		/// The items are handles despite the names; each is removed from both the master set and
		/// the selection.
		/// </summary>
		public override void ClearFixtures(List<FixtureHandle> fixtureIds, float fadeTime)
		{
			foreach (var fixtureId in fixtureIds)
			{
				superFixturesSelection.Remove(fixtureId);
				FullSelection.Remove(fixtureId);				
			}
		}

		/// <summary>
		/// Keeps the selection from holding a fixture that no longer exists.
		/// </summary>
		private void Fixtures_FixtureDeleted(object sender, FixtureHandleEventArgs e)
		{
			FullSelection.Remove(e.FixtureHandle);
		}

		/// <summary>
		/// The final Clear call leads to Clear(true), which also clears the pattern.
		/// </summary>
		public override void Reset()
		{
			ClearSuperFixtureSelection();
			FullSelection.Clear();
			RefreshProperties();
			PatternFilteredSelection.ClearPattern();
			Clear((AcwRecordMask) 0x1ff, false, false, false, 0);
			base.Reset();
		}

		public override void InitialiseShow()
		{
			base.InitialiseShow();
		}

		public virtual bool Active
		{
			get { return ActiveFilter.Active; }
			set { ActiveFilter.Active = value; }
		}

		public void ClearSelectionPattern()
		{
			PatternFilteredSelection.ClearPattern();
		}

		public void SetSelectionPattern(SelectionPattern pattern)
		{
			// The control filter is refreshed after the pattern changes so the selected controls
			// follow the new pattern.
			PatternFilteredSelection.Pattern = pattern;
			patternSelectedControls.RefreshPatternSelect();
		}

		public void SetFixtureOrder(bool consecutive, IEnumerable<IEnumerable<FixtureHandle>> groupedSelection)
		{
			CreateRestorePoint();
			FullSelection.SetHandleOrder(consecutive, groupedSelection);
		}

		public void SetFixtureOrder(IEnumerable<HandleOrderPair<FixtureHandle>> newOrder)
		{
			CreateRestorePoint();
			FullSelection.SetHandleOrder(newOrder);
		}

		public void SetRandomFixtureOrder()
		{
			CreateRestorePoint();
			StartNewSelection = true;
			FullSelection.RandomiseSelectionOrder();
		}

		private bool disposed;

		/// <summary>
		/// disposed is set only after PatternSelectInterface disposes without throwing, but base
		/// disposal runs either way; after that, further calls do nothing.
		/// </summary>
		public override void Dispose(bool disposing)
		{
			if (! disposed)
			{
				if (disposing)
				{
					try
					{
						PatternSelectInterface.Dispose();

						disposed = true;
					}
					finally
					{
						//ensure the base class always disposes
						base.Dispose(disposing);
					}
				}
			}
		}

		#region Preview
		/// <summary>
		/// Both selections enter preview together so the fixtures and their masters stay in step.
		/// </summary>
		public void PreviewBeginSelect()
		{
			FullSelection.PreviewBeginSelect();
			superFixturesSelection.PreviewBeginSelect();
		}

		public void PreviewShow()
		{
			FullSelection.PreviewShow();
			superFixturesSelection.PreviewShow();
		}

		[MenuAction("PreviewClear", typeof(VoidHandler), null, false)]
		public void PreviewClear()
		{
			FullSelection.PreviewClear();
			superFixturesSelection.PreviewClear();
		}
		#endregion

		#region IUndoController Members

		/// <summary>
		/// The restore type is ignored; the snapshot is the same for every type.
		/// </summary>
		public IUndoData CreateRestorePoint(AcwRestoreType type)
		{
			return SaveSelectionData();
		}

		#endregion

		#region IUndoController Members

		/// <summary>
		/// The selection is copied into a new PanelHandleSelection. The pattern is copied only when
		/// the filter is enabled, and null stands for no pattern.
		/// </summary>
		public virtual SelectionEditorBaseSelectionData SaveSelectionData()
		{
			var data = new SelectionEditorBaseSelectionData();
			data.SelectedFixtures = new PanelHandleSelection<FixtureHandle>(handles, FullSelection);
			if(PatternFilteredSelection.Enabled)
			{
				data.Pattern = new SelectionPattern(PatternFilteredSelection.Pattern);
			}
			else
			{
				data.Pattern = null;
			}
			return data;
		}

		/// <summary>
		/// Null data is ignored, a null fixture set clears the selection, and the pattern is copied
		/// again so the snapshot is not shared.
		/// </summary>
		public virtual void SetSelection(SelectionEditorBaseSelectionData data)
		{
			if(data != null)
			{
				if(data.SelectedFixtures != null)
				{
					this.FullSelection.Set(data.SelectedFixtures);
				}
				else
				{
					this.FullSelection.Clear();
				}
				if(data.Pattern != null)
				{
					SetSelectionPattern(new SelectionPattern(data.Pattern));
				}
				else
				{
					ClearSelectionPattern();
				}
			}
		}

		/// <summary>
		/// While an order-editing filter is attached to FullSelection, undo and redo leave the
		/// selection unchanged.
		/// </summary>
		private bool SkipUndo()
		{
			//if we have a fixture order selection filter - ignore undo
			return FullSelection.Filters.Any(f => f is FixtureOrderSelectionEditor);
		}

		public void Undo(IUndoData restorePointData)
		{
			// Data of another type becomes null, and SetSelection then does nothing.
			var data = restorePointData as SelectionEditorBaseSelectionData;
			if (! SkipUndo())
			{
				SetSelection(data);
			}
		}

		/// <summary>
		/// Redo is the same as Undo because each snapshot holds the whole state.
		/// </summary>
		public void Redo(IUndoData restorePointData)
		{
			Undo(restorePointData);
		}

		public bool RequiresHistorySnapshots
		{
			// Full history snapshots are needed only when there is a history and action-based undo
			// is off.
			get { return history != null && ! DoUndoWithActions; }
		}

		#endregion
	}
}
