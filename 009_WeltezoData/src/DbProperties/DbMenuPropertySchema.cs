using System;
using System.Reflection;
using Weltezo.Menus;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Schema of a menu property field marked with <see cref="DbMenuPropertyAttribute"/>: the
    /// value is the property's Value, typed by MenuProperty&lt;T&gt; (object for other parameters).
    /// </summary>
    public class DbMenuPropertySchema : DbFieldSchemaBase
    {
        public DbMenuPropertySchema(FieldInfo fieldInfo, DbMenuPropertyAttribute propertyAttribute, DbObjectAttribute dbObjectAttribute)
        {
            var getProperty = TypeUtility.GetField(fieldInfo);
            GetAccessor = target => ((ActionParameter)getProperty(target)).Value;
            SetAccessor = (target, value) => ((ActionParameter)getProperty(target)).Value = value;
            Initialise(GetValueType(fieldInfo.FieldType), propertyAttribute, dbObjectAttribute);
        }

        private static Type GetValueType(Type propertyType)
        {
            for (var type = propertyType; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(MenuProperty<>))
                {
                    return type.GetGenericArguments()[0];
                }
            }

            return typeof(object);
        }
    }
}
