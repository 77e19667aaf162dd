/*
 * Attaches screen layouts to a single menu. The constructor parses the menu's screens XML into
 * this menu's own LayoutLibrary, and OnBuild later builds each indexed region, layout, row and
 * column. GetLayout resolves a screen group and index in two stages. It first finds any visible
 * match, reference or definition. If that match is a reference, it then searches for a definition
 * under the reference's id in this menu, then in its inherited menus depth first, and finally in
 * the plugin's root library. Section lookups follow the same chain and collect references on a
 * shared stack. Entering and leaving the menu are forwarded to the page collection of every
 * indexed area.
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

    using Wintellect.PowerCollections;
    using Weltezo.Menus.Providers;
    using Weltezo.Menus.Events;

    public class LayoutMenuExtension : IMenuExtension, IMenuExtensionDebug
    {
        /// <summary>
        /// Holds only the areas declared in this menu's XML. Inherited menus keep their own
        /// libraries and are searched through their own extensions.
        /// </summary>
        protected LayoutLibrary layoutLibray = new LayoutLibrary();
        internal LayoutDebugContainer layoutDebugger;
        LayoutMenuPlugin menuSystemPlugin;
        IMenu menu;

        public LayoutMenuExtension(LayoutMenuPlugin rootPlugin, IMenu menu, XmlNode node, MenuManager menuManager, MenuLanguage language)
        {
            this.RootPlugin = rootPlugin;
            this.Menu = menu;

            layoutDebugger = new LayoutDebugContainer(rootPlugin, menuManager, menu.Name);

            // LoadXml reads RootPlugin.MenuSystem, so RootPlugin must already be assigned at this
            // point.
            LoadXml(node, language);
        }

        #region Properties

        public LayoutMenuPlugin RootPlugin
        {
            get { return menuSystemPlugin; }
            protected set { menuSystemPlugin = value; }
        }

        public IMenu Menu
        {
            get { return menu; }
            private set { menu = value; }
        }

        public MenuLibrary MenuLibrary
        {
            get { return Menu.Library; }
        }

        #endregion Properties

        #region IMenuExtention Functions

        /// <summary>
        /// Element paths are relative to the menu node. Regions, rows and columns are created on
        /// the top page. Layout links are indexed with the layouts because they go through
        /// AddLayout.
        /// </summary>
        public void LoadXml(XmlNode node, MenuLanguage language)
        {
            #region Load Regions

            foreach (XmlNode xml in node.SelectNodes("screens/screenRegion"))
            {
                ScreenLayoutRegion section = new ScreenLayoutRegion(RootPlugin.MenuSystem, xml, language, ScreenLayoutPage.TopPage);

                layoutLibray.AddRegion(section);
            }

            #endregion

            #region Load ScreenLayouts

            foreach (XmlNode xml in node.SelectNodes("screens/screenLayout"))
            {
                ScreenLayout layout = new ScreenLayout(RootPlugin.MenuSystem, xml, language);

                layoutLibray.AddLayout(layout);
            }

            #endregion

            #region Load ScreenLayoutLinks

            foreach (XmlNode xml in node.SelectNodes("screens/screenLayoutLink"))
            {
                ScreenLayoutLink layout = new ScreenLayoutLink(RootPlugin.MenuSystem, xml, language);

                layoutLibray.AddLayout(layout);

            }
            #endregion

            #region Load Rows

            foreach (XmlNode xml in node.SelectNodes("screens/row"))
            {
                ScreenLayoutRow row = new ScreenLayoutRow(RootPlugin.MenuSystem, xml, language, ScreenLayoutPage.TopPage);

                layoutLibray.AddRow(row);
            }

            #endregion

            #region Load Columns

            foreach (XmlNode xml in node.SelectNodes("screens/column"))
            {
                ScreenLayoutColumn column= new ScreenLayoutColumn(RootPlugin.MenuSystem, xml,language, ScreenLayoutPage.TopPage);
                layoutLibray.AddColumn(column);
            }
        #endregion
        }

        /// <summary>
        /// Builds only what this menu's library indexes. Layouts taken from the root library are
        /// built on demand in GetLayout instead.
        /// </summary>
        public void OnBuild(MenuLanguage language)
        {
            foreach (ScreenLayoutArea layout in layoutLibray.Regions)
            {
                layout.Build(language);
            }

            foreach (ScreenLayoutArea layout in layoutLibray.Layouts)
            {
                layout.Build(language);
            }

            foreach (ScreenLayoutArea layout in layoutLibray.Rows)
            {
                layout.Build(language);
            }

            foreach (ScreenLayoutArea layout in layoutLibray.Columns)
            {
                layout.Build(language);
            }
        }

        /// <summary>
        /// Returns the layout for the given group and index 
        /// </summary>
        public ScreenLayout GetLayout(string screenGroup, int screenIndex)
        {
            // Find the Defintion of this layout
            ScreenLayout rootLayout = FindScreenLayout(null, screenGroup, screenIndex, false, false);

            #region Error checking

            // The first pass uses a null id and no skip flags, so any visible area that matches
            // the group and index counts, whether reference or definition.
            if (rootLayout == null)
            {
                throw new EllaLinException("Couldn't find a layout reference or defintion for the screen " + screenGroup + ":" + screenIndex + " looking in menus starting at " + Menu.Id);
            }
            #endregion

            if (!rootLayout.Definition)
            {
                // The reference's id drives the second pass. With skipReferences set, only
                // definitions can match.
                string id = rootLayout.Id;

                rootLayout = FindScreenLayout(id, screenGroup, screenIndex, false, true);

                if (rootLayout == null)
                {
                    ScreenLayout globalExternalLayout = RootPlugin.RootLayoutLibrary.FindLayout(id, screenGroup, screenIndex, false, true);

                    if(globalExternalLayout == null)
                    {
                        throw new EllaLinException("Couldn't find a definiton of the layout " + id + " discovered looking for sceeen " + screenGroup + ":" + screenIndex + " looking in menus starting at " + Menu.Id);
                    }

                    // OnBuild here covers only this menu's library, so a layout found in the root
                    // library is built at the point of use.
                    globalExternalLayout.Build(RootPlugin.MenuSystem.LanguageLibrary.Lookup(string.Empty));

                    rootLayout = globalExternalLayout;
                }
            }

            return rootLayout;
        }

        /// <summary>
        /// Find Best Screen Layout support reference and defintions
        /// </summary>
        private ScreenLayout FindScreenLayout(string layoutId, string screenGroup, int screenIndex, bool skipDefinitions, bool skipReferences)
        {
            // The search passes layoutId here, so matching uses the id, screen group, index and
            // the skip flags.
            ScreenLayout layout = layoutLibray.FindLayout(layoutId, screenGroup, screenIndex, skipDefinitions, skipReferences);

            // The local library is checked first, so a layout declared in this menu hides any with
            // the same match in inherited menus.
            if (layout != null)
            {
                return layout;
            }

            // Inherited menus are searched depth first, each through its own inherited menus, and
            // the first hit wins. The cast requires every inherited menu to hold a
            // LayoutMenuExtension under the LayoutMenuPlugin key.
            foreach (IMenu inheritedMenu in Menu.InheritedMenus)
            {
                layout = ((LayoutMenuExtension)inheritedMenu.Extensions[typeof(LayoutMenuPlugin)]).FindScreenLayout(layoutId, screenGroup, screenIndex, skipDefinitions, skipReferences);

                if(layout != null)
                {
                    return layout;
                }
            }
 
            return null;
        }

        /// <summary>
        /// The same references stack is passed through every menu level and the root library, so
        /// references found at each level accumulate in the order they were found.
        /// </summary>
        public ScreenLayoutSection FindScreenSectionReferencesAndDefintion(ScreenLayoutSection reference, string screenGroup, int screenIndex, Stack<ScreenLayoutSection> references)
        {
            ScreenLayoutSection result = FindScreenSectionReferencesAndDefintionInMenus(reference, screenGroup, screenIndex, references);

            if (result == null)
            {
                return RootPlugin.RootLayoutLibrary.FindReferencesAndDefinition(reference, screenGroup, screenIndex, references);
            }

            return result;
        }

        private ScreenLayoutSection FindScreenSectionReferencesAndDefintionInMenus(ScreenLayoutSection reference, string screenGroup, int screenIndex, Stack<ScreenLayoutSection> references)
        {
            ScreenLayoutSection layout = layoutLibray.FindReferencesAndDefinition(reference, screenGroup, screenIndex, references);

            if (layout != null)
            {
                return layout;
            }

            foreach (IMenu inheritedMenu in Menu.InheritedMenus)
            {
                // Recurses through each inherited menu's own chain, in the same order as
                // FindScreenLayout.
                layout = ((LayoutMenuExtension)inheritedMenu.Extensions[typeof(LayoutMenuPlugin)]).FindScreenSectionReferencesAndDefintionInMenus(reference, screenGroup, screenIndex, references);

                if (layout != null)
                {
                    return layout;
                }
            }

            return null;
        }

        public void OnMenuLoaded(XmlNode xml)
        {
        }

        public void OnEnteringMenu()
        {
            #region Fire All Loaded Events
            
            // Areas is a snapshot that includes nested areas and regions, so each indexed area's
            // page collection is notified.
            foreach (ScreenLayoutArea layoutArea in layoutLibray.Areas)
            {
                layoutArea.PageCollection.OnEnteringMenu();
            }
            
            #endregion
        }

        public void OnLeavingMenu()
        {
            #region Fire OnClosing to all the Action Events
           
            foreach (ScreenLayoutArea layoutArea in layoutLibray.Areas)
            {
                layoutArea.PageCollection.OnLeavingMenu();
            }
            
            #endregion
        }

        public void OnItemPageChange(PageChangedEventArgs e)
        {
            // Do nothing
        }

        #endregion

        #region IMenuExtensionDebug

        /// <summary>
        /// Only regions are handed to the debugger. Layouts, rows and columns are not parsed here.
        /// </summary>
        public void DebugParse(MenuDebugMessage message)
        {
            if (layoutDebugger != null)
            {
                foreach (ScreenLayoutArea region in layoutLibray.Regions)
                {
                    layoutDebugger.PassRegion(message, region);
                }
            }
        }

        #endregion IMenuExtensionDebug
    }
}
