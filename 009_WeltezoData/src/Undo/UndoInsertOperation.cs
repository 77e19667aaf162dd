/*
 * Undo record for an inserted row, registered for serialisation when the class is first used.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Data.Undo
{
    [DataContract]
    public class UndoInsertOperation : UndoDatabaseOperation
    {
        static UndoInsertOperation()
        {
            UndoOperation.RegisterType(typeof(UndoInsertOperation));
        }

        public UndoInsertOperation(string tableName, object id)
            : base(tableName, id)
        {
        }

        public override string ToString()
        {
            // Zone path followed directly by the id, with no separator.
            return String.Format("{0}{1}", Zone, Id.ToString());
        }
    }
}
