using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.Debugger.Issues;
using System;
using System.Reflection;

namespace Weltezo.Menus.Debugger.CustomDebuggers
{
    /// <summary>
    /// Provides debugging for the equals and notequals math functions
    /// </summary>
    public class MathOperationDebugger:MethodDebugContainer
    {
        #region Overrides of MethodDebugContainer

        /// <summary>
        /// Checks that the two compared operands have compatible types, skipping a leading
        /// precision argument.
        /// </summary>
        public override void PassMethod(Debugger.Issues.MenuDebugMessage message, MenuAction action, ActionScript targetScript, Expression method)
        {
            ActionScriptFunctionExpression function = method as ActionScriptFunctionExpression;

            // There can be up to 3 operands
            // First operand *may* be precision
            // Second operand is left hand side
            // Third operand is right hand side

            int p=0;
            // A leading literal counts as precision only when there are more than two arguments.
            // Example: (2, a, b) compares a with b, while (a, b) compares a with b from index 0.
            if (function.Arguments.Count > 2 && function.Arguments[p] is LitteralExpression)
            {
                // Advance pointer - Can ignore is it's a precision parameter as it will always match
                p++;
            }


            // Check the two following arguments
            Type firstOperand = ActionScriptExpressionDebugger.TryEvaluateType(function.Arguments[p], action, Manager);

            Type secondOperand = ActionScriptExpressionDebugger.TryEvaluateType(function.Arguments[p+1], action, Manager);

            // The check runs in one direction only: object compared with string passes, while
            // string compared with object is reported.
            if (firstOperand != null && secondOperand != null && !firstOperand.IsAssignableFrom(secondOperand))
            {
                MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The parameters {0} and {1} are different types and so can not assesed in the Equals function. They will never be equals.",firstOperand.Name,secondOperand.Name)));
            }

     }

        public override void PassParameter(MenuDebugMessage message, MenuAction action, int index, ParameterInfo parameter, Expression argument)
        {
            
        }

        #endregion
    }

    /// <summary>
    /// Like MathOperationDebugger, with an extra argument after the two operands that must be an
    /// int.
    /// </summary>
    public class MathOperationDebuggerWithPrecision : MethodDebugContainer
    {
        #region Overrides of MethodDebugContainer

        public override void PassMethod(Debugger.Issues.MenuDebugMessage message, MenuAction action, ActionScript targetScript, Expression method)
        {
            ActionScriptFunctionExpression function = method as ActionScriptFunctionExpression;

            // There can be up to 3 operands
            // First operand *may* be precision
            // Second operand is left hand side
            // Third operand is right hand side

            int p = 0;
            if (function.Arguments.Count > 3 && function.Arguments[p] is LitteralExpression)
            {
                // Advance pointer - Can ignore is it's a precision parameter as it will always match
                p++;
            }


            // Check the two following arguments
            Type firstOperand = ActionScriptExpressionDebugger.TryEvaluateType(function.Arguments[p], action, Manager);

            Type secondOperand = ActionScriptExpressionDebugger.TryEvaluateType(function.Arguments[p + 1], action, Manager);

            // This needs p+3 arguments; with a leading literal, four are required or this throws.
            Type thirdOperand = ActionScriptExpressionDebugger.TryEvaluateType(function.Arguments[p + 2], action, Manager);

            if (thirdOperand != null && thirdOperand != typeof(int))
            {
                MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The parameter {0} is not an int and can not be used as precision.",thirdOperand.Name)));
            }

            if (firstOperand != null && secondOperand != null && !firstOperand.IsAssignableFrom(secondOperand))
            {
                MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The parameters {0} and {1} are different types and so can not assesed in the Equals function. They will never be equals.", firstOperand.Name, secondOperand.Name)));
            }

        }

        public override void PassParameter(MenuDebugMessage message, MenuAction action, int index, ParameterInfo parameter, Expression argument)
        {

        }

        #endregion
    }
}
