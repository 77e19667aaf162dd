/*
 * Property keys start at 1 and run to UpperLimitFunction = 14, so a default-initialised value of 0
 * names no property.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum FixtureControlProperties
	{
		Name = 1,
		DisplayName = 2,
		Wheel = 3,
		Group = 4,
		Inverted = 5,
		DmxOffset = 6,
		ActiveCueId = 7,
		ActivePlaybackId = 8,
		Frozen = 9,
		Curve = 10,
		LowerLimit = 11,
		LowerLimitFunction = 12,
		UpperLimit = 13,
		UpperLimitFunction = 14,
		
	}
}
