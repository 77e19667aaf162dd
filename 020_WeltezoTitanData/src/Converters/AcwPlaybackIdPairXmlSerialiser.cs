/*
 * Delegates XML text conversion of an AcwPlaybackIdPair to the pair's ToString and static
 * TryParse, so whatever ToString produces must parse back through TryParse.
 */
using Weltezo.Acw.Titan;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class AcwPlaybackIdPairXmlSerialiser : DbXmlSerialiser<AcwPlaybackIdPair>
#pragma warning restore CS1591
    {
        protected override string ToString(AcwPlaybackIdPair value)
        {
            return value.ToString();
        }

        protected override bool TryParseValue(string stringValue, out AcwPlaybackIdPair value)
        {
            return AcwPlaybackIdPair.TryParse(stringValue, out value);
        }
    }
}
