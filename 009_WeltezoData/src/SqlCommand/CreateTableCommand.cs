/*
 * Builds and runs a CREATE TABLE statement. Column adds column definitions, plus a foreign key
 * constraint when a foreign table is given; PrimaryKey and ForeignKey add table constraints. Run
 * assembles the text, columns first and constraints after, then runs it through the base Run.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Weltezo.Data.SqlCommand
{
	class CreateTableCommand : Command
	{
		public CreateTableCommand(String tableName)
		{
			TableName = tableName;
			Clauses = new List<String>();
			Constraints = new List<String>();
		}

		public CreateTableCommand(String databaseAlias, String tableName) : this(tableName)
		{
			DatabaseAlias = databaseAlias;
		}

		protected List<String> Clauses { get; set; }

		protected List<String> Constraints { get; set; }

		public override void Run(DbTransaction transaction)
		{
			var db = string.IsNullOrEmpty(DatabaseAlias) ? string.Empty : DatabaseAlias + '.';

			// Rebuilt on every Run. Example: alias main, table t, Column("id", "INTEGER", false,
			// null, null) and PrimaryKey("id") give "CREATE TABLE main.t (id INTEGER NOT NULL,
			// PRIMARY KEY (id));".
			this.SqlCommand = String.Format("CREATE TABLE {0}{1} ({2});", db, TableName, String.Join(", ", Clauses.Concat(Constraints)));

			base.Run(transaction);
		}

		public CreateTableCommand Column(String columnName, String type, bool nullable, String foreignKeyTable, String foreignKeyColumn, bool unique = false)
		{
			// The column is NOT NULL unless nullable is true; unique appends " UNIQUE " with
			// surrounding spaces.
			Clauses.Add(String.Format("{0} {1}", columnName, type) + (nullable ? string.Empty : " NOT NULL") + (unique ? " UNIQUE " : string.Empty));

			if (!String.IsNullOrEmpty(foreignKeyTable))
			{
				ForeignKey(columnName, foreignKeyTable, foreignKeyColumn);
			}

			return this;
		}

		public CreateTableCommand PrimaryKey(params String[] keyNames)
		{
			return PrimaryKey(keyNames.Select(k => new Tuple<string, bool>(k, false)));
		}

		public CreateTableCommand PrimaryKey(IEnumerable<Tuple<String, bool>> keyNames)
		{
			// A true flag appends ASC to that key column.
			Constraints.Add(String.Format("PRIMARY KEY ({0})", String.Join(", ", keyNames.Select(k => k.Item1 + (k.Item2 ? " ASC" : string.Empty)))));
			return this;
		}

		public CreateTableCommand ForeignKey(string localColumn, String foreignTable, String foreignKeyName)
		{
			// DEFERRABLE INITIALLY DEFERRED moves the foreign key check to commit time, so within
			// one transaction a row may be inserted before the row it references.
			Constraints.Add(String.Format("FOREIGN KEY ({0}) REFERENCES {1}({2}) DEFERRABLE INITIALLY DEFERRED", localColumn, foreignTable, foreignKeyName));
			return this;
		}

	}
}
