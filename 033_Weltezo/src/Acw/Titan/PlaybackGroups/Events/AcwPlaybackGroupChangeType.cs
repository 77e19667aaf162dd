/*
 * Kinds of playback-group change sent in events; every member is marked EnumMember, so the data
 * contract serializer can send each one.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.PlaybackGroups.Events
{
    [DataContract]
    public enum AcwPlaybackGroupChangeType
    {
        [EnumMember]
        None,

        [EnumMember]
        Created,

        [EnumMember]
        Deleted,

        [EnumMember]
        PropertyChanged,
        [EnumMember]
        ContentChanged,
        [EnumMember]
        UserNumberChanged
    }
}
