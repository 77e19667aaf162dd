/*
 * Shows only the one-based universe of a DMX assignment, or "Parked", and writes an edited
 * universe number into the parent property's ObservableDmxAssignment in place.
 */
using System;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    public class DmxUniverseConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            DmxAssignment address = (DmxAssignment)value;
            if (address.Universe < 0 || address.Address < 0)
            {
                return "Parked";
            }
            else
            {
                return string.Format("{0}", (address.Universe + 1));
            }
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            ObservableDmxAssignment target = (ObservableDmxAssignment)targetParameter.Parent.Value;
            int universe;
            if (int.TryParse((string)value, out universe))
            {
                target.Universe = universe - 1;
                // A negative address would still display as "Parked", so it is moved to the first
                // address. Example: typing "3" on a parked assignment gives Universe 2 and Address
                // 0.
                if (target.Address < 0)
                {
                    target.Address = 0;
                }
            }
            return targetParameter.Parent.Value;
        }
    }
}
