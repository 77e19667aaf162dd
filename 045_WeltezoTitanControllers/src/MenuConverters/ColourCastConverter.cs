/*
 * Converts menu values back into AcwColour: colours pass through, strings go through
 * AcwColour.Parse, and int or uint values go to the matching AcwColour constructor. Convert, and
 * any other input, return the value unchanged.
 */
using Weltezo.Acw;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class ColourCastConverter : MenuPropertyConverter<AcwColour>
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is AcwColour)  return value;

            if(value is string) return AcwColour.Parse((string)value);

            if(value is int) return new AcwColour((int) value);
            
            if(value is uint) return new AcwColour((uint) value);

            return value;
        }
    }
}
