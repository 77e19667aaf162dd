using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Menus
{
    /// <summary>
    /// Base of the menu types the menu system itself knows by element name (rootMenu,
    /// shutdownMenu, templateMenu, mainMenu, abstractMenu). A main menu is bound to the stack
    /// <see cref="StackId"/>.
    /// </summary>
    public class SystemMenu : Menu
    {
        public SystemMenu(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
            : base(id, parentLibrary, pluginManager)
        { }

        /// <summary>
        /// The stack a main menu opens on (the <c>stack</c> attribute).
        /// </summary>
        public string StackId { get; set; }

        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            StackId = node.SelectSingleNode("@stack")?.Value ?? StackId;
            base.LoadXml(node, language);
        }
    }

    /// <summary>
    /// A menu at the root of a stack: moving up stops at it.
    /// </summary>
    public interface IRootMenu : IMenu
    { }

    public class RootMenu : SystemMenu, IRootMenu
    {
        public const string MenuTypeRoot = "rootMenu";

        public RootMenu(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
            : base(id, parentLibrary, pluginManager)
        {
            MenuType = MenuTypeRoot;
        }
    }

    public class RootMenuFactory : IMenuFactory
    {
        public IMenu New(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
        {
            return new RootMenu(id, parentLibrary, pluginManager);
        }
    }

    /// <summary>
    /// The menu shown while the console shuts down.
    /// </summary>
    public class ShutdownMenu : SystemMenu
    {
        public const string MenuTypeShutdown = "shutdownMenu";

        public ShutdownMenu(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
            : base(id, parentLibrary, pluginManager)
        {
            MenuType = MenuTypeShutdown;
        }
    }

    public class ShutdownMenuFactory : IMenuFactory
    {
        public IMenu New(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
        {
            return new ShutdownMenu(id, parentLibrary, pluginManager);
        }
    }

    /// <summary>
    /// A piece of menu that other menus take in through <c>inherit/template</c>: only its XML is
    /// kept, and each inheriting menu loads it as part of its own body.
    /// </summary>
    public class TemplateMenu : SystemMenu
    {
        public const string MenuTypeTemplate = "templateMenu";

        public TemplateMenu(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
            : base(id, parentLibrary, pluginManager)
        {
            MenuType = MenuTypeTemplate;
        }

        public XmlNode TemplateNode { get; set; }

        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            TemplateNode = node;
        }
    }

    public class TemplateMenuFactory : IMenuFactory
    {
        public IMenu New(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
        {
            return new TemplateMenu(id, parentLibrary, pluginManager);
        }
    }
}

namespace Weltezo.Menus
{
    public class MenuFactory : IMenuFactory
    {
        public IMenu New(string id, MenuLibrary parentLibrary, PluginManager pluginManager)
        {
            return new Menu(id, parentLibrary, pluginManager);
        }
    }
}
