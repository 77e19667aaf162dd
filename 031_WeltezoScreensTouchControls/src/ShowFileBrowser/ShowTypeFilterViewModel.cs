/*
 * Filter button for one show type; ShowFileBrowserViewModel fills its Id and IsSelected.
 */
namespace Weltezo.Screens.Touch.Controls.ShowFileBrowser
{
	public class ShowTypeFilterViewModel : FilterButtonViewModel
	{

	}
}
