/*
 * Picks the transition visual for an item: an empty NullTransitionVisual for null, otherwise a
 * LinearTransitionVisual.
 */
namespace Weltezo.General.WpfControlLibrary
{
	internal sealed class DefaultVisualSelector : ITransitionVisualSelector
	{
		public TransitionVisual GetTransitionVisual(object item)
		{
			if (item == null)
			{
				return new NullTransitionVisual();
			}
			return new LinearTransitionVisual();
		}
	}
}
