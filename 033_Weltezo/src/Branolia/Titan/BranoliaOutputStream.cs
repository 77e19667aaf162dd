/*
 * Output streams; StreamCount is 3, the number of members before it, and NoStream comes after it.
 */
namespace Weltezo.Branolia.Titan
{
	#region BranoliaOutputStream
	
	/// <summary>
	/// Extensible Enumeration
	/// </summary>
	public enum BranoliaOutputStream
	{
		Live		= 0,
		Blind		= 1,
		AB			= 2,
		StreamCount	= 3,
		NoStream	= 4
	}
	
	#endregion
}
