/*
 * Stores an AcwTimeSpan in a 12-byte blob: a 32-bit TimeType at offset 0 followed by a 64-bit tick
 * count at offset 4. Zero ticks are written when the span holds no value.
 */
using System;
using System.IO;
using Weltezo.Acw.Titan;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
    /// <summary>
    /// A <see cref="IDbTypeConverter"/> which converts a <see cref="AcwTimeSpan"/>
    /// to/from a database representation.
    /// </summary>
#pragma warning disable CS1591
    public class AcwTimeSpanTypeConverter : DbTypeConverter<byte[], AcwTimeSpan>
#pragma warning restore CS1591
    {
        /// <inheritdoc />
        public override AcwTimeSpan ConvertFromDatabase(byte[] dbValue)
        {
            AcwTimeUsage timeUsage = (AcwTimeUsage)BitConverter.ToInt32(dbValue, 0);
            
            // A non-default usage wins and the stored ticks are ignored; only the default usage
            // falls through to the ticks. For example, usage 0 with 10,000,000 ticks reads back as
            // a one-second span. A default-usage span with no value was written with 0 ticks, so
            // it reads back as a zero-length TimeSpan.
            if (timeUsage != default(AcwTimeUsage))
                return new AcwTimeSpan(timeUsage);

            return new AcwTimeSpan(TimeSpan.FromTicks(BitConverter.ToInt64(dbValue, 4)));
        }

        /// <inheritdoc />
        public override byte[] ConvertToDatabase(AcwTimeSpan nativeValue)
        {
            byte[] buffer = new byte[12];
            using (MemoryStream ms = new MemoryStream(buffer))
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write((int) nativeValue.TimeType);
                if (nativeValue.HasValue)
                    bw.Write(nativeValue.TimeValue.Ticks);
                else
                    bw.Write((long) 0);
            }
            return buffer;
        }
    }
}
