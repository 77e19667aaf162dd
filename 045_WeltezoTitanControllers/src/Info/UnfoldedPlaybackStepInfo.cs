using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Defines a type that contains information about a stepped playback layer step.
    /// </summary>
    public class UnfoldedPlaybackStepInfo : PlaybackStateInfo
    {
        /// <summary>
        /// Auto property with no change event, so replacing the pair does not notify listeners.
        /// </summary>
        public PlaybackUnfoldedPairInformation UnfoldInfoPair
        {
            get;
            set;
        }
    }
}
