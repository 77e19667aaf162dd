namespace Weltezo.Menus.ActionScriptParser
{
    /// <summary>
    /// The implementer of this interface provides a list of additional paramaters for use during the execution of a parsed action expression.
    /// </summary>
    public interface IContextParameterSource
    {
        /// <summary>
        /// Get a runtime action parameter by name via the action execution stack.
        /// </summary>
        /// <param name="id">The id of the parameter to retrieve.</param>
        /// <param name="value">The value of the parameter if found else null.</param>
        /// <returns>True if the parameter was found otherwise false.</returns>
        bool TryGetContextParameter(string id, out object value);
    }

    /// <summary>
    /// An interface to a script expression evaluation stack.
    /// </summary>
    public interface IExecutionContext
    {
        /// <summary>
        /// Get or set the strict mode state of the script engine.
        /// </summary>
        bool StrictMode { get; set; }

        /// <summary>
        /// A source for system properties of the script engine.
        /// </summary>
        Property.IPropertyStore PropertySource { get; }

        /// <summary>
        /// An additional source for properties like those included in a Menu item or input box.
        /// </summary>
        IContextParameterSource ContextSource { get; }

        /// <summary>
        /// The execution instance of the script engine.
        /// </summary>
        IScriptExecutor ScriptExecutor { get; }
    }
}
