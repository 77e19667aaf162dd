using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Timeline.Events
{
    /// <summary>
    /// None is 0, and because members are unnumbered their order fixes their values.
    /// </summary>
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
        kAcwTimelineChange_Activate,
        kAcwTimelineChange_Deactivate,
        kAcwTimelineChange_MetaData,
        kAcwTimelineChange_NewBranchList,
        kAcwTimelineChange_NewBranchSelection,
        kAcwTimelineChange_Add = Created,
        kAcwTimelineChange_Delete = Deleted
    }
}
