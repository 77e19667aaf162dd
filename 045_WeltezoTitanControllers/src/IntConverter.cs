/*
 * Shows an integer as invariant text plus Units, with Aliases for special values, and parses
 * edited text back. ZeroBase is on after construction, so a stored 0 shows as "1" and a typed "1"
 * is stored as 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Weltezo.Titan.Controllers
{
    public class IntConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public IntConverter()
        {
            Aliases = new Dictionary<object, string>();
            ZeroBase = true;
        }

        public bool ZeroBase { get; set; }
        public string Units { get; set; }
        public int ClearValue { get; set; }
        public Dictionary<object, string> Aliases { get; set; }

        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            string alias;
            // Aliases are matched against the raw stored value before any ZeroBase shift, so their
            // keys must be stored values.
            if (Aliases.TryGetValue(value, out alias)) {
                return alias;
            }
            int output = System.Convert.ToInt32(value);
            if (ZeroBase) {
                output++;
            }
            return output.ToString(CultureInfo.InvariantCulture) + Units;
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            if (!(value is string)) {
                throw new ArgumentException("This converter only supports string values.");
            }

            if (string.IsNullOrEmpty((string)value)) {
                // Empty text returns ClearValue as it is, with no ZeroBase shift.
                return ClearValue;
            }
            if (ZeroBase) {
                return int.Parse(((string)value), CultureInfo.InvariantCulture) - 1;
            }
            return int.Parse(((string)value), CultureInfo.InvariantCulture);
        }
    }
}
