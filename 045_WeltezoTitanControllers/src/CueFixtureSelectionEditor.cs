/*
 * Edits the fixture and control selection for one playback cue at a time. Setting ContextCue hooks
 * the cue's state info. When the info is set, the existing selection is migrated onto that cue;
 * when it is cleared, the restricted set is cleared, and each later update of the cue rebuilds the
 * restricted set from the cue's fixtures. The editor also puts itself in FullSelection's filter
 * list, where CanAdd admits fixtures only while toggling or restoring, when a control id above
 * zero or a group is chosen, or in fixture-only mode. OnSelectionChanged keeps the control
 * selection in step with fixture changes and copies pattern changes into the cue's per-fixture
 * Selected flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Titan;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;


namespace Weltezo.Titan.Controllers
{
	[MenuProvider("Playbacks.Editor.Selection")]
	[MenuProvider("Palettes.Editor.Selection")]
	public class CueFixtureSelectionEditor : SelectionEditorBase, 
        Weltezo.Titan.Controllers.Handles.ISelectionFilter<FixtureHandle>
	{
		public CueFixtureSelectionEditor(string rootNamespace, HandleController handles, FixtureController fixtures, PlaybackController playbacks, HistoryController history)
            : base(rootNamespace, handles, fixtures, history)
		{
            this.DoUndoWithActions = true;
            this.Playbacks = playbacks;
            // Inserted at index 0 of FullSelection's filter list, so the CanAdd, CanToggle and
            // CanRandomize answers below take part in every change to the full selection.
            this.FullSelection.Filters.Insert(0, this);
		}
        protected PlaybackController Playbacks { get; set; }

        private PlaybackCueHandle contextCue;
        public PlaybackCueHandle ContextCue
		{
            get
            {
                return contextCue;
            }
            set
            {
                // Nothing happens when the same cue is assigned again, so the event subscription
                // and the selection migration are not repeated.
                if (contextCue != value)
                {
                    contextCue = value;
                    if (contextCue != null)
                    {
                        // Routing through ContextCueInfo moves the SelfUpdated subscription to the
                        // new cue and migrates or clears the selection.
                        ContextCueInfo = contextCue.Info;
                    }
                    else
                    {
                        ContextCueInfo = null;
                    }
                }
            }
		}

        private PlaybackCueStateInfo contextCueInfo;
        protected PlaybackCueStateInfo ContextCueInfo
        {
            get
            {
                return contextCueInfo;
            }
            set
            {
                // The old info is unhooked first so updates from a cue that is no longer in
                // context stop rebuilding this selection. There is no equality check here, so
                // assigning the same info detaches and reattaches the handler and runs
                // MigrateSelection again.
                if (contextCueInfo != null)
                {
                    contextCueInfo.SelfUpdated -= contextCue_SelfUpdated;
                }
                contextCueInfo = value;
                if (contextCueInfo != null)
                {
                    contextCueInfo.SelfUpdated += contextCue_SelfUpdated;

                    //the cue may already have a fixture filter so we should migrate that to the selection
                    MigrateSelection();
                }
                else
                {
                    // With no cue there are no cue fixtures to limit the selection to, so the
                    // restricted set is dropped.
                    ClearRestrictedSelection();
                }
            }
        }

        private void contextCue_SelfUpdated(object sender, EventArgs e)
        {
            // Clears without the flag the other Clear calls pass, then limits selectable fixtures
            // to the ids the cue now lists, so fixtures removed from the cue can no longer stay
            // selected.
            Clear(false);
            SetRestrictedSelection(ContextCueInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList());
        }
        /// <summary>
        /// Returns the cue's per-fixture state info, not a handle, and returns null when there is
        /// no context cue or the cue does not hold the fixture.
        /// </summary>
        private PlaybackCueFixtureStateInfo GetCueFixtureHandle(int id)
        {
            if (ContextCueInfo != null)
            {
                return ContextCueInfo.GetFixtureInfo(id);
            }
            return null;
        }

        public FixtureHandle CueFixtureToHandle(PlaybackCueFixtureStateInfo cueFixture)

        {
            // The lookup goes by the cue fixture's FixtureId. The result is null when no fixture
            // controller is set.
            if(this.Fixtures != null)
            return this.Fixtures.GetFixtureHandle(cueFixture.FixtureId);
            return null;
        }

        /// <summary>
        /// Produces one entry per input item, in the same order; an entry can be null under the
        /// same rule as CueFixtureToHandle.
        /// </summary>
        public List<FixtureHandle> GetFixtureHandleList(List<PlaybackCueFixtureStateInfo> list)
        {
            List<FixtureHandle> ret = new List<FixtureHandle>();
            foreach (PlaybackCueFixtureStateInfo info in list)
            {
                ret.Add(CueFixtureToHandle(info));
            }
            return ret;
        }

        public void SetNewSelection(List<PlaybackCueFixtureStateInfo> newSelection)
        {
           base.SetNewSelection(GetFixtureHandleList(newSelection));
        }
		internal void SelectAll()
		{
			this.AvailableFixturesFilter.SelectAll();
		}


        
        /// <summary>
        /// Set only around toggles and SetSelection so that CanAdd lets fixtures into FullSelection
        /// while controls are being added for them.
        /// </summary>
        protected bool AddingControls { get; set; }

        /// <summary>
        /// Stops AddFixtureControls from adding a single control when no group is chosen, and also
        /// makes CanAdd accept fixtures.
        /// </summary>
        protected bool FixtureOnlyMode { get; set; }
        public void SetFixtureOnlyMode(bool fixtureOnlyMode)
        {
            this.FixtureOnlyMode = fixtureOnlyMode;
        }
        protected override void OnSelectionChanged(ICollection<HandleOrderPair<FixtureHandle>> addedFixtures, ICollection<HandleOrderPair<FixtureHandle>> removedFixtures, ICollection<HandleOrderPair<FixtureHandle>> patternAddedFixtures, ICollection<HandleOrderPair<FixtureHandle>> patternRemovedFixtures, bool updateEditOrder)
        {
            // SetSelectedGroup raises SettingControlFilter while it replaces fixtures, so
            // per-fixture control updates are skipped there and the control set is applied in one
            // step instead.
            if (!SettingControlFilter)
            {
                foreach (FixtureHandle addedFixture in addedFixtures.Select(item => item.Handle))
                {
                    AddFixtureControls(addedFixture);
                }
                // Removal is skipped when no controls are selected, because there is nothing to
                // take out.
                if (ControlSelection.Count > 0)
                {
                    foreach (FixtureHandle removedFixture in removedFixtures.Select(item => item.Handle))
                    {
                        RemoveFixtureControls(removedFixture);
                    }
                }
            }
            base.OnSelectionChanged(addedFixtures, removedFixtures, patternAddedFixtures, patternRemovedFixtures, updateEditOrder);
            // Pattern additions and removals are written into the cue's per-fixture Selected flag;
            // fixtures that the cue does not hold are ignored.
            foreach (FixtureHandle cueFixture in patternAddedFixtures.Select(item => item.Handle))
            {
                PlaybackCueFixtureStateInfo info = GetCueFixtureHandle(cueFixture.FixtureId);
                if (info != null)
                {
                    info.Selected = true;
                }
            }
            foreach (FixtureHandle cueFixture in patternRemovedFixtures.Select(item => item.Handle))
            {
                PlaybackCueFixtureStateInfo info = GetCueFixtureHandle(cueFixture.FixtureId);
                if (info != null)
                {
                    info.Selected = false;
                }
            }
        }

        /// <summary>
        /// Drops every control the cue holds for this fixture from the control selection, skipping
        /// controls with no handle.
        /// </summary>
        private void RemoveFixtureControls(FixtureHandle handle)
        {
            foreach (var cueControlInfo in GetContextCueFixtureControls(handle.FixtureId))
            {
                FixtureControlHandle cueControlHandle = GetControlHandle(cueControlInfo.PlaybackCueControlInfo.FixtureId, cueControlInfo.PlaybackCueControlInfo.Id);
                if (cueControlHandle != null)
                {
                    ControlSelection.Remove(cueControlHandle);
                }
            }
        }

        private void AddFixtureControls(FixtureHandle handle)
        {
            // Group mode: a cue control is added when its Group mask shares any bit with
            // SelectedGroup. For example, Group 0b0110 AND SelectedGroup 0b0100 gives 0b0100,
            // which is non-zero, so that control is added.
            if (SelectedGroup != 0)
            {
                foreach (var cueControlInfo in GetContextCueFixtureControls(handle.FixtureId))
                {
                    if ((cueControlInfo.PlaybackCueControlInfo.Group & SelectedGroup) != 0)
                    {
                        FixtureControlHandle cueControlHandle = GetControlHandle(cueControlInfo.PlaybackCueControlInfo.FixtureId, cueControlInfo.PlaybackCueControlInfo.Id);
                        ControlSelection.Add(cueControlHandle);
                    }
                }
            }
            else
            {
                // Without a group, fixture-only mode adds the fixture alone, with no control.
                if(FixtureOnlyMode == true)
                {
                    return;
                }
                // Otherwise only the one chosen control id is added for the fixture, and only when
                // the cue has a handle for it.
                if (SelectedControl >= 0)
                {
                    FixtureControlHandle cueControlHandle = GetControlHandle(handle.FixtureId, SelectedControl);
                    if (cueControlHandle != null)
                    {
                        ControlSelection.Add(cueControlHandle);
                    }
                }
            }
        }

		protected override FixtureControlHandle GetControlHandle(int fixtureId, int controlId)
		{
            // Control handles are looked up by cue id, fixture id and control id, so with no
            // context cue every lookup yields null.
            if (ContextCue != null)
            {
                return Playbacks.CueController.CueFixtureController.CueControlController.GetHandle(ContextCue.CueId, fixtureId, controlId);
            }
            return null;
		}

        private IEnumerable<PlaybackCueControlStateInfo> GetContextCueFixtureControls(int fixtureId)
        {
            if (ContextCueInfo != null)
            {
                PlaybackCueFixtureStateInfo handle = ContextCueInfo.GetFixtureInfo(fixtureId);
                if (handle != null)
                {
                    return handle.ControlMap.Values;
                }
            }
            // An empty list instead of null, so callers can loop without checks when there is no
            // cue or the fixture is not in it.
            return new List<PlaybackCueControlStateInfo>();
        }

        public override bool ToggleControl(FixtureControlHandle controlHandle, bool createRestore)
        {
            bool ret = false;
            // While this flag is up, CanAdd lets the base toggle put the control's fixture into
            // FullSelection; the finally block lowers it again even if the toggle throws.
            AddingControls = true;
            try
            {
                ret = base.ToggleControl(controlHandle, createRestore);
                // On a false result, the fixture is kept only while at least one of its cue
                // controls is still selected; otherwise it leaves FullSelection.
                if (ret == false)
                {
                    //check if there's other controls in the cue selected for this fixture
                    //if there isn't then remove it from the selection
                    bool foundOneSelected = false;
                    foreach (PlaybackCueControlStateInfo info in GetContextCueFixtureControls(controlHandle.FixtureId))
                    {
                        FixtureControlHandle visibleControl = GetControlHandle(info.PlaybackCueControlInfo.FixtureId, info.PlaybackCueControlInfo.Id);
                        if (ControlSelection.Contains(visibleControl))
                        {
                            foundOneSelected = true;
                            break;
                        }
                    }
                    if (!foundOneSelected)
                    {
                        FullSelection.Remove(this.Fixtures.GetFixtureHandle(controlHandle.FixtureId));
                    }
                }
            }
            finally
            {
                AddingControls = false;
            }
            return ret;
        }
        /// <summary>
        /// Batch form of ToggleControl: a single tracked restore point is made first when history
        /// exists, and each toggle passes false for createRestore, so undo reverts the whole batch
        /// in one step.
        /// </summary>
        public void ToggleControls(IEnumerable<FixtureControlHandle> controls)
        {
            if (this.history != null)
            {
                this.history.CreateRestorePoint(AcwRestoreType.Tracked, (AcwTransactionToken)null);
            }
            AddingControls = true;
            try
            {
                foreach (FixtureControlHandle controlHandle in controls)
                {
                   bool ret = base.ToggleControl(controlHandle, false);
                    if (ret == false)
                    {
                        //check if there's other controls in the cue selected for this fixture
                        //if there isn't then remove it from the selection
                        bool foundOneSelected = false;
                        foreach (PlaybackCueControlStateInfo info in GetContextCueFixtureControls(controlHandle.FixtureId))
                        {
                            FixtureControlHandle visibleControl = GetControlHandle(info.PlaybackCueControlInfo.FixtureId, info.PlaybackCueControlInfo.Id);
                            if (ControlSelection.Contains(visibleControl))
                            {
                                foundOneSelected = true;
                                break;
                            }
                        }
                        if (!foundOneSelected)
                        {
                            FullSelection.Remove(this.Fixtures.GetFixtureHandle(controlHandle.FixtureId));
                        }
                    }
                }
            }
            finally
            {
                AddingControls = false;
            }
        }

        /// <summary>
        /// Switches to group mode. SelectedControl is set to -1 so single-control mode is off, then
        /// the fixtures are reselected and their matching controls are set together.
        /// SettingControlFilter stays raised until the finally block, so OnSelectionChanged does
        /// not add or remove controls fixture by fixture meanwhile.
        /// </summary>
        public void SetSelectedGroup(AcwRecordMask group)
		{
			try
			{
				SettingControlFilter = true;
                SelectedControl = -1;
				SelectedGroup = group;
                // The current full selection is copied to a new list when it is non-empty;
                // otherwise the cue's restricted set is used.
                IEnumerable<FixtureHandle> currentFixture = FullSelection.Count > 0 ? new List<FixtureHandle>(FullSelection) : this.RestrictedSelection;
                if (currentFixture != null)
				{
                    // UniqueList keeps each control handle once even if fixtures repeat.
                    UniqueList<FixtureControlHandle> selectedControls = new UniqueList<FixtureControlHandle>();
					foreach (FixtureHandle cueFixture in currentFixture)
					{
                        foreach (var cueControlInfo in GetContextCueFixtureControls(cueFixture.FixtureId))
						{
                            if ((cueControlInfo.PlaybackCueControlInfo.Group & SelectedGroup) != 0)
							{
                                FixtureControlHandle cueControlHandle = GetControlHandle(cueControlInfo.PlaybackCueControlInfo.FixtureId, cueControlInfo.PlaybackCueControlInfo.Id);
                                selectedControls.Add(cueControlHandle);
							}
						}
					}
                    base.SetNewSelection(currentFixture);
                    ControlSelection.Set(selectedControls);
				}
				else
				{
					// No source fixtures at all, so both selections are emptied.
					FullSelection.Clear();
                    ControlSelection.Clear();
                }

			}
			finally
			{
				SettingControlFilter = false;
			}
		}
        public bool GroupSelectionActive
        {
            get
            {
                if (this.SelectedGroup != AcwRecordMask.None)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Carries the selection over to a newly set cue. A chosen group or a control id above zero
        /// is simply reapplied against the new cue's fixtures. Otherwise each selected control is
        /// looked up again in the new cue by fixture and control id, and only those that exist are
        /// kept. For example, selected controls (fixture 3, control 7) and (fixture 5, control 2),
        /// with a new cue holding only 3/7, leave control selection {3/7} and select fixture 3.
        /// </summary>
        protected void MigrateSelection()
        {
            if(this.SelectedGroup != 0)
            {
                //we had a group selected for the previous fixture
                Clear(false);
                SetRestrictedSelection(this.contextCueInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList());
                this.SetSelectedGroup(SelectedGroup);
            }
            else
            {
                if(this.SelectedControl > 0)
                {
                    Clear(false);
                    SetRestrictedSelection(this.contextCueInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList());
                    this.SetSelectedControl(this.SelectedControl);
                }
                else
                {
                    //let's find out if the fixtures in control selection are also in this cue
                    Wintellect.PowerCollections.Set<FixtureControlHandle> newControlSelection = new Wintellect.PowerCollections.Set<FixtureControlHandle>();
                    Wintellect.PowerCollections.Set<int> selectedFixtureIds = new Wintellect.PowerCollections.Set<int>();
                    foreach (FixtureControlHandle handle in this.ControlSelection)
                    {
                        FixtureControlHandle cueControl = this.GetControlHandle(handle.FixtureId, handle.ControlId);
                        if (cueControl != null)
                        {
                            newControlSelection.Add(cueControl);
                            selectedFixtureIds.Add(cueControl.FixtureId);
                        }
                    }
                    ControlSelection.Set(newControlSelection);
                    SetRestrictedSelection(this.contextCueInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList());
                    this.AddSelectFixturesWithTitanIds(selectedFixtureIds);
                }
            }
        }


		#region ISelectionFilter<FixtureHandle> Members

        public event EventHandler Invalidated;

        /// <summary>
        /// Passes the selection through unchanged, and the per-item Filter overloads below leave
        /// selected as it is and never skip.
        /// </summary>
        public IEnumerable<HandleOrderPair<FixtureHandle>> Filter(IEnumerable<HandleOrderPair<FixtureHandle>> selection)
        {
            return selection;
        }

        public void FilterIndex(HandleOrderPair<FixtureHandle> item, float maxX, float maxY, ref int index)
        {
        }

        public void Filter(HandleOrderPair<FixtureHandle> item, ref bool selected, out bool skip)
		{
			skip = false;
		}

        public void Filter(HandleOrderPair<FixtureHandle> item, int index, ref bool selected, out bool skip)
		{
			skip = false;
		}

        public bool CanClear()
		{
			return true;
		}

        public bool CanToggle(HandleOrderPair<FixtureHandle> item)
		{
			return true;
		}

        public bool CanAdd(HandleOrderPair<FixtureHandle> item)
		{
            // Fixtures can be added only in the modes listed here; in any other state, additions
            // to FullSelection are refused while clearing, toggling and removing stay allowed.
            return this.AddingControls || this.SelectedControl > 0 || SelectedGroup != 0 || this.FixtureOnlyMode;
		}

        public bool CanRemove(HandleOrderPair<FixtureHandle> item)
		{
			return true;
		}

        public bool CanRandomize(HandleOrderPair<FixtureHandle> item, AcwFixtureLocation itemLocation)
		{
			// Randomizing is refused for every fixture in this editor.
			return false;
		}

		#endregion
		#region ISelectionControllerClient Members


		public override void SetSelection(SelectionEditorBaseSelectionData data)
		{
			// Null data leaves the selection untouched. AddingControls is raised so CanAdd accepts
			// the restored fixtures.
			if (data != null)
			{
				this.AddingControls = true;
				try
				{
					if (data.SelectedFixtures != null)
					{
						FullSelection.Set(data.SelectedFixtures);
					}
					else
					{
						FullSelection.Clear();
					}
					if (data.Pattern != null)
					{
						SetSelectionPattern(new SelectionPattern(data.Pattern));
					}
					else
					{
						ClearSelectionPattern();
					}
					// Controls are applied after the fixtures, whose change runs
					// OnSelectionChanged and can itself add controls. A null control list leaves
					// the current control selection as it is.
					if (data.SelectedControls != null)
					{
						ControlSelection.Set(data.SelectedControls);
					}
				}
				finally
				{
					this.AddingControls = false;
				}
			}
		}

		public override SelectionEditorBaseSelectionData SaveSelectionData()
		{
			// The base data is extended with the controls so SetSelection can restore them later.
			SelectionEditorBaseSelectionData data = base.SaveSelectionData();
			data.SelectedControls = new HandleSelection<FixtureControlHandle>(this.ControlSelection);//copy the control selection into the new data object.

			return data;
		}

		#endregion
	}
}
