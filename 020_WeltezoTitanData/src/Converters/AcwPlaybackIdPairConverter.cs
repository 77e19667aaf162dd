/*
 * Packs an AcwPlaybackIdPair into eight bytes, with PlaybackId at offset 0 and CueId at offset 4,
 * and rebuilds the pair from those two 32-bit integers.
 */
using System;
using System.IO;
using Weltezo.Acw.Titan;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class AcwPlaybackIdPairConverter : DbTypeConverter<byte[], AcwPlaybackIdPair>
#pragma warning restore CS1591
    {
        #region IDbTypeConverter Overrides

        /// <inheritdoc />
        public override AcwPlaybackIdPair ConvertFromDatabase(byte[] dbValue)
        {
            // The two integers go to the constructor in the order they were written, PlaybackId
            // first, then CueId. An array shorter than eight bytes throws.
            return new AcwPlaybackIdPair(BitConverter.ToInt32(dbValue, 0), BitConverter.ToInt32(dbValue, 4));
        }

        /// <inheritdoc />
        public override byte[] ConvertToDatabase(AcwPlaybackIdPair nativeValue)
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

        #endregion IDbTypeConverter Overrides
    }
}
