/*
 * Keeps a per-programmer fixture selection and pushes ordered edit fixtures to the programmer
 * service. The editor tracks which fixture handles belong to the current programmer from fixture
 * and handle events. It also caches the highest X order found in the programmer cue, and that
 * cache is invalidated whenever the tracked handles change. When the programmer switches, the
 * outgoing selection is stored under the previous programmer's id and a new one is chosen by copy
 * mode. The chosen selection is then applied, and its fixture locations are sent to the new
 * programmer. As the selection's order delegate, the editor reports existing cue positions and the
 * maximum order so new handles can be placed after them.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using System.Linq;
using Wintellect.PowerCollections;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.HandleSelection;
using Weltezo.Acw;
using System.Collections.Generic;
using System;
using System.Diagnostics;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// The same class serves two menu namespaces, and the root namespace decides later whether a
    /// programmer switch writes edit fixtures back to the programmer.
    /// </summary>
    [MenuProvider("Programmer.Editor.Selection")]
    [MenuProvider("Palette.Selection")]
    public class ProgrammerSelectionEditor : SelectionEditorBase, IOrderDelegate
    {
        /// <summary>
        /// Forwards to the fixture controller's session, whose client id is passed with every
        /// programmer edit call below.
        /// </summary>
        public Session.ITitanSession Session
        {
            get { return Fixtures.Session; }
        }
        protected GroupController Groups { get; set; }
        /// <summary>
        /// Selections saved per programmer id, written when switching away from a programmer and
        /// read back when restoring or merging into it.
        /// </summary>
        protected Dictionary<AcwProgrammerIdPair, SelectionEditorBaseSelectionData> programmerFixtureSelections = new Dictionary<AcwProgrammerIdPair, SelectionEditorBaseSelectionData>();
        /// <summary>
        /// While false, GetMaxOrder rescans the programmer cue. Handle release, programmer fixture
        /// changes and Reset clear it.
        /// </summary>
        private bool orderValid = false;
        /// <summary>
        /// Cached highest X position in the programmer cue, or -1 when there are no programmer
        /// handles or the cue is empty.
        /// </summary>
        private float maxOrder = -1;
		public ProgrammerSelectionEditor(string rootNamespace, HandleController handles, FixtureController fixtures, HistoryController history, ProgrammerController programmers, GroupController groups)
			: base(rootNamespace, handles, fixtures, history)
        {
            Groups = groups;
            // Registers this editor as the full selection's order delegate, so the selection asks
            // it for existing orders and the maximum order.
            FullSelection.OrderDelegate = this;
            Fixtures.ProgrammerFixturesChanged += Fixtures_ProgrammerFixturesChanged;
            Handles.HandleReleased += Handles_HandleReleased;
            ProgrammerHandles = new Set<HandleOrderPair<FixtureHandle>>();
            Programmers = programmers;
            programmers.ProgrammerChanged += OnProgrammerChanged;
        }

        private ProgrammerController Programmers { get; set; }

        private void Handles_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            // Only non-move releases of fixture handles drop the handle. A move keeps the fixture
            // in the programmer.
            if (e.Handle is FixtureHandle && !e.IsMove)
            {
                // The released handle is turned into the pair type the set stores so it can be
                // removed from it.
                var handle = (HandleOrderPair<FixtureHandle>)(FixtureHandle)e.Handle;
                ProgrammerHandles.Remove(handle);
                orderValid = false;
            }
        }

        protected override void Clear(bool clearSolo, bool clearAllProgrammers)
        {
            base.Clear(clearSolo, clearAllProgrammers);
            if(clearAllProgrammers)
            {
                // Only the saved per-programmer entries are emptied. The keys and their saved
                // groups stay in the dictionary.
                foreach (var fixtureSelection in programmerFixtureSelections)
                {
                    fixtureSelection.Value.SelectedFixtures.Clear();
                }
            }
        }

        protected Set<HandleOrderPair<FixtureHandle>> ProgrammerHandles { get; set; }
        
        private void Fixtures_ProgrammerFixturesChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            // Additions are applied before removals, so a fixture reported in both lists ends up
            // absent.
            this.ProgrammerHandles.AddMany(e.FullSelectionAddedFixtures);
            this.ProgrammerHandles.RemoveMany(e.FullSelectionRemovedFixtures);
            orderValid = false;
        }

        private void OnProgrammerChanged(object sender, ProgrammerChangedEventArgs e)
        {
            if (e.ChangeType == ProgrammerChangeEventTypes.Blind || e.ChangeType == ProgrammerChangeEventTypes.Select || e.ChangeType == ProgrammerChangeEventTypes.KeyFrameSelect)
            {
                // A switch is handled only when there was a previous programmer, the target is a
                // different one, and a copy mode was requested.
                if(e.PreviousProgrammer != AcwProgrammerIdPair.Empty && e.Programmer != e.PreviousProgrammer && e.CopySelectionType != CopySelectionType.None)
                {
                    //Save the old selection

                    if(this.programmerFixtureSelections.ContainsKey(e.PreviousProgrammer))
                    {
                        // Dictionary.Add throws on a duplicate key, so any older entry for the
                        // previous programmer is dropped first.
                        this.programmerFixtureSelections.Remove(e.PreviousProgrammer);
                    }

                    // Saved before the switch because the copy-existing and merge modes reuse
                    // this same object rather than building a new one.
                    var currentSelection = SaveSelectionData();
                    this.programmerFixtureSelections.Add(e.PreviousProgrammer, currentSelection);

                    // Placeholder only. Every case below either replaces it or returns.
                    SelectionEditorBaseSelectionData selectionData = new SelectionEditorBaseSelectionData();
                    switch(e.CopySelectionType)
                    {
                        case CopySelectionType.CopyExistingSelection:
                            selectionData = currentSelection;
                            break;
                        case CopySelectionType.RestorePreviousSelection:
                            // If the target programmer was never saved, it starts from an empty
                            // selection.
                            if (!programmerFixtureSelections.TryGetValue(e.Programmer, out selectionData))
                            {
                                selectionData = new SelectionEditorBaseSelectionData();
                            }
                            break;
                        case CopySelectionType.CopyAndShiftSelection:
                            // Saved data shares its pairs with the live selection, which takes the
                            // shift, so the entry stored for the previous programmer gets copies.
                            selectionData = SaveSelectionData();
                            currentSelection.SelectedFixtures = new PanelHandleSelection<FixtureHandle>(Handles) { SelectionState = SelectionState.None };
                            currentSelection.SelectedFixtures.Set(selectionData.SelectedFixtures);
                            selectionData.SelectedFixtures.ShiftSelectionToBaseCoordinates();
                            break;
                        case CopySelectionType.None:
                            return; //Do nothing
                        case CopySelectionType.MergeBothSelections:
                            // The target's saved selection is extended in place with the current
                            // fixtures, so its dictionary entry now holds the merged result.
                            // Without a saved entry the current selection is used unchanged.
                            if (programmerFixtureSelections.TryGetValue(e.Programmer, out selectionData))
                            {
                                selectionData.SelectedFixtures.StartNew = false;
                                selectionData.SelectedFixtures.Add(currentSelection.SelectedFixtures, false);
                            }
                            else
                            {
                                selectionData = currentSelection;
                            }
                            break;
                    }

                    //Restore the selection for the new programmer
                    SetSelection(selectionData);

                    // The palette instance applies the selection locally but never writes edit
                    // fixtures to the programmer.
                    if (selectionData.SelectedFixtures != null && this.GetRootNamespace() != "Palette.Selection")
                    {
                        //Update the Handles that are added with the handle and order into the AcwFixtureLocation
                        var handles = selectionData.SelectedFixtures.GetSelectedItemsLocations();
                        // Merging adds the locations to the target's existing edit fixtures. All
                        // other modes replace that programmer's edit fixtures with exactly these
                        // locations.
                        if (e.CopySelectionType == CopySelectionType.MergeBothSelections)
                        {
                            this.Programmer.AddEditFixturesOrdered(handles, e.Programmer, Session.ClientId);   
                        }
                        else
                        {
                            this.Programmer.SetEditFixturesOrdered(handles, e.Programmer, Session.ClientId);    
                        }
                    }
                    
                    // The next selection action after a switch starts fresh instead of extending
                    // the restored one.
                    StartNewSelection = true;
                }
            }
        }

        public override SelectionEditorBaseSelectionData SaveSelectionData()
        {
            var ret = base.SaveSelectionData();

            //Save the user selected groups to memory
            if (Groups != null)
            {
                // Group choices are captured alongside the fixture selection so a later switch
                // back can restore both.
                ret.UserSelectedGroups = Groups.GetUserSelectedGroups();
            }
            return ret;
        }

        public override void SetSelection(SelectionEditorBaseSelectionData data)
        {
            //Restore the selection for the new programmer
            base.SetSelection(data);
            // With no saved groups, the current user-selected groups are left as they are.
            if (Groups != null && data.UserSelectedGroups != null)
            {
                //Restore the user selected Groups saved previously
                Groups.RestoreUserSelectedGroups(data.UserSelectedGroups);
            }
        }

        public IEnumerable<FixtureHandle> GetProgrammerFixtures()
        {
            // Returns a copied list, so later changes to the tracked set do not affect callers.
            return ProgrammerHandles.Select(pair => pair.Handle).ToList();
        }
        
        /// <summary>
        /// This is a special menu function that allows you to select the fixtures from the current programmer as editor handles.
        /// </summary>
        [MenuAction("SelectProgrammer", "Select Programmer Fixtures", false, MenuAPIVisibility.Off)]
        public void SelectProgrammer()
        {
            var handle = Programmers.GetProgrammerCueHandle();
            var info = handle.Info;

            // Cue fixtures are sorted with the XY comparer before their ids are selected, so
            // selection order follows the stored cue positions.
            AddSelectFixturesWithTitanIds(info.Cue.FixturesInThisCue.OrderBy(l => l, AcwFixtureLocation.XYComparer.Instance).Select(l => l.Id));
        }

        protected void UpdateEditorSelection(List<AcwFixtureLocation> addEditFixtures, List<int> removeEditFixtures)
        {
            // Nothing is sent when there is no programmer service or the current programmer is not
            // valid.
            if(this.Programmer != null && Programmers.IsCurrentProgrammerValid())
            {
                try
                {
                    if (addEditFixtures != null && addEditFixtures.Count > 0)
                    {
                        this.Programmer.AddEditFixturesOrdered(addEditFixtures, this.Programmers.CurrentProgrammerIds, Session.ClientId);   
                    }
                }
                catch(System.ServiceModel.FaultException e)
                {
                    // A service fault is logged and swallowed, so a failed edit update leaves the
                    // local selection change in place.
                    ExceptionManager.LogException(e, TraceEventType.Error);
                }
            }
        }

        protected override void UpdateEditFixturesOrder()
        {
            //Save the edit
            var handles = FullSelection.GetHandleOrder(false).Select(item =>
                new AcwFixtureLocation { Id = item.Handle.FixtureId, XPosition = item.OrderX, YPosition = item.OrderY }).ToList();

            // Sends the full selection's current X/Y order for each handle to the current
            // programmer.
            this.Programmer.UpdateEditFixturesOrder(handles, Programmers.CurrentProgrammerIds, Session.ClientId);
        }
        
        protected override void OnSelectionChanged(ICollection<HandleOrderPair<FixtureHandle>> addedFixtures, ICollection<HandleOrderPair<FixtureHandle>> removedFixtures, ICollection<HandleOrderPair<FixtureHandle>> patternAddedFixtures, ICollection<HandleOrderPair<FixtureHandle>> patternRemovedFixtures,bool updateEditOrder)
        {
            // Control handles are only pruned when some are selected. Each removed fixture loses
            // its controls before the base class reports the change.
            if(ControlSelection.Count > 0)
            {
                //Any fixture deletion has to also remove its fixture controls to the controls selection
                foreach(HandleOrderPair<FixtureHandle> fixturePair in removedFixtures)
                {
                    this.RemoveFixtureControls(fixturePair.Handle);
                }
            }

            //Inform the selection and set the edit fixtures
            base.OnSelectionChanged(addedFixtures, removedFixtures, patternAddedFixtures, patternRemovedFixtures, updateEditOrder);
            
            //Update the programmer editor fixtures that are in the pattern created by the selection
            var patternAdded = patternAddedFixtures.Select(item =>
                    new AcwFixtureLocation { Id = item.Handle.FixtureId, XPosition = item.OrderX, YPosition = item.OrderY, Angle = item.Angle, SubLocationScale = item.Scale }).ToList();

            var patternRemoved = new List<int>(patternRemovedFixtures.Select(item => item.Handle.FixtureId));
            this.UpdateEditorSelection(patternAdded, patternRemoved);
        }

        private void RemoveFixtureControls(FixtureHandle handle)
        {
            //Remove the fixture control handles that are related to this fixture
            List<FixtureControlHandle> toBeRemoved = new List<FixtureControlHandle>();
            // Matches are collected first so ControlSelection is not modified while it is being
            // enumerated.
            foreach(FixtureControlHandle control in ControlSelection)
            {
                if (control.FixtureId == handle.FixtureId)
                {
                    toBeRemoved.Add(control);
                }
            }

            foreach(FixtureControlHandle control in toBeRemoved)
            {
                ControlSelection.Remove(control);
            }
        }

        public override void Reset()
        {
            base.Reset();
            if (ProgrammerHandles != null)
            {
                this.ProgrammerHandles.Clear();
            }

            // Forces the next GetMaxOrder call to rescan the cue.
            orderValid = false;
        }

        private IProgrammer Programmer
        {
            get
            {
                return this.Programmers.TitanProgrammers;
            }
        }
        
        public float GetMaxOrder()
        {
            //Get the maximum order of the current programmer, save a copy to not full refresh the info every time
            if (!orderValid)
            {
                // Example: with cue X positions 0, 2 and 5 the cache becomes 5. With no programmer
                // handles it becomes -1 without reading the cue.
                if (this.ProgrammerHandles.Count > 0)
                {
                    this.maxOrder = -1;
                    var handle = Programmers.GetProgrammerCueHandle();
                    var info = handle.Info;
                    if (info.Cue.FixturesInThisCue.Count > 0)
                    {
                        this.maxOrder = info.Cue.FixturesInThisCue.Max(l => l.XPosition);
                    }
                }
                else
                {
                    this.maxOrder = -1;
                }
                orderValid = true;
            }
            // The cached cue maximum is combined with the live selection. For example, cue maximum
            // 5 and selection maximum 7 return 7.
            return Math.Max(maxOrder, FullSelection.GetSelectionMaxOrder());
        }

        public bool GetExistingOrderForHandle(Handle handle, out float existingXOrder, out float existingYOrder)
        {
            // Both outputs stay -1 whenever the method returns false.
            existingXOrder = -1;
            existingYOrder = -1;

            FixtureHandle fixture = handle as FixtureHandle;
            if(fixture == null)
            {
                return false;
            }

            if(this.Programmers == null)
            {
                return false;
            }
            
            var handleCue = this.Programmers.GetProgrammerCueHandle();
            if (handleCue == null)
            {
                return false;
            }

            // The first cue entry with this fixture id supplies the order. A fixture not in the
            // programmer cue reports none.
            var fixtureLocation = handleCue.Info.Cue.FixturesInThisCue.FirstOrDefault(l => l.Id == fixture.FixtureId);
            if(fixtureLocation == null)
            {
                return false;
            }

            existingXOrder = fixtureLocation.XPosition;
            existingYOrder = fixtureLocation.YPosition;
            return true;
        }

    }
}
