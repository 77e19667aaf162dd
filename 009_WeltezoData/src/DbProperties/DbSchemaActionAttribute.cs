using System;

namespace Weltezo.Data.DbProperties
{
    /// <summary>
    /// Marks a static non-public method taking a <see cref="DbSchema"/>, which is called once the
    /// schema of its type is built so that it can change the column settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DbSchemaActionAttribute : Attribute
    {
    }
}
