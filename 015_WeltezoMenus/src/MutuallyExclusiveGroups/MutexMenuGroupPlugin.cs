using Weltezo.General.ExceptionHandling;
using Weltezo.Menus.Language;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

namespace Weltezo.Menus.MutuallyExclusiveGroups
{
    /// <summary>
    /// Provides mutex menu group resolution behaviors and plugin management.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class enforces stack validation when a menu is pushed, and launches the engine that prevents more than one mutex-tagged menu from residing on the menu stack at any given time.
    /// </para>
    /// </remarks>
    internal class MutexMenuGroupPlugin : IMenuPlugin
    {
        private MenuManager menuMan;
        /// <summary>
        /// Filled only by LoadXmlDocument; OnBuild rejects any menu whose group ID is not in this
        /// set.
        /// </summary>
        private HashSet<string> definedGroups = new HashSet<string>();

        /// <summary>
        /// Invoked when the plugin instance registers with the MenuManager.
        /// </summary>
        /// <param name="menuManager">MenuManager</param>
        public void OnRegister(MenuManager menuManager)
        {
            menuMan = menuManager;
        }

        /// <summary>
        /// Loads mutex group defintions from the menus doc for later use.
        /// </summary>
        /// <param name="xmlDoc"><see cref="XmlSchema.MenusSchema.MenusTag"/> doc node.</param>
        /// <param name="language">Language library.</param>
        /// <exception cref="ArgumentNullException">Thrown when the XML doc is null.</exception>
        public void LoadXmlDocument(XmlDocument xmlDoc, MenuLanguage language)
        {
            if (xmlDoc == null) { throw new ArgumentNullException("xmlDoc", "Cannot load a null XML Document."); }
            // Only mutexGroup elements directly under the document root define groups. An element
            // with an empty or missing id is skipped, and a repeated id is stored once.
            XPathNodeIterator nodes = xmlDoc.CreateNavigator().Select("/weltezo.menus/mutexGroup");
            while (nodes.MoveNext())
            {
                string id = nodes.Current.GetAttribute("id", string.Empty);
                if (!string.IsNullOrEmpty(id))
                {
                    definedGroups.Add(id);
                }
            }
        }

        /// <summary>
        /// Loads a mutex group tag in a menu.
        /// </summary>
        /// <param name="menu">Constructing menu.</param>
        /// <param name="node"><see cref="XmlSchema.MenuSchema.MenuTag"/> object node.</param>
        /// <param name="language">Language library.</param>
        /// <returns><see cref="MutexGroupMenuExtension"/></returns>
        /// <exception cref="ArgumentNullException">Thrown when the menu or XML node is null.</exception>
        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, MenuLanguage language)
        {
            if (menu == null) { throw new ArgumentNullException("menu", "Cannot create an extension for a null menu."); }
            if (node == null) { throw new ArgumentNullException("node", "Cannot load menu XML from a null node parameter."); }
            string groupIdOfMenu = node.CreateNavigator().GetAttribute("mutexGroup", string.Empty);
            if (!string.IsNullOrEmpty(groupIdOfMenu))
            {
                // Every menu gets an extension, even without the attribute. The MutexGroupId
                // extension method indexes Extensions directly and would fail for a menu that
                // lacks one.
                return new MutexGroupMenuExtension(groupIdOfMenu, menu, this);
            }
            return new MutexGroupMenuExtension(string.Empty, menu, this);
        }

        /// <summary>
        /// Loads plugin-specific action metadata.  This plugin takes no actions.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="node"></param>
        /// <param name="language"></param>
        /// <returns>Null.</returns>
        public IMenuExtension LoadActionXml(ActionEventsBase item, XmlNode node, MenuLanguage language)
        {
            return null;
        }

        /// <summary>
        /// Returns a schema for the plugin.  This plugin does not expand the schema.
        /// </summary>
        /// <returns>Null.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        internal IEnumerable<string> DefinedGroups
        {
            get
            { return definedGroups; }
        }

        /// <summary>
        /// Determines if a menu may be pushed to the stack.  Enforces a single-instance rule for mutually-exlusive menus on the stack. 
        /// </summary>
        /// <param name="stack"><see cref="MenuStack"/> to check.</param>
        /// <param name="menuId">ID of the new menu.</param>
        /// <returns>True if allowed, otherwise false.</returns>
        public bool CanPushMenu(MenuStack stack, string menuId)
        {
            try
            {
                // Building first makes sure the inherited group ID has been resolved before it is
                // read.
                Menu Menu = stack.GetMenu(menuId) as Menu;
                if (Menu != null && !Menu.IsBuilt)
                {
                    Menu.Build(menuMan.LanguageLibrary.Lookup(Menu.Id));
                }
                
                string newMenuMutexId = null;
                // If the menu ID is unknown, Menu is null here and this line throws. The general
                // catch below logs that and still allows the push.
                if (Menu.Extensions.TryGetValue(typeof(MutexMenuGroupPlugin), out IMenuExtension mutexMgmt))
                {
                    newMenuMutexId = ((MutexGroupMenuExtension)(mutexMgmt)).MutexGroupId;
                }

                if (string.IsNullOrEmpty(newMenuMutexId)) { return true; } //This menu doesn't have a mutex.

                // SingleOrDefault assumes at most one menu per group is on the stack. If more are
                // present it throws, and the InvalidOperationException handler removes all of
                // them.
                IMenu existingMenu = stack.Stack.Select(id => stack.GetMenu(id)).Where(menu => menu.MutexGroupId() == newMenuMutexId).SingleOrDefault();

                if (existingMenu != null)
                {
                    // Ascends to the conflicting menu before removing it, so the removal runs from
                    // the top of the stack.
                    stack.PushOrAscendTo(existingMenu.Id, false);
                    stack.Stack.Remove(existingMenu.Id, MenuStack.RemovalReason.MutexMenu);
                }

                return true;
            }
            catch (InvalidOperationException e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
                string newMenuMutexId = stack.GetMutexGroupId(menuId);
                foreach (var menu in stack.Stack.Select(id => stack.GetMenu(id)).Where(menu => menu.MutexGroupId() == newMenuMutexId))
                {
                    stack.PushOrAscendTo(menu.Id, false);
                    stack.Stack.Remove(menu.Id, MenuStack.RemovalReason.MutexMenu);
                }
                return true;
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
                // A failure never blocks a push; it is only logged.
                return true;
            }
        }

    }
}
