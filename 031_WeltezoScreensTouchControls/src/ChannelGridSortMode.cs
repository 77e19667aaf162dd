/*
 * Channel grid ordering: by user number, last selected, or DMX address.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum ChannelGridSortMode
    {
        UserNumber = 0,
        LastSelected = 1,
        DmxAddress = 2
    }
}
