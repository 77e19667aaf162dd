using System;

namespace Weltezo.Menus
{
    /// <summary>
    /// Notice raised when a menu changes; RefreshItemsOnly set to true limits the refresh to the
    /// affected menu items.
    /// </summary>
    public class MenuChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Window elements tied to a menu item requested
        /// the refresh of that menu item only.
        /// </summary>
        private bool updateItemsOnly;

        public MenuChangedEventArgs() 
        {
        }

        public MenuChangedEventArgs(bool refreshItems)
        {
            RefreshItemsOnly = refreshItems;
        }

        public bool RefreshItemsOnly
        {
            get { return updateItemsOnly; }
            set { updateItemsOnly = value; }
        }

        private static MenuChangedEventArgs empty = new MenuChangedEventArgs();

        /// <summary>
        /// Hides EventArgs.Empty so callers get a typed instance; it is one shared object, so
        /// setting RefreshItemsOnly on it changes it for every user.
        /// </summary>
        static public new MenuChangedEventArgs Empty {
            get { return empty; }
        }
    }

}
