using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The palettes applied in each programmer, keyed on the programmer's playback id, as
    /// IProgrammer.GetPalettesAppliedInProgrammers answers for several programmers at once.
    /// </summary>
    [DataContract]
    public class AcwAppliedProgrammerPalettes
    {
        [DataMember]
        public Dictionary<int, List<int>> PaletteIds { get; set; } = new Dictionary<int, List<int>>();

        public bool DoesProgrammerHavePaletteApplied(int programmerPlaybackId, int paletteId)
        {
            List<int> paletteIds;
            return PaletteIds.TryGetValue(programmerPlaybackId, out paletteIds) && paletteIds.Contains(paletteId);
        }
    }
}
