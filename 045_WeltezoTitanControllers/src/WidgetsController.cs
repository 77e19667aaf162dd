/*
 * Registers itself as the "Widgets" menu provider and answers its AvailableWindows action with a
 * list of widget windows, which this code leaves empty.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using System.Collections.Generic;
using System.Reflection;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Widgets")]
    public class WidgetsController : Controller
    {
        private MenuManager menu;

        public WidgetsController(MenuManager menu)
        {
            this.menu = menu;
            // Registration happens in the constructor, so the menu actions are available as soon
            // as the object exists.
            RegisterInterfaces();
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {
        }

        public static void LoadUserWidgets(MenuManager menu, IEnumerable<Assembly> libraries)
        {
        }

        /// <summary>
        /// Each call returns a new empty list, so a caller can change it without affecting later
        /// calls.
        /// </summary>
        [MenuAction("AvailableWindows")]
        public List<MenuItem> WidgetWindows()
        {

            return new List<MenuItem>();
        }

        public override string XmlNodeName
        {
            get
            {
                return "widgets";
            }
        }
    }
}
