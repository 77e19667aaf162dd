/*
 * Base for undo operations on one database row, carrying the row key as a data-contract member.
 * Composite keys are stored in their string form, and the zone is built from the table name and
 * the key text.
 */
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;
using System.Data.Common;
using System.Runtime.Serialization;

namespace Weltezo.Data.Undo
{
    [DataContract]
    public abstract class UndoDatabaseOperation : UndoOperation
    {
        [DataMember]
        private object id;

        public UndoDatabaseOperation(string tableName, object id)
        {
            this.id = id is DbCompositeKey ? id.ToString() : id;
            // Requires a non-null id, because the zone uses Id.ToString().
            Zone = new UndoZone(new string[] { tableName, this.Id.ToString() });
        }

        protected UndoDatabaseOperation(UndoZone zone, object id)
        {
            this.id = id is DbCompositeKey ? id.ToString() : id;
            Zone = zone;
        }

        public string TableName
        {
            get { return Zone[1]; }
        }

        public object Id
        {
            get { return id; }
        }

        /// <summary>
        /// True when TableName, element 1 of Zone, equals the table name of the given DbObject
        /// type; the two-type overload matches either type.
        /// </summary>
        public bool CanUndo<TDbObject>() where TDbObject : DbObject
        {
            return DbSchema.GetTableName<TDbObject>() == TableName;
        }

        public bool CanUndo<TDbObject1, TDbObject2>() where TDbObject1 : DbObject where TDbObject2 : DbObject
        {
            return DbSchema.GetTableName<TDbObject1>() == TableName || DbSchema.GetTableName<TDbObject2>() == TableName;
        }
    }
}
