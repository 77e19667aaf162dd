using System;
using System.ComponentModel;
using Weltezo.Personality.Converters;

namespace Weltezo.Personality
{
	/// <summary>
    /// Enumeration affecting how the fixture should abstractly be displayed, disregarding any logical conditional statements
    /// which may be evaluated at a sooner stage prior to this
	/// </summary>
	[TypeConverter(typeof(EnumDescriptionConverter))]
	public enum FixtureType
	{
		[Description("Fixed")]
		Fixed = 0,
		[Description("Moving Mirror")]
		Mirror,
		[Description("Moving Head")]
		Head
	} 

	/// <summary>
	/// Determines how values from several sources are merged onto an attribute.
	/// </summary>
	public enum MergeMode
	{
		/// <summary>
		/// No merge mode: Any resulting attribute levels will be last specified when executed in final assembly stage
		/// </summary>
		None = 0,
		/// <summary>
		/// Latest takes priority: Any resulting value placed upon an attribute will replace all previous values
		/// </summary>
		LTP = 1,
		/// <summary>
		/// Highest takes precedence: Any resulting attribute value is compared to previous functions and only if the new value
		/// is larger than the existing value will the replacement happen
		/// </summary>
		HTP
	}

	/// <summary>
	/// Options used when loading a personality.
	/// </summary>
	[Flags]
	public enum ParseFlags
	{
		/// <summary>
		/// Flag values; FixErrors and Strict can be combined.
		/// </summary>
		Empty = 0,
		FixErrors = 1,
		Strict = 2,
		IgnoreXsdErrors = 4
	}
	
	[TypeConverter(typeof(ResolutionToStringConverter))]
	public enum ResolutionValues {
		/// <summary>
		/// Each step adds one byte of resolution, e.g. _16_Bit = 2 covers two bytes.
		/// </summary>
		None = 0,
		_8_Bit = 1,
		_16_Bit = 2,
		_24_Bit = 3,
		_32_Bit = 4
	}
}
