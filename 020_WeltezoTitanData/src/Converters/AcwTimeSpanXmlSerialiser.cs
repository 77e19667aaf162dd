/*
 * Writes an AcwTimeSpan as XML text. A span that holds a value becomes its total seconds in
 * invariant culture; otherwise it becomes the name of its TimeType. The public static methods
 * expose the same conversion for callers outside the serialiser.
 */
using System;
using System.Globalization;
using Weltezo.Acw.Titan;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class AcwTimeSpanXmlSerialiser : DbXmlSerialiser<AcwTimeSpan>
#pragma warning restore CS1591
    {
        protected override string ToString(AcwTimeSpan value)
        {
            return ToStringMethod(value);
        }

        public static string ToStringMethod(AcwTimeSpan value)
        {
            if (value.HasValue)
            {
                return value.TimeValue.TotalSeconds.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                return value.TimeType.ToString();
            }
        }

        protected override bool TryParseValue(string stringValue, out AcwTimeSpan value)
        {
            return TryParseValueMethod(stringValue, out value);
        }

        public static bool TryParseValueMethod(string stringValue, out AcwTimeSpan value)
        {
            double seconds;
            // Numbers are tried first, so "1.5" yields a 1.5-second span. Only text that fails as
            // a number is matched, ignoring case, against AcwTimeUsage names.
            if (double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out seconds))
            {
                value = new AcwTimeSpan(TimeSpan.FromSeconds(seconds));
                return true;
            }

            AcwTimeUsage timeUsage;
            if (Enum.TryParse(stringValue, true, out timeUsage))
            {
                value = new AcwTimeSpan(timeUsage);
                return true;
            }

            // On failure, value is Undefined and false is returned, so neither a number nor a
            // usage name was recognised.
            value = AcwTimeSpan.Undefined;
            return false;
        }
    }
}
