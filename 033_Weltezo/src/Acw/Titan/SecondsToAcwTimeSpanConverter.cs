/*
 * Converts between a float count of seconds and an AcwTimeSpan for menu properties. Convert goes
 * through AcwTimeSpan.FromSeconds and ConvertBack reads TotalSeconds, so negative seconds and
 * markers correspond through the marker's numeric code.
 */
using System;
using System.ComponentModel;
using Weltezo.Menus.Converters;
using Weltezo.Menus;

namespace Weltezo.Acw.Titan
{
    public class SecondsToAcwTimeSpanConverter : TypeConverter, IMenuPropertyConverter
    {
        public static readonly SecondsToAcwTimeSpanConverter Instance = new SecondsToAcwTimeSpanConverter();

        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }
        private string id = string.Empty;

        public virtual object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // Only a boxed float is accepted; a double, an int or null throws
            // NotSupportedException.
            float? seconds = value as float?;
            if (seconds == null)
            {
                throw new NotSupportedException();
            }

            return AcwTimeSpan.FromSeconds(seconds.Value);
        }

        /// <summary>
        /// An AcwTimeSpan gives a float, which is the numeric code for a marker, while a plain
        /// TimeSpan gives a double; any other value throws NotSupportedException.
        /// </summary>
        public virtual object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is AcwTimeSpan == true)
            {
                return ((AcwTimeSpan)value).TotalSeconds;
            }
            else if (value is TimeSpan == true)
            {
                return ((TimeSpan)value).TotalSeconds;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// valueChanged is always reported false.
        /// </summary>
        public virtual object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter, out bool valueChanged)
        {
            valueChanged = false;
            return this.ConvertBack(value, targetParameter, parameter);
        }

        public Type TargetType
        {
            get
            {
                return typeof(AcwTimeSpan);
            }
        }
    }
}
