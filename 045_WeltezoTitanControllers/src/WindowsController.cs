/*
 * Builds the list of layout windows offered by the "AvailableWindows" action. Menus in the library
 * whose id starts with the debug prefix are dropped, and only LayoutWindow instances become
 * MenuItems. Each item then gets a child link that inserts it first into "mainWindowStack", and
 * its MoveAfter is set to Clear.
 */
using Weltezo.Menus;
using Weltezo.Screens.Layout.Stack;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Titan.Controllers
{
	[MenuProvider("WindowsController")]
	public class WindowsController : Controller
	{
		private MenuManager menu;

		/// <summary>
		/// Any menu whose id begins with this prefix is left out of AvailableWindows.
		/// </summary>
		private const string DebugWindowNamespace = "Windows.Debug.";

		public WindowsController(MenuManager menu)
		{
			this.menu = menu;
			RegisterInterfaces();
		}

		public override void RegisterInterfaces()
		{
			Provider.RegisterProvider(this);
		}

		protected override void RefreshProperties()
		{
		}

		/// <summary>
		/// Return a list of available windows on the Windows button for the Native UI builds. Relevant for Nodal 6.x and Titan 15 and above. 
		/// </summary>
		[MenuAction("AvailableWindows")]
		public List<MenuItem> AvailableWindows()
		{
			return AddWindowMenuLinks(GetMenuItemsForWindows(menu.Library.Values.Where((IMenu menu) => !menu.Id.StartsWith(DebugWindowNamespace))));
		}

		[MenuAction("AvailableDebugWindows")]
		public List<MenuItem> AvailableDebugWindows()
		{
			return new List<MenuItem>();
		}

		protected static IEnumerable<MenuItem> GetMenuItemsForWindows(IEnumerable<IMenu> windows)
		{
			return windows.Where((IMenu window) => window is LayoutWindow)
				.Select((IMenu window) => new MenuItem
					(
						window.Id,
						window.Name,
						window.Name
					)
				);
		}

		protected static List<MenuItem> AddWindowMenuLinks(IEnumerable<MenuItem> menuItems)
		{
			// ToList is needed here because the lazy Select would build new MenuItems on every
			// enumeration, so the changes made in the loop would be lost.
			var result = menuItems.ToList();

			foreach (var item in result)
			{
				item.ChildMenuLinks.Add(new MenuLink(item.Id, "mainWindowStack", MenuLinkBehaviour.InsertFirst));
				item.MoveAfter = MenuMove.Clear;
			}

			return result;
		}

		public override string XmlNodeName
		{
			get
			{
				return "windows";
			}
		}
	}
}
