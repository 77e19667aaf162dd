/*
 * Local is 0, and Size1 to Size4 carry their own number as value.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwSizeSource
	{
		Local = 0,
		Size1 = 1,
		Size2 = 2,
		Size3 = 3,
		Size4 = 4
	}
}
