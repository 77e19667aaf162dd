/*
 * Change kinds reported for shapes, each marked EnumMember for data contract serialization. Values
 * run explicitly from 1 to 12, so 0, the default, matches no member.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Shapes.Events
{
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
        Killed = 8,
        [EnumMember]
        GroupPropertiesChanged = 9,
        [EnumMember]
        Modified = 10,
        [EnumMember]
        NewKeyFrame = 11,
        [EnumMember]
        Renamed = 12
    }
}
