/*
 * Builds a SELECT over named columns of one table, with optional WHERE conditions, ORDER BY and
 * LIMIT. It runs the query on a connection and passes each result row to a callback while the
 * reader is open. Only the first row of where values is bound, so a select executes once.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Weltezo.Data.SqlCommand
{
    public class SelectCommand : LazyCommand
    {
        /// <summary>
        /// Full clause text or null; calling OrderBy or OrderByDescending again replaces it.
        /// </summary>
        protected string orderBy;
        protected string limit;

        public SelectCommand(string tableName, params string[] columnNames)
        {
            this.TableName = tableName;
            this.ColumnNames = new List<string>();
            this.WhereClauses = new List<string>();
            this.WhereValues = new List<List<object>>();
            this.Columns(columnNames);
        }

        public SelectCommand(string tableName)
        {
            this.TableName = tableName;
            this.ColumnNames = new List<string>();
            this.WhereClauses = new List<string>();
            this.WhereValues = new List<List<object>>();
        }

        protected override void GenerateCommand()
        {
            // Example: columns a and b of t with Where("id", 3), OrderBy("a") and Limit(10) give
            // "SELECT a, b FROM t WHERE id = @id0 ORDER BY a LIMIT 10;".
            this.SqlCommand = string.Format("SELECT {0} FROM {1} {2} {3} {4};",
                    string.Join(", ", this.ColumnNames),
                    this.TableName,
                    string.Join(" ", this.WhereClauses),
                    this.orderBy == null ? string.Empty : this.orderBy,
                    this.limit == null ? string.Empty : this.limit);
        }

        /// <summary>
        /// Runs without a transaction. readResult is called once per row and must read what it
        /// needs before returning.
        /// </summary>
        public void Run(DbConnection connection, Action<DbDataReader> readResult)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = this.SqlCommand;

                
		        if (WhereClauses.Count > 0)
		        {
			        var whereParams = BuildWhereParams(command);
                    SetWhereValues(whereParams, 0);
		        }
				
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        readResult(reader);
                    }
                }
            }
        }

	    public SelectCommand OrderByDescending(string column)
	    {
		    this.orderBy = "ORDER BY " + column + " DESC";
		    return this;
	    }

	    public SelectCommand OrderBy(string column)
	    {
		    this.orderBy = "ORDER BY " + column;
		    return this;
	    }

		public SelectCommand Limit(int number)
		{
			// The number is written into the SQL text rather than bound as a parameter.
			this.limit = "LIMIT " + number;
			return this;
		}
	}
}
