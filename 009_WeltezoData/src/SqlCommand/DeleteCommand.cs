/*
 * Builds DELETE statements with parameterised WHERE conditions, taken either from fluent
 * Where/And/Or calls or from an IDbObject's key properties. Deletes with identical SQL text can
 * merge: the other command's rows of where values are appended, and RunSql runs the one prepared
 * statement once per row.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Weltezo.Data.DbProperties;

namespace Weltezo.Data.SqlCommand
{
    public class DeleteCommand : LazyCommand
    {
        public DeleteCommand(string tableName)
        {
            this.TableName = tableName;
            this.WhereClauses = new List<string>();
            this.WhereValues = new List<List<object>>();
        }

        public DeleteCommand(IDbObject obj)
        {
            this.TableName = obj.TableId;
            this.WhereClauses = new List<string>();
            this.WhereValues = new List<List<object>>();

            var i = 0;
            foreach (var key in obj.GetKeyProperties())
            {
                if (i == 0)
                {
                    this.Where(key.Id, key.GetValueForDatabase(obj));
                }
                else
                {
                    this.And(key.Id, key.GetValueForDatabase(obj));
                }

                i++;
            }
        }

        private bool mergeAllowed = true;
        /// <summary>
        /// Set to false to keep this delete out of any merge.
        /// </summary>
        public bool MergeAllowed
        {
            get
            {
                return mergeAllowed;
            }
            set
            {
                mergeAllowed = value;
            }
        }

        protected override void GenerateCommand()
        {
            // Example: table t with Where("id", 5) gives "DELETE FROM t WHERE id = @id0;". With no
            // conditions, the statement deletes every row.
            this.SqlCommand = string.Format("DELETE FROM {0} {1};", this.TableName, string.Join(" ", this.WhereClauses));
        }

        protected override void RunSql(DbCommand dbCommand)
        {
            // Parameters are created once from row 0 and refilled for each row, so a delete merged
            // from three commands runs three times on one DbCommand.
            if (this.WhereValues.Count > 0)
            {
	            var whereParams = BuildWhereParams(dbCommand);
	            var index = 0;
                foreach (var where in this.WhereValues)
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

        public override bool CanMerge(Command other)
        {
            // Merging needs identical SQL text, meaning the same table and the same conditions;
            // only the values differ.
            return MergeAllowed && other.SqlCommand == this.SqlCommand;
        }

        internal override int GetMergeHashCode()
        {
            // Hashes the SQL text, so commands with equal text land in the same bucket. SqlCommand
            // must already be set.
            return this.SqlCommand.GetHashCode();
        }

        public override void Merge(Command other)
        {
            // Expects a DeleteCommand; its where rows are appended after this command's own rows.
            this.WhereValues.AddRange(((DeleteCommand)other).WhereValues);
        }
    }
}
