/*
 * Callback that passes a maskId string and an int index.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void MaskIdIndexHandler(string maskId, int index);
}
