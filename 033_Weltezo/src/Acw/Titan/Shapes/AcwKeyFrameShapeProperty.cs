/*
 * Flags naming which key-frame shape properties changed; None (0) means no property, and Name is
 * bit 0x0001.
 */
namespace Weltezo.Acw.Titan.Shapes
{
    using System;
    using System.Runtime.Serialization;

    [Flags]
    [DataContract]
    public enum AcwKeyFrameShapeProperty
    {
        [EnumMember]
        None = 0x0000,

        [EnumMember]
        Name = 0x0001
    }
}
