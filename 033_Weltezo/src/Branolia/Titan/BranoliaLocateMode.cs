/*
 * Locate modes: Normal (0), the default, or InvertedColour (1).
 */
namespace Weltezo.Branolia.Titan
{
	#region LocateMode
	
	public enum BranoliaLocateMode
	{
		Normal		        = 0,
		InvertedColour      = 1
	}
	
	#endregion
}
