/*
 * Checks calls to a menu-calling script while debugging. The call itself gets no check. Each
 * argument is evaluated, and when the first one yields a string, that menu id is looked up and a
 * missing-menu warning is reported if it is absent.
 */
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Debugger.Issues;
using System.Reflection;

namespace Weltezo.Menus.Debugger.CustomDebuggers
{
    public class CallMenuScriptDebugger : MethodDebugContainer
    {
        #region Overrides of MethodDebugContainer

        public override void PassMethod(Debugger.Issues.MenuDebugMessage message, MenuAction action, ActionScript targetScript, Expression method)
        {
        }

        public override void PassParameter(MenuDebugMessage message, MenuAction action, int index, ParameterInfo parameter, Expression argument)
        {
            object val = ActionScriptExpressionDebugger.TryEvaluate(argument,action,Manager);

            // Only index 0 is checked, and only for a string result; a null from TryEvaluate fails
            // the type test and passes silently.
            if (index == 0 && val is string)
            {
                string id = (string)val;
                // Check menu
                if (!Parent.DoesMenuExist(id))
                {
                    MenuDebugger.ReportWarning(new MenuDebugMenuNotFound(message, id));
                }

            }
        }

        #endregion
    }
}
