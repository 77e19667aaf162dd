/*
 * Undo record tied to a zone and a remote transaction id, registered for serialisation when first
 * used. ToString gives the zone, then ":SCATTER" immediately followed by the Guid.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Data.Undo
{
    [DataContract]
    public class UndoScatterOperation : UndoOperation
    {
        static UndoScatterOperation()
        {
            UndoOperation.RegisterType(typeof(UndoScatterOperation));
        }
        
        public UndoScatterOperation(UndoZone zone)
        {
            this.Zone = zone;
        }

        [DataMember]
        public Guid RemoteTransactionId { get; set; }

        public override string ToString()
        {
            return String.Format("{0}:SCATTER{1}", Zone, this.RemoteTransactionId);
        }
    }
}
