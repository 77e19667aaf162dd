/*
 * Serializable struct pairing one surface id and one effect id with a sequence of group ids;
 * GroupIds stays null until assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Media
{
    [DataContract]
    public struct EffectPixelStreamInformation
    {
        [DataMember]
        public int SurfaceId { get; set; }

        [DataMember]
        public int EffectId { get; set; }

        [DataMember]
        public IEnumerable<int> GroupIds { get; set; }
    }
}
