/*
 * Builds a pair of reflection accessors for one public property marked with DbPropertyAttribute,
 * so DbSchema can read or write it by id even though it is not a column. The id comes from the
 * attribute when it is non-empty, otherwise from the property name.
 */
using System;
using System.Reflection;

namespace Weltezo.Data.DbProperties
{
    public class DbPropertySchema : DbObjectAccessor
    {
        public DbPropertySchema(PropertyInfo propertyInfo, DbPropertyAttribute propertyAttribute)
        {
            if (!string.IsNullOrEmpty(propertyAttribute.PropertyId))
            {
                Id = propertyAttribute.PropertyId;
            }
            else
            {
                Id = propertyInfo.Name;
            }

            if (propertyInfo.CanRead)
            {
                GetAccessor = TypeUtility.GetProperty(propertyInfo);
            }

            // CanWrite is also true for a private setter, so GetSetMethod(), which returns only
            // public setters, decides; a non-public setter gets the throwing delegate, which fails
            // only when a write is attempted.
            if (propertyInfo.CanWrite && propertyInfo.GetSetMethod() != null)
            {
                SetAccessor = TypeUtility.SetProperty(propertyInfo);
            }
            else
            {
                SetAccessor = (target, value) =>
                {
                    throw new MethodAccessException("There is no public setter for the property " + Id);
                };
            }
        }

        public string Id { get; set; }

        internal T1 GetValue<T1>(object target)
        {
            return (T1)GetAccessor(target);
        }

        internal void SetValue<T>(object target, T value)
        {
            SetAccessor(target,value);
        }
    }
}
