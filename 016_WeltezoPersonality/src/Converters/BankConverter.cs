using System;
using System.ComponentModel;

namespace Weltezo.Personality.Converters
{
    /// <summary>
    /// The attribute banks of a wheel page. A page holds 30 wheel positions: Dimmer, Pan and Tilt
    /// first, then three wheels for each of nine banks.
    /// </summary>
    public class BankConverter : StringConverter
    {
        private static readonly string[] Banks = { "Intensity", "Position", "Colour", "Gobo", "Beam", "Effects", "Special", "Bank 8", "Bank 9" };

        /// <summary>
        /// The name of a bank by its zero-based number.
        /// </summary>
        public static string BankName(int index)
        {
            return Banks[index];
        }

        /// <summary>
        /// The one-based wheel index of the first wheel of the bank. The first bank starts at 4,
        /// after Dimmer, Pan and Tilt; a bank that is not listed gives 1.
        /// </summary>
        public static int BankMultiple(string bank)
        {
            return (Array.IndexOf(Banks, bank) + 1) * 3 + 1;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Banks);
        }
    }
}
