/*
 * Shows a float menu property as invariant-culture text plus Units, scaled by 100 when the
 * property's format string contains "%", and parses edited text back into a float. Both directions
 * check the Aliases table first. The parent of targetParameter must be a MenuProperty for display,
 * and a MenuProperty<float> for editing, because its MaxValue caps the input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public class FloatMenuPropertyConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public FloatMenuPropertyConverter()
        {
            Aliases = new Dictionary<object, string>();
        }

        public string Units { get; set; }
        public float ClearValue { get; set; }
        public Dictionary<object, string> Aliases { get; set; }

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            string alias;
            if (value != null && Aliases.TryGetValue(value, out alias)) {
                return alias;
            }

            if (targetParameter == null) {
                throw new ArgumentNullException("targetParameter");
            }

            var formatString = ((MenuProperty)targetParameter.Parent).FormatString;
            var defaultValue = targetParameter.Parent.DefaultValue;
            // A null value with no alias is shown below using the property's default value
            // instead.
            float floatValue = value != null ? (float)value : 0f;

            if (!string.IsNullOrEmpty(formatString) && formatString.Contains("%")) {
                floatValue *= 100.0f;
                // Example: 0.1234 with format "0.0%" becomes 12.34, which rounds to one decimal as
                // 12.3.
                floatValue = (float)Math.Round(floatValue, FormatedMenuPropertyConverter.GetPrecision(formatString));
            }

            if (value != null) {
                return floatValue.ToString(CultureInfo.InvariantCulture) + Units;
            } else {
                // Units is appended here too. If Units is null, string concatenation treats it as
                // empty.
                return (defaultValue != null ? defaultValue.ToString() : null) + Units;
            }
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (string.IsNullOrEmpty(value.ToString())) {
                return ClearValue;
            }
            // If the property is '.' then always reset to 0
            if (object.Equals(value.ToString(), ".")) {
                return 0f;
            }
            if (Aliases.ContainsValue(value.ToString())) {
                foreach (KeyValuePair<object, string> alias in Aliases) {
                    if (alias.Value == (string)value) {
                        return alias.Key;
                    }
                }
            }

            var formatString = ((MenuProperty)targetParameter.Parent).FormatString;
            
            // The old value is read before parsing, so input above MaxValue keeps the property's
            // old value.
            var oldValue = (float)targetParameter.Parent.Value;
            float floatValue = float.Parse(value.ToString(), CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(formatString) && formatString.Contains("%")) {
                // Example: "12.3" with format "0.0%" becomes 0.123.
                floatValue = (float)(Math.Round(floatValue, FormatedMenuPropertyConverter.GetPrecision(formatString)) / 100.0);
            }

            var maxValue = ((MenuProperty<float>)targetParameter.Parent).MaxValue;
            // Only the upper bound is checked here.
            return floatValue > maxValue ? oldValue : (object)floatValue;
        }
    }
}
