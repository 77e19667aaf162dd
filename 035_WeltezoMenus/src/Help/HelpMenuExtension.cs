using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Menus.Help
{
    /// <summary>
    /// The help topic of a menu or item (<c>&lt;help topic="..."/&gt;</c>).
    /// </summary>
    public class HelpMenuExtension : IMenuExtension
    {
        public string Topic { get; private set; }

        public void LoadXml(XmlNode node, MenuLanguage language)
        {
            // The path is relative to node. Topic is null when the help element or its topic
            // attribute is absent.
            Topic = node.SelectSingleNode("help/@topic")?.Value;
        }

        /// <summary>
        /// The remaining hooks do nothing, so Topic keeps whatever LoadXml read.
        /// </summary>
        public void OnMenuLoaded(XmlNode node)
        { }

        public void OnEnteringMenu()
        { }

        public void OnLeavingMenu()
        { }

        public void OnItemPageChange(PageChangedEventArgs e)
        { }

        public void OnBuild(MenuLanguage language)
        { }

        public void Dispose()
        { }
    }
}
