using System.Runtime.Serialization;

namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// The type of an effect-tree item to make (an element or animation kind), by its type name.
    /// </summary>
    [DataContract]
    public class EffectTypeIdentifier
    {
        [DataMember]
        public string TypeId { get; set; }
    }
}
