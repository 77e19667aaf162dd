using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Menus
{
    /// <summary>
    /// A group of menu items (a <c>group</c> element); it is shown when it holds a shown item.
    /// </summary>
    public class GroupMenuItem : MenuItem
    {
        public GroupMenuItem()
        { }

        public GroupMenuItem(XmlNode node, MenuLanguage language, MenuLibrary library, PluginManager pluginManager)
            : base(node, null, language, library, pluginManager)
        {
            IsDefaultFor = ActionParameter.SplitStringList(node.SelectSingleNode("@isDefaultFor")?.Value, true);
        }

        /// <summary>
        /// The handle paths whose options this group shows by default (the comma separated <c>isDefaultFor</c>).
        /// </summary>
        public List<string> IsDefaultFor { get; private set; } = new List<string>();

        public List<MenuItem> ChildMenuItems { get; } = new List<MenuItem>();

        public bool HasChildren
        {
            get { return ChildMenuItems.Count > 0; }
        }

        public override bool ShowMenuItem(bool showDisabledItems = false)
        {
            return base.ShowMenuItem(showDisabledItems) && ChildMenuItems.Any(item => item.ShowMenuItem(showDisabledItems));
        }
    }
}
