/*
 * Formats values with C printf-style specifiers in one regular expression pass. Each match is
 * replaced in turn and takes the next argument. The public overloads differ only in how they
 * prepare the format and whether fixed-point results lose their trailing zeros. The Rounded style
 * rewrites the format before formatting, while Dynamic sets a flag that only the f/F branch reads.
 * Numbers are written with the invariant culture, so the decimal separator is a dot.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// C printf-style formatting for the display formats of fixture personalities ("%.1f%%", "%3d"...):
    /// flags - + space 0, width, precision and the conversions d i u x X o f F e E g G s c and %%; and p, the personality's
    /// percentage code (016's DisplayFormatConverter, which the emulator sends): "%3p" of 50 gives "50%".
    /// </summary>
    public static class CFormatString
    {
        /// <summary>
        /// Groups are 1 flags, 2 width, 3 precision after the dot and 4 the conversion letter;
        /// "%-08.3f" gives flags "-0", width 8, precision 3 and conversion f. Specifiers with '*'
        /// or length letters such as "%ld" do not match and stay in the output as written.
        /// </summary>
        private static readonly Regex Specifier = new Regex(@"%([-+ 0#]*)(\d*)(?:\.(\d+))?([diuxXofFeEgGscp%])");

        public static string SPrintfUltraLight(string format, params object[] args)
        {
            // No trimming here, so "%.3f" of 2.5 gives "2.500".
            return Format(format, false, args);
        }

        /// <summary>
        /// Formats with the cue view's number style: Precise keeps the format's decimals, Rounded
        /// shows fractional conversions without decimals, Dynamic drops trailing zero decimals.
        /// </summary>
        public static string SPrintfUltraLight(NumberStyleOptions style, string format, params object[] args)
        {
            // Only f and F specifiers are rewritten, with their flags and width kept; "%5.2f"
            // becomes "%5.0f", while e, g and the other conversions are left as they are.
            if (style == NumberStyleOptions.Rounded && format != null)
                format = Specifier.Replace(format, m => "fF".IndexOf(m.Groups[4].Value[0]) >= 0
                    ? "%" + m.Groups[1].Value + m.Groups[2].Value + ".0" + m.Groups[4].Value : m.Value);
            // Any style other than Dynamic, Rounded included, formats without trimming, as the
            // plain overload does.
            return Format(format, style == NumberStyleOptions.Dynamic, args);
        }

        private static string Format(string format, bool trimZeros, object[] args)
        {
            if (format == null)
                return string.Empty;
            // Counts the arguments used so far across matches. "%%" takes none, and once the
            // arguments run out a specifier is left as written: "%d of %d" with the one argument 7
            // gives "7 of %d".
            int next = 0;
            return Specifier.Replace(format, match =>
            {
                char conversion = match.Groups[4].Value[0];
                if (conversion == '%')
                    return "%";
                if (args == null || next >= args.Length)
                    return match.Value;
                string flags = match.Groups[1].Value;
                int width = match.Groups[2].Length > 0 ? int.Parse(match.Groups[2].Value) : 0;
                int precision = match.Groups[3].Length > 0 ? int.Parse(match.Groups[3].Value) : -1;
                object arg = args[next++];
                string text;
                switch (conversion)
                {
                    case 'd': case 'i': case 'u':
                        // Goes through double and truncates toward zero, so 3.9 gives "3" and -3.9
                        // gives "-3". The conversion u is handled exactly like d.
                        text = Convert.ToInt64(Math.Truncate(Convert.ToDouble(arg, CultureInfo.InvariantCulture))).ToString(CultureInfo.InvariantCulture);
                        break;
                    case 'x': case 'X': case 'o':
                        long integer = Convert.ToInt64(Math.Truncate(Convert.ToDouble(arg, CultureInfo.InvariantCulture)));
                        // 255 gives "ff", "FF" or "377".
                        text = conversion == 'o' ? Convert.ToString(integer, 8) : integer.ToString(conversion == 'x' ? "x" : "X", CultureInfo.InvariantCulture);
                        break;
                    case 'f': case 'F': case 'e': case 'E':
                        double number = Convert.ToDouble(arg, CultureInfo.InvariantCulture);
                        text = char.ToUpperInvariant(conversion) == 'F'
                            ? number.ToString("F" + (precision < 0 ? 6 : precision), CultureInfo.InvariantCulture)
                            : number.ToString("0." + new string('0', precision < 0 ? 6 : precision) + conversion + "+00", CultureInfo.InvariantCulture);
                        // Only under Dynamic: "12.500" becomes "12.5" and "3.000" becomes "3";
                        // exponent forms are not trimmed.
                        if (trimZeros && char.ToUpperInvariant(conversion) == 'F' && text.Contains("."))
                            text = text.TrimEnd('0').TrimEnd('.');
                        break;
                    case 'g': case 'G':
                        // A precision of 0 is taken as 1.
                        text = Convert.ToDouble(arg, CultureInfo.InvariantCulture).ToString("G" + (precision < 0 ? 6 : Math.Max(precision, 1)), CultureInfo.InvariantCulture);
                        break;
                    case 'p':
                        // Without a precision there are no decimals: "%.1p" of 12.34 gives
                        // "12.3%".
                        text = Convert.ToDouble(arg, CultureInfo.InvariantCulture).ToString("F" + Math.Max(precision, 0), CultureInfo.InvariantCulture) + "%";
                        break;
                    case 'c':
                        // A non-char argument is taken as a character code, so 65 gives "A".
                        text = arg is char ? arg.ToString() : ((char)Convert.ToInt32(arg, CultureInfo.InvariantCulture)).ToString();
                        break;
                    default:
                        text = Convert.ToString(arg, CultureInfo.InvariantCulture) ?? string.Empty;
                        // Precision cuts strings: "%.3s" of "Intensity" gives "Int".
                        if (precision >= 0 && text.Length > precision)
                            text = text.Substring(0, precision);
                        break;
                }
                // Sign flags apply only to these conversions, not to x, X, o or p, and '+' wins
                // over a space: "%+d" of 5 gives "+5".
                bool numeric = "diufFeEgG".IndexOf(conversion) >= 0;
                if (numeric && !text.StartsWith("-"))
                {
                    if (flags.Contains("+"))
                        text = "+" + text;
                    else if (flags.Contains(" "))
                        text = " " + text;
                }
                // Width is only a minimum; longer text is never cut.
                if (text.Length >= width)
                    return text;
                // '-' left-justifies and takes precedence over '0'.
                if (flags.Contains("-"))
                    return text.PadRight(width);
                if (flags.Contains("0") && conversion != 's' && conversion != 'c')
                {
                    int sign = text.Length > 0 && "+- ".IndexOf(text[0]) >= 0 ? 1 : 0;
                    // Zeros go after a leading sign: "%06.2f" of -1.5 gives "-1.50", padded to
                    // "-01.50".
                    return text.Substring(0, sign) + text.Substring(sign).PadLeft(width - sign, '0');
                }
                // Otherwise the text is right-justified with spaces.
                return text.PadLeft(width);
            });
        }
    }
}
