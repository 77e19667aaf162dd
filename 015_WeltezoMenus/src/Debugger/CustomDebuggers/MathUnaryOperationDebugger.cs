/*
 * Checks one-argument math functions. An error is reported unless the call has exactly one
 * argument. When the first argument is an action parameter expression, another error is reported
 * if evaluating it yields null.
 */
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Debugger.Issues;
using System.Reflection;

namespace Weltezo.Menus.Debugger.CustomDebuggers
{
    public class MathUnaryOperationDebugger :MethodDebugContainer
    {
        #region Overrides of MethodDebugContainer

        public override void PassMethod(Debugger.Issues.MenuDebugMessage message, MenuAction action, ActionScript targetScript, Expression method)
        {
            // The as-cast yields null for other expression kinds, and the next line dereferences
            // it, so method must be an ActionScriptFunctionExpression.
            ActionScriptFunctionExpression function = method as ActionScriptFunctionExpression;

            // Check that the function signature has one argument
            if (function.Arguments.Count != 1)
            {
                // The arity error does not stop the pass; a call with two arguments still has its
                // first argument checked below.
                MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The function {0} can not be a MathUnaryOperationDebugger as it does not have exactly one parameter.", function.FunctionId)));
            }

            // Check variables exist
            if (function.Arguments.Count > 0 && function.Arguments[0] is ActionParameterExpression)
            {
                // Check the action parameter exists
                if (ActionScriptExpressionDebugger.TryEvaluate(function.Arguments[0], action, Manager) == null)
                {
                    // Any null result from TryEvaluate counts as a missing parameter here.
                    MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The parameter {0} does not exists.",function.Arguments[0].ToString())));
                }

            }

         }

        public override void PassParameter(MenuDebugMessage message, MenuAction action, int index, ParameterInfo parameter, Expression argument)
        {
            
        }

        #endregion
    }
}
