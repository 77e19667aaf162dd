/*
 * Shows an AcwRangeValue either as alias text from a lookup table or as a percentage with two
 * decimals, and parses edited text back into a range value. On the way back, empty text or "."
 * gives ClearValue, text equal to an alias gives that alias's key, and anything else is read as a
 * number. Both directions read the same Aliases table, which the constructor fills.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers;

namespace Weltezo.Titan.Controllers
{
    public class AcwRangeValueConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public string Units { get; set; }
        public AcwRangeValue ClearValue { get; set; }
        /// <summary>
        /// Maps specific range values to display text. Lookups depend on the equality that
        /// AcwRangeValue gives its keys.
        /// </summary>
        public Dictionary<AcwRangeValue, string> Aliases { get; set; }

        public AcwRangeValueConverter()
        {
            Units = String.Empty;
            ClearValue = new AcwRangeValue();
            Aliases = new Dictionary<AcwRangeValue, string>();
        }

        public AcwRangeValueConverter(string units, AcwRangeValue clearValue, KeyValuePair<AcwRangeValue, string>[] aliases) : this()
        {
            this.Units = units;
            this.ClearValue = clearValue;

            // If the array repeats a key, the later entry overwrites the earlier one.
            foreach (var alias in aliases) {
                Aliases[alias.Key] = alias.Value;
            }
        }

        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is AcwRangeValue) {
                AcwRangeValue range = value as AcwRangeValue;
                string alias;
                if(Aliases.TryGetValue(range, out alias)) {
                    return alias;
                }
                // Example: a DisplayValue of 12.5 gives "12.50%", always with "." as the decimal
                // point.
                return range.DisplayValue.ToString("0.00", CultureInfo.InvariantCulture) + "%";
            }
            // Null or any type other than AcwRangeValue shows as empty text.
            return String.Empty;
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            if (!(value is string)) {
                throw new ArgumentException("This converter only supports string values.");
            }

            if (string.IsNullOrEmpty((string)value)) {
                return ClearValue;
            }
            if (object.Equals(value, ".")) {
                return ClearValue;
            }
            // If two keys share one alias text, the key returned is the first one met while
            // enumerating the dictionary.
            if (Aliases.ContainsValue((string)value)) {
                foreach (KeyValuePair<AcwRangeValue, string> alias in Aliases) {
                    if (alias.Value == (string)value) {
                        return alias.Key;
                    }
                }
            }

            // A trailing "%" as added by Convert is removed first. Parsed with invariant culture,
            // so "." is the decimal point; text that is not a number throws FormatException.
            return new AcwRangeValue(float.Parse(((string)value).TrimEnd('%'), CultureInfo.InvariantCulture), 0, 100, false);
        }
    }
}
