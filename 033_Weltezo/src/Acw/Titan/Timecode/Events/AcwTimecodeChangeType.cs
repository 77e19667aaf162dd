/*
 * Timecode change kinds for data contracts; values are implicit, so Started is 0 and
 * FrameRateChanged is 6, and reordering would change them.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Timecode.Events
{
    [DataContract]
    public enum AcwTimecodeChangeType
    {
        [EnumMember]
        Started,

        [EnumMember]
        Paused,

        [EnumMember]
        Stopped,

        [EnumMember]
        Reset,

        [EnumMember]
        ManualTimeChange,

        [EnumMember]
        PropertyChanged,

        [EnumMember]
        FrameRateChanged
    }
}
