/*
 * Stores a TimeSpan in an integer column as its tick count, so the round trip is exact to the
 * 100-nanosecond tick.
 */
using System;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
    /// <summary>
    /// A .NET <seealso cref="TimeSpan"/> database converter.
    /// </summary>
#pragma warning disable CS1591
    public class TimeSpanTypeConverter : DbTypeConverter<long, TimeSpan>
#pragma warning restore CS1591
    {
        #region IDbTypeConverter Overrides

        /// <inheritdoc />
        public override TimeSpan ConvertFromDatabase(long dbValue)
        {
            return TimeSpan.FromTicks(dbValue);
        }

        /// <inheritdoc />
        public override long ConvertToDatabase(TimeSpan nativeValue)
        {
            return nativeValue.Ticks;
        }

        #endregion IDbTypeConverter Overrides

        #region DbTypeConverter

        /// <inheritdoc />
        public override string DbType
        {
            // Reports integer as the column type, matching the long tick count produced by
            // ConvertToDatabase.
            get { return "integer"; }
        }

        #endregion DbTypeConverter        
    }
}
