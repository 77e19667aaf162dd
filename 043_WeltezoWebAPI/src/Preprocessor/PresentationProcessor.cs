/*
 * Turns a web request URL into a script call and the data for it. TryParseUrlToWebAction appends
 * to GetScriptFunction's text an argument list built from the key/value pairs GetQueryArgs
 * returns, one ConvertParameter result per pair. ConvertParameter stores each value, typed by
 * ToValue where needed, in a shared ActionParameter list through AddArgument, and writes only a
 * propertyLink naming it into the text. WebAPIAction then holds the script and that list and hands
 * both to the primary stack's executor when Run is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Weltezo.Menus;

namespace Weltezo.WebAPI.Preprocessor
{
    public class PresentationProcessor : WebProcessor
    {
        MenuManager menuManager;

        public PresentationProcessor(MenuManager menuManager) : base(menuManager.Executor)
        {
            this.menuManager = menuManager;
        }

        /// <summary>
        /// Always returns true. One arguments list serves all pairs, so the ids run webArgument0,
        /// webArgument1 and so on in query order. Example: pairs (int, 5) and (string, hi) give
        /// name(int:{propertyLink id='webArgument0'},string:{propertyLink id='webArgument1'}), with
        /// 5 and hi stored as data.
        /// </summary>
        public override bool TryParseUrlToWebAction(Uri url, out IWebAPIAction action)
        {
            var callback = GetScriptFunction(url);
            var queryArgs = GetQueryArgs(url);
            var arguments = new List<ActionParameter>();

            if (queryArgs.Count == 0)
            {
                callback += "()";
            }
            else
            {
                for (int i = 0; i < queryArgs.Count; )
                {
                    if (i == 0)
                    {
                        callback += "(";
                    }

                    callback += ConvertParameter(queryArgs[i].Key, queryArgs[i].Value, arguments);

                    i++;
                    // The separator is chosen after the increment: a comma while pairs remain, a
                    // closing bracket after the last.
                    callback += (i < queryArgs.Count ? "," : ")");
                }
            }

            action = new WebAPIAction(menuManager, callback, arguments.ToArray());
            return true;
        }

        /// <summary>
        /// The script text of one argument. The value itself goes to the script as data, in
        /// <paramref name="arguments"/>, and the text only names it, so no value is read as script.
        /// </summary>
        private string ConvertParameter(string key, string value, List<ActionParameter> arguments)
        {
            string ret = string.Empty;

            switch (key)
            {
                case "bool":
                case "int":
                case "float":
                case "time":
                case "level":
                case "levelDelta":
                case "userNumber":
                case "dmxAssignment":
                case "address":
                    // These keys keep their name as a prefix and store the value typed by ToValue,
                    // so int:5 stores the whole number 5, not the text.
                    ret = key + ":" + AddArgument(ToValue(value), arguments);
                    break;

                case "colour":
                    ret = key + ":" + AddArgument(value, arguments);
                    break;
                case "string":
                    // The two checks make the text quoted at both ends, so the Substring below
                    // strips exactly one quote from each. Example: abc becomes "abc" and stores
                    // abc; an empty value or a lone quote becomes two quotes and stores an empty
                    // string.
                    if (value.Length == 0 || value[0] != '"')
                    {
                        value = "\"" + value;
                    }

                    if (value.Length == 1 || value.Last() != '"')
                    {
                        value += "\"";
                    }

                    ret = key + ":" + AddArgument(value.Substring(1, value.Length - 2), arguments);
                    break;

                case "titanId":
                    // Trim removes every leading and trailing brace, so {12} is converted as 12.
                    ret = "titanId:" + AddArgument(ToValue(value.Trim(new char[] { '{', '}' })), arguments);
                    break;

                case "location":
                    var locationFormated = string.Empty;
                    value = value.Trim(new char[] { '(', ')' });
                    // The first underscore-separated part is stored as raw text and the rest go
                    // through ToValue. Example: (a_1_2) gives location:( with links to a, 1 and 2
                    // ), 1 and 2 stored as whole numbers; an empty value still gives one empty
                    // part.
                    var args = value.Split('_');
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (i == 0)
                        {
                            locationFormated += "(" + AddArgument(args[i], arguments);
                        }
                        else
                        {
                            locationFormated += AddArgument(ToValue(args[i]), arguments);
                        }

                        locationFormated += (i < args.Length - 1 ? "," : ")");
                    }

                    ret = "location:" + locationFormated;
                    break;

                default:
                    // Unknown keys get no prefix, so only the link appears in the call.
                    ret = AddArgument(ToValue(value), arguments);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Adds the value to the arguments and gives the script's link to it.
        /// </summary>
        private static string AddArgument(object value, List<ActionParameter> arguments)
        {
            // The id comes from the list's current count, so ids stay unique within one call while
            // every argument is added here.
            var id = "webArgument" + arguments.Count;
            arguments.Add(new ActionParameter(id, value));
            return "{propertyLink id='" + id + "'}";
        }

        /// <summary>
        /// The value that a script literal of the same text gives: a whole number, a decimal
        /// number, true or false, else the text itself less the quotes around it.
        /// </summary>
        private static object ToValue(string value)
        {
            // Order matters: 3 becomes an int, not a float, and only text that is no number is
            // tried as a bool. The invariant culture makes 1.5 a float while 1,5 stays text.
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int whole))
            {
                return whole;
            }

            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float fraction))
            {
                return fraction;
            }

            if (bool.TryParse(value, out bool flag))
            {
                return flag;
            }

            return value.Length > 1 && value[0] == '"' && value.Last() == '"' ? value.Substring(1, value.Length - 2) : value;
        }
    }

    public class WebAPIAction : IWebAPIAction
    {
        MenuManager menuManager;

        public string Script { get; private set; }

        private ActionParameter[] arguments;

        public WebAPIAction(MenuManager menuManager, string script, ActionParameter[] arguments)
        {
            this.menuManager = menuManager;
            this.Script = script;
            this.arguments = arguments;
        }

        /// <summary>
        /// A fresh MenuAction is built from the stored script and run with the stored arguments, so
        /// the links in the script resolve to the values ConvertParameter collected; the output
        /// comes back wrapped as a parameter named result.
        /// </summary>
        public ActionParameter Run()
        {
            var action = new MenuAction();
            action.Script = Script;

            var output = menuManager.PrimaryStack.Executor.Run(action, null, false, arguments);

            return new ActionParameter("result", output);
        }
    }
}
