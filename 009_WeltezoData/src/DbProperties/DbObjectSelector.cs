using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Picks the stored objects of type T by their key values (all of them with no values), for a
    /// command's WHERE.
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
    }
}
