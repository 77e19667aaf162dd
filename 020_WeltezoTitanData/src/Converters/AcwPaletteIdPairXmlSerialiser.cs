/*
 * Delegates XML text conversion of an AcwPaletteIdPair to the pair's ToString and static TryParse,
 * so any format ToString produces has to be accepted by TryParse.
 */
using Weltezo.Acw.Titan;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class AcwPaletteIdPairXmlSerialiser : DbXmlSerialiser<AcwPaletteIdPair>
#pragma warning restore CS1591
    {
        protected override string ToString(AcwPaletteIdPair value)
        {
            return value.ToString();
        }

        protected override bool TryParseValue(string stringValue, out AcwPaletteIdPair value)
        {
            return AcwPaletteIdPair.TryParse(stringValue, out value);
        }
    }
}
