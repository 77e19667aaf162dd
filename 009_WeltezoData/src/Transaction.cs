/*
 * Collects the SQL commands of one unit of work, merging equivalent ones, together with serialized
 * undo operations, and runs them inside a database transaction. Run executes the collected
 * commands first. Then, unless SkipLog is set, it writes the undo list and any error text as one
 * UndoLog row linked to the owning TransactionLog entry. GetUndoOperations decodes UndoData, the
 * stored form of that list, into UndoOperation objects for replay in reverse. One lock guards the
 * collections and HasRun, and once Run starts nothing more can be added. NullTransaction is a
 * cancelled, unlogged transaction that rejects commands and ignores undo operations.
 */
using Weltezo.Data.DbProperties;
using Weltezo.Data.SqlCommand;
using Weltezo.Data.Undo;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace Weltezo.Data
{
    /// <summary>
    /// A transaction that never executes: Cancelled makes Run return at once and SkipLog keeps it
    /// out of the undo log. Commands are refused outright, while undo operations can simply be
    /// dropped.
    /// </summary>
    public class NullTransaction : Transaction
    {
        public NullTransaction()
        {
            SkipLog = true;
            Cancelled = true;
        }

        public override void Add(SqlCommand.Command command)
        {
            throw new InvalidOperationException("You can't add a command to a null transaction, it will never be executed");
        }

        public override void Add(Undo.UndoOperation undo)
        {
            // Do nothing, we can get away with this because we know the null transaction will never run
        }
    }

    [DbObject("UndoLog", SupportsXmlSerialization = false)]
    public class Transaction : DbObject
    {
        /// <summary>
        /// Binds the transaction to the GUID of its TransactionLog entry, which is the value
        /// written to UndoLog's foreign key column.
        /// </summary>
        public Transaction(TransactionScript parent) : this(parent.TransactionId) { }

        public const string TableName = "UndoLog";
        public const string IdPropertyId = "Id";
        /// <summary>
        /// RunUndoCommands leaves this column out of its insert, so the value comes from the
        /// database.
        /// </summary>
        [DbField(IdPropertyId, PrimaryKey = true, AutoIncrement = true)]
        private long id;

        public const string TransactionScriptIdPropertyId = "TransactionScriptId";
        /// <summary>
        /// References TransactionLog.TransactionId; connections opened through SqliteHelper enforce
        /// foreign keys.
        /// </summary>
        [DbField(TransactionScriptIdPropertyId, ForeignKeyTable="TransactionLog", ForeignKeyColumn="TransactionId")]
        private Guid transactionScriptId;

        public const string UndoDataPropertyId = "UndoData";
        /// <summary>
        /// A binary-XML List&lt;byte[]&gt; in which each element is one binary-XML UndoOperation;
        /// it is written by RunUndoCommands and read by GetUndoOperations.
        /// </summary>
        [DbField(UndoDataPropertyId, Nullable = true)]
        private byte[] undoData;

        public const string ErrorDataPropertyId = "ErrorData";
        [DbField(ErrorDataPropertyId, Nullable = true)]
        private string errorData;

        public Guid TransactionScriptId
        {
            get { return transactionScriptId; }
            // When IsBound, the change goes through the calling thread's context transaction,
            // which must exist or TransactionContext throws KeyNotFoundException. Otherwise only
            // the field changes. UndoData and ErrorData follow the same pattern.
            set
            {
                if (IsBound)
                {
                    SetTransactionScriptId(TransactionContext.GetContextTransaction(), value);
                }
                else
                {
                    transactionScriptId = value;
                }
            }
        }

        /// <summary>
        /// Update receives the value still in the field along with the new one; the field is
        /// overwritten only afterwards.
        /// </summary>
        public void SetTransactionScriptId(Transaction transaction, Guid transactionId)
        {
            Update(TransactionScriptIdPropertyId, transactionScriptId, transactionId, transaction);
            transactionScriptId = transactionId;
        }

        /// <summary>
        /// For a new row: sets the field, then adds the value to the given InsertCommand instead of
        /// recording an update.
        /// </summary>
        public void SetTransactionScriptId(InsertCommand insert, Guid transactionId)
        {
            transactionScriptId = transactionId;
            Insert(insert, TransactionScriptIdPropertyId, TransactionScriptId);
        }

        public byte[] UndoData
        {
            get { return undoData; }
            set
            {
                if (IsBound)
                {
                    SetUndoData(TransactionContext.GetContextTransaction(), value);
                }
                else
                {
                    undoData = value;
                }
            }
        }

        public void SetUndoData(Transaction transaction, byte[] undoData)
        {
            Update(UndoDataPropertyId, this.undoData, undoData, transaction);
            this.undoData = undoData;
        }

        public void SetUndoData(InsertCommand insert, byte[] undoData)
        {
            this.undoData = undoData;
            Insert(insert, UndoDataPropertyId, UndoData);
        }

        public string ErrorData
        {
            get { return errorData; }
            set
            {
                if (IsBound)
                {
                    SetErrorData(TransactionContext.GetContextTransaction(), value);
                }
                else
                {
                    errorData = value;
                }
            }
        }

        public void SetErrorData(Transaction transaction, string errorData)
        {
            Update(ErrorDataPropertyId, this.errorData, errorData, transaction);
            this.errorData = errorData;
        }

        public void SetErrorData(InsertCommand insert, string errorData)
        {
            this.errorData = errorData;
            Insert(insert, ErrorDataPropertyId, ErrorData);
        }

        /// <summary>
        /// Taken by Run, both Add overloads, AddUndoBlock and RemoveUndoBlock. Run holds it for its
        /// whole execution.
        /// </summary>
        private object critical = new object();

        /// <summary>
        /// While any key is present, Add(UndoOperation) silently drops undo operations; UndoBlock
        /// adds and removes these keys.
        /// </summary>
        private HashSet<Object> UndoBlocks = new HashSet<object>();

        // You can't do it in the same iteration of the shows, because someone else might run a transaction in between the shows load,
        // which would put out the memory locations of things and make undos silly

        private List<byte[]> serializedUndoOperations = new List<byte[]>();

        /// <summary>
        /// Commands uses CommandMergeComparer, so a command the comparer matches with one already
        /// added is merged into that one rather than stored twice.
        /// </summary>
        public Transaction(Guid id)
        {
            TransactionScriptId = id;
            Commands = new Dictionary<Weltezo.Data.SqlCommand.Command, Weltezo.Data.SqlCommand.Command>(new CommandMergeComparer());
        }

        /// <summary>
        /// Leaves Commands unset. This is the constructor NullTransaction uses; its Add(Command)
        /// throws and its Cancelled flag makes Run return before Commands is read.
        /// </summary>
        public Transaction()
        {
        }

        /// <summary>
        /// When true, Add does not serialize undo operations and Run writes no UndoLog row.
        /// </summary>
        public bool SkipLog
        {
            get; set;
        }

        /// <summary>
        /// Set only by CreateUndoBlock.
        /// </summary>
        public bool TransactionScriptBlocked
        {
            get; private set;
        }

        /// <summary>
        /// Checked first in Run: a cancelled transaction returns without executing anything and
        /// without setting HasRun.
        /// </summary>
        public bool Cancelled
        {
            get; set;
        }

        /// <summary>
        /// Set as Run starts, before any command executes. A run that throws therefore still counts
        /// as run, and the transaction can't be run again or added to.
        /// </summary>
        public bool HasRun
        {
            get; protected set;
        }

        /// <summary>
        /// Wraps Run in a new DbTransaction and commits it. If Run throws, Commit is skipped and
        /// the DbTransaction is disposed uncommitted.
        /// </summary>
        public void Run(DbConnection connection)
        {
            using (DbTransaction transaction = connection.BeginTransaction())
            {
                Run(transaction);
                transaction.Commit();
            }
        }

        /// <summary>
        /// For callers that already own a DbTransaction; committing is left to them.
        /// </summary>
        public void Run(DbTransaction transaction)
        {
            lock (critical)
            {
                if (Cancelled)
                {
                    return;
                }

                if (HasRun)
                {
                    throw new InvalidOperationException("You can't run a transaction twice");
                }

                HasRun = true;

                // Commands run before the undo row is inserted, and both happen inside the same
                // DbTransaction, so the undo record is committed together with the changes it
                // describes.
                RunShowCommands(transaction);
                RunUndoCommands(transaction);
            }
        }

        private void RunUndoCommands(DbTransaction transaction)
        {
            // The list is serialized before the SkipLog check, whether or not a row is then
            // inserted.
            using (var stream = new MemoryStream())
            {
                using (XmlDictionaryWriter xmlWriter = XmlDictionaryWriter.CreateBinaryWriter(stream))
                {
                    new DataContractSerializer(typeof(List<byte[]>)).WriteObject(xmlWriter, serializedUndoOperations);
                }

                if (!SkipLog)
                {
                    // A row is written if there is anything to undo or an error to record; for
                    // example, a failed run with no undo operations still logs its ErrorData.
                    if (serializedUndoOperations.Count > 0 || !string.IsNullOrEmpty(ErrorData))
                    {
                        // Id is left out of the insert.
                        InsertCommand undoCommand = new InsertCommand(TableId);
                        undoCommand
                            .Value(TransactionScriptIdPropertyId, TransactionScriptId)
                            .Value(UndoDataPropertyId, stream.ToArray())
                            .Value(ErrorDataPropertyId, ErrorData)
                            .Run(transaction);
                    }
                }
            }
        }

        private int RunShowCommands(DbTransaction transaction)
        {
            try
            {
                foreach (SqlCommand.Command cmd in Commands.Values)
                {
                    cmd.Run(transaction);
                }
                // This counts merged commands, so it can be lower than the number of Add calls.
                return Commands.Count;
            }
            catch (SQLiteException ex)
            {
                // A constraint failure while any DeleteCommand is present is rethrown with a hint
                // added to the message and the original as inner exception. Every other
                // SQLiteException is rethrown unchanged.
                if (ex.Message.StartsWith("constraint failed"))
                {
                    if (Commands.Values.Any(c => c is DeleteCommand))
                    {
                        throw new SQLiteException(ex.Message + "\nYou have a constraint failure and you're using DELETE, you may be suffering from an overly aggressive out-of-order execution optimisation", ex);
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Keys and values are the same command objects; the key lookup is what lets Add find a
        /// command to merge into.
        /// </summary>
        internal Dictionary<SqlCommand.Command, SqlCommand.Command> Commands
        {
            get; set;
        }

        public virtual void Add(SqlCommand.Command command)
        {
            lock (critical)
            {
                // Guard against people doing strange things to transactions after they have been Run
                if (HasRun)
                {
                    throw new InvalidOperationException("You can't modify a transaction after it has been run");
                }

                // Example: adding two commands the comparer treats as equal leaves one entry, the
                // first one, with the second merged into it through Merge.
                if (Commands.TryGetValue(command, out var existing))
                {
                    existing.Merge(command);
                }
                else
                {
                    Commands[command] = command;
                }
            }
        }

        /// <summary>
        /// Keys are held in a set, so adding the same key twice needs only one RemoveUndoBlock to
        /// clear it.
        /// </summary>
        public void AddUndoBlock(Object key)
        {
            lock (critical)
            {
                UndoBlocks.Add(key);
            }
        }

        public void RemoveUndoBlock(Object key)
        {
            lock (critical)
            {
                UndoBlocks.Remove(key);
            }
        }

        /// <summary>
        /// Order of the checks: HasRun throws even for a null undo. After that, a null undo,
        /// SkipLog or an open undo block each make the call a no-op.
        /// </summary>
        public virtual void Add(UndoOperation undo)
        {
            lock (critical)
            {
                // Guard against people doing strange things to transactions after they have been Run
                if (HasRun)
                {
                    throw new InvalidOperationException("You can't modify a transaction after it has been run");
                }

                if (undo != null)
                {
                    if (!SkipLog)
                    {
                        if (UndoBlocks.Count > 0)
                        {
                            return;
                        }
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            using (XmlDictionaryWriter xmlWriter = XmlDictionaryWriter.CreateBinaryWriter(memoryStream))
                            {
                                // Each operation is serialized on its own, so the stored list
                                // holds independent byte arrays rather than one object graph.
                                UndoOperation.GetSerializer().WriteObject(xmlWriter, undo);
                            }
                            // End operations append and Begining ones go to the front; the list is
                            // reversed on reading, so front ones undo last.
                            if (undo.Order == InsertOrder.End)
                            {
                                // For example, adding A and B with End and then C with another
                                // order gives [C, A, B], which GetUndoOperations returns as B, A,
                                // C.
                                serializedUndoOperations.Add(memoryStream.ToArray());
                            }
                            else
                            {
                                serializedUndoOperations.Insert(0, memoryStream.ToArray());
                            }
                        }
                    }
                }
            }
        }

        public bool IsFailing
        {
            get;
            protected set;
        }

        /// <summary>
        /// Sets ErrorData through the property setter, so on a bound object the change goes through
        /// the context transaction. A non-empty ErrorData makes Run write an UndoLog row even with
        /// no undo operations.
        /// </summary>
        public void Fail(Exception ex)
        {
            IsFailing = true;
            ErrorData = ex.Message;
        }

        public delegate void UndoDelegate(UndoOperation undo);

        /// <summary>
        /// Calls process once per operation, in the order GetUndoOperations returns them, so the
        /// last End-ordered operation added comes first.
        /// </summary>
        public void RunUndo(UndoDelegate process)
        {
            foreach (var operation in GetUndoOperations())
            {
                process(operation);
            }
        }

        /// <summary>
        /// Decodes UndoData, the stored blob, not the in-memory serializedUndoOperations, so
        /// UndoData must be set. The two-level decode mirrors RunUndoCommands and Add, and the
        /// final Reverse makes later operations undo first.
        /// </summary>
        public List<UndoOperation> GetUndoOperations()
        {
            // It's faster to load them all in one go into a single list than it is to deserialize one
            // at a time on the SQLlite worker thread - by about 100 times.
            // So we do it into a list which we later iterate over outside of the connection.

            List<UndoOperation> result = new List<UndoOperation>();
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(UndoData, XmlDictionaryReaderQuotas.Max))
            {
                List<byte[]> undoOperationsData = (List<byte[]>)new DataContractSerializer(typeof(List<byte[]>)).ReadObject(reader, false);

                foreach (byte[] operationData in undoOperationsData)
                {
                    using (XmlDictionaryReader operationReader = XmlDictionaryReader.CreateBinaryReader(operationData, XmlDictionaryReaderQuotas.Max))
                    {
                        result.Add((UndoOperation)UndoOperation.GetSerializer().ReadObject(operationReader, false));
                    }
                }
            }
            result.Reverse();
            return result;
        }

        /// <summary>
        /// Queues an update that sets this transaction's TransactionLog row to
        /// TransactionType.Blocked, converting the enum with that column's schema. It also sets
        /// SkipLog, so no UndoLog row follows, and sets TransactionScriptBlocked. Add's rules
        /// apply: this throws after Run and on a NullTransaction. If Add merges the update into an
        /// existing command, the returned object is not the one stored.
        /// </summary>
        public Weltezo.Data.SqlCommand.UpdateCommand CreateUndoBlock()
        {
            var transType = DbObjectFactory.GetDbSchema(typeof(TransactionScript)).GetPropertySchema("TransactionType");
            var transactionLogUpdate = new Weltezo.Data.SqlCommand.UpdateCommand("TransactionLog");
            transactionLogUpdate
                .Value("TransactionType", transType.ConvertToDatabase(TransactionType.Blocked))
                .Where("TransactionId", transactionScriptId);
            SkipLog = true;
            TransactionScriptBlocked = true;
            Add(transactionLogUpdate);
            return transactionLogUpdate;
        }

        public event EventHandler<TransactionEventArgs> ContextSwitch;

        public string ClientId
        {
            get; set;
        }

        /// <summary>
        /// Raises ContextSwitch with the given transaction. Nothing happens without subscribers,
        /// and this method does not itself change TransactionContext.
        /// </summary>
        public void SwitchInPlace(Transaction transaction)
        {
            if (ContextSwitch != null)
            {
                ContextSwitch(this, new TransactionEventArgs { Transaction = transaction });
            }
        }

        /// <summary>
        /// Returns the dictionary's live values view, not a copy, and reads it without taking the
        /// lock.
        /// </summary>
        public IEnumerable<SqlCommand.Command> GetShowCommands()
        {
            return Commands.Values;
        }
    }
}
