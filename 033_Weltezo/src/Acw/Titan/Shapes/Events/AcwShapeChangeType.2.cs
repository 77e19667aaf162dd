/*
 * Kinds of shape change sent in shape events, numbered 1 to 8; no member is zero, so
 * default(AcwShapeChangeType) has no name.
 */
namespace Weltezo.Acw.Titan.Shapes.Events
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum AcwShapeChangeType
    {
        [EnumMember]
        NoChange = 1,

        [EnumMember]
        Created = 2,

        [EnumMember]
        Deleted = 3,

        [EnumMember]
        PropertyChanged = 4,

        [EnumMember]
        GroupsChanged = 5,

        [EnumMember]
        FixturesChanged = 6,

        [EnumMember]
        Fired = 7,

        [EnumMember]
        Killed = 8
    }
}
