/*
 * Converts AcwBeatCount values to and from XML strings by delegating to the type's own ToString
 * and TryParse, so TryParse alone decides whether parsing succeeds.
 */
using Weltezo.Data.DbProperties;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Data.Converters
{
    public class AcwBeatCountXmlSerialiser : DbXmlSerialiser<AcwBeatCount>
    {
        protected override string ToString(AcwBeatCount value)
        {
            return value.ToString();
        }

        protected override bool TryParseValue(string stringValue, out AcwBeatCount value)
        {
            return (AcwBeatCount.TryParse(stringValue, out value));
        }
    }
}
