using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;

namespace Weltezo.Menus
{
    /// <summary>
    /// Base of menus and menu items: their library, the menus they link to, where the stack moves
    /// after a selection, and access to the menu properties through <see cref="ProviderBase.Executor"/>.
    /// </summary>
    public abstract class ActionMenuBase : ActionEventsBase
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

        public virtual List<MenuLink> ChildMenuLinks
        {
            get { return childMenuLinks; }
        }

        /// <summary>
        /// The move after a selection; when none is set, the type's default move.
        /// </summary>
        public virtual MenuMove? MoveAfter
        {
            get { return moveAfter ?? DefaultMenuMove(); }
            set { moveAfter = value; }
        }

        protected virtual MenuMove? DefaultMenuMove()
        {
            return null;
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
            foreach (var menuEvent in Events)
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
    }
}
