/*
 * Maps AcwUserNumber to a blob column through the untyped IDbTypeConverter interface. DBNull
 * stands for AcwUserNumber.Empty in both directions. Non-empty numbers go through AcwUserNumber's
 * own Read and Write on a memory stream.
 */
using System.IO;
using Weltezo.Acw.Titan;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
    /// <summary>
    /// A <see cref="IDbTypeConverter"/> which converts a <see cref="AcwUserNumber"/>
    /// to/from a database representation.
    /// </summary>
    public class AcwUserNumberTypeConverter : IDbTypeConverter
    {
        /// <inheritdoc />
        public object ConvertFromDatabase(object dbValue)
        {
            if (dbValue == System.DBNull.Value)
                return AcwUserNumber.Empty;

            // Any non-DBNull value must be a byte array; another type makes this cast throw
            // InvalidCastException.
            return ConvertFromDatabase((byte[])dbValue);
        }

        /// <inheritdoc />
        public object ConvertToDatabase(object nativeValue)
        {
            AcwUserNumber value = (AcwUserNumber)nativeValue;

            if (value == AcwUserNumber.Empty)
                return System.DBNull.Value;

            return ConvertToDatabase(value);
        }

        protected AcwUserNumber ConvertFromDatabase(byte[] dbValue)
        {
            using (MemoryStream ms = new MemoryStream(dbValue))
            using (BinaryReader br = new BinaryReader(ms))
            {
                return AcwUserNumber.Read(br);
            }
        }

        protected byte[] ConvertToDatabase(AcwUserNumber nativeValue)
        {
            // A stream over an existing 12-byte array starts with Length 12 and cannot grow.
            // ToArray therefore always returns twelve bytes, zero-padded if Write wrote fewer, and
            // a Write of more than twelve throws.
            using (MemoryStream ms = new MemoryStream(new byte[12]))
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    nativeValue.Write(bw);
                }

                // ToArray is still permitted after disposing the BinaryWriter has closed the
                // stream.
                return ms.ToArray();
            }
        }

        /// <inheritdoc />
        public virtual string DbType
        {
            get { return "blob"; }
        }
    }
}
