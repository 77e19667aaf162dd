/*
 * Builds and runs UPDATE statements whose WHERE values are kept per row, so several single-row
 * updates with the same SQL can be merged and run as one batch. Clone reuses an existing command's
 * SQL text and column names with new key and column values, which keeps the text identical and
 * lets CanMerge accept the result.
 */
namespace Weltezo.Data.SqlCommand
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Linq;
    using Weltezo.Data.DbProperties;

    public class UpdateCommand : MergeValuesCommand
    {
        public UpdateCommand(string tableName, IEnumerable<KeyValuePair<string, object>> columns) : base(tableName, columns)
        {
            WhereClauses = new List<string>();
            WhereValues = new List<List<object>>();
        }

        public UpdateCommand(string tableName) : base(tableName)
        {
            WhereClauses = new List<string>();
            WhereValues = new List<List<object>>();
        }

        public UpdateCommand(string tableName, string idColumn, object idValue) : base(tableName)
        {
            TableName = tableName;
            ColumnNames = new List<string>();

            WhereClauses = new List<string>
			{
				string.Format("WHERE {0} = @id0", idColumn)
			};
            WhereValues = new List<List<object>>
			{
				new List<object>
				{
					idValue
				}
			};
        }

        /// <summary>
        /// The first key property opens the clause with Where and each later one is added with And.
        /// Key values are converted with GetValueForDatabase.
        /// </summary>
        public UpdateCommand(IDbObject obj) : base(obj.TableId)
        {
            IEnumerable<IDbFieldSchema> keys = obj.GetKeyProperties();
            WhereClauses = new List<string>(1);
            WhereValues = new List<List<object>>(keys.Count());

            bool first = true;
            foreach (IDbFieldSchema key in keys)
            {
                if (first)
                {
                    Where(key.Id, key.GetValueForDatabase(obj));
                    first = false;
                }
                else
                {
                    And(key.Id, key.GetValueForDatabase(obj));
                }
            }
        }

        /// <summary>
        /// Skips the public constructors' table-name check and builds one where row from this
        /// object's key properties, in the same order as the source's keys.
        /// </summary>
        private UpdateCommand(UpdateCommand source, DbObject dbObject, object value)
        {
            TableName = source.TableName;

            IEnumerable<IDbFieldSchema> keys = dbObject.GetKeyProperties();
            WhereValues = new List<List<object>>(1);

            List<object> whereCollumValues = new List<object>(keys.Count());
            foreach (IDbFieldSchema key in keys)
            {
                whereCollumValues.Add(key.GetValueForDatabase(dbObject));
            }
            WhereValues.Add(whereCollumValues);

            ColumnNames = source.ColumnNames;
            ColumnValues.Add(new List<object>(1) { value });
            // Reading source.SqlCommand generates the source's text if needed. Setting it here
            // means GenerateCommand never runs for the clone, so it needs no WhereClauses.
            SqlCommand = source.SqlCommand;
        }

        public UpdateCommand Clone(DbObject dbObject, object value)
        {
            return new UpdateCommand(this, dbObject, value);
        }

        protected override void GenerateCommand()
        {
            // With table Item and columns Name and Size this gives "UPDATE Item SET Name = ?, Size
            // = ? " followed by the where clauses joined with spaces, then a semicolon.
            SqlCommand = string.Format("UPDATE {0} SET {1} {2};", TableName,
                string.Join(", ", ColumnNames.Select(c => c + " = ?")),
                string.Join(" ", WhereClauses));
        }

        protected override void RunSql(DbCommand dbCommand)
        {
            #region Generate SQL Parameters
            foreach (string column in ColumnNames)
            {
                DbParameter columnParameter = dbCommand.CreateParameter();
                dbCommand.Parameters.Add(columnParameter);
            }
            #endregion

            // Column parameters are added first, so the positional loop below fills indexes 0 up
            // to the column count minus one.
            List<DbParameter> whereParama = BuildWhereParams(dbCommand);

            int rowCount = 0;
            foreach (IList<object> row in ColumnValues)
            {
                int collumnParameterIndex = 0;
                foreach (object collumnValue in row)
                {
                    dbCommand.Parameters[collumnParameterIndex++].Value = collumnValue;
                }
                // rowCount pairs row n of ColumnValues with where row n.
                SetWhereValues(whereParama, rowCount);
                rowCount++;

                if (dbCommand.ExecuteNonQuery() == 0)
                {
                    // An update that matches no row is only traced, and execution continues with
                    // the next row.
                    Trace.WriteLine("Update command '" + ToString() + "' resulted in no rows being modified. This should not normally happen.");
                }

            }

        }

        public override void Merge(Command other)
        {
            base.Merge(other);
            // Each merged command adds only its first where row. Where rows stay aligned with the
            // value rows appended by base.Merge when each command holds one row, as the results of
            // Clone do.
            WhereValues.Add(((UpdateCommand)other).WhereValues[0]);

        }

        public override string ToString()
        {
            return SqlCommand;
        }
    }
}
