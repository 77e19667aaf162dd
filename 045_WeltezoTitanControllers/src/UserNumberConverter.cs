/*
 * Turns user numbers into display text with ToString and parses text back with
 * AcwUserNumber.TryParse. A failed parse throws instead of returning a fallback value.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers
{
    public class UserNumberConverter : MenuPropertyConverter
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value.ToString();
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            AcwUserNumber userNumber;
            // The value is cast to string first, so ConvertBack needs string input.
            if (!AcwUserNumber.TryParse((string)value, out userNumber, false))
            {
                throw new ObvolinExpertPanelException("Failed to parse string to usernumber");
            }
            return userNumber;
        }
    }
}
