using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Weltezo.Data.SqlCommand;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Builds and caches one <see cref="DbSchema"/> per stored type, and the tables they describe.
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

        /// <summary>
        /// Creates the table of a stored type from its schema (after its schema actions ran).
        /// </summary>
        public static void CreateTable(Type type, DbTransaction transaction)
        {
            var schema = GetDbSchema(type);
            var command = new CreateTableCommand(schema.TableId);
            foreach (var field in schema.Fields)
            {
                var decoration = field.FieldAttributeDecoration;
                command.Column(field.Id, field.DbType, field.Nullable, decoration.ForeignKeyTable, decoration.ForeignKeyColumn, decoration.Unique);
            }
            if (schema.KeyProperties.Any())
            {
                // An auto-increment key is declared ASC so an integer key is SQLite's row id.
                command.PrimaryKey(schema.KeyProperties.Select(k => Tuple.Create(k.Id, k.FieldAttributeDecoration.AutoIncrement)));
            }
            command.Run(transaction);
        }
    }
}
