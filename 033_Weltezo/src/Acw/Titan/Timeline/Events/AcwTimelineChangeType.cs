/*
 * Timeline change kinds serialized as data contract members. Values are implicit, so None is 0,
 * Deleted is 7 and the kAcwTimelineChange_ members run from 8 to 12; inserting a member shifts
 * every later value.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Timeline.Events
{
    [DataContract]
    public enum AcwTimelineChangeType
    {
        [EnumMember]
        None,

        [EnumMember]
        Created,

        [EnumMember]
        Loaded,

        [EnumMember]
        Killed,

        [EnumMember]
        Paused,

        [EnumMember]
        Continue,

        [EnumMember]
        PropertyChanged,

        [EnumMember]
        Deleted,
        [EnumMember]
        kAcwTimelineChange_Activate,
        [EnumMember]
        kAcwTimelineChange_Deactivate,
        [EnumMember]
        kAcwTimelineChange_MetaData,
        [EnumMember]
        kAcwTimelineChange_NewBranchList,
        [EnumMember]
        kAcwTimelineChange_NewBranchSelection,
    }
}
