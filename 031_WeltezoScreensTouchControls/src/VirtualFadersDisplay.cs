/*
 * Virtual fader display sizes; each value equals its number: 15, 10, 5.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum VirtualFadersDisplay
    {
        Display15 = 15,
        Display10 = 10,
        Display5 = 5
    }
}
