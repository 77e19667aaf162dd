using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The rate settings of a programmer that are tagged into it (recorded with its cues); one bit
    /// each.
    /// </summary>
    [Flags]
    [DataContract]
    public enum AcwProgrammerRateSettings
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Speed = 1,
        [EnumMember]
        EffectMultiplier = 2,
        [EnumMember]
        SpeedMultiplier = 4,
        [EnumMember]
        SpeedSource = 8
    }
}
