/*
 * Represents one TransactionLog row: a GUID naming a unit of work, its type, the user and client,
 * an optional link to the transaction that undid it, a description and a timestamp. Each column
 * has a property and two setters, one recording an update through a Transaction and one adding the
 * value to an InsertCommand for a new row. Most property setters choose between a tracked update
 * and a plain field write based on IsBound. GetInsert builds the complete insert for a new entry.
 */
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;
using System;

namespace Weltezo.Data
{
    [DbObject("TransactionLog", SupportsXmlSerialization = false)]
    [System.Diagnostics.DebuggerDisplay("{Id} {TransactionId} {Description} {TimeStamp}")]
    public class TransactionScript : DbObject
    {
        public const string TableName = "TransactionLog";

        public const string IdPropertyId = "Sequence";
        /// <summary>
        /// GetInsert leaves this out, so the value comes from the database.
        /// </summary>
        [DbField(IdPropertyId, PrimaryKey=true, AutoIncrement=true)]
        private int sequenceId;

        public const string TransactionIdPropertyId = "TransactionId";
        /// <summary>
        /// The GUID other rows point to, both UndoLog.TransactionScriptId and this table's
        /// UndoneBy, hence unique.
        /// </summary>
        [DbField(TransactionIdPropertyId, Unique=true)]
        private Guid id;

        public const string TransactionTypePropertyId = "TransactionType";
        [DbField(TransactionTypePropertyId)]
        private TransactionType type;

        public const string UndoneByPropertyId = "UndoneBy";
        /// <summary>
        /// Self-reference to the TransactionLog entry that undid this one; it is nullable so
        /// entries that were never undone need no target.
        /// </summary>
        [DbField(UndoneByPropertyId, Nullable = true, ForeignKeyTable="TransactionLog", ForeignKeyColumn="TransactionId")]
        private Guid undoneByTransaction;

        public const string UserIdPropertyId = "UserId";
        [DbField(UserIdPropertyId)]
        private int userId;

        public const string ClientIdPropertyId = "ClientId";
        [DbField(ClientIdPropertyId, Nullable = true)]
        private string clientId;

        public const string DescriptionPropertyId = "Description";
        [DbField(DescriptionPropertyId, Nullable = true)]
        private string description;

        public const string TimeStampPropertyId = "TimeStamp";
        [DbField(TimeStampPropertyId)]
        private DateTime timeStamp;

        /// <summary>
        /// A new entry gets a fresh GUID and an empty description.
        /// </summary>
        public TransactionScript() : this(Guid.NewGuid())
        {
        }

        public TransactionScript(Guid id)
        {
            TransactionId = id;
            Description = string.Empty;
        }

        /// <summary>
        /// The database sequence number, distinct from the TransactionId GUID.
        /// </summary>
        public int Id
        {
            get { return sequenceId; }
        }

        public Guid TransactionId
        {
            get { return id; }
            // Bound objects record the change through the calling thread's context transaction,
            // which must exist or GetContextTransaction throws; unbound objects just store the
            // value. UserId, ClientId, Description and TimeStamp use the same pattern.
            set
            {

                if (IsBound)
                {
                    SetTransactionId(TransactionContext.GetContextTransaction(), value);
                }
                else
                {
                    this.id = value;
                }
            }
        }

        /// <summary>
        /// Update is given the value still in the field along with the new one; the field is
        /// overwritten only afterwards.
        /// </summary>
        public void SetTransactionId(Transaction transaction, Guid id)
        {
            Update(TransactionIdPropertyId, this.id, id, transaction);
            this.id = id;
        }

        /// <summary>
        /// Used while building an insert: the field is set first, then the property's value is
        /// added to the command.
        /// </summary>
        public void SetTransactionId(InsertCommand insert, Guid id)
        {
            this.id = id;
            Insert(insert, TransactionIdPropertyId, TransactionId);
        }

        public TransactionType TransactionType
        {
            get { return type; }
            // Unlike the other properties, this one and UndoneBy call Update on every set, bound
            // or not, and pass null instead of the context transaction.
            set
            {
                Update(TransactionTypePropertyId, type, value, null);
                this.type = value;
            }
        }

        public void SetTransactionType(InsertCommand insert, TransactionType type)
        {
            this.type = type;
            Insert(insert, TransactionTypePropertyId, TransactionType);
        }

        public Guid UndoneBy
        {
            get { return undoneByTransaction; }
            set
            {
                Update(UndoneByPropertyId, undoneByTransaction, value, null);
                this.undoneByTransaction = value;
            }
        }

        public void SetUndoneBy(InsertCommand insert, Guid undoneByTransaction)
        {
            this.undoneByTransaction = undoneByTransaction;
            Insert(insert, UndoneByPropertyId, UndoneBy);
        }

        public int UserId
        {
            get { return userId; }
            set
            {

                if (IsBound)
                {
                    SetUserId(TransactionContext.GetContextTransaction(), value);
                }
                else
                {
                    this.userId = value;
                }
            }
        }

        public void SetUserId(Transaction transaction, int userId)
        {
            Update(UserIdPropertyId, this.userId, userId, transaction);
            this.userId = userId;
        }

        public void SetUserId(InsertCommand insert, int userId)
        {
            this.userId = userId;
            Insert(insert, UserIdPropertyId, UserId);
        }

        public string ClientId
        {
            get { return clientId; }
            set
            {

                if (IsBound)
                {
                    SetClientId(TransactionContext.GetContextTransaction(), value);
                }
                else
                {
                    this.clientId = value;
                }
            }
        }

        public void SetClientId(Transaction transaction, string clientId)
        {
            Update(ClientIdPropertyId, this.clientId, clientId, transaction);
            this.clientId = clientId;
        }

        public void SetClientId(InsertCommand insert, string clientId)
        {
            this.clientId = clientId;
            Insert(insert, ClientIdPropertyId, ClientId);
        }

        public string Description
        {
            get { return description; }
            set
            {

                if (IsBound)
                {
                    SetDescription(TransactionContext.GetContextTransaction(), value);
                }
                else
                {
                    this.description = value;
                }
            }
        }

        public void SetDescription(Transaction transaction, string description)
        {
            Update(DescriptionPropertyId, this.description, description, transaction);
            this.description = description;
        }

        public void SetDescription(InsertCommand insert, string description)
        {
            this.description = description;
            Insert(insert, DescriptionPropertyId, Description);
        }

        /// <summary>
        /// GetInsert does not use this value; it asks SQLite for the time instead.
        /// </summary>
        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set
            {

                if (IsBound)
                {
                    SetTimeStamp(TransactionContext.GetContextTransaction(), value);
                }
                else
                {
                    this.timeStamp = value;
                }
            }
        }

        public void SetTimeStamp(Transaction transaction, DateTime timeStamp)
        {
            Update(TimeStampPropertyId, this.timeStamp, timeStamp, transaction);
            this.timeStamp = timeStamp;
        }

        public void SetTimeStamp(InsertCommand insert, DateTime timeStamp)
        {
            this.timeStamp = timeStamp;
            Insert(insert, TimeStampPropertyId, TimeStamp);
        }

        /// <summary>
        /// Every column except Sequence is given a value. TimeStamp is computed by
        /// CURRENT_TIMESTAMP at insert time, so building the insert leaves the timeStamp field
        /// untouched.
        /// </summary>
        public InsertCommand GetInsert()
        {
            InsertCommand insert = new InsertCommand(TableId);
            insert
                .Value(TransactionIdPropertyId, TransactionId)
                .Value(UserIdPropertyId, UserId)
                .Value(ClientIdPropertyId, ClientId)
                .Value(DescriptionPropertyId, Description)
                .Value(TransactionTypePropertyId, TransactionType)
                .CalculatedValue(TimeStampPropertyId, "CURRENT_TIMESTAMP");

            // UndoneBy is added only when it holds something other than Guid.Empty; otherwise the
            // nullable column is left out of the insert.
            if (UndoneBy != Guid.Empty)
            {
                insert.Value(TransactionScript.UndoneByPropertyId, UndoneBy);
            }

            return insert;
        }
    }
}
