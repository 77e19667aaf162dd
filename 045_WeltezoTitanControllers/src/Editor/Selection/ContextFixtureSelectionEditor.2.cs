/*
 * A menu-facing fixture selection editor that hands almost every call on to a swappable
 * ISelectionControllerClient held in contextSelection, and publishes its actions, one property and
 * one event to the menu system through attributes and an ActionProvider. Assigning Selection moves
 * the editor's event subscriptions from the old client to the new one, refreshes the Empty menu
 * property and the pattern-select interface, and raises the editor's own change events. Events
 * coming from the client are re-raised with the client as sender; a selection change also updates
 * Empty and fires a namespaced menu event. Apart from AllSelectedFixtures, members reach through
 * Selection without a null check, so a client must be assigned before they are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Editor.Selection
{
    //Unit09.WA.CL.006 - Manual Selection - Start
	[MenuProvider("Selection.Context")]
	[MenuProvider("Selection.Context.Global")]
	[MenuProvider("Selection.Context.Programmer")]
	public class ContextFixtureSelectionEditor : ISelectionEditor, IUndoController
	{
		#region Constructor

		public ContextFixtureSelectionEditor ()
		{
			// Built here because the Selection setter writes
			// PatternSelectInterface.PatternSelection; if this were null, the first client
			// assignment would throw.
			PatternSelectInterface = new PatternSelectMenuInterface<FixtureHandle> ();
		}

		#endregion

		#region Menu Stuff

		protected ActionProvider actionProvider = new ActionProvider ();
		protected ActionProvider Provider 
		{
			get
			{ return actionProvider; }
			set
			{
				// The provider being replaced is disposed before the new one is stored; the
				// incoming provider is not disposed here.
				if (actionProvider != null)
				{
					actionProvider.Dispose ();
				}
				actionProvider = value;
			}
		}

		protected string RootNamespace
		{
			get;
			set;
		}

		/// <summary>
		/// Stores the namespace, registers this object's attributed menu members under it, and
		/// declares the event name that OnSelectionChanged later fires. For example,
		/// "Selection.Context" gives "Selection.Context.FixtureSelectionChanged". Until this runs,
		/// RootNamespace is null, so a fired name would come out as ".FixtureSelectionChanged".
		/// </summary>
		public void RegisterInterfaces (string rootNamespace)
		{
			RootNamespace = rootNamespace;
			
			Provider.RegisterProvider(this, rootNamespace);
			
			Provider.RegisterEvent(String.Format ("{0}.FixtureSelectionChanged", RootNamespace));
			PatternSelectInterface.RegisterInterfaces(RootNamespace);
		}
		
		/// <summary>
		/// Starts true, which matches having no client; the Empty property setter keeps it in step
		/// with the client.
		/// </summary>
		[MenuProperty("Empty")]
		protected readonly MenuProperty<bool> selectionEmpty = new MenuProperty<bool> (true);
	
		protected PatternSelectMenuInterface<FixtureHandle> PatternSelectInterface
		{
			get;
			set;
		}
	
	    [MenuAction("Clear")]
	    public void Clear()
	    {
	        Selection.Clear();
	    }

		
		//*=* Unit09.WA.CL.053 - Next Cue Preview Select
		/// <summary>
		/// Sets the selection to a single fixture
		/// </summary>
		/// <param name="handle"></param>
	    [MenuAction("SelectFixture", "Select Cue Fixture")]
	    public void SelectFixture(Handle handle)
	    {
	        Selection.SelectFixture(handle);
	    }


        [MenuAction("SelectFixtures", "Select Cue Fixtures")]
        public void SelectFixtures(String group, List<Int32> handleIndexList) 
        {
			Selection.SelectFixtures(group, handleIndexList);
		}

		[MenuAction("PreviewSelectFixtures", typeof (MenuMultiSelectHandler))]
		public void PreviewSelectFixtures(String group, List<Int32> handleIndexList)
		{
			Selection.PreviewSelectFixtures(group, handleIndexList);
		}
		
        [MenuAction("SelectFixtureHandles", "Select Fixtures")]
        public void SelectFixtures(IEnumerable<FixtureHandle> handleList) 
        {
			Selection.SelectFixtures(handleList);
		}

		[MenuAction("PreviewSelectFixtureHandles", typeof (FixtureHandleRangeHandler))]
		public void PreviewSelectFixtures (IEnumerable<FixtureHandle> handleList)
		{
			Selection.PreviewSelectFixtures(handleList);
		}

		[MenuAction("SelectFixturesFromHandles", "Select Fixtures")]
		public void SelectFixturesFromHandles (IEnumerable<Handle> handleList)
		{
			// Handles that are not FixtureHandle are dropped, so a mixed list selects only its
			// fixtures. The query is deferred and is only enumerated when the client reads it.
			var castList = from h in handleList where (h is FixtureHandle) select ((FixtureHandle) h);

			SelectFixtures (castList);
		}

		[MenuAction("PreviewSelectFixturesFromHandles", typeof (HandleRangeHandler))]
		public void PreviewSelectFixturesFromHandles (IEnumerable<Handle> handleList)
		{
			// The same filtering as SelectFixturesFromHandles, but the result goes to the preview
			// path instead of the real selection.
			var castList = from h in handleList where (h is FixtureHandle) select ((FixtureHandle) h);

			PreviewSelectFixtures (castList);
		}


        [MenuAction("SelectFixturesWithTitanIds", "Select Fixtures")]
        public void SelectFixturesWithTitanIds(IEnumerable<int> titanIds)
        {
            // The menu overload has no pattern argument, so it passes a fresh default
            // SelectionPattern and takes the default createRestorePoint of true.
            SelectFixturesWithTitanIds(titanIds, new SelectionPattern());
        }
		
		public void SelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern, bool createRestorePoint = true) 
		{
			Selection.SelectFixturesWithTitanIds(titanIds, pattern, createRestorePoint);
		}

		public void SelectFixturesWithTitanIds(IEnumerable<FixtureLocation> titanIds, SelectionPattern pattern)
		{
			Selection.SelectFixturesWithTitanIds(titanIds, pattern);
		}

		public void DeSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern)
		{
			Selection.DeSelectFixturesWithTitanIds(titanIds, pattern);
		}

		public void AddSelectFixturesWithTitanIds (IEnumerable<int> titanIds, SelectionPattern pattern)
		{
			Selection.AddSelectFixturesWithTitanIds (titanIds, pattern);
		}

		public void AddSelectFixturesWithTitanIds (IEnumerable<FixtureLocation> titanIds, SelectionPattern pattern)
		{
			Selection.AddSelectFixturesWithTitanIds (titanIds, pattern);
		}

        //Unit09.WA.CL.054 - Next Cue Preview Select - End

	
		public void SetNewSelection(IEnumerable<FixtureHandle> newSelection)
		{
			Selection.SetNewSelection(newSelection);
		}
		
		public bool Contains (int id)
		{
			return Selection.Contains(id);
		}
			
	   
	   [MenuAction("StartNewSelection")]
		public void SetStartNewSelection()
		{
			// Only sets the client's flag; what a pending new selection does is decided by the
			// client.
			StartNewSelection = true;
		}

        public bool StartNewSelection
		{
			get
			{
				return Selection.StartNewSelection;
			}
			set
			{
				Selection.StartNewSelection = value;
			}
		}

		public PatternFilteredHandleSelection<FixtureHandle> PatternFilteredSelection
		{
			get
			{
				return Selection.PatternFilteredSelection;
			}
		}

		public void ClearSelectionPattern()
		{
			Selection.ClearSelectionPattern();
		}

		public void SetSelectionPattern(SelectionPattern pattern)
		{
			Selection.SetSelectionPattern(pattern);
		}

		// Unit09.WA.CL.001 - Phantom List
		public List<FixtureHandle> SelectedFixtures
		{
			get
			{
				return Selection.SelectedFixtures;
			}
		}
		
		// Unit09. WA.CL.003.001 - Selected Fixture Implications 
		public List<FixtureHandle> AllSelectedFixtures
		{
			get
			{
			    // The only member that tolerates a missing client: with no client it returns a new
			    // empty list rather than throwing.
			    return Selection != null ? Selection.AllSelectedFixtures : new List<FixtureHandle>();
			}
		}

		public List<Int32> GetAllSelectedFixtureIds()
		{
			return Selection.GetAllSelectedFixtureIds();
		}

		public List<Int32> GetSelectedFixtureIds()
		{
			return Selection.GetSelectedFixtureIds();
		}

		public bool Empty
		{
			get
			{
				// Reads the cached menu property, not the client, so the value is only as current
				// as the last setter call or SelectionChanged event.
				return this.selectionEmpty.Value;
			}
			protected set
			{
				selectionEmpty.Value = value;
			}
		}
		
		public FixtureHandle ContextFixtureHandle
		{
			get
			{
				return Selection.ContextFixtureHandle;
			}
			set
			{
				Selection.ContextFixtureHandle = value;
			}
		}

		[MenuAction("SetContextFixtureHandle")]
		public void SetContextFixtureHandle(FixtureHandle handle)
		{
			// A menu-callable wrapper around the ContextFixtureHandle setter, which writes
			// straight through to the client.
			ContextFixtureHandle = handle;
		}

        public Int32 ContextFixtureId
		{
			get
			{
				return Selection.ContextFixtureId;
			}
		}
		
		public ISelectionControllerClient Selection
		{
			get
			{
				return contextSelection;
			}
			set
			{
				// Assigning the client that is already set is a no-op, so no events are raised.
				if (contextSelection != value)
				{
					// Unsubscribing first stops the old client's events from still reaching this
					// editor, and keeps the handlers from being attached twice.
					if (contextSelection != null)
					{
						contextSelection.SelectionChanged -= contextSelection_SelectionChanged;
						contextSelection.ContextFixtureChanged -= contextSelection_ContextFixtureChanged;
						contextSelection.ContextMasterFixtureChanged -= contextSelection_ContextMasterFixtureChanged;
						contextSelection.ContextControlChanged -= contextSelection_ContextControlChanged;
					}

					contextSelection = value;
		
					if (contextSelection != null)
					{
						contextSelection.SelectionChanged += contextSelection_SelectionChanged;
						contextSelection.ContextFixtureChanged += contextSelection_ContextFixtureChanged;
						contextSelection.ContextMasterFixtureChanged += contextSelection_ContextMasterFixtureChanged;
						contextSelection.ContextControlChanged += contextSelection_ContextControlChanged;
					}
					
					// Empty is refreshed from the new client straight away, because
					// SelectionChanged only updates it when the client raises that event. A null
					// client counts as empty.
					Empty = contextSelection != null ? contextSelection.Empty : true;
					// The pattern interface is pointed at the new client's filtered selection, or
					// cleared when there is no client.
					PatternSelectInterface.PatternSelection = contextSelection != null ? PatternFilteredSelection : null;
					// After a swap, listeners are told in turn: context selection, master fixture,
					// fixture, then control. All of these use this editor as sender and
					// EventArgs.Empty, so subscribers re-read state that may have changed with the
					// client.
					OnContextSelectionChanged ();

					OnContextMasterFixtureChanged(this, EventArgs.Empty);
					OnContextFixtureChanged(this, EventArgs.Empty);
					OnContextControlChanged(this, EventArgs.Empty);
				}
			}
		}
		
		public event EventHandler ContextSelectionChanged;
		private void OnContextSelectionChanged ()
		{
			// The null check skips raising when there are no subscribers.
			if (ContextSelectionChanged != null)
			{
				ContextSelectionChanged(this, EventArgs.Empty);
			}
		}

		private void contextSelection_SelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
		{
			OnSelectionChanged(sender, e);
		}

		private void contextSelection_ContextFixtureChanged(object sender, EventArgs e)
		{
			OnContextFixtureChanged(sender, e);
		}

		private void contextSelection_ContextMasterFixtureChanged(object sender, EventArgs e)
		{
			OnContextMasterFixtureChanged(sender, e);
		}

		private void contextSelection_ContextControlChanged(object sender, EventArgs e)
		{
			OnContextControlChanged(sender, e);
		}
		
		
		public event EventHandler<FixtureSelectionChangedEventArgs> SelectionChanged;
		
		/// <summary>
		/// Empty is updated before handlers run, so subscribers and menu listeners read the new
		/// value. The client's event is passed on with its original sender, and the namespaced menu
		/// event is fired afterwards.
		/// </summary>
		private void OnSelectionChanged(object originalSender, FixtureSelectionChangedEventArgs args)
		{
			Empty = Selection.Empty;
			
			if (SelectionChanged != null)
			{
				SelectionChanged(originalSender, args);
			}
			
			Provider.BeginFireEvent(String.Format ("{0}.FixtureSelectionChanged", RootNamespace));
		}


	        public event EventHandler ContextFixtureChanged;

	        /// <summary>
	        /// Re-raises the client's context-fixture event unchanged; the Selection setter also
	        /// calls it directly with this editor as sender.
	        /// </summary>
	        private void OnContextFixtureChanged(object originalSender, EventArgs args)
        {
            if (ContextFixtureChanged != null)
            {
                ContextFixtureChanged(originalSender, args);
            }
        }



		//*=* Unit09.WA.CL.014 - Link Source Selection
		public void SetFixtureOrder(bool consecutive, IEnumerable<IEnumerable<FixtureHandle>> groupedSelection)
		{
            // consecutive and the grouped handles are passed unchanged; how they order the
            // selection is up to the client.
            Selection.SetFixtureOrder(consecutive, groupedSelection);
        }
		
	    [MenuAction("SetRandomFixtureOrder", "Randomise Selection Order")]
	    public void SetRandomFixtureOrder()
		{
            Selection.SetRandomFixtureOrder();
        }
		
		[MenuAction("SelectMasters")]
		public void SelectMasters()
		{
			Selection.SelectMasters();
		}
		
	    [MenuAction("SelectMultipleCells", "Select Multiple Cells")]
	    public void SelectMultipleCells(IEnumerable<Int32> cellUserNumbers)
        {
            Selection.SelectMultipleCells(cellUserNumbers);
        }

        [MenuAction("SelectCells", "Select Cells")]
        public void SelectCells(Int32 cellUserNumber)
        {
            Selection.SelectCells(cellUserNumber);
        }
		
	    [MenuAction("SelectAllCells", "Select All Cells")]
	    public void SelectAllCells()
	    {
	        // The menu action passes retainNoCellMasters as false; code that needs to retain them
	        // calls the overload.
	        SelectAllCells(false);
	    }
		
		public void SelectAllCells(bool retainNoCellMasters)
		{
			Selection.SelectAllCells (retainNoCellMasters);
		}

		

		public IEnumerable<FixtureHandle> SuperFixtureHandles {
			get {
				// Returns the client's sequence as-is, so callers see whatever the client exposes.
				return this.Selection.SuperFixtureHandles;
			}
		}
		#endregion

		#region Fixture Control Selection stuff

		public FixtureControlHandle ContextControl
		{
			get
			{
				return Selection.ContextControl;
			}
		}

		public IEnumerable<FixtureControlHandle> SelectedControls
		{
			get
			{
				return this.Selection.SelectedControls;
			}
		}

		public bool SelectedControlsEmpty
		{
			get
			{
				return Selection.SelectedControlsEmpty;
			}
		}

		public bool ToggleControl (FixtureControlHandle controlHandle)
		{
			// Returns the client's result for the toggle unchanged.
			return Selection.ToggleControl(controlHandle);
		}

		public void SetSelectedControl (int controlId)
		{
			Selection.SetSelectedControl(controlId);
		}
	
		public event EventHandler ContextControlChanged;
		
		/// <summary>
		/// Used both for forwarded client events and for the synthetic raise after a client swap.
		/// </summary>
		private void OnContextControlChanged(object originalSender, EventArgs args)
        {
            if (ContextControlChanged != null)
            {
                ContextControlChanged(originalSender, args);
            }
        }


		#endregion

        // Titan Properties
        [MenuAction("PreviewBeginSelect")]
        public void PreviewBeginSelect()
        {
            // The preview actions only delegate; the client holds the preview state that
            // PreviewShow and PreviewClear act on.
            Selection.PreviewBeginSelect();
        }

        [MenuAction("PreviewShow")]
        public void PreviewShow()
        {
            Selection.PreviewShow();
        }

        [MenuAction("PreviewClear")]
        public void PreviewClear()
        {
            Selection.PreviewClear();
        }

        // Titan Properties End

        //Unit09.WA.IOS.007.001 - Undo System - Start
        public IUndoData CreateRestorePoint(AcwRestoreType type)
        {
			// The IUndoController work is delegated, so restore points capture the current
			// client's state. Data from one client is handed to whichever client is set when Undo
			// or Redo is called.
			return Selection.CreateRestorePoint(type);
        }

        public void Undo(IUndoData restorePointData)
        {
			Selection.Undo(restorePointData);
        }

        public void Redo(IUndoData restorePointData)
        {
			Selection.Redo(restorePointData);
        }
        //Unit09.WA.IOS.007.001 - Undo System - End


        //Unit09.WA.CL.034.008 - Super Master - Start
        public FixtureHandle ContextMasterFixtureHandle
        {
            // Read-only here; changes are reported through ContextMasterFixtureChanged.
            get { return Selection.ContextMasterFixtureHandle; }
        }

        public event EventHandler ContextMasterFixtureChanged;

        /// <summary>
        /// Raised both when the client reports a master change and once after every client swap.
        /// </summary>
        private void OnContextMasterFixtureChanged(object originalSender, EventArgs args)
        {
            if (ContextMasterFixtureChanged != null)
            {
                ContextMasterFixtureChanged(originalSender, args);
            }
        }
        //Unit09.WA.CL.034.008 - Super Masters - End

	    private ISelectionControllerClient contextSelection;
	}    
}
