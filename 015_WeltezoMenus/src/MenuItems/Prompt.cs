/*
 * Defines a menu item that differs from the base menu item only in its default move, which is
 * hold; both constructors just defer to the base.
 */
namespace Weltezo.Menus.MenuItems
{
    internal class Prompt : MenuItem
    {
        #region construction and finalization
        //base menu constructor
        public Prompt(MenuLibrary library, PluginManager pluginManager) : base(library, pluginManager)
        {
        }

        //derived menu constructor
        public Prompt()
        {
        }
        #endregion construction and finalization

        #region virtual function overrides
        /// <summary>
        /// The return type allows null, but this override always returns hold.
        /// </summary>
        protected override MenuMove? DefaultMenuMove()
        {
            return MenuMove.hold;
        }
        #endregion virtual function overrides
    }
}
