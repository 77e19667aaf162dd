/*
 * Holds per-menu layout state: it parses the menu's screens element into its own layout library,
 * builds it, and resolves which layout or section a screen uses. Resolution searches this menu's
 * library, then the inherited menus depth-first, and for definitions finally the plugin's root
 * library. Entering and leaving the menu are forwarded to every indexed area's page collection,
 * and debug parsing checks only regions.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;
using Weltezo.Menus.Keyboard;

using Weltezo.Menus.Debugger;
using Weltezo.Menus.Debugger.Issues;

namespace Weltezo.Screens.Layout
{
	public class LayoutMenuExtension : IMenuExtension, IMenuExtensionDebug
	{
		internal LayoutDebugContainer layoutDebugger;

		private LayoutMenuPlugin menuSystemPlugin;
		private IMenu menu;

		protected LayoutLibrary layoutLibray = new LayoutLibrary();

		/// <summary>
		/// RootPlugin and Menu must be set before LoadXml, which reads RootPlugin.MenuSystem.
		/// </summary>
		public LayoutMenuExtension(LayoutMenuPlugin rootPlugin, IMenu menu, XmlNode node, MenuManager menuManager, MenuLanguage language)
		{
			this.RootPlugin = rootPlugin;
			this.Menu = menu;
			layoutDebugger = new LayoutDebugContainer(rootPlugin, menuManager, menu.Name);

			LoadXml(node, language);
		}

		public LayoutMenuPlugin RootPlugin
		{
			get
			{
				return menuSystemPlugin;
			}

			protected set
			{
				menuSystemPlugin = value;
			}
		}

		public IMenu Menu {
			get
			{
				return menu;
			}

			private set
			{
				menu = value;
			}

		}

		public MenuLibrary MenuLibrary {
			get {
				return Menu.Library;
			}
		}
		#region Parsing

		/// <summary>
		/// Reads the screens/screenRegion, screenLayout, screenLayoutLink, row and column children
		/// in that order. Links are filed as layouts, and top-level regions, rows and columns get
		/// ScreenLayoutPage.TopPage.
		/// </summary>
		public void LoadXml(XmlNode node, MenuLanguage language)
		{
			foreach (XmlNode screenRegion in node.SelectNodes("screens/screenRegion") )
			{
				ScreenLayoutRegion screenLayoutRegion = new ScreenLayoutRegion(RootPlugin.MenuSystem, screenRegion, language, ScreenLayoutPage.TopPage);
				layoutLibray.AddRegion(screenLayoutRegion);
			}

			foreach (XmlNode screenLayout in node.SelectNodes("screens/screenLayout") )
			{
				ScreenLayout currentScreenLayout = new ScreenLayout(RootPlugin.MenuSystem, screenLayout, language);
				layoutLibray.AddLayout(currentScreenLayout);
			}

			foreach (XmlNode screenLayoutLink in node.SelectNodes("screens/screenLayoutLink") )
			{
				ScreenLayoutLink currentScreenLayoutLink = new ScreenLayoutLink(RootPlugin.MenuSystem, screenLayoutLink, language);
				layoutLibray.AddLayout(currentScreenLayoutLink);
			}

			foreach (XmlNode screenLayout in node.SelectNodes("screens/row") )
			{
				ScreenLayoutRow currentScreenLayoutRow = new ScreenLayoutRow(RootPlugin.MenuSystem, screenLayout, language, ScreenLayoutPage.TopPage);
				layoutLibray.AddRow(currentScreenLayoutRow);
			}

			foreach (XmlNode screenLayout in node.SelectNodes("screens/column") )
			{
				ScreenLayoutColumn currentScreenLayoutCol = new ScreenLayoutColumn(RootPlugin.MenuSystem, screenLayout, language, ScreenLayoutPage.TopPage);
				layoutLibray.AddColumn(currentScreenLayoutCol);
			}
		}

		/// <summary>
		/// Builds every indexed area, nested ones included, in the order regions, layouts, rows,
		/// columns.
		/// </summary>
		public void OnBuild(MenuLanguage language)
		{
			foreach (ScreenLayoutArea region in layoutLibray.Regions)
			{
				region.Build(language);
			}

			foreach (ScreenLayoutArea layout in layoutLibray.Layouts)
			{
				layout.Build(language);
			}

			foreach (ScreenLayoutArea row in layoutLibray.Rows)
			{
				row.Build(language);
			}

			foreach (ScreenLayoutArea col in layoutLibray.Columns)
			{
				col.Build(language);
			}
		}
		#endregion

		#region Lookups

		/// <summary>
		/// First finds any layout for the screen, reference or definition, through this menu and
		/// its inherited menus; if none is found it throws. A reference is then resolved by its id
		/// to a definition (skipReferences), first in the menu chain and then in the root library;
		/// if that also fails it throws.
		/// </summary>
		public ScreenLayout GetLayout(string screenGroup, int screenIndex)
		{
			ScreenLayout layout = FindScreenLayout(null, screenGroup, screenIndex, false, false);

			if (layout == null)
			{
				throw new EllaLinException("Couldn't find a layout reference or defintion for the screen " + screenGroup + ":" + screenIndex.ToString() + " looking in menus starting at " + Menu.Id);
			}

			if(!layout.Definition)
			{
				string tempLayoutId = layout.Id;
				layout = FindScreenLayout(tempLayoutId, screenGroup, screenIndex, false, true);

				// If still not found search base config set
				if(layout == null)
				{
					// This extension's OnBuild never builds root-library layouts, so a layout
					// found here is built on every such lookup, using the language fetched from
					// the menu system's language library.
					layout = RootPlugin.RootLayoutLibrary.FindLayout(tempLayoutId, screenGroup, screenIndex, false, true);

					if (layout == null)
					{
						throw new EllaLinException("Couldn't find a definiton of the layout " + tempLayoutId + " discovered looking for sceeen " + screenGroup + ":" + screenIndex.ToString() + " looking in menus starting at " + Menu.Id);
					}

					// Build Layouts off the root
					layout.Build(RootPlugin.MenuSystem.LanguageLibrary.Lookup(string.Empty));
				}
			}
		
			return layout;
		}


		#region Lookup Helper functions
		/// <summary>
		/// Searches depth-first: this menu's library, then each inherited menu's extension in
		/// order, which in turn tries its own inherited menus; the first non-null result wins. Each
		/// inherited menu must carry a LayoutMenuExtension under the LayoutMenuPlugin key for the
		/// cast to succeed.
		/// </summary>
		ScreenLayout FindScreenLayout(string layoutId, string screenGroup, int screenIndex, bool skipDefinitions, bool skipReferences)
		{
			ScreenLayout layout = layoutLibray.FindLayout(layoutId, screenGroup, screenIndex, skipDefinitions, skipReferences);

			if(layout != null)
			{
				return layout;
			}

			foreach(IMenu baseMenu in Menu.InheritedMenus)
			{
				layout = ((LayoutMenuExtension)baseMenu.Extensions[typeof(LayoutMenuPlugin)]).FindScreenLayout(layoutId, screenGroup, screenIndex, skipDefinitions, skipReferences);
	
				if(layout != null)
				{
					return layout;
				}
			}

			return null;
		}

		/// <summary>
		/// The menu chain is searched before the root library. The references stack is shared, so
		/// entries pushed during the menu search stay when the root search runs.
		/// </summary>
		public ScreenLayoutSection FindScreenSectionReferencesAndDefintion(ScreenLayoutSection reference, string screenGroup, int screenIndex, Stack<ScreenLayoutSection> references)
		{
			ScreenLayoutSection section = FindScreenSectionReferencesAndDefintionInMenus(reference, screenGroup, screenIndex, references);
	
			if(section == null)
			{
				section = RootPlugin.RootLayoutLibrary.FindReferencesAndDefinition(reference, screenGroup, screenIndex, references);
			}

			return section;
		}

		/// <summary>
		/// Uses the same depth-first order as FindScreenLayout, with every search pushing onto one
		/// stack.
		/// </summary>
		ScreenLayoutSection FindScreenSectionReferencesAndDefintionInMenus(ScreenLayoutSection reference, string screenGroup, int screenIndex, Stack<ScreenLayoutSection> references)
		{
			ScreenLayoutSection section = layoutLibray.FindReferencesAndDefinition(reference, screenGroup, screenIndex, references);

			if(section != null)
			{
				return section;
			}

			foreach(IMenu baseMenu in Menu.InheritedMenus)
			{
				section = ((LayoutMenuExtension)baseMenu.Extensions[typeof(LayoutMenuPlugin)]).FindScreenSectionReferencesAndDefintionInMenus(reference, screenGroup, screenIndex, references);
	
				if(section != null)
				{
					return section;
				}
			}

			return null;
		}

		#endregion


		#endregion
		public void OnMenuLoaded(XmlNode xml)
		{
		}


		/// <summary>
		/// Layouts, rows, columns and regions alike are told through their page collections.
		/// </summary>
		public void OnEnteringMenu()
		{
			foreach(ScreenLayoutArea area in layoutLibray.Areas)
			{
				area.PageCollection.OnEnteringMenu();
			}
		}

		public void OnLeavingMenu()
		{
			foreach(ScreenLayoutArea area in layoutLibray.Areas)
			{
				area.PageCollection.OnLeavingMenu();
			}
		}

		public void OnItemPageChange(PageChangedEventArgs e)
		{
		}

		/// <summary>
		/// Only regions are checked, and only when a debugger exists.
		/// </summary>
		public void DebugParse(MenuDebugMessage message)
		{
			if(layoutDebugger != null)
			{
				foreach(ScreenLayoutArea region in layoutLibray.Regions)
				{
					layoutDebugger.PassRegion(message, region);
				}
			}
		}

		public void Dispose()
		{
		}
	}
}
