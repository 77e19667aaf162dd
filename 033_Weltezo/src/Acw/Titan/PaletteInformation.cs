using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A recorded palette and the mode it was recorded in.
    /// </summary>
    [DataContract]
    public class PaletteInformation : AcwTitanEntityInformation
    {
        [DataMember]
        public AcwPaletteMode PaletteMode { get; set; }

        /// <summary>The palette's name: its legend.</summary>
        public string Name { get => Legend; set => Legend = value; }

        [DataMember]
        public AcwRecordMask AttributeGroups { get; set; }

        /// <summary>The ids of the fixtures the palette holds values for.</summary>
        [DataMember]
        public List<int> PaletteFixtures { get; set; } = new List<int>();

        /// <summary>The id of the cue that holds the palette's values.</summary>
        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public bool FireNestedPalettes { get; set; }
    }
}
