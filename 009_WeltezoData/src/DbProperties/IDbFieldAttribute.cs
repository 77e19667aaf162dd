/*
 * Describes the column settings a field attribute carries, together with optional converter and
 * XML serialiser types used for non-standard values.
 */
using System;

namespace Weltezo.Data.DbProperties
{
    public interface IDbFieldAttribute
    {
        string Id { get; }

        bool AutoIncrement { get; set; }

        string DbType { get; set; }

        string ForeignKeyColumn { get; set; }

        string ForeignKeyTable { get; set; }

        bool Nullable { get; set; }

        bool PrimaryKey { get; set; }

        Type TypeConverter { get; set; }

        bool Unique { get; set; }

        bool Index { get; set; }

        Type XmlSerializer { get; set; }
    }
}
