using System;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Marks a menu property field (an ActionParameter, usually a MenuProperty&lt;T&gt;) of a
    /// <see cref="DbMenuPropertyObject"/> as a database column holding the property's value; the id
    /// is both the column name and the property id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DbMenuPropertyAttribute : DbFieldAttributeBase
    {
        public DbMenuPropertyAttribute(string id) : base(id)
        {
        }
    }
}
