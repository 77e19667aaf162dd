/*
 * Writes a TimeSpan as its total seconds in invariant culture and parses that form back, so 90
 * seconds is written as "90" and "1.5" reads as 1.5 seconds.
 */
using System;
using System.Globalization;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class TimeSpanXmlSerialiser : DbXmlSerialiser<TimeSpan>
#pragma warning restore CS1591
    {
        protected override string ToString(TimeSpan value)
        {
            return value.TotalSeconds.ToString(CultureInfo.InvariantCulture);
        }

        protected override bool TryParseValue(string stringValue, out TimeSpan value)
        {
            double seconds;
            if (double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out seconds))
            {
                value = TimeSpan.FromSeconds(seconds);
                return true;
            }
            // Text that is not a number leaves value at Zero, and false tells the caller not to
            // use it.
            value = TimeSpan.Zero;
            return false;
        }
    }
}
