/*
 * Formats ints as spreadsheet-style column letters when used as a format provider with the "L"
 * format: String.Format(provider, "{0:L}", 27) gives "AB". GetFormat hands this instance out as
 * the ICustomFormatter. Format chooses between letters and ordinary formatting, and NumberToLetter
 * does the conversion.
 */
using System;
using System.Globalization;

namespace Weltezo.General.Utilities
{
    public class NumberToLettersFormatter : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
                return this;
            else
                return null;
        }

        public string Format(string fmt, Object arg, IFormatProvider formatProvider)
        {
            string result;
            try
            {
                // Only a boxed int qualifies; long, short and other numbers get ordinary
                // formatting even with "L".
                if (arg == null || arg.GetType() != typeof(int))
                {
                    result = HandleOtherFormats(fmt, arg);
                }
                else
                {
                    // The format letter is matched case-insensitively, so "l" works too.
                    if (fmt != null && fmt.ToUpper(CultureInfo.InvariantCulture) == "L")
                    {
                        return NumberToLetter((int)arg);
                    }
                    else
                    {
                        result = HandleOtherFormats(fmt, arg);
                    }
                }
            }
            catch (FormatException e)
            {
                // Rewraps a failure from IFormattable.ToString with the offending format string in
                // the message.
                throw new FormatException(String.Format("The format of '{0}' is invalid.", fmt), e);
            }

            return result;
        }

        private string HandleOtherFormats(string format, Object arg)
        {
            if (arg is IFormattable)
                return ((IFormattable)arg).ToString(format, CultureInfo.CurrentCulture);
            else if (arg != null)
                return arg.ToString();
            else
                return String.Empty;
        }

        public static string NumberToLetter(int value)
        {
            string result = string.Empty;
            // The input is zero-based. Adding 1 and taking the absolute value means -1 gives an
            // empty string and -2 gives "A".
            value = Math.Abs(value + 1);
            while (value > 0)
            {
                // Bijective base 26 with digits A to Z. Input 25 becomes 26, remainder 25, giving
                // "Z". Input 26 becomes 27, remainder 0, then value 1, giving "AA".
                int remainder = (value - 1) % 26;
                char letter = (char)(remainder + 65);
                result = String.Format("{0}", letter) + result;
                value = (value - remainder) / 26;
            }
            return result;
        }
    }
}
