/*
 * Turns a Web API request URL and optional body into a runnable action. The URL selects a script
 * action, and query and body pairs are matched to that action's callback parameters by the key
 * text before the first underscore. Each matched value is converted to the parameter type in two
 * stages. First, a converter chosen by the key's last underscore-separated suffix, or a
 * handle-specific rule, may rewrite the value. Then a converter for the destination type, an enum
 * converter, or a plain pass-through of an already assignable value produces the final argument.
 * Missing parameters raise one error naming all of them; otherwise the converted arguments are
 * bundled into a WebAPIActionTwo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Menus.Maths;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles;
using System.Reflection;
using System.IO;

namespace Weltezo.WebAPI.Preprocessor
{

    public class PresentationProcessorTwo : WebProcessor
    {
        public PresentationProcessorTwo(IScriptExecutor executor) : base(executor)
        { }


        private object CastParameter(Type destType, string parameterName, object value, MethodInfo callback)
        {
            IMenuPropertyConverter converter = null;

            // Handle targets get a first-stage conversion. Keys containing "location" become a
            // Location= string with underscores turned into commas, so 3_4 gives "Location=3,4".
            // Other keys with a known suffix use that suffix's converter, and anything else uses
            // the userNumber converter.
            if (destType == typeof(Handle) || destType == typeof(IEnumerable<Handle>))
            {
                if (parameterName.Contains("location"))
                {
                    value = string.Format("Location={0}", value.ToString()).Replace('_', ',');
                }
                else if (parameterName.Contains('_') && Executor.TryGetParameterConverter(parameterName.Split('_').Last(), out converter))
                {
                    value = converter.ConvertBack(value, null, callback);
                }
                else // Is userNumber
                {
                    Executor.TryGetParameterConverter("userNumber", out converter);
                    value = converter.ConvertBack(value, null, null);
                }
            }
            else if (destType == typeof(LevelAdjust) && parameterName.Contains("leveldelta"))
            {
                Executor.TryGetParameterConverter("leveldelta", out converter);
                return converter.ConvertBack(value, null, callback);
            }
            else if (parameterName.Contains('_') && Executor.TryGetParameterConverter(parameterName.Split('_').Last(), out converter))
            {
                value = converter.ConvertBack(value, null, callback);
            }

            // The first-stage result still passes through a destination-type converter when one
            // exists, so suffix converters feed their output into it.
            if (Executor.TryGetConverter(destType, out converter))
            {
                return converter.ConvertBack(value, null, callback);
            }
            else if (Executor.TryGetParameterConverter(destType, out converter))
            {
                return converter.ConvertBack(value, null, callback);
            }
            else if (destType.IsEnum)
            {
                converter = Executor.GetConverter("Math.EnumConverter");
                return converter.ConvertBack(value, null, destType);
            }
            else if (value != null && destType.IsAssignableFrom(value.GetType()))
            {
                return value;
            }

            throw new InvalidCastException(string.Format("Couldn't cast {0}", parameterName));
        }

        public override bool TryParseUrlToWebAction(Uri url, out IWebAPIAction script)
        {
            return TryParseUrlToWebAction(url, null, out script);
        }

        public override bool TryParseUrlToWebAction(Uri url, Stream body, out IWebAPIAction action)
        {
            action = null;

            var callback = GetScriptFunction(url);
            Executor.TryGetAction(callback, out var runAction);

            IEnumerable<KeyValuePair<string, string>> queryArgs = GetQueryArgs(url);
            // Union keeps query-string pairs ahead of body pairs and drops exact duplicates, so
            // when both supply the same key, First below takes the query-string value.
            queryArgs = queryArgs.Union(GetParametersFromBody(body));

            var callArguments = new List<object>();
            var missingArguments = new Dictionary<int, ParameterInfo>();
            var parameters = runAction.CallbackInformation.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                var parameterInfo = parameters[i];
                // Keys match on the text before the first underscore, case-sensitively, so key
                // target_group fills parameter target and leaves group as the converter suffix.
                var querys = queryArgs.Where(queryArg => (queryArg.Key.Split('_').First() == parameterInfo.Name));
                if (!querys.Any())
                {
                    // Missing parameters are collected rather than failing at once, so one
                    // exception can name all of them.
                    missingArguments.Add(callArguments.Count, parameterInfo);
                    continue;
                }

                callArguments.Add(CastParameter(parameterInfo.ParameterType, querys.First().Key, querys.First().Value, runAction.CallbackInformation));
            }

            if (missingArguments.Any())
            {
                throw new ArgumentException("Unable to find value for parameter " + string.Join(",", missingArguments.Select(item => item.Value.Name).ToArray()) + " in Web API call to " + callback + ". Please ensure you are using the currect argument name and the correct case.");
            }

            action = new WebAPIActionTwo(runAction, callArguments.ToArray());

            return true;
        }
    }

}
