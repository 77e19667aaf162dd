/*
 * Shows a LinkValue offset as text, as "Disabled" for disabled links, or as alias text, and writes
 * an edited offset back. Percentage offsets are stored as fractions and shown multiplied by 100,
 * and with UseUnits a "%" or "s" suffix is added. On the way back, an ObservableLinkValue already
 * in the parent property is changed in place, and any other value is replaced by a new value in
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor.Playbacks;

namespace Weltezo.Titan.Controllers
{
    internal class LinkValueConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        public float ClearValue { get; set; }
        public Dictionary<object, string> Aliases { get; set; }
        public bool UseUnits { get; set; }

        public override object Convert(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            var element = (LinkValue)value;
            if (element.Disabled){
                return "Disabled";
            }
            string unit = string.Empty;
            if (UseUnits) {
                switch (element.ValueType) {
                    // Other offset types get no suffix.
                    case (AcwLinkOffsetType.Percentage):
                        unit = "%";
                        break;
                    case (AcwLinkOffsetType.Seconds):
                        unit = "s";
                        break;
                }
            }
            string alias;
            // The alias lookup is keyed by the offset number, as ConvertBack reads the keys.
            if (Aliases.TryGetValue(element.Offset, out alias)) {
                return alias;
            }
            float offsetValue = element.Offset;
            if (element.ValueType == AcwLinkOffsetType.Percentage) {
                // Example: a stored 0.25 shows as "25%" when UseUnits is set.
                offsetValue *= 100;
            }
            return offsetValue.ToString(CultureInfo.InvariantCulture) + unit;
        }

        public override object ConvertBack(object value, Weltezo.Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            float convertedValue = 0f;
            // Empty text gives ClearValue and "." gives 0. Both still go through the percentage
            // division below.
            if (string.IsNullOrEmpty(value.ToString())) {
                convertedValue = ClearValue;
            } else if (object.Equals(value.ToString(), ".")) {
                convertedValue = 0f;
            }
            else {
                if (Aliases.ContainsValue(value.ToString())) {
                    // The loop does not stop at the first match, so when alias text is repeated,
                    // the last matching key enumerated is used.
                    foreach (KeyValuePair<object, string> alias in Aliases) {
                        if (alias.Value == (string)value) {
                            convertedValue = (float)alias.Key;
                        }
                    }
                } else {
                    convertedValue = float.Parse(((string)value), CultureInfo.InvariantCulture);
                }
            }

            if (targetParameter.Parent.Value is ObservableLinkValue) {
                if (((ObservableLinkValue)targetParameter.Parent.Value).ValueType == AcwLinkOffsetType.Percentage) {
                    // Example: typing "25" on a percentage link stores 0.25.
                    convertedValue = convertedValue/100.0f;
                }
                ((ObservableLinkValue)targetParameter.Parent.Value).Offset = convertedValue;
                return targetParameter.Parent.Value;
            } else {
                // The new value is always in seconds, so no division by 100 is applied.
                return new ObservableLinkValue(AcwLinkOffsetType.Seconds, convertedValue);
            }
        }
    }
}
