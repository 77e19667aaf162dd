using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles.Custom;
using Wintellect.PowerCollections;

namespace Weltezo.Titan.Controllers.Editor.Selection
{
    /// <summary>
    /// Limits fixture and control selection to the fixtures of one context cue, and acts as a
    /// filter on the full selection.
    /// </summary>
    [MenuProvider("Playbacks.Editor.Selection")]
    [MenuProvider("Palettes.Editor.Selection")]
    public class CueFixtureSelectionEditor : SelectionEditorBase, ISelectionFilter<FixtureHandle>
    {
        /// <summary>
        /// The context cue for which to override the selection
        /// </summary>
        private PlaybackCueHandle contextCue;
        protected PlaybackController Playbacks { get; set; }

        private PlaybackCueStateInfo contextCueInfo;

        public CueFixtureSelectionEditor(string rootNamespace, HandleController handles, FixtureController fixtures, PlaybackController playbacks, HistoryController history)
            : base(rootNamespace, handles, fixtures, history)
        {
            DoUndoWithActions = true;
            this.Playbacks = playbacks;
            // Inserted at the front so this filter comes before any filters already registered.
            FullSelection.Filters.Insert(0, this);
        }

        public PlaybackCueHandle ContextCue
        {
            get
            {
                return contextCue;
            }

            set
            {
                // Assigning the same cue again does nothing, so the selection is not migrated
                // twice.
                if (!ReferenceEquals(contextCue, value))
                {
                    contextCue = value;

                    if (contextCue != null)
                    {
                        ContextCueInfo = contextCue.Info;
                    }
                    else
                    {
                        ContextCueInfo = null;
                    }
                }
            }
        }

        protected PlaybackCueStateInfo ContextCueInfo
        {
            get
            {
                return this.contextCueInfo;
            }

            set
            {
                // The old cue info is unhooked before the new one is hooked, so only one cue's
                // SelfUpdated reaches this editor. Non-null info migrates the selection; null
                // clears the restriction.
                if (this.contextCueInfo != null)
                {
                    this.contextCueInfo.SelfUpdated -= contextCue_SelfUpdated;
                }

                this.contextCueInfo = value;

                if (this.contextCueInfo != null)
                {
                    this.contextCueInfo.SelfUpdated += contextCue_SelfUpdated;
                    MigrateSelection();
                }
                else
                {
                    ClearRestrictedSelection();
                }
            }
        }

        void contextCue_SelfUpdated(object sender, EventArgs e)
        {
            // Any change to the cue discards the current selection and restricts it to the
            // fixtures now in the cue.
            Clear(false);

            if (this.contextCueInfo != null)
            {
                this.SetRestrictedSelection(this.contextCueInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList());
            }
        }

        private PlaybackCueFixtureStateInfo GetCueFixtureHandle(int id)
        {
            // Returns null when there is no context cue or the fixture is not in it.
            if (this.ContextCueInfo != null)
            {
                return this.ContextCueInfo.GetFixtureInfo(id);
            }
            else
            {
                return null;
            }
        }

        public FixtureHandle CueFixtureToHandle(PlaybackCueFixtureStateInfo cueFixture)
        {
            if (Fixtures != null)
            {
                return Fixtures.GetFixtureHandle(cueFixture.FixtureId);
            }

            return null;
        }

        public List<FixtureHandle> GetFixtureHandleList(List<PlaybackCueFixtureStateInfo> list)
        {
            // Keeps the order of the input, one entry per cue fixture.
            List<FixtureHandle> fixtureHandleList = new List<FixtureHandle>();

            foreach (PlaybackCueFixtureStateInfo cueFixture in list)
            {
                fixtureHandleList.Add(CueFixtureToHandle(cueFixture));
            }

            return fixtureHandleList;
        }

        public void SetNewSelection(List<PlaybackCueFixtureStateInfo> newSelection)
        {
            base.SetNewSelection(GetFixtureHandleList(newSelection));
        }

        internal void SelectAll()
        {
            AvailableFixturesFilter.SelectAll();
        }


        #region Control Filter overrides



        /// <summary>
        /// Gets or sets a value indicating whether this instance is adding any controls to the set of controls.
        /// This is used to indicate that the addition/removal of fixtures will not automatically add or remove controls to the selection.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is adding controls; otherwise, <c>false</c>.
        /// </value>
        protected bool AddingControls
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in fixture only mode.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if fixture only mode; otherwise, <c>false</c>.
        /// </value>
        protected bool FixtureOnlyMode
        { get; set; }

        /// <summary>
        /// Sets the editor instance to fixture only mode.
        /// </summary>
        /// <param name="fixtureOnlyMode">if set to <c>true</c> [fixture only mode].</param>
        public void SetFixtureOnlyMode(bool fixtureOnlyMode)
        {
            this.FixtureOnlyMode = fixtureOnlyMode;
        }

        /// <summary>
        /// Called after the selection has changed.
        /// </summary>
        /// <param name="addedFixtures">The added fixtures.</param>
        /// <param name="removedFixtures">The removed fixtures.</param>
        /// <param name="patternAddedFixtures">The pattern added fixtures.</param>
        /// <param name="patternRemovedFixtures">The pattern removed fixtures.</param>
        /// <param name="updateEditOrder">Whether or not to update the fixture edit order based on the fixture selection.</param>
        protected override void OnSelectionChanged(ICollection<HandleOrderPair<FixtureHandle>> addedFixtures, ICollection<HandleOrderPair<FixtureHandle>> removedFixtures, ICollection<HandleOrderPair<FixtureHandle>> patternAddedFixtures, ICollection<HandleOrderPair<FixtureHandle>> patternRemovedFixtures, bool updateEditOrder)
        {
            // If we are setting the controls we DON'T want to add by default.
            if (!SettingControlFilter)
            {
                // Go through all the added fixtures adding the main attribute group to the selection.
                foreach (FixtureHandle handle in addedFixtures.Select(item => item.Handle))
                {
                    AddFixtureControls(handle);
                }

                // Should we remove the controls the fixture was selected from too.. this is for contextual/inline editors.
                if (this.ControlSelection.Count > 0)
                {
                    // Go through all the removed fixtures and remove the selected controls
                    foreach (FixtureHandle handle in removedFixtures.Select(item => item.Handle))
                    {
                        RemoveFixtureControls(handle);
                    }
                }
            }

            // Controls are adjusted before the base call. Pattern flags are written after it.
            base.OnSelectionChanged(addedFixtures, removedFixtures, patternAddedFixtures, patternRemovedFixtures, updateEditOrder);


            // Mark the pattern added fixtures as selected within the context cue.
            foreach (FixtureHandle handle in patternAddedFixtures.Select(item => item.Handle))
            {
                PlaybackCueFixtureStateInfo cueFixture = GetCueFixtureHandle(handle.FixtureId);
                if (cueFixture != null)
                {
                    cueFixture.Selected = true;
                }
            }

            // Mark the pattern removed fixtures as deselected within the context cue.
            foreach (FixtureHandle handle in patternRemovedFixtures.Select(item => item.Handle))
            {
                PlaybackCueFixtureStateInfo cueFixture = GetCueFixtureHandle(handle.FixtureId);
                if (cueFixture != null)
                {
                    cueFixture.Selected = false;
                }
            }
        }

        /// <summary>
        /// Removes the control handles from the selection that are related to a fixture handle.
        /// </summary>
        /// <param name="handle">The handle.</param>
        private void RemoveFixtureControls(FixtureHandle handle)
        {
            foreach (PlaybackCueControlStateInfo controlInfo in GetContextCueFixtureControls(handle.FixtureId))
            {
                FixtureControlHandle controlHandle = GetControlHandle(controlInfo.PlaybackCueControlInfo.FixtureId, controlInfo.PlaybackCueControlInfo.Id);
                if (controlHandle != null)
                {
                    this.ControlSelection.Remove(controlHandle);
                }
            }
        }

        /// <summary>
        /// Adds the control handles for a fixture that fall into the selected attribute group.
        /// </summary>
        /// <param name="handle">The handle.</param>
        private void AddFixtureControls(FixtureHandle handle)
        {
            // As we have a group selected, add all turned on controls within the group to the control selection.
            if (this.SelectedGroup != AcwRecordMask.None)
            {
                foreach (PlaybackCueControlStateInfo controlInfo in GetContextCueFixtureControls(handle.FixtureId))
                {
                    if ((controlInfo.PlaybackCueControlInfo.Group & this.SelectedGroup) != AcwRecordMask.None)
                    {
                        FixtureControlHandle controlHandle = GetControlHandle(controlInfo.PlaybackCueControlInfo.FixtureId, controlInfo.PlaybackCueControlInfo.Id);
                        this.ControlSelection.Add(controlHandle);
                    }
                }
            }
            else if (!FixtureOnlyMode && this.SelectedControl >= 0)
            {
                FixtureControlHandle handleControl = GetControlHandle(handle.FixtureId, SelectedControl);
                if (handleControl != null)
                {
                    this.ControlSelection.Add(handleControl);
                }
            }
        }

        protected override FixtureControlHandle GetControlHandle(int fixtureId, int controlId)
        {
            // Without a context cue there is no handle, so callers receive null.
            if (this.ContextCue != null)
            {
                return Playbacks.CueController.CueFixtureController.CueControlController.GetHandle(this.ContextCue.CueId, fixtureId, controlId);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the context cue fixture controls.
        /// </summary>
        /// <param name="fixtureId">The fixture id.</param>
        private IEnumerable<PlaybackCueControlStateInfo> GetContextCueFixtureControls(int fixtureId)
        {
            if (ContextCueInfo != null)
            {
                PlaybackCueFixtureStateInfo cueFixtureInfo = this.ContextCueInfo.GetFixtureInfo(fixtureId);

                if (cueFixtureInfo != null)
                {
                    return cueFixtureInfo.ControlMap.Values;
                }
            }

            // An empty list rather than null, so callers can always enumerate.
            return new List<PlaybackCueControlStateInfo>();
        }

        /// <summary>
        /// If the control has been toggled and it no longer contains anything, it will be removed from the fixture/cue selection set as well.
        /// </summary>
        /// <param name="controlHandle">The control handle.</param>
        /// <param name="createRestore">if set to <c>true</c> [create restore].</param>
        public override bool ToggleControl(FixtureControlHandle controlHandle, bool createRestore)
        {
            bool controlAdded = false;

            // While this is true, CanAdd accepts fixtures brought in by the toggle. The finally
            // block resets it even if the toggle throws.
            this.AddingControls = true;

            try
            {
                controlAdded = base.ToggleControl(controlHandle, createRestore);

                // If the control wasn't added then we need to see if any cue controls were added first. Otherwise we should remove the control.
                if (!controlAdded)
                {
                    bool removeFixture = false;

                    // Go through all the controls for a fixture and see if any are currently selected.
                    foreach (PlaybackCueControlStateInfo controlInfo in GetContextCueFixtureControls(controlHandle.FixtureId))
                    {
                        FixtureControlHandle handle = GetControlHandle(controlInfo.PlaybackCueControlInfo.FixtureId, controlInfo.PlaybackCueControlInfo.Id);
                        if (this.ControlSelection.Contains(handle))
                        {
                            removeFixture = true;
                            break;
                        }
                    }

                    // None of the fixtures cue controls were selected so remove it.
                    if (!removeFixture)
                    {
                        FullSelection.Remove(Fixtures.GetFixtureHandle(controlHandle.FixtureId));
                    }
                }
            }
            finally
            {
                this.AddingControls = false;
            }

            return controlAdded;
        }

        /// <summary>
        /// Toggles the controls (used for command parsing as well).
        /// </summary>
        /// <param name="controls">The controls to toggle (maintains order).</param>
        public void ToggleControls(IEnumerable<FixtureControlHandle> controls)
        {
            // One restore point covers the whole batch. Each toggle passes false, so the batch
            // undoes as a single step.
            if (history != null)
            {
                // Create a undo/redo restore point to handle users creation of the special control levels.
                history.CreateRestorePoint(AcwRestoreType.Control, null);
            }

            this.AddingControls = true;

            try
            {
                foreach (FixtureControlHandle controlHandle in controls)
                {
                    if (!base.ToggleControl(controlHandle, false))
                    {
                        bool removeFixture = false;

                        // Go through all the controls for a fixture and see if any are currently selected.
                        foreach (PlaybackCueControlStateInfo controlInfo in GetContextCueFixtureControls(controlHandle.FixtureId))
                        {
                            FixtureControlHandle handle = GetControlHandle(controlInfo.PlaybackCueControlInfo.FixtureId, controlInfo.PlaybackCueControlInfo.Id);

                            if (this.ControlSelection.Contains(handle))
                            {
                                removeFixture = true;
                                break;
                            }
                        }

                        // None of the fixtures cue controls were selected so remove it.
                        if (!removeFixture)
                        {
                            FullSelection.Remove(Fixtures.GetFixtureHandle(controlHandle.FixtureId));
                        }
                    }
                }
            }
            finally
            {
                this.AddingControls = false;
            }
        }



        /// <summary>
        /// Sets the selected group.
        /// </summary>
        /// <param name="group">The group.</param>
        public void SetSelectedGroup(AcwRecordMask group)
        {
            try
            {
                SettingControlFilter = true;
                // Clearing the single control ensures a group and a control are never in effect
                // together.
                SelectedControl = -1;
                SelectedGroup = group;

                // A copy of FullSelection, because base.SetNewSelection replaces it below. With
                // nothing selected, the cue's restricted fixtures are used instead.
                ICollection<FixtureHandle> selection = FullSelection.Count > 0 ? new List<FixtureHandle>(FullSelection) : RestrictedSelection;

                if (selection != null)
                {
                    // UniqueList keeps a control handle from being selected twice.
                    UniqueList<FixtureControlHandle> controlsToSelect = new UniqueList<FixtureControlHandle>();

                    foreach (FixtureHandle fixHandle in selection)
                    {
                        foreach (PlaybackCueControlStateInfo controlInfo in GetContextCueFixtureControls(fixHandle.FixtureId))
                        {
                            if ((controlInfo.PlaybackCueControlInfo.Group & SelectedGroup) != AcwRecordMask.None)
                            {
                                FixtureControlHandle controlHandle = GetControlHandle(controlInfo.PlaybackCueControlInfo.FixtureId, controlInfo.PlaybackCueControlInfo.Id);
                                controlsToSelect.Add(controlHandle);
                            }
                        }
                    }

                    // Fixtures are set before controls, and the control selection is then replaced
                    // wholesale rather than merged.
                    base.SetNewSelection(selection);

                    ControlSelection.Set(controlsToSelect);
                }
                else
                {
                    // With no fixture source at all, both fixtures and controls end up empty.
                    FullSelection.Clear();
                    ControlSelection.Clear();
                }
            }
            finally
            {
                SettingControlFilter = false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a non-null group is in effect.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [group selection active]; otherwise, <c>false</c>.
        /// </value>
        public bool GroupSelectionActive
        {
            get
            {
                return SelectedGroup != AcwRecordMask.None;
            }
        }

        /// <summary>
        /// Migrates the selection to the fixtures and group control set in the cue (or in our case the context cue).
        /// </summary>
        protected void MigrateSelection()
        {
            // Perform a migrate of the underlying selection to match that of the cue selection.
            if (this.SelectedGroup != AcwRecordMask.None)
            {
                Clear(false);
                SetRestrictedSelection(this.contextCueInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList());
                SetSelectedGroup(SelectedGroup);
            }
            else if (this.SelectedControl > 0)
            {
                Clear(false);
                SetRestrictedSelection(this.contextCueInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList());
                SetSelectedControl(this.SelectedControl);
            }
            else
            {
                // Existing control handles are remapped to the context cue. Controls the cue lacks
                // are dropped, and the fixtures of the rest are reselected. Set removes
                // duplicates.
                Set<FixtureControlHandle> newControlSelection = new Set<FixtureControlHandle>();
                Set<int> fixtureIds = new Set<int>();

                foreach (FixtureControlHandle controlHandle in ControlSelection)
                {
                    FixtureControlHandle newHandle = GetControlHandle(controlHandle.FixtureId, controlHandle.ControlId);
                    if (newHandle != null)
                    {
                        newControlSelection.Add(newHandle);

                        fixtureIds.Add(newHandle.FixtureId);
                    }
                }

                ControlSelection.Set(newControlSelection);
                SetRestrictedSelection(contextCueInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList());
                AddSelectFixturesWithTitanIds(fixtureIds);
            }
        }

        #endregion Control Filter overrides

        #region ISelectionFilter<FixtureSelectionHandle> Members

        /// <summary>
        /// Never changes selected and never skips.
        /// </summary>
        public void Filter(HandleOrderPair<FixtureHandle> item, ref bool selected, out bool skip)
        {
            // Prevent the fixture from being removed (of the fixture was selected and removed all controls in an external action modifier)
            skip = false;
        }


        #endregion

        #region ISelectionEditor Members

        /// <summary>
        /// Occurs when the editor has changed in some way and should be updated internally.
        /// </summary>
        /// <remarks>
        /// This is used to indicate that some selection state has changed in another editor that is driving this selection.
        /// </remarks>
        public event EventHandler Invalidated;

        /// <summary>
        /// Raises the invalidated event.
        /// </summary>
        protected void RaiseInvalidated()
        {
            if (Invalidated != null)
            {
                Invalidated(this, EventArgs.Empty);
            }
        }

        #endregion

        #region ISelectionFilter<FixtureHandle> Members

        public IEnumerable<HandleOrderPair<FixtureHandle>> Filter(IEnumerable<HandleOrderPair<FixtureHandle>> selection)
        {
            return selection;
        }

        #endregion

        #region ISelectionFilter<FixtureHandle> Members


        public void FilterIndex(HandleOrderPair<FixtureHandle> item, float maxX, float maxY, ref int index)
        {
        }

        public void Filter(HandleOrderPair<FixtureHandle> item, int index, ref bool selected, out bool skip)
        {
            skip = false;
        }

        #endregion

        #region Command Parsing

        /// <summary>
        /// Determines whether the selection can be cleared. This deals with interaction with other selection editors.
        /// </summary>
        public bool CanClear()
        {
            return true;
        }

        /// <summary>
        /// Determines whether dispatched in most likely contexts then this handle can be toggled.
        /// <remarks>
        /// This call will check with every other selection editor that various conditions aren't being violated.
        /// </remarks>
        /// </summary>
        /// <remarks>
        /// Although many handles can be toggled it may be helpful to use PossiblyToggle to determine whether the processing is likely to be correct before actually toggling.
        /// </remarks> 
        /// <param name="item">The handle to check.</param>
        /// <returns>
        ///   <c>true</c> if the handle is selectable; otherwise, <c>false</c>.
        /// </returns>
        public bool CanToggle(HandleOrderPair<FixtureHandle> item)
        {
            return true;
        }

        /// <summary>
        /// Checks to see if a Add would work on the handle provided.
        /// When this is called the item for each editor has been toggled to be in the right position already.
        /// </summary>
        /// <remarks>
        ///   The SelectionController will call with do/undo turning it into a complete call.
        /// </remarks>
        /// <param name="item">The handle.</param>
        /// <returns>
        /// 	<c>true</c> if this instance can add the specified item; otherwise, <c>false</c>.
        /// </returns>
        public bool CanAdd(HandleOrderPair<FixtureHandle> item)
        {
            // A bare fixture can be added only while controls are being added, a control or group
            // is chosen, or fixture-only mode is on.
            return this.AddingControls || this.SelectedControl > 0 || this.SelectedGroup != AcwRecordMask.None || FixtureOnlyMode;
        }

        /// <summary>
        /// Checks to see if a Remove would work on the handle provided.
        /// </summary>
        /// <remarks>
        ///   The SelectionController will call with do/undo turning it into a complete call.
        /// </remarks>
        /// <param name="item">The handle.</param>
        /// <returns>
        /// 	<c>true</c> if this instance can remove the specified item; otherwise, <c>false</c>.
        /// </returns>
        public bool CanRemove(HandleOrderPair<FixtureHandle> item)
        {
            return true;
        }

        public bool CanRandomize(HandleOrderPair<FixtureHandle> item, AcwFixtureLocation itemLocation)
        {
            // Randomizing is never allowed for this editor.
            return false;
        }

        #endregion
        #region Undo Data Handling

        /// <summary>
        /// Initialises this instance from the parent selection data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetSelection(SelectionEditorBaseSelectionData data)
        {
            if (data != null)
            {
                // Lets CanAdd accept the restored fixtures. Reset in finally.
                AddingControls = true;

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

                    // A null control set leaves the current control selection unchanged, unlike
                    // fixtures and pattern, which are cleared.
                    if (data.SelectedControls != null)
                    {
                        ControlSelection.Set(data.SelectedControls);
                    }
                }
                finally
                {
                    AddingControls = false;
                }
            }
        }

        /// <summary>
        /// Saves the selection data.
        /// </summary>
        public override SelectionEditorBaseSelectionData SaveSelectionData()
        {
            SelectionEditorBaseSelectionData selection = base.SaveSelectionData();
            // Adds the control selection to the saved data so that SetSelection can restore it.
            selection.SelectedControls = new HandleSelection<FixtureControlHandle>(ControlSelection);
            return selection;
        }
        #endregion
    }
}
