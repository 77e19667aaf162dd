using System.Xml;

namespace Weltezo.Menus
{
    /// <summary>
    /// One page of a paged menu item (a <c>page</c> element): its own events, links and move.
    /// </summary>
    public class ActionMenuItemPage : PagedActionMenuItem
    {
        public ActionMenuItemPage()
        { }

        public ActionMenuItemPage(MenuLibrary library)
            : base(library)
        { }

        public ActionMenuItemPage(XmlNode node, MenuLibrary library)
            : base(library)
        {
            LoadXml(node, null);
        }

        protected override MenuMove? DefaultMenuMove()
        {
            // A page without its own move leaves the item's move in force.
            return null;
        }
    }
}
