using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A preset palette made or merged for the patched fixtures: the palette and the page and
    /// index of its preset button (a negative index when it has none).
    /// </summary>
    [DataContract]
    public class PresetPaletteInformation
    {
        [DataMember]
        public int PaletteId { get; set; }

        /// <summary>The preset group the palette belongs to.</summary>
        [DataMember]
        public string Group { get; set; }

        [DataMember]
        public int Page { get; set; }

        [DataMember]
        public int Index { get; set; }
    }
}
