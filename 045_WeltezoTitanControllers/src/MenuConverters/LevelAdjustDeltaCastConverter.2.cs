/*
 * Turns menu input into a relative LevelAdjust built with LevelAdjust.Delta and a second argument
 * of true. LevelAdjust values pass through, and ints and floats are used as the delta. Strings are
 * parsed as invariant-culture floats, and other types, doubles included, are returned unchanged.
 */
using System;

using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Menus.Maths;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class LevelAdjustDeltaCastConverter : MenuPropertyConverter<LevelAdjust>
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }
        
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is LevelAdjust)
            {
                return value;
            }
            else if (value is int)
            {
                int? i = value as int?;
                if (!i.HasValue)
                {
                    return null;
                }
                return LevelAdjust.Delta(i.Value, true);
            }
            else if (value is float)
            {
                float? f = value as float?;
                if (!f.HasValue)
                {
                    return null;
                }
                return LevelAdjust.Delta(f.Value, true);
            }
            else if (value is string)
            {
                // Example: "-0.1" becomes Delta(-0.1f, true), and non-numeric text throws
                // FormatException.
                return LevelAdjust.Delta(float.Parse(value as string, System.Globalization.CultureInfo.InvariantCulture), true);
            }
            return value;
        }
    }
}
