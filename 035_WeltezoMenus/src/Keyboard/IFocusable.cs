/*
 * Exposes the text-input information of an element that can take focus.
 */
using Weltezo.Menus.TextInput;

namespace Weltezo.Menus.Keyboard
{
    public interface IFocusable
    {
        BaseTextInputInformation TextInputInfo { get; }
    }
}
