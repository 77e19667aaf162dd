/*
 * Packs an AcwMaster into eight bytes: its Type as a 32-bit integer at offset 0 and its Index at
 * offset 4. Both directions read and write the same two fields in the same order.
 */
using System;
using System.IO;
using Weltezo.Acw.Titan;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class AcwMasterConverter : DbTypeConverter<byte[], AcwMaster>
#pragma warning restore CS1591
    {
        #region IDbTypeConverter Overrides

        /// <inheritdoc />
        public override AcwMaster ConvertFromDatabase(byte[] dbValue)
        {
            // An array shorter than eight bytes makes BitConverter throw. The Type integer is cast
            // to AcwMasterType as it stands, with no check that it names a defined member.
            return new AcwMaster((AcwMasterType)BitConverter.ToInt32(dbValue, 0), BitConverter.ToInt32(dbValue, 4));
        }

        /// <inheritdoc />
        public override byte[] ConvertToDatabase(AcwMaster nativeValue)
        {
            byte[] buffer = new byte[8];
            using (MemoryStream ms = new MemoryStream(buffer))
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write((int)nativeValue.Type);
                bw.Write(nativeValue.Index);
            }

            return buffer;
        }

        #endregion IDbTypeConverter Overrides
    }
}
