/*
 * Menu type classes and their factories for two system menus. Each sets its own MenuType string on
 * construction; an abstract menu is only a placeholder that refuses to be built, and each factory
 * simply constructs its menu type.
 */
using System;
using Weltezo.Menus.Language;

namespace Weltezo.Menus
{
    /// <summary>
    /// Marks a menu id that must be given a concrete implementation before use.
    /// </summary>
    public class AbstractMenu : SystemMenu
    {
        public const string MenuTypeAbstract = "abstractMenu";

        public AbstractMenu(string id, MenuLibrary parentLibrary, PluginManager pluginManager) : base(id, parentLibrary, pluginManager)
        {
            MenuType = MenuTypeAbstract;
        }

        /// <summary>
        /// Always throws, so any attempt to build a menu that is still abstract fails with its id
        /// in the message.
        /// </summary>
        public override void Build(MenuLanguage language)
        {
            throw new InvalidOperationException(string.Format("Attempt to build abstract menu {0}. An abstract menu must have an implementation before it can be built.", Id));
        }
    }

    /// <summary>
    /// Creates AbstractMenu instances for whoever constructs menus through IMenuFactory.
    /// </summary>
    public class AbstractMenuFactory : IMenuFactory
    {
        public IMenu New(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
        {
            return new AbstractMenu(id, parentLibrary, pluginManager);
        }
    }

    /// <summary>
    /// Differs from the base system menu only in its MenuType value.
    /// </summary>
    public class MainMenu : SystemMenu
    {
        public const string MenuTypeMain = "mainMenu";

        public MainMenu(string id, MenuLibrary parentLibrary, PluginManager pluginManager) : base(id, parentLibrary, pluginManager)
        {
            MenuType = MenuTypeMain;
        }
    }

    /// <summary>
    /// Creates MainMenu instances through the same factory interface.
    /// </summary>
    public class MainMenuFactory : IMenuFactory
    {
        public IMenu New(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
        {
            return new MainMenu(id, parentLibrary, pluginManager);
        }
    }
}
