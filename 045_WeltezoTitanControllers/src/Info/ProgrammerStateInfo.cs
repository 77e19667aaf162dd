using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// The state info object for a programmer.
    /// </summary>
    public class ProgrammerStateInfo : PlaybackStateInfo
    {
        /// <summary>
        /// Gets the playback programmer information.
        /// </summary>
        public PlaybackProgrammerInformation ProgrammerInfo
        {
            // Null while PlaybackInfo is unset or is not programmer information.
            get { return PlaybackInfo as PlaybackProgrammerInformation; }
        }
    }
}
