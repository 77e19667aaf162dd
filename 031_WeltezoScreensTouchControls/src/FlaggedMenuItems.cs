namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>The states a prompt reports to UI automation as its item status.</summary>
    public enum FlaggedMenuItems
    {
        Searchable = 0
    }
}
