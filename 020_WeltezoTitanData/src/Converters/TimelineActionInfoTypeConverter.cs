/*
 * Serialises a TimelineActionInfo to a byte array through its Write method and rebuilds it with
 * TimelineActionInfo.Read. An empty array stands for no action.
 */
using System.IO;
using Weltezo.Acw.Titan.Timeline;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class TimelineActionInfoTypeConverter : DbTypeConverter<byte[], TimelineActionInfo>
#pragma warning restore CS1591
    {
        #region DbTypeConverter<byte[],TimelineActionInfo> Overrides        

        /// <inheritdoc />
        public override TimelineActionInfo ConvertFromDatabase(byte[] value)
        {
            TimelineActionInfo action = null;

            // An empty array returns null rather than an action, so callers must be ready for a
            // null result.
            if (value.Length > 0)
            {
                using (MemoryStream stream = new MemoryStream(value))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    action = TimelineActionInfo.Read(reader);
                }
            }

            return action;
        }

        /// <inheritdoc />
        public override byte[] ConvertToDatabase(TimelineActionInfo nativeValue)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // The stream has no fixed buffer and grows to fit whatever Write emits;
                    // nativeValue must not be null.
                    nativeValue.Write(writer);
                }

                // ToArray is valid on the MemoryStream even after the writer's disposal closed it,
                // and it returns only the bytes written.
                return stream.ToArray();
            }
        }

        #endregion DbTypeConverter<byte[],TimelineActionInfo> Overrides
    }
}
