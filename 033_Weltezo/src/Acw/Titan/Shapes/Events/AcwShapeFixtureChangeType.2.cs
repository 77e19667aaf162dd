/*
 * Kinds of change to a fixture within a shape, numbered 1 to 5 with no zero member, serialized
 * through the data contract.
 */
namespace Weltezo.Acw.Titan.Shapes.Events
{
    using System.Runtime.Serialization;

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
