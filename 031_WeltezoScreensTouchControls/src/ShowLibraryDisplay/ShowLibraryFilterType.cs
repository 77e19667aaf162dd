namespace Weltezo.Screens.Touch.Controls.ShowLibraryDisplay
{
    /// <summary>
    /// The show library's filters, as the DMX line a FilterViewModel holds: the patch's universe
    /// filter takes -2 as no line filter, so AllHandles keeps every handle.
    /// </summary>
    public static class ShowLibraryFilterType
    {
        public const int AllHandles = -2;
    }
}
