using System;
using System.Linq;
using Weltezo.Menus;

namespace Weltezo.WebAPI.Preprocessor
{
    /// <summary>
    /// Builds a script call string from the URL and runs it through the primary stack's executor,
    /// instead of calling a registered action directly.
    /// </summary>
    public class PresentationProcessor : WebProcessor
    {
        MenuManager menuManager;

        public PresentationProcessor(MenuManager menuManager) : base(menuManager.Executor)
        {
            this.menuManager = menuManager;
        }

        public override bool TryParseUrlToWebAction(Uri url, out IWebAPIAction action)
        {
            var callback = GetScriptFunction(url);
            var queryArgs = GetQueryArgs(url);

            // With no query arguments the call is still closed, e.g. "Foo" becomes "Foo()".
            if (queryArgs.Count == 0)
            {
                callback += "()";
            }
            else
            {
                // The opening bracket goes before the first argument, commas between, and the
                // closing bracket after the last, e.g. int=5, bool=true gives
                // "Foo(int:5,bool:true)".
                for (int i = 0; i < queryArgs.Count; )
                {
                    if (i == 0)
                    {
                        callback += "(";
                    }

                    callback += ConvertParameter(queryArgs[i].Key, queryArgs[i].Value);

                    i++;
                    callback += (i < queryArgs.Count ? "," : ")");
                }
            }

            action = new WebAPIAction(menuManager, callback);
            return true;
        }

        private string ConvertParameter(string key, string value)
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
                    ret = key + ":" + value;
                    break;

                // Colour values are always wrapped in quotes, so the caller sends them bare.
                case "colour":
                    ret = key + ":\"" + value + "\"";
                    break;
                case "string":
                    // Quotes are added only on the sides that lack them, so a, "a and a" all
                    // become "a". An empty value becomes a pair of quotes.
                    if (value.Length == 0 || value[0] != '"')
                    {
                        value = "\"" + value;
                    }

                    if (value.Length == 1 || value.Last() != '"')
                    {
                        value += "\"";
                    }

                    ret = key + ":" + value;
                    break;

                case "titanId":
                    ret = "titanId:" + value.Trim(new char[] { '{', '}' });
                    break;

                // "(a_2_3)" becomes location:("a",2,3). Only the first part is quoted and the rest
                // are inserted raw.
                case "location":
                    var locationFormated = string.Empty;
                    value = value.Trim(new char[] { '(', ')' });
                    var args = value.Split('_');
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (i == 0)
                        {
                            locationFormated += "(\"" + args[i] + "\"";
                        }
                        else
                        {
                            locationFormated += args[i];
                        }

                        locationFormated += (i < args.Length - 1 ? "," : ")");
                    }

                    ret = "location:" + locationFormated;
                    break;

                // For an unknown key the key is dropped and the raw value is inserted as it
                // stands.
                default:
                    ret = value;
                    break;
            }

            return ret;
        }
    }

    public class WebAPIAction : IWebAPIAction
    {
        MenuManager menuManager;

        public string Script { get; private set; }

        public WebAPIAction(MenuManager menuManager, string script)
        {
            this.menuManager = menuManager;
            this.Script = script;
        }

        /// <summary>
        /// Runs on PrimaryStack's executor at call time, not the executor given to the processor. A
        /// null result is still wrapped as "result".
        /// </summary>
        public ActionParameter Run()
        {
            var action = new MenuAction();
            action.Script = Script;

            var output = menuManager.PrimaryStack.Executor.Run(action, null, false);

            return new ActionParameter("result", output);
        }
    }
}
