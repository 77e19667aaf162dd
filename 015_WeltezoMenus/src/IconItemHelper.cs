using System;
using System.Collections.Generic;
using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Menus
{
    /// <summary>
    /// One icon of a caption: its key, the property that selects it and its alignment.
    /// </summary>
    public class MenuCaptionIcon
    {
        public string Key { get; set; }

        public string IconBinding { get; set; }

        public MenuIconHorizontalAlignment Alignment { get; set; }
    }

    /// <summary>
    /// The icons of a menu item or caption, and which one shows. In XML: an <c>icon</c> attribute,
    /// or <c>icons/icon</c> elements (<c>id</c>, <c>align</c>) with an <c>iconProperty</c> attribute
    /// whose value picks the icon id.
    /// </summary>
    public class IconItemHelper
    {
        private readonly Dictionary<string, MenuCaptionIcon> icons = new Dictionary<string, MenuCaptionIcon>();
        private readonly ICaptionIconActionDriver driver;
        private string iconId;

        public IconItemHelper()
        { }

        public IconItemHelper(ICaptionIconActionDriver driver)
        {
            this.driver = driver;
        }

        public event EventHandler IconChanged;

        public string IconId
        {
            get { return iconId; }
            set
            {
                if (iconId != value)
                {
                    iconId = value;
                    IconChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The icon that shows, or null.
        /// </summary>
        public MenuCaptionIcon Icon
        {
            get { return iconId != null && icons.TryGetValue(iconId, out var icon) ? icon : null; }
        }

        public bool IconsDefined
        {
            get { return icons.Count > 0; }
        }

        /// <summary>
        /// The property whose value is the icon id, or null.
        /// </summary>
        public string BoundPropertyName { get; private set; }

        public void AddIcon(string id, MenuCaptionIcon icon)
        {
            icons[id] = icon;
        }

        public void LoadXml(XmlNode node, MenuLanguage language)
        {
            var iconNode = node.SelectSingleNode("@icon");
            if (iconNode != null)
            {
                AddIcon(iconNode.Value, new MenuCaptionIcon { Key = iconNode.Value });
                IconId = iconNode.Value;
            }

            foreach (XmlNode item in node.SelectNodes("icons/icon"))
            {
                var id = item.SelectSingleNode("@id")?.Value;
                if (id == null)
                {
                    continue;
                }
                var align = item.SelectSingleNode("@align");
                AddIcon(id, new MenuCaptionIcon
                {
                    Key = id,
                    Alignment = align == null ? MenuIconHorizontalAlignment.Left : (MenuIconHorizontalAlignment)Enum.Parse(typeof(MenuIconHorizontalAlignment), align.Value)
                });
            }

            var propertyNode = node.SelectSingleNode("@iconProperty");
            if (propertyNode != null)
            {
                BoundPropertyName = propertyNode.Value;
                driver?.AddIconPropertyChangeHandler(this);
            }
        }

        /// <summary>
        /// An event script that updates the icon of item <paramref name="itemId"/> when the bound property changes.
        /// </summary>
        public MenuEvent GetPropertyFollowingMenuAction(string itemId)
        {
            var menuEvent = new MenuEvent { EventTrigger = MenuEventTypes.OnPropertyChanged };
            menuEvent.PropertyId = BoundPropertyName;
            menuEvent.Script = string.Format("Menu.Icon.SetIconFromProperty(CurrentMenu, \"{0}\")", itemId);
            return menuEvent;
        }
    }
}
