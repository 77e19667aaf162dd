using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Weltezo.Personality.Converters
{
    /// <summary>
    /// Codes a function's display format in its display string. The code follows the text:
    /// '%', the width of the range's whole numbers, '.' and the decimal places when there are
    /// any, and a letter for the format; for example 'Zoom %3.1d' shows degrees from 0.0 to 100.0.
    /// Text only and custom range formats have no code.
    /// </summary>
    public class DisplayFormatConverter : ExpandableObjectConverter
    {
        private const string Letters = "tvp1sdhbrcx";

        private static readonly Regex CodeRegex = new Regex(@"^%(\d*)(?:\.(\d))?([a-z1])$");

        /// <summary>
        /// The letters follow the order of DisplayTextFormat, so each letter names one format.
        /// </summary>
        private static char Letter(DisplayTextFormat type)
        {
            return Letters[(int)type];
        }

        /// <summary>
        /// Reads a format code. Text that is not a code, such as "%" in "100% Open", is text only.
        /// </summary>
        public static DisplayFormat DecodeValue(string code)
        {
            Match match = CodeRegex.Match(code);
            int type = match.Success ? Letters.IndexOf(match.Groups[3].Value[0]) : -1;
            if (type < 0)
            {
                return new DisplayFormat(DisplayTextFormat.TextOnly, DecimalPlaces.None);
            }

            var decimalPlaces = match.Groups[2].Success ? (DecimalPlaces)int.Parse(match.Groups[2].Value) : DecimalPlaces.None;
            if (!Enum.IsDefined(typeof(DecimalPlaces), decimalPlaces))
            {
                throw new FormatException(string.Format("The display code '{0}' has too many decimal places.", code));
            }
            return new DisplayFormat((DisplayTextFormat)type, decimalPlaces);
        }

        /// <summary>
        /// The code of a format for the range from start to end.
        /// </summary>
        public string CodeValue(DisplayFormat display, float start, float end)
        {
            int width = Math.Max(((int)Math.Abs(start)).ToString().Length, ((int)Math.Abs(end)).ToString().Length);
            string places = display.DecimalPlaces != DecimalPlaces.None ? "." + (int)display.DecimalPlaces : string.Empty;
            return "%" + width + places + Letter(display.Type);
        }

        /// <summary>
        /// What follows each number of the range. The reader parses the numbers as they are, and
        /// takes a custom range's decimal places from the digits of its start, so nothing is added.
        /// </summary>
        public string NumberAdd(DisplayFormat display)
        {
            return string.Empty;
        }
    }
}
