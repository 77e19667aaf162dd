namespace Weltezo.Screens.Layout.Stack
{
    /// <summary>
    /// Where a saved workspace came from.
    /// </summary>
    public enum WorkspaceOrigin
    {
        User,
        Factory,
        Shutdown,
        Default
    }
}
