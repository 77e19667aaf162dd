using System;
using System.Collections.Generic;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Builds and caches one <see cref="DbSchema"/> per stored type.
    /// </summary>
    public static class DbObjectFactory
    {
        private static readonly Dictionary<Type, DbSchema> schemas = new Dictionary<Type, DbSchema>();

        public static DbSchema GetDbSchema(Type type)
        {
            lock (schemas)
            {
                if (!schemas.TryGetValue(type, out var schema))
                {
                    schema = new DbSchema(type);
                    schemas.Add(type, schema);
                }
                return schema;
            }
        }

        /// <summary>
        /// The SQLite column type for a field type with no declared DbType or converter: whole
        /// numbers, bools and enums are integer, other numbers real; anything else not listed is a
        /// blob (a Guid as its bytes, other types data-contract serialised).
        /// </summary>
        public static string GetDbType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum || type == typeof(bool) || type == typeof(byte) || type == typeof(short) ||
                type == typeof(int) || type == typeof(long) || type == typeof(uint) || type == typeof(ushort))
            {
                return "integer";
            }
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                return "real";
            }
            if (type == typeof(string))
            {
                return "text";
            }
            if (type == typeof(DateTime))
            {
                return "datetime";
            }
            return "blob";
        }
    }
}
