/*
 * Converts AcwTimeSpan to and from display text for menus and for TypeConverter use. Convert shows
 * a marker through its alias when one is registered and otherwise renders the time as seconds or
 * in a clock layout according to DisplayMode; ConvertBack and ConvertFrom reverse this, mapping
 * alias text back to markers and parsing the rest. SetTimeCodeMode switches DisplayMode between
 * the seconds and clock families. Convert and ConvertBack take the same lock, so calls on a shared
 * instance such as Instance run one at a time. A second class turns a stored AcwTimeSpan and a
 * text parameter into a yes/no equality result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Weltezo.Menus.Converters;
using Weltezo.Menus;

namespace Weltezo.Acw.Titan
{
    public class AcwTimeSpanConverter : TypeConverter, IMenuPropertyConverter
    {
        /// <summary>
        /// The Input variants omit the "s" suffix that the plain variants may add.
        /// </summary>
        public enum DisplayFormat
        {
            Seconds,
            SecondsInput,
            HoursMinutesSeconds,
            HoursMinutesSecondsInput
        }

        public DisplayFormat DisplayMode { get; set; }

        /// <summary>
        /// Returned by ConvertBack for empty text; Global unless changed.
        /// </summary>
        public AcwTimeSpan DefaultTime { get; set; }

        private object lockObject = new object();

        /// <summary>
        /// Maps a usage to its display text; Convert looks up by usage, while ConvertBack searches
        /// by text and takes the first pair it finds.
        /// </summary>
        private Dictionary<AcwTimeUsage, string> Aliases
        {
            get;
            set;
        }

        /// <summary>A shared converter with the default display and aliases.</summary>
        public static readonly AcwTimeSpanConverter Instance = new AcwTimeSpanConverter();

        /// <summary>
        /// Starts in the clock layout without suffix and registers default aliases for eight
        /// usages, which are then shown by name rather than as a time.
        /// </summary>
        public AcwTimeSpanConverter()
        {
            this.DisplayMode = DisplayFormat.HoursMinutesSecondsInput;
            this.DefaultTime = AcwTimeSpan.Global;

            this.Aliases = new Dictionary<AcwTimeUsage, string>();
            Aliases[AcwTimeUsage.Uninitialised] = "Uninitialised";
            Aliases[AcwTimeUsage.Individual] = "Individual";
            Aliases[AcwTimeUsage.Disabled] = "Disabled";
            Aliases[AcwTimeUsage.NotUsed] = "NotUsed";
            Aliases[AcwTimeUsage.Global] = "Global";
            Aliases[AcwTimeUsage.AsIn] = "AsIn";
            Aliases[AcwTimeUsage.Off] = "Off";
            Aliases[AcwTimeUsage.On] = "On";
        }

        /// <summary>
        /// Adds or replaces aliases on top of the defaults, which cannot be removed this way; null
        /// keeps only the defaults.
        /// </summary>
        public AcwTimeSpanConverter(params KeyValuePair<AcwTimeUsage, string>[] aliases)
            : this()
        {
            if (aliases != null)
            {
                foreach (var pair in aliases)
                {
                    var key = pair.Key;
                    var value = pair.Value;

                    Aliases[key] = value;
                }
            }
        }

        private string id = string.Empty;
        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Main conversion function called by the USL for a value object.
        /// </summary>
        public virtual object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            lock (this.lockObject)
            {
                // Anything that is not a boxed AcwTimeSpan, including null, gives an empty string.
                AcwTimeSpan? time = value as AcwTimeSpan?;

                if (time != null)
                {
                    string val;

                    // An alias takes precedence, so a registered usage never reaches the
                    // formatting below.
                    if (Aliases.TryGetValue(time.Value.TimeType, out val))
                    {
                        return val;
                    }
                    else
                    {
                        // convert the time into a user presentable
                        string displayText = string.Empty;

                        // Example for 75.5 s: Seconds gives "75.5s", SecondsInput "75.5", and both
                        // clock modes "1:15.5"; a 45 s value in HoursMinutesSeconds gets "45s".
                        switch (this.DisplayMode)
                        {
                        case DisplayFormat.Seconds:
                            displayText = time.Value.ToString(true, "s");
                            break;
                        case DisplayFormat.SecondsInput:
                            displayText = time.Value.ToString(true, string.Empty);
                            break;
                        case DisplayFormat.HoursMinutesSeconds:
                            displayText = time.Value.TimeType == AcwTimeUsage.NotUsed ? "0" : time.ToString();
                            if (time.Value.TotalSeconds < 60)
                                displayText += "s";
                            break;
                        case DisplayFormat.HoursMinutesSecondsInput:
                            displayText = time.Value.TimeType == AcwTimeUsage.NotUsed ? "0" : time.ToString();
                            break;
                        }

                        return displayText;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Main conversion function called the USL on take off when the user leaves
        /// the value object.
        /// </summary>
        public virtual object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            lock (this.lockObject)
            {
                // Null is not a string, so it throws here too.
                if (!(value is string))
                {
                    throw new ArgumentException("This converter only supports string values.");
                }

                var stringValue = (string)value;

                // Empty text yields DefaultTime.
                if (string.IsNullOrEmpty(stringValue))
                {
                    return this.DefaultTime;
                }
                else
                {
                    // Alias text maps back to its usage as a marker.
                    if (this.Aliases.ContainsValue(stringValue))
                    {
                        foreach (var pair in this.Aliases)
                        {
                            if (pair.Value == stringValue)
                            {
                                return new AcwTimeSpan(pair.Key);
                            }
                        }
                    }

                    // Clock modes parse through AcwTimeSpan.TryParse and keep its result even on
                    // failure, which is then NotUsed, so bad text does not throw.
                    if (DisplayMode == DisplayFormat.HoursMinutesSeconds || DisplayMode == DisplayFormat.HoursMinutesSecondsInput)
                    {
                        AcwTimeSpan convertedValue = AcwTimeSpan.Zero;
                        AcwTimeSpan.TryParse(stringValue, out convertedValue);
                        return convertedValue;
                    }
                    else
                    {
                        // Seconds modes need plain invariant-culture seconds and throw
                        // FormatException otherwise; a negative number becomes a negative
                        // duration, not a marker code as AcwTimeSpan.FromSeconds would give.
                        TimeSpan timespan = TimeSpan.FromSeconds(float.Parse(stringValue, CultureInfo.InvariantCulture));
                        return new AcwTimeSpan(timespan);
                    }
                }
            }
        }

        /// <summary>
        /// valueChanged is always reported false.
        /// </summary>
        public virtual object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter, out bool valueChanged)
        {
            valueChanged = false;
            return this.ConvertBack(value, targetParameter, parameter);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        /// <summary>
        /// Routes TypeConverter conversions through ConvertBack with this instance's DisplayMode;
        /// non-string input throws ArgumentException.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return this.ConvertBack(value, null, null);
        }

        /// <summary>
        /// Moves between the seconds and clock families while keeping the Input choice; a mode
        /// already in the requested family stays as it is.
        /// </summary>
        public void SetTimeCodeMode(bool timeCodeDisplayMode)
        {
            if (timeCodeDisplayMode)
            {
                if (DisplayMode == DisplayFormat.Seconds)
                {
                    DisplayMode = DisplayFormat.HoursMinutesSeconds;
                }
                else if (DisplayMode == DisplayFormat.SecondsInput)
                {
                    DisplayMode = DisplayFormat.HoursMinutesSecondsInput;
                }
            }
            else
            {
                if (DisplayMode == DisplayFormat.HoursMinutesSeconds)
                {
                    DisplayMode = DisplayFormat.Seconds;
                }
                else if (DisplayMode == DisplayFormat.HoursMinutesSecondsInput)
                {
                    DisplayMode = DisplayFormat.SecondsInput;
                }
            }
        }

        // Exists only to satisfy the interface.
        public object Convert(object value, object parameter)
        {
            throw new NotImplementedException();
        }

        // Exists only to satisfy the interface.
        public Type TargetType
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Tells whether a value equals the AcwTimeSpan parsed from the parameter text; both null
    /// counts as equal and exactly one null as unequal.
    /// </summary>
    public class AcwTimeSpanEqualityConverter : MenuPropertyConverter
    {
        public static readonly AcwTimeSpanEqualityConverter Instance = new AcwTimeSpanEqualityConverter();

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value == null && parameter == null)
                return true;
            else if ((value == null && parameter != null) || (value != null && parameter == null))
                return false;
            else
            {
                AcwTimeSpan compareToValue = AcwTimeSpan.NotUsed;

                // The parameter must be text TryParse accepts, e.g. "Global" or "1:15"; a
                // non-string or unparsable parameter gives false, and empty text compares against
                // a zero duration.
                if (AcwTimeSpan.TryParse(parameter, out compareToValue) == false)
                    return false;

                // Uses the value's own Equals, so only a boxed AcwTimeSpan can match; a bare
                // TimeSpan's Equals rejects an AcwTimeSpan argument.
                return value != null && value.Equals(compareToValue);
            }
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            throw new NotImplementedException();
        }
    }
}
