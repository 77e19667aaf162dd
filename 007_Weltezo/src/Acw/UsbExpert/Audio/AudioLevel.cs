/*
 * Per-band audio level extending PanelItemLevel with a serialized Direction, which defaults to S2L
 * when unset.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert.Audio
{
    [DataContract]
    public class AudioLevel : PanelItemLevel
    {
        public AudioLevel()
        {
        }

        public AudioLevel(int panelId, int bandId, float level)
            : base(panelId, bandId, level)
        {
        }

        [DataMember]
        public AudioLevelDirection Direction { get; set; }
    }
}
