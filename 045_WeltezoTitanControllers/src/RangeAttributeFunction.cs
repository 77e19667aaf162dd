namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Globalization;
    using Weltezo.Acw.Titan;
    using Weltezo.Menus;

    /// <summary>
    /// An range attribute function - used for things like pan, tilt, strobe rate.
    /// </summary>
    public class RangeAttributeFunction : AttributeFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RangeAttributeFunction"/> class.
        /// </summary>
        public RangeAttributeFunction()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeAttributeFunction"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information</param>
        public RangeAttributeFunction(MenuProperty<double> propertyInfo)
        {
            // The setter skips an unchanged value, so passing null leaves the function
            // uninitialised and unsubscribed.
            PropertyInfo = propertyInfo;
        }

        private MenuProperty<double> propertyInfo;

        private float rangeValue;

        /// <summary>
        /// Gets or sets the property info (if it's set live), which sets off the 'update'
        /// </summary>
        /// <value>
        /// The property info.
        /// </value>
        public MenuProperty<double> PropertyInfo
        {
            get
            {
                return propertyInfo;
            }

            private set
            {
                if (propertyInfo != value)
                {
                    // The old property is unsubscribed first, so only one menu property updates
                    // RangeValue at a time.
                    if (propertyInfo != null)
                    {
                        propertyInfo.ValueChanged -= propertyInfo_ValueChanged;
                    }

                    propertyInfo = value;

                    if (propertyInfo != null)
                    {
                        propertyInfo.ValueChanged += propertyInfo_ValueChanged;
                    }

                    // Initialise reads the new property's members, so a non-null property is
                    // needed here.
                    Initialise(propertyInfo);
                }
            }
        }

        /// <summary>
        /// Handles the ValueChanged event of the propertyInfo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void propertyInfo_ValueChanged(object sender, EventArgs e)
        {
            // The double is narrowed to float, so very precise menu values lose digits.
            RangeValue = Convert.ToSingle(PropertyInfo.Value);
        }

        /// <summary>
        /// Initialises the specified property information.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        protected void Initialise(MenuProperty<double> propertyInfo)
        {
            AttributeId = propertyInfo.Id;
            Name = propertyInfo.DisplayName;
            DisplayFormat = propertyInfo.FormatString;
            // Minimum and maximum are copied once. Later changes to the menu property's limits are
            // not picked up, only changes to its value.
            MinValue = Convert.ToSingle(propertyInfo.MinValue);
            MaxValue = Convert.ToSingle(propertyInfo.MaxValue);

            // RangeValue is set last, so listeners raised by it see the final name, format and
            // limits.
            RangeValue = Convert.ToSingle(propertyInfo.Value);
        }

        /// <summary>
        /// Gets the caption from the function.
        /// </summary>
        /// <param name="wide">Should this be a wide (ie on a button fascia) or narrow (ie status screens / plots)</param>
        /// <returns>
        /// The caption built up from the range and the display format.
        /// </returns>
        public override string GetCaption(bool wide)
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(DisplayFormat))
            {
                // DisplayFormat is used as a .NET numeric format, formatted in the current
                // culture. For example, "0%" with 0.5 gives "50%".
                result = string.Format("{0:" + DisplayFormat + "}", RangeValue);
            }
            else
            {
                // Without a format, invariant culture keeps the decimal point as "." whatever the
                // desk's locale.
                result = RangeValue.ToString(CultureInfo.InvariantCulture);
            }

            if (wide)
            {
                return result.Replace("\n", " ");
            }

            return result;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a range.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has a range; otherwise, <c>false</c>.
        /// </value>
        public override bool HasRange => true;

        /// <summary>
        /// Gets or sets the range value (between 0 and 1).
        /// </summary>
        /// <value>
        /// The range.
        /// </value>
        public float RangeValue
        {
            get
            {
                return rangeValue;
            }

            set
            {
                // Comparison is exact. Only a different float raises ValueChanged.
                if (rangeValue != value)
                {
                    rangeValue = value;
                    RaiseValueChanged();
                }
            }
        }

        private float minValue;

        /// <summary>
        /// Gets or sets the minimum raw attribute value
        /// </summary>
        public float MinValue
        {
            get
            {
                return minValue;
            }

            set
            {
                minValue = value;
            }
        }

        /// <summary>
        /// With the default MinValue of 0, an unconfigured function has a 0 to 1 range, matching
        /// the scaled RangeValue.
        /// </summary>
        private float maxValue = 1f;

        /// <summary>
        /// Gets or sets the maximum raw attribute value
        /// </summary>
        public float MaxValue
        {
            get
            {
                return maxValue;
            }

            set
            {
                maxValue = value;
            }
        }
    }
}
