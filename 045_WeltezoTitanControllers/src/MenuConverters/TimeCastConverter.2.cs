/*
 * Turns menu input into an AcwTimeSpan. AcwTimeSpan values pass through, ints and floats are taken
 * as seconds, and strings go through AcwTimeSpan.TryParse.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class TimeCastConverter : MenuPropertyConverter<AcwTimeSpan>
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is AcwTimeSpan)
            {
                return value;
            }
            if (value is int)
            {
                int? i = value as int?;
                if (!i.HasValue)
                {
                    return null;
                }
                // Example: 3 becomes AcwTimeSpan.FromSeconds(3), and 1.5f becomes 1.5 seconds.
                return AcwTimeSpan.FromSeconds(i.Value);
            }
            if (value is float)
            {
                float? f = value as float?;
                if (!f.HasValue)
                {
                    return null;
                }
                return AcwTimeSpan.FromSeconds(f.Value);
            }
            AcwTimeSpan retVal;
            // Unlike the numeric converters, text that fails to parse does not throw. It reaches
            // the last line and comes back unchanged, as does any other type, doubles included.
            if (value is string && AcwTimeSpan.TryParse(value, out retVal))
            {
                return retVal;
            }
            return value;
        }
    }
}
