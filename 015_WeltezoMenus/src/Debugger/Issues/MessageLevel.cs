using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Debugger.Issues;
using System.Runtime.CompilerServices;

namespace Weltezo.Menus.Debugger.Issues
{
    /// <summary>
    /// Severity levels of a menu debugger message.
    /// </summary>
    public enum MessageLevel { None, Information, Warning, Error };
}
