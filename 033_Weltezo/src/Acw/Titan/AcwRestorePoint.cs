using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// One step of the console's undo history: the transaction it undoes, the programmer it was
    /// made in and whether it has been undone.
    /// </summary>
    [DataContract]
    public class AcwRestorePoint
    {
        [DataMember]
        public int RestorePointId { get; set; }

        [DataMember]
        public AcwRestoreType Type { get; set; }

        [DataMember]
        public int ProgrammerPlaybackId { get; set; }

        [DataMember]
        public int ProgrammerCueId { get; set; }

        [DataMember]
        public Guid TransactionId { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool HasBeenUndone { get; set; }

        /// <summary>
        /// The order of the step in the history: a later step has a higher number.
        /// </summary>
        [DataMember]
        public long SequenceId { get; set; }

        /// <summary>The user who made the step.</summary>
        [DataMember]
        public int UserId { get; set; }

        /// <summary>The client the step was made from.</summary>
        [DataMember]
        public AcwClientId ClientId { get; set; }

        /// <summary>Whether the step's transaction blocks undo for every user.</summary>
        [DataMember]
        public bool BlockTransaction { get; set; }
    }
}
