/*
 * Caches an enum type's member names keyed by int value, filled once per TEnum by the static
 * constructor, and formats values from that cache. ToString takes the flags path when the type has
 * FlagsAttribute and the single-value path otherwise; the single-value path throws for any value
 * absent from the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.General.Utilities
{
    public static class Enum<TEnum>
        where TEnum : struct, IConvertible
    {
        private static Dictionary<int, string> stringMap;
        private static bool flags;

        static Enum()
        {
            stringMap = new Dictionary<int, string>();
            flags = false;

            var t = typeof(TEnum);

            // A non-enum TEnum makes this static constructor throw, so the first use of Enum<T>
            // with that type fails with a TypeInitializationException.
            if (!t.IsEnum)
            {
                throw new ArgumentException("Generic Enum type works only with enums");
            }

            flags = t.GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0;

            // I think there's not much sense to deliberately get names
            // _even if not needed_, but it also serves as additional error
            // checking that our generic version is correct
            string[] names = Enum.GetNames(t);

            foreach (TEnum @enum in Enum.GetValues(t))
            {
                var key = @enum.ToInt32(null);

                // Members sharing one int value are stored once, and a later entry replaces the
                // earlier name.
                stringMap[key] = @enum.ToString();
            }
        }

        public static string ToString(TEnum value)
        {
            return flags ? ToStringFlags(value.ToInt32(null)) : ToStringSingle(value.ToInt32(null));
        }

        private static string ToStringFlags(int value)
        {
            if (stringMap.TryGetValue(value, out string s))
            {
                return s;
            }

            List<string> stringList = new List<string>();
            // A value with no member of its own is joined from the single-bit members it contains.
            // For example, with A=1, B=2 and C=4, the value 5 gives "A, C". Key 0 passes the
            // power-of-two test but never passes (value & key) > 0.
            foreach (KeyValuePair<int, string> kv in
                stringMap.Where(kv => kv.Key == (kv.Key & -kv.Key))) // power of two check per
                                                                     // http://stackoverflow.com/q/600293
            {
                int key = kv.Key;
                if ((value & key) > 0)
                {
                    stringList.Add(ToStringSingle(key));
                }
            }
            return string.Join(", ", stringList);
        }

        private static string ToStringSingle(int value)
        {
            if (!stringMap.TryGetValue(value, out var s))
            {
                string msg = string.Format(
                    "Whilst converting {0} to string the enum value {1} could not be found. Conversion would result in fallback to slow ToString().",
                    typeof(TEnum).Name, value.ToString());
                throw new InvalidOperationException(msg);
            }
            return s;
        }

        public static TEnum Parse(string value)
        {
            return (TEnum)Enum.Parse(typeof(TEnum), value);
        }
    }
}
