/*
 * Converts an AcwUserNumber to XML text with its ToString and back with AcwUserNumber.TryParse,
 * passing false as the third argument.
 */
using Weltezo.Acw.Titan;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
    public class AcwUserNumberXmlSerialiser : DbXmlSerialiser<AcwUserNumber>
    {
        protected override string ToString(AcwUserNumber value)
        {
            return value.ToString();
        }

        protected override bool TryParseValue(string stringValue, out AcwUserNumber value)
        {
            return AcwUserNumber.TryParse(stringValue, out value, false);
        }
    }
}
