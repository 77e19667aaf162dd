/*
 * Writes a Version as its dotted string and reads it back with Version.TryParse, which sets value
 * to null and returns false for text it cannot parse.
 */
using System;

using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class VersionXmlSerialiser : DbXmlSerialiser<Version>
#pragma warning restore CS1591
    {
        protected override string ToString(Version value)
        {
            return value.ToString();
        }

        protected override bool TryParseValue(string stringValue, out Version value)
        {
            return Version.TryParse(stringValue, out value);
        }
    }
}
