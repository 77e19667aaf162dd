using System;
using System.Collections.Generic;
using System.Globalization;

using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// A class that extends the MenuPropertyConverter for converting LinkValue values into Strings and vice-versa.
    /// <remarks>Empty input on conversion back sets the value to the clear value.</remarks>
    /// </summary>
    class LinkValueConverter : MenuPropertyConverter
    {
        /// <summary>
        /// An Float reflecting the ACW concept of ClearValue
        /// </summary>
        public Single ClearValue { get; set; }

        /// <summary>
        /// A dictionary of object keys to values that are representative of a string key value pair.
        /// </summary>
        /// <value>The aliases.</value>
        public Dictionary<object, string> Aliases { get; set; }

        /// <summary>
        /// Sets whether the converter should parse the value adding appropriate link units and suffixes.
        /// </summary>
        /// <value><c>true</c> if [use units]; otherwise, <c>false</c>.</value>
        public Boolean UseUnits { get; set; }

        /// <summary>
        /// Converts a LinkValue value into a String Value.
        /// </summary>
        /// <param name="value">A <see cref="LinkValue"/> value</param>
        /// <param name="targetParameter">The target parameter.</param>
        /// <param name="parameter">Not used.</param>
        /// <returns>
        /// A <see cref="String"/> containing the value.
        /// </returns>
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            /*We only care about whether we have a disabled value, a time based link or a percentage based link.*/

            var linkValue = (LinkValue)value;

            // A disabled link shows "Disabled" whatever its offset and aliases are.
            if ( linkValue.Disabled )
            {
                //The link is disabled, so simply return the disabled string and be done with it.
                return "Disabled";
            }

            var suffix = string.Empty;

            //check to see if we need to put the unit of output on the thing.
            if ( this.UseUnits )
            {
                // Value types other than Percentage and Time get no suffix.
                switch ( linkValue.ValueType )
                {
                    case AcwLinkOffsetType.Percentage:
                        suffix = "%";
                        break;
                    case AcwLinkOffsetType.Time:
                        suffix = "s";
                        break;
                }
            }

            //check for the value if it is an alias and return the alias if found
            String alias;
            // The lookup uses the boxed offset as the key, so an alias matches only if the key
            // compares equal to it.
            if (Aliases.TryGetValue(linkValue.Offset, out alias))
                return alias;

            float val = linkValue.Offset;
            // Percentages are stored as a fraction. For example, 0.25 is shown as "25%".
            if(linkValue.ValueType == AcwLinkOffsetType.Percentage)
                val *= 100f;

            return val.ToString(CultureInfo.InvariantCulture) + suffix;            
        }

        /// <summary>
        /// Converts a String value into a LinkValue value.
        /// </summary>
        /// <param name="value">String value.</param>
        /// <param name="targetParameter">The target parameter.</param>
        /// <param name="parameter">Not used.</param>
        /// <returns>
        /// An object representing the object being converted, which has had the specified property modified.
        /// </returns>
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            /*We only care about whether we have a disabled value, a time based link or a percentage based link.*/

            var floatValue = 0f;

            // Null input throws here, because ToString is called on it.
            if ( string.IsNullOrEmpty( value.ToString() )) 
            {
                //It's empty, so we set it to the ClearValue.
                floatValue = ClearValue;
            }
            //check if contains a ".", meaning the decimal is already at 0%
            else if (string.Equals(value.ToString(), ".")) {
                //set to 0%
                floatValue = 0f;
            }
            else 
            {
                // When several keys share the typed alias, the last one enumerated wins.
                var aliased = false;

                //its a standard float and can be plugged
                if (Aliases.ContainsValue(value.ToString()))
                {
                    foreach (var pair in Aliases)
                    {
                        if (pair.Value == (String)value)
                        {
                            // An alias key must be a boxed Single, otherwise this cast throws.
                            floatValue = (Single) pair.Key;
                            aliased = true;
                        }
                    }
                }

                // Single.Parse throws a FormatException on text that is not numeric.
                if (!aliased)
                    floatValue = Single.Parse((string)value, CultureInfo.InvariantCulture);
            }


            if ((targetParameter.Parent.Value is ObservableLinkValue ))
            {
                // This reverses the display scaling. For example, typing "25" stores 0.25 for a
                // percentage link.
                if(((ObservableLinkValue)targetParameter.Parent.Value).ValueType == AcwLinkOffsetType.Percentage)
                    floatValue = floatValue/(float)100f;
                ((ObservableLinkValue)targetParameter.Parent.Value).Offset = floatValue;
                return targetParameter.Parent.Value;                
            }

            // With no observable parent, the result is a new Time link, and the value is not
            // divided by 100.
            return new ObservableLinkValue(AcwLinkOffsetType.Time, floatValue);
              

            
        }
    }
}
