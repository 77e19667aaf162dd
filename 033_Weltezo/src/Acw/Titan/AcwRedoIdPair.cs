using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The next redo of a user: the transaction that redoes it (Guid.Empty when there is nothing
    /// to redo) and the step of the history it brings back (Guid.Empty and null when none).
    /// </summary>
    [DataContract]
    public class AcwRedoIdPair
    {
        [DataMember]
        public Guid RedoTransactionId { get; set; }

        [DataMember]
        public Guid TargetTransactionId { get; set; }

        [DataMember]
        public AcwRestorePoint TargetTransaction { get; set; }
    }
}
