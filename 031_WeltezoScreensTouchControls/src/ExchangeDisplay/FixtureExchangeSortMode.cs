/*
 * Fixture exchange list ordering: by channel or by attribute.
 */
namespace Weltezo.Screens.Touch.Controls.ExchangeDisplay
{
    public enum FixtureExchangeSortMode
    {
        Channel = 0,
        Attribute = 1
    }
}
