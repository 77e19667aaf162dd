/*
 * Chooses between arranging by lasso bounds or clip bounds.
 */
namespace Weltezo.General.WpfControlLibrary
{
	public enum LassoArrangeType
	{
		LassoBounds,
		ClipBounds
	}
}
