/*
 * Callback that passes one untyped object.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void ObjectHandler(object obj);
}
