using System;
using System.Collections.Generic;

using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Provides a global point to get and receive updates to cue information.
    /// </summary>
    public partial class CueInformationController : InfoController<CueIdentifier, CueInfo>
    {
        /// <summary>
        /// Numbers touched by the current playback. Every read and write happens under
        /// activePlaybackLock, because the event handlers that use the set can run on other
        /// threads.
        /// </summary>
        private HashSet<int> activePlaybackCues = new HashSet<int>();
        private object activePlaybackLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="CueInformationController" /> class.
        /// A cue information controller caches cue information for all global clients. 
        /// Each client is responsible for calling <see cref="InfoController{TIdType, TStateInfo}.RegisterInfoClient"/> to ensure 
        /// that the item's info is kept in the cache, and <see cref="Controller.Dispose()"/>  
        /// when the client is finished with the information.
        /// </summary>
        /// <param name="startThread">Whether or not to start the updating thread</param>
        public CueInformationController(bool startThread)
            : base(startThread)
        {
            // This subscribes to a static event, so the event keeps a reference to this instance
            // for as long as the subscription lasts.
            Weltezo.Titan.Store.UserObjects.Cue.ActionPerformed += this.PlaybackActionOccured;
        }

        /// <summary>
        /// Provides a marshalled implementation to get the cue information for the given cue
        /// </summary>
        /// <param name="id">The cue identifier</param>
        /// <returns>The cue information</returns>
        public CueInfo GetMarshalledCueInformation(CueIdentifier id)
        {
            return Invoke((Func<CueIdentifier, CueInfo>)GetCueInformation, id);
        }

        /// <summary>
        /// Gets the cue information for the cue.
        /// This forwards a request to <see cref="InfoController{TIdType, TStateInfo}.GetInfoItem(TIdType, GetInfoOptions)"/>
        /// </summary>
        /// <param name="cue">The cue identifier</param>
        /// <returns>The cue information</returns>
        public virtual CueInfo GetCueInformation(CueIdentifier cue)
        {
            // A missing cue is created and filled before returning. An existing stale cue is
            // returned as it is, and a refresh of it is queued.
            return GetInfoItem(cue, GetInfoOptions.GetOnStaleTriggersAsyncUpdate);
        }

        /// <summary>
        /// Creates an info item to store cue information.
        /// </summary>
        /// <returns>cue information</returns>
        protected override CueInfo CreateInfoItem()
        {
            return new CueInfo();
        }

        /// <summary>
        /// Creates an info item to store the cue information for a specific cue.
        /// </summary>
        /// <param name="id">The cue identifier</param>
        /// <returns>cue information</returns>
        protected override CueInfo CreateInfoItem(CueIdentifier id)
        {
            // The id is not used; every cue starts from an empty CueInfo.
            return new CueInfo();
        }

        /// <summary>
        /// Updates the information for a single cue
        /// </summary>
        /// <param name="id">The cue identifier</param>
        /// <param name="info">The cue information</param>
        protected override void UpdateInfoItemMarshalled(CueIdentifier id, CueInfo info)
        {
        }

        /// <summary>
        /// Signals the cue information for the specific cue as being active
        /// </summary>
        /// <param name="id">The cue identifier</param>
        protected override void InfoItemAdded(CueIdentifier id)
        {
            if (!InfoItemExists(id))
            {
                // Only cue lists and cue stacks have an active state to set; other parent types
                // are ignored.
                if (id.ParentType == UserTypeConstants.CUE_LIST)
                {
                    // The (int) cast truncates the decimal cue number, so cue 3.5 is looked up as
                    // 3.
                    BaseCue cue = CueList.GetCueFromCache(id.ParentNumber, (int)id.CueNumber);
                    SetCueActiveState(CueType.Cue, cue, true);
                }
                else if (id.ParentType == UserTypeConstants.CUE_STACK)
                {
                    BaseCue cue = CueStack.GetCueFromCache(id.ParentNumber, (int)id.CueNumber);
                    SetCueActiveState(CueType.Sequence, cue, true);
                }
            }
        }

        /// <summary>
        /// Signals the cue information for the specific cue as being inactive
        /// </summary>
        /// <param name="id">The cue identifier</param>
        protected override void InfoItemRemoved(CueIdentifier id)
        {
            if (!InfoItemExists(id))
            {
                // This mirrors InfoItemAdded, with the active state set to false.
                if (id.ParentType == UserTypeConstants.CUE_LIST)
                {
                    BaseCue cue = CueList.GetCueFromCache(id.ParentNumber, (int)id.CueNumber);
                    SetCueActiveState(CueType.Cue, cue, false);
                }
                else if (id.ParentType == UserTypeConstants.CUE_STACK)
                {
                    BaseCue cue = CueStack.GetCueFromCache(id.ParentNumber, (int)id.CueNumber);
                    SetCueActiveState(CueType.Sequence, cue, false);
                }
            }
        }

        /// <summary>
        /// Updates the cue information to store the latest names of the cue
        /// </summary>
        /// <param name="id">The cue identifier to update</param>
        protected override void PollUpdateInfoItem(CueIdentifier id)
        {
            if (TryGetInfoItem(id, out CueInfo item))
            {
                if (id.ParentType == UserTypeConstants.CUE_LIST)
                {
                    BaseCue cue = CueList.GetCueFromCache(id.ParentNumber, (int)id.CueNumber);
                    // A cue that is not in the cache falls back to the identifier text for display
                    // and to "MISSING" for its name.
                    item.DisplayName = cue?.DisplayName ?? id.ToString();
                    item.Name = cue?.Name ?? "MISSING";
                }
                else if (id.ParentType == UserTypeConstants.CUE_STACK)
                {
                    BaseCue cue = CueStack.GetCueFromCache(id.ParentNumber, (int)id.CueNumber);
                    item.DisplayName = cue?.DisplayName ?? id.ToString();
                    item.Name = cue?.Name ?? "MISSING";
                }
                else
                {
                    // Any other parent type can never resolve a cue, so it always gets the
                    // fallback values.
                    item.DisplayName = id.ToString();
                    item.Name = "MISSING";
                }

                // TimeToGo is reset to zero on every poll of the cue.
                item.TimeToGo = 0.0;
            }
        }

        private void PlaybackActionOccured(object sender, CueActionEventArgs e)
        {
            // Only normal cues and sequences are tracked; other cue types are ignored.
            if (e.CueType == CueType.Cue || e.CueType == CueType.Sequence)
            {
                lock (activePlaybackLock)
                {
                    if (e.Action == ActionType.Time)
                    {
                        if (!activePlaybackCues.Contains(e.Cue.Number))
                        {
                            activePlaybackCues.Add(e.Cue.Number);
                        }

                        // The cue is rebuilt from the event field so that its number can be read.
                        BaseCue cue = e.CueType == CueType.Sequence ? (BaseCue)new SequenceCue(e.Field) : (BaseCue)new NormalCue(e.Field);

                        HandleFunction(e.FunctionExecutor.Numeric, e.UserObject.Number, cue.Number, true);
                        HandleFunction(e.FunctionExecutor.Numeric, e.UserObject.Number, cue.Number, false);
                    }
                    else if (e.Action == ActionType.Go
                        || e.Action == ActionType.Load
                        || e.Action == ActionType.Update)
                    {
                        // Go, Load and Update record the cue number, as the Time action does.
                        activePlaybackCues.Add(e.Cue.Number);
                    }

                    // The handler is attached at most once per executor. ThreadStateChanged
                    // detaches it once the executor reports Ended.
                    e.FunctionExecutor.Play -= this.ThreadStateChanged;
                    e.FunctionExecutor.Play += this.ThreadStateChanged;
                }
            }
        }

        private void ThreadStateChanged(object sender, PlayOperationEventArgs e)
        {
            // t stays at zero in the Ended case, so the final calls pass a zero time.
            float t = 0.0f;
            switch (e.ExecutionState)
            {
                case ExecutionState.New:
                    t = (float)e.FunctionExecutor.Delay.Total.TotalSeconds;
                    // Only delayed Time actions are reported when the executor starts.
                    if (t > 0.0f && e.FunctionExecutor.CurrentAction == ActionType.Time)
                    {
                        BaseCue cue = e.FunctionExecutor.Type == CueType.Sequence ? (BaseCue)new SequenceCue(e.FunctionExecutor.Destination) : (BaseCue)new NormalCue(e.FunctionExecutor.Destination);
                        HandleFunction(e.FunctionExecutor.Numeric, e.UserObject.Number, cue.Number, true, t);
                    }

                    break;
                case ExecutionState.Ended:
                    // Unsubscribe first so this executor makes no further calls here after it has
                    // ended.
                    e.FunctionExecutor.Play -= this.ThreadStateChanged;

                    lock (activePlaybackLock)
                    {
                        // Each tracked number gets one final call with false, then the set is
                        // emptied so the next playback starts with an empty set.
                        foreach (int item in activePlaybackCues)
                        {
                            HandleFunction((int)e.FunctionExecutor.CurrentFunction, e.UserObject.Number, item, false, t);
                        }

                        activePlaybackCues.Clear();
                    }

                    break;
                case ExecutionState.ProgressUpdated:
                    // Elapsed delay time in seconds, for example 1.5 after 1500 ms of running.
                    t = (float)e.FunctionExecutor.Delay.TimeRunning.TotalSeconds;
                    lock (activePlaybackLock)
                    {
                        foreach (int item in activePlaybackCues)
                        {
                            HandleFunction((int)e.FunctionExecutor.CurrentFunction, e.UserObject.Number, item, true, t);
                        }
                    }

                    break;
            }
        }
    }
}
