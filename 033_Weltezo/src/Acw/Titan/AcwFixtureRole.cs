using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The role a fixture plays, as FixtureRoleInformation reports it; NoRole for a fixture without one.
    /// </summary>
    [DataContract]
    public enum AcwFixtureRole
    {
        [EnumMember]
        NoRole
    }
}
