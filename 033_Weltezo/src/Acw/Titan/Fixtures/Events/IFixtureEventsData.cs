/*
 * Defines the fixture macro status enum, valued 0 to 4, and the serialized fixture change type
 * enum, valued 1 to 11.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    public enum AcwFixtureMacroStatus
    {
        None = 0,
        Started = 1,
        Finished = 2,
        Error = 3,
        Executing = 4
    }

    /// <summary>
    /// With DataContract on an enum, only members marked EnumMember serialize. No member here is 0,
    /// so a default AcwFixtureChangeType value cannot be sent.
    /// </summary>
    [DataContract]
    public enum AcwFixtureChangeType
    {
        [EnumMember]
        NoChange      = 1,
        [EnumMember]
        Patched       = 2,
        [EnumMember]
        Deleted       = 3,
        [EnumMember]
        Exchanged     = 4,
        [EnumMember]
        Property      = 5,
        [EnumMember]
        ControlBehaviour = 6,
        [EnumMember]
        MacroStarted = 7,
        [EnumMember]
        MacroFinished = 8,
        [EnumMember]
        Contamination = 9,
        [EnumMember]
        PropertyAssignment = 10,
        [EnumMember]
        AvailableControls = 11
    }
}
