/*
 * Paged menu item whose default move after selection, used when it is not toggling a property, is
 * upRootOrLatched.
 */
using Weltezo.Menus.Language;

namespace Weltezo.Menus
{
    public abstract class PagedActionMenuItem : PagedActionMenuBase
    {
        public PagedActionMenuItem()
        {
        }

        public PagedActionMenuItem(MenuLibrary library) : base(library)
        {
        }

        protected override MenuMove? DefaultMenuMove()
        {
            return MenuMove.upRootOrLatched;
        }
    }
}
