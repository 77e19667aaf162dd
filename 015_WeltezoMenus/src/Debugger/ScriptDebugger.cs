using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.ActionScriptParser.Expressions;
using Weltezo.Menus.Debugger.Issues;
using Weltezo.Menus.Language;

namespace Weltezo.Menus.Debugger
{
    /// <summary>
    /// This is an internal hook for debugger containers. Pass takes no arguments and returns
    /// nothing.
    /// </summary>
    internal interface IDebugContainer
    {
        void Pass();
    }

    public interface IMenuExtensionDebug
    {
        /// <summary>
        /// Perform a parser linter on the xml schema of this menu extension.
        /// </summary>
        /// <param name="message">A debugger message object to populate with any failure.</param>
        void DebugParse(MenuDebugMessage message);
    }
}
