/*
 * Wraps a sequence of fixture-control cue records together with Default and IsPalette flags. It
 * exposes the playback, cue and palette ids taken from the sequence's first record.
 */
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Playbacks
{
    public class AvailableUpdateInformation
    {
        public AvailableUpdateInformation(IEnumerable<FixtureControlPlaybackCueInformation> info)
        {
            Info = info;
        }

        public IEnumerable<FixtureControlPlaybackCueInformation> Info { get; set; }

        public bool Default { get; set; }

        public bool IsPalette { get; set; }

        /// <summary>
        /// All three id getters read only the first record. First throws on an empty Info, so the
        /// zero fallback applies only when the first element itself is null.
        /// </summary>
        public int PlaybackId
        {
            get
            {
                var item = Info.First();
                return item == null ? 0 : item.PlaybackId;
            }
        }

        public int CueId
        {
            get
            {
                var item = Info.First();
                return item == null ? 0 : item.CueId;
            }
        }

        public int PaletteId
        {
            get
            {
                var item = Info.First();
                return item == null ? 0 : item.PaletteId;
            }
        }
    }
}
