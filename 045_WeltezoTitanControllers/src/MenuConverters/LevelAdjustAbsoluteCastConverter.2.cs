/*
 * Turns menu input into an absolute LevelAdjust. Existing LevelAdjust values pass through, and
 * ints and floats become LevelAdjust.Absolute of that number. Strings are parsed as
 * invariant-culture floats first, and any other type, doubles included, is returned unchanged.
 */
using System;

using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Menus.Maths;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class LevelAdjustAbsoluteCastConverter : MenuPropertyConverter<LevelAdjust>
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
                return LevelAdjust.Absolute(i.Value);
            }
            else if (value is float)
            {
                float? f = value as float?;
                if (!f.HasValue)
                {
                    return null;
                }
                return LevelAdjust.Absolute(f.Value);
            }
            else if (value is string)
            {
                // Example: "0.5" becomes LevelAdjust.Absolute(0.5f) on any locale, and text that
                // is not a number throws FormatException.
                return LevelAdjust.Absolute(float.Parse(value as string, System.Globalization.CultureInfo.InvariantCulture));
            }
            return value;
        }
    }
}
