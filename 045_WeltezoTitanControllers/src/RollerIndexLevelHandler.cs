/*
 * Callback that passes a roller index, an item index and a float value.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void RollerIndexLevelHandler(int rollerIndex, int index, float value);
}
