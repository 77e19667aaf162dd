using System.Collections.Generic;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.PlaybackGroups;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// State for a playback group, filled from the server's PlaybackGroupInformation by the
    /// playback group controller. A TitanId of 0 marks an item that has not been filled yet.
    /// </summary>
    public class PlaybackGroupStateInfo : StateInfo
    {
        private readonly List<PlaybackHandle> playbacks = new List<PlaybackHandle>();

        public int TitanId { get; set; }

        public string Legend { get; set; }

        public int IconId { get; set; }

        public AcwUserNumber UserNumber { get; set; }

        public AcwColour Halo { get; set; }

        public bool IsMutuallyExclusive { get; set; }

        public AcwPlaybackGroupKillPoint KillPoint { get; set; }

        public AcwReleaseOverride KillAction { get; set; }

        public bool ReleaseMaskLocal { get; set; }

        public AcwRecordMask ReleaseMask { get; set; }

        public AcwTimeSpan ReleaseTime { get; set; }

        /// <summary>
        /// The handles of the group's playbacks, in the server's order (playbacks with no handle
        /// are left out).
        /// </summary>
        public List<PlaybackHandle> Playbacks
        {
            get { return playbacks; }
        }
    }
}
