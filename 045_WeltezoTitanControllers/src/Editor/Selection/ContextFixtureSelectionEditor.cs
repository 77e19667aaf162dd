/*
 * Exposes a fixture selection to the menu system as one menu provider by wrapping an
 * ISelectionControllerClient that does the actual selecting and undo work. Nearly every member
 * forwards straight to that client. The Selection setter is the hub: it moves event subscriptions
 * from the old client to the new one, then re-raises the selection, context fixture, master
 * fixture and control events under this object. RegisterInterfaces must run before selection
 * changes arrive, since the menu event it registers is fired by name on every forwarded change.
 * Two menu properties, Empty and Direction, mirror client state for menu clients.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Undo;
using Weltezo.Titan.PixelMapper.Info.Direction;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Titan.Controllers.Editor.Selection
{
    /// <summary>
    /// The same class is offered under three menu provider names, each with "fixtureHandle" as its
    /// default handle.
    /// </summary>
    [MenuProvider("Selection.Context", DefaultHandle = "fixtureHandle")]
    [MenuProvider("Selection.Context.Global", DefaultHandle = "fixtureHandle")]
    [MenuProvider("Selection.Context.Programmer", DefaultHandle = "fixtureHandle")]
    public class ContextFixtureSelectionEditor : ISelectionEditor, IUndoController
    {
        /// <summary>
        /// Client that holds the real selection; most members dereference it without a null check,
        /// so it must be assigned before they are used.
        /// </summary>
        protected ISelectionControllerClient contextSelection;
        /// <summary>
        /// Registers this object's menu actions and properties and fires its menu events; replacing
        /// it through Provider disposes the previous instance.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// The pattern interface is created here so that RegisterInterfaces and the Selection
        /// setter can use it before any client is attached.
        /// </summary>
        public ContextFixtureSelectionEditor()
        {
            PatternSelectInterface = new PatternSelectMenuInterface<FixtureHandle>();
        }

        /// <summary>
        /// Sets the Direction menu property back to its initial value (Direction.None, as
        /// constructed) and turns pattern repetition back on, without touching the client selection
        /// itself.
        /// </summary>
        public void Reset()
        {
            selectionDirection.Reset();
            PatternSelectInterface.RepeatPattern = true;
        }

        protected ActionProvider Provider
        {
            get { return actionProvider; }
            // The outgoing provider is disposed before the new one is stored, so a provider must
            // not be shared with another owner that still needs it.
            set
            {
                if (actionProvider != null)
                {
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }

        protected string RootNamespace { get; set; }

        /// <summary>
        /// Stores the namespace before registering the event, because OnSelectionChanged builds the
        /// fired event name from RootNamespace; registering here and firing there must give the
        /// same "{root}.FixtureSelectionChanged" string.
        /// </summary>
        public void RegisterInterfaces(string rootNamespace)
        {
            RootNamespace = rootNamespace;
            Provider.RegisterProvider(this, rootNamespace);

            Provider.RegisterEvent(string.Format("{0}.FixtureSelectionChanged", RootNamespace));

            PatternSelectInterface.RegisterInterfaces(RootNamespace);
        }

        protected PatternSelectMenuInterface<FixtureHandle> PatternSelectInterface { get; set; }

        /// <summary>
        /// Assigning the same client again does nothing; a different client (or null) triggers the
        /// full rewire and a burst of change notifications.
        /// </summary>
        public ISelectionControllerClient Selection
        {
            get { return contextSelection; }
            set
            {
                if (contextSelection != value)
                {
                    // Handlers come off the old client first so it can no longer raise events
                    // through this editor after being replaced.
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

                    // With no client the selection counts as empty, which keeps the Empty menu
                    // property meaningful after detaching.
                    Empty = contextSelection != null ? contextSelection.Empty : true;
                    // The pattern interface reads the client's PatternFilteredSelection, so it is
                    // cleared on null to avoid it holding a detached client's selection.
                    PatternSelectInterface.PatternSelection = contextSelection != null ? PatternFilteredSelection : null;

                    // All four notifications fire with this object as sender, because the context
                    // and selection state as a whole changed rather than through one event of the
                    // client.
                    OnContextSelectionChanged();
                    OnContextMasterFixtureChanged(this, EventArgs.Empty);
                    OnContextFixtureChanged(this, EventArgs.Empty);
                    OnContextControlChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ContextSelectionChanged;
        private void OnContextSelectionChanged()
        {
            if (ContextSelectionChanged != null)
            {
                ContextSelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each of these handlers passes the client's original sender on, so listeners see the
        /// client, not this editor, as the source.
        /// </summary>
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

        /// <summary>
        /// Clearing through the client creates an undo restore point; the direction is reset only
        /// when the user setting asks for it.
        /// </summary>
        [MenuAction("Clear", "Clear Fixture Selection", true)]
        public void ClearWithRestorePoint()
        {
            Selection.ClearWithRestorePoint();
            if ( actionProvider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.Direction") )
            {
                SelectionDirection = Direction.None;
            }
        }

        /// <summary>
        /// Same as ClearWithRestorePoint, but lets the caller choose whether every programmer's
        /// selection is cleared; the direction reset follows the same user setting.
        /// </summary>
        public void Clear(bool clearAllProgrammers)
        {
            Selection.Clear(clearAllProgrammers);
            if ( actionProvider.GetPropertyBoolean("UserSettings.Programmer.Editor.Fixtures.Clear.Direction") )
            {
                SelectionDirection = Direction.None;
            }
        }

        [MenuAction("SelectFixture", "Select Cue Fixture")]
        public void SelectFixture(Handle handle)
        {
            Selection.SelectFixture(handle);
        }

        [MenuAction("SelectFixtures", "Select Cue Fixtures")]
        public void SelectFixtures(string @group, List<int> handleIndexList)
        {
            Selection.SelectFixtures(@group, handleIndexList);
        }

        [MenuAction("PreviewSelectFixtures", typeof(MenuMultiSelectHandler))]
        public void PreviewSelectFixtures(string @group, List<int> handleIndexList)
        {
            Selection.PreviewSelectFixtures(@group, handleIndexList);
        }

        [MenuAction("SelectFixtureHandles", "Select Fixtures")]
        public void SelectFixtures(IEnumerable<FixtureHandle> handleList)
        {
            Selection.SelectFixtures(handleList);
        }

        [MenuAction("PreviewSelectFixtureHandles", typeof(FixtureHandleRangeHandler))]
        public void PreviewSelectFixtures(IEnumerable<FixtureHandle> handleList)
        {
            Selection.PreviewSelectFixtures(handleList);
        }

        /// <summary>
        /// Handles that are not FixtureHandle are dropped; the query is lazy, so the filtering
        /// happens when the client enumerates it, and an input with no fixture handles selects an
        /// empty set.
        /// </summary>
        [MenuAction("SelectFixturesFromHandles", "Select Fixtures")]
        public void SelectFixturesFromHandles(IEnumerable<Handle> handleList)
        {
            var fixtureHandles = from h in handleList where h is FixtureHandle select (FixtureHandle)h;

            SelectFixtures(fixtureHandles);
        }

        /// <summary>
        /// Preview variant of SelectFixturesFromHandles with the same lazy filtering of non-fixture
        /// handles.
        /// </summary>
        [MenuAction("PreviewSelectFixturesFromHandles", typeof(HandleRangeHandler))]
        public void PreviewSelectFixturesFromHandles(IEnumerable<Handle> handleList)
        {
            var fixtureHandles = from h in handleList where h is FixtureHandle select (FixtureHandle)h;

            PreviewSelectFixtures(fixtureHandles);
        }

        /// <summary>
        /// Menu entry point: uses a default-constructed SelectionPattern and, by the overload's
        /// default, creates a restore point.
        /// </summary>
        [MenuAction("SelectFixturesWithTitanIds", "Select Fixtures")]
        public void SelectFixturesWithTitanIds(IEnumerable<int> titanIds)
        {
            SelectFixturesWithTitanIds(titanIds, new SelectionPattern());
        }

        public void SelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern, bool createRestorePoint = true)
        {
            Selection.SelectFixturesWithTitanIds(titanIds, pattern, createRestorePoint);
        }

        public void SelectFixturesWithTitanIds(IEnumerable<AcwFixtureLocation> titanIds, SelectionPattern pattern)
        {
            Selection.SelectFixturesWithTitanIds(titanIds, pattern);
        }

        public void DeSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern)
        {
            Selection.DeSelectFixturesWithTitanIds(titanIds, pattern);
        }

        public void AddSelectFixturesWithTitanIds(IEnumerable<int> titanIds, SelectionPattern pattern)
        {
            Selection.AddSelectFixturesWithTitanIds(titanIds, pattern);
        }

        public void AddSelectFixturesWithTitanIds(IEnumerable<AcwFixtureLocation> titanIds, SelectionPattern pattern)
        {
            Selection.AddSelectFixturesWithTitanIds(titanIds, pattern);
        }

        public void SetNewSelection(IEnumerable<FixtureHandle> newSelection)
        {
            Selection.SetNewSelection(newSelection);
        }

        public bool Contains(int id)
        {
            return Selection.Contains(id);
        }

        /// <summary>
        /// Only sets a flag on the client; the effect shows up in whatever selection call comes
        /// next.
        /// </summary>
        [MenuAction("StartNewSelection", typeof(VoidHandler))]
        public void SetStartNewSelection()
        {
            StartNewSelection = true;
        }

        public bool StartNewSelection
        {
            get { return Selection.StartNewSelection; }
            set { Selection.StartNewSelection = value; }
        }

        public PatternFilteredHandleSelection<FixtureHandle> PatternFilteredSelection
        {
            get { return Selection.PatternFilteredSelection; }
        }

        public void ClearSelectionPattern()
        {
            Selection.ClearSelectionPattern();
        }

        public void SetSelectionPattern(SelectionPattern pattern)
        {
            Selection.SetSelectionPattern(pattern);
        }

        public SelectionPattern GetSelectionPattern()
        {
            return Selection.GetSelectionPattern();
        }

        /// <summary>
        /// Menu-visible direction; its initial value is Direction.None and Reset returns it there.
        /// </summary>
        [MenuProperty("Direction")]
        private readonly MenuProperty<Direction> selectionDirection = new MenuProperty<Direction>(Direction.None);

        private Direction SelectionDirection
        {
            get { return selectionDirection.Value; }
            set { selectionDirection.Value = value; }
        }

        /// <summary>
        /// Only changes whose author is something other than Owner are pushed into the client, so
        /// changes made by the owner itself do not call back into the client selection here.
        /// </summary>
        [MenuPropertyChanged("Direction")]
        protected void SelectionDirection_ValueChanged(object sender, EventArgs args)
        {
            ActionParameterChangedEventArgs parArgs = args as ActionParameterChangedEventArgs;
            // Events without ActionParameterChangedEventArgs carry no author and are ignored.
            if (parArgs != null && parArgs.Author != Weltezo.Menus.Property.MenuPropertyAuthorCredentials.Owner)
            {
                SetSelectionDirection(SelectionDirection);
            }
        }

        public void SetSelectionDirection(Direction direction)
        {
            Selection.SetSelectionDirection(direction);
        }

        public Direction GetSelectionDirection()
        {
            return Selection.GetSelectionDirection();
        }

        /// <summary>
        /// Backing value for the Empty menu property; it is refreshed on client replacement and on
        /// each forwarded selection change.
        /// </summary>
        [MenuProperty("Empty")]
        protected readonly MenuProperty<bool> selectionEmpty = new MenuProperty<bool>(true);

        public List<FixtureHandle> SelectedFixtures
        {
            get { return Selection.SelectedFixtures; }
        }

        /// <summary>
        /// Unlike the other members this one tolerates a missing client and returns a fresh empty
        /// list.
        /// </summary>
        public List<FixtureHandle> AllSelectedFixtures
        {
            get
            {
                if (Selection != null)
                {
                    return Selection.AllSelectedFixtures;
                }

                return new List<FixtureHandle>();
            }
        }

        [MenuAction("GetAllSelectedFixtureIds", null, true)]
        public List<int> GetAllSelectedFixtureIds()
        {
            return this.Selection.GetAllSelectedFixtureIds();
        }

        [MenuAction("GetSelectedFixtureIds", null, true)]
        public List<int> GetSelectedFixtureIds()
        {
            return this.Selection.GetSelectedFixtureIds();
        }

        /// <summary>
        /// The setter is protected because Empty is driven only from client state, never by
        /// callers.
        /// </summary>
        public bool Empty
        {
            get { return selectionEmpty.Value; }
            protected set { selectionEmpty.Value = value; }
        }

        public FixtureHandle ContextFixtureHandle
        {
            get { return Selection.ContextFixtureHandle; }
            set { Selection.ContextFixtureHandle = value; }
        }

        [MenuAction("SetContextFixtureHandle")]
        public void SetContextFixtureHandle(FixtureHandle handle)
        {
            ContextFixtureHandle = handle;
        }

        public int ContextFixtureId
        {
            get { return Selection.ContextFixtureId; }
        }

        /// <summary>
        /// Builds positions from the pattern-ordered handles; with a direction mask the result is
        /// one-dimensional, otherwise it is the raw order grid shifted to start at X zero.
        /// </summary>
        public List<AcwFixtureLocation> GetFixtureLocations()
        {
            var handles = PatternFilteredSelection.GetHandleOrder().ToArray();

            // The factory may return null for a direction, which selects the grid branch below.
            DirectionInfo mask = DirectionMaskFactory.Create(GetSelectionDirection());
            if (mask != null)
            {
                float minX;
                float minY;
                // Fills minX and minY from the handle set; both are then passed to the mask for
                // every fixture.
                handles.Max(out minX, out minY);
                var output = new List<AcwFixtureLocation>(handles.Length);

                // Each location starts from the fixture id and its order coordinates before the
                // mask rewrites it.
                foreach (AcwFixtureLocation acwFixtureLocation in handles.Select(x => new AcwFixtureLocation(x.Handle.FixtureId, x.OrderX, x.OrderY)))
                {
                    acwFixtureLocation.XPosition = mask.GetConvertedFixtureLocation(acwFixtureLocation, minX, minY);
                    // In the masked branch every fixture sits on a single row, so Y is always
                    // zero.
                    acwFixtureLocation.YPosition = 0;
                    output.Add(acwFixtureLocation);
                }

                return output;
            }

            {
                // Shifts X so the smallest OrderX becomes zero, for example OrderX 3, 5, 4 gives
                // XPosition 0, 2, 1 while OrderY is kept; with no handles the minimum falls back
                // to 0 and the list is empty.
                float minOrder = handles.Length > 0 ? handles.Min((h => h.OrderX)) : 0;
                return handles.Select(h => new AcwFixtureLocation
                {
                    Id = h.Handle.FixtureId,
                    XPosition = h.OrderX - minOrder,
                    YPosition = h.OrderY,
                }).ToList();
            }
        }

        public event EventHandler<FixtureSelectionChangedEventArgs> SelectionChanged;
        /// <summary>
        /// Empty is updated before listeners run so they read the new state; the menu event is
        /// fired afterwards by the name registered in RegisterInterfaces.
        /// </summary>
        private void OnSelectionChanged(object originalSender, FixtureSelectionChangedEventArgs args)
        {
            Empty = Selection.Empty;

            if (SelectionChanged != null)
            {
                SelectionChanged(originalSender, args);
            }

            // The name is formatted from RootNamespace, so RegisterInterfaces must have run before
            // the first forwarded change for it to match the registered event.
            Provider.BeginFireEvent(string.Format("{0}.FixtureSelectionChanged", RootNamespace));
        }

        public event EventHandler ContextFixtureChanged;
        private void OnContextFixtureChanged(object originalSender, EventArgs args)
        {
            if (ContextFixtureChanged != null)
            {
                ContextFixtureChanged(originalSender, args);
            }
        }

        /// <summary>
        /// Passes grouped handles to the client; the consecutive flag chooses how the groups are
        /// interleaved in the new order.
        /// </summary>
        public void SetFixtureOrder(bool consecutive, IEnumerable<IEnumerable<FixtureHandle>> groupedSelection)
        {
            Selection.SetFixtureOrder(consecutive, groupedSelection);
        }

        [MenuAction("SetRandomFixtureOrder", "Randomise Selection Order")]
        public void SetRandomFixtureOrder()
        {
            Selection.SetRandomFixtureOrder();
        }

        [MenuAction("SelectMasters", typeof(VoidHandler))]
        public void SelectMasters()
        {
            Selection.SelectMasters();
        }

        [MenuAction("SelectMultipleCells", "Select Multiple Cells")]
        public void SelectMultipleCells(IEnumerable<int> cellUserNumbers)
        {
            Selection.SelectMultipleCells(cellUserNumbers);
        }

        [MenuAction("SelectCells", "Select Cells")]
        public void SelectCells(int cellUserNumber)
        {
            Selection.SelectCells(cellUserNumber);
        }

        [MenuAction("SelectAllCells", "Select All Cells")]
        public void SelectAllCells()
        {
            // The menu action always passes false for retainNoCellMasters; code that needs true
            // calls the overload below.
            Selection.SelectAllCells(false);
        }

        public void SelectAllCells(bool retainNoCellMasters)
        {
            Selection.SelectAllCells(retainNoCellMasters);
        }

        public IEnumerable<FixtureHandle> SuperFixtureHandles
        {
            get { return Selection.SuperFixtureHandles; }
        }

        public FixtureControlHandle ContextControl
        {
            get { return Selection.ContextControl; }
        }

        public IEnumerable<FixtureControlHandle> SelectedControls
        {
            get { return Selection.SelectedControls; }
        }

        public bool SelectedControlsEmpty
        {
            get { return Selection.SelectedControlsEmpty; }
        }

        /// <summary>
        /// Returns the client's result, which tells whether the toggle applied.
        /// </summary>
        public bool ToggleControl(FixtureControlHandle controlHandle)
        {
            return Selection.ToggleControl(controlHandle);
        }

        public void SetSelectedControl(int controlId)
        {
            Selection.SetSelectedControl(controlId);
        }

        public event EventHandler ContextControlChanged;
        private void OnContextControlChanged(object originalSender, EventArgs args)
        {
            if (ContextControlChanged != null)
            {
                ContextControlChanged(originalSender, args);
            }
        }

        [MenuAction("PreviewBeginSelect", typeof(VoidHandler))]
        public void PreviewBeginSelect()
        {
            Selection.PreviewBeginSelect();
        }

        [MenuAction("PreviewShow", typeof(VoidHandler))]
        public void PreviewShow()
        {
            Selection.PreviewShow();
        }

        [MenuAction("PreviewClear", typeof(VoidHandler))]
        public void PreviewClear()
        {
            Selection.PreviewClear();
        }

        /// <summary>
        /// Undo support is fully delegated, so restore points hold the client's state and contain
        /// nothing of this editor's Direction or Empty properties.
        /// </summary>
        public IUndoData CreateRestorePoint(AcwRestoreType type)
        {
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

        public FixtureHandle ContextMasterFixtureHandle
        {
            get { return Selection.ContextMasterFixtureHandle; }
        }

        public event EventHandler ContextMasterFixtureChanged;
        /// <summary>
        /// Like the other forwarders, it raises the event with whichever sender it received: the
        /// client when forwarded, this object when raised from the Selection setter.
        /// </summary>
        private void OnContextMasterFixtureChanged(object originalSender, EventArgs args)
        {
            if (ContextMasterFixtureChanged != null)
            {
                ContextMasterFixtureChanged(originalSender, args);
            }
        }
    }
}
