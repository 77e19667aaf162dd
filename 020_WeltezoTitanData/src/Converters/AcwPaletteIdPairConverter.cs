/*
 * Packs an AcwPaletteIdPair into eight bytes, with PlaybackId at offset 0 and CueId at offset 4,
 * and rebuilds the pair from those two 32-bit integers.
 */
using System;
using System.IO;
using Weltezo.Acw.Titan;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class AcwPaletteIdPairConverter : DbTypeConverter<byte[], AcwPaletteIdPair>
#pragma warning restore CS1591
    {
        #region IDbTypeConverter Overrides

        /// <inheritdoc />
        public override AcwPaletteIdPair ConvertFromDatabase(byte[] dbValue)
        {
            // The constructor receives the integers in write order, PlaybackId then CueId. Fewer
            // than eight bytes makes BitConverter throw.
            return new AcwPaletteIdPair(BitConverter.ToInt32(dbValue, 0), BitConverter.ToInt32(dbValue, 4));
        }

        /// <inheritdoc />
        public override byte[] ConvertToDatabase(AcwPaletteIdPair nativeValue)
        {
            byte[] buffer = new byte[8];
            using (MemoryStream ms = new MemoryStream(buffer))
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write(nativeValue.PlaybackId);
                bw.Write(nativeValue.CueId);
            }

            return buffer;
        }

        #endregion
    }
}
