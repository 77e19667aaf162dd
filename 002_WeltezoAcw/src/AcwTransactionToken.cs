using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan;

namespace Weltezo.Acw
{
    /// <summary>
    /// Names one undoable transaction on the console: who made it (client and user), what it is
    /// (description) and its id. Every change sent with the same token is undone as one step.
    /// System marks a transaction the user did not make directly (kept out of the history).
    /// </summary>
    [DataContract]
    public class AcwTransactionToken : IExtensibleDataObject
    {
        public AcwTransactionToken()
        {
        }

        /// <summary>
        /// A new transaction, with its own new id.
        /// </summary>
        public AcwTransactionToken(AcwClientId clientId, int userId, string description)
        {
            ClientId = clientId;
            UserId = userId;
            Description = description;
            TransactionId = Guid.NewGuid();
        }

        /// <summary>
        /// No transaction: an empty id, so the change is not grouped with any other.
        /// </summary>
        public static AcwTransactionToken Null
        {
            get { return new AcwTransactionToken(); }
        }

        [DataMember]
        public AcwClientId ClientId { get; set; }

        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public Guid TransactionId { get; set; }

        [DataMember]
        public bool System { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
