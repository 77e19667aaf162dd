/*
 * Holds a script action together with its already converted arguments and, when run, wraps
 * whatever the action returns in an ActionParameter named result.
 */
using Weltezo.Menus;

namespace Weltezo.WebAPI.Preprocessor
{
    public class WebAPIActionTwo : IWebAPIAction
    {
        ActionScript actionToRun;
        object[] parameters;

        public WebAPIActionTwo(ActionScript runAction, object[] parameters)
        {
            this.actionToRun = runAction;
            this.parameters = parameters;
        }

        public ActionParameter Run()
        {
            var output = this.actionToRun.Run(this.parameters);

            return new ActionParameter("result", output);
        }
    }
}
