/*
 * Base for SQL commands that run inside a DbTransaction. Run wraps SqlCommand in a DbCommand bound
 * to the transaction and passes it to RunSql, which by default executes it once. Column values and
 * WHERE values are kept as lists of rows. Value, Where, And and Or fill only row 0, while
 * AddValues, AddWhereValues and the subclasses' Merge add further rows; once there is more than
 * one row, Value and the Where family refuse more input. Builders that change columns or
 * conditions clear SqlCommand, so text built for an older column or condition list is not reused.
 * CanMerge, Merge and GetMergeHashCode let compatible commands be combined, but by default nothing
 * merges.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Weltezo.Data.DbProperties;

namespace Weltezo.Data.SqlCommand
{
    public abstract class Command
    {
        /// <summary>
        /// SQL text that Run executes; each builder call below sets it to null until it is set
        /// again.
        /// </summary>
        public virtual string SqlCommand { get; protected set; }

        /// <summary>
        /// Pairs of column name and SQL expression string. Created on the first CalculatedValue
        /// call, so it stays null when none are added.
        /// </summary>
        protected List<Tuple<string, string>> calculatedValues;

        public virtual void Run(DbTransaction transaction)
        {
        	try
        	{
				// The command is disposed when this block ends, including when RunSql throws.
				using (var command = transaction.Connection.CreateCommand())
				{
					command.Transaction = transaction;

					command.CommandText = this.SqlCommand;

					RunSql(command);
				}
        	}
        	catch (System.Data.SQLite.SQLiteException ex)
        	{
        		// Stores the statement text in the exception's Data under "FullSQL", so a caller
        		// that catches it can see which SQL failed. Only SQLite exceptions get this;
        		// others pass through unchanged.
        		ex.Data["FullSQL"] = SqlCommand;
				throw ex;
        	}
        }

        protected virtual void RunSql(DbCommand dbCommand)
        {
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Default: under CommandMergeComparer no two base commands compare equal.
        /// </summary>
        public virtual bool CanMerge(Command other)
        {
            return false;
        }

        /// <summary>
        /// Valid only after CanMerge(other) returned true; the base class has no merge, so it
        /// always throws.
        /// </summary>
        public virtual void Merge(Command other)
        {
            throw new InvalidOperationException("Merge shouldn't be called when CanMerge returns false.");
        }

        /// <summary>
        /// Hash used by CommandMergeComparer. Overrides must give equal hashes to any two commands
        /// for which CanMerge is true, or hash sets will keep mergeable commands apart.
        /// </summary>
        internal virtual int GetMergeHashCode()
        {
            return GetHashCode();
        }

        public string DatabaseAlias { get; protected set; }

        public string TableName { get; protected set; }

        protected List<string> ColumnNames { get; set; }

		/// <summary>
		/// One inner list per row of column values. Row 0 is filled by Value; further rows come
		/// from AddValues. Unlike the other lists, this one is created by the field initializer.
		/// </summary>
		protected List<List<object>> ColumnValues = new List<List<object>>();

        protected List<string> WhereClauses { get; set; }

        protected List<List<object>> WhereValues { get; set; }

        protected List<DbParameter> BuildWhereParams(DbCommand dbCommand)
        {
            var whereCount = WhereValues[0].Count;
            var whereParams = new List<DbParameter>(whereCount);

            for (int i = 0; i < whereCount; i++)
            {
                var param = dbCommand.CreateParameter();
                param.ParameterName = string.Format("id{0}", i);
                whereParams.Add(param);
                dbCommand.Parameters.Add(param);
            }

            return whereParams;
        }

		/// <summary>
		/// Copies row idIndex into the parameters from BuildWhereParams by position, so the same
		/// parameters can be refilled before each execution.
		/// </summary>
		protected void SetWhereValues(List<DbParameter> whereParams, int idIndex)
		{
            int index = 0;
            foreach (var whereValue in WhereValues[idIndex])
			{
                whereParams[index].Value = whereValue;
                index++;
			}
		}

        public virtual Command Value(string column, object columnValue)
        {
            ColumnNames.Add(column);

		    // Count 0 starts row 0 and count 1 appends to it. More rows mean values came from
		    // AddValues or a merge, so a single value cannot be appended.
		    if (ColumnValues.Count == 0)
			{
				var values = new List<object> { columnValue };
				ColumnValues.Add(values);
			}
			else if (ColumnValues.Count == 1)
            {
				ColumnValues[0].Add(columnValue);
			}
			else
			{
				throw new InvalidOperationException("Can't add values to an already merged command");
			}

            SqlCommand = null;
            return this;
        }

        /// <summary>
        /// Records a column set from a SQL expression string; InsertCommand writes the expression
        /// verbatim into VALUES.
        /// </summary>
        public virtual Command CalculatedValue(string columnName, string value)
        {
            if (calculatedValues == null)
            {
                calculatedValues = new List<Tuple<string, string>>();
            }

            calculatedValues.Add(new Tuple<string, string>(columnName, value));

            SqlCommand = null;
            return this;
        }

        public Command Where(string columnName, object value)
        {
            // A null value compares with "is", giving "col is @id0"; in SQL, "= NULL" matches no
            // row.
            return Where(columnName, value == null ? "is" : "=", value);
        }

        public Command Where(string columnName, string operatorName, object value)
        {
            // Only one WHERE may be started; further conditions go through And or Or.
            if (WhereClauses.Count > 0)
            {
                throw new InvalidOperationException("Can't add more than one WHERE clause");
            }

            WhereClauses.Add("WHERE " + columnName + " " + operatorName + " @id0");

            if (WhereValues.Count == 0)
            {
                var values = new List<object> { value };
                WhereValues.Add(values);
            }
            else if (WhereValues.Count == 1)
			{
				WhereValues[0].Add(value);
			}
			else
			{
				throw new InvalidOperationException("Can't add where clauses to an already merged command");
			}

            SqlCommand = null;
            return this;
        }

        public Command And(string columnName, object value)
        {
            return And(columnName, value == null ? "is" : "=", value);
        }

        public Command And(string columnName, string operatorName, object value)
        {
            return Boolean("AND", columnName, operatorName, value);
        }

        public Command Or(string columnName, object value)
        {
            return Or(columnName, value == null ? "is" : "=", value);
        }

        public Command Or(string columnName, string operatorName, object value)
        {
            return Boolean("OR", columnName, operatorName, value);
        }

        private Command Boolean(string operation, string columnName, string operatorName, object value)
        {
            if (WhereClauses.Count < 1)
            {
                throw new InvalidOperationException("Can't add " + operation + " clause to a command with no WHERE");
            }

            // The placeholder index is the number of existing clauses. After Where("a", 1) the
            // count is 1, so And("b", 2) writes "AND b = @id1", which matches the second value in
            // row 0.
            WhereClauses.Add(string.Format("{0} {1} {2} @id{3}", operation, columnName, operatorName, WhereClauses.Count));

            if (WhereValues.Count == 0)
            {
                throw new InvalidOperationException("Can't add " + operation + " clause to a command with no WHERE");
            }

            if (WhereValues.Count == 1)
            {
                WhereValues[0].Add(value);
            }
            else
            {
                throw new InvalidOperationException("Can't add where clauses to an already merged command");
            }

            SqlCommand = null;
            return this;
        }

        public Command Columns(params string[] columnNames)
        {
            this.ColumnNames.AddRange(columnNames);

            SqlCommand = null;
            return this;
        }

        public Command Columns(IEnumerable<string> columnNames)
        {
            this.ColumnNames.AddRange(columnNames);

            SqlCommand = null;
            return this;
        }

        /// <summary>
        /// Each key field of the selector becomes one condition, and the WhereValues test decides
        /// between Where and And. The first becomes WHERE unless Where was already called, in which
        /// case every field becomes AND.
        /// </summary>
        public Command Where<T>(DbObjectSelector<T> selector) where T : new()
        {
            foreach (var keyFieldAndValue in selector.GetKeyFieldsAndValues())
            {
                if (WhereValues.Count < 1)
                {
                    this.Where(keyFieldAndValue.Item1, keyFieldAndValue.Item2);
                }
                else
                {
                    this.And(keyFieldAndValue.Item1, keyFieldAndValue.Item2);
                }
            }

            return this;
        }

	    /// <summary>
	    /// Appends a full row of column values for another execution.
	    /// </summary>
	    public void AddValues(List<object> values)
	    {
	        ColumnValues.Add(values);
	    }

	    public void AddWhereValues(List<object> values)
	    {
	        WhereValues.Add(values);
	    }

	    /// <summary>
	    /// Empties both row lists, creating them if null, so the command can be refilled through
	    /// AddValues and AddWhereValues. Column names, clauses and SqlCommand are left as they are.
	    /// </summary>
	    public void ClearValues()
	    {
	        if (this.ColumnValues == null)
	        {
	            this.ColumnValues = new List<List<object>>();
	        }
	        else
	        {
                this.ColumnValues.Clear();
	        }

	        if (WhereValues == null)
	        {
	            this.WhereValues = new List<List<object>>();
	        }
	        else
	        {
	            this.WhereValues.Clear();
	        }
	    }

        /// <summary>
        /// Returns the live list, so changes made by the caller affect this command.
        /// </summary>
        public List<List<object>> GetColumnValues()
        {
	        return ColumnValues;
        }

        public List<List<object>> GetWhereValues()
        {
            return WhereValues;
        }
    }
}
