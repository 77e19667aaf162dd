/*
 * Runs a command rebuilt from stored SQL text and stored rows of column and where values. Unnamed
 * positional parameters for the columns are added first, then the named id parameters for the
 * where values. The statement runs once per column row; if there are no column values it runs once
 * per where row, and if there are neither it runs once.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Weltezo.Data.SqlCommand
{
    public class DeserialisedCommand : Command
    {
	    public DeserialisedCommand(string sql, List<List<object>> columnValues, List<List<object>> whereValues)
	    {
	        this.SqlCommand = sql;
	        ColumnValues = columnValues;
	        WhereValues = whereValues;
	    }

	    protected override void RunSql(DbCommand dbCommand)
		{
            bool hasWhere = this.WhereValues != null && this.WhereValues.Count > 0;

		    // Column parameters must be added before BuildWhereParams, because column values are
		    // later assigned by position starting at index 0.
		    if (ColumnValues.Count > 0)
		    {
		        foreach (var columnValue in ColumnValues[0])
		        {
		            var param = dbCommand.CreateParameter();
		            dbCommand.Parameters.Add(param);
		        }
		    }

            var whereParams = hasWhere ? BuildWhereParams(dbCommand) : null;
		    if (ColumnValues.Count > 0)
		    {
		        var index = 0;
		        foreach (var ValuesList in ColumnValues)
		        {
		            var j = 0;
		            foreach (var value in ValuesList)
		            {
		                // Fills the column parameters in order. Row i of the column values is
		                // paired with row i of the where values.
		                dbCommand.Parameters[j++].Value = value;
		            }

		            if (hasWhere)
		            {
		                SetWhereValues(whereParams, index);
		            }

		            index++;
		            dbCommand.ExecuteNonQuery();
                }
		    }
            else if (hasWhere)
            {
                var index = 0;
                foreach (var where in WhereValues)
                {
                    SetWhereValues(whereParams, index);
                    index++;
                    dbCommand.ExecuteNonQuery();
                }
            }
            else
            {
                dbCommand.ExecuteNonQuery();
            }
		}
	}
}
