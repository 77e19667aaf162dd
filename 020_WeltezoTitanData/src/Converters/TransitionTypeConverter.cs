/*
 * Serialises a KeyFrameTransitionInfo to a byte array through its Write method and rebuilds it
 * with KeyFrameTransitionInfo.Read. An empty array maps to null.
 */
using System.IO;
using Weltezo.Data.DbProperties;
using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class TransitionTypeConverter : DbTypeConverter<byte[], KeyFrameTransitionInfo>
#pragma warning restore CS1591
    {
        #region DbTypeConverter<byte[],KeyFrameTransitionInfo> Overrides        

        /// <inheritdoc />
        public override KeyFrameTransitionInfo ConvertFromDatabase(byte[] value)
        {
            KeyFrameTransitionInfo action = null;

            // An empty array yields null rather than a transition, so callers must handle a null
            // result.
            if (value.Length > 0)
            {
                using (MemoryStream stream = new MemoryStream(value))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    action = KeyFrameTransitionInfo.Read(reader);
                }
            }

            return action;
        }

        /// <inheritdoc />
        public override byte[] ConvertToDatabase(KeyFrameTransitionInfo nativeValue)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // The stream is created empty and grows to fit whatever Write emits;
                    // nativeValue must not be null.
                    nativeValue.Write(writer);
                }

                // Disposing the writer closes the MemoryStream, but ToArray still works on it and
                // returns exactly the bytes written.
                return stream.ToArray();
            }
        }

        #endregion DbTypeConverter<byte[],KeyFrameTransitionInfo> Overrides
    }
}
