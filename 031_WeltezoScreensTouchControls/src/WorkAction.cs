namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// The keys under which FixtureDataSource queues its deferred work, so that each kind of
    /// work is queued once at a time.
    /// </summary>
    internal enum WorkAction
    {
        UpdateFixtures,
        UpdateFixtureFilters,
        ReSort,
        RefreshFilter
    }
}
