using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using Weltezo.Acw.Titan;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// All this converter does is to make sure that returns a string that can be parsed back into a AcwRangeValue for display purposes.
    /// </summary>
    public class AcwRangeValueConverter : MenuPropertyConverter
    {
        public string Units
        {
            get;
            set;
        }

        public AcwRangeValue ClearValue
        {
            get;
            set;
        }

        public Dictionary<AcwRangeValue, string> Aliases
        {
            get;
            set;
        }

        public AcwRangeValueConverter() : base()
        {
            Units = string.Empty;
            ClearValue = new AcwRangeValue();
            Aliases = new Dictionary<AcwRangeValue, string>();
        }

        public AcwRangeValueConverter(string units, AcwRangeValue clearValue, params KeyValuePair<AcwRangeValue, string>[] aliases) : this()
        {
            Units = units;
            ClearValue = clearValue;
            foreach (var pair in aliases)
            {
                // Assigning by indexer means a duplicate key keeps the last alias given instead of
                // throwing.
                Aliases[pair.Key] = pair.Value;
            }
        }

        public override object Convert(object value, Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is AcwRangeValue)
            {
                var acwValue = (AcwRangeValue)value;
                string alias;
                if (Aliases.TryGetValue(acwValue, out alias))
                {
                    return alias;
                }
                else
                {
                    // Values with no alias are shown as DisplayValue to two decimals plus a
                    // percent sign, so 42.5 becomes "42.50%". The "0.00" format uses the
                    // invariant culture, as ConvertBack does when it parses.
                    return acwValue.DisplayValue.ToString("0.00", CultureInfo.InvariantCulture) + "%";
                }
            }
            else
            {
                // Anything that is not an AcwRangeValue, null included, is shown as an empty
                // string.
                return string.Empty;
            }
        }

        /// <summary>
        /// The reverse of Convert. Empty text and "." clear the value, alias text gives back its
        /// key, and anything else is read as a percent from 0 to 100.
        /// </summary>
        public override object ConvertBack(object value, Menus.ConvertedActionParameter targetParameter, object parameter)
        {
            if (!(value is string))
            {
                throw new ArgumentException("This converter only supports string values.");
            }
            if (string.IsNullOrEmpty((string)value))
                return ClearValue;
            if (value.Equals("."))
                return ClearValue;
            // If several keys share the same alias text, the first one the dictionary enumerates
            // wins.
            if (Aliases.ContainsValue((string)value))
            {
                foreach (var pair in Aliases)
                {
                    if (pair.Value == (string)value)
                    {
                        return pair.Key;
                    }
                }
            }
            // A trailing "%" as added by Convert is removed first; text that is not a number makes
            // float.Parse throw FormatException. Null never gets this far because it fails the
            // string check above.
            float floatValue = float.Parse(((string)value).TrimEnd('%'), CultureInfo.InvariantCulture);
            return new AcwRangeValue(floatValue, 0, 100, false);
        }
    }

    internal class RegistryKey
    {
        private Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// Ids that were never set read as an empty string, never null.
        /// </summary>
        internal string GetValue(string id)
        {
            string value;
            if (values.TryGetValue(id, out value))
            {
                return value;
            }
            return string.Empty;
        }

        internal void SetValue(string id, string value)
        {
            values[id] = value;
        }

        /// <summary>
        /// This overload has no body, so object values are not stored and a later GetValue for that
        /// id still returns empty.
        /// </summary>
        internal void SetValue(string p, object o)
        {
        }
    }
}

namespace System.Configuration
{
    class ConfigurationErrorsException : Exception
    {
        public string Filename { get; set; }
    }

    class ConfigurationManager
    {
        public static Dictionary<string, string> AppSettings { get; set; }

        /// <summary>
        /// AppSettings starts with only these three entries. Two of them are null, so callers have
        /// to handle a null value as well as a missing key.
        /// </summary>
        static ConfigurationManager()
        {
            AppSettings = new Dictionary<string, string>();
            AppSettings["NormalPriorityInfoThreads"] = "True";
            AppSettings["LiveVideoSwatches"] = null;
            AppSettings["MenuLanguage"] = null;
        }
    }
}
