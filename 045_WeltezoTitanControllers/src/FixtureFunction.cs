namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.General.Utilities;
    using Weltezo.Titan.Controllers.Info;

    /// <summary>
    /// A value which can be set for a fixture.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A <see cref="FixtureFunction" /> is a value that may be set for a fixture, as part of a command, or be part of a cue. For example, 'intensity'
    /// is a function, and would be a value between 0 and 100% (0 to 255) as a range.
    /// </para>
    /// <para>
    /// In the case of moving fixtures, and should there be colour changer fixtures, the underlying actual DMX values are in some way obfuscated from
    /// the viewer. In this case the value should be kept as a percentage range and 'converted' to an actual DMX value when the output wants to be played.
    /// </para>
    /// <para>
    /// So rather than confuse the console / operator has to why a colour PLOT doesn't show certain values, the function should be handled as a range between 0
    /// and 100% with labels at certain points (for these values, for this gel, the plot should say its gel X).
    /// </para>
    /// </remarks>
    public class FixtureFunction : RangeAttributeFunction
    {
        /// <summary>
        /// -1 is the value before any swatch is assigned. SetValues replaces it with the fixture's
        /// swatch id.
        /// </summary>
        private int swatchId = -1;

        private bool inverted;

        private float precision;

        private bool hasRange;

        private AcwRangeValue range;

        private SwatchStateInfo swatchInfo;

        private string defaultName = string.Empty;

        private int defaultSwatch;

        private string defaultDisplayFormat = string.Empty;

        private AcwSwatchState swatchState = AcwSwatchState.Inactive;

        /// <summary>
        /// Initializes a new instance of the <see cref="FixtureFunction"/> class.
        /// </summary>
        public FixtureFunction()
        {
        }

        #region Overrides of AttributeFunction

        /// <summary>
        /// Gets or sets the name of the function.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name
        {
            get => base.Name;

            // A null name is stored as empty. Any other name is passed through RemoveWhitespace
            // first. A reverted or overridden legend goes through the same step, so it comes out
            // the same way.
            set => base.Name = value == null ? string.Empty : value.RemoveWhitespace();
        }

        #endregion

        /// <summary>
        /// Gets the caption for the value, always asking the <see cref="Range"/>
        /// </summary>
        /// <param name="wide">Should the caption be wide (ie, on the buttons) or narrow (ie, status screen (takes newlines))</param>
        /// <returns>The caption built up from the range and the display format.</returns>
        public override string GetCaption(bool wide)
        {
            if (HasRange)
            {
                // A display value of -1 means no value has been set, so the caption shows the
                // minimum instead.
                float valueToUse = Range.DisplayValue == -1 ? MinValue : Range.DisplayValue;

                // DisplayFormat already starts with the name and a newline (see the DisplayFormat
                // setter). So the narrow caption is two lines and the wide one is a single line.
                string result = CFormatString.SPrintfUltraLight(DisplayFormat, new object[] { valueToUse });

                if (wide)
                {
                    return result.Replace("\n", " ");
                }

                return result;
            }

            return Name;
        }


        /// <summary>
        /// Gets the scaled caption for the value, always asking the <see cref="Range"/> for the scaled value as a percentage
        /// </summary>
        /// <param name="wide">Should the caption be wide (ie, on the buttons) or narrow (ie, status screen (takes newlines))</param>
        /// <returns>The caption built up from the range and the display format.</returns>
        public string GetScaledCaption(bool wide)
        {
            if (HasRange)
            {
                // The scaled value is a fraction, so it is multiplied by 100 for display. For
                // example, 0.5 with Name "Iris" gives "Iris\n50.0%", or "Iris 50.0%" when wide.
                float value = Range.HasScaledValue ? Range.ScaledValue * 100 : 0;

                string result = CFormatString.SPrintfUltraLight(Name + "\n%.1f%%", new object[] { value });
                if (wide)
                {
                    return result.Replace("\n", " ");
                }

                return result;
            }

            return Name;
        }

        /// <summary>
        /// Gets the value as a string, empty when there is no range.
        /// </summary>
        /// <value>
        /// The value as string.
        /// </value>
        public override string ValueAsString
        {
            get
            {
                if (Range == null || !HasRange)
                {
                    return string.Empty;
                }

                return GetCaption(false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a range.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a range; otherwise, <c>false</c>.
        /// </value>
        public override bool HasRange
        {
            get { return hasRange; }

            set { hasRange = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has reached the end of its range.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is end of range; otherwise, <c>false</c>.
        /// </returns>
        public bool EndOfRange()
        {
            // A function with no range counts as being at both ends at once. This means step
            // commands stop straight away on it.
            return !HasRange || RangeValue >= 1f;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is at the start of its range.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is start of range; otherwise, <c>false</c>.
        /// </returns>
        public bool StartOfRange()
        {
            // RangeValue is treated as 0 to 1 here. Values at or below 0 count as the start.
            return !HasRange || RangeValue <= 0f;
        }

        /// <summary>
        /// Gets or sets the range.
        /// </summary>
        /// <value>
        /// The range.
        /// </value>
        public AcwRangeValue Range
        {
            get
            {
                if (range == null)
                {
                    // The range is created only once, from the MinValue, MaxValue and Inverted set
                    // at that moment. Later changes to those properties do not reach a range that
                    // already exists. Assigning through the setter also brings RangeValue into
                    // step with the new range.
                    Range = new AcwRangeValue(0.0f, MinValue, MaxValue, Inverted) { ScaledValue = 0f };
                }

                return range;
            }

            set
            {
                // Assigning the same range object again does nothing. RangeValue is resynced only
                // when the reference changes.
                if (range != value)
                {
                    range = value;
                    // RangeValue raises ValueChanged only when the scaled value actually differs.
                    RangeValue = range.ScaledValue;
                }
            }
        }

        /// <summary>
        /// Gets or sets the display format. Safeguarded against legend data coming through with no % formatting.
        /// </summary>
        /// <value>
        /// The display format.
        /// </value>
        public override string DisplayFormat
        {
            get => base.DisplayFormat;

            // Any text before the first single % is replaced by the current Name and a newline.
            // For example, with Name "Zoom", "Zoom %.1f deg" becomes "Zoom\n%.1f deg". A format
            // with no % is kept whole after the name. Name must therefore be set before this
            // property, and a null value makes Regex.Replace throw.
            set
            {
                ////FB31871

                base.DisplayFormat = $"{Name}\n{Regex.Replace(value, @"^([^%]|%%)*%", "%")}";
            }
        }

        /// <summary>
        /// Gets or sets the swatch id the function passes back from the fixture.
        /// </summary>
        /// <value>
        /// The swatch id.
        /// </value>
        public int SwatchId
        {
            get
            {
                return swatchId;
            }

            set
            {
                swatchId = value;
            }
        }

        /// <summary>
        /// Gets or sets the swatch information that should be used if the function is simulated.
        /// </summary>
        /// <value>
        /// The swatch information.
        /// </value>
        public SwatchStateInfo SwatchInfo
        {
            get
            {
                return swatchInfo;
            }

            set
            {
                if (swatchInfo != value)
                {
                    swatchInfo = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is inverted (or fit for future requirements).
        /// </summary>
        /// <value>
        ///   <c>true</c> if inverted; otherwise, <c>false</c>.
        /// </value>
        public bool Inverted
        {
            get
            {
                return inverted;
            }

            set
            {
                inverted = value;
            }
        }

        /// <summary>
        /// Gets or sets the precision.
        /// </summary>
        /// <value>
        /// The precision.
        /// </value>
        public float Precision
        {
            get
            {
                return precision;
            }

            set
            {
                precision = value;
            }
        }

        /// <summary>
        /// Initialises the 'Range based' function from the fixture's functionInformation.
        /// </summary>
        /// <param name="functionInformation">The function information.</param>
        internal void SetValues(FixtureControlFunctionInformation functionInformation)
        {
            Id = functionInformation.Id;
            // Name is assigned before DisplayFormat because the DisplayFormat setter builds its
            // prefix from the current Name.
            Name = functionInformation.Name;
            MaxValue = functionInformation.MaxValue;
            // MinValue, MaxValue and Inverted must be in place before Range is first read, because
            // the range is built from them lazily.
            MinValue = functionInformation.MinValue;
            HasRange = functionInformation.HasRange;
            Inverted = functionInformation.Invert;
            Precision = functionInformation.Precision;
            DisplayFormat = functionInformation.DisplayFormat;
            SwatchId = functionInformation.SwatchId;

            // The raw values from the fixture are kept so RevertToDefaultLegending can reapply
            // them through the same setters.
            defaultName = functionInformation.Name;
            defaultSwatch = functionInformation.SwatchId;
            defaultDisplayFormat = functionInformation.DisplayFormat;
        }

        /// <summary>
        /// Gets or sets the state of the swatch.
        /// This drives if its a direct callout or colour lookup (colours overrulded direct colour callout)
        /// </summary>
        /// <remarks>
        /// The second part to this is less of an issue and could be combined back into the swatch id, but if direct callouts and lookups are to be used on the same function
        /// then the lookups will take precendence and unhelpful results will appear. That's down to the fixture than the legends.
        /// </remarks>
        /// <value>
        /// The state of the swatch.
        /// </value>
        public AcwSwatchState SwatchState
        {
            get
            {
                return swatchState;
            }

            set
            {
                swatchState = value;
            }
        }

        /// <summary>
        /// Sets the specified override values
        /// </summary>
        /// <param name="overrideValues">The override values to inject</param>
        public void OverrideDefaultLegnding(AcwFixtureControlFunctionLookupValue overrideValues)
        {
            // The legend is set before DisplayFormat so the restored format carries the new legend
            // as its prefix.
            Name = overrideValues.Legend;
            SwatchId = overrideValues.SwatchId;
            SwatchState = overrideValues.SwatchState;

            ////FB31871: the display format is reset to the default on an override - it's not sent by the fixture.
            DisplayFormat = defaultDisplayFormat;

            // Raised once, after every legend field is updated, because none of these setters
            // raise the event themselves.
            RaiseValueChanged();
        }

        /// <summary>
        /// Sets legend information back to the default as at fixture load
        /// </summary>
        public void RevertToDefaultLegending()
        {
            Name = defaultName;
            SwatchId = defaultSwatch;
            // After a revert the swatch state is None, not the Inactive value a new instance
            // starts with.
            SwatchState = AcwSwatchState.NoSwatch;
            DisplayFormat = defaultDisplayFormat;

            RaiseValueChanged();
        }

        /// <summary>
        /// Gets a control value for the function set with the actual range value.
        /// </summary>
        /// <returns>A <see cref="ControlValue"/> which contains the range, display format.</returns>
        public ControlValue GetControlValue()
        {
            // Uses Range, so this call creates the default range if none exists yet.
            return new ControlValue(Id, Range);
        }

        /// <summary>
        /// Gets a control value for the function set with the actual display value.
        /// </summary>
        /// <returns>A <see cref="ControlValue"/> which contains the set display format.</returns>
        public ControlValue GetControlValueFromDisplay(float displayValue)
        {
            return new ControlValue(Id, displayValue, MinValue, MaxValue, Inverted);
        }

        /// <summary>
        /// Gets a control value for the function set with the scaled value.
        /// </summary>
        /// <returns>A <see cref="ControlValue"/> which contains the set display format.</returns>
        public ControlValue GetControlValueFromScaled(float scaledValue)
        {
            // Builds the control value with the display value 0, then overwrites its scaled value.
            // The id, limits and inversion stay the same as those of the function.
            ControlValue controlValue = GetControlValueFromDisplay(0);
            controlValue.RangeValue.ScaledValue = scaledValue;

            return controlValue;
        }

        /// <summary>
        /// Reports what type the function is this instance is.
        /// </summary>
        /// <returns>Answers an enumeration of the type</returns>
        public override FixtureFunctionTypes GetFunctionType()
        {
            if (HasRange)
            {
                // Only the exact limits 0 and 100 count as a percentage. For example, a 0 to 255
                // range is reported as Value.
                if (MinValue == 0 && MaxValue == 100)
                {
                    return FixtureFunctionTypes.Percentage;
                }

                return FixtureFunctionTypes.Value;
            }

            return FixtureFunctionTypes.Fixed;
        }
    }
}
