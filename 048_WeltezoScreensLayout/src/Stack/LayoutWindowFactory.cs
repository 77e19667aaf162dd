/*
 * Creates a LayoutWindow for the given id, library and plugin manager through the IMenuFactory
 * interface.
 */
using Weltezo.Menus;
using Weltezo.Screens.Layout.Stack;

namespace Weltezo.Screens.Layout.Stack
{
    public class LayoutWindowFactory : IMenuFactory
    {
        public IMenu New(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
        {
            return new LayoutWindow(id, parentLibrary, pluginManager);
        }
    }
}
