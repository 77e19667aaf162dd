using System.Windows.Forms;

namespace Weltezo.Menus.Keyboard
{
    /// <summary>
    /// A key press handed to an <see cref="IKeyboardInputHandler"/>.
    /// </summary>
    public class ExtendedKeyPressEventArgs : KeyEventArgs
    {
        public ExtendedKeyPressEventArgs(Keys keyData)
            : base(keyData)
        { }
    }
}
