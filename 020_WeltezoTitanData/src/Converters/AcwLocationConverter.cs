/*
 * Stores an AcwLocation in a byte-array column. Reading wraps the bytes in a stream and lets
 * AcwLocation.Read parse them. Writing fills a buffer sized by the location's BinaryWriteSize
 * through its own Write method.
 */
using System.IO;
using Weltezo.Acw;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{

    /// <summary>
    /// Converts from an <see cref="AcwLocation"/> to a <see cref="System.Byte"/> array.
    /// </summary>
#pragma warning disable CS1591
    public class AcwLocationConverter : DbTypeConverter<byte[], AcwLocation>
#pragma warning restore CS1591
    {
        #region IDbTypeConverter Overrides

        /// <inheritdoc />
        public override AcwLocation ConvertFromDatabase(byte[] dbValue)
        {
            using (MemoryStream ms = new MemoryStream(dbValue))
            using (BinaryReader br = new BinaryReader(ms))
            {
                return AcwLocation.Read(br);
            }
        }

        /// <inheritdoc />
        public override byte[] ConvertToDatabase(AcwLocation nativeValue)
        {
            // The MemoryStream over this array cannot grow, so Write must emit no more than
            // BinaryWriteSize bytes or the write throws; any bytes it leaves unwritten stay zero.
            byte[] buffer = new byte[nativeValue.BinaryWriteSize];
            using (MemoryStream ms = new MemoryStream(buffer))
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                nativeValue.Write(bw);
            }

            return buffer;
        }

        #endregion IDbTypeConverter Overrides
    }
}
