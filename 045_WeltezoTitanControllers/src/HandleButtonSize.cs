/*
 * Handle button sizes from Tiny (0) to Huge (4), followed by Global and Fixed.
 */
namespace Weltezo.Titan.Controllers
{
    public enum HandleButtonSize
    {
        Tiny,
        Small,
        Normal,
        Large,
        Huge,
        Global,
        Fixed
    }
}
