/*
 * Declares a lookup mapping a data item to its TransitionVisual.
 */
namespace Weltezo.General.WpfControlLibrary
{
	public interface ITransitionVisualSelector
	{
		TransitionVisual GetTransitionVisual(object item);
	}
}
