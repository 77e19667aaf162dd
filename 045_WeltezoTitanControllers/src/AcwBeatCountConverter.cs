/*
 * Turns a beat count, given as a raw double or as an AcwBeatCount, into menu text, and turns
 * edited text or a double back into the double form the count is stored in. Doubles of zero or
 * less stand for AcwBeatCountSource values, not counts.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public class AcwBeatCountConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            AcwBeatCount beatCount;

            // deal with PaletteBeatCountSource enum (-2 & -1)
            if (value is double) {
                var doubleValue = (double)value;
                if (doubleValue <= 0) {
                    // Example: -1 becomes (AcwBeatCountSource)(-1). Only positive doubles are
                    // built as real beat counts.
                    beatCount = new AcwBeatCount((AcwBeatCountSource)doubleValue);
                } else {
                    beatCount = new AcwBeatCount(doubleValue);
                }
            } else {
                beatCount = (AcwBeatCount)value;
            }

            // Non-custom counts show the type's own text, and custom ones show only the number.
            if (!beatCount.IsCustom) {
                return beatCount.ToString();
            } else {
                return beatCount.Count.ToString();
            }
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            AcwBeatCount beatCount = new AcwBeatCount();

            if (value is string) {
                AcwBeatCount.TryParse((string)value, out beatCount);
                return beatCount.Count;
            } else {
                // Non-string input must already be a boxed double, or the unboxing cast throws
                // InvalidCastException.
                return (double)value;
            }
        }
    }
}
