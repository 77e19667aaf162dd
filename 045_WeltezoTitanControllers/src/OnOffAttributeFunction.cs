namespace Weltezo.Titan.Controllers
{
    using System;
    using Weltezo.Acw.Titan;
    using Weltezo.Menus;

    /// <summary>
    /// An onoff attribute - used for things like 'knocked out'
    /// </summary>
    public class OnOffAttributeFunction : AttributeFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OnOffAttributeFunction"/> class.
        /// </summary>
        public OnOffAttributeFunction()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OnOffAttributeFunction"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information from a MenuProperty.</param>
        public OnOffAttributeFunction(MenuProperty<bool> propertyInfo)
        {
            // The setter skips a value that has not changed. So passing null leaves the instance
            // uninitialised with no subscription.
            PropertyInfo = propertyInfo;
        }

        #region Static Fields

        /// <summary>
        /// An scurrilous hack to get %9.1f to work properly in the context of SPrintfUltraLight
        /// </summary>
        /// <remarks>
        /// This allows us to use the string formatting stuff to treat the string as a string
        /// rather than a numeric property (which really only makes sense once)
        /// </remarks>
        public static IFormatProvider ImprovedFormatter = new MenuCaption.ImprovedStringFormatProvider();

        #endregion
        private MenuProperty<bool> propertyInfo;

        private bool state;

        /// <summary>
        /// Gets or sets the property info (if it's set live), which sets off the 'update'
        /// </summary>
        /// <value>
        /// The property info.
        /// </value>
        public MenuProperty<bool> PropertyInfo
        {
            get
            {
                return propertyInfo;
            }

            private set
            {
                if (propertyInfo != value)
                {
                    // The old property is unsubscribed before the new one is hooked up, so only
                    // one menu property drives State at a time.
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
            // State raises ValueChanged only when the value actually flips.
            State = PropertyInfo.Value;
        }

        /// <summary>
        /// Initialises the specified property information.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        protected void Initialise(MenuProperty<bool> propertyInfo)
        {
            AttributeId = propertyInfo.Id;
            Name = propertyInfo.DisplayName;
            DisplayFormat = propertyInfo.FormatString;

            // State is set last, so the name and format are already in place when listeners react
            // to it.
            State = propertyInfo.Value;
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
                // The format is applied twice. The trimmed output of the first pass is itself used
                // as a format string, so any braces that pass produces are filled with State by
                // the second pass.
                result = string.Format(ImprovedFormatter, string.Format(ImprovedFormatter, DisplayFormat, State).Trim(), State);
            }
            else
            {
                // With no format, the caption is the bool text, "True" or "False".
                result = State.ToString();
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
        public override bool HasRange => false;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is on or off
        /// </summary>
        /// <value>
        ///   <c>true</c> if on; otherwise, <c>false</c>.
        /// </value>
        public bool State
        {
            get
            {
                return state;
            }

            set
            {
                // Assigning the current value again raises nothing.
                if (state != value)
                {
                    state = value;
                    RaiseValueChanged();
                }
            }
        }
    }
}
