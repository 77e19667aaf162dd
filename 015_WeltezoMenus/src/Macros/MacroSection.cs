/*
 * Declares a three-member enum whose values, 0 to 2, follow its declaration order.
 */
namespace Weltezo.Menus.Macros
{
    public enum MacroSection { Start, Sequence, End }
}
