/*
 * Builds an INSERT statement with one ? placeholder per named column, optionally as INSERT OR
 * REPLACE and optionally prefixed with a database alias. Calculated values come after the ordinary
 * columns, and their SQL expressions are written into VALUES in place of placeholders.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Weltezo.Data;

namespace Weltezo.Data.SqlCommand
{
    public class InsertCommand : MergeValuesCommand
    {
        public InsertCommand(string tableName, IEnumerable<KeyValuePair<String, object>> columns)
            : base(tableName, columns)
        {
			
		}

		public InsertCommand(string databaseAlias, string tableName) : this(tableName)
		{
			DatabaseAlias = databaseAlias;
		}

        public InsertCommand(string tableName) : base(tableName)
        {
            // Gives Value and Columns an empty list to append to.
            ColumnNames = new List<string>();
        }

        bool replace = false;
        /// <summary>
        /// Turns the statement into INSERT OR REPLACE, which in SQLite replaces an existing row
        /// that would break a uniqueness constraint.
        /// </summary>
        public InsertCommand OrReplace()
        {
            replace = true;
            return this;
        }

        protected override void GenerateCommand()
        {
	        var db = string.IsNullOrEmpty(DatabaseAlias) ? string.Empty : DatabaseAlias + '.';
	        if (calculatedValues == null)
	        {
				this.SqlCommand = string.Format("INSERT {0} INTO {1}{2} ({3}) VALUES ({4});",
					replace ? "OR REPLACE" : string.Empty,
	                db,
	                this.TableName,
	                string.Join(", ", this.ColumnNames),
	                string.Join(", ", Enumerable.Repeat("?", ColumnNames.Count)));
	        }
	        else
	        {
				// Example: replace set, table t, columns [a] and calculated (b,
				// "CURRENT_TIMESTAMP") give "INSERT OR REPLACE INTO t (a, b) VALUES (?,
				// CURRENT_TIMESTAMP);". Bound values cover only ColumnNames.
				this.SqlCommand = string.Format("INSERT {0} INTO {1}{2} ({3}) VALUES ({4});",
					replace ? "OR REPLACE" : string.Empty,
					db,
					this.TableName,
	                string.Join(", ", ColumnNames.Concat(from c in calculatedValues select c.Item1)),
	                string.Join(", ", Enumerable.Repeat("?", ColumnNames.Count).Concat(from v in calculatedValues select v.Item2)));
	        }
        }
    }
}
