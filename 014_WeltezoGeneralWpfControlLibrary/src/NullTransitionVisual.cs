using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;

namespace Weltezo.General.WpfControlLibrary
{
	/// <summary>
	/// Defines a transition visual that doesn't render anything.
	/// </summary>
	public class NullTransitionVisual : TransitionVisual
	{
		/// <summary>
		/// Draws nothing on purpose, so a null item still has a visual.
		/// </summary>
		protected override void RenderCore(DrawingContext context)
		{

		}
	}
}
