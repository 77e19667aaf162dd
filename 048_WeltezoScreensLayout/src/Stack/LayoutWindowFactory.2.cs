/*
 * Creates a LayoutWindow for each menu id the menu system requests from this factory.
 */
namespace Weltezo.Screens.Layout.Stack
{
	using Weltezo.Menus;

	public class LayoutWindowFactory : IMenuFactory
	{
		public IMenu New(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
		{
			return new LayoutWindow(id, parentLibrary, pluginManager);
		}
	}
}
