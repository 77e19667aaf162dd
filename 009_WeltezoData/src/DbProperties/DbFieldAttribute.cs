using System;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Marks a non-public instance field of a <see cref="DbObject"/> as a database column; the id is
    /// the column name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DbFieldAttribute : DbFieldAttributeBase
    {
        public DbFieldAttribute(string id) : base(id)
        {
        }
    }

    /// <summary>
    /// The column settings shared by <see cref="DbFieldAttribute"/> and
    /// <see cref="DbMenuPropertyAttribute"/>.
    /// </summary>
    public abstract class DbFieldAttributeBase : Attribute, IDbFieldAttribute
    {
        protected DbFieldAttributeBase(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public bool AutoIncrement { get; set; }

        public string DbType { get; set; }

        public string ForeignKeyColumn { get; set; }

        public string ForeignKeyTable { get; set; }

        public bool Nullable { get; set; }

        public bool PrimaryKey { get; set; }

        public Type TypeConverter { get; set; }

        public bool Unique { get; set; }

        public bool Index { get; set; }

        public Type XmlSerializer { get; set; }
    }
}
