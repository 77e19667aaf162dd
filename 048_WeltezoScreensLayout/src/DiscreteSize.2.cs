/*
 * Size steps ordered from Tiny up to Huge, with Global listed last.
 */
namespace Weltezo.Screens.Layout
{
    public enum DiscreteSize
    {
        Tiny,
        Small,
        Normal,
        Large,
        VeryLarge,
        Huge,
        Global
    }
}
