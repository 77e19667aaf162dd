/*
 * Maps AcwClientId values to a text database column. An empty client id is stored as an empty
 * string, and null, empty or whitespace text is read back as AcwClientId.Empty without being
 * parsed.
 */
using Weltezo.Data.DbProperties;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Data.Converters
{
	public class AcwClientIdTypeConverter : DbTypeConverter<string, AcwClientId>
	{
	
		public override AcwClientId ConvertFromDatabase(string dbValue)
		{
			if (string.IsNullOrWhiteSpace(dbValue))
				return AcwClientId.Empty;

			return AcwClientId.Parse(dbValue);
		}

		public override string ConvertToDatabase(AcwClientId nativeValue)
		{
			if (nativeValue.IsEmpty)
				return string.Empty;

			return nativeValue.ToString();
		}

		public override string DbType
		{
			get
			{
				return "text";
			}
		}
	}
}
