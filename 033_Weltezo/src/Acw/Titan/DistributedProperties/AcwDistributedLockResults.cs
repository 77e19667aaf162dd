using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.DistributedProperties
{
    /// <summary>
    /// The answer to a lock or unlock request: whether it succeeded and which lock it names.
    /// </summary>
    [DataContract]
    public class AcwDistributedLockResults
    {
        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public AcwDistributedLockState State { get; set; } = new AcwDistributedLockState();
    }

    /// <summary>
    /// A lock: the show section and the property it is held on.
    /// </summary>
    [DataContract]
    public class AcwDistributedLockState
    {
        [DataMember]
        public string SectionId { get; set; }

        [DataMember]
        public string PropertyId { get; set; }
    }
}
