/*
 * Serialises a DirectionInfo to a byte array with its Write method and rebuilds it with
 * DirectionInfo.Read. An empty array maps to null.
 */
using System.IO;
using Weltezo.Data.DbProperties;
using Weltezo.Titan.PixelMapper.Info.Direction;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class DirectionTypeConverter : DbTypeConverter<byte[], DirectionInfo>
#pragma warning restore CS1591
    {
        #region DbTypeConverter<byte[],DirectionInfo> Overrides        

        /// <inheritdoc />
        public override DirectionInfo ConvertFromDatabase(byte[] value)
        {
            DirectionInfo action = null;

            // An empty array yields null instead of a DirectionInfo, so callers must handle a null
            // result.
            if (value.Length > 0)
            {
                using (MemoryStream stream = new MemoryStream(value))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    action = DirectionInfo.Read(reader);
                }
            }

            return action;
        }

        /// <inheritdoc />
        public override byte[] ConvertToDatabase(DirectionInfo nativeValue)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // The stream is created without a buffer, so it grows to fit whatever Write
                    // emits; nativeValue must not be null.
                    nativeValue.Write(writer);
                }

                // ToArray is allowed on the MemoryStream closed by the writer's disposal, and it
                // returns exactly the bytes written.
                return stream.ToArray();
            }
        }

        #endregion DbTypeConverter<byte[],DirectionInfo> Overrides
    }
}
