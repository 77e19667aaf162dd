/*
 * Statically type-checks a compiled action-script expression tree by walking it recursively and
 * returning the .NET type each node is expected to produce, with null meaning the type is unknown.
 * Problems are reported through MenuDebugger instead of being thrown, so one walk can report many
 * issues; only an unrecognised node kind throws. For a function call, the registered script is
 * looked up on the manager, and each argument's type is matched against the callback's parameters
 * by assignability or implicit conversion. The caller's factory supplies a MethodDebugContainer
 * that sees the call and then each checked argument. The TryEvaluate helpers fall back to
 * executing an expression with the action and the manager's executor as context.
 */
using Weltezo.Menus.ActionScriptParser;
using Weltezo.Menus.ActionScriptParser.Expressions;
using Weltezo.Menus.Debugger.Issues;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Weltezo.Menus.Debugger
{
    public class ActionScriptExpressionDebugger
    {
        /// <summary>
        /// Called once for each function expression that names a registered script; returning null
        /// is allowed and makes the walk skip the container's PassMethod and PassParameter calls.
        /// </summary>
        public delegate MethodDebugContainer MethodDebuggerFactory(ActionScript script);

        /// <summary>
        /// Passes the same message, action, manager and factory down at every level, so all reports
        /// attach to the same menu message. Most checks below ignore a null child type, so an
        /// unknown type silences mismatch reports at the parent instead of cascading them.
        /// </summary>
        public static Type PassExpressionTree(
            Expression expression, 
            MenuDebugMessage message, 
            MenuAction action, 
            MenuManager manager,
            MethodDebuggerFactory methodDebuggerFactory)
        {
            if (expression is ActionParameterExpression)
            {
                // A parameter is first evaluated at debug time, and a non-null value gives its
                // runtime type directly.
                var evaluated = TryEvaluate(expression, action, manager);
                if (evaluated != null)
                {
                    return evaluated.GetType();
                }
                else
                {
                    // When evaluation yields null, the type comes from this fixed table of
                    // property ids; for example "index" gives int, and any id not listed gives
                    // null.
                    switch (((ActionParameterExpression)expression).Link.PropertyId)
                    {
                        case "NewMenu":
                        case "CurrentMenu":
                            return typeof(IMenu);
                        case "SelectedMenuItem":
                            return typeof(MenuItem);
                        case "group":
                        case "SelectedMenuItemId":
                        case "inputId":
                            return typeof(string);
                        case "indexList":
                            return typeof(List<int>);
                        case "index":
                        case "startIndex":
                        case "endIndex":
                        case "indexCount":
                            return typeof(int);
                        case "eventType":
                            return typeof(MenuEventTypes);
                    }
                    return null;
                }
            }
            else if (expression is ActionScriptFunctionExpression)
            {
                var function = expression as ActionScriptFunctionExpression;
                // An unregistered function returns null, so its arguments are not walked and the
                // parent treats its type as unknown.
                if (!manager.ScriptExists(function.FunctionId))
                {
                    MenuDebugger.ReportError(new MenuDebugError(message, String.Format("The action script function \"{0}\" does not exist. Did you forget to register the action?", function.FunctionId)));
                    return null;
                }

                var targetScript = manager.GetScript(function.FunctionId);

                // The container gets PassMethod before any argument is walked, then PassParameter
                // after each argument's type check, in argument order.
                var debugContainer = methodDebuggerFactory(targetScript);
                
                // debugContainer proceed

                if (debugContainer != null)
                    debugContainer.PassMethod(message, action, targetScript, function);

                // Without CallbackInformation there is no parameter list, so the arguments are
                // neither walked nor checked.
                if (targetScript.CallbackInformation != null)
                {
                    var methodParameters = targetScript.CallbackInformation.GetParameters();
                    // A count mismatch is reported, but checking goes on. With too few arguments
                    // the trailing parameters are simply never visited; with too many, the index
                    // check inside the loop catches the first surplus one.
                    if (function.Arguments.Count != methodParameters.Length)
                    {
                        MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The script '{0}' expects {1} parameters but was passed {2}.", function.FunctionId, methodParameters.Length, function.Arguments.Count)));
                    }

                    int i = 0;
                    foreach (var argumentExpression in function.Arguments)
                    {
                        // Each argument is walked before its own type check, so problems inside
                        // nested calls are reported first.
                        var passedType = PassExpressionTree(argumentExpression, message, action, manager, methodDebuggerFactory);

                        // Only the first surplus argument is reported before the loop stops. For
                        // example, three arguments to a two-parameter script report index 2 after
                        // walking it, and the third argument's subtree is never visited.
                        if (i >= methodParameters.Length)
                        {
                            MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The script '{0}' contains unexpected parameter at index {1} of type {2}.", function.FunctionId, i, passedType)));
                            break;
                        }

                        var expectedType = methodParameters[i].ParameterType;
                        

                        // A mismatch needs a known passed type that is not assignable, not
                        // implicitly convertible and not equal by ToString text. For example, an
                        // int passed to a float parameter is accepted through
                        // CanImplicitlyConvert.
                        if (passedType != null && !expectedType.IsAssignableFrom(passedType) && !CanImplicitlyConvert(passedType, expectedType)  && passedType.ToString() != expectedType.ToString() )
                        {
                            // For Math.ToEnum the static type says nothing useful, so the target
                            // enum name is read from the call's second argument and compared with
                            // the expected parameter type's full name. On a match, continue skips
                            // both the report below and the container's PassParameter for this
                            // argument.
                            if (argumentExpression is ActionScriptFunctionExpression && ((ActionScriptFunctionExpression)argumentExpression).FunctionId == "Math.ToEnum")
                            {
                                try
                                {
                                    // The second argument is executed with a null context, so it
                                    // must be computable on its own. An exception, including a
                                    // missing argument or a non-string result, is caught and
                                    // reported instead of propagating.
                                    var target = ((string)((ActionScriptFunctionExpression)argumentExpression).Arguments[1].Execute(null));
                                    if (target == expectedType.ToString())
                                    {
                                        i++;
                                        continue;
                                    }
                                    else
                                    {
                                        MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The script '{0}' expects parameter {1} to be of type {2} but it will be of type {3} (via Math.ToEnum conversion).", function.FunctionId, i, methodParameters[i].ParameterType, target)));
                                    }
                                }
                                catch(Exception e)
                                {
                                    MenuDebugger.ReportError(new MenuDebugError(message, string.Format("Error compiling script '{0}' expects parameter {1} to be of type {2} via Math.ToEnum but there was an error '{3}' determining the enum type.", function.FunctionId, i, methodParameters[i].ParameterType, e.Message)));
                                }
                            }
                            // Reached for every mismatch not accepted through the Math.ToEnum
                            // branch above.
                            MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The script '{0}' expects parameter {1} to be of type {2} but it will be of type {3}.", function.FunctionId, i, methodParameters[i].ParameterType, passedType)));
                        }

                        //debugContainer proceed
                        if (debugContainer != null)
                            debugContainer.PassParameter(message, action, i, methodParameters[i], argumentExpression);

                        // The index advances only here or in the Math.ToEnum accept branch, which
                        // keeps it aligned with methodParameters.
                        i++;
                    }

                    // END debugContainer proceed
                    return targetScript.CallbackInformation.ReturnType;

                }
                else
                {
                    return null;
                }
            }
            else if (expression is ArithmeticExpression)
            {
                // Both operands are always walked, so errors on both sides are reported. Only int,
                // float and double count as arithmetic types.
                var leftType = PassExpressionTree(((ArithmeticExpression)expression).LeftChild, message, action, manager, methodDebuggerFactory);
                var rightType = PassExpressionTree(((ArithmeticExpression)expression).RightChild, message, action, manager, methodDebuggerFactory);

                if (leftType != null && leftType != typeof(int) && leftType != typeof(float) && leftType != typeof(double))
                {
                    MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The script '{0}' has an arithmetic expression where the left hand side is not an arithemitc type ({1})", action.Script, leftType.ToString())));
                }

                if (rightType != null && rightType != typeof(int) && rightType != typeof(float) && rightType != typeof(double))
                {
                    MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The script '{0}' has an arithmetic expression where the right hand side is not an arithemitc type ({1})", action.Script, rightType.ToString())));
                }

                // With both sides unknown the result is taken as int; a mixed int and double
                // expression takes the wider type, e.g. 1 + 2.5 gives double.
                if (leftType == typeof(double) || rightType == typeof(double))
                    return typeof(double);
                // Float ranks below double, so int with float gives float. Otherwise the left type
                // is returned, then the right one, and that type may be a non-numeric one already
                // reported above.
                if (leftType == typeof(float) || rightType == typeof(float))
                    return typeof(float);
                return leftType != null ? leftType : (rightType != null ? rightType : typeof(int));
            }
            else if (expression is BooleanOperationExpression)
            {
                // Both children must be bool or unknown; the node yields bool whatever they turn
                // out to be.
                var leftType = PassExpressionTree(((BooleanOperationExpression)expression).LeftChild, message, action, manager, methodDebuggerFactory);
                var rightType = PassExpressionTree(((BooleanOperationExpression)expression).RightChild, message, action, manager, methodDebuggerFactory);

                if (leftType != null && leftType != typeof(bool))
                {
                    MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The script '{0}' has a boolean expression where the left hand side is not a boolean type ({1})", action.Script, leftType.ToString())));
                }

                if (rightType != null && rightType != typeof(bool))
                {
                    MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The script '{0}' has a boolean expression where the right hand side is not a boolean type ({1})", action.Script, rightType.ToString())));
                }

                return typeof(bool);
            }
            else if (expression is RelationalExpression)
            {
                // The operands are walked only for their own errors. Their types are not compared
                // with each other, and the result is always bool.
                PassExpressionTree(((RelationalExpression)expression).LeftChild, message, action, manager, methodDebuggerFactory);
                PassExpressionTree(((RelationalExpression)expression).RightChild, message, action, manager, methodDebuggerFactory);
                return typeof(bool);
            }
            else if (expression is InverseExpression)
            {
                // A negation's child follows the same rule as a boolean operand: bool or unknown.
                var leftType = PassExpressionTree(((InverseExpression)expression).Child, message, action, manager, methodDebuggerFactory);

                if (leftType != null && leftType != typeof(bool))
                {
                    MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The script '{0}' has a boolean invert expression where the child is not a boolean type ({1})", action.Script, leftType.ToString())));
                }

                return typeof(bool);
            }
            else if (expression is LitteralExpression)
            {
                // The type is taken from the stored value, so Value must be non-null or GetType
                // throws a NullReferenceException.
                return ((LitteralExpression)expression).Value.GetType();
            }
            else if (expression is ConditionalExpression)
            {
                var conditional = expression as ConditionalExpression;
                // The condition must be bool or unknown. The true branch is always walked, the
                // false branch only when present, and the whole node yields null because an if has
                // no value type.
                var conditionType = PassExpressionTree( conditional.Condition, message, action, manager, methodDebuggerFactory);
                if (conditionType != null && conditionType != typeof(bool))
                {
                    MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The script '{0}' has a if statement where the condition expression cannot be a bool ({1})", action.Script, conditionType == null ? "NULL" : conditionType.ToString())));
                }

                PassExpressionTree(conditional.TrueExpression, message, action, manager, methodDebuggerFactory);

                if (conditional.FalseExpression != null)
                {
                    PassExpressionTree(conditional.FalseExpression, message, action, manager, methodDebuggerFactory);
                }

                return null;
            }
            else if (expression is BlockExpression)
            {
                // A block takes the type of its last expression, and an empty block gives null.
                Type type = null;
                foreach (var expr in ((BlockExpression)expression).Expressions)
                {
                    type = PassExpressionTree(expr, message, action, manager, methodDebuggerFactory);
                }

                return type;
            }
            else if (expression is UsingExpression)
            {
                var useexpr = expression as UsingExpression;

                var tokenGeneratorType = PassExpressionTree(useexpr.TokenGenerator, message, action, manager, methodDebuggerFactory);
                // Unlike the other checks, an unknown token type is reported too, because
                // disposability has to be shown. The body is walked either way, and the node
                // yields null.
                if (tokenGeneratorType == null || !typeof(IDisposable).IsAssignableFrom(tokenGeneratorType))
                {
                    MenuDebugger.ReportError(new MenuDebugError(message, string.Format("The script '{0}' has a using block where the input expression is not guaranteed to be IDisposeable ({1})", action.Script, tokenGeneratorType == null ? "NULL" : tokenGeneratorType.ToString())));
                }

                PassExpressionTree(useexpr.CodeBlock, message, action, manager, methodDebuggerFactory);

                return null;
            }
            else if (expression is CastedParameterExpression)
            {
                // The evaluated value is itself cast to Type and used as the node's type, and a
                // null result passes through as unknown.
                return (Type)TryEvaluate(expression, action, manager);
            }

            // Every other expression class ends up here, so a new node class needs its own branch
            // above before it can be debugged.
            throw new NotImplementedException("Can't pass unknown expression type");
        }

        /// <summary>
        /// Evaluation runs with the action as context source and the manager's Executor as property
        /// source. Callers treat a null result as an unknown type.
        /// </summary>
        public static object TryEvaluate(Expression expression, MenuAction action, MenuManager manager)
        {
            var context = new ExecutionContext()
            {
                ContextSource = action,
                PropertySource = manager.Executor
            };
            return expression.Execute(context, true);
        }

        public static Type TryEvaluateType(Expression expression, MenuAction action, MenuManager manager)
        {
            // A call to an action the executor knows gets its return type without running
            // anything: from CallbackInformation when present, otherwise from the callback
            // delegate's method signature. Any other expression is executed and typed by its
            // value.
            var functionExpression = expression as ActionScriptFunctionExpression;
            // This stops warmings about 'script property could not be compiled'
            if ( functionExpression != null && manager.Executor.TryGetAction(functionExpression.FunctionId, out var targetScript))
            {
                
                if (targetScript.CallbackInformation is null)
                    return targetScript.Callback.Method.ReturnType;
                else
                    return targetScript.CallbackInformation.ReturnType;

            }
            //We may not be able to statically get the expression type so instead lets
            //just try and evaluate it
            var evaluated = TryEvaluate(expression, action, manager);
            if(evaluated != null)
            {
                return evaluated.GetType();
            }
            return null;
        }

        /// <summary>
        /// Only a literal can name a property. The string form of its value is looked up among the
        /// executor's registered properties, and that property's value type is returned.
        /// </summary>
        public static Type TryEvaluateTypeFromPropertyId(Expression expression, MenuAction action, MenuManager manager)
        {
            var literalExpression = expression as LitteralExpression;

            if(literalExpression == null)
                throw new ArgumentException($"The expression '{expression}' is string type and so can not be a property id.");

            // Both failures throw ArgumentException instead of reporting through MenuDebugger, so
            // callers must handle them.
            if (!manager.Executor.TryGetProperty(literalExpression.Value.ToString(), out var prop))
                throw new ArgumentException($"The expression '{expression}' is not a registered menu property.");

            return prop.GetValueType();
        }


        /// <summary>
        /// Accepts int to float directly, then looks for a public static op_Implicit declared on
        /// the source type and then on the destination type.
        /// </summary>
        private static bool CanImplicitlyConvert(Type sourceType, Type destinationType)
        {
            if (sourceType == typeof(int) && destinationType == typeof(float))
                return true;

            if (CanImplicitlyConvert(sourceType, sourceType, destinationType))
                return true;

            if (CanImplicitlyConvert(sourceType, destinationType, destinationType))
                return true;

            return false;
        }

        private static bool CanImplicitlyConvert(Type valueType, Type invokerType, Type destinationType)
        {
            // An operator qualifies when its return type is assignable to the destination and it
            // has exactly one parameter of exactly the source type. For example, a Meters struct
            // declaring op_Implicit(Meters) returning double allows Meters to double.
            foreach (var method in invokerType.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == "op_Implicit"))
            {
                if ( destinationType.IsAssignableFrom(method.ReturnType) )
                {
                    var parameters = method.GetParameters();
                    if (parameters.Count() == 1 && parameters[0].ParameterType == valueType)
                        return true;
                }
            }
            return false;
        }
    }
}
