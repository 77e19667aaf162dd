/*
 * Matching types numbered -1 to 4; Unmapped is -1, so the default value is NoMatchingType, not
 * Unmapped.
 */
namespace Weltezo.Branolia.Titan
{
	#region BranoliaMatchingType
	
	/// <summary>
	/// Extensible Enumeration
	/// </summary>
	public enum BranoliaMatchingType
	{
		Unmapped                    = -1,
		NoMatchingType              =  0,
		CombineSources              =  1,
		FindBestMatch               =  2,
		ColourModel                 =  3,
		PreferPreviousColourModel   =  4
	}
	
	#endregion
}
