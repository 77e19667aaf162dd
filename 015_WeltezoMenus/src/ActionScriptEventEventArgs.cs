/*
 * Carries the name and parameter values of a fired script event. ScriptExecutor.FireEvent passes
 * one to each ActionScriptEventFired subscriber, and child executors use it to fire their parent's
 * events again.
 */
using System;

namespace Weltezo.Menus
{
    public class ActionScriptEventEventArgs : EventArgs
    {
        private string id;
        private ActionParameter[] parameters;

        public ActionScriptEventEventArgs(string id, params ActionParameter[] parameters)
        {
            Id = id;
            Parameters = parameters;
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public ActionParameter[] Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }
    }
}
