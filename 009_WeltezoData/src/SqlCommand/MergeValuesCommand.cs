/*
 * Batches rows of column values behind one SQL text and runs that text once per row. Commands
 * merge only when their SQL strings are equal, so every merged row fits the same parameter layout;
 * Merge then appends the other command's rows.
 */
namespace Weltezo.Data.SqlCommand
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;

    public abstract class MergeValuesCommand : LazyCommand
    {
        bool mergeAllowed = true;

        public MergeValuesCommand(string tableName, IEnumerable<KeyValuePair<string, object>> columns)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("Can't create a command with no table name");
            }

            TableName = tableName;
            ColumnNames = columns.Select(kvp => kvp.Key).ToList();
            // Names and values come from the same pairs, so value n matches column n. This first
            // row is the command's only row until Merge adds more.
            ColumnValues.Add(columns.Select(kvp => kvp.Value).ToList());
        }

        public MergeValuesCommand(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("Can't create a command with no table name");
            }
            TableName = tableName;
            ColumnNames = new List<string>();
        }

        protected MergeValuesCommand() { }

        public bool MergeAllowed
        {
            get { return mergeAllowed; }
            set { mergeAllowed = value; }
        }

        protected override void RunSql(DbCommand dbCommand)
        {
            #region Generate SQL Parameters
            // Parameters are unnamed and filled by position, one per column, and they are reused
            // for every row.
            for (int i = 0; i < ColumnNames.Count; i++)
            {
                DbParameter collumnParameter = dbCommand.CreateParameter();
                dbCommand.Parameters.Add(collumnParameter);
            }
            #endregion

            foreach (IList<object> row in ColumnValues)
            {
                int collumnParameterIndex = 0;
                foreach (object collumnValue in row)
                {
                    // Null becomes DBNull.Value so the provider receives a database null.
                    dbCommand.Parameters[collumnParameterIndex++].Value = collumnValue ?? DBNull.Value;
                }
                dbCommand.ExecuteNonQuery();
            }
        }

        public override bool CanMerge(Command other)
        {
            // MergeAllowed lets a single command opt out even when its SQL text matches.
            return MergeAllowed && other.SqlCommand == SqlCommand;
        }

        /// <summary>
        /// Hashes the same string CanMerge compares, so commands that can merge share a hash.
        /// </summary>
        internal override int GetMergeHashCode() => SqlCommand.GetHashCode();

        public override void Merge(Command other)
        {
            MergeValuesCommand otherValues = (MergeValuesCommand)other;
            ColumnValues.AddRange(otherValues.ColumnValues);
        }
    }
}
