/*
 * Callback that receives a single group string.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void GroupSelectHandler(string group);
}
