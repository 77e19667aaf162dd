using System;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Exposes a public property of a <see cref="DbObject"/> through its schema by id, without
    /// storing it as a column; with no PropertyId the property's name is the id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbPropertyAttribute : Attribute
    {
        public string PropertyId { get; set; }
    }
}
