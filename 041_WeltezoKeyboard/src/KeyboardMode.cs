namespace Weltezo.Keyboard
{
    /// <summary>
    /// The panel the keyboard window shows.
    /// </summary>
    public enum KeyboardMode
    {
        Keyboard,
        ScribblePad,
        Library,
        NetworkLibrary,
        Import,
    }
}
