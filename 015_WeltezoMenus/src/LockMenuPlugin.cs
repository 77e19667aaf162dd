/*
 * Plugin that adds no XML handling and only decides whether a menu may be pushed while its Locked
 * flag is set. On the "Primary" and "mainWindowStack" stacks, only the two lock screen menus can
 * be pushed while locked, while every other stack stays unaffected.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;

namespace Weltezo.Menus
{
    public class LockMenuPlugin : IMenuPlugin
    {
        #region IMenuPlugin Members

        public void OnRegister(MenuManager menuManager)
        {
        }

        public void LoadXmlDocument(XmlDocument xmlDoc, MenuLanguage language)
        {
        }

        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, Weltezo.Menus.Language.MenuLanguage language)
        {
            return null;
        }

        public IMenuExtension LoadActionXml(ActionEventsBase menu, XmlNode node, Weltezo.Menus.Language.MenuLanguage language)
        {
            return null;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Set from outside the plugin; while true, CanPushMenu refuses most menus on the two
        /// guarded stacks.
        /// </summary>
        public bool Locked
        {
            get;
            set;
        }
        #endregion

        public bool CanPushMenu(MenuStack stack, string menuId)
        {
            // Stacks other than these two ids are never restricted.
            if (stack.Id != "Primary" && stack.Id != "mainWindowStack")
            {
                return true;
            }
            // The lock screen workspace and its unlock prompt must still be reachable while
            // locked, or there would be no way back out of the lock.
            if (new List<string>() { "Expert.Root.LockScreenWorkspace", "Expert.Root.LockScreenWorkspace.UnlockPrompt" }.Contains(menuId))
            {
                return true;
            }
            return !Locked;
        }
    }
}
