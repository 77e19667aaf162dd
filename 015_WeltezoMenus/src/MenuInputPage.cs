using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Menus
{
    /// <summary>
    /// A page of a <see cref="MenuInput"/>; its <c>rangeSelect</c> attribute turns range selection on for the page.
    /// </summary>
    public class MenuInputPage : ActionMenuItemPage
    {
        public MenuInputPage(XmlNode node, MenuLibrary library)
            : base(node, library)
        { }

        public bool RangeSelectEnabled { get; set; }

        public override void LoadXml(XmlNode node, MenuLanguage language)
        {
            var rangeSelect = node.SelectSingleNode("@rangeSelect");
            if (rangeSelect != null)
            {
                RangeSelectEnabled = bool.Parse(rangeSelect.Value);
            }
            base.LoadXml(node, language);
        }
    }

    /// <summary>
    /// The key where a range selection started: its key class, group and index.
    /// </summary>
    public struct MenuInputItemId
    {
        public static readonly MenuInputItemId Empty = new MenuInputItemId();

        public MenuInputItemId(string id, string group, int index)
        {
            Id = id;
            Group = group;
            Index = index;
        }

        public string Id { get; private set; }

        public string Group { get; private set; }

        public int Index { get; private set; }

        public bool IsEmpty()
        {
            return Id == null;
        }
    }
}
