/*
 * Packs a DmxAssignment into twelve bytes: Universe, Address and Output as 32-bit integers at
 * offsets 0, 4 and 8.
 */
using System;
using System.IO;
using Weltezo.Acw;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class DmxAssignmentConverter : DbTypeConverter<byte[], DmxAssignment>
#pragma warning restore CS1591
    {
        #region IDbTypeConverter Overrides

        /// <inheritdoc />
        public override DmxAssignment ConvertFromDatabase(byte[] dbValue)
        {
            // Universe and Address are passed to the constructor in write order. Output is not a
            // constructor argument here and is assigned afterwards. Its integer is cast to
            // ControlOutputSink unchecked, and fewer than twelve bytes makes BitConverter throw.
            DmxAssignment assignment = new DmxAssignment(BitConverter.ToInt32(dbValue, 0), BitConverter.ToInt32(dbValue, 4));
            assignment.Output = (ControlOutputSink)BitConverter.ToInt32(dbValue, 8);
            return assignment;
        }

        /// <inheritdoc />
        public override byte[] ConvertToDatabase(DmxAssignment nativeValue)
        {
            byte[] buffer = new byte[12];
            using (MemoryStream ms = new MemoryStream(buffer))
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write(nativeValue.Universe);
                bw.Write(nativeValue.Address);
                bw.Write((int)nativeValue.Output);
            }

            return buffer;
        }

        #endregion IDbTypeConverter Overrides
    }
}
