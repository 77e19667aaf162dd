/*
 * Three set-list move choices numbered 0 to 2; a default field holds InsertBefore.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwSetListMoveOptions
	{
		InsertBefore,
		InsertAfter,
		Overwrite,
	}
}
