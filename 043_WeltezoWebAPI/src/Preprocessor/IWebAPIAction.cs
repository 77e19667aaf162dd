using Weltezo.Menus;

namespace Weltezo.WebAPI.Preprocessor
{
    /// <summary>
    /// A Web API call read from a request, ready to run against the menu system.
    /// </summary>
    public interface IWebAPIAction
    {
        /// <summary>
        /// Runs the call and returns its result as the "result" parameter.
        /// </summary>
        ActionParameter Run();
    }
}
