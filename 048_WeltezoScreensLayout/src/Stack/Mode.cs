/*
 * Two stack modes with explicit values; Normal is zero, so it is the default.
 */
namespace Weltezo.Screens.Layout.Stack
{
    public enum Mode
    {
        Normal = 0,
        SingleWindow = 1,
    }
}
