/*
 * Base for checkers of individual script functions. PassMethod receives the whole call expression,
 * and PassParameter receives one argument with its index and reflected ParameterInfo. Manager and
 * Parent have no constructor and must be set before either method runs, because subclasses
 * dereference both.
 */
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Debugger.Issues;
using System.Reflection;

namespace Weltezo.Menus.Debugger
{
    public abstract class MethodDebugContainer
    {
        private MenuManager manager;

        internal MenuManager Manager
        {
            get { return manager; }
            set { manager = value; }
        }
        private MenuClassDebugContainer parent;

        internal MenuClassDebugContainer Parent
        {
            get { return parent; }
            set { parent = value; }
        }
        public abstract void PassMethod(MenuDebugMessage message, MenuAction action, ActionScript targetScript, Expression method);

        public abstract void PassParameter(MenuDebugMessage message, MenuAction action, int index, ParameterInfo parameter, Expression argument);
    }
}
