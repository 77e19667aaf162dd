/*
 * Change kinds for a fixture within a shape, serialized by data contract with explicit values 1 to
 * 5.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Shapes.Events
{
    [DataContract]
    public enum AcwShapeFixtureChangeType
    {
        [EnumMember]
        NoChange = 1,

        [EnumMember]
        PropertyChanged = 2,

        [EnumMember]
        Added = 3,

        [EnumMember]
        Deleted = 4,

        [EnumMember]
        OrderChanged = 5
    }
}
