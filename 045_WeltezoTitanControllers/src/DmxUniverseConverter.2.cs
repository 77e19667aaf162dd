using System;
using Core.Logging;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    ///   A class that extends the MenuPropertyConverter for converting DMX Universe Numbers into Strings and vice-versa.
    /// </summary>
    public class DmxUniverseConverter : MenuPropertyConverter
    {
        /// <summary>
        ///   Converts a DMX Universe Number into a String Value.
        /// </summary>
        /// <param name = "value">A <see cref = "DmxAssignment" /> representing a DMX universe and address.</param>
        /// <param name = "targetParameter"></param>
        /// <param name = "parameter">Not used.</param>
        /// <returns>A <see cref = "String" /> containing a DMX universe number.</returns>
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // The value must be a DmxAssignment; any other type throws InvalidCastException.
            var assignment = ((DmxAssignment)value);
            // A negative universe or a negative address means the fixture is parked, and then no
            // number is shown.
            if (assignment.Universe < 0 || assignment.Address < 0)
            {
                return "Parked";
            }

            // The universe is stored zero-based and shown one-based. For example, a stored 0 is
            // shown as "1".
            return string.Format("{0}", assignment.Universe + 1);
        }

        /// <summary>
        ///   Converts a String value into a DMX Universe Number.
        /// </summary>
        /// <param name = "value">A <see cref = "String" /> containing a DMX universe number.</param>
        /// <param name = "targetParameter"></param>
        /// <param name = "parameter">Not used.</param>
        /// <returns>An object representing the object being converted, which has had the specified property modified.</returns>
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // The edit is applied in place to the parent's ObservableDmxAssignment, and that same
            // object is returned.
            var assignment = ((ObservableDmxAssignment)targetParameter.Parent.Value);

            int universe;
            // Text that does not parse leaves the universe unchanged. Input of "0" stores -1,
            // which is then shown as parked.
            if (int.TryParse((string) value, out universe))
            {
                assignment.Universe = universe - 1;
            }

            return targetParameter.Parent.Value;
        }
    }
}
