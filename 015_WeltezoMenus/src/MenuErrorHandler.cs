using System.Collections.Generic;
using System.Xml;

namespace Weltezo.Menus
{
    /// <summary>
    /// What the menu does when an exception of a given type reaches the stack
    /// (<c>errorHandler/exception</c>, <c>type</c> = the exception's full type name): the action's
    /// script runs, or, without a script, its menu links are followed.
    /// </summary>
    public class MenuErrorHandler
    {
        public string HandledExceptionName { get; private set; }

        public MenuEvent Action { get; private set; }

        public void LoadXml(XmlNode node, MenuTypeChecker typeValidator, MenuLibrary library)
        {
            HandledExceptionName = node.SelectSingleNode("@type")?.Value;
            if (string.IsNullOrEmpty(HandledExceptionName))
            {
                throw new ObvolinMenuException("An error handler needs the type of the exception it handles.");
            }
            Action = new MenuEvent(library);
            Action.LoadXml(node, null);
        }
    }

    /// <summary>
    /// The error handlers by the exception type name they handle.
    /// </summary>
    public class MenuErrorHandlerLibrary
    {
        private readonly Dictionary<string, MenuErrorHandler> handlers = new Dictionary<string, MenuErrorHandler>();

        public IEnumerable<MenuErrorHandler> AllItems
        {
            get { return handlers.Values; }
        }

        public void Add(MenuErrorHandler handler)
        {
            handlers[handler.HandledExceptionName] = handler;
        }

        /// <summary>
        /// The handler of <paramref name="exceptionName"/>, or null.
        /// </summary>
        public MenuErrorHandler Items(string exceptionName)
        {
            return handlers.TryGetValue(exceptionName, out var handler) ? handler : null;
        }
    }
}
