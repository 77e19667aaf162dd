/*
 * Callback that passes a string named index and two bool flags.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void StringBooleanBooleanHandler(string index, bool flag, bool secondFlag);
}
