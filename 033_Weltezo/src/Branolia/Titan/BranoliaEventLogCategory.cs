/*
 * Categories for event log entries, numbered 0 to 12; the explicit values keep each number fixed
 * even if members are reordered, and General is the default.
 */
namespace Weltezo.Branolia.Titan
{
	#region BranoliaEventLogCategory
	
	/// <summary>
	/// Extensible Enumeration
	/// </summary>
	public enum BranoliaEventLogCategory
	{
        General = 0,
        TitanNet = 1,
        Output = 2,
        Hardware = 3,
        Power = 4,
        Processing = 5,
        Show = 6,
        Personality = 7,
        Screens = 8,
        Consoles = 9,
        Security = 10,
        Devices = 11,
        CITP = 12
	}
	
	#endregion
}
