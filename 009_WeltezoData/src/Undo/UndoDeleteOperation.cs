/*
 * Undo record for a deleted row that can carry the row's column data as name and value pairs. Its
 * static constructor registers the type with UndoOperation's serializer when the class is first
 * used.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Data.Undo
{
    [DataContract]
    public class UndoDeleteOperation : UndoDatabaseOperation
    {
        static UndoDeleteOperation()
        {
            UndoOperation.RegisterType(typeof(UndoDeleteOperation));
        }

        public UndoDeleteOperation(string tableName, object id)
            : base(tableName, id)
        {
        }
        
        [DataMember]
        public List<KeyValuePair<string, object>> DeletedObjectData { get; set; }

        public override string ToString()
        {
            // Renders as the zone path followed by ":DELETE".
            return String.Format("{0}:DELETE", Zone);
        }
    }
}
