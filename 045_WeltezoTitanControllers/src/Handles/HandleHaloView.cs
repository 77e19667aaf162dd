/*
 * Halo view modes valued 0 to 3, with None as the default.
 */
namespace Weltezo.Titan.Controllers.Handles
{
    public enum HandleHaloView
    {
        None,
        Custom,
        System,
        Auto
    }
}
