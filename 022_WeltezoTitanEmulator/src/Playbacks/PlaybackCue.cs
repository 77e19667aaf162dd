/*
 * A cue for the emulator's playbacks. Its constructor sets a fresh empty fixture list and fresh
 * time and overlap properties, so a cue made by Playback.CreateCue starts with no fixtures and no
 * null values.
 */
using System.Collections.Generic;
using Weltezo.Acw;
using Weltezo.Acw.Titan;

namespace Weltezo.TitanEmulator.Playbacks
{
    class PlaybackCue : PlaybackCueInformation
    {
        /// <summary>
        /// A new cue holds no fixtures, and its times are empty values.
        /// </summary>
        public PlaybackCue()
        {
            FixturesInThisCue = new List<AcwFixtureLocation>();
            Delay = new PlaybackCueTimePropertyInformation();
            Fade = new PlaybackCueTimePropertyInformation();
            DelayOut = new PlaybackCueTimePropertyInformation();
            FadeOut = new PlaybackCueTimePropertyInformation();
            FixtureOverlap = new PlaybackCueFloatPropertyInformation();
            MoveInDarkDelay = new PlaybackCueTimePropertyInformation();
            MoveInDarkFade = new PlaybackCueTimePropertyInformation();
        }

        /// <summary>
        /// Returns this same object, not a copy, so callers of Playback.GetCue share the stored
        /// cue.
        /// </summary>
        internal PlaybackCueInformation GetInformation()
        {
            return this;
        }
    }
}
