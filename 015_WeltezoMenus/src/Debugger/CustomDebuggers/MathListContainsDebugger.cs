/*
 * Checks a list-contains math function. Both arguments are resolved to types, and only when both
 * resolve must the first be a list or enumerable type. Otherwise an error is reported that names
 * the type and the action.
 */
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Debugger.Issues;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

namespace Weltezo.Menus.Debugger.CustomDebuggers
{
    public class MathListContainsDebugger : MethodDebugContainer
    {
        public override void PassMethod(Debugger.Issues.MenuDebugMessage message, MenuAction action, ActionScript targetScript, Expression method)
        {
            ActionScriptFunctionExpression function = method as ActionScriptFunctionExpression;

            Type listType = ActionScriptExpressionDebugger.TryEvaluateType(function.Arguments[0], action, Manager);

            // The second argument's type only gates the check; it is never compared with the
            // list's element type.
            Type typeToCheck = ActionScriptExpressionDebugger.TryEvaluateType(function.Arguments[1], action, Manager);

            // If either type is null, the whole check is skipped.
            if (listType != null && typeToCheck != null)
            {
                // Check that the first argument is a list
                if (!typeof(IList).IsAssignableFrom(listType) && !typeof(IEnumerable).IsAssignableFrom(listType))
                    MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The first argument must be either IList or IEnumerable it was actually type '{0}'. For the script '{1}'.",listType.Name,action.ToString())));
            
            }          
        }

        public override void PassParameter(MenuDebugMessage message, MenuAction action, int index, ParameterInfo parameter, Expression argument)
        {
            
        }
    }
}
