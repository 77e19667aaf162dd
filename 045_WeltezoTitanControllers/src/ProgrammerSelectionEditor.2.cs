/*
 * Keeps the programmer's fixture selection in step with the programmer service and saves a
 * separate selection for each programmer. Fixture changes, handle releases and programmer switches
 * arrive as events. The first two update a set of programmer fixture pairs and mark the cached
 * maximum order as stale. A switch saves the current selection under the previous programmer, then
 * applies a copied, restored, shifted or merged selection and pushes its fixture locations to the
 * service. The full selection uses this class as its order delegate, so new positions come from
 * GetMaxOrder, which rebuilds its cached value from the programmer cue only when it is stale.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Clients.Android;
    using Weltezo.Menus;
    using Weltezo.Personality.Pixels;
    using Weltezo.Screens.Layout;
    using Weltezo.Titan.Controllers.Elements.Cues;
    using Weltezo.Titan.Controllers.Events;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Handles.State;
    using Weltezo.Titan.Controllers.Handles.Visual;
    using Weltezo.Titan.Controllers.HandleSelection;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Session;

    using Wintellect.PowerCollections;

    [MenuProvider("Programmer.Editor.Selection")]
    [MenuProvider("Palette.Selection")]
    public class ProgrammerSelectionEditor : SelectionEditorBase, IOrderDelegate
    {
        #region Constructors

        /// <summary>
        /// Setting FullSelection.OrderDelegate here makes the selection call back into GetMaxOrder
        /// when it needs the highest order position already in use.
        /// </summary>
        public ProgrammerSelectionEditor(string rootNamespace, HandleController handles, FixtureController fixtures, HistoryController history, ProgrammerController programmers, GroupController groups)
            : base(rootNamespace, handles, fixtures, history)       
        {
            this.Groups = groups;
            this.FullSelection.OrderDelegate = this;

            this.Fixtures.ProgrammerFixturesChanged += this.Fixtures_ProgrammerFixturesChanged;
            this.Handles.HandleReleased += this.Handles_HandleReleased;

            this.ProgrammerHandles = new Set<HandleOrderPair<FixtureHandle>>();

            this.Programmers = programmers;
            programmers.ProgrammerChanged += this.OnProgrammerChanged;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The ClientId of this session goes with every call to the programmer service below.
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return this.Fixtures.Session;
            }
        }

        protected GroupController Groups { get; set; }


        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// ToList takes a snapshot, so later changes to ProgrammerHandles do not alter a sequence
        /// the caller already holds.
        /// </summary>
        public IEnumerable<FixtureHandle> GetProgrammerFixtures()
        {
            return (from pair in this.ProgrammerHandles select pair.Handle).ToList();
        }

        [MenuAction("SelectProgrammer", "Select Programmer Fixtures", false)]
        public void SelectProgrammer()
        {
            // The fixtures in the programmer cue are sorted with FixtureLocation.XYComparer before
            // their ids are passed on, so they are added to the selection in grid position order
            // rather than in the cue's stored order.
            PlaybackCueStateInfo programmerCueState = this.Programmers.GetProgrammerCueHandle().Info;

            this.AddSelectFixturesWithTitanIds(
                programmerCueState.Cue.FixturesInThisCue.OrderBy(l => l, FixtureLocation.XYComparer.Instance).Select(l => l.Id));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sends newly added fixture locations to the programmer for the current programmer ids.
        /// Nothing is sent when there is no programmer, when the current programmer is not valid,
        /// or when the list is null or empty.
        /// </summary>
        protected void UpdateEditorSelection(List<FixtureLocation> addEditFixtures, List<int> removeEditFixtures)
        {
            // Update Programmer Positions
            if (this.Programmer != null && this.Programmers.IsCurrentProgrammerValid())
            {
                try
                {
                    if (addEditFixtures != null && addEditFixtures.Count > 0)
                    {
                        this.Programmer.AddEditFixturesOrdered(addEditFixtures, this.Programmers.CurrentProgrammerIds, this.Session.ClientId);
                    }
                }
                catch (System.ServiceModel.FaultException fe)
                {
                    Weltezo.General.ExceptionHandling.ExceptionManager.LogException(fe, System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole edit order from FullSelection and sends it in one call. Each pair's
        /// OrderX and OrderY become the location's X and Y, so a pair for fixture 12 at OrderX 3,
        /// OrderY 0 is sent as Id 12, X 3, Y 0.
        /// </summary>
        protected override void UpdateEditFixturesOrder()
        {
            List<FixtureLocation> fixtureEditOrder = this.FullSelection.GetHandleOrder().Select(
                item => new FixtureLocation { Id = item.Handle.FixtureId, XPosition = item.OrderX, YPosition = item.OrderY }).ToList();

            this.Programmer.UpdateEditFixturesOrder(fixtureEditOrder, this.Programmers.CurrentProgrammerIds, this.Session.ClientId);
        }

        protected override void OnSelectionChanged(
            ICollection<HandleOrderPair<FixtureHandle>> addedFixtures,
            ICollection<HandleOrderPair<FixtureHandle>> removedFixtures,
            ICollection<HandleOrderPair<FixtureHandle>> patternAddedFixtures,
            ICollection<HandleOrderPair<FixtureHandle>> patternRemovedFixtures,
            bool updateEditOrder)
        {
            // Control handles belong to their fixtures, so controls for fixtures that leave the
            // selection are dropped before the base class handles the change.
            if (this.ControlSelection.Count > 0)
            {
                // remove any selected control handles for handles removed from the selection
                foreach (HandleOrderPair<FixtureHandle> pair in removedFixtures)
                {
                    this.RemoveFixtureControls(pair.Handle);
                }
            }

            base.OnSelectionChanged(addedFixtures, removedFixtures, patternAddedFixtures, patternRemovedFixtures, updateEditOrder);

            {
                // Update Programmer Positions
                var addedFixtureLocations = patternAddedFixtures.Select(
                    item => new FixtureLocation { Id = item.Handle.FixtureId, XPosition = item.OrderX, YPosition = item.OrderY }).ToList();

                List<int> fixturesPositionRemove = new List<int>(patternRemovedFixtures.Select(item => item.Handle.FixtureId));

                UpdateEditorSelection(addedFixtureLocations, fixturesPositionRemove);
            }
        }

        /// <summary>
        /// Matches are gathered first and removed in a second loop, so ControlSelection is not
        /// changed while it is being enumerated. Every control handle with the same FixtureId is
        /// removed, not just the first one found.
        /// </summary>
        private void RemoveFixtureControls(FixtureHandle handle)
        {
            List<FixtureControlHandle> removeHandles = new List<FixtureControlHandle>();
            foreach (FixtureControlHandle fixtureControlHandle in this.ControlSelection)
            {
                if (fixtureControlHandle.FixtureId == handle.FixtureId)
                {
                    removeHandles.Add(fixtureControlHandle);
                }
            }

            foreach (FixtureControlHandle removeHandle in removeHandles)
            {
                this.ControlSelection.Remove(removeHandle);
            }
        }

        #endregion

        public override void Reset()
        {
            base.Reset();

            // The null check lets Reset run even when ProgrammerHandles has not been set yet.
            // Clearing the handles also invalidates the cached maximum order.
            if (this.ProgrammerHandles != null)
            {
                this.ProgrammerHandles.Clear();
            }
            this.orderValid = false;
        }

        protected Set<HandleOrderPair<FixtureHandle>> ProgrammerHandles { get; set; }
        /// <summary>
        /// Saved selections, one for each programmer. An entry is written for the previous
        /// programmer when the active programmer changes, and is read back by
        /// RestorePreviousSelection and MergeBothSelections.
        /// </summary>
        private Dictionary<AcwProgrammerIdPair, SelectionEditorBaseSelectionData> programmerFixtureSelections = new Dictionary<AcwProgrammerIdPair, SelectionEditorBaseSelectionData>();

        private ProgrammerController Programmers { get; set; }

        /// <summary>
        /// Only releases that are not moves take a fixture out of the programmer set. The handle is
        /// converted to a HandleOrderPair, so the Set finds the entry only if that pair compares
        /// equal to the stored one.
        /// </summary>
        private void Handles_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            if (e.Handle is FixtureHandle && !e.IsMove)
            {
                HandleOrderPair<FixtureHandle> pair = (HandleOrderPair<FixtureHandle>)(FixtureHandle)e.Handle;
                this.ProgrammerHandles.Remove(pair);
                this.orderValid = false;
            }
        }

        /// <summary>
        /// Additions are applied before removals, so a pair present in both collections ends up out
        /// of the set. The pattern collections of the event are not used here.
        /// </summary>
        private void Fixtures_ProgrammerFixturesChanged(object sender, FixtureSelectionChangedEventArgs e)
        {      
            this.ProgrammerHandles.AddMany(e.FullSelectionAddedFixtures);
            this.ProgrammerHandles.RemoveMany(e.FullSelectionRemovedFixtures);
            this.orderValid = false;
        }

        /// <summary>
        /// Only Blind, Select and KeyFrameSelect changes are handled, and only when there was a
        /// previous programmer and it differs from the new one; every other change leaves the
        /// selection alone.
        /// </summary>
        private void OnProgrammerChanged(object sender, ProgrammerChangedEventArgs e)
        {
            if (e.ChangeType == ProgrammerChangeEventTypes.Blind || e.ChangeType == ProgrammerChangeEventTypes.Select || e.ChangeType == ProgrammerChangeEventTypes.KeyFrameSelect)
            {
                if (e.PreviousProgrammer != AcwProgrammerIdPair.Empty)
                {
                    if (e.Programmer != e.PreviousProgrammer)
                    {
                        // only save and clear the selection for a new programmer.
                        // in the event of a valid copy selection type instead only copy the selection to the new programmer
                        if (e.CopySelectionType != CopySelectionType.None)
                        {
                            // when e.CopySelectionType is None the programmerFixtureSelections is not updated and the current selection remains
                            if (this.programmerFixtureSelections.ContainsKey(e.PreviousProgrammer))
                            {
                                this.programmerFixtureSelections.Remove(e.PreviousProgrammer);
                            }

                            SelectionEditorBaseSelectionData saveData = this.SaveSelectionData();
                            this.programmerFixtureSelections.Add(e.PreviousProgrammer, saveData);

                            var selectionData = new SelectionEditorBaseSelectionData();
                            switch (e.CopySelectionType)
                            {
                                case CopySelectionType.None:
                                    // just leave the current selection intact
                                    return;
                                case CopySelectionType.CopyExistingSelection:
                                    // The same data object is now stored for the previous
                                    // programmer and also applied to the new one.
                                    selectionData = saveData;
                                    break;
                                case CopySelectionType.RestorePreviousSelection:
                                    // If the programmer has no stored selection, an empty
                                    // selection is used instead.
                                    if (!this.programmerFixtureSelections.TryGetValue(e.Programmer, out selectionData))
                                    {
                                        selectionData = new SelectionEditorBaseSelectionData();
                                    }
                                    break;
                                case CopySelectionType.CopyAndShiftSelection:
                                    // Saved data shares its pairs with the live selection, which
                                    // takes the shift, so the entry stored for the previous
                                    // programmer gets copies.
                                    selectionData = this.SaveSelectionData();
                                    // saveData is the object already stored in the dictionary at
                                    // the previous programmer's key, so giving it a fresh
                                    // selection filled from the current pairs changes that stored
                                    // entry directly.
                                    saveData.SelectedFixtures = new PanelHandleSelection<FixtureHandle>(this.Handles) { SelectionState = SelectionState.None };
                                    saveData.SelectedFixtures.Set(selectionData.SelectedFixtures);
                                    selectionData.SelectedFixtures.ShiftSelectionToBaseCoordinates();
                                    break;

                                // Applicable for Keyframe selection only
                                case CopySelectionType.MergeBothSelections:
                                    // Merging adds the current selection to the stored one for the
                                    // target programmer. With no stored entry, the current
                                    // selection is used as it is.
                                    if (!this.programmerFixtureSelections.TryGetValue(e.Programmer, out selectionData))
                                    {
                                        selectionData = saveData;
                                        break;
                                    }

                                    // Set Startnew flag as false for second selection so that new selection is added to previous
                                    selectionData.SelectedFixtures.StartNew = false;
                                    selectionData.SelectedFixtures.Add(saveData.SelectedFixtures);
                                    break;
                            }

                            // clear the current selection first
                            // Common for All the Copy/Select Options.
                            this.SetSelection(selectionData);

                            // The string matches the Palette.Selection menu provider name of this
                            // class; an editor opened under that root namespace changes its local
                            // selection but sends nothing to the programmer.
                            if (selectionData.SelectedFixtures != null && this.GetRootNamespace() != "Palette.Selection")
                            {
                                // set the selection if we are not in a Palette Editor
                                List<FixtureLocation> fixturesLocations = selectionData.SelectedFixtures.GetSelectedItemsLocations();
                                if (e.CopySelectionType == CopySelectionType.MergeBothSelections)
                                {
                                    // Display the selection to the editor model that should contain both selections.
                                    this.Programmer.AddEditFixturesOrdered(fixturesLocations, e.Programmer, this.Session.ClientId);
                                }
                                else
                                {
                                    // Display the selection to the editor model
                                    this.Programmer.SetEditFixturesOrdered(fixturesLocations, e.Programmer, this.Session.ClientId);
                                }
                            }

                            // set the start new flag
                            this.StartNewSelection = true;
                        }
                    }
                }
            }
        }
        #region Overrides of SelectionEditorBase
        /// <summary>
        /// Save selection data also saves any selected groups
        /// </summary>
        public override SelectionEditorBaseSelectionData SaveSelectionData()
        {
            // The base class builds the fixture selection data; only the user-selected groups are
            // added here, and only when a GroupController was supplied.
            var selectionData = base.SaveSelectionData(); 

            if (this.Groups != null)
            {
                // save any user selected groups      
                selectionData.UserSelectedGroups = this.Groups.GetUserSelectedGroups();
            }

            return selectionData;
        }

        /// <summary>
        /// Set selection, and using SelectionEditorBaseSelectionData also restores userSelectedGroups
        /// </summary>
        public override void SetSelection(SelectionEditorBaseSelectionData data)
        {
            base.SetSelection(data);
            // When data.UserSelectedGroups is null, the group controller keeps its current
            // user-selected groups.
            if (this.Groups != null && data.UserSelectedGroups != null)
            {
                // Restore userSelectedGroups
                this.Groups.RestoreUserSelectedGroups(data.UserSelectedGroups);
            }
        }

        #endregion

        /// <summary>
        /// Reads TitanProgrammers from the ProgrammerController on every access, so each call
        /// reaches whatever programmer service the controller holds at that time.
        /// </summary>
        private Weltezo.Acw.Titan.IProgrammer Programmer
        {
            get
            {
                return this.Programmers.TitanProgrammers;
            }
        }
        
        #region Implementation of IOrderDelegate

        /// <summary>
        /// Returns the larger of the cached cue maximum and FullSelection's own maximum. The cache
        /// is rebuilt only when orderValid is false: if there are programmer handles, it becomes
        /// the largest XPosition among the programmer cue's fixtures, or -1 when the cue has none.
        /// For cue positions 2, 5 and 3 and a selection maximum of 7, the result is 7. With no
        /// programmer handles, the cache is -1, so the result is the selection's maximum if that is
        /// above -1.
        /// </summary>
        public float GetMaxOrder()
        {
            if (!this.orderValid)
            {
                if (this.ProgrammerHandles.Count > 0)
                {
                    this.maxOrder = -1;

                    PlaybackCueStateInfo programmerCueState = this.Programmers.GetProgrammerCueHandle().Info;

                    if (programmerCueState.Cue.FixturesInThisCue.Count > 0)
                    {
                        this.maxOrder = (from currentFixture in programmerCueState.Cue.FixturesInThisCue select currentFixture.XPosition).Max();
                    }
                }
                else
                {
                    this.maxOrder = -1;
                }

                this.orderValid = true;
            }
            
            return Math.Max(this.maxOrder, this.FullSelection.GetSelectionMaxOrder());
        }

        /// <summary>
        /// Cleared by Reset, by handle releases and by programmer fixture changes, so the next
        /// GetMaxOrder call reads the cue again.
        /// </summary>
        private bool orderValid;

        /// <summary>
        /// Starts at -1, which marks that there are no programmer positions.
        /// </summary>
        private float maxOrder = -1;

        #endregion
    }
}
