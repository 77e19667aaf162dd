/*
 * Callback that passes two strings, maskId and mask.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void MaskIdIStringHandler(string maskId, string mask);
}
