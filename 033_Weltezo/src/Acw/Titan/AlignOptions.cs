using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// How fixtures are aligned to the first one: which attribute groups or controls, repeating
    /// or interpolating, and what goes into the programmer.
    /// </summary>
    [DataContract]
    public class AlignOptions
    {
        [DataMember]
        public AcwRecordMask Mask { get; set; }

        [DataMember]
        public AlignMode Mode { get; set; }

        [DataMember]
        public bool AddAllToProgrammer { get; set; }

        [DataMember]
        public bool CopyPaletteReferences { get; set; }

        [DataMember]
        public IEnumerable<int> ControlIds { get; set; }
    }
}
