using Weltezo.Data.DbProperties;
using Weltezo.Acw;

namespace Weltezo.Titan.Data.Converters
{
	/// <summary>
	/// Class that describes how to Deserialise a string and Serialise a AcwColour when reading from / writing to XML
	/// </summary>
	public class AcwColourXmlSerialiser : DbXmlSerialiser<AcwColour>
	{
		/// <summary>
		/// Converts nativeValue to string.
		/// </summary>
		/// <param name="value">Colour to convert.</param>
		/// <returns>string representation of given Colour value.</returns>
		protected override string ToString(AcwColour value)
		{
			// A null colour is written as an empty string.
			if (value == null) 
			{ 
				return string.Empty; 
			}
			
			return value.ToString();
		}

		/// <summary>
		/// Try and Parse a colour value from a given string.
		/// </summary>
		/// <param name="stringValue">Colour value passed in as a string.</param>
		/// <param name="value">Colour result, if unsuccessfull returns AcwColour.Empty</param>
		/// <returns>True if strig was valid, false otherwise</returns>
		protected override bool TryParseValue(string stringValue, out AcwColour value)
		{
			value = AcwColour.Parse(stringValue);
			// Any string that parses to Empty, including Empty's own text form, is reported as a
			// failure, so an empty colour cannot be read back as a valid value here.
			return (value != AcwColour.Empty);
		}
	}
}
