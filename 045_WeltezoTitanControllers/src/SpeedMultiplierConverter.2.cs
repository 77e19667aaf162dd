/*
 * Shows a stored speed number as either a multiplier or a divisor, and maps edited numbers back to
 * the stored form. The value currently stored decides how the typed number is read.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
	/// Converts the speed multiplier number into a multiplying or dividing value,
	/// optionally formatted with a '×' or '/' prefix.
	/// </summary>
    class SpeedMultiplierConverter : MenuPropertyConverter
    {
        public bool ShowPrefix
        {
            get;
            set;
        }

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // Values of 1 or more, and 0, show as multipliers, while values between 0 and 1 and
            // negative values show as the divisor 1/|arg|. For example, 2 gives "× 2", 0.25 gives
            // "/ 4", 0.3 gives "/ 3.33" and -1 gives "/ 1".
            double arg = (double)value;

            if (ShowPrefix)
            {
                if (arg >= 1 || arg == 0)
                {
                    return string.Format("× {0:0.##}", arg);
                }
                
                if (arg < 0)
                {
                    arg *= -1;
                }

                return string.Format("/ {0:0.##}", 1.0 / arg);
            }
            
            if (arg >= 1 || arg == 0)
            {
                return Math.Round(arg, 2);
            }
            
            if (arg < 0)
            {
                arg *= -1;
            }
            
            return Math.Round(1.0 / arg, 2);
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            double argTo = (double)value; // from the textbox
            double argFrom = (double)targetParameter.Parent.Value; // current visible value
            
            // In multiplier mode a typed number below 1, other than 0, is inverted, so typing 0.5
            // stores 2.
            if (argFrom >= 1)
            {
                if (argTo >= 1 || argTo == 0)
                {
                    return argTo;
                }
                else
                {
                    return 1.0 / argTo;
                }
            }
            else if (argFrom == 0)
            {
                return argTo;
            }
            else
            {
                // In divisor mode a typed 4 stores 0.25, which shows as "/ 4". A typed 1 stores
                // -1, which still shows as "/ 1" and keeps the next edit in this branch, whereas a
                // stored 1.0 would switch to multiplier mode.
                if (argTo > 1)
                {
                    return 1.0 / argTo;
                }
                else if (argTo == 1)
                {
                    return -1.0;
                }
                else
                {
                    return argTo;
                }
            }
        }
    }
}
