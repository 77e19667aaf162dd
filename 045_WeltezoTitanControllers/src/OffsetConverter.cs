/*
 * Rounds a float offset to Precision decimals for display with Units appended, and parses edited
 * text back after stripping "%". By default Precision is 2 and Units is empty.
 */
using System;
using System.Globalization;

namespace Weltezo.Titan.Controllers
{
    public class OffsetConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public string Units { get; set; }
        public int Precision { get; set; }

        public OffsetConverter()
        {
            Units = string.Empty;
            Precision = 2;
        }

        public OffsetConverter(string units, int precision) : this()
        {
            this.Units = units;
            this.Precision = precision;
        }

        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            float? floatValue = value as float?;
            const string zeroString = "0%";

            // Null values, non-float values, zero, and values that round to zero all show as "0%",
            // whatever Units holds.
            if (!floatValue.HasValue || floatValue == 0f) {
                return zeroString;
            }
            try {
                // Example: 0.125 at Precision 2 gives 0.13, rounding away from zero. A Precision
                // outside 0 to 15 makes Math.Round throw, and the catch turns that into "0%".
                float rounded = (float)Math.Round(floatValue.Value, Precision, MidpointRounding.AwayFromZero);

                return (rounded == 0) ? zeroString : (rounded.ToString(CultureInfo.InvariantCulture) + Units);
            } catch { return zeroString; }
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            string inputString = value as string;
            if (inputString == null) {
                throw new ArgumentException("This converter only supports string values.");
            }
            // Percent signs are removed from both ends, so "12%" parses as 12, with no division by
            // 100.
            inputString = inputString.Trim('%');

            if (string.IsNullOrEmpty(inputString) || object.Equals(value, ".")) {
                return 0f;
            }
            return float.Parse(inputString, CultureInfo.InvariantCulture);
        }
    }
}
