/*
 * Inserts a mapped object through a using block. The caller sets column values; then Dispose fills
 * every schema field not yet set from the object and adds the insert to the transaction. For
 * IDbObject instances, Dispose also marks the object bound and adds an UndoInsertOperation for its
 * key. CachingInsertFactory keeps the first insert it creates and clones it for later objects.
 * Once that first insert has been disposed, clones share its SQL text, column names and default
 * count. A clone's Value then only appends, so callers must give values in the first insert's
 * column order.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Weltezo.Data.DbProperties;
using Weltezo.Data.Undo;

namespace Weltezo.Data.SqlCommand
{
    public class InsertOperation : InsertCommand, IDisposable
    {
        /// <summary>
        /// Null until SetDefaults first runs. Afterwards it holds the values read from the object
        /// for columns the caller did not set, and its count says how many trailing column names
        /// are defaults.
        /// </summary>
        private List<object> defaultValues = null;
        /// <summary>
        /// Set by Dispose; Clone copies prepared state only when this is true.
        /// </summary>
        private bool isComplete = false;

        public InsertOperation(Object dbObject) : this(TransactionContext.GetContextTransaction(), dbObject)
        {
        }

        public InsertOperation(Transaction transaction, Object dbObject)
            : base("InsertOperation")
        {
            this.Transaction = transaction;
            NewObject = dbObject;
            // The placeholder table name given to the base is replaced by the schema's table.
            Schema = DbObjectFactory.GetDbSchema(dbObject.GetType());
            TableName = Schema.TableId;
        }

        public Transaction Transaction { get; set; }

        private DbSchema Schema { get; set; }

        public Object NewObject { get; set; }

        public void Dispose()
        {
            SetDefaults();

            // Defaults are filled before the insert is handed to the transaction, so the row is
            // complete; the undo entry is added after it.
            Transaction.Add(this);
            isComplete = true;
            if (NewObject is IDbObject)
            {
                ((IDbObject)NewObject).IsBound = true;
                Transaction.Add(new UndoInsertOperation(TableName, Schema.GetKey(NewObject)));
            }
        }

        private void SetDefaults()
        {
            if (defaultValues == null)
            {
                this.defaultValues = new List<object> { };
                foreach (var property in Schema.Fields)
                {
                    // Example: schema fields id, name, created with only name set give column
                    // names name, id, created and two default values.
                    if (!ColumnNames.Contains(property.Id))
                    {
                        var value = property.GetValueForDatabase(NewObject);

                        defaultValues.Add(value);
                        base.Value(property.Id, value);
                    }
                }
            }
            else
            {
                // Cached path: a clone shares the column names, so the default columns are read
                // from this object in the same order.
                var defaultColumns = ColumnNames.Skip(ColumnNames.Count() - defaultValues.Count).ToList();
                // Continuing the example, the defaults are id and created, read in schema order,
                // which is the order in which they were first appended.
                foreach (var property in Schema.Fields)
                {
                    if (defaultColumns.Contains(property.Id))
                    {
                        this.ColumnValues[0].Add(property.GetValueForDatabase(NewObject));
                    }
                }
            }
        }

        public InsertOperation Clone(Transaction transaction, Object newObject)
        {
            // We clone the object. This allows us to use a cached clone afterwards
            var clone = new InsertOperation(transaction, newObject);
            if (isComplete) // If it's cloned immediatly after creation, SetDefaults hasn't been called yet.
            {
                clone.SqlCommand = this.SqlCommand;
                clone.defaultValues = this.defaultValues;
                // The same ColumnNames list is shared, not copied, and the clone gets one empty
                // value row sized for the full column count.
                clone.ColumnNames = this.ColumnNames;
                clone.ColumnValues.Add(new List<object>(this.ColumnValues[0].Count));
            }

            return clone;
        }

        /// <summary>
        /// Before defaults exist, the base records the column name. On a prepared clone the names
        /// already exist, so only the value is appended and column is ignored.
        /// </summary>
        public override Command Value(string column, object columnValue)
        {
            if (defaultValues == null)
            {
                return base.Value(column, columnValue);
            }

            this.ColumnValues[0].Add(columnValue);

            return this;
        }
    }

    /// <summary>
    /// The first call's insert is kept and returned; every later call returns a clone of it for the
    /// new object and transaction.
    /// </summary>
    internal class CachingInsertFactory
    {
        private InsertOperation cachedInsert = null;

        public InsertOperation CreateInsert(Transaction transaction, Object newObject)
        {
            if (cachedInsert == null)
            {
                cachedInsert = new InsertOperation(transaction, newObject);
                return cachedInsert;
            }
            else
            {
                return cachedInsert.Clone(transaction, newObject);
            }
        }
    }
}
