/*
 * Calls a registered action script by id with the results of its argument expressions. The script
 * comes from the context's ScriptExecutor, and a virtual script is refused. Each argument is
 * evaluated in order. In non-strict mode, arguments whose runtime type does not fit the callback's
 * parameter type are passed through the converter registered for that type, and then the script
 * runs. IsVirtual uses the same lookup, PrintTree renders call syntax, and Count totals the nodes
 * in the call.
 */
using Weltezo.Menus.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Menus.ActionScriptParser
{
    class ActionScriptFunctionExpression : Expression
    {
        public string FunctionId { get; set; }
        public List<Expression> Arguments { get; set; }

        public override object Execute(IExecutionContext context, bool debug)
        {
            // A missing id and an id registered with a null script both end in the not-found
            // exception.
            if (context.ScriptExecutor.TryGetAction(this.FunctionId, out ActionScript script) && script != null)
            {
                if (script.IsVirtual())
                {
                    throw new ObvolinMenuException($"You are trying to run a virtual script with the id '{script.Id}' before it has been registered by an instance. Please ensure you call RegisterAction() before running the script.");
                }

                // With no argument expressions the script is run with no parameter array.
                if (Arguments.Count == 0)
                {
                    return script.Run();
                }
                else
                {
                    // Evaluate the parameters up front

                    List<object> parameters = new List<object>();

                    foreach (Expression argument in Arguments)
                    {
                        parameters.Add(argument.Execute(context, debug));
                    }

                    // Coercion happens only outside strict mode and only when the script exposes
                    // callback information. In strict mode the evaluated values are passed
                    // unchanged.
                    if (!context.StrictMode && script.CallbackInformation != null)
                    {
                        var info = script.CallbackInformation.GetParameters();
                        

                        // Just make sure the parameter is the expected type
                        for (int i = 0; i < parameters.Count && i < info.Length; i++)
                        {
                            var para = info[i];

                            object obj = parameters[i];

                            // Null values and values already assignable to the parameter type are
                            // left alone. So is a value whose parameter type has no registered
                            // converter.
                            if (obj != null && !para.ParameterType.IsAssignableFrom(obj.GetType()))
                            {
                                if (context.ScriptExecutor.TryGetConverter(para.ParameterType, out IMenuPropertyConverter converter))
                                {

                                    // ConvertBack maps the value toward the parameter type, and it
                                    // receives the callback information as its converter
                                    // parameter.
                                    parameters[i] = converter.ConvertBack(obj, null, script.CallbackInformation);
                                }

                            }

                        }


                    }


                    return script.Run(parameters.ToArray());
                }


            }
            else
            {
                throw new ObvolinActionScriptNotFoundException(this.FunctionId);
            }

        }

        /// <summary>
        /// An unknown function id throws here instead of reporting false.
        /// </summary>
        public override bool IsVirtual(IExecutionContext context)
        {
            if (context.ScriptExecutor.TryGetAction(this.FunctionId, out ActionScript script) && script != null)
            {
                return script.IsVirtual();
            }
            else
            {
                throw new ObvolinActionScriptNotFoundException(this.FunctionId);
            }
        }

        public override Expression Clone()
        {
            // Arguments are cloned one by one, so the copy's tree can be changed without touching
            // this one.
            return new ActionScriptFunctionExpression() { FunctionId = this.FunctionId, Arguments = this.Arguments.Select(a => a.Clone()).ToList() };

        }

        public override string PrintTree(Expression.FormatOptions options)
        {
            // The NoSpaces flag changes only the argument separator, giving "F(a,b)" instead of
            // "F(a, b)".
            var sep = ((options & Expression.FormatOptions.NoSpaces) == Expression.FormatOptions.NoSpaces ? "," : ", ");
            return $"{FunctionId}({string.Join(sep, this.Arguments.Select(a => a.PrintTree(options)))})";
        }

        #region Overrides of Expression

        /// <summary>
        /// Counts this call plus every nested node. For example, F(a, G(b)) gives 1 + 1 + (1 + 1) =
        /// 4.
        /// </summary>
        public override int Count => 1 + this.Arguments.Sum(a => a.Count);

        #endregion
    }
}
