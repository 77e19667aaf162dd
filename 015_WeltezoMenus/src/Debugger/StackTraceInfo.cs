/*
 * Snapshot of one menu on a menu stack; MenuDebugger.StackTrace builds one for each id in the
 * watched stack. The constructor copies id, type, name and owner from the IMenu. It classes the
 * menu as RootMenu when it implements IRootMenu and as Menu otherwise.
 */
namespace Weltezo.Menus.Debugger
{
    /// <summary>
    /// Represents a menu item in a stack.
    /// </summary>
    public class StackTraceInfo
    {
        private StackTraceInfo.MenuClasses menuClass;
        /// <summary>
        /// menuId and owner start empty while menuType and menuName start null, though the
        /// constructor overwrites all four from the menu.
        /// </summary>
        private string menuId = string.Empty;
        private string menuType;
        private string menuName;
        private string owner = string.Empty;

        public StackTraceInfo(IMenu menu)
        {
            this.MenuId = menu.Id;
            // Any IRootMenu implementation maps to RootMenu, whatever its MenuType string says.
            this.MenuClass = (menu is IRootMenu) ? MenuClasses.RootMenu : MenuClasses.Menu;
            this.MenuType = menu.MenuType;
            this.MenuName = menu.Name;
            this.Owner = menu.Owner;
        }

        public string MenuId
        {
            get { return menuId; }
            set { menuId = value; }
        }


        public MenuClasses MenuClass
        {
            get { return menuClass; }
            set { menuClass = value; }
        }

        public string MenuType
        {
            get { return menuType; }
            set { menuType = value; }
        }

        public string MenuName
        {
            get { return menuName; }
            set { menuName = value; }
        }

        public string Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public enum MenuClasses
        {
            Menu,RootMenu
        }
    }
}
