/*
 * Shared state for playbacks that move through steps: the index of the current step, and an event
 * that passes on live cue updates. OnLiveCueUpdated raises CueUpdated with this object as the
 * sender.
 */
using System;
using Weltezo.Acw;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    public abstract class SteppedPlaybackStateInfo : PlaybackStateInfo
    {
        #region Events

        public event EventHandler<LivePlayBackCueInformation> CueUpdated;

        public void OnLiveCueUpdated(LivePlayBackCueInformation info)
        {
            // The event is raised only when a handler is subscribed.
            this.CueUpdated?.Invoke(this, info);
        }

        #endregion

        int currentStepIndex;

        public int CurrentStepIndex
        {
            get { return this.currentStepIndex; }
            set { this.currentStepIndex = value; }
        }

    }
}
