namespace Weltezo.Menus.Keyboard
{
    /// <summary>
    /// Holds the element that takes the console's text input: an editing control sets the focus
    /// when it opens and removes it when it closes.
    /// </summary>
    public static class Focusable
    {
        public static IFocusable Focused { get; private set; }

        public static void SetFocus(IFocusable focusable)
        {
            Focused = focusable;
        }

        public static void RemoveFocus(IFocusable focusable)
        {
            if (Focused == focusable)
                Focused = null;
        }
    }
}
