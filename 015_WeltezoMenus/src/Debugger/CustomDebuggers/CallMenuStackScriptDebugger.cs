/*
 * Validates the arguments of a script that calls a menu on a named stack. Each argument is
 * evaluated, and non-empty string results are checked by position. Argument 0 is checked against
 * the manager's registered stacks and argument 1 against the known menus. Each missing name
 * produces a warning, not an error.
 */
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Debugger.Issues;
using System.Reflection;

namespace Weltezo.Menus.Debugger.CustomDebuggers
{
    public class CallMenuStackScriptDebugger :MethodDebugContainer
    {
        #region Overrides of MethodDebugContainer

        public override void PassMethod(Debugger.Issues.MenuDebugMessage message, MenuAction action, ActionScript targetScript, Expression method)
        {

        }

        public override void PassParameter(MenuDebugMessage message, MenuAction action, int index, ParameterInfo parameter, Expression argument)
        {
            object val = ActionScriptExpressionDebugger.TryEvaluate(argument, action, Manager);

            // Null, non-string and empty results end the check, so an argument that evaluates to
            // nothing or to "" is never reported.
            if (val == null || !(val is string) || string.IsNullOrEmpty((string)val))
            {
                return;
            }

            string key = (string)val;

            switch (index)
            {
                case 0:
                    // Stack names are matched as keys of Manager.Stacks, so the lookup follows
                    // that dictionary's key comparison.
                    if (!Manager.Stacks.ContainsKey(key))
                        MenuDebugger.ReportWarning(new MenuDebugWarning(message, string.Format("Unable to find the referenced menu stack \"{0}\".", key)));
                    break;

                case 1:
                    if (!Parent.DoesMenuExist(key))
                    {
                        MenuDebugger.ReportWarning(new MenuDebugMenuNotFound(message, key));
                    }
                    break;
                // Arguments after the second are not checked.
                default:
                    return;
            }
        
        }

        #endregion
    }
}
