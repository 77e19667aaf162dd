using System;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Names the table a <see cref="DbObject"/> type is stored in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class DbObjectAttribute : Attribute
    {
        public DbObjectAttribute(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }

        /// <summary>
        /// When false the fields get no XML save and load, so their types need no XML serialiser.
        /// </summary>
        public bool SupportsXmlSerialization { get; set; } = true;
    }
}
