/*
 * Undo record carrying a text message, always placed in the shared "/System/Trace" zone.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Data.Undo
{
    [DataContract]
    public class UndoTraceOperation : UndoOperation
    {
        /// <summary>
        /// Inside this class this static field hides the inherited Zone property, which is why the
        /// constructor writes base.Zone. Every instance uses this one zone.
        /// </summary>
        public static UndoZone Zone;

        static UndoTraceOperation()
        {
            Zone = new UndoZone("Trace");
            UndoOperation.RegisterType(typeof(UndoTraceOperation));
        }

        public UndoTraceOperation(String message)
        {
            this.Message = message;
            base.Zone = Zone;
        }

        [DataMember]
        public string Message { get; set; }

        public override String ToString()
        {
            // Zone here is the static field, giving "/System/Trace:" followed by the message.
            return String.Format("{0}:{1}", Zone, Message);
        }
    }
}
