using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Weltezo.Data.SqlCommand;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Picks the stored objects of type T by their key values (all of them with no values) and
    /// reads them from the database.
    /// </summary>
    public class DbObjectSelector<T> where T : new()
    {
        private readonly DbSchema schema = DbObjectFactory.GetDbSchema(typeof(T));
        private readonly List<Tuple<string, object>> keyFieldsAndValues;

        /// <summary>
        /// The values are given in the order of the key fields (base class fields first).
        /// </summary>
        public DbObjectSelector(params object[] keyValues)
        {
            keyFieldsAndValues = schema.KeyProperties
                .Zip(keyValues, (key, value) => Tuple.Create(key.Id, key.ConvertToDatabase(value)))
                .ToList();
        }

        public IEnumerable<Tuple<string, object>> GetKeyFieldsAndValues()
        {
            return keyFieldsAndValues;
        }

        /// <summary>
        /// Reads the matching rows into new bound objects; a DbObject sets each field through
        /// SetFieldFromDatabase.
        /// </summary>
        public List<T> Select(DbConnection connection)
        {
            var fields = schema.Fields.ToList();
            var command = new SelectCommand(schema.TableId, fields.Select(f => f.Id).ToArray());
            command.Where(this);

            var result = new List<T>();
            command.Run(connection, reader =>
            {
                var item = new T();
                foreach (var field in fields)
                {
                    if (item is DbObject dbObject)
                    {
                        dbObject.SetFieldFromDatabase(field.Id, reader[field.Id]);
                    }
                    else
                    {
                        field.SetValueFromDatabase(item, reader[field.Id]);
                    }
                }
                if (item is IDbObject bound)
                {
                    bound.IsBound = true;
                }
                result.Add(item);
            });
            return result;
        }
    }
}
