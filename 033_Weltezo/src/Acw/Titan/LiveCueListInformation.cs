/*
 * Live playback state for a cue list; it adds a serialized effect speed multiplier to the keyed
 * base playback data.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract()]
    public class LiveCueListInformation : LivePlaybackInformation
    {
        public LiveCueListInformation(int id, AcwOutputStream stream) : base(id, stream)
        {
        }

        [DataMember()]
        public float EffectSpeedMultiplier { get; set; }
    }
}
