/*
 * Registers the window menu type, hands each menu a LayoutMenuExtension, and keeps the root layout
 * library and a registry of known control names. OnRegister must run first, since it stores the
 * MenuManager that loading and the extensions use. LoadXmlDocument fills the root library from the
 * document's top-level screen layouts and opens each window with its two stacks.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;

using Weltezo.Menus;
using Weltezo.Menus.Language;
using Weltezo.Menus.Property;
using Weltezo.Menus.Keyboard;

using Weltezo.Screens.Layout.Stack;

namespace Weltezo.Screens.Layout
{
	public class LayoutMenuPlugin : IMenuPlugin
	{
		MenuManager menuManager;
		LayoutLibrary rootlayoutLibrary = new LayoutLibrary();
		/// <summary>
		/// Names added by RegisterKnownControl; the debug checks query it through ControlExists.
		/// </summary>
		HashSet<string> knownControlIds = new HashSet<string>();

		public static string PluginId
		{
			get
			{
				return "Weltezo.Screens.Layout.LayoutPlugin";
			}
		}

		public void LoadXmlDocument(XmlDocument xmlDoc, MenuLanguage language)
		{
			foreach(XmlNode screenLayout in xmlDoc.SelectNodes("/weltezo.menus/screens/screenLayout") )
			{
				ScreenLayout currentScreenLayout = new ScreenLayout(MenuSystem, screenLayout, language);
				RootLayoutLibrary.AddLayout(currentScreenLayout);
			}

			// No menu enters the root areas, so their page collections are entered once here.
			foreach (ScreenLayoutArea area in RootLayoutLibrary.Areas)
			{
				area.PageCollection.OnEnteringMenu();
			}

			foreach(XmlNode window in xmlDoc.SelectNodes("/weltezo.menus/window") )
			{
				// Expects the factory registered in OnRegister to produce a LayoutWindow for the
				// window element.
				LayoutWindow newWindow = MenuSystem.OpenMenu(window) as LayoutWindow;

				// The context menu stack is named "<window id>.Menu": it takes input, has minimum
				// level 0, starts disabled, and loads menus from a menuStack child when present.
				newWindow.ContextMenuStack = MenuSystem.CreateStack(newWindow.Id + ".Menu");

				newWindow.ContextMenuStack.EnabledForInput = true;
				newWindow.ContextMenuStack.MinimumStackLevel = 0;
				newWindow.ContextMenuStack.Enabled = false;

				XmlNode stackNode = window.SelectSingleNode("menuStack");

				if(stackNode != null)
				{
					newWindow.ContextMenuStack.LoadStackMenus(stackNode);
				}


				newWindow.LayoutStack = MenuSystem.CreateStack(newWindow.Id + ".Layout");
				newWindow.LayoutStack.EnabledForInput = true;

				// The layout stack is published as the property "<window id>.LayoutStack" before
				// its menus are loaded.
				MenuSystem.Executor.RegisterProperty(newWindow.Id + ".LayoutStack", newWindow.LayoutStack);

				newWindow.LayoutStack.MinimumStackLevel = 0;
				newWindow.LayoutStack.Enabled = false;

				stackNode = window.SelectSingleNode("layoutStack");

				if(stackNode != null)
				{
					newWindow.LayoutStack.LoadStackMenus(stackNode);
				}

			}
		}

		#region IMenuSystemPlugin Implementation
		public IMenuExtension LoadMenuXml(Menu menu, XmlNode node, MenuLanguage language)
		{
			return new LayoutMenuExtension(this, menu, node, MenuSystem, language);
		}

		public IMenuExtension LoadActionXml(ActionEventsBase item, XmlNode node, MenuLanguage language)
		{
			return null;
		}

		public LayoutLibrary RootLayoutLibrary
		{
			get
			{
				return rootlayoutLibrary;
			}

			set
			{
				rootlayoutLibrary = value;
			}
		}

		#endregion

		public MenuManager MenuSystem
		{
			get
			{
				return menuManager;
			}

			set 
			{
				menuManager = value;
			}
		}

		public void OnRegister(MenuManager menuManager)
		{
			this.MenuSystem = menuManager;

			this.MenuSystem.RegisterMenuType("window", new LayoutWindowFactory());
		}

		public XmlSchema GetSchema() 
		{
			return MenuManager.LoadMenuSchema(System.Reflection.Assembly.GetExecutingAssembly(), "Weltezo.Screens.Layout.Schemas.Weltezo.Workspaces.xsd");
		}

		public bool CanPushMenu(MenuStack stack, string menuId)
		{
			return true;
		}

		public HashSet<string> KnownControlIds 
		{
			get
			{
				return knownControlIds;
			}
		}

		/// <summary>
		/// The set ignores duplicates, and names compare case-sensitively.
		/// </summary>
		public void RegisterKnownControl(string name)
		{
			knownControlIds.Add(name);
		}

		public bool ControlExists(string name)
		{
			return knownControlIds.Contains(name);
		}
	}
}
