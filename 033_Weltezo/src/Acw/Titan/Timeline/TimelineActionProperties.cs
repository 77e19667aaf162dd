using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Timeline
{
    /// <summary>
    /// The settings of a timeline trigger's action that can be set on many triggers at once.
    /// </summary>
    [DataContract]
    public enum TimelineActionProperties
    {
        [EnumMember]
        FadeTime,
        [EnumMember]
        Level
    }
}
