using Weltezo.Menus.TextInput;

namespace Weltezo.Menus.TextInput
{
    /// <summary>
    /// Represents the basic information required for an action parameter to handle text input.
    /// </summary>
    public interface IActionParameterTextInputInformation
    {
        /// <summary>
        /// Gets the client property id for the <see existing="MenuProperty"/> associated with the action parameter.
        /// </summary>
        /// <returns>The client property id.</returns>
        string GetClientPropertyId();
    }
}
