/*
 * Menu link that always goes onto the touch stack; the XML constructor replaces any stack
 * attribute with it.
 */
using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Menus
{
    public class PopUpMenuLink : MenuLink
    {
        public PopUpMenuLink(string menuId, MenuLinkBehaviour behaviour) : base(menuId, MenuManager.TouchStackId, behaviour)
        {

        }

        public PopUpMenuLink(XmlNode node, MenuLanguage language) : base(node, language)
        {
            StackId = MenuManager.TouchStackId;
        }
    }
}
