/*
 * Enum extensions: a description lookup handed to StringEnum, and splitting a flags value into its
 * members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.General.Utilities
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            return StringEnum.GetDescription(value);
        }

        public static IEnumerable<TEnum> SplitMaskToFlags<TEnum>(this TEnum value) where TEnum : struct, Enum, IConvertible
        {
            Func<int, bool> powerOf2 = n => n > 0 && (n & (n - 1)) == 0;
            var mask = Convert.ToInt32(value);

            // Lazily yields the declared power-of-two members set in the mask, so mask 6 over
            // members 1, 2 and 4 yields 2 and 4.
            return Enum.GetValues(typeof(TEnum)).Cast<int>().Where(powerOf2).Where(flag => (mask & flag) != 0).Cast<TEnum>();
        }
    }
}
