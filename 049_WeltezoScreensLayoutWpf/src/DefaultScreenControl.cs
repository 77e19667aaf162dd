/*
 * A ScreenControl that adds nothing to its base, tagged with the layout control name "Blank".
 */
namespace Weltezo.Screens.Layout.Wpf
{
	[LayoutControl("Blank")]
	public class DefaultScreenControl : ScreenControl
	{
		public DefaultScreenControl()
			: base()
		{ }
	}
}
