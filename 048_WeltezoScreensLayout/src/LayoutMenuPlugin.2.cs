/*
 * Menu plugin that owns the global root layout library and the set of known control ids.
 * OnRegister must run before loading, because LoadXmlDocument and LoadMenuXml read MenuSystem;
 * OnRegister also registers the window menu type. LoadXmlDocument loads the document-level screen
 * layouts into the root library and opens each window element. Each window gets a context-menu
 * stack and a layout stack, both starting disabled. Per-menu layout XML is handed to a new
 * LayoutMenuExtension, which falls back to the root library when its own menus have no match.
 */
namespace Weltezo.Screens.Layout
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using Weltezo.Menus;
    using Weltezo.Menus.Debugger;
    using Weltezo.Menus.Extension;
    using Weltezo.Menus.Language;
    using Weltezo.Menus.Debugger.Issues;
    using Weltezo.Menus.Debugger.Location;
    using System.Xml.Schema;
    using System.Reflection;
    using Wintellect.PowerCollections;

    using System.Linq;
    using Weltezo.Screens.Layout.Stack;

    public class LayoutMenuPlugin : IMenuPlugin
    {
        /// <summary>
        /// Shared last-resort library for lookups made by every LayoutMenuExtension.
        /// </summary>
        LayoutLibrary rootlayoutLibrary = new LayoutLibrary();
        private HashSet<string> knownControlIds = new HashSet<string>();
        
        MenuManager menuManager;

        #region Static Methods

        static public string PluginId
        {
            get { return "Weltezo.Screens.Layout.LayoutPlugin"; }
        }

        #endregion

        #region IMenuPlugIn Methods

        public void LoadXmlDocument(XmlDocument xmlDoc, MenuLanguage language)
        {
            #region Load Global Search Layouts
            foreach (XmlNode xml in xmlDoc.SelectNodes("/weltezo.menus/screens/screenLayout"))
            {
                ScreenLayout layout = new ScreenLayout(this.MenuSystem, xml, language);

                rootlayoutLibrary.AddLayout(layout);
            }

            // No LayoutMenuExtension forwards entering events to the root library, so root areas
            // are notified once here, right after loading.
            foreach (ScreenLayoutArea layout in rootlayoutLibrary.Areas)
            {
                layout.PageCollection.OnEnteringMenu();
            }

            #endregion

            #region Load Windows from Stacks

            foreach (XmlNode node in xmlDoc.SelectNodes("/weltezo.menus/window"))
            {
                // Relies on the factory registered for "window" in OnRegister producing a
                // LayoutWindow.
                LayoutWindow window = MenuSystem.OpenMenu(node) as LayoutWindow;
                // Stack names derive from the window id, so every window gets its own ".Menu" and
                // ".Layout" stacks.
                window.ContextMenuStack = MenuSystem.CreateStack(window.Id + ".Menu");
                window.ContextMenuStack.MinimumStackLevel = 0;
                window.ContextMenuStack.Enabled = false;

                XmlNode personalityNode = node.SelectSingleNode("menuStack");
                if(personalityNode != null)
                {
                    window.ContextMenuStack.LoadStackMenus(personalityNode);
                }

                window.LayoutStack = MenuSystem.CreateStack(window.Id + ".Layout");
                // Exposes the layout stack to the executor under the window id plus
                // ".LayoutStack".
                MenuSystem.Executor.RegisterProperty(window.Id + ".LayoutStack", window.LayoutStack);
                window.LayoutStack.MinimumStackLevel = 0;
                window.LayoutStack.Enabled = false;

                XmlNode layoutNode = node.SelectSingleNode("layoutStack");
                if (layoutNode != null)
                {
                    window.LayoutStack.LoadStackMenus(layoutNode);
                }
            }

            #endregion
        }

        public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, MenuLanguage language) 
        {
            return new LayoutMenuExtension(this, menu, node, this.MenuSystem, language);
        }

        public LayoutLibrary RootLayoutLibrary
        {
            get { return rootlayoutLibrary; }
            set { rootlayoutLibrary = value; }
        }

        public MenuManager MenuSystem
        {
            get { return menuManager; }
            set { menuManager = value; }
        }

        public void OnRegister(MenuManager menuManager)
        {
            this.MenuSystem = menuManager;

            this.MenuSystem.RegisterMenuType("window", new LayoutWindowFactory());
        }

        /// <summary>
        /// Get the XSD schema for the manager to validate against all the xml files  
        /// </summary>
        /// <returns>The schema for validation</returns>
        public XmlSchema GetSchema()
        {
            return MenuManager.LoadMenuSchema(Assembly.GetExecutingAssembly(), "Weltezo.Screens.Layout.Schemas.Weltezo.Workspaces.xsd");
        }

        /// <summary>
        /// Any menu may be pushed onto any stack.
        /// </summary>
        public bool CanPushMenu(MenuStack stack, string menuId) { return true; }

        #endregion

        #region Know Controls

        public HashSet<string> KnownControlIds
        {
            get { return knownControlIds; }
        }

        /// <summary>
        /// The HashSet ignores duplicate names. Lookups use the default string comparer, so they
        /// are case-sensitive.
        /// </summary>
        public void RegisterKnownControl(string name)
        {
            knownControlIds.Add(name);
        }

        public bool ControlExists(string name)
        {
            return knownControlIds.Contains(name);
        }

        #endregion
    }
}
