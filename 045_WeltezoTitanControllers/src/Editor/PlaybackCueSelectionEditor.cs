/*
 * Keeps a set of selected playback cue handles and exposes menu actions, registered with Provider
 * under a root namespace at construction, that replace, toggle, step, grow, preview or clear that
 * set. Most actions first call CreateRestorePoint, which snapshots the selected playback and cue
 * id pairs into an undo action on the history controller, so undo rebuilds the selection through
 * the cue controller. Actions given a playback handle read that playback's ordered cue id list,
 * map the selected cues to positions in it, and move or extend the selection by position. Preview
 * methods wrap a change between PreviewBeginSelect and PreviewShow, while the non-preview
 * SetSelection clears any preview before recording undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.IconLibrary;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Editor
{
    [MenuProvider("Playbacks.Editor.CueSelection")]
    [MenuProvider("Playbacks.Editor.CopyCues")]
    [MenuProvider("Palettes.Editor.CueSelection")]
    public class PlaybackCueSelectionEditor : EditorItem
    {
        /// <summary>
        /// Namespace handed to Provider.RegisterActions; the constructor sets it before
        /// RegisterInterfaces runs, so registration never sees the empty default.
        /// </summary>
        private string rootNamespace = string.Empty;


        #region Constructor and Init
        
        public PlaybackCueSelectionEditor(string rootNamespace,FixtureController fixtures, PlaybackCueController cueController, HistoryController history)
            : base(fixtures)
        {
            this.CueController = cueController;
            this.CueSelection = new HandleSelection<PlaybackCueHandle>();
            this.History = history;
            this.rootNamespace = rootNamespace;
            RegisterInterfaces();
        }

        /// <summary>
        /// Turns a (playback id, cue id) pair into a handle; used by undo, stepping, growing and
        /// the select-by-id paths.
        /// </summary>
        protected PlaybackCueController CueController { get; set; }
        
        public HandleSelection<PlaybackCueHandle> CueSelection { get; set; }

        /// <summary>
        /// May be null, in which case CreateRestorePoint records nothing and the actions still
        /// change the selection.
        /// </summary>
        public HistoryController History { get; set; }

        
        public override void RegisterInterfaces()
        {
            Provider.RegisterActions(this, this.rootNamespace);            
        }
        #endregion

        /// <summary>
        /// Empty here, but Reset still calls it after clearing.
        /// </summary>
        protected override void RefreshProperties()
        {            
        }

        #region Menu Actions
        
        [MenuAction("GetSelectedCues", typeof(EnumVoidHandler))]  // The 'EnumVoidHandler' is a delegate for mapping this method and is defined below
        public IEnumerable<PlaybackCueHandle> GetSelectedCues()
        {
            // Returns the selection object itself rather than a copy, so callers enumerating it
            // later see later changes.
            return CueSelection;
        }
        

        [MenuAction("SelectCue", typeof(ItemHandleHandler))]
        public void SelectCue(Handle handle)
        {
            // The restore point is taken before the toggle so undo returns to the earlier state; a
            // handle that is not a PlaybackCueHandle is passed on as null.
            this.CreateRestorePoint();
            this.CueSelection.Toggle(handle as PlaybackCueHandle);
        }

        private void CreateRestorePoint()
        {
            if (this.History != null)
            {
                // ToList takes the snapshot now; a lazy query would read the selection after the
                // change and undo would restore the wrong state.
                // Each cue keeps its own playback id, so a selection across playbacks is restored
                // as it was.
                var currentSelection = this.CueSelection.Select(h => new { h.PlaybackId, h.CueId }).ToList();
                // Ids are turned back into handles only when undo runs, and the non-preview
                // SetSelection path is used so any preview is cleared before the restored set is
                // applied.
                this.History.AddCustomUndoAction(()=> { this.SetSelection(currentSelection.Select(c => this.CueController.GetHandle(c.PlaybackId, c.CueId)).ToList(), false); });
            }
        }

        [MenuAction("SelectCues", typeof(HandleRangeHandler))]
        public void SelectCues(IEnumerable<Handle> handles)
        {
            this.CreateRestorePoint();
            // Set replaces the whole selection, unlike Toggle or Add.
            this.CueSelection.Set(handles.Select(handle => handle as PlaybackCueHandle));
        }

        [MenuAction("ToggleCues", typeof(HandleRangeHandler))]
        public void ToggleCues(IEnumerable<Handle> handles)
        {
            this.CreateRestorePoint();
            this.CueSelection.Toggle(handles.Select(handle => handle as PlaybackCueHandle));
        }

        [MenuAction("SetContextCue", typeof(ItemHandleHandler))]
        public void SetContextCue(Handle handle)
        {
            this.CreateRestorePoint();
            this.CueSelection.SetContextHandle(handle as PlaybackCueHandle);
        }

        [MenuAction("StepSelection", typeof(ItemHandleFloatHandler))]
        public void StepSelection(Handle handle, float step)
        {
            PlaybackHandle playbackHandle = handle as PlaybackHandle;
            if (playbackHandle != null)
            {
                this.CreateRestorePoint();

                // Math.Round uses banker's rounding by default, so 0.5 gives 0, 1.5 gives 2 and
                // 2.5 gives 2.
                int stepInt = (int)Math.Round(step);
                int count = this.CueSelection.Count;

                PlaybackStateInfo playbackStateInfo = playbackHandle.Info;
                if (playbackStateInfo != null)
                {
                    List<int> playbackCueIds = new List<int>(playbackStateInfo.PlaybackInfo.Cues);

                    // Positions are in the playback's cue order; with cues [10,20,30,40] and 20
                    // and 30 selected this gives 1 and 2.
                    List<int> selectedCueIndexes = this.GetSelectedCueIndexes(playbackCueIds);
                    List<int> indexes = new List<int>();

                    List<PlaybackCueHandle> newSelectionHandles = new List<PlaybackCueHandle>();

                    foreach (int selectedCueIndex in selectedCueIndexes)
                    {
                        int newIndex = selectedCueIndex + stepInt;

                        // Positions pushed past either end are dropped, not wrapped.
                        if (newIndex >= 0 && newIndex < playbackCueIds.Count)
                        {
                            PlaybackCueHandle handleToAdd = this.CueController.GetHandle(playbackHandle.TitanId, playbackCueIds[newIndex]);

                            if (handleToAdd != null)
                            {
                                newSelectionHandles.Add(handleToAdd);
                            }
                        }
                    }

                    // The move is applied only if no cue was lost. With cues [10,20,30,40] and 20
                    // and 30 selected, a step of 1 gives 30 and 40; a step of 2 reaches only
                    // position 3, one handle is fewer than two, and the selection stays as it was.
                    if (newSelectionHandles.Count >= this.CueSelection.Count)
                    {
                        this.CueSelection.Set(newSelectionHandles);
                    }
                }
            }
        }

        /// <summary>
        /// Positions come back in the order the selection enumerates; IndexOf gives -1 for a
        /// TitanId that is not in the list.
        /// </summary>
        private List<int> GetSelectedCueIndexes(List<int> playbackCueIds)
        {
            List<int> indexes = new List<int>();
            foreach (PlaybackCueHandle cueHandle in this.CueSelection)
            {
                indexes.Add(playbackCueIds.IndexOf(cueHandle.TitanId));
            }

            return indexes;
        }

        /// <summary>
        /// Runs only when a context cue is set; the size is rounded like the step in StepSelection.
        /// </summary>
        [MenuAction("GrowSelection", typeof(ItemHandleFloatHandler))]
        public void GrowSelection(Handle handle, float size)
        {
            PlaybackHandle playbackHandle = handle as PlaybackHandle;
            if (playbackHandle != null && this.CueSelection.ContextHandle != null)
            {
                this.CreateRestorePoint();

                int growSizeInt = (int)Math.Round(size);
                
                PlaybackStateInfo playbackStateInfo = playbackHandle.Info;
                if (playbackStateInfo != null)
                {
                    List<int> playbackCueIds = new List<int>(playbackStateInfo.PlaybackInfo.Cues);
                    List<int> selectedCueIndexes = this.GetSelectedCueIndexes(playbackCueIds);
                    
                    // The anchor is the highest selected position, not the context cue's, so
                    // growing and shrinking work at the late end of the selection.
                    int contextCueIndex = selectedCueIndexes.Max();

                    if (growSizeInt > 0)
                    {
                        // Grow the selection
                        for (int i = 1; i <= growSizeInt; i++)
                        {
                            // A size of 2 with positions 2 and 3 selected adds positions 4 and 5.
                            int toggleIndex = contextCueIndex + i;
                            this.ToggleAtIndex(playbackHandle, playbackCueIds, toggleIndex, true);
                        }
                    }
                    else
                    {
                        // Shrink the selection
                        for (int i = 0; i > growSizeInt; i--)
                        {
                            // i runs 0, -1, … down to size plus one, so a size of -2 removes the
                            // anchor cue and the one before it; a size of 0 runs no iterations.
                            int toggleIndex = contextCueIndex + i;
                            this.ToggleAtIndex(playbackHandle, playbackCueIds, toggleIndex, false);
                        }
                    }
                }
            }
        }

        private void ToggleAtIndex(PlaybackHandle playbackHandle, List<int> playbackCueIds, int toggleIndex, bool add)
        {
            // Out-of-range positions are ignored, so growing past the last cue adds only what
            // exists.
            if (toggleIndex >= 0 && toggleIndex < playbackCueIds.Count)
            {
                PlaybackCueHandle cueToToggle = this.CueController.GetHandle(playbackHandle.TitanId, playbackCueIds[toggleIndex]);

                if (cueToToggle != null)
                {
                    // The change is skipped only when the cue is the context handle and the
                    // selection holds at most one cue, so a lone context cue is never removed by
                    // shrinking.
                    if (this.CueSelection.Count > 1 || this.CueSelection.ContextHandle != cueToToggle)
                    {
                        if (add)
                        {
                            this.CueSelection.Add(cueToToggle);
                        }
                        else
                        {
                            this.CueSelection.Remove(cueToToggle);
                        }
                    }
                }
            }
        }

        [MenuAction("SelectCueByNumber", typeof(ItemHandleFloatHandler))]
        public void SelectCueByNumber(Handle handle, float cueNumber)
        {
            SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
            if (playbackHandle != null)
            {
                SteppedPlaybackStateInfo playbackStateInfo = playbackHandle.Info;
                if (playbackStateInfo != null)
                {
                    // Cue numbers are float keys and must match exactly, so 1.5 finds a cue only
                    // if the map holds the key 1.5.
                    Dictionary<float, PlaybackCueInformation> cueNumberMap = playbackStateInfo.CueNumberMap;

                    if (cueNumberMap != null)
                    {
                        PlaybackCueInformation cueInfo;
                        if (cueNumberMap.TryGetValue(cueNumber, out cueInfo))
                        {
                            // Resolves to the private int overload, which replaces the selection
                            // with that single cue and leaves it unchanged when no handle is
                            // found.
                            this.SetSelection(playbackHandle.TitanId, cueInfo.Id);
                        }
                    }
                }
            }
        }


        [MenuAction("SelectAll", typeof(ItemHandleHandler))]
        public void SelectAll(Handle handle)
        {
            PlaybackHandle playbackHandle = handle as PlaybackHandle;
            if (playbackHandle != null)
            {
                PlaybackStateInfo playbackStateInfo = playbackHandle.Info;
                if (playbackStateInfo != null)
                {
                    this.CreateRestorePoint();
                    List<int> playbackCueIds = new List<int>(playbackStateInfo.PlaybackInfo.Cues);
                    // Adds every cue of the playback to what is already selected rather than
                    // replacing it.
                    this.CueSelection.Add(playbackCueIds.Select(id => this.CueController.GetHandle(playbackHandle.TitanId, id)), false);
                }
            }
        }

        [MenuAction("SelectUnfoldedCue", typeof(ItemHandleHandler))]
        public void SelectUnfoldedCue(Handle handle)
        {
            UnfoldedPlaybackStepHandle stepHandle = handle as UnfoldedPlaybackStepHandle;


            if (stepHandle != null && stepHandle.Info != null)
            {
                // An unfolded step refers back to the playback and cue it came from, and that
                // source cue is what gets selected.
                PlaybackUnfoldedInformation unfoldInfo = stepHandle.Info.UnfoldInfoPair.Playback;

                if (unfoldInfo != null)
                {
                    this.SetSelection(unfoldInfo.SourcePlaybackId, unfoldInfo.SourceCueId);
                }
            }
        }

        [MenuAction("SelectUnfoldedCues", typeof(HandleRangeHandler))]
        public void SelectUnfoldedCues(IEnumerable<Handle> handles)
        {
            // Steps without info or without unfold playback data are filtered out before lookup;
            // the resolved source cues replace the selection.
            this.CueSelection.Set(handles.Select(handle => handle as UnfoldedPlaybackStepHandle).Where(handle => handle != null && handle.Info != null && handle.Info.UnfoldInfoPair.Playback != null).Select(handle => this.CueController.GetHandle(handle.Info.UnfoldInfoPair.Playback.SourcePlaybackId, handle.Info.UnfoldInfoPair.Playback.SourceCueId)));
        }

        #endregion

        #region Interfaces
        /// <summary>
        /// Every cue id is resolved within the one given playback before the selection is set.
        /// </summary>
        public void SetSelection(int playbackId, IEnumerable<int> cueIds, bool preview)
        {
            this.SetSelection(cueIds.Select(cueId => this.CueController.GetHandle(playbackId, cueId)), preview);
        }

        /// <summary>
        /// With preview, the change is bracketed by PreviewBeginSelect and PreviewShow; without it,
        /// the preview is cleared and a restore point taken before Set.
        /// </summary>
        public void SetSelection(IEnumerable<PlaybackCueHandle> handles, bool preview)
        {
            if (preview)
            {
                this.CueSelection.PreviewBeginSelect();
            }
            else
            {
                this.CueSelection.PreviewClear(); // required to keep selections and do not override the restore preview state
                this.CreateRestorePoint();
            }

            this.CueSelection.Set(handles);

            if (preview)
            {
                this.CueSelection.PreviewShow();
            }
        }

        /// <summary>
        /// Gives the signature under which PreviewSelectCues is registered as a menu action.
        /// </summary>
        private delegate void PlaybackCueHandleListHandler(IEnumerable<PlaybackCueHandle> handleList);

        [MenuAction("PreviewSelectCues", typeof(PlaybackCueHandleListHandler))]
        public void PreviewSelectCues(IEnumerable<PlaybackCueHandle> handleList) 
        {
            // Only the first handle is compared; an empty list yields null, which equals the
            // context handle when none is set, and then nothing happens.
            if(this.CueSelection.ContextHandle != handleList.FirstOrDefault()) {
                this.CueSelection.PreviewBeginSelect();
                this.CueSelection.Toggle(handleList);
                this.CueSelection.PreviewShow();
            }
        }

        /// <summary>
        /// Drops preview state only; the selection itself and history are left alone.
        /// </summary>
        [MenuAction("PreviewClear", typeof(VoidHandler))]
        public void PreviewClear(){
            this.CueSelection.PreviewClear();
        }
        
        [MenuAction("Clear", "Clear Selected Cues")]
        public void Clear() {
            // A restore point is taken first so the cleared selection can be undone.
            this.CreateRestorePoint();
            this.CueSelection.Clear();
        }



        /// <summary>
        /// Unlike the public overloads, this one takes no restore point and does not touch preview
        /// state.
        /// </summary>
        private void SetSelection(int playbackId, int cueId)
        {
            PlaybackCueHandle cueHandle = this.CueController.GetHandle(playbackId, cueId);
            if (cueHandle != null)
            {
                List<PlaybackCueHandle> handles = new List<PlaybackCueHandle>();
                handles.Add(cueHandle);
                this.CueSelection.Set(handles);
            }
        }

        public override void Reset()
        {
            // The selection is cleared without a restore point, then the base reset runs, then the
            // properties refresh.
            this.CueSelection.Clear();
            base.Reset();
            RefreshProperties();
        }

        #endregion

        #region Delegates

        // Delegates used to give the method 'signature' used and to assign an icon
        public delegate IEnumerable<PlaybackCueHandle> EnumVoidHandler();

        #endregion
    }
}
