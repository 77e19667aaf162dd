/*
 * Plugin that gives every loaded menu a ListSelectExtension and otherwise does nothing. It adds no
 * schema, no action extensions and never blocks a menu push.
 */
using System.Xml.Schema;
using System.Xml;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;

namespace Weltezo.Menus
{
    public class ListSelectPlugin : IMenuPlugin
    {
        public void OnRegister(MenuManager menuManager)
        {
        }

        public void LoadXmlDocument(XmlDocument xmlDoc, MenuLanguage language)
        {
        }

        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, Weltezo.Menus.Language.MenuLanguage language)
        {
            // Every menu gets an extension; the extension does nothing unless the menu XML
            // contains a `selectionList` element.
            return new ListSelectExtension(menu, node, language);
        }

        public IMenuExtension LoadActionXml(ActionEventsBase menu, XmlNode node, Weltezo.Menus.Language.MenuLanguage language)
        {
            return null;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public bool CanPushMenu(MenuStack stack, string menuId)
        {
            // Never blocks a push onto any stack.
            return true;
        }
    }
}
