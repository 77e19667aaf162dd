using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The properties of a shape that can be set for some of its fixtures alone.
    /// </summary>
    [DataContract]
    public enum AcwShapeFixtureProperty
    {
        [EnumMember]
        None,
        [EnumMember]
        Shape,
        [EnumMember]
        Speed,
        [EnumMember]
        MasterSpeed,
        [EnumMember]
        Tempo,
        [EnumMember]
        Size,
        [EnumMember]
        Phase,
        [EnumMember]
        PhaseOffset,
        [EnumMember]
        Offset,
        [EnumMember]
        Spread,
        [EnumMember]
        IsReversed,
        [EnumMember]
        IsOff
    }
}
