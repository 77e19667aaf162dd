using System.Runtime.Serialization;

namespace Weltezo.Titan.PixelMapper.Info
{
    /// <summary>
    /// The kind of transition a key frame takes, by its type name.
    /// </summary>
    [DataContract]
    public class EffectTransitionTypeIdentifier
    {
        [DataMember]
        public string TypeId { get; set; }
    }
}
