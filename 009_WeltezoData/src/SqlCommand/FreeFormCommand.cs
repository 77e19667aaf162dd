/*
 * Wraps SQL written by the caller, with positional parameters taken in order from Values and null
 * bound as DBNull. The statement is either executed in a transaction through Run, or read row by
 * row on a plain connection through RunQuery.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Weltezo.Data;

namespace Weltezo.Data.SqlCommand
{
    public class FreeFormCommand : Command
    {
        public FreeFormCommand(string sql)
        {
	        // Starts with exactly one empty row, so Values and Value append to row 0.
	        ColumnValues = new List<List<object>>();
	        ColumnValues.Add(new List<object>());
	        ColumnNames = new List<string>();
            SqlCommand = sql;
        }

		public List<object> Values
		{
			get
			{
				return this.ColumnValues[0];
			}
		}

        /// <summary>
        /// The column name is ignored because the SQL text is fixed, and unlike the base version
        /// this keeps SqlCommand.
        /// </summary>
        public override Command Value(string column, object columnValue)
        {
            if (this.ColumnValues.Count == 0)
			{
				var values = new List<object> { columnValue };
				ColumnValues.Add(values);
			}
			else if (this.ColumnValues.Count == 1)
            {
				ColumnValues[0].Add(columnValue);
			}
			else
			{
				throw new InvalidOperationException("Can't add values to an already merged command");
			}

            return this;
        }

        protected override void RunSql(DbCommand dbCommand)
        {
            foreach (var value in Values)
            {
                var param = dbCommand.CreateParameter();
                // DBNull.Value is how ADO.NET parameters carry SQL NULL.
                param.Value = value ?? DBNull.Value;
                dbCommand.Parameters.Add(param);
            }

	        dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs without a transaction and calls read once per result row while the reader is open.
        /// The reader is disposed afterwards, so read must take what it needs before returning.
        /// </summary>
        public void RunQuery(DbConnection connection, Action<DbDataReader> read)
        {
            using (var dbCommand = connection.CreateCommand())
            {
                dbCommand.CommandText = this.SqlCommand;

                foreach (var value in Values)
                {
                    var param = dbCommand.CreateParameter();
                    param.Value = value ?? DBNull.Value;
                    dbCommand.Parameters.Add(param);
                }

                using (var reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        read(reader);
                    }
                }
            }
        }
    }
}
