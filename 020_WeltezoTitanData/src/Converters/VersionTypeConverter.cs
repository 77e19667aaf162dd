/*
 * Stores a System.Version in a text column in its ToString form and parses it back with
 * Version.Parse.
 */
using System;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class VersionTypeConverter : DbTypeConverter<string, Version>
#pragma warning restore CS1591
    {
        #region IDbTypeConverter Overrides

        /// <inheritdoc />        
        public override Version ConvertFromDatabase(string dbValue)
        {
            // Version.Parse throws on a null or badly formed string, so a bad stored value fails
            // the read instead of producing a default.
            return Version.Parse(dbValue);
        }

        /// <inheritdoc />
        public override string ConvertToDatabase(Version nativeValue)
        {
            return nativeValue.ToString();
        }

        #endregion IDbTypeConverter Overrides

        #region DbTypeConverter

        /// <inheritdoc />
        public override string DbType
        {
            // Reports text as the column type, matching the string produced by ConvertToDatabase.
            get { return "text"; }
        }

        #endregion DbTypeConverter        
    }
}
