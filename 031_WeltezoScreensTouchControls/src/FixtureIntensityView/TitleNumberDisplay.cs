/*
 * Number shown in a fixture title: none, user number, or DMX address.
 */
namespace Weltezo.Screens.Touch.Controls.FixtureIntensityView
{
    public enum TitleNumberDisplay
    {
        None = 0,
        UserNumber = 1,
        DmxAddress = 2
    }
}
