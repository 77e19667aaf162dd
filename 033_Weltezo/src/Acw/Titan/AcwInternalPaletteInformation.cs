using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Ids of the palettes the engine keeps for itself (release, locate, highlight, lowlight), handed
    /// to the fade engines with the fixtures they patch, clear, release or highlight.
    /// </summary>
    [DataContract]
    public class AcwInternalPaletteInformation
    {
        [DataMember]
        public int[] ReleasePaletteIds { get; set; }

        [DataMember]
        public int[] LocatePaletteIds { get; set; }

        [DataMember]
        public int[] LocateInvertedColourPaletteIds { get; set; }

        [DataMember]
        public int[] HighlightPaletteIds { get; set; }

        [DataMember]
        public int[] LowlightPaletteIds { get; set; }
    }
}
