/*
 * Callback that passes one string, named index in the signature.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void StringHandler(string index);
}
