using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Editor.HandleOptions;
using System;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Base for a state info with steps.
    /// </summary>
    public abstract class SteppedPlaybackStateInfo : PlaybackStateInfo
    {
        /// <summary>
        /// Current step being played.
        /// </summary>
        private int currentStepIndex = 0;

        /// <summary>
        /// Gets the step index.
        /// </summary>
        public int CurrentStepIndex { get => currentStepIndex; set => currentStepIndex = value; }

        /// <summary>
        /// Gets the stepped playback information.
        /// </summary>
        public PlaybackMultipleCuesInformation SteppedPlaybackInfo
        {
            // Null while PlaybackInfo is unset or is not a multiple-cue playback.
            get { return PlaybackInfo as PlaybackMultipleCuesInformation; }
        }

        /// <summary>
        /// Message for a cue update.
        /// </summary>
        public event EventHandler<LivePlayBackCueInformation> CueUpdated;

        /// <summary>
        /// Raise the cue updated event.
        /// </summary>
        /// <param name="info">Information for updated cue.</param>
        public void OnLiveCueUpdated( LivePlayBackCueInformation info )
        {
            // Raises only CueUpdated; no general Updated event follows.
            CueUpdated?.Invoke( this, info );
        }

        #region Playback Options

        [HandleOptionLink( Localisation.HandleOptions.SteppedPlaybacks.ReleaseBetweenCues )]
        public bool ReleaseBetweenCues
        {
            // Each stepped option falls back to false while there is no stepped playback
            // information.
            get { return SteppedPlaybackInfo?.ReleaseBetweenCues ?? false; }
        }

        [HandleOptionLink( Localisation.HandleOptions.SteppedPlaybacks.LoopAction )]
        public bool LoopAction
        {
            get { return SteppedPlaybackInfo?.StopOnFinalStep ?? false; }
        }
        
        [HandleOptionLink( Localisation.HandleOptions.SteppedPlaybacks.CueLinksDisabled )]
        public bool CueLinksDisabled
        {
            get { return SteppedPlaybackInfo?.CueLinksDisabled ?? false; }
        }

        #endregion

    }
}
