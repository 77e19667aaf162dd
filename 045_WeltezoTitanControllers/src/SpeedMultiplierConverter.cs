/*
 * Displays a speed multiplier as a factor or a divisor and maps edits back. Values of 1 or more,
 * and 0, show as themselves. Values below 1 show as their reciprocal, with negatives first made
 * positive, so 0.5 and -0.5 both show as "/ 2". Without ShowPrefix, a number rounded to two
 * decimals is returned instead of text.
 */
using System;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    class SpeedMultiplierConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public bool ShowPrefix { get; set; }

        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            double var = (double)value;
            
            if (ShowPrefix) {
                if (var >= 1 || var == 0) {
                    return string.Format("× {0:0.##}", var);
                } else if (var < 0) {
                    var *= -1;
                }
                return string.Format("/ {0:0.##}", (1 / var));
            }

            if (var >= 1 || var == 0) {
                return Math.Round(var, 2);
            } else if (var < 0) {
                var *= -1;
            }
            return Math.Round((1 / var), 2);
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            double newInput = (double)value;
            double oldStateValue = (double)targetParameter.Parent.Value;

            // The current value decides how input is read. In the multiplier range, input below 1
            // other than 0 is taken as its reciprocal, so 0.5 is stored as 2.
            if (oldStateValue >= 1 ) {
                if (newInput >= 1 || newInput == 0) {
                    return newInput;
                } else {
                    return (1 / newInput);
                }
            } else if ( oldStateValue != 0) {
                // In the divisor range, typing 4 means divide by 4 and is stored as 0.25, and
                // typing 1 is stored as -1.
                if (newInput > 1) {
                    return 1 / newInput;
                } else if (newInput == 1) {
                    return -1d;
                } else {
                    return newInput;
                }
            }
            return newInput;
        }
    }
}
