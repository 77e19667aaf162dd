/*
 * Flattens a map from integer keys to integer lists into a blob of 32-bit integers: the entry
 * count, then for each entry its key, the list length and the list items. Both directions copy raw
 * bytes with Buffer.BlockCopy.
 */
using System;
using System.Collections.Generic;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class FixtureMappingsConverter : DbTypeConverter<byte[], Dictionary<int, List<int>>>
#pragma warning restore CS1591
    {

        /// <inheritdoc />
        public override Dictionary<int, List<int>> ConvertFromDatabase(byte[] value)
        {
            int[] data = new int[value.Length / 4];
            // A byte length not divisible by four leaves more bytes than the int array can hold,
            // which makes BlockCopy throw.
            Buffer.BlockCopy(value, 0, data, 0, value.Length);

            List<int> ints = new List<int>(data);

            if (ints.Count == 0)
                return new Dictionary<int, List<int>>();

            // The leading count only sets the dictionary's capacity. The loop below is bounded by
            // the data length, not by that count.
            Dictionary<int, List<int>> dictionary = new Dictionary<int, List<int>>(ints[0]);

            // The index is advanced inside the body past the count and each item, so the for
            // increment lands on the next key. For example, ints 1, 7, 2, 10, 11 give key 7 mapped
            // to [10, 11]. A list length running past the data throws, and so does a repeated key.
            for (int iOuter = 1; iOuter < ints.Count; iOuter++)
            {
                int key = ints[iOuter];
                int count = ints[++iOuter];

                List<int> ids = new List<int>(count);

                for (int iInner = 0; iInner < count; iInner++)
                {
                    ids.Add(ints[++iOuter]);
                }

                dictionary.Add(key, ids);
            }

            return dictionary;
        }

        /// <inheritdoc />
        public override byte[] ConvertToDatabase(Dictionary<int, List<int>> nativeValue)
        {
            List<int> data = new List<int>();

            data.Add(nativeValue.Count);
            foreach (var kv in nativeValue)
            {
                data.Add(kv.Key);
                data.Add(kv.Value.Count);

                foreach (var id in kv.Value)
                {
                    data.Add(id);
                }
            }

            // Four bytes per integer; for example, one key with two ids makes five integers and a
            // 20-byte buffer.
            byte[] buffer = new byte[data.Count * 4];

            Buffer.BlockCopy(data.ToArray(), 0, buffer, 0, buffer.Length);

            return buffer;
        }
    }
}
