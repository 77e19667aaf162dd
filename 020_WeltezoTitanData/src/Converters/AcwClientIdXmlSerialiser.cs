/*
 * Serialises AcwClientId for XML with the same empty handling as the database converter: an empty
 * id writes an empty string, and blank text parses successfully as AcwClientId.Empty.
 */
using Weltezo.Data.DbProperties;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Data.Converters
{
	public class AcwClientIdXmlSerialiser : DbXmlSerialiser<AcwClientId>
	{
		protected override string ToString(AcwClientId value)
		{
			if (value.IsEmpty)
				return string.Empty;

			return value.ToString();
		}

		protected override bool TryParseValue(string stringValue, out AcwClientId value)
		{
			if (string.IsNullOrWhiteSpace(stringValue))
			{
				value = AcwClientId.Empty;
				return true;
			}
			else
			{
				return AcwClientId.TryParse(stringValue, out value);
			}
		}
	}
}
