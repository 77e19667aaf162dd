/*
 * Live playback state for a chase; it adds a serialized XFade value to the id-and-stream keyed
 * base data.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract()]
    public class LiveChaseInformation : LivePlaybackInformation
    {
        public LiveChaseInformation(int id, AcwOutputStream stream) : base(id, stream)
        {
        }

        [DataMember()]
        public float XFade { get; set; }
    }
}
