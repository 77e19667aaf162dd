using System;
using System.ComponentModel;
using System.Drawing.Design;
using Weltezo.Personality.Converters;
using Weltezo.Personality.Conditions;

namespace Weltezo.Personality
{
	/// <summary>
	/// Number of decimal places used when displaying a value.
	/// </summary>
	[TypeConverter(typeof(EnumDescriptionConverter))]
	public enum DecimalPlaces
	{
		/// <summary>
		/// No decimal places, integer values only
		/// </summary>
		[Description("None")]
		None = 0,
		/// <summary>
		/// Number maps to 1 decimal place (i.e. 100 is shown as 10.0)
		/// </summary>
		[Description("One")]
		One_dp = 1,
		/// <summary>
		/// Number maps to 2 decimal places (i.e. 100 is shown as 1.00)
		/// </summary>
		[Description("Two")]
		Two_dp = 2
	}
	
	/// <summary>
	/// A display string format that is used to convert a value that is stored in an attribute as a physical or internal value to
	/// provide formatting and scaling to display a perceptual friendly form to the operator.
	/// </summary>
	[TypeConverter(typeof(EnumDescriptionConverter))]
	public enum DisplayTextFormat 
	{
		/// <summary>
		/// As defined in attribute description these are essentially mapped to a name of the function, e.g. shutter open
		/// would appear for a specific function that has this set in its DisplayText property.
		/// </summary>
		[Description("Text Only")]
		TextOnly = 0,
		/// <summary>
		/// A value is converted as its value alone with optional decimal places and range applied
		/// </summary>
		Value,
		/// <summary>
		/// A value is presented in a percentage value relative to the attribute's allowable range
		/// </summary>
		Percentage,
		/// <summary>
		/// Reserved for framing related usage, e.g. barn door framing shapers or lamp type for scrollers
		/// </summary>
		[Description("1 Off")]
		One_Off,
		/// <summary>
		/// Value in seconds - typically used for Gobo / Colour wheel speed control
		/// </summary>
		Seconds,
		/// <summary>
		/// Value in degrees - typically used for display of PT by degrees
		/// </summary>
		Degrees,
		/// <summary>
		/// Value in Hz - typically used for shutter strobe
		/// </summary>
		[Description("Frequency Hz")]
		Frequency_Hz,
		/// <summary>
		/// Value in Decibels
		/// </summary>
		Decibels,
		/// <summary>
		/// Valu in Revolutions per minute
		/// </summary>
		RPM,
		/// <summary>
		/// Customized range mapping to overcome differences
		/// </summary>
		[Description("Custom Range")]
		CustomRange,
		/// <summary>
		/// Nothing is displayed for the function, and it has no value to locate at
		/// </summary>
		Blank
	}
	
}
