using Weltezo.Acw.Titan;

namespace Weltezo.TitanEmulator.Playbacks
{
    class PlaybackCue : PlaybackCueInformation
    {
        /// <summary>
        /// The cue is itself the information object, so callers receive this instance, not a copy.
        /// </summary>
        internal PlaybackCueInformation GetInformation()
        {
            return this;
        }
    }
}
