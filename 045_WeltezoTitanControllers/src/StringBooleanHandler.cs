/*
 * Callback that passes a string named index and a bool flag.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void StringBooleanHandler(string index, bool flag);
}
