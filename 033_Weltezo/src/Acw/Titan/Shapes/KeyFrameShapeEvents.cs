/*
 * Serializable key-frame shape notification kinds; ShapeChanged is the only member.
 */
namespace Weltezo.Acw.Titan.Shapes
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum KeyFrameShapeEvents
    {
        [EnumMember]
        ShapeChanged = 1
    }
}
