/*
 * Maps an AcwMaster to XML text through its own ToString and back through AcwMaster.TryParse, so
 * those two formats must agree for values to round-trip.
 */
using Weltezo.Acw.Titan;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class AcwMasterXmlSerialiser : DbXmlSerialiser<AcwMaster>
#pragma warning restore CS1591
    {
        protected override string ToString(AcwMaster value)
        {
            return value.ToString();
        }

        protected override bool TryParseValue(string stringValue, out AcwMaster value)
        {
            return AcwMaster.TryParse(stringValue, out value);
        }
    }
}
