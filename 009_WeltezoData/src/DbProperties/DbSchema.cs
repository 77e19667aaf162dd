using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Weltezo.Data.Undo;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    ///     Describes the schema of the provided DbObject Type, used when marshalling field values
    ///     between the disk and database.
    ///     As with all reflection-driven activities, a schema object is generated once, the first
    ///     time it is needed, and after that a cached schema is used for performance.
    ///     <see cref="DbSchema.GetSchemaForType" />
    /// </summary>
    public class DbSchema
    {
        /// <summary>
        /// Fields are returned in registration order: base-class fields first, then derived ones.
        /// </summary>
        public IEnumerable<IDbFieldSchema> Fields { get { return orderedFields; } }

        public IDbFieldSchema GetPropertySchema(string propertyId)
        {
            // Throws KeyNotFoundException for an unknown id; TryGetField is the non-throwing form.
            return fields[propertyId];
        }

        public IDbFieldSchema this[string propertyId]
        {
            get
            {
                return fields[propertyId];
            }
        }

        public IEnumerable<IDbFieldSchema> KeyProperties { get { return keyProperties; } }

        public IEnumerable<string> PropertyIds { get { return fields.Keys; } }

        private void RegisterPredefinedTypes()
        {
            UndoOperation.RegisterType(typeof(DbCompositeKey));
        }

        private readonly Dictionary<string, IDbFieldSchema> fields = new Dictionary<string, IDbFieldSchema>();
        private readonly List<IDbFieldSchema> orderedFields = new List<IDbFieldSchema>();
        private readonly List<IDbFieldSchema> keyProperties = new List<IDbFieldSchema>();
        private readonly Dictionary<string, DbPropertySchema> publicProperties = new Dictionary<string, DbPropertySchema>();

        /// <summary>
        /// Building a schema needs DbObjectAttribute on the type or a base; without it the
        /// constructor throws NotSupportedException.
        /// </summary>
        public DbSchema(Type type)
        {
            var dbObject = GetDbObjectAttribute(type);

            // Add the field mappings - note it would be better to use GetProperties here but performance
            // was noticably slower when using that (Transition).
            foreach (var info in GetAllPrivateFields(type))
            {
                // Look for raw database fields
                var field = info.GetCustomAttribute<DbFieldAttribute>(true);
                // A single field may carry both attributes; the two would then share one id, and
                // the second Add throws ArgumentException.
                if (field != null)
                {
                    var propSchema = new DbFieldSchema(info, field, dbObject);
                    AddFieldSchema(propSchema);
                }

                var parameterSchema = info.GetCustomAttribute<DbMenuPropertyAttribute>(true);
                if (parameterSchema != null)
                {
                    var parameterPropSchema = new DbMenuPropertySchema(info, parameterSchema, dbObject);
                    AddFieldSchema(parameterPropSchema);
                }
            }

            // Now add any properties that we want the other elements of the system to have access
            // to, but don't necessarily go in the database
            foreach (var info in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                var property = info.GetCustomAttribute<DbPropertyAttribute>();
                if (property != null)
                {
                    var propSchema = new DbPropertySchema(info, property);
                    // Properties with an empty id are skipped rather than registered under an
                    // empty key.
                    if (!string.IsNullOrEmpty(propSchema.Id))
                    {
                        // A duplicate id throws ArgumentException.
                        publicProperties.Add(propSchema.Id, propSchema);
                    }
                }
            }

            RegisterPredefinedTypes();


            // TableId is set before the schema actions run so that they can read it.
            TableId = dbObject.TableName;

            // Allow any derived classes from reflection to take control for the standard cases
            foreach (var info in type.GetMethods(BindingFlags.Static | BindingFlags.InvokeMethod |
                                                 BindingFlags.FlattenHierarchy | BindingFlags.NonPublic))
            {
                // Static non-public methods marked DbSchemaActionAttribute, including inherited
                // ones, receive the finished schema to adjust it.
                if (info.GetCustomAttribute<DbSchemaActionAttribute>(true) != null)
                {
                    info.Invoke(null, new object[] {this});
                }
            }
        }

        private void AddFieldSchema(IDbFieldSchema propSchema)
        {
            // Field ids must be unique across the whole hierarchy, because a clash between a base
            // and a derived field throws here.
            fields.Add(propSchema.Id, propSchema);
            orderedFields.Add(propSchema);

            // The order of key fields follows registration order, which fixes the element order of
            // composite keys.
            if (propSchema.FieldAttributeDecoration.PrimaryKey)
            {
                keyProperties.Add(propSchema);
            }
        }

        private static IEnumerable<FieldInfo> GetAllPrivateFields(Type type)
        {
            // Recursion stops at the root type, so object contributes no fields and base fields
            // come first.
            if (type.BaseType == null)
            {
                return Enumerable.Empty<FieldInfo>();
            }

            return GetAllPrivateFields(type.BaseType).Concat(
                type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance));
        }

        /// <summary>
        /// Gets or sets the database corresponding to the table we refer to.
        /// </summary>
        public string TableId { get; set; }

        /// <summary>
        /// Gets the schema for the type.
        /// </summary>
        public static string GetTableName<TDbObject>()
        {
            return GetTableName(typeof(TDbObject));
        }

        /// <summary>
        /// Gets the schema for the type.
        /// </summary>
        public static string GetTableName(Type provider)
        {
            return GetDbObjectAttribute(provider).TableName;
        }

        private static DbObjectAttribute GetDbObjectAttribute(Type provider)
        {
            var attrs = provider.GetCustomAttributes(typeof(DbObjectAttribute), true);
            if (attrs.Length < 1)
            {
                throw new NotSupportedException(
                    "Missing DbObject attribute on class definition - can't find table name for type " + provider);
            }
            return (DbObjectAttribute)attrs.First();
        }

        /// <summary>
        /// One key field gives its raw value; zero or several give a DbCompositeKey, so an object
        /// with no key fields gets an empty composite key.
        /// </summary>
        internal object GetKey(object dbObject)
        {
            if (keyProperties.Count == 1)
            {
                return keyProperties[0].GetValue(dbObject);
            }

            return new DbCompositeKey(keyProperties.Select(k => k.GetValue(dbObject)));
        }

        /// <summary>
        /// Gets the value of the public property.
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <param name="target">The target.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public T1 GetPublicPropertyValue<T1>(object target, string id)
        {
            return publicProperties[id].GetValue<T1>(target);
        }

        /// <summary>
        /// Sets the public property value.
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <param name="target">The target.</param>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        public void SetPublicPropertyValue<T1>(object target, string id, T1 value)
        {
            publicProperties[id].SetValue(target,value);
        }

        internal bool TryGetField(string feildId, out IDbFieldSchema propertySchema)
        {
            return fields.TryGetValue(feildId, out propertySchema);
        }
    }
}
