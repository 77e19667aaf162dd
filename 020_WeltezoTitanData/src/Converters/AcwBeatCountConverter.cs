using System;
using System.Linq;
using Weltezo.Data.DbProperties;
using Weltezo.Acw.Titan;
using System.IO;

namespace Weltezo.Titan.Data.Converters
{
    /// <summary>
    /// Stores a beat count as a fixed 8-byte blob.
    /// </summary>
    public class AcwBeatCountConverter : DbTypeConverter<byte[], AcwBeatCount>
    {
        /// <summary>
        /// Convert from the database native byte[] value to an AcwBeatCount.
        /// </summary>
        /// <param name="dbValue">The database value to convert.</param>
        /// <returns>The converted value.</returns>
        public override AcwBeatCount ConvertFromDatabase(byte[] dbValue)
        {
            return AcwBeatCount.Read(dbValue);
        }

        /// <summary>
        /// Convert to the database native byte[] from the given value.
        /// </summary>
        /// <param name="nativeValue">The native value to convert.</param>
        /// <returns>The converted value.</returns>
        public override byte[] ConvertToDatabase(AcwBeatCount nativeValue)
        {
            // The buffer is fixed at 8 bytes; a MemoryStream built on it cannot grow, so Write
            // throws if it writes more than 8 bytes, and any unused bytes stay zero.
            byte[] bytes = new byte[8];

            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    nativeValue.Write(writer);
                }
            }

            // The array is returned directly, since a MemoryStream built on it writes straight
            // into it.
            return bytes;
        }
    }
}
