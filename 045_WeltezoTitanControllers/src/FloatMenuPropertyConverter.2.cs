using System;
using System.Collections.Generic;
using System.Globalization;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// A class that extends the MenuPropertyConverter for converting Float values into Strings and vice-versa.
    /// </summary>
    public class FloatMenuPropertyConverter : MenuPropertyConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FloatMenuPropertyConverter"/> class.
        /// </summary>
        public FloatMenuPropertyConverter()
        {
            // The dictionary starts empty so that lookups never meet a null Aliases.
            Aliases = new Dictionary<object, string>();
        }

        /// <summary>
        /// Gets or sets the units appended to the displayed value.
        /// </summary>
        public string Units { get; set; }

        /// <summary>
        /// A float returned when the input is empty.
        /// </summary>
        public Single ClearValue { get; set; }

        /// <summary>
        /// A dictionary of values to the strings displayed in their place.
        /// </summary>
        public Dictionary<object, string> Aliases { get; set; }

        /// <summary>
        /// Converts a Float value into a String value.
        /// </summary>
        /// <param name="value">A <see cref="Single"/> value.</param>
        /// <param name="targetParameter">The target parameter.</param>
        /// <param name="parameter">Not used.</param>
        /// <returns>A <see cref="String"/> containing the value.</returns>
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            string alias;
            // Aliases are checked before targetParameter is validated, so an aliased value
            // converts even without a parent.
            if (value != null && Aliases.TryGetValue(value, out alias))
            {
                return alias;
            }

            if (targetParameter == null)
            {
                throw new ArgumentNullException("targetParameter");
            }

            // The parent must be a MenuProperty<float>, otherwise this cast throws.
            var property = (MenuProperty<float>)targetParameter.Parent;
            string format = property.FormatString;
            object defaultValue = property.DefaultValue;
            float number = value != null ? (float)value : 0f;

            //percentage formats are shown scaled by 100
            if (!string.IsNullOrEmpty(format) && format.Contains("%"))
            {
                number *= 100f;
                // This rounds to the format's precision after scaling. For example, 0.12345 with
                // two decimals shows as 12.35.
                number = (float)Math.Round(number, FormatedMenuPropertyConverter.GetPrecision(format));
            }

            if (value != null)
            {
                return string.Concat(number.ToString(CultureInfo.InvariantCulture), Units);
            }

            return string.Concat(defaultValue, Units);
        }

        /// <summary>
        /// Converts a String value into a Float value.
        /// </summary>
        /// <param name="value">A <see cref="String"/> containing a float constant.</param>
        /// <param name="targetParameter">The target parameter.</param>
        /// <param name="parameter">Not used.</param>
        /// <returns>The converted value, or the current value if the input exceeds the maximum.</returns>
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // Null input throws here, because ToString is called on it.
            if (string.IsNullOrEmpty(value.ToString()))
            {
                //It's empty, so we set it to the ClearValue.
                return ClearValue;
            }

            // A lone "." is taken as 0, so partial input does not fail to parse.
            if (string.Equals(value.ToString(), "."))
            {
                return 0f;
            }

            if (Aliases.ContainsValue(value.ToString()))
            {
                foreach (var pair in Aliases)
                {
                    if (pair.Value == (string)value)
                    {
                        // The alias key is returned as stored and is not checked against MaxValue.
                        return pair.Key;
                    }
                }
            }

            var property = (MenuProperty<float>)targetParameter.Parent;
            string format = property.FormatString;
            float current = property.Value;
            float number = float.Parse(value.ToString(), CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(format) && format.Contains("%"))
            {
                // Percent input is rounded, then divided by 100. For example, "25" gives 0.25.
                number = (float)(Math.Round(number, FormatedMenuPropertyConverter.GetPrecision(format)) / 100d);
            }

            // A value above the maximum is rejected by keeping the current value. There is no
            // check against a minimum.
            if (number > property.MaxValue)
            {
                return current;
            }

            return number;
        }
    }
}
