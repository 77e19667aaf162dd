/*
 * Flag set of track filters; AllTracks is ActiveTracks | ParkedTracks, 1 | 2 = 3.
 */
namespace Weltezo.Screens.Touch.Controls
{
    using System;

    [Flags]
    public enum SetListFilters
    {
        None = 0,
        ActiveTracks = 1,
        ParkedTracks = 2,
        AllTracks = 3
    }
}
