namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Playback view option state.
    /// </summary>
    public class PlaybackViewFilterStateInfo : GenericEntityStateInfo
    {

        /// <summary>
        /// Information about playback view option this state represents.
        /// </summary>
        public PlaybackViewFilter PlaybackViewFilterInfo
        {
            // This is null when no entity is set or the entity is not a PlaybackViewFilter.
            get { return Info as PlaybackViewFilter; }
        }
    }
}
