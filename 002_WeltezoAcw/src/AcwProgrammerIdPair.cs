using System.Runtime.Serialization;
using Weltezo.Acw.Titan;

namespace Weltezo.Acw
{
    /// <summary>
    /// The 'playback.cue' pair of ids the console keeps a programmer under.
    /// </summary>
    [DataContract]
    public class AcwProgrammerIdPair : AcwPlaybackIdPair
    {
        static readonly AcwProgrammerIdPair empty = new AcwProgrammerIdPair(0, 0);

        /// <summary>
        /// The pair that names no programmer.
        /// </summary>
        public static new AcwProgrammerIdPair Empty
        {
            get { return empty; }
        }

        public AcwProgrammerIdPair()
        {
        }

        public AcwProgrammerIdPair(int playbackId, int cueId)
            : base(playbackId, cueId)
        {
        }

        public AcwProgrammerIdPair(AcwIdPair otherPair)
            : base(otherPair)
        {
        }
    }
}
