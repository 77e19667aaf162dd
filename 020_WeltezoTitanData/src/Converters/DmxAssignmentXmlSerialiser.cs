/*
 * Writes a DmxAssignment as text with SaveString rather than ToString and reads it back with
 * DmxAssignment.TryParse, so those two must agree on the format.
 */
using Weltezo.Acw;
using Weltezo.Data.DbProperties;

namespace Weltezo.Titan.Data.Converters
{
#pragma warning disable CS1591
    public class DmxAssignmentXmlSerialiser : DbXmlSerialiser<DmxAssignment>
#pragma warning restore CS1591
    {
        protected override string ToString(DmxAssignment value)
        {
            return value.SaveString();
        }

        protected override bool TryParseValue(string stringValue, out DmxAssignment value)
        {
            return DmxAssignment.TryParse(stringValue, out value);
        }
    }
}
