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
    }
}
