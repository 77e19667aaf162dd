using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Linq;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;

namespace Weltezo.Menus
{
    /// <summary>
    /// Base of menus and menu items: their library, the menus they link to, where the stack moves
    /// after a selection, and access to the menu properties through <see cref="ProviderBase.Executor"/>.
    /// </summary>
    public abstract class ActionMenuBase : ActionEventsBase, IComparable
    {
        private readonly List<MenuLink> childMenuLinks = new List<MenuLink>();
        private MenuMove? moveAfter;

        public ActionMenuBase()
        { }

        public ActionMenuBase(MenuLibrary library)
        {
            Library = library;
        }

        public MenuLibrary Library { get; set; }

        /// <summary>
        /// The group the item belongs to, or null.
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// Items sort by this index (the <c>sortIndex</c> attribute).
        /// </summary>
        public double SortIndex { get; set; }

        /// <summary>
        /// The line of the menu file the item came from, for the debugger; 0 when unknown.
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// After a selection the stack stays where it is.
        /// </summary>
        public bool Hold
        {
            get { return MoveAfter == MenuMove.hold; }
        }

        public int CompareTo(object obj)
        {
            return SortIndex.CompareTo(((ActionMenuBase)obj).SortIndex);
        }

        /// <summary>
        /// Reads the <c>after</c> attribute (a <see cref="MenuMove"/> name); null when absent.
        /// </summary>
        protected static MenuMove? LoadAfterAttribute(XmlNode node)
        {
            var after = node?.SelectSingleNode("@after");
            return after == null ? (MenuMove?)null : (MenuMove)Enum.Parse(typeof(MenuMove), after.Value);
        }

        /// <summary>
        /// Reads the <c>sortIndex</c> attribute; 0 when absent.
        /// </summary>
        protected static double LoadSortIndexAttribute(XmlNode node)
        {
            var sortIndex = node?.SelectSingleNode("@sortIndex");
            return sortIndex == null ? 0 : double.Parse(sortIndex.Value, CultureInfo.InvariantCulture);
        }

        public virtual List<MenuLink> ChildMenuLinks
        {
            get { return childMenuLinks; }
        }

        /// <summary>
        /// Where the stack moves after a selection; null leaves it to the menu link.
        /// </summary>
        public virtual MenuMove? MoveAfter
        {
            get { return moveAfter; }
            set { moveAfter = value; }
        }

        /// <summary>
        /// Reads the <c>after</c>, <c>sortIndex</c> and <c>group</c> attributes, the <c>menuLink</c>
        /// elements (one onto the touch stack is a <see cref="PopUpMenuLink"/>), then the events.
        /// </summary>
        public override void LoadXml(XmlNode node, Language.MenuLanguage language)
        {
            MoveAfter = LoadAfterAttribute(node) ?? MoveAfter;
            SortIndex = LoadSortIndexAttribute(node);
            GroupId = node.SelectSingleNode("@group")?.Value ?? GroupId;
            foreach (XmlNode link in node.SelectNodes("menuLink"))
            {
                childMenuLinks.Add(link.SelectSingleNode("@stack")?.Value == MenuManager.TouchStackId ? new PopUpMenuLink(link, language) : new MenuLink(link, language));
            }
            base.LoadXml(node, language);
        }

        public virtual void OnEnteringMenu()
        { }

        public virtual void OnLeavingMenu()
        { }

        /// <summary>
        /// Sets a parameter that every event script of this object sees on each run.
        /// </summary>
        internal virtual void SetStaticEventParameter(string parameterName, object value)
        {
            foreach (var menuEvent in events)
            {
                menuEvent.SetStaticParameter(parameterName, value);
            }
        }

        /// <summary>
        /// The event script with the id <paramref name="id"/>.
        /// </summary>
        public bool TryGetEvent(string id, out MenuEvent menuEvent)
        {
            menuEvent = Events.FirstOrDefault(e => e.Id == id);
            return menuEvent != null;
        }

        public bool PropertyExists(string id)
        {
            return ProviderBase.Executor.PropertyExists(id);
        }

        public ActionParameter GetProperty(string id)
        {
            return ProviderBase.Executor.GetProperty(id);
        }

        public ActionParameter GetProperty(MenuPropertyLink link)
        {
            return ProviderBase.Executor.GetProperty(link);
        }

        public bool TryGetProperty(string id, out ActionParameter property)
        {
            return ProviderBase.Executor.TryGetProperty(id, out property);
        }

        public bool TryGetProperty(MenuPropertyLink link, out ActionParameter property)
        {
            return ProviderBase.Executor.TryGetProperty(link, out property);
        }

        public object GetPropertyValue(MenuPropertyLink link)
        {
            return GetProperty(link).Value;
        }

        public object GetPropertyValue(string id)
        {
            return ProviderBase.Executor.GetProperty(id).Value;
        }

        public string GetPropertyString(string id)
        {
            return Convert.ToString(GetPropertyValue(id));
        }

        public void SetProperty(string id, object value)
        {
            ProviderBase.Executor.SetProperty(id, value, MenuPropertyAuthorCredentials.Empty);
        }

        /// <summary>
        /// Raises the named menu event without waiting for its scripts.
        /// </summary>
        public void BeginFireEvent(string name, params ActionParameter[] parameters)
        {
            ProviderBase.Executor.BeginFireEvent(name, parameters);
        }
    }
}
