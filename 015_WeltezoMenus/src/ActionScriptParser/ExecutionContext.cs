/*
 * Holds what an expression reads while executing: the strict-mode flag, the property store, the
 * script executor and the context parameter source. All four must be set before Execute is called.
 */
using Weltezo.Menus.Property;

namespace Weltezo.Menus.ActionScriptParser
{
    public class ExecutionContext : IExecutionContext
    {
        public bool StrictMode
        {
            get;
            set;
        }

        public IPropertyStore PropertySource
        {
            get;
            set;
        }

        public IScriptExecutor ScriptExecutor
        {
            get;
            set;
        }

        public IContextParameterSource ContextSource
        {
            get;
            set;
        }
    }
}
