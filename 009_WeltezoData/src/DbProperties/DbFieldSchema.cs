using System.Reflection;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Schema of a field marked with <see cref="DbFieldAttribute"/>: the field holds the value.
    /// </summary>
    public class DbFieldSchema : DbFieldSchemaBase
    {
        public DbFieldSchema(FieldInfo fieldInfo, DbFieldAttribute fieldAttribute, DbObjectAttribute dbObjectAttribute)
        {
            GetAccessor = TypeUtility.GetField(fieldInfo);
            SetAccessor = TypeUtility.SetField(fieldInfo);
            Initialise(fieldInfo.FieldType, fieldAttribute, dbObjectAttribute);
        }
    }
}
