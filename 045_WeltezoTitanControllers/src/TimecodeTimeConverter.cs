using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Display is left to the menu property; only typed input is turned into a TimecodeTime.
    /// </summary>
    public class TimecodeTimeConverter : MenuPropertyConverter<TimecodeTime>
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // if the value passed in is null, we'd better let the MenuProperty do its own formatting
            return null;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
             // if we were passed a TimecodeTime, just return it
            if (value is TimecodeTime) {
                return value;
            }

            // otherwise, try to parse what we got into a TimecodeTime
            TimecodeTime result;
            // parseException is never read; a failed parse just falls through to null.
            System.Exception parseException;
            if (value is string && Weltezo.Acw.Titan.TimecodeTime.TryParse(value as string, out result, out parseException)) {
                return result;
            }

            // if we can't understand the input, just let the MenuProperty do its default conversion
            return null;
        }
    }
}
