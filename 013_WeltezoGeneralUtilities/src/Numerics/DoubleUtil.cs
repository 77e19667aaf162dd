using System;

namespace Weltezo.General.Utilities
{
    /// <summary>
    /// Compares doubles allowing for rounding: values that differ by less than a millionth of a
    /// millionth of their size (or of 1, near zero) count as equal.
    /// </summary>
    public static class DoubleUtil
    {
        private const double Tolerance = 1e-12;

        public static bool AreClose(double value1, double value2)
        {
            return value1 == value2 || Math.Abs(value1 - value2) <= Tolerance * Math.Max(1d, Math.Max(Math.Abs(value1), Math.Abs(value2)));
        }

        public static bool IsZero(double value)
        {
            return AreClose(value, 0d);
        }
    }
}
