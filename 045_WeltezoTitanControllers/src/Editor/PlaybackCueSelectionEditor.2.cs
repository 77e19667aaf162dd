/*
 * Keeps the editor's selection of playback cues and exposes each selection operation as a menu
 * action registered under a root namespace given at construction. Actions receive generic handles,
 * cast them to cue, playback or unfolded-step handles, and turn playback and cue ids into cue
 * handles through the cue controller before changing the shared CueSelection. Many changing
 * actions first record a restore point with the history controller, whose undo replays the
 * captured ids through SetSelection. Preview actions wrap a change between the selection's preview
 * begin and show calls, and a non-preview SetSelection clears any preview before it commits.
 */
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Editor
{
    [MenuProvider("Palettes.Editor.CueSelection")]
    [MenuProvider("Playbacks.Editor.CueSelection")]
    [MenuProvider("Playbacks.Editor.CopyCues")]
    public class PlaybackCueSelectionEditor : EditorItem
    {
        /// <summary>
        /// Holds the empty string only until the constructor stores the namespace passed in, which
        /// RegisterInterfaces then uses.
        /// </summary>
        private String rootNamespace = String.Empty;
        /// <summary>
        /// Create a new PlaybackCueSelectionEditor
        /// </summary>
        public PlaybackCueSelectionEditor(String rootNamespace, FixtureController fixtures, PlaybackCueController cueController, HistoryController history)
           : base(fixtures)
        {
            CueController = cueController;
            CueSelection = new HandleSelection<PlaybackCueHandle>();
            History = history;
            this.rootNamespace = rootNamespace;
            // Runs last, so the root namespace and the controllers are already set when the menu
            // actions are registered against this instance.
            RegisterInterfaces();
        }

        protected PlaybackCueController CueController { get; set; }

        public HandleSelection<PlaybackCueHandle> CueSelection { get; set; }

        public HistoryController History { get; set; }

        /// <summary>
        /// Signature that the GetSelectedCues action is registered under.
        /// </summary>
        public delegate IEnumerable<PlaybackCueHandle> EnumVoidHandler();
        /// <summary>
        /// Signature that the PreviewSelectCues action is registered under.
        /// </summary>
        private delegate void PlaybackCueHandleListHandler(IEnumerable<PlaybackCueHandle> handleList);

        /// <summary>
        /// Register Menu actions.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterActions(this,rootNamespace);
        }

        protected override void RefreshProperties()
        {
        }

        [MenuAction("GetSelectedCues", typeof(EnumVoidHandler))]
        public IEnumerable<PlaybackCueHandle> GetSelectedCues()
        {
            // Returns the live selection object, not a copy, so later changes show through an
            // enumeration that is still held.
            return CueSelection;
        }


        [MenuAction("SelectCue", typeof(ItemHandleHandler))]
        public void SelectCue(Handle handle)
        {
            // The restore point is taken before the toggle so that undo brings back the selection
            // as it was before this click.
            CreateRestorePoint();
            CueSelection.Toggle(handle as PlaybackCueHandle);            
        }

        private void CreateRestorePoint()
        {
            // With no history controller this does nothing, and the selection still changes
            // without any undo entry.
            if (History != null)
            {
                // ToList takes the ids now, so later changes to the selection do not alter what
                // undo restores.
                var currentSelection = CueSelection.Select(h => new { h.PlaybackId, h.CueId }).ToList();
                // Each cue keeps its own playback id, so a selection across playbacks is restored
                // as it was.
                // The undo calls SetSelection with preview false, which itself creates a restore
                // point, so undoing also records the selection it replaces.
                History.AddCustomUndoAction(() => { SetSelection(currentSelection.Select(c => CueController.GetHandle(c.PlaybackId, c.CueId)).ToList(), false); });
            }
        }

        [MenuAction("SelectCues", typeof(HandleRangeHandler))]
        public void SelectCues(IEnumerable<Handle> handles)
        {
            CreateRestorePoint();
            // Toggles every given handle, so handles that are already selected are removed and the
            // rest are added.
            CueSelection.Toggle(handles.Select(handle => handle as PlaybackCueHandle));
        }

        [MenuAction("SetContextCue", typeof(ItemHandleHandler))]
        public void SetContextCue(Handle handle)
        {
            CreateRestorePoint();
            CueSelection.SetContextHandle(handle as PlaybackCueHandle);
        }

        [MenuAction("StepSelection", typeof(ItemHandleFloatHandler))]
        public void StepSelection(Handle handle, float step)
        {
            var playbackHandle = handle as PlaybackHandle;
            if (playbackHandle != null)
            {
                CreateRestorePoint();
                // Math.Round rounds halves to even, so a step of 1.6 gives 2, 2.5 gives 2 and 0.5
                // gives 0.
                var steps = (int)Math.Round(step);

                PlaybackStateInfo playbackStateInfo = playbackHandle.Info;
                if (playbackStateInfo != null)
                {
                    List<int> playbackCueIds = playbackStateInfo.PlaybackInfo.Cues.ToList();
                    List<int> selectedIndexes = GetSelectedCueIndexes(playbackCueIds);
                    //Find the range of indexes to select.  If the current selection covers the entire range or last cue does nothing

                    var cuesToSelect = new List<PlaybackCueHandle>();
                    // Shifts each selected cue by the same number of positions within this
                    // playback's cue order, and drops any shifted position that falls outside the
                    // list.
                    foreach (int index in selectedIndexes)
                    {
                        int idIndex = index + steps;

                        if (idIndex < 0 || idIndex >= playbackCueIds.Count)
                        {
                            continue;
                        }

                        PlaybackCueHandle cueHandle = CueController.GetHandle(playbackHandle.TitanId, playbackCueIds[idIndex]);
                        if (cueHandle != null)
                        {
                            cuesToSelect.Add(cueHandle);
                        }
                    }

                    // Applies the shift only if no cue was lost. With cues [10,20,30] and a
                    // selection of 20 and 30 at indexes 1 and 2, a step of 1 yields only index 2,
                    // so one cue is fewer than two and the selection stays as it was.
                    if (cuesToSelect.Count >= CueSelection.Count)
                    {
                        CueSelection.Set(cuesToSelect);
                    }
                }
            }
        }

        private List<int> GetSelectedCueIndexes(List<int> playbackCueIds)
        {
            List<int> selectedIndexes = new List<int>();
            // Looks up each selected cue's TitanId in this playback's cue list, keeping selection
            // order. IndexOf gives -1 for an id that is not in the list.
            foreach (var playbackCueHandle in CueSelection)
            {
                selectedIndexes.Add(playbackCueIds.IndexOf(playbackCueHandle.TitanId));
            }
            return selectedIndexes;
        }

        [MenuAction("GrowSelection", typeof(ItemHandleFloatHandler))]
        public void GrowSelection(Handle handle, float size)
        {
            var playbackHandle = handle as PlaybackHandle;
            // Grows or shrinks relative to the selection, so it needs a context cue to be set
            // before it does anything.
            if (playbackHandle != null && CueSelection.ContextHandle != null)
            {
                CreateRestorePoint();
                var steps = (int)Math.Round(size);

                PlaybackStateInfo playbackStateInfo = playbackHandle.Info;
                if (playbackStateInfo != null)
                {
                    List<int> playbackCueIds = playbackStateInfo.PlaybackInfo.Cues.ToList();
                    List<int> selectedIndexes = GetSelectedCueIndexes(playbackCueIds);
                    // The highest selected position is the anchor. Growth adds cues after it, and
                    // shrinking removes cues from it downward.
                    var lastSelectedIndex = selectedIndexes.Max();

                    if (steps > 0)
                    {
                        for (int i = 1; i <= steps; i++)
                        {
                            var toggleIndex = lastSelectedIndex + i;
                            ToggleAtIndex(playbackHandle, playbackCueIds, toggleIndex, true);
                        }
                    }
                    else
                    {
                        // For a negative count the loop starts at offset 0, so the anchor itself
                        // is removed first. With the anchor at index 5 and a size of -2, indexes 5
                        // and then 4 are removed.
                        for (int i = 0; i > steps; i--)
                        {
                            var toggleIndex = lastSelectedIndex + i;
                            ToggleAtIndex(playbackHandle, playbackCueIds, toggleIndex, false);
                        }
                    }
                }
            }
        }

        private void ToggleAtIndex(PlaybackHandle playbackHandle, List<int> playbackCueIds, int toggleIndex, bool add)
        {
            if (toggleIndex < 0 || toggleIndex >= playbackCueIds.Count)
            {
                return;
            }

            var handle = CueController.GetHandle(playbackHandle.TitanId, playbackCueIds[toggleIndex]);
            if (handle == null)
            {
                return;
            }

            // Keeps a lone cue selected when it is the context cue, so shrinking never empties the
            // selection.
            if (CueSelection.Count <= 1 && ReferenceEquals(CueSelection.ContextHandle, handle))
            {
                //Don't toggle off the last cue
                return;
            }

            if (add)
            {
                CueSelection.Add(handle);
            }
            else
            {
                CueSelection.Remove(handle);
            }
        }

        [MenuAction("SelectCueByNumber", typeof(ItemHandleFloatHandler))]
        public void SelectCueByNumber(Handle handle, float cueNumber)
        {           
            SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
            if (playbackHandle != null)
            {
                SteppedPlaybackStateInfo stateInfo = playbackHandle.Info;

                if (stateInfo != null)
                {
                    // The map is keyed by float cue number, so the number given must match a key
                    // exactly. For example 1.5 finds only a cue stored as 1.5.
                    Dictionary<float, PlaybackCueInformation> cueMap = stateInfo.CueNumberMap;

                    PlaybackCueInformation cueInfo;

                    if (cueMap != null && cueMap.TryGetValue(cueNumber, out cueInfo))
                    {
                        // Replaces the selection with this single cue through the private
                        // overload, which records no restore point.
                        SetSelection(playbackHandle.TitanId, cueInfo.Id);
                    }
                }
            }
        }

        [MenuAction("SelectAll", typeof(ItemHandleHandler))]
        public void SelectAll(Handle handle)
        {
            var playbackHandle = handle as PlaybackHandle;
            if (playbackHandle != null)
            {
                var info = playbackHandle.Info;
                if (info != null)
                {
                    CreateRestorePoint();
                    var cueIds = new List<int>(info.PlaybackInfo.Cues);
                    // Adds to the current selection rather than replacing it, so cues already
                    // selected in other playbacks stay selected.
                    CueSelection.Add(cueIds.Select(id => CueController.GetHandle(playbackHandle.TitanId, id)));
                }
            }
        }


        [MenuAction("SelectUnfoldedCue", typeof(ItemHandleHandler))]
        public void SelectUnfoldedCue(Handle handle)
        {
            var unfoldedHandle = handle as UnfoldedPlaybackStepHandle;
            if (unfoldedHandle != null)
            {
                if (unfoldedHandle.Info != null)
                {
                    var playbackInfo = unfoldedHandle.Info.UnfoldInfoPair.Playback;
                    if (playbackInfo != null)
                    {
                        // An unfolded step is mapped back to the playback and cue it was taken
                        // from, and that source cue becomes the only selected cue.
                        SetSelection(playbackInfo.SourcePlaybackId, playbackInfo.SourceCueId);
                    }
                }
            }
        }

        [MenuAction("SelectUnfoldedCues", typeof(HandleRangeHandler))]
        public void SelectUnfoldedCues(IEnumerable<Handle> handles)
        {
            // Handles that are not unfolded steps, or that carry no source playback, are skipped.
            // The result replaces the whole selection and no restore point is recorded.
            CueSelection.Set(handles.Select(handle => handle as UnfoldedPlaybackStepHandle).Where(handle => handle != null && handle.Info != null && handle.Info.UnfoldInfoPair.Playback != null)
                                .Select(handle => CueController.GetHandle(handle.Info.UnfoldInfoPair.Playback.SourcePlaybackId,handle.Info.UnfoldInfoPair.Playback.SourceCueId)));
        }

        public void SetSelection(int playbackId, IEnumerable<int> cueIds, bool preview)
        {
            // This projection is lazy, so the cue controller is only queried when Set enumerates
            // the handles.
            var cueHandles = cueIds.Select(cueId => CueController.GetHandle(playbackId, cueId));
            SetSelection(cueHandles, preview);
        }

        public void SetSelection(IEnumerable<PlaybackCueHandle> handles, bool preview)
        {
            if (preview)
            {
                // A preview change records no restore point. The begin call comes before Set and
                // the show call after it.
                CueSelection.PreviewBeginSelect();
            }
            else
            {
                // Committing first drops any preview that is still showing, then records the
                // restore point before the selection is replaced.
                CueSelection.PreviewClear();
                CreateRestorePoint();
            }
            
            CueSelection.Set(handles);

            if (preview)
            {
                CueSelection.PreviewShow();
            }
        }

        [MenuAction("PreviewSelectCues", typeof(PlaybackCueHandleListHandler))]
        public void PreviewSelectCues(IEnumerable<PlaybackCueHandle> handleList)
        {
            // The preview is skipped when the first handle is already the context cue. Otherwise
            // the listed handles are toggled inside a preview.
            if (CueSelection.ContextHandle != handleList.FirstOrDefault())
            {
                CueSelection.PreviewBeginSelect();
                CueSelection.Toggle(handleList);
                CueSelection.PreviewShow();
            }
        }


        [MenuAction("PreviewClear", typeof(VoidHandler))]
        public void PreviewClear()
        {
            CueSelection.PreviewClear();
        }        

        [MenuAction("Clear", "Clear Selected Cues")]
        public void Clear()
        {
            // The restore point makes a clear undoable, so undo brings back the cues that were
            // cleared.
            CreateRestorePoint();
            CueSelection.Clear();
        }

        private void SetSelection(int playbackId, int cueId)
        {
            var cue = CueController.GetHandle(playbackId, cueId);
            if (cue != null)
            {
                var handles = new List<PlaybackCueHandle>();
                handles.Add(cue);
                CueSelection.Set(handles);
            }
        }

        /// <summary>
        /// Resets the editor back to it's default setup
        /// </summary>
        public override void Reset()
        {
            // Unlike Clear, no restore point is recorded, so a reset cannot be undone through the
            // history controller.
            CueSelection.Clear();
            base.Reset();
            RefreshProperties();
        }
    }
}
