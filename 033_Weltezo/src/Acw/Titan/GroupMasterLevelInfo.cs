using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The level of a group master on one output stream, and the client that set it.
    /// </summary>
    [DataContract]
    public class GroupMasterLevelInfo
    {
        [DataMember()]
        public float Level { get; set; } = 1.0f;

        [DataMember()]
        public AcwClientId LevelSetByClientId { get; set; } = AcwClientId.Empty;
    }
}
