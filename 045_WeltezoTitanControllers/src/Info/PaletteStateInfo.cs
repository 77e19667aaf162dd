using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;



namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Defines state management and other code for a PaletteButton object.
    /// </summary>
    public class PaletteStateInfo : BasePlaybackStateInfo
    {
        private PaletteInformation paletteInfo;
        private PlaybackCueStateInfo cueInfo;
        HashSet<int> selectedFixtureIds = new HashSet<int>();
        private bool relevantToSelection = true;
        HashSet<FixtureControlAttributeKey> fixtureControlsInProgrammer = new HashSet<FixtureControlAttributeKey>();

        /// <summary>
        /// Throws when PaletteInfo is null.
        /// </summary>
        public AcwPaletteMode Mode { get { return paletteInfo.PaletteMode; } }
        public string MaskString
        {
            get
            {
                // An empty string when no cue is attached.
                return (CueInfo != null) ? AcwRecordMaskExtensions.ToString(CueInfo.Cue.AttributeGroups) : string.Empty;
            }
        }
        /// <summary>
        /// The acw palette object the info object refers to
        /// </summary>
        public PaletteInformation PaletteInfo
        {
            get { return paletteInfo; }
            set
            {
                paletteInfo = value;
            }
        }

        /// <summary>
        /// The cue object this palette information refers to where this is appropriate.
        /// </summary>
        public PlaybackCueStateInfo CueInfo
        {
            get { return cueInfo; }
            set
            {
                if (cueInfo != value)
                {
                    // Detach from the old cue before attaching the new one, so a cue that has been
                    // replaced stops sending updates here.
                    if (cueInfo != null)
                    {
                        CueInfo.Updated -= OnCueUpdated;
                        cueInfo.CueUpdated -= CueInfo_CueUpdated;
                    }
                    cueInfo = value;
                    if (cueInfo != null)
                    {
                        CueInfo.Updated += OnCueUpdated;
                        cueInfo.CueUpdated += CueInfo_CueUpdated;
                    }

                    // Raised for clear and for replace alike, because MaskString and Cue depend on
                    // the cue.
                    OnUpdated();
                }
            }
        }

        private void OnCueUpdated(object sender, System.EventArgs e)
        {
            OnUpdated();
        }

        public event EventHandler<PlaybackCueStateInfo.CueUpdatedEventArgs> PaletteCueUpdated;

        /// <summary>
        /// Sends the cue's CueUpdated on again with this palette as the sender, keeping the
        /// original args.
        /// </summary>
        private void CueInfo_CueUpdated(object sender, PlaybackCueStateInfo.CueUpdatedEventArgs args)
        {
            if (PaletteCueUpdated != null)
            {
                PaletteCueUpdated(this, args);
            }
        }

        /// <summary>
        /// The acw information for  the nested cue.
        /// NB: This is a convenience property
        /// </summary>
        public PlaybackCueInformation Cue
        {
            get
            {
                // Reads the property once, so the null check and the access use the same cue.
                PlaybackCueStateInfo cueInfo = CueInfo;
                return (cueInfo != null) ? cueInfo.Cue : null;
            }
        }

        /// <summary>
        /// Gets the icon associated with the source
        /// </summary>
        public override int Icon
        {
            get { return PaletteInfo != null ? PaletteInfo.IconId : base.Icon; }
        }

        /// <summary>
        /// Adds a fixture Id to the list of fixture IDs that are relevant to this palette.
        /// </summary>
        /// <param name="fixtureId">The fixture ID to add.</param>
        public void SelectedFixtureIdsAdd(int fixtureId)
        {
            // A set, so adding the same id twice has no effect. RelevantToSelection is not
            // recomputed here.
            selectedFixtureIds.Add(fixtureId);
        }

        /// <summary>
        /// Removes a fixture Id from the list of fixture IDs that are relevant to this palette.
        /// </summary>
        /// <param name="fixtureId">The fixture ID to remove.</param>
        public void SelectedFixtureIdsRemove(int fixtureId)
        {
            selectedFixtureIds.Remove(fixtureId);
        }

        /// <summary>
        /// Normally we don't attach palettes to the selection so calling this ensures that palette has no fixture ids
        /// and that its relevant to selection is true. This used for subs and cuelist sub-bumps.
        /// </summary>
        public void RelevantToSelectionClear()
        {
            // Clearing the ids while forcing true differs from SelectedFixtureIdsClear, which
            // leaves the flag unchanged.
            selectedFixtureIds.Clear();
            RelevantToSelection = true;
        }

        /// <summary>
        /// Normally we don't attach palettes to the selection so this is default. Clears the Set.
        /// </summary>
        public void SelectedFixtureIdsClear()
        {
            selectedFixtureIds.Clear();
        }

        /// <summary>
        /// Returns the list of IDs as a List.
        /// </summary>
        /// <returns>A list of the fixture IDs in set.</returns>
        public List<int> SelectedFixtureIdsList()
        {
            // Returns a copy, so changing the list does not change the palette's ids.
            return new List<int>(selectedFixtureIds);
        }

        /// <summary>
        /// Gets or sets whether the palette is relevant to the the current selection.
        /// </summary>
        public bool RelevantToSelection
        {
            get { return relevantToSelection; }
            set
            {
                if (relevantToSelection != value)
                {
                    relevantToSelection = value;
                    // The event fires only on an actual change, not on every assignment.
                    OnRelevantToSelectionChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the palette is marked relevant to selection or not.
        /// </summary>
        public event EventHandler RelevantToSelectionChanged;

        /// <summary>
        /// Called to signal the relevant to selection state has changed.
        /// </summary>
        protected void OnRelevantToSelectionChanged()
        {
            if (RelevantToSelectionChanged != null)
                RelevantToSelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A list of fixture controls that are mentioned when this palette is selected.
        /// </summary>
        public HashSet<FixtureControlAttributeKey> FixtureControlsInProgrammer
        {
            get { return fixtureControlsInProgrammer; }
            set { fixtureControlsInProgrammer = value; }
        }

        /// <summary>
        /// Sets RelevantToSelection depending on whether we have fixtures attached from a group or if its effects
        /// and in this case a group is selected.
        /// </summary>
        /// <param name="anyGroupSelected">True if the selection contains any members.</param>
        internal void UpdateRelvantToSelection(bool anyGroupSelected)
        {
            // Attached fixture ids always make the palette relevant, whatever the cue holds.
            if (selectedFixtureIds.Count > 0)
            {
                RelevantToSelection = true; // fixture selected are attached via the model system.
            }
            else if (Cue != null)
            {
                // Effects count only while a group is selected. Shapes and cue times count either
                // way.
                if (anyGroupSelected && Cue.CueEffects.Count > 0)
                {
                    RelevantToSelection = true;
                }
                else if (Cue.CueShapes.Count > 0)
                {
                    RelevantToSelection = true;
                }
                else if (Cue.HasCueTimes())
                {
                    RelevantToSelection = true;
                }
                else
                {
                    RelevantToSelection = false;
                }
            }
            else 
            {
                // With no ids and no cue the palette is always not relevant.
                RelevantToSelection = false;
            }
        }
    }
}
