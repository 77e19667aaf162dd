/*
 * Checks an enum-parsing math function while debugging. The first argument is resolved to a type,
 * and the second, taken as a literal, is parsed against that type with Enum.Parse. A parse failure
 * is reported as an error. Individual parameters get no separate check.
 */
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Debugger.Issues;
using System;
using System.Reflection;

namespace Weltezo.Menus.Debugger.CustomDebuggers
{
    public class MathEnumDebugger : MethodDebugContainer
    {
        #region Overrides of MethodDebugContainer

        public override void PassMethod(Debugger.Issues.MenuDebugMessage message, MenuAction action, ActionScript targetScript, Expression method)
        {
            ActionScriptFunctionExpression function = method as ActionScriptFunctionExpression;
            Type enumType = ActionScriptExpressionDebugger.TryEvaluateType(function.Arguments[0],action,Manager);

            // The direct cast requires at least two arguments and a LitteralExpression in the
            // second position.
            LitteralExpression enumValue = (LitteralExpression)function.Arguments[1];

            // When the type cannot be resolved, the check is skipped and nothing is reported.
            if (enumType != null)
            {
                // Check that the enum type exists
                try
                {
                    // The result is discarded. Enum.Parse also accepts numeric strings and
                    // comma-separated names, so "1" or "A, B" passes for an enum that defines A
                    // and B.
                    Enum.Parse(enumType, enumValue.Value.ToString());
                }
                catch (ArgumentException)
                {
                    MenuDebugger.ReportError(new MenuDebugError(message, string.Format("Unable to parse string '{0}' as enum of type '{1}'", enumValue.Value.ToString(), enumType.Name)));
                }

                       
            }    
        
        }

        public override void PassParameter(MenuDebugMessage message, MenuAction action, int index, ParameterInfo parameter, Expression argument)
        {          
        }

        #endregion
    }
}
