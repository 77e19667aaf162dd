using System;
using System.Globalization;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// A class that extends the MenuPropertyConverter for converting Speed values into Strings and vice-versa.
    /// <remarks>Empty input on conversion back returns the clear value.</remarks>
    /// </summary>
    public class SpeedConverter : MenuPropertyConverter
    {
        /// <summary>
        /// The default is the first TempoUnitsSettings value until the property is set.
        /// </summary>
        private TempoUnitsSettings outputUnits;

        /// <summary>
        /// Gets or sets the output units for this converter.
        /// </summary>
        /// <value>The output units.</value>
        public TempoUnitsSettings OutputUnits
        {
            get
            {
                return outputUnits;
            }
            set
            {
                // Assigning the same value has no effect.
                if (outputUnits != value)
                {
                    outputUnits = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show units
        /// </summary>
        /// <value><c>true</c> if show units; otherwise, <c>false</c>.</value>
        public bool ShowUnits { get; set; }

        /// <summary>
        /// An float reflecting the ACW concept of ClearValue
        /// </summary>
        public Single ClearValue { get; set; }

        /// <summary>
        /// Converts a Float value into a String Value.
        /// </summary>
        /// <param name="value">A <see cref="Single"/> value.</param>
        /// <param name="targetParameter"></param>
        /// <param name="parameter">Not used.</param>
        /// <returns>
        /// A <see cref="String"/> containing the value.
        /// </returns>
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {            
            switch (OutputUnits)
            {
                case TempoUnitsSettings.BPM:
                    // BPM is shown rounded to a whole number. For example, 120.4 shows as "120".
                    return string.Format("{0:0}{1}", value, ShowUnits ? " BPM": string.Empty);
                case TempoUnitsSettings.Seconds:
                    // Seconds per beat are 60 divided by BPM. For example, 120 BPM shows as "0.50
                    // s". A value of 0 gives Infinity.
                    return string.Format("{0:F2}{1}", (60f / (Single)value), ShowUnits ? " s" : string.Empty);
                default:
                     // Any unit other than BPM or Seconds throws in both directions.
                     throw new ObvolinExpertPanelException("Unknown speed unit");
            }
        
        }

        /// <summary>
        /// Converts a String value into a Float value.
        /// </summary>
        /// <param name="value">A <see cref="String"/> containing a float constant.</param>
        /// <param name="targetParameter"></param>
        /// <param name="parameter">Not used.</param>
        /// <returns>
        /// An object representing the object being converted, which has had the specified property modified.
        /// </returns>
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // Only string input is accepted; anything else throws.
            if (!(value is string)) throw new ArgumentException("This converter only supports string values.");
            
            if(string.IsNullOrEmpty((string)value))
            {
                //It's empty, so we set it to the ClearValue.
                return ClearValue;                
            }
            switch (this.OutputUnits)
            {
                case TempoUnitsSettings.BPM:
                    // Parsing is culture invariant, so the text must use "." as its decimal
                    // separator.
                    return float.Parse((string)value, CultureInfo.InvariantCulture);
                case TempoUnitsSettings.Seconds:
                    // Seconds are converted back to BPM. For example, "0.5" gives 120. An input of
                    // "0" gives Infinity.
                    return (60f / float.Parse((string)value, CultureInfo.InvariantCulture));
                default:
                    throw new ObvolinExpertPanelException("Unknown speed unit");
            }

            
        }
    }
}
