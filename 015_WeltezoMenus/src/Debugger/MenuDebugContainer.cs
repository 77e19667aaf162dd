/*
 * Runs the debug pass for one menu in the library. The constructor adds every menu that is neither
 * an IRootMenu nor of type "mainMenu" to unreferencedMenus, keyed by id. Pass then walks a Menu's
 * child links, inherited and template ids, local and group items, inputs, events and debug-capable
 * extensions, and reports problems through MenuDebugger's static methods. Each check nests a
 * MenuDebugMessage under the menu's message, so traces read like "menuItem: ok in\nmenu: main".
 * MainMenus and ShutdownMenus are static and shared by all instances.
 */
using System;
using Weltezo.Menus.Debugger.Issues;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Menus.Debugger
{
    class MenuDebugContainer:MenuClassDebugContainer
    {
        #region Propeties
        private IMenu item;
        public IMenu Item
        {
            get { return item; }
            protected set { item = value; }
        }
        #endregion

        /// <summary>
        /// Gets or sets the main menus.
        /// </summary>
        /// <value>The main menus.</value>
        public static List<string> MainMenus
        {
            get { return mainMenus; }
            set { mainMenus = value; }
        }
        /// <summary>
        /// Static, so it outlives a single Run; MenuDebugger.Run reports an error when it holds
        /// more than one id.
        /// </summary>
        private static List<string> mainMenus = new List<string>();

        /// <summary>
        /// Gets or sets the shutdown menus.
        /// </summary>
        /// <value>The shutdown menus.</value>
        public static List<string> ShutdownMenus
        {
            get { return shutdownMenus; }
            set { shutdownMenus = value; }
        }
        /// <summary>
        /// Static and shared by every container, like mainMenus.
        /// </summary>
        private static List<string> shutdownMenus = new List<string>();

        /// <summary>
        /// Registration happens at construction. MenuDebugger builds all containers in
        /// LoadDebugContainers before PassContainers calls any Pass.
        /// </summary>
        public MenuDebugContainer(MenuManager manager,IMenu item):base(manager,item.Id)
        {
            this.item = item;

            // Check for unreferenced menus
            if (!(item is IRootMenu) && item.MenuType != "mainMenu")
                unreferencedMenus.Add(item.Id, this);
        }

        /// <summary>
        /// Only items of the concrete Menu class are checked; other IMenu implementations produce
        /// no messages.
        /// </summary>
        public override void Pass()
        {
            Menu menuItem = item as Menu;
            MenuDebugMessage itemMessage = new MenuDebugMessage(item.Id,0);

            if (menuItem != null)
            {
                foreach (MenuLink link in menuItem.ChildMenuLinks)
                {
                    PassMenuLink(itemMessage,link);
                }

                // Check the inherits
                foreach (string inherit in ((Menu)item).InheritedMenuIds)
                {
                    // Inherit and template references share PassInherits. The item id is "none"
                    // because the reference is not a menu item.
                    PassInherits(new MenuDebugMessage(itemMessage,"inherit","none"),inherit);
                }

                // Check the templates
                foreach (string inherit in ((Menu)item).TemplateMenuIds)
                {
                    PassInherits(new MenuDebugMessage(itemMessage, "templates", "none"), inherit);
                }

                // Pass the local items
                foreach (PagedActionMenuItem menuitem in menuItem.LocalItems)
                {
                    // Items are checked against the menu's own groups, which are passed along with
                    // each item.
                    PassPagedItem(new MenuDebugMessage(itemMessage, "menuItem", menuitem.Id), menuitem, menuItem.LocalGroups);
                }

                // Build combined list
                List<PagedActionMenuItem> combined = new List<PagedActionMenuItem>(menuItem.LocalItems);

                // Group children are both passed and added to combined, so duplicate ids are found
                // across local items and all groups together.
                foreach (GroupMenuItem groupItem in menuItem.LocalGroups)
                {
                    MenuDebugMessage parent = new MenuDebugMessage(itemMessage, "group", groupItem.Id);

                    foreach (PagedActionMenuItem menuitem in groupItem.ChildMenuItems)
                    {
                        combined.Add(menuitem);
                        PassPagedItem(new MenuDebugMessage(parent, "menuItem", menuitem.Id), menuitem, menuItem.LocalGroups);
                    }
                }

                // Items are grouped by id, and blank ids are ignored. Each id seen two or more
                // times yields one error: ids a, b, a, "", "" report only a.
                foreach (string id in combined.GroupBy(x => x.Id).Where(g => !string.IsNullOrEmpty(g.Key) && g.Count() > 1).Select(g => g.Key))
                {
                    // The initializer sets ItemId so the error points at the duplicated id rather
                    // than the empty item id of itemMessage.
                    MenuDebugger.ReportError(new MenuDebugError(itemMessage, "Menuitem with the same id in the menu.") { ItemId = id, MenuId = menuItem.Id });
                }
                


                // Check the inputs

                foreach (MenuInput input in menuItem.LocalInputs)
                {
                    // Inputs get the same item pass. Then the input's own events and the events of
                    // all its contents are scanned together.
                    PassPagedItem(new MenuDebugMessage(itemMessage, "input", input.Id), input, menuItem.LocalGroups);

                    foreach (MenuEvent inputEvent in input.Events.Concat(input.AllContents.SelectMany(p => p.Events)))
                    {
                        // Each offending event yields its own error, so an input with two such
                        // events reports twice.
                        if (inputEvent.EventTrigger == MenuEventTypes.User || inputEvent.EventTrigger == MenuEventTypes.OnPropertyChanged)
                        {
                            MenuDebugger.ReportError(new MenuDebugError(itemMessage, "Menu inputs with User and PropertyChange events in them are not supported for performance reasons.") { ItemId = input.Id });
                        }
                    }
                
                }


                // Check the events
                foreach (MenuEvent menuEvent in menuItem.Events)
                {
                    PassEvent(new MenuDebugMessage(itemMessage, "event", menuEvent.Id), menuEvent, menuItem.LocalGroups);
                }


                // Check the extensions
                foreach (IMenuExtension extenstion in menuItem.Extensions.Values)
                {
                    // Only extensions implementing IMenuExtensionDebug are checked. Each receives
                    // a message tagged with its runtime type name and does its own reporting.
                    if (extenstion is IMenuExtensionDebug)
                    {
                        ((IMenuExtensionDebug)extenstion).DebugParse(new MenuDebugMessage(itemMessage, "extensions", extenstion.GetType().Name));
                    }
                }



            }
        }

        /// <summary>
        /// Null or empty ids get a warning without a lookup; other ids are looked up with
        /// DoesMenuExist. Both outcomes are warnings, never errors.
        /// </summary>
        private void PassInherits(MenuDebugMessage message, string inherit)
        {
            if (String.IsNullOrEmpty(inherit))
            {
                MenuDebugger.ReportWarning(new MenuDebugWarning(message,"Inherited menu definitions can not be empty!"));
            }
            else
            {
                if (!DoesMenuExist(inherit))
                {
                    MenuDebugger.ReportWarning(new MenuDebugMenuNotFound(message,inherit));
                }
            }
        }
    }
}
