/*
 * Stores a dictionary of fixture locations keyed by Id as one blob of their binary records laid
 * end to end. Reading parses records until the stream is exhausted and keys each one by its own
 * Id, so the dictionary keys themselves are never stored.
 */
using System.Collections.Generic;
using System.IO;
using Weltezo.Acw;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class CueFixtureLocationsTypeConverter : DbTypeConverter<byte[], Dictionary<int, AcwFixtureLocation>>
#pragma warning restore CS1591
    {

        /// <inheritdoc />
        public override Dictionary<int, AcwFixtureLocation> ConvertFromDatabase(byte[] value)
        {
            Dictionary<int, AcwFixtureLocation> dictionary = new Dictionary<int, AcwFixtureLocation>(value.Length);
            if (value.Length > 0)
            {
                using (MemoryStream stream = new MemoryStream(value))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // The length check above keeps this do-while from reading an empty array.
                    // Otherwise records are read until Position reaches Length: a trailing partial
                    // record makes Read throw, and a repeated Id makes Add throw.
                    do
                    {
                        AcwFixtureLocation location = AcwFixtureLocation.Read(reader);

                        dictionary.Add(location.Id, location);
                    }
                    while (reader.BaseStream.Position != reader.BaseStream.Length);
                }
            }

            return dictionary;
        }

        /// <inheritdoc />
        public override byte[] ConvertToDatabase(Dictionary<int, AcwFixtureLocation> nativeValue)
        {
            // Each entry gets exactly BinaryWriteSize bytes in a stream that cannot grow, so every
            // record written through AcwLocation.Write must fit that size. Records are written in
            // the dictionary's enumeration order.
            byte[] buffer = new byte[AcwFixtureLocation.BinaryWriteSize * nativeValue.Count];

            using (MemoryStream stream = new MemoryStream(buffer))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                foreach (var kv in nativeValue)
                {
                    ((AcwLocation)kv.Value).Write(writer);
                }
            }

            return buffer;
        }
    }
}
