/*
 * Contract for objects that process key-down and key-up events, each returning a bool.
 */
namespace Weltezo.Menus.Keyboard
{
    public interface IKeyboardInputHandler
    {
        bool ProcessKeyDown(ExtendedKeyPressEventArgs e);
        bool ProcessKeyUp(ExtendedKeyPressEventArgs e);
    }
}
