/*
 * Keeps a list of MenuEvent scripts. LoadXml appends them from child events/event elements, and
 * SaveXml writes them back under a single events element. It looks up user-triggered scripts by id
 * and creates a ContextExecutor bound to this object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Weltezo.Menus.Language;

namespace Weltezo.Menus
{
    /// <summary>
    /// Something that carries event scripts: the <c>events/event</c> elements of its XML, each a
    /// <see cref="MenuEvent"/> (<c>&lt;event type="OnSelect"&gt;script&lt;/event&gt;</c>).
    /// </summary>
    public abstract class ActionEventsBase : IActionEvents, IPersistMenu, IDisposable
    {
        /// <summary>
        /// LoadXml, SaveXml and the add and clear methods use this field directly. TryGetUserEvents
        /// reads through the virtual Events property instead, so an override of Events changes only
        /// the lookup.
        /// </summary>
        protected readonly List<MenuEvent> events = new List<MenuEvent>();

        public virtual string Id { get; set; }

        public virtual List<MenuEvent> Events
        {
            get { return events; }
        }

        public bool IsDisposed { get; private set; }

        public void AddEvent(MenuEvent menuEvent)
        {
            events.Add(menuEvent);
        }

        public void AddEvents(IEnumerable<MenuEvent> menuEvents)
        {
            events.AddRange(menuEvents);
        }

        public void ClearEvents()
        {
            events.Clear();
        }

        public virtual void LoadXml(XmlNode node, MenuLanguage language)
        {
            // Appends to the existing list without clearing it, so loading into the same object
            // twice holds every event twice. A node with no events/event children adds nothing.
            foreach (XmlNode eventNode in node.SelectNodes("events/event"))
            {
                var menuEvent = new MenuEvent();
                menuEvent.LoadXml(eventNode, language);
                events.Add(menuEvent);
            }
        }

        public virtual void SaveXml(XmlWriter writer)
        {
            // With no events, no empty events element is written, so a later LoadXml reads the
            // same empty list back.
            if (events.Count > 0)
            {
                writer.WriteStartElement("events");
                foreach (var menuEvent in events)
                {
                    // Each script gets its own event element, and MenuEvent.SaveXml writes its
                    // content inside that element.
                    writer.WriteStartElement("event");
                    menuEvent.SaveXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The user event scripts wired to <paramref name="eventId"/> on this object.
        /// </summary>
        public bool TryGetUserEvents(string eventId, out List<MenuEvent> action)
        {
            // The event must match both the User trigger and the id. The method returns a new list
            // each time, which is empty when nothing matches.
            action = Events.Where(e => e.EventTrigger == MenuEventTypes.User && e.PropertyOrEventId == eventId).ToList();
            return action.Count > 0;
        }

        public ContextExecutor GetContextExecutor(ScriptExecutor parent)
        {
            // Creates a new executor on each call; nothing is cached here.
            return new ContextExecutor(this, parent);
        }

        public virtual void Dispose()
        {
            // Only sets the flag. The event list is left as it is.
            IsDisposed = true;
        }
    }
}
