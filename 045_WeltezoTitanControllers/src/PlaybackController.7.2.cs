/*
 * Handles menu actions for editing stepped playbacks (chases and cue lists) and for turning
 * timecode on and off on cue lists. An edit session is held in PlaybackEditHandle,
 * PlaybackEditStepCount and PlaybackEditCurrentStep. CheckCurrentStepForRecordAction turns those
 * into a record action (append, insert or overwrite). Each editing action creates a token from
 * Session and passes it to a dispatcher that picks the chase or cue list path by the handle's
 * runtime type. New step numbers come from CalculateNewInsertStepNumer, which finds a cue's
 * neighbours in number order, and CalculateInsertCueNumber, which picks the shortest decimal
 * between them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Acuity.Diagnostics;
using Weltezo.Acw.OfflineEditorUtility;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Acw.Titan.WcfCallbacks;
using Weltezo.Features;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Notifications;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Menus.Sessions;
using Weltezo.Menus.Utilities;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Media;
using Weltezo.Titan.Controllers.WcfCallbacks;
using System.Diagnostics;

namespace Weltezo.Titan.Controllers
{
    public partial class PlaybackController : DistributedController, IHandleFunctionProvider
    {
        /// <summary>
        /// Returns the cue handles in a number range. With no target handle and a nonzero start, it
        /// returns the single cue at that number in the current edit playback. With a
        /// PlaybackCueHandle target, it returns every cue between the two numbers in that handle's
        /// playback, in either order. A start of 0, or a target that is not a cue handle, gives an
        /// empty sequence.
        /// </summary>
        [MenuAction("GetCueHandlesFromTo", typeof(Func<float, Handle, IEnumerable<Handle>>))]
        public IEnumerable<Handle> GetCueHandlesFromTo(float fromCueNumber, Handle toHandle)
        {
            if (toHandle == null && fromCueNumber != 0)
            {
                return Enumerable.Repeat(GetPlaybackCueHandle(PlaybackEditHandle, fromCueNumber), 1);
            }
            var handle = toHandle as PlaybackCueHandle;
            if (handle != null && handle.PlaybackId != 0 && fromCueNumber != 0)
            {
                var playbackHandle = GetPlaybackHandle(handle.PlaybackId);
                var toCueNumber = handle.Info.Cue.CueNumber;
                var startCueNumber = fromCueNumber;
                // Swaps the bounds so that picking 5 then cue 2 gives the same range as 2 to 5.
                if (startCueNumber > toCueNumber)
                {
                    var tempNumber = startCueNumber;
                    startCueNumber = toCueNumber;
                    toCueNumber = tempNumber;
                }
                // Cue infos are mapped back to handles by id through CueController, so the result
                // holds handles and not information objects.
                return playbackHandle.Info.GetCuesByNumber(startCueNumber, toCueNumber).Select(info => CueController.GetHandleFromId(info.Id));
            }
            return Enumerable.Empty<Handle>();
        }

        /// <summary>
        /// Holds the action computed by CheckCurrentStepForRecordAction; the value lives in
        /// playbackEditRecordAction.Value.
        /// </summary>
        public RecordStepActions PlaybackEditRecordAction
        {
            get { return playbackEditRecordAction.Value; }
            set { playbackEditRecordAction.Value = value; }
        }

        /// <summary>
        /// Holds the cue number an Insert goes before; CheckCurrentStepForRecordAction sets it to 0
        /// for Append and Overwrite.
        /// </summary>
        public float PlaybackEditInsertBeforeStep
        {
            get { return playbackEditInsertBeforeStep.Value; }
            set { playbackEditInsertBeforeStep.Value = value; }
        }

        /// <summary>
        /// Starts an edit session on a chase or cue list. Any earlier session is exited first, so
        /// its highlight is cleared even when the new handle is neither type and no session starts.
        /// </summary>
        [MenuAction("SelectPlaybackToAppend", typeof(ItemHandleHandler))]
        public void EnterPlaybackEdit(Handle handle)
        {
            ExitPlaybackEdit();
            
            var chaseHandle = handle as ChaseHandle;
            var cueListHandle = handle as CueListHandle;
            if (chaseHandle != null)
            {
                EnterChaseEdit(chaseHandle);
            }
            else if (cueListHandle != null)
            {
                EnterCueListEdit(cueListHandle);
            }
        }

        /// <summary>
        /// Makes the handle the edit target and points the current step at the next whole number
        /// above the highest cue, so a playback with cues 1, 2 and 3.5 starts at step 4. The record
        /// action check must run last because it reads the edit handle and current step set just
        /// before it. If no info is found, a warning is logged and the state stays unchanged.
        /// </summary>
        public void EnterChaseEdit(PlaybackHandle chaseHandle)
        {
            var info = GetPlaybackInfo(chaseHandle);
            if (info == null || info.PlaybackInfo == null)
            {
                ExceptionManager.LogException(new ObvolinException("Unable to get Playback info to enter edit"), TraceEventType.Warning);
                return;
            }
            // Copies the cues into a list so the count and the step calculation work on a fixed
            // snapshot.
            var cues = new List<PlaybackCueInformation>(info.Cues);
            PlaybackEditHandle = chaseHandle;
            PlaybackEditStepCount = cues.Count;
            PlaybackEditCurrentStep = CalculateNextHighestIntegerStep(cues);
            CheckCurrentStepForRecordAction();
        }

        [MenuAction("PlaybackEdit.Exit", typeof(VoidHandler))]
        public void ExitPlaybackEdit()
        {
            // The highlight is cleared before the handle is nulled, because the clear needs the
            // old handle.
            handleController.ClearHighlight(PlaybackEditHandle);
            PlaybackEditHandle = null;
        }

        /// <summary>
        /// Records a step only when the menu event targets the current edit playback. Suppress
        /// stops the event there; Ignore lets other handlers see it.
        /// </summary>
        [MenuAction("AppendOrInsertPlaybackStep", "Append Or Insert Playback Step")]
        public EventPropergation AppendPlaybackStep(Handle handle, float cueNumber)
        {
            var steppedPlaybackHandle = handle as SteppedPlaybackHandle;

            var token = Session.CreateScriptToken();

            if (handle != null && handle == PlaybackEditHandle)
            {
                AppendOrInsertPlaybackStep(token, steppedPlaybackHandle, cueNumber);
                return EventPropergation.Suppress;
            }
            return EventPropergation.Ignore;
        }

        /// <summary>
        /// Appends a step at the next whole number above the highest existing cue, for example 6
        /// when the last cue is 5.2, or 1 when there are no cues.
        /// </summary>
        [MenuAction("AppendCue", "Append Cue", TestVisible = true)]
        public EventPropergation AppendCue(Handle handle)
        {
            var steppedPlaybackHandle = handle as SteppedPlaybackHandle;
            var token = Session.CreateScriptToken();
            if (steppedPlaybackHandle != null)
            {
                // Only a stepped playback handle is appended to; any other handle is ignored.
                AppendOrInsertPlaybackStep(token, steppedPlaybackHandle, CalculateNextHighestIntegerStep(steppedPlaybackHandle.Info.Cues));
                return EventPropergation.Suppress;
            }
            return EventPropergation.Ignore;
        }

        /// <summary>
        /// Rejects a cue number that is already used, then sends the request to the chase or cue
        /// list path. Any other stepped playback type throws.
        /// </summary>
        public void AppendOrInsertPlaybackStep(AcwTransactionToken token, SteppedPlaybackHandle handle, float cueNumber)
        {
            if (handle.Info != null)
            {
                // Uses exact float equality, so 2.1 and a stored 2.1000001 count as different
                // cues.
                if (handle.Info.Cues.Any(cue => cue.CueNumber == cueNumber))
                    throw new ObvolinMenuErrorReportException("Can't append/insert step as Cue " + cueNumber + " already exists.");
            }

            var chaseHandle = handle as ChaseHandle;
            var cueListHandle = handle as CueListHandle;

            if (chaseHandle != null)
            {
                AppendOrInsertChaseStep(token, chaseHandle, cueNumber);
            }
            else if (cueListHandle != null)
            {
                AppendOrInsertCueListStep(token, cueListHandle, cueNumber);
            }
            else
            {
                throw new ObvolinExpertPanelException("Don't know how to append step to handle " + handle);
            }
        }

        /// <summary>
        /// Inserts a new step between the cue numbered cueNumber and the cue after it.
        /// </summary>
        [MenuAction("InsertStepAfter", "Insert Step After")]
        public void InsertPlaybackCueAfterStep(Handle handle, float cueNumber)
        {
            if (handle is SteppedPlaybackHandle)
            {
                var token = Session.CreateScriptToken();

                InsertSteppedPlaybackCue(token, handle as SteppedPlaybackHandle, cueNumber, false);
            }
            else
            {
                throw new ObvolinExpertPanelException("Don't know how to append step to handle " + handle);
            }

        }

        /// <summary>
        /// Inserts a new step between the cue numbered cueNumber and the cue before it, or between
        /// 0 and that cue when it is first.
        /// </summary>
        [MenuAction("InsertStepBefore", "Insert Step Before")]
        public void InsertPlaybackCueBeforeStep(Handle handle, float cueNumber)
        {
            if (handle is SteppedPlaybackHandle)
            {
                var token = Session.CreateScriptToken();
                InsertSteppedPlaybackCue(token, handle as SteppedPlaybackHandle, cueNumber, true);
            }
            else
            {
                throw new ObvolinExpertPanelException("Don't know how to append step to handle " + handle);
            }
        }

        /// <summary>
        /// Looks up the cue at cueNumber, works out a free number beside it (before it when reverse
        /// is true), and records there. When no cue has that number, or the info or maps are
        /// missing, nothing happens and no error is raised.
        /// </summary>
        public void InsertSteppedPlaybackCue(AcwTransactionToken token, SteppedPlaybackHandle handle, float cueNumber, bool reverse)
        {
            var playbackInfo = handle.Info;
            if (playbackInfo != null)
            {
                if (playbackInfo.Cues != null)
                {
                    var cueMaps = playbackInfo.CueNumberMap;
                    if (cueMaps != null)
                    {
                        PlaybackCueInformation nextInfo;
                        if (cueMaps.TryGetValue(cueNumber, out nextInfo))
                        {
                            // Passes playbackInfo.Cues directly, so the sort inside the
                            // calculation reorders that list in place.
                            var newStepNumber = CalculateNewInsertStepNumer(nextInfo.Id, playbackInfo.Cues, reverse);
                            AppendOrInsertPlaybackStep(token, handle, newStepNumber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrite and Merge differ only in the replace flag passed on: true for overwrite, false
        /// for merge.
        /// </summary>
        [MenuAction("OverwritePlaybackStep", "Overwrite Playback Step")]
        public void ReplacePlaybackStep(Handle handle, float cueNumber, bool updateOnly)
        {
            var token = Session.CreateScriptToken();
            UpdatePlaybackStep(token, handle, cueNumber, true, updateOnly);
        }
        [MenuAction("MergePlaybackStep", "Merge Playback Step")]
        public void MergePlaybackStep(Handle handle, float cueNumber, bool updateOnly)
        {
            var token = Session.CreateScriptToken();
            UpdatePlaybackStep(token, handle, cueNumber, false, updateOnly);
        }

        /// <summary>
        /// Dispatches an overwrite or merge to the chase or cue list update by runtime type; other
        /// handles throw.
        /// </summary>
        private void UpdatePlaybackStep(AcwTransactionToken token, Handle handle, float cueNumber, bool replace, bool updateOnly)
        {
            var chaseHandle = handle as ChaseHandle;
            var cueListHandle = handle as CueListHandle;

            if (chaseHandle != null)
            {
                UpdateChaseStep(token, chaseHandle, cueNumber, replace, updateOnly);
            }
            else if (cueListHandle != null)
            {
                UpdateCueListCue(token, cueListHandle, cueNumber, replace, updateOnly);
            }
            else
            {
                throw new ObvolinExpertPanelException("Don't know how to overwrite step for handle " + handle);
            }
        }

        /// <summary>
        /// Refreshes the playback info after a step is recorded. It then moves the current step to
        /// the number that follows the new cue, so the next record lands after it.
        /// </summary>
        private void RecordSteppedPlaybackUpdateMenuProperties(SteppedPlaybackHandle handle, int newCueId)
        {
            UpdatePlaybackInfo(handle);
            var info = GetPlaybackInfo(handle);
            if (info == null || info.PlaybackInfo == null)
            {
                ExceptionManager.LogException(new ObvolinException("Unable to get Playback info afer add step"), TraceEventType.Warning);
                return;
            }
            var cues = new List<PlaybackCueInformation>(info.Cues);
            PlaybackEditStepCount = cues.Count;
            PlaybackEditCurrentStep = CalculateNewInsertStepNumer(newCueId, cues, false);
        }

        /// <summary>
        /// Sorts the cues in place by number and finds the cue with cueId, noting its neighbours,
        /// and returns a number between the cue and the next one, or the previous one when reverse
        /// is true. Example with cues 1, 2 and 3 and the id of cue 2: forward gives 2.1 and reverse
        /// gives 1.9. Forward on the last cue gives the next whole number above the highest cue.
        /// </summary>
        internal static float CalculateNewInsertStepNumer(int cueId, List<PlaybackCueInformation> cues, bool reverse)
        {
            PlaybackCueInformation nextCue = null;
            PlaybackCueInformation prevCue = null;
            PlaybackCueInformation curCue = null;
            var newStepNumber = -1.0f;

            cues.Sort(CompareCueNumbers);

            var cueEnumerator = cues.GetEnumerator();
            while (cueEnumerator.MoveNext())
            {
                // prevCue trails one step behind, so when the match is found it holds the cue just
                // below it.
                prevCue = curCue;
                curCue = cueEnumerator.Current;

                if (curCue.Id == cueId)
                {
                    newStepNumber = curCue.CueNumber;
                    if (reverse == false)
                    {
                        // The enumerator is moved once more only for the forward case, so nextCue
                        // stays null in reverse.
                        if (cueEnumerator.MoveNext())
                        {
                            nextCue = cueEnumerator.Current;
                        }
                    }
                    break;
                }
            }
            var highNumber = 0.0f;
            var lowNumber = 0.0f;
            if (reverse)
            {
                if (prevCue == null)
                {
                    // With no cue below the first cue, the lower bound is 0, so inserting before
                    // cue 1 gives 0.9.
                    lowNumber = 0.0f;
                }
                else
                {
                    lowNumber = prevCue.CueNumber;
                }
                highNumber = newStepNumber;
            }
            else
            {
                if (nextCue == null)
                {
                    return CalculateNextHighestIntegerStep(cues);
                }
                lowNumber = newStepNumber;
                highNumber = nextCue.CueNumber;
            }

            return CalculateInsertCueNumber(lowNumber, highNumber, reverse);
        }
        /// <summary>
        /// Returns the number with the fewest decimals that lies strictly between the bounds,
        /// counting from low upward, or from high downward when reverse is true. Example forward
        /// with 1.5 and 2: the anchor 1.5 has one decimal, so the first candidate is 1.6, which is
        /// below 2 and is returned. When both bounds are equal, high is returned unchanged.
        /// </summary>
        internal static float CalculateInsertCueNumber(float lowCueNumber, float highCueNumber, bool reverse)
        {
            if (lowCueNumber == highCueNumber)
                return (float)highCueNumber;

            //Using log function to get a number between 1 and 3 to determine how many decimals we will need, 1 = 0.1 3 = 0.001 etc
            double decimalsRequiredDouble = reverse ? Math.Log10(highCueNumber - Math.Floor(highCueNumber))*-1 : Math.Log10(lowCueNumber - Math.Floor(lowCueNumber))*-1;
            // When the anchor is a whole number, the fractional part is 0 and Log10 gives
            // infinity, which matches none of the ranges below, so decimalsRequired stays 0.
            decimalsRequiredDouble = Math.Round(decimalsRequiredDouble, 3);
            
            var decimalsRequired = 0;

            if (decimalsRequiredDouble > 0 && decimalsRequiredDouble <= 1) decimalsRequired = 1;
            if (decimalsRequiredDouble > 1 && decimalsRequiredDouble <= 2) decimalsRequired = 2;
            if (decimalsRequiredDouble > 2 && decimalsRequiredDouble <= 3) decimalsRequired = 3;

            // A whole-number anchor always starts the search at 0 decimals, which first tries a
            // full step (low + 1 or high - 1).
            if (reverse && highCueNumber == Math.Floor(highCueNumber) || !reverse && lowCueNumber == Math.Floor(lowCueNumber)) decimalsRequired = 0;

            // The starting value is the far bound, which fails the test on the first pass, so the
            // loop always computes at least one candidate.
            var newStepNumber = reverse ? (float)lowCueNumber : (float)highCueNumber;

            // Each pass tests the previous candidate and then builds one with an extra decimal.
            // Example forward with 1 and 2: d=0 gives 2 (not below 2), d=1 gives 1.1, which passes
            // at d=2. d is then stepped back to 1 and 1.1 is returned.
            for (; decimalsRequired < 4; decimalsRequired++)
            {
                if (!reverse && newStepNumber < highCueNumber || reverse && newStepNumber > lowCueNumber)
                {
                    // Undoes the increment so the final rounding keeps the decimals of the
                    // candidate that passed.
                    decimalsRequired--;
                    break;
                }
                // Rounding to 5 places removes float noise such as 1.0999999 before the next
                // comparison.
                newStepNumber = (float)Math.Round(reverse ? (float)highCueNumber - 1 / (float)Math.Pow(10, decimalsRequired) : (float)lowCueNumber + 1 / (float)Math.Pow(10, decimalsRequired), 5);
            }
            // If no candidate passes within three decimals, the loop ends with decimalsRequired at
            // 4 and returns the three-decimal candidate rounded to four places.
            return (float)Math.Round(newStepNumber, decimalsRequired);
        }

        private static float CalculateNextHighestIntegerStep(IEnumerable<PlaybackCueInformation> cues)
        {
            // The floor of the highest cue number plus one; 3.5 gives 4, 4 gives 5, and an empty
            // list gives 1.
            return cues.Any() ? (float)Math.Floor(cues.OrderBy(cue => cue.CueNumber).Last().CueNumber) + 1 : 1;
        }



        /// <summary>
        /// Suggests the next step number. With a live cue, it is the number after the live cue,
        /// from CalculateNewInsertStepNumer. With no live cue (-1), it is the next whole number
        /// above the last cue. It stays 1 when the handle is not stepped, there is no live info, or
        /// no cues exist.
        /// </summary>
        [MenuAction("GetNextStepHint", typeof (GetNextStepHintHandler))]
        public float GetNextStepHint(Handle playbackHandle)
        {
            var nextStep = 1f;
            var steppedPlaybackHandle = playbackHandle as SteppedPlaybackHandle;
            if (steppedPlaybackHandle != null)
            {
                var playbackInfo = steppedPlaybackHandle.Info;
                if (playbackInfo != null && playbackInfo.LivePlaybackInfo != null)
                {
                    // ToList makes a new sorted list, so the in-place sort in
                    // CalculateNewInsertStepNumer does not touch playbackInfo.Cues.
                    var cues = playbackInfo.Cues.OrderBy(cueInfo => cueInfo.CueNumber).ToList();
                    var liveCueId = playbackInfo.LivePlaybackInfo.LiveCue;
                    if (liveCueId != -1)
                    {
                        nextStep = CalculateNewInsertStepNumer(liveCueId, cues, false);
                    }
                    else
                    {
                        if (cues.Count != 0)
                        {
                            nextStep = ((float)Math.Floor(cues.Last().CueNumber)) + 1;
                        }
                    }

                }
            }
            return nextStep;
        }
        /// <summary>
        /// Compares references, so only the exact edit handle object suppresses the event.
        /// </summary>
        [MenuAction("SuppressEventIfIsPlaybackEditHandle", typeof(ProgergationControlItemHandleHandler))]
        public EventPropergation CheckIfPlaybackEditHandle(Handle handle)
        {
            if (handle == PlaybackEditHandle)
            {
                return EventPropergation.Suppress;
            }
            return EventPropergation.Ignore;
        }

        /// <summary>
        /// Chooses what recording at the current step would do. Overwrite applies when a cue
        /// already has that number. Insert applies when a higher cue exists, and goes before the
        /// first cue in list order with a number at or above the step. Append applies otherwise.
        /// Example with cues 1, 2 and 3: step 2 overwrites, step 2.5 inserts before 3, and step 4
        /// appends.
        /// </summary>
        [MenuAction("CheckCurrentStepForInsert", typeof(VoidHandler))]
        public void CheckCurrentStepForRecordAction()
        {
            if (PlaybackEditHandle is SteppedPlaybackHandle)
            {
                var newStepNumber = PlaybackEditCurrentStep;
                var action = RecordStepActions.Append;
                var insertBeforeStep = 0f;
                var info = (SteppedPlaybackStateInfo)GetPlaybackInfo(PlaybackEditHandle);
                // Without info, cues or a number map, the defaults stand: Append, with an
                // insert-before value of 0.
                if (info != null && info.Cues != null && info.CueNumberMap != null)
                {
                    if (info.CueNumberMap.ContainsKey(newStepNumber))
                    {
                        action = RecordStepActions.Overwrite;
                    }
                    else
                    {
                        // Takes the first cue in list order, so the result is the nearest higher
                        // cue only when Cues is in ascending order.
                        foreach (var cue in info.Cues)
                        {
                            if (newStepNumber <= cue.CueNumber)
                            {
                                action = RecordStepActions.Insert;
                                insertBeforeStep = cue.CueNumber;
                                break;
                            }
                        }
                    }
                }
                PlaybackEditRecordAction = action;
                PlaybackEditInsertBeforeStep = insertBeforeStep;
            }
        }

        /// <summary>
        /// Starts a record on the playback connected to the wheel. The playback type property
        /// selects which provider properties supply the handle and the live cue number. Any other
        /// view clears the edit handle and resets the step to 0.
        /// </summary>
        [MenuAction("EnterRecordStep", typeof(BooleanHandler))]
        public void EnterRecordStep(bool updating)
        {
            SteppedPlaybackHandle playback = null;
            var liveCueNumber = -1f;
            // The property value is cast directly to WheelViews, so it must hold that enum type.
            switch ((WheelController.WheelViews)Provider.GetPropertyValue("ConnectedPlayback.PlaybackType"))
            {
                case WheelController.WheelViews.Chase:
                    playback = Provider.GetPropertyValue("Chases.ConnectedHandle") as SteppedPlaybackHandle;
                    liveCueNumber = Provider.GetPropertyFloat("Chases.LiveCueNumber");
                    break;
                case WheelController.WheelViews.CueList:
                    playback = Provider.GetPropertyValue("CueLists.ConnectedHandle") as SteppedPlaybackHandle;
                    liveCueNumber = Provider.GetPropertyFloat("CueLists.LiveCueNumber");
                    break;
                default:
                    PlaybackEditHandle = null;
                    PlaybackEditCurrentStep = 0;
                    return;
            }

            if (playback == null)
            {
                throw new ObvolinMenuErrorReportException("Error getting connected playback information.");
            }

            // -1 means no live cue: a new record goes on the next whole step, an update goes on
            // the last cue. With no cues, an update also goes on the next whole step.
            if (liveCueNumber == -1)
            {
                var lastCue = playback.Info.Cues.LastOrDefault();
                // Example with cues 1 to 4: a new record uses 5 and an update uses 4.
                liveCueNumber = !updating || lastCue == null ? CalculateNextHighestIntegerStep(playback.Info.Cues) : lastCue.CueNumber;
            }
            PlaybackEditHandle = playback;
            PlaybackEditCurrentStep = liveCueNumber;
        }

        /// <summary>
        /// Renumbers the selected cues onto consecutive numbers from destCueNumber upward, so three
        /// cues sent to 10 become 10, 11 and 12. Only a FaultException for a missing playback is
        /// caught and logged; every other exception reaches the caller.
        /// </summary>
        [MenuAction("ChangeCueNumbers", "Change Cue Numbers")]
        public void ChangeCueNumbers(IEnumerable<PlaybackCueHandle> selectedCues, float destCueNumber)
        {
            try
            {
                if (destCueNumber == 0)
                {
                    throw new ObvolinMenuErrorReportException("You can not set the cue number to 0. Enter a value bigger than 0.");
                }

                var nextDestCue = destCueNumber;

                if (TimeEditHandle is SteppedPlaybackHandle)
                {
                    var info = TimeEditHandle.Info as SteppedPlaybackStateInfo;
                    if (info != null && info.Cues != null && info.CueNumberMap != null)
                    {
                        // All target numbers are checked before any change is made, so one
                        // collision aborts the whole operation. The check is skipped when the info
                        // or number map is missing.
                        for (int i = 0; i < selectedCues.Count(); i++)
                        {
                            if (info.CueNumberMap.ContainsKey(nextDestCue))
                            {
                                throw new ObvolinMenuErrorReportException("Couldn't change the cue numbers as the amount of cues will not fit in the specified destination number without collision.");
                            }
                            nextDestCue++;
                        }
                    }

                    nextDestCue = destCueNumber;

                    // One script token is shared by every renumber in the loop.
                    var token = Session.CreateScriptToken();
                    foreach (var cue in selectedCues)
                    {
                        var selectedCueInfo = info != null && info.Cues != null ? info.Cues.FirstOrDefault(c => c.Id == cue.CueId) : null;
                        // Falls back to the cue id when the cue is not found in the info.
                        TimeEditCueNumber = selectedCueInfo != null ? selectedCueInfo.CueNumber : cue.CueId;
                        // Entries with a cue id of 0 or below are skipped and do not use up a
                        // destination number.
                        if (cue.CueId > 0)
                        {
                            // The following cue is found before renumbering, while the old number
                            // is still valid, and time edit then moves to it.
                            var nextTimeEditCue = FindNextCueNumber(TimeEditHandle as SteppedPlaybackHandle, TimeEditCueNumber);
                            TitanCueLibrary.ChangePlaybackCueNumber(token, TimeEditPlaybackId, cue.CueId, nextDestCue);
                            TimeEditCueNumber = nextTimeEditCue;

                            var tiemhandle = TimeEditHandle.Info as SteppedPlaybackStateInfo;
                            if (info != null)
                            {
                                // Reads the time edit info again after the change and points the
                                // edit step just after the renumbered cue.
                                PlaybackEditCurrentStep = CalculateNewInsertStepNumer(cue.CueId, tiemhandle.Cues, false);
                            }
                            nextDestCue++;
                        }
                    }
                }
            }
            catch (System.ServiceModel.FaultException<TitanPlaybackNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }


        /// <summary>
        /// Renumbers the single cue under time edit to destCueNumber, with no collision check here.
        /// It then moves time edit to the cue that followed it and the edit step to just after the
        /// moved cue.
        /// </summary>
        [MenuAction("ChangeCueNumber", "Change Cue Number")]
        public void ChangeCueNumber(float destCueNumber)
        {
            try
            {
                if (TimeEditHandle is SteppedPlaybackHandle)
                {
                    var cueId = GetTimeEditCueId();
                    if (cueId > 0)
                    {
                        var nextTimeEditCue = FindNextCueNumber(TimeEditHandle as SteppedPlaybackHandle, TimeEditCueNumber);
                        TitanCueLibrary.ChangePlaybackCueNumber(Session.CreateToken(), TimeEditPlaybackId, cueId, destCueNumber);
                        TimeEditCueNumber = nextTimeEditCue;
                        var info = TimeEditHandle.Info as SteppedPlaybackStateInfo;
                        if (info != null)
                        {
                            PlaybackEditCurrentStep = CalculateNewInsertStepNumer(cueId, info.Cues, false);
                        }
                    }
                }
            }
            catch (System.ServiceModel.FaultException<TitanPlaybackNotFoundException> ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Builds one menu item for every cue list in the library and makes exactly those handles
        /// selectable. It highlights the cue lists that already have timecode enabled.
        /// </summary>
        [MenuAction("Timecode.TimecodeItems", typeof(MenuItemsHandler))]
        public List<MenuItem> TimecodeCueLists()
        {
            var items = new List<MenuItem>();
            var timecodeCurrentlyEnabledCueLists = new List<Handle>();
            foreach (var cueList in TitanCueLibrary.PlaybackCueLists)
            {
                var csLowResHandle = GetPlaybackHandle(cueList.Id);
                var menuItem = new HandleAsMenuItem(csLowResHandle);
                items.Add(menuItem);
                timecodeCurrentlyEnabledCueLists.Add(csLowResHandle);

                //Highlight the Timecode enabled cue lists.
                if (cueList.Timecode)
                {
                    handleController.HighlightHandle(csLowResHandle);
                }
            }
            handleController.SetEnabledHandles(timecodeCurrentlyEnabledCueLists);
            return items;
        }

        /// <summary>
        /// Toggles timecode on the handle carried by a HandleAsMenuItem.
        /// </summary>
        [MenuAction("Timecode.ToggleEnabled.MenuItem", "Toggle Timecode On Cuelist")]
        public void ToggleTimecodeEnabled(MenuItem listItem)
        {
            var item = listItem as HandleAsMenuItem;
            ToggleTimecodeEnabled(item.Handle);
        }

        /// <summary>
        /// Resolves each index in the group to a handle and toggles timecode on each one in turn.
        /// </summary>
        [MenuAction("Timecode.ToggleEnabled.HandleRange", "Toggle Timecode On Cuelists")]
        public void ToggleTimecodeEnabled(string group, List<int> handleIndexList)
        {
            foreach (var handleIndex in handleIndexList)
            {
                ToggleTimecodeEnabled(handleController.GetHandle(group, handleIndex));
            }
        }

        /// <summary>
        /// Flips the timecode property of a cue list and sets its highlight to the new state. Both
        /// use the value read before the update, so the highlight matches the value written.
        /// Handles that are not cue lists, or that have no info, are ignored.
        /// </summary>
        [MenuAction("Timecode.ToggleEnabled.Handle", "Toggle Timecode On Cuelist")]
        public void ToggleTimecodeEnabled(Handle handle)
        {
            var csHandle = handle as CueListHandle;
            if (csHandle != null)
            {
                var csInfo = CueLists.GetCueListInfo(csHandle).CueListInfo;
                if (csInfo != null)
                {
                    UpdatePlaybackProperty(this.Session.CreateToken(), csHandle.TitanId, new TitanProperty<PlaybackProperties>(PlaybackProperties.Timecode, !csInfo.Timecode));
                    handleController.SetHandleHighlight(csHandle, !csInfo.Timecode);
                }
            }
        }

        /// <summary>
        /// Exposes recordAutoloads.Value as a plain bool.
        /// </summary>
        public bool RecordAutoloads
        {
            get { return recordAutoloads.Value; }
            set { recordAutoloads.Value = value; }
        }

        /// <summary>
        /// Exposes the current cue record mode stored in recordMode.Value.
        /// </summary>
        public RecordCueMode RecordMode
        {
            get { return recordMode.Value; }
            set { recordMode.Value = value; }
        }

        /// <summary>
        /// Exposes the tracking type stored in trackingMode.Value.
        /// </summary>
        public AcwTrackingType TrackingMode
        {
            get { return trackingMode.Value; }

            set { trackingMode.Value = value; }
        }

        /// <summary>
        /// Exposes the update mode stored in updateMode.Value.
        /// </summary>
        public AcwUpdateMode UpdateMode
        {
            get { return updateMode.Value; }
            set { updateMode.Value = value; }
        }

        /// <summary>
        /// Exposes the flag stored in updateOnlyProperty.Value.
        /// </summary>
        public bool UpdateOnly
        {
            get { return updateOnlyProperty.Value; }
            set { updateOnlyProperty.Value = value; }
        }
    }
}
